/*
 * A List of LookupAllCrop entries with no members of its own.
 */
using System;
using System.Collections.Generic;

namespace Lanlavik.PV.Common.Supply.ActiveSubstance
{
    public class LookupAllCropCollection : List<LookupAllCrop>
    {
    }
}
