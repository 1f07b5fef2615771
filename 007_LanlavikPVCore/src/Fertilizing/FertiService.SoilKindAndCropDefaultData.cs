/*
 * Recomputes a fertilization plot's defaults after the user changes its soil kind or its crop. For
 * a soil kind change, the engine defaults of the old soil kind are computed and compared with the
 * plot's SoilDepth, LittleStoneContent and UsefulTank. A field that still equals its old default
 * is recomputed for the new soil kind; a field that differs is kept. For a crop change, the plot's
 * crop is mapped to a fertilization crop, the nitrogen method is looked up from that crop, the
 * department and the soil kind, and UnknownMethodCause records why no method applies. The shared
 * CurrentFertiEngine is re-initialized before each reference lookup, so the order of Initialize
 * and GetReferenceValue calls decides which data and which element each lookup reads. Errors from
 * every step are merged into the caller's BusinessResult.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using Lanlavik.Data;
using Lanlavik.Progiciel.Data;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.BusinessFilter;
using Lanlavik.PV.Common.Fertilizing;
using Lanlavik.PV.Common.List.Crop;
using Lanlavik.PV.Common.List.Unit;
using Lanlavik.PV.Common.Lookup;
using Lanlavik.PV.Core.Fertilizing.InitFerti;
using Lanlavik.PV.Core.Fertilizing.Converter;
using Lanlavik.PV.Core.List;
using Lanlavik.PV.Core.List.Crop;
using Lanlavik.PV.Core.Parcels;
using Lanlavik.PV.Core.Parcels.Plot;
using Lanlavik.PV.Engine.Fertilizing;
using Lanlavik.ServiceModel;

namespace Lanlavik.PV.Core.Fertilizing
{
    public partial class FertiService : ServiceBase, IFertiService
    {
        /// <summary>
        /// Runs after a soil kind change. It first refreshes the soil-linked fields, then repeats
        /// the crop-to-method lookup for nitrogen, which can clear methodChange. Finally it
        /// re-initializes the engine on the caller's data and refreshes soil analysis and previous
        /// mineralized nitrogen. The same plot instance is changed in place and returned.
        /// </summary>
        private FertiPlot InitializeSoilKindDefaultData(FertiPlot fertiPlot, ref bool methodChange, FertiEngineData fertiEngineData, BusinessResult businessResult)
        {
            // Stays null when the soil kind is empty, so the parameter choice further down falls
            // back to Guid.Empty.
            BusinessResult<System.Guid?> initializedSoilKind = null;
            // Si la profondeur de sol, l'élément grossier et la réserve utile n'ont pas été modifiées par l'utilisateur, on initialise leurs valeurs par défaut avec le type de sol choisi
            if (Lanlavik.GuidHelper.IsNullOrEmpty(fertiPlot.FertiPlotDescription.SoilKindId))
            {
                // Si on a vidé le type de sol, on vide aussi la profondeur de sol, l'élément grossier et la réserve utile (même si l'utilisateur les a saisies à la main)
                fertiPlot.FertiPlotDescription.UsefulTank = null;
                // These fields are cleared together, whether or not the user typed them, so none
                // of them keeps a value from a soil kind that no longer applies.
                fertiPlot.FertiPlotDescription.SoilDepth = null;
                fertiPlot.FertiPlotDescription.LittleStoneContent = null;
            }
            else
            {
                // Récupération des valeurs par défaut des menus déroulants liés au type de sol
                initializedSoilKind = InitializeLinkedSoilKindData(fertiPlot, fertiEngineData);
                // The helper's own result carries the new soil kind id; merging it only passes its
                // messages on to the caller.
                businessResult.Merge(initializedSoilKind);
            }

            // Stays null unless the lookup below finds a crop that has a fertilization crop id.
            System.Guid? newCropId = null;
            if (Lanlavik.GuidHelper.IsNullOrEmpty(fertiPlot.FertiPlotDescription.CropId))
            {
                // UnknownMethodCause is not reset at the start of this method. On the crop-present
                // path it keeps whatever value the plot already carried, unless the lookup sets
                // CropWithoutFormula.
                fertiPlot.FertiPlotDescription.UnknownMethodCause = UnknownMethodCause.NullCrop;
            }
            else
            {
                LoadListService loadListService = new LoadListService();
                LookupCropFilter lookupCropFilter = new LookupCropFilter();
                lookupCropFilter.IdsToLoad.Add(fertiPlot.FertiPlotDescription.CropId.Value);
                lookupCropFilter.DataKinds = DataKinds.MainData;
                lookupCropFilter.LoadingLevel = LoadingLevel.Simple;
                // Only basic list data plus fertilizer data are requested, which is enough to read
                // FertiCropId.
                lookupCropFilter.CropInfoLevels = LookupCropInfoLevels.BasicInfoForList | LookupCropInfoLevels.FertilizerData;
                BusinessResult loadBusinessResult;
                // On recherche l'id de la luzerne de fertilisation avec l'id de la culture de la parcelle
                LookupCropCollection lookupCropCollection = loadListService.LoadCrops(lookupCropFilter, null, out loadBusinessResult);
                businessResult.Merge(loadBusinessResult);
                if (lookupCropCollection.IsNotNullOrEmpty())
                {
                    // Only the first returned crop is used. Its FertiCropId is the plot crop's
                    // counterpart in the fertilization tables, and it becomes the FertiCropId of
                    // the method parameters.
                    newCropId = lookupCropCollection[0].FertiCropId;
                }

                if (Lanlavik.GuidHelper.IsNullOrEmpty(newCropId))
                {
                    // This covers both an empty lookup and a crop whose FertiCropId is null or
                    // empty, so the method lookup below is skipped.
                    fertiPlot.FertiPlotDescription.UnknownMethodCause = UnknownMethodCause.CropWithoutFormula;
                }
            }

            // Si on n'a pas d'erreur : pas de culture ou pas de méthode de fertilisation associées
            if (fertiPlot.FertiPlotDescription.UnknownMethodCause != UnknownMethodCause.NullCrop && fertiPlot.FertiPlotDescription.UnknownMethodCause != UnknownMethodCause.CropWithoutFormula)
            {
                // Récupération de la formule de calcul de la méthode de fertilisation
                BusinessResult<string> dprtBusinessResult = FertiHelperService.GetDprtCode(fertiPlot.FertiPlotDescription.CityId);
                businessResult.Merge(dprtBusinessResult);
                FertiMainFormulaParameters parameters;
                // Uses the soil kind id returned by InitializeLinkedSoilKindData when it has a
                // value. Otherwise the method is looked up with Guid.Empty as its soil kind.
                if (initializedSoilKind != null && initializedSoilKind.Value.HasValue)
                {
                    parameters = new FertiMainFormulaParameters
                    {
                        FertiElement = FertiElements.N,
                        FertiCropId = newCropId.Value,
                        Department = dprtBusinessResult.Value,
                        SoilKindId = initializedSoilKind.Value.Value
                    };
                }
                else
                {
                    parameters = new FertiMainFormulaParameters
                    {
                        FertiElement = FertiElements.N,
                        FertiCropId = newCropId.Value,
                        Department = dprtBusinessResult.Value,
                        SoilKindId = System.Guid.Empty
                    };
                }
                // newCropId.Value is safe here only because a missing fertilization crop sets
                // CropWithoutFormula, which skips this block.
                var fertiMethod = CurrentFertiEngine.GetFertiMethod(parameters);
                // && binds tighter than ||. The block runs when there is no N result, when the N
                // result is flagged for initialization, or when its stored formula code is
                // non-empty and differs from the new method's code. In each of those cases
                // methodChange becomes false.
                if (fertiPlot.FertiPlotDescription.FertiPlotNResult == null || fertiPlot.FertiPlotDescription.FertiPlotNResult.IsToBeInitialized || !fertiPlot.FertiPlotDescription.FertiPlotNResult.MainFormulaCode.IsNullOrEmpty() && fertiMethod.MainFormulaCode != fertiPlot.FertiPlotDescription.FertiPlotNResult.MainFormulaCode)
                {
                    if (Lanlavik.StringHelper.IsNullOrEmpty(fertiMethod.MainFormulaCode))
                    {
                        fertiPlot.FertiPlotDescription.UnknownMethodCause = UnknownMethodCause.UnknownFormula;
                    }
                    methodChange = false;
                }
            }

            // The soil helper may leave the engine initialized on the old soil kind's data or on
            // the P or SO element. Re-initializing it on the caller's data for N keeps the
            // analysis step below working from the new values.
            CurrentFertiEngine.Initialize(fertiEngineData, FertiElements.N);

            // maj apport analyse rapide MinN
            var initializer = new InitFertiAnalysis(MemorizedUnits);
            // Refreshes the soil analysis inputs with the engine already set for N on the new
            // data, and records any messages in the caller's result.
            initializer.InitSoilAnalysisData(fertiPlot, null, CurrentFertiEngine, businessResult);

            // Runs last, after the soil kind and analysis values above are in place.
            InitializePreviousMineralizedNitrogen(fertiPlot, false);

            return fertiPlot;
        }

        /// <summary>
        /// Initialisation pour le changement d'un type de sol
        /// Pour la réserve utile, l'élément grossier, la profondeur de sol, initialiser la colonne de valeurs par défaut selon le type de sol
        /// </summary>
        /// <param name="fertiPlot">La parcelle en cours de traitement</param>
        /// <param name="fertiEngineData">Paramètres du moteur de calcul</param>
        /// <returns>Le nouvel id du type de sol</returns>
        private BusinessResult<System.Guid?> InitializeLinkedSoilKindData(FertiPlot fertiPlot, FertiEngineData fertiEngineData)
        {
            // Factor applied to every soil depth read from the engine. An engine value of 0.9 is
            // stored and compared as 90, so the plot field and the old-default comparison use the
            // same scale.
            int cmTom3CoefConvInt = 100;
            // The new id is kept aside and also returned, because the plot is switched to the old
            // soil kind below so that its old defaults can be computed.
            System.Guid? newSoilKindId = fertiPlot.FertiPlotDescription.SoilKindId;
            BusinessResult<System.Guid?> initializedSoilKind = new BusinessResult<System.Guid?> { Value = newSoilKindId };
            fertiPlot.FertiPlotDescription.SoilKindId = fertiPlot.FertiPlotDescription.OldSoilKindId;

            bool soilDepthKeepUserValue = true;
            bool littleStoneKeepUserValue = true;
            // The three flags start true. With no old soil kind, or an empty field, the field is
            // always recomputed from the new soil kind. A flag turns false only when the user's
            // value differs from the old default.
            bool usefulTankKeepUserValue = true;
            if (fertiPlot.FertiPlotDescription.OldSoilKindId != null)
            {
                fertiPlot.FertiPlotDescription.SoilKindId = fertiPlot.FertiPlotDescription.OldSoilKindId;
                // Clearing the cache makes the converter build engine data from this plot, which
                // at this point carries the old soil kind, rather than reuse earlier entries.
                FEDConverter.Cache.Clear();
                initializedSoilKind.Merge(FEDConverter.ConvertFertiPlots(new FertiPlotCollection { fertiPlot }));
                // Valeurs des paramètres liés à l'ancien type de sol
                FertiEngineData oldDefaultFedValues = FEDConverter.Result[0];
                // Initialized for N first. Each lookup below retries with another element when N
                // gives no value.
                CurrentFertiEngine.Initialize(oldDefaultFedValues, FertiElements.N);

                // Profondeur de sol :
                decimal? oldSoilDepth = null;
                if (fertiPlot.FertiPlotDescription.SoilDepth.HasValue)
                {
                    // The reference lookup writes the depth into
                    // oldDefaultFedValues.FertiEngineDataIn.SoilDepth, which is read on the next
                    // line.
                    CurrentFertiEngine.GetReferenceValue("MaxSoilRootingDepth", oldDefaultFedValues);
                    oldSoilDepth = (decimal?)oldDefaultFedValues.FertiEngineDataIn.SoilDepth.Value;
                    if (!oldSoilDepth.HasValue)
                    {
                        // Fallback: when the N setup gives no depth, the same lookup is repeated
                        // with the engine initialized for P.
                        CurrentFertiEngine.Initialize(oldDefaultFedValues, FertiElements.P);
                        CurrentFertiEngine.GetReferenceValue("MaxSoilRootingDepth", oldDefaultFedValues);
                        oldSoilDepth = (decimal?)oldDefaultFedValues.FertiEngineDataIn.SoilDepth.Value;
                    }

                    if (oldSoilDepth.HasValue)
                    {
                        // Conversion de la valeur par défaut de la profondeur de sol de la parcelle (coefficient de conversion du moteur de calcul pour les tonnes/m3 de terre).
                        oldSoilDepth *= cmTom3CoefConvInt;
                    }
                    // True only when the user's depth equals the scaled old default. For example,
                    // old default 0.8 gives 80, and a plot depth of 80 is treated as unmodified
                    // and will be replaced. A plot depth of 75 is kept.
                    soilDepthKeepUserValue = fertiPlot.FertiPlotDescription.SoilDepth == oldSoilDepth;
                }

                // Elément grossier : indépendant de la profondeur de sol (pas de conversion nécessaire)
                if (fertiPlot.FertiPlotDescription.LittleStoneContent != null)
                {
                    // Re-initialized for N because the soil depth step may have left the engine on
                    // P.
                    CurrentFertiEngine.Initialize(oldDefaultFedValues, FertiElements.N);
                    CurrentFertiEngine.GetReferenceValue("DefaultLittleStoneContent", oldDefaultFedValues);
                    decimal? oldLittleStoneContent = oldDefaultFedValues.FertiEngineDataOut.DefaultLittleStoneContent;
                    littleStoneKeepUserValue = fertiPlot.FertiPlotDescription.LittleStoneContent == oldLittleStoneContent;
                }

                // Réserve utile :
                if (fertiPlot.FertiPlotDescription.UsefulTank != null)
                {
                    // The engine is still on N here unless the LittleStoneContent branch was
                    // skipped after a P fallback in the soil depth step.
                    CurrentFertiEngine.GetReferenceValue("DefaultUsefulTank", oldDefaultFedValues);
                    decimal? oldUsefulTank = oldDefaultFedValues.FertiEngineDataOut.DefaultUsefulTank;

                    if (oldUsefulTank == null)
                    {
                        // Fallback to the SO element when N yields no default useful tank.
                        CurrentFertiEngine.Initialize(oldDefaultFedValues, FertiElements.SO);
                        CurrentFertiEngine.GetReferenceValue("DefaultUsefulTank", oldDefaultFedValues);
                        oldUsefulTank = oldDefaultFedValues.FertiEngineDataOut.DefaultUsefulTank;
                    }
                    if (oldUsefulTank != null)
                    {
                        // The old default is multiplied by 1000 and truncated toward zero before
                        // the comparison. For example, 0.1234 becomes 123, so a plot value of 123
                        // counts as unmodified.
                        int oldUsefulTankInt = (int)(oldUsefulTank.Value * 1000);
                        usefulTankKeepUserValue = fertiPlot.FertiPlotDescription.UsefulTank == oldUsefulTankInt;
                    }
                }
            }
            // Restores the new soil kind on the plot, whether or not an old soil kind was
            // processed.
            fertiPlot.FertiPlotDescription.SoilKindId = newSoilKindId;

            // Ajout des nouveaux paramètres choisis pour le calcul à venir :
            FEDConverter.Cache.Clear();
            // Leaves the caller's engine data, which describes the new soil kind, as the only
            // cached converter entry.
            FEDConverter.Cache.Add(fertiEngineData);

            // Profondeur de sol
            if (soilDepthKeepUserValue)
            {
                // This mirrors the old-default lookup: N first, then P when N gives no depth, and
                // the same ×100 scaling, so a later comparison against this value matches.
                CurrentFertiEngine.Initialize(fertiEngineData, FertiElements.N);
                // Cleared first, so that the field ends up holding only what the lookups below
                // produce.
                fertiPlot.FertiPlotDescription.SoilDepth = null;
                CurrentFertiEngine.GetReferenceValue("MaxSoilRootingDepth", fertiEngineData);
                fertiPlot.FertiPlotDescription.SoilDepth = (decimal?)fertiEngineData.FertiEngineDataIn.SoilDepth.Value;
                // A null depth here means the N lookup produced nothing, so the P fallback runs.
                if (fertiPlot.FertiPlotDescription.SoilDepth == null)
                {
                    CurrentFertiEngine.Initialize(fertiEngineData, FertiElements.P);
                    CurrentFertiEngine.GetReferenceValue("MaxSoilRootingDepth", fertiEngineData);
                    fertiPlot.FertiPlotDescription.SoilDepth = (decimal?)fertiEngineData.FertiEngineDataIn.SoilDepth.Value;
                }
                if (fertiPlot.FertiPlotDescription.SoilDepth != null)
                {
                    // Conversion de la valeur par défaut de la profondeur de sol de la parcelle (coefficient de conversion du moteur de calcul pour les tonnes/m3 de terre).
                    fertiPlot.FertiPlotDescription.SoilDepth *= cmTom3CoefConvInt;
                }
            }

            // One InitFertiDescription instance serves both default initializers below.
            var initer = new InitFertiDescription();
            // Elément grossier
            if (littleStoneKeepUserValue)
            {
                // Cleared before the helper runs, with the engine initialized for N on the new
                // data.
                fertiPlot.FertiPlotDescription.LittleStoneContent = null;
                CurrentFertiEngine.Initialize(fertiEngineData, FertiElements.N);
                initer.InitializeDefaultLittleStone(fertiPlot, CurrentFertiEngine);
            }
            // Réserve utile
            if (usefulTankKeepUserValue)
            {
                CurrentFertiEngine.Initialize(fertiEngineData, FertiElements.N);
                // The second argument is passed as null, as in the SO retry below.
                initer.InitializeDefaultUsefulTank(fertiPlot, null, CurrentFertiEngine);

                // Still empty after the N attempt, so the SO element is tried, matching the SO
                // fallback used for the old default.
                if (!fertiPlot.FertiPlotDescription.UsefulTank.HasValue)
                {
                    CurrentFertiEngine.Initialize(fertiEngineData, FertiElements.SO);
                    initer.InitializeDefaultUsefulTank(fertiPlot, null, CurrentFertiEngine);
                }
            }
            return initializedSoilKind;
        }

        /// <summary>
        /// Librèle les champs culture pour initialisations avec les nouvelles valeurs.
        /// </summary>
        /// <param name="fertiPlot">FertiPlot</param>
        /// <param name="methodChange">is method change</param>
        /// <param name="fertiEngineData">FertiEngineData</param>
        /// <param name="businessResult">BusinessResult</param>
        /// <returns>FertiPlot</returns>
        private FertiPlot InitializeCropDefaultData(FertiPlot fertiPlot, ref bool methodChange, FertiEngineData fertiEngineData, BusinessResult businessResult)
        {
            // Starts empty so that the merge below is valid even when no crop is loaded.
            BusinessResult loadCropsBusinessResult = new BusinessResult();
            System.Guid? newCropId = null;
            FertiMethod fertiMethod = null;
            // The previous cause is kept for InitializeLinkedCropData. A non-DEFAULT previous
            // cause means the plot had no usable method, so full crop defaults are applied later
            // instead of a partial refresh.
            UnknownMethodCause oldUnknownMethodCause = fertiPlot.FertiPlotDescription.UnknownMethodCause;
            // DEFAULT is used downstream to mean that the crop resolved to a method with a
            // formula. Every failure path below overwrites it.
            fertiPlot.FertiPlotDescription.UnknownMethodCause = UnknownMethodCause.DEFAULT;
            if (Lanlavik.GuidHelper.IsNullOrEmpty(fertiPlot.FertiPlotDescription.CropId))
            {
                // With no crop, the plot's crop-dependent data are emptied and the cause is set to
                // NullCrop, which makes InitializeLinkedCropData return at once.
                fertiPlot = EmptyFertiPlot(fertiPlot);
                fertiPlot.FertiPlotDescription.UnknownMethodCause = UnknownMethodCause.NullCrop;
                // Lorsqu'aucune culture n'est renseignée,
                // le moteur de calcul est réinitialisé.
                foreach(var element in FertilizingHelper.GetAllFertiElements())
                {
                    // An empty FertiMethod resets the main formula and method codes for each
                    // element returned by GetAllFertiElements.
                    this.SetMainFormulaCodeAndMethodCode(new FertiMethod(), fertiPlot, element);
                }
            }
            else
            {
                LoadListService loadListService = new LoadListService();
                LookupCropFilter lookupCropFilter = new LookupCropFilter();
                lookupCropFilter.IdsToLoad.Add(fertiPlot.FertiPlotDescription.CropId.Value);
                lookupCropFilter.DataKinds = DataKinds.MainData;
                lookupCropFilter.LoadingLevel = LoadingLevel.Simple;
                lookupCropFilter.CropInfoLevels = LookupCropInfoLevels.BasicInfoForList | LookupCropInfoLevels.FertilizerData;
                // The load result is merged only after the method lookup, at the end of this
                // method.
                LookupCropCollection lookupCropCollection = loadListService.LoadCrops(lookupCropFilter, null, out loadCropsBusinessResult);
                if (lookupCropCollection.IsNotNullOrEmpty())
                {
                    newCropId = lookupCropCollection[0].FertiCropId;
                }

                if (Lanlavik.GuidHelper.IsNullOrEmpty(newCropId))
                {
                    // CropWithoutFormula skips the method lookup. InitializeLinkedCropData then
                    // sees a non-DEFAULT cause and empties the plot.
                    fertiPlot.FertiPlotDescription.UnknownMethodCause = UnknownMethodCause.CropWithoutFormula;
                }
            }

            if (fertiPlot.FertiPlotDescription.UnknownMethodCause != UnknownMethodCause.NullCrop && fertiPlot.FertiPlotDescription.UnknownMethodCause != UnknownMethodCause.CropWithoutFormula)
            {
                BusinessResult<string> dprtBusinessResult = FertiHelperService.GetDprtCode(fertiPlot.FertiPlotDescription.CityId);
                businessResult.Merge(dprtBusinessResult);
                // Unlike the soil-kind path, the plot's current SoilKindId is passed directly,
                // without substituting Guid.Empty.
                FertiMainFormulaParameters parameters = new FertiMainFormulaParameters
                {
                    FertiElement = FertiElements.N,
                    FertiCropId = newCropId.Value,
                    Department = dprtBusinessResult.Value,
                    SoilKindId = fertiPlot.FertiPlotDescription.SoilKindId
                };
                fertiMethod = CurrentFertiEngine.GetFertiMethod(parameters);

                // La formule de calcul reste la même
                if (fertiPlot.FertiPlotDescription.FertiPlotNResult == null || fertiPlot.FertiPlotDescription.FertiPlotNResult.IsToBeInitialized || Lanlavik.StringHelper.IsNullOrEmpty(fertiPlot.FertiPlotDescription.FertiPlotNResult.MainFormulaCode) || !Lanlavik.StringHelper.IsNullOrEmpty(fertiPlot.FertiPlotDescription.FertiPlotNResult.MainFormulaCode) && fertiMethod.MainFormulaCode == fertiPlot.FertiPlotDescription.FertiPlotNResult.MainFormulaCode)
                {
                    if (Lanlavik.StringHelper.IsNullOrEmpty(fertiMethod.MainFormulaCode))
                    {
                        // UnknownFormula is not DEFAULT, so InitializeLinkedCropData will empty
                        // the plot and stop.
                        fertiPlot.FertiPlotDescription.UnknownMethodCause = UnknownMethodCause.UnknownFormula;
                    }

                    methodChange = false;
                }
            }
            businessResult.Merge(loadCropsBusinessResult);

            // fertiMethod is null on the NullCrop and CropWithoutFormula paths.
            // InitializeLinkedCropData returns before using it in those cases.
            InitializeLinkedCropData(fertiPlot, fertiEngineData, fertiMethod, oldUnknownMethodCause, businessResult);
            return fertiPlot;
        }

        /// <summary>
        /// Applies the new crop's linked data. Past the two early returns the cause is DEFAULT,
        /// which means the lookup in InitializeCropDefaultData ran, so fertiMethod is set and has a
        /// formula code. It then recomputes the residue and N balance dates, the crop system for
        /// F_X_LOR, the meadow modes for F_X_CAUPrairie, and EndingAbsorbDate.
        /// </summary>
        private void InitializeLinkedCropData(FertiPlot fertiPlot, FertiEngineData fertiEngineData, FertiMethod fertiMethod, UnknownMethodCause oldUnknownMethodCause, BusinessResult businessResult)
        {
            if (fertiPlot.FertiPlotDescription.UnknownMethodCause == UnknownMethodCause.NullCrop)
            {
                return;
            }
            else if (fertiPlot.FertiPlotDescription.UnknownMethodCause != UnknownMethodCause.DEFAULT)
            {
                // Si la culture n'a pas de code de formule on arrête là.
                EmptyFertiPlot(fertiPlot);
                // Any other non-DEFAULT cause, such as CropWithoutFormula or UnknownFormula, ends
                // here after emptying the plot.
                return;
            }

            // Récupération d'une nouvelle culture
            CropCollection crops = CropDalService.LoadCrops(new CropFilter
            {
                CropId = fertiPlot.FertiPlotDescription.CropId.Value,
                CropInfoLevels = CropInfoLevels.CropDescriptionFertilizerValue | CropInfoLevels.CropDescriptionData,
                LoadingLevel = LoadingLevel.DALOnly
            }, null, businessResult);
            // HasViolations checks the whole accumulated result. A violation merged earlier, for
            // example from the department lookup, also skips this block.
            if (!businessResult.HasViolations() && crops.IsNotNullOrEmpty())
            {
                Crop crop = crops[0];

                if (oldUnknownMethodCause != UnknownMethodCause.DEFAULT)
                {
                    // The plot previously had no usable method, so all crop-linked fields take the
                    // new crop's defaults.
                    InitializeLinkedCropDataDefaultValues(fertiPlot, fertiEngineData, crop);
                }
                else
                {
                    // The plot already had a method, so only the values handled by that helper are
                    // refreshed from the new crop, against the old crop.
                    ReinitializeUnmodifiedLinkedCropData(fertiPlot, fertiEngineData, fertiMethod, crop, businessResult);
                }
                // The engine's crop value is cast to a string and used as the fertilization crop
                // code.
                businessResult.Merge(InitializeNBalanceStartAbs(fertiPlot, (string)fertiEngineData.FertiEngineDataIn.Crop.Value));
                new InitFertiCrop(_fertiListDataHelperService.Value).InitializeFemaleOccupancyCoeffLabel(fertiPlot, fertiMethod.MainFormulaCode, (string)fertiEngineData.FertiEngineDataIn.Crop.Value, businessResult);
            }
            // Une nouvelle date de résidu peut avoir été remontée depuis la culture semé (Engine)
            CurrentFertiEngine.Initialize(fertiEngineData, FertiElements.N);
            // The residue date is read after initializing for N. The N balance start date on the
            // next line depends on it, so this order matters.
            fertiPlot.FertiPlotDescription.ResiduAnalysisDate = InitFertiRemains.InitResiduAnalysisDate(CurrentFertiEngine);
            fertiPlot.FertiPlotDescription.NBalanceStartingDate = InitFertiCrop.InitNBalanceStartingDate(fertiMethod.MainFormulaCode, fertiPlot.FertiPlotDescription.ResiduAnalysisDate, CurrentFertiEngine);
            if (fertiMethod.MainFormulaCode == FertiMainFormulaCode.F_X_LOR)
            {
                if (!fertiPlot.FertiPlotDescription.CropSystemId.HasValue)
                {
                    // For F_X_LOR, a default crop system is filled in only when none is set. A
                    // user's choice is kept.
                    fertiPlot.FertiPlotDescription.CropSystemId = _fertiListDataHelperService.Value.GetFertiListDataDefaultId(FertiListDataKind.CropSystemForTieup, businessResult);
                }
            }

            // The N result's formula code is overwritten here with the new method's code, which
            // the next method change check compares against.
            fertiPlot.FertiPlotDescription.FertiPlotNResult.MainFormulaCode = fertiMethod.MainFormulaCode;
            if (fertiPlot.FertiPlotDescription.FertiPlotNResult.MainFormulaCode == FertiMainFormulaCode.F_X_CAUPrairie)
            {
                // A fresh collection is created before the rule service fills it. Any other
                // formula clears the meadow modes.
                fertiPlot.FertiPlotDescription.MeadowFarmingModes = new MeadowFarmingModeCollection();
                var busRes = FertiRuleService.InitializeMeadowFarmingModes(fertiPlot);
                businessResult.Merge(busRes);
            }
            else
            {
                fertiPlot.FertiPlotDescription.MeadowFarmingModes = null;
            }

            DateTime? nonAbsorbDelayDate = null;
            // On recalcule la date de coupure de culture avec la date de fin et le délai de non absorption
            if (fertiPlot.FertiPlotDescription.HarvestingDate.HasValue)
            {
                CurrentFertiEngine.GetReferenceValue("NonAbsorbDelay", fertiEngineData);
                decimal? nonAbsorbDelay = fertiEngineData.FertiEngineDataOut.NonAbsorbDelay;
                if (nonAbsorbDelay.HasValue)
                {
                    // The cut-off date is the harvest date minus the engine's delay in days. For
                    // example, a 30-day delay before a harvest on 15 July gives 15 June. Without a
                    // harvest date or a delay, the date is cleared.
                    nonAbsorbDelayDate = fertiPlot.FertiPlotDescription.HarvestingDate.Value.AddDays(-Convert.ToDouble(nonAbsorbDelay, CultureInfo.InvariantCulture));
                }
            }
            fertiPlot.FertiPlotDescription.EndingAbsorbDate = nonAbsorbDelayDate;
            // Reset to 0 on every crop refresh that gets this far.
            fertiPlot.FertiPlotDescription.IsFrostRivenPulseCropAssociated = 0;

            //Sert à savoir si l'utilisateur a modifié la valeur pour mettre à jour l'info complémentaire
            fertiPlot.FertiPlotDescription.FertiPlotNResult.IsInclusiveDoseModified = false;
        }
        /// <summary>
        /// Initialise le bilan azoté.
        /// </summary>
        /// <param name="fertiPlot">fertiPlot</param>
        /// <param name="fertiCropCode">fertiCropCode</param>
        /// <returns>résultat métier</returns>
        private BusinessResult InitializeNBalanceStartAbs(FertiPlot fertiPlot, string fertiCropCode)
        {
            // Returns its own result, which the caller merges. Nothing is initialized unless the
            // rule accepts this plot and crop code.
            BusinessResult businessResult = new BusinessResult();
            if (NFertilizingRule.ShouldInitializeDefaultDataAndBalanceStartAbs(fertiPlot, fertiCropCode))
            {
                InitFertiCrop cropHelper = new InitFertiCrop(_fertiListDataHelperService.Value, _fertiInitHelperService.Value);
                cropHelper.InitDefaultDataNBalanceStartAbs(fertiPlot, businessResult);
            }
            return businessResult;
        }

        /// <summary>
        /// Initialisation dans le cas d'une culture valide mais que les valeurs de variétés et rendements vises ne
        /// viennent pas d'être remis à 0.
        /// On vérifie tout de même que cette culture permette d'intialiser les champs. On initialise les rendements
        /// visés avec ceux de la nouvelle culture.
        /// On initialise les valeurs clés de variétés.
        /// </summary>
        /// <param name="fertiPlot">FertiPlot</param>
        /// <param name="fertiEngineData">FertiEngineData</param>
        /// <param name="crop">Lanlavik.PV.Common.List.Crop.Crop</param>
        /// <param name="fertiMethod">Lanlavik.PV.Common.Fertilizing.FertiMethod</param>
        /// <param name="businessResult">BusinessResult</param>
        private void ReinitializeUnmodifiedLinkedCropData(FertiPlot fertiPlot, FertiEngineData fertiEngineData, FertiMethod fertiMethod, Crop crop, BusinessResult businessResult)
        {
            CropCollection cropCollection = null;
            // cropCollection stays null when there is no old crop id, and the block below does not
            // run.
            if (fertiPlot.FertiPlotDescription.OldCropId != null)
            {
                cropCollection = CropDalService.LoadCrops(new CropFilter { CropId = fertiPlot.FertiPlotDescription.OldCropId.Value, LoadingLevel = LoadingLevel.DALOnly, CropInfoLevels = CropInfoLevels.CropDescriptionData | CropInfoLevels.CropDescriptionFertilizerValue }, null, businessResult);
            }

            if (!businessResult.HasViolations() && cropCollection.IsNotNullOrEmpty())
            {
                Crop oldCrop = cropCollection[0];
                // The variety is cleared and re-initialized only when the botanical species
                // changes. A change between crops of the same species keeps the variety.
                if (crop.CropDescription.FertiBotanicalSpeciesId != oldCrop.CropDescription.FertiBotanicalSpeciesId)
                {
                    fertiPlot.FertiPlotDescription.VarietyId = null;
                    InitFertiCrop initFertiCrop = new InitFertiCrop(_fertiListDataHelperService.Value);
                    initFertiCrop.InitVarietyOutlet(fertiPlot, fertiMethod.MainFormulaCode, businessResult);
                }

                // Yields, their units and IsExportedGrapeStalks are always copied from the new
                // crop, replacing the plot's values.
                fertiPlot.FertiPlotDescription.ObjectiveYield = crop.CropDescription.ObjectiveYield;
                fertiPlot.FertiPlotDescription.YieldUnitId = crop.CropDescription.YieldUnitId;
                fertiPlot.FertiPlotDescription.ResidueYield = crop.CropDescription.ResidueYield;
                fertiPlot.FertiPlotDescription.ResidueYieldUnitId = crop.CropDescription.ResidueYieldUnitId;
                fertiPlot.FertiPlotDescription.IsExportedGrapeStalks = crop.CropDescription.IsExportedGrapeStalks;
                // Sowing and harvest dates are reset only for these five formula codes. For other
                // formulas the plot keeps its dates.
                if (fertiMethod.MainFormulaCode == FertiMainFormulaCode.F_X_NF || fertiMethod.MainFormulaCode == FertiMainFormulaCode.F_X_CAUMSW || fertiMethod.MainFormulaCode == FertiMainFormulaCode.F_X_CAUCAPSW || fertiMethod.MainFormulaCode == FertiMainFormulaCode.F_X_Forfaitaire || fertiMethod.MainFormulaCode == FertiMainFormulaCode.F_X_CAUPrairie)
                {
                    if (crop.CropDescription.EstimatedSowingDate.HasValue)
                    {
                        // The crop gives only a month and day. The year is taken from the engine's
                        // HarvestYear.
                        fertiPlot.FertiPlotDescription.SowingDate = PlotRule.ConvertDate((int)fertiEngineData.FertiEngineDataIn.HarvestYear.Value, crop.CropDescription.EstimatedSowingDate.Value.Month, crop.CropDescription.EstimatedSowingDate.Value.Day);
                    }
                    else
                    {
                        fertiPlot.FertiPlotDescription.SowingDate = null;
                    }

                    if (crop.CropDescription.EstimatedHarvestDate.HasValue)
                    {
                        fertiPlot.FertiPlotDescription.HarvestingDate = PlotRule.ConvertDate((int)fertiEngineData.FertiEngineDataIn.HarvestYear.Value, crop.CropDescription.EstimatedHarvestDate.Value.Month, crop.CropDescription.EstimatedHarvestDate.Value.Day);
                    }
                    else
                    {
                        fertiPlot.FertiPlotDescription.HarvestingDate = null;
                    }

                    // Dans le cas où l'utilisateur change de cultures dont les dates sont un peu particulières
                    if (fertiPlot.FertiPlotDescription.SowingDate != null && fertiPlot.FertiPlotDescription.HarvestingDate != null && Lanlavik.DateHelper.IsGreaterThan(fertiPlot.FertiPlotDescription.SowingDate.Value, fertiPlot.FertiPlotDescription.HarvestingDate.Value, Lanlavik.DateComparisonType.DateOnly))
                    {
                        // When both dates fall in the harvest year and sowing comes after harvest,
                        // sowing moves back one year. For example, an October sowing with a July
                        // harvest becomes an October sowing in the previous year.
                        fertiPlot.FertiPlotDescription.SowingDate = fertiPlot.FertiPlotDescription.SowingDate.Value.AddYears(-1);
                    }
                }
            }
        }
    }
}
