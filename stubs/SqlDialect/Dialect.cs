// Stand-in (stubs/): part of the DbProviderFactory that replaces SQL Server / Sybase ASE with
// PostgreSQL here. It turns the T-SQL forms that the project's SQL uses, and that PostgreSQL can't
// be taught with functions and operators (dialect.sql), into PostgreSQL's.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text;

namespace SqlDialect
{
    public static class Dialect
    {
        private enum Kind { Space, Word, Text, Quoted, Number, Symbol }

        private class Token
        {
            public Kind Kind;
            public string Text;
            public Token(Kind kind, string text) { Kind = kind; Text = text; }
            public bool Is(string word) { return Kind == Kind.Word && string.Equals(Text, word, StringComparison.OrdinalIgnoreCase); }
            public override string ToString() { return Text; }
        }

        private static readonly string[] StatementWords = { "select", "insert", "update", "delete", "drop", "set" };
        private static readonly string[] JoiningWords = { "union", "all", "except", "intersect", "(", "exists", "in" };

        public static string Translate(string sql)
        {
            StringBuilder result = new StringBuilder();
            string rowcount = null;
            foreach (List<Token> tokens in Split(Tokenize(sql)))
            {
                // set rowcount n: a LIMIT on the SELECTs that follow it in the batch
                if (tokens[0].Is("set") && tokens[Next(tokens, 0)].Is("rowcount"))
                {
                    rowcount = tokens[Next(tokens, Next(tokens, 0))].Text;
                    rowcount = rowcount == "0" ? null : rowcount;
                    continue;
                }
                // EXEC proc a, b: the procedure's function in dialect.sql, as SELECT proc(a, b)
                if (tokens[0].Is("exec"))
                {
                    tokens[0].Text = "select";
                    tokens.Insert(Next(tokens, 0) + 1, new Token(Kind.Symbol, "("));
                    tokens.Add(new Token(Kind.Symbol, ")"));
                }
                // Unlike SQL Server and Sybase, where SET ROWCOUNT also caps the rows that UPDATE,
                // DELETE and INSERT affect, this stub appends a LIMIT only to statements that
                // begin with SELECT. Other statements in the batch run on every row.
                if (rowcount != null && tokens[0].Is("select"))
                    tokens.Add(new Token(Kind.Word, " limit " + rowcount));
                OuterJoins(tokens);
                Names(tokens);
                Convert(tokens);
                Identity(tokens);
                if (tokens.Count > 0 && tokens[0].Is("with") && !(tokens.Count > 1 && tokens[1].Is("recursive")))
                    tokens.Insert(1, new Token(Kind.Word, " recursive"));
                Top(tokens);
                foreach (Token token in tokens)
                    result.Append(token.Text);
                result.Append(";\n");
            }
            return result.ToString();
        }

        /// <summary>
        /// Sybase's outer join: FROM a, b WHERE a.x *= b.x becomes FROM a LEFT JOIN b ON a.x = b.x, each
        /// *= condition left in WHERE as 1 = 1; the tables never on the right of *= come first, by CROSS JOIN
        /// </summary>
        private static void OuterJoins(List<Token> tokens)
        {
            int from = -1, where = -1, depth = 0;
            for (int i = 0; i < tokens.Count && where < 0; i++)
            {
                if (tokens[i].Text == "(") depth++;
                if (tokens[i].Text == ")") depth--;
                if (depth == 0 && from < 0 && tokens[i].Is("from")) from = i;
                if (depth == 0 && from >= 0 && tokens[i].Is("where")) where = i;
            }
            if (where < 0)
                return;
            // each FROM entry (table [as] [alias]) and the name that the conditions call it by
            List<string> entries = new List<string>(), names = new List<string>();
            StringBuilder entry = new StringBuilder();
            for (int i = from + 1; i <= where; i++)
            {
                if (i == where || tokens[i].Text == ",")
                {
                    entries.Add(entry.ToString().Trim());
                    names.Add(tokens[Previous(tokens, i)].Text);
                    entry.Clear();
                }
                else
                    entry.Append(tokens[i].Kind == Kind.Space ? " " : tokens[i].Text);
            }
            Dictionary<int, List<string>> on = new Dictionary<int, List<string>>();
            for (int i = where; i + 1 < tokens.Count; i++)
            {
                if (tokens[i].Text != "*" || tokens[i + 1].Text != "=")
                    continue;
                int leftColumn = Previous(tokens, i), leftTable = Previous(tokens, Previous(tokens, leftColumn));
                int rightTable = Next(tokens, i + 1), rightColumn = Next(tokens, Next(tokens, rightTable));
                int inner = names.FindIndex(name => tokens[rightTable].Is(name));
                if (!on.ContainsKey(inner))
                    on[inner] = new List<string>();
                on[inner].Add(tokens[leftTable].Text + "." + tokens[leftColumn].Text + " = " + tokens[rightTable].Text + "." + tokens[rightColumn].Text);
                tokens.RemoveRange(leftTable, rightColumn - leftTable + 1);
                tokens.Insert(leftTable, new Token(Kind.Word, "1 = 1"));
                i = leftTable;
            }
            if (on.Count == 0)
                return;
            StringBuilder joins = new StringBuilder();
            for (int e = 0; e < entries.Count; e++)
                if (!on.ContainsKey(e))
                    joins.Append(joins.Length > 0 ? " cross join " : " ").Append(entries[e]);
            for (int e = 0; e < entries.Count; e++)
                if (on.ContainsKey(e))
                    joins.Append(" left join ").Append(entries[e]).Append(" on ").Append(string.Join(" and ", on[e]));
            tokens.RemoveRange(from + 1, where - from - 1);
            tokens.Insert(from + 1, new Token(Kind.Word, joins.Append(' ').ToString()));
        }

        /// <summary> #temp tables, [names], 'quoted' aliases and datediff's unit </summary>
        private static void Names(List<Token> tokens)
        {
            for (int i = 0; i < tokens.Count; i++)
            {
                Token token = tokens[i];
                if (token.Kind == Kind.Word && token.Text.StartsWith("#"))
                {
                    // In T-SQL a # name always denotes a temporary table. Here only a name
                    // directly after INTO becomes a PostgreSQL temp table, so CREATE TABLE #name
                    // creates an ordinary table called tmp_name.
                    token.Text = "tmp_" + token.Text.Substring(1);
                    int previous = Previous(tokens, i);
                    if (previous >= 0 && tokens[previous].Is("into"))
                        token.Text = "temp " + token.Text;
                }
                else if (token.Kind == Kind.Quoted && token.Text.StartsWith("["))
                {
                    token.Text = "\"" + token.Text.Substring(1, token.Text.Length - 2).ToLowerInvariant() + "\"";
                }
                else if (token.Kind == Kind.Text && Previous(tokens, i) >= 0 && tokens[Previous(tokens, i)].Is("as"))
                {
                    token.Text = "\"" + token.Text.Substring(1, token.Text.Length - 2) + "\"";
                }
                else if (token.Is("datediff"))
                {
                    int open = Next(tokens, i);
                    int unit = Next(tokens, open);
                    if (open > 0 && tokens[open].Text == "(" && unit > 0 && tokens[unit].Kind == Kind.Word)
                        tokens[unit].Text = "'" + tokens[unit].Text.ToLowerInvariant() + "'";
                }
            }
        }

        /// <summary> convert(type, x[, style]) becomes a cast, or to_char for the date styles used (111 yyyy/mm/dd, 112 yyyymmdd) </summary>
        private static void Convert(List<Token> tokens)
        {
            for (int i = tokens.Count - 1; i >= 0; i--)
            {
                int open = Next(tokens, i);
                if (!tokens[i].Is("convert") || open < 0 || tokens[open].Text != "(")
                    continue;
                List<StringBuilder> args = new List<StringBuilder> { new StringBuilder() };
                int depth = 0, end = open + 1;
                for (; end < tokens.Count; end++)
                {
                    string text = tokens[end].Text;
                    if (text == ")" && depth-- == 0) break;
                    if (text == "(") depth++;
                    if (text == "," && depth == 0) args.Add(new StringBuilder());
                    else args[args.Count - 1].Append(text);
                }
                string type = args[0].ToString().Trim(), value = args[1].ToString().Trim();
                string style = args.Count > 2 ? args[2].ToString().Trim() : null;
                // T-SQL's convert(char, x) without a length gives a char(30) padded with blanks.
                // This stub casts to varchar instead, so the result has neither trailing blanks
                // nor a 30-character cut.
                string converted = style == "111" ? "to_char(" + value + ", 'YYYY/MM/DD')"
                    : style == "112" ? "to_char(" + value + ", 'YYYYMMDD')"
                    : "cast(" + value + " as " + (type.Equals("char", StringComparison.OrdinalIgnoreCase) ? "varchar" : type) + ")";
                tokens.RemoveRange(i, end - i + 1);
                tokens.Insert(i, new Token(Kind.Word, converted));
            }
        }

        /// <summary> name=IDENTITY(n) in SELECT … INTO numbers the rows in the statement's ORDER BY order </summary>
        private static void Identity(List<Token> tokens)
        {
            int identity = tokens.FindIndex(t => t.Is("identity"));
            if (identity < 0)
                return;
            int order = tokens.FindIndex(t => t.Is("order"));
            StringBuilder orderBy = new StringBuilder();
            for (int i = Next(tokens, order) + 1; order >= 0 && i < tokens.Count; i++)
                orderBy.Append(tokens[i].Text);
            int equals = Previous(tokens, identity), name = Previous(tokens, equals);
            int close = Next(tokens, Next(tokens, Next(tokens, identity)));
            string column = tokens[name].Text;
            tokens.RemoveRange(name, close - name + 1);
            tokens.Insert(name, new Token(Kind.Word, "row_number() over (order by " + orderBy.ToString().Trim() + ") as " + column));
        }

        /// <summary> SELECT TOP n … becomes SELECT … LIMIT n, at the end of its own (sub)query </summary>
        private static void Top(List<Token> tokens)
        {
            for (int i = 0; i < tokens.Count; i++)
            {
                if (!tokens[i].Is("top") || Previous(tokens, i) < 0 || !tokens[Previous(tokens, i)].Is("select"))
                    continue;
                int number = Next(tokens, i);
                string count = tokens[number].Text;
                tokens[i].Text = "";
                tokens[number].Text = "";
                int depth = 0, end = number + 1;
                for (; end < tokens.Count; end++)
                {
                    if (tokens[end].Text == "(") depth++;
                    if (tokens[end].Text == ")" && depth-- == 0) break;
                }
                tokens.Insert(end, new Token(Kind.Word, " limit " + count + " "));
            }
        }

        /// <summary> A batch of statements, with or without ';' between them </summary>
        private static List<List<Token>> Split(List<Token> tokens)
        {
            List<List<Token>> statements = new List<List<Token>>();
            List<Token> current = new List<Token>();
            int depth = 0;
            bool mainSeen = false;
            Token last = null;
            foreach (Token token in tokens)
            {
                if (token.Text == ";" && depth == 0)
                {
                    Add(statements, current);
                    current = new List<Token>();
                    last = null;
                    continue;
                }
                if (depth == 0 && token.Kind == Kind.Word && Array.IndexOf(StatementWords, token.Text.ToLowerInvariant()) >= 0 && last != null)
                {
                    Token first = current.Find(t => t.Kind != Kind.Space);
                    bool joined = Array.Exists(JoiningWords, w => last.Is(w) || last.Text == w)
                        || (first.Is("with") && !mainSeen)
                        || (first.Is("insert") && token.Is("select") && !mainSeen)
                        || (first.Is("update") && token.Is("set") && !mainSeen);
                    if (joined)
                    {
                        mainSeen = true;
                    }
                    else
                    {
                        Add(statements, current);
                        current = new List<Token>();
                        mainSeen = false;
                    }
                }
                if (token.Text == "(") depth++;
                if (token.Text == ")") depth--;
                current.Add(token);
                if (token.Kind != Kind.Space)
                    last = token;
            }
            Add(statements, current);
            return statements;
        }

        private static void Add(List<List<Token>> statements, List<Token> statement)
        {
            while (statement.Count > 0 && statement[0].Kind == Kind.Space)
                statement.RemoveAt(0);
            if (statement.Count > 0)
                statements.Add(statement);
        }

        private static int Previous(List<Token> tokens, int i)
        {
            for (i--; i >= 0; i--)
                if (tokens[i].Kind != Kind.Space) return i;
            return -1;
        }

        private static int Next(List<Token> tokens, int i)
        {
            for (i++; i < tokens.Count; i++)
                if (tokens[i].Kind != Kind.Space) return i;
            return -1;
        }

        private static List<Token> Tokenize(string sql)
        {
            List<Token> tokens = new List<Token>();
            int i = 0;
            while (i < sql.Length)
            {
                char c = sql[i];
                int start = i;
                Kind kind;
                if (char.IsWhiteSpace(c))
                {
                    while (i < sql.Length && char.IsWhiteSpace(sql[i])) i++;
                    kind = Kind.Space;
                }
                else if (c == '-' && i + 1 < sql.Length && sql[i + 1] == '-')
                {
                    while (i < sql.Length && sql[i] != '\n') i++;
                    kind = Kind.Space;
                }
                else if (c == '\'')
                {
                    for (i++; i < sql.Length; i++)
                    {
                        if (sql[i] == '\'' && i + 1 < sql.Length && sql[i + 1] == '\'') i++;
                        else if (sql[i] == '\'') break;
                    }
                    i++;
                    kind = Kind.Text;
                }
                else if (c == '[' || c == '"')
                {
                    i = sql.IndexOf(c == '[' ? ']' : '"', i + 1) + 1;
                    kind = Kind.Quoted;
                }
                else if (char.IsLetter(c) || c == '_' || c == '@' || c == '#')
                {
                    while (i < sql.Length && (char.IsLetterOrDigit(sql[i]) || sql[i] == '_' || sql[i] == '@' || sql[i] == '#' || sql[i] == '$')) i++;
                    kind = Kind.Word;
                }
                else if (char.IsDigit(c))
                {
                    while (i < sql.Length && (char.IsDigit(sql[i]) || sql[i] == '.')) i++;
                    kind = Kind.Number;
                }
                else
                {
                    i++;
                    kind = Kind.Symbol;
                }
                tokens.Add(new Token(kind, sql.Substring(start, i - start)));
            }
            return tokens;
        }
    }
}
