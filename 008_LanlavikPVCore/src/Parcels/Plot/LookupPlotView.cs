using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.Linq;
using Lanlavik.Data;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.List.Unit;
using Lanlavik.PV.Common.Parcel;
using Lanlavik.PV.Common.Parcels;
using Lanlavik.PV.Common.Parcels.Plot;
using Lanlavik.PV.Common.Settings;
using Lanlavik.PV.Core.List.Unit;
using Lanlavik.PV.Core.Settings;
using Lanlavik.Windows.Data;
using Lanlavik.Windows.Data.PropertyDescription;
using FertiDescription = Lanlavik.PV.Common.Parcels.Plot.LookupPlotFertiDescription;

namespace Lanlavik.PV.Core.Parcels.Plot
{
    /// <summary>
    /// Représente la vue de l'entité <see cref="LookupPlot"/>.
    /// </summary>
    public class LookupPlotView : EntityViewBase<LookupPlot>
    {
        #region Fields

        /// <summary>
        /// Data provider des unités.
        /// </summary>
        private LookupUnitDataProvider _lookupUnitDataProvider;

        #endregion Fields

        #region Static fields

        /// <summary>
        /// Expose la propriété <see cref="LookupPlotViewInstance"/>.
        /// </summary>
        public static readonly EntityInstanceProperty<LookupPlot, LookupPlotView> LookupPlotViewInstance = new EntityInstanceProperty<LookupPlot, LookupPlotView>();

        /// <summary>
        /// Expose la propriété <see cref="Lanlavik.PV.Common.Parcels.Plot.LookupPlot.FarmName"/>.
        /// </summary>
        public static readonly EntityValueProperty<LookupPlot, LookupPlotView, string> FarmNameProperty = new EntityValueProperty<LookupPlot, LookupPlotView, string>(@"FarmName");

        /// <summary>
        /// Expose la propriété <see cref="Lanlavik.PV.Common.Parcels.Plot.LookupPlot.SupportId"/>.
        /// </summary>
        public static readonly EntityValueProperty<LookupPlot, LookupPlotView, Guid> SupportIdProperty = new EntityValueProperty<LookupPlot, LookupPlotView, Guid>(@"SupportId");

        /// <summary>
        /// Expose la propriété <see cref="Lanlavik.PV.Common.Parcels.Plot.LookupPlot.PlotId"/>.
        /// </summary>
        public static readonly EntityValueProperty<LookupPlot, LookupPlotView, Guid> PlotIdProperty = new EntityValueProperty<LookupPlot, LookupPlotView, Guid>(@"PlotId");

        /// <summary>
        /// Expose la propriété <see cref="Lanlavik.PV.Common.Parcels.Plot.LookupPlot.FarmGroupId"/>.
        /// </summary>
        public static readonly EntityValueProperty<LookupPlot, LookupPlotView, Guid> FarmGroupIdProperty = new EntityValueProperty<LookupPlot, LookupPlotView, Guid>(@"FarmGroupId");

        /// <summary>
        /// Expose la propriété <see cref="Lanlavik.PV.Common.Parcels.Plot.LookupPlot.FarmId"/>.
        /// </summary>
        public static readonly EntityValueProperty<LookupPlot, LookupPlotView, Guid> FarmIdProperty = new EntityValueProperty<LookupPlot, LookupPlotView, Guid>(@"FarmId");

        /// <summary>
        /// Expose la propriété <see cref="Lanlavik.PV.Common.Parcels.Plot.LookupPlot.BotanicalSpeciesId"/>.
        /// </summary>
        public static readonly EntityValueProperty<LookupPlot, LookupPlotView, int> BotanicalSpeciesIdProperty = new EntityValueProperty<LookupPlot, LookupPlotView, int>(@"BotanicalSpeciesId");

        /// <summary>
        /// Expose la propriété <see cref="Lanlavik.PV.Common.Parcels.Plot.LookupPlot.PVPlotKindId"/>.
        /// </summary>
        public static readonly EntityValueProperty<LookupPlot, LookupPlotView, int> PVPlotKindIdProperty = new EntityValueProperty<LookupPlot, LookupPlotView, int>(@"PVPlotKindId");

        /// <summary>
        /// Expose la propriété LongPVPlotKindLabel.
        /// </summary>
        public string LongPVPlotKindLabel => PlotRule.GetLongPVPlotKindLabel((PVPlotKinds)PVPlotKindId);

        /// <summary>
        /// Expose la propriété <see cref="Lanlavik.PV.Common.Parcels.Plot.LookupPlot.Name"/>.
        /// </summary>
        public static readonly EntityValueProperty<LookupPlot, LookupPlotView, string> NameProperty = new EntityValueProperty<LookupPlot, LookupPlotView, string>(@"Name");

        /// <summary>
        /// Expose la propriété <see cref="Lanlavik.PV.Common.Parcels.Plot.LookupPlot.IsletCode"/>.
        /// </summary>
        public static readonly EntityValueProperty<LookupPlot, LookupPlotView, int?> IsletCodeProperty = new EntityValueProperty<LookupPlot, LookupPlotView, int?>(@"IsletCode");

        /// <summary>
        /// Expose la propriété <see cref="Lanlavik.PV.Common.Parcels.Plot.LookupPlot.SurfaceUnitId"/>.
        /// </summary>
        public static readonly EntityValueProperty<LookupPlot, LookupPlotView, Guid> SurfaceUnitIdProperty = new EntityValueProperty<LookupPlot, LookupPlotView, Guid>(@"SurfaceUnitId");

        /// <summary>
        /// Expose la propriété <see cref="Lanlavik.PV.Common.Parcels.Plot.LookupPlot.Surface"/>.
        /// </summary>
        public static readonly EntityValueProperty<LookupPlot, LookupPlotView, decimal> SurfaceProperty = new EntityValueProperty<LookupPlot, LookupPlotView, decimal>(@"Surface");

        /// <summary>
        /// Expose la propriété ConvertedSurface.
        /// </summary>
        [DependOn("SurfaceUnitId")]
        [DependOn("Surface")]
        public decimal? ConvertedSurface
        {
            // Recomputed whenever SurfaceUnitId or Surface changes, as the DependOn attributes
            // declare; each read reads the unit settings and loads the surface units afresh.
            get
            {
                //Gets the units' ids
                UnitSettings UnitSettings = SettingsManager.GetSettings<UnitSettings>();
                // The target unit is the one configured for plot surfaces; the plot's own
                // SurfaceUnitId is the source unit.
                PlotKindSurfaceUnit plotKindSurfaceUnit = ParcelRule.GetPlotKindSurfaceUnit(UnitSettings, PlotKindSurfaceUnitType.PlotSurface);
                // Both ids go into one set so a single lookup serves both; when the plot already
                // uses the configured unit, the set holds one id and both picks below resolve to
                // the same unit.
                IEnumerable<LookupUnit> lookupUnits = GetLookupUnits(new HashSet<Guid>() { plotKindSurfaceUnit.UnitId, SurfaceUnitId });

                //Gets each units according to their id
                LookupUnit areaUnit = null;
                LookupUnit surfaceUnit = null;
                // When no unit matches, both units stay null and the null handling is left to
                // ConvertPlotSurface.
                if (EnumerableHelper.IsNotNullOrEmpty(lookupUnits))
                {
                    // Matching by id rather than by position, because the filtered sequence keeps
                    // the provider's order, not the order of the ids.
                    areaUnit = lookupUnits.FirstOrDefault(u => u.Id.Equals(plotKindSurfaceUnit.UnitId));
                    surfaceUnit = lookupUnits.FirstOrDefault(u => u.Id.Equals(this.SurfaceUnitId));
                }

                //Return the area
                return PlotRule.ConvertPlotSurface(this.Surface, areaUnit, surfaceUnit);
            }
        }

        /// <summary>
        /// Expose la propriété <see cref="IPlot.SowingDate"/>.
        /// </summary>
        public static readonly EntityValueProperty<LookupPlot, LookupPlotView, DateTime?> SowingDateProperty = new EntityValueProperty<LookupPlot, LookupPlotView, DateTime?>(@"SowingDate");

        /// <summary>
        /// Expose la propriété FertiDescription.
        /// </summary>
        public static readonly EntityValueProperty<LookupPlot, LookupPlotView, FertiDescription> FertiDescriptionProperty = new EntityValueProperty<LookupPlot, LookupPlotView, FertiDescription>(@"FertiDescription");

        /// <summary>
        /// Expose la propriété SowingWeek.
        ///  La date de semis est affichée :
        ///     <para>Sur la liste des Engagements Parcellaires : Informations de la parcelle, champs Date de semis </para>
        ///     <para>Sur la liste des Fertilisations : Informations de la parcelle, champ Semaines de semis ou Date de semis  </para>
        /// </summary>
        [DependOn("SowingDate")]
        [DependOn("FertiDescription.SowingDate")]
        public string SowingWeek
        {
            // A date from FertiDescription outranks the plot's own SowingDate only when the module
            // was opened from the fertilisation input; elsewhere the plot date is used even if
            // FertiDescription has one.
            get
            {
                // FertiDescription is dereferenced before the module check, so a null
                // FertiDescription throws here whatever the module.
                if (this.FertiDescription.SowingDate.HasValue && ((LookupPlotModule)this.Module).IsFromInputFerti)
                {
                    //Appel depuis SelectEdit de la liste des feritilisations
                    return ApplicationResources.Instance.GetString("Core.Parcels.Plot.LookupPlotModal.Week", string.Format(CultureInfo.InvariantCulture, "{0:00}", this.FertiDescription.SowingDate.Value.GetWeekOfYear(CultureInfo.CurrentCulture)));
                }
                else if (this.SowingDate.HasValue)
                {
                    // The week number is padded to two digits with the invariant culture, so week
                    // 3 is shown as "03", while the week itself is computed under the current
                    // culture's calendar rules.
                    return ApplicationResources.Instance.GetString("Core.Parcels.Plot.LookupPlotModal.Week", string.Format(CultureInfo.InvariantCulture, "{0:00}", this.SowingDate.Value.GetWeekOfYear(CultureInfo.CurrentCulture)));
                }
                else
                {
                    //Pas de semis
                    return string.Empty;
                }
            }
        }

        /// <summary>
        /// Expose la propriété SurfaceUnitSymbol.
        /// </summary>
        [DependOn("SurfaceUnitId")]
        public string SurfaceUnitSymbol
        {
            get
            {
                // An empty unit id yields an empty symbol without touching the data provider.
                if (GuidHelper.IsNullOrEmpty(this.SurfaceUnitId))
                {
                    return string.Empty;
                }
                else
                {
                    //Get units
                    HashSet<Guid> unitIds = new HashSet<Guid>();
                    unitIds.Add(this.SurfaceUnitId);
                    // Returns null, not an empty string, when the id matches no surface unit.
                    LookupUnit lookupUnit = this.GetLookupUnits(unitIds).FirstOrDefault();
                    return lookupUnit?.Symbol;
                }
            }
        }

        /// <summary>
        /// Expose la propriété <see cref="IPlot.SoilKindId"/>.
        /// </summary>
        public static readonly EntityValueProperty<LookupPlot, LookupPlotView, Guid?> SoilKindIdProperty = new EntityValueProperty<LookupPlot, LookupPlotView, Guid?>(@"SoilKindId");

        /// <summary>
        /// Expose la propriété SoilKindName.
        /// </summary>
        [DependOn("SoilKindId")]
        public string SoilKindName
        {
            // Each read queries the soil-kind provider again; nothing is kept on the view.
            get
            {
                if (!this.SoilKindId.HasValue)
                {
                    return string.Empty;
                }
                else
                {
                    Core.List.SoilKind.LookupSoilKindDataProvider dataProvider = this.Module
                        .InstanceFor<Core.List.SoilKind.LookupSoilKindDataProvider>
                        (Core.List.SoilKind.LookupSoilKindDataProvider.Description);
                    Common.List.SoilKind.LookupSoilKindFilter filter = new Common.List.SoilKind.LookupSoilKindFilter();
                    filter.IdsToLoad = new HashSet<Guid>() { this.SoilKindId.Value };
                    filter.LoadingLevel = Common.LoadingLevel.Name;
                    filter.DataKinds = Common.DataKinds.Public | Common.DataKinds.OnlyCurrentVersion;
                    // First() throws when the provider returns no soil kind for this id, and Value
                    // is read without checking the business result.
                    return dataProvider.GetEntities(filter).Value.First().Name;
                }
            }
        }
        #endregion Static fields

        #region Properties

        /// <summary>
        /// Obtient ou définit le nom de l'exploitation.
        /// </summary>
        public string FarmName
        {
            get { return this.GetValue<string>(FarmNameProperty); }
            set { this.SetValue<string>(FarmNameProperty, value); }
        }

        /// <summary>
        /// Obtient ou définit l'identifiant du support.
        /// </summary>
        public Guid SupportId
        {
            get { return this.GetValue<Guid>(SupportIdProperty); }
            set { this.SetValue<Guid>(SupportIdProperty, value); }
        }

        /// <summary>
        /// Obtient ou définit l'identifiant de la parcelle.
        /// </summary>
        public Guid PlotId
        {
            get { return this.GetValue<Guid>(PlotIdProperty); }
            set { this.SetValue<Guid>(PlotIdProperty, value); }
        }

        /// <summary>
        /// Obtient ou définit l'identifiant du groupe d'exploitations.
        /// </summary>
        public Guid FarmGroupId
        {
            get { return this.GetValue<Guid>(FarmGroupIdProperty); }
            set { this.SetValue<Guid>(FarmGroupIdProperty, value); }
        }

        /// <summary>
        /// Obtient ou définit l'identifiant de l'exploitation.
        /// </summary>
        public Guid FarmId
        {
            get { return this.GetValue<Guid>(FarmIdProperty); }
            set { this.SetValue<Guid>(FarmIdProperty, value); }
        }

        /// <summary>
        /// Obtient ou définit l'identifiant de l'espèce botanique.
        /// </summary>
        public int BotanicalSpeciesId
        {
            get { return this.GetValue<int>(BotanicalSpeciesIdProperty); }
            set { this.SetValue<int>(BotanicalSpeciesIdProperty, value); }
        }

        /// <summary>
        /// Obtient ou définit l'identifiant du type de parcelle.
        /// </summary>
        public int PVPlotKindId
        {
            get { return this.GetValue<int>(PVPlotKindIdProperty); }
            set { this.SetValue<int>(PVPlotKindIdProperty, value); }
        }

        /// <summary>
        /// Obtient ou définit le nom.
        /// </summary>
        public string Name
        {
            get { return this.GetValue<string>(NameProperty); }
            set { this.SetValue<string>(NameProperty, value); }
        }

        /// <summary>
        /// Obtient ou définit le code de l'îlot.
        /// </summary>
        public int? IsletCode
        {
            get { return this.GetValue<int?>(IsletCodeProperty); }
            set { this.SetValue<int?>(IsletCodeProperty, value); }
        }

        /// <summary>
        /// Obtient ou définit l'identifiant de l'unité de surface.
        /// </summary>
        public Guid SurfaceUnitId
        {
            get { return this.GetValue<Guid>(SurfaceUnitIdProperty); }
            set { this.SetValue<Guid>(SurfaceUnitIdProperty, value); }
        }

        /// <summary>
        /// Obtient ou définit la surface.
        /// </summary>
        public decimal Surface
        {
            get { return this.GetValue<decimal>(SurfaceProperty); }
            set { this.SetValue<decimal>(SurfaceProperty, value); }
        }

        /// <summary>
        /// Obtient ou définit l'identifiant du type de sol.
        /// </summary>
        public Guid? SoilKindId
        {
            get { return this.GetValue<Guid?>(SoilKindIdProperty); }
            set { this.SetValue<Guid?>(SoilKindIdProperty, value); }
        }

        /// <summary>
        /// Obtient ou définit la date de semis.
        /// </summary>
        public DateTime? SowingDate
        {
            get { return this.GetValue<DateTime?>(SowingDateProperty); }
            set { this.SetValue<DateTime?>(SowingDateProperty, value); }
        }

        /// <summary>
        /// Obtient ou définit la description de fertilisation.
        /// </summary>
        public FertiDescription FertiDescription
        {
            get { return this.GetValue<FertiDescription>(FertiDescriptionProperty); }
            set { this.SetValue<FertiDescription>(FertiDescriptionProperty, value); }
        }

        #endregion Properties

        #region Private method
        /// <summary>
        /// Gets the lookup units corresponding to the specified ids.
        /// </summary>
        /// <param name="unitIds">List of unit ids to load.</param>
        /// <returns>The list of lookup units corresponding to the specified ids.</returns>
        private IEnumerable<LookupUnit> GetLookupUnits(HashSet<Guid> unitIds)
        {
            // The provider is created on first use and then reused by this view.
            LookupUnitDataProvider dataProvider = LookupUnitDataProvider;
            LookupUnitFilter filter = new LookupUnitFilter();
            filter.LoadingLevel = LoadingLevel.NameAndSymbol;
            // Only surface units are requested, so an id of another unit kind never matches and
            // resolves as not found.
            filter.UnitKinds = UnitKinds.Surface;

            // The whole surface-unit list is loaded and filtered in memory; the id set does not
            // narrow the request.
            BusinessResult<List<LookupUnit>> result = dataProvider.GetEntities(filter);
            // Checked before Value is read, so a failing result is surfaced rather than filtered.
            this.CheckBusinessResult(result);

            // Lazy: the filter runs each time the caller enumerates the sequence.
            return result.Value.Where(u => unitIds.Contains(u.Id));
        }

        /// <summary>
        /// Gets the lookup units data provider.
        /// </summary>
        private LookupUnitDataProvider LookupUnitDataProvider
        {
            get
            {
                // Created lazily because Module is only used on first access.
                if (this._lookupUnitDataProvider == null)
                {
                    this._lookupUnitDataProvider = this.Module.InstanceFor<LookupUnitDataProvider>(LookupUnitDataProvider.ApplicationDescription);
                }

                return this._lookupUnitDataProvider;
            }
        }

        #endregion Private method
    }
}
