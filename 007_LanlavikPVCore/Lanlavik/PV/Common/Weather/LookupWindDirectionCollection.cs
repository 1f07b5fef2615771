/*
 * A List of LookupWindDirection entries with no members of its own.
 */
using System.Collections.Generic;

namespace Lanlavik.PV.Common.Weather
{
    public class LookupWindDirectionCollection : List<LookupWindDirection>
    {
    }
}
