using System;
using System.Collections.Generic;
using Lanlavik.PV.Common.Parcels.Plot;

namespace Lanlavik.PV.Common.Fertilizing
{
    /// <summary>What the fertilization update must compute: the actions, the plans computed and saved, the plans whose data are reset, the plots.</summary>
    public class UpdateFertiDataResult
    {
        public List<Guid> CalcActionIds { get; set; }

        public FertiPlotCollection CalcWithSavingFertiPlots { get; set; }

        public FertiPlotCollection ResetDataFertiPlots { get; set; }

        public PlotCollection CalcPlots { get; set; }
    }
}
