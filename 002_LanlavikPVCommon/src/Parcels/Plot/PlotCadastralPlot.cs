using System;

namespace Lanlavik.PV.Common.Parcels.Plot
{
    /// <summary>Link of a plot to a cadastral plot.</summary>
    public class PlotCadastralPlot
    {
        public Guid PlotId { get; set; }

        public Guid CadastralPlotId { get; set; }

        /// <summary>The cadastral plot linked.</summary>
        public Lanlavik.PV.Common.Parcels.CadastralPlot.CadastralPlot CadastralPlot { get; set; }

        /// <summary>Part of the cadastral plot's surface the plot works.</summary>
        public decimal WorkedArea { get; set; }

        /// <summary>The start date of the crop the Spanish land registry (DGC) gives the link.</summary>
        public DateTime? DGCCropBeginDate { get; set; }

        /// <summary>The crop identifier (identificador de cultivo) of the link in the Spanish notebook.</summary>
        public string IdentificadorCultivo { get; set; }

        /// <summary>A copy of the link (the cadastral plot it names is shared), for another plot to hold.</summary>
        public PlotCadastralPlot Clone()
        {
            return (PlotCadastralPlot)MemberwiseClone();
        }

        /// <summary>A copy of the link that shares nothing with this one (the cadastral plot is copied too).</summary>
        public PlotCadastralPlot DeepCopy()
        {
            return Newtonsoft.Json.JsonConvert.DeserializeObject<PlotCadastralPlot>(Newtonsoft.Json.JsonConvert.SerializeObject(this));
        }
    }
}
