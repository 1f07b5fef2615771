/*
 * Declares the two named view value properties that store the module's harvest year text and
 * selected chart kind. The accessors and the change handler in the other part of the class read,
 * write and subscribe to them.
 */
using System.Windows.Controls;
using Lanlavik.Data;
using Lanlavik.Windows.Data;
using Lanlavik.Windows.Data.Internal;
using Lanlavik.PV.Common.Localization;
using Lanlavik.PV.Common.Parcels.Plot.PERSynthesis;
using Lanlavik.PV.Core.List.HarvestYear;
using Lanlavik.PV.Core.Parcels.Plot.PERSynthesis;
using Lanlavik.PV.Core.Settings;

namespace Lanlavik.PV.Core.Parcels.Plot
{
    public partial class PERSynthesisModule
    {
        #region Properties

        /// <summary>
        /// Holds the display year that LoadData derives from the selected harvest year id.
        /// </summary>
        public static readonly ViewBase<ItemOfEntity<CockpitPER>>.ViewValueProperty<PERSynthesisModule, string> CurrentHarvestYearProperty =
            new ViewBase<ItemOfEntity<CockpitPER>>.ViewValueProperty<PERSynthesisModule, string>("CurrentHarvestYear");

        public static readonly ViewBase<ItemOfEntity<CockpitPER>>.ViewValueProperty<PERSynthesisModule, PERChartKind> PERChartKindProperty =
            new ViewBase<ItemOfEntity<CockpitPER>>.ViewValueProperty<PERSynthesisModule, PERChartKind>("PERChartKind");

        #endregion Properties
    }
}
