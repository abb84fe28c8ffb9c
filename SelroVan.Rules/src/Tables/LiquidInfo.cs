namespace SelroVan.Rules.Tables;

/// <summary>
/// One row of the liquid table (<see cref="SelroVan.Rules.Items.Liquids"/>): what a serving of
/// it does to the four conditions.
/// </summary>
[System.Serializable]
public struct Liquid
{
    /// <summary>Display name, e.g. "fresh water".</summary>
    public string Name;

    /// <summary>
    /// Display colour token as authored, e.g. "&amp;cfresh &amp;Cwater&amp;w".
    /// </summary>
    public string Colour;

    /// <summary>Alcohol proof.</summary>
    public int Proof;
    public int Full;
    public int Thirst;
    public int Food;
    public int ServingSize;

    /// <summary>
    /// Four int parameters follow proof. Swapping full, thirst, food or servingSize still compiles,
    /// so rows must keep this order.
    /// </summary>
    public Liquid(string name, string color, int proof, int full, int thirst, int food, int servingSize)
    {
        this.Name = name;
        this.Colour = color;
        this.Proof = proof;
        this.Full = full;
        this.Thirst = thirst;
        this.Food = food;
        this.ServingSize = servingSize;
    }
}
