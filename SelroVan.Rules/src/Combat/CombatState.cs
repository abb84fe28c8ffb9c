using SelroVan.Rules.Flags;

namespace SelroVan.Rules.Combat
{
    /// <summary>
    /// Who is fighting whom, and the position that goes with it: starting, switching and
    /// ending a fight, fleeing from one, and the wish to flee when badly hurt.
    /// </summary>
    public static class CombatState
    {
        /// <summary>Why a character wants out of a fight.</summary>
        public enum FleeReason
        {
            /// <summary>They stay.</summary>
            None = 0,

            /// <summary>A player's health has fallen to their wimpy setting.</summary>
            Wimpy = 1,

            /// <summary>A cowardly monster is down to a fifth of its health.</summary>
            Frightened = 2,
        }

        /// <summary>
        /// Moves a character's timed combat state on by <paramref name="deltaSeconds"/>: the
        /// disengage timer runs down, and a fight with someone now dead is over.
        /// </summary>
        public static void Tick(Character character, float deltaSeconds)
        {
            if (character == null) return;

            if (character.DisengageSeconds > 0f)
            {
                character.DisengageSeconds -= deltaSeconds;
                if (character.DisengageSeconds < 0f) character.DisengageSeconds = 0f;
            }

            if (character.Fighting != null && character.Fighting.IsDead)
                StopFighting(character, null);
        }

        /// <summary>
        /// Starts <paramref name="attacker"/>'s fight with <paramref name="target"/>.
        /// <paramref name="attackType"/> is the spell or skill index the fight opens with, -1 for
        /// ordinary blows. Refused (false) when the attacker may not attack the target.
        /// </summary>
        public static bool SetFighting(Character attacker, Character target, int attackType)
        {
            if (!Hostility.CanAttack(attacker, target)) return false;
            if (attacker.IsDead) return false;

            attacker.Fighting = target;
            attacker.DisengageSeconds = 0f;
            if (attacker.Position == Position.Standing) attacker.Position = Position.Fighting;

            // Two players at blows are both kept from quitting for a while.
            CombatLock.Engage(attacker, target);
            if (!target.IsNpc) CombatLock.Engage(target, attacker);
            return true;
        }

        /// <summary>Turns an existing fight on someone else, if they may be attacked.</summary>
        public static void Retarget(Character attacker, Character target)
        {
            if (attacker == null || !Hostility.CanAttack(attacker, target)) return;
            attacker.Fighting = target;
        }

        /// <summary>
        /// Ends <paramref name="character"/>'s fight, and <paramref name="other"/>'s too when it
        /// is with them. A fighter stands back up (a monster to its usual position).
        /// </summary>
        public static void StopFighting(Character character, Character other)
        {
            Stop(character);
            if (other != null && ReferenceEquals(other.Fighting, character)) Stop(other);
        }

        private static void Stop(Character character)
        {
            if (character == null) return;
            character.Fighting = null;
            if (character.Position == Position.Fighting)
                character.Position = character.IsNpc ? character.DefaultPosition : Position.Standing;
            UpdatePosition(character);
        }

        /// <summary>
        /// Whether a character would fight of their own accord: alive, awake, not calmed, not
        /// walking away from a fight.
        /// </summary>
        public static bool MayAutoEngage(Character character)
        {
            if (character == null || !character.IsAlive || character.IsDead) return false;
            if (character.Position <= Position.Sleeping) return false;
            if (character.IsDisengaging) return false;
            return !character.IsAffectedBy(AffFlags.Calm) && !character.IsAffectedBy(AffFlags.Sleep);
        }

        /// <summary>
        /// Whether <paramref name="character"/>, just hurt by <paramref name="damage"/>, wants
        /// out: a player at or under their wimpy, or a cowardly monster under a fifth of its
        /// health on one roll in four.
        /// </summary>
        public static FleeReason ShouldFleeAfterDamage(Character character, int damage, IRandomSource random)
        {
            if (character == null || character.Fighting == null || damage <= 0 || !character.IsAlive) return FleeReason.None;

            if (character.IsNpc)
            {
                if ((character.ActFlags & ActFlags.Wimpy) != 0
                    && character.Health < character.EffectiveMaxHealth / 5
                    && random != null && random.Bits(2) == 0)
                {
                    return FleeReason.Frightened;
                }
                return FleeReason.None;
            }

            return character.Health <= character.Wimpy ? FleeReason.Wimpy : FleeReason.None;
        }

        /// <summary>
        /// Breaks off a fight and keeps out of another for <paramref name="seconds"/>. False when
        /// there was no fight to leave.
        /// </summary>
        public static bool Flee(Character character, float seconds)
        {
            if (character == null || character.Fighting == null) return false;

            StopFighting(character, character.Fighting);
            character.DisengageSeconds = seconds;
            return true;
        }

        /// <summary>
        /// Sets position from health: at zero or below the character is dead; alive again, one
        /// left stunned or worse gets up.
        /// </summary>
        public static void UpdatePosition(Character character)
        {
            if (character == null) return;

            if (character.Health <= 0)
            {
                character.Position = Position.Dead;
                return;
            }

            if (character.Position <= Position.Stunned) character.Position = Position.Standing;
        }
    }
}
