using SelroVan.Rules.Flags;
using SelroVan.Rules.Items;
using SelroVan.Rules.Messaging;
using SelroVan.Rules.Tables;

namespace SelroVan.Rules.Combat;

/// <summary>
/// The wail a room hears when somebody dies, and the body part it may leave behind.
/// </summary>
public static class DeathCry
{
    // ---- The corpse lines -------------------------------------------------------------

    public const string GenericCry = "You hear $n's death cry.";

    public const string HitsTheGround = "$n hits the ground ... DEAD.";
    public const string SplattersBlood = "$n splatters blood on your armor.";
    public const string SpillsGuts = "$n spills $s guts all over the floor.";
    public const string HeadPlops = "$n's severed head plops on the ground.";
    public const string HeartTorn = "$n's heart is torn from $s chest.";
    public const string ArmSliced = "$n's arm is sliced from $s dead body.";
    public const string LegSliced = "$n's leg is sliced from $s dead body.";
    public const string BrainsSplash = "$n's head is shattered, and $s brains splash all over you.";

    /// <summary>The far-off line when an NPC dies.</summary>
    public const string SomethingDied = "You hear something's death cry.";

    /// <summary>The far-off line when a player dies.</summary>
    public const string SomeoneDied = "You hear someone's death cry.";

    /// <summary>
    /// Bounds of the timer a dropped body part is given.
    /// </summary>
    public const int MinimumTimer = 4;
    public const int MaximumTimer = 7;

    /// <summary>
    /// What a victim's death cry says, and the remains — if any — it leaves behind.
    /// </summary>
    /// <remarks>
    /// Pure: decisions and outputs, nothing broadcast and nothing moved. A line naming a
    /// body part is only used when the victim has that part; otherwise the generic cry
    /// stands and nothing is left behind.
    /// </remarks>
    public static Result Cry(Character victim, Character killer, IRandomSource random)
    {
        // With no victim or no random source the room hears nothing and no part is made.
        if (victim == null || random == null) return new Result("", null, null);

        // The far-off line hides the victim's name; only whether it was an NPC shows.
        string farOff = victim.IsNpc ? SomethingDied : SomeoneDied;
        string cry = GenericCry;
        // A vnum of zero means no body part; Make returns null for it.
        int vnum = 0;

        PartFlags parts = Anatomy.PartsOf(victim);

        // Four random bits give 0 to 15, and only 0 to 7 have cases, so about half of all deaths
        // keep the generic cry and leave nothing.
        switch (random.Bits(4))
        {
            case 0:
                cry = HitsTheGround;
                break;

            // An NPC gets the guts roll instead of the blood on the armour.
            case 1 when !victim.IsNpc:
                cry = SplattersBlood;
                break;

            // Rolls of 1 fall through here for NPCs only, so an NPC spills guts on a 1 or 2 while
            // a player does only on a 2.
            case 1:
            case 2:
                // Each part line needs the part; a victim without guts keeps the generic cry and
                // drops nothing.
                if ((parts & PartFlags.Guts) != 0)
                {
                    cry = SpillsGuts;
                    vnum = 16;
                }
                break;

            case 3:
                if ((parts & PartFlags.Head) != 0)
                {
                    cry = HeadPlops;
                    vnum = 12;
                }
                break;

            case 4:
                if ((parts & PartFlags.Heart) != 0)
                {
                    cry = HeartTorn;
                    vnum = 13;
                }
                break;

            case 5:
                if ((parts & PartFlags.Arms) != 0)
                {
                    cry = ArmSliced;
                    vnum = 14;
                }
                break;

            case 6:
                if ((parts & PartFlags.Legs) != 0)
                {
                    cry = LegSliced;
                    vnum = 15;
                }
                break;

            case 7:
                if ((parts & PartFlags.Brains) != 0)
                {
                    cry = BrainsSplash;
                    vnum = 17;
                }
                break;
        }

        return new Result(Act.Render(cry, victim, null, null), farOff, Make(vnum, victim, killer, random));
    }

    private static Item Make(int vnum, Character victim, Character killer, IRandomSource random)
    {
        // Zero marks the cries that leave nothing, such as the plain fall to the ground.
        if (vnum == 0)
        {
            return null;
        }

        Item part = ItemCatalog.Create(vnum);
        // An item template missing from the catalogue leaves no part, though the cry line still
        // names it.
        if (part == null)
        {
            return null;
        }

        // The timer falls between the two bounds, 4 to 7, as the random source's Range gives them.
        part.Timer = random.Range(MinimumTimer, MaximumTimer);
        part.ShortDescriptionOverride = Corpse.Describe(part.Template.ShortDescription, Corpse.NameFor(victim, killer));

        if (part.Type != ItemType.Food)
        {
            return part;
        }

        // A part that is food takes after the body's form: poisonous bodies give
        // poisoned food, and inedible ones give trash.
        FormFlags form = Anatomy.FormOf(victim);

        // Poison is checked first, so a poisonous body that is also inedible gives poisoned food,
        // not trash.
        if ((form & FormFlags.Poison) != 0)
        {
            part.Poisoned = true;
        }
        else if ((form & FormFlags.Edible) == 0)
        {
            part.TypeOverride = ItemType.Trash;
        }

        return part;
    }

    /// <summary>
    /// The outcome of <see cref="Cry"/>.
    /// </summary>
    public readonly struct Result
    {
        public readonly string ToRoom;
        public readonly string FarOff;
        public readonly Item Part;

        public Result(string toRoom, string farOff, Item part)
        {
            ToRoom = toRoom;
            FarOff = farOff;
            Part = part;
        }
    }
}
