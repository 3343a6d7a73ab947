/*
 * Reads the service's settings from the application configuration: a time interval, web service
 * upload settings, email settings and printer fields. Each public static getter starts a local
 * string at string.Empty, passes it by ref to TPApplConfig.GetUniqueParameterByXPath together with
 * one of the private XPath constants, and returns whatever the lookup left in it. Only
 * TimeInterval applies a default. The other getters return the raw value, which stays string.Empty
 * if the lookup does not assign it. Nothing is cached in this class, and all values come back as
 * strings, so callers do any parsing.
 */
namespace TaldeTix
{
    using System.ServiceProcess;
    using TPDotnet.Base.SystemEnvironment;
    using TPDotnet.Base.Service;
    using TPDotnet.Base.Utilities;

    /// <summary>
    /// Has no instance state: every member is const or static, so callers use it as
    /// Defines.Getter(config) with their own TPApplConfig.
    /// </summary>
    class Defines
    {   
        /// <summary>
        /// XPath keys into the configuration document; in XPath the leading // matches the element
        /// at any depth, so the element's position in the file does not change the lookup.
        /// </summary>
        private const string TIME_INTERVAL = "//TimeInterval";
        private const string WebService_IsUpload = "//WebService/IsUpload";//是否上送flag web service 1:上送 2:不送
        private const string WebService_Address = "//WebService/WebServiceAddress";
        private const string WebService_Key = "//WebService/WebServiceReportKey";
        private const string APP_Key = "//WebService/AppKey";

        /// <summary>
        /// Email settings group; each key below has exactly one getter in the email region.
        /// </summary>
        private const string EMAIL_IsSendEmail = "//Email/IsSendEmail";
        private const string EMAIL_HOSTNAME = "//Email/EmailHostName";
        private const string EMAIL_PORT = "//Email/EmailPort";
        private const string EMAIL_SENDADDRESS = "//Email/EmailSendAddress";
        private const string EMAIL_RECEIVEADDRESS = "//Email/EmailReceiveAddress";
        private const string EMAIL_USERNAME = "//Email/EmailUserName";
        private const string Email_PASSWORD = "//Email/EmailPassword";

        /// <summary>
        /// Most printer keys come in pairs, a name key and a matching *Value key, and each of the
        /// pair has its own getter in the printer region.
        /// </summary>
        private const string PRINTER_UrL = "//Printer/Url";
        private const string PRINTER_Title = "//Printer/Title";
        private const string PRINTER_TitleValue = "//Printer/TitleValue";
        private const string PRINTER_Status = "//Printer/Status";
        private const string PRINTER_StatusValue = "//Printer/StatusValue";
        private const string PRINTER_Remain = "//Printer/Remain";
        private const string PRINTER_RemainValue = "//Printer/RemainValue";
        private const string PRINTER_Usaged = "//Printer/Usaged";
        private const string PRINTER_UsagedValue = "//Printer/UsagedValue";
        private const string PRINTER_SerialNo = "//Printer/SerialNo";
        private const string PRINTER_SerialNoValue = "//Printer/SerialNoValue";
        private const string PRINTER_FirstInstallDate = "//Printer/FirstInstallDate";
        private const string PRINTER_FirstInstallDateValue = "//Printer/FirstInstallDateValue";
        private const string PRINTER_LastUsedDate = "//Printer/LastUsedDate";
        private const string PRINTER_LastUsedDateValue = "//Printer/LastUsedDateValue";

        /// <summary>
        /// Fallback for TimeInterval when the setting is missing or empty. It is kept as a string,
        /// like the config value, so callers parse the default and the configured value the same
        /// way.
        /// </summary>
        private const string DEFAULT_TIME_INTERVAL = "1";


        #region Business Rule Parameters
        /// <summary>
        /// Reads the interval text and substitutes the default when nothing usable came back. For
        /// example, a configured "5" returns "5", while an empty element returns "1". The unit is
        /// not fixed here; it depends on how the caller uses the value.
        /// </summary>
        public static string TimeInterval(TPApplConfig tpAppConfig)
        {
            string interval = string.Empty;
            tpAppConfig.GetUniqueParameterByXPath<string>(TIME_INTERVAL, ref interval);
            // The callee receives the variable by ref and may overwrite it, even with null, so
            // both null and "" fall back to the default. Whitespace such as " " is not trimmed and
            // is returned as is.
            if (interval == null || interval == "")
            {
                interval = DEFAULT_TIME_INTERVAL;
            }
            return interval;
        }
        #endregion

        #region WebService Parameters
        /// <summary>
        /// Returns the upload flag text unchanged; this method does no check against the flag
        /// values and gives no default, so a missing setting yields string.Empty and the caller
        /// decides what that means.
        /// </summary>
        public static string IsUpload(TPApplConfig tpAppConfig)
        {
            string uploadStatus = string.Empty;
            tpAppConfig.GetUniqueParameterByXPath<string>(WebService_IsUpload, ref uploadStatus);
            return uploadStatus;
        }

        /// <summary>
        /// Same read-and-return pattern as IsUpload. A missing address comes back as string.Empty,
        /// not null, unless the lookup itself assigns null.
        /// </summary>
        public static string WebServiceAddress(TPApplConfig tpAppConfig)
        {
            string serviceAddress = string.Empty;
            tpAppConfig.GetUniqueParameterByXPath<string>(WebService_Address, ref serviceAddress);
            return serviceAddress;
        }

        /// <summary>
        /// Reads a separate key from AppKey below, although both sit under the WebService element;
        /// the two are not interchangeable.
        /// </summary>
        public static string WebServiceKey(TPApplConfig tpAppConfig)
        {
            string serviceKey = string.Empty;
            tpAppConfig.GetUniqueParameterByXPath<string>(WebService_Key, ref serviceKey);
            return serviceKey;
        }

        public static string APPKey(TPApplConfig tpAppConfig)
        {
            string appKey = string.Empty;
            tpAppConfig.GetUniqueParameterByXPath<string>(APP_Key, ref appKey);
            return appKey;
        }
        #endregion

        #region email parameter
        /// <summary>
        /// Returns the email flag as raw text with no default, so an absent setting and an explicit
        /// empty value look the same to the caller.
        /// </summary>
        public static string IsSendEmail(TPApplConfig tpAppConfig)
        {
            string sendEmailStatus = string.Empty;
            tpAppConfig.GetUniqueParameterByXPath<string>(EMAIL_IsSendEmail, ref sendEmailStatus);
            return sendEmailStatus;
        }

        public static string EmailHostName(TPApplConfig tpAppConfig)
        {
            string HostName = string.Empty;
            tpAppConfig.GetUniqueParameterByXPath<string>(EMAIL_HOSTNAME, ref HostName);
            return HostName;
        }

        /// <summary>
        /// The port is returned as text; a caller converting it with int.Parse gets a
        /// FormatException when the setting is missing, because the result is then string.Empty.
        /// </summary>
        public static string EmailPort(TPApplConfig tpAppConfig)
        {
            string Port = string.Empty;
            tpAppConfig.GetUniqueParameterByXPath<string>(EMAIL_PORT, ref Port);
            return Port;
        }

        public static string EmailSendAddress(TPApplConfig tpAppConfig)
        {
            string SendAddress = string.Empty;
            tpAppConfig.GetUniqueParameterByXPath<string>(EMAIL_SENDADDRESS, ref SendAddress);
            return SendAddress;
        }

        public static string EmailReceiveAddress(TPApplConfig tpAppConfig)
        {
            string ReceiveAddress = string.Empty;
            tpAppConfig.GetUniqueParameterByXPath<string>(EMAIL_RECEIVEADDRESS, ref ReceiveAddress);
            return ReceiveAddress;
        }

        public static string EmailUserName(TPApplConfig tpAppConfig)
        {
            string UserName = string.Empty;
            tpAppConfig.GetUniqueParameterByXPath<string>(EMAIL_USERNAME, ref UserName);
            return UserName;
        }

        /// <summary>
        /// Returned exactly as it is stored in the configuration; this class does no decoding or
        /// transformation of it.
        /// </summary>
        public static string EmailPassword(TPApplConfig tpAppConfig)
        {
            string Password = string.Empty;
            tpAppConfig.GetUniqueParameterByXPath<string>(Email_PASSWORD, ref Password);
            return Password;
        }
        #endregion

        #region Printer parameters
        /// <summary>
        /// Returns the name part of the Title pair; the paired value comes from TitleValue, which
        /// reads a different key.
        /// </summary>
        public static string Title(TPApplConfig tpAppConfig)
        {
            string Title = string.Empty;
            tpAppConfig.GetUniqueParameterByXPath<string>(PRINTER_Title, ref Title);
            return Title;
        }

        public static string TitleValue(TPApplConfig tpAppConfig)
        {
            string TitleValue = string.Empty;
            tpAppConfig.GetUniqueParameterByXPath<string>(PRINTER_TitleValue, ref TitleValue);
            return TitleValue;
        }

        public static string Status(TPApplConfig tpAppConfig)
        {
            string Status = string.Empty;
            tpAppConfig.GetUniqueParameterByXPath<string>(PRINTER_Status, ref Status);
            return Status;
        }

        public static string StatusValue(TPApplConfig tpAppConfig)
        {
            string StatusValue = string.Empty;
            tpAppConfig.GetUniqueParameterByXPath<string>(PRINTER_StatusValue, ref StatusValue);
            return StatusValue;
        }

        /// <summary>
        /// Remain and RemainValue, like the other printer pairs, are read independently, so one can
        /// be set while the other comes back empty.
        /// </summary>
        public static string Remain(TPApplConfig tpAppConfig)
        {
            string Remain = string.Empty;
            tpAppConfig.GetUniqueParameterByXPath<string>(PRINTER_Remain, ref Remain);
            return Remain;
        }

        public static string RemainValue(TPApplConfig tpAppConfig)
        {
            string RemainValue = string.Empty;
            tpAppConfig.GetUniqueParameterByXPath<string>(PRINTER_RemainValue, ref RemainValue);
            return RemainValue;
        }

        public static string Usaged(TPApplConfig tpAppConfig)
        {
            string Usaged = string.Empty;
            tpAppConfig.GetUniqueParameterByXPath<string>(PRINTER_Usaged, ref Usaged);
            return Usaged;
        }

        public static string UsagedValue(TPApplConfig tpAppConfig)
        {
            string UsagedValue = string.Empty;
            tpAppConfig.GetUniqueParameterByXPath<string>(PRINTER_UsagedValue, ref UsagedValue);
            return UsagedValue;
        }

        public static string SerialNo(TPApplConfig tpAppConfig)
        {
            string SerialNo = string.Empty;
            tpAppConfig.GetUniqueParameterByXPath<string>(PRINTER_SerialNo, ref SerialNo);
            return SerialNo;
        }

        public static string SerialNoValue(TPApplConfig tpAppConfig)
        {
            string SerialNoValue = string.Empty;
            tpAppConfig.GetUniqueParameterByXPath<string>(PRINTER_SerialNoValue, ref SerialNoValue);
            return SerialNoValue;
        }

        /// <summary>
        /// The date is returned as text; no date parsing or format check happens in this class.
        /// </summary>
        public static string FirstInstallDate(TPApplConfig tpAppConfig)
        {
            string FirstInstallDate = string.Empty;
            tpAppConfig.GetUniqueParameterByXPath<string>(PRINTER_FirstInstallDate, ref FirstInstallDate);
            return FirstInstallDate;
        }

        public static string FirstInstallDateValue(TPApplConfig tpAppConfig)
        {
            string FirstInstallDateValue = string.Empty;
            tpAppConfig.GetUniqueParameterByXPath<string>(PRINTER_FirstInstallDateValue, ref FirstInstallDateValue);
            return FirstInstallDateValue;
        }

        public static string LastUsedDate(TPApplConfig tpAppConfig)
        {
            string LastUsedDate = string.Empty;
            tpAppConfig.GetUniqueParameterByXPath<string>(PRINTER_LastUsedDate, ref LastUsedDate);
            return LastUsedDate;
        }

        /// <summary>
        /// The last getter of the printer region; it follows the same pattern, returning
        /// string.Empty when the lookup does not assign.
        /// </summary>
        public static string LastUsedDateValue(TPApplConfig tpAppConfig)
        {
            string LastUsedDateValue = string.Empty;
            tpAppConfig.GetUniqueParameterByXPath<string>(PRINTER_LastUsedDateValue, ref LastUsedDateValue);
            return LastUsedDateValue;
        }
        #endregion
    }
}
