/*
 * Bit flags that name which crop norm values are required; members combine with bitwise OR, and
 * All sets all six.
 */
using System;

namespace Lanlavik.PV.Engine.DataAccess
{
    [Flags]
    public enum NormCropRequiredFields
    {
        None = 0,
        Surface = 1,
        StandardYield = 2,
        CustomYield = 4,
        NNeeds = 8,
        PNeeds = 16,
        SameValue = 32,
        All = Surface | StandardYield | CustomYield | NNeeds | PNeeds | SameValue
    }
}
