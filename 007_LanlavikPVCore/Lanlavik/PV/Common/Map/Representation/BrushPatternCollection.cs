/*
 * A List of BrushPattern entries with no members of its own.
 */
using System;
using System.Collections.Generic;

namespace Lanlavik.PV.Common.Map.Representation
{
    public class BrushPatternCollection : List<BrushPattern>
    {
    }
}
