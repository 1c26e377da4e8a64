// Stand-in for Microsoft SQL Server, not the real server: one client session, which runs the
// T-SQL of this project on SQLite. It translates only the T-SQL that src/data.cs, src/schema.sql
// and the test data use.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text.RegularExpressions;
using Microsoft.Data.Sqlite;

namespace SqlServerStandIn
{
    public class Result
    {
        public string[] Columns;
        public List<object[]> Rows = new List<object[]>();
    }

    public class Session : IDisposable
    {
        // One in-memory database shared by every session; each session keeps its own temp tables.
        const string Database = "Data Source=schooldb;Mode=Memory;Cache=Shared;Pooling=False";
        static readonly CultureInfo Invariant = CultureInfo.InvariantCulture;
        /// <summary>
        /// Only these three styles exist here, and CONVERT with any other style throws
        /// KeyNotFoundException, whereas SQL Server accepts many more styles.
        /// </summary>
        static readonly Dictionary<long, string> DateStyles = new Dictionary<long, string> { [23] = "yyyy-MM-dd", [112] = "yyyyMMdd", [108] = "HH:mm:ss" };

        // T-SQL rewritten into SQLite, in this order.
        static readonly (string Pattern, string Replacement)[] Rewrites =
        {
            (@"--[^\n]*", ""),
            (@"\b(CONVERT|DATENAME)\s*\(\s*(\w+(?:\(\d+\))?)\s*,", "$1('$2',"),
            (@"\bISNULL\s*\(", "IFNULL("),
            (@"\bCAST\s*\(((?:[^()]|\([^()]*\))*?)\s+AS\s+DATE\s*\)", "date($1)"),
            (@"'\s*\+", "' ||"),
            (@"\+\s*'", "|| '"),
            (@"\[dbo\]\.", ""),
            (@"#(\w+)", "temp.$1"),
        };

        readonly SqliteConnection db = new SqliteConnection(Database);

        public Session()
        {
            db.Open();
            // GETDATE here gives local time as text with milliseconds, where SQL Server gives a
            // datetime value.
            db.CreateFunction("GETDATE", () => DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fff", Invariant));
            db.CreateFunction("YEAR", (object value) => (object)ToDate(value)?.Year);
            db.CreateFunction("MONTH", (object value) => (object)ToDate(value)?.Month);
            // The first argument is ignored, so every DATENAME call gives the month name, unlike
            // SQL Server, which gives the date part that argument names.
            db.CreateFunction("DATENAME", (string part, object value) => ToDate(value)?.ToString("MMMM", Invariant));
            db.CreateFunction("FORMAT", (object value, string format) => Format(value, format));
            db.CreateFunction("CONVERT", (string type, object value) => Convert(type, value, null));
            db.CreateFunction("CONVERT", (string type, object value, long style) => Convert(type, value, style));
        }

        /// <summary>
        /// Runs a batch with the given parameters and returns its first result set, or null.
        /// DECLARE, SET and SELECT @v = ... keep variables that later statements read.
        /// </summary>
        public Result Execute(string batch, IDictionary<string, object> parameters)
        {
            var variables = new Dictionary<string, object>(parameters, StringComparer.OrdinalIgnoreCase);
            Result first = null;
            // Statements are split apart only at ';' or before a DROP TABLE, whereas SQL Server
            // needs no separator between statements.
            foreach (string sql in Rewrites.Aggregate(batch, (text, rule) => Regex.Replace(text, rule.Pattern, rule.Replacement, RegexOptions.IgnoreCase))
                .Split(';').SelectMany(part => Regex.Split(part, @"(?=\bDROP\s+TABLE\b)", RegexOptions.IgnoreCase))
                .Where(part => !string.IsNullOrWhiteSpace(part)))
            {
                Match declare = Regex.Match(sql, @"^\s*DECLARE\s+(@\w+)", RegexOptions.IgnoreCase);
                Match assign = Regex.Match(sql, @"^\s*(?:SET|SELECT)\s+(@\w+)\s*=(.*)$", RegexOptions.IgnoreCase | RegexOptions.Singleline);
                if (declare.Success)
                    variables[declare.Groups[1].Value] = null;
                else if (assign.Success)
                {
                    // The last row's value wins; no row leaves the variable as it was.
                    Result values = Run("SELECT " + assign.Groups[2].Value, variables);
                    if (values.Rows.Count > 0)
                        variables[assign.Groups[1].Value] = values.Rows[values.Rows.Count - 1][0];
                }
                else
                {
                    Result result = Run(sql, variables);
                    if (first == null && result.Columns.Length > 0)
                        first = result;
                }
            }
            return first;
        }

        Result Run(string sql, Dictionary<string, object> variables)
        {
            using (SqliteCommand command = new SqliteCommand(sql, db))
            {
                foreach (string name in Regex.Matches(sql, @"@\w+").Select(m => m.Value).Distinct())
                {
                    if (!variables.TryGetValue(name, out object value))
                        throw new InvalidOperationException($"Must declare the scalar variable \"{name}\".");
                    command.Parameters.AddWithValue(name, value ?? DBNull.Value);
                }
                using (SqliteDataReader reader = command.ExecuteReader())
                {
                    var result = new Result { Columns = Enumerable.Range(0, reader.FieldCount).Select(reader.GetName).ToArray() };
                    while (reader.Read())
                    {
                        var row = new object[reader.FieldCount];
                        reader.GetValues(row);
                        result.Rows.Add(row);
                    }
                    return result;
                }
            }
        }

        static DateTime? ToDate(object value)
        {
            if (!(value is string text))
                return null;
            return DateTime.TryParseExact(text, new[] { "yyyyMMdd HH:mm:ss", "yyyyMMdd" }, Invariant, DateTimeStyles.None, out DateTime date)
                ? date : DateTime.Parse(text, Invariant);
        }

        static string Format(object value, string format)
        {
            if (value is string)
                return ToDate(value)?.ToString(format, Invariant);
            return value is DBNull || value == null ? null : System.Convert.ToDecimal(value, Invariant).ToString(format, Invariant);
        }

        // CONVERT(DATETIME, x), CONVERT(VARCHAR, x[, style]) and CONVERT(CHAR(n), x[, style]).
        static string Convert(string type, object value, long? style)
        {
            if (value is DBNull || value == null)
                return null;
            if (type.Equals("DATETIME", StringComparison.OrdinalIgnoreCase))
                return ToDate(value)?.ToString("yyyy-MM-dd HH:mm:ss.fff", Invariant);
            string text = style == null ? System.Convert.ToString(value, Invariant) : ToDate(value)?.ToString(DateStyles[style.Value], Invariant);
            Match length = Regex.Match(type, @"\((\d+)\)");
            return length.Success && text.Length > int.Parse(length.Groups[1].Value) ? text.Substring(0, int.Parse(length.Groups[1].Value)) : text;
        }

        public void Dispose() => db.Dispose();
    }
}
