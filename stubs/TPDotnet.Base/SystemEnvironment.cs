// Stand-in for the TPDotnet.Base host framework's system and store settings.
namespace TPDotnet.Base.SystemEnvironment
{
    using System;
    using System.IO;

    public static class TPBaseSysConfig
    {
        /// <summary>
        /// The working directory, which holds the settings file and the databases.
        /// </summary>
        public static string BaseDirectory
        {
            get
            {
                return Directory.GetCurrentDirectory();
            }
        }

        public static string IdGlobalTPDatabase
        {
            get
            {
                return "TPAdmin";
            }
        }
    }

    public class TPStoreConfig
    {
        /// <summary>
        /// This machine's store id, from the environment setting TP_STORE_ID; 0 when unset.
        /// </summary>
        public int MyStoreId
        {
            get
            {
                int iStoreId;
                int.TryParse(Environment.GetEnvironmentVariable("TP_STORE_ID"), out iStoreId);
                return iStoreId;
            }
        }
    }
}
