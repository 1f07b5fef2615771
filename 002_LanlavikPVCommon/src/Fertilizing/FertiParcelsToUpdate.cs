using System;
using System.Collections.Generic;

namespace Lanlavik.PV.Common.Fertilizing
{
    /// <summary>A farm whose plots are marked for a fertilization update (PV.FertiParcelsToUpdate), with the harvest years marked.</summary>
    public class FertiParcelsToUpdate
    {
        public Guid FarmId { get; set; }

        public List<Guid> HarvestYearIds { get; set; }
    }
}
