// Stands in for SQL Server (a TDS server on SQLite): written from the TDS protocol and from what its callers
// send, not a real SQL Server. This file: turns parsed T-SQL queries and expressions into SQLite SQL, and
// works out the type SQL Server would give each result column (EF6 reads columns with typed getters, which
// throw when the reported type differs). Column types come from the tables' declared types, through
// derived tables and UNION ALL branches; expression types follow SQL Server's rules closely enough for
// what EF generates (CAST, CASE, literals, aggregates, arithmetic).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;

namespace TelleNo.Stubs.SqlServer
{
    /// <summary>
    /// Query and Term build each SELECT or UNION, and Core and From fill a Scope with every
    /// source's column list. Expression and TypeOf then look up columns in that Scope, walking
    /// outward through Outer, to emit SQLite text and the type SQL Server would report.
    /// </summary>
    sealed class ResultColumn
    {
        public string Name;
        public SqlType Type;        // null when unknown: the values decide
        public bool Identity;       // the table's IDENTITY column (SQLite's rowid)
    }

    /// <summary>The tables and derived tables one SELECT can see, and the enclosing query's.</summary>
    sealed class Scope
    {
        public readonly Scope Outer;
        public readonly List<KeyValuePair<string, List<ResultColumn>>> Sources = new List<KeyValuePair<string, List<ResultColumn>>>();

        public Scope(Scope outer)
        {
            Outer = outer;
        }
    }

    sealed class Translator
    {
        readonly Session session;
        readonly Dictionary<string, Variable> variables;

        public Translator(Session session, Dictionary<string, Variable> variables)
        {
            this.session = session;
            this.variables = variables;
        }

        public static string Quote(string name)
        {
            return "\"" + name.Replace("\"", "\"\"") + "\"";
        }

        /// <summary>The SQLite parameter name that carries a T-SQL variable.</summary>
        public static string ParameterName(string variable)
        {
            var name = new StringBuilder("@v");
            foreach (char c in variable.Substring(1))
                name.Append(char.IsLetterOrDigit(c) || c == '_' ? c.ToString() : "_" + (int)c);
            return name.ToString();
        }

        // ---- queries ----

        public string Query(SelectQuery query, Scope outer, out List<ResultColumn> columns)
        {
            var sql = new StringBuilder();
            var core = query.Terms.Count == 1 ? query.Terms[0] as SelectCore : null;
            if (core != null)
            {
                Scope scope;
                sql.Append(Core(core, outer, out columns, out scope));
                OrderAndLimit(sql, query, core.Top, scope);
                return sql.ToString();
            }
            columns = null;
            for (int i = 0; i < query.Terms.Count; i++)
            {
                if (i > 0)
                    sql.Append(' ').Append(query.Operators[i - 1]).Append(' ');
                List<ResultColumn> termColumns;
                sql.Append(Term(query.Terms[i], outer, out termColumns));
                if (columns == null)
                    columns = termColumns;
                else
                {
                    for (int c = 0; c < columns.Count && c < termColumns.Count; c++)
                        columns[c] = new ResultColumn { Name = columns[c].Name, Type = SqlType.Merge(columns[c].Type, termColumns[c].Type) };
                }
            }
            var compound = new Scope(outer);
            compound.Sources.Add(new KeyValuePair<string, List<ResultColumn>>("", columns));
            OrderAndLimit(sql, query, null, compound);
            return sql.ToString();
        }

        /// <summary>One member of a UNION: SQLite takes neither brackets nor ORDER BY/LIMIT there, so those become a derived table.</summary>
        string Term(object term, Scope outer, out List<ResultColumn> columns)
        {
            var core = term as SelectCore;
            if (core != null && core.Top == null)
            {
                Scope scope;
                return Core(core, outer, out columns, out scope);
            }
            var query = term as SelectQuery ?? new SelectQuery { Terms = { term } };
            string inner = Query(query, outer, out columns);
            var single = query.Terms.Count == 1 ? query.Terms[0] as SelectCore : null;
            bool limited = query.OrderBy.Count > 0 || query.Offset != null || (single != null && single.Top != null);
            return limited ? "SELECT * FROM (" + inner + ")" : inner;
        }

        void OrderAndLimit(StringBuilder sql, SelectQuery query, Expr top, Scope scope)
        {
            if (query.OrderBy.Count > 0)
            {
                sql.Append(" ORDER BY ");
                sql.Append(string.Join(", ", query.OrderBy.Select(o => Expression(o.Expr, scope) + (o.Descending ? " DESC" : " ASC"))));
            }
            if (query.Offset != null)
            {
                sql.Append(" LIMIT ").Append(query.Fetch != null ? Expression(query.Fetch, scope) : "-1");
                sql.Append(" OFFSET ").Append(Expression(query.Offset, scope));
            }
            else if (top != null)
                sql.Append(" LIMIT ").Append(Expression(top, scope));
        }

        string Core(SelectCore core, Scope outer, out List<ResultColumn> columns, out Scope coreScope)
        {
            var scope = new Scope(outer);
            coreScope = scope;
            string from = core.From != null ? From(core.From, outer, scope) : null;
            columns = new List<ResultColumn>();
            var items = new List<string>();
            foreach (SelectItem item in core.Items)
            {
                var star = item.Expr as StarExpr;
                if (star != null)
                {
                    foreach (var source in scope.Sources)
                    {
                        if (star.Qualifier == null || string.Equals(source.Key, star.Qualifier, StringComparison.OrdinalIgnoreCase))
                            columns.AddRange(source.Value.Select(c => new ResultColumn { Name = c.Name, Type = c.Type }));
                    }
                    items.Add(star.Qualifier == null ? "*" : Quote(star.Qualifier) + ".*");
                    continue;
                }
                string expression = Expression(item.Expr, scope);
                var column = item.Expr as ColumnRef;
                columns.Add(new ResultColumn { Name = item.Alias ?? (column != null ? column.Column : ""), Type = TypeOf(item.Expr, scope) });
                items.Add(item.Alias != null ? expression + " AS " + Quote(item.Alias) : expression);
            }
            var sql = new StringBuilder("SELECT ");
            if (core.Distinct)
                sql.Append("DISTINCT ");
            sql.Append(string.Join(", ", items));
            if (from != null)
                sql.Append(" FROM ").Append(from);
            if (core.Where != null)
                sql.Append(" WHERE ").Append(Expression(core.Where, scope));
            if (core.GroupBy.Count > 0)
                sql.Append(" GROUP BY ").Append(string.Join(", ", core.GroupBy.Select(g => Expression(g, scope))));
            if (core.Having != null)
                sql.Append(" HAVING ").Append(Expression(core.Having, scope));
            return sql.ToString();
        }

        string From(FromItem item, Scope outer, Scope target)
        {
            var table = item as TableSource;
            if (table != null)
            {
                List<ResultColumn> columns = session.TableColumns(table.Name);
                if (columns == null)
                    throw new SqlError(208, "Invalid object name '" + string.Join(".", table.Name) + "'.");
                target.Sources.Add(new KeyValuePair<string, List<ResultColumn>>(table.Alias ?? table.Table, columns));
                return session.TableSql(table.Name, table.Alias);
            }
            var derived = item as DerivedSource;
            if (derived != null)
            {
                List<ResultColumn> columns;
                string sql = Query(derived.Query, outer, out columns);
                target.Sources.Add(new KeyValuePair<string, List<ResultColumn>>(derived.Alias, columns));
                return "(" + sql + ") AS " + Quote(derived.Alias);
            }
            var join = (JoinSource)item;
            // SQL Server runs CROSS APPLY and OUTER APPLY, but this stub rejects both with error
            // 102.
            if (join.Kind.EndsWith("APPLY", StringComparison.Ordinal))
                throw new SqlError(102, join.Kind + " is not supported by the SQL Server stand-in.", 15);
            string left = From(join.Left, outer, target);
            string right = From(join.Right, outer, target);
            string kind = join.Kind == "INNER" ? "INNER JOIN" : join.Kind == "CROSS" ? "CROSS JOIN" : join.Kind + " OUTER JOIN";
            return left + " " + kind + " " + right + (join.On != null ? " ON " + Expression(join.On, target) : "");
        }

        // ---- expressions ----

        public string Expression(Expr expr, Scope scope)
        {
            var literal = expr as Literal;
            if (literal != null)
                return LiteralSql(literal);
            var column = expr as ColumnRef;
            if (column != null)
                return column.Qualifier != null ? Quote(column.Qualifier) + "." + Quote(column.Column) : Quote(column.Column);
            var variable = expr as VariableRef;
            if (variable != null)
                return VariableSql(variable.Name);
            var call = expr as FunctionCall;
            if (call != null)
                return FunctionSql(call, scope);
            var cast = expr as CastExpr;
            if (cast != null)
                return CastSql(cast, scope);
            var caseExpr = expr as CaseExpr;
            if (caseExpr != null)
            {
                var sql = new StringBuilder("CASE");
                if (caseExpr.Operand != null)
                    sql.Append(' ').Append(Expression(caseExpr.Operand, scope));
                foreach (var when in caseExpr.Whens)
                    sql.Append(" WHEN ").Append(Expression(when.Key, scope)).Append(" THEN ").Append(Expression(when.Value, scope));
                if (caseExpr.Else != null)
                    sql.Append(" ELSE ").Append(Expression(caseExpr.Else, scope));
                return sql.Append(" END").ToString();
            }
            var unary = expr as UnaryExpr;
            if (unary != null)
                return unary.Op == "+" ? Expression(unary.Operand, scope) : (unary.Op == "NOT" ? "NOT " : unary.Op) + "(" + Expression(unary.Operand, scope) + ")";
            var binary = expr as BinaryExpr;
            if (binary != null)
                return BinarySql(binary, scope);
            var isNull = expr as IsNullExpr;
            if (isNull != null)
                return "(" + Expression(isNull.Operand, scope) + (isNull.Not ? " IS NOT NULL)" : " IS NULL)");
            var like = expr as LikeExpr;
            if (like != null)
                return "(" + Expression(like.Operand, scope) + (like.Not ? " NOT LIKE " : " LIKE ") + Expression(like.Pattern, scope)
                    + (like.Escape != null ? " ESCAPE " + Expression(like.Escape, scope) : "") + ")";
            var inExpr = expr as InExpr;
            if (inExpr != null)
            {
                List<ResultColumn> ignored;
                string list = inExpr.Query != null ? Query(inExpr.Query, scope, out ignored) : string.Join(", ", inExpr.Values.Select(v => Expression(v, scope)));
                return "(" + Expression(inExpr.Operand, scope) + (inExpr.Not ? " NOT IN (" : " IN (") + list + "))";
            }
            var between = expr as BetweenExpr;
            if (between != null)
                return "(" + Expression(between.Operand, scope) + (between.Not ? " NOT BETWEEN " : " BETWEEN ") + Expression(between.Low, scope)
                    + " AND " + Expression(between.High, scope) + ")";
            var exists = expr as ExistsExpr;
            if (exists != null)
            {
                List<ResultColumn> ignored;
                return "EXISTS (" + Query(exists.Query, scope, out ignored) + ")";
            }
            var subquery = expr as SubqueryExpr;
            if (subquery != null)
            {
                List<ResultColumn> ignored;
                return "(" + Query(subquery.Query, scope, out ignored) + ")";
            }
            if (expr is StarExpr)
                return "*";
            throw new SqlError(102, "Unsupported expression.", 15);
        }

        static string LiteralSql(Literal literal)
        {
            if (literal.Token == null)
                return "NULL";
            switch (literal.Token.Kind)
            {
                case TokenKind.String:
                    return StringSql(literal.Token.Text);
                case TokenKind.Binary:
                    return "X'" + (literal.Token.Text.Length % 2 == 1 ? "0" : "") + literal.Token.Text + "'";
                default:
                    return literal.Token.Text;
            }
        }

        public static string StringSql(string text)
        {
            return "'" + text.Replace("'", "''") + "'";
        }

        static string ValueSql(object value)
        {
            if (value == null)
                return "NULL";
            return Convert.ToString(value, CultureInfo.InvariantCulture);
        }

        string VariableSql(string name)
        {
            switch (name)
            {
                case "@@rowcount": return session.RowCount.ToString(CultureInfo.InvariantCulture);
                case "@@identity": return ValueSql(session.LastIdentity);
                // Gives only 1 or 0, while SQL Server's @@TRANCOUNT counts nested BEGIN
                // TRANSACTION levels.
                case "@@trancount": return session.InTransaction ? "1" : "0";
                // Always 0 here, while SQL Server returns the error number of the previous
                // statement.
                case "@@error": return "0";
                // A fixed session id, while SQL Server returns the id of each connection's own
                // session.
                case "@@spid": return "51";
                case "@@version": return StringSql(Session.VersionText);
                // Both give a fixed name here, while SQL Server's @@SERVERNAME returns the name of
                // the server it runs on.
                case "@@servername":
                case "@@servicename": return "'MSSQLSERVER'";
            }
            if (name.StartsWith("@@", StringComparison.Ordinal) || variables == null || !variables.ContainsKey(name))
                throw new SqlError(137, "Must declare the scalar variable \"" + name + "\".", 15);
            return ParameterName(name);
        }

        string FunctionSql(FunctionCall call, Scope scope)
        {
            if (call.PartitionBy == null)
                return PlainFunctionSql(call, scope);
            var over = new List<string>();
            if (call.PartitionBy.Count > 0)
                over.Add("PARTITION BY " + string.Join(", ", call.PartitionBy.Select(p => Expression(p, scope))));
            if (call.OverOrderBy.Count > 0)
                over.Add("ORDER BY " + string.Join(", ", call.OverOrderBy.Select(o => Expression(o.Expr, scope) + (o.Descending ? " DESC" : " ASC"))));
            return PlainFunctionSql(call, scope) + " OVER (" + string.Join(" ", over) + ")";
        }

        string PlainFunctionSql(FunctionCall call, Scope scope)
        {
            var args = call.Args.Select(a => Expression(a, scope)).ToList();
            string joined = string.Join(", ", args);
            switch (call.Name)
            {
                case "count":
                case "count_big":
                    return "count(" + (call.Star ? "*" : (call.Distinct ? "DISTINCT " : "") + joined) + ")";
                case "len":
                    return "length(rtrim(" + args[0] + "))";
                case "substring":
                    return "substr(" + joined + ")";
                case "left":
                    return "substr(" + args[0] + ", 1, " + args[1] + ")";
                case "right":
                    return "substr(" + args[0] + ", max(length(" + args[0] + ") - (" + args[1] + ") + 1, 1))";
                case "isnull":
                    return "ifnull(" + joined + ")";
                case "iif":
                    return "CASE WHEN " + args[0] + " THEN " + args[1] + " ELSE " + args[2] + " END";
                case "concat":
                    return "(" + string.Join(" || ", args.Select(a => "ifnull(" + a + ", '')")) + ")";
                case "scope_identity":
                    return ValueSql(session.LastIdentity);
                case "dateadd":
                case "datepart":
                case "datediff":
                case "datename":
                    return call.Name + "(" + StringSql(call.DatePart) + ", " + joined + ")";
                case "sum":
                case "avg":
                case "max":
                case "min":
                    return call.Name + "(" + (call.Distinct ? "DISTINCT " : "") + joined + ")";
                default:
                    return call.Name + "(" + joined + ")";
            }
        }

        string CastSql(CastExpr cast, Scope scope)
        {
            var literal = cast.Operand as Literal;
            if (literal != null && literal.Token == null)
                return "NULL";
            string operand = Expression(cast.Operand, scope);
            SqlType from = TypeOf(cast.Operand, scope);
            SqlType to = cast.Type;
            if (to.IsInteger)
                return "CAST(" + operand + " AS INTEGER)";
            if (to.Name == "bit")
                return "(CAST(" + operand + " AS REAL) <> 0)";
            // Rounds a SQLite REAL, which is a double, so the result is not an exact decimal the
            // way SQL Server's decimal and money values are. Digits beyond a double's precision
            // can differ from SQL Server's.
            if (to.Name == "decimal" || to.Name == "money")
                return "round(CAST(" + operand + " AS REAL), " + (to.Name == "money" ? 4 : to.Scale) + ")";
            if (to.Name == "float" || to.Name == "real")
                return "CAST(" + operand + " AS REAL)";
            if (to.IsString)
            {
                if (from != null && from.Name == "decimal")
                    return "CASE WHEN " + operand + " IS NULL THEN NULL ELSE printf('%." + from.Scale + "f', " + operand + ") END";
                return "CAST(" + operand + " AS TEXT)";
            }
            if (to.IsDate)
            {
                if (literal != null && literal.Token.Kind == TokenKind.String)
                    return StringSql(Session.StoredDate(literal.Token.Text, to));
                return "tds_date(" + operand + ", " + StringSql(to.Name) + ")";
            }
            if (to.Name == "uniqueidentifier")
                return "lower(CAST(" + operand + " AS TEXT))";
            if (to.Name == "varbinary")
                return "CAST(" + operand + " AS BLOB)";
            return operand;
        }

        string BinarySql(BinaryExpr binary, Scope scope)
        {
            string left = Expression(binary.Left, scope);
            string right = Expression(binary.Right, scope);
            string op = binary.Op;
            switch (op)
            {
                case "+":
                    {
                        SqlType type = TypeOf(binary, scope);
                        if (type != null && type.IsString)
                            op = "||";
                        break;
                    }
                case "/":
                    {
                        // SQLite divides two stored integers as integers, also when a decimal value happens to be whole
                        SqlType type = TypeOf(binary, scope);
                        if (type != null && !type.IsInteger)
                            left = "CAST(" + left + " AS REAL)";
                        break;
                    }
                case "^":
                    return "((" + left + " | " + right + ") - (" + left + " & " + right + "))";
            }
            return "(" + left + " " + op + " " + right + ")";
        }

        // ---- types ----

        static SqlType Resolve(ColumnRef column, Scope scope)
        {
            // Only the reported type depends on this lookup. An unqualified name that several
            // sources share takes the first match in scope order, where SQL Server would raise an
            // ambiguous column error.
            for (Scope s = scope; s != null; s = s.Outer)
            {
                foreach (var source in s.Sources)
                {
                    if (column.Qualifier != null && !string.Equals(source.Key, column.Qualifier, StringComparison.OrdinalIgnoreCase))
                        continue;
                    foreach (ResultColumn c in source.Value)
                    {
                        if (string.Equals(c.Name, column.Column, StringComparison.OrdinalIgnoreCase))
                            return c.Type;
                    }
                }
            }
            return null;
        }

        public SqlType TypeOf(Expr expr, Scope scope)
        {
            var literal = expr as Literal;
            if (literal != null)
                return LiteralType(literal);
            var column = expr as ColumnRef;
            if (column != null)
                return Resolve(column, scope);
            var variable = expr as VariableRef;
            if (variable != null)
            {
                switch (variable.Name)
                {
                    case "@@identity": return SqlType.Identity;
                    case "@@version":
                    case "@@servername":
                    case "@@servicename": return new SqlType("nvarchar", 128);
                }
                Variable value;
                if (variables != null && variables.TryGetValue(variable.Name, out value))
                    return value.Type;
                return SqlType.Int;
            }
            var call = expr as FunctionCall;
            if (call != null)
                return FunctionType(call, scope);
            var cast = expr as CastExpr;
            if (cast != null)
                return cast.Type;
            var caseExpr = expr as CaseExpr;
            if (caseExpr != null)
            {
                SqlType type = caseExpr.Else != null ? TypeOf(caseExpr.Else, scope) : null;
                foreach (var when in caseExpr.Whens)
                    type = SqlType.Merge(type, TypeOf(when.Value, scope));
                return type;
            }
            var unary = expr as UnaryExpr;
            if (unary != null)
                return unary.Op == "NOT" ? SqlType.Bit : TypeOf(unary.Operand, scope);
            var binary = expr as BinaryExpr;
            if (binary != null)
                return BinaryType(binary, scope);
            var subquery = expr as SubqueryExpr;
            if (subquery != null)
            {
                List<ResultColumn> columns;
                Query(subquery.Query, scope, out columns);
                return columns.Count > 0 ? columns[0].Type : null;
            }
            return SqlType.Bit;     // predicates: IS NULL, LIKE, IN, BETWEEN, EXISTS
        }

        static SqlType LiteralType(Literal literal)
        {
            if (literal.Token == null)
                return SqlType.Null;
            string text = literal.Token.Text;
            switch (literal.Token.Kind)
            {
                case TokenKind.String:
                    // Every string token is typed nvarchar here, while SQL Server types a literal
                    // without the N prefix as varchar.
                    return new SqlType("nvarchar", Math.Max(1, text.Length));
                case TokenKind.Binary:
                    return new SqlType("varbinary", Math.Max(1, text.Length / 2));
            }
            if (text.IndexOfAny(new[] { 'e', 'E' }) >= 0)
                return SqlType.Float;
            int dot = text.IndexOf('.');
            if (dot >= 0)
            {
                string digits = text.TrimStart('-');
                int scale = digits.Length - digits.IndexOf('.') - 1;
                int precision = Math.Max(digits.Replace(".", "").TrimStart('0').Length, scale);
                return new SqlType("decimal", 0, (byte)Math.Max(1, precision), (byte)scale);
            }
            long value;
            if (long.TryParse(text, NumberStyles.AllowLeadingSign, CultureInfo.InvariantCulture, out value))
                return value >= int.MinValue && value <= int.MaxValue ? SqlType.Int : new SqlType("decimal", 0, (byte)text.TrimStart('-').Length, 0);
            return new SqlType("decimal", 0, 38, 0);
        }

        static SqlType AsDecimal(SqlType type)
        {
            switch (type.Name)
            {
                case "decimal": return type;
                case "money": return new SqlType("decimal", 0, 19, 4);
                case "bigint": return new SqlType("decimal", 0, 19, 0);
                case "int": return new SqlType("decimal", 0, 10, 0);
                case "smallint": return new SqlType("decimal", 0, 5, 0);
                default: return new SqlType("decimal", 0, 3, 0);
            }
        }

        SqlType BinaryType(BinaryExpr binary, Scope scope)
        {
            switch (binary.Op)
            {
                case "AND":
                case "OR":
                case "=":
                case "<>":
                case "!=":
                case "<":
                case ">":
                case "<=":
                case ">=":
                    return SqlType.Bit;
            }
            SqlType left = TypeOf(binary.Left, scope), right = TypeOf(binary.Right, scope);
            SqlType type = SqlType.Merge(left, right);
            if (type == null || left == null || right == null || type.Name != "decimal")
            {
                if (type != null && type.IsString && binary.Op == "+" && left != null && right != null)
                    return left.Length == -1 || right.Length == -1 || left.Length + right.Length > 4000 ? SqlType.NVarCharMax : new SqlType("nvarchar", left.Length + right.Length);
                return type;
            }
            SqlType a = AsDecimal(left.IsNull ? type : left), b = AsDecimal(right.IsNull ? type : right);
            int precision, scale;
            switch (binary.Op)
            {
                case "*":
                    precision = a.Precision + b.Precision + 1;
                    scale = a.Scale + b.Scale;
                    break;
                case "/":
                    scale = Math.Max(6, a.Scale + b.Precision + 1);
                    precision = a.Precision - a.Scale + b.Scale + scale;
                    break;
                default:
                    scale = Math.Max(a.Scale, b.Scale);
                    precision = Math.Max(a.Precision - a.Scale, b.Precision - b.Scale) + scale + 1;
                    break;
            }
            if (precision > 38)
            {
                // SQL Server keeps the integral digits and gives up scale, down to 6
                scale = Math.Max(Math.Min(scale, 6), scale - (precision - 38));
                precision = 38;
            }
            return new SqlType("decimal", 0, (byte)precision, (byte)scale);
        }

        SqlType FunctionType(FunctionCall call, Scope scope)
        {
            SqlType first = call.Args.Count > 0 ? TypeOf(call.Args[0], scope) : null;
            switch (call.Name)
            {
                case "count":
                case "len":
                case "charindex":
                case "datepart":
                case "datediff":
                case "year":
                case "month":
                case "day":
                case "object_id":
                case "db_id":
                case "sign":
                    return SqlType.Int;
                case "count_big":
                case "row_number":
                case "rank":
                case "dense_rank":
                    return SqlType.BigInt;
                case "sum":
                case "avg":
                    if (first == null)
                        return null;
                    switch (first.Name)
                    {
                        case "tinyint":
                        case "smallint":
                        case "bit":
                            return SqlType.Int;
                        case "real":
                            return SqlType.Float;
                        case "decimal":
                            return new SqlType("decimal", 0, 38, call.Name == "avg" ? Math.Max((byte)6, first.Scale) : first.Scale);
                        default:
                            return first;
                    }
                case "max":
                case "min":
                case "abs":
                case "round":
                case "floor":
                case "ceiling":
                case "power":
                    return first;
                case "dateadd":
                    return call.Args.Count > 1 ? TypeOf(call.Args[1], scope) : null;
                case "getdate":
                case "getutcdate":
                    return SqlType.DateTime;
                case "sysdatetime":
                case "sysutcdatetime":
                    return SqlType.DateTime2;
                case "newid":
                    return SqlType.Guid;
                case "scope_identity":
                    return SqlType.Identity;
                case "isnull":
                    return first != null && !first.IsNull ? first : (call.Args.Count > 1 ? TypeOf(call.Args[1], scope) : first);
                case "coalesce":
                case "iif":
                case "nullif":
                    {
                        SqlType type = null;
                        foreach (Expr arg in call.Args.Skip(call.Name == "iif" ? 1 : 0))
                            type = SqlType.Merge(type, TypeOf(arg, scope));
                        return type;
                    }
                case "upper":
                case "lower":
                case "ltrim":
                case "rtrim":
                case "trim":
                case "substring":
                case "left":
                case "right":
                case "reverse":
                case "replace":
                    return first != null && first.IsString ? first : SqlType.NVarCharMax;
                case "concat":
                case "datename":
                case "db_name":
                case "serverproperty":
                    return SqlType.NVarCharMax;
                case "sqrt":
                case "square":
                case "log":
                case "exp":
                case "rand":
                    return SqlType.Float;
                default:
                    return null;
            }
        }
    }
}
