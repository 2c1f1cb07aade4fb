/*
 * Holds the parts of a SQL Server connection string as separate properties and converts between
 * the two forms with SqlConnectionStringBuilder.
 */
using System.Data.SqlClient;

namespace TeldaVan.Core.Project
{
    public class StoredConnection
    {
        public string Server { get; set; }
        public string Database { get; set; }
        public bool IntegratedSecurity { get; set; } = true;
        public string Login { get; set; }
        public string Password { get; set; }

        public string ConnectionString
        {
            get
            {
                // Only the parts that are set are written. A null server becomes an empty data
                // source, and with integrated security off and no login the string carries no
                // credentials.
                var builder = new SqlConnectionStringBuilder { DataSource = Server ?? "" };
                if (!string.IsNullOrEmpty(Database))
                    builder.InitialCatalog = Database;
                if (IntegratedSecurity)
                    builder.IntegratedSecurity = true;
                else if (!string.IsNullOrEmpty(Login))
                {
                    builder.UserID = Login;
                    builder.Password = Password ?? "";
                }
                return builder.ConnectionString;
            }
        }

        public static StoredConnection Parse(string connectionString)
        {
            // A malformed string makes the builder throw. Missing keys come back as empty strings,
            // and integrated security as false.
            var builder = new SqlConnectionStringBuilder(connectionString);
            return new StoredConnection { Server = builder.DataSource, Database = builder.InitialCatalog, IntegratedSecurity = builder.IntegratedSecurity, Login = builder.UserID, Password = builder.Password };
        }
    }
}
