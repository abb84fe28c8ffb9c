using System.Collections.Generic;
using System.Text;

namespace SelroVan.Persistence
{
    /// <summary>
    /// Splits a .sql file into the statements it contains.
    ///
    /// Splitting on `;` alone would be enough if no statement carried a string or a
    /// comment; semicolons inside string literals and quoted identifiers are kept,
    /// and comments are dropped.
    /// </summary>
    public static class SqlStatements
    {
        public static IReadOnlyList<string> Split(string sql)
        {
            var statements = new List<string>();
            if (string.IsNullOrEmpty(sql))
                return statements;

            var current = new StringBuilder();
            int i = 0;
            while (i < sql.Length)
            {
                char c = sql[i];

                // -- line comments and /* */ block comments are dropped rather than
                // passed on as part of a statement.
                if (c == '-' && i + 1 < sql.Length && sql[i + 1] == '-')
                {
                    // Stops on the newline without consuming it, so the newline is kept as
                    // whitespace between tokens.
                    while (i < sql.Length && sql[i] != '\n')
                        i++;
                    continue;
                }
                if (c == '/' && i + 1 < sql.Length && sql[i + 1] == '*')
                {
                    i += 2;
                    // An unclosed block comment runs to the end of the input and drops everything
                    // after it.
                    while (i + 1 < sql.Length && !(sql[i] == '*' && sql[i + 1] == '/'))
                        i++;
                    i = i + 1 < sql.Length ? i + 2 : sql.Length;
                    continue;
                }

                // String literals keep their own semicolons, and '' is an escaped
                // quote rather than the end of one literal and the start of another.
                if (c == '\'')
                {
                    current.Append(c);
                    i++;
                    // An unterminated literal swallows the rest of the input, semicolons included,
                    // into one statement.
                    while (i < sql.Length)
                    {
                        current.Append(sql[i]);
                        // A doubled '' closes and immediately reopens a literal, so the escaped
                        // quote survives intact as two adjacent literals.
                        if (sql[i] == '\'')
                        {
                            i++;
                            break;
                        }
                        i++;
                    }
                    continue;
                }
                if (c == '"')
                {
                    current.Append(c);
                    i++;
                    while (i < sql.Length)
                    {
                        current.Append(sql[i]);
                        // Quoted identifiers follow the same rule: "" is rebuilt from two adjacent
                        // quoted runs.
                        if (sql[i] == '"')
                        {
                            i++;
                            break;
                        }
                        i++;
                    }
                    continue;
                }

                if (c == ';')
                {
                    Emit(statements, current);
                    i++;
                    continue;
                }

                current.Append(c);
                i++;
            }
            // A trailing statement without a final semicolon is still emitted.
            Emit(statements, current);
            return statements;
        }

        private static void Emit(List<string> statements, StringBuilder current)
        {
            string statement = current.ToString().Trim();
            current.Clear();
            // Empty pieces, such as from ";;" or a comment-only tail, are dropped, so an empty
            // list means nothing to run.
            if (statement.Length > 0)
                statements.Add(statement);
        }
    }
}
