using System;
using System.Collections.Generic;
using System.Linq;
using SelroVan.Rules.Commands;

namespace SelroVan.Rules.Admin
{
    /// <summary>
    /// The power for players, not for gods.
    ///
    /// A constable is a player given, by a god, a few powers to help run the game - never
    /// the rank of a god.
    ///
    /// Constable 1 is CONSTABLE, 2 is HEAD_CONSTABLE.
    /// </summary>
    public static class Constables
    {
        /// <summary>
        /// Values of Character.Constable; anything else counts as no rank here.
        /// </summary>
        public const int None = 0;
        public const int Constable = 1;
        public const int Head = 2;

        /// <summary>You must be at least this level to be made one.</summary>
        public const int MinimumLevel = 50;

        public const string NotAConstable = "You cant use this command.";
        public const string NotAConstableLong = "You cant use this command your not a constable.";
        public const string NotToEnemies = "You can't do this to enemies.";
        public const string OnTheScoreSheet = "You have been given the authority of a constable.";
        public const string Syntax = "Syntax: constable <character>";
        public const string TooLowLevel = "They must be at least 50th level.";

        public const string ToldAppointed = "You have been made a CONSTABLE.";
        public const string ToldAuthority =
            "This entitles you to some authority over your allies.";
        public const string ToldWarning =
            "You must NOT abuse your power. If you do then the gods will simply delete your player file.";
        public const string ToldBeFair = "Abuse will NOT be tolerated. Be fair and just to all players.";
        public const string ToldDemoted = "You have been demoted as a CONSTABLE.";

        // What the actor is told.
        public const string Appointed = "You have made them a CONSTABLE.";
        public const string Demoted = "You have demoted them from CONSTABLE.";
        public const string ToldPowersFollow =
            "You have been granted the following powers to help make the game more fun for everyone.";

        /// <summary>A player holding the job, constable or head constable.</summary>
        public static bool Is(Character who) =>
            who != null && !who.IsNpc && who.Constable > 0;

        /// <summary>
        /// Whether they may use the command at all: a trust above 70, or a constable.
        /// </summary>
        public static bool MayUse(Character who)
        {
            if (who == null || who.IsNpc) return false;
            // A plain constable or a head constable passes here.
            return Interpreter.TrustOf(who) > Character.MortalMaxLevel || who.Constable == Constable || who.Constable == Head;
        }

        /// <summary>
        /// Not to an enemy. A constable has authority over his own kingdom only; a trust
        /// above 70 may act on anyone.
        /// </summary>
        public static bool MayActOn(Character who, Character target)
        {
            if (who == null || target == null) return false;
            if (Interpreter.TrustOf(who) > Character.MortalMaxLevel) return true;
            // Kingdoms are compared directly, so an actor with trust of 70 or less may act only
            // within his own kingdom.
            return who.Kingdom == target.Kingdom;
        }

        /// <summary>CON or HCN - nothing at all for anyone else.</summary>
        public static string WhoLabel(Character who)
        {
            // NPCs never get a label, whatever their Constable value.
            if (who == null || who.IsNpc) return null;
            if (who.Constable == Head) return "HCN";
            if (who.Constable == Constable) return "CON";
            return null;
        }

        /// <summary>
        /// Appoint a constable, or take the job away: make a constable who is not one,
        /// release a constable who is.
        /// </summary>
        public static Appointment Appoint(Character actor, string argument, IEnumerable<Character> world)
        {
            var result = new Appointment
            {
                ToTarget = new List<string>(),
                ToActor = new List<string>(),
            };

            string name = (argument ?? "").Trim();
            if (name.Length == 0) { result.Refusal = Syntax; return result; }

            Character target = WorldLocator.Find(name, world);
            // This refusal text is not one of the constants above.
            if (target == null) { result.Refusal = "No target found by that name."; return result; }

            if (target.IsNpc) { result.Refusal = "Not on NPCs."; return result; }
            // Level 50 exactly is allowed.
            if (target.Level < MinimumLevel) { result.Refusal = TooLowLevel; return result; }

            result.Target = target;

            // Anyone not a constable or head constable is set to plain constable.
            if (target.Constable != Constable && target.Constable != Head)
            {
                target.Constable = Constable;

                result.ToTarget.Add(ToldAppointed);
                result.ToTarget.Add(ToldAuthority);
                result.ToTarget.Add(ToldWarning);
                result.ToTarget.Add(ToldBeFair);

                result.ToActor.Add(ToldPowersFollow);
                result.ToActor.Add(Appointed);
                return result;
            }

            // Only a constable or head constable reaches here, and loses the rank entirely.
            target.Constable = None;

            result.ToTarget.Add(ToldDemoted);
            result.ToActor.Add(Demoted);
            return result;
        }

        public struct Appointment
        {
            public string Refusal;
            public Character Target;
            public List<string> ToTarget;
            public List<string> ToActor;

            /// <summary>
            /// Any refusal text means nothing was changed and Target is unset.
            /// </summary>
            public bool Done => Refusal == null;
        }
    }
}
