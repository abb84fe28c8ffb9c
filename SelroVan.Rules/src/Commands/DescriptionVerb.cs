/*
 * Edits a character's multi-line description, kept as one string with lines joined by '\n'. After
 * tildes are stripped, an argument starting with '-' removes the last line. An argument starting
 * with '+' appends a line, other text replaces the whole description, and an empty argument only
 * displays it. Every path that changes or shows the description echoes it through Lines.
 */
using System;
using System.Collections.Generic;

namespace SelroVan.Rules.Commands
{
    public static class DescriptionVerb
    {
        public const int MaxLength = 1024;
        public const string YourDescriptionIs = "Your description is:";
        public const string NoneYet = "(None).";
        public const string NoLinesLeft = "No lines left to remove.";
        public const string Cleared = "Description cleared.";
        public const string TooLong = "Description too long.";

        public static List<string> Describe(Character actor, string argument)
        {
            List<string> lines = new List<string>();
            if (actor == null) { return lines; }

            // Tildes are removed before any test, so an argument made only of tildes acts like an
            // empty one.
            string text = (argument ?? "").Replace("~", "").Trim();

            if (text.Length > 0)
            {
                // Whatever follows the '-' is ignored; only the last line is removed.
                if (text[0] == '-')
                {
                    string held = actor.Description ?? "";
                    if (held.Length == 0)
                    {
                        lines.Add(NoLinesLeft);
                        return lines;
                    }

                    // For "a\nb\nc" the last newline is at index 3, so the description becomes
                    // "a\nb". A single line has no newline and is cleared instead.
                    int cut = held.LastIndexOf('\n');
                    if (cut < 0)
                    {
                        actor.Description = "";
                        lines.Add(Cleared);
                        return lines;
                    }

                    actor.Description = held.Substring(0, cut);
                    lines.Add(YourDescriptionIs);
                    lines.AddRange(Lines(actor.Description));
                    return lines;
                }

                string prefix = "";
                if (text[0] == '+')
                {
                    prefix = actor.Description ?? "";
                    text = text.Substring(1).TrimStart();
                }

                // Only the existing description is measured, and only for '+'. Replacement text
                // always has an empty prefix and is never rejected here.
                if (prefix.Length >= MaxLength)
                {
                    lines.Add(TooLong);
                    return lines;
                }

                // Appending to an empty description stores the text without a leading newline. A
                // bare '+' appends an empty line.
                actor.Description = prefix.Length == 0
                    ? text
                    : prefix + "\n" + text;
            }

            lines.Add(YourDescriptionIs);
            lines.AddRange(Lines(actor.Description));
            return lines;
        }

        /// <summary>
        /// Null or empty gives the single line "(None).". Otherwise the text is split on '\n' in
        /// stored order.
        /// </summary>
        public static List<string> Lines(string description)
        {
            List<string> result = new List<string>();
            if (string.IsNullOrEmpty(description))
            {
                result.Add(NoneYet);
                return result;
            }

            result.AddRange(description.Split('\n'));
            return result;
        }
    }
}
