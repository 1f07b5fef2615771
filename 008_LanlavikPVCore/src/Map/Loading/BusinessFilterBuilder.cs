/*
 * Builds the query filter object for a sheet's business kind. Callers set SheetId and
 * RightLinkLevel, and optionally DefaultFilter, then call Execute and read Result. Each private
 * builder creates one kind-specific filter carrying a clone of the default settings, so no two
 * results share that object. A few builders also add the sheet id, the rights level or plot
 * settings loaded from the settings service. Result is null for kinds that have no filter and for
 * ExclusionZone sheets from Geobases. None and any unlisted kind throw NotSupportedException.
 */
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.BusinessFilter;
using Lanlavik.PV.Common.Map;
using Lanlavik.PV.Common.Right;
using Lanlavik.PV.Common.Settings;
using Lanlavik.PV.Core.Settings;
using Lanlavik.ServiceModel;
using System;

namespace Lanlavik.PV.Core.Map.Loading
{
    internal class BusinessFilterBuilder
    {
        /// <summary>
        /// Backing field for DefaultFilter. Null means the next get reads
        /// PVContextManager.DefaultFilterSettings.
        /// </summary>
        private DefaultFilterSettings? _defaultFilterSettings;
        public DefaultFilterSettings DefaultFilter
        {
            get
            {
                // Loaded on the first get and reused afterwards. Assigning null through the setter
                // makes the next get reload from the context.
                if (_defaultFilterSettings == null)
                {
                    _defaultFilterSettings = PVContextManager.DefaultFilterSettings;
                }
                return _defaultFilterSettings;
            }
            set
            {
                _defaultFilterSettings = value;
            }
        }

        /// <summary>
        /// Read only by the secondary object and exclusion cause filters. Other kinds ignore it.
        /// </summary>
        public Guid SheetId { get; set; }

        /// <summary>
        /// Read only by the secondary object filter.
        /// </summary>
        public RightLinkLevel RightLinkLevel { get; set; }

        /// <summary>
        /// Null until Execute runs, and after Execute for kinds without a filter.
        /// </summary>
        public FilterBase? Result { get; private set; }

        private void GetPlotFilter()
        {
            // Cloning means changes made to one built filter never reach DefaultFilter or earlier
            // results.
            Common.Parcels.Plot.PlotFilter plotFilter = new()
            {
                DefaultFilterSettings = DefaultFilter.Clone()
            };
            // Plot filter settings come from the settings service at profile level on every call.
            // The business result from the load is discarded.
            plotFilter.PlotFilterSettings = ServiceProviderHelper<ISettingsService>.Instance.LoadPlotFilter(PVContextLevel.Profile, out _);
            Result = plotFilter;
        }

        private void GetIsletFilter()
        {
            Common.Parcels.Islet.IsletFilter isletFilter = new()
            {
                DefaultFilterSettings = DefaultFilter.Clone()
            };
            Result = isletFilter;
        }

        private void GetCadastralPlotFilter()
        {
            Common.Parcels.CadastralPlot.CadastralPlotFilter filter = new()
            {
                DefaultFilterSettings = DefaultFilter.Clone()
            };
            Result = filter;
        }

        private void GetGuidanceFilter()
        {
            Common.Guidance.GuidanceFilter filter = new()
            {
                DefaultFilterSettings = DefaultFilter.Clone()
            };
            Result = filter;
        }

        private void GetReferenceLineFilter()
        {
            Common.Guidance.ReferenceLineFilter filter = new()
            {
                DefaultFilterSettings = DefaultFilter.Clone()
            };
            Result = filter;
        }

        private void GetReferencePointFilter()
        {
            Common.Guidance.ReferencePointFilter filter = new()
            {
                DefaultFilterSettings = DefaultFilter.Clone()
            };
            Result = filter;
        }

        private void GetSoilAnalysisFilter()
        {
            Common.Analysis.SoilAnalysis.SoilAnalysisFilter filter = new()
            {
                DefaultFilterSettings = DefaultFilter.Clone()
            };
            Result = filter;
        }

        private void GetSecondaryObjectFilter()
        {
            // Unlike most builders, this one also copies the builder's SheetId and RightLinkLevel,
            // so both must be set before Execute.
            Common.Map.Secondary.SecondaryObjectFilter filter = new()
            {
                DefaultFilterSettings = DefaultFilter.Clone(),
                SheetId = SheetId,
                SheetRightLinkLevel = RightLinkLevel
            };
            Result = filter;
        }

        private void GetExclusionCauseFilter()
        {
            // Carries the sheet id but, unlike the secondary filter, no rights level.
            Common.Map.Spreading.ExclusionCauseFilter filter = new()
            {
                DefaultFilterSettings = DefaultFilter.Clone(),
                SheetId = SheetId
            };
            Result = filter;
        }

        private void GetExcludedAreaFilter()
        {
            Common.Map.Spreading.ExcludedAreaFilter filter = new()
            {
                DefaultFilterSettings = DefaultFilter.Clone()
            };
            Result = filter;
        }

        private void GetExclusionZoneFilter()
        {
            Common.Map.Spreading.ExclusionZoneFilter filter = new()
            {
                DefaultFilterSettings = DefaultFilter.Clone()
            };
            Result = filter;
        }

        private void GetSIEFilter()
        {
            Common.Map.SIE.SIEFilter filter = new()
            {
                DefaultFilterSettings = DefaultFilter.Clone()
            };
            Result = filter;
        }

        private void GetSnaFilter()
        {
            Common.Map.SNA.SnaFilter filter = new()
            {
                DefaultFilterSettings = DefaultFilter.Clone()
            };
            Result = filter;
        }

        private void GetPlantedGrapeFilter()
        {
            Common.Parcels.Plot.PlantedGrapeFilter plantedGrapeFilter = new()
            {
                DefaultFilterSettings = DefaultFilter.Clone()
            };
            Result = plantedGrapeFilter;
        }

        private void GetSpreadingUnitFilter()
        {
            Common.Map.Spreading.SpreadingUnitFilter filter = new()
            {
                DefaultFilterSettings = DefaultFilter.Clone()
            };
            Result = filter;
        }

        private void GetExcludedSPAreaFilter()
        {
            Common.Map.Spreading.ExcludedSPAreaFilter filter = new()
            {
                DefaultFilterSettings = DefaultFilter.Clone()
            };
            Result = filter;
        }

        private void GetExclusionSPZoneFilter()
        {
            Common.Map.Spreading.ExclusionSPZoneFilter filter = new()
            {
                DefaultFilterSettings = DefaultFilter.Clone()
            };
            Result = filter;
        }

        private void GetExclusionZntZoneFilter()
        {
            Common.Map.Znt.ExclusionZntZoneFilter filter = new()
            {
                DefaultFilterSettings = DefaultFilter.Clone()
            };
            Result = filter;
        }

        private void GetExcludedZntAreaFilter()
        {
            Common.Map.Znt.ExcludedZntAreaFilter filter = new()
            {
                DefaultFilterSettings = DefaultFilter.Clone()
            };
            Result = filter;
        }

        private void GetPrintingZoneFilter()
        {
            Common.Map.PrintingZone.PrintingZoneFilter filter = new()
            {
                DefaultFilterSettings = DefaultFilter.Clone()
            };
            Result = filter;
        }
        private void GetFertiPlotFilter()
        {
            Common.Fertilizing.FertiPlotFilter filter = new()
            {
                DefaultFilterSettings = DefaultFilter.Clone()
            };
            Result = filter;
        }

        /// <summary>
        /// Builds a plain FilterBase with only the default settings. It is used for None2.
        /// </summary>
        private void GetFilterBase()
        {
            FilterBase filter = new()
            {
                DefaultFilterSettings = DefaultFilter.Clone()
            };
            Result = filter;
        }

        /// <summary>
        /// Sets Result according to kind and source format. Each supported branch overwrites
        /// Result, but a thrown NotSupportedException leaves the previous call's Result in place.
        /// </summary>
        public void Execute(SheetBusinessKindKind kind, DataSourceFormat? dataSourceFormat)
        {
            //Exclusion Zones in Geobates are 3dShapes and we don't know how to get them from Geobases
            if (dataSourceFormat == DataSourceFormat.Geobases && kind == SheetBusinessKindKind.ExclusionZone)
            {
                // Cleared explicitly so the caller does not read a filter left over from an
                // earlier Execute.
                Result = null;
                return;
            }

            switch (kind)
            {
                case SheetBusinessKindKind.None:
                    // None has no filter and throws, unlike None2, which gets a plain FilterBase.
                    throw new NotSupportedException();
                case SheetBusinessKindKind.Plot:
                    GetPlotFilter();
                    break;
                case SheetBusinessKindKind.CadastralPlot:
                    GetCadastralPlotFilter();
                    break;
                case SheetBusinessKindKind.Islet:
                // Islet and IsletBlock sheets share the same islet filter.
                case SheetBusinessKindKind.IsletBlock:
                    GetIsletFilter();
                    break;
                case SheetBusinessKindKind.Guidance:
                    GetGuidanceFilter();
                    break;
                case SheetBusinessKindKind.ReferenceLine:
                    GetReferenceLineFilter();
                    break;
                case SheetBusinessKindKind.ReferencePoint:
                    GetReferencePointFilter();
                    break;
                // Structured sheets are queried with the soil analysis filter.
                case SheetBusinessKindKind.Structured:
                    GetSoilAnalysisFilter();
                    break;
                case SheetBusinessKindKind.Secondary:
                // ExclusionZone from any format other than Geobases falls here. With Geobases, the
                // check above returns null first. With another format, the result is a
                // SecondaryObjectFilter carrying SheetId.
                case SheetBusinessKindKind.ExclusionZone:
                case SheetBusinessKindKind.SpreadingSecondary:
                    GetSecondaryObjectFilter();
                    break;
                case SheetBusinessKindKind.ExclusionCause:
                    GetExclusionCauseFilter();
                    break;
                case SheetBusinessKindKind.ExcludedArea:
                    GetExcludedAreaFilter();
                    break;
                // ExclusionZoneArea gets its own ExclusionZoneFilter, separate from the
                // ExclusionZone kind above.
                case SheetBusinessKindKind.ExclusionZoneArea:
                    GetExclusionZoneFilter();
                    break;
                case SheetBusinessKindKind.SIE:
                    GetSIEFilter();
                    break;
                case SheetBusinessKindKind.SNA:
                    GetSnaFilter();
                    break;
                case SheetBusinessKindKind.None2:
                    GetFilterBase();
                    break;
                case SheetBusinessKindKind.PlantedGrape:
                    GetPlantedGrapeFilter();
                    break;
                case SheetBusinessKindKind.Spreading:
                    GetSpreadingUnitFilter();
                    break;
                case SheetBusinessKindKind.SpreadingExcludedArea:
                    GetExcludedSPAreaFilter();
                    break;
                case SheetBusinessKindKind.SpreadingExclusionZone:
                    GetExclusionSPZoneFilter();
                    break;
                case SheetBusinessKindKind.PrintingZone:
                    GetPrintingZoneFilter();
                    break;
                case SheetBusinessKindKind.ZntExclusionZone:
                    GetExclusionZntZoneFilter();
                    break;
                case SheetBusinessKindKind.ZntExcludedArea:
                    GetExcludedZntAreaFilter();
                    break;
                case SheetBusinessKindKind.FertiPlot:
                    GetFertiPlotFilter();
                    break;
                // These kinds are known but have no filter, so Result becomes null rather than
                // throwing.
                case SheetBusinessKindKind.GrapeVarietyMeshZone:
                case SheetBusinessKindKind.PhenologyEvolutionType:
                case SheetBusinessKindKind.PlantingPattern:
                case SheetBusinessKindKind.PlotPlanting:
                case SheetBusinessKindKind.PlotPlantingPattern:
                case SheetBusinessKindKind.PlotRoot:
                case SheetBusinessKindKind.PoleModel:
                case SheetBusinessKindKind.RowEdge:
                case SheetBusinessKindKind.SoilAnalysisDescriptionGraphicData:
                case SheetBusinessKindKind.VineyardSpot:
                case SheetBusinessKindKind.VineRow:
                case SheetBusinessKindKind.TrellisSystem:
                    Result = null;
                    break;
                default:
                    // Any kind not listed above throws, so a newly added kind must be mapped here
                    // before Execute accepts it.
                    throw new NotSupportedException();
            }
        }
    }
}
