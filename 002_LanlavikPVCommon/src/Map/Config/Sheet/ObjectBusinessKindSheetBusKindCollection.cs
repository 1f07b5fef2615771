/*
 * A list of links between object business kinds and sheet business kinds, which can start empty or
 * be filled from any sequence of links.
 */
using System.Collections.Generic;

namespace Lanlavik.PV.Common.Map.Config.Sheet
{
    /// <summary>Links of object business kinds to sheet business kinds.</summary>
    public class ObjectBusinessKindSheetBusKindCollection : List<ObjectBusinessKindSheetBusKind>
    {
        public ObjectBusinessKindSheetBusKindCollection()
        {
        }

        /// <summary>
        /// Copies the given links in their order; a null sequence throws ArgumentNullException, as
        /// the List constructor does.
        /// </summary>
        public ObjectBusinessKindSheetBusKindCollection(IEnumerable<ObjectBusinessKindSheetBusKind> items)
            : base(items)
        {
        }
    }
}
