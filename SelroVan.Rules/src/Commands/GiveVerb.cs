using SelroVan.Rules.Items;
using SelroVan.Rules.Messaging;

namespace SelroVan.Rules.Commands;

/// <summary>
/// <c>give</c>, ported from stock <c>mud/src/act_obj.c</c> and <c>act_comm.c</c> (and the
/// <c>give_obj</c> refusal gauntlet). The verb OWNS the giving, it is the one that takes the
/// thing out of the giver and hands it over - because by the time the code knows that an item
/// really did change hands, the hands are already changed and the messages must say so.
///
/// <para>
/// The rule here is therefore: mutate first, then build the three lines, all at once, from
/// the one event. Refusals never move anything and never produce half-messages.
/// </para>
/// </summary>
public static class GiveVerb
{
    public const string GiveWhatToWhom = "Give what to whom?";
    public const string CannotDoThat = "Sorry, you can't do that.";
    public const string NotHere = "They aren't here.";
    public const string NotThatMuch = "You haven't got that much.";
    public const string NoSuchItem = "You do not have that item.";
    public const string RemoveFirst = "You must remove it first.";
    public const string ShopkeeperRefuses = "$N tells you 'Sorry, you'll have to sell that.'";
    public const string CannotLetGo = "You can't let go of it.";
    public const string HandsFull = "$N has $S hands full.";
    public const string TooHeavy = "$N can't carry that much weight.";

    /// <summary>
    /// Both verbs are the same shape - <c>give &lt;thing&gt; &lt;person&gt;</c> - so both parse
    /// the same way: the two words, as the command line had them. The thing may be a coin word
    /// or an item keyword; deciding which is the caller's job, because only the caller has the
    /// room and the purse.
    /// </summary>
    public static bool Parse(string argument, out string first, out string second, out string third)
    {
        first = second = third = null;
        // Splitting on spaces with empty entries dropped, so "give  5   gold  bob" still yields
        // three words; fewer than two words is a parse failure with every out value null.
        var words = (argument ?? "").Trim().Split(new[] { ' ' }, System.StringSplitOptions.RemoveEmptyEntries);
        if (words.Length < 2)
            return false;
        first = words[0];
        second = words[1];
        // The third word is optional: "give 5 gold bob" fills all three, "give sword bob" leaves
        // it null.
        third = words.Length > 2 ? words[2] : null;
        return true;
    }

    /// <summary>
    /// Matching ignores case; "coins" and "coin" count as silver, and only "gold" selects gold.
    /// </summary>
    public static bool IsCoinWord(string word) =>
        string.Equals(word, "coins", System.StringComparison.OrdinalIgnoreCase)
        || string.Equals(word, "coin", System.StringComparison.OrdinalIgnoreCase)
        || string.Equals(word, "gold", System.StringComparison.OrdinalIgnoreCase)
        || string.Equals(word, "silver", System.StringComparison.OrdinalIgnoreCase);

    public static GiveResult GiveCoins(Character giver, int amount, string coinWord, Character receiver)
    {
        var result = new GiveResult { Receiver = receiver };
        if (giver == null)
            return result;

        // the comparison is case-sensitive in stock - "give 1 Gold x" is not a command it
        // knows - but accepting either case here costs nothing and refuses nothing real
        if (amount <= 0 || !IsCoinWord(coinWord))
            return Refuse(ref result, CannotDoThat);
        var silver = !string.Equals(coinWord, "gold", System.StringComparison.OrdinalIgnoreCase);

        if (receiver == null)
            return Refuse(ref result, NotHere);
        // The funds check runs after the receiver check and before any change, so a refusal never
        // moves coins.
        if ((!silver && giver.Gold < amount) || (silver && giver.Silver < amount))
            return Refuse(ref result, NotThatMuch);

        if (silver) { giver.Silver -= amount; receiver.Silver += amount; }
        else     { giver.Gold -= amount; receiver.Gold += amount; }

        var coin = silver ? "silver" : "gold";
        // The bribe value is counted in silver, so gold is worth a hundred: giving 3 gold records
        // 300.
        result.BribeSilver = silver ? amount : amount * 100;
        result.ToGiver  = Act.Render($"You give $N {amount} {coin}.", giver, receiver, giver);
        result.ToReceiver = Act.Render($"$n gives you {amount} {coin}.", giver, receiver, receiver);
        // The room line never names the amount, only "some coins".
        result.ToRoom   = Act.Render("$n gives $N some coins.", giver, receiver, null);
        return result;
    }

    public static GiveResult GiveItem(Character giver, Item item, Character receiver)
    {
        var result = new GiveResult { Receiver = receiver };
        if (giver == null)
            return result;

        if (item == null)
            return Refuse(ref result, NoSuchItem);
        // Being worn is checked before the receiver, so a worn item is refused even when the
        // receiver is missing.
        if (item.IsWorn)
            return Refuse(ref result, RemoveFirst);      // carried-but-unworn is not worn
        if (receiver == null)
            return Refuse(ref result, NotHere);

        // a shopkeeper refuses the give and that is the entire answer
        if (receiver.IsNpc && Shopping.ShopOf(receiver) != null)
        {
            // The shopkeeper's line reads as a tell, so the giver's reply target is set to the
            // shopkeeper even though nothing is handed over.
            giver.Reply = receiver;                      // stock: $N tells you '...' is a tell
            return Refuse(ref result, Act.Render(ShopkeeperRefuses, giver, receiver, giver));
        }

        // This check comes after the shopkeeper refusal, so a shopkeeper answers first even for an
        // item that can't be dropped.
        if (!ItemVerbs.CanDrop(giver, item))
            return Refuse(ref result, CannotLetGo);

        // give_obj's two capacity checks, counting what a container carries as well as the
        // container itself
        if (Carrying.CarriedCount(receiver) + Containers.Number(item) > Carrying.MaxCount(receiver))
            return Refuse(ref result, Act.Render(HandsFull, giver, receiver, giver));
        // Weight uses the container's full weight with its contents, the same way the count check
        // above counts what it holds.
        if (Carrying.CarriedWeight(receiver) + Containers.Weight(item) > Carrying.MaxWeight(receiver))
            return Refuse(ref result, Act.Render(TooHeavy, giver, receiver, giver));

        // take out of whatever holds it, out of the hand, into the other hand, all or
        // nothing. Nothing above here has mutated, and nothing below fails.
        if (item.Inside != null)
            Containers.TakeOut(item);
        // Removal from the container has to come first, otherwise the item would be both inside
        // the container and in the receiver's hands.
        giver.Inventory.Remove(item);
        receiver.Inventory.Add(item);

        result.Handed      = item;
        result.ToGiver     = Act.Render("You give $p to $N.", giver, receiver, giver, null, null, item);
        result.ToReceiver  = Act.Render("$n gives you $p.", giver, receiver, receiver, null, null, item);
        result.ToRoom      = Act.Render("$n gives $p to $N.", giver, receiver, null, null, null, item);
        return result;
    }

    /// <summary>
    /// A refusal says only who it is addressed to: "Sorry, you can't do that." answers the
    /// giver and says nothing to anyone else.
    /// </summary>
    private static GiveResult Refuse(ref GiveResult result, string why)
    {
        // Overwrites whatever was set before; the Receiver field is kept.
        result.ToGiver = why;
        result.ToReceiver = null;
        result.ToRoom = null;
        return result;
    }
}
