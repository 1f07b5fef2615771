/*
 * Serves the lookup list for cadastral plots. LoadEntities asks the data provider for plots
 * matching the lookup filter, unless its loading level is None. Single keys are resolved through
 * the same provider, and each row shows its locality. Sort columns are read from the saved format
 * state when the manager loads it.
 */
using System;
using System.Collections.Generic;

using Lanlavik.Data;
using Lanlavik.Data.FormatState;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.Lookup;
using Lanlavik.PV.Common.Parcel;
using Lanlavik.PV.Common.Parcels;
using Lanlavik.PV.Common.Parcels.CadastralPlot;
using Lanlavik.PV.Common.Parcels.Plot.CadastralPlot;
using Lanlavik.PV.Common.Settings;
using Lanlavik.PV.Core.Settings;
using Lanlavik.Windows.Data;

namespace Lanlavik.PV.Core.Parcels.CadastralPlot
{
    public class LookupCadastralPlotModule : LookupModuleBase<LookupCadastralPlotModule, LookupCadastralPlot, LookupCadastralPlotView, Guid, LookupCadastralPlotFilter, EntityViewBase<LookupCadastralPlotFilter>>
    {
        #region Properties

        private String _surfaceFormat;

        /// <summary>
        /// Computed from the unit settings on first read and cached. If the computed format is
        /// empty, it is recomputed on each read.
        /// </summary>
        public String SurfaceFormat
        {
            get
            {
                if (String.IsNullOrEmpty(_surfaceFormat))
                {
                    _surfaceFormat = ParcelRule.SurfaceFormat(SettingsManager.GetSettings<UnitSettings>(), PlotKindSurfaceUnitType.CadastralPlot);
                }
                return _surfaceFormat;
            }
        }

        /// <summary>
        /// Filled from the saved format state by the manager's LoadFormatState handler.
        /// </summary>
        private List<SortedColumn> _sortColumns;

        #endregion

        #region Constructors

        public LookupCadastralPlotModule()
        {
            Manager.LoadFormatState += Manager_LoadFormatState;
        }

        #endregion

        #region Private Methods

        /// <summary>
        /// The result starts as default and is passed by reference. Any violations reported while
        /// applying the sort state are thrown instead of only being checked.
        /// </summary>
        private void Manager_LoadFormatState(object sender, FormatStateEventArgs e)
        {
            BusinessResult result = default;

            FormatStateHelperPV.ApplySortFormatState(e.MainFormatState, ref _sortColumns, ref result);

            if (result.HasViolations())
            {
                ThrowBusinessResult(result);
            }
        }

        /// <returns>LookupCadastralPlotCollection</returns>
        protected override IEnumerable<LookupCadastralPlot> LoadEntities()
        {
            BusinessResult businessResult = new BusinessResult();
            IEnumerable<LookupCadastralPlot> lookupCadastralPlots;

            // A loading level of None skips the provider and returns an empty collection, so no
            // violations can arise.
            if (Params.Entity.LoadingLevel != LoadingLevel.None)
            {
                lookupCadastralPlots = InstanceFor<LookupCadastralPlotDataProvider>(LookupCadastralPlotDataProvider.Description).GetEntities(Params.Entity, out businessResult);
            }
            else
            {
                lookupCadastralPlots = new LookupCadastralPlotCollection();
            }

            if (businessResult.HasViolations())
            {
                CheckBusinessResult(businessResult);
            }

            return lookupCadastralPlots;
        }

        /// <param name="key">key</param>
        /// <returns>The corresponding entity</returns>
        protected override LookupCadastralPlot KeyToEntity(Guid key)
        {
            // Each key is resolved separately through the provider.
            return InstanceFor<LookupCadastralPlotDataProvider>(LookupCadastralPlotDataProvider.Description).GetEntity(key);
        }

        /// <param name="view">view</param>
        /// <returns>Render info of view</returns>
        protected override String ViewToText(LookupCadastralPlotView view)
        {
            // The lookup text is the entity's Locality, so two plots with the same locality show
            // the same text.
            return view.Entity.Locality;
        }

        #endregion
    }
}
