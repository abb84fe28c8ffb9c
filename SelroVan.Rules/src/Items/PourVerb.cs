namespace SelroVan.Rules.Items;

using System.Collections.Generic;
using SelroVan.Rules;
using SelroVan.Rules.Messaging;

/// <summary>
/// The <c>pour</c> command itself, everything except parsing the player's line and printing
/// it back.
///
/// <list type="bullet">
/// <item>`pour [drink container] out` — empty the actor's own container onto the ground.</item>
/// <item>`pour [drink container] [drink container]` — pour as much as fits from one into the
/// other. With no named receptacle, the pour goes into the drink container a given person
/// holds, for that person.</item>
/// </list>
/// </summary>
public static class PourVerb
{
    /// <summary>The refusal when nothing was named.</summary>
    public const string PourWhat = "Pour what into what?";

    /// <summary>The refusal when the source container was not found.</summary>
    public const string DoNotHave = "You don't have that item.";

    /// <summary>The refusal when the source is not a drink container.</summary>
    public const string NotADrink = "That's not a drink container.";

    /// <summary>The refusal for pouring out an already-empty container.</summary>
    public const string AlreadyEmpty = "It's already empty.";

    /// <summary>The refusal when there is neither a receptacle nor a person to pour for.</summary>
    public const string IntoWhat = "Pour into what?";

    /// <summary>The refusal when the person poured for holds nothing.</summary>
    public const string NotHolding = "They aren't holding anything.";

    /// <summary>The refusal when the receptacle is not a drink container.</summary>
    public const string OnlyIntoDrink = "You can only pour into other drink containers.";

    /// <summary>The refusal for pouring a container into itself.</summary>
    public const string LawsOfPhysics = "You cannot change the laws of physics!";

    /// <summary>The refusal when the receptacle holds a different liquid — liquids are
    /// compared by name, case-insensitively.</summary>
    public const string DifferentLiquid = "They don't hold the same liquid.";

    /// <summary>The refusal when the source is empty; $p is the source.</summary>
    public const string NothingToPour = "There's nothing in $p to pour.";

    /// <summary>The refusal when the receptacle is full; $p is the receptacle.</summary>
    public const string AlreadyFull = "$p is already filled to the top.";

    /// <summary>The actor's line for pouring out — <c>{0}</c> is the liquid, $p the
    /// container.</summary>
    public const string YouInvert = "You invert $p, spilling {0} all over the ground.";

    /// <summary>The room's line for pouring out.</summary>
    public const string HeInverts = "$n inverts $p, spilling {0} all over the ground.";

    /// <summary>The actor's line for pouring into another container.</summary>
    public const string YouPour = "You pour {0} from $p into $P.";

    /// <summary>The room's line for pouring into another container.</summary>
    public const string HePours = "$n pours {0} from $p into $P.";

    /// <summary>The actor's line for pouring for a person; $N is that person.</summary>
    public const string YouPourFor = "You pour some {0} for $N.";

    /// <summary>The line for the person poured for.</summary>
    public const string HePoursYou = "$n pours you some {0}.";

    /// <summary>The line for the rest of the room when pouring for a person.</summary>
    public const string HePoursFor = "$n pours some {0} for $N.";

    /// <summary>Applies the pour. <paramref name="target"/> is the raw second argument: "out"
    /// names the ground; anything else means the receptacle <paramref name="into"/>, already
    /// resolved by the caller. With no <paramref name="into"/>, the container
    /// <paramref name="person"/> holds is used. <paramref name="from"/> must be a
    /// <see cref="ItemType.DrinkContainer"/>, and so must the receptacle (and not the same
    /// item).</summary>
    public static PourResult Pour(Character? actor, Item? from, string? target, Item? into, Character? person)
    {
        // A null actor gets the generic refusal rather than an empty result.
        if (actor == null) return Refuse(PourWhat);
        // The target is trimmed, so " out " still counts as the out form.
        string bits = (target ?? "").Trim();
        // With no source, the refusal depends on whether a target was given: nothing at all gives
        // "what into what".
        if (from == null) return Refuse(bits.Length == 0 ? PourWhat : DoNotHave);
        // A source with no target is refused in the same words as naming nothing.
        if (bits.Length == 0) return Refuse(PourWhat);

        // A source with no template is refused here, so the code below can read its template
        // without a null check.
        if (from.Template == null || from.Type != ItemType.DrinkContainer)
            return Refuse(NotADrink);

        // The "out" form — spill the actor's own drink to the ground.
        if (string.Equals(bits, "out", System.StringComparison.OrdinalIgnoreCase))
        {
            // Pouring out only needs something in the container; no receptacle or person is
            // involved.
            if (from.LiquidAmount == 0) return Refuse(AlreadyEmpty);

            // The name is read before the amount is set to zero, in case the liquid's name depends
            // on it.
            string liquidName = Liquids.Find(from.LiquidName).Name;   // the liquid before it goes
            // Only the amount is cleared; the container's liquid kind is left as it was.
            from.LiquidAmount = 0;
            return new PourResult
            {
                From = from,
                Lines = new List<ActLine>
                {
                    new ActLine(ActAudience.Actor, string.Format(YouInvert, liquidName)),
                    new ActLine(ActAudience.Room, string.Format(HeInverts, liquidName)),
                },
            };
        }

        // No named receptacle means the container the person holds.
        if (into == null)
        {
            // With no receptacle and no person there is nothing to pour into.
            if (person == null) return Refuse(IntoWhat);
            // Only the item the person holds is used; their other containers are not searched.
            into = person.WornAt(WearLocation.Hold);
            if (into == null) return Refuse(NotHolding);
        }
        // A receptacle with no template is refused, which also covers the capacity read below.
        if (into.Template == null || into.Type != ItemType.DrinkContainer)
            return Refuse(OnlyIntoDrink);

        // Pouring into the same item is caught here, before the liquid and amount checks.
        if (ReferenceEquals(into, from)) return Refuse(LawsOfPhysics);

        // An empty receptacle takes any liquid; otherwise names must match, ignoring case.
        if (into.LiquidAmount != 0 && !string.Equals(into.LiquidName, from.LiquidName, System.StringComparison.OrdinalIgnoreCase))
            return Refuse(DifferentLiquid);

        // The emptiness check comes after the receptacle checks, so a wrong receptacle is reported
        // first.
        if (from.LiquidAmount == 0) return Refuse(Act.Render(NothingToPour, actor, null, actor, null, null, from, null));
        if (into.LiquidAmount >= into.Template.LiquidCapacity)
            return Refuse(Act.Render(AlreadyFull, actor, null, actor, null, null, into, null));

        // Only what fits is moved: 8 in the source into a receptacle holding 6 of 10 moves 4,
        // leaving 4 in the source.
        int poured = System.Math.Min(from.LiquidAmount, into.Template.LiquidCapacity - into.LiquidAmount);
        // The receptacle gains exactly what the source loses, so the total amount never changes.
        into.LiquidAmount += poured;
        from.LiquidAmount -= poured;

        // The receptacle takes on the poured liquid's kind.
        into.LiquidNameOverride = from.LiquidName;
        // The source is read after the pour, and it keeps its liquid kind even when it is now
        // empty.
        string liquidSame = Liquids.Find(from.LiquidName).Name;

        // With no person, an explicit receptacle gives the two-line form; the person is only told
        // when one is given.
        if (person == null)
        {
            return new PourResult
            {
                From = from,
                Into = into,
                Lines = new List<ActLine>
                {
                    new ActLine(ActAudience.Actor, string.Format(YouPour, liquidSame)),
                    new ActLine(ActAudience.Room, string.Format(HePours, liquidSame)),
                },
            };
        }

        // The person form sends separate lines to the actor, the person, and the rest of the room.
        return new PourResult
        {
            From = from,
            Into = into,
            For = person,
            Lines = new List<ActLine>
            {
                new ActLine(ActAudience.Actor, string.Format(YouPourFor, liquidSame)),
                new ActLine(ActAudience.Victim, string.Format(HePoursYou, liquidSame)),
                new ActLine(ActAudience.RoomExceptVictim, string.Format(HePoursFor, liquidSame)),
            },
        };
    }

    /// <summary>
    /// Every refusal carries a message; there is no silent refusal.
    /// </summary>
    private static PourResult Refuse(string message) => new() { Refused = true, Message = message };
}
