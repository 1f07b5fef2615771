/*
 * Supplies plot surface kind lookup entries to the UI by reading them from a context-scoped data
 * provider and stopping on any reported violations. Keys resolve to single entries through the
 * same provider, and an entry is shown by its name. Two lazily filled properties, resolved from
 * the unit settings for the Surface10000 plot kind, expose the surface unit and its display format
 * and keep the first non-null value for the life of the module instance.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

using Lanlavik.Data;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.DataProvider;
using Lanlavik.PV.Common.Lookup;
using Lanlavik.PV.Common.Parcel;
using Lanlavik.PV.Common.Parcels;
using Lanlavik.PV.Common.Settings;
using Lanlavik.PV.Core.List.Operation;
using Lanlavik.PV.Core.List.Unit;
using Lanlavik.PV.Core.Settings;
using Lanlavik.Windows.Data;
using Lanlavik.Windows.Lookups;

using Lanlavik.PV.Common.List.Unit;

using Lanlavik.PV.Common.Action;

namespace Lanlavik.PV.Core.Action
{
    /// <summary>
    /// Provides <see cref="LookupPlotSurfaceKind"/> data for UI.
    /// </summary>
    public class LookupPlotSurfaceKindModule : UICustomLookupModule<LookupPlotSurfaceKindModule, LookupPlotSurfaceKind, LookupPlotSurfaceKindView, EntityKey, LookupPlotSurfaceKindFilter>
    {
        /// <summary>
        /// Cache for SurfaceLookupUnit; stays null until that getter first finds a unit.
        /// </summary>
        private LookupUnit _surfaceLookupUnit;
        /// <summary>
        /// Cache for SurfaceFormat, filled on first read.
        /// </summary>
        private string _surfaceFormat;

        /// <summary>
        /// Gets the Unit Settings
        /// </summary>
        public static UnitSettings UnitSettings
        {
            // Read from the settings manager on every access; only the derived unit and format are
            // cached.
            get { return SettingsManager.GetSettings<UnitSettings>(); }
        }

        /// <summary>
        /// Gets the surface acres unit
        /// </summary>
        public LookupUnit SurfaceLookupUnit
        {
            get
            {
                // A null returned by the provider leaves the cache empty, so the lookup is retried
                // on the next read.
                if (_surfaceLookupUnit == null)
                {
                    // The enum's string value is parsed with the invariant culture;
                    // Convert.ToInt32 throws FormatException if that string is not an integer.
                    int plotKindId = Convert.ToInt32(PlotKindSurfaceUnitType.Surface10000.StringValueOf(), System.Globalization.CultureInfo.InvariantCulture);
                    // First throws InvalidOperationException when the settings hold no entry for
                    // this plot kind, so the settings must define one.
                    Guid surfaceUnitId = UnitSettings.PlotKindSurfaceUnitCollection.First(item => item.PlotKindId == plotKindId).UnitId;
                    _surfaceLookupUnit = InstanceFor<LookupUnitDataProvider>(LookupUnitDataProvider.ApplicationDescription).GetEntity(surfaceUnitId);
                }
                return _surfaceLookupUnit;
            }
        }

        /// <summary>
        /// Gets the surface format
        /// </summary>
        public string SurfaceFormat
        {
            get
            {
                if (_surfaceFormat == null)
                {
                    _surfaceFormat = ParcelRule.SurfaceFormat(UnitSettings, PlotKindSurfaceUnitType.Surface10000);
                }
                return _surfaceFormat;
            }
        }

        #region Protected (override) Methods

        /// <summary>
        /// Loads a <see cref="IEnumerable{T}"/> of <see cref="LookupPlotSurfaceKind"/>
        /// </summary>
        /// <returns>The collection</returns>
        protected override IEnumerable<LookupPlotSurfaceKind> LoadEntities()
        {
            BusinessResult br;
            var entities = InstanceFor<LookupPlotSurfaceKindDataProvider>(LookupPlotSurfaceKindDataProvider.ContextDescription).GetEntities(Params.Entity, out br);
            // Only violations abort the load.
            if (br.HasViolations())
            {
                ThrowBusinessResult(br);
            }
            return entities;
        }

        /// <summary>
        /// Transform input data to text
        /// </summary>
        /// <param name="view">Input value</param>
        /// <returns>Result text</returns>
        protected override string ViewToText(LookupPlotSurfaceKindView view)
        {
            // Uses the entity name as display text.
            return view.Entity.Name;
        }

        /// <summary>
        /// Transforms the specified key to a <see cref="LookupPlotSurfaceKind"/>
        /// </summary>
        /// <param name="key">Value to transform</param>
        /// <returns>Result item</returns>
        protected override LookupPlotSurfaceKind KeyToEntity(EntityKey key)
        {
            return InstanceFor<LookupPlotSurfaceKindDataProvider>(LookupPlotSurfaceKindDataProvider.ContextDescription).GetEntity(key);
        }
        #endregion Protected (override) Methods
    }
}
