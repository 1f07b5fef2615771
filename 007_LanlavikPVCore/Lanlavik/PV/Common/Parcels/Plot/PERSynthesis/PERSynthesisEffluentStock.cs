using Lanlavik.PV.Common.Fertilizing;

namespace Lanlavik.PV.Common.Parcels.Plot.PERSynthesis
{
    /// <summary>An effluent stock movement of the farm for the PER synthesis: quantities brought in and sent out, with their N and P levels.</summary>
    public class PERSynthesisEffluentStock
    {
        public decimal ImportedQuantity { get; set; }

        public decimal ExportedQuantity { get; set; }

        public decimal NLevel { get; set; }

        public decimal PLevel { get; set; }

        public FertilizerProductionKind FertilizerProductionKind { get; set; }
    }
}
