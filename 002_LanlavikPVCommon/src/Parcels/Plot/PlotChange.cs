using System;
using System.Collections.Generic;

namespace Lanlavik.PV.Common.Parcels.Plot
{
    /// <summary>What changed on one plot during an update (its crop, crop cycle, analyses, code, specifications, planted
    /// grapes), sent back to the client to apply to the plots it shows.</summary>
    public class PlotChange
    {
        public Guid Id { get; set; }

        public PlotCrop Crop { get; set; }

        public CropCycle CropCycle { get; set; }

        /// <summary>The plot's analyses (leaf and irrigation water) when the update changed them.</summary>
        public PlotPtAnalysis PlotPtAnalysis { get; set; }

        public string EdiCode { get; set; }

        public List<PlotSpecification> Specifications { get; set; }

        public bool PlantedGrapesChanged { get; set; }

        public Guid? NMethodId { get; set; }

        public Guid? PMethodId { get; set; }

        public Guid? KMethodId { get; set; }

        public Guid? MGMethodId { get; set; }

        public Guid? SMethodId { get; set; }

        public Guid? CaOMethodId { get; set; }

        /// <summary>Takes in what a later change of the same plot sets.</summary>
        public void Merge(PlotChange other)
        {
            Crop = other.Crop ?? Crop;
            CropCycle = other.CropCycle ?? CropCycle;
            PlotPtAnalysis = other.PlotPtAnalysis ?? PlotPtAnalysis;
            EdiCode = other.EdiCode ?? EdiCode;
            Specifications = other.Specifications ?? Specifications;
            PlantedGrapesChanged |= other.PlantedGrapesChanged;
            NMethodId = other.NMethodId ?? NMethodId;
            PMethodId = other.PMethodId ?? PMethodId;
            KMethodId = other.KMethodId ?? KMethodId;
            MGMethodId = other.MGMethodId ?? MGMethodId;
            SMethodId = other.SMethodId ?? SMethodId;
            CaOMethodId = other.CaOMethodId ?? CaOMethodId;
        }
    }
}
