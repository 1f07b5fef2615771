using System;
using System.Collections.Generic;

namespace Lanlavik.PV.Common.Supply
{
    /// <summary>A category of supplies of the referential (PV_System.SupplyCategory), as the devices sync it.</summary>
    public class SupplyCategory
    {
        /// <summary>The id of the phyto category, as the supply recognition compares a row's category id with it.</summary>
        public const int Phyto = (int)SupplyCategories.Phyto;

        public int Id { get; set; }

        public string Name { get; set; }
    }
}
