using System;
using System.Collections.Generic;

namespace SelroVan.Rules.Commands;

/// <summary>
/// <c>password</c> and its lockout: stock <c>do_password</c> (mud/src/nanny.c). A level-one
/// character is turned away; a wrong old password locks the character out for ten seconds;
/// the new one must be at least five characters and must contain no tilde.
/// </summary>
public static class PasswordVerb
{
    public const string Syntax = "Syntax: password <old> <new>.";
    public const string DupeBugFixed = "For your information, the dupe bug is fixed.";
    public const string Wrong = "Wrong password.  Wait 10 seconds.";
    public const string TooShort = "New password must be at least five characters long.";
    public const string NotAcceptable = "New password not acceptable, try again.";
    public const string Ok = "Ok.";

    public const int MinimumLength = 5;
    public const double LockoutSeconds = 10.0;

    /// <summary>In-memory, as in stock - the map dies with the process.</summary>
    private static readonly Dictionary<string, DateTime> lockedUntil =
        new Dictionary<string, DateTime>(StringComparer.OrdinalIgnoreCase);

    /// <summary>
    /// The first word of the argument is the old password, the next word the new one.
    /// </summary>
    public static void Parse(string argument, out string oldPassword, out string newPassword)
    {
        var rest = argument ?? "";
        oldPassword = TakeWord(ref rest);
        // A missing word comes back as an empty string, never null.
        newPassword = TakeWord(ref rest);
    }

    /// <summary>
    /// Returns null for a missing actor or an NPC. Otherwise the exact sentence stock prints.
    /// </summary>
    public static string Change(Character actor, string argument, Func<string, bool> verify, Action<string> apply, DateTime now)
    {
        if (actor == null || actor.IsNpc)
            return null;

        // Checked before parsing, so a level-one character gets this line whatever the arguments
        // are.
        if (actor.Level == 1)
            return DupeBugFixed;

        string oldPassword, newPassword;
        Parse(argument, out oldPassword, out newPassword);

        if (oldPassword.Length == 0 || newPassword.Length == 0)
            return Syntax;

        var name = actor.Name ?? "";
        // A lockout still running is answered "Wrong" without calling verify, and the timer is not
        // extended.
        if (lockedUntil.TryGetValue(name, out var until) && now < until)
            return Wrong;

        // A null verifier counts as a wrong password and starts the lockout.
        if (verify == null || !verify(oldPassword))
        {
            // The lockout is set from now: a failure at 12:00:00 locks until 12:00:10.
            lockedUntil[name] = now.AddSeconds(LockoutSeconds);
            return Wrong;
        }

        // Length and tilde are checked only after the old password is verified, so a bad new
        // password never starts a lockout.
        if (newPassword.Length < MinimumLength)
            return TooShort;

        if (newPassword.IndexOf('~') >= 0)
            return NotAcceptable;

        apply?.Invoke(newPassword);
        return Ok;
    }

    public static void ClearLockouts() => lockedUntil.Clear();

    /// <summary>
    /// <c>one_argument</c> semantics: skip leading spaces, one optional quote for the next
    /// word, run to the next character of that class.
    /// </summary>
    private static string TakeWord(ref string rest)
    {
        var index = 0;
        while (index < rest.Length && char.IsWhiteSpace(rest[index]))
            index++;

        var delimiter = ' ';
        // An opening quote picks its own closing delimiter; "'my pass' x" yields "my pass".
        if (index < rest.Length && (rest[index] == '\'' || rest[index] == '"'))
            delimiter = rest[index++];

        var start = index;
        while (index < rest.Length && rest[index] != delimiter)
            index++;

        var word = rest.Substring(start, index - start);
        // Also steps over the space that ended an unquoted word.
        if (index < rest.Length)
            index++;          // the closing quote, if there was one
        rest = rest.Substring(index);
        return word;
    }
}
