using SelroVan.Rules.Combat;
using SelroVan.Rules.Items;
using SelroVan.Rules.Progression;

namespace SelroVan.Rules.Commands
{
    /// <summary>
    /// The numbers the attributes sheet reports, gathered in one place for the listing to read
    /// and a game to fill in. The figures come from the existing systems rather than being
    /// recomputed here: effective pools and stats, hitroll, damroll, weight carried, and
    /// experience against the level above.
    /// </summary>
    public struct AttributeSheet
    {
        /// <summary>The name she is known by.</summary>
        public string Name;

        /// <summary>Her class name.</summary>
        public string ClassName;

        /// <summary>Her race name.</summary>
        public string RaceName;

        public Kingdom Kingdom;
        public int Level;

        /// <summary>Hit points now, and at most.</summary>
        public int Health;
        public int MaxHealth;

        /// <summary>Mana now, and at most.</summary>
        public int Mana;
        public int MaxMana;

        /// <summary>Moves now, and at most.</summary>
        public int Stamina;
        public int MaxStamina;

        /// <summary>Hours played, whole hours.</summary>
        public int PlayedHours;

        /// <summary>
        /// The five stats as she was built, then as she stands, in <see cref="Stat"/> order.
        /// </summary>
        public int[] BaseStats;
        public int[] CurrentStats;

        public int HitRoll;
        public int DamRoll;

        /// <summary>The weight she is carrying, and the most she can.</summary>
        public int CarriedWeight;
        public int CarryCapacity;

        /// <summary>The money she is holding.</summary>
        public long Gold;
        public long Silver;

        /// <summary>The trainings she has not yet spent.</summary>
        public int Trains;

        /// <summary>The hit-point figure at which she will flee.</summary>
        public int Wimpy;

        /// <summary>Her experience so far, and what the next level takes — <c>null</c> when she can gain no more.</summary>
        public long Experience;
        public long? ExperienceToLevel;

        /// <summary>Her war points.</summary>
        public int WarPoints;

        /// <summary>Her kills of enemies and of legends, and how often players have killed her.</summary>
        public int EnemiesKilled;
        public int LegendsKilled;
        public int PlayerKilled;

        /// <summary>How many final blows she has dealt.</summary>
        public int FinalBlows;

        /// <summary>How many raids she has taken part in.</summary>
        public int Raids;

        /// <summary>
        /// Gathers the sheet from one character, through the existing
        /// rule queries, so the numbers are computed exactly once.
        /// </summary>
        public static AttributeSheet For(Character c)
        {
            var sheet = new AttributeSheet();
            if (c == null)
                return sheet;

            sheet.Name = c.Name;
            sheet.ClassName = c.ClassName;
            sheet.RaceName = c.RaceName;
            sheet.Kingdom = c.Kingdom;
            sheet.Level = c.Level;
            sheet.Health = c.Health;
            // Effective maximums are used for health and mana, but stamina uses the plain maximum.
            sheet.MaxHealth = c.EffectiveMaxHealth;
            sheet.Mana = c.Mana;
            sheet.MaxMana = c.EffectiveMaxMana;
            sheet.Stamina = c.Stamina;
            sheet.MaxStamina = c.MaxStamina;
            // Played time is cut down to whole hours: 7,199 seconds show as 1.
            sheet.PlayedHours = (int)(c.PlayedSeconds / 3600);

            // Five stats, in Stat order, matching AttributeListing.StatNames.
            sheet.BaseStats = new int[5];
            sheet.CurrentStats = new int[5];
            for (int stat = 0; stat < 5; stat++)
            {
                sheet.BaseStats[stat] = c.BaseStat((Stat)stat);
                sheet.CurrentStats[stat] = c.CurrentStat((Stat)stat);
            }

            sheet.HitRoll = AttackResolver.HitRollOf(c);
            sheet.DamRoll = AttackResolver.DamRollOf(c);

            sheet.CarriedWeight = Carrying.CarriedWeight(c);
            sheet.CarryCapacity = Carrying.MaxWeight(c);

            sheet.Gold = c.Gold;
            sheet.Silver = c.Silver;
            sheet.Trains = c.Trains;
            sheet.Wimpy = c.Wimpy;

            sheet.Experience = c.Experience;
            // A null value means no further level can be gained; the listing prints "Maxed".
            sheet.ExperienceToLevel = c.CanGainExperience ? (long?)Levelling.ExperienceToNextLevel(c) : null;

            sheet.WarPoints = c.WarPoints;
            sheet.EnemiesKilled = c.EnemiesKilled;
            sheet.LegendsKilled = c.LegendsKilled;
            sheet.PlayerKilled = c.PlayerKilled;
            sheet.FinalBlows = c.FinalBlows;
            sheet.Raids = c.Raids;
            return sheet;
        }
    }
}
