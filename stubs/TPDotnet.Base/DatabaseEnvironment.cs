// Stand-in for the TPDotnet.Base host framework's database access: database "<id>" is the SQLite
// file <BaseDirectory>/<id>.db, reached through the SQLite3 ODBC driver.
namespace TPDotnet.Base.DatabaseEnvironment
{
    using System.Data.OleDb;
    using System.IO;
    using TPDotnet.Base.SystemEnvironment;

    public class TPDatabaseConnect
    {
        private OleDbFactory factory;
        private string szConnectionString;

        private TPDatabaseConnect(OleDbFactory factory, string szConnectionString)
        {
            this.factory = factory;
            this.szConnectionString = szConnectionString;
        }

        public static TPDatabaseConnect GetInstance<T>(string szDatabaseId) where T : OleDbFactory, new()
        {
            string szFile = Path.Combine(TPBaseSysConfig.BaseDirectory, szDatabaseId + ".db");
            return new TPDatabaseConnect(new T(), "Driver=SQLite3;Database=" + szFile);
        }

        /// <summary>
        /// A new connection to the database, opened when bOpen is true.
        /// </summary>
        public OleDbConnection GetConnection(bool bOpen)
        {
            OleDbConnection connection = factory.CreateConnection(szConnectionString);
            if (bOpen)
            {
                connection.Open();
            }
            return connection;
        }
    }

    public class TPDatabase
    {
        public OleDbConnection GetConnectionToGlobalTPDB(bool bOpen)
        {
            return TPDatabaseConnect.GetInstance<OleDbFactory>(TPBaseSysConfig.IdGlobalTPDatabase).GetConnection(bOpen);
        }
    }

    public class WebServiceConfigAttributes
    {
        public string HostName
        {
            get;
            set;
        }
    }
}
