/*
 * Indexes eight message variants of a social, and reports loaded and rejected counts with problem
 * texts from reading.
 */
using System.Collections.Generic;

namespace SelroVan.Rules.Social;

public enum SocialMessage
{
    CharNoArg = 0,
    OthersNoArg = 1,
    CharFound = 2,
    OthersFound = 3,
    VictFound = 4,
    CharNotFound = 5,
    CharAuto = 6,
    OthersAuto = 7,
}

public struct SocialReadResult
{
    public int Loaded;
    public int Rejected;
    public List<string> Problems;
}
