/*
 * Result types and enums for combat, enchanting, casting spells from items, plague ticks and
 * traps. The structs hold the messages of one action alongside its numbers, such as damage or
 * stamina left, and the characters it touched. Every enum value has an explicit number.
 */
using System.Collections.Generic;
using SelroVan.Rules.Messaging;

namespace SelroVan.Rules.Combat
{
    public enum EnchantResult
    {
        Refused = 0,
        Evaporated = 1,
        Disenchanted = 2,
        NothingHappened = 3,
        Enchanted = 4,
        Exceptional = 5,
    }

    public enum ItemCastRefusal
    {
        None = 0,
        NoSuchSpell = 1,
        NotImplemented = 2,
        NoTarget = 3,
        Protected = 4,
    }

    public struct ItemCastResult
    {
        public bool Cast;
        public ItemCastRefusal Refusal;
        public string Message;
        public SkillOutcome Outcome;
        public Character Victim;
        public bool ShouldEngage;
    }

    public enum LockOnLanding
    {
        None = 0,
        VictimAlwaysCasterIfPlayer = 1,
        BothAndCheckKiller = 2,
    }

    /// <summary>
    /// Infected and Messages are lists, so one tick can reach several characters and address
    /// several messages.
    /// </summary>
    public struct PlagueTick
    {
        public int Damage;
        public List<Character> Infected;
        public List<AddressedMessage> Messages;
        public bool Lapsed;
    }

    public struct TrapOutcome
    {
        public bool Sprung;
        public bool Disarmed;
        public List<AddressedMessage> Messages;
        public string ToRoom;
        public int StaminaAfter;
    }

    public struct TrapSetResult
    {
        public bool Armed;
        public string Message;
        public int StaminaAfter;
    }

    /// <summary>
    /// The explicit numbers keep each trap type's value fixed even if the members are reordered.
    /// </summary>
    public enum TrapType
    {
        Fire = 0,
        Net = 1,
        Stun = 2,
        Blind = 3,
        Trip = 4,
    }
}
