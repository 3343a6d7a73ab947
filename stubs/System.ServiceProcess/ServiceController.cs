// Stand-in for System.ServiceProcess.ServiceController, whose package works on Windows only: the
// services are the init scripts in /etc/init.d, or in the folder that TP_INITD_DIR names.
namespace System.ServiceProcess
{
    using System.Diagnostics;
    using System.IO;
    using System.Linq;

    public enum ServiceControllerStatus
    {
        Stopped = 1,
        Running = 4
    }

    public class ServiceController : IDisposable
    {
        private string szScriptPath;
        private ServiceControllerStatus? status;

        private ServiceController(string szScriptPath)
        {
            this.szScriptPath = szScriptPath;
        }

        public static ServiceController[] GetServices()
        {
            string szFolder = Environment.GetEnvironmentVariable("TP_INITD_DIR") ?? "/etc/init.d";
            if (!Directory.Exists(szFolder))
            {
                return new ServiceController[0];
            }
            return Directory.GetFiles(szFolder).Select(f => new ServiceController(f)).ToArray();
        }

        public string ServiceName
        {
            get
            {
                return Path.GetFileName(szScriptPath);
            }
        }

        /// <summary>
        /// Running while "<script> status" exits 0, else Stopped; read once, on first use.
        /// </summary>
        public ServiceControllerStatus Status
        {
            get
            {
                if (status == null)
                {
                    ProcessStartInfo info = new ProcessStartInfo(szScriptPath, "status");
                    info.RedirectStandardOutput = true;
                    info.RedirectStandardError = true;
                    using (Process process = Process.Start(info))
                    {
                        process.StandardOutput.ReadToEnd();
                        process.StandardError.ReadToEnd();
                        process.WaitForExit();
                        status = process.ExitCode == 0 ? ServiceControllerStatus.Running : ServiceControllerStatus.Stopped;
                    }
                }
                return status.Value;
            }
        }

        /// <summary>
        /// Holds no handle: the status script has ended by the time Status returns.
        /// </summary>
        public void Dispose()
        {
        }
    }
}
