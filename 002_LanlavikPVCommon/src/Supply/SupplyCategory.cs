using System;
using System.Collections.Generic;

namespace Lanlavik.PV.Common.Supply
{
    /// <summary>A category of supplies of the referential (PV_System.SupplyCategory), as the devices sync it.</summary>
    public class SupplyCategory
    {
        public int Id { get; set; }

        public string Name { get; set; }
    }
}
