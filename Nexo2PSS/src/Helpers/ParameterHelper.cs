/*
 * Loads and saves a ParametersModel split across two stores. ExportDirectory goes into a per-user
 * registry key, and the whole model goes as JSON into a ParametryOnline row keyed by the assembly
 * name. Read fills ExportDirectory from the registry first. If a database row exists, Read
 * replaces the whole model with the deserialized JSON. Both methods need an open connection.
 */
using System;
using System.Data.SqlClient;
using Nexo2PSS.Models;
using Microsoft.Win32;
using System.IO;
using Newtonsoft.Json;
using System.Reflection;

namespace Nexo2PSS.Helpers
{
    public class ParameterHelper
    {
        /// <summary>
        /// Relative path under HKEY_CURRENT_USER, built from the executing assembly's name, so each
        /// assembly keeps its own key.
        /// </summary>
        private static string _keyName = @"SOFTWARE\FENVEREN\" + Assembly.GetExecutingAssembly().GetName().Name + @"\Parameters";
        public static ParametersModel Read(SqlConnection connection)
        {
            ParametersModel result = new ParametersModel();
            // CreateSubKey opens the key or creates it, so even a read leaves the key in place.
            // The default "" yields an empty directory when the value is missing.
            using (RegistryKey key = Registry.CurrentUser.CreateSubKey(_keyName))
            {
                if (key != null)
                {
                    result.ExportDirectory = key.GetValue("Directory", "").ToString();
                }
            }

            using (SqlCommand command = connection.CreateCommand())
            {
                command.CommandText = "SELECT Wartosc FROM [ModelDanychContainer].[ParametryOnline] WHERE LiniaProduktow = '" + Assembly.GetExecutingAssembly().GetName().Name + "'";
                object scalar = command.ExecuteScalar();
                if (scalar != null && !Convert.IsDBNull(scalar))
                {
                    using (StringReader reader = new StringReader(scalar.ToString()))
                    {
                        JsonSerializer serializer = new JsonSerializer();
                        // The result object is replaced rather than merged. The registry directory
                        // read above is discarded, and properties absent from the JSON keep their
                        // type defaults.
                        result = (ParametersModel)serializer.Deserialize(reader, typeof(ParametersModel));
                    }
                }
            }

            return result;
        }

        public static void Write(SqlConnection connection, ParametersModel parameters)
        {
            using (RegistryKey key = Registry.CurrentUser.CreateSubKey(_keyName))
            {
                if (key != null)
                {
                    // RegistryKey.SetValue throws on a null value, so ExportDirectory must be
                    // non-null here.
                    key.SetValue("Directory", parameters.ExportDirectory);
                }
            }

            string serialized = String.Empty;

            using (StringWriter writer = new StringWriter())
            {
                // False booleans and null strings are left out of the JSON. Read restores them as
                // type defaults, so the round trip gives the same values.
                JsonSerializer serializer = new JsonSerializer(){
                    Formatting              = Formatting.None, 
                    DefaultValueHandling    = DefaultValueHandling.Ignore,
                    NullValueHandling       = NullValueHandling.Ignore};

                serializer.Serialize(writer, parameters);
                serialized = writer.ToString();
            }

            using (SqlCommand command = connection.CreateCommand())
            {
                command.CommandText = "SELECT Id FROM [ModelDanychContainer].[ParametryOnline] WHERE LiniaProduktow = '" + Assembly.GetExecutingAssembly().GetName().Name + "'";
                object scalar = command.ExecuteScalar();
                // Inserts when no row exists yet and otherwise updates. Wersja, Zakres and Klucz
                // are written only on insert, and an update changes only Wartosc and the
                // timestamp.
                if (scalar == null || Convert.IsDBNull(scalar))
                {
                    command.CommandText = @"INSERT INTO [ModelDanychContainer].[ParametryOnline] (LiniaProduktow, Zakres, Klucz, Wersja, Wartosc, OstatniaAktualizacja)";
                    command.CommandText += @" VALUES(@LiniaProduktow, 'Parameters', 'AcceptanceParameters', @Wersja, @Wartosc, GETDATE())";
                }
                else
                {
                    command.CommandText = @"UPDATE [ModelDanychContainer].[ParametryOnline] SET Wartosc=@Wartosc, OstatniaAktualizacja=GETDATE() WHERE LiniaProduktow=@LiniaProduktow";
                }

                // Parameters are added after the command text is chosen. The same SqlCommand
                // serves both the INSERT and the UPDATE, and @Wersja is supplied either way.
                command.Parameters.AddWithValue("@LiniaProduktow", Assembly.GetExecutingAssembly().GetName().Name);
                command.Parameters.AddWithValue("@Wersja", Assembly.GetExecutingAssembly().GetName().Version.ToString());
                command.Parameters.AddWithValue("@Wartosc", serialized);

                command.ExecuteNonQuery();
            }
        }
    }
}
