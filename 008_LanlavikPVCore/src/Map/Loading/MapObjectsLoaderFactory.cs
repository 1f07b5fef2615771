/*
 * Chooses, for a map category sheet, the loader that fetches its map objects, and gives vector
 * loaders a comparer that sets the order of the loaded objects. Raster kinds get a loader whose
 * Sort does nothing. Vector kinds get a loader with one of three private comparers, or with none.
 * Each comparer looks up an object's ObjectKind through its ObjectBusinessKindId in the dictionary
 * passed to the factory, maps that kind to a rank and falls back to the object Id. The dictionary
 * must therefore hold each business kind id that a comparer has to look up.
 */
using Lanlavik.PV.Common.Map.Config;
using Lanlavik.PV.Common.Map.Loading;
using System;
using System.Collections.Generic;

namespace Lanlavik.PV.Core.Map.Loading
{
    /// <summary>
    /// Holds no state: each call builds a new loader and, where needed, a new comparer that keeps a
    /// reference to the caller's dictionary and reads it when sorting.
    /// </summary>
    public static class MapObjectsLoaderFactory
    {
        /// <summary>
        /// Sorts plot-like objects by the rank of their ObjectKind in ascending order, then by Id.
        /// Plot comes first and Protection last. Example: Plot (0) against Prebuilding (1) gives
        /// Sign(0 - 1) = -1, so the Plot object comes first.
        /// </summary>
        private class PlotMapObjectComparer : IComparer<Lanlavik.PV.Common.Map.PVMapObject>
        {
            /// <summary>
            /// Business kinds by id, read only during comparisons and never changed here.
            /// </summary>
            private readonly IReadOnlyDictionary<Guid, Lanlavik.PV.Common.Map.Config.Sheet.ObjectBusinessKind> _obks;

            public PlotMapObjectComparer(IReadOnlyDictionary<Guid, Lanlavik.PV.Common.Map.Config.Sheet.ObjectBusinessKind> obks)
            {
                _obks = obks;
            }

            /// <summary>
            /// Equal business kind ids skip the lookup and go straight to the Id tie-break.
            /// Different ids that resolve to the same ObjectKind also give r = 0 and reach it.
            /// </summary>
            public int Compare(Lanlavik.PV.Common.Map.PVMapObject x, Lanlavik.PV.Common.Map.PVMapObject y)
            {
                int r = 0;

                // The dictionary indexer throws KeyNotFoundException for an id it does not hold,
                // so every compared business kind id must be present.
                if (x.ObjectBusinessKindId != y.ObjectBusinessKindId)
                    r = Compare(_obks[x.ObjectBusinessKindId].ObjectKind, _obks[y.ObjectBusinessKindId].ObjectKind);

                if (r != 0)
                    return r;

                // The Guid comparison gives objects of equal rank a fixed order, so the same input
                // always sorts the same way.
                return Comparer<Guid>.Default.Compare(x.Id, y.Id);
            }

            private static int Compare(Lanlavik.PV.Common.Map.ObjectKind x, Lanlavik.PV.Common.Map.ObjectKind y)
            {
                // Ranks lie between 0 and 4, so the subtraction cannot overflow, and Sign reduces
                // it to -1, 0 or 1.
                return Math.Sign(Order(x) - Order(y));
            }

            /// <summary>
            /// A higher rank sorts later. A kind not listed throws NotSupportedException, which
            /// ends the whole sort.
            /// </summary>
            private static int Order(Lanlavik.PV.Common.Map.ObjectKind k)
            {
                switch (k)
                {
                    case Lanlavik.PV.Common.Map.ObjectKind.Protection:
                        return 4;

                    case Lanlavik.PV.Common.Map.ObjectKind.Exclusion:
                        return 3;

                    case Lanlavik.PV.Common.Map.ObjectKind.Prebuildplot:

                        return 2;
                    case Lanlavik.PV.Common.Map.ObjectKind.Prebuilding:

                        return 1;
                    case Lanlavik.PV.Common.Map.ObjectKind.Plot:

                        return 0;
                    default:
                        throw new NotSupportedException();
                }
            }
        }

        /// <summary>
        /// Uses the same scheme as the plot comparer over islet kinds: Islet (0), then Borders (1),
        /// then PostBuildIslet (2), then Id. Example: Borders against Islet gives Sign(1 - 0) = 1,
        /// so the Islet object comes first.
        /// </summary>
        private class IsletMapObjectComparer : IComparer<Lanlavik.PV.Common.Map.PVMapObject>
        {
            private readonly IReadOnlyDictionary<Guid, Lanlavik.PV.Common.Map.Config.Sheet.ObjectBusinessKind> _obks;

            public IsletMapObjectComparer(IReadOnlyDictionary<Guid, Lanlavik.PV.Common.Map.Config.Sheet.ObjectBusinessKind> obks)
            {
                _obks = obks;
            }

            public int Compare(Lanlavik.PV.Common.Map.PVMapObject x, Lanlavik.PV.Common.Map.PVMapObject y)
            {
                int r = 0;

                if (x.ObjectBusinessKindId != y.ObjectBusinessKindId)
                    r = Compare(_obks[x.ObjectBusinessKindId].ObjectKind, _obks[y.ObjectBusinessKindId].ObjectKind);

                if (r != 0)
                    return r;

                return Comparer<Guid>.Default.Compare(x.Id, y.Id);
            }

            private static int Compare(Lanlavik.PV.Common.Map.ObjectKind x, Lanlavik.PV.Common.Map.ObjectKind y)
            {
                return Math.Sign(Order(x) - Order(y));
            }

            /// <summary>
            /// Any other kind, including the plot kinds, throws NotSupportedException.
            /// </summary>
            private static int Order(Lanlavik.PV.Common.Map.ObjectKind k)
            {
                switch (k)
                {
                    case Lanlavik.PV.Common.Map.ObjectKind.PostBuildIslet:
                        return 2;
                    case Lanlavik.PV.Common.Map.ObjectKind.Borders:
                        return 1;
                    case Lanlavik.PV.Common.Map.ObjectKind.Islet:
                        return 0;
                    default:
                        throw new NotSupportedException();
                }
            }
        }
        /// <summary>
        /// Sorts by area from largest to smallest first. Kind rank and then Id only decide between
        /// objects whose rounded areas are equal.
        /// </summary>
        private class ExclusionMapObjectsComparer : IComparer<Lanlavik.PV.Common.Map.PVMapObject>
        {
            private readonly IReadOnlyDictionary<Guid, Lanlavik.PV.Common.Map.Config.Sheet.ObjectBusinessKind> _obks;

            public ExclusionMapObjectsComparer(IReadOnlyDictionary<Guid, Lanlavik.PV.Common.Map.Config.Sheet.ObjectBusinessKind> obks)
            {
                _obks = obks;
            }

            public int Compare(Lanlavik.PV.Common.Map.PVMapObject x, Lanlavik.PV.Common.Map.PVMapObject y)
            {
                // Rounding the difference to six decimals treats areas closer than about 5e-7 as
                // equal. Example: areas 12.5 and 10.0 give a = 2.5, so the method returns -1 and
                // the 12.5 object is placed first.
                var a = Math.Round(x.Area - y.Area, 6);

                if (a != 0)
                    return -Math.Sign(a);

                // The rank result is returned as it is. Two different business kind ids with the
                // same rank therefore give 0, without the Id tie-break used by the other
                // comparers.
                if (x.ObjectBusinessKindId != y.ObjectBusinessKindId)
                    return Compare(_obks[x.ObjectBusinessKindId].ObjectKind, _obks[y.ObjectBusinessKindId].ObjectKind);

                return Comparer<Guid>.Default.Compare(x.Id, y.Id);
            }

            private static int Compare(Lanlavik.PV.Common.Map.ObjectKind x, Lanlavik.PV.Common.Map.ObjectKind y)
            {
                return Math.Sign(Order(x) - Order(y));
            }

            /// <summary>
            /// The numbering starts again at 0 several times: OuterBorings, WaterOuterIslet, Cours,
            /// BoredByAnt and ActivityUnderExploitation all rank 0. Ranks therefore only order
            /// kinds that share a numbering, and kinds from different runs with the same number
            /// compare as equal.
            /// </summary>
            private static int Order(Lanlavik.PV.Common.Map.ObjectKind k)
            {
                switch (k)
                {
                    case Lanlavik.PV.Common.Map.ObjectKind.OuterBorings:
                        return 0;
                    case Lanlavik.PV.Common.Map.ObjectKind.InnerBorings:
                        return 1;
                    case Lanlavik.PV.Common.Map.ObjectKind.YoungTrees:
                        return 2;

                    case Lanlavik.PV.Common.Map.ObjectKind.WaterOuterIslet:

                        return 0;
                    case Lanlavik.PV.Common.Map.ObjectKind.WaterInnerIslet:

                        return 1;
                    case Lanlavik.PV.Common.Map.ObjectKind.WaterPlots:
                        return 2;

                    case Lanlavik.PV.Common.Map.ObjectKind.Cours:
                        return 0;
                    case Lanlavik.PV.Common.Map.ObjectKind.Chemins:
                        return 1;
                    case Lanlavik.PV.Common.Map.ObjectKind.BoisementsCulture:
                        return 2;

                    case Lanlavik.PV.Common.Map.ObjectKind.BoredByAnt:
                        return 0;
                    case Lanlavik.PV.Common.Map.ObjectKind.ComAreas:
                        return 1;
                    case Lanlavik.PV.Common.Map.ObjectKind.Constructibles:
                        return 2;
                    case Lanlavik.PV.Common.Map.ObjectKind.Dons:
                        return 3;
                    case Lanlavik.PV.Common.Map.ObjectKind.InterOrchard:
                        return 4;
                    case Lanlavik.PV.Common.Map.ObjectKind.OldTrees:
                        return 5;
                    case Lanlavik.PV.Common.Map.ObjectKind.OuterDilatation:
                        return 6;
                    case Lanlavik.PV.Common.Map.ObjectKind.UnsuitableNatureOfCulture:

                        return 7;
                    case Lanlavik.PV.Common.Map.ObjectKind.ActivityUnderExploitation:
                        return 0;
                    case Lanlavik.PV.Common.Map.ObjectKind.BirdsNest:
                        return 1;
                    case Lanlavik.PV.Common.Map.ObjectKind.Crops:
                        return 2;
                    case Lanlavik.PV.Common.Map.ObjectKind.EscapeAreas:
                        return 3;
                    case Lanlavik.PV.Common.Map.ObjectKind.FitSpaceParking:
                        return 4;
                    case Lanlavik.PV.Common.Map.ObjectKind.Meadows:
                        return 5;
                    case Lanlavik.PV.Common.Map.ObjectKind.PerriodicalWetMeadow:
                        return 6;
                    case Lanlavik.PV.Common.Map.ObjectKind.SeasonalWetMeadow:

                        return 7;
                    default:
                        throw new NotSupportedException();
                }
            }
        }

        /// <summary>
        /// Dispatches on SheetBusinessKindKind alone. The dictionary is only handed to comparers,
        /// so raster sheets and comparer-less vector sheets ignore it.
        /// </summary>
        public static MapObjectsLoader CreateMapObjectsLoader(MapCategorySheet sheet, IReadOnlyDictionary<Guid, Lanlavik.PV.Common.Map.Config.Sheet.ObjectBusinessKind> objectBusinessKinds)
        {
            switch (sheet.SheetBusinessKindKind)
            {
                // Raster sheet
                case Lanlavik.PV.Common.Map.SheetBusinessKindKind.SoilMapSheet:
                case Lanlavik.PV.Common.Map.SheetBusinessKindKind.AerialImage:
                case Lanlavik.PV.Common.Map.SheetBusinessKindKind.Cadastre:
                case Lanlavik.PV.Common.Map.SheetBusinessKindKind.Color:
                case Lanlavik.PV.Common.Map.SheetBusinessKindKind.ForestAreas:
                    // Raster sheet
                    return new RasterSheetMapObjectsLoader(sheet);
                // Vector sheet using a plot comparer
                case Lanlavik.PV.Common.Map.SheetBusinessKindKind.PreBuildUnitSheet:
                case Lanlavik.PV.Common.Map.SheetBusinessKindKind.ReferedPostBuildUnitSheet:
                    return new VectorSheetMapObjectsLoader(sheet, new PlotMapObjectComparer(objectBusinessKinds));
                // Vector sheet using a islet comparer
                case Lanlavik.PV.Common.Map.SheetBusinessKindKind.IsletSheet:
                case Lanlavik.PV.Common.Map.SheetBusinessKindKind.PostBuildIsletSheet:
                    return new VectorSheetMapObjectsLoader(sheet, new IsletMapObjectComparer(objectBusinessKinds));
                // Vector sheet unused comparer
                case Lanlavik.PV.Common.Map.SheetBusinessKindKind.PreBuildSheet:
                case Lanlavik.PV.Common.Map.SheetBusinessKindKind.DevelopableSheet:
                case Lanlavik.PV.Common.Map.SheetBusinessKindKind.PostBuildSheet:
                case Lanlavik.PV.Common.Map.SheetBusinessKindKind.DevelopablePreBuildSheet:
                case Lanlavik.PV.Common.Map.SheetBusinessKindKind.EngineeringUnitSheet:
                case Lanlavik.PV.Common.Map.SheetBusinessKindKind.MS2EEngineeringUnitSheet_PreBuildSheet:
                case Lanlavik.PV.Common.Map.SheetBusinessKindKind.MS2EEngineeringUnitSheet_PostBuildSheet:
                case Lanlavik.PV.Common.Map.SheetBusinessKindKind.PlotThatCanBeBuilt:
                case Lanlavik.PV.Common.Map.SheetBusinessKindKind.NouvelleRoute:
                case Lanlavik.PV.Common.Map.SheetBusinessKindKind.AGI_RatioExBlock__NPA:
                case Lanlavik.PV.Common.Map.SheetBusinessKindKind.AGI_RatioExBlock__GLOBAL:
                case Lanlavik.PV.Common.Map.SheetBusinessKindKind.AGI_RatioExPlot__NPA:
                case Lanlavik.PV.Common.Map.SheetBusinessKindKind.AGI_RatioExPlot__GLOBAL:
                case Lanlavik.PV.Common.Map.SheetBusinessKindKind.SubdivisionPlan:
                case Lanlavik.PV.Common.Map.SheetBusinessKindKind.Zaeac:
                case Lanlavik.PV.Common.Map.SheetBusinessKindKind.HabitatsNaturels:
                case Lanlavik.PV.Common.Map.SheetBusinessKindKind.ModularSimulations:
                case Lanlavik.PV.Common.Map.SheetBusinessKindKind.PostBuildUnitSheet:
                    // With a null comparer the vector loader's Sort returns without reordering, so
                    // objects stay in the order the stream delivered them.
                    return new VectorSheetMapObjectsLoader(sheet, null);
                // Vector sheet using a exclusion comparer
                case Lanlavik.PV.Common.Map.SheetBusinessKindKind.ExclusionSheet:
                case Lanlavik.PV.Common.Map.SheetBusinessKindKind.ExclusionMobileSheet:
                case Lanlavik.PV.Common.Map.SheetBusinessKindKind.ExclusionMS2ESheet:
                case Lanlavik.PV.Common.Map.SheetBusinessKindKind.HabitatsNaturels2023:
                case Lanlavik.PV.Common.Map.SheetBusinessKindKind.ModularSimulations2023:
                case Lanlavik.PV.Common.Map.SheetBusinessKindKind.Zaeac2023:
                    return new VectorSheetMapObjectsLoader(sheet, new ExclusionMapObjectsComparer(objectBusinessKinds));
                // Exception
                case Lanlavik.PV.Common.Map.SheetBusinessKindKind.Undefined:
                    // Undefined is rejected as unsupported. Any value not listed falls to default
                    // and throws NotImplementedException, so a kind needs a case here before its
                    // sheets can load.
                    throw new NotSupportedException();
                default:
                    throw new NotImplementedException();
            }
        }
    }
}
