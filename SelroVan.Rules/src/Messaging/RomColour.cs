namespace SelroVan.Rules.Messaging;

using System.Collections.Generic;
using System.Text;

/// <summary>
/// The classic <c>{</c>-colour codes of message text — the sigil plus one letter or digit —
/// rendered as rich-text <c>&lt;color&gt;</c>/<c>&lt;mark&gt;</c> tags for a colour client, or
/// stripped for a plain one.
/// </summary>
public static class RomColour
{
    /// <summary>The colour sigil of the classic vocabulary — a line's colour is
    /// <c>{</c> plus one letter (see <see cref="Strip"/>).</summary>
    public const char Marker = '{';

    /// <summary>The sigil that, doubled as <c>{{</c>, stands for a literal brace.</summary>
    public const char LiteralMarker = '{';

    /// <summary>What a bare <c>&lt;</c> becomes in rich text — wrapped in <c>noparse</c> so a
    /// client's rich-text renderer does not read it as a tag.</summary>
    public const string Literal = "<noparse><</noparse>";

    /// <summary>The neutral code <c>x</c> — closes any open tag.</summary>
    public const char Reset = 'x';

    /// <summary>Foreground hex colours: <c>d r g y b m c w</c> normal, <c>D R G Y B M C W</c>
    /// bright.</summary>
    private static readonly Dictionary<char, string> Foreground = new()
    {
        ['d'] = "555555", ['r'] = "AA0000", ['g'] = "00AA00", ['y'] = "AA5500",
        ['b'] = "0000AA", ['m'] = "AA00AA", ['c'] = "00AAAA", ['w'] = "AAAAAA",
        ['D'] = "555555", ['R'] = "FF5555", ['G'] = "55FF55", ['Y'] = "FFFF55",
        ['B'] = "5555FF", ['M'] = "FF55FF", ['C'] = "55FFFF", ['W'] = "FFFFFF",
    };

    /// <summary>Background (highlight) hex colours for the codes <c>0</c>–<c>7</c>.</summary>
    private static readonly Dictionary<char, string> Background = new()
    {
        ['0'] = "000000", ['1'] = "AA0000", ['2'] = "00AA00", ['3'] = "AA5500",
        ['4'] = "0000AA", ['5'] = "AA00AA", ['6'] = "00AAAA", ['7'] = "AAAAAA",
    };

    /// <summary>Removes every colour code from a message: a doubled <c>{{</c> becomes its
    /// single brace, a trailing sigil is dropped, and anything else is left as the text.</summary>
    public static string Strip(string text) => Render(text, colour: false);

    /// <summary>As <see cref="Strip"/>, but for a rich-text client: a foreground code opens a
    /// <c>&lt;color&gt;</c> tag, a background code a <c>&lt;mark&gt;</c> tag, any other code
    /// closes both; open tags are closed at the line's end, and a bare <c>&lt;</c> becomes
    /// <see cref="Literal"/>.</summary>
    public static string ToRichText(string text) => Render(text, colour: true);

    /// <summary>Is there anything to render at all — a colour sigil present?</summary>
    public static bool HasCodes(string text) => !string.IsNullOrEmpty(text) && text.IndexOf(Marker) >= 0;

    private static string Render(string text, bool colour)
    {
        // Null and empty text come back as they are, without allocating a builder.
        if (string.IsNullOrEmpty(text)) return text;
        // Text with no sigil, and for rich text no '<' either, has nothing to change and is
        // returned as the same string.
        if (!HasCodes(text) && (!colour || text.IndexOf('<') < 0)) return text;

        // The extra 16 characters are headroom for the first tag; the builder grows past it when
        // it needs to.
        var o = new StringBuilder(text.Length + 16);
        // These track which runs are open, so each close tag is written only when its run is open,
        // and at most one of each kind is open at a time.
        bool tinted = false, marked = false;
        for (int i = 0; i < text.Length; i++)
        {
            char c = text[i];
            if (c != Marker)
            {
                // Plain text; in rich text a '<' is kept from being read as a tag.
                if (colour && c == '<') o.Append(Literal);
                else o.Append(c);
                // Plain text never closes or opens a run, so the loop goes straight on to the next
                // character.
                continue;
            }
            // A sigil as the last character has no code after it; leaving the loop keeps it out of
            // the output, and open runs are still closed below.
            if (i + 1 >= text.Length) break;   // a trailing sigil stands for nothing
            // The code character is consumed here, so the loop's own increment moves past both the
            // sigil and the code.
            char code = text[++i];
            // The doubled sigil is checked before plain mode drops codes, so both modes keep the
            // literal brace: "a{{b" gives "a{b".
            if (code == Marker) { o.Append(Marker); continue; }   // a doubled sigil is a brace
            // In plain mode every other code is dropped, and no tags are written.
            if (!colour) continue;   // plain text drops every code

            // A code that names neither colour closes both runs.
            bool fg = Foreground.TryGetValue(code, out string? fgRgb);
            // No key sits in both tables, so at most one of fg and bg is true.
            bool bg = Background.TryGetValue(code, out string? bgRgb);
            // Any code found in neither table, 'x' and unknown letters alike, acts as a reset.
            bool reset = !fg && !bg;
            // A new colour closes the open run of its own kind before it opens.
            if (tinted && (fg || reset)) { o.Append("</color>"); tinted = false; }
            // A foreground code leaves an open highlight alone, and a background code leaves an
            // open colour alone, so the two can overlap.
            if (marked && (bg || reset)) { o.Append("</mark>"); marked = false; }
            if (fg)
            {
                // Foreground tags take the six hex digits with no alpha, for example "{r" gives
                // "<color=#AA0000>".
                o.Append("<color=#").Append(fgRgb).Append('>');
                tinted = true;
            }
            else if (bg)
            {
                // Background tags add "FF" for a fully opaque alpha, for example "{1" gives
                // "<mark=#AA0000FF>".
                o.Append("<mark=#").Append(bgRgb).Append("FF>");
                marked = true;
            }
        }
        // Runs still open at the end are closed, colour before mark, so the rich text stays
        // balanced.
        if (colour && tinted) o.Append("</color>");
        if (colour && marked) o.Append("</mark>");
        return o.ToString();
    }
}
