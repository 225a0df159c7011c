/*
 * Holds SQL Server connection settings and serializes them through ISerializable, storing each
 * string as Base64 of its UTF-8 bytes and the flag as a plain boolean. The deserialization
 * constructor reads the same five keys that GetObjectData writes, so the two must change together.
 * CreateConnectionString turns the settings into a connection string for a database whose catalog
 * name is Database prefixed with "Nexo_". ConnectionTest uses that string to open a connection and
 * run a probe query.
 */
using System;
using System.Runtime.Serialization;
using System.Text;
using System.Data.SqlClient;
using System.Windows.Forms;

namespace Nexo2PSS.Helpers
{
    [Serializable]
    public class DatabaseHelper : ISerializable
    {
        public String DataSource                { get; set; }
        public Boolean IntegratedSecurity       { get; set; }
        public String User                      { get; set; }
        public String Password                  { get; set; }
        public String Database                  { get; set; }

        public DatabaseHelper()
        {
        }

        /// <summary>
        /// Each string is Base64-decoded and then read as UTF-8. A value that is not valid Base64
        /// makes Convert.FromBase64String throw a FormatException.
        /// </summary>
        public DatabaseHelper(SerializationInfo info, StreamingContext ctxt)
        {
            System.Text.UTF8Encoding encoding           = new UTF8Encoding();
            DataSource                                  = encoding.GetString(Convert.FromBase64String((String)info.GetValue("DataSource", typeof(String))));

            IntegratedSecurity                          = (Boolean)info.GetValue("IntegratedSecurity", typeof(Boolean));
            User                                        = encoding.GetString(Convert.FromBase64String((String)info.GetValue("User", typeof(String))));
            Password                                    = encoding.GetString(Convert.FromBase64String((String)info.GetValue("Password", typeof(String))));
            Database                                    = encoding.GetString(Convert.FromBase64String((String)info.GetValue("Database", typeof(String))));
        }
        
        /// <summary>
        /// UTF8Encoding.GetBytes throws on null. DataSource, User, Password and Database must all
        /// be non-null before serialization, even when IntegratedSecurity makes User and Password
        /// unused.
        /// </summary>
        public void GetObjectData(SerializationInfo info, StreamingContext ctxt)
        {
            System.Text.UTF8Encoding encoding           = new UTF8Encoding();
            info.AddValue("DataSource", Convert.ToBase64String(encoding.GetBytes(DataSource)));
            
            info.AddValue("IntegratedSecurity", IntegratedSecurity);
            info.AddValue("User", Convert.ToBase64String(encoding.GetBytes(User)));
            info.AddValue("Password", Convert.ToBase64String(encoding.GetBytes(Password)));
            info.AddValue("Database", Convert.ToBase64String(encoding.GetBytes(Database)));
        }

        /// <summary>
        /// An empty string is returned when DataSource or Database is empty, or when
        /// IntegratedSecurity is false and User is empty. For example, DataSource "srv" and
        /// Database "Firma" with integrated security give "Data Source=srv;Initial
        /// Catalog=Nexo_Firma;Integrated Security=SSPI;Connection Timeout=0;". A timeout of 0 waits
        /// indefinitely while connecting.
        /// </summary>
        public String CreateConnectionString()
        {
            String connectionString = String.Empty;

            if (String.IsNullOrEmpty(DataSource) || String.IsNullOrEmpty(Database))
            {
                return connectionString;
            }

            if (IntegratedSecurity)
            {
                connectionString = "Data Source=" + DataSource + ";Initial Catalog=Nexo_" + Database + ";Integrated Security=SSPI;Connection Timeout=0;";
            }
            else if (!String.IsNullOrEmpty(User))
            {
                connectionString = "Data Source=" + DataSource + ";Initial Catalog=Nexo_" + Database + ";User Id=" + User + ";Password=" + Password + ";Connection Timeout=0;";

            }

            return connectionString;
        }

        /// <summary>
        /// Returns true only when the connection opens and the query's first NIP is neither null
        /// nor DBNull. Any exception gives false, including the one thrown for an empty connection
        /// string.
        /// </summary>
        public Boolean ConnectionTest()
        {
            Boolean result = false;

            try
            {
                using (SqlConnection connection = new SqlConnection(CreateConnectionString()))
                {
                    connection.Open();
                    using (SqlCommand command = connection.CreateCommand())
                    {
                        command.CommandText = "SELECT [NIP] FROM [ModelDanychContainer].[Podmioty] WHERE [Podtyp] = 11";
                        object scalar = command.ExecuteScalar();
                        result = scalar != null && !Convert.IsDBNull(scalar);
                    }
                }
            }
            catch (Exception)
            {
                result = false;
            }

            return result;
        }
    }
}
