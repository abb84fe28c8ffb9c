using System.Collections.Generic;
using SelroVan.Rules.Areas;
using SelroVan.Rules.Flags;
using SelroVan.Rules.Tables;

namespace SelroVan.Rules.Combat
{
    /// <summary>
    /// Setting a trap: checks, stamina cost, success roll and the level each
    /// trap type unlocks at. Nothing here moves the setter.
    /// </summary>
    public static class TrapSkill
    {
        public const string SkillName = "trap";
        public const string DetectSkillName = "detect trap";
        public const int Difficulty = 2;

        public const string CouldNotTrapAFly = "You couldn't trap a fly with honey.";
        public const string WhatType = "What type of trap do you want to set?  Fire, net, stun, blind, or trip?";
        public const string NotInThisRoom = "You cannot set traps in this room.";
        public const string LackTheEnergy = "You lack the energy to set a trap up. You need 100 moves minimum.";
        public const string NotWhileFighting = "You can't set traps while fighting.";
        public const string YouAttempt = "You attempt to set a trap.";
        public const string NotHighEnough = "You aren't high enough level yet.";
        public const string WorkHard = "You work hard setting up your trap.";
        public const string PrettyTired = "You feel pretty tired.";

        /// <summary>
        /// The setter must hold at least the full cost, even though the balance after paying never
        /// drops below the floor.
        /// </summary>
        public const int StaminaCost = 100;
        public const int StaminaFloor = 5;

        /// <summary>
        /// One trap type as an option for a setter; disabled with a reason when
        /// the setter's level has not reached it yet.
        /// </summary>
        public struct TrapChoice
        {
            public TrapType Type;
            public string Label;
            public string Command;
            public bool Enabled;
            public string Reason;
        }

        /// <summary>The level each trap type becomes available at.</summary>
        public static int UnlockLevelFor(TrapType type)
        {
            switch (type)
            {
                case TrapType.Fire: return 50;
                case TrapType.Stun: return 35;
                case TrapType.Net: return 30;
                case TrapType.Blind: return 25;
                default: return 1;
            }
        }

        /// <summary>
        /// Whether a skill asks the player to pick an option before it is used:
        /// only the trap skill does.
        /// </summary>
        public static bool NeedsAChoice(string skillName)
        {
            return string.Equals(skillName, SkillName, System.StringComparison.OrdinalIgnoreCase);
        }

        public static List<TrapChoice> Choices(Character setter)
        {
            return setter != null ? Choices(setter.Level) : new List<TrapChoice>();
        }

        /// <summary>
        /// The five choices, always listed, enabled or not, else a too-low
        /// character would just see four.
        /// </summary>
        public static List<TrapChoice> Choices(int level)
        {
            var result = new List<TrapChoice>();
            // Listed in rising unlock order: trip (1), blind (25), net (30), stun (35), fire (50).
            TrapType[] order = { TrapType.Trip, TrapType.Blind, TrapType.Net, TrapType.Stun, TrapType.Fire };
            foreach (TrapType type in order)
            {
                int unlock = UnlockLevelFor(type);
                bool enabled = level >= unlock;
                result.Add(new TrapChoice
                {
                    Type = type,
                    Label = char.ToUpperInvariant(TrapTrigger.Name(type)[0]) + TrapTrigger.Name(type).Substring(1),
                    Command = "trap " + TrapTrigger.Name(type),
                    Enabled = enabled,
                    Reason = enabled ? "" : "Level " + unlock + ".",
                });
            }
            return result;
        }

        /// <summary>
        /// Reads the trap type from the first letter of the word.
        /// </summary>
        public static bool TryParse(string word, out TrapType type)
        {
            type = TrapType.Trip;
            if (string.IsNullOrEmpty(word)) return false;
            // Only the first letter counts, so "flame" or "Fuse" both mean fire, and "x" is
            // rejected.
            switch (char.ToLowerInvariant(word[0]))
            {
                case 'f': type = TrapType.Fire; return true;
                case 'n': type = TrapType.Net; return true;
                case 's': type = TrapType.Stun; return true;
                case 'b': type = TrapType.Blind; return true;
                case 't': type = TrapType.Trip; return true;
                default: return false;
            }
        }

        /// <summary>
        /// Nine tenths of the skill; a ranger indoors gets only half of that.
        /// </summary>
        public static int ChanceFor(Character setter, int skill)
        {
            // Example: skill 80 gives 72, and 36 for a ranger indoors. Integer division rounds
            // down.
            int indoorChance = skill * 9 / 10;
            bool ranger = (setter?.ClassName ?? "").Equals("ranger", System.StringComparison.OrdinalIgnoreCase);
            if (ranger && !AreaSpells.IsIndoors(setter)) return indoorChance;   // the base chance, unhalved
            return ranger ? indoorChance / 2 : indoorChance;
        }

        /// <summary>
        /// Tries to set a trap of the type named by `word`. Stamina is spent
        /// whenever the attempt gets past the checks, whether or not the trap
        /// is armed.
        /// </summary>
        public static TrapSetResult Set(Character setter, string word, IRandomSource random)
        {
            if (setter == null || random == null) return Refuse(null, CouldNotTrapAFly);
            // Characters whose class has no level for this skill, or who are below it, get the
            // same "couldn't trap a fly" refusal as the unlearned.
            if (!ClassSkillLevels.TryGetLevel(setter.ClassName, SkillName, out int locateLevel)
                || setter.Level < locateLevel)
                return Refuse(setter, CouldNotTrapAFly);

            if (string.IsNullOrWhiteSpace(word)) return Refuse(setter, WhatType);
            // Rooms flagged no-recall forbid traps. If the room cannot be found, the check passes.
            if (RoomFlagsAt(setter, RoomFlags.NoRecall)) return Refuse(setter, NotInThisRoom);
            if (setter.Stamina < StaminaCost) return Refuse(setter, LackTheEnergy);
            if (setter.Fighting != null) return Refuse(setter, NotWhileFighting);
            // The type is parsed only after the room, stamina and fighting checks, so an
            // unreadable word still reports those refusals first.
            if (!TryParse(word, out TrapType type)) return Refuse(setter, WhatType);

            int remaining = setter.Stamina - StaminaCost;
            // Example: 102 stamina less 100 would leave 2, which is raised to the floor of 5.
            if (remaining < StaminaFloor) remaining = StaminaFloor;

            var result = new TrapSetResult { StaminaAfter = remaining, Message = WorkHard };
            // A failed roll still returns the reduced stamina with the "work hard" message, and
            // nothing is armed.
            if (random.Percent() >= ChanceFor(setter, SkillLookup.Of(setter, SkillName))) return result;

            // The unlock level is checked only after a successful roll, so a setter below it still
            // pays the stamina.
            if (setter.Level < UnlockLevelFor(type))
            {
                result.Message = NotHighEnough;
                return result;
            }

            // Setting replaces any trap already in the same room.
            Traps.Set(setter, type);
            result.Armed = true;
            return result;
        }

        /// <summary>
        /// Whether the room the character stands in carries the given flag.
        /// </summary>
        private static bool RoomFlagsAt(Character who, RoomFlags flag)
        {
            if (!WorldRooms.TryRoomAt(who.X, who.Y, out int roomVnum)) return false;
            if (!WorldRooms.TryDescribe(roomVnum, out RoomData room)) return false;
            return (room.RoomFlags & (long)flag) != 0;
        }

        private static TrapSetResult Refuse(Character setter, string message)
        {
            // A refusal leaves stamina as it was; a null setter reports 0.
            return new TrapSetResult
            {
                Armed = false,
                Message = message,
                StaminaAfter = setter != null ? setter.Stamina : 0,
            };
        }
    }
}
