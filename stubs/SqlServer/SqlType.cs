// Stands in for SQL Server (a TDS server on SQLite): written from the TDS protocol and from what its callers
// send, not a real SQL Server. This file: the T-SQL data types the stand-in reports, how their values are
// kept in SQLite, and how they are read back.
//
// Storage in SQLite: integers and bit as INTEGER, decimal/money/float as REAL (NUMERIC affinity), strings
// as TEXT compared case-insensitively (COLLATE NOCASE, like SQL Server's default CI collation), date and
// time types as TEXT "yyyy-MM-dd HH:mm:ss.fffffff" (so they compare and sort as text), uniqueidentifier as
// lower-case TEXT, varbinary as BLOB. The T-SQL type is the column's declared type in the SQLite file, so
// it survives; "(max)" is written "(-1)". An IDENTITY column must be declared INTEGER to be SQLite's rowid:
// "INTEGER" there means int and "integer" means bigint.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text;

namespace TelleNo.Stubs.SqlServer
{
    sealed class SqlType
    {
        public readonly string Name;      // canonical lower-case T-SQL name
        public readonly int Length;       // characters or bytes for strings and binaries, -1 = max
        public readonly byte Precision;   // decimal precision
        public readonly byte Scale;       // decimal scale, fractional second digits of datetime2 and time

        public static readonly SqlType Int = new SqlType("int");
        public static readonly SqlType BigInt = new SqlType("bigint");
        public static readonly SqlType Bit = new SqlType("bit");
        public static readonly SqlType Float = new SqlType("float");
        public static readonly SqlType DateTime = new SqlType("datetime");
        public static readonly SqlType DateTime2 = new SqlType("datetime2", 0, 0, 7);
        public static readonly SqlType Guid = new SqlType("uniqueidentifier");
        public static readonly SqlType NVarCharMax = new SqlType("nvarchar", -1);
        public static readonly SqlType VarBinaryMax = new SqlType("varbinary", -1);
        public static readonly SqlType Identity = new SqlType("decimal", 0, 38, 0);

        /// <summary>The type of a NULL literal: any other type wins over it.</summary>
        public static readonly SqlType Null = new SqlType("null");

        public const string DateFormat = "yyyy-MM-dd HH:mm:ss.fffffff";

        static readonly Dictionary<string, string> Aliases = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase)
        {
            { "int", "int" }, { "integer", "int" }, { "bigint", "bigint" }, { "smallint", "smallint" },
            { "tinyint", "tinyint" }, { "bit", "bit" }, { "decimal", "decimal" }, { "numeric", "decimal" },
            { "dec", "decimal" }, { "money", "money" }, { "smallmoney", "money" }, { "float", "float" },
            { "real", "real" }, { "double", "float" }, { "nvarchar", "nvarchar" }, { "varchar", "nvarchar" },
            { "nchar", "nvarchar" }, { "char", "nvarchar" }, { "ntext", "nvarchar" }, { "text", "nvarchar" },
            { "sysname", "nvarchar" }, { "xml", "nvarchar" }, { "datetime", "datetime" },
            { "smalldatetime", "datetime" }, { "datetime2", "datetime2" }, { "datetimeoffset", "datetime2" },
            { "date", "date" }, { "time", "time" }, { "uniqueidentifier", "uniqueidentifier" },
            { "varbinary", "varbinary" }, { "binary", "varbinary" }, { "image", "varbinary" },
            { "rowversion", "varbinary" }, { "timestamp", "varbinary" },
        };

        // SQL Server's data type precedence, highest first (the type of a mixed expression).
        static readonly string[] Precedence =
        {
            "datetime2", "datetime", "date", "time", "float", "real", "decimal", "money", "bigint", "int",
            "smallint", "tinyint", "bit", "uniqueidentifier", "nvarchar", "varbinary", "null",
        };

        public SqlType(string name, int length = 0, byte precision = 0, byte scale = 0)
        {
            Name = name;
            Length = length;
            Precision = precision;
            Scale = scale;
        }

        public bool IsString { get { return Name == "nvarchar"; } }
        public bool IsDate { get { return Name == "datetime" || Name == "datetime2" || Name == "date" || Name == "time"; } }
        public bool IsInteger { get { return Name == "int" || Name == "bigint" || Name == "smallint" || Name == "tinyint"; } }
        public bool IsNull { get { return Name == "null"; } }

        /// <summary>
        /// A T-SQL type from its name and the arguments in brackets (null when none are given); null for a
        /// name that is not a type.
        /// </summary>
        public static SqlType Parse(string name, string arg1, string arg2)
        {
            string canonical;
            if (!Aliases.TryGetValue(name, out canonical))
                return null;
            string lower = name.ToLowerInvariant();
            bool max = string.Equals(arg1, "max", StringComparison.OrdinalIgnoreCase) || arg1 == "-1";
            int n = max || arg1 == null ? 0 : int.Parse(arg1, CultureInfo.InvariantCulture);
            switch (canonical)
            {
                case "nvarchar":
                    if (lower == "ntext" || lower == "text" || lower == "xml" || max)
                        return NVarCharMax;
                    if (lower == "sysname")
                        return new SqlType("nvarchar", 128);
                    if (arg1 == null)
                        return new SqlType("nvarchar", 30);
                    return n > 4000 ? NVarCharMax : new SqlType("nvarchar", n);
                case "varbinary":
                    if (lower == "image" || max)
                        return VarBinaryMax;
                    if (lower == "rowversion" || lower == "timestamp")
                        return new SqlType("varbinary", 8);
                    return new SqlType("varbinary", arg1 == null ? 30 : Math.Min(n, 8000));
                case "decimal":
                    return new SqlType("decimal", 0, (byte)(arg1 == null ? 18 : n),
                        (byte)(arg2 == null ? 0 : int.Parse(arg2, CultureInfo.InvariantCulture)));
                case "float":
                    return arg1 != null && n <= 24 ? new SqlType("real") : Float;
                case "datetime2":
                case "time":
                    return new SqlType(canonical, 0, 0, (byte)(arg1 == null ? 7 : n));
                default:
                    return new SqlType(canonical);
            }
        }

        /// <summary>The type of a column from the type declared in the SQLite file (see the top of this file).</summary>
        public static SqlType FromDeclared(string declared)
        {
            if (string.IsNullOrEmpty(declared))
                return null;
            if (declared == "INTEGER")
                return Int;
            if (declared == "integer")
                return BigInt;
            string name = declared, arg1 = null, arg2 = null;
            int open = declared.IndexOf('(');
            if (open > 0)
            {
                name = declared.Substring(0, open).Trim();
                string[] args = declared.Substring(open + 1).TrimEnd(')', ' ').Split(',');
                arg1 = args[0].Trim();
                arg2 = args.Length > 1 ? args[1].Trim() : null;
            }
            return Parse(name, arg1, arg2);
        }

        /// <summary>The declared type written into the SQLite file for a column of this type.</summary>
        public string Declared(bool identity)
        {
            if (identity)
                return Name == "bigint" ? "integer" : "INTEGER";
            switch (Name)
            {
                case "nvarchar":
                case "varbinary":
                    return Name + "(" + Length + ")";
                case "decimal":
                    return "decimal(" + Precision + "," + Scale + ")";
                case "datetime2":
                case "time":
                    return Name + "(" + Scale + ")";
                default:
                    return Name;
            }
        }

        public override string ToString()
        {
            return Declared(false);
        }

        /// <summary>The type of an expression mixing two types: the higher in SQL Server's precedence.</summary>
        public static SqlType Merge(SqlType a, SqlType b)
        {
            if (a == null || b == null)
                return a ?? b;
            if (a.Name == b.Name)
            {
                if (a.IsString || a.Name == "varbinary")
                    return a.Length == -1 || b.Length == -1 ? new SqlType(a.Name, -1) : new SqlType(a.Name, Math.Max(a.Length, b.Length));
                if (a.Name == "decimal")
                {
                    int scale = Math.Max(a.Scale, b.Scale);
                    int digits = Math.Max(a.Precision - a.Scale, b.Precision - b.Scale);
                    return new SqlType("decimal", 0, (byte)Math.Min(38, digits + scale), (byte)scale);
                }
                return a.Scale >= b.Scale ? a : b;
            }
            return Array.IndexOf(Precedence, a.Name) <= Array.IndexOf(Precedence, b.Name) ? a : b;
        }

        /// <summary>A value as SQLite keeps it: long, double, string, byte[] or null.</summary>
        public static object ToStorage(object value)
        {
            if (value == null || value is DBNull)
                return null;
            if (value is bool)
                return (bool)value ? 1L : 0L;
            if (value is int || value is long || value is short || value is byte)
                return Convert.ToInt64(value);
            if (value is decimal || value is double || value is float)
                return Convert.ToDouble(value);
            if (value is System.DateTime)
                return ((System.DateTime)value).ToString(DateFormat, CultureInfo.InvariantCulture);
            if (value is DateTimeOffset)
                return ((DateTimeOffset)value).DateTime.ToString(DateFormat, CultureInfo.InvariantCulture);
            if (value is TimeSpan)
                return new System.DateTime(1900, 1, 1).Add((TimeSpan)value).ToString(DateFormat, CultureInfo.InvariantCulture);
            if (value is System.Guid)
                return ((System.Guid)value).ToString("D");
            return value;
        }

        /// <summary>
        /// A value read from SQLite (or from a bound variable) as the .NET value of this type: int, long,
        /// short, byte, bool, decimal, double, float, string, DateTime, TimeSpan, Guid or byte[]; null for NULL.
        /// </summary>
        public object FromStorage(object value)
        {
            if (value == null || value is DBNull)
                return null;
            switch (Name)
            {
                case "int": return checked((int)ToLong(value));
                case "bigint": return ToLong(value);
                case "smallint": return checked((short)ToLong(value));
                case "tinyint": return checked((byte)ToLong(value));
                case "bit": return value is string ? (((string)value).Trim() == "1" || string.Equals(((string)value).Trim(), "true", StringComparison.OrdinalIgnoreCase)) : ToDouble(value) != 0;
                case "decimal": return Math.Round(ToDecimal(value), Scale, MidpointRounding.AwayFromZero);
                case "money": return Math.Round(ToDecimal(value), 4, MidpointRounding.AwayFromZero);
                case "float": return ToDouble(value);
                case "real": return (float)ToDouble(value);
                case "nvarchar":
                    if (value is byte[])
                        return Encoding.UTF8.GetString((byte[])value);
                    if (value is double)
                        return ((double)value).ToString("R", CultureInfo.InvariantCulture);
                    return Convert.ToString(value, CultureInfo.InvariantCulture);
                case "datetime":
                case "datetime2":
                case "date":
                    {
                        System.DateTime d = ToDateTime(value);
                        return Name == "date" ? d.Date : d;
                    }
                case "time": return ToDateTime(value).TimeOfDay;
                case "uniqueidentifier":
                    return value is byte[] ? new System.Guid((byte[])value) : System.Guid.Parse(Convert.ToString(value, CultureInfo.InvariantCulture));
                case "varbinary":
                    return value is byte[] ? value : Encoding.UTF8.GetBytes(Convert.ToString(value, CultureInfo.InvariantCulture));
                default:
                    return value;
            }
        }

        static long ToLong(object value)
        {
            if (value is double)
                return (long)Math.Truncate((double)value);
            if (value is string)
                return (long)decimal.Parse((string)value, NumberStyles.Float, CultureInfo.InvariantCulture);
            return Convert.ToInt64(value, CultureInfo.InvariantCulture);
        }

        static double ToDouble(object value)
        {
            return Convert.ToDouble(value, CultureInfo.InvariantCulture);
        }

        static decimal ToDecimal(object value)
        {
            if (value is string)
                return decimal.Parse((string)value, NumberStyles.Float, CultureInfo.InvariantCulture);
            if (value is double)
                return decimal.Parse(((double)value).ToString("R", CultureInfo.InvariantCulture), NumberStyles.Float, CultureInfo.InvariantCulture);
            return Convert.ToDecimal(value, CultureInfo.InvariantCulture);
        }

        static readonly string[] DateFormats =
        {
            "yyyy-MM-dd HH:mm:ss.FFFFFFF", "yyyy-MM-ddTHH:mm:ss.FFFFFFF", "yyyy-MM-dd", "yyyyMMdd",
            "yyyyMMdd HH:mm:ss.FFFFFFF", "HH:mm:ss.FFFFFFF", "yyyy-MM-dd HH:mm", "yyyy-MM-ddTHH:mm",
        };

        public static System.DateTime ToDateTime(object value)
        {
            if (value is System.DateTime)
                return (System.DateTime)value;
            string text = Convert.ToString(value, CultureInfo.InvariantCulture).Trim();
            System.DateTime result;
            if (System.DateTime.TryParseExact(text, DateFormats, CultureInfo.InvariantCulture, DateTimeStyles.None, out result))
                return result;
            return System.DateTime.Parse(text, CultureInfo.InvariantCulture);
        }
    }
}
