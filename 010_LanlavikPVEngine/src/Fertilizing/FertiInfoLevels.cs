/*
 * Two flag enums in which Undefined is zero, so a value with no bits set reads as undefined.
 */
using System;

namespace Lanlavik.PV.Engine.Fertilizing
{
    [Flags]
    public enum ConvertedDoseInfoLevels
    {
        Undefined = 0,
        Previous = 1,
        Penultimate = 2
    }

    [Flags]
    public enum FertiInfoLevels
    {
        Undefined = 0,
        FormulaTextInfo = 1,
        ComputedTree = 2
    }
}
