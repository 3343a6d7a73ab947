/*
 * Runs a timed set of terminal health checks that are read once from the application config. The
 * constructor loads every TaskList/Task node into a task list. StartTask then launches a thread
 * whose DoCheck loop calls CheckTaskList every configured number of minutes. On each pass, each
 * task whose HHmm time equals the current local time is sent by its type to a service, process,
 * file-count, SQL or printer-consumable check. That check writes its outcome into the task's
 * result field and returns a one-line summary. When the upload switch is on, each of these checks
 * also posts its result as JSON to the host stored for IMSWebService in the WebServiceConfig
 * table, and when the email switch is on the summaries of a pass are mailed together over SMTP.
 */
using System;
using System.Text;
using System.Linq;
using System.IO;
using System.IO.Compression;
using System.Xml;
using System.Net;
using System.Net.Mail;
using System.Threading;
using System.Diagnostics;
using System.ServiceProcess;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Data.OleDb;


using TPDotnet.Base.Service;
using TPDotnet.Base.Utilities;
using TPDotnet.Base.SystemEnvironment;
using TPDotnet.Base.DatabaseEnvironment;

using HtmlAgilityPack;   //html插件
using TaldeTix;
using BeltaNex.Utils;
using TaldeTix.Entity;
using Microsoft.Win32;


namespace BeltaNex  
{
    /// <summary>
    /// The constructor must finish loading the task list before StartTask is called, because
    /// DoCheck walks taskList as it was loaded and never reloads it. Changes to the task nodes in
    /// the config therefore take effect only in a new instance.
    /// </summary>
    public  class AutoCheckDailyService  
    {
        #region Variable Property / Instance Factory
       
        TPBaseLogging tpLog;
        TPApplConfig tpAppConfig;
        TPStoreConfig storeConfig;
        /// <summary>
        /// Filled once by the constructor and reused by every pass. Each check overwrites result
        /// (and, for some checks, uuid) on these shared task objects, so a value from an earlier
        /// pass stays on a task until that task runs again.
        /// </summary>
        ALNOTECCheckTaskList taskList;
        TPDatabase TPDB;
        //加密类
        private CryptoHelper _crypto;
        /// <summary>
        /// Creates the CryptoHelper on the first call and returns that same instance afterwards; no
        /// lock is taken around the null check.
        /// </summary>
        public  CryptoHelper CryptoFactory()
        {
            if (_crypto == null)
            {
                _crypto = new CryptoHelper();
            }
            return _crypto;
        }

        private JsonHelper _jsonHelper;
        /// <summary>
        /// Same lazy pattern as CryptoFactory: GetTerminalEvent and UploadCheckResultToIMS both use
        /// the single JsonHelper created on first use.
        /// </summary>
        public  JsonHelper JsonFactory()
        {
            if (_jsonHelper == null)
            {
                _jsonHelper = new JsonHelper();
            }
            return _jsonHelper;
        }

        private HttpHelper _httpHelper;
        /// <summary>
        /// The tpLog argument is used only when the helper is first created; later calls return the
        /// existing helper and ignore the argument passed in.
        /// </summary>
        public  HttpHelper HttpFactory(TPBaseLogging tpLog)
        {
            if (_httpHelper == null)
            {
                _httpHelper = new HttpHelper(tpLog);
            }
            return _httpHelper;
        }

        /// <summary>
        /// Store number used in the WebServiceConfig lookup, in TerminalEvent rows and as storeInfo
        /// in uploads. It falls back to the fixed value 9000 whenever the store config reports 0:
        /// MyStoreId 0 gives 9000, and MyStoreId 1234 gives 1234.
        /// </summary>
        private int CurrentRetailStoreID
        {
            get
            {
                if(storeConfig.MyStoreId != 0)
                {
                    return storeConfig.MyStoreId;
                }

                return 9000;
            }
        }

        /// <summary>
        /// Re-read from the application config on every access. The text is lowercased and passed
        /// to Convert.ToBoolean, so "True" or "TRUE" give true, while any text other than true or
        /// false throws FormatException to the caller.
        /// </summary>
        private bool IsSendEmail
        {
            get
            {
                return Convert.ToBoolean(Defines.IsSendEmail(tpAppConfig).ToLower());
            }
        }

        /// <summary>
        /// Read the same way as IsSendEmail on every access. Each check evaluates it only after
        /// storing task.result, so a value that cannot be parsed is logged by that check's catch
        /// block, and the result is kept but not uploaded.
        /// </summary>
        private bool IsUpload
        {
            get
            {
                return Convert.ToBoolean(Defines.IsUpload(tpAppConfig).ToLower());
            }
        }
        #endregion


        public string InvokeResult = string.Empty;

        /// <summary>
        /// Builds the logger first, then the application config, the store config and the database
        /// helper, and finally the task list. The task list depends on tpAppConfig already being
        /// loaded. If any step throws, the fields after it stay null and the message is only
        /// logged.
        /// </summary>
        public AutoCheckDailyService()
        {
            string szMethodName = "AutoChckDailyService";
            try
            {
                // Created before anything else because the catch block below writes through it.
                tpLog = new TPBaseLogging(this.GetType().Name);
                tpLog.WriteFunctionEnter(this, szMethodName, "");

                //初始化Config文件McProcessManagerService.xml
                tpAppConfig = new TPApplConfig(true);

                //初始化门店号
                storeConfig = new TPStoreConfig();

                TPDB = new TPDatabase();

                // GetCheckTaskList reads tpAppConfig, so this call has to come after the config
                // object is created.
                taskList = GetCheckTaskList();
            }
            catch (Exception ex)
            {
                tpLog.WriteLogError(this, szMethodName, ex.Message);
            }
        }

        #region Thread Section
        /// <summary>
        /// Runs DoCheck on a new thread and returns at once. The thread keeps default settings, so
        /// it is a foreground thread and keeps the process alive while its endless loop runs. Every
        /// call starts one more independent loop over the same task list.
        /// </summary>
        public void StartTask()
        {
            
            Thread newThread = new Thread(new ThreadStart(this.DoCheck));
            newThread.Start();
           
        }

       
        #endregion

        #region 读取配置文件获取Task的相关属性

        /// <summary>
        /// 获取要执行的任务列表，由配置文件进行控制
        /// </summary>
        private ALNOTECCheckTaskList GetCheckTaskList()
        {
            // Each TaskList/Task node under the config root becomes one task. The child elements
            // time, id, type, name, content, checkname, tpdev and remark are copied as raw inner
            // text, and a missing child leaves the matching field at its default. If an exception
            // occurs, the tasks parsed so far are still returned, so the list can be partial.
            string szMethodName = "GetCheckTaskList";
            tpLog.WriteFunctionEnter(this, szMethodName, "");

            // This local list hides the taskList field; the constructor assigns the returned list
            // to the field.
            ALNOTECCheckTaskList taskList = new ALNOTECCheckTaskList();
            try
            {
                // Makes sure Data exists, so the Add calls and the Count in the log line below
                // cannot fail on a null list.
                if(taskList.Data == null)
                {
                    taskList.Data = new List<ALNOTECCheckTask>();

                }
                //到config文件中读取所有配置的任务节点
                XmlNodeList xmlCheckList = tpAppConfig.GetNodeList("TaskList/Task", tpAppConfig.MyXmlRootNode);
                foreach(XmlNode node in xmlCheckList)
                {
                    ALNOTECCheckTask task = new ALNOTECCheckTask();
                    // Example: a node with time 0930 and type TERMINAL_CHECKPROCESS becomes a task
                    // that CheckTaskList runs as a process check during the local minute 09:30.
                    XmlNode xmln_checktime = node.SelectSingleNode("time");
                    if (xmln_checktime != null)
                    {
                        task.checkTime = xmln_checktime.InnerText;
                    }

                    XmlNode xmln_id = node.SelectSingleNode("id");
                    if (xmln_id != null)
                    {
                        task.taskID = xmln_id.InnerText;
                    }

                    XmlNode xmln_type = node.SelectSingleNode("type");
                    if (xmln_type != null)
                    {
                        task.taskType = xmln_type.InnerText;
                    }

                    XmlNode xmln_name = node.SelectSingleNode("name");
                    if (xmln_name != null)
                    {
                        task.taskName = xmln_name.InnerText;
                    }
                    
                    XmlNode xmln_content = node.SelectSingleNode("content");
                    if (xmln_content != null)
                    {
                        task.taskContent = xmln_content.InnerText;
                    }

                    XmlNode xmln_checkname = node.SelectSingleNode("checkname");
                    if (xmln_checkname != null)
                    {
                        task.taskCheckname = xmln_checkname.InnerText;
                    }
                    
                    XmlNode xmln_tpdev = node.SelectSingleNode("tpdev");
                    if (xmln_tpdev != null)
                    {
                        task.taskTPdev = xmln_tpdev.InnerText;
                    }

                    XmlNode xmln_remark = node.SelectSingleNode("remark");
                    if (xmln_remark != null)
                    {
                        task.remark = xmln_remark.InnerText;
                    }
                    
                    
                    taskList.Data.Add(task);
                }
                tpLog.WriteLogWarning(this, szMethodName, "Get All Check Task Sucessful, And Task Count is " + taskList.Data.Count, 0,0);
            }
            catch(Exception ex)
            {
                tpLog.WriteLogError(this, szMethodName, ex.Message);
            }
            finally
            {
                tpLog.WriteFunctionExit(this, szMethodName, 0, "");
            }

            return taskList;
        }


        #endregion

        #region 每日检查业务的主程序
        /// <summary>
        /// 每日检查的主程序
        /// </summary>
        private void DoCheck()
        {
            string szMethodName = "DoCheck";
            try
            {
                tpLog.WriteFunctionEnter(this, szMethodName, "");
                // The interval in minutes is read once as text when the loop starts, and is
                // converted to an int at each step of the inner loop. A value of 0 skips the
                // waits, so passes run back to back. A pass only meets a task's HHmm time if it
                // begins in that minute: with interval 5 and passes starting at :00 and :05, a
                // task set for :03 does not run.
                string checkInterval = Defines.TimeInterval(tpAppConfig);

                tpLog.WriteLogWarning(this, szMethodName, "-- The AutoCheck Service is Running.... --");
                // The outer loop has no exit. An exception inside one pass, including a
                // non-numeric interval, is caught by the inner catch and logged, and the next pass
                // starts at once without waiting.
                while (true)
                {
                    try
                    {
                        // The wait below ends at the start of a minute counted from the minute this
                        // pass began, so the time a pass takes does not delay the later passes.
                        DateTime passMinute = new DateTime(DateTime.UtcNow.Ticks / TimeSpan.TicksPerMinute * TimeSpan.TicksPerMinute);
                        //每次检查,如果到达检查时间则运行之
                        this.CheckTaskList();
                        
                        //每次检查时间间隔
                        for(int i = 0; i< Convert.ToInt32(checkInterval); i++)
                        {
                            // Example with interval 3: a pass that begins at 10:15:42.300 UTC has
                            // passMinute 10:15:00, so the three sleeps end at 10:16:00, 10:17:00
                            // and 10:18:00, and the next pass starts then. Ceiling keeps a wake-up
                            // from landing a fraction of a millisecond before the boundary.
                            // Math.Max turns a boundary that has already passed, after a pass
                            // longer than a minute, into a zero sleep, because Thread.Sleep
                            // rejects negative values other than -1.
                            Thread.Sleep(Math.Max(0, (int)Math.Ceiling((passMinute.AddMinutes(i + 1) - DateTime.UtcNow).TotalMilliseconds)));
                            // Written once per minute waited.
                            tpLog.WriteLogWarning(this, szMethodName, "the time is not checking time");
                        }

                    }
                    catch(Exception ex)
                    {
                        tpLog.WriteLogError(this, szMethodName, ex, 0, 2);
                    }
                }
            }
            catch(Exception ex)
            {
                tpLog.WriteLogError(this, szMethodName, ex, 0, 2);
            }
        }


        /// <summary>
        /// 核查taskList中的task是否到达运行时间，达到了则执行
        /// </summary>
        private void CheckTaskList()
        {
            // Runs every due task in config order on the calling thread and collects each summary
            // line. Only five types produce output, and any type not listed is ignored. Each
            // branch calls checkNormalRunTime again, so a task that is not due writes one debug
            // line for every branch it is tested against.
            string szMethodName = "CheckTaskList";
            tpLog.WriteFunctionEnter(this, szMethodName, "");

            StringBuilder sbInfo = new StringBuilder();
            try
            {
                foreach(ALNOTECCheckTask task in taskList.Data)
                {
                    if (checkNormalRunTime(task.checkTime) && "TERMINAL_CHECKSERVICE".Equals(task.taskType))
                    {
                        // Each check returns its summary, which can be empty. AppendLine adds a
                        // line break even for an empty string, so any due task of these five types
                        // makes sbInfo non-empty and causes the email to be sent.
                        sbInfo.AppendLine(CheckService(task));

                    }
                    else if (checkNormalRunTime(task.checkTime) && "TERMINAL_CHECKPROCESS".Equals(task.taskType))
                    {
                        sbInfo.AppendLine(CheckProcess(task));

                    }
                    else if (checkNormalRunTime(task.checkTime) && "TERMINAL_CHECKFILE".Equals(task.taskType))
                    {
                        sbInfo.AppendLine(CheckFiles(task));

                    }
                    else if (checkNormalRunTime(task.checkTime) && "TERMINAL_CHECKDB".Equals(task.taskType))
                    {
                        sbInfo.AppendLine(CheckDataBase(task));

                    }
                    else if (checkNormalRunTime(task.checkTime) && "TERMINAL_CHECKINK".Equals(task.taskType))
                    {
                        sbInfo.AppendLine(CheckColorInk(task));

                    }
                    else if (checkNormalRunTime(task.checkTime) && "TERMINAL_CHECKSOFTWARE".Equals(task.taskType))
                    {
                        // Due tasks of this type and the next are skipped and add no summary line.
                        continue;
                    }
                    else if (checkNormalRunTime(task.checkTime) && "TERMINAL_CHECKDLLFILE".Equals(task.taskType))
                    {
                        continue;
                    }
                }

                // The email goes out once per pass with all summaries together, only when the
                // switch is on and at least one task ran. A FormatException from reading the
                // switch is logged by the catch below.
                if(IsSendEmail && sbInfo.Length > 0)
                {
                    UploadCheckResultByEmail(sbInfo.ToString());
                }
            }
            catch(Exception ex)
            {
                tpLog.WriteLogError(this, szMethodName, ex.Message);
            }
        }



        /// <summary>
        /// Compares the current local time, formatted as HHmm, with the configured time after
        /// parsing both as integers, so leading zeros do not matter: at 09:05 the current value is
        /// 905, and both "0905" and "905" match. Null or empty times return false, and so does text
        /// that int.Parse rejects, whose error is logged only at debug level. The match covers the
        /// whole minute, so two passes inside one minute both run the task.
        /// </summary>
        public bool checkNormalRunTime(string checkTime)
        {
            string szMethodName = "checkNormalRunTime";
            try
            {
                if(string.IsNullOrEmpty(checkTime))
                {
                    tpLog.WriteLogDebug(this, szMethodName, "-- Not set Exec time --");
                    return false;
                }
                string normalRunTime = DateTime.Now.ToString("HHmm");
                
                if(int.Parse(normalRunTime) == int.Parse(checkTime))
                {
                    return true;
                }

                tpLog.WriteLogDebug(this, szMethodName,"the time is not checking time");
                return false;
            }
            catch(Exception ex)
            {
                tpLog.WriteLogDebug(this, szMethodName, ex.Message);
                return false;
            }
        }

        #region Check Service 
        /// <summary>
        /// Checks the Windows service named in taskContent and records "Running" or "Error" in
        /// task.result. A missing service and a stopped or paused one both give "Error". If an
        /// exception occurs before the summary is built, an empty string is returned and nothing is
        /// uploaded.
        /// </summary>
        private string CheckService(ALNOTECCheckTask task)
        {
            string szMethodName = "CheckService";
            tpLog.WriteLogInfo(this, szMethodName, "CheckService Begin: ");

            string strServiceMessage = string.Empty;
            string resultMes = string.Empty;
            try
            {
                if(IsRunningService(task.taskContent))
                {
                    strServiceMessage = string.Format("检查项:{0};  检查结果:{1} ", task.taskName, "Running");
                    resultMes = "Running";
                }
                else
                {
                    strServiceMessage = string.Format("检查项:{0};  检查结果:{1} ", task.taskName, "Error");
                    resultMes = "Error";
                }

                // Stored before the upload because GetTerminalEvent reads task.result to build the
                // posted message.
                task.result = resultMes;
                tpLog.WriteLogWarning(this, szMethodName, strServiceMessage);

                if (IsUpload)
                {
                    GetTerminalEvent(task);
                }
            }
            catch(Exception ex)
            {
                tpLog.WriteLogError(this, szMethodName, ex.Message);
            }

            tpLog.WriteLogInfo(this, szMethodName, "CheckService End. ");
            return strServiceMessage;
        }

        /// <summary>
        /// Matches serviceName against ServiceName, the service's key name rather than its display
        /// name, using ordinal, case-sensitive equality. Every controller from GetServices is
        /// disposed after the check, including the matched one, so only values read before that
        /// point are used. Any exception gives false.
        /// </summary>
        private bool IsRunningService(string serviceName)
        {
            string szMethodName = "IsRunningService";
            tpLog.WriteFunctionEnter(this, szMethodName, "");

            bool bRetValue = false;
            try
            {
                ServiceController[] srvs = ServiceController.GetServices();
                ServiceController service = srvs.FirstOrDefault(s => s.ServiceName == serviceName);
                if(service != null && service.Status == ServiceControllerStatus.Running)
                {
                    bRetValue = true;
                }
                if(service != null)
                {
                    tpLog.WriteLogWarning(this, szMethodName, string.Format("CheckService Info -- ServiceName:{0} , ServiceStatus:{1}", service.ServiceName, service.Status));
                }
                foreach(ServiceController srv in srvs)
                {
                    srv.Dispose();
                }

            }
            catch(Exception ex)
            {
                tpLog.WriteLogError(this, szMethodName, ex.Message);
            }
            finally
            {
                tpLog.WriteFunctionExit(this, szMethodName, 0, "");
            }
            return bRetValue;
        }

        #endregion

        #region Check Process

        /// <summary>
        /// Same flow as CheckService, but taskContent is compared with Process.ProcessName, which
        /// leaves out the .exe extension. A task therefore has to name "myapp" rather than
        /// "myapp.exe". The result is "Running" or "Error".
        /// </summary>
        private string CheckProcess(ALNOTECCheckTask task)
        {
            string szMethodName = "CheckProcess";
            tpLog.WriteLogInfo(this, szMethodName, "CheckProcess Begin: ");
            string strProcessMsg = string.Empty;
            string resultMes = string.Empty;
            try
            {

                if (IsRunningProcess(task.taskContent))
                {
                    strProcessMsg = string.Format("检查项:{0};  检查结果:{1} ", task.taskName, "Running");
                    resultMes = "Running";
                }
                else
                {
                    tpLog.WriteLogWarning(this, szMethodName, string.Format("CheckProcess Info -- Get Process:{0} Faild.", task.taskContent));
                    strProcessMsg = string.Format("检查项:{0};  检查结果:{1} ", task.taskName, "Error");
                    resultMes = "Error";
                }
                task.result = resultMes;
                tpLog.WriteLogWarning(this, szMethodName, strProcessMsg);
                if (IsUpload)
                {
                    GetTerminalEvent(task);
                }
            }

            catch(Exception ex)
            {
                tpLog.WriteLogError(this, szMethodName, ex.Message);
            }
            finally
            {
                tpLog.WriteLogInfo(this, szMethodName, "CheckProcess End. ");
            }
            return strProcessMsg;
        }

        /// <summary>
        /// Determine whether a process is running
        /// </summary>
        /// <param name="processName">Process Name</param>
        /// <returns>When process is running returns true, otherwise returns false</returns>
        private bool IsRunningProcess(string processName)
        {
            string szMethodName = "IsRunningProcess";
            tpLog.WriteFunctionEnter(this, szMethodName, "");

            bool bRetValue = false;
            try
            {

                // The scan does not stop at the first match, so each running instance with the
                // name writes its own log line.
                Process[] myProcess = Process.GetProcesses();
                foreach(Process currentProcess in myProcess)
                {
                    if(currentProcess.ProcessName == processName)
                    {
                        bRetValue = true;
                        tpLog.WriteLogWarning(this, szMethodName, string.Format("CheckProcess Info -- Get Process:{0} Sucessful", currentProcess.ProcessName));
                    }

                }
            }
            catch(Exception ex)
            {
                tpLog.WriteLogError(this, szMethodName, ex.Message);
            }
            finally
            {
                tpLog.WriteFunctionExit(this, szMethodName, 0, "");
            }
            return bRetValue;
        }

        /// <summary>
        /// Process starts
        /// </summary>
        /// <param name="processPath">Process absolute path</param>
        private void StartProcess(string processPath)
        {
            // Starts the file directly with UseShellExecute off, so processPath has to point to an
            // executable and not to a document. The working directory is set to the executable's
            // folder so that relative paths it opens resolve there. Failures are logged and not
            // rethrown.
            string szMethodName = "StartProcess";
            tpLog.WriteFunctionEnter(this, szMethodName, "");

            try
            {
                ProcessStartInfo info = new ProcessStartInfo(processPath);
                info.UseShellExecute = false;
                info.WorkingDirectory = Path.GetDirectoryName(processPath);
                Process.Start(info);
                tpLog.WriteLogWarning(this, szMethodName, "进程重启成功,进程路径：" + processPath);
            }
            catch(Exception ex)
            {
                tpLog.WriteLogError(this, szMethodName, ex.Message);
            }

            tpLog.WriteFunctionExit(this, szMethodName, 0, "");
        }

        #endregion

        #region Check Files

        /// <summary>
        /// Counts files, including those in subfolders, in the folders that remark selects under
        /// the base folder in taskContent, and stores the total as text in task.result. The base
        /// folder is created first if it is missing, so an absent base gives 0 and not an error.
        /// </summary>
        private string CheckFiles(ALNOTECCheckTask task)
        {

            string szMethodName = "CheckFiles";
            tpLog.WriteLogInfo(this, szMethodName, "CheckFiles Begin: ");
            int iFilesCount = 0;
            string strFileMsg = string.Empty;

            List<string> paths = new List<string>();
            string resultMes = string.Empty;
            try
            {
                if(!Directory.Exists(task.taskContent))
                {
                    Directory.CreateDirectory(task.taskContent);
                }

                // Remark selects the layout: empty counts the base itself, "Store" gives one
                // folder per store ID, and "Store\Day" and "Day\Store" nest the store ID and
                // today's yyyyMMdd folder in those two orders. Any other remark adds no folder and
                // yields 0.
                if(string.IsNullOrEmpty(task.remark))
                {
                    paths.Add(task.taskContent);
                }

                if(task.remark == "Day")
                {
                    string dayPath = Path.Combine(task.taskContent, DateTime.Now.ToString("yyyyMMdd"));
                    // Only the "Day" layout is prefixed with TPBaseSysConfig.BaseDirectory. When
                    // taskContent is an absolute path, Path.Combine keeps it as it is.
                    string dayAbsPath = Path.Combine(TPBaseSysConfig.BaseDirectory, dayPath);

                    paths.Add(dayAbsPath);
                }

                if(task.remark == "Store")
                {
                    // With an empty store list no folder is added, and the count is 0.
                    List<string> retailStoreIDs = GetRetailStoreID();
                    foreach(string id in retailStoreIDs)
                    {
                        paths.Add(Path.Combine(task.taskContent, id));
                    }
                }

                if(task.remark == "Store\\Day")
                {
                    List<string> retailStoreIDs = GetRetailStoreID();
                    foreach(string id in retailStoreIDs)
                    {
                        // Example: base D:\Out with stores 11 and 12 gives D:\Out\11\yyyyMMdd and
                        // D:\Out\12\yyyyMMdd, each dated today, and their counts are summed.
                        paths.Add(Path.Combine(task.taskContent, id, DateTime.Now.ToString("yyyyMMdd")));
                    }
                }

                if(task.remark == "Day\\Store")
                {
                    List<string> retailStoreIDs = GetRetailStoreID();
                    foreach(string id in retailStoreIDs)
                    {
                        paths.Add(Path.Combine(task.taskContent, DateTime.Now.ToString("yyyyMMdd"), id));
                    }
                }

                foreach(string path in paths)
                {
                    int iCurrentFilesCount = GetFilesCount(path);
                    iFilesCount = iFilesCount + iCurrentFilesCount;
                    tpLog.WriteLogWarning(this, szMethodName, string.Format("Check File Path:{0};  File Count:{1} ", path, iCurrentFilesCount));
                }

                // The summary and the result use the sum: 4 files in one folder and 3 in another
                // give 7.
                strFileMsg = string.Format("检查项:{0};  检查结果:{1} ", task.taskName, iFilesCount);
                tpLog.WriteLogWarning(this, szMethodName, strFileMsg);

                resultMes = iFilesCount.ToString();
                task.result = resultMes;
                if (IsUpload)
                {
                    GetTerminalEvent(task);
                }

            }
            catch(Exception ex)
            {
                tpLog.WriteLogError(this, szMethodName, ex.Message);
            }

            tpLog.WriteLogInfo(this, szMethodName, "CheckFiles End. ");
            return strFileMsg;
        }

        /// <summary>
        /// 根据指定的文件夹路径获取该文件夹内文件的个数
        /// </summary>
        /// <param name="dirPath">文件夹路径</param>
        /// <returns>返回文件的个数</returns>
        private int GetFilesCount(string dirPath)
        {
            // Counts files in dirPath and, through recursion, in every subfolder below it. A
            // folder that does not exist counts 0 and logs a warning. An exception while listing
            // is caught at the level where it happens, so that level returns what it had counted,
            // and the levels above keep going. Log entries use the name CheckFilesCount.
            string szMethodName = "CheckFilesCount";
            tpLog.WriteFunctionEnter(this, szMethodName, "");
            int iRetCount = 0;
            try
            {
                if(!Directory.Exists(dirPath))
                {
                    tpLog.WriteLogWarning(this, szMethodName, "The Check Path is not Exists, And Check Path is: " + dirPath);
                }
                else
                {
                    DirectoryInfo info = new DirectoryInfo(dirPath);
                    iRetCount += info.GetFiles().Length;
                    foreach(DirectoryInfo dir in info.GetDirectories())
                    {
                        iRetCount += GetFilesCount(dir.FullName);
                    }
                }

            }
            catch(Exception ex)
            {
                tpLog.WriteLogError(this, szMethodName, ex.Message);
            }


            tpLog.WriteFunctionExit(this, szMethodName, 0, "");
            return iRetCount;
        }
        #endregion

        #region Check DataBase
        /// <summary>
        /// Runs the SQL in taskContent and joins the first column of every returned row with
        /// commas: rows whose first values are 3 and 17 give "3,17". No rows give "None".
        /// PerformSQL returns an empty table on error, so a failed query is also reported as
        /// "None".
        /// </summary>
        private string CheckDataBase(ALNOTECCheckTask task)
        {
            string szMethodName = "CheckDataBase";
            tpLog.WriteLogInfo(this, szMethodName, "CheckDataBase Begin: ");
            string strResMsg = string.Empty;
            string resultMes = string.Empty;
            try
            {
                DataTable dt = PerformSQL(task.taskContent);
                if(dt.Rows.Count > 0)
                {
                    List<string> idList = new List<string>();
                    foreach(DataRow dr in dt.Rows)
                    {
                        idList.Add(dr[0].ToString());
                    }
                    resultMes = string.Join(",", idList.ToArray());
                }
                else
                {
                    resultMes = "None";
                }

                task.result = resultMes;
                strResMsg = string.Format("检查项:{0};  检查结果:{1} ", task.taskName, resultMes);
                tpLog.WriteLogWarning(this, szMethodName, strResMsg);
                if (IsUpload)
                {
                    GetTerminalEvent(task);
                }
            }
            catch(Exception ex)
            {
                tpLog.WriteLogError(this, szMethodName, ex.Message);
            }
            finally
            {
                tpLog.WriteLogInfo(this, szMethodName, "CheckDataBase End. ");
            }

            return strResMsg;
        }

        /// <summary>
        /// 创建一个OleDbConnection连接实例并返回该对象
        /// </summary>
        /// <returns></returns>
        private OleDbConnection CreateDbConnection()
        {
            // Gets a connection to the global TP database from the OleDb factory and opens it. On
            // failure the error is logged, and the return value is either null or a connection
            // that was not opened. The caller owns the connection and must dispose it.
            string szMethodName = "CreateDbConnection";
            tpLog.WriteLogInfo(this, szMethodName, "CreateDbConnection begin:");
            OleDbConnection nCon = null;
            try
            {
                TPDatabaseConnect jetDbInstance = TPDatabaseConnect.GetInstance<OleDbFactory>(TPBaseSysConfig.IdGlobalTPDatabase);
                nCon = (OleDbConnection)jetDbInstance.GetConnection(false);
                nCon.Open();

                tpLog.WriteLogWarning(this, szMethodName, "Connection DB successful -- ");
            }
            catch(Exception ex)
            {
                tpLog.WriteLogError(this, szMethodName, ex.Message);
            }

            return nCon;
        }

        /// <summary>
        /// Opens a fresh connection for each call and disposes it when Fill ends. The return value
        /// is never null. An empty DataTable comes back when the connection or the query fails,
        /// including when CreateDbConnection returned null, in which case CreateCommand throws and
        /// the catch logs it. strSQL runs as given, with no parameters.
        /// </summary>
        public DataTable PerformSQL(string strSQL)
        {
            string szMethodName = "PerformSQL";
            tpLog.WriteFunctionEnter(this, szMethodName, "");

            DataTable dtResult = new DataTable();

            try
            {
                using (OleDbConnection conn = CreateDbConnection())
                {
                    OleDbCommand cmd = conn.CreateCommand();
                    cmd.CommandText = strSQL;
                    OleDbDataAdapter olda = new OleDbDataAdapter(cmd);
                    olda.Fill(dtResult);
                }
                // Reached only when Fill succeeded, so this line marks a query that ran.
                tpLog.WriteLogWarning(this, szMethodName, string.Format("Perform SQL:{0} --", strSQL));

            }
            catch(Exception ex)
            {
                tpLog.WriteLogError(this, szMethodName, ex);
            }

            tpLog.WriteFunctionExit(this, szMethodName, 0, "");

            return dtResult;

        }

        /// <summary>
        /// 从数据库中查询出所有的门店号
        /// </summary>
        /// <returns></returns>
        public List<string> GetRetailStoreID()
        {
            // Reads the lRetailStoreID column of every RetailStore row as text, in the order the
            // database returns them. If the query fails or the column is missing, the error is
            // logged, and the list is empty or holds only the IDs read before the failure.
            string szMethodName = "GetRetailStoreID";
            tpLog.WriteFunctionEnter(this, szMethodName, "");
            List<string> retailStoreIDs = new List<string>();
            try
            {
                string strSql = @"select * from RetailStore";
                DataTable dt = PerformSQL(strSql);
                if(dt.Rows.Count > 0)
                {

                    foreach(DataRow item in dt.Rows)
                    {
                        retailStoreIDs.Add(item["lRetailStoreID"].ToString());
                    }
                }
                tpLog.WriteLogWarning(this, szMethodName, "------成功获取门店号，且门店个数为： " + retailStoreIDs.Count());

            }
            catch(Exception ex)
            {
                tpLog.WriteLogError(this, szMethodName, ex.Message);
            }
            tpLog.WriteFunctionExit(this, szMethodName, 0, "");
            return retailStoreIDs;
        }

        #endregion

        #region Check ColorInk
        /// <summary>
        /// Fetches the document at the host name stored for CartridgeURL in WebServiceConfig and
        /// builds one "color:pages; " pair per Consumable element. Example: Black with 250 pages
        /// and Cyan with 120 left give "Black:250; Cyan:120; ". An empty body still stores and
        /// uploads an empty result.
        /// </summary>
        private string CheckColorInk(ALNOTECCheckTask task)
        {
            string szMethodName = "CheckColorInk";
            tpLog.WriteLogInfo(this, szMethodName, "CheckColorInk Begin: ");
            string strResMsg = string.Empty;
            try
            {
                string szWSName = "CartridgeURL";
                WebServiceConfigAttributes csWSAttr = GetWebServiceConfig(szWSName);

                if (csWSAttr == null)
                {
                    tpLog.WriteLogError(this, szMethodName, "CartridgeURL is null, Please Check WebServiceConfig！ ", 0);
                    return strResMsg;
                }

                StringBuilder strbResult = new StringBuilder("");
                string body = GetResponseBody(csWSAttr.HostName);
                tpLog.WriteLogInfo(this, szMethodName, "hostname: " + csWSAttr.HostName);
                if(!string.IsNullOrEmpty(body))
                {
                    XmlDocument doc = new XmlDocument();
                    // With no resolver, LoadXml does not fetch external DTDs or entities named in
                    // the response.
                    doc.XmlResolver = null;
                    doc.LoadXml(body);
                    // The prefixes registered here are the ones used in the XPath strings below.
                    // Elements are matched by namespace URI, so the response may use other
                    // prefixes for the same namespaces.
                    XmlNamespaceManager nsmgr = new XmlNamespaceManager(doc.NameTable);
                    nsmgr.AddNamespace("dd", "http://www.hp.com/schemas/imaging/con/dictionaries/1.0/");
                    nsmgr.AddNamespace("dd2", "http://www.hp.com/schemas/imaging/con/dictionaries/2008/10/10");
                    nsmgr.AddNamespace("pudyn", "http://www.hp.com/schemas/imaging/con/ledm/productusagedyn/2007/12/11");
                    nsmgr.AddNamespace("xsi", "http://www.w3.org/2001/XMLSchema-instance");

                    XmlNodeList nodeList = doc.SelectNodes("//pudyn:Consumable", nsmgr);
                    if(nodeList != null)
                    {
                        foreach(XmlNode node in nodeList)
                        {
                            string color = string.Empty;
                            int count = 0;
                            XmlNode xmln_markerColor = node.SelectSingleNode("dd:MarkerColor", nsmgr);
                            XmlNode xmln_pagesRemaining = node.SelectSingleNode("dd:EstimatedPagesRemaining", nsmgr);
                            // A missing MarkerColor gives an empty color, and a missing
                            // EstimatedPagesRemaining gives 0. A non-numeric page count throws
                            // FormatException, which ends the check in the outer catch: no result
                            // is stored for this pass and an empty summary is returned.
                            if(xmln_markerColor != null)
                            {
                                color = xmln_markerColor.InnerText;
                            }
                            if(xmln_pagesRemaining != null)
                            {
                                count = Convert.ToInt32(xmln_pagesRemaining.InnerText);
                            }

                            strbResult.AppendFormat("{0}:{1}; ", color, count);
                        }

                    }

                    tpLog.WriteLogWarning(this, szMethodName, "获取查询结果：" + strbResult.ToString());
                }

                task.result = strbResult.ToString();
                strResMsg = string.Format("检查项:{0};检查结果:{1}", task.taskName, strbResult.ToString());
                tpLog.WriteLogWarning(this, szMethodName, strResMsg);
                if (IsUpload)
                {
                    GetTerminalEvent(task);
                }


            }
            catch(Exception ex)
            {
                tpLog.WriteLogError(this, szMethodName, ex.Message);
            }
            finally
            {
                tpLog.WriteLogInfo(this, szMethodName, "CheckColorInk end.");
            }

            return strResMsg;
        }


        /// <summary>
        /// Sends a GET with a 30-second timeout that offers gzip and deflate. The body is unpacked
        /// according to Content-Encoding: exactly "gzip" goes through GZipStream, anything
        /// containing "deflate" goes through DeflateStream, and the rest is read unchanged. Text is
        /// decoded with Encoding.Default. Any failure returns an empty string, including error
        /// statuses, which GetResponse raises as WebException.
        /// </summary>
        private string GetResponseBody(string url)
        {
            string szMethodName = "GetResponseBody";
            tpLog.WriteFunctionEnter(this, szMethodName, "GetResponseBody Begin:");
            string strBodyResult = string.Empty;
            try
            {
                HttpWebRequest webRequest = (HttpWebRequest)WebRequest.Create(url);
                webRequest.Timeout = 30000;
                webRequest.Method = "GET";
                webRequest.UserAgent = "Mozilla/4.0";
                webRequest.Headers.Add("Accept-Encoding", "gzip, deflate");
                HttpWebResponse rsp = (HttpWebResponse)webRequest.GetResponse();
                tpLog.WriteLogInfo(this, szMethodName, "webResponse.ContentEncoding：" + rsp.ContentEncoding);
                if(rsp.ContentEncoding.ToLower() == "gzip")
                {
                    using(Stream streamReceive = rsp.GetResponseStream())
                    {
                        using(GZipStream zipStream = new GZipStream(streamReceive, CompressionMode.Decompress))
                        {
                            using(StreamReader sr = new StreamReader(zipStream, Encoding.Default))
                            {
                                strBodyResult = sr.ReadToEnd();
                            }
                        }
                    }
                }
                else if(rsp.ContentEncoding.ToLower().Contains("deflate"))
                {
                    using(DeflateStream zipStream = new DeflateStream(rsp.GetResponseStream(), CompressionMode.Decompress))
                    {
                        using(StreamReader sr = new StreamReader(zipStream, Encoding.Default))
                        {
                            strBodyResult = sr.ReadToEnd();
                        }
                    }
                }
                else
                {
                    using(Stream streamReceive = rsp.GetResponseStream())
                    {
                        using(StreamReader sr = new StreamReader(streamReceive, Encoding.Default))
                        {
                            strBodyResult = sr.ReadToEnd();
                        }
                    }

                }
            }
            catch(Exception ex)
            {
                tpLog.WriteLogError(this, szMethodName, ex.Message);

            }
            tpLog.WriteFunctionEnter(this, szMethodName, "GetResponseBody End.");
            return strBodyResult;
        }

        #endregion

        #region Check Ink

        /// <summary>
        /// Loads the page at taskContent with HtmlAgilityPack and reads cells from the table whose
        /// class is mainContentArea: the supply status and level cells, and the label and value
        /// cells of rows 5 and 6. The result takes the form
        /// "status:level,label5:value5,label6:value6", with newlines removed. If an XPath finds
        /// nothing, InnerText on the null node throws, and the check ends in the catch with an
        /// empty summary.
        /// </summary>
        private string CheckInk(ALNOTECCheckTask task)
        {
            string szMethodName = "CheckInk";
            tpLog.WriteLogInfo(this, szMethodName, "CheckInk Begin: ");
            string strResMsg = string.Empty;
            try
            {
                var web = new HtmlWeb();
                var document = web.Load(task.taskContent);
                HtmlNode node = null;
                //判断对应 墨盒里墨的大概剩余值 判断是否没墨了或是墨盒不正常
                node = document.DocumentNode.SelectSingleNode("//table[@class='mainContentArea']//td[@class='SupplyName width65']");
                string status = node.InnerText.Trim().Replace(" ", "").Replace("\r\n", "");

                node = document.DocumentNode.SelectSingleNode("//table[@class='mainContentArea']//td[@class='SupplyName width35 alignRight']");
                // Spaces, &nbsp; entities, line breaks, '?' and '*' are stripped so that only the
                // level figure is left.
                string value = node.InnerText.Trim().Replace(" ", "").Replace("&nbsp;", "").Replace("\r\n", "").Replace("?", "").Replace("*", "");

                node = document.DocumentNode.SelectSingleNode("//table[@class='mainContentArea']//tr[5]/td[1]");
                string typeSerialNumber = node.InnerText.Trim().Replace(":", "");
                node = document.DocumentNode.SelectSingleNode("//table[@class='mainContentArea']//tr[5]/td[2]");
                string typeSerialNumberValue = node.InnerText.Trim();

                node = document.DocumentNode.SelectSingleNode("//table[@class='mainContentArea']//tr[6]/td[1]");
                string cartridgeSerialNumber = node.InnerText.Trim().Replace(" ", "").Replace("\r\n", "").Replace("*", "").Replace(":", "");
                node = document.DocumentNode.SelectSingleNode("//table[@class='mainContentArea']//tr[6]/td[2]");
                string cartridgeSerialNumberValue = node.InnerText.Trim();

                //检查结果
                task.result = string.Format("{0}:{1},{2}:{3},{4}:{5}", status, value, typeSerialNumber, typeSerialNumberValue,
                    cartridgeSerialNumber, cartridgeSerialNumberValue).Replace("\n", "");
                if(status != null && value != null)
                {
                    strResMsg = string.Format("检查项:{0};检查结果:{1}", task.taskName, task.result);
                    tpLog.WriteLogWarning(this, szMethodName, strResMsg);
                }
                else
                {
                    strResMsg = string.Format("检查项:{0};检查结果:{1}", task.taskName, "WebPage Connection faild -- ");
                    tpLog.WriteLogWarning(this, szMethodName, strResMsg);
                }
                if (IsUpload)
                {
                    GetTerminalEvent(task);
                }
            }
            catch(Exception ex)
            {
                tpLog.WriteLogError(this, szMethodName, ex.Message);
            }
            finally
            {
                tpLog.WriteLogInfo(this, szMethodName, "CheckInk end.");
            }

            return strResMsg;
        }
        #endregion

        #region Check CheckSoftware
        /// <summary>
        /// Lists installed programs from the Uninstall keys under HKLM; on a 64-bit OS it reads
        /// both the Wow6432Node view and the plain view and combines them. For each entry it copies
        /// the entry's text into task.result and its name into task.uuid, then uploads when
        /// enabled. The returned summary is the one built for the last entry, and it is empty when
        /// there are no entries.
        /// </summary>
        private string CheckSoftware(ALNOTECCheckTask task)
        {
            string szMethodName = "CheckSoftware";
            tpLog.WriteLogInfo(this, szMethodName, "CheckSoftware Begin:");
            string strResMsg = string.Empty;
            try
            {
                IEnumerable<ALNOTECCheckTask> softwareList = null;
                RegistryKey regkey = null;

                string x86 = "Software\\Microsoft\\Windows\\CurrentVersion\\Uninstall";
                string x64 = "Software\\Wow6432Node\\Microsoft\\Windows\\CurrentVersion\\Uninstall";
                if(Environment.Is64BitOperatingSystem)
                {
                    //x64
                    regkey = Registry.LocalMachine.OpenSubKey(x64);
                    GetSoftwareInfo(regkey);

                    List<ALNOTECCheckTask> list1 = GetSoftwareInfo(regkey);
                    //x86
                    regkey = Registry.LocalMachine.OpenSubKey(x86);
                    List<ALNOTECCheckTask> list2 = GetSoftwareInfo(regkey);

                    softwareList = list1.Union(list2);
                }
                else
                {
                    regkey = Registry.LocalMachine.OpenSubKey(x86);
                    softwareList = GetSoftwareInfo(regkey);
                }

                foreach(ALNOTECCheckTask taskitem in softwareList)
                {
                    if(taskitem.uuid != null)
                    {
                        tpLog.WriteLogWarning(this, szMethodName, "CheckSoftware sucessful!");
                        strResMsg = string.Format("检查项:{0};  检查结果:{1} ", task.taskName, taskitem.result);
                        tpLog.WriteLogWarning(this, szMethodName, strResMsg);
                    }
                    else
                    {
                        tpLog.WriteLogWarning(this, szMethodName, "CheckSoftware faild or no Software found!");
                        strResMsg = string.Format("检查项:{0};  检查结果:{1} ", task.taskName, "CheckSoftware faild or no Software found!");
                        tpLog.WriteLogWarning(this, szMethodName, strResMsg);
                    }
                    task.result = taskitem.result;
                    task.uuid = taskitem.uuid;
                    if (IsUpload)
                    {
                        GetTerminalEvent(task);
                    }
                }
                regkey.Close();


            }
            catch(Exception ex)
            {
                tpLog.WriteLogError(this, szMethodName, ex.Message);
            }
            tpLog.WriteLogInfo(this, szMethodName, "CheckSoftware End.");
            return strResMsg;
        }

        /// <summary>
        /// Keeps subkeys that have a DisplayName, that are not marked with ReleaseType "Security
        /// Update" or "Update", and that either lack an InstallDate or have one which, parsed as an
        /// integer, is above the fixed cutoff. Each kept entry has the result
        /// "SoftwareName:name,InstalledDate:date", with an empty date when none is set, and uuid
        /// set to the name. An InstallDate that int.Parse rejects ends the scan in the catch, and
        /// the entries gathered so far are returned.
        /// </summary>
        private List<ALNOTECCheckTask> GetSoftwareInfo(RegistryKey pregkey)
        {
            string szMethodName = "GetSoftwareInfo";
            tpLog.WriteFunctionEnter(this, szMethodName, "");
            List<ALNOTECCheckTask> retlist = new List<ALNOTECCheckTask>();

            object SoftwareName = null;
            object ReleaseType = null;
            object InstalledDate = null;

            RegistryKey pregInfo = null;
            try
            {
                string[] subkeyName = pregkey.GetSubKeyNames();
                foreach(string keyName in subkeyName)
                {
                    pregInfo = pregkey.OpenSubKey(keyName);
                    SoftwareName = pregInfo.GetValue("DisplayName");
                    ReleaseType = pregInfo.GetValue("ReleaseType");
                    InstalledDate = pregInfo.GetValue("InstallDate");

                    if(SoftwareName != null)
                    {
                        //过滤更新包
                        if(ReleaseType == null || (ReleaseType.ToString() != "Security Update" && ReleaseType.ToString() != "Update"))
                        {
                            //获取最新安装的软件
                            if(InstalledDate != null)
                            {
                                int currDate = int.Parse(InstalledDate.ToString());
                                if(currDate <= 20190830)
                                {
                                    continue;
                                }
                            }
                            else
                            {
                                InstalledDate = string.Empty;
                            }

                            retlist.Add(new ALNOTECCheckTask() { result = string.Format("SoftwareName:{0},InstalledDate:{1}", SoftwareName.ToString(), InstalledDate.ToString()), uuid = SoftwareName.ToString() });

                        }

                    }

                }
            }
            catch(Exception ex)
            {
                tpLog.WriteLogError(this, szMethodName, ex.Message);
            }

            tpLog.WriteFunctionExit(this, szMethodName, 0, "");
            return retlist;
        }

        #endregion

        #region Check Dll Version

        /// <summary>
        /// Install folder written by GetPath and read by GetDllFileList; GetPath has to run first
        /// in each check.
        /// </summary>
        string path = string.Empty;

        /// <summary>
        /// Reads the install folder, then for each DLL in its bin folder that passes the date
        /// filter, stores that file's text and name on the task and uploads it when enabled. The
        /// returned summary is the last one built, or empty when no file qualifies.
        /// </summary>
        private string CheckDllFile(ALNOTECCheckTask task)
        {
            string szMethodName = "CheckDllFile";
            tpLog.WriteLogInfo(this, szMethodName, "CheckDllFile Begin:");
            string strResMsg = string.Empty;
            try
            {
                GetPath();
                List<ALNOTECCheckTask> dllNames = GetDllFileList();

                foreach(ALNOTECCheckTask taskitem in dllNames)
                {
                    if(taskitem.uuid != null)
                    {
                        tpLog.WriteLogWarning(this, szMethodName, "CheckdllFile sucessful!");
                        strResMsg = string.Format("检查项:{0};  检查结果:{1}, ", task.taskName, taskitem.result);
                        tpLog.WriteLogWarning(this, szMethodName, strResMsg);
                    }
                    else
                    {
                        tpLog.WriteLogWarning(this, szMethodName, "CheckdllFile faild or no CheckdllFile found!");
                        strResMsg = string.Format("检查项:{0};  检查结果:{1} ", task.taskName, "CheckdllFile or no CheckdllFile found!");
                        tpLog.WriteLogWarning(this, szMethodName, strResMsg);
                    }

                    task.result = taskitem.result;
                    task.uuid = taskitem.uuid;
                    if (IsUpload)
                    {
                        GetTerminalEvent(task);
                    }
                }
            }
            catch(Exception ex)
            {
                tpLog.WriteLogError(this, szMethodName, ex.Message);
            }

            tpLog.WriteLogInfo(this, szMethodName, "CheckDll end.");
            return strResMsg;
        }

        /// <summary>
        /// "bin" is appended to path with no separator, so path must end with one: "C:\App\" gives
        /// "C:\App\bin". A file is kept when ".dll" appears anywhere in its name and its last write
        /// date, as a yyyyMMdd integer, is above the fixed cutoff. A missing folder, or a file
        /// whose FileVersion is null, ends the loop in the catch, and the entries gathered so far
        /// are returned.
        /// </summary>
        private List<ALNOTECCheckTask> GetDllFileList()
        {
            string szMethodName = "GetDllInfo";
            tpLog.WriteFunctionEnter(this, szMethodName, "");

            List<ALNOTECCheckTask> retlist = new List<ALNOTECCheckTask>();

            DirectoryInfo root = new DirectoryInfo(path + "bin");
            string DllName = string.Empty;
            string DllVersion = string.Empty;
            try
            {
                foreach(FileInfo f in root.GetFiles())
                {
                    DllName = f.Name;
                    DateTime lastUpdateTime = f.LastWriteTime;
                    if(DllName.Contains(".dll"))
                    {
                        int currDate = int.Parse(lastUpdateTime.ToString("yyyyMMdd"));
                        if(currDate > 20190830)
                        {
                            FileVersionInfo myFileVersion = FileVersionInfo.GetVersionInfo(path + "bin\\" + DllName);
                            DllVersion = myFileVersion.FileVersion;

                            retlist.Add(new ALNOTECCheckTask() { result = string.Format("DllName:{0},LastUpdateTime:{1},Version:{2}", DllName, lastUpdateTime.ToString("yyyyMMdd"), DllVersion.ToString()), uuid = DllName });
                        }
                    }
                }



            }
            catch(Exception ex)
            {
                tpLog.WriteLogError(this, szMethodName, ex.Message);
            }
            tpLog.WriteFunctionExit(this, szMethodName, 0, "");
            return retlist;
        }


        /// <summary>
        /// Reads the InstallationNode value from a fixed key under HKLM's Wow6432Node and stores it
        /// in path. If the value is missing, ToString throws; the error is logged and path keeps
        /// its previous value. Log entries use the name GetDllInfo.
        /// </summary>
        private void GetPath()
        {
            string szMethodName = "GetDllInfo";
            tpLog.WriteFunctionEnter(this, szMethodName, "");
            RegistryKey registry = Registry.LocalMachine.OpenSubKey(@"SOFTWARE\Wow6432Node\Wincor Nixdorf\TPDotnet");
            try
            {
                path = registry.GetValue("InstallationNode").ToString();
            }
            catch(Exception ex)
            {

                tpLog.WriteLogError(this, szMethodName, ex.Message);
            }
            registry.Close();
            tpLog.WriteFunctionExit(this, szMethodName, 0, "");
        }


        #endregion

        #region Get Event Methods

        /// <summary>
        /// Serializes the TerminalEvent rows returned by GetTerminalEventsFromDB to JSON with the
        /// shared JsonHelper and logs the text.
        /// </summary>
        private void UploadCheckResultToIMS()
        {
            string szMethodName = "UploadCheckResultToIMS";
            tpLog.WriteFunctionEnter(this, szMethodName, "");

            try
            {
                ALNOTECCheckEventUploadDataResponse response = GetTerminalEventsFromDB();
                string json = JsonFactory().DataConvertToJson(response);

                tpLog.WriteLogWarning(this, szMethodName, "上传IMS数据：" + json);
                Defines.WebServiceAddress(tpAppConfig);
            }
            catch(Exception ex)
            {
                tpLog.WriteLogError(this, szMethodName, ex.Message);
            }

            tpLog.WriteFunctionExit(this, szMethodName, 0, "");
        }

        /// <summary>
        /// Selects today's TerminalEvent rows whose lHostInterface is 0. CONVERT style 112 gives
        /// the SQL Server yyyyMMdd form, which matches the szDate format that SaveTaskToAdminDB
        /// writes. One response item is added for each row read, and an empty response is returned
        /// if the query fails.
        /// </summary>
        private ALNOTECCheckEventUploadDataResponse GetTerminalEventsFromDB()
        {
            string szMethodName = "GetTerminalEventsFromDB";
            tpLog.WriteFunctionEnter(this, szMethodName, "");
            ALNOTECCheckEventUploadDataResponse response = new ALNOTECCheckEventUploadDataResponse();

            try
            {
                using(OleDbConnection conn = CreateDbConnection())
                {
                    OleDbCommand cmd = conn.CreateCommand();
                    cmd.CommandText = "select * from TerminalEvent where szDate = CONVERT(varchar(10), GETDATE(), 112) and lHostInterface = 0";
                    OleDbDataReader reader = cmd.ExecuteReader();
                    if(response.Data == null)
                    {
                        response.Data = new List<ALNOTECCheckEventResponse>();
                    }
                    while(reader.Read())
                    {
                        ALNOTECCheckEventResponse itemResponse = new ALNOTECCheckEventResponse();

                        response.Data.Add(itemResponse);
                    }
                }
            }
            catch(Exception ex)
            {
                tpLog.WriteLogError(this, szMethodName, ex.Message);
            }

            tpLog.WriteFunctionExit(this, szMethodName, 0, "");
            return response;
        }
        #endregion

        #region Save and Exec Results

        /// <summary>
        /// 执行任务后 mss check任务到数据库中
        /// </summary>
        /// <param name="task"></param>
        private void SaveTaskToAdminDB(ALNOTECCheckTask task)
        {
            // Inserts one TerminalEvent row for the task, using the current store ID and the local
            // date (yyyyMMdd) and time (HHmmss). Null task fields are replaced with empty strings
            // so no parameter is null.
            string szMethodName = "SaveTaskToAdminDB";
            tpLog.WriteFunctionEnter(this, szMethodName, "");
            try
            {
                using(OleDbConnection conn = CreateDbConnection())
                {
                    OleDbCommand cmd = conn.CreateCommand();

                    string sqlStr = @"insert into TerminalEvent(lRetailStoreID, szDate, szTime, szTerminalID, szEventType, 
                                                szEventDesc, szContent, szResult, remark)
                                                values(?, ?, ?, ?, ?, ?, ?, ?, ?)";
                    // OleDb binds ? placeholders by position and ignores these names, so the
                    // AddWithValue calls must stay in the same order as the column list above.
                    cmd.Parameters.AddWithValue("@lRetailStoreID", CurrentRetailStoreID);
                    cmd.Parameters.AddWithValue("@szDate", DateTime.Now.ToString("yyyyMMdd"));
                    cmd.Parameters.AddWithValue("@szTime", DateTime.Now.ToString("HHmmss"));
                    cmd.Parameters.AddWithValue("@szTerminalID", task.taskID ?? string.Empty);
                    cmd.Parameters.AddWithValue("@szEventType", task.taskType ?? string.Empty);
                    cmd.Parameters.AddWithValue("@szEventDesc", task.taskName ?? string.Empty);
                    cmd.Parameters.AddWithValue("@szContent", task.taskContent ?? string.Empty);
                    cmd.Parameters.AddWithValue("@szResult", task.result ?? string.Empty);
                    cmd.Parameters.AddWithValue("@remark", task.remark ?? string.Empty);

                    tpLog.WriteLogWarning(this, szMethodName, "sqlStr:" + sqlStr);
                    cmd.CommandText = sqlStr;
                    if(cmd.ExecuteNonQuery() > 0)
                    {
                        tpLog.WriteLogWarning(this, szMethodName, string.Format("Save check task result to TPAdmin database secessful, Perform SQL:{0} --", sqlStr));
                    }

                }
            }
            catch(Exception ex)
            {
                tpLog.WriteLogError(this, szMethodName, ex);
            }

            tpLog.WriteFunctionExit(this, szMethodName, 0, "");
        }

        /// <summary>
        /// Posts one check result to the host stored for IMSWebService in WebServiceConfig. If no
        /// active row matches, HostName stays unset and InvokeWebService returns without posting.
        /// </summary>
        private void GetTerminalEvent(ALNOTECCheckTask task)
        {
            string szMethodName = "GetTerminalEvent";
            tpLog.WriteFunctionEnter(this, szMethodName, "");
            ALNOTECCheckEventResponse response = new ALNOTECCheckEventResponse();

            try
            {
                string szWSName = "IMSWebService";
                WebServiceConfigAttributes csWSAttr = GetWebServiceConfig(szWSName);

                if (csWSAttr == null)
                {
                    tpLog.WriteLogError(this, szMethodName, "UpdatePackagesInvalid is null, Please Check WebServiceConfig！ ", 0);
                    return;
                }

                #region 构造数据Response
                // Example: taskID "07" gives terminalId "T07"; a null taskID gives "T".
                response.terminalId = string.Format("T{0}",task.taskID);
                // Local time of the upload, not of the check, formatted as yyyy-MM-dd HH:mm:ss.
                response.checkDate = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss");
                response.inspectionItem = task.taskName;
                response.messages = task.result;
                response.storeInfo = CurrentRetailStoreID.ToString();
                response.type = task.taskTPdev;

                #endregion

                string json = JsonFactory().DataConvertToJson(response);

                tpLog.WriteLogWarning(this, szMethodName, "上传IMS数据：" + json);

                InvokeWebService(csWSAttr.HostName, json);

            }
            catch(Exception ex)
            {
                tpLog.WriteLogError(this, szMethodName, ex.Message);
            }

            tpLog.WriteFunctionExit(this, szMethodName, 0, "");
        }

        /// <summary>
        /// 调用IMS的WebService接口上传check信息
        /// </summary>
        /// <param name="URL"></param>
        /// <param name="postDataStr"></param>
        /// <returns></returns>
        private string InvokeWebService(string URL, string postDataStr)
        {
            string szMethodName = "InvokeWebService";
            string result = string.Empty;

            try
            {
                if(string.IsNullOrEmpty(URL) || string.IsNullOrEmpty(postDataStr))
                {
                    return result;
                }

                tpLog.WriteLogWarning(this, szMethodName, string.Format("URL:{0} / postDataStr:{1}", URL, postDataStr));

                HttpHelper httpHelper = HttpFactory(tpLog);

                result = httpHelper.HttpPostJsonRequest(URL, postDataStr);

                tpLog.WriteLogWarning(this, szMethodName, "Result:" + result);


            }
            catch(Exception ex)
            {
                tpLog.WriteLogError(this, szMethodName, ex.Message);
                result = string.Empty;
            }
            return result;
        }

        /// <summary>
        /// Reads the host, port, sender and a comma-separated list of recipients from the config;
        /// the subject carries the local date and time to the minute. A port that is not numeric
        /// makes Convert.ToInt32 throw, and the error is logged here, so no mail is sent for that
        /// pass.
        /// </summary>
        private void UploadCheckResultByEmail(string info)
        {
            string szMethodName = "UploadCheckResultByEmail";
            tpLog.WriteFunctionEnter(this, szMethodName, "");
            try
            {
                string EmailHost = Defines.EmailHostName(tpAppConfig);
                int EmailPort = Convert.ToInt32(Defines.EmailPort(tpAppConfig));
                string EmailuserAddress = Defines.EmailSendAddress(tpAppConfig);
                string[] EmailTo = Defines.EmailReceiveAddress(tpAppConfig).Split(',');
                string EmailSubject = "每日例检--" + DateTime.Now.ToString("yyyy年MM月dd日HH时mm分");
                SendEmail(EmailHost, EmailPort, EmailuserAddress, EmailTo, EmailSubject, info, "");
            }
            catch(Exception ex)
            {
                tpLog.WriteLogError(this, szMethodName, ex.Message);
            }
            tpLog.WriteFunctionExit(this, szMethodName, 0, "");
        }

        /// <summary>
        /// Sends one message over SMTP with SSL turned off. The body begins with the first IPv4
        /// address of this host; if the host has none, indexing the empty list throws and the mail
        /// is not sent. The using declarations dispose the message and the client when the try
        /// block ends. An attachment is added only for a non-empty path. Failures are logged and
        /// not rethrown.
        /// </summary>
        private void SendEmail(string EmailHost, int EmailPort, string EmailuserAddress, string[] EmailTo, string EmailSubject,
            string EmailBody, string EmailAttachmentsPath = "")
        {
            string szMethodName = "SendEmail";
            tpLog.WriteFunctionEnter(this, szMethodName, "");

            try
            {
                using SmtpClient client = new SmtpClient(EmailHost, EmailPort);
                client.EnableSsl = false;
                client.DeliveryMethod = SmtpDeliveryMethod.Network;    //邮件发送方式

                using MailMessage mailMessage = new MailMessage();
                mailMessage.From = new MailAddress(EmailuserAddress);
                for(int i = 0; i < EmailTo.Length; i++)
                {
                    mailMessage.To.Add(new MailAddress(EmailTo[i]));
                }
                mailMessage.Subject = EmailSubject;
                mailMessage.SubjectEncoding = Encoding.UTF8;

                List<string> ip_addresses = GetLocalIpAddress("InterNetwork");
                mailMessage.Body = "本次检查服务器IP地址：" + ip_addresses[0] + "\r\n" + EmailBody;
                mailMessage.BodyEncoding = Encoding.UTF8;

                mailMessage.Priority = MailPriority.High;

                if(!String.IsNullOrEmpty(EmailAttachmentsPath))
                {
                    mailMessage.Attachments.Add(new Attachment(EmailAttachmentsPath));
                }

                tpLog.WriteLogInfo(this, szMethodName, "准备发送邮件：");
                client.Send(mailMessage);
                tpLog.WriteLogWarning(this, szMethodName, string.Format("邮件信息已发送,邮件主题：\"{0}\"，邮件内容：{1}，收件人信息：{2}", mailMessage.Subject, mailMessage.Body, EmailTo.ToArray()));
            }
            catch(Exception ex)
            {
                tpLog.WriteLogError(this, szMethodName, ex);
            }
            tpLog.WriteFunctionExit(this, szMethodName, 0, "");
        }
        /// <summary>
        /// 获取本机所有的IP地址
        /// </summary>
        /// <param name="netType">IP地址类型：InterNetwork 和 InterNetworkV6</param>
        /// <returns></returns>
        public List<string> GetLocalIpAddress(string netType)
        {
            // netType is compared with the AddressFamily enum name, so "InterNetwork" selects IPv4
            // and "InterNetworkV6" selects IPv6, while an empty string returns every address. Any
            // other text, such as "ipv4", matches nothing and gives an empty list. Addresses keep
            // the order DNS returns.
            string strHostName = Dns.GetHostName(); //得到本机名 
            IPAddress[] addressList = Dns.GetHostAddresses(strHostName); //会返回所有地址，包括IPv4和IPv6 
            List<string> iplist = new List<string>();
            if(netType == string.Empty)
            {
                for(int i = 0; i < addressList.Length; i++)
                {
                    iplist.Add(addressList[i].ToString());
                }
            }
            else
            {
                for(int i = 0; i < addressList.Length; i++)
                {
                    if(addressList[i].AddressFamily.ToString() == netType)
                    {
                        iplist.Add(addressList[i].ToString());
                    }
                }
            }
            return iplist;
        }


        /// <summary>
        /// Looks up szHostName for the given service name, the current store ID and bActive equal
        /// to -1, using a connection from TPDB. The store ID, an int, is formatted into the SQL
        /// text, while the name is bound to the ? placeholder. If several rows match, the last one
        /// read wins. Nothing matching, or an error, returns an object whose HostName is unset,
        /// never null.
        /// </summary>
        public WebServiceConfigAttributes GetWebServiceConfig(string szWSName)
        {
            string szMethodName = "GetWebServiceConfig";
            WebServiceConfigAttributes retWSAttr = new WebServiceConfigAttributes();
            try
            {
                // Both using blocks dispose the connection and the command once the reader is
                // finished.
                using(OleDbConnection myConnection = (OleDbConnection)TPDB.GetConnectionToGlobalTPDB(false))
                using(OleDbCommand myCommand = new OleDbCommand())
                {
                    myCommand.Connection = myConnection;
                    myCommand.Connection.Open();

                    myCommand.CommandText = string.Format("SELECT szHostName FROM WebServiceConfig " +
                                                            "WHERE lRetailStoreID = {0} " +
                                                            "AND szWSName = ? " +
                                                            "AND bActive = -1", CurrentRetailStoreID);
                    myCommand.Parameters.AddWithValue("@szWSName", szWSName ?? string.Empty);
                    using OleDbDataReader myReader = myCommand.ExecuteReader();

                    while(myReader.Read())
                    {
                        retWSAttr.HostName = myReader["szHostName"].ToString();
                    }
                }
            }
            catch(Exception ex)
            {
                tpLog.WriteLogError(this, szMethodName, ex.Message);
            }

            return retWSAttr;
        }
        #endregion


        #endregion





    }
}
