/*
 * Chooses the map object loader for a sheet business kind. A single switch maps each kind to a
 * loader class and builds a new instance on every call, with several kinds sharing one class. Each
 * loader class in this folder overrides Load and SyncLoad. The kind Undefined, and any kind not
 * listed, raise an exception instead of returning a loader.
 */
using System;


using Lanlavik.Data;

using Lanlavik.PV.Common;
using Lanlavik.PV.Common.Map;
using Lanlavik.PV.Common.Map.Loading;

using Lanlavik.PV.Core.Map;


namespace Lanlavik.PV.Core.Map.Loading
{
    internal static class MapObjectsDalLoaderFactory
    {
        /// <summary>
        /// A new loader is built on every call and nothing is cached here, so two calls with the
        /// same kind give two separate objects whose Parameters, Result and Conn are set
        /// independently.
        /// </summary>
        internal static MapObjectsDalLoader CreateMapObjectsDalLoader(SheetBusinessKindKind sheetBusinessKindKind)
        {
            switch (sheetBusinessKindKind)
            {
                case SheetBusinessKindKind.CadastralPlots:
                    return new CadastralPlotsMapObjectsDalLoader();

                case SheetBusinessKindKind.Plot:
                    return new PlotMapObjectsDalLoader();

                // Islet and VirtualIslet share one loader class, and the loader is built without
                // arguments. The kind is therefore not passed to it, and the loader cannot tell
                // these two kinds apart from this call.
                case SheetBusinessKindKind.Islet:
                case SheetBusinessKindKind.VirtualIslet:
                    return new IsletMapObjectsDalLoader();

                // These three kinds reach a loader that casts Parameters.Filter to
                // SecondaryObjectFilter. A request for any of them must carry that filter type, or
                // the cast throws InvalidCastException.
                case SheetBusinessKindKind.SecondaryObject:
                case SheetBusinessKindKind.ExclusionCenter:
                case SheetBusinessKindKind.SPCylinder:
                    return new SecondaryObjectMapObjectsDalLoader();

                case SheetBusinessKindKind.GuidancePlot:
                    return new GuidancePlotMapObjectsDalLoader();

                case SheetBusinessKindKind.ReferenceLine:
                    return new ReferenceLineMapObjectsDalLoader();

                case SheetBusinessKindKind.ReferencePoint:
                    return new ReferencePointMapObjectsDalLoader();

                case SheetBusinessKindKind.SoilAnalysis:
                    return new SoilAnalysisMapObjectsDalLoader();

                case SheetBusinessKindKind.ExclusionCause:
                    return new ExclusionCauseMapObjectsDalLoader();

                case SheetBusinessKindKind.ExclusionZone:
                    return new ExclusionZoneMapObjectsDalLoader();

                case SheetBusinessKindKind.ExcludedArea:
                    return new ExcludedAreaMapObjectsDalLoader();

                case SheetBusinessKindKind.Sie:
                    return new SIEMapObjectsDalLoader();

                case SheetBusinessKindKind.Sna:
                    return new SnaMapObjectsDalLoader();
                case SheetBusinessKindKind.ZDH:
                    return new ZDHMapObjectsDalLoader();

                case SheetBusinessKindKind.PlantedGrape:
                    return new PlantedGrapeMapObjectsDalLoader();
                case SheetBusinessKindKind.SpreadingUnit:
                    return new SpreadingUnitMapObjectsDalLoader();
                case SheetBusinessKindKind.ExcludedSPArea:
                    return new ExcludedSPAreaMapObjectsDalLoader();
                case SheetBusinessKindKind.ExclusionSPZone:
                    return new ExclusionSPZoneMapObjectsDalLoader();
                case SheetBusinessKindKind.ExclusionZNTZone:
                    return new ExclusionZntZoneMapObjectsDalLoader();
                case SheetBusinessKindKind.ExcludedZNTArea:
                    return new ExcludedZntAreaMapObjectsDalLoader();
                case SheetBusinessKindKind.PrintingZone:
                    return new PrintingZoneMapObjectsDalLoader();
                case SheetBusinessKindKind.FertiPlot:
                    return new FertiPlotMapObjectsDalLoader();
                //Les tactiles virtuelles sont chargées comme des tactiles virtuelles.
                //Elles comportent des fonds de plannification, fonds préconisation, ...
                case SheetBusinessKindKind.PlannificationVirtualSheet:
                case SheetBusinessKindKind.PrescriptionVirtualSheet:
                case SheetBusinessKindKind.AchievementVirtualSheet:
                case SheetBusinessKindKind.BillingVirtualSheet:
                    // The virtual-sheet loader reads PV.MapObject directly, filtered by sheet and
                    // zone. It never casts the filter, so the four planning, prescription,
                    // achievement and billing kinds need no kind-specific filter.
                    return new VirtualSheetMapObjectsDalLoader();

                // Undefined raises NotSupportedException, which a caller can catch separately from
                // the NotImplementedException raised by the default branch.
                case SheetBusinessKindKind.Undefined:
                    throw new NotSupportedException();

                // Any enum value that is not listed above ends here, including a value added to
                // SheetBusinessKindKind but not yet added to this switch, or an integer cast to
                // the enum that matches no member.
                default:
                    throw new NotImplementedException();
            }
        }
    }
}
