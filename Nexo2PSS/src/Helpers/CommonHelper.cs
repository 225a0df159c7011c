/*
 * Helpers for a Windows Forms app. They load a SQL query result into an in-memory DataView, find
 * or create a per-user data folder, and select a combo box entry by value. String extensions
 * truncate text, produce a lowercase hex MD5 digest, and strip hyphens and spaces.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using System.IO;
using System.Linq;
using System.Text;
using System.Windows.Forms;
using System.Security.Cryptography;
using System.Reflection;

namespace Nexo2PSS.Helpers
{
    public class CommonHelper
    {

        /// <summary>
        /// The connection must already be open; it is neither opened nor closed here. The view
        /// wraps the table before any rows exist, and it shows the rows loaded afterwards.
        /// </summary>
        public static DataView GetDataView(SqlConnection connection, string sql)
        {
            DataTable dataTable = new DataTable();
            DataView dataView = new DataView(dataTable);

            using (SqlCommand command = connection.CreateCommand())
            {
                command.CommandText = sql;
                command.CommandTimeout = 240;
                using (SqlDataReader reader = command.ExecuteReader())
                {
                    // One buffer is reused for every row. Rows.Add copies the values into a new
                    // DataRow, so the next GetValues does not change rows already added.
                    object[] buffer = new object[reader.FieldCount];

                    for (int i = 0; i < reader.FieldCount; i++)
                    {
                        dataTable.Columns.Add(new DataColumn(reader.GetName(i), reader.GetFieldType(i)));
                    }

                    // BeginLoadData suspends notifications, index upkeep and constraint checks
                    // during the bulk load. EndLoadData turns them back on after the reader is
                    // done.
                    dataTable.BeginLoadData();
                    while (reader.Read())
                    {
                        reader.GetValues(buffer);
                        dataTable.Rows.Add(buffer);
                    }
                    reader.Close();
                    dataTable.EndLoadData();
                }
            }

            return dataView;
        }

        public static string GetUserDataPath()
        {
            // Per-user folder under the roaming ApplicationData root, named after the executing
            // assembly, for example "...\FENVEREN\Nexo2PSS\". It is created on first use.
            var appPath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "FENVEREN\\" + Assembly.GetExecutingAssembly().GetName().Name + "\\");
            if (!Directory.Exists(appPath))
            {
                Directory.CreateDirectory(appPath);
            }

            return appPath;
        }

        /// <summary>
        /// Items are compared by their string form, and a ComboItem is compared by its Value rather
        /// than its ToString. The first match wins; if nothing matches, the current selection is
        /// left as it is.
        /// </summary>
        public static void SelectItem(ComboBox combo, object value)
        {
            for (int i = 0; i < combo.Items.Count; i++)
            {
                string item = combo.Items[i].ToString();

                if (combo.Items[i] is ComboItem)
                {
                    item = (combo.Items[i] as ComboItem).Value?.ToString() ?? string.Empty;
                }

                // A null value, like a null ComboItem Value, is treated as an empty string, so it
                // matches only an item whose text or Value is empty.
                value = value ?? string.Empty;

                if (item == value.ToString())
                {
                    combo.SelectedIndex = i;
                    break;
                }
            }
        }
    }
    public static class StringExtensions
    {
        /// <summary>
        /// Null or empty text gives an empty string. For example, ("abcdef", 3) gives "abc" and
        /// ("ab", 3) gives "ab". A negative length makes Substring throw once the text is
        /// non-empty.
        /// </summary>
        public static string CutToLength(this string text, int length)
        {
            if (String.IsNullOrEmpty(text))
                return String.Empty;
            if (text.Length <= length)
                return text;
            else
                return text.Substring(0, length);
        }

        /// <summary>
        /// The text is hashed as UTF-8 bytes (ASCIIEncoding.UTF8 is the shared Encoding.UTF8). The
        /// result is a 32-character lowercase hex string. Any exception, including one for null
        /// text, returns an empty string instead.
        /// </summary>
        public static string MD5(this string text)
        {
            try
            {
                MD5CryptoServiceProvider md5 = new MD5CryptoServiceProvider();
                byte[] originalBytes = ASCIIEncoding.UTF8.GetBytes(text);
                byte[] encodedBytes = md5.ComputeHash(originalBytes);

                StringBuilder builder = new StringBuilder();
                foreach (byte b in encodedBytes)
                {   
                    builder.Append(b.ToString("x2").ToLower());
                }

                return builder.ToString();
            }
            catch{}

            return String.Empty;
        }

        /// <summary>
        /// Removes every hyphen and space, so "123-456 78 90" becomes "1234567890". Null input
        /// throws NullReferenceException.
        /// </summary>
        public static string RawNIP(this string NIP)
        {
            return NIP.Replace("-","").Replace(" ","");
        }
    }
}
