using System;
using System.Collections.Generic;

namespace Lanlavik.PV.Common.Parcels.Plot
{
    /// <summary>A crop of an element of ecological interest, with the years it is valid and whether it can be mixed.</summary>
    public class LookupSIECrop
    {
        public Guid Id { get; set; }

        public short CanBeMixed { get; set; }

        public string Code { get; set; }

        public int? EndingYear { get; set; }

        public string Name { get; set; }

        public int StartingYear { get; set; }
    }
}
