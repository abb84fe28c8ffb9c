/*
 * Holds the skill and spell table and looks rows up by name. Each row is a SpellInfo, built
 * through one of two helpers: Spell marks the row as a spell with its mana cost, and Skill marks
 * it as a skill with no mana. IndexOf returns a row's position in All. It tries a whole name first
 * and only then a leading part of a name, ignoring case and surrounding spaces. Find uses IndexOf
 * and hands back a copy of the matching row, or null, so both follow the same matching rules.
 */
using System;

namespace SelroVan.Rules.Tables
{
    /// <summary>
    /// One row of the skill and spell table: the name as the game spells it, what it may be
    /// aimed at, whether it is a spell, the least mana it costs and how many beats (a quarter
    /// second each in the original pulse, twelve to a round) it takes.
    /// </summary>
    public readonly struct SpellInfo
    {
        /// <summary>The name, lower-case; null for the reserved first slot.</summary>
        public readonly string name;

        /// <summary>What it may be aimed at.</summary>
        public readonly TargetType target;

        /// <summary>Whether it is a spell (cast with mana) rather than a skill.</summary>
        public readonly bool isSpell;

        /// <summary>The least mana a cast costs.</summary>
        public readonly int minimumMana;

        /// <summary>How long it takes, in beats; twelve beats make one combat round.</summary>
        public readonly int beats;

        /// <summary>A row of the table.</summary>
        public SpellInfo(string name, TargetType target, bool isSpell, int minimumMana, int beats)
        {
            // A readonly field can be set only in a constructor like this one. A row made with
            // default(SpellInfo) instead gets a null name, TargetType.Ignore (value 0), false and
            // two zeros, which is exactly the reserved first slot.
            this.name = name;
            this.target = target;
            this.isSpell = isSpell;
            this.minimumMana = minimumMana;
            this.beats = beats;
        }
    }

    /// <summary>
    /// Every skill and spell, by index. An affect's type is an index here, so the order is part
    /// of the saved data: add at the end only. Slot 0 is reserved, so an affect whose type was
    /// never set names no spell.
    /// </summary>
    public static class SpellTable
    {
        /// <summary>Beats in one combat round.</summary>
        public const int BeatsPerRound = 12;

        /// <summary>
        /// Builds a spell row with isSpell set to true. For example, Spell("armor", CharDefensive,
        /// 5, 12) costs at least 5 mana and takes 12 beats, which is one round at BeatsPerRound. A
        /// mana of 0 is allowed here, as "general purpose" and "high explosive" show, so test
        /// isSpell rather than minimumMana to tell a spell from a skill.
        /// </summary>
        private static SpellInfo Spell(string name, TargetType target, int mana, int beats)
            => new SpellInfo(name, target, true, mana, beats);

        /// <summary>
        /// Builds a skill row: isSpell is false and minimumMana is 0 whatever the caller passes.
        /// Passive rows such as "dodge" take 0 beats. "backstab" takes 24 beats, which is two
        /// rounds at BeatsPerRound. Rows like "noquit" are built here even though they sit among
        /// the spells, so they get these skill defaults.
        /// </summary>
        private static SpellInfo Skill(string name, TargetType target, int beats)
            => new SpellInfo(name, target, false, 0, beats);

        /// <summary>The table, reserved slot first.</summary>
        public static readonly SpellInfo[] All =
        {
            new SpellInfo(null, TargetType.Ignore, false, 0, 0),
            Spell("acid blast", TargetType.CharOffensive, 20, 12),
            Spell("animate dead", TargetType.Ignore, 50, 24),
            Spell("armor", TargetType.CharDefensive, 5, 12),
            Spell("web", TargetType.CharOffensive, 20, 12),
            Spell("entangle", TargetType.CharOffensive, 20, 12),
            Spell("bless", TargetType.ObjCharDef, 5, 12),
            Spell("blindness", TargetType.CharOffensive, 5, 12),
            Spell("burning hands", TargetType.CharOffensive, 15, 12),
            Spell("call lightning", TargetType.Ignore, 15, 12),
            Spell("cancellation", TargetType.CharDefensive, 20, 12),
            Spell("calm", TargetType.Ignore, 30, 12),
            Spell("cause critical", TargetType.CharOffensive, 20, 12),
            Spell("cause light", TargetType.CharOffensive, 15, 12),
            Spell("cause serious", TargetType.CharOffensive, 17, 12),
            Spell("chain lightning", TargetType.CharOffensive, 25, 12),
            Spell("change sex", TargetType.CharDefensive, 15, 12),
            Spell("charm person", TargetType.CharOffensive, 5, 12),
            Spell("chill touch", TargetType.CharOffensive, 15, 12),
            Spell("colour spray", TargetType.CharOffensive, 15, 12),
            Spell("continual light", TargetType.Ignore, 7, 12),
            Spell("servant", TargetType.Ignore, 50, 24),
            Spell("decoy", TargetType.Ignore, 50, 24),
            Spell("guardian", TargetType.Ignore, 75, 24),
            Spell("mount", TargetType.Ignore, 50, 24),
            Spell("control weather", TargetType.Ignore, 25, 12),
            Spell("create food", TargetType.Ignore, 5, 12),
            Spell("create rose", TargetType.Ignore, 30, 12),
            Spell("create spring", TargetType.Ignore, 20, 12),
            Spell("create water", TargetType.ObjInv, 5, 12),
            Spell("cure blindness", TargetType.CharDefensive, 5, 12),
            Spell("cure critical", TargetType.CharDefensive, 20, 12),
            Spell("cure disease", TargetType.CharDefensive, 20, 12),
            Spell("cure light", TargetType.CharDefensive, 10, 12),
            Spell("cure poison", TargetType.CharDefensive, 5, 12),
            Spell("cure serious", TargetType.CharDefensive, 15, 12),
            Spell("curse", TargetType.ObjCharOff, 20, 12),
            Spell("demonfire", TargetType.CharOffensive, 20, 12),
            Spell("detect good", TargetType.CharSelf, 5, 12),
            Spell("detect hidden", TargetType.CharSelf, 5, 12),
            Spell("detect invisibility", TargetType.CharSelf, 5, 12),
            Spell("detect magic", TargetType.CharSelf, 5, 12),
            Spell("detect poison", TargetType.ObjInv, 5, 12),
            Spell("dispel evil", TargetType.CharOffensive, 15, 12),
            Spell("dispel good", TargetType.CharOffensive, 15, 12),
            Spell("dispel magic", TargetType.CharOffensive, 15, 12),
            Spell("earthquake", TargetType.Ignore, 15, 12),
            Spell("tremor", TargetType.Ignore, 30, 12),
            Spell("enchant armor", TargetType.ObjInv, 100, 24),
            Spell("enchant weapon", TargetType.ObjInv, 100, 24),
            Spell("energy drain", TargetType.CharOffensive, 35, 12),
            Spell("faerie fire", TargetType.CharOffensive, 5, 12),
            Spell("faerie fog", TargetType.Ignore, 12, 12),
            Spell("farsight", TargetType.Ignore, 36, 20),
            Spell("fireball", TargetType.CharOffensive, 15, 12),
            Spell("fireproof", TargetType.ObjInv, 10, 12),
            Spell("flamestrike", TargetType.CharOffensive, 20, 12),
            Spell("fly", TargetType.CharDefensive, 10, 18),
            Spell("floating disc", TargetType.Ignore, 40, 24),
            Spell("frenzy", TargetType.CharDefensive, 30, 24),
            Spell("gate", TargetType.Ignore, 80, 12),
            Spell("giant strength", TargetType.CharDefensive, 20, 12),
            Spell("harm", TargetType.CharOffensive, 35, 12),
            Spell("haste", TargetType.CharDefensive, 30, 24),
            Spell("heal", TargetType.CharDefensive, 50, 12),
            Spell("prism", TargetType.CharDefensive, 50, 12),
            Spell("heat metal", TargetType.CharOffensive, 25, 18),
            Spell("holy word", TargetType.Ignore, 200, 24),
            Spell("identify", TargetType.ObjInv, 12, 24),
            Spell("infravision", TargetType.CharDefensive, 5, 18),
            Spell("invisibility", TargetType.ObjCharDef, 5, 12),
            Spell("know level", TargetType.CharDefensive, 10, 12),
            Spell("lightning bolt", TargetType.CharOffensive, 15, 12),
            Spell("locate object", TargetType.Ignore, 20, 18),
            Spell("magic missile", TargetType.CharOffensive, 15, 12),
            Spell("mass healing", TargetType.Ignore, 100, 36),
            Spell("mass invisibility", TargetType.Ignore, 20, 24),
            Spell("nexus", TargetType.Ignore, 150, 36),
            Spell("pass door", TargetType.CharSelf, 20, 12),
            Spell("plague", TargetType.CharOffensive, 20, 12),
            Spell("poison", TargetType.ObjCharOff, 10, 12),
            Spell("portal", TargetType.Ignore, 100, 24),
            Spell("protection evil", TargetType.CharSelf, 5, 12),
            Spell("protection good", TargetType.CharSelf, 5, 12),
            Spell("ray of truth", TargetType.CharOffensive, 20, 12),
            Spell("smite", TargetType.CharOffensive, 20, 12),
            Spell("recharge", TargetType.ObjInv, 60, 24),
            Spell("refresh", TargetType.CharDefensive, 12, 18),
            Spell("remove curse", TargetType.ObjCharDef, 5, 12),
            Spell("sanctuary", TargetType.CharDefensive, 75, 12),
            Spell("reflect", TargetType.CharDefensive, 50, 12),
            Spell("shield", TargetType.CharDefensive, 12, 18),
            Skill("noquit", TargetType.Ignore, 0),
            Spell("shocking grasp", TargetType.CharOffensive, 15, 12),
            Spell("sleep", TargetType.CharOffensive, 15, 12),
            Spell("slow", TargetType.CharOffensive, 30, 12),
            Spell("stone skin", TargetType.CharSelf, 12, 18),
            Spell("summon", TargetType.Ignore, 50, 12),
            Spell("teleport", TargetType.CharDefensive, 35, 12),
            Spell("ventriloquate", TargetType.Ignore, 5, 12),
            Spell("weaken", TargetType.CharOffensive, 20, 12),
            Spell("word of recall", TargetType.CharSelf, 5, 12),
            Spell("acid breath", TargetType.CharOffensive, 100, 24),
            Spell("fire breath", TargetType.CharOffensive, 200, 24),
            Spell("firestorm", TargetType.CharOffensive, 200, 24),
            Spell("frost breath", TargetType.CharOffensive, 125, 24),
            Spell("gas breath", TargetType.Ignore, 175, 24),
            Spell("lightning breath", TargetType.CharOffensive, 150, 24),
            Spell("general purpose", TargetType.CharOffensive, 0, 12),
            Spell("high explosive", TargetType.CharOffensive, 0, 12),
            Skill("axe", TargetType.Ignore, 0),
            Skill("dagger", TargetType.Ignore, 0),
            Skill("flail", TargetType.Ignore, 0),
            Skill("mace", TargetType.Ignore, 0),
            Skill("polearm", TargetType.Ignore, 0),
            Skill("shield block", TargetType.Ignore, 0),
            Skill("spear", TargetType.Ignore, 0),
            Skill("sword", TargetType.Ignore, 0),
            Skill("whip", TargetType.Ignore, 0),
            Skill("backstab", TargetType.CharOffensive, 24),
            Skill("mend", TargetType.ObjInv, 24),
            Skill("circle", TargetType.CharOffensive, 24),
            Skill("bash", TargetType.CharOffensive, 24),
            Skill("charge", TargetType.CharOffensive, 24),
            Skill("berserk", TargetType.CharSelf, 24),
            Skill("dirt kicking", TargetType.CharOffensive, 24),
            Skill("disarm", TargetType.CharOffensive, 24),
            Skill("dodge", TargetType.Ignore, 0),
            Skill("enhanced damage", TargetType.Ignore, 0),
            Skill("brutal damage", TargetType.Ignore, 0),
            Skill("blind fighting", TargetType.Ignore, 0),
            Skill("envenom", TargetType.ObjInv, 36),
            Skill("hand to hand", TargetType.Ignore, 0),
            Skill("kick", TargetType.CharOffensive, 12),
            Skill("parry", TargetType.Ignore, 0),
            Skill("fencing", TargetType.Ignore, 0),
            Skill("rescue", TargetType.CharDefensive, 12),
            Skill("trip", TargetType.CharOffensive, 24),
            Skill("second attack", TargetType.Ignore, 0),
            Skill("third attack", TargetType.Ignore, 0),
            Skill("fourth attack", TargetType.Ignore, 0),
            Skill("dual wield", TargetType.Ignore, 0),
            Skill("stun", TargetType.CharOffensive, 24),
            Skill("trap", TargetType.Ignore, 24),
            Skill("detect trap", TargetType.Ignore, 0),
            Skill("fast healing", TargetType.Ignore, 0),
            Skill("haggle", TargetType.Ignore, 0),
            Skill("hunt", TargetType.Ignore, 12),
            Skill("hide", TargetType.Ignore, 12),
            Skill("lore", TargetType.Ignore, 36),
            Skill("meditation", TargetType.Ignore, 0),
            Skill("peek", TargetType.Ignore, 0),
            Skill("pick lock", TargetType.Ignore, 12),
            Skill("sneak", TargetType.Ignore, 12),
            Skill("steal", TargetType.Ignore, 24),
            Skill("scrolls", TargetType.Ignore, 24),
            Skill("staves", TargetType.Ignore, 12),
            Skill("wands", TargetType.Ignore, 12),
            Skill("recall", TargetType.Ignore, 12),
            Skill("riding", TargetType.Ignore, 0),
        };

        /// <summary>
        /// The index of a skill or spell by name, ignoring case: an exact name first, otherwise
        /// the first entry the name begins. -1 when none matches or the name is blank.
        /// </summary>
        public static int IndexOf(string name)
        {
            // Treats null as empty and trims the ends, so " armor " matches the same row as
            // "armor". A blank or all-space name returns -1 here, before either loop scans the
            // table.
            string wanted = (name ?? "").Trim();
            if (wanted.Length == 0) return -1;

            // The whole-name pass runs over every row before any prefix is tried. So a name that
            // fully matches one entry wins over any other entry it only begins. For example,
            // "shield" returns the "shield" spell, not the "shield block" skill.
            for (int i = 0; i < All.Length; i++)
            {
                // string.Equals handles a null first argument by returning false. By this point
                // wanted is never empty, so the reserved slot, whose name is null, can never
                // match. The comparison is ordinal and ignores case, so "ARMOR" finds "armor".
                if (string.Equals(All[i].name, wanted, StringComparison.OrdinalIgnoreCase)) return i;
            }

            // Only when no name matches whole does a prefix count, so "cure" finds the first cure.
            for (int i = 0; i < All.Length; i++)
            {
                // The null check keeps StartsWith from being called on the reserved slot's null
                // name, which would throw. Matching follows table order, not length or closeness.
                // For example, "fire" returns "fireball" because it comes before "fireproof",
                // "fire breath" and "firestorm". "det" returns "detect good", the first of the
                // detect rows.
                if (All[i].name != null && All[i].name.StartsWith(wanted, StringComparison.OrdinalIgnoreCase)) return i;
            }

            // Reached when nothing matches in either pass, such as "xyz", or a name longer than
            // every entry it resembles, such as "armored".
            return -1;
        }

        /// <summary>The row for a name as <see cref="IndexOf"/> finds it, or null.</summary>
        public static SpellInfo? Find(string name)
        {
            // Going through IndexOf gives Find the same trimming, case and
            // whole-name-before-prefix rules, and the same -1 for blank input.
            int index = IndexOf(name);
            // Because SpellInfo is a struct, All[index] returns a copy of the row, wrapped as a
            // nullable. Callers must check HasValue before reading it. A null result means the
            // same as IndexOf returning -1.
            return index < 0 ? (SpellInfo?)null : All[index];
        }
    }
}
