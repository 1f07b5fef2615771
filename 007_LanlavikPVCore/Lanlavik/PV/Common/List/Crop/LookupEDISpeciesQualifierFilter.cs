/*
 * A lookup filter whose generic key type is string, unlike the int and Guid filters beside it.
 */
using System;
using System.Collections.Generic;

namespace Lanlavik.PV.Common.List.Crop
{
    public class LookupEDISpeciesQualifierFilter : Lanlavik.PV.Common.Lookup.LookupFilterBase<string>
    {
    }
}
