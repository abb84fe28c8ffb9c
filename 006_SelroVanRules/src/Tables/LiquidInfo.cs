namespace SelroVan.Rules.Tables;

[System.Serializable]
public struct LiquidInfo
{
    /// <summary>Display name, e.g. "fresh water".</summary>
    public string name;

    /// <summary>
    /// Display colour token as authored, e.g. "&amp;cfresh &amp;Cwater&amp;w".
    /// </summary>
    public string color;

    /// <summary>Alcohol proof.</summary>
    public int proof;
    public int full;
    public int thirst;
    public int food;
    public int servingSize;

    /// <summary>
    /// Four int parameters follow proof. Swapping full, thirst, food or servingSize still compiles,
    /// so rows must keep this order.
    /// </summary>
    public LiquidInfo(string name, string color, int proof, int full, int thirst, int food, int servingSize)
    {
        this.name = name;
        this.color = color;
        this.proof = proof;
        this.full = full;
        this.thirst = thirst;
        this.food = food;
        this.servingSize = servingSize;
    }
}
