/*
 * Sends a JSON body by HTTP POST and hands back the response text, logging entry, exit and any
 * failure through the TPBaseLogging instance the constructor receives; a failed request gives an
 * empty string instead of an exception.
 */
namespace BeltaNex.Utils
{
    using System;
    using System.IO;
    using System.Net;
    using System.Text;
    using TPDotnet.Base.Utilities;

    public class HttpHelper
    {
        TPBaseLogging tpLog;

        public HttpHelper(TPBaseLogging tpLog)
        {
            this.tpLog = tpLog;
        }

        /// <summary>
        /// POSTs json as UTF-8 application/json to url and returns the response body; a failed
        /// request is logged and gives "".
        /// </summary>
        public string HttpPostJsonRequest(string url, string json)
        {
            string szMethodName = "HttpPostJsonRequest";
            tpLog.WriteFunctionEnter(this, szMethodName, "");
            string strBodyResult = string.Empty;
            try
            {
                byte[] data = Encoding.UTF8.GetBytes(json);
                HttpWebRequest webRequest = (HttpWebRequest)WebRequest.Create(url);
                // In milliseconds, so 30 s, for both GetRequestStream and GetResponse.
                webRequest.Timeout = 30000;
                webRequest.Method = "POST";
                webRequest.ContentType = "application/json; charset=utf-8";
                // A byte count, not a character count: a non-ASCII character such as 中 takes three
                // UTF-8 bytes.
                webRequest.ContentLength = data.Length;
                using (Stream streamSend = webRequest.GetRequestStream())
                {
                    streamSend.Write(data, 0, data.Length);
                }

                using (HttpWebResponse rsp = (HttpWebResponse)webRequest.GetResponse())
                {
                    using (StreamReader sr = new StreamReader(rsp.GetResponseStream(), Encoding.UTF8))
                    {
                        strBodyResult = sr.ReadToEnd();
                    }
                }
            }
            catch (Exception ex)
            {
                // GetResponse also throws WebException for 4xx and 5xx statuses, so those end here
                // too and return "", just as an empty body would.
                tpLog.WriteLogError(this, szMethodName, ex.Message);
            }
            tpLog.WriteFunctionExit(this, szMethodName, 0, "");
            return strBodyResult;
        }
    }
}
