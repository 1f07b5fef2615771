using System;
using System.Collections.Generic;

namespace Lanlavik.PV.Common.Parcels.Plot.Synthesis
{
    /// <summary>A crop of the operation synthesis; empty id for plots with no crop.</summary>
    public class OperationItemCrop
    {
        public Guid CropId { get; set; }

        public string CropName { get; set; }

        public int Color { get; set; }

        public List<OperationItemVariety> OperationItemVarieties { get; set; }
    }
}
