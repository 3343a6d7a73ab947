// Stand-in for the TPDotnet.Base host framework's logger: every call writes one line to standard
// output with the time, the level, the logger's name, the method and the text.
namespace TPDotnet.Base.Utilities
{
    using System;

    public class TPBaseLogging
    {
        private string szLoggerName;

        public TPBaseLogging(string szName)
        {
            szLoggerName = szName;
        }

        public void WriteFunctionEnter(object caller, string szMethodName, string szText)
        {
            Write("ENTER", szMethodName, szText);
        }

        public void WriteFunctionExit(object caller, string szMethodName, int iReturnValue, string szText)
        {
            Write("EXIT", szMethodName, szText);
        }

        public void WriteLogDebug(object caller, string szMethodName, string szText)
        {
            Write("DEBUG", szMethodName, szText);
        }

        public void WriteLogInfo(object caller, string szMethodName, string szText)
        {
            Write("INFO", szMethodName, szText);
        }

        public void WriteLogWarning(object caller, string szMethodName, string szText)
        {
            Write("WARN", szMethodName, szText);
        }

        public void WriteLogWarning(object caller, string szMethodName, string szText, int iCode, int iLevel)
        {
            Write("WARN", szMethodName, szText);
        }

        public void WriteLogError(object caller, string szMethodName, string szText)
        {
            Write("ERROR", szMethodName, szText);
        }

        public void WriteLogError(object caller, string szMethodName, string szText, int iCode)
        {
            Write("ERROR", szMethodName, szText);
        }

        public void WriteLogError(object caller, string szMethodName, Exception ex)
        {
            Write("ERROR", szMethodName, ex.GetType().Name + ": " + ex.Message);
        }

        public void WriteLogError(object caller, string szMethodName, Exception ex, int iCode, int iLevel)
        {
            Write("ERROR", szMethodName, ex.GetType().Name + ": " + ex.Message);
        }

        private void Write(string szLevel, string szMethodName, string szText)
        {
            Console.WriteLine("{0:yyyy-MM-dd HH:mm:ss.fff} {1} {2} {3}: {4}", DateTime.Now, szLevel, szLoggerName, szMethodName, szText);
        }
    }
}
