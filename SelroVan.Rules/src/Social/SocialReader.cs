using System;
using System.Collections.Generic;
using System.IO;

namespace SelroVan.Rules.Social;

/// <summary>Reads <c>social.are</c> into the <see cref="SocialTable"/>.</summary>
/// <remarks>
/// It takes the lines and returns what became of the rows, so the reader can be
/// pointed at inline text as well as at the file.
/// </remarks>
public static class SocialReader
{
    /// <summary>The file's name.</summary>
    public const string FileName = "social.are";

    /// <summary>The first line of the file.</summary>
    public const string Header = "#SOCIALS";

    /// <summary>The word that ends it. Nothing after it is read.</summary>
    public const string EndOfFile = "#0";

    /// <summary>A missing string; the field is left empty.</summary>
    public const string NullField = "$";

    /// <summary>The line that ends a row early.</summary>
    public const string EndOfRecord = "#";

    /// <summary>How many strings a row carries.</summary>
    public const int Fields = 8;

    /// <summary>Loads <paramref name="path"/>. A missing file loads nothing and
    /// says so in the problems.</summary>
    public static SocialReadResult LoadFile(string path)
    {
        // The missing-file case is reported through the result and nothing throws.
        if (string.IsNullOrEmpty(path) || !File.Exists(path))
            return new SocialReadResult
            {
                Problems = new List<string> { $"no social file at '{path}'" }
            };

        return Load(File.ReadAllLines(path));
    }

    /// <summary>Loads the rows from <paramref name="lines"/>.</summary>
    public static SocialReadResult Load(IReadOnlyList<string>? lines)
    {
        var result = new SocialReadResult { Problems = new List<string>() };
        if (lines == null)
            return result;

        int i = 0;
        while (i < lines.Count)
        {
            string line = Clean(lines[i]);

            // Blank lines and the header may stand anywhere, not only at the top.
            if (line.Length == 0 || line.Equals(Header, StringComparison.OrdinalIgnoreCase))
            {
                i++;
                continue;
            }

            // Only the first word names the row; anything after it on the line is ignored.
            string name = FirstWord(line);

            // Either ends the file.
            if (name == EndOfFile || name.StartsWith("#$", StringComparison.Ordinal))
                break;

            // From here the row reads up to eight following lines, whatever they hold.
            i++;

            var definition = new SocialDefinition { Name = name };

            // A file that ends mid-row still registers the partial row with the fields it reached.
            for (int field = 0; field < Fields && i < lines.Count; field++)
            {
                string value = Clean(lines[i]);
                i++;

                // A lone '#' ends the row, and any fields not yet read stay null.
                if (value == EndOfRecord)
                    break;

                // '$' skips one field but still uses up its position, so the fields after it keep
                // their slots.
                if (value == NullField)
                    continue;

                Assign(definition, field, value);
            }

            // A rejected row has already consumed its lines, so reading goes on with the next row.
            if (!SocialTable.Register(definition))
            {
                result.Rejected++;
                // Full is told apart from unusable by asking the table after the fact.
                result.Problems.Add(SocialTable.Count >= SocialTable.Max
                    ? $"'{name}' dropped -- the table is full at {SocialTable.Max}"
                    : $"'{name}' dropped -- unusable row");
                continue;
            }

            result.Loaded++;
        }

        return result;
    }

    /// <summary>Puts the strings in the order the file writes them: the part that
    /// names nobody, then the part with a person found, missing, and the actor
    /// themselves.</summary>
    private static void Assign(SocialDefinition social, int field, string value)
    {
        // The case number is the position of the line within the row, so the file's field order is
        // fixed here.
        switch (field)
        {
            case 0:
                social.CharNoArg = value;
                break;
            case 1:
                social.OthersNoArg = value;
                break;
            case 2:
                social.CharFound = value;
                break;
            case 3:
                social.OthersFound = value;
                break;
            case 4:
                social.VictFound = value;
                break;
            case 5:
                social.CharNotFound = value;
                break;
            case 6:
                social.CharAuto = value;
                break;
            case 7:
                social.OthersAuto = value;
                break;
        }
    }

    /// <summary>The first blank-separated word on the line.</summary>
    private static string FirstWord(string line)
    {
        int i = 0;
        while (i < line.Length && !char.IsWhiteSpace(line[i]))
            i++;

        return line.Substring(0, i);
    }

    /// <summary>The line ending and trailing blanks dropped. Leading blanks are
    /// kept.</summary>
    private static string Clean(string line)
    {
        // A null line reads as empty and is skipped as blank.
        return line?.TrimEnd('\r', '\n', ' ', '\t') ?? "";
    }
}
