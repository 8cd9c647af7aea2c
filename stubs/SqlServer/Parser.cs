// Stands in for SQL Server (a TDS server on SQLite): written from the TDS protocol and from what its callers
// send, not a real SQL Server. This file: the T-SQL the stand-in understands, parsed into statements -
// the SELECT/INSERT/UPDATE/DELETE forms EF6 generates, the DDL of EF's CreateDatabaseScript and of the
// project's database script, variables, IF/BEGIN/END, RETURN, EXEC, CREATE PROCEDURE. Anything else is a
// syntax error (number 102), as it would be for a statement SQL Server does not know.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;

namespace TelleNo.Stubs.SqlServer
{
    enum TokenKind { Word, QuotedName, String, Number, Binary, Variable, Symbol, End }

    sealed class Token
    {
        public TokenKind Kind;
        public string Text;     // name without brackets, string without quotes, symbol, number as written
        public int Position;    // offset in the statement text

        public bool Is(string word)
        {
            return Kind == TokenKind.Word && string.Equals(Text, word, StringComparison.OrdinalIgnoreCase);
        }

        public bool IsSymbol(string symbol)
        {
            return Kind == TokenKind.Symbol && Text == symbol;
        }

        public override string ToString()
        {
            return Kind == TokenKind.End ? "end of batch" : Text;
        }
    }

    /// <summary>A T-SQL error as SQL Server reports it: number, message and class (severity).</summary>
    sealed class SqlError : Exception
    {
        public readonly int Number;
        public readonly byte Class;

        public SqlError(int number, string message, byte errorClass = 16) : base(message)
        {
            Number = number;
            Class = errorClass;
        }

        public static SqlError Syntax(Token near)
        {
            return new SqlError(102, "Incorrect syntax near '" + near + "'.", 15);
        }
    }

    static class Lexer
    {
        public static List<Token> Tokenize(string sql)
        {
            var tokens = new List<Token>();
            int i = 0;
            while (true)
            {
                while (i < sql.Length && char.IsWhiteSpace(sql[i]))
                    i++;
                if (i >= sql.Length)
                    break;
                char c = sql[i];
                int start = i;
                if (c == '-' && i + 1 < sql.Length && sql[i + 1] == '-')
                {
                    while (i < sql.Length && sql[i] != '\n')
                        i++;
                    continue;
                }
                if (c == '/' && i + 1 < sql.Length && sql[i + 1] == '*')
                {
                    int end = sql.IndexOf("*/", i + 2, StringComparison.Ordinal);
                    i = end < 0 ? sql.Length : end + 2;
                    continue;
                }
                var token = new Token { Position = start };
                // Double quotes always delimit an identifier here; SQL Server treats them so only
                // while QUOTED_IDENTIFIER is ON and reads them as string quotes when it is OFF.
                if (c == '[' || c == '"')
                {
                    char close = c == '[' ? ']' : '"';
                    var name = new StringBuilder();
                    i++;
                    while (true)
                    {
                        if (i >= sql.Length)
                            throw new SqlError(105, "Unclosed quotation mark after the character string '" + name + "'.", 15);
                        if (sql[i] == close)
                        {
                            if (i + 1 < sql.Length && sql[i + 1] == close)
                            {
                                name.Append(close);
                                i += 2;
                                continue;
                            }
                            i++;
                            break;
                        }
                        name.Append(sql[i++]);
                    }
                    token.Kind = TokenKind.QuotedName;
                    token.Text = name.ToString();
                }
                else if (c == '\'' || ((c == 'N' || c == 'n') && i + 1 < sql.Length && sql[i + 1] == '\''))
                {
                    // The N prefix is dropped, so N'x' and 'x' give the same token; SQL Server
                    // types the first as nvarchar and the second as varchar.
                    i += c == '\'' ? 1 : 2;
                    var text = new StringBuilder();
                    while (true)
                    {
                        if (i >= sql.Length)
                            throw new SqlError(105, "Unclosed quotation mark after the character string '" + text + "'.", 15);
                        if (sql[i] == '\'')
                        {
                            if (i + 1 < sql.Length && sql[i + 1] == '\'')
                            {
                                text.Append('\'');
                                i += 2;
                                continue;
                            }
                            i++;
                            break;
                        }
                        text.Append(sql[i++]);
                    }
                    token.Kind = TokenKind.String;
                    token.Text = text.ToString();
                }
                else if (c == '0' && i + 1 < sql.Length && (sql[i + 1] == 'x' || sql[i + 1] == 'X'))
                {
                    i += 2;
                    while (i < sql.Length && Uri.IsHexDigit(sql[i]))
                        i++;
                    token.Kind = TokenKind.Binary;
                    token.Text = sql.Substring(start + 2, i - start - 2);
                }
                else if (char.IsDigit(c) || (c == '.' && i + 1 < sql.Length && char.IsDigit(sql[i + 1])))
                {
                    while (i < sql.Length && (char.IsDigit(sql[i]) || sql[i] == '.'))
                        i++;
                    if (i < sql.Length && (sql[i] == 'e' || sql[i] == 'E'))
                    {
                        i++;
                        if (i < sql.Length && (sql[i] == '+' || sql[i] == '-'))
                            i++;
                        while (i < sql.Length && char.IsDigit(sql[i]))
                            i++;
                    }
                    token.Kind = TokenKind.Number;
                    token.Text = sql.Substring(start, i - start);
                }
                else if (c == '@' || char.IsLetter(c) || c == '_' || c == '#')
                {
                    i++;
                    while (i < sql.Length && (char.IsLetterOrDigit(sql[i]) || sql[i] == '_' || sql[i] == '@' || sql[i] == '#' || sql[i] == '$'))
                        i++;
                    token.Kind = c == '@' ? TokenKind.Variable : TokenKind.Word;
                    token.Text = sql.Substring(start, i - start);
                }
                else
                {
                    string two = i + 1 < sql.Length ? sql.Substring(i, 2) : null;
                    if (two == "<=" || two == ">=" || two == "<>" || two == "!=" || two == "!<" || two == "!>")
                    {
                        token.Text = two;
                        i += 2;
                    }
                    else
                    {
                        token.Text = c.ToString();
                        i++;
                    }
                    token.Kind = TokenKind.Symbol;
                }
                tokens.Add(token);
            }
            tokens.Add(new Token { Kind = TokenKind.End, Text = "", Position = sql.Length });
            return tokens;
        }
    }

    // ---- expressions ----

    abstract class Expr { }

    sealed class Literal : Expr
    {
        public Token Token;     // Number, String, Binary; null for NULL
    }

    sealed class ColumnRef : Expr
    {
        public string[] Parts;  // [db.][schema.][table.]column
        public string Column { get { return Parts[Parts.Length - 1]; } }
        public string Qualifier { get { return Parts.Length > 1 ? Parts[Parts.Length - 2] : null; } }
    }

    sealed class VariableRef : Expr
    {
        public string Name;     // lower-case, with its @ or @@
    }

    sealed class FunctionCall : Expr
    {
        public string Name;     // lower-case
        public List<Expr> Args = new List<Expr>();
        public bool Star, Distinct;
        public string DatePart; // first argument of DATEADD, DATEPART, DATEDIFF, DATENAME
        public List<Expr> PartitionBy;  // OVER (PARTITION BY ... ORDER BY ...): null when no OVER
        public List<OrderItem> OverOrderBy;
    }

    sealed class CastExpr : Expr
    {
        public Expr Operand;
        public SqlType Type;
    }

    sealed class CaseExpr : Expr
    {
        public Expr Operand;
        public List<KeyValuePair<Expr, Expr>> Whens = new List<KeyValuePair<Expr, Expr>>();
        public Expr Else;
    }

    sealed class UnaryExpr : Expr
    {
        public string Op;       // "-", "+", "~", "NOT"
        public Expr Operand;
    }

    sealed class BinaryExpr : Expr
    {
        public string Op;       // arithmetic, comparison, "AND", "OR"
        public Expr Left, Right;
    }

    sealed class IsNullExpr : Expr
    {
        public Expr Operand;
        public bool Not;
    }

    sealed class LikeExpr : Expr
    {
        public Expr Operand, Pattern, Escape;
        public bool Not;
    }

    sealed class InExpr : Expr
    {
        public Expr Operand;
        public List<Expr> Values;
        public SelectQuery Query;
        public bool Not;
    }

    sealed class BetweenExpr : Expr
    {
        public Expr Operand, Low, High;
        public bool Not;
    }

    sealed class ExistsExpr : Expr
    {
        public SelectQuery Query;
    }

    sealed class SubqueryExpr : Expr
    {
        public SelectQuery Query;
    }

    sealed class StarExpr : Expr
    {
        public string Qualifier;
    }

    // ---- queries ----

    sealed class SelectItem
    {
        public Expr Expr;
        public string Alias;
        public string AssignTo;     // SELECT @x = expr
    }

    sealed class OrderItem
    {
        public Expr Expr;
        public bool Descending;
    }

    sealed class SelectCore
    {
        public bool Distinct;
        public Expr Top;
        public List<SelectItem> Items = new List<SelectItem>();
        public FromItem From;
        public Expr Where;
        public List<Expr> GroupBy = new List<Expr>();
        public Expr Having;
    }

    /// <summary>SELECT cores joined by UNION/EXCEPT/INTERSECT, then ORDER BY and OFFSET/FETCH.</summary>
    sealed class SelectQuery
    {
        public List<object> Terms = new List<object>();     // SelectCore or SelectQuery (in brackets)
        public List<string> Operators = new List<string>(); // between the terms
        public List<OrderItem> OrderBy = new List<OrderItem>();
        public Expr Offset, Fetch;
    }

    abstract class FromItem { }

    sealed class TableSource : FromItem
    {
        public string[] Name;
        public string Alias;
        public string Table { get { return Name[Name.Length - 1]; } }
    }

    sealed class DerivedSource : FromItem
    {
        public SelectQuery Query;
        public string Alias;
    }

    sealed class JoinSource : FromItem
    {
        public FromItem Left, Right;
        public string Kind;     // "INNER", "LEFT", "RIGHT", "FULL", "CROSS", "CROSS APPLY", "OUTER APPLY"
        public Expr On;
    }

    // ---- statements ----

    abstract class Statement { }

    sealed class SelectStatement : Statement
    {
        public SelectQuery Query;
    }

    sealed class InsertStatement : Statement
    {
        public string Table;
        public List<string> Columns = new List<string>();
        public List<List<Expr>> Rows = new List<List<Expr>>();
        public SelectQuery Query;   // INSERT ... SELECT
    }

    sealed class UpdateStatement : Statement
    {
        public string Table;
        public List<KeyValuePair<string, Expr>> Sets = new List<KeyValuePair<string, Expr>>();
        public Expr Where;
    }

    sealed class DeleteStatement : Statement
    {
        public string Table;
        public Expr Where;
    }

    sealed class DeclareStatement : Statement
    {
        public List<Tuple<string, SqlType, Expr>> Variables = new List<Tuple<string, SqlType, Expr>>();
    }

    sealed class SetVariableStatement : Statement
    {
        public string Name;
        public Expr Value;
    }

    sealed class SetOptionStatement : Statement
    {
        public string Option;   // lower-case
        public bool On;
    }

    sealed class IfStatement : Statement
    {
        public Expr Condition;
        public Statement Then, Else;
    }

    sealed class BlockStatement : Statement
    {
        public List<Statement> Body = new List<Statement>();
    }

    sealed class ReturnStatement : Statement
    {
        public Expr Value;
    }

    sealed class TransactionStatement : Statement
    {
        public string Action;   // "BEGIN", "COMMIT", "ROLLBACK"
    }

    sealed class ColumnDefinition
    {
        public string Name;
        public SqlType Type;
        public bool Identity, NotNull, PrimaryKey, Unique;
        public Expr Default;
    }

    sealed class ForeignKey
    {
        public string Name;
        public List<string> Columns = new List<string>();
        public string References;
        public List<string> ReferencedColumns = new List<string>();
        public string OnDelete, OnUpdate;   // null, "CASCADE", "SET NULL", ...
    }

    sealed class CreateTableStatement : Statement
    {
        public string Table;
        public List<ColumnDefinition> Columns = new List<ColumnDefinition>();
        public List<string> PrimaryKey = new List<string>();
        public List<List<string>> Uniques = new List<List<string>>();
        public List<ForeignKey> ForeignKeys = new List<ForeignKey>();
    }

    sealed class AlterTableStatement : Statement
    {
        public string Table;
        public ForeignKey AddForeignKey;
        public List<ColumnDefinition> AddColumns = new List<ColumnDefinition>();
    }

    sealed class CreateIndexStatement : Statement
    {
        public string Name, Table;
        public bool Unique;
        public List<OrderItem> Columns = new List<OrderItem>();
    }

    sealed class DropStatement : Statement
    {
        public string Kind;     // "TABLE", "PROCEDURE", "INDEX"
        public string Name, Table;
        public bool IfExists;
    }

    sealed class ProcedureParameter
    {
        public string Name;     // lower-case, with @
        public SqlType Type;
        public Expr Default;
        public bool Output;
    }

    sealed class CreateProcedureStatement : Statement
    {
        public string Name;
        public List<ProcedureParameter> Parameters = new List<ProcedureParameter>();
        public List<Statement> Body = new List<Statement>();
        public string Text;     // the whole CREATE PROCEDURE, as it is stored
    }

    sealed class ExecStatement : Statement
    {
        public string Procedure;
        public string ReturnTo;
        public List<Tuple<string, Expr, bool>> Arguments = new List<Tuple<string, Expr, bool>>();  // name (may be null), value, OUTPUT
    }

    sealed class NoOpStatement : Statement { }

    sealed class Parser
    {
        static readonly HashSet<string> Reserved = new HashSet<string>(StringComparer.OrdinalIgnoreCase)
        {
            "SELECT", "FROM", "WHERE", "GROUP", "ORDER", "HAVING", "UNION", "EXCEPT", "INTERSECT", "ALL",
            "JOIN", "INNER", "LEFT", "RIGHT", "FULL", "OUTER", "CROSS", "ON", "AS", "AND", "OR", "NOT", "IS",
            "NULL", "IN", "LIKE", "BETWEEN", "EXISTS", "CASE", "WHEN", "THEN", "ELSE", "END", "INSERT",
            "UPDATE", "DELETE", "SET", "DECLARE", "IF", "BEGIN", "RETURN", "VALUES", "INTO", "OFFSET",
            "FETCH", "OPTION", "WITH", "CREATE", "ALTER", "DROP", "EXEC", "EXECUTE", "COMMIT", "ROLLBACK",
            "GO", "USE", "PRINT", "TOP", "DISTINCT", "BY", "ASC", "DESC", "ESCAPE", "OUTPUT", "WHILE",
            "APPLY", "DEFAULT", "COLLATE", "PRIMARY", "KEY", "CONSTRAINT", "REFERENCES", "FOREIGN", "UNIQUE",
        };

        readonly string text;
        readonly List<Token> tokens;
        int pos;

        public Parser(string sql)
        {
            text = sql;
            tokens = Lexer.Tokenize(sql);
        }

        /// <summary>All statements of a batch.</summary>
        public static List<Statement> ParseBatch(string sql)
        {
            var parser = new Parser(sql);
            var statements = new List<Statement>();
            while (true)
            {
                while (parser.Accept(";")) { }
                if (parser.Peek.Kind == TokenKind.End)
                    return statements;
                statements.Add(parser.ParseStatement());
            }
        }

        Token Peek { get { return tokens[pos]; } }
        Token PeekAt(int ahead) { return tokens[Math.Min(pos + ahead, tokens.Count - 1)]; }
        Token Next() { return tokens[pos++]; }

        bool Accept(string wordOrSymbol)
        {
            Token t = Peek;
            if (t.Is(wordOrSymbol) || t.IsSymbol(wordOrSymbol))
            {
                pos++;
                return true;
            }
            return false;
        }

        void Expect(string wordOrSymbol)
        {
            if (!Accept(wordOrSymbol))
                throw SqlError.Syntax(Peek);
        }

        bool IsName(Token t)
        {
            return t.Kind == TokenKind.QuotedName || (t.Kind == TokenKind.Word && !Reserved.Contains(t.Text));
        }

        string Name()
        {
            Token t = Peek;
            if (t.Kind == TokenKind.QuotedName || t.Kind == TokenKind.Word)
            {
                pos++;
                return t.Text;
            }
            throw SqlError.Syntax(t);
        }

        /// <summary>A dotted name such as [dbo].[Orders]; empty parts (db..table) are skipped.</summary>
        string[] MultiPartName()
        {
            var parts = new List<string> { Name() };
            while (Peek.IsSymbol(".") && (PeekAt(1).Kind == TokenKind.QuotedName || PeekAt(1).Kind == TokenKind.Word || PeekAt(1).IsSymbol(".")))
            {
                pos++;
                if (Peek.IsSymbol("."))
                    continue;
                parts.Add(Name());
            }
            return parts.ToArray();
        }

        string ObjectName()
        {
            string[] parts = MultiPartName();
            return parts[parts.Length - 1];
        }

        string Variable()
        {
            Token t = Next();
            if (t.Kind != TokenKind.Variable)
                throw SqlError.Syntax(t);
            return t.Text.ToLowerInvariant();
        }

        List<string> NameList()
        {
            Expect("(");
            var names = new List<string>();
            do
            {
                names.Add(Name());
                if (!Accept("ASC"))
                    Accept("DESC");
            } while (Accept(","));
            Expect(")");
            return names;
        }

        /// <summary>Skips a bracketed list such as WITH (...) options or INCLUDE (...).</summary>
        void SkipBrackets()
        {
            Expect("(");
            int depth = 1;
            while (depth > 0)
            {
                Token t = Next();
                if (t.Kind == TokenKind.End)
                    throw SqlError.Syntax(t);
                if (t.IsSymbol("("))
                    depth++;
                else if (t.IsSymbol(")"))
                    depth--;
            }
        }

        /// <summary>Storage clauses SQL Server scripts carry after a table, key or index: WITH (...), ON [PRIMARY], TEXTIMAGE_ON.</summary>
        void SkipStorageClauses()
        {
            while (true)
            {
                if (Peek.Is("WITH") && PeekAt(1).IsSymbol("("))
                {
                    pos++;
                    SkipBrackets();
                }
                else if (Peek.Is("ON") && IsName(PeekAt(1)) && !PeekAt(2).IsSymbol("("))
                    pos += 2;
                else if (Peek.Is("TEXTIMAGE_ON") || Peek.Is("FILESTREAM_ON"))
                    pos += 2;
                else
                    return;
            }
        }

        public SqlType DataType()
        {
            string name = Name();
            if (Peek.IsSymbol(".") && IsName(PeekAt(1)))
            {
                pos++;
                name = Name();
            }
            string arg1 = null, arg2 = null;
            if (Accept("("))
            {
                arg1 = Next().Text;
                if (Accept(","))
                    arg2 = Next().Text;
                Expect(")");
            }
            SqlType type = SqlType.Parse(name, arg1, arg2);
            if (type == null)
                throw new SqlError(2715, "Column, parameter, or variable: Cannot find data type " + name + ".");
            return type;
        }

        // ---- statements ----

        Statement ParseStatement()
        {
            Token t = Peek;
            if (t.IsSymbol("("))
            {
                return new SelectStatement { Query = ParseQuery() };
            }
            if (t.Kind != TokenKind.Word)
                throw SqlError.Syntax(t);
            switch (t.Text.ToUpperInvariant())
            {
                case "SELECT":
                    return new SelectStatement { Query = ParseQuery() };
                case "WITH":
                    throw new SqlError(102, "Common table expressions are not supported by the SQL Server stand-in.", 15);
                case "INSERT":
                    return ParseInsert();
                case "UPDATE":
                    return ParseUpdate();
                case "DELETE":
                    return ParseDelete();
                case "DECLARE":
                    return ParseDeclare();
                case "SET":
                    return ParseSet();
                case "IF":
                    {
                        pos++;
                        var statement = new IfStatement { Condition = ParseExpr() };
                        statement.Then = ParseStatementOrBlock();
                        while (Accept(";")) { }
                        if (Accept("ELSE"))
                            statement.Else = ParseStatementOrBlock();
                        return statement;
                    }
                case "BEGIN":
                    if (PeekAt(1).Is("TRAN") || PeekAt(1).Is("TRANSACTION"))
                    {
                        pos += 2;
                        SkipTransactionName();
                        return new TransactionStatement { Action = "BEGIN" };
                    }
                    return ParseStatementOrBlock();
                case "COMMIT":
                case "ROLLBACK":
                    pos++;
                    if (!Accept("TRAN") && !Accept("TRANSACTION"))
                        Accept("WORK");
                    SkipTransactionName();
                    return new TransactionStatement { Action = t.Text.ToUpperInvariant() };
                case "RETURN":
                    {
                        pos++;
                        var statement = new ReturnStatement();
                        if (StartsExpression(Peek))
                            statement.Value = ParseExpr();
                        return statement;
                    }
                case "CREATE":
                case "ALTER":
                    return ParseCreateOrAlter();
                case "DROP":
                    return ParseDrop();
                case "EXEC":
                case "EXECUTE":
                    return ParseExec();
                // USE only consumes the database name here; SQL Server switches the session to
                // that database.
                case "USE":
                    pos++;
                    Name();
                    return new NoOpStatement();
                // PRINT is parsed and discarded, so no message reaches the client, unlike SQL
                // Server, which returns the text as an informational message.
                case "PRINT":
                    pos++;
                    ParseExpr();
                    return new NoOpStatement();
                // Statements such as WHILE, TRY/CATCH, THROW, RAISERROR, MERGE and SAVE
                // TRANSACTION, which SQL Server runs, fall here and are syntax errors in this
                // stub.
                default:
                    throw SqlError.Syntax(t);
            }
        }

        /// <summary>
        /// The transaction name or variable is skipped and not kept, so ROLLBACK TRAN with a
        /// savepoint name becomes a plain ROLLBACK statement; SQL Server would roll back only to
        /// that savepoint.
        /// </summary>
        void SkipTransactionName()
        {
            if (Peek.Kind == TokenKind.Variable || (IsName(Peek) && !StartsStatement(Peek)))
                pos++;
        }

        static bool StartsStatement(Token t)
        {
            return t.Kind == TokenKind.Word && new[] { "SELECT", "INSERT", "UPDATE", "DELETE", "DECLARE", "SET", "IF",
                "BEGIN", "COMMIT", "ROLLBACK", "RETURN", "CREATE", "ALTER", "DROP", "EXEC", "EXECUTE", "USE", "PRINT", "END", "ELSE" }
                .Any(w => t.Is(w));
        }

        bool StartsExpression(Token t)
        {
            if (t.Kind == TokenKind.End || t.IsSymbol(";"))
                return false;
            if (t.Kind != TokenKind.Word)
                return true;
            return t.Is("CASE") || t.Is("NULL") || t.Is("NOT") || (!Reserved.Contains(t.Text) && !StartsStatement(t));
        }

        Statement ParseStatementOrBlock()
        {
            if (Peek.Is("BEGIN") && !(PeekAt(1).Is("TRAN") || PeekAt(1).Is("TRANSACTION")))
            {
                pos++;
                var block = new BlockStatement();
                while (true)
                {
                    while (Accept(";")) { }
                    if (Accept("END"))
                        return block;
                    block.Body.Add(ParseStatement());
                }
            }
            return ParseStatement();
        }

        Statement ParseInsert()
        {
            Expect("INSERT");
            Accept("INTO");
            var statement = new InsertStatement { Table = ObjectName() };
            if (Peek.IsSymbol("(") && !PeekAt(1).Is("SELECT"))
                statement.Columns = NameList();
            if (Peek.Is("OUTPUT"))
                throw new SqlError(102, "INSERT ... OUTPUT is not supported by the SQL Server stand-in.", 15);
            if (Accept("DEFAULT"))
            {
                Expect("VALUES");
                return statement;
            }
            if (Accept("VALUES"))
            {
                do
                {
                    Expect("(");
                    var row = new List<Expr>();
                    do
                    {
                        row.Add(ParseExpr());
                    } while (Accept(","));
                    Expect(")");
                    statement.Rows.Add(row);
                } while (Accept(","));
                return statement;
            }
            // Only a query may follow; INSERT ... EXEC, which SQL Server accepts, is a syntax
            // error here.
            statement.Query = ParseQuery();
            return statement;
        }

        Statement ParseUpdate()
        {
            Expect("UPDATE");
            var statement = new UpdateStatement { Table = ObjectName() };
            Expect("SET");
            do
            {
                string[] column = MultiPartName();
                Expect("=");
                statement.Sets.Add(new KeyValuePair<string, Expr>(column[column.Length - 1], ParseExpr()));
            } while (Accept(","));
            if (Peek.Is("FROM"))
                throw new SqlError(102, "UPDATE ... FROM is not supported by the SQL Server stand-in.", 15);
            if (Accept("WHERE"))
                statement.Where = ParseExpr();
            return statement;
        }

        Statement ParseDelete()
        {
            Expect("DELETE");
            Accept("FROM");
            var statement = new DeleteStatement { Table = ObjectName() };
            if (Peek.Is("FROM"))
                throw new SqlError(102, "DELETE ... FROM ... FROM is not supported by the SQL Server stand-in.", 15);
            if (Accept("WHERE"))
                statement.Where = ParseExpr();
            return statement;
        }

        Statement ParseDeclare()
        {
            Expect("DECLARE");
            var statement = new DeclareStatement();
            do
            {
                string name = Variable();
                Accept("AS");
                if (Peek.Is("TABLE"))
                    throw new SqlError(102, "Table variables are not supported by the SQL Server stand-in.", 15);
                SqlType type = DataType();
                Expr init = Accept("=") ? ParseExpr() : null;
                statement.Variables.Add(Tuple.Create(name, type, init));
            } while (Accept(","));
            return statement;
        }

        Statement ParseSet()
        {
            Expect("SET");
            if (Peek.Kind == TokenKind.Variable)
            {
                string name = Variable();
                // Compound assignments such as SET @x += 1, which SQL Server accepts, fail here
                // because + and = lex as separate symbols.
                Expect("=");
                return new SetVariableStatement { Name = name, Value = ParseExpr() };
            }
            string option = Name().ToLowerInvariant();
            switch (option)
            {
                case "identity_insert":
                    MultiPartName();
                    break;
                case "transaction":
                    Expect("ISOLATION");
                    Expect("LEVEL");
                    // The level words are consumed and not kept; SQL Server switches the session
                    // to the named isolation level.
                    while (Peek.Is("READ") || Peek.Is("COMMITTED") || Peek.Is("UNCOMMITTED") || Peek.Is("REPEATABLE") || Peek.Is("SERIALIZABLE") || Peek.Is("SNAPSHOT"))
                        pos++;
                    return new SetOptionStatement { Option = option, On = true };
                default:
                    while (Accept(","))
                        Name();
                    break;
            }
            // Any value but ON, including numbers as in SET DATEFIRST 1 or SET LOCK_TIMEOUT 5000,
            // is kept only as off; SQL Server applies the given value.
            Token value = Next();
            return new SetOptionStatement { Option = option, On = value.Is("ON") };
        }

        Statement ParseExec()
        {
            pos++;
            var statement = new ExecStatement();
            if (Peek.Kind == TokenKind.Variable && PeekAt(1).IsSymbol("="))
            {
                statement.ReturnTo = Variable();
                Expect("=");
            }
            // The target must be a name: EXEC ('...') and EXEC (@sql), SQL Server's dynamic SQL,
            // are syntax errors here.
            statement.Procedure = ObjectName();
            if (!StartsExpression(Peek) || Peek.IsSymbol(";"))
                return statement;
            do
            {
                string name = null;
                if (Peek.Kind == TokenKind.Variable && PeekAt(1).IsSymbol("="))
                {
                    name = Variable();
                    Expect("=");
                }
                Expr value = ParseExpr();
                bool output = Accept("OUTPUT") || Accept("OUT");
                statement.Arguments.Add(Tuple.Create(name, value, output));
            } while (Accept(","));
            return statement;
        }

        Statement ParseDrop()
        {
            Expect("DROP");
            // Only one object follows; SQL Server also accepts a comma list such as DROP TABLE a,
            // b, and drops views, functions and other kinds that are syntax errors here.
            string kind = Next().Text.ToUpperInvariant();
            if (kind == "PROC")
                kind = "PROCEDURE";
            if (kind != "TABLE" && kind != "PROCEDURE" && kind != "INDEX")
                throw SqlError.Syntax(tokens[pos - 1]);
            var statement = new DropStatement { Kind = kind };
            if (Peek.Is("IF") && PeekAt(1).Is("EXISTS"))
            {
                pos += 2;
                statement.IfExists = true;
            }
            statement.Name = ObjectName();
            // The older DROP INDEX table.index form keeps only the index name and no table here,
            // where SQL Server resolves the index on that table.
            if (kind == "INDEX" && Accept("ON"))
                statement.Table = ObjectName();
            return statement;
        }

        Statement ParseCreateOrAlter()
        {
            int start = Peek.Position;
            bool alter = Next().Is("ALTER");
            if (!alter && Peek.Is("OR") && PeekAt(1).Is("ALTER"))
                pos += 2;
            if (Peek.Is("PROC") || Peek.Is("PROCEDURE"))
                return ParseProcedure(start);
            if (alter)
            {
                Expect("TABLE");
                return ParseAlterTable();
            }
            if (Accept("TABLE"))
                return ParseCreateTable();
            bool unique = Accept("UNIQUE");
            if (!Accept("CLUSTERED"))
                Accept("NONCLUSTERED");
            Expect("INDEX");
            var index = new CreateIndexStatement { Unique = unique, Name = Name() };
            Expect("ON");
            index.Table = ObjectName();
            Expect("(");
            do
            {
                var item = new OrderItem { Expr = new ColumnRef { Parts = new[] { Name() } } };
                if (Accept("DESC"))
                    item.Descending = true;
                else
                    Accept("ASC");
                index.Columns.Add(item);
            } while (Accept(","));
            Expect(")");
            if (Accept("INCLUDE"))
                SkipBrackets();
            if (Peek.Is("WHERE"))
                throw new SqlError(102, "Filtered indexes are not supported by the SQL Server stand-in.", 15);
            SkipStorageClauses();
            return index;
        }

        Statement ParseCreateTable()
        {
            var statement = new CreateTableStatement { Table = ObjectName() };
            Expect("(");
            do
            {
                if (Peek.IsSymbol(")"))
                    break;
                string constraintName = null;
                if (Accept("CONSTRAINT"))
                    constraintName = Name();
                if (Accept("PRIMARY"))
                {
                    Expect("KEY");
                    if (!Accept("CLUSTERED"))
                        Accept("NONCLUSTERED");
                    statement.PrimaryKey = NameList();
                    SkipStorageClauses();
                }
                else if (Accept("UNIQUE"))
                {
                    if (!Accept("CLUSTERED"))
                        Accept("NONCLUSTERED");
                    statement.Uniques.Add(NameList());
                    SkipStorageClauses();
                }
                else if (Accept("FOREIGN"))
                {
                    statement.ForeignKeys.Add(ParseForeignKey(constraintName));
                }
                else if (Accept("CHECK"))
                {
                    // Table-level CHECK constraints are skipped and never enforced, while SQL
                    // Server enforces them; a column-level CHECK is not accepted by ParseColumn
                    // and ends in a syntax error.
                    SkipBrackets();
                }
                else
                {
                    ColumnDefinition column = ParseColumn(statement.ForeignKeys);
                    statement.Columns.Add(column);
                    if (column.PrimaryKey)
                        statement.PrimaryKey = new List<string> { column.Name };
                }
            } while (Accept(","));
            Expect(")");
            SkipStorageClauses();
            return statement;
        }

        ForeignKey ParseForeignKey(string name)
        {
            // FOREIGN already read
            Expect("KEY");
            var key = new ForeignKey { Name = name, Columns = NameList() };
            Expect("REFERENCES");
            key.References = ObjectName();
            key.ReferencedColumns = NameList();
            while (Peek.Is("ON") && (PeekAt(1).Is("DELETE") || PeekAt(1).Is("UPDATE")))
            {
                pos++;
                bool delete = Next().Is("DELETE");
                string action;
                if (Accept("NO"))
                {
                    Expect("ACTION");
                    action = null;
                }
                else if (Accept("SET"))
                    action = "SET " + Next().Text.ToUpperInvariant();
                else
                {
                    Expect("CASCADE");
                    action = "CASCADE";
                }
                if (delete)
                    key.OnDelete = action;
                else
                    key.OnUpdate = action;
            }
            Accept("NOT");
            Accept("FOR");
            Accept("REPLICATION");
            return key;
        }

        ColumnDefinition ParseColumn(List<ForeignKey> foreignKeys)
        {
            var column = new ColumnDefinition { Name = Name(), Type = DataType() };
            while (true)
            {
                if (Accept("IDENTITY"))
                {
                    column.Identity = true;
                    // The seed and increment in brackets are discarded; SQL Server starts the
                    // column at the seed and steps it by the increment.
                    if (Peek.IsSymbol("("))
                        SkipBrackets();
                }
                else if (Accept("NOT"))
                {
                    Expect("NULL");
                    column.NotNull = true;
                }
                else if (Accept("NULL"))
                {
                }
                else if (Accept("CONSTRAINT"))
                {
                    Name();
                }
                else if (Accept("DEFAULT"))
                {
                    column.Default = ParseExpr();
                }
                else if (Accept("PRIMARY"))
                {
                    Expect("KEY");
                    if (!Accept("CLUSTERED"))
                        Accept("NONCLUSTERED");
                    column.PrimaryKey = true;
                }
                else if (Accept("UNIQUE"))
                {
                    column.Unique = true;
                }
                else if (Accept("ROWGUIDCOL") || Accept("SPARSE"))
                {
                }
                else if (Accept("COLLATE"))
                {
                    // The collation name is discarded, so a case-sensitive COLLATE such as
                    // Latin1_General_CS_AS, which SQL Server honours, has no effect on the column.
                    Name();
                }
                else if (Accept("REFERENCES"))
                {
                    var key = new ForeignKey { Columns = new List<string> { column.Name }, References = ObjectName() };
                    key.ReferencedColumns = Peek.IsSymbol("(") ? NameList() : new List<string>();
                    foreignKeys.Add(key);
                }
                else
                    return column;
            }
        }

        Statement ParseAlterTable()
        {
            var statement = new AlterTableStatement { Table = ObjectName() };
            if (Accept("WITH"))
            {
                // WITH CHECK and WITH NOCHECK are not recorded; in SQL Server NOCHECK skips
                // validating existing rows against the new key.
                if (!Accept("CHECK"))
                    Expect("NOCHECK");
            }
            if (Accept("CHECK") || Accept("NOCHECK"))
            {
                // ALTER TABLE t CHECK CONSTRAINT name: SQLite checks its constraints always
                Expect("CONSTRAINT");
                Name();
                return new NoOpStatement();
            }
            Expect("ADD");
            string constraintName = null;
            if (Accept("CONSTRAINT"))
                constraintName = Name();
            if (Accept("FOREIGN"))
            {
                statement.AddForeignKey = ParseForeignKey(constraintName);
                return statement;
            }
            if (constraintName != null || Peek.Is("PRIMARY") || Peek.Is("UNIQUE") || Peek.Is("DEFAULT") || Peek.Is("CHECK"))
                throw new SqlError(102, "ALTER TABLE ADD CONSTRAINT other than FOREIGN KEY is not supported by the SQL Server stand-in.", 15);
            var keys = new List<ForeignKey>();
            do
            {
                statement.AddColumns.Add(ParseColumn(keys));
            } while (Accept(","));
            return statement;
        }

        Statement ParseProcedure(int start)
        {
            pos++;  // PROC or PROCEDURE
            var statement = new CreateProcedureStatement { Name = ObjectName() };
            bool bracketed = Accept("(");
            while (Peek.Kind == TokenKind.Variable)
            {
                var parameter = new ProcedureParameter { Name = Variable() };
                Accept("AS");
                parameter.Type = DataType();
                Accept("VARYING");
                if (Accept("="))
                    parameter.Default = ParseExpr();
                if (Accept("OUTPUT") || Accept("OUT"))
                    parameter.Output = true;
                Accept("READONLY");
                statement.Parameters.Add(parameter);
                if (!Accept(","))
                    break;
            }
            if (bracketed)
                Expect(")");
            // Procedure options such as WITH RECOMPILE or EXECUTE AS are read and dropped, while
            // SQL Server applies them.
            if (Accept("WITH"))
            {
                do
                {
                    Name();
                    if (Accept("AS"))
                        Name();
                } while (Accept(","));
            }
            Expect("AS");
            while (true)
            {
                while (Accept(";")) { }
                if (Peek.Kind == TokenKind.End)
                    break;
                statement.Body.Add(ParseStatement());
            }
            statement.Text = text.Substring(start);
            return statement;
        }

        // ---- queries ----

        public SelectQuery ParseQuery()
        {
            var query = new SelectQuery();
            query.Terms.Add(ParseQueryTerm());
            while (Peek.Is("UNION") || Peek.Is("EXCEPT") || Peek.Is("INTERSECT"))
            {
                string op = Next().Text.ToUpperInvariant();
                if (op == "UNION" && Accept("ALL"))
                    op = "UNION ALL";
                query.Operators.Add(op);
                query.Terms.Add(ParseQueryTerm());
            }
            if (Peek.Is("ORDER") && PeekAt(1).Is("BY"))
            {
                pos += 2;
                query.OrderBy = ParseOrderList();
                if (Accept("OFFSET"))
                {
                    query.Offset = ParseExpr();
                    if (!Accept("ROWS"))
                        Expect("ROW");
                    if (Accept("FETCH"))
                    {
                        if (!Accept("NEXT"))
                            Expect("FIRST");
                        query.Fetch = ParseExpr();
                        if (!Accept("ROWS"))
                            Expect("ROW");
                        Expect("ONLY");
                    }
                }
            }
            // Query hints in OPTION (...) are skipped unread; SQL Server applies them to the plan.
            if (Peek.Is("OPTION") && PeekAt(1).IsSymbol("("))
            {
                pos++;
                SkipBrackets();
            }
            return query;
        }

        object ParseQueryTerm()
        {
            if (Accept("("))
            {
                SelectQuery inner = ParseQuery();
                Expect(")");
                return inner;
            }
            return ParseCore();
        }

        List<OrderItem> ParseOrderList()
        {
            var items = new List<OrderItem>();
            do
            {
                var item = new OrderItem { Expr = ParseExpr() };
                if (Accept("DESC"))
                    item.Descending = true;
                else
                    Accept("ASC");
                items.Add(item);
            } while (Accept(","));
            return items;
        }

        SelectCore ParseCore()
        {
            Expect("SELECT");
            var core = new SelectCore();
            if (Accept("DISTINCT"))
                core.Distinct = true;
            else
                Accept("ALL");
            if (Accept("TOP"))
            {
                if (Accept("("))
                {
                    core.Top = ParseExpr();
                    Expect(")");
                }
                else
                    core.Top = ParsePrimary();
                if (Peek.Is("PERCENT") || Peek.Is("WITH"))
                    throw new SqlError(102, "TOP PERCENT and WITH TIES are not supported by the SQL Server stand-in.", 15);
            }
            do
            {
                core.Items.Add(ParseSelectItem());
            } while (Accept(","));
            if (Peek.Is("INTO"))
                throw new SqlError(102, "SELECT INTO is not supported by the SQL Server stand-in.", 15);
            if (Accept("FROM"))
            {
                core.From = ParseFromItem();
                while (Accept(","))
                    core.From = new JoinSource { Left = core.From, Kind = "CROSS", Right = ParseFromItem() };
            }
            if (Accept("WHERE"))
                core.Where = ParseExpr();
            if (Peek.Is("GROUP") && PeekAt(1).Is("BY"))
            {
                pos += 2;
                do
                {
                    core.GroupBy.Add(ParseExpr());
                } while (Accept(","));
            }
            if (Accept("HAVING"))
                core.Having = ParseExpr();
            return core;
        }

        SelectItem ParseSelectItem()
        {
            var item = new SelectItem();
            if (Peek.Kind == TokenKind.Variable && PeekAt(1).IsSymbol("="))
            {
                item.AssignTo = Variable();
                pos++;
                item.Expr = ParseExpr();
                return item;
            }
            if (Accept("*"))
            {
                item.Expr = new StarExpr();
                return item;
            }
            if (IsName(Peek) && PeekAt(1).IsSymbol(".") && PeekAt(2).IsSymbol("*"))
            {
                item.Expr = new StarExpr { Qualifier = Name() };
                pos += 2;
                return item;
            }
            if ((Peek.Kind == TokenKind.QuotedName || Peek.Kind == TokenKind.Word) && PeekAt(1).IsSymbol("=") && !Reserved.Contains(Peek.Text))
            {
                item.Alias = Name();
                pos++;
                item.Expr = ParseExpr();
                return item;
            }
            item.Expr = ParseExpr();
            if (Accept("AS"))
                item.Alias = Peek.Kind == TokenKind.String ? Next().Text : Name();
            else if (IsName(Peek) || Peek.Kind == TokenKind.String)
                item.Alias = Next().Text;
            return item;
        }

        FromItem ParseFromItem()
        {
            FromItem left = ParseFromPrimary();
            while (true)
            {
                string kind = null;
                if (Accept("JOIN"))
                    kind = "INNER";
                else if (Peek.Is("INNER") && PeekAt(1).Is("JOIN"))
                {
                    pos += 2;
                    kind = "INNER";
                }
                else if (Peek.Is("LEFT") || Peek.Is("RIGHT") || Peek.Is("FULL"))
                {
                    kind = Next().Text.ToUpperInvariant();
                    Accept("OUTER");
                    Expect("JOIN");
                }
                else if (Peek.Is("CROSS") && PeekAt(1).Is("JOIN"))
                {
                    pos += 2;
                    kind = "CROSS";
                }
                else if ((Peek.Is("CROSS") || Peek.Is("OUTER")) && PeekAt(1).Is("APPLY"))
                {
                    kind = Next().Text.ToUpperInvariant() + " APPLY";
                    pos++;
                }
                if (kind == null)
                    return left;
                var join = new JoinSource { Left = left, Kind = kind, Right = ParseFromPrimary() };
                if (kind != "CROSS" && !kind.EndsWith("APPLY", StringComparison.Ordinal))
                {
                    Expect("ON");
                    join.On = ParseExpr();
                }
                left = join;
            }
        }

        FromItem ParseFromPrimary()
        {
            if (Peek.IsSymbol("("))
            {
                if (PeekAt(1).Is("SELECT") || PeekAt(1).IsSymbol("("))
                {
                    pos++;
                    var derived = new DerivedSource { Query = ParseQuery() };
                    Expect(")");
                    Accept("AS");
                    derived.Alias = Name();
                    return derived;
                }
                pos++;
                FromItem inner = ParseFromItem();
                Expect(")");
                return inner;
            }
            var table = new TableSource { Name = MultiPartName() };
            if (Accept("AS"))
                table.Alias = Name();
            else if (IsName(Peek))
                table.Alias = Name();
            // Table hints such as WITH (NOLOCK) are skipped; SQL Server applies their locking and
            // isolation behaviour.
            if (Peek.Is("WITH") && PeekAt(1).IsSymbol("("))
            {
                pos++;
                SkipBrackets();
            }
            return table;
        }

        // ---- expressions ----

        public Expr ParseExpr()
        {
            Expr left = ParseAnd();
            while (Accept("OR"))
                left = new BinaryExpr { Op = "OR", Left = left, Right = ParseAnd() };
            return left;
        }

        Expr ParseAnd()
        {
            Expr left = ParseNot();
            while (Accept("AND"))
                left = new BinaryExpr { Op = "AND", Left = left, Right = ParseNot() };
            return left;
        }

        Expr ParseNot()
        {
            if (Accept("NOT"))
                return new UnaryExpr { Op = "NOT", Operand = ParseNot() };
            return ParsePredicate();
        }

        Expr ParsePredicate()
        {
            if (Accept("EXISTS"))
            {
                Expect("(");
                var exists = new ExistsExpr { Query = ParseQuery() };
                Expect(")");
                return exists;
            }
            Expr left = ParseAdditive();
            while (true)
            {
                Token t = Peek;
                if (t.Kind == TokenKind.Symbol && (t.Text == "=" || t.Text == "<>" || t.Text == "!=" || t.Text == "<" || t.Text == ">"
                    || t.Text == "<=" || t.Text == ">=" || t.Text == "!<" || t.Text == "!>"))
                {
                    // Comparisons chain here, so a = b = c parses as (a = b) = c, where SQL Server
                    // reports a syntax error; ALL, ANY and SOME before a subquery are syntax
                    // errors here though SQL Server accepts them.
                    pos++;
                    string op = t.Text == "!<" ? ">=" : t.Text == "!>" ? "<=" : t.Text;
                    left = new BinaryExpr { Op = op, Left = left, Right = ParseAdditive() };
                    continue;
                }
                if (t.Is("IS"))
                {
                    pos++;
                    bool not = Accept("NOT");
                    Expect("NULL");
                    left = new IsNullExpr { Operand = left, Not = not };
                    continue;
                }
                bool negated = false;
                if (t.Is("NOT") && (PeekAt(1).Is("LIKE") || PeekAt(1).Is("IN") || PeekAt(1).Is("BETWEEN")))
                {
                    pos++;
                    negated = true;
                }
                if (Accept("LIKE"))
                {
                    var like = new LikeExpr { Operand = left, Pattern = ParseAdditive(), Not = negated };
                    if (Accept("ESCAPE"))
                        like.Escape = ParseAdditive();
                    left = like;
                    continue;
                }
                if (Accept("IN"))
                {
                    Expect("(");
                    var inExpr = new InExpr { Operand = left, Not = negated };
                    if (Peek.Is("SELECT"))
                        inExpr.Query = ParseQuery();
                    else
                    {
                        inExpr.Values = new List<Expr>();
                        do
                        {
                            inExpr.Values.Add(ParseExpr());
                        } while (Accept(","));
                    }
                    Expect(")");
                    left = inExpr;
                    continue;
                }
                if (Accept("BETWEEN"))
                {
                    var between = new BetweenExpr { Operand = left, Low = ParseAdditive(), Not = negated };
                    Expect("AND");
                    between.High = ParseAdditive();
                    left = between;
                    continue;
                }
                if (negated)
                    throw SqlError.Syntax(Peek);
                return left;
            }
        }

        Expr ParseAdditive()
        {
            Expr left = ParseMultiplicative();
            while (Peek.IsSymbol("+") || Peek.IsSymbol("-") || Peek.IsSymbol("&") || Peek.IsSymbol("|") || Peek.IsSymbol("^"))
                left = new BinaryExpr { Op = Next().Text, Left = left, Right = ParseMultiplicative() };
            return left;
        }

        Expr ParseMultiplicative()
        {
            Expr left = ParseUnary();
            while (Peek.IsSymbol("*") || Peek.IsSymbol("/") || Peek.IsSymbol("%"))
                left = new BinaryExpr { Op = Next().Text, Left = left, Right = ParseUnary() };
            return left;
        }

        Expr ParseUnary()
        {
            if (Peek.IsSymbol("-") || Peek.IsSymbol("+") || Peek.IsSymbol("~"))
            {
                string op = Next().Text;
                Expr operand = ParseUnary();
                var literal = operand as Literal;
                if (op == "-" && literal != null && literal.Token != null && literal.Token.Kind == TokenKind.Number)
                    return new Literal { Token = new Token { Kind = TokenKind.Number, Text = "-" + literal.Token.Text } };
                return new UnaryExpr { Op = op, Operand = operand };
            }
            return ParsePrimary();
        }

        Expr ParsePrimary()
        {
            Token t = Peek;
            switch (t.Kind)
            {
                case TokenKind.Number:
                case TokenKind.String:
                case TokenKind.Binary:
                    pos++;
                    return new Literal { Token = t };
                case TokenKind.Variable:
                    pos++;
                    return new VariableRef { Name = t.Text.ToLowerInvariant() };
                case TokenKind.Symbol:
                    if (t.Text == "(")
                    {
                        pos++;
                        Expr inner;
                        if (Peek.Is("SELECT"))
                            inner = new SubqueryExpr { Query = ParseQuery() };
                        else
                            inner = ParseExpr();
                        Expect(")");
                        return inner;
                    }
                    throw SqlError.Syntax(t);
                case TokenKind.End:
                    throw SqlError.Syntax(t);
            }
            if (t.Kind == TokenKind.Word)
            {
                if (t.Is("NULL"))
                {
                    pos++;
                    return new Literal();
                }
                if (t.Is("CASE"))
                    return ParseCase();
                // TRY_CAST gives the same CastExpr as CAST with no mark of its own, whereas SQL
                // Server's TRY_CAST returns NULL where CAST would fail; TRY_CONVERT below is
                // likewise merged with CONVERT.
                if ((t.Is("CAST") || t.Is("TRY_CAST")) && PeekAt(1).IsSymbol("("))
                {
                    pos += 2;
                    var cast = new CastExpr { Operand = ParseExpr() };
                    Expect("AS");
                    cast.Type = DataType();
                    Expect(")");
                    return cast;
                }
                if ((t.Is("CONVERT") || t.Is("TRY_CONVERT")) && PeekAt(1).IsSymbol("("))
                {
                    pos += 2;
                    var cast = new CastExpr { Type = DataType() };
                    Expect(",");
                    cast.Operand = ParseExpr();
                    // CONVERT's third argument, the style, is parsed and dropped, so the CastExpr
                    // carries no style; SQL Server formats dates and numbers by it, e.g. 112 for
                    // yyyymmdd.
                    if (Accept(","))
                        ParseExpr();
                    Expect(")");
                    return cast;
                }
                if (t.Is("CURRENT_TIMESTAMP"))
                {
                    pos++;
                    return new FunctionCall { Name = "getdate" };
                }
                if (Reserved.Contains(t.Text) && !t.Is("LEFT") && !t.Is("RIGHT"))
                    throw SqlError.Syntax(t);
            }
            string[] parts = MultiPartName();
            if (Peek.IsSymbol("("))
            {
                pos++;
                var call = new FunctionCall { Name = parts[parts.Length - 1].ToLowerInvariant() };
                if (call.Name == "dateadd" || call.Name == "datepart" || call.Name == "datediff" || call.Name == "datename")
                {
                    call.DatePart = Name().ToLowerInvariant();
                    Expect(",");
                }
                if (Accept("*"))
                    call.Star = true;
                else if (!Peek.IsSymbol(")"))
                {
                    if (Accept("DISTINCT"))
                        call.Distinct = true;
                    else
                        Accept("ALL");
                    do
                    {
                        call.Args.Add(ParseExpr());
                    } while (Accept(","));
                }
                Expect(")");
                if (Accept("OVER"))
                {
                    // EF's Skip: ORDER BY row_number() OVER (ORDER BY ...) OFFSET n ROWS
                    Expect("(");
                    call.PartitionBy = new List<Expr>();
                    call.OverOrderBy = new List<OrderItem>();
                    if (Peek.Is("PARTITION") && PeekAt(1).Is("BY"))
                    {
                        pos += 2;
                        do
                        {
                            call.PartitionBy.Add(ParseExpr());
                        } while (Accept(","));
                    }
                    if (Peek.Is("ORDER") && PeekAt(1).Is("BY"))
                    {
                        pos += 2;
                        call.OverOrderBy = ParseOrderList();
                    }
                    Expect(")");
                }
                return call;
            }
            return new ColumnRef { Parts = parts };
        }

        Expr ParseCase()
        {
            Expect("CASE");
            var expr = new CaseExpr();
            if (!Peek.Is("WHEN"))
                expr.Operand = ParseExpr();
            while (Accept("WHEN"))
            {
                Expr when = ParseExpr();
                Expect("THEN");
                expr.Whens.Add(new KeyValuePair<Expr, Expr>(when, ParseExpr()));
            }
            if (Accept("ELSE"))
                expr.Else = ParseExpr();
            Expect("END");
            return expr;
        }
    }
}
