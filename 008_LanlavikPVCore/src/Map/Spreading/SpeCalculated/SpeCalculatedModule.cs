/*
 * Builds the excluded-area detail for one spreading surface. It loads the excluded areas of a plot
 * or spreading unit from a service, groups their causes by SPE kind, and exposes the group
 * matching the surface's SPE kind as CurrentEntity. ResetPlot and ResetSpreadingUnit cache causes
 * in _causesBySpeKind for one target id and reload only when that id changes; both finish in
 * MakeCurrentEntity. SpeCalculatedHelper turns object-kind causes and bad ability scores into
 * cause rows, and the view classes expose the entities as bindable properties. SurfaceUnit must be
 * assigned before either Reset call, since MakeCurrentEntity reads its Conversion.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Lanlavik.PV.Common.List.Unit;
using Lanlavik.PV.Common.Map.Config.Sheet;
using Lanlavik.PV.Common.Map.Spreading;
using Lanlavik.PV.Common.Parcels.Plot;
using Lanlavik.IC.Common.Linq;
using Lanlavik.PV.Core;
using Lanlavik.PV.Core.List.Unit;
using Lanlavik.Data;
using Lanlavik.Windows.Data;
using Lanlavik.Windows.Data.PropertyDescription;
using Lanlavik.ComponentModel;

namespace Lanlavik.PV.Core.Map.Spreading.SpeCalculated
{
    public static class SpeCalculatedHelper
    {
        /// <summary>
        /// Copies the kind id and distance and uses the kind's Name as display text, so
        /// cause.ObjectKindId must be a key of objectBusinessKinds.
        /// </summary>
        public static SpeCalculatedCause MakeCause(ExcludedAreaCause cause, IReadOnlyDictionary<Guid, ObjectBusinessKind> objectBusinessKinds)
        {
            return new SpeCalculatedCause
            {
                ObjectKindId = cause.ObjectKindId,
                Distance = cause.Distance,
                Cause = objectBusinessKinds[cause.ObjectKindId].Name
            };
        }

        /// <summary>
        /// Same mapping as the overload above, for the cause type returned by the spreading-plan
        /// service.
        /// </summary>
        public static SpeCalculatedCause MakeCause(ExcludedSPAreaCause cause, IReadOnlyDictionary<Guid, ObjectBusinessKind> objectBusinessKinds)
        {
            return new SpeCalculatedCause
            {
                ObjectKindId = cause.ObjectKindId,
                Distance = cause.Distance,
                Cause = objectBusinessKinds[cause.ObjectKindId].Name
            };
        }

        /// <summary>
        /// An ability row has no object kind or distance, so ObjectKindId is Guid.Empty and
        /// Distance is null. The text is the localized label, then " : ", then the numeric score;
        /// ability value 3 gives "&lt;label&gt; : 3".
        /// </summary>
        public static SpeCalculatedCause MakeCause(SpreadingAbilities badAbility)
        {
            return new SpeCalculatedCause
            {
                ObjectKindId = Guid.Empty,
                Distance = null,
                Cause = string.Format(CultureInfo.CurrentCulture, "{0} : {1}", ApplicationResources.Instance.GetString("Core.Map.Spreading.SpreadingUnit.AbilityScore"), (int)badAbility)
            };
        }
    }

    /// <summary>
    /// Orders abilities by their numeric value through subtraction; comparing 2 with 5 returns -3,
    /// so 2 sorts first.
    /// </summary>
    public class SpreadingAbilityComparer : IComparer<SpreadingAbilities>
    {
        public int Compare(SpreadingAbilities x, SpreadingAbilities y)
        {
            return x - y;
        }
    }

    /// <summary>
    /// Plain entity behind SpeCalculatedView; Causes holds the rows built for one SPE kind.
    /// </summary>
    public class SpeCalculated
    {
        public double Area { get; set; }
        public SpeCalculationOrigin CalcOrigin { get; set; }
        public List<SpeCalculatedCause> Causes { get; set; }
    }

    public class SpeCalculatedCause
    {
        public Guid ObjectKindId { get; set; }
        public string Cause { get; set; }
        /// <summary>
        /// Null for rows built from a bad ability score.
        /// </summary>
        public double? Distance { get; set; }
    }

    /// <summary>
    /// Bindable wrapper; each property reads and writes through the static property descriptors
    /// below rather than through fields.
    /// </summary>
    public class SpeCalculatedView : EntityViewBase<SpeCalculated>
    {
        public static readonly EntityInstanceProperty<SpeCalculated, SpeCalculatedView> SpeCalculatedViewInstance = new EntityInstanceProperty<SpeCalculated, SpeCalculatedView>();
        public static readonly EntityValueProperty<SpeCalculated, SpeCalculatedView, double> AreaProperty = new EntityValueProperty<SpeCalculated, SpeCalculatedView, double>("Area");
        public static readonly EntityValueProperty<SpeCalculated, SpeCalculatedView, SpeCalculationOrigin> CalcOriginProperty = new EntityValueProperty<SpeCalculated, SpeCalculatedView, SpeCalculationOrigin>("CalcOrigin");
        public static readonly EntityListProperty<SpeCalculated, SpeCalculatedView, SpeCalculatedCause, SpeCalculatedCauseView> CausesProperty = new EntityListProperty<SpeCalculated, SpeCalculatedView, SpeCalculatedCause, SpeCalculatedCauseView>("Causes");

        public double Area
        {
            get
            {
                return GetValue(AreaProperty);
            }
            set
            {
                SetValue(AreaProperty, value);
            }
        }

        public SpeCalculationOrigin CalcOrigin
        {
            get
            {
                return GetValue(CalcOriginProperty);
            }
            set
            {
                SetValue(CalcOriginProperty, value);
            }
        }

        public ListView<SpeCalculatedCauseView> Causes
        {
            get
            {
                return GetValue(CausesProperty);
            }
        }

        /// <summary>
        /// Declared dependent on CalcOrigin and Area so the label follows changes to either.
        /// </summary>
        [DependOn("CalcOrigin")]
        [DependOn("Area")]
        public string TotalAreaLabel
        {
            get
            {
                // Assumes the owning module is a SpeCalculatedModule; any other module type makes
                // this cast throw. The area is formatted with the module's surface format and unit
                // symbol.
                SpeCalculatedModule module = (SpeCalculatedModule)Module;
                return string.Format(CultureInfo.CurrentCulture, ApplicationResources.Instance.GetString(GetLabel(CalcOrigin)), module.FormatSurfaceSymbol(Area));
            }
        }

        /// <summary>
        /// Maps the origin to a resource key used as a format string. CropUsage yields an empty
        /// key, and any value outside the three cases throws.
        /// </summary>
        private static string GetLabel(SpeCalculationOrigin origin)
        {
            switch (origin)
            {
                case SpeCalculationOrigin.CropUsage:
                    return string.Empty;
                case SpeCalculationOrigin.ParcelRestriction:
                    return "Core.Parcels.Plot.InputPlotForm.SpeTotalExcludedArea";
                case SpeCalculationOrigin.SpreadingPlan:
                    return "Core.Parcels.Plot.InputPlotForm.SpeTotalExcludedAreaSpreadingPlan";
            }
            throw new ArgumentOutOfRangeException(nameof(origin));
        }
    }

    public class SpeCalculatedCauseView : EntityViewBase<SpeCalculatedCause>
    {
        public static readonly EntityInstanceProperty<SpeCalculatedCause, SpeCalculatedCauseView> SpeCalculatedCauseViewInstance = new EntityInstanceProperty<SpeCalculatedCause, SpeCalculatedCauseView>();
        public static readonly EntityValueProperty<SpeCalculatedCause, SpeCalculatedCauseView, Guid> ObjectKindIdProperty = new EntityValueProperty<SpeCalculatedCause, SpeCalculatedCauseView, Guid>("ObjectKindId");
        public static readonly EntityValueProperty<SpeCalculatedCause, SpeCalculatedCauseView, string> CauseProperty = new EntityValueProperty<SpeCalculatedCause, SpeCalculatedCauseView, string>("Cause");
        public static readonly EntityValueProperty<SpeCalculatedCause, SpeCalculatedCauseView, double?> DistanceProperty = new EntityValueProperty<SpeCalculatedCause, SpeCalculatedCauseView, double?>("Distance");

        public Guid ObjectKindId
        {
            get
            {
                return GetValue(ObjectKindIdProperty);
            }
            set
            {
                SetValue(ObjectKindIdProperty, value);
            }
        }

        public string Cause
        {
            get
            {
                return GetValue(CauseProperty);
            }
            set
            {
                SetValue(CauseProperty, value);
            }
        }

        public double? Distance
        {
            get
            {
                return GetValue(DistanceProperty);
            }
            set
            {
                SetValue(DistanceProperty, value);
            }
        }
    }

    public class SpeCalculatedModule : UIItemModule<SpeCalculated, SpeCalculatedView>
    {
        /// <summary>
        /// Registered with singleton scope.
        /// </summary>
        internal static readonly ObjectDescription<SpeCalculatedModule> Description = new ObjectDescription<SpeCalculatedModule>(ObjectScope.singleton);

        /// <summary>
        /// Id of the plot or spreading unit whose causes are cached. Both kinds of id share this
        /// field, and Reset sets it to Guid.Empty to force a reload.
        /// </summary>
        private Guid _spreadingTargetId;
        /// <summary>
        /// Cause rows per SPE kind id for the current target; cleared and rebuilt whenever the
        /// target changes.
        /// </summary>
        private readonly Dictionary<Guid, List<SpeCalculatedCause>> _causesBySpeKind;
        private SpeCalculationOrigin _calcOrigin;

        public string SurfaceFormat
        {
            get;
            set;
        }

        public LookupUnit SurfaceUnit
        {
            get;
            set;
        }

        public string DistanceFormat
        {
            get;
            set;
        }

        public LookupUnit DistanceUnit
        {
            get;
            set;
        }

        /// <summary>
        /// The Format methods pass the unit's Conversion and a format string to UnitHelper; the
        /// Symbol variants also pass the unit symbol, the others pass null.
        /// </summary>
        public string FormatDistance(double v)
        {
            return UnitHelper.Format(v, (double)DistanceUnit.Conversion, DistanceFormat, null);
        }

        public string FormatDistanceSymbol(double v)
        {
            return UnitHelper.Format(v, (double)DistanceUnit.Conversion, DistanceFormat, DistanceUnit.Symbol);
        }

        public string FormatSurface(double v)
        {
            return UnitHelper.Format(v, (double)SurfaceUnit.Conversion, SurfaceFormat, null);
        }

        public string FormatSurfaceSymbol(double v)
        {
            return UnitHelper.Format(v, (double)SurfaceUnit.Conversion, SurfaceFormat, SurfaceUnit.Symbol);
        }

        public SpeCalculatedModule()
        {
            _causesBySpeKind = new Dictionary<Guid, List<SpeCalculatedCause>>();
        }

        /// <summary>
        /// Clearing the id and the cache makes the next ResetPlot or ResetSpreadingUnit reload from
        /// the service, even for the same id.
        /// </summary>
        public void Reset()
        {
            _spreadingTargetId = Guid.Empty;
            _causesBySpeKind.Clear();
            CurrentEntity = null;
        }

        public void ResetPlot(Guid plotId, ISPESpreadingSurfaceView surface)
        {
            // A repeated call with the same plot skips the service and rebuilds only the entity,
            // so switching surfaces within one plot reuses the cached causes.
            if (_spreadingTargetId != plotId)
            {
                // Requests the excluded areas of this single plot with RespectThreshold off.
                ExcludedAreaFilter filter = new ExcludedAreaFilter
                {
                    PlotIds = new HashSet<Guid>(plotId.Yield()),
                    RespectThreshold = false
                };
                Data.BusinessResult<List<ExcludedArea>> result;
                result = ServiceModel.ServiceProviderHelper<IInputExcludedAreaService>.Instance.Load(filter);
                // The result is checked before Value is read and before any cached state is
                // replaced.
                CheckBusinessResult(result);
                List<ExcludedArea> excludedAreas = result.Value;
                _spreadingTargetId = plotId;
                // For plots the origin comes from the surface; the spreading-unit path fixes it to
                // ParcelRestriction. It is cached with the causes and reused on calls with the
                // same id.
                _calcOrigin = surface.IsSurfaceCalculated;
                _causesBySpeKind.Clear();
                CacheContentDictionary<Guid, ObjectBusinessKind> objectBusinessKinds = InstanceFor<ObjectBusinessKindDataProvider>(ObjectBusinessKindDataProvider.Description).Content;
                // For each distinct SPE kind, object-kind causes come first, then bad abilities.
                // Causes from all areas of the kind are merged and deduplicated by kind id and
                // distance, so two areas each citing kind K at distance 10 give one row. They are
                // then ordered with ObjectKindIdComparer. Abilities follow, deduplicated and in
                // ascending numeric order.
                foreach (Guid speKindId in excludedAreas.Select(item => item.SPEKindId).Distinct())
                {
                    List<SpeCalculatedCause> causes = new List<SpeCalculatedCause>();
                    causes.AddRange(excludedAreas
                        .Where(item => item.SPEKindId == speKindId)
                        .SelectMany(item => item.Causes)
                        .Select(item => SpeCalculatedHelper.MakeCause(item, objectBusinessKinds))
                        .Distinct(new ExcludedAreaCauseEqualityComparer())
                        .OrderBy(item => item.ObjectKindId, new ObjectKindIdComparer(InstanceFor<ObjectBusinessKindDataProvider>(ObjectBusinessKindDataProvider.Description))));
                    causes.AddRange(excludedAreas
                        .Where(item => item.SPEKindId == speKindId)
                        .SelectMany(item => item.BadAbilities)
                        .Distinct()
                        .OrderBy(item => item, new SpreadingAbilityComparer())
                        .Select(item => SpeCalculatedHelper.MakeCause(item)));
                    // Cannot hit a duplicate key, because the kinds are distinct and the
                    // dictionary was cleared above.
                    _causesBySpeKind.Add(speKindId, causes);
                }
            }
            MakeCurrentEntity(surface);
        }

        public void ResetSpreadingUnit(Guid spreadingUnitId, ISPESpreadingSurfaceView surface)
        {
            // Same caching rule as ResetPlot, keyed on the spreading unit id.
            if (_spreadingTargetId != spreadingUnitId)
            {
                ExcludedSPAreaFilter filter = new ExcludedSPAreaFilter
                {
                    SpreadingUnitIds = spreadingUnitId.Yield().ToList(),
                    RespectThreshold = false
                };
                Data.BusinessResult<List<ExcludedSPArea>> result;
                result = ServiceModel.ServiceProviderHelper<IInputExcludedSPAreaService>.Instance.Load(filter);
                CheckBusinessResult(result);
                List<ExcludedSPArea> excludedAreas = result.Value;
                _spreadingTargetId = spreadingUnitId;
                _calcOrigin = SpeCalculationOrigin.ParcelRestriction;
                _causesBySpeKind.Clear();
                CacheContentDictionary<Guid, ObjectBusinessKind> objectBusinessKinds = InstanceFor<ObjectBusinessKindDataProvider>(ObjectBusinessKindDataProvider.Description).Content;
                foreach (Guid speKindId in excludedAreas.Select(item => item.SPEKindId).Distinct())
                {
                    List<SpeCalculatedCause> causes = new List<SpeCalculatedCause>();
                    causes.AddRange(excludedAreas
                        .Where(item => item.SPEKindId == speKindId)
                        .SelectMany(item => item.ExclusionCauses)
                        .Select(item => SpeCalculatedHelper.MakeCause(item, objectBusinessKinds))
                        .Distinct(new ExcludedAreaCauseEqualityComparer())
                        .OrderBy(item => item.ObjectKindId, new ObjectKindIdComparer(InstanceFor<ObjectBusinessKindDataProvider>(ObjectBusinessKindDataProvider.Description))));
                    // Each spreading-plan area carries at most one optional ability, so areas
                    // without a value add no row.
                    causes.AddRange(excludedAreas
                        .Where(item => item.SPEKindId == speKindId)
                        .Where(item => item.BadAbility.HasValue)
                        .Select(item => item.BadAbility.Value)
                        .Distinct()
                        .OrderBy(item => item, new SpreadingAbilityComparer())
                        .Select(item => SpeCalculatedHelper.MakeCause(item)));
                    _causesBySpeKind.Add(speKindId, causes);
                }
            }
            MakeCurrentEntity(surface);
        }

        private void MakeCurrentEntity(ISPESpreadingSurfaceView surface)
        {
            // A surface whose SPE kind has no excluded areas gets an empty list, so after either
            // Reset call CurrentEntity is always set.
            if (!_causesBySpeKind.TryGetValue(surface.SPEKindId, out List<SpeCalculatedCause> causes))
            {
                causes = new List<SpeCalculatedCause>();
            }
            // Area is ExcludedSurface multiplied by SurfaceUnit.Conversion and cast to double; a
            // surface of 3 with Conversion 2 gives 6. A null SurfaceUnit throws here.
            CurrentEntity = new SpeCalculated
            {
                Causes = causes,
                Area = (double)(surface.ExcludedSurface * SurfaceUnit.Conversion),
                CalcOrigin = _calcOrigin
            };
        }

        /// <summary>
        /// Two rows are equal when both kind id and distance match; Cause text is ignored because
        /// it is derived from the kind. The hash combines the same two fields, so it agrees with
        /// Equals, and a null distance hashes as 0.
        /// </summary>
        private class ExcludedAreaCauseEqualityComparer : IEqualityComparer<SpeCalculatedCause>
        {
            public bool Equals(SpeCalculatedCause x, SpeCalculatedCause y)
            {
                return x.ObjectKindId == y.ObjectKindId && x.Distance == y.Distance;
            }

            public int GetHashCode(SpeCalculatedCause obj)
            {
                return obj.Distance.GetHashCode() * 29 + obj.ObjectKindId.GetHashCode();
            }
        }
    }
}
