/*
 * Loads the plots selected by a DefaultFilterSettings, page by page, into Plots, pairing each plot
 * with its map object. The first MoveNext counts the matching plots without the paging threshold
 * to learn the total. Every call then loads the next page with the threshold on, using the id of
 * the last loaded plot as a cursor in LastLoadedId. Geometry is taken from Sheet when it is set
 * and holds the object; the remaining map objects are fetched in one batch from the map service.
 */
using Lanlavik.IC.Core;
using Lanlavik.PV.Common.BusinessFilter;
using Lanlavik.PV.Common.List.Unit;
using Lanlavik.PV.Common.Parcels.Plot;
using Lanlavik.PV.Common.Settings;
using Lanlavik.PV.Core.Map;
using Lanlavik.PV.Core.Parcels.Plot;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Lanlavik.PV.Core.Map.Spreading.Compute
{
    /// <summary>
    /// An helper that allows to use DefaultFilterSettings in one go
    /// </summary>
    public class PlotsSetup : Progressable
    {
        #region Members

        private readonly PlotFilter _filter;
        private int _expectedCount;

        #endregion Members

        #region Properties

        /// <summary>
        /// The load plots
        /// </summary>
        public List<PlotMapObject> Plots { get; private set; }

        /// <summary>
        /// The map sheet to get the map object geometry
        /// Can be null in witch case the geometry
        /// will not be loaded
        /// </summary>
        public SheetRef Sheet { get; set; }

        #endregion Properties

        #region Constructors

        /// <summary>
        /// Create an instance of the class using the configured defaultsettings
        /// </summary>
        /// <param name="filter">The general defaultsetup used for filtering</param>
        /// <param name="plotIds">Optional. If set only those plots will be loaded</param>
        public PlotsSetup(DefaultFilterSettings filter, IList<Guid> plotIds)
        {
            // -1 marks that the total has not been counted yet.
            _expectedCount = -1;
            _filter = new PlotFilter();
            _filter.RespectThreshold = false;
            _filter.LastLoadedId = Guid.Empty;
            _filter.DefaultFilterSettings = filter;
            _filter.OnlyWithGeometry = true;
            _filter.UnitConversionMode = UnitConversionMode.Surfaces;
            _filter.PlotFilterSettings = new PlotFilterSettings();
            _filter.PlotFilterSettings.IsMainPlotVisible = 1;
            _filter.PlotFilterSettings.IsSecondaryPlotVisible = 1;
            _filter.PlotFilterSettings.IsTraceVisible = 0;
            _filter.PlotFilterSettings.IsUndersownPlotVisible = 0;

            // When explicit ids are given, the filter is restricted to them and loads at geometry
            // level; with null, every plot matching the settings is eligible.
            _filter.Ids = plotIds != null ? new HashSet<Guid>(plotIds) : null;
            if (_filter.Ids != null)
                _filter.LoadingLevel = Common.LoadingLevel.Geometry;
            Plots = new List<PlotMapObject>();
        }

        #endregion Constructors

        #region Progressable overrides

        /// <summary>
        /// Load one block of plots. 
        /// </summary>
        /// <returns></returns>
        public override bool MoveNext()
        {
            // The count runs only once, because _expectedCount stops being -1 afterwards.
            if (_expectedCount == -1)
            {
                // Counting runs without the threshold, so the result is the full total rather than
                // one page.
                _filter.RespectThreshold = false;
                var er = IInputPlotServiceHelper.Instance.Count(_filter);
                _expectedCount = er.Value;
                // When no plots match, loading ends at once with progress at 1.
                if (_expectedCount == 0)
                {
                    Position = 1d;
                    return false;
                }
            }

            // From here on each Load call returns only one page past LastLoadedId.
            _filter.RespectThreshold = true;
            var br = IInputPlotServiceHelper.Instance.Load(_filter, PlotInfoLevels.GeometricSurfaces);

            // An empty page ends loading, even if fewer plots than the counted total were loaded.
            if (br.Value.Count == 0)
            {
                Position = 1d;
                return false;
            }

            var items = new List<PlotMapObject>(br.Value.Count);

            foreach (var plot in br.Value)
            {
                // Sheet is optional. A null sheet, or an id the sheet lacks, leaves MapObject null
                // for the batch load below.
                var geometryRef = Sheet?.Get(plot.MapObjectId);
                items.Add(new PlotMapObject(plot, geometryRef != null ? MapToolHelper.MakePVMapObject(geometryRef) : null));
            }

            var mapObjectIds = items
                .Where(item => item.MapObject == null)
                .Select(item => item.Plot.MapObjectId)
                .ToList();

            if (mapObjectIds.Count > 0)
            {
                var result = IMapServiceHelper.Instance.LoadDicMapObjects(mapObjectIds);
                foreach (var item in items.Where(item => item.MapObject == null))
                {
                    // Ids the service does not return leave MapObject at its default, null.
                    result.Value.TryGetValue(item.Plot.MapObjectId, out var mapObject);
                    item.MapObject = mapObject;
                }
            }


            Plots.AddRange(items);

            // The next page starts after this id, which belongs to the last plot loaded so far.
            _filter.LastLoadedId = Plots[Plots.Count - 1].Plot.Id;

            // Capped at 1 in case more plots load than were counted. For example, 150 of 400 plots
            // gives 0.375.
            Position = Lanlavik.Math.Min(1f, (float)Plots.Count / (float)_expectedCount);

            return true;
        }

        #endregion Progressable overrides
    }
}
