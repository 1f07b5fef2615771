/*
 * Groups an array of data columns, an array of values and plot settings as settable properties.
 */
using Lanlavik.PV.Common.Settings;
using System.Data;

namespace Lanlavik.PV.Engine.DataAccess
{
    public partial class PERFarmCalculatedPropertiesDalService
    {
        /// <summary>
        /// Leaves all three properties null until a caller assigns them.
        /// </summary>
        public PERFarmCalculatedPropertiesDalService()
        {
        }

        public DataColumn[] DataColumns { get; set; }
        public object[] Values { get; set; }
        public PlotSettings PlotSettings { get; set; }
    }
}
