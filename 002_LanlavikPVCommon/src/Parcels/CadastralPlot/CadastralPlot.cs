using System;
using Lanlavik.PV.Common.Farmers;

namespace Lanlavik.PV.Common.Parcels.CadastralPlot
{
    /// <summary>A cadastral plot (PV.CadastralPlot) of a farm, held from a starting to an ending harvest year.</summary>
    public class CadastralPlot
    {
        public Guid Id { get; set; }

        public Guid FarmId { get; set; }

        /// <summary>Id of the city, as text.</summary>
        public string CityId { get; set; }

        public string Locality { get; set; }

        public string Section { get; set; }

        public string PlanNumber { get; set; }

        public string Annex { get; set; }

        public int? Enclosure { get; set; }

        /// <summary>Cadastral order (PV.CadastralPlot.CadastralOrder).</summary>
        public int? Order { get; set; }

        public string Zone { get; set; }

        public string Usage { get; set; }

        public string Eligible { get; set; }

        public string TaxSubsystem { get; set; }

        public string Comment { get; set; }

        /// <summary>Declared surface, in the plot-kind unit.</summary>
        public decimal Surface { get; set; }

        /// <summary>Surface of the drawing, in the plot-kind unit; null when the plot has no shape.</summary>
        public decimal? MapSurface { get; set; }

        public decimal WorkedArea { get; set; }

        public Guid? StartingHarvestYearId { get; set; }

        public Guid? EndingHarvestYearId { get; set; }

        public Guid? OwnerId { get; set; }

        public int? LeaseDuration { get; set; }

        public DateTime? EndLeaseDate { get; set; }

        public FarmingKind? FarmingKindId { get; set; }

        public Guid MapObjectId { get; set; }

        public Guid ObjectBusinessKindId { get; set; }

        public PVCadastralPlotKind PVCadastralPlotKind { get; set; }

        public string ArendasContractNumber { get; set; }

        public string ArendasContractUrl { get; set; }

        /// <summary>Code of the plot at the land registry (DGC).</summary>
        public string DGCCode { get; set; }

        public DateTime? DGCBeginDate { get; set; }

        public DateTime? EndDate { get; set; }

        /// <summary>Kinds of cadastral plot as the prints of 010 name them (numbers of <see cref="PVCadastralPlotKind"/>):
        /// a parcel is a standard cadastral plot.</summary>
        public enum PVCadastralPlotKinds
        {
            Parcel = PVCadastralPlotKind.Plot
        }
    }
}
