namespace SelroVan.Rules.Commands
{
    /// <summary>
    /// WORTH and REPORT — two pure functions that read the actor's own numbers.
    /// The string shapes persist exactly; nothing is sent, nothing is read from
    /// a socket, and no part of the math lives up here in the command layer.
    /// </summary>
    public static class StatusVerbs
    {
        public const string NpcWorth = "You have {0} gold and {1} silver.";
        public const string PlayerWorth = "You have {0} gold, {1} silver, and {2} experience ({3} exp to level).";

        public const string YouReport = "You say 'I have {0}/{1} hp {2}/{3} mana {4}/{5} mv {6} xp.'";
        public const string HeReports = "$n says 'I have {0}/{1} hp {2}/{3} mana {4}/{5} mv {6} xp.'";

        /// <summary>WORTH — NPCs never get the exp line.</summary>
        public static string Worth(Character actor)
        {
            if (actor == null) return "";
            if (actor.IsNpc) return string.Format(NpcWorth, actor.Gold, actor.Silver);
            // At the level where experience passes the next threshold this can be zero or
            // negative.
            long next = Progression.Levelling.ExperienceForLevel(actor.Level + 1) - actor.Experience;
            return string.Format(PlayerWorth, actor.Gold, actor.Silver, actor.Experience, next);
        }

        /// <summary>
        /// REPORT — cur_hp/max_hp cur_mana/max_mana cur_move/max_move exp, and
        /// the same thing said over the room. Stamina is the move pool.
        /// </summary>
        public static (string ToActor, string ToOthers) Report(Character actor)
        {
            if (actor == null) return ("", null);
            // The same arguments fill both formats, so the actor and the room see the same
            // numbers.
            object[] a = { actor.Health, actor.MaxHealth, actor.Mana, actor.MaxMana,
                           actor.Stamina, actor.MaxStamina, actor.Experience };
            return (string.Format(YouReport, a), string.Format(HeReports, a));
        }
    }
}
