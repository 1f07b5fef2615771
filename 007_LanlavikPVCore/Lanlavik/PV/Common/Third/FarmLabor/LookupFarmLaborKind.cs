/*
 * Lookup entry with an int id, an image Guid and the farm labor kind given as a string.
 */
using System;
using System.Collections.Generic;

namespace Lanlavik.PV.Common.Third.FarmLabor
{
    public class LookupFarmLaborKind
    {
        public int Id { get; set; }

        public Guid ImageId { get; set; }

        public string FarmLaborKind { get; set; }
    }
}
