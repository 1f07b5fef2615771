/*
 * A list of PrintingZone items that can start empty or as a copy of another sequence; a null
 * sequence throws.
 */
using System.Collections.Generic;

namespace Lanlavik.PV.Common.Map.PrintingZone
{
    /// <summary>Printing zones.</summary>
    public class PrintingZoneCollection : List<PrintingZone>
    {
        public PrintingZoneCollection()
        {
        }

        public PrintingZoneCollection(IEnumerable<PrintingZone> items)
            : base(items)
        {
        }
    }
}
