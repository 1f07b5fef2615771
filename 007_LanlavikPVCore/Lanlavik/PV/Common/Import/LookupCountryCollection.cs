/*
 * A plain list of country lookup entries that adds no members of its own.
 */
using System;
using System.Collections.Generic;

namespace Lanlavik.PV.Common.Import
{
    public class LookupCountryCollection : List<LookupCountry>
    {
    }
}
