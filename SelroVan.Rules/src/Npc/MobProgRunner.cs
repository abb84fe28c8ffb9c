using System;
using System.Collections.Generic;

namespace SelroVan.Rules.Npc
{
    /// <summary>
    /// Faults may be present alongside commands, because a failing check is recorded without
    /// stopping the run.
    /// </summary>
    public struct MobProgResult
    {
        /// <summary>Commands the program wrote, already expanded, in the order it wrote them.</summary>
        public List<string> Commands;

        /// <summary>What stopped it running, in the order it was found.</summary>
        public List<string> Faults;

        public bool Faulted
        {
            get { return Faults != null && Faults.Count > 0; }
        }
    }

    /// <summary>
    /// Walk a program's lines and return the commands it would run.
    /// </summary>
    /// <remarks>
    /// This decides which commands a program would have been handed, and hands
    /// them back. Nothing here knows what a command does.
    /// </remarks>
    public static class MobProgRunner
    {
        /// <summary>
        /// The deepest an <c>if</c> may nest before the program is stopped.
        /// </summary>
        public const int MaxNesting = 12;

        public static MobProgResult Run(string source, MobProgContext context)
        {
            MobProgResult result = new MobProgResult
            {
                Commands = new List<string>(),
                Faults = new List<string>()
            };

            if (string.IsNullOrEmpty(source))
            {
                return result;
            }

            // executing[n] says whether lines at depth n run, and open[n] says an if at depth n is
            // awaiting its endif. Depth 0 is the program body, which runs unless a check has
            // turned it off.
            bool[] executing = new bool[MaxNesting];
            bool[] open = new bool[MaxNesting];

            for (int i = 0; i < MaxNesting; i++)
            {
                executing[i] = true;
            }

            int level = 0;

            foreach (string raw in Lines(source))
            {
                string line = raw.Trim();

                // Blank lines and '*' comments are skipped.
                if (line.Length == 0 || line[0] == '*')
                {
                    continue;
                }

                string word = FirstWord(line, out string expression).ToLowerInvariant();

                switch (word)
                {
                    case "if":
                        // A second if at the same depth before its endif is refused, as the depth
                        // bookkeeping would no longer match.
                        if (open[level])
                        {
                            result.Faults.Add("misplaced if: '" + line + "'");
                            return result;
                        }

                        open[level] = true;

                        // The if that would reach depth 12 stops the program, so at most 11 ifs
                        // can be nested.
                        if (++level >= MaxNesting)
                        {
                            result.Faults.Add("max nested level exceeded");
                            return result;
                        }

                        // A child block can only run if its parent runs. The check is still
                        // evaluated only when the parent runs, so unreached checks add no faults.
                        executing[level] = executing[level - 1]
                            && Evaluate(expression, context, result.Faults);
                        break;

                    case "or":
                        // An or is read only while the block is false and its parent runs. Once
                        // any check succeeds, later or checks are not evaluated.
                        if (level > 0 && executing[level - 1] && !executing[level])
                        {
                            executing[level] = executing[level]
                                || Evaluate(expression, context, result.Faults);
                        }
                        break;

                    case "and":
                        // An and is read only while the block is true. Once it is false, later and
                        // checks are skipped and add no faults.
                        if (level > 0 && executing[level - 1] && executing[level])
                        {
                            executing[level] = executing[level]
                                && Evaluate(expression, context, result.Faults);
                        }
                        break;

                    case "else":
                        if (level == 0 || !open[level - 1])
                        {
                            result.Faults.Add("else without if");
                            return result;
                        }

                        // Inside a parent that is not running, the else leaves its block off too.
                        if (executing[level - 1])
                        {
                            executing[level] = !executing[level];
                        }
                        break;

                    case "endif":
                        if (level == 0 || !open[level - 1])
                        {
                            result.Faults.Add("endif without if");
                            return result;
                        }

                        // Resets the closed depth so the next if at this depth starts from true.
                        executing[level] = true;
                        open[--level] = false;
                        break;

                    case "break":
                        // Stops silently, keeping the commands gathered so far and adding no
                        // fault.
                        return result;

                    default:
                        if (executing[level])
                        {
                            // Variables are expanded only for lines that run, so skipped branches
                            // never touch the context.
                            result.Commands.Add(MobProgVariables.Expand(line, context));
                        }
                        break;
                }
            }

            return result;
        }

        private static IEnumerable<string> Lines(string source)
        {
            // Normalises CRLF and lone CR line endings to LF so every file splits the same way.
            return source.Replace("\r\n", "\n").Replace('\r', '\n')
                         .Split(new[] { '\n' }, StringSplitOptions.None);
        }

        /// <summary>
        /// The first word of a line and the rest of it, which is what a check
        /// reads its own operand out of.
        /// </summary>
        private static string FirstWord(string line, out string rest)
        {
            // Only a space separates the words, so a tab after the keyword leaves the whole line
            // as the first word.
            int space = line.IndexOf(' ');

            if (space < 0)
            {
                rest = "";
                return line;
            }

            rest = line.Substring(space + 1).Trim();
            return line.Substring(0, space);
        }

        /// <summary>
        /// A check this build has not been taught reads as false and is said
        /// out loud, rather than vanishing into something that runs anyway.
        /// </summary>
        private static bool Evaluate(string expression, MobProgContext context, List<string> faults)
        {
            MobProgCheck check = MobProgChecks.Parse(expression);

            // A check that could not be parsed and one that parsed but cannot be evaluated are
            // reported with different texts.
            if (!check.Known)
            {
                faults.Add("unknown if-check: '" + expression + "'");
                return false;
            }

            if (!MobProgChecks.TryEvaluate(check, context, out bool result))
            {
                faults.Add("if-check not ported: '" + expression + "'");
                return false;
            }

            return result;
        }
    }
}
