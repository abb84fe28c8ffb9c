namespace SelroVan.Rules.Items;

using System.Collections.Generic;
using SelroVan.Rules;
using SelroVan.Rules.Flags;
using SelroVan.Rules.Messaging;

/// <summary>
/// `fill vessel fountain` — fills a drink container to the brim from a fountain. The host
/// resolves both sides by name (a vessel the actor carries, a fountain within reach, see
/// <see cref="FountainNear"/>) and passes the resolved <c>Item</c>s in.
/// </summary>
public static class FillVerb
{
    /// <summary>The refusal when nothing was named.</summary>
    public const string FillWhat = "Fill what?";

    /// <summary>The refusal when the vessel was not found.</summary>
    public const string DoNotHave = "You do not have that item.";

    /// <summary>The refusal when there is no fountain to fill from.</summary>
    public const string NoFountain = "There is no fountain here!";

    /// <summary>The refusal when the vessel is not a drink container.</summary>
    public const string CannotFill = "You can't fill that.";

    /// <summary>The refusal when the vessel already holds a different liquid.</summary>
    public const string AnotherLiquid = "There is already another liquid in it.";

    /// <summary>The refusal when the vessel is already full.</summary>
    public const string Full = "Your container is full.";

    /// <summary>The actor's line — <c>{0}</c> is the liquid's display name, $p the container,
    /// $P the fountain.</summary>
    public const string YouFill = "You fill $p with {0} from $P.";

    /// <summary>The room's line.</summary>
    public const string HeFills = "$n fills $p with {0} from $P.";

    /// <summary>Whether <c>who</c> filling <paramref name="vessel"/> from <paramref name="fountain"/>
    /// would be refused, and the line when it is — null when fillable right now. <paramref
    /// name="named"/>=false means nothing was named.</summary>
    public static string? Refusal(Character who, Item? vessel, Item? fountain, bool named = true)
    {
        // A null actor gets no refusal, but Fill still refuses it, with a null message.
        if (who == null) return null;
        // An unnamed vessel is refused before any lookup result is looked at.
        if (!named) return FillWhat;
        if (vessel == null) return DoNotHave;

        // The fountain is checked before the vessel, so with both wrong the actor is told there is
        // no fountain.
        if (fountain == null || fountain.Template == null || fountain.Type != ItemType.Fountain) return NoFountain;
        // A vessel with no template is refused here, which also covers the template's capacity
        // read below.
        if (vessel.Template == null || vessel.Type != ItemType.DrinkContainer) return CannotFill;

        // An empty vessel takes any liquid; a part-filled one must match the fountain's liquid by
        // name, ignoring case.
        if (vessel.LiquidAmount != 0 && !string.Equals(vessel.LiquidName, fountain.LiquidName, System.StringComparison.OrdinalIgnoreCase))
            return AnotherLiquid;

        // At or above capacity counts as full, so a vessel that is over capacity is refused too.
        if (vessel.LiquidAmount >= vessel.Template.LiquidCapacity) return Full;

        // Null means the fill can go ahead; Fill relies on it to make the dereferences below safe.
        return null;
    }

    /// <summary>Fill <paramref name="vessel"/> to capacity from <paramref name="fountain"/>, and
    /// stamp the vessel's own liquid to the fountain's kind via
    /// <see cref="Item.LiquidNameOverride"/>.</summary>
    public static FillResult Fill(Character who, Item? vessel, Item? fountain, bool named = true)
    {
        // The who null check is also needed because Refusal returns null for a null actor.
        string? refused = Refusal(who, vessel, fountain, named);
        if (refused != null || who == null) return Refuse(refused);

        // The liquid kind is set before the amount, so a vessel that was empty takes on the
        // fountain's liquid.
        vessel!.LiquidNameOverride = fountain!.LiquidName;
        // A fill always tops up to the full capacity, whatever was in the vessel before.
        vessel.LiquidAmount = vessel.Template!.LiquidCapacity;
        // The display name comes from the fountain's liquid; it matches the vessel's once the
        // override is set.
        string liquidName = Liquids.Find(fountain.LiquidName).Name;

        return new FillResult
        {
            Vessel = vessel,
            Fountain = fountain,
            Lines = new List<ActLine>
            {
                new ActLine(ActAudience.Actor, string.Format(YouFill, liquidName)),
                new ActLine(ActAudience.Room, string.Format(HeFills, liquidName)),
            },
        };
    }

    /// <summary>
    /// The message can be null when the actor was null.
    /// </summary>
    private static FillResult Refuse(string? message) => new() { Refused = true, Message = message };

    /// <summary>The first fountain within <paramref name="who"/>'s reach. Null when none is
    /// here.</summary>
    public static Item? FountainNear(Character who)
    {
        // A null character has no reach, so the answer is null.
        if (who == null) return null;
        // The first fountain in Ground's order wins; entries whose item is null or has no template
        // are skipped.
        foreach (var g in Ground.WithinReach(who))
        {
            var it = g.Item;
            // A fountain needs a template as well as the type, the same test Refusal makes.
            if (it?.Template != null && it.Type == ItemType.Fountain) return it;
        }
        return null;
    }
}
