// Stands in for SQL Server (a TDS server on SQLite): written from the TDS protocol and from what its callers
// send, not a real SQL Server. This file: SQLite table definitions for T-SQL CREATE TABLE (EF6's
// CreateDatabaseScript form and the scripted form with CONSTRAINT [PK_...] PRIMARY KEY), and the
// SQL Server functions the stand-in registers in SQLite.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using Microsoft.Data.Sqlite;

namespace TelleNo.Stubs.SqlServer
{
    static class Ddl
    {
        public static string CreateTable(CreateTableStatement create)
        {
            ColumnDefinition identity = create.Columns.FirstOrDefault(c => c.Identity);
            // SQL Server allows IDENTITY on one integer-typed column whether or not it is the key;
            // this stub rejects the table unless that column alone is the primary key, as SQLite
            // has AUTOINCREMENT only on an INTEGER PRIMARY KEY.
            if (identity != null && !(create.PrimaryKey.Count == 1 && string.Equals(create.PrimaryKey[0], identity.Name, StringComparison.OrdinalIgnoreCase)))
                throw new SqlError(102, "The SQL Server stand-in supports IDENTITY only on a column that is the whole primary key.", 15);
            var parts = create.Columns.Select(c => Column(c, c == identity)).ToList();
            if (create.PrimaryKey.Count > 0 && identity == null)
                parts.Add("PRIMARY KEY (" + string.Join(", ", create.PrimaryKey.Select(Translator.Quote)) + ")");
            foreach (List<string> unique in create.Uniques)
                parts.Add("UNIQUE (" + string.Join(", ", unique.Select(Translator.Quote)) + ")");
            foreach (ForeignKey key in create.ForeignKeys)
                parts.Add(ForeignKey(key));
            return "CREATE TABLE " + Translator.Quote(create.Table) + " (\n    " + string.Join(",\n    ", parts) + "\n)";
        }

        public static string Column(ColumnDefinition column, bool identityKey)
        {
            string sql = Translator.Quote(column.Name) + " " + column.Type.Declared(column.Identity);
            if (identityKey)
                sql += " PRIMARY KEY AUTOINCREMENT";
            if (column.NotNull)
                sql += " NOT NULL";
            if (column.Unique)
                sql += " UNIQUE";
            // All string and uniqueidentifier columns get SQLite's NOCASE, which folds only ASCII
            // letters, so 'É' and 'é' differ here, while SQL Server's case-insensitive collations
            // treat them as equal.
            if (column.Type.IsString || column.Type.Name == "uniqueidentifier")
                sql += " COLLATE NOCASE";
            if (column.Default != null)
            {
                var literal = column.Default as Literal;
                string value = literal != null && literal.Token != null && literal.Token.Kind == TokenKind.String && column.Type.IsDate
                    ? Translator.StringSql(Session.StoredDate(literal.Token.Text, column.Type))
                    : new Translator(null, null).Expression(column.Default, null);
                sql += " DEFAULT (" + value + ")";
            }
            return sql;
        }

        public static string ForeignKey(ForeignKey key)
        {
            string sql = (key.Name != null ? "CONSTRAINT " + Translator.Quote(key.Name) + " " : "")
                + "FOREIGN KEY (" + string.Join(", ", key.Columns.Select(Translator.Quote)) + ") REFERENCES " + Translator.Quote(key.References);
            if (key.ReferencedColumns.Count > 0)
                sql += " (" + string.Join(", ", key.ReferencedColumns.Select(Translator.Quote)) + ")";
            if (key.OnDelete != null)
                sql += " ON DELETE " + key.OnDelete;
            if (key.OnUpdate != null)
                sql += " ON UPDATE " + key.OnUpdate;
            return sql;
        }
    }

    /// <summary>SQL Server's built-in functions that SQLite lacks or names differently, registered on each connection.</summary>
    static class Functions
    {
        public static void Register(SqliteConnection connection, string dataDirectory, string catalog)
        {
            connection.CreateFunction("getdate", () => Stored(DateTime.Now));
            connection.CreateFunction("sysdatetime", () => Stored(DateTime.Now));
            connection.CreateFunction("getutcdate", () => Stored(DateTime.UtcNow));
            connection.CreateFunction("sysutcdatetime", () => Stored(DateTime.UtcNow));
            connection.CreateFunction("newid", () => Guid.NewGuid().ToString("D"));
            connection.CreateFunction("db_name", () => catalog);
            // SQL Server gives each database its own DB_ID (master is 1) and answers DB_ID() with
            // no argument for the current one; this stub returns 1 for any catalog whose file
            // exists and has no zero-argument form.
            connection.CreateFunction<string, object>("db_id", name => File.Exists(Path.Combine(dataDirectory, name + ".db")) ? (object)1L : null);
            connection.CreateFunction<object, object>("serverproperty", name => ServerProperty(Convert.ToString(name)));
            connection.CreateFunction<object, object, object>("charindex", (find, text) => CharIndex(find, text, 1L), true);
            connection.CreateFunction<object, object, object, object>("charindex", CharIndex, true);
            connection.CreateFunction<string, object, object, object>("dateadd", DateAdd, true);
            connection.CreateFunction<string, object, object>("datepart", (part, date) => IsNull(date) ? null : (object)DatePart(part, SqlType.ToDateTime(date)), true);
            connection.CreateFunction<string, object, object, object>("datediff", DateDiff, true);
            connection.CreateFunction<object, object>("year", date => IsNull(date) ? null : (object)(long)SqlType.ToDateTime(date).Year, true);
            connection.CreateFunction<object, object>("month", date => IsNull(date) ? null : (object)(long)SqlType.ToDateTime(date).Month, true);
            connection.CreateFunction<object, object>("day", date => IsNull(date) ? null : (object)(long)SqlType.ToDateTime(date).Day, true);
            connection.CreateFunction<object, object>("floor", x => IsNull(x) ? null : x is long ? x : Math.Floor(Convert.ToDouble(x, CultureInfo.InvariantCulture)), true);
            connection.CreateFunction<object, object>("ceiling", x => IsNull(x) ? null : x is long ? x : Math.Ceiling(Convert.ToDouble(x, CultureInfo.InvariantCulture)), true);
            connection.CreateFunction<object, object>("reverse", x => IsNull(x) ? null : new string(Convert.ToString(x, CultureInfo.InvariantCulture).Reverse().ToArray()), true);
            connection.CreateFunction<object, string, object>("tds_date", (x, type) => IsNull(x) ? null : Session.StoredDate(Convert.ToString(x, CultureInfo.InvariantCulture), SqlType.Parse(type, null, null)), true);
        }

        static bool IsNull(object value)
        {
            return value == null || value is DBNull;
        }

        static string Stored(DateTime value)
        {
            return value.ToString(SqlType.DateFormat, CultureInfo.InvariantCulture);
        }

        static object ServerProperty(string name)
        {
            switch ((name ?? "").ToLowerInvariant())
            {
                case "engineedition": return 3L;    // Enterprise (5 would be Azure SQL Database)
                case "productversion": return "11.0.2100.60";
                case "edition": return "Developer Edition (64-bit)";
                case "productlevel": return "RTM";
                case "servername":
                case "machinename": return "localhost";
                case "collation": return "SQL_Latin1_General_CP1_CI_AS";
                default: return null;
            }
        }

        static object CharIndex(object find, object text, object start)
        {
            if (IsNull(find) || IsNull(text))
                return null;
            string what = Convert.ToString(find, CultureInfo.InvariantCulture), where = Convert.ToString(text, CultureInfo.InvariantCulture);
            int from = Math.Max(0, (int)Convert.ToInt64(start, CultureInfo.InvariantCulture) - 1);
            if (from > where.Length)
                return 0L;
            // An empty search string yields the start position here, because IndexOf finds it at
            // once, while SQL Server's CHARINDEX returns 0 for it.
            return (long)where.IndexOf(what, from, StringComparison.OrdinalIgnoreCase) + 1;
        }

        static string Part(string part)
        {
            switch (part.ToLowerInvariant())
            {
                case "yy": case "yyyy": return "year";
                case "qq": case "q": return "quarter";
                case "mm": case "m": return "month";
                case "dy": case "y": return "dayofyear";
                case "dd": case "d": return "day";
                case "wk": case "ww": return "week";
                case "dw": case "w": return "weekday";
                case "hh": return "hour";
                case "mi": case "n": return "minute";
                case "ss": case "s": return "second";
                case "ms": return "millisecond";
                case "mcs": return "microsecond";
                case "ns": return "nanosecond";
                default: return part.ToLowerInvariant();
            }
        }

        static object DateAdd(string part, object number, object date)
        {
            if (IsNull(number) || IsNull(date))
                return null;
            DateTime value = SqlType.ToDateTime(date);
            long n = (long)Convert.ToDouble(number, CultureInfo.InvariantCulture);
            switch (Part(part))
            {
                case "year": value = value.AddYears((int)n); break;
                case "quarter": value = value.AddMonths((int)n * 3); break;
                case "month": value = value.AddMonths((int)n); break;
                case "dayofyear":
                case "day":
                case "weekday": value = value.AddDays(n); break;
                case "week": value = value.AddDays(n * 7); break;
                case "hour": value = value.AddHours(n); break;
                case "minute": value = value.AddMinutes(n); break;
                case "second": value = value.AddSeconds(n); break;
                case "millisecond": value = value.AddMilliseconds(n); break;
                case "microsecond": value = value.AddTicks(n * 10); break;
                case "nanosecond": value = value.AddTicks(n / 100); break;
                default: throw new SqlError(155, "'" + part + "' is not a recognized dateadd option.", 15);
            }
            return Stored(value);
        }

        static long DatePart(string part, DateTime value)
        {
            switch (Part(part))
            {
                case "year": return value.Year;
                case "quarter": return (value.Month - 1) / 3 + 1;
                case "month": return value.Month;
                case "dayofyear": return value.DayOfYear;
                case "day": return value.Day;
                case "week": return CultureInfo.InvariantCulture.Calendar.GetWeekOfYear(value, CalendarWeekRule.FirstDay, DayOfWeek.Sunday);
                // Weekday and week count from Sunday, as under SQL Server's default DATEFIRST 7;
                // unlike SQL Server, a SET DATEFIRST does not change them here.
                case "weekday": return (int)value.DayOfWeek + 1;
                case "hour": return value.Hour;
                case "minute": return value.Minute;
                case "second": return value.Second;
                case "millisecond": return value.Millisecond;
                case "microsecond": return value.Ticks % TimeSpan.TicksPerSecond / 10;
                case "nanosecond": return value.Ticks % TimeSpan.TicksPerSecond * 100;
                default: throw new SqlError(155, "'" + part + "' is not a recognized datepart option.", 15);
            }
        }

        static object DateDiff(string part, object start, object end)
        {
            if (IsNull(start) || IsNull(end))
                return null;
            DateTime a = SqlType.ToDateTime(start), b = SqlType.ToDateTime(end);
            switch (Part(part))
            {
                case "year": return (long)(b.Year - a.Year);
                case "quarter": return (long)((b.Year - a.Year) * 4 + (b.Month - 1) / 3 - (a.Month - 1) / 3);
                case "month": return (long)((b.Year - a.Year) * 12 + b.Month - a.Month);
                case "dayofyear":
                case "day":
                case "weekday": return (long)(b.Date - a.Date).TotalDays;
                case "week": return (long)((b.Date.AddDays(-(int)b.DayOfWeek) - a.Date.AddDays(-(int)a.DayOfWeek)).TotalDays / 7);
                case "hour": return Boundaries(a, b, TimeSpan.TicksPerHour);
                case "minute": return Boundaries(a, b, TimeSpan.TicksPerMinute);
                case "second": return Boundaries(a, b, TimeSpan.TicksPerSecond);
                case "millisecond": return Boundaries(a, b, TimeSpan.TicksPerMillisecond);
                case "microsecond": return Boundaries(a, b, 10);
                // SQL Server's DATEDIFF returns int and raises an overflow error past that range,
                // e.g. nanoseconds over about 2.1 seconds; this stub returns the full long.
                case "nanosecond": return (b.Ticks - a.Ticks) * 100;
                default: throw new SqlError(155, "'" + part + "' is not a recognized datediff option.", 15);
            }
        }

        static long Boundaries(DateTime a, DateTime b, long unit)
        {
            return b.Ticks / unit - a.Ticks / unit;
        }
    }
}
