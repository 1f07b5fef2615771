/*
 * A named list type of PVMapObject entries, behaving as a plain List.
 */
using System.Collections.Generic;

namespace Lanlavik.PV.Common.Map
{
    public class PVMapObjectCollection : List<PVMapObject>
    {
    }
}
