using System.Collections.Generic;
using SelroVan.Rules.Items;
using SelroVan.Rules.Messaging;
using SelroVan.Rules.Progression;

namespace SelroVan.Rules.Combat
{
    /// <summary>
    /// What one use of a skill or spell did: whether it worked, the damage it dealt and whether
    /// that killed, the lines it speaks, the skills it taught, and what the game still has to
    /// show or move (a blast, a lightning arc, a relocation, a summoned creature).
    /// </summary>
    /// <remarks>
    /// A value type whose lists are shared: a copy passed to a helper adds to the same lists.
    /// Make one with <see cref="SkillOutcomes.New"/> so the lists exist.
    /// </remarks>
    public struct SkillOutcome
    {
        /// <summary>Whether the skill did what it is for.</summary>
        public bool Succeeded;

        /// <summary>The damage of the last hit recorded, or the total where an effect sums them.</summary>
        public int Damage;

        /// <summary>Whether the damage killed.</summary>
        public bool Killed;

        /// <summary>Every line the use speaks, each to its reader.</summary>
        public List<AddressedMessage> Messages;

        /// <summary>The skills the use improved.</summary>
        public List<SkillLearned> Learned;

        /// <summary>The circle an area effect covers, for the game to show; null for none.</summary>
        public AreaEffect.Blast? Blast;

        /// <summary>The points a chain of lightning jumped through, caster first; null for none.</summary>
        public List<(float X, float Y)> Arc;

        /// <summary>Who is to be moved where; the game applies it. Null for no move.</summary>
        public (Character Traveller, float X, float Y)? Relocation;

        /// <summary>A creature the use called into being, for the game to place; null for none.</summary>
        public Character Summoned;
    }

    /// <summary>
    /// Everything one use of a skill is resolved with: who uses it, on whom or what, at what
    /// level and chance, with which dice, among whom, and when.
    /// </summary>
    public struct SkillAttempt
    {
        /// <summary>Who uses the skill.</summary>
        public Character User;

        /// <summary>The character it is aimed at; null for none.</summary>
        public Character Target;

        /// <summary>The item it is aimed at; null for none.</summary>
        public Item TargetItem;

        /// <summary>The level it works at: the user's, or an item's spell level.</summary>
        public int Level;

        /// <summary>The user's percentage in the skill.</summary>
        public int Chance;

        /// <summary>The dice.</summary>
        public IRandomSource Random;

        /// <summary>The characters close enough to be touched or to hear; may be null.</summary>
        public IReadOnlyList<Character> Nearby;

        /// <summary>The current time, in seconds.</summary>
        public float Now;

        /// <summary>The length of a combat round, in seconds.</summary>
        public float RoundSeconds;

        /// <summary>The skill's name.</summary>
        public string SkillName;

        /// <summary>What was typed after the skill's name; may be null.</summary>
        public string Argument;
    }

    /// <summary>What a skill does, given one attempt at it.</summary>
    public delegate SkillOutcome SkillEffect(SkillAttempt attempt);

    /// <summary>
    /// A skill as the registry holds it: its name, what it does, what a user who has not learned
    /// it is told, and an optional gate that may refuse a use before anything is spent.
    /// </summary>
    public struct SkillEffectEntry
    {
        /// <summary>The skill's name, as the spell table spells it.</summary>
        public string Name;

        /// <summary>What it does.</summary>
        public SkillEffect Effect;

        /// <summary>What someone who has not learned it is told; null for the usual line.</summary>
        public string NotLearnedMessage;

        /// <summary>A check made before the use is paid for; null lets every use through.</summary>
        public System.Func<Character, Character, SkillVeto> Gate;
    }

    /// <summary>A gate's verdict: allowed, or refused with a reason and a line for the user.</summary>
    public readonly struct SkillVeto
    {
        /// <summary>Whether the use may go ahead.</summary>
        public readonly bool IsAllowed;

        /// <summary>Why not, when it may not.</summary>
        public readonly SkillRefusal Refusal;

        /// <summary>What the user is told when refused.</summary>
        public readonly string Message;

        private SkillVeto(bool allowed, SkillRefusal refusal, string message)
        {
            IsAllowed = allowed;
            Refusal = refusal;
            Message = message;
        }

        /// <summary>The use may go ahead.</summary>
        public static SkillVeto Allowed => new SkillVeto(true, SkillRefusal.None, null);

        /// <summary>The use is refused for this reason, with this line for the user.</summary>
        public static SkillVeto No(SkillRefusal refusal, string message) => new SkillVeto(false, refusal, message);
    }

    /// <summary>
    /// What <see cref="SkillExecution"/> made of one use: refused (with the reason and a line),
    /// begun (a cast winding up), or fired (with its outcome).
    /// </summary>
    public struct SkillResult
    {
        /// <summary>The skill's name as the tables spell it; null when no skill was found.</summary>
        public string Skill;

        /// <summary>A cast has begun winding up and will finish later.</summary>
        public bool Started;

        /// <summary>The effect ran.</summary>
        public bool Fired;

        /// <summary>The use got past every refusal (it may still have failed its roll).</summary>
        public bool Allowed;

        /// <summary>A line for the user, or null.</summary>
        public string Message;

        /// <summary>Every line the effect spoke.</summary>
        public List<AddressedMessage> Messages;

        /// <summary>Why the use was refused; None when it was not.</summary>
        public SkillRefusal Refusal;

        /// <summary>The character the use landed on; null for none.</summary>
        public Character Target;

        /// <summary>What the effect did.</summary>
        public SkillOutcome Outcome;

        /// <summary>The skills the use improved.</summary>
        public List<SkillLearned> Learned;

        /// <summary>Whether the target should now turn on the user.</summary>
        public bool ShouldEngage;
    }

    /// <summary>How a wind-up ended.</summary>
    public enum CastEnding
    {
        /// <summary>It ran its full time and the spell goes off.</summary>
        Completed = 0,

        /// <summary>The caster moved away from where it began.</summary>
        Moved = 1,

        /// <summary>The caster was knocked out of the state casting needs.</summary>
        Interrupted = 2,
    }

    /// <summary>How far a skill reaches, in bands the game turns into world units.</summary>
    public enum SkillRange
    {
        /// <summary>Within melee reach.</summary>
        Engaged = 0,

        /// <summary>Support casting and the touch spells.</summary>
        Close = 1,

        /// <summary>A bolt or a blast.</summary>
        Long = 2,
    }

    /// <summary>One swing: whether it was made, whether it hit, for how much and of what kind.</summary>
    public sealed class AttackResult
    {
        /// <summary>No swing was made at all (nobody to hit, or the attacker cannot).</summary>
        public bool NoSwing;

        /// <summary>The swing connected.</summary>
        public bool Hit;

        /// <summary>The damage rolled, before the victim's protections.</summary>
        public int Damage;

        /// <summary>The kind of damage.</summary>
        public DamageClass DamageType;

        /// <summary>The noun the swing is told with ("slash", "punch", a skill's name).</summary>
        public string Noun;
    }

    /// <summary>Damage worked out against one victim, ready to apply.</summary>
    public sealed class DamageResult
    {
        /// <summary>What the victim takes after the soft cap, immunity, resistance and vulnerability.</summary>
        public int Amount;
    }

    /// <summary>One round of blows from one attacker.</summary>
    public sealed class RoundResult
    {
        /// <summary>Each swing, in order.</summary>
        public readonly List<AttackResult> Attacks = new List<AttackResult>();

        /// <summary>The skills the round improved.</summary>
        public readonly List<SkillLearned> Learned = new List<SkillLearned>();

        /// <summary>The damage the target took in all.</summary>
        public int TotalDamage;

        /// <summary>The round killed the target.</summary>
        public bool Killed;
    }
}
