/*
 * A named List of LookupSensitiveArea with only the implicit parameterless constructor.
 */
using System;
using System.Collections.Generic;

namespace Lanlavik.PV.Common.Parcels.Plot
{
    public class LookupSensitiveAreaCollection : List<LookupSensitiveArea>
    {
    }
}
