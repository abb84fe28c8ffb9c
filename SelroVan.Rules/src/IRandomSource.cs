/*
 * Declares three random draws: Range with both ends inclusive, Percent, and Bits.
 */
using System;

namespace SelroVan.Rules
{
    public interface IRandomSource
    {
        int Range(int fromInclusive, int toInclusive);
        int Percent();
        int Bits(int bits);
    }
}
