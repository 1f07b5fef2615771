namespace Lanlavik.PV.Core.Parcels.Plot
{
    using System;
    using System.Collections.Generic;

    using Lanlavik.PV.Common.Parcels.Plot;

    /// <summary>
    /// Cadastral to update.
    /// </summary>
    public class CadastralToUpdate
    {
        /// <summary>
        /// Gets or sets the plot.
        /// </summary>
        /// <value>The plot.</value>
        public Plot Plot { get; set; }

        /// <summary>
        /// Gets or sets the added cadastral plot.
        /// </summary>
        /// <value>The added cadastral plot.</value>
        public PlotCadastralPlotCollection AddedPlotCadastralPlots { get; set; } = new PlotCadastralPlotCollection();

        /// <summary>
        /// Gets or sets the deleted cadastral plot id.
        /// </summary>
        /// <value>The deleted cadastral plot id.</value>
        public List<Guid> DeletedCadastralPlotIds { get; set; } = new List<Guid>();
    }
}
