using System;
using SelroVan.Rules.Flags;
using SelroVan.Rules.Messaging;

namespace SelroVan.Rules.Social;

/// <summary>How a line of input resolves as an emote.</summary>
public enum SocialShape
{
    /// <summary>Not a social. The caller looks for the command instead.</summary>
    NotASocial,

    /// <summary>The actor may not emote now; the refusal says why.</summary>
    Refused,

    /// <summary>No person named.</summary>
    NoArgument,

    /// <summary>A person named and not present.</summary>
    TargetMissing,

    /// <summary>The victim is the actor.</summary>
    Self,

    /// <summary>Someone else in the same room.</summary>
    Target
}

/// <summary>The resolution of one line of input. Pure: building it writes nothing.</summary>
public struct SocialPlan
{
    public SocialShape Shape;

    /// <summary>The row, when there is one to play.</summary>
    public SocialDefinition? Social;

    /// <summary>The refusal, for <see cref="SocialShape.Refused"/>.</summary>
    public string? Refusal;

    public Character? Actor;

    /// <summary>Null in every shape but <see cref="SocialShape.Target"/> and
    /// <see cref="SocialShape.Self"/>.</summary>
    public Character? Target;

    /// <summary>True when the line was one this branch owns at all, so the caller's
    /// fallthrough is not also run.</summary>
    public bool Handled => Shape != SocialShape.NotASocial;
}

/// <summary>Resolves an emote and renders the line each party reads.</summary>
public static class Socials
{
    public const string AntiSocial = "You are anti-social!";
    public const string Dead = "Lie still; you are DEAD.";
    public const string HurtTooBad = "You are hurt far too bad for that.";
    public const string TooStunned = "You are too stunned to do that.";
    public const string InYourDreams = "In your dreams, or what?";
    public const string TheyArentHere = "They aren't here.";

    /// <summary>The one word a sleeper may still manage.</summary>
    public const string SnoreSocial = "snore";

    /// <summary>False: a missing target always reads <see cref="TheyArentHere"/>,
    /// never the row's own not-found line.</summary>
    public const bool UseTheRowsOwnNotFoundLine = false;

    /// <summary>Resolves a line. <paramref name="namedSomebody"/> and
    /// <paramref name="target"/> are the caller's own lookup of the person
    /// named.</summary>
    public static SocialPlan Resolve(string word, Character? actor, Character? target, bool namedSomebody)
    {
        // A word matching no emote leaves the caller to try commands.
        SocialDefinition? social = SocialTable.Find(word);
        if (social == null)
            return new SocialPlan { Shape = SocialShape.NotASocial };

        var plan = new SocialPlan { Social = social, Actor = actor };

        // A missing actor is refused with the not-here line.
        if (actor == null)
            return Refuse(plan, TheyArentHere);

        // Only players are muted by NoEmote; a mob's Comm flags are not read.
        if (!actor.IsNpc && (actor.Comm & CommFlags.NoEmote) != 0)
            return Refuse(plan, AntiSocial);

        // Evaluated per position: a sleeper may still 'snore', and nothing else.
        string? blocked = RefusalFor(actor.Position, social.Name);
        if (blocked != null)
            return Refuse(plan, blocked);

        // Position is checked before the target, so a dead player naming someone is refused rather
        // than told the person is missing.
        if (!namedSomebody)
        {
            plan.Shape = SocialShape.NoArgument;
            return plan;
        }

        if (target == null)
        {
            plan.Shape = SocialShape.TargetMissing;
            return plan;
        }

        plan.Target = target;
        // Self is decided by reference, not by name.
        plan.Shape = ReferenceEquals(target, actor) ? SocialShape.Self : SocialShape.Target;
        return plan;
    }

    /// <summary>The refusal for a position. Null for any position not listed, so
    /// a standing player meets none of it.</summary>
    public static string? RefusalFor(Position position, string? socialName)
    {
        switch (position)
        {
            case Position.Dead:
                return Dead;

            case Position.Mortal:
            case Position.Incap:
                return HurtTooBad;

            case Position.Stunned:
                return TooStunned;

            case Position.Sleeping:
                // The snore match is exact apart from case: 'sno' finds the snore row but is still
                // refused here.
                return string.Equals(socialName, SnoreSocial, StringComparison.OrdinalIgnoreCase) ? null : InYourDreams;
        }

        return null;
    }

    /// <summary>The line for the actor, or null when there is nothing to print.</summary>
    public static string? ForActor(SocialPlan plan)
    {
        // A refusal carries its own text even though the shape has no row line.
        if (plan.Shape == SocialShape.Refused)
            return plan.Refusal;

        switch (plan.Shape)
        {
            case SocialShape.NoArgument:
                return Render(plan, SocialMessage.CharNoArg, plan.Actor);

            case SocialShape.TargetMissing:
                // The row's own CharNotFound is never used, as UseTheRowsOwnNotFoundLine records.
                return TheyArentHere;

            case SocialShape.Self:
                return Render(plan, SocialMessage.CharAuto, plan.Actor);

            case SocialShape.Target:
                return Render(plan, SocialMessage.CharFound, plan.Actor);
        }

        return null;
    }

    /// <summary>The line for the person named, when there is one.</summary>
    public static string? ForTarget(SocialPlan plan)
    {
        // The target is told only when it is someone other than the actor.
        if (plan.Shape != SocialShape.Target)
            return null;

        return Render(plan, SocialMessage.VictFound, plan.Target);
    }

    /// <summary>The line for somebody else in the room.</summary>
    public static string? ForBystander(SocialPlan plan, Character? observer)
    {
        // Refused and TargetMissing shapes give bystanders nothing.
        switch (plan.Shape)
        {
            case SocialShape.NoArgument:
                return Render(plan, SocialMessage.OthersNoArg, observer);

            case SocialShape.Self:
                return Render(plan, SocialMessage.OthersAuto, observer);

            case SocialShape.Target:
                return Render(plan, SocialMessage.OthersFound, observer);
        }

        return null;
    }

    /// <summary>Expands one of the row's own lines, or returns null when the row
    /// holds none -- nothing is printed rather than a blank line.</summary>
    private static string? Render(SocialPlan plan, SocialMessage which, Character? observer)
    {
        string? line = plan.Social?.Line(which);
        if (string.IsNullOrEmpty(line))
            return null;

        // The observer decides how the names are shown for that reader.
        return Act.Render(line, plan.Actor, plan.Target, observer, null, null, null, null);
    }

    private static SocialPlan Refuse(SocialPlan plan, string message)
    {
        plan.Shape = SocialShape.Refused;
        plan.Refusal = message;
        return plan;
    }
}
