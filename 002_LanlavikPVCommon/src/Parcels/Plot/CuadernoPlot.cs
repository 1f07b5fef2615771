namespace Lanlavik.PV.Common.Parcels.Plot
{
    /// <summary>Cuaderno (Spanish field notebook) data of a plot.</summary>
    public class CuadernoPlot
    {
        public int? AgriculturalActivityDetailId { get; set; }

        // Crop kind and sustainable management of the plot in the notebook.
        public CuadernoCropKind CuadernoCropKind { get; set; }

        public bool SustainableManagement { get; set; }

        /// <summary>The cover kinds of the plot in the notebook (PV.Plot_CoverKind).</summary>
        public System.Collections.Generic.List<short> CoverKindIds { get; set; }

        /// <summary>Empties the notebook data: no activity detail, no crop kind, no sustainable management, no cover kind.</summary>
        public void Clear()
        {
            AgriculturalActivityDetailId = null;
            CuadernoCropKind = default;
            SustainableManagement = false;
            CoverKindIds = null;
        }
    }
}
