/*
 * Computes fertilization plans for a batch of plots and persists them, and also loads stored
 * plans, calculating the uninitialized ones on demand. CalcAndSave is the core path: it checks
 * each plan's plot, resolves a crop and department, asks the engine for a method per nutrient
 * element, and passes valid plans through InitFertiPlots. It then runs the engine per element
 * through FEDConverter and saves the plans when the service level calls for it. The engine,
 * converter, units and function manager are created on first use and kept for the lifetime of the
 * service instance, so every later call reuses them. GetFertiPlots and CalcFertiPlotAction both
 * reach CalcAndSave, with ServiceLevel.Full and ServiceLevel.FertilizingCalc respectively.
 */
using Lanlavik.PV.Common.Fertilizing;
using Lanlavik.PV.Common.Action;
using Lanlavik.PV.Common.List.Crop;
using Lanlavik.PV.Common.Parcels.Plot;
using Lanlavik.Data;
using Lanlavik.Diagnostics;
using Lanlavik.Diagnostics.Tracing;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.List.Unit;
using Lanlavik.PV.Common.Right;
using Lanlavik.PV.Common.Settings;
using Lanlavik.PV.Core.Fertilizing.Converter;
using Lanlavik.PV.Core.Fertilizing.Loader;
using Lanlavik.PV.Core.Right;
using Lanlavik.PV.Core.Settings;
using Lanlavik.Progiciel.Data;
using Lanlavik.PV.Engine.Fertilizing;
using Lanlavik.ServiceModel;
using Lanlavik.Rights;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using FertiEngineData = Lanlavik.PV.Engine.Fertilizing.FertiEngineData;
using FertiEngineDataCollection = Lanlavik.PV.Engine.Fertilizing.FertiEngineDataCollection;
using Lanlavik.PV.Core.Parcels.Plot;

namespace Lanlavik.PV.Core.Fertilizing
{
	/// <summary>Fournit les services pour charger et calculer les plans de fumure.</summary>
	public partial class FertiService : ServiceBase, IFertiService
	{
        #region Private Fields

        /// <summary>
        /// Engine instance cached by CurrentFertiEngine; once set it is reused, so its debug mode
        /// is fixed by the setting read on first access.
        /// </summary>
        FertiEngineBase _currentFertiEngine = null;
        /// <summary>
        /// Converter cached by the FEDConverter property; its Result is read back after each
        /// conversion, so it carries state between calls.
        /// </summary>
        FEDConverter _fedConverter = null;
        /// <summary>
        /// Rights function manager cached by GetFunctionManager after the first load.
        /// </summary>
        FunctionManager _functionManager = null;

        /// <summary>
        /// Units cached by MemorizedUnits and handed to the converter when it is built.
        /// </summary>
        UnitCollection _memorizedUnits = null;

        #endregion

        #region Private Properties

        /// <summary>
        /// Lazily builds the engine. Tracing is enabled only when the cluster-level
        /// TRACE_FERTIENGINE setting reads exactly "1" and the settings lookup reported no
        /// violations; any other value or a failed lookup gives a non-tracing engine.
        /// </summary>
        FertiEngineBase CurrentFertiEngine
        {
            get
            {
                if (_currentFertiEngine == null)
                {
                    bool debugActive = false;
                    BusinessResult businessResult;
                    // The settings lookup writes into its own result, which is checked here and
                    // never merged into a caller's result.
                    string FertiEngineTraceValue = new SettingsService().GetDebugParamsSettingsValue("TRACE_FERTIENGINE", PVContextLevel.PVCluster, out businessResult);

                    if (businessResult.HasViolations() == false)
                    {
                        debugActive = FertiEngineTraceValue.Equals("1");
                    }

                    // Stored even when tracing stays off, so the setting is not read again for
                    // this instance.
                    _currentFertiEngine = FertiFactory.GetEngine(debugActive);
                }

                return _currentFertiEngine;
            }
        }

        /// <summary>
        /// Loads the units through GetUnits only once; the result stays cached even if it is empty.
        /// </summary>
        UnitCollection MemorizedUnits
        {
            get
            {
                if (_memorizedUnits == null)
                {
                    _memorizedUnits = GetUnits();
                }

                return _memorizedUnits;
            }
        }

        #endregion

        #region Public Properties

        /// <summary>Obtient la classe de conversion des données des plans de fumure (IP vers usine de fertilisation)</summary>
        public FEDConverter FEDConverter
        {
            get
            {
                if (_fedConverter == null)
                {
                    // Built with the cached units, so the units are loaded at the latest when the
                    // converter is first needed.
                    _fedConverter = new FEDConverter(this.MemorizedUnits);
                }

                return _fedConverter;
            }
        }

        #endregion

        #region Methods

        /// <summary>
        /// Calculer et sauvegarder les plans de fumure
        /// </summary>
        /// <param name="fertiPlots">Les plans de fumure à calculer</param>
        /// <param name="serviceLevel">Niveau d'intervention du service</param>
        /// <returns>Le résultat métier</returns>
        public FertiPlotCollection CalcAndSave(FertiPlotCollection fertiPlots, ServiceLevel serviceLevel, out BusinessResult businessResult)
        {
            // Fresh result per call; every lookup, rule check and save below merges its violations
            // into it, and several steps test IsSuccess on this accumulated value.
            businessResult = new BusinessResult();

            string mainFormulaCode = null;
            FertiMethod fertiMethod = null;

            Boolean hasValidMainFormula;
            Boolean isNewFertiPlot = true;
            FertiPlot localFertiPlot = null;
            // Plans to persist, with at most one entry per plan Id; plans whose plot no longer
            // exists are never added.
            FertiPlotCollection saveFertiPlots = new FertiPlotCollection();

            Guid fertiCropId;
            string fertiDepartment = String.Empty;
            // Keyed by plan Id; the value pairs the plan with the OR of every element whose
            // product dates must be initialized by InitFertiPlots.
            Dictionary<Guid, KeyValuePair<FertiPlot, FertiElements>> plotsToInitialize = new Dictionary<Guid, KeyValuePair<FertiPlot, FertiElements>>();
            // Plans that actually go through the engine, kept separate from saveFertiPlots because
            // not every saved plan is recalculated.
            FertiPlotCollection CalculFertiPlotCollection = new FertiPlotCollection(1);

            // The five nutrient elements handled per plan; every per-element loop below iterates
            // these flags and skips None.
            FertiElements elements = FertiElements.TotalNitrogenEncounter | FertiElements.Phytosanitary | FertiElements.Potassium | FertiElements.AnalyticalAmendment | FertiElements.Phosphorus;

            // Per-call cache from crop Id to fertilization crop Id, so plans sharing a crop
            // trigger a single lookup.
            var fertiCropIds = new Dictionary<Guid, Guid>();

            var plotDalService = new PlotDalService();
            // Gives the plot loader the rights function manager before ResetFertiPlotByPlotDatas
            // uses it to load plots.
            var functionManager = this.GetFunctionManager(businessResult);
            plotDalService.SetFunctionManager(functionManager);

            // One batch lookup of department codes for all distinct city Ids; a city missing from
            // the answer is retried individually below.
            BusinessResult<Dictionary<string, string>> dictionaryResult = FertiHelperService.GetDprtCodes(new HashSet<string>(fertiPlots.Select(fp => fp.FertiPlotDescription.CityId)));
            businessResult.Merge(dictionaryResult);

            FertiPlotCollection oldFertiPlots = new FertiPlotCollection();
            // Main per-plan loop: plot check, crop and department resolution, method selection,
            // then registration for initialization, calculation and saving.
            foreach (FertiPlot fertiPlot in fertiPlots)
            {
                // Vérification si plot existe
                if (ResetFertiPlotByPlotDatas(serviceLevel, fertiPlot, plotDalService, businessResult))
                {
                    // A plan whose plot is missing is only counted for the warning at the end; it
                    // is neither calculated nor saved.
                    oldFertiPlots.Add(fertiPlot);
                    continue;
                }

                if (!GuidHelper.IsNullOrEmpty(fertiPlot.FertiPlotDescription.CropId))
                {
                    // On a cache miss the lookup result is merged and cached even if it failed, so
                    // later plans with the same crop reuse that value.
                    if (!fertiCropIds.TryGetValue(fertiPlot.FertiPlotDescription.CropId.Value, out fertiCropId))
                    {
                        BusinessResult<Guid> guidResult = FertiHelperService.GetFertiCropId(fertiPlot.FertiPlotDescription.CropId);
                        businessResult.Merge(guidResult);
                        fertiCropId = guidResult.Value;
                        fertiCropIds.Add(fertiPlot.FertiPlotDescription.CropId.Value, fertiCropId);
                    }
                }
                else
                {
                    fertiCropId = Guid.Empty;
                }

                if (!StringHelper.IsNullOrEmpty(fertiPlot.FertiPlotDescription.CityId))
                {
                    // If the batch result lacks the city, a single-city lookup is tried, e.g. a
                    // city absent from the batch dictionary is requested again alone and its code,
                    // if returned, used.
                    dictionaryResult.Value.TryGetValue(fertiPlot.FertiPlotDescription.CityId, out fertiDepartment);
                    if (fertiDepartment.IsNullOrEmpty())
                    {
                        BusinessResult<Dictionary<string, string>> oneFeritDprtCodeResult = FertiHelperService.GetDprtCodes(new HashSet<string> { fertiPlot.FertiPlotDescription.CityId });
                        oneFeritDprtCodeResult.Value.TryGetValue(fertiPlot.FertiPlotDescription.CityId, out fertiDepartment);
                        businessResult.Merge(oneFeritDprtCodeResult);
                    }
                }
                else
                {
                    fertiDepartment = string.Empty;
                }

                localFertiPlot = fertiPlot;
                // A new plan has its results reset and gets an empty rainfall block and an empty
                // previous-input list before any method is chosen.
                isNewFertiPlot = FertilizingRule.IsNewFertiPlot(localFertiPlot);
                if (isNewFertiPlot)
                {
                    FertilizingRule.ResetFertiPlotResult(ref localFertiPlot, false);

                    localFertiPlot.FertiPlotDescription.FertiPlotPluvio = new FertiPlotPluvio();
                    localFertiPlot.PreviousInputDescription = new PreviousInputDescription { PreviousInputFertilizers = new PreviousInputFertilizerCollection(1) };
                }

                // Becomes false as soon as any one element lacks a usable formula, which sends the
                // whole plan down the failure branch.
                hasValidMainFormula = true;

                
                // Holds each element's method, possibly null, so both branches below can reuse it
                // without asking the engine again.
                Dictionary<FertiElements, FertiMethod> fertiMethodsByElement = new Dictionary<FertiElements, FertiMethod>();
                foreach (FertiElements element in elements.GetAllSelectedItems())
                {
                    if (element == FertiElements.None)
                    {
                        continue;
                    }
                    
                    // The engine is asked only when both a fertilization crop and a department are
                    // known; otherwise the element gets no method and no formula code.
                    if (!GuidHelper.IsNullOrEmpty(fertiCropId) && !StringHelper.IsNullOrEmpty(fertiDepartment))
                    {
                        FertiMainFormulaParameters mainFormulaParameters = new FertiMainFormulaParameters()
                        {
                            FertiElement = element,
                            FertiCropId = fertiCropId,
                            Department = fertiDepartment,
                            SoilKindId = fertiPlot.FertiPlotDescription.SoilKindId
                        };

                        fertiMethod = CurrentFertiEngine.GetFertiMethod(mainFormulaParameters);
                        mainFormulaCode = fertiMethod?.MainFormulaCode;

                        // This tests the accumulated result, so a failure merged earlier in the
                        // call, such as a crop or department lookup, also stops here with an empty
                        // collection and nothing saved.
                        if (!businessResult.IsSuccess)
                        {
                            // On sort dès qu'un calcul échoue
                            return new FertiPlotCollection();
                        }
                    }
                    else
                    {
                        mainFormulaCode = null;
                        fertiMethod = null;
                    }

                    // A missing code or one FertiMainFormulaCode.IsAvailable rejects marks the
                    // plan invalid, but the element's method is still recorded.
                    if ((StringHelper.IsNullOrEmpty(mainFormulaCode) || (FertiMainFormulaCode.IsAvailable(mainFormulaCode) == false)))
                    {
                        hasValidMainFormula = false;
                    }
                    fertiMethodsByElement.Add(element, fertiMethod);
                }

                // Valid path: every element has an available main formula code.
                if (hasValidMainFormula)
                {
                    foreach (FertiElements selectedElement in elements.GetAllSelectedItems())
                    {
                        if (selectedElement == FertiElements.None)
                        {
                            continue;
                        }

                        fertiMethod = fertiMethodsByElement[selectedElement];

                        // Compares the chosen method with what the plan description currently
                        // holds for this element.
                        bool methodIsChanged = FertiMethodRule.IsMethodChanged(selectedElement, fertiMethod, localFertiPlot.FertiPlotDescription);

                        //Dictionnaire permettant d initialiser les dates des produits pour les plans qui ont ete modifie et qui sont valide
                        if ((methodIsChanged || isNewFertiPlot || (serviceLevel & ServiceLevel.UpdatePlotCrop) == ServiceLevel.UpdatePlotCrop) && hasValidMainFormula)
                        {
                            // An element is registered when its method changed, the plan is new,
                            // or UpdatePlotCrop is requested; e.g. a new plan ends with all five
                            // flags ORed under its Id.
                            KeyValuePair<FertiPlot, FertiElements> fertiDetail;
                            Guid fertiPlotId = localFertiPlot.Id;

                            if (plotsToInitialize.TryGetValue(fertiPlotId, out fertiDetail))
                            {
                                // The stored pair is replaced with the current plan reference and
                                // the widened element flags.
                                fertiDetail = new KeyValuePair<FertiPlot, FertiElements>(localFertiPlot, fertiDetail.Value | selectedElement);
                                plotsToInitialize[fertiPlotId] = fertiDetail;
                            }
                            else
                            {
                                plotsToInitialize.Add(fertiPlotId, new KeyValuePair<FertiPlot, FertiElements>(localFertiPlot, selectedElement));
                            }
                        }

                        // Writes the element's main formula and method codes into the plan
                        // description.
                        SetMainFormulaCodeAndMethodCode(fertiMethod, localFertiPlot, selectedElement);

                        // With ServiceLevel.Full only new plans are recalculated. mainFormulaCode
                        // still holds the last element's code from the first loop, which is
                        // non-empty on this path; Contains keeps each plan in the list once.
                        if (((serviceLevel & ServiceLevel.Full) != ServiceLevel.Full || isNewFertiPlot)
                            && (!StringHelper.IsNullOrEmpty(mainFormulaCode)) && (CalculFertiPlotCollection.Contains(localFertiPlot) == false))
                        {
                            CalculFertiPlotCollection.Add(localFertiPlot);
                        }
                    }
                }
                else
                {
                    // Failure path: the cause defaults to CropAndOakMissing and narrows to
                    // CropMissing when the plan has no crop at all.
                    localFertiPlot.FertiPlotDescription.UnknownMethodCause = UnknownMethodCause.CropAndOakMissing;

                    if (GuidHelper.IsNullOrEmpty(localFertiPlot.FertiPlotDescription.CropId))
                    {
                        localFertiPlot.FertiPlotDescription.UnknownMethodCause = UnknownMethodCause.CropMissing;
                    }

                    foreach (FertiElements element in elements.GetAllSelectedItems())
                    {
                        // Elements that did get a method still have their codes written, so
                        // partial method information is kept on the plan.
                        if (element == FertiElements.None || fertiMethodsByElement[element] == null)
                        {
                            continue;
                        }
                        SetMainFormulaCodeAndMethodCode(fertiMethodsByElement[element], localFertiPlot, element);
                    }


                    // Les valeurs N/P/K doivent être vides en cas d'échec
                    if (!isNewFertiPlot)
                    {
                        // Only existing plans are replaced by the emptied copy; a new plan keeps
                        // the reset done above.
                        localFertiPlot = EmptyFertiPlot(localFertiPlot);
                    }
                }

                // Deduplicates by plan Id. A second plan Id for the same PlotId is still added but
                // reported through a trace event with the call stack.
                if (!saveFertiPlots.Select(item => item.Id).Contains(localFertiPlot.Id))
                {
                    if (saveFertiPlots.Exists(fp => fp.FertiPlotDescription.PlotId == localFertiPlot.FertiPlotDescription.PlotId))
                    {
                        TraceEventParameters traceParameters = new TraceEventParameters();
                        traceParameters.SetProperty("PlotId", localFertiPlot.FertiPlotDescription.PlotId.ToString());
                        traceParameters.SetProperty("CallStack", CommonRule.GetPVCallStack());
                        Trace.TrackEvent("PV.FertiService.CalcAndSave - doublons", traceParameters);
                    }

                    saveFertiPlots.Add(localFertiPlot);
                }
            }

            // Product dates are initialized only for plans registered above; InitFertiPlots
            // returns the initialized plan objects.
            if (!plotsToInitialize.IsNullOrEmpty())
            {
                // A failure here aborts the whole call with an empty collection, before any
                // calculation or save.
                FertiPlotCollection createdFertiPlots = InitFertiPlots(plotsToInitialize, serviceLevel, businessResult);

                if (!businessResult.IsSuccess)
                {
                    // On sort dès qu'un calcul échoue
                    return new FertiPlotCollection();
                }

                foreach (FertiPlot fertiPlot in createdFertiPlots)
                {
                    // An initialized plan replaces its same-Id entry in the calculation list;
                    // initialized plans not scheduled for calculation are not added.
                    if (CalculFertiPlotCollection.Select(item => item.Id).Contains(fertiPlot.Id))
                    {
                        CalculFertiPlotCollection.RemoveAll(item => item.Id == fertiPlot.Id);
                        CalculFertiPlotCollection.Add(fertiPlot);
                    }
                }
            }

            // Calc
            if (!CalculFertiPlotCollection.IsNullOrEmpty())
            {
                // The converter translates the plans into engine input. Its violations are merged,
                // and its Result property is read next as the converted batch.
                businessResult.Merge(FEDConverter.ConvertFertiPlots(CalculFertiPlotCollection));

                FertiEngineDataCollection fertiPlotsData = FEDConverter.Result;

                // Elements form the outer loop and plans the inner one, so the engine runs once
                // per element per plan, five times for each converted plan.
                foreach (FertiElements element in elements.GetAllSelectedItems())
                {
                    if (element == FertiElements.None)
                    {
                        continue;
                    }
                    // Checked before each element, so a failure merged during an earlier element
                    // stops the remaining ones.
                    if (businessResult.IsSuccess && fertiPlotsData.IsNotNullOrEmpty())
                    {
                        foreach (FertiEngineData fertiPlotData in fertiPlotsData)
                        {
                            // After each engine run the result for that element is written back
                            // into the matching plan of CalculFertiPlotCollection.
                            CurrentFertiEngine.Calc(fertiPlotData.FertiPlotId, element, fertiPlotData);

                            // Récupération des résultats du calcul
                            FEDConverter.ConvertFertiPlotResult(fertiPlotData, CalculFertiPlotCollection, element);
                        }
                    }
                }
            }

            // Saving happens only for the FertilizingCalc, Full or UpdatePlotCrop levels; for any
            // other level the plans are returned unsaved.
            if ((serviceLevel & ServiceLevel.FertilizingCalc) == ServiceLevel.FertilizingCalc ||
                (serviceLevel & ServiceLevel.Full) == ServiceLevel.Full ||
                (serviceLevel & ServiceLevel.UpdatePlotCrop) == ServiceLevel.UpdatePlotCrop)
            {
                if ((serviceLevel & ServiceLevel.FertilizingCalc) == ServiceLevel.FertilizingCalc)
                {
                    // Crop association rules are checked only for a fertilization calculation
                    // request.
                    BusinessResult localBusinessResult = FertiRuleService.CheckCropAssociations(saveFertiPlots);
                    businessResult.Merge(localBusinessResult);
                }

                if ((serviceLevel & ServiceLevel.UpdatePlotCrop) == ServiceLevel.UpdatePlotCrop)
                {
                    foreach (FertiPlot fertiPlot in saveFertiPlots)
                    {
                        // With UpdatePlotCrop the plan's plot crop is aligned to the crop just
                        // copied from the plot.
                        fertiPlot.FertiPlotDescription.PlotCropId = fertiPlot.FertiPlotDescription.CropId;
                    }
                }

                //Level 1 : Crop verification
                BusinessResult businessResult2 = FertiRuleService.CheckFertiPlotConsistency(saveFertiPlots);
                // The consistency check runs on every saved plan, recalculated or not, and its
                // violations decide whether saving happens.
                businessResult.Merge(businessResult2);

                // Saves only if no violation has been recorded so far in the whole call, including
                // lookup and conversion steps.
                if (businessResult.IsSuccess)
                {
                    BusinessResult subBusinessResult = new BusinessResult();
                    //Saving plans
                    FertiDalService.SaveFertiPlots(saveFertiPlots, new FertiPlotFilter(), null, subBusinessResult);
                    businessResult.Merge(subBusinessResult);
                    // The engine trace is saved only after a save attempt, whatever that attempt
                    // reported.
                    CurrentFertiEngine.SaveFertiTrace(true);
                }
            }

            // One warning covers all missing plots: it is attached to the first one's PlotId and
            // carries their count.
            if (oldFertiPlots.Count > 0)
            {
                FertiPlot oldFertiPlot = oldFertiPlots[0];
                
                // Singular or plural message text is picked by the count, e.g. one missing plot
                // gives the PlotNotExists text.
                var counstPlots = (oldFertiPlots.Count == 1) ? 
                    ApplicationResources
                        .Instance
                        .GetString("Core.Fertilizing.Message.PlotNotExists")
                    : ApplicationResources
                        .Instance
                        .GetString("Core.Fertilizing.Message.PlotsNotExist");
                businessResult.AddWarning(
                    () => oldFertiPlot.FertiPlotDescription.PlotId,
                    BusinessErrorKindsPV.SQL.FKViolation,
                    counstPlots,
                    oldFertiPlots.Count);
            }

            // Refreshes intake counters from the database on the returned plans, even when nothing
            // was saved.
            UpdateActionIntakeCount(saveFertiPlots, businessResult);

            // Returned regardless of the save outcome; callers must check businessResult.
            return saveFertiPlots;
        }

        static bool ResetFertiPlotByPlotDatas(
            ServiceLevel serviceLevel,
            FertiPlot fertiPlot,
            PlotDalService plotDalService, 
            BusinessResult businessResult)
        {
            // Loads the plan's plot by Id and reports whether it is missing. With UpdatePlotCrop
            // it also refreshes the plan in place from the plot.
            bool isNotExistsPlot = false;

            // A shallow load filtered on the single plot Id; at most the first returned plot is
            // used.
            var plotFilter = new PlotFilter
            {
                DefaultFilterSettings = null,
                LoadingLevel = LoadingLevel.Shallow,
                Ids = new HashSet<Guid> { fertiPlot.FertiPlotDescription.PlotId }
            };

            var plot = plotDalService.LoadPlots(plotFilter, PlotInfoLevels.All, businessResult)
                .FirstOrDefault();

            // A null plot, including one not returned because the load reported a violation,
            // counts as missing.
            if (plot == null)
            {
                isNotExistsPlot = true; 
            }

            // Vérification case à cocher recalculer les intrants
            if ((serviceLevel & ServiceLevel.UpdatePlotCrop) == ServiceLevel.UpdatePlotCrop && !isNotExistsPlot)
            {
                // Crop, city, harvest year and soil are copied from the plot, so the crop and
                // department lookups in CalcAndSave use the plot's current data.
                fertiPlot.FertiPlotDescription.CropId = plot.PlotCrop.CropId;
                fertiPlot.FertiPlotDescription.CropName = plot.PlotCrop.CropName;
                fertiPlot.FertiPlotDescription.CityId = plot.PlotDescription.CityId;
                fertiPlot.FertiPlotDescription.HarvestYearId = plot.PlotDescription.HarvestYearId;
                fertiPlot.FertiPlotDescription.SoilKindId = plot.PlotDescription.SoilKindId;
                
                foreach (FertiElements currentElement in FertilizingHelper.GetAllFertiElements())
                {
                    // Clears every element's main formula code so the previous method does not
                    // survive the refresh.
                    FertilizingRule.GetFertiPlotResult(currentElement, fertiPlot.FertiPlotDescription).MainFormulaCode = null;
                }

                // The nitrogen inclusive-dose flag is reset together with the formulas.
                fertiPlot.FertiPlotDescription.FertiPlotNResult.IsInclusiveDoseModified = false;

            }

            // True tells CalcAndSave to skip the plan and warn about it.
            return isNotExistsPlot;
        }

        /// <summary>
        /// Calcul des proposition pour un plan de fumure
        /// </summary>
        /// <param name="fertiPlots">Collection de plan de fumure contenant le plan de fumure à calculer</param>
        /// <param name="actionStatuses">Statuts des actions de fumure associées au plan de fumure</param>
        /// <returns>Résultat Métier et Collection de Parcellaire contenant les datas d'action de fumure mise à jour</returns>
        public BusinessResult<FertiPlotCollection> CalcFertiPlotAction(FertiPlotCollection fertiPlots, ActionStatuses actionStatuses)
        {
            // Runs CalcAndSave at the FertilizingCalc level, then refreshes the linked
            // fertilization actions from the returned plans.
            BusinessResult<FertiPlotCollection> locBusLstPlot = new BusinessResult<FertiPlotCollection>();

            //Appel de la méthode CalcFertiPlot
            FertiPlotCollection ret = CalcAndSave(fertiPlots, ServiceLevel.FertilizingCalc, out BusinessResult tmpRes);
            // The calculation result is merged first so a failure stops before any action is
            // touched.
            locBusLstPlot.Merge(tmpRes);

            // En cas d'erreur on sort
            if (!locBusLstPlot.IsSuccess)
            {
                // On failure Value is left unset.
                return locBusLstPlot;
            }

            //Mise à jour des propositions pour l'action de fumure associée au plan de fumure
            locBusLstPlot.Value = new FertiPlotCollection();
            // The actions are updated from the plans CalcAndSave returned, filtered by the given
            // action statuses, and the resulting collection becomes the value.
            locBusLstPlot.Value = UpdateFertilizingActions(null, ret, actionStatuses, out tmpRes);
            locBusLstPlot.Merge(tmpRes);
            return locBusLstPlot;
        }


        /// <summary>Met à jour les compteurs apports sur les plans de fumure</summary>
        /// <param name="fertiPlots">La collection de plans de fumure à mettre à jour</param>
        private static void UpdateActionIntakeCount(FertiPlotCollection fertiPlots, BusinessResult businessResult)
        {
            // Nothing to refresh for a null or empty collection.
            if (fertiPlots.IsNullOrEmpty())
            {
                return;
            }

            // Reloads stored plans for the same plot Ids to read the intake counters kept in the
            // database.
            FertiPlotFilter filter = new FertiPlotFilter()
            {
                LoadingLevel = LoadingLevel.Shallow,
                PlotIds = new HashSet<Guid>(fertiPlots.Select(item => item.FertiPlotDescription.PlotId)),
            };

            Lanlavik.Progiciel.Data.Connect connect = null;
            // The connection is opened here and disposed in finally, even when loading throws.
            try
            {
                connect = new Lanlavik.Progiciel.Data.Connect();
                connect.Open();

                FertiPlotLoader fertiPlotLoader = new FertiPlotLoader(businessResult, connect);

                // Plans are matched by plan Id; a plan with no stored counterpart keeps its
                // current counters.
                FertiPlots loadedFertiPlots = fertiPlotLoader.Load(filter);
                if (loadedFertiPlots.Count > 0)
                {
                    foreach (FertiPlot fertiPlot in fertiPlots)
                    {
                        //Recherche des données contenant les compteur cotÃ© base de données
                        FertiPlot loadedFertiPlot = loadedFertiPlots.Content.Find(item => item.Id == fertiPlot.Id);

                        if (loadedFertiPlot != null)
                        {
                            // Only the organic and mineral intake counts are copied; every other
                            // field of the in-memory plan is left as is.
                            fertiPlot.FertiPlotDescription.OrganicIntakeCount = loadedFertiPlot.FertiPlotDescription.OrganicIntakeCount;
                            fertiPlot.FertiPlotDescription.MineralIntakeCount = loadedFertiPlot.FertiPlotDescription.MineralIntakeCount;
                        }
                    }
                }
            }
            finally
            {
                if (connect != null)
                {
                    connect.Dispose();
                }
            }
        }

        /// <summary>Obtenir un identifiant pour une liste déroulante, par son code</summary>
        /// <param name="fertiListDataKind">Enumération ListDataKind correspondant à la liste déroulante</param>
        /// <param name="defaultDataCode">Le code qui doit être recherché</param>
        /// <returns>L'identidiant d'un type de liste déroulante (récupéré en base)</returns>
        public BusinessResult<Guid> GetFertiListDataId(FertiListDataKind fertiListDataKind, string defaultDataCode)
        {
            BusinessResult<Guid> businessResult = new BusinessResult<Guid>();
            // The same result object is handed to the helper and returned with the Id as its
            // value.
            businessResult.Value = this._fertiListDataHelperService.Value.GetFertiListDataId(fertiListDataKind, defaultDataCode, businessResult);
            return businessResult;
        }

        /// <summary>Obtenir l'identifiant une à admettre pour une liste déroulante</summary>
        /// <param name="fertiListDataKind">Enumération ListDataKind correspondant à la liste déroulante</param>
        /// <returns>L'identidiant d'un type de liste déroulante (récupéré en base)</returns>
        public BusinessResult<Guid> GetFertiListDataDefaultId(FertiListDataKind fertiListDataKind)
        {
            BusinessResult<Guid> businessResult = new BusinessResult<Guid>();
            // Same pattern as GetFertiListDataId, but for the list's default entry.
            businessResult.Value = this._fertiListDataHelperService.Value.GetFertiListDataDefaultId(fertiListDataKind, businessResult);
            return businessResult;
        }

        #endregion

        #region IFertiService Members

        /// <summary>
        /// Charge une collection de FertiPlot
        /// </summary>
        /// <param name="fertiPlotFilter">Paramètres de recherche</param>
        /// <returns>La collection des plans de fumure</returns>
        public BusinessResult<FertiPlotCollection> LoadFertiPlots(FertiPlotFilter fertiPlotFilter)
        {
            // C'est seulement à la fonction FertiPlot_Create, qui est appelée en direct pour les services web, et non dans le cadre d'un calcul, que
            // les plans doivent être automatiquement calculés
            fertiPlotFilter.IsFertiPlotCreating = false;
            // Clears the creation flag on the caller's filter object itself, so uninitialized
            // plans are not calculated by this call.
            BusinessResult businessResult;
            var ret = new BusinessResult<FertiPlotCollection>()
            {
                Value = GetFertiPlots(fertiPlotFilter, out businessResult)
            };
            // The out result from GetFertiPlots is merged into the returned wrapper.
            ret.Merge(businessResult);

            return ret;
        }

        /// <summary>Obtenir des données de plan de fumure</summary>
        /// <param name="fertiPlotFilter">L'objet filtre contenant les critères de sélection des plan</param>
        /// <returns></returns>
        public FertiPlotCollection GetFertiPlots(FertiPlotFilter fertiPlotFilter, out BusinessResult businessResult)
        {
            // Delegates to the three-argument overload and discards the uninitialized plot Ids.
            return GetFertiPlots(fertiPlotFilter, out _, out businessResult);
        }

        /// <summary>Obtenir des données de plan de fumure</summary>
        /// <param name="fertiPlotFilter">L'objet filtre contenant les critères de sélection des plan</param>
        /// <param name="uninitializedPlotIds">Ids des parcelles non initialisées remplies lors de l'appel (s'il y en a)</param>
        /// <returns></returns>
        public FertiPlotCollection GetFertiPlots(FertiPlotFilter fertiPlotFilter, out List<Guid> uninitializedPlotIds, out BusinessResult businessResult)
        {
            // Loads plans through the DAL and, only when the filter asks for creation, calculates
            // and saves the uninitialized ones.
            uninitializedPlotIds = new List<Guid>();
            businessResult = new BusinessResult();
            // Les vérifications d'usage
            ParameterHelper.CheckNullParameter(fertiPlotFilter, "fertiPlotFilter");
            // Both the filter and its info levels are required before the DAL is called.
            ParameterHelper.CheckNullParameter(fertiPlotFilter.FertiPlotInfoLevels, "FertiPlotInfoLevel");

            // Chargement classique
            var fertiPlots = FertiDalService.GetFertiPlots(fertiPlotFilter, uninitializedPlotIds, businessResult);


            List<FertiPlot> uninitializedFertiPlots = new List<FertiPlot>();
            var resultFertPlot = new FertiPlotCollection();

            //On passe les plans de fumure non initialisés vers une collection temporaire
            foreach (FertiPlot fertiPlot in fertiPlots)
            {
                // A plan with no nitrogen result or one flagged IsToBeInitialized counts as
                // uninitialized.
                if (fertiPlot.FertiPlotDescription.FertiPlotNResult == null || fertiPlot.FertiPlotDescription.FertiPlotNResult.IsToBeInitialized)
                {
                    uninitializedFertiPlots.Add(fertiPlot);
                }
                else
                {
                    //On remplit la collection qui sera retournÃ©e à l'utilisateur
                    resultFertPlot.Add(fertiPlot);
                }
            }


            // Calculation at ServiceLevel.Full runs only when loading succeeded, the filter
            // requests creation and uninitialized plans exist; otherwise those plans are left out
            // of the result.
            if (businessResult.IsSuccess && fertiPlotFilter.IsFertiPlotCreating && uninitializedFertiPlots.Any())
            {
                //Appel de la méthode CalcFertiPlot
                var CalcuOutPutFertiPlot = CalcAndSave(new FertiPlotCollection(uninitializedFertiPlots), ServiceLevel.Full, out var busiRes);
                businessResult.Merge(busiRes);
                // Calculated plans are appended after the already initialized ones; an empty
                // calculation result adds nothing.
                if (CalcuOutPutFertiPlot.IsNotNullOrEmpty())
                {
                    //Ajout des plans initialisés aux plans déja intialisés
                    resultFertPlot.AddRange(CalcuOutPutFertiPlot);
                }
            }
            // The returned collection omits any plan that is still uninitialized.
            return resultFertPlot;
        }



        /// <summary>
        /// Récupère le rights functionManager
        /// </summary>
        /// <param name="connect"></param>
        /// <returns>FunctionManager pour le plan de fumure</returns>
        private FunctionManager GetFunctionManager(BusinessResult businessResult, Connect connect = null)
        {
            // The first caller's connection and result are used for the load; later calls return
            // the cached manager and ignore both arguments.
            if (this._functionManager == null)
            {
                this._functionManager = ComputeRightDalService.GetFunctions(connect, businessResult, false);
            }
            return this._functionManager;
        }
        #endregion
    }
}
