// Stands in for SQL Server (a TDS server on SQLite): written from the TDS protocol and from what its callers
// send, not a real SQL Server. This file: one client connection's database session - the SQLite
// connection to the catalog's file, running parsed T-SQL statements one by one with the batch's variables
// bound as SQLite parameters, stored procedures (kept as their CREATE PROCEDURE text in the table
// __procedures of the same file), transactions, SCOPE_IDENTITY/@@ROWCOUNT, and SQL Server's error numbers
// for what SQLite reports.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using Microsoft.Data.Sqlite;

namespace TelleNo.Stubs.SqlServer
{
    /// <summary>A T-SQL variable or parameter: its type and its value as SQLite keeps it.</summary>
    sealed class Variable
    {
        public SqlType Type;
        public object Value;
    }

    /// <summary>Where a session's results go (the TDS response).</summary>
    interface IResultSink
    {
        /// <summary>A result set; the values are .NET values of the column types. count: false under SET NOCOUNT ON.</summary>
        void Rows(List<ResultColumn> columns, List<object[]> rows, bool count);

        /// <summary>An INSERT, UPDATE or DELETE done (command: the TDS command code); count -1 under SET NOCOUNT ON.</summary>
        void Affected(ushort command, long count);
    }

    sealed class Session : IDisposable
    {
        public const string VersionText = "Microsoft SQL Server 2012 - 11.0.2100.60 (stand-in on SQLite)";
        const string ProcedureTable = "__procedures";

        public readonly string Catalog;
        readonly string dataDirectory;
        readonly SqliteConnection connection;
        readonly Dictionary<string, List<ResultColumn>> tables = new Dictionary<string, List<ResultColumn>>(StringComparer.OrdinalIgnoreCase);

        public bool NoCount;
        public long RowCount;
        public object LastIdentity;     // long, or null before the first IDENTITY insert

        public static bool Verbose;

        sealed class Frame
        {
            public Dictionary<string, Variable> Variables;
            public int? ReturnStatus;
        }

        public Session(string dataDirectory, string catalog)
        {
            // An empty Initial Catalog always opens master.db here, whereas SQL Server uses the
            // login's default database.
            if (string.IsNullOrEmpty(catalog))
                catalog = "master";
            if (catalog.IndexOfAny(Path.GetInvalidFileNameChars()) >= 0 || catalog.StartsWith(".", StringComparison.Ordinal))
                throw new SqlError(4060, "Cannot open database \"" + catalog + "\" requested by the login. The login failed.", 11);
            Catalog = catalog;
            this.dataDirectory = dataDirectory;
            connection = new SqliteConnection(new SqliteConnectionStringBuilder
            {
                DataSource = Path.Combine(dataDirectory, catalog + ".db"),
                DefaultTimeout = 30,
                Pooling = false,
            }.ToString());
            // Opening creates the catalog's file when it does not exist, so any catalog name that
            // is usable as a file name logs in to a new, empty database. SQL Server instead
            // refuses a catalog that does not exist, with error 4060, which this code raises only
            // for names it cannot use as a file.
            connection.Open();
            Run("PRAGMA journal_mode=WAL");
            Run("PRAGMA foreign_keys=ON");
            Functions.Register(connection, dataDirectory, catalog);
        }

        public void Dispose()
        {
            connection.Dispose();
        }

        public bool InTransaction
        {
            get { return SQLitePCL.raw.sqlite3_get_autocommit(connection.Handle) == 0; }
        }

        public void Begin()
        {
            if (!InTransaction)
                Run("BEGIN IMMEDIATE");
        }

        public void Commit()
        {
            if (InTransaction)
                Run("COMMIT");
        }

        public void Rollback()
        {
            if (InTransaction)
                Run("ROLLBACK");
        }

        /// <summary>What sp_reset_connection does when a pooled connection is taken again.</summary>
        public void Reset(bool keepTransaction)
        {
            // Only NOCOUNT and the open transaction are reset. SQL Server's sp_reset_connection
            // also drops temporary tables and restores the other SET options.
            NoCount = false;
            if (!keepTransaction)
                Rollback();
        }

        // ---- catalog ----

        /// <summary>The columns of a table with their T-SQL types; null when there is no such table.</summary>
        public List<ResultColumn> TableColumns(string[] name)
        {
            // Only the last part of a multi-part name picks the table, so schema and database
            // parts are ignored except when choosing a system view. SQL Server resolves those
            // parts.
            string table = name[name.Length - 1];
            List<ResultColumn> columns;
            string view = SystemView(name);
            if (view != null)
                return SystemViews[view].Select(c => new ResultColumn { Name = c.Key, Type = c.Value }).ToList();
            if (tables.TryGetValue(table, out columns))
                return columns;
            columns = new List<ResultColumn>();
            using (var command = new SqliteCommand("SELECT name, type, pk FROM pragma_table_info(@t)", connection))
            {
                command.Parameters.AddWithValue("@t", table);
                using (var reader = command.ExecuteReader())
                {
                    while (reader.Read())
                    {
                        string declared = reader.GetString(1);
                        columns.Add(new ResultColumn
                        {
                            Name = reader.GetString(0),
                            Type = SqlType.FromDeclared(declared),
                            Identity = (declared == "INTEGER" || declared == "integer") && reader.GetInt64(2) > 0,
                        });
                    }
                }
            }
            if (columns.Count == 0)
                return null;
            tables[table] = columns;
            return columns;
        }

        /// <summary>A table source in SQLite's FROM clause.</summary>
        public string TableSql(string[] name, string alias)
        {
            string view = SystemView(name);
            if (view == null)
                return Translator.Quote(name[name.Length - 1]) + (alias != null ? " AS " + Translator.Quote(alias) : "");
            string tables = "FROM sqlite_master WHERE type = 'table' AND name NOT LIKE 'sqlite%' AND name <> '" + ProcedureTable + "'";
            string sql;
            switch (view)
            {
                case "sys.databases":
                    sql = string.Join(" UNION ALL ", Directory.GetFiles(dataDirectory, "*.db").OrderBy(f => f).Select((f, i) =>
                        "SELECT " + Translator.StringSql(Path.GetFileNameWithoutExtension(f)) + " AS name, " + (i + 1) + " AS database_id"));
                    break;
                case "sys.tables":
                    sql = "SELECT name, rowid AS object_id, 1 AS schema_id " + tables;
                    break;
                default:
                    // INFORMATION_SCHEMA.TABLES lists base tables only, all under schema dbo,
                    // whereas SQL Server also lists views, with their real schemas.
                    sql = "SELECT " + Translator.StringSql(Catalog) + " AS TABLE_CATALOG, 'dbo' AS TABLE_SCHEMA, name AS TABLE_NAME, 'BASE TABLE' AS TABLE_TYPE " + tables;
                    break;
            }
            return "(" + sql + ") AS " + Translator.Quote(alias ?? name[name.Length - 1]);
        }

        /// <summary>The catalog views EF6 looks at (database existence, model tables), as columns and types.</summary>
        static readonly Dictionary<string, KeyValuePair<string, SqlType>[]> SystemViews = new Dictionary<string, KeyValuePair<string, SqlType>[]>
        {
            { "sys.databases", new[] { Pair("name", new SqlType("nvarchar", 128)), Pair("database_id", SqlType.Int) } },
            { "sys.tables", new[] { Pair("name", new SqlType("nvarchar", 128)), Pair("object_id", SqlType.Int), Pair("schema_id", SqlType.Int) } },
            { "information_schema.tables", new[] { Pair("TABLE_CATALOG", new SqlType("nvarchar", 128)), Pair("TABLE_SCHEMA", new SqlType("nvarchar", 128)),
                Pair("TABLE_NAME", new SqlType("nvarchar", 128)), Pair("TABLE_TYPE", new SqlType("nvarchar", 10)) } },
        };

        static KeyValuePair<string, SqlType> Pair(string name, SqlType type)
        {
            return new KeyValuePair<string, SqlType>(name, type);
        }

        static string SystemView(string[] name)
        {
            if (name.Length < 2)
                return null;
            string view = (name[name.Length - 2] + "." + name[name.Length - 1]).ToLowerInvariant();
            return SystemViews.ContainsKey(view) ? view : null;
        }

        // ---- running statements ----

        /// <summary>Runs a batch (or sp_executesql's statement) with the given variables.</summary>
        public void ExecuteBatch(string sql, Dictionary<string, Variable> variables, IResultSink sink)
        {
            var frame = new Frame { Variables = variables };
            Guard(() =>
            {
                foreach (Statement statement in Parser.ParseBatch(sql))
                {
                    Execute(statement, frame, sink);
                    if (frame.ReturnStatus.HasValue)
                        break;
                }
            }, sql);
        }

        /// <summary>
        /// Runs a stored procedure. arguments: name (null for positional) and value; OUTPUT arguments get the
        /// parameter's final value back. Returns the procedure's return status.
        /// </summary>
        public int ExecuteProcedure(string name, List<KeyValuePair<string, Variable>> arguments, HashSet<int> outputs, IResultSink sink)
        {
            int status = 0;
            Guard(() => status = RunProcedure(name, arguments, outputs, sink), name);
            return status;
        }

        void Guard(Action action, string what)
        {
            try
            {
                action();
            }
            catch (SqliteException e)
            {
                Log(what, e.Message);
                throw Map(e);
            }
            catch (SqlError e)
            {
                Log(what, e.Message);
                throw;
            }
            catch (Exception e) when (e is FormatException || e is InvalidCastException || e is OverflowException || e is ArgumentException)
            {
                Log(what, e.ToString());
                throw new SqlError(e is OverflowException ? 8115 : 245, (e is OverflowException ? "Arithmetic overflow error: " : "Conversion failed: ") + e.Message);
            }
        }

        static void Log(string what, string error)
        {
            Console.Error.WriteLine("error: " + error);
            Console.Error.WriteLine("  in: " + what);
        }

        static SqlError Map(SqliteException e)
        {
            // SQLite's messages end with the object, e.g. "...: 'no such table: Orders'."
            string message = e.Message;
            int colon = message.LastIndexOf(": ", StringComparison.Ordinal);
            string detail = colon >= 0 ? message.Substring(colon + 2).TrimEnd('.', '\'') : message;
            // Every UNIQUE failure becomes 2627, including one raised by a unique index, for which
            // SQL Server reports 2601.
            if (message.Contains("UNIQUE constraint failed"))
                return new SqlError(2627, "Violation of PRIMARY KEY or UNIQUE KEY constraint. Cannot insert duplicate key (" + detail + ").", 14);
            if (message.Contains("FOREIGN KEY constraint failed"))
                return new SqlError(547, "The statement conflicted with a FOREIGN KEY constraint.");
            if (message.Contains("NOT NULL constraint failed"))
                return new SqlError(515, "Cannot insert the value NULL into column '" + detail + "'; column does not allow nulls.");
            if (message.Contains("no such table"))
                return new SqlError(208, "Invalid object name '" + detail + "'.");
            if (message.Contains("no such column"))
                return new SqlError(207, "Invalid column name '" + detail + "'.");
            if (message.Contains("no such function"))
                return new SqlError(195, "'" + detail + "' is not a recognized built-in function name.", 15);
            // SQLite's busy and locked codes, 5 and 6, become 1222. SQL Server raises 1222 only
            // when a LOCK_TIMEOUT is set, and by default it keeps waiting.
            if (e.SqliteErrorCode == 5 || e.SqliteErrorCode == 6)
                return new SqlError(1222, "Lock request time out period exceeded.");
            // Any other SQLite message is passed on with number 50000 instead of the number SQL
            // Server would give the same fault.
            return new SqlError(50000, message);
        }

        void Execute(Statement statement, Frame frame, IResultSink sink)
        {
            if (Verbose)
                Console.Error.WriteLine("-- " + statement.GetType().Name);
            var translator = new Translator(this, frame.Variables);
            switch (statement)
            {
                case SelectStatement select:
                    RunSelect(select.Query, translator, frame, sink);
                    break;
                case InsertStatement insert:
                    RunInsert(insert, translator, frame, sink);
                    break;
                case UpdateStatement update:
                    {
                        List<ResultColumn> columns = Table(update.Table);
                        var scope = new Scope(null);
                        scope.Sources.Add(new KeyValuePair<string, List<ResultColumn>>(update.Table, columns));
                        var sql = new StringBuilder("UPDATE " + Translator.Quote(update.Table) + " SET ");
                        sql.Append(string.Join(", ", update.Sets.Select(s => Translator.Quote(s.Key) + " = " + Value(s.Value, Column(columns, s.Key), translator, scope))));
                        if (update.Where != null)
                            sql.Append(" WHERE ").Append(translator.Expression(update.Where, scope));
                        long count = NonQuery(sql.ToString(), frame);
                        sink.Affected(TdsToken.Update, NoCount ? -1 : count);
                        break;
                    }
                case DeleteStatement delete:
                    {
                        var scope = new Scope(null);
                        scope.Sources.Add(new KeyValuePair<string, List<ResultColumn>>(delete.Table, Table(delete.Table)));
                        string sql = "DELETE FROM " + Translator.Quote(delete.Table) + (delete.Where != null ? " WHERE " + translator.Expression(delete.Where, scope) : "");
                        long count = NonQuery(sql, frame);
                        sink.Affected(TdsToken.Delete, NoCount ? -1 : count);
                        break;
                    }
                case DeclareStatement declare:
                    foreach (var variable in declare.Variables)
                    {
                        frame.Variables[variable.Item1] = new Variable
                        {
                            Type = variable.Item2,
                            Value = variable.Item3 != null ? Store(Evaluate(variable.Item3, frame), variable.Item2) : null,
                        };
                    }
                    break;
                case SetVariableStatement set:
                    {
                        Variable variable;
                        if (!frame.Variables.TryGetValue(set.Name, out variable))
                            throw new SqlError(137, "Must declare the scalar variable \"" + set.Name + "\".", 15);
                        variable.Value = Store(Evaluate(set.Value, frame), variable.Type);
                        break;
                    }
                case SetOptionStatement option:
                    // Only SET NOCOUNT takes effect; every other SET option is parsed and ignored,
                    // where SQL Server would apply it.
                    if (option.Option == "nocount")
                        NoCount = option.On;
                    break;
                case IfStatement ifStatement:
                    {
                        object result = Scalar("SELECT CASE WHEN " + translator.Expression(ifStatement.Condition, null) + " THEN 1 ELSE 0 END", frame);
                        Statement branch = Convert.ToInt64(result) == 1 ? ifStatement.Then : ifStatement.Else;
                        if (branch != null)
                            Execute(branch, frame, sink);
                        break;
                    }
                case BlockStatement block:
                    foreach (Statement inner in block.Body)
                    {
                        Execute(inner, frame, sink);
                        if (frame.ReturnStatus.HasValue)
                            break;
                    }
                    break;
                case ReturnStatement returnStatement:
                    frame.ReturnStatus = returnStatement.Value != null ? Convert.ToInt32(Store(Evaluate(returnStatement.Value, frame), SqlType.Int)) : 0;
                    break;
                case TransactionStatement transaction:
                    if (transaction.Action == "BEGIN")
                        Begin();
                    else if (transaction.Action == "COMMIT")
                        Commit();
                    else
                        Rollback();
                    break;
                case CreateTableStatement create:
                    Run(Ddl.CreateTable(create));
                    tables.Clear();
                    break;
                case AlterTableStatement alter:
                    AlterTable(alter);
                    tables.Clear();
                    break;
                case CreateIndexStatement index:
                    Table(index.Table);
                    // SQLite index names must be unique across the whole database, while SQL
                    // Server's need only be unique within a table. The index is therefore named
                    // "<table>.<index>", and DROP INDEX builds the same name.
                    Run("CREATE " + (index.Unique ? "UNIQUE " : "") + "INDEX " + Translator.Quote(index.Table + "." + index.Name) + " ON " + Translator.Quote(index.Table)
                        + " (" + string.Join(", ", index.Columns.Select(c => Translator.Quote(((ColumnRef)c.Expr).Column) + (c.Descending ? " DESC" : ""))) + ")");
                    break;
                case DropStatement drop:
                    Drop(drop);
                    break;
                case CreateProcedureStatement procedure:
                    // CREATE PROCEDURE silently replaces a procedure of the same name through
                    // INSERT OR REPLACE. SQL Server fails with error 2714 and needs ALTER or DROP
                    // first.
                    Run("CREATE TABLE IF NOT EXISTS " + ProcedureTable + " (name TEXT PRIMARY KEY COLLATE NOCASE, definition TEXT NOT NULL)");
                    NonQuery("INSERT OR REPLACE INTO " + ProcedureTable + " (name, definition) VALUES (@vname, @vdefinition)", new Frame
                    {
                        Variables = new Dictionary<string, Variable>
                        {
                            { "@name", new Variable { Value = procedure.Name } },
                            { "@definition", new Variable { Value = procedure.Text } },
                        },
                    });
                    break;
                case ExecStatement exec:
                    RunExec(exec, frame, sink);
                    break;
            }
        }

        List<ResultColumn> Table(string name)
        {
            List<ResultColumn> columns = TableColumns(new[] { name });
            if (columns == null)
                throw new SqlError(208, "Invalid object name '" + name + "'.");
            return columns;
        }

        static ResultColumn Column(List<ResultColumn> columns, string name)
        {
            ResultColumn column = columns.FirstOrDefault(c => string.Equals(c.Name, name, StringComparison.OrdinalIgnoreCase));
            if (column == null)
                throw new SqlError(207, "Invalid column name '" + name + "'.");
            return column;
        }

        /// <summary>A value written into a column: date and time text literals are put into the stored form.</summary>
        static string Value(Expr value, ResultColumn column, Translator translator, Scope scope)
        {
            var literal = value as Literal;
            if (literal != null && literal.Token != null && literal.Token.Kind == TokenKind.String && column.Type != null)
            {
                if (column.Type.IsDate)
                    return Translator.StringSql(StoredDate(literal.Token.Text, column.Type));
                if (column.Type.Name == "uniqueidentifier")
                    return Translator.StringSql(literal.Token.Text.ToLowerInvariant());
            }
            return translator.Expression(value, scope);
        }

        public static string StoredDate(string text, SqlType type)
        {
            DateTime value = SqlType.ToDateTime(text);
            if (type.Name == "date")
                value = value.Date;
            return value.ToString(SqlType.DateFormat, CultureInfo.InvariantCulture);
        }

        void RunSelect(SelectQuery query, Translator translator, Frame frame, IResultSink sink)
        {
            List<ResultColumn> columns;
            string sql = translator.Query(query, null, out columns);
            var core = query.Terms.Count == 1 ? query.Terms[0] as SelectCore : null;
            bool assigns = core != null && core.Items.Any(i => i.AssignTo != null);
            var rows = new List<object[]>();
            int fieldCount;
            using (SqliteCommand command = Command(sql, frame))
            using (SqliteDataReader reader = command.ExecuteReader())
            {
                fieldCount = reader.FieldCount;
                while (reader.Read())
                {
                    var row = new object[fieldCount];
                    for (int i = 0; i < fieldCount; i++)
                        row[i] = reader.IsDBNull(i) ? null : reader.GetValue(i);
                    rows.Add(row);
                    if (columns == null || columns.Count != fieldCount)
                        columns = Enumerable.Range(0, fieldCount).Select(i => new ResultColumn { Name = reader.GetName(i) }).ToList();
                }
                if (columns == null || columns.Count != fieldCount)
                    columns = Enumerable.Range(0, fieldCount).Select(i => new ResultColumn { Name = reader.GetName(i) }).ToList();
            }
            RowCount = rows.Count;
            if (assigns)
            {
                foreach (object[] row in rows)
                {
                    for (int i = 0; i < core.Items.Count; i++)
                    {
                        Variable variable;
                        if (!frame.Variables.TryGetValue(core.Items[i].AssignTo ?? "", out variable))
                            throw new SqlError(137, "Must declare the scalar variable \"" + core.Items[i].AssignTo + "\".", 15);
                        variable.Value = Store(row[i], variable.Type);
                    }
                }
                return;
            }
            for (int i = 0; i < fieldCount; i++)
            {
                if (columns[i].Type == null || columns[i].Type.IsNull)
                    columns[i] = new ResultColumn { Name = columns[i].Name, Type = TypeOfValues(rows, i) };
                for (int r = 0; r < rows.Count; r++)
                    rows[r][i] = columns[i].Type.FromStorage(rows[r][i]);
            }
            sink.Rows(columns, rows, !NoCount);
        }

        /// <summary>The type of a column whose expression has none SQL Server would name: from its values.</summary>
        static SqlType TypeOfValues(List<object[]> rows, int index)
        {
            // The type is taken from the first non-null value found, whereas SQL Server types a
            // column from its expression. A column that is empty or all null comes out as int.
            foreach (object[] row in rows)
            {
                object value = row[index];
                if (value is long)
                    return (long)value >= int.MinValue && (long)value <= int.MaxValue ? SqlType.Int : SqlType.BigInt;
                if (value is double)
                    return SqlType.Float;
                if (value is byte[])
                    return SqlType.VarBinaryMax;
                if (value != null)
                    return SqlType.NVarCharMax;
            }
            return SqlType.Int;
        }

        void RunInsert(InsertStatement insert, Translator translator, Frame frame, IResultSink sink)
        {
            List<ResultColumn> columns = Table(insert.Table);
            List<ResultColumn> targets = insert.Columns.Count > 0
                ? insert.Columns.Select(c => Column(columns, c)).ToList()
                : columns.Where(c => !c.Identity).ToList();
            var sql = new StringBuilder("INSERT INTO " + Translator.Quote(insert.Table));
            if (insert.Rows.Count == 0 && insert.Query == null)
                sql.Append(" DEFAULT VALUES");
            else
            {
                sql.Append(" (").Append(string.Join(", ", targets.Select(c => Translator.Quote(c.Name)))).Append(')');
                if (insert.Query != null)
                {
                    List<ResultColumn> ignored;
                    sql.Append(' ').Append(translator.Query(insert.Query, null, out ignored));
                }
                else
                {
                    sql.Append(" VALUES ");
                    sql.Append(string.Join(", ", insert.Rows.Select(row =>
                    {
                        if (row.Count != targets.Count)
                            throw new SqlError(110, "There are fewer columns in the INSERT statement than values specified in the VALUES clause.", 15);
                        return "(" + string.Join(", ", row.Select((v, i) => Value(v, targets[i], translator, null))) + ")";
                    })));
                }
            }
            long count = NonQuery(sql.ToString(), frame);
            if (count > 0 && columns.Any(c => c.Identity))
                LastIdentity = Scalar("SELECT last_insert_rowid()", null);
            sink.Affected(TdsToken.Insert, NoCount ? -1 : count);
        }

        void AlterTable(AlterTableStatement alter)
        {
            Table(alter.Table);
            foreach (ColumnDefinition column in alter.AddColumns)
                Run("ALTER TABLE " + Translator.Quote(alter.Table) + " ADD COLUMN " + Ddl.Column(column, false));
            if (alter.AddForeignKey == null)
                return;
            // SQLite cannot add a constraint to a table; its definition is edited in place (SQLite's own
            // documented way for constraints that do not change the stored rows), then the schema reloaded.
            string definition = (string)Scalar("SELECT sql FROM sqlite_master WHERE type = 'table' AND name = @vtable COLLATE NOCASE", new Frame
            {
                Variables = new Dictionary<string, Variable> { { "@table", new Variable { Value = alter.Table } } },
            });
            int close = definition.LastIndexOf(')');
            string changed = definition.Substring(0, close).TrimEnd() + ",\n    " + Ddl.ForeignKey(alter.AddForeignKey) + "\n" + definition.Substring(close);
            long version = (long)Scalar("PRAGMA schema_version", null);
            Run("PRAGMA writable_schema = ON");
            try
            {
                NonQuery("UPDATE sqlite_master SET sql = @vsql WHERE type = 'table' AND name = @vtable COLLATE NOCASE", new Frame
                {
                    Variables = new Dictionary<string, Variable>
                    {
                        { "@sql", new Variable { Value = changed } },
                        { "@table", new Variable { Value = alter.Table } },
                    },
                });
                Run("PRAGMA schema_version = " + (version + 1));
            }
            finally
            {
                Run("PRAGMA writable_schema = OFF");
            }
        }

        void Drop(DropStatement drop)
        {
            switch (drop.Kind)
            {
                case "TABLE":
                    if (!drop.IfExists)
                        Table(drop.Name);
                    Run("DROP TABLE IF EXISTS " + Translator.Quote(drop.Name));
                    tables.Clear();
                    break;
                case "INDEX":
                    Run("DROP INDEX " + (drop.IfExists ? "IF EXISTS " : "") + Translator.Quote((drop.Table != null ? drop.Table + "." : "") + drop.Name));
                    break;
                case "PROCEDURE":
                    if (ProcedureText(drop.Name) == null)
                    {
                        if (drop.IfExists)
                            break;
                        throw new SqlError(3701, "Cannot drop the procedure '" + drop.Name + "', because it does not exist or you do not have permission.", 11);
                    }
                    NonQuery("DELETE FROM " + ProcedureTable + " WHERE name = @vname", new Frame
                    {
                        Variables = new Dictionary<string, Variable> { { "@name", new Variable { Value = drop.Name } } },
                    });
                    break;
            }
        }

        string ProcedureText(string name)
        {
            if (Scalar("SELECT 1 FROM sqlite_master WHERE type = 'table' AND name = '" + ProcedureTable + "'", null) == null)
                return null;
            return (string)Scalar("SELECT definition FROM " + ProcedureTable + " WHERE name = @vname", new Frame
            {
                Variables = new Dictionary<string, Variable> { { "@name", new Variable { Value = name } } },
            });
        }

        int RunProcedure(string name, List<KeyValuePair<string, Variable>> arguments, HashSet<int> outputs, IResultSink sink)
        {
            string text = ProcedureText(name);
            if (text == null)
                throw new SqlError(2812, "Could not find stored procedure '" + name + "'.");
            var procedure = (CreateProcedureStatement)Parser.ParseBatch(text)[0];
            var frame = new Frame { Variables = new Dictionary<string, Variable>() };
            var bound = new Dictionary<int, string>();
            for (int i = 0; i < arguments.Count; i++)
            {
                string argument = arguments[i].Key;
                ProcedureParameter parameter = argument != null
                    ? procedure.Parameters.FirstOrDefault(p => string.Equals(p.Name, argument, StringComparison.OrdinalIgnoreCase))
                    : (i < procedure.Parameters.Count ? procedure.Parameters[i] : null);
                if (parameter == null)
                {
                    if (argument != null)
                        throw new SqlError(8145, argument + " is not a parameter for procedure " + procedure.Name + ".");
                    throw new SqlError(8144, "Procedure or function " + procedure.Name + " has too many arguments specified.");
                }
                frame.Variables[parameter.Name] = new Variable { Type = parameter.Type, Value = Store(arguments[i].Value.Value, parameter.Type) };
                bound[i] = parameter.Name;
            }
            foreach (ProcedureParameter parameter in procedure.Parameters)
            {
                if (frame.Variables.ContainsKey(parameter.Name))
                    continue;
                if (parameter.Default == null)
                    throw new SqlError(201, "Procedure or function '" + procedure.Name + "' expects parameter '" + parameter.Name + "', which was not supplied.");
                frame.Variables[parameter.Name] = new Variable { Type = parameter.Type, Value = Store(Evaluate(parameter.Default, frame), parameter.Type) };
            }
            bool noCount = NoCount;
            try
            {
                foreach (Statement statement in procedure.Body)
                {
                    Execute(statement, frame, sink);
                    if (frame.ReturnStatus.HasValue)
                        break;
                }
            }
            finally
            {
                NoCount = noCount;
            }
            foreach (int i in outputs)
            {
                string parameter;
                if (bound.TryGetValue(i, out parameter))
                    arguments[i].Value.Value = frame.Variables[parameter].Value;
            }
            return frame.ReturnStatus ?? 0;
        }

        void RunExec(ExecStatement exec, Frame frame, IResultSink sink)
        {
            var translator = new Translator(this, frame.Variables);
            var arguments = new List<KeyValuePair<string, Variable>>();
            var outputs = new HashSet<int>();
            foreach (var argument in exec.Arguments)
            {
                if (argument.Item3)
                    outputs.Add(arguments.Count);
                arguments.Add(new KeyValuePair<string, Variable>(argument.Item1, new Variable
                {
                    Type = translator.TypeOf(argument.Item2, null),
                    Value = Evaluate(argument.Item2, frame),
                }));
            }
            int status = RunProcedure(exec.Procedure, arguments, outputs, sink);
            foreach (int i in outputs)
            {
                var target = exec.Arguments[i].Item2 as VariableRef;
                Variable variable;
                if (target != null && frame.Variables.TryGetValue(target.Name, out variable))
                    variable.Value = Store(arguments[i].Value.Value, variable.Type);
            }
            if (exec.ReturnTo != null)
                frame.Variables[exec.ReturnTo].Value = (long)status;
        }

        // ---- SQLite ----

        /// <summary>A stored value converted to what a variable of the type holds.</summary>
        static object Store(object value, SqlType type)
        {
            return type == null ? value : SqlType.ToStorage(type.FromStorage(value));
        }

        object Evaluate(Expr expr, Frame frame)
        {
            var translator = new Translator(this, frame.Variables);
            return Scalar("SELECT " + translator.Expression(expr, null), frame);
        }

        SqliteCommand Command(string sql, Frame frame)
        {
            if (Verbose)
                Console.Error.WriteLine("   " + sql);
            var command = new SqliteCommand(sql, connection);
            if (frame != null && frame.Variables != null)
            {
                foreach (var variable in frame.Variables)
                    command.Parameters.AddWithValue(Translator.ParameterName(variable.Key), variable.Value.Value ?? DBNull.Value);
            }
            return command;
        }

        long NonQuery(string sql, Frame frame)
        {
            using (SqliteCommand command = Command(sql, frame))
            {
                RowCount = command.ExecuteNonQuery();
                return RowCount;
            }
        }

        object Scalar(string sql, Frame frame)
        {
            using (SqliteCommand command = Command(sql, frame))
            {
                object value = command.ExecuteScalar();
                return value is DBNull ? null : value;
            }
        }

        void Run(string sql)
        {
            using (SqliteCommand command = Command(sql, null))
                command.ExecuteNonQuery();
        }
    }
}
