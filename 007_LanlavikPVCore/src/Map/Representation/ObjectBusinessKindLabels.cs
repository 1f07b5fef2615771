/*
 * Holds an object business kind's id, its display order and the ids of the sheet business kinds
 * linked to it.
 */
using System;
using System.Collections.Generic;

namespace Lanlavik.PV.Core.Map.Representation
{
    internal class ObjectBusinessKindLabels
    {
        public Guid ObjectBusinessKindId { get; set; }
        public Int32 DispalyOrder { get; set; }
        public List<Guid> SheetBusinessKindIds { get; set; }
    }
}
