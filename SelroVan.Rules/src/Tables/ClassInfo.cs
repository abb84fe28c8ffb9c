/*
 * Immutable value holding one class's rule data, set once through the constructor, which copies
 * each argument unchanged into the readonly field of the same name with no checks, so nothing here
 * enforces, for example, that HpGainMin is at most HpGainMax.
 */
namespace SelroVan.Rules.Tables;

public readonly struct ClassInfo
{
    public ClassInfo(
        string name,
        string whoName,
        Stat primeStat,
        int thac0AtLevel0,
        int thac0AtLevel32,
        int hpGainMin,
        int hpGainMax,
        bool gainsMana,
        int maxMove)
    {
        Name = name;
        WhoName = whoName;
        PrimeStat = primeStat;
        Thac0AtLevel0 = thac0AtLevel0;
        Thac0AtLevel32 = thac0AtLevel32;
        HpGainMin = hpGainMin;
        HpGainMax = hpGainMax;
        GainsMana = gainsMana;
        MaxMove = maxMove;
    }

    public readonly string Name;
    public readonly string WhoName;
    public readonly Stat PrimeStat;
    public readonly int Thac0AtLevel0;
    public readonly int Thac0AtLevel32;
    public readonly int HpGainMin;
    public readonly int HpGainMax;
    public readonly bool GainsMana;
    public readonly int MaxMove;
}
