/*
 * Parses the line-based .props text into a PropsFile of per-room masks, decor and item placements,
 * and writes such a file back out in the same shape. Read walks the lines with one cursor, and
 * each block reader (ReadMask, and ReadDecor and ReadItems through Rows) advances that same cursor
 * by ref past its closing '~'. Control then returns to Read on the line after the block.
 * Whole-line '*' comments collect until the next #PROPSDATA or #ROOM claims them, which is how the
 * writer's header and room comments survive a round trip. PropsWriter mirrors the reader's
 * north-up mask rows and invariant-culture numbers.
 */
using System;
using System.Collections.Generic;
using System.Globalization;

namespace SelroVan.Rules.Areas
{
    /// <summary>
    /// Reads a .props file. It holds small records of what to put in each room, and
    /// a mask for the walls where the generated shape is not what the builder drew.
    ///
    /// The room records live in their own .props rather than in the .wld. The two
    /// halves are joined by vnum once both are loaded.
    /// </summary>
    public static class PropsReader
    {
        /// <summary>
        /// Strip cuts every line at the first '*', so no data value, such as an area file name or
        /// an art key, can contain this character.
        /// </summary>
        public const char Comment = '*';
        /// <summary>
        /// In the #PROPSDATA header an optional trailing '~' is cut from each value. Inside #MASK,
        /// #DECOR and #ITEMS, a block ends only at a line that is this character alone after
        /// stripping.
        /// </summary>
        public const char Terminator = '~';

        /// <summary>
        /// roomSize sets the mask's width and height and the 0..roomSize-1 range allowed for item
        /// cells; with the default 7, a mask is 7 rows of 7 characters.
        /// </summary>
        public static PropsFile Read(string text, string fileName = "", int roomSize = 7)
        {
            if (text == null) throw new ArgumentNullException("text");
            PropsFile file = new PropsFile { FileName = fileName };
            // Normalising first means CRLF, lone CR and LF files split into the same lines, so
            // line numbers in errors match what an editor shows.
            string[] lines = text.Replace("\r\n", "\n").Replace('\r', '\n').Split('\n');
            int at = 0;
            RoomProps current = null;
            List<string> comments = new List<string>();

            while (at < lines.Length)
            {
                string raw = lines[at] ?? "";
                string line = Strip(raw);
                // Taken before the cursor moves on, so it is the 1-based number of this line; the
                // block readers below advance at themselves by ref.
                int lineNumber = at + 1;
                at++;

                if (line.Length == 0)
                {
                    // A comment on its own line is kept for the next thing that follows it.
                    string whole = CommentOn(raw);
                    if (whole != null) comments.Add(whole);
                    continue;
                }

                if (line.StartsWith("#PROPSDATA", StringComparison.OrdinalIgnoreCase))
                {
                    file.Header.AddRange(comments);
                    comments.Clear();
                    // The two meaningful lines after the tag are the area file name and the format
                    // version. If the file ends early, Next yields an empty string, which Int
                    // rejects as not a number. By then at has passed the version line, so at is
                    // that line's 1-based number for the error.
                    file.AreaFileName = Tilde(Next(lines, ref at));
                    file.FormatVersion = Int(Tilde(Next(lines, ref at)), fileName, at);
                    continue;
                }

                if (line.StartsWith("#ROOM ", StringComparison.OrdinalIgnoreCase))
                {
                    // The vnum is whatever follows the tag and its one space, and Int trims it. A
                    // bare '#ROOM' loses its space to Strip, so it falls through to the
                    // unexpected-line error.
                    current = file.Room(Int(line.Substring("#ROOM ".Length), fileName, lineNumber));
                    // Comment lines just above #ROOM, even across blank lines, belong to that
                    // room; PropsWriter writes a room's comments in that same place.
                    current.Comments.AddRange(comments);
                    comments.Clear();
                    continue;
                }

                // Comments before any other kind of line are dropped here rather than drifting
                // onto a later room.
                comments.Clear();

                // #END and #0 both close the current room, so a #MASK, #DECOR or #ITEMS after them
                // fails in Require until the next #ROOM.
                if (line.Equals("#END", StringComparison.OrdinalIgnoreCase)) { current = null; continue; }
                if (line.Equals("#0", StringComparison.OrdinalIgnoreCase)) { current = null; continue; }

                if (line.StartsWith("#MASK", StringComparison.OrdinalIgnoreCase))
                {
                    Require(current, "#MASK", fileName, lineNumber);
                    current.Mask = ReadMask(lines, ref at, roomSize, fileName, current.Vnum);
                    continue;
                }

                if (line.StartsWith("#DECOR", StringComparison.OrdinalIgnoreCase))
                {
                    Require(current, "#DECOR", fileName, lineNumber);
                    ReadDecor(lines, ref at, roomSize, fileName, current);
                    continue;
                }

                if (line.StartsWith("#ITEMS", StringComparison.OrdinalIgnoreCase))
                {
                    Require(current, "#ITEMS", fileName, lineNumber);
                    ReadItems(lines, ref at, roomSize, fileName, current);
                    continue;
                }

                // Anything unrecognised stops the read instead of being skipped.
                throw new PropsFormatException(string.Format(
                    "{0}line {1}: unexpected '{2}'. A line this reader does ",
                    Where(fileName), lineNumber, line)
                    + "not know is a setting somebody believes is in effect.");
            }

            return file;
        }

        /// <summary>
        /// The mask is drawn with north at the *head* of the file, which is what a
        /// builder reads. It is returned here with y increasing to the north.
        /// </summary>
        static CellOverride[,] ReadMask(string[] lines, ref int at, int size, string fileName, int vnum)
        {
            // Indexed [x, y], with y counting up from the south.
            CellOverride[,] mask = new CellOverride[size, size];
            int rows = 0;

            while (true)
            {
                if (at >= lines.Length)
                    throw new PropsFormatException(string.Format(
                        "{0}room {1}: #MASK ran off the end of the file without a '~'.", Where(fileName), vnum));

                string line = Strip(lines[at]);
                int lineNumber = at + 1;
                at++;

                // Blank and comment-only lines inside the block are skipped and do not count as
                // rows.
                if (line.Length == 0) continue;
                if (line.Length == 1 && line[0] == '~') break;

                if (rows >= size)
                    throw new PropsFormatException(string.Format(
                        "{0}room {1}: #MASK has more than {2} rows at line {3}.",
                        Where(fileName), vnum, size, lineNumber));

                if (line.Length != size)
                    throw new PropsFormatException(string.Format(
                        "{0}room {1}: #MASK row {2} at line {3} is ", Where(fileName), vnum, rows, lineNumber)
                        + string.Format("{0} characters, expected {1}. A short row would shift every ",
                            line.Length, size)
                        + "cell after it and draw the wall somewhere it was not drawn.");

                // Rows arrive north first: at size 7 the first row gets y = 6 and the seventh gets
                // y = 0, the inverse of PropsWriter.WriteMask.
                int y = size - 1 - rows;
                for (int x = 0; x < size; x++)
                    mask[x, y] = Cell(line[x], fileName, lineNumber, vnum);

                rows++;
            }

            // Reached only after the '~'. A block with fewer rows than size is rejected here; an
            // overlong one was already rejected above.
            if (rows != size)
                throw new PropsFormatException(string.Format(
                    "{0}room {1}: #MASK has {2} rows, expected {3}.", Where(fileName), vnum, rows, size));

            return mask;
        }

        /// <summary>
        /// Inverse of PropsWriter.Glyph; any other character, including a space inside a row, is an
        /// error.
        /// </summary>
        static CellOverride Cell(char c, string fileName, int line, int vnum)
        {
            switch (c)
            {
                case '.': return CellOverride.Default;
                case '#': return CellOverride.Wall;
                case '_': return CellOverride.Floor;
            }
            throw new PropsFormatException(string.Format(
                "{0}room {1} line {2}: '{3}' is not a mask character. ", Where(fileName), vnum, line, c)
                + "Use '.' to derive, '#' for wall, '_' for floor.");
        }

        static void ReadDecor(string[] lines, ref int at, int size, string fileName, RoomProps room)
        {
            foreach (string[] parts in Rows(lines, ref at, fileName, room.Vnum, "#DECOR"))
            {
                if (parts.Length < 3)
                    throw new PropsFormatException(string.Format(
                        "{0}room {1}: #DECOR wants 'key x y'.", Where(fileName), room.Vnum));

                room.Decor.Add(new DecorPlacement
                {
                    ArtKey = parts[0],
                    X = Int(parts[1], fileName, 0),
                    Y = Int(parts[2], fileName, 0)
                });
            }
        }

        static void ReadItems(string[] lines, ref int at, int size, string fileName, RoomProps room)
        {
            foreach (string[] parts in Rows(lines, ref at, fileName, room.Vnum, "#ITEMS"))
            {
                if (parts.Length < 3)
                    throw new PropsFormatException(string.Format(
                        "{0}room {1}: #ITEMS wants 'vnum x y'.", Where(fileName), room.Vnum));

                // The item vnum is only parsed as a number, while both cell coordinates must lie
                // inside the room, as checked by Cellwise.
                room.Items.Add(new ItemPlacement
                {
                    Vnum = Int(parts[0], fileName, 0),
                    X = Cellwise(parts[1], size, fileName, room.Vnum),
                    Y = Cellwise(parts[2], size, fileName, room.Vnum)
                });
            }
        }

        /// <summary>
        /// One record per line, space separated, ended by a lone '~'.
        /// </summary>
        static IEnumerable<string[]> Rows(string[] lines, ref int at, string fileName, int vnum, string what)
        {
            // Rows are collected into a list rather than yielded, since an iterator method cannot
            // take a ref parameter. The cursor has therefore passed the '~' before the caller's
            // loop begins.
            List<string[]> rows = new List<string[]>();
            while (true)
            {
                if (at >= lines.Length)
                    throw new PropsFormatException(string.Format(
                        "{0}room {1}: {2} ran off the end of the file without a '~'.",
                        Where(fileName), vnum, what));

                string line = Strip(lines[at]);
                at++;

                if (line.Length == 0) continue;
                if (line.Length == 1 && line[0] == '~') break;

                // Runs of spaces or tabs count as one separator, so 'torch   2\t3' gives three
                // fields.
                rows.Add(line.Split(new[] { ' ', '\t' }, StringSplitOptions.RemoveEmptyEntries));
            }
            return rows;
        }

        static int Cellwise(string word, int size, string fileName, int vnum)
        {
            // With size 7, '6' is accepted, while '7' or '-1' throws 'outside 0..6'.
            int value = Int(word, fileName, 0);
            if (value < 0 || value >= size)
                throw new PropsFormatException(string.Format(
                    "{0}room {1}: cell {2} is outside 0..{3}.", Where(fileName), vnum, value, size - 1));
            return value;
        }

        /// <summary>The next meaningful line, skipping blanks and '*' comments.</summary>
        static string Next(string[] lines, ref int at)
        {
            while (at < lines.Length)
            {
                string line = Strip(lines[at]);
                at++;
                if (line.Length > 0) return line;
            }
            // At end of file the result is empty and at equals lines.Length.
            return "";
        }

        /// <summary>A '*' opening a line is a comment and keeps its words.</summary>
        static string CommentOn(string raw)
        {
            string trimmed = (raw ?? "").Trim();
            if (trimmed.Length == 0 || trimmed[0] != Comment) return null;
            // '*  lit by lamps' gives 'lit by lamps', and a lone '*' gives an empty string, which
            // PropsWriter.Commented turns back into a lone '*'.
            return trimmed.Substring(1).Trim();
        }

        /// <summary>
        /// What is *left* of a '*' is data; the rest of the line is a comment.
        /// </summary>
        static string Strip(string line)
        {
            if (line == null) return "";
            // A line with data before its '*' loses the comment part, so Read keeps only
            // whole-line comments.
            int star = line.IndexOf(Comment);
            if (star >= 0) line = line.Substring(0, star);
            return line.Trim();
        }

        /// <summary>
        /// Only one trailing '~' is removed: 'keep~' becomes 'keep', and a value without one is
        /// just trimmed.
        /// </summary>
        static string Tilde(string line) =>
            line.EndsWith(Terminator.ToString(), StringComparison.Ordinal)
                ? line.Substring(0, line.Length - 1).Trim()
                : line.Trim();

        static int Int(string word, string fileName, int line)
        {
            // The invariant culture makes a leading '-' and digits parse the same on every
            // machine; surrounding spaces are trimmed first.
            if (int.TryParse(word.Trim(), NumberStyles.Integer | NumberStyles.AllowLeadingSign,
                    CultureInfo.InvariantCulture, out int value))
                return value;
            throw new PropsFormatException(string.Format(
                "{0}line {1}: '{2}' is not a number.", Where(fileName), line, word));
        }

        static void Require(RoomProps current, string what, string fileName, int line)
        {
            if (current != null) return;
            throw new PropsFormatException(string.Format(
                "{0}line {1}: {2} before any '#ROOM'.", Where(fileName), line, what));
        }

        /// <summary>
        /// Prefix for error messages; with no file name, the message starts straight at 'line' or
        /// 'room'.
        /// </summary>
        static string Where(string fileName) =>
            string.IsNullOrEmpty(fileName) ? "" : fileName + ": ";
    }

    /// <summary>Which .props files are written on save.</summary>
    public static class PropsSaveSet
    {
        /// <summary>A file is written when it has anything in it, or when its area is loaded.</summary>
        public static bool ShouldWrite(bool hasPieces, bool areaIsLoaded) => hasPieces | areaIsLoaded;
    }

    /// <summary>
    /// Writes a .props in the shape PropsReader reads, so the file compares equal
    /// after a round trip.
    ///
    /// Rooms are written in vnum order and a room with nothing in it is left out.
    /// </summary>
    public static class PropsWriter
    {
        public static string Write(PropsFile file)
        {
            System.Text.StringBuilder text = new System.Text.StringBuilder();
            // A null file gives an empty string, not a file with only a header.
            if (file == null) return "";

            foreach (string line in file.Header)
                text.AppendLine(Commented(line));
            // The blank line separates header comments from #PROPSDATA. The reader skips it and
            // keeps the comments pending for that tag.
            if (file.Header.Count > 0) text.AppendLine();

            text.AppendLine("#PROPSDATA");
            text.AppendLine(file.AreaFileName + PropsReader.Terminator);
            // A version of 0 is written as 1, so such a file reads back with version 1.
            text.AppendLine(Number(file.FormatVersion == 0 ? 1 : file.FormatVersion) + PropsReader.Terminator);
            // The reader treats this #0 only as closing the open room, of which there is none yet.
            text.AppendLine("#0");

            List<int> vnums = new List<int>(file.Rooms.Keys);
            // Sorting makes the output independent of the dictionary's order, so equal files
            // produce equal text.
            vnums.Sort();

            foreach (int vnum in vnums)
            {
                RoomProps room = file.Rooms[vnum];
                if (Empty(room)) continue;

                text.AppendLine();
                foreach (string line in room.Comments) text.AppendLine(Commented(line));
                text.AppendLine("#ROOM " + Number(vnum));

                // Blocks follow in the order mask, decor, items, each closed by a lone '~' as
                // ReadMask and Rows require.
                if (room.Mask != null) WriteMask(text, room.Mask);

                if (room.Decor != null && room.Decor.Count > 0)
                {
                    text.AppendLine("#DECOR");
                    foreach (DecorPlacement placement in room.Decor)
                        text.AppendLine(placement.ArtKey + " " + Number(placement.X) + " " + Number(placement.Y));
                    text.AppendLine(PropsReader.Terminator.ToString());
                }

                if (room.Items != null && room.Items.Count > 0)
                {
                    text.AppendLine("#ITEMS");
                    foreach (ItemPlacement placement in room.Items)
                        text.AppendLine(Number(placement.Vnum) + " " + Number(placement.X) + " " + Number(placement.Y));
                    text.AppendLine(PropsReader.Terminator.ToString());
                }

                text.AppendLine("#END");
            }

            text.AppendLine();
            text.AppendLine("#0");
            return text.ToString();
        }

        /// <summary>
        /// &amp;&amp; binds tighter than ||, so this is true when room is null, or when its mask is
        /// null and its decor and items are both empty.
        /// </summary>
        static bool Empty(RoomProps room) =>
            room == null || room.Mask == null
            && (room.Decor == null || room.Decor.Count == 0)
            && (room.Items == null || room.Items.Count == 0);

        static void WriteMask(System.Text.StringBuilder text, CellOverride[,] mask)
        {
            // The size is taken from the first dimension, treating the mask as square.
            int size = mask.GetLength(0);
            text.AppendLine("#MASK");

            // North uppermost, as a builder reads the room.
            for (int row = 0; row < size; row++)
            {
                // Row 0 is y = size - 1, the northernmost cell row, matching ReadMask's y = size -
                // 1 - rows.
                int y = size - 1 - row;
                System.Text.StringBuilder line = new System.Text.StringBuilder(size);
                for (int x = 0; x < size; x++)
                    line.Append(Glyph(mask[x, y]));
                text.AppendLine(line.ToString());
            }

            text.AppendLine(PropsReader.Terminator.ToString());
        }

        static char Glyph(CellOverride cell)
        {
            switch (cell)
            {
                case CellOverride.Wall: return '#';
                case CellOverride.Floor: return '_';
                // CellOverride.Default and any other value are written as '.'.
                default: return '.';
            }
        }

        /// <remarks>An empty comment is written as a lone '*'.</remarks>
        static string Commented(string line) =>
            string.IsNullOrEmpty(line) ? PropsReader.Comment.ToString() : PropsReader.Comment + " " + line;

        /// <summary>
        /// Invariant culture, matching the reader's Int, so numbers read back the same.
        /// </summary>
        static string Number(int value) => value.ToString(CultureInfo.InvariantCulture);
    }
}
