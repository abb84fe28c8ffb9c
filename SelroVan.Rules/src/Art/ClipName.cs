using System.Globalization;

namespace SelroVan.Rules.Art
{
    /// <summary>
    /// The naming convention that turns one picture into a clip, without
    /// anyone having to say which file is which.
    /// </summary>
    /// <remarks>
    /// <para>
    /// A picture among the character art is taken to be a clip when its name
    /// ends <c>@N</c> for some frame count <c>N</c>.  <c>kael_legs@3.png</c> is a
    /// three frame run of legs; <c>kael_legs.png</c> is on its own.
    /// </para>
    /// <para>
    /// The separator is <c>@</c> and not the <c>_</c> folder names already use.
    /// </para>
    /// </remarks>
    public static class ClipName
    {
        /// <summary>
        /// The character between a clip's name and its frame count.  Not
        /// <c>_</c>, which folder names may already contain.
        /// </summary>
        public const char Separator = '@';

        /// <summary>
        /// Reads a file's name.
        /// </summary>
        /// <param name="fileName">
        /// The name, with any directory and extension already removed.
        /// </param>
        /// <param name="key">The name clips by, however many frames it has.</param>
        /// <param name="frames">How many frames it claims.</param>
        /// <returns>Whether the name claims frames at all.</returns>
        /// <remarks>
        /// A name that claims none claims one, and <paramref name="key"/> is
        /// the name unchanged.  That is what makes an ordinary sprite and a
        /// clip's first frame the same picture of the same thing, and why
        /// renaming a clip's frame to <c>name@1.png</c> costs it nothing.
        /// </remarks>
        public static bool TrySplit(string? fileName, out string key, out int frames)
        {
            // A null or empty name is handed back as its own key, with one frame, and null comes
            // back as null.
            key = fileName!;
            frames = 1;

            if (string.IsNullOrEmpty(fileName)) return false;

            // The last separator is used, so "a@b@3" keys as "a@b" with three frames.
            int split = fileName.LastIndexOf(Separator);

            // Nothing before the separator is not a clip: a name cannot be its
            // own prefix, and one that begins with it has no key to find it by.
            if (split <= 0 || split == fileName.Length - 1) return false;

            string suffix = fileName.Substring(split + 1);
            // NumberStyles.None rejects signs, spaces and separators, so "legs@+3" and "legs@ 3"
            // are sprites. Leading zeros still parse, so "legs@03" is three frames.
            if (!int.TryParse(suffix, NumberStyles.None, CultureInfo.InvariantCulture, out int count)) return false;

            // `@0` is not a count of anything, and is left to be a sprite
            // rather than invented into an empty clip.
            if (count < 1) return false;

            key = fileName.Substring(0, split);
            frames = count;
            return true;
        }

        /// <summary>
        /// The name a file's frames are found under, separator and count cut
        /// off.  A name with none claiming is its own key.
        /// </summary>
        public static string KeyOf(string? fileName)
        {
            // Whether the name was a clip does not matter here; TrySplit's key is correct either
            // way.
            TrySplit(fileName, out string key, out _);
            return key;
        }
    }
}
