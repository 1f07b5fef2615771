/*
 * Provides one recognition entry point per kind of imported record. Each takes a list of
 * recognition objects plus column keys (keys) and, for some kinds, keyRN, and hands them to
 * RecognitionDalService calls whose names end in Asso, Ref, Ortho or Geo. Where calls are chained,
 * each later call receives the list the earlier one returned, so records an earlier call marked
 * RecognitionState.VALID can make a later call unnecessary; most chained methods run their Ortho
 * call only while some record is still not VALID. Results come back as a BusinessResult<List<T>>,
 * as a list with an out BusinessResult, or, for several kinds, as null when datas or keys is null.
 * The only state held is a SOAP adapter, read only for crops keyed by VAR_CROP_CODEOFAG; each DAL
 * call needing an instance gets a new RecognitionDalService.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.Import;
using Lanlavik.PV.Common.Settings;
using Lanlavik.PV.Common.Supply;
using Lanlavik.PV.Common.Supply.Phyto;
using Lanlavik.Data;
using Lanlavik.ServiceModel;
using Microsoft.Data.SqlClient;
using Lanlavik.PV.Common.Right;
using Lanlavik.Rights;

namespace Lanlavik.PV.Core.Import
{
    /// <summary>
    /// Service de reconnaissance d'imports
    /// </summary>
    public class RecognitionService : ServiceBase, IRecognitionService
    {
        /// <summary>
        /// Read by RecognizeCrops alone, and only when keys contains VAR_CROP_CODEOFAG; it is
        /// readonly and set once in the constructor, so every call on this instance shares the same
        /// adapter.
        /// </summary>
        private readonly IRecognitionSoapAdapter _recognitionSoapAdater;

	    /// <summary>
	    /// Hands datas and keys to the instance method ActionPlotsRecognitionOrtho, with keys
	    /// passed on without a null or empty check. When datas is null, the fresh empty
	    /// BusinessResult created first is returned instead of a DAL result.
	    /// </summary>
	    public BusinessResult<List<ActionPlotRecognition>> RecognizeActionPlots(List<ActionPlotRecognition> datas, List<string> keys)
	    {
            BusinessResult<List<ActionPlotRecognition>> businessResult = new BusinessResult<List<ActionPlotRecognition>>();
            if (datas != null)
            {
                businessResult = new RecognitionDalService().ActionPlotsRecognitionOrtho(datas, keys);
            }
            return businessResult;
	    }
	
	
	     /// <summary>
        /// Constructeur du service
        /// </summary>
        public RecognitionService()
        {
            // The adapter is created here rather than passed in, so each new RecognitionService
            // builds its own; RecognizeCrops relies on this field being set before its
            // VAR_CROP_CODEOFAG branch runs.
            this._recognitionSoapAdater = new RecognitionSoapAdapter();
        }

        /// <summary>
        /// Reconnaissance des autres approvisionnements
        /// </summary>
        /// <param name="datas"></param>
        /// <param name="keys"></param>
        /// <param name="keyRN"></param>
        /// <returns></returns>
        public BusinessResult<List<OtherSupplyRecognition>> RecognizeOtherSupplies(List<OtherSupplyRecognition> datas, List<string> keys, List<string> keyRN)
        {
            // Two chained passes: a Ref pass driven by keyRN, then an Ortho pass driven by keys.
            // Each runs only if datas is non-null and its own key list has at least one entry. If
            // neither key list has entries, the empty BusinessResult created here is returned
            // untouched.
            BusinessResult<List<OtherSupplyRecognition>> businessResult = new BusinessResult<List<OtherSupplyRecognition>>();
            if (datas != null && keyRN != null && keyRN.Count > 0)
            {
                businessResult = RecognitionDalService.OtherSuppliesRecognitionRef(datas, keyRN);
                // Reassigning datas makes the Ortho pass below start from the list the Ref pass
                // returned; if that Value is null, the Ortho pass is skipped by its null check.
                datas = businessResult.Value;
            }
            if (datas != null && keys != null && keys.Count > 0)
            {
                // When this runs, its result replaces the Ref result as the return value; with
                // keys null or empty, the caller gets the Ref result.
                businessResult = new RecognitionDalService().OtherSuppliesRecognitionOrtho(datas, keys);
            }
            return businessResult;
        }


        /// <summary>
        /// Reconnaissance des semences
        /// </summary>
        /// <param name="datas"></param>
        /// <param name="keys"></param>        
        /// <returns></returns>
        public BusinessResult<List<SeedRecognition>> RecognizeSeeds(List<SeedRecognition> datas, List<string> keys)
        {
            // Only datas is checked; keys may reach SeedsRecognitionOrtho as null or empty.
            BusinessResult<List<SeedRecognition>> businessResult = new BusinessResult<List<SeedRecognition>>();
            if (datas != null)
            {
                businessResult = new RecognitionDalService().SeedsRecognitionOrtho(datas, keys);
            }
            return businessResult;
        }

        /// <summary>
        /// Reconnaissance des actions
        /// </summary>
        /// <param name="datas"></param>
        /// <param name="keys"></param>
        /// <returns></returns>
        public BusinessResult<List<ActionRecognition>> RecognizeActions(List<ActionRecognition> datas, List<string> keys)
        {
			BusinessResult<List<ActionRecognition>> businessResult = new BusinessResult<List<ActionRecognition>>();
            // Both conditions must hold: a null datas, or a null or empty keys, returns the empty
            // result with no DAL call.
            if (datas != null && !EnumerableHelper.IsNullOrEmpty(keys))
            {
                businessResult = new RecognitionDalService().ActionsRecognitionOrtho(datas, keys);
            }
            return businessResult;
        }

        /// <summary>
        /// Reconnaissance des supports
        /// </summary>
        /// <param name="datas"></param>
        /// <param name="keys"></param>
        /// <param name="importId"></param>
        /// <param name="isAssociated"></param>
		/// <param name="isImportedConcept"></param>
        /// <returns></returns>
        public BusinessResult<List<SupportRecognition>> RecognizeSupports(List<SupportRecognition> datas, List<string> keys, Guid importId, bool isAssociated, bool isImportedConcept)
        {
            // Runs an Asso pass tied to importId when isAssociated is set and datas is non-null,
            // then an Ortho pass only while some record is still WAITING.
            BusinessResult<List<SupportRecognition>> businessResult = new BusinessResult<List<SupportRecognition>>();
            if (isAssociated && datas != null)
            {
                businessResult = new RecognitionDalService().SupportsRecognitionAssoPlot(datas, importId, keys);
                // The Ortho gate below reads the list the Asso pass returned, so records that pass
                // resolved no longer count as WAITING.
                datas = businessResult.Value;
            }
            if (datas != null)
            {
                // The gate tests for WAITING, not for "anything but VALID", so a record that is
                // neither does not trigger the Ortho pass. Example: 3 records after Asso, 2 VALID
                // and 1 WAITING, give a count of 1 and the Ortho pass runs on all 3; 3 VALID give
                // 0 and the Asso result is returned.
                if (datas.FindAll(reco => reco.State == RecognitionState.WAITING).ToList().Count > 0)
                {
                    // Its result takes the place of the Asso result as the return value.
                    businessResult = new RecognitionDalService().SupportsRecognitionOrtho(datas, keys);
                }
            }
            return businessResult;
        }

        /// <summary>
        /// Reconnaissance des Durées d'enfouissement
        /// </summary>
        /// <param name="datas"></param>
        /// <param name="keys"></param>
        /// <param name="keyRN"></param>
        /// <returns></returns>
        public BusinessResult<List<BurryingDelayRecognition>> RecognizeBurryingDelays(List<BurryingDelayRecognition> datas, List<string> keys, List<string> keyRN)
        {
            // Chains a Ref pass on keyRN and an Ortho pass on keys, each gated on datas being
            // non-null and its key list being non-empty. Unlike RecognizeOtherSupplies, the Ref
            // pass also needs a FunctionManager.
            BusinessResult<List<BurryingDelayRecognition>> businessResult = new BusinessResult<List<BurryingDelayRecognition>>();
            if (datas != null && keyRN != null && keyRN.Count > 0)
            {
                // The FunctionManager is fetched before the Ref call, given null, the still-empty
                // businessResult and false; businessResult is then overwritten by the Ref result
                // on the next line.
                FunctionManager functionManager = ComputeRightDalService.GetFunctions(null, businessResult, false);
                businessResult = RecognitionDalService.BurryingDelaysRecognitionRef(datas, keyRN, functionManager);
                // The Ortho pass continues from the Ref output rather than from the caller's list.
                datas = businessResult.Value;
            }
            if (datas != null && keys != null && keys.Count > 0)
            {
                // This static call's result becomes the return value whenever keys has entries.
                businessResult = RecognitionDalService.BurryingDelaysRecognitionOrtho(datas, keys);
            }
            return businessResult;
        }

        /// <summary>
        /// Reconnaissance des Modes d'enfouissement
        /// </summary>
        /// <param name="datas"></param>
        /// <param name="keys"></param>
        /// <param name="keyRN"></param>
        /// <returns></returns>
        public BusinessResult<List<BurryingModeRecognition>> RecognizeBurryingModes(List<BurryingModeRecognition> datas, List<string> keys, List<string> keyRN)
        {
            // Same two-pass shape as RecognizeBurryingDelays: a Ref pass fed by a FunctionManager
            // from ComputeRightDalService, then an Ortho pass on keys working from the Ref output.
            BusinessResult<List<BurryingModeRecognition>> businessResult = new BusinessResult<List<BurryingModeRecognition>>();
            if (datas != null && keyRN != null && keyRN.Count > 0)
            {
                FunctionManager functionManager = ComputeRightDalService.GetFunctions(null, businessResult, false);
                businessResult = RecognitionDalService.BurryingModesRecognitionRef(datas, keyRN, functionManager);
                datas = businessResult.Value;
            }
            if (datas != null && keys != null && keys.Count > 0)
            {
                businessResult = RecognitionDalService.BurryingModesRecognitionOrtho(datas, keys);
            }
            return businessResult;
        }

        /// <summary>
        /// Reconnaissance des Cheptels Moyens
        /// </summary>
        /// <param name="datas"></param>
        /// <param name="keys"></param>
        /// <returns></returns>
        public BusinessResult<List<AverageLivestockRecognition>> RecognizeAverageLivestocks(List<AverageLivestockRecognition> datas, List<string> keys)
        {
            // Single Ortho pass; a null datas, or a null or empty keys, returns the new empty
            // result.
            BusinessResult<List<AverageLivestockRecognition>> businessResult = new BusinessResult<List<AverageLivestockRecognition>>();
            if (datas != null && keys != null && keys.Count > 0)
            {
                businessResult = RecognitionDalService.AverageLivestocksRecognitionOrtho(datas, keys);
            }
            return businessResult;
        }
        /// <summary>
        /// Optionally runs an Asso pass for importId, then an Ortho pass on only the records not
        /// yet VALID, and returns the full list. The filter below enumerates datas, so datas must
        /// be non-null when isAssociated is false, and the Asso Value must be non-null when it is
        /// true.
        /// </summary>
        public BusinessResult<List<AnimalCategoryRecognition>> RecognizeAnimalCategories(List<AnimalCategoryRecognition> datas, List<string> keys, Guid importId, bool isAssociated)
        {
            BusinessResult<List<AnimalCategoryRecognition>> businessResult = new BusinessResult<List<AnimalCategoryRecognition>>();
            if (isAssociated)
            {
                // The Asso output replaces datas and its result is merged into businessResult, so
                // the filter below sees associations already made.
                BusinessResult<List<AnimalCategoryRecognition>> associationResult = new RecognitionDalService().AnimalCategoriesRecognitionAsso(datas, importId);
                datas = associationResult.Value;
                businessResult.Merge(associationResult);
            }
            // Only records not in VALID state go on. Example: 5 records with 2 VALID after Asso
            // give a subset of 3.
            List<AnimalCategoryRecognition> notAssociatedYet = datas.Where(x => x.State != RecognitionState.VALID).ToList();
            if (notAssociatedYet != null && notAssociatedYet.Count > 0)
            {
                if (keys != null && keys.Count > 0)
                {
                    // The Ortho pass sees the subset only. Its result is merged rather than
                    // assigned, so the Asso content already in businessResult stays.
                    businessResult.Merge(RecognitionDalService.AnimalCategoriesRecognitionOrtho(notAssociatedYet, keys));
                }
            }
            // Value is reset to the full list, VALID records included, rather than the subset
            // handed to the Ortho pass.
            businessResult.Value = datas;
            return businessResult;
        }



        /// <summary>
        /// Reconnaissance des Statuts Action
        /// </summary>
        /// <param name="datas"></param>
        /// <param name="keys"></param>
        /// <returns></returns>
        public BusinessResult<List<ActionStatusRecognition>> RecognizeActionStatus(List<ActionStatusRecognition> datas, List<string> keys)
        {
			// keys is not checked here; only a null datas skips the DAL call.
			BusinessResult<List<ActionStatusRecognition>> businessResult = new BusinessResult<List<ActionStatusRecognition>>();
            if (datas != null)
            {
                businessResult = new RecognitionDalService().ActionStatusRecognitionOrtho(datas, keys);
            }
            return businessResult;
        }

        /// <summary>
        /// Reconnaissance des Catégories d'approvisionnement
        /// </summary>
        /// <param name="datas"></param>
        /// <param name="keys"></param>
        /// <returns></returns>
        public BusinessResult<List<SupplyCategoryRecognition>> RecognizeSupplyCategories(List<SupplyCategoryRecognition> datas, List<string> keys)
        {
            // Same null-datas-only gate as RecognizeActionStatus; keys reaches
            // SupplyCategoriesRecognitionOrtho as given.
            BusinessResult<List<SupplyCategoryRecognition>> businessResult = new BusinessResult<List<SupplyCategoryRecognition>>();
            if (datas != null)
            {
                businessResult = new RecognitionDalService().SupplyCategoriesRecognitionOrtho(datas, keys);
            }
            return businessResult;
        }
        /// <summary>
        /// Runs the static Ortho call only when datasToRecognize is non-null and keys has at least
        /// one entry; otherwise the new empty result is returned.
        /// </summary>
        public BusinessResult<List<OrganismClientKindRecognition>> RecognizeOrganismClientKinds(List<OrganismClientKindRecognition> datasToRecognize, List<string> keys)
        {
            BusinessResult<List<OrganismClientKindRecognition>> recognitionResult = new BusinessResult<List<OrganismClientKindRecognition>>();
            if (datasToRecognize != null && keys != null && keys.Count > 0)
            {
                recognitionResult = RecognitionDalService.OrganismClientKindRecognitionOrtho(datasToRecognize, keys);
            }
            return recognitionResult;
        }

        /// <summary>
        /// Same gate as RecognizeOrganismClientKinds, delegating to
        /// RecognizeAgriculturalActivityDetailsOrtho.
        /// </summary>
        public BusinessResult<List<AgriculturalActivityDetailRecognition>> RecognizeAgriculturalActivityDetails(List<AgriculturalActivityDetailRecognition> datasToRecognize, List<string> keys)
        {
            var recognitionResult = new BusinessResult<List<AgriculturalActivityDetailRecognition>>();
            if (datasToRecognize != null && keys != null && keys.Count > 0)
            {
                recognitionResult = RecognitionDalService.RecognizeAgriculturalActivityDetailsOrtho(datasToRecognize, keys);
            }
            return recognitionResult;
        }

        /// <summary>
        /// Reconnaissance des Stades végétatifs
        /// </summary>
        /// <param name="datas"></param>
        /// <param name="keys"></param>
        /// <param name="keyRN"></param>
        /// <returns></returns>
        public BusinessResult<List<GrowthStageRecognition>> RecognizeGrowthStages(List<GrowthStageRecognition> datas, List<string> keys, List<string> keyRN)
        {
            // Growth stages have a Ref pass only. keyRN decides whether it runs but is not passed
            // on; GrowthStagesRecognitionRef receives datas alone.
            BusinessResult<List<GrowthStageRecognition>> businessResult = new BusinessResult<List<GrowthStageRecognition>>();
            if (datas != null && keyRN != null && keyRN.Count > 0)
            {
                businessResult = new RecognitionDalService().GrowthStagesRecognitionRef(datas);
            }
            return businessResult;
        }

        /// <summary>
        /// Reconnaissance des opérations
        /// </summary>
        /// <param name="datas"></param>
        /// <param name="keys"></param>
        /// <param name="keyRN"></param>
        /// <param name="isImportedConcept"></param>
        /// <param name="isAssociated"></param>
        /// <param name="importId"></param>
        /// <returns></returns>
        public BusinessResult<List<OperationRecognition>> RecognizeOperations(List<OperationRecognition> datas, List<string> keys, List<string> keyRN, bool isImportedConcept, bool isAssociated, Guid importId)
        {
            // Three chained passes: Ref when keyRN has entries, Asso when isAssociated is set, and
            // Ortho while records remain not VALID. The Ref call receives isImportedConcept rather
            // than keyRN.
            BusinessResult<List<OperationRecognition>> businessResult = new BusinessResult<List<OperationRecognition>>();
            if (datas != null && keyRN != null && keyRN.Count > 0)
            {
                // datas is not reassigned from this result, so the Asso pass receives the caller's
                // list reference.
                businessResult = new RecognitionDalService().OperationsRecognizeReferentiel(datas, isImportedConcept);
            }
            if (isAssociated)
            {
                // The Asso Value replaces datas, and the merge adds this result onto whatever the
                // Ref pass produced.
                BusinessResult<List<OperationRecognition>> businessResultAsso = new RecognitionDalService().OperationsRecognitionAsso(datas, importId);
                datas = businessResultAsso.Value;
                businessResult.Merge(businessResultAsso);
            }
            if (datas != null)
            {
                // Any record not VALID triggers the Ortho pass, provided keys has entries.
                // Example: 4 records all VALID skip it, and the merged Ref and Asso result is
                // returned with Value set below.
                if (datas.FindAll(reco => reco.State != RecognitionState.VALID).ToList().Count > 0)
                {
                    if (keys != null && keys.Count > 0)
                    {
                        // The Ortho result is returned as is; the Value assignment below applies
                        // only to paths that skip this call.
                        businessResult = RecognitionDalService.OperationsRecognitionOrtho(datas, keys);
                        return businessResult;
                    }
                }
            }
            // Reached when Ortho did not run; Value is the list from the Asso pass, or the
            // caller's list when Asso did not run.
            businessResult.Value = datas;
            return businessResult;
        }       
        /// <summary>
        /// Reconnaissance des Destination
        /// </summary>
        /// <param name="datas"></param>
        /// <param name="keys"></param>
        /// <param name="keyRN"></param>
        /// <returns></returns>
        public BusinessResult<List<DestinationRecognition>> RecognizeDestinations(List<DestinationRecognition> datas, List<string> keys, List<string> keyRN)
        {
            // Single Ref pass, gated on datas being non-null and keyRN having entries.
            BusinessResult<List<DestinationRecognition>> businessResult = new BusinessResult<List<DestinationRecognition>>();
            if (datas != null && keyRN != null && keyRN.Count > 0)
            {
                businessResult = RecognitionDalService.DestinationRecognizeReferentiel(datas, keyRN);
            }
            return businessResult;
        }

        /// <summary>
        /// Reconnaissance des Laboratoires
        /// </summary>
        /// <param name="datas"></param>
        /// <param name="keys"></param>
        /// <returns></returns>
        public BusinessResult<List<LaboratoryRecognition>> RecognizeLaboratories(List<LaboratoryRecognition> datas, List<string> keys, Guid importId, List<Guid> farmGroupIds)
        {
            // An Asso pass, then up to two Ortho passes that differ only in their boolean
            // argument, true first and then false. Each Ortho pass runs only while some record is
            // not VALID, and the whole chain runs only when keys is non-null; no isAssociated
            // switch is involved.
            BusinessResult<List<LaboratoryRecognition>> businessResult = new BusinessResult<List<LaboratoryRecognition>>();

            if (keys != null)
            {
                // Whatever the Asso call returns, a null Value included, becomes the list tested
                // below.
                BusinessResult<List<LaboratoryRecognition>> businessResultAsso = new RecognitionDalService().LaboratoriesRecognitionAsso(datas, keys, importId, farmGroupIds);
                datas = businessResultAsso.Value;
                businessResult.Merge(businessResultAsso);

                if (datas != null)
                {
                    // The count of VALID records is compared with the total. Example: 5 records
                    // with 3 VALID give 3 != 5, so the first Ortho pass runs; 5 of 5 skip both
                    // remaining passes.
                    if (datas.FindAll(reco => reco.State == RecognitionState.VALID).ToList().Count != datas.Count)
                    {
                        // The true pass goes first; its output replaces datas, so the second test
                        // counts what it resolved.
                        BusinessResult<List<LaboratoryRecognition>> businessResultOrtho = RecognitionDalService.LaboratoriesRecognitionOrtho(datas, keys, true, farmGroupIds);
                        datas = businessResultOrtho.Value;
                        businessResult.Merge(businessResultOrtho);
                    }
                }

                if (datas != null)
                {
                    // Runs the false pass only for what the true pass left unresolved. An empty
                    // list gives 0 == 0, so neither Ortho pass runs.
                    if (datas.FindAll(reco => reco.State == RecognitionState.VALID).ToList().Count != datas.Count)
                    {
                        BusinessResult<List<LaboratoryRecognition>> businessResultOrtho = RecognitionDalService.LaboratoriesRecognitionOrtho(datas, keys, false, farmGroupIds);
                        datas = businessResultOrtho.Value;
                        businessResult.Merge(businessResultOrtho);
                    }
                }
            }

            // Returns the list after the last pass that ran, with every intermediate result merged
            // in.
            businessResult.Value = datas;
            return businessResult;
        }

        /// <summary>
        /// Reconnaissance des analyses de sol
        /// </summary>
        /// <param name="datas"></param>
        /// <param name="keys"></param>
        /// <param name="keyRN"></param>
        /// <returns></returns>
        public BusinessResult<List<SoilAnalysisRecognition>> RecognizeSoilAnalysis(List<SoilAnalysisRecognition> datas, List<string> keys, List<string> keyRN)
        {
            // Single Ortho pass gated on datas being non-null and keys having entries.
            BusinessResult<List<SoilAnalysisRecognition>> businessResult = new BusinessResult<List<SoilAnalysisRecognition>>();
            if (datas != null && keys != null && keys.Count > 0)
            {
                businessResult = RecognitionDalService.SoilAnalysisRecognitionOrtho(datas, keys);
            }
            return businessResult;
        }

        /// <summary>
        /// Reconnaissance des Pays
        /// </summary>
        /// <param name="datas"></param>
        /// <param name="keys"></param>
        /// <param name="keyRN"></param>
        /// <returns></returns>
        public BusinessResult<List<CountryRecognition>> RecognizeCountries(List<CountryRecognition> datas, List<string> keys, List<string> keyRN)
        {
            // Single Ortho pass with the same gate as RecognizeSoilAnalysis.
            BusinessResult<List<CountryRecognition>> businessResult = new BusinessResult<List<CountryRecognition>>();
            if (datas != null && keys != null && keys.Count > 0)
            {
                businessResult = RecognitionDalService.CountriesRecognitionOrtho(datas, keys);
            }
            return businessResult;
        }

        /// <summary>
        /// Reconnaissance des Nature d'approvisionnement
        /// </summary>
        /// <param name="datas"></param>
        /// <returns></returns>
        public BusinessResult<List<SupplyKindRecognition>> RecognizeSupplyKinds(List<SupplyKindRecognition> datas, List<string> keys)
        {
            // Only datas is checked; keys goes to the static SupplyKindsRecognitionOrtho as given.
            BusinessResult<List<SupplyKindRecognition>> businessResult = new BusinessResult<List<SupplyKindRecognition>>();
            if (datas != null)
            {
                businessResult = RecognitionDalService.SupplyKindsRecognitionOrtho(datas, keys);
            }
            return businessResult;
        }

        /// <summary>
        /// Reconnaissance des Cordinations territoriales
        /// </summary>
        /// <param name="datas"></param>
        /// <returns></returns>
        public BusinessResult<List<RegionalOfficeKindRecognition>> RecognizeRegionalOfficeKinds(List<RegionalOfficeKindRecognition> datas, List<string> keys)
        {
            // Same null-datas-only gate as RecognizeSupplyKinds.
            BusinessResult<List<RegionalOfficeKindRecognition>> businessResult = new BusinessResult<List<RegionalOfficeKindRecognition>>();
            if (datas != null)
            {
                businessResult = RecognitionDalService.RegionalOfficeKindsRecognitionOrtho(datas, keys);
            }
            return businessResult;
        }

        /// <summary>
        /// Reconnaissance des Matériel
        /// </summary>
        /// <param name="datas"></param>
        /// <param name="keys"></param>
        /// <returns></returns>
        public BusinessResult<List<EquipmentRecognition>> RecognizeEquipments(List<EquipmentRecognition> datas, List<string> keys, List<string> keyRN, bool isAssociated, Guid importId)
        {
            // Optional Asso pass for importId, then an Ortho pass when any record is still not
            // VALID and keys has entries. The Ortho result is returned as is; otherwise the result
            // holds the list after Asso.
            BusinessResult<List<EquipmentRecognition>> businessResult = new BusinessResult<List<EquipmentRecognition>>();
            if (isAssociated)
            {
                BusinessResult<List<EquipmentRecognition>> businessResultAsso = new RecognitionDalService().EquipmentsRecognitionAsso(datas, importId);
                datas = businessResultAsso.Value;
                businessResult.Merge(businessResultAsso);
            }
            if (datas != null)
            {
                // Any() stops at the first non-VALID record, giving the same decision as counting
                // them.
                if (datas.FindAll(reco => reco.State != RecognitionState.VALID).Any())
                {
                    if (!EnumerableHelper.IsNullOrEmpty(keys))
                    {
                        businessResult = RecognitionDalService.EquipmentsRecognitionOrtho(datas, keys);
                        return businessResult;
                    }
                }
            }
            // Reached when nothing was left to resolve or keys was empty.
            businessResult.Value = datas;
            return businessResult;
        }

        /// <summary>
        /// Reconnaissance des motivations
        /// </summary>
        /// <param name="datas"></param>
        /// <param name="keys"></param>
        /// <param name="isImportedConcept"></param>
        /// <returns></returns>
        public BusinessResult<List<MotivationRecognition>> RecognizeMotivations(List<MotivationRecognition> datas, List<string> keys, List<string> keyRN, bool isImportedConcept)
        {
            // Ref pass when keyRN has entries, called with isImportedConcept, then Ortho pass when
            // keys has entries. datas is not reassigned from the Ref result, so the Ortho call
            // receives the same list reference the Ref call got.
            BusinessResult<List<MotivationRecognition>> businessResult = new BusinessResult<List<MotivationRecognition>>();
            if (datas != null && keyRN != null && keyRN.Count > 0)
            {
                businessResult = RecognitionDalService.MotivationRecognitionRef(datas, isImportedConcept);
            }
            if (datas != null && keys != null && keys.Count > 0)
            {
                // When it runs, the Ortho result becomes the return value in place of the Ref
                // result.
                businessResult = RecognitionDalService.MotivationsRecognitionOrtho(datas, keys);
            }
            return businessResult;
        }
        /// <summary>
        /// Reconnaissance des fertilisations OAD
        /// </summary>
        /// <param name="datas"></param>
        /// <param name="keys"></param>
        /// <param name="keyRN"></param>
        /// <returns></returns>
        public BusinessResult<List<OADFertilizingRecognition>> RecognizeOADFertilizings(List<OADFertilizingRecognition> datas, List<string> keys, List<string> keyRN)
        {
            // Single Ortho pass gated on datas being non-null and keys having entries.
            BusinessResult<List<OADFertilizingRecognition>> businessResult = new BusinessResult<List<OADFertilizingRecognition>>();
            if (datas != null && keys != null && keys.Count > 0)
            {
                businessResult = RecognitionDalService.OADFertilizingsRecognitionOrtho(datas, keys);
            }
            return businessResult;
        }
        /// <summary>
        /// Reconnaissance des approvisionnements
        /// </summary>
        /// <param name="datas"></param>
        /// <param name="keys"></param>
        /// <param name="keyRN"></param>
        /// <param name="isAssociated"></param>
        /// <param name="importId"></param>
        /// <returns></returns>
        public BusinessResult<List<SupplyRecognition>> RecognizeSupplies(List<SupplyRecognition> datas, List<string> keys, List<string> keyRN, bool isAssociated, Guid importId)
        {
            // Ref, optional Asso, then Ortho for records not yet VALID. The Ref pass is gated on
            // keys containing the literal column key VAR_SUPPLY_CODE and is handed keyRN.
            BusinessResult<List<SupplyRecognition>> businessResult = new BusinessResult<List<SupplyRecognition>>();
            if (datas != null && keys != null && keys.Contains("VAR_SUPPLY_CODE"))
            {
                businessResult = new RecognitionDalService().SuppliesRecognitionRef(datas, keyRN);
                // Carrying the Ref output forward lets the Asso pass and the VALID test see
                // supplies already matched by code.
                datas = businessResult.Value;
            }
            if (isAssociated)
            {
                // The Asso Value replaces datas and its result is merged onto the Ref result.
                BusinessResult<List<SupplyRecognition>> businessResultAsso = new RecognitionDalService().SuppliesRecognitionAsso(datas, importId);
                datas = businessResultAsso.Value;
                businessResult.Merge(businessResultAsso);
            }
            if (datas != null)
            {
                // Example: after Ref and Asso, 10 supplies with 7 VALID leave 3, so the Ortho pass
                // runs on the whole list of 10 if keys has entries.
                if (datas.FindAll(reco => reco.State != RecognitionState.VALID).ToList().Count > 0)
                {
                    if (keys != null && keys.Count > 0)
                    {
                        // The Ortho result is returned directly, without the Value assignment
                        // below.
                        businessResult = new RecognitionDalService().SuppliesRecognitionOrtho(datas, keys);
                        return businessResult;
                    }
                }
            }
            businessResult.Value = datas;
            return businessResult;
        }
        /// <summary>
        /// Reconnaissance des matière active
        /// </summary>
        /// <param name="datas"></param>
        /// <param name="keys"></param>
        /// <returns></returns>
        public BusinessResult<List<ActiveSubstanceRecognition>> RecognizeActiveSubstances(List<ActiveSubstanceRecognition> datas, List<string> keys)
        {
            // Single Ortho pass gated on datas being non-null and keys having entries.
            BusinessResult<List<ActiveSubstanceRecognition>> businessResult = new BusinessResult<List<ActiveSubstanceRecognition>>();
            if (datas != null && keys != null && keys.Count > 0)
            {
                businessResult = RecognitionDalService.ActiveSubstancesRecognitionOrtho(datas, keys);
            }
            return businessResult;
        }
        /// <summary>
        /// Reconnaissance des mode de conseil
        /// </summary>
        /// <param name="datas"></param>
        /// <param name="keys"></param>
        /// <returns></returns>
        public BusinessResult<List<AdviceModeRecognition>> RecognizeAdviceModes(List<AdviceModeRecognition> datas, List<string> keys)
        {
            // keys is only null-checked, so an empty key list still reaches the DAL call; the
            // fallback is a new empty result, not null.
            if (datas != null && keys != null)
            {
                return RecognitionDalService.AdviceModesRecognitionOrtho(datas, keys);
            }
            return new BusinessResult<List<AdviceModeRecognition>>();
        }
        /// <summary>
        /// Reconnaissance des types d'irrigation
        /// </summary>
        /// <param name="datas"></param>
        /// <param name="keys"></param>
        /// <returns></returns>
        public BusinessResult<List<IrrigationKindRecognition>> RecognizeIrrigationKinds(List<IrrigationKindRecognition> datas, List<string> keys)
        {
            // Same pattern as RecognizeAdviceModes: null checks on both lists, DAL result returned
            // directly, new empty result otherwise.
            if (datas != null && keys != null)
            {
                return RecognitionDalService.IrrigationKindsRecognitionOrtho(datas, keys);
            }
            return new BusinessResult<List<IrrigationKindRecognition>>();
        }
        /// <summary>
        /// Reconnaissance des types de protection
        /// </summary>
        /// <param name="datas"></param>
        /// <param name="keys"></param>
        /// <returns></returns>
        public BusinessResult<List<ProtectionKindRecognition>> RecognizeProtectionKinds(List<ProtectionKindRecognition> datas, List<string> keys)
        {
            // Same pattern as RecognizeAdviceModes, for protection kinds.
            if (datas != null && keys != null)
            {
                return RecognitionDalService.ProtectionKindsRecognitionOrtho(datas, keys);
            }
            return new BusinessResult<List<ProtectionKindRecognition>>();
        }
        /// <summary>
        /// Reconnaissance des types d'espace spécifique
        /// </summary>
        /// <param name="datas"></param>
        /// <param name="keys"></param>
        /// <returns></returns>
        public BusinessResult<List<SpecificAreaKindRecognition>> RecognizeSpecificAreaKinds(List<SpecificAreaKindRecognition> datas, List<string> keys)
        {
            // Same pattern as RecognizeAdviceModes, for specific area kinds.
            if (datas != null && keys != null)
            {
                return RecognitionDalService.SpecificAreaKindsRecognitionOrtho(datas, keys);
            }
            return new BusinessResult<List<SpecificAreaKindRecognition>>();
        }

        /// <summary>
        /// Reconnaissance des types de matériel
        /// </summary>
        /// <param name="datas"></param>
        /// <param name="keys"></param>
        /// <returns></returns>
        public BusinessResult<List<EquipmentKindRecognition>> RecognizeEquipmentKinds(List<EquipmentKindRecognition> datas, List<string> keys)
        {
            // Same pattern as RecognizeAdviceModes, delegating to the static
            // EquipmentKindRecognition.
            if (datas != null && keys != null)
            {
                return RecognitionDalService.EquipmentKindRecognition(datas, keys);
            }
            return new BusinessResult<List<EquipmentKindRecognition>>();
        }

        /// <summary>
        /// Reconnaissance des types de parcelle cadastrale
        /// </summary>
        /// <param name="datas"></param>
        /// <param name="keys"></param>
        /// <returns></returns>
        public BusinessResult<List<CadastralPlotRecognition>> RecognizeCadastralPlots(List<CadastralPlotRecognition> datas, List<string> keys)
        {
            // Same pattern as RecognizeAdviceModes, for cadastral plots.
            if (datas != null && keys != null)
            {
                return RecognitionDalService.CadastralPlotsRecognitionOrtho(datas, keys);
            }
            return new BusinessResult<List<CadastralPlotRecognition>>();
        }
        /// <summary>
        /// Reconnaissance des espèces Botaniques
        /// </summary>
        /// <param name="datas"></param>
        /// <param name="keys"></param>
        /// <returns></returns>
        public BusinessResult<List<BotanicalSpeciesRecognition>> RecognizeBotanicalSpecies(List<BotanicalSpeciesRecognition> datas, List<string> keys, List<string> keyRN)
        {
            // Ref pass with keyRN, then Ortho pass with keys. The Ortho gate checks keys alone,
            // and datas is not reassigned between the calls, so both receive the caller's list.
            BusinessResult<List<BotanicalSpeciesRecognition>> businessResult = new BusinessResult<List<BotanicalSpeciesRecognition>>();
            if (datas != null && keyRN != null && keyRN.Count > 0)
            {
                businessResult = new RecognitionDalService().BotanicalSpeciesRecognitionReferential(datas, keyRN);
            }
            if (keys != null && keys.Count > 0)
            {
                // When keys has entries, this result replaces the Ref result as the return value.
                businessResult = RecognitionDalService.BotanicalSpeciesRecognitionOrtho(datas, keys);
            }
            return businessResult;
        }

        /// <summary>
        /// Reconnaissance des cultures
        /// </summary>
        /// <param name="datas"></param>
        /// <param name="keys"></param>
        /// <param name="importId"></param>
        /// <returns></returns>
        public BusinessResult<List<CropRecognition>> RecognizeCrops(List<CropRecognition> datas, List<string> keys, Guid importId, bool isAssociated, List<string> keyRN, bool isImportedConcept, bool isNoFirstAssociated)
        {
            // Crops go through up to three stages. First Asso, when keys is non-null and
            // isAssociated is set. Then either the SOAP adapter lookup for VAR_CROP_CODEOFAG,
            // which ends the method, or Ref and Ortho for records not yet VALID.
            // isNoFirstAssociated set to true skips Ref and Ortho and returns the list after Asso.
            BusinessResult<List<CropRecognition>> businessResult = new BusinessResult<List<CropRecognition>>();
            if (keys != null)
            {
                if (isAssociated)
                {
                    BusinessResult assoResult;
                    // Asso returns the list and reports through an out result, which is merged
                    // here.
                    datas = new RecognitionDalService().CropsRecognitionAsso(datas, keys, importId, out assoResult);
                    businessResult.Merge(assoResult);
                }
                // The VAR_CROP_CODEOFAG key takes priority over every later pass: if keys includes
                // it, the adapter's answer becomes Value and the method returns, skipping Ref and
                // Ortho even for unresolved records.
                if (EnumerableHelper.IsNotNullOrEmpty(keys) && keys.Contains(RecognitionColumnKeyBE.VAR_CROP_CODEOFAG.ToString()))
                {
                    businessResult.Value = _recognitionSoapAdater.RecognizeCropsByOFAGCode(datas);
                    return businessResult;
                }
            }
            // With isNoFirstAssociated true, both remaining passes are bypassed, and the list from
            // Asso, or the caller's list, is returned as is.
            if (!isNoFirstAssociated)
            {
                if (datas != null)
                {
                    // Ref and Ortho are attempted only while at least one crop is not VALID.
                    // Example: 6 crops all VALID after Asso skip both.
                    if (datas.FindAll(reco => reco.State != RecognitionState.VALID).ToList().Count > 0)
                    {
                        // Both are created empty so the merges below work whichever pass its key
                        // check skips.
                        BusinessResult referentielResult = new BusinessResult();
                        BusinessResult orthoResult = new BusinessResult();

                        if (keyRN != null && keyRN.Count > 0)
                        {
                            // Ref runs first; its returned list is what the Ortho call receives.
                            datas = RecognitionDalService.CropsRecognitionReferential(datas, keyRN, out referentielResult, isImportedConcept);
                        }
                        businessResult.Merge(referentielResult);
                        if (keys != null && keys.Count > 0)
                        {
                            // Ortho gets the Ref output, records already resolved by Ref included.
                            datas = new RecognitionDalService().CropsRecognitionOrtho(datas, keys, out orthoResult);
                        }
                        businessResult.Merge(orthoResult);
                    }
                }
            }
            // Value is set from datas on every path that reaches here, including when
            // isNoFirstAssociated skipped everything.
            businessResult.Value = datas;
            return businessResult;

        }

        /// <summary>
        /// Reconnaissance des CropPAC
        /// </summary>
        /// <param name="datas"></param>
        /// <param name="keys"></param>
        /// <param name="isAssociated"></param>
        /// <returns></returns>
        public BusinessResult<List<CropPACRecognition>> RecognizeCropPACs(List<CropPACRecognition> datas, List<string> keys, bool isAssociated)
        {
            // A single Ortho pass, run only if datas is non-null, some record is not VALID, and
            // keys has entries; otherwise the new empty result is returned.
            BusinessResult<List<CropPACRecognition>> businessResult = new BusinessResult<List<CropPACRecognition>>();

            if (datas != null)
            {
                if (datas.FindAll(reco => reco.State != RecognitionState.VALID).ToList().Count > 0)
                {
                    if (keys != null && keys.Count > 0)
                    {
                        businessResult = RecognitionDalService.CropPACsRecognitionOrtho(datas, keys);
                    }
                }

            }
            return businessResult;
        }

        /// <summary>
        /// Reconnaissance des PACSpecification
        /// </summary>
        /// <param name="datas"></param>
        /// <param name="keys"></param>
        /// <param name="isAssociated"></param>
        /// <returns></returns>
        public BusinessResult<List<PACSpecificationRecognition>> RecognizePACSpecifications(List<PACSpecificationRecognition> datas, List<string> keys, bool isAssociated)
        {
            // Gated on keys alone; datas goes to PACSpecificationsRecognitionOrtho as given.
            BusinessResult<List<PACSpecificationRecognition>> businessResult = new BusinessResult<List<PACSpecificationRecognition>>();

            if (keys != null && keys.Count > 0)
            {
                businessResult = RecognitionDalService.PACSpecificationsRecognitionOrtho(datas, keys);
            }
            return businessResult;
        }


        /// <summary>
        /// Reconnaissance des tiers
        /// </summary>
        /// <param name="datas"></param>
        /// <param name="keys"></param>
        /// <param name="importId"></param>
        /// <returns></returns>
        public BusinessResult<List<ExternalThirdRecognition>> RecognizeExternalThirds(List<ExternalThirdRecognition> datas, List<string> keys, List<string> keyRN, Guid importId, bool isAssociated)
        {
            // Asso runs only when keys is non-null and isAssociated is set. The Ortho pass then
            // runs when some record is not VALID and keys has entries.
            BusinessResult<List<ExternalThirdRecognition>> businessResult = new BusinessResult<List<ExternalThirdRecognition>>();
            if (keys != null)
            {
                if (isAssociated)
                {
                    BusinessResult assoResult;
                    datas = new RecognitionDalService().ExternalThirdsRecognitionAsso(datas, keys, importId, out assoResult);
                    businessResult.Merge(assoResult);
                }
            }
            if (datas != null)
            {
                if (datas.FindAll(reco => reco.State != RecognitionState.VALID).ToList().Count > 0)
                {
                    // Created empty so the merge after the keys check works even when the Ortho
                    // call is skipped.
                    BusinessResult orthoResult = new BusinessResult();
                    if (keys != null && keys.Count > 0)
                    {
                        // Ortho returns the updated list and reports through orthoResult.
                        datas = new RecognitionDalService().ExternalThirdsRecognitionOrtho(datas, keys, out orthoResult);
                    }
                    businessResult.Merge(orthoResult);
                }
            }
            businessResult.Value = datas;
            return businessResult;
        }

        /// <summary>
        /// Reconnaissance des exploitations agricoles
        /// </summary>
        /// <param name="datas"></param>
        /// <param name="keys"></param>
        /// <returns></returns>
        public BusinessResult<List<FarmingKindRecognition>> RecognizeFarmingKinds(List<FarmingKindRecognition> datas, List<string> keys, List<string> keyRN, Guid importId, bool isAssociated)
        {
            // Same Asso-then-Ortho flow as RecognizeExternalThirds, applied to farming kinds, with
            // both DAL calls returning the list and reporting through out results.
            BusinessResult<List<FarmingKindRecognition>> businessResult = new BusinessResult<List<FarmingKindRecognition>>();
            if (keys != null)
            {
                if (isAssociated)
                {
                    BusinessResult assoResult;
                    datas = new RecognitionDalService().FarmingKindsRecognitionAsso(datas, keys, importId, out assoResult);
                    businessResult.Merge(assoResult);
                }
            }
            if (datas != null)
            {
                if (datas.FindAll(reco => reco.State != RecognitionState.VALID).ToList().Count > 0)
                {
                    BusinessResult orthoResult = new BusinessResult();
                    if (keys != null && keys.Count > 0)
                    {
                        datas = new RecognitionDalService().FarmingKindsRecognitionOrtho(datas, keys, out orthoResult);
                    }
                    businessResult.Merge(orthoResult);
                }
            }
            businessResult.Value = datas;
            return businessResult;
        }

        /// <summary>
        /// Reconnaissance des variétés
        /// </summary>
        /// <param name="datas"></param>
        /// <param name="keys"></param>
        /// <param name="importId"></param>
        /// <returns></returns>
        public BusinessResult<List<VarietyRecognition>> RecognizeVarieties(List<VarietyRecognition> datas, List<string> keys, List<string> keyRN, Guid importId, bool isImportedConcept)
        {
            // Ref pass with keyRN and isImportedConcept, then Ortho pass with keys, each gated on
            // datas and its own key list. Only the Value of each DAL result is kept; the returned
            // result is the fresh one built here, holding the final list.
            BusinessResult<List<VarietyRecognition>> recognitionResult = new BusinessResult<List<VarietyRecognition>>();
            if (datas != null && keyRN != null && keyRN.Count > 0)
            {
                BusinessResult businessResult = new BusinessResult();
                // The Ref Value replaces datas, so the Ortho pass starts from it.
                datas = RecognitionDalService.VarietiesRecognitionReferential(datas, keyRN, isImportedConcept).Value;
                recognitionResult.Merge(businessResult);
            }
            if (datas != null && keys != null && keys.Count > 0)
            {
                // Only the list is taken from the Ortho result.
                datas = RecognitionDalService.VarietiesRecognitionOrtho(datas, keys).Value;
            }
            recognitionResult.Value = datas;
            return recognitionResult;
        }

        /// <summary>
        /// Reconnaissance des unités de mesure
        /// </summary>
        /// <param name="datas"></param>
        /// <param name="keys"></param>
        /// <param name="importId"></param>
        /// <returns></returns>
        public List<UnitRecognition> RecognizeUnits(List<UnitRecognition> datas, List<string> keys, Guid importId, bool isAssociated, out BusinessResult businessResult)
        {
            // Optional Asso pass, then an Ortho pass whenever some unit is not VALID. keys is not
            // checked here, and both results are merged into the out parameter.
            businessResult = new BusinessResult();
            if (isAssociated)
            {
                BusinessResult assoResult;
                datas = new RecognitionDalService().UnitsRecognitionAsso(datas, keys, importId, out assoResult);
                businessResult.Merge(assoResult);
            }
            if (datas != null)
            {
                // Example: 3 units with 1 not VALID after Asso send all 3 to the Ortho call.
                if (datas.FindAll(reco => reco.State != RecognitionState.VALID).ToList().Count > 0)
                {
                    BusinessResult orthoResult;
                    datas = new RecognitionDalService().UnitsRecognitionOrtho(datas, keys, out orthoResult);
                    businessResult.Merge(orthoResult);
                }
            }
            return datas;
        }

        /// <summary>
        /// Delegates to HarvestYearsRecognitionOrtho. The BusinessResult created first is replaced
        /// by the DAL's out value, so the caller gets the DAL's result object.
        /// </summary>
        public List<HarvestYearRecognition> RecognizeHarvestYears(List<HarvestYearRecognition> datas, List<string> keys, out BusinessResult businessResult)
        {
            businessResult = new BusinessResult();
            datas = new RecognitionDalService().HarvestYearsRecognitionOrtho(datas, keys, out businessResult);
            return datas;
        }

        /// <summary>
        /// Asso always runs for residues, with keys and importId; the Ortho pass follows only when
        /// some record is still WAITING.
        /// </summary>
        public List<ResidueRecognition> RecognizeResidues(List<ResidueRecognition> datas, List<string> keys, Guid importId, out BusinessResult businessResult)
        {
            businessResult = new BusinessResult();
            BusinessResult assoResult;
            datas = new RecognitionDalService().ResiduesRecognitionAsso(datas, keys, importId, out assoResult);
            businessResult.Merge(assoResult);
            if (datas != null)
            {
                // The gate is WAITING specifically; a record that is neither WAITING nor VALID
                // does not trigger the Ortho pass.
                if (datas.FindAll(reco => reco.State == RecognitionState.WAITING).ToList().Count > 0)
                {
                    BusinessResult orthoResult;
                    datas = new RecognitionDalService().ResiduesRecognitionOrtho(datas, keys, out orthoResult);
                    businessResult.Merge(orthoResult);
                }
            }
            return datas;
        }

        /// <summary>
        /// Asso always runs. The Ortho pass follows whenever the VALID count differs from the
        /// total, so every non-VALID state counts, unlike the WAITING test in RecognizeResidues.
        /// </summary>
        public List<DestructionModeRecognition> RecognizeDestructionModes(List<DestructionModeRecognition> datas, List<string> keys, Guid importId, out BusinessResult businessResult)
        {
            businessResult = new BusinessResult();
            BusinessResult assoResult;
            datas = new RecognitionDalService().DestructionModesRecognitionAsso(datas, keys, importId, out assoResult);
            businessResult.Merge(assoResult);
            if (datas != null)
            {
                // Example: 4 modes all VALID give 4 == 4 and skip Ortho; an empty list gives 0 ==
                // 0 and also skips it.
                if (datas.FindAll(reco => reco.State == RecognitionState.VALID).ToList().Count != datas.Count)
                {
                    BusinessResult orthoResult;
                    datas = new RecognitionDalService().DestructionModesRecognitionOrtho(datas, keys, out orthoResult);
                    businessResult.Merge(orthoResult);
                }
            }
            return datas;
        }

        /// <summary>
        /// Reconnaissance des récoles
        /// </summary>
        /// <param name="datas"></param>
        /// <param name="keys"></param>
        /// <returns></returns>
        public BusinessResult<List<HarvestRecognition>> RecognizeHarvests(List<HarvestRecognition> datas, List<string> keys)
        {
            // Returns null, not an empty result, when datas or keys is null, so callers must check
            // for null before reading Value.
            if (datas != null && keys != null)
            {
                return new RecognitionDalService().HarvestsRecognitionOrtho(datas, keys);
            }
            return null;
        }

        /// <summary>
        /// Reconnaissance des types d'unité de mesure
        /// </summary>  
        /// <param name="datas"></param>
        /// <param name="keys"></param>
        /// <returns></returns>
        public BusinessResult<List<UnitKindRecognition>> RecognizeUnitKinds(List<UnitKindRecognition> datas, List<string> keys)
        {
            // Returns null for a null datas or keys, as RecognizeHarvests does.
            if (datas != null && keys != null)
            {
                return RecognitionDalService.UnitKindsRecognitionOrtho(datas, keys);
            }
            return null;
        }

        /// <summary>
        /// Reconnaissance des méthodes d'analyse
        /// </summary>
        /// <param name="datas"></param>
        /// <param name="keys"></param>
        /// <returns></returns>
        public BusinessResult<List<AnalysisMethodRecognition>> RecognizeAnalysisMethods(List<AnalysisMethodRecognition> datas, List<string> keys)
        {
            // Returns null for a null datas or keys; otherwise the static DAL result is returned
            // directly.
            if (datas != null && keys != null)
            {
                return RecognitionDalService.AnalysisMethodsRecognitionOrtho(datas, keys);
            }
            return null;
        }

        /// <summary>
        /// Reconnaissance des types d'agroforesterie
        /// </summary>
        /// <param name="datas"></param>
        /// <param name="keys"></param>
        /// <returns></returns>
        public BusinessResult<List<AgroforestryRecognition>> RecognizeAgroforestrys(List<AgroforestryRecognition> datas, List<string> keys)
        {
            // Same null-returning gate as RecognizeAnalysisMethods.
            if (datas != null && keys != null)
            {
                return RecognitionDalService.AgroforestrysRecognitionOrtho(datas, keys);
            }
            return null;
        }

        /// <summary>
        /// Reconnaissance des type de SIE
        /// </summary>
        /// <param name="datas"></param>
        /// <param name="keys"></param>
        /// <returns></returns>
        public BusinessResult<List<SIEKindRecognition>> RecognizeSIEKinds(List<SIEKindRecognition> datas, List<string> keys)
        {
            // Same null-returning gate as RecognizeAnalysisMethods.
            if (datas != null && keys != null)
            {
                return RecognitionDalService.SIEKindsRecognitionOrtho(datas, keys);
            }
            return null;
        }

        /// <summary>
        /// Reconnaissance des cultures SIE
        /// </summary>
        /// <param name="datas"></param>
        /// <param name="keys"></param>
        /// <returns></returns>
        public BusinessResult<List<SIECropRecognition>> RecognizeSIECrops(List<SIECropRecognition> datas, List<string> keys)
        {
            // Same null-returning gate as RecognizeAnalysisMethods.
            if (datas != null && keys != null)
            {
                return RecognitionDalService.SIECropsRecognitionOrtho(datas, keys);
            }
            return null;
        }


        /// <summary>
        /// Reconnaissance des engagements relatif à l'AB
        /// </summary>
        /// <param name="datas"></param>
        /// <param name="keys"></param>
        /// <returns></returns>
        public BusinessResult<List<OrganicFarmingInvolveRecognition>> RecognizeOrganicFarmingInvolves(List<OrganicFarmingInvolveRecognition> datas, List<string> keys)
        {
            // Same null-returning gate as RecognizeAnalysisMethods.
            if (datas != null && keys != null)
            {
                return RecognitionDalService.OrganicFarmingInvolvesRecognitionOrtho(datas, keys);
            }
            return null;
        }

        /// <summary>
        /// Reconnaissance des villes
        /// </summary>
        /// <param name="datas"></param>
        /// <param name="keys"></param>
        /// <param name="keyRN"></param>
        /// <returns></returns>
        public BusinessResult<List<CityRecognition>> RecognizeCities(List<CityRecognition> datas, List<string> keys, List<string> keyRN)
        {
            // keyRN takes precedence: when it has entries, CitiesRecognitionReferential runs with
            // it, and only otherwise does the same method run with keys. At most one of the two
            // calls runs, and none when both lists are null or empty.
            BusinessResult<List<CityRecognition>> businessResult = new BusinessResult<List<CityRecognition>>();
            if (keyRN != null && keyRN.Count > 0)
            {
                BusinessResult referentialBusinessResult;
                businessResult.Value = new RecognitionDalService().CitiesRecognitionReferential(datas, keyRN, out referentialBusinessResult);
                businessResult.Merge(referentialBusinessResult);
            }
            else
            {
                // This fallback reuses the referential method with the column keys in place of
                // keyRN.
                if (keys != null && keys.Count > 0)
                {
                    BusinessResult referentialBusinessResult;
                    businessResult.Value = new RecognitionDalService().CitiesRecognitionReferential(datas, keys, out referentialBusinessResult);
                    businessResult.Merge(referentialBusinessResult);
                }
            }
            return businessResult;
        }

        /// <summary>
        /// Reconnaissance des status juridique
        /// </summary>
        /// <param name="datas"></param>
        /// <param name="keys"></param>
        /// <returns></returns>
        public List<JuridicalStatusRecognition> RecognizeJuridicalStatus(List<JuridicalStatusRecognition> datas, List<string> keys, Guid importId, out BusinessResult businessResult)
        {
            // Asso always runs, then an Ortho pass when any record is WAITING; both results are
            // merged into the out parameter.
            businessResult = new BusinessResult();
            BusinessResult assoResult;
            datas = new RecognitionDalService().JuridicalStatusRecognitionAsso(datas, keys, importId, out assoResult);
            businessResult.Merge(assoResult);
            if (datas != null)
            {
                if (datas.FindAll(reco => reco.State == RecognitionState.WAITING).ToList().Count > 0)
                {
                    BusinessResult orthoResult;
                    datas = new RecognitionDalService().JuridicalStatusRecognitionOrtho(datas, keys, out orthoResult);
                    businessResult.Merge(orthoResult);
                }
            }
            return datas;
        }

        /// <summary>
        /// Reconnaissance des sociétés
        /// </summary>
        /// <param name="datas"></param>
        /// <param name="keys"></param>
        /// <returns></returns>
        public List<CompanyRecognition> RecognizeCompanies(List<CompanyRecognition> datas, List<string> keys, Guid importId, out BusinessResult businessResult)
        {
            // Direct delegation; the DAL's out result becomes the caller's.
            return new RecognitionDalService().CompaniesRecognitionOrtho(datas, keys, out businessResult);
        }

        /// <summary>
        /// Reconnaissance des Mains d'oeuvre du prestataire
        /// </summary>
        /// <param name="datas"></param>
        /// <param name="keys"></param>
        /// <returns></returns>
        public BusinessResult<List<CompanyLaborRecognition>> RecognizeCompanyLabors(List<CompanyLaborRecognition> datas, List<string> keys)
        {
            // Direct delegation with no null checks in this method.
            return RecognitionDalService.CompanyLaborsRecognitionOrtho(datas, keys);
        }

        /// <summary>
        /// Delegates to FarmsRecognition with datas and keys; its out result goes straight to the
        /// caller.
        /// </summary>
        public List<FarmRecognition> RecognizeFarms(List<FarmRecognition> datas, List<string> keys, Guid importId, DefaultFilterSettings defaultFilterSettings, out BusinessResult businessResult)
        {
            return new RecognitionDalService().FarmsRecognition(datas, keys, out businessResult);
        }

        /// <summary>
        /// Reconnaissance des phytos
        /// </summary>
        /// <param name="datas"></param>
        /// <param name="keys"></param>
        /// <param name="importId"></param>
        /// <returns></returns>
        public BusinessResult<List<PhytoRecognition>> RecognizePhytos(List<PhytoRecognition> datas, List<string> keys, List<string> keyRN, Guid importId, bool isImportedConcept)
        {
            // Unlike most chained methods, Ortho runs before Ref here: keys first, then keyRN.
            // Only the Ortho call's result is merged; from the Ref call only the Value is kept.
            BusinessResult<List<PhytoRecognition>> recognitionResult = new BusinessResult<List<PhytoRecognition>>();
            if (datas != null && keys != null && keys.Count > 0)
            {
                BusinessResult orthoResult;
                datas = new RecognitionDalService().PhytoRecognitionOrtho(datas, keys, out orthoResult);
                recognitionResult.Merge(orthoResult);
            }
            // Ref receives the list the Ortho pass returned, plus isImportedConcept.
            if (datas != null && keyRN != null && keyRN.Count > 0)
            {
                datas = RecognitionDalService.PhytosRecognizeReferentiel(datas, isImportedConcept).Value;
            }
            recognitionResult.Value = datas;
            return recognitionResult;
        }

        /// <summary>
        /// Reconnaissance des phrase de risque
        /// </summary>
        /// <param name="datas"></param>
        /// <param name="keys"></param>
        /// <param name="importId"></param>
        /// <param name="businessResult"></param>
        /// <returns></returns>
        public List<RiskPhraseRecognition> RecognizeRiskPhrases(List<RiskPhraseRecognition> datas, List<string> keys, Guid importId, out BusinessResult businessResult)
        {
            // Direct delegation; businessResult is set by the DAL call.
            return new RecognitionDalService().RiskPhraseRecognitionOrtho(datas, keys, out businessResult);
        }

        /// <summary>
        /// Reconnaissance des phrase de Sécurité
        /// </summary>
        /// <param name="datas"></param>
        /// <param name="keys"></param>
        /// <param name="importId"></param>
        /// <param name="businessResult"></param>
        /// <returns></returns>
        public List<SafetyPhraseRecognition> RecognizeSafetyPhrases(List<SafetyPhraseRecognition> datas, List<string> keys, Guid importId, out BusinessResult businessResult)
        {
            // Direct delegation; businessResult is set by the DAL call.
            return new RecognitionDalService().SafetyPhraseRecognitionOrtho(datas, keys, out businessResult);
        }

        /// <summary>
        /// Reconnaissance des mains d'oeuvre
        /// </summary>
        /// <param name="datas"></param>
        /// <param name="keys"></param>
        /// <returns></returns>
        public BusinessResult<List<FarmLaborRecognition>> RecognizeFarmLabors(List<FarmLaborRecognition> datas, List<string> keys, bool isAssociated, Guid importId)
        {
            // Same flow as RecognizeEquipments: optional Asso, then an Ortho pass, returned
            // directly, when any record is not VALID and keys has entries.
            BusinessResult<List<FarmLaborRecognition>> businessResult = new BusinessResult<List<FarmLaborRecognition>>();
            if (isAssociated)
            {
                BusinessResult<List<FarmLaborRecognition>> assoResult = new RecognitionDalService().FarmLaborsRecognitionAsso(datas, importId);
                datas = assoResult.Value;
                businessResult.Merge(assoResult);
            }
            if (datas != null)
            {
                if (datas.FindAll(reco => reco.State != RecognitionState.VALID).Any())
                {
                    if (!EnumerableHelper.IsNullOrEmpty(keys))
                    {
                        businessResult = RecognitionDalService.FarmLaborsRecognitionOrtho(datas, keys);
                        return businessResult;
                    }
                }
            }
            businessResult.Value = datas;
            return businessResult;
        }

        /// <summary>
        /// A single Ortho pass when datas and keys are non-null. Only its Value is taken, so the
        /// returned result is the new one built here around that list.
        /// </summary>
        public BusinessResult<List<NitrogenFertilizerKindRecognition>> RecognizeNitrogenFertilizerKinds(List<NitrogenFertilizerKindRecognition> datas, List<string> keys)
        {
            BusinessResult<List<NitrogenFertilizerKindRecognition>> businessResult = new BusinessResult<List<NitrogenFertilizerKindRecognition>>();
            if (datas != null && keys != null)
            {
                datas = RecognitionDalService.NitrogenFertilizerKindRecognitionOrtho(datas, keys).Value;
            }
            businessResult.Value = datas;
            return businessResult;
        }

        /// <summary>
        /// Secondary plots are matched only for an imported concept; otherwise datas comes back
        /// unchanged inside a new result.
        /// </summary>
        public BusinessResult<List<SecondaryPlotRecognition>> RecognizeSecondaryPlots(List<SecondaryPlotRecognition> datas, List<string> keys, Guid importId, bool isImportedConcept)
        {
            BusinessResult<List<SecondaryPlotRecognition>> businessResult = new BusinessResult<List<SecondaryPlotRecognition>>();

            if (isImportedConcept && datas != null && keys != null)
            {
                datas = RecognitionDalService.SecondaryPlotsRecognitionOrtho(datas, keys).Value;
            }

            businessResult.Value = datas;
            return businessResult;
        }

        /// <summary>
        /// Same isImportedConcept gate as RecognizeSecondaryPlots, for previous undersown plots.
        /// </summary>
        public BusinessResult<List<PreviousUndersownPlotRecognition>> RecognizePreviousUndersownPlots(List<PreviousUndersownPlotRecognition> datas, List<string> keys, Guid importId, bool isImportedConcept)
        {
            BusinessResult<List<PreviousUndersownPlotRecognition>> businessResult = new BusinessResult<List<PreviousUndersownPlotRecognition>>();

            if (isImportedConcept && datas != null && keys != null)
            {
                datas = RecognitionDalService.PreviousUndersownPlotsRecognitionOrtho(datas, keys).Value;
            }

            businessResult.Value = datas;
            return businessResult;
        }

        /// <summary>
        /// Reconnaissance des parcelles
        /// </summary>
        /// <param name="datas"></param>
        /// <param name="keys"></param>
        /// <param name="importId"></param>
        /// <param name="isAssociated"></param>
        /// <returns></returns>
        public List<PlotRecognition> RecognizePlots(List<PlotRecognition> datas, List<MapObjectRecognition> mapObjects, List<string> keys, Guid importId, bool isAssociated, bool isImportedConcept, DefaultFilterSettings defaultFilter, out BusinessResult businessResult)
        {
            // Optional Asso pass using importId, isImportedConcept and defaultFilter. Then one of
            // two matching passes, chosen by keys: Geo against mapObjects when keys contains
            // VAR_MAPOBJECT, otherwise Ortho.
            businessResult = new BusinessResult();
            if (isAssociated)
            {
                BusinessResult assoResult;
                datas = new RecognitionDalService().PlotsRecognitionAsso(datas, importId, isImportedConcept, defaultFilter, out assoResult);
                businessResult.Merge(assoResult);
            }
            if (datas != null && keys != null)
            {
                // Created empty so the merge below adds nothing on the Geo path, where only the
                // Value is kept.
                BusinessResult orthoResult = new BusinessResult();
                // VAR_MAPOBJECT wins over all other keys: when it is present, the Ortho call is
                // skipped even if other column keys exist.
                if (keys.Contains(RecognitionColumnKeyBE.VAR_MAPOBJECT.ToString()))
                {
                    datas = RecognitionDalService.PlotsRecognitionGeo(datas, mapObjects).Value;
                }
                else
                {
                    datas = new RecognitionDalService().PlotsRecognitionOrtho(datas, keys, out orthoResult);
                }
                businessResult.Merge(orthoResult);
            }
            return datas;
        }

        /// <summary>
        /// Reconnaissance des ilets
        /// </summary>
        /// <param name="datas"></param>
        /// <param name="keys"></param>
        /// <returns></returns>
        public BusinessResult<List<IsletRecognition>> RecognizeIslets(List<IsletRecognition> datas, List<string> keys)
        {
            // Returns null for a null datas or keys; otherwise the static IsletsRecognition result
            // is returned directly.
            if (datas != null && keys != null)
            {
                return RecognitionDalService.IsletsRecognition(datas, keys);
            }
            return null;
        }

        /// <summary>
        /// Reconnaissance des types de mains d'oeuvre
        /// </summary>
        /// <param name="datas"></param>
        /// <param name="keys"></param>
        /// <returns></returns>
        public List<FarmLaborKindRecognition> RecognizeFarmLaborKinds(List<FarmLaborKindRecognition> datas, List<string> keys, Guid importId, out BusinessResult businessResult)
        {
            // Asso always runs, then an Ortho pass when any record is WAITING, in the same shape
            // as RecognizeResidues.
            businessResult = new BusinessResult();
            BusinessResult assoResult;
            datas = new RecognitionDalService().FarmLaborKindsRecognitionAsso(datas, keys, importId, out assoResult);
            businessResult.Merge(assoResult);
            if (datas != null)
            {
                if (datas.FindAll(reco => reco.State == RecognitionState.WAITING).ToList().Count > 0)
                {
                    BusinessResult orthoResult;
                    datas = new RecognitionDalService().FarmLaborKindsRecognitionOrtho(datas, keys, out orthoResult);
                    businessResult.Merge(orthoResult);
                }
            }
            return datas;
        }

        /// <summary>
        /// Reconnaissance des groupes d'exploitation
        /// </summary>
        /// <param name="datas"></param>
        /// <param name="keys"></param>
        /// <returns></returns>
        public List<FarmGroupRecognition> RecognizeFarmGroups(List<FarmGroupRecognition> datas, List<string> keys, Guid importId, out BusinessResult businessResult)
        {
            // Delegates to FarmGroupsRecognitionOrtho; the initial BusinessResult is overwritten
            // by the DAL's out value.
            businessResult = new BusinessResult();
            datas = new RecognitionDalService().FarmGroupsRecognitionOrtho(datas, keys, out businessResult);
            return datas;
        }

        /// <summary>
        /// Reconnaissance des codes de plateforme externe
        /// </summary>
        /// <param name="farmstarCodeRecos"></param>
        /// <param name="keys"></param>
        /// <returns></returns>
        public BusinessResult<List<FarmstarCodeRecognition>> RecognizeFarmstarCodes(List<FarmstarCodeRecognition> farmstarCodeRecos, List<string> keys)
        {
            // A single Ortho pass, gated on a non-null list and at least one key, checked with
            // Any().
            BusinessResult<List<FarmstarCodeRecognition>> businessResult = new BusinessResult<List<FarmstarCodeRecognition>>();
            if (farmstarCodeRecos != null && keys != null && keys.Any())
            {
                businessResult = RecognitionDalService.FarmstarCodeRecognitionOrtho(farmstarCodeRecos, keys);
            }
            return businessResult;
        }

        /// <summary>
        /// Reconnaissance des engrais
        /// </summary>
        /// <param name="datas"></param>
        /// <param name="keys"></param>
        /// <param name="keyRN"></param>
        /// <param name="isImportedConcept"></param>
        /// <returns></returns>
        public BusinessResult<List<FertilizerRecognition>> RecognizeFertilizers(List<FertilizerRecognition> datas, List<string> keys, List<string> keyRN, bool isImportedConcept)
        {
            // Ref pass with keyRN and isImportedConcept, then an Ortho pass that takes
            // businessResult as an argument and returns the updated list.
            BusinessResult<List<FertilizerRecognition>> businessResult = new BusinessResult<List<FertilizerRecognition>>();
            if (datas != null && keyRN != null && keyRN.Count > 0)
            {
                businessResult = RecognitionDalService.FertilizersRecognizeReferentiel(datas, keyRN, isImportedConcept);
                datas = businessResult.Value;
            }
            if (datas != null && keys != null && keys.Count > 0)
            {
                // businessResult is handed to the Ortho call. It holds the Ref result when that
                // pass ran and the empty result otherwise.
                datas = RecognitionDalService.FertilizersRecognitionOrtho(datas, keys, businessResult);
            }

            // Value is set from the final list whichever passes ran.
            businessResult.Value = datas;
            return businessResult;
        }

        /// <summary>
        /// Only readedReco is null-checked; keys goes to InvoicesRecognitionOrtho as given.
        /// </summary>
        public BusinessResult<List<InvoiceRecognition>> RecognizeInvoices(List<InvoiceRecognition> readedReco, List<string> keys)
        {
            BusinessResult<List<InvoiceRecognition>> businessResult = new BusinessResult<List<InvoiceRecognition>>();
            if (readedReco != null)
            {
                businessResult = RecognitionDalService.InvoicesRecognitionOrtho(readedReco, keys);
            }
            return businessResult;
        }

        /// <summary>
        /// Reconnait les usages selon leurs configuration pour créer ou mettre à jour des usages existants
        /// </summary>
        /// <param name="readedPhytoUses"></param>
        /// <param name="usesToInsert"></param>
        /// <param name="usesToUpdate"></param>
        /// <param name="existingUsesPhytoIds"></param>
        /// <returns></returns>
        public BusinessResult RecognizePhytoUses(PhytoUseCollection readedPhytoUses, out PhytoUseCollection usesToInsert, out PhytoUseCollection usesToUpdate, out Dictionary<Guid, Guid> existingUsesPhytoIds)
        {
            // Delegates entirely; the three out parameters come back from
            // RecognitionDalService.RecognizePhytoUses.
            return RecognitionDalService.RecognizePhytoUses(readedPhytoUses, out usesToInsert, out usesToUpdate, out existingUsesPhytoIds);
        }

        /// <summary>
        /// Reconnaissance des historiques de culture
        /// </summary>
        /// <param name="datas"></param>
        /// <param name="keys"></param>
        /// <param name="businessResult"></param>
        /// <returns></returns>
        public List<PlotHistoryRecognition> RecognizePlotHistories(List<PlotHistoryRecognition> datas, List<string> keys, out BusinessResult businessResult)
        {
            // Only a null datas skips the Ortho call. keys is passed on as given, and the DAL's
            // result is merged into the out parameter.
            businessResult = new BusinessResult();
            if (datas != null)
            {
                BusinessResult bus;
                datas = new RecognitionDalService().PlotHistoriesRecognitionOrtho(datas, keys, out bus);
                businessResult.Merge(bus);
            }

            return datas;
        }

        /// <summary>
        /// Reconnaissance des types de sol par code de référentiel
        /// </summary>
        /// <param name="datas">Types de sol à reconnaître</param>
        /// <param name="keyRN">Code d'identifiant pour la reconnaissance de référentiel</param>
        /// <returns>Types de sols reconnus</returns>
        public BusinessResult<List<SoilKindRecognition>> RecognizeSoilKinds(List<SoilKindRecognition> datas, List<string> keyRN)
        {
            // Requires at least one soil kind and one keyRN entry; an empty list returns the new
            // empty result without a DAL call.
            BusinessResult<List<SoilKindRecognition>> recognitionResult = new BusinessResult<List<SoilKindRecognition>>();

            if (datas != null && datas.Count > 0 && keyRN != null && keyRN.Count > 0)
            {
                recognitionResult = RecognitionDalService.SoilKindsRecognitionRef(datas, keyRN);
            }

            return recognitionResult;
        }

        /// <summary>
        /// Reconnaissance des associations d'îlots avec les parcelles cadastrales
        /// </summary>
        /// <param name="datasToRecognize">Associations à reconnaître</param>
        /// <param name="keys"></param>
        /// <returns>Associations reconnues</returns>
        public BusinessResult<List<PlotCadastralPlotRecognition>> RecognizePlotCadastralPlots(List<PlotCadastralPlotRecognition> datasToRecognize, List<string> keys)
        {
            // Single Ortho pass gated on datasToRecognize being non-null and keys having entries.
            BusinessResult<List<PlotCadastralPlotRecognition>> businessResult = new BusinessResult<List<PlotCadastralPlotRecognition>>();
            if (datasToRecognize != null && keys != null && keys.Count > 0)
            {
                businessResult = RecognitionDalService.PlotCadastralPlotRecognitionOrtho(datasToRecognize, keys);
            }

            return businessResult;
        }

        /// <summary>
        /// Reconnaissance des sources dans la configuration des lots de données
        /// </summary>
        /// <param name="datas">Sources à reconnaître</param>
        /// <returns>Sources reconnues</returns>
        public BusinessResult<List<SourceRecognition>> RecognizeSources(List<SourceRecognition> datas, List<string> keyRN)
        {
            // Gated on a non-empty datas and a non-empty keyRN; keyRN is what
            // SourcesRecognitionOrtho receives as its key list.
            BusinessResult<List<SourceRecognition>> recognitionResult = new BusinessResult<List<SourceRecognition>>();

            if (datas != null && datas.Count > 0 && keyRN != null && keyRN.Count > 0)
            {
                recognitionResult = RecognitionDalService.SourcesRecognitionOrtho(datas, keyRN);
            }

            return recognitionResult;
        }

		/// <summary>
        /// Reconnaissance des catégories de culture du cahier multi-faces
        /// </summary>
        /// <param name="datas">Données à reconnaître</param>
        /// <returns>Données à reconnaître</returns>
        public BusinessResult<List<CuadernoCropKindRecognition>> RecognizeCuadernoCropKind(List<CuadernoCropKindRecognition> datas)
        {
            // Delegates with datas alone; no key list is involved and no null check is made here.
            return RecognitionDalService.CuadernoCropKindRecognitionOrtho(datas);
        }

		 /// <summary>
        /// Reconnaissance des lignes de parcelles associées à des parcelles PAC
        /// </summary>
        /// <param name="datas">Données à reconnaître</param>
        /// <param name="key">Clés pour la reconnaissance orthographique</param>
        /// <returns>Données à reconnaître</returns>
        public BusinessResult<List<PacPlotAssociatedPlotRecognition>> RecognizePacPlotAssociatedPlot(List<PacPlotAssociatedPlotRecognition> datas, List<string> key)
        {
            // Requires at least one record and one key; otherwise the new empty result is
            // returned.
            BusinessResult<List<PacPlotAssociatedPlotRecognition>> businessResult = new BusinessResult<List<PacPlotAssociatedPlotRecognition>>();
            if (datas != null && datas.Count > 0 && key != null && key.Count > 0)
            {
                businessResult = RecognitionDalService.PacPlotAssociatedPlotRecognitionOrtho(datas, key);
            }
            return businessResult;
        }

        /// <summary>
        /// Reconnaissance des Type de traitement 
        /// </summary>
        /// <param name="datas"></param>              
        /// <returns></returns>
        public List<TreatmentKindRecognition> RecognizeTreatmentKinds(List<TreatmentKindRecognition> datas, List<string> keys, Guid importId, out BusinessResult businessResult)
        {
            // Ortho pass only when datas is non-null; keys passes through unchecked, and the
            // result is merged into the out parameter.
            businessResult = new BusinessResult();
            if (datas != null)
            {
                BusinessResult orthoResult;
                datas = new RecognitionDalService().TreatmentKindsRecognitionOrtho(datas, keys, out orthoResult);
                businessResult.Merge(orthoResult);
            }
            return datas;
        }

        /// <summary>
        /// Reconnaissance des ZNT
        /// </summary>
        /// <param name="datas"></param>              
        /// <returns></returns>
        public List<ZNTRecognition> RecognizeZNTs(List<ZNTRecognition> datas, List<string> keys, Guid importId, out BusinessResult businessResult)
        {
            // Same shape as RecognizeTreatmentKinds, for ZNT records.
            businessResult = new BusinessResult();
            if (datas != null)
            {
                BusinessResult orthoResult;
                datas = new RecognitionDalService().ZNTsRecognitionOrtho(datas, keys, out orthoResult);
                businessResult.Merge(orthoResult);
            }
            return datas;
        }

        /// <summary>
        /// Reconnaissance des moyens de protection
        /// </summary>
        /// <param name="datas"></param>              
        /// <returns></returns>
        public BusinessResult<List<DVPRecognition>> RecognizeDVPs(List<DVPRecognition> datas, List<string> keys, Guid importId)
        {
            // Direct delegation to the static DVPsRecognitionOrtho with datas and keys.
            return RecognitionDalService.DVPsRecognitionOrtho(datas, keys);
        }

        /// <summary>
        /// Reconnaissance des cibles
        /// </summary>
        /// <param name="datas"></param>
        /// <param name="keys"></param>
        /// <param name="keyRN"></param>
        /// <param name="isImportedConcept"></param>
        /// <param name="isAssociated"></param>
        /// <param name="importId"></param>
        /// <returns></returns>
        public BusinessResult<List<TargetRecognition>> RecognizeTargets(List<TargetRecognition> datas, List<string> keys, List<string> keyRN, bool isImportedConcept, bool isAssociated, Guid importId)
        {
            // Ref pass when datas and keyRN are non-empty, optional Asso pass, then an Ortho pass
            // over the records not yet VALID. The returned Value is the full list on every path.
            BusinessResult<List<TargetRecognition>> businessResult = new BusinessResult<List<TargetRecognition>>();
            if (datas != null && datas.Count > 0 && keyRN != null && keyRN.Count > 0)
            {
                businessResult = RecognitionDalService.TargetsRecognitionRef(datas, isImportedConcept);
            }
            if (isAssociated)
            {
                BusinessResult<List<TargetRecognition>> businessResultAsso = new RecognitionDalService().TargetsRecognitionAsso(datas, importId);
                datas = businessResultAsso.Value;
                businessResult.Merge(businessResultAsso);
            }
            // datas is enumerated here, so it must be non-null, and the Asso Value must be
            // non-null when isAssociated is set. Example: 4 targets with 1 VALID leave 3 in
            // waitingDatas.
            List<TargetRecognition> waitingDatas = datas.Where(x => x.State != RecognitionState.VALID).ToList();
            if (waitingDatas != null && waitingDatas.Count > 0)
            {
                if (keys != null && keys.Count > 0)
                {
                    // Ortho gets only the waiting subset, and its result takes the place of
                    // businessResult; Value is reset below.
                    businessResult = RecognitionDalService.TargetsRecognitionOrtho(waitingDatas, keys);
                }
            }
            // Replaces the Ortho Value, which holds only the subset, with the full list, VALID
            // records included.
            businessResult.Value = datas;
            return businessResult;
        }

        /// <summary>
        /// Reconnaissance des codes de type entrée dans les approvisionnements des produits
        /// </summary>
        /// <param name="datas"></param>
        /// <param name="keys"></param>
        /// <returns></returns>
        public BusinessResult<List<ItemSupplyEntryRecognition>> RecognizeItemSupplyEntry(List<ItemSupplyEntryRecognition> datas, List<string> keys)
        {
            // Only datas must be non-empty; keys reaches RecognizeItemSupplyEntry as given, and an
            // empty list returns a new empty result.
            if (datas != null && datas.Count > 0)
            {
                return RecognitionDalService.RecognizeItemSupplyEntry(datas, keys);
            }
            return new BusinessResult<List<ItemSupplyEntryRecognition>>();
        }

        /// <summary>
        /// Same gate as RecognizeItemSupplyEntry, for supply batch numbers.
        /// </summary>
        public BusinessResult<List<SupplyBatchNumberRecognition>> RecognizeSupplyBatchNumber(List<SupplyBatchNumberRecognition> datas, List<string> keys)
        {
            if (datas != null && datas.Count > 0)
            {
                return RecognitionDalService.RecognizeSupplyBatchNumber(datas, keys);
            }
            return new BusinessResult<List<SupplyBatchNumberRecognition>>();
        }

        /// <summary>
        /// Same gate as RecognizeItemSupplyEntry, for ploughing periods; an empty or null list
        /// returns a new empty result without a DAL call.
        /// </summary>
        public BusinessResult<List<PloughingPeriodRecognition>> RecognizePloughingPeriods(List<PloughingPeriodRecognition> datas, List<string> keys)
        {
            if (datas != null && datas.Count > 0)
            {
                return RecognitionDalService.RecognizePloughingPeriods(datas, keys);
            }
            return new BusinessResult<List<PloughingPeriodRecognition>>();
        }
    }
}
