// Stand-in for Microsoft SQL Server: the few T-SQL to MariaDB rewrites the stand-in makes; not the real server.
using System;
using System.Text.RegularExpressions;

namespace SqlServerStandIn
{
    /// <summary>
    /// Rewrites only: [name] to `name`, ISNULL( to IFNULL(, GETDATE() to NOW(), and drops the schema
    /// prefix ModelDanychContainer. (bracketed or not). String literals are left as they are.
    /// </summary>
    static class SqlTranslator
    {
        static readonly Regex Tokens = new Regex(
            @"'(?:[^']|'')*'" +
            @"|(?:\[ModelDanychContainer\]|`ModelDanychContainer`|\bModelDanychContainer)\s*\." +
            @"|\[([^\]]*)\]" +
            @"|\bISNULL\s*\(" +
            @"|\bGETDATE\s*\(\s*\)",
            RegexOptions.IgnoreCase | RegexOptions.Compiled);

        public static string Translate(string sql)
        {
            return Tokens.Replace(sql, m =>
            {
                string v = m.Value;
                if (v[0] == '\'') return v;
                if (m.Groups[1].Success) return "`" + m.Groups[1].Value.Replace("`", "``") + "`";
                if (v.EndsWith(".")) return "";
                if (v.StartsWith("ISNULL", StringComparison.OrdinalIgnoreCase)) return "IFNULL(";
                return "NOW()";
            });
        }
    }
}
