/*
 * Checks, for each action, whether each plot's worked surface fits in the area that its aquatic
 * and resident ZNT strips leave free, and records any excess as a diagnosis error. For each action
 * that has phyto uses, GetActionZNTs loads plot surface rows from a stored procedure into shared
 * fields. GraphCompute then hands one PlotZt per plot to Computer in two passes, first without and
 * then with SNA subtraction, and CheckAndAlert compares the results with the loaded surfaces. A
 * plot whose Zt is -1 goes to the non-graphic check, which is built from spreading surfaces, and
 * any other plot goes to the graphic check. Errors go into three lists taken from ErrorItems, so
 * ErrorItems, PlotUnit and UnitSettings must be set before computing. The static Add*WarningInBr
 * methods later turn those lists into BusinessResult entries.
 */
using Lanlavik.Data;
using Lanlavik.IC.Common.Linq;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.DalTools;
using Lanlavik.PV.Common.List.Unit;
using Lanlavik.PV.Common.Parcels;
using Lanlavik.PV.Common.Settings;
using Lanlavik.PV.Engine.Diagnosis.Phyto.ZtComputing;
using Lanlavik.PV.Engine.Diagnosis.ZntDiagnosis;
using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.Linq;

namespace Lanlavik.PV.Engine.Diagnosis.Phyto
{
    // The type, not the namespace Lanlavik.PV.Engine.Diagnosis that the name finds first from here.
    using Diagnosis = Lanlavik.PV.Engine.Entities.Diagnosis;

    /// <summary>
    /// Keeps the current action's rows and results in instance fields, which GetActionZNTs resets
    /// for each action, so calls on one instance have to run one at a time.
    /// </summary>
    public class ZntDiagnosisService
    {
        #region class
        /// <summary>
        /// Per-plot pair of rows, chosen in GetActionZNTs by MaxBy on the aquatic ZNT distance and
        /// separately on the resident ZNT distance, so the two properties can hold different rows
        /// of the same plot.
        /// </summary>
        private class PlotZnts
        {
            public Guid PlotId { get; set; }
            public ZntPlotSurfaces ZntPlotSurfacesAqua { get; set; }
            public ZntPlotSurfaces ZntPlotSurfacesResident { get; set; }
        }

        /// <summary>
        /// Decides whether a failed check is recorded as an action error (in the map or non-map
        /// list) or as a plot error.
        /// </summary>
        private enum ActionOrPlot
        {
            Action, Plot
        }
        #endregion class

        #region Field
        /// <summary>
        /// One entry per plot of the current action, built from _plotSurfacesCollection at the end
        /// of GetActionZNTs.
        /// </summary>
        private List<PlotZnts> _plotZnts;
        /// <summary>
        /// Results of both GraphCompute passes for the current action; a Zt of -1 sends a plot to
        /// the non-graphic check.
        /// </summary>
        private List<PlotZt> _plotZts;
        /// <summary>
        /// Kept stored-procedure rows for the current action, at most one per ZntPhytoUseId and
        /// plot pair; supply names, DVP and ZNT names are read from it.
        /// </summary>
        private ZntPlotSurfacesCollection _plotSurfacesCollection;
        /// <summary>
        /// Action currently being diagnosed; set by GetActionZNTs and written into every error.
        /// </summary>
        private Guid _actionId;
        /// <summary>
        /// Fetched from ErrorItems by context key in InitErrorCollections and null until then, so
        /// the Add* helpers need that call first.
        /// </summary>
        private List<DiagnosisErrorTarget> _errorPlots;
        private List<DiagnosisErrorTarget> _errorActionsMap;
        private List<DiagnosisErrorTarget> _errorActionsNonMap;
        #endregion Field

        #region Accessor
        /// <summary>
        /// Used for the stored procedure in GetActionZNTs and passed on to Computer.
        /// </summary>
        public ConnectBase Connect { get; private set; }
        /// <summary>
        /// When it holds an SPIPBU entry, converted surfaces are rounded to that entry's
        /// DecimalNumber.
        /// </summary>
        public UnitSettings UnitSettings { get; set; }
        /// <summary>
        /// Its Conversion divides every surface, and its Symbol is stored on action errors; when it
        /// is null, surfaces are left unconverted.
        /// </summary>
        public Unit PlotUnit { get; set; }
        /// <summary>
        /// Diagnostic from BDD and errors ids
        /// </summary>
        public List<Tuple<Diagnosis, List<DiagnosisErrorTarget>>> ErrorItems { get; set; }
        #endregion Accessor

        #region Contructor
        /// <summary>
        /// Starts with empty working collections; the error lists get their values only when a
        /// compute method calls InitErrorCollections.
        /// </summary>
        public ZntDiagnosisService(ConnectBase connect)
        {
            Connect = connect;
            _plotZnts = new List<PlotZnts>();
            _plotZts = new List<PlotZt>();
            _plotSurfacesCollection = new ZntPlotSurfacesCollection();
        }
        #endregion Contructor;

        /// <summary>
        /// Runs again on every compute call, taking Item2 of the tuple that GetErrors returns for
        /// each of the three context keys.
        /// </summary>
        private void InitErrorCollections()
        {
            _errorPlots = DiagnosisErrorTarget.GetErrors(ErrorItems, "PhytoPlotZnt").Item2;
            _errorActionsMap = DiagnosisErrorTarget.GetErrors(ErrorItems, "PhytoActionZntMap").Item2;
            _errorActionsNonMap = DiagnosisErrorTarget.GetErrors(ErrorItems, "PhytoActionZntNonMap").Item2;
        }

        /// <summary>
        /// Main function called per action from proxy
        /// </summary>
        /// <param name="authorizedActionPhytoUseIds"></param>
        public void ActionCompute(Dictionary<Guid, List<Guid>> authorizedActionPhytoUseIds)
        {
            // Keys are action ids and values are the authorized phyto use ids; an action with an
            // empty list is skipped without touching any state.
            InitErrorCollections();
            foreach (Guid actionId in authorizedActionPhytoUseIds.Keys)
            {
                List<Guid> phytoUseIds = authorizedActionPhytoUseIds[actionId];
                if (phytoUseIds.Count == 0)
                {
                    continue;
                }
                // Load, compute, then check in action mode; no reset follows, because the next
                // GetActionZNTs clears the working fields itself.
                GetActionZNTs(actionId, phytoUseIds);
                GraphCompute();
                CheckAndAlert(ActionOrPlot.Action);
            }

            // Runs once, after every action has been checked.
            DiagnosisErrorTarget.RemoveEmptyErrors(ErrorItems);
        }

        /// <summary>
        /// Main function called per plot from proxy
        /// </summary>
        /// <param name="authorizedActionPhytoUseIds"></param>
        public void PlotCompute(Dictionary<Guid, List<Guid>> authorizedActionPhytoUseIds)
        {
            // Same flow as ActionCompute, but errors are recorded per plot and the working state
            // is replaced after each action.
            InitErrorCollections();
            foreach (Guid actionId in authorizedActionPhytoUseIds.Keys)
            {
                List<Guid> phytoUseIds = authorizedActionPhytoUseIds[actionId];
                if (phytoUseIds.Count == 0)
                {
                    continue;
                }

                GetActionZNTs(actionId, phytoUseIds);
                GraphCompute();
                CheckAndAlert(ActionOrPlot.Plot);
                RazPlotCompute();
            }

            DiagnosisErrorTarget.RemoveEmptyErrors(ErrorItems);
        }

        /// <summary>
        /// Empty all variables to not disturb the rest
        /// </summary>
        private void RazPlotCompute()
        {
            // Replaces the collections with new instances instead of clearing them.
            _plotZnts = new List<PlotZnts>();
            _plotZts = new List<PlotZt>();
            _plotSurfacesCollection = new ZntPlotSurfacesCollection();
        }

        private void CheckAndAlert(ActionOrPlot actionOrPlot)
        {
            // The two checks filter _plotZts on opposite Zt conditions, so each PlotZt is handled
            // by exactly one of them.
            CheckAndAlertFromGraphic(actionOrPlot);
            CheckAndAlertFromNotGraphic(actionOrPlot);
        }

        /// <summary>
        /// Control with graphical computation
        /// </summary>
        /// <param name="actionOrPlot"></param>
        private void CheckAndAlertFromGraphic(ActionOrPlot actionOrPlot)
        {
            // Snapshot of the PlotZts that have a computed Zt.
            foreach (PlotZt plotZt in _plotZts.Where(z => z.Zt != -1).ToList())
            {
                PlotZnts plotZnts = _plotZnts.FirstOrDefault(p => p.PlotId == plotZt.PlotId);
                // The Zt goes through the same conversion as the row surfaces so the comparison
                // uses one unit; with a Conversion of 10000, for example, a Zt of 30000 becomes 3.
                decimal graphicZtSurface = Convert.ToDecimal(plotZt.Zt);
                ConvertReferentialSurfacesToUserSurfaces(ref graphicZtSurface, PlotUnit, UnitSettings);
                // A PlotZt with no matching PlotZnts entry is skipped.
                if (plotZnts == null)
                    continue;
                // When both chosen rows' spreading surfaces equal their plot surfaces, neither
                // strip removes any area and the plot is not checked.
                if (plotZnts.ZntPlotSurfacesAqua.PlotSurface - plotZnts.ZntPlotSurfacesAqua.ZntAqua.SpreadingSurface == decimal.Zero &&
                    plotZnts.ZntPlotSurfacesResident.PlotSurface - plotZnts.ZntPlotSurfacesResident.ZntResident.SpreadingSurface == decimal.Zero)
                    continue;

                // Only the aquatic row's worked surface is compared; with a Zt of 3.5 and a worked
                // surface of 4 an error is raised, and a Zt of 4 or more passes.
                if (graphicZtSurface >= plotZnts.ZntPlotSurfacesAqua.WorkedSurface)
                {
                    continue;
                }
                // ZT < Worked Surface -> Error
                List<string> supplyNames = GetSupplyNames(plotZt);
                bool isMultiSupplies = supplyNames.Count > 1;
                int? dvpMax = GetMaxDvp(plotZt);
                // With several supplies, the ZNT names come from all the exceeding rows through
                // GetZnt*KindName; otherwise they come from the chosen rows.
                string zntAquaKindName = isMultiSupplies ? GetZntAquaKindName(plotZt) : plotZnts.ZntPlotSurfacesAqua.ZntAqua.ZntName;
                string zntResidentKindName = isMultiSupplies ? GetZntResidentKindName(plotZt) : plotZnts.ZntPlotSurfacesResident.ZntResident.ZntName;

                // Action mode keeps the Zt surface, names and DVP for the message, while plot mode
                // keeps only the ids and the supply names.
                if (actionOrPlot == ActionOrPlot.Action)
                {
                    AddErrorActionGraphic(_actionId, plotZt.PlotId, supplyNames, graphicZtSurface, zntAquaKindName, zntResidentKindName, dvpMax);
                }

                if (actionOrPlot == ActionOrPlot.Plot)
                {
                    AddErrorPlot(plotZt.PlotId, _actionId, supplyNames);
                }
            }
        }

        /// <summary>
        /// Control with non graphical computation
        /// </summary>
        /// <param name="actionOrPlot"></param>
        private void CheckAndAlertFromNotGraphic(ActionOrPlot actionOrPlot)
        {
            // First throws InvalidOperationException if no PlotZnts matches the PlotZt's plot.
            foreach (PlotZt plotZt in _plotZts.Where(z => z.Zt == -1).ToList())
            {
                PlotZnts plotZnts = _plotZnts.First(p => p.PlotId == plotZt.PlotId);

                // The smaller of the two spreading surfaces, i.e. the area left by the wider
                // strip.
                decimal surfaceMin = plotZnts.ZntPlotSurfacesAqua.ZntAqua.SpreadingSurface < plotZnts.ZntPlotSurfacesResident.ZntResident.SpreadingSurface ?
                       plotZnts.ZntPlotSurfacesAqua.ZntAqua.SpreadingSurface : plotZnts.ZntPlotSurfacesResident.ZntResident.SpreadingSurface;

                // Algebraically equal to surfaceMin; with a plot surface of 10, an aquatic
                // spreading surface of 8 and a resident one of 6, this gives 10 - 4 = 6.
                decimal surfaceMax = plotZnts.ZntPlotSurfacesAqua.PlotSurface - (plotZnts.ZntPlotSurfacesAqua.PlotSurface - surfaceMin);

                // Plot surface minus both strips, each strip being plot surface minus spreading
                // surface; in the same example 10 - 2 - 4 = 4, the area left when the strips do
                // not overlap.
                decimal surfaceMaxAdapted = plotZnts.ZntPlotSurfacesAqua.PlotSurface - (plotZnts.ZntPlotSurfacesAqua.PlotSurface - plotZnts.ZntPlotSurfacesAqua.ZntAqua.SpreadingSurface)
                                          - (plotZnts.ZntPlotSurfacesResident.PlotSurface - plotZnts.ZntPlotSurfacesResident.ZntResident.SpreadingSurface);

                // Strips that together exceed the plot would give a negative limit, so it is held
                // at 0.
                if (surfaceMaxAdapted < 0)
                {
                    surfaceMaxAdapted = 0;
                }

                if (plotZnts.ZntPlotSurfacesAqua.PlotSurface - plotZnts.ZntPlotSurfacesAqua.ZntAqua.SpreadingSurface == decimal.Zero &&
                    plotZnts.ZntPlotSurfacesResident.PlotSurface - plotZnts.ZntPlotSurfacesResident.ZntResident.SpreadingSurface == decimal.Zero)
                    continue;

                // No error
                if (plotZnts.ZntPlotSurfacesAqua.WorkedSurface <= surfaceMaxAdapted)
                    continue;

                // A worked surface above surfaceMaxAdapted but within surfaceMax (between 4 and 6
                // in the example) gives an error without surfaces or supply names; in action mode
                // this is a bare two-id entry.
                if (plotZnts.ZntPlotSurfacesAqua.WorkedSurface <= surfaceMax)
                {
                    // Error zt == null
                    if (actionOrPlot == ActionOrPlot.Action)
                    {
                        AddErrorActionNonGraphic(_actionId, plotZt.PlotId);
                    }

                    if (actionOrPlot == ActionOrPlot.Plot)
                    {
                        AddErrorPlot(plotZt.PlotId, _actionId, new List<string>());
                    }
                    continue;
                }

                // From here the worked surface exceeds even surfaceMax, so the full details are
                // gathered for the message.
                List<string> supplyNames = GetSupplyNames(plotZt);
                bool isMultiSupplies = supplyNames.Count > 1;
                int? dvpMax = GetMaxDvp(plotZt);
                string zntResidentKindName = isMultiSupplies ? GetZntResidentKindName(plotZt) : plotZnts.ZntPlotSurfacesResident.ZntResident.ZntName;
                string zntAquaKindName = isMultiSupplies ? GetZntAquaKindName(plotZt) : plotZnts.ZntPlotSurfacesAqua.ZntAqua.ZntName;

                // Error ZNT resident
                if (plotZnts.ZntPlotSurfacesAqua.ZntAqua.SpreadingSurface == plotZnts.ZntPlotSurfacesAqua.PlotSurface)
                {
                    // An aquatic spreading surface equal to the plot surface means the aquatic
                    // strip removes nothing, so the excess is reported against the resident ZNT,
                    // with its spreading surface as the limit and no DVP.
                    surfaceMax = plotZnts.ZntPlotSurfacesResident.ZntResident.SpreadingSurface;
                    if (actionOrPlot == ActionOrPlot.Action)
                    {
                        AddErrrorActionNonGraphic(_actionId, plotZt.PlotId, supplyNames, surfaceMax, ZntKinKind.ResidentNonMap, zntResidentKindName, null);
                    }

                    if (actionOrPlot == ActionOrPlot.Plot)
                    {
                        AddErrorPlot(plotZt.PlotId, _actionId, supplyNames);
                    }
                    continue;
                }

                // Error ZNT AQUA
                if (plotZnts.ZntPlotSurfacesResident.ZntResident.SpreadingSurface == plotZnts.ZntPlotSurfacesAqua.PlotSurface)
                {
                    // The mirror case: the resident strip removes nothing, so the aquatic
                    // spreading surface is the limit and the DVP is kept.
                    surfaceMax = plotZnts.ZntPlotSurfacesAqua.ZntAqua.SpreadingSurface;
                    if (actionOrPlot == ActionOrPlot.Action)
                    {
                        AddErrrorActionNonGraphic(_actionId, plotZt.PlotId, supplyNames, surfaceMax, ZntKinKind.AquaNonMap, zntAquaKindName, dvpMax);
                    }

                    if (actionOrPlot == ActionOrPlot.Plot)
                    {
                        AddErrorPlot(plotZt.PlotId, _actionId, supplyNames);
                    }
                    continue;
                }

                // Error Znt R + Znt A
                if (actionOrPlot == ActionOrPlot.Action)
                {
                    // Both strips remove area, so the error carries surfaceMaxAdapted as
                    // SurfaceMin together with surfaceMax; the SurfaceMin key is what lets
                    // AddZntNonMapActionsWarningInBr choose this shape.
                    AddErrorActionNonGraphic(_actionId, plotZt.PlotId, supplyNames, surfaceMaxAdapted, surfaceMax, zntAquaKindName, zntResidentKindName, dvpMax);
                }

                if (actionOrPlot == ActionOrPlot.Plot)
                {
                    AddErrorPlot(plotZt.PlotId, _actionId, supplyNames);
                }
            }
        }


        /// <summary>
        /// Add an error for the current plot to be display in the interface
        /// </summary>
        /// <param name="plotId"></param>
        /// <param name="actionId"></param>
        /// <param name="supplyNames"></param>
        private void AddErrorPlot(Guid plotId, Guid actionId, List<string> supplyNames)
        {
            // The plot id comes first and the action id second, the reverse of action errors; the
            // reader passes Ids[0] and Ids[1] on in that order.
            var errorItem = new DiagnosisErrorTarget(plotId, actionId);
            // The list is empty for the bare non-graphic case, which joins to an empty string
            // later.
            errorItem.AddExtraData("SupplyNames", supplyNames);
            _errorPlots.Add(errorItem);
        }

        /// <summary>
        /// Add the different errors found to the business result to be display in the interface
        /// </summary>
        /// <param name="errorItems"></param>
        /// <param name="businessResult"></param>
        public static void AddZntPlotsWarningInBr(List<DiagnosisErrorTarget> errorItems, BusinessResult businessResult)
        {
            // One generator serves every entry, all under the PhytoInterventionPlotZnt context.
            var businessResultGenerator = PhytoDiagnosisBusinessResultGeneratorFactory.Create(DiagnosisContext.PhytoInterventionPlotZnt, businessResult);
            foreach (DiagnosisErrorTarget errorItem in errorItems)
            {
                // Every plot error stores SupplyNames, so GetExtraData always finds the key here.
                var supplyNames = errorItem.GetExtraData<List<string>>("SupplyNames");
                // Joined in the sorted order from GetSupplyNames, for example "A, B".
                var strSupplyName = string.Join(", ", supplyNames);
                businessResultGenerator.CreatePlotDiagnosisZNTBusinessResult(errorItem.Ids[0], errorItem.Ids[1], strSupplyName);
            }
        }

        private void AddErrorActionGraphic(Guid actionId, Guid plotId, List<string> supplyNames, decimal ztSurface, string zntNameAqua, string zntNameResident, int? dvpMax)
        {
            // The action id comes first and the plot id second; the keys set below must match
            // those read in AddZntMapActionsWarningInBr.
            var errorItem = new DiagnosisErrorTarget(actionId, plotId);
            errorItem.AddExtraData("SupplyNames", supplyNames);
            errorItem.AddExtraData("ZtSurface", ztSurface);
            errorItem.AddExtraData("ZntNameAqua", zntNameAqua);
            errorItem.AddExtraData("ZntNameResident", zntNameResident);
            // The symbol is stored with the error so the message can be built later without
            // PlotUnit.
            errorItem.AddExtraData("SurfaceUnitSymbol", PlotUnit.Symbol);
            errorItem.AddExtraData("DvpMax", dvpMax);
            _errorActionsMap.Add(errorItem);
        }

        /// <summary>
        /// Add the different errors found to the business result to be display in the interface
        /// </summary>
        /// <param name="errorItems"></param>
        /// <param name="unitSettings"></param>
        /// <param name="businessResult"></param>
        public static void AddZntMapActionsWarningInBr(List<DiagnosisErrorTarget> errorItems, UnitSettings unitSettings, BusinessResult businessResult)
        {
            var businessResultGenerator = PhytoDiagnosisBusinessResultGeneratorFactory.Create(DiagnosisContext.PhytoInterventionPlotZnt, businessResult);
            foreach (DiagnosisErrorTarget errorItem in errorItems)
            {
                var supplyNames = errorItem.GetExtraData<List<string>>("SupplyNames");
                // Uses the same more-than-one rule as the checks, recomputed from the stored
                // names.
                var isMultiSupplies = supplyNames.Count > 1;
                var strSupplyName = string.Join(", ", supplyNames);

                businessResultGenerator.CreateActionDiagnosisZNTBusinessResult(errorItem.Ids[0], errorItem.Ids[1], strSupplyName, isMultiSupplies
                                                                             , errorItem.GetExtraData<decimal>("ZtSurface")
                                                                             , errorItem.GetExtraData<string>("ZntNameAqua")
                                                                             , errorItem.GetExtraData<string>("ZntNameResident")
                                                                             , errorItem.GetExtraData<string>("SurfaceUnitSymbol")
                                                                             , errorItem.GetExtraData<int?>("DvpMax"), unitSettings);

            }
        }

        /// <summary>
        /// Single-strip error: ZntKind records which strip is meant, and the absence of a
        /// SurfaceMin key sends the reader to the single-kind overload.
        /// </summary>
        private void AddErrrorActionNonGraphic(Guid actionId, Guid plotId, List<string> supplyNames, decimal surfaceMax, ZntKinKind zntKind, string zntName, int? dvpMax)
        {
            var errorItem = new DiagnosisErrorTarget(actionId, plotId);
            errorItem.AddExtraData("SupplyNames", supplyNames);
            errorItem.AddExtraData("SurfaceMax", surfaceMax);
            errorItem.AddExtraData("ZntKind", zntKind);
            errorItem.AddExtraData("ZntName", zntName);
            errorItem.AddExtraData("SurfaceUnitSymbol", PlotUnit.Symbol);
            errorItem.AddExtraData("DvpMax", dvpMax);
            _errorActionsNonMap.Add(errorItem);
        }

        /// <summary>
        /// Two-strip error; surfaceMin receives surfaceMaxAdapted from the caller.
        /// </summary>
        private void AddErrorActionNonGraphic(Guid actionId, Guid plotId, List<string> supplyNames, decimal surfaceMin, decimal surfaceMax, string zntNameAqua, string zntNameResident, int? dvpMax)
        {
            var errorItem = new DiagnosisErrorTarget(actionId, plotId);
            errorItem.AddExtraData("SupplyNames", supplyNames);
            errorItem.AddExtraData("SurfaceMin", surfaceMin);
            errorItem.AddExtraData("SurfaceMax", surfaceMax);
            errorItem.AddExtraData("ZntNameAqua", zntNameAqua);
            errorItem.AddExtraData("ZntNameResident", zntNameResident);
            errorItem.AddExtraData("SurfaceUnitSymbol", PlotUnit.Symbol);
            errorItem.AddExtraData("DvpMax", dvpMax);
            _errorActionsNonMap.Add(errorItem);
        }

        /// <summary>
        /// Entry with no extra data, recognised by the reader through its missing SupplyNames key.
        /// </summary>
        private void AddErrorActionNonGraphic(Guid actionId, Guid plotId)
        {
            var errorItem = new DiagnosisErrorTarget(actionId, plotId);
            _errorActionsNonMap.Add(errorItem);
        }

        /// <summary>
        /// Add the different errors found to the business result to be display in the interface
        /// </summary>
        /// <param name="errorItems"></param>
        /// <param name="unitSettings"></param>
        /// <param name="businessResult"></param>
        public static void AddZntNonMapActionsWarningInBr(List<DiagnosisErrorTarget> errorItems, UnitSettings unitSettings, BusinessResult businessResult)
        {
            var businessResultGenerator = PhytoDiagnosisBusinessResultGeneratorFactory.Create(DiagnosisContext.PhytoInterventionPlotZnt, businessResult);
            foreach (DiagnosisErrorTarget errorItem in errorItems)
            {
                // Only bare entries lack SupplyNames, and they map to the two-id overload.
                if (!errorItem.TryGetExtraData("SupplyNames", out List<string> supplyNames))
                {
                    businessResultGenerator.CreateActionDiagnosisZNTBusinessResult(errorItem.Ids[0], errorItem.Ids[1]);
                    continue;
                }

                var isMultiSupplies = supplyNames.Count > 1;
                var strSupplyName = string.Join(", ", supplyNames);
                var surfaceUnitSymbol = errorItem.GetExtraData<string>("SurfaceUnitSymbol");
                var dvpMax = errorItem.GetExtraData<int?>("DvpMax");
                // Both remaining shapes store SurfaceMax, so it is read before the shapes are told
                // apart.
                var surfaceMax = errorItem.GetExtraData<decimal>("SurfaceMax");

                // A SurfaceMin key marks the two-strip error.
                if (errorItem.TryGetExtraData("SurfaceMin", out decimal surfaceMin))
                {
                    businessResultGenerator.CreateActionDiagnosisZNTBusinessResult(errorItem.Ids[0], errorItem.Ids[1], strSupplyName, isMultiSupplies, surfaceMin, surfaceMax
                                                                                 , errorItem.GetExtraData<string>("ZntNameAqua")
                                                                                 , errorItem.GetExtraData<string>("ZntNameResident")
                                                                                 , surfaceUnitSymbol, dvpMax, unitSettings);
                    continue;
                }
                // Otherwise this is a single-strip error, read with its ZntKind and ZntName.
                businessResultGenerator.CreateActionDiagnosisZNTBusinessResult(errorItem.Ids[0], errorItem.Ids[1], strSupplyName, isMultiSupplies, surfaceMax
                                                                             , errorItem.GetExtraData<ZntKinKind>("ZntKind")
                                                                             , errorItem.GetExtraData<string>("ZntName"), surfaceUnitSymbol, dvpMax, unitSettings);

            }
        }

        /// <summary>
        /// Get the list of positions for this parcel
        /// </summary>
        /// <param name="plotZt"></param>
        private List<string> GetSupplyNames(PlotZt plotZt)
        {
            // Keeps the plot's rows that exceed either spreading surface and sorts them by name,
            // which keeps the joined text in a fixed order.
            return _plotSurfacesCollection.Where(p => p.PlotId == plotZt.PlotId && (p.WorkedSurface > p.ZntAqua.SpreadingSurface || p.WorkedSurface > p.ZntResident.SpreadingSurface))
                                          .OrderBy(p => p.SupplyName).Select(p => p.SupplyName).ToList();
        }

        /// <summary>
        /// Gets the highest Day-Vp-Poll value for a plotZt
        /// </summary>
        /// <param name="plotZt"></param>
        /// <returns></returns>
        private int? GetMaxDvp(PlotZt plotZt)
        {
            // Max over int? skips nulls and gives null when the plot has no rows or only null
            // distances.
            int? value = _plotSurfacesCollection.Where(p => p.PlotId == plotZt.PlotId).Max(p => p.DvpDistance);
            // A distance of 0 is treated the same as no DVP.
            if (value == 0)
                value = null;

            return value;
        }

        /// <summary>
        /// Get the nomenclature used for the error find : errors are group by position in case of multiples supplies
        /// so this function allow us to have the common nomenclature name(ex: OUEST NORD pos1 pos2 /=> OUEST NORD)
        /// </summary>
        /// <param name="plotZt"></param>
        private string GetZntAquaKindName(PlotZt plotZt)
        {
            // Negating the distance puts the largest first, and rows whose distance is null sort
            // ahead of all values; the first name in that order is returned.
            var names = _plotSurfacesCollection.Where(p => p.PlotId == plotZt.PlotId && p.WorkedSurface > p.ZntAqua.SpreadingSurface)
                                               .OrderBy(p => p.ZntAqua.ZntDistance.HasValue ? -p.ZntAqua.ZntDistance : p.ZntAqua.ZntDistance)
                                               .Select(p => p.ZntAqua.ZntName)
                                               .Distinct()
                                               .ToList();
            if (names.Count > 0)
            {
                return names.FirstOrDefault();
            }

            // Empty when no row of the plot exceeds its aquatic spreading surface.
            return string.Empty;
        }

        /// <summary>
        /// Get the nomenclature used for the error find : errors are group by position in case of multiples supplies
        /// so this function allow us to have the common nomenclature name(ex: OUEST NORD pos1 pos2 /=> OUEST NORD)
        /// </summary>
        /// <param name="plotZt"></param>
        private string GetZntResidentKindName(PlotZt plotZt)
        {
            // Same as GetZntAquaKindName, using the resident ZNT and its spreading surface.
            var names = _plotSurfacesCollection.Where(p => p.PlotId == plotZt.PlotId && p.WorkedSurface > p.ZntResident.SpreadingSurface)
                                               .OrderBy(p => p.ZntResident.ZntDistance.HasValue ? -p.ZntResident.ZntDistance : p.ZntResident.ZntDistance)
                                               .Select(p => p.ZntResident.ZntName)
                                               .Distinct()
                                               .ToList();
            if (names.Count > 0)
            {
                return names.FirstOrDefault();
            }

            return string.Empty;
        }

        /// <summary>
        /// Call all the different tools of calcul of the graphic computation
        /// the computation does not take into account snas only then the computation is resubmit after resubstracting snas
        /// </summary>
        private void GraphCompute()
        {
            // _plotZts is not cleared here; results from both passes are appended to it.
            if (_plotZts == null)
            {
                _plotZts = new List<PlotZt>();
            }
            // Each plot goes into exactly one pass, chosen by its aquatic row's IsSNATakenAccount;
            // the second pass sets SubstractSna.
            GraphCompute(false);
            GraphCompute(true);
        }

        /// <summary>
        /// Call all the different tools of calcul of the graphic computation
        /// </summary>
        private void GraphCompute(bool isSNATakenAccount)
        {
            BusinessResult br = new BusinessResult();
            List<PlotZt> plotZts = new List<PlotZt>();

            // Snapshot of the plots whose aquatic row matches this pass.
            foreach (PlotZnts plotZnts in _plotZnts.Where(p => p.ZntPlotSurfacesAqua.IsSNATakenAccount == isSNATakenAccount).ToList())
            {
                // GetValueOrDefault turns a null kind id into Guid.Empty, which is then left out,
                // so a PlotZt can carry zero, one or two kind ids.
                Guid zntKindAquaId = plotZnts.ZntPlotSurfacesAqua.ZntAqua.ZntKindId.GetValueOrDefault();
                Guid zntKindResidentId = plotZnts.ZntPlotSurfacesResident.ZntResident.ZntKindId.GetValueOrDefault();

                PlotZt plotZt = new PlotZt() { PlotId = plotZnts.PlotId };
                if (zntKindAquaId != Guid.Empty)
                {
                    plotZt.ZntKindIds.Add(zntKindAquaId);
                }
                if (zntKindResidentId != Guid.Empty)
                {
                    plotZt.ZntKindIds.Add(zntKindResidentId);
                }
                plotZts.Add(plotZt);
            }

            // Computer runs only when the pass has plots; the same PlotZt objects given to Execute
            // are appended afterwards, so the checks read whatever Zt they hold after it.
            if (plotZts.Count > 0)
            {
                new Computer()
                {
                    Connect = Connect,
                    Br = br,
                    SubstractSna = isSNATakenAccount
                }.Execute(plotZts);
                _plotZts.AddRange(plotZts);
            }
        }

        /// <summary>
        /// Get a list of PlotZnts from the selected actionId and phytoUseIds
        /// Each PlotZnts contains a list of differents kink ZNTs so this function is used to get the necessary information to be use for the computation
        /// </summary>
        /// <param name="actionId"></param>
        /// <param name="phytoUseIds"></param>
        private void GetActionZNTs(Guid actionId, List<Guid> phytoUseIds)
        {
            // Resets the shared state, which keeps one action's rows and results apart from the
            // next.
            _actionId = actionId;
            _plotSurfacesCollection.Clear();
            _plotZts.Clear();
            _plotZnts.Clear();

            // Parameters are the domain id, the action id and the phyto use ids sent as a table
            // parameter.
            using (var cmd = Connect.CreateSqlCommand("PV_System.PhytoActionDiagnosis_SelectPlotSurfaces"))
            {
                cmd.CommandType = CommandType.StoredProcedure;
                cmd.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
                cmd.Parameters.Add(SqlQueryService.CreateGuidParameter("@ActionId", _actionId));
                cmd.Parameters.Add(SqlQueryService.CreateGuidTableParameter("@PhytoUseIds", phytoUseIds));

                using (var reader = cmd.ExecuteReader())
                {
                    while (reader.Read())
                    {
                        // Fresh Znt objects for each row so their fields can be set below.
                        var plotSurfaces = new ZntPlotSurfaces()
                        {
                            ZntAqua = new Znt(),
                            ZntResident = new Znt()
                        };

                        plotSurfaces.SupplyId = SqlQueryService.GetGuidFromDataReader(reader, "SupplyId");
                        plotSurfaces.SupplyName = SqlQueryService.GetStringFromDataReader(reader, "SupplyName");
                        // Surfaces are read into locals so they can be converted by ref before
                        // they are stored.
                        decimal workedSurface = SqlQueryService.GetDecimalFromDataReader(reader, "WorkedSurface");
                        plotSurfaces.PlotId = SqlQueryService.GetGuidFromDataReader(reader, "PlotId");
                        decimal plotSurface = SqlQueryService.GetDecimalFromDataReader(reader, "PlotSurface");
                        plotSurfaces.ZntPhytoUseId = SqlQueryService.GetGuidFromDataReader(reader, "ZNTPhytoUseId");
                        plotSurfaces.IsSNATakenAccount = SqlQueryService.GetBoolFromDataReader(reader, "IsSNATakenAccount");
                        plotSurfaces.DvpDistance = SqlQueryService.GetNullableIntFromDataReader(reader, "DvpDistance");
                        decimal spreadingSurfaceAqua = SqlQueryService.GetDecimalFromDataReader(reader, "SpreadingSurface_A");
                        plotSurfaces.ZntAqua.ZntKindId = SqlQueryService.GetNullableGuidFromDataReader(reader, "ZNTAKindId");
                        plotSurfaces.ZntAqua.ZntName = SqlQueryService.GetStringFromDataReader(reader, "ZNTAName");
                        plotSurfaces.ZntAqua.ZntDistance = SqlQueryService.GetNullableIntFromDataReader(reader, "ZNTADistance");
                        decimal spreadingSurfaceResident = SqlQueryService.GetDecimalFromDataReader(reader, "SpreadingSurface_R");
                        plotSurfaces.ZntResident.ZntKindId = SqlQueryService.GetNullableGuidFromDataReader(reader, "ZNTRKindId");
                        plotSurfaces.ZntResident.ZntName = SqlQueryService.GetStringFromDataReader(reader, "ZNTRName");
                        plotSurfaces.ZntResident.ZntDistance = SqlQueryService.GetNullableIntFromDataReader(reader, "ZNTRDistance");


                        // All four surfaces get the same division and rounding so they stay
                        // comparable.
                        ConvertReferentialSurfacesToUserSurfaces(ref workedSurface,
                                                                 ref plotSurface,
                                                                 ref spreadingSurfaceAqua,
                                                                 ref spreadingSurfaceResident,
                                                                 PlotUnit,
                                                                 UnitSettings);

                        plotSurfaces.WorkedSurface = workedSurface;
                        plotSurfaces.PlotSurface = plotSurface;
                        plotSurfaces.ZntAqua.SpreadingSurface = spreadingSurfaceAqua;
                        plotSurfaces.ZntResident.SpreadingSurface = spreadingSurfaceResident;

                        // Only the first row for each ZntPhytoUseId and plot pair is kept, and
                        // rows with neither kind id are dropped; such a dropped row does not block
                        // a later row for the same pair.
                        if (!_plotSurfacesCollection.Any(p => p.ZntPhytoUseId == plotSurfaces.ZntPhytoUseId && p.PlotId == plotSurfaces.PlotId))
                        {
                            if (!plotSurfaces.ZntAqua.ZntKindId.IsNullOrEmpty() || !plotSurfaces.ZntResident.ZntKindId.IsNullOrEmpty())
                            {
                                _plotSurfacesCollection.Add(plotSurfaces);
                            }
                        }
                    }

                    // One PlotZnts per plot, its aquatic and resident rows picked separately by
                    // MaxBy on each ZNT distance.
                    foreach (var group in _plotSurfacesCollection.GroupBy(item => item.PlotId))
                    {
                        PlotZnts plotZnts = new PlotZnts();
                        plotZnts.PlotId = group.Key;
                        plotZnts.ZntPlotSurfacesAqua = MaxByExtensions.MaxBy(group, item => item.ZntAqua.ZntDistance);
                        plotZnts.ZntPlotSurfacesResident = MaxByExtensions.MaxBy(group, item => item.ZntResident.ZntDistance);
                        _plotZnts.Add(plotZnts);
                    }
                }
            }
        }

        /// <summary>
        /// Transform the three surfaces in referential surfaces to matching the user surfaces
        /// </summary>
        /// <param name="workedSurface"></param>
        /// <param name="plotSurface"></param>
        /// <param name="spreadingSurface"></param>
        /// <param name="plotUnit"></param>
        /// <param name="unitSettings"></param>
        private static void ConvertReferentialSurfacesToUserSurfaces(ref decimal workedSurface, ref decimal plotSurface, ref decimal spreadingSurfaceAqua
                                                                    , ref decimal spreadingSurfaceResident, Unit plotUnit, UnitSettings unitSettings)
        {
            // With a null plotUnit nothing changes; otherwise each value is divided by Conversion,
            // so a Conversion of 100 turns 250 into 2.5, and a Conversion of 0 throws
            // DivideByZeroException.
            if (plotUnit != null)
            {
                spreadingSurfaceAqua = spreadingSurfaceAqua / plotUnit.Conversion;
                spreadingSurfaceResident = spreadingSurfaceResident / plotUnit.Conversion;
                workedSurface = workedSurface / plotUnit.Conversion;
                plotSurface = plotSurface / plotUnit.Conversion;

                // Rounding happens only when the settings hold an entry whose PlotKindId equals
                // the SPIPBU string value parsed as an int.
                if (unitSettings != null && unitSettings.PlotKindSurfaceUnitCollection != null && unitSettings.PlotKindSurfaceUnitCollection.Count > 0)
                {
                    var unitSPIPBU = unitSettings.PlotKindSurfaceUnitCollection.FirstOrDefault(item => item.PlotKindId == Convert.ToInt32(EnumHelperPV.StringValueOf(PlotKindSurfaceUnitType.SPIPBU), CultureInfo.InvariantCulture));
                    if (unitSPIPBU != null)
                    {
                        // Each value is rounded with RoundKind.OutInfinity to the entry's
                        // DecimalNumber places.
                        spreadingSurfaceAqua = Lanlavik.Math.Round(Lanlavik.Math.RoundKind.OutInfinity, spreadingSurfaceAqua, unitSPIPBU.DecimalNumber);
                        spreadingSurfaceResident = Lanlavik.Math.Round(Lanlavik.Math.RoundKind.OutInfinity, spreadingSurfaceResident, unitSPIPBU.DecimalNumber);
                        workedSurface = Lanlavik.Math.Round(Lanlavik.Math.RoundKind.OutInfinity, workedSurface, unitSPIPBU.DecimalNumber);
                        plotSurface = Lanlavik.Math.Round(Lanlavik.Math.RoundKind.OutInfinity, plotSurface, unitSPIPBU.DecimalNumber);
                    }
                }
            }
        }

        /// <summary>
        /// Transform the surface in a referential surface to matching the user surface
        /// </summary>
        /// <param name="surface"></param>
        /// <param name="plotUnit"></param>
        /// <param name="unitSettings"></param>
        private static void ConvertReferentialSurfacesToUserSurfaces(ref decimal surface, Unit plotUnit, UnitSettings unitSettings)
        {
            // Single-value form used for the Zt surface; the steps and rules are the same as in
            // the four-value overload.
            if (plotUnit != null)
            {
                surface = surface / plotUnit.Conversion;

                if (unitSettings != null && unitSettings.PlotKindSurfaceUnitCollection != null && unitSettings.PlotKindSurfaceUnitCollection.Count > 0)
                {
                    var unitSPIPBU = unitSettings.PlotKindSurfaceUnitCollection.FirstOrDefault(item => item.PlotKindId == Convert.ToInt32(EnumHelperPV.StringValueOf(PlotKindSurfaceUnitType.SPIPBU), CultureInfo.InvariantCulture));
                    if (unitSPIPBU != null)
                    {
                        surface = Lanlavik.Math.Round(Lanlavik.Math.RoundKind.OutInfinity, surface, unitSPIPBU.DecimalNumber);
                    }
                }
            }
        }
    }
}
