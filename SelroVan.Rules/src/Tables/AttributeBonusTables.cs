namespace SelroVan.Rules.Tables;

/// <summary>What a strength score allows: the weight carried and the weight wielded.</summary>
public struct StrengthBonus
{
    /// <summary>The weight carried, in pounds.</summary>
    public int carryCapacity;
    /// <summary>The weight wielded in the off hand; ten times it in the main hand.</summary>
    public int wieldCapacity;

    /// <summary>A row of the strength table.</summary>
    public StrengthBonus(int carryCapacity, int wieldCapacity)
    {
        this.carryCapacity = carryCapacity;
        this.wieldCapacity = wieldCapacity;
    }
}

/// <summary>What a constitution score adds to each level's hit points.</summary>
public struct ConstitutionBonus
{
    /// <summary>The hit points added each level.</summary>
    public int hitPointBonus;

    /// <summary>A row of the constitution table.</summary>
    public ConstitutionBonus(int hitPointBonus)
    {
        this.hitPointBonus = hitPointBonus;
    }
}

/// <summary>How much of a practice or a use an intelligence score learns, in percent.</summary>
public struct IntelligenceBonus
{
    /// <summary>The share learnt, in percent.</summary>
    public int learnPercent;

    /// <summary>A row of the intelligence table.</summary>
    public IntelligenceBonus(int learnPercent)
    {
        this.learnPercent = learnPercent;
    }
}

/// <summary>
/// The attribute tables, one row per score from 0 to <see cref="MaxIndex"/>. Read a row only
/// through <see cref="ClampIndex"/>, since scores outside the range have no row.
/// </summary>
public static class AttributeBonusTables
{
    /// <summary>The highest score with a row.</summary>
    public const int MaxIndex = 25;

    /// <summary>A score held to the rows the tables have: below 0 reads 0, above 25 reads 25.</summary>
    public static int ClampIndex(int score)
    {
        if (score < 0) return 0;
        if (score > MaxIndex) return MaxIndex;
        return score;
    }

    /// <summary>The strength table.</summary>
    public static readonly StrengthBonus[] StrApp =
    {
        new StrengthBonus(0, 0),   new StrengthBonus(3, 1),   new StrengthBonus(3, 2),
        new StrengthBonus(10, 3),  new StrengthBonus(25, 4),  new StrengthBonus(55, 5),
        new StrengthBonus(80, 6),  new StrengthBonus(90, 7),  new StrengthBonus(100, 8),
        new StrengthBonus(100, 9), new StrengthBonus(115, 10), new StrengthBonus(115, 11),
        new StrengthBonus(130, 12), new StrengthBonus(130, 13), new StrengthBonus(140, 14),
        new StrengthBonus(150, 15), new StrengthBonus(165, 16), new StrengthBonus(180, 22),
        new StrengthBonus(200, 25), new StrengthBonus(225, 30), new StrengthBonus(250, 35),
        new StrengthBonus(300, 40), new StrengthBonus(350, 45), new StrengthBonus(400, 50),
        new StrengthBonus(450, 55), new StrengthBonus(500, 60),
    };

    /// <summary>The constitution table.</summary>
    public static readonly ConstitutionBonus[] ConApp =
    {
        new ConstitutionBonus(-4), new ConstitutionBonus(-3), new ConstitutionBonus(-2),
        new ConstitutionBonus(-2), new ConstitutionBonus(-1), new ConstitutionBonus(-1),
        new ConstitutionBonus(-1), new ConstitutionBonus(0),  new ConstitutionBonus(0),
        new ConstitutionBonus(0),  new ConstitutionBonus(0),  new ConstitutionBonus(0),
        new ConstitutionBonus(0),  new ConstitutionBonus(0),  new ConstitutionBonus(0),
        new ConstitutionBonus(1),  new ConstitutionBonus(2),  new ConstitutionBonus(2),
        new ConstitutionBonus(3),  new ConstitutionBonus(3),  new ConstitutionBonus(4),
        new ConstitutionBonus(4),  new ConstitutionBonus(5),  new ConstitutionBonus(6),
        new ConstitutionBonus(7),  new ConstitutionBonus(8),
    };

    /// <summary>The intelligence table.</summary>
    public static readonly IntelligenceBonus[] IntApp =
    {
        new IntelligenceBonus(3),  new IntelligenceBonus(5),  new IntelligenceBonus(7),
        new IntelligenceBonus(8),  new IntelligenceBonus(9),  new IntelligenceBonus(10),
        new IntelligenceBonus(11), new IntelligenceBonus(12), new IntelligenceBonus(13),
        new IntelligenceBonus(15), new IntelligenceBonus(17), new IntelligenceBonus(19),
        new IntelligenceBonus(22), new IntelligenceBonus(25), new IntelligenceBonus(28),
        new IntelligenceBonus(31), new IntelligenceBonus(34), new IntelligenceBonus(37),
        new IntelligenceBonus(40), new IntelligenceBonus(44), new IntelligenceBonus(49),
        new IntelligenceBonus(55), new IntelligenceBonus(60), new IntelligenceBonus(70),
        new IntelligenceBonus(80), new IntelligenceBonus(85),
    };
}
