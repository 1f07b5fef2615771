/*
 * The wizard's Options and association steps push what the user entered into the import entity and
 * the import service. UpdateImportOptions copies option values from CurrentItem onto its
 * converter, concepts and variables. Depending on write rights, it also copies intra-plot and
 * accounting parameters into CurrentEntity. SaveAssociations picks one service call from the
 * current step id and passes the result to CheckBusinessResult, except the plot step, whose
 * batched save in SavePlotAsso does its own check. CheckImportOptions validates intra-plot options
 * on the Options step under the same right that gates their update.
 */
#region Using Directives

using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using Lanlavik.Data;
using Lanlavik.PV.Common.Import;
using Lanlavik.PV.Common.Lookup;
using Lanlavik.PV.Common.Map;
using Lanlavik.PV.Common.Map.Config.SRS;
using Lanlavik.PV.Common.Map.Spreading;
using Lanlavik.PV.Core;
using Lanlavik.PV.Core.Import.WizardImport;
using Lanlavik.PV.Core.Map;
using Lanlavik.PV.Core.Map.Config.SRS;
using Lanlavik.PV.Core.Map.Spreading;
using Lanlavik.Rights;
using Lanlavik.ServiceModel;
using Lanlavik.PV.Common;
using Lanlavik.Windows.Data;

#endregion

namespace Lanlavik.PV.Core.Import
{
    public partial class WizardImportModule : UIItemModule<ImportParameters, ImportParametersView>
    {
        #region Private Methods

        /// <summary>
        /// Update Import options
        /// </summary>
        private void UpdateImportOptions()
        {
            // Only for Options step
            // Must be kept update. Goes with CheckImportOptions() method
            if (WizardManager.CurrentStep.Id.Id == "Options")
            {
                // The SRS id chosen in the view (VisualSrsId) is resolved through the SRS lookup
                // provider into the SrsId the converter stores.
                CurrentItem.IEConverter.BeginEdit();
                CurrentItem.IEConverter.SrsId = InstanceFor<LookupSrsDataProvider>().GetSrsId(CurrentItem.IEConverter.VisualSrsId);
                // The geometry type is looked up only when an object kind was chosen, so an empty
                // VisualObjectKindId leaves ObjetKind as it was.
                if (!CurrentItem.IEConverter.VisualObjectKindId.IsNullOrEmpty())
                {
                    CurrentItem.IEConverter.ObjetKind = InstanceFor<LookupObjectBusinessKindDataProvider>().GetEntity(CurrentItem.IEConverter.VisualObjectKindId).GeometryType;
                }
                // For the Operation concept the trace flag goes on the concept whose Concept is
                // Operation, and First throws InvalidOperationException if no such entry exists.
                // For any other concept the flag goes on the first entry of ImportConcepts.
                if(_conceptForOption == Concept.Operation)
                {
                    CurrentItem.ImportConcepts.First(item => item.Concept == _conceptForOption).BeginEdit();
                    // The flag is true only for TraceSaveMode.IsOnlyTrace; every other mode sets
                    // it to false.
                    CurrentItem.ImportConcepts.First(item => item.Concept == _conceptForOption).IsSaveOnlyTrace = CurrentItem.IEConverter.IsSaveOnlyTrace == TraceSaveMode.IsOnlyTrace;
                }
                else
                {
                    CurrentItem.ImportConcepts[0].BeginEdit();
                    CurrentItem.ImportConcepts[0].IsSaveOnlyTrace = CurrentItem.IEConverter.IsSaveOnlyTrace == TraceSaveMode.IsOnlyTrace;
                }

                // With write right on column override, each variable of the first concept coded
                // VAR_SECONDARYOBJECT_NAME or VAR_PLOT_NAME takes the column chosen in the view,
                // and other variables keep their column. This loop always reads ImportConcepts[0],
                // even when the trace flag went to the Operation concept.
                if (DBFColumnOverrideRightType == RightType.Write)
                {
                    for (int index = 0; index < CurrentItem.ImportConcepts[0].ImportVariables.Count; index++)
                    {
                        if (CurrentItem.ImportConcepts[0].ImportVariables[index].VariablePVCode == "VAR_SECONDARYOBJECT_NAME" || CurrentItem.ImportConcepts[0].ImportVariables[index].VariablePVCode == "VAR_PLOT_NAME")
                        {
                            CurrentItem.ImportConcepts[0].ImportVariables[index].BeginEdit();
                            CurrentItem.ImportConcepts[0].ImportVariables[index].ColumnName = CurrentItem.IEConverter.VisualColumnName;
                        }
                    }
                }

                //Override OBK
                if (ObjectBusinessKindOverrideRightType == RightType.Write)
                {
                    // The lookup entity only supplies the Id used as key into the provider's
                    // Content; the entity found there is what the visual communication object
                    // receives.
                    LookupObjectBusinessKind visualLookupObjectBusinessKind = this.InstanceFor<LookupObjectBusinessKindDataProvider>()
                        .GetEntity(CurrentItem.IEConverter.VisualObjectKindId);
                    _importVisualCommunication.UpdateObjectBusinessKindUser(this.InstanceFor<ObjectBusinessKindDataProvider>().Content[visualLookupObjectBusinessKind.Id]);
                }

                // Both parameter updates below write into CurrentEntity rather than CurrentItem,
                // and each runs only under its own write right.
                if (IntraPlotOptionsRightType == RightType.Write)
                {
                    UpdateIntraPlotParameters();
                }

                if (BellatroComptaOptionsRightType == RightType.Write)
                {
                    UpdateBellatroComptaParameters();
                }
            }            
        }

        /// <summary>
        /// Update Bellatro Compta Parameters
        /// </summary>
        private void UpdateBellatroComptaParameters()
        {
            // Dates are copied only when set, so a null date in the view keeps the entity's
            // existing date rather than clearing it.
            if (CurrentItem.IEConverter.BellatroComptaParameters.FinancialPeriodBeginDate.HasValue)
            {
                CurrentEntity.IEConverter.BellatroComptaParameters.FinancialPeriodBeginDate = CurrentItem.IEConverter.BellatroComptaParameters.FinancialPeriodBeginDate.Value;
            }
            if (CurrentItem.IEConverter.BellatroComptaParameters.FinancialPeriodEndDate.HasValue)
            {
                CurrentEntity.IEConverter.BellatroComptaParameters.FinancialPeriodEndDate = CurrentItem.IEConverter.BellatroComptaParameters.FinancialPeriodEndDate.Value;
            }
            // Only selected accounts are copied. The condition tests the edited item's list, so
            // an entity that starts with a null or empty list still receives the selection.
            if (CurrentItem.IEConverter.BellatroComptaParameters.Accounts.IsNotNullOrEmpty())
            {
                // Each selected wrapper contributes its Entity; if the list has entries but none
                // is selected, the entity gets an empty list.
                CurrentEntity.IEConverter.BellatroComptaParameters.Accounts = CurrentItem.IEConverter.BellatroComptaParameters.Accounts.Where(account => account.IsSelected).Select(account => account.Entity).ToList();
            }
        }

        /// <summary>
        /// Update IntraPlotParameters
        /// </summary>
        private void UpdateIntraPlotParameters()
        {
            // The kind is stored first, then only the fields of that kind are written; fields
            // belonging to other kinds keep whatever values the entity already had.
            CurrentEntity.IEConverter.IntraPlotParameter.DataIntraPlotDataKind = CurrentItem.VisualImportOpt.IntraPlotDataKind;
            switch (CurrentItem.VisualImportOpt.IntraPlotDataKind)
            {
                case IntraPlotDataKinds.Total:
                    // The contents are converted with the current culture as format provider, so
                    // decimal separators follow the user's regional settings.
                    CurrentEntity.IEConverter.IntraPlotParameter.NContent = Convert.ToDecimal(CurrentItem.VisualImportOpt.NContent, CultureInfo.CurrentCulture);
                    CurrentEntity.IEConverter.IntraPlotParameter.PContent = Convert.ToDecimal(CurrentItem.VisualImportOpt.PContent, CultureInfo.CurrentCulture);
                    CurrentEntity.IEConverter.IntraPlotParameter.KContent = Convert.ToDecimal(CurrentItem.VisualImportOpt.KContent, CultureInfo.CurrentCulture);
                    CurrentEntity.IEConverter.IntraPlotParameter.AdviseDoseColumnName = CurrentItem.VisualImportOpt.DataFileColumnNameForPrecoContent;
                    break;
                case IntraPlotDataKinds.PK:
                    // ColumnHeaderFertiElement is read by position: for PK, entries 0, 1 and 2 map
                    // to N, P and K, so the list needs at least three entries.
                    CurrentEntity.IEConverter.IntraPlotParameter.NColumnName = CurrentItem.VisualImportOpt.ColumnHeaderFertiElement[0].ColumnHeader;
                    CurrentEntity.IEConverter.IntraPlotParameter.PColumnName = CurrentItem.VisualImportOpt.ColumnHeaderFertiElement[1].ColumnHeader;
                    CurrentEntity.IEConverter.IntraPlotParameter.KColumnName = CurrentItem.VisualImportOpt.ColumnHeaderFertiElement[2].ColumnHeader;
                    break;
                case IntraPlotDataKinds.PKCaMgPH:
                    // PKCaMgPH has no N column: entries 0 to 4 map to P, K, Ca, Mg and pH, so
                    // entry 0 means P here but N under PK, and five entries are needed.
                    CurrentEntity.IEConverter.IntraPlotParameter.PColumnName = CurrentItem.VisualImportOpt.ColumnHeaderFertiElement[0].ColumnHeader;
                    CurrentEntity.IEConverter.IntraPlotParameter.KColumnName = CurrentItem.VisualImportOpt.ColumnHeaderFertiElement[1].ColumnHeader;
                    CurrentEntity.IEConverter.IntraPlotParameter.CaColumnName = CurrentItem.VisualImportOpt.ColumnHeaderFertiElement[2].ColumnHeader;
                    CurrentEntity.IEConverter.IntraPlotParameter.MgColumnName = CurrentItem.VisualImportOpt.ColumnHeaderFertiElement[3].ColumnHeader;
                    CurrentEntity.IEConverter.IntraPlotParameter.PHColumnName = CurrentItem.VisualImportOpt.ColumnHeaderFertiElement[4].ColumnHeader;
                    break;
                default:
                    // Any other kind throws, after DataIntraPlotDataKind has already been written
                    // to the entity.
                    throw new NotImplementedException();
            }
        }

        /// <summary>
        /// Save the associations and display the business result
        /// </summary>
        private void SaveAssociations()
        {
            // The result starts empty, so a step that calls no service, or whose association list
            // is null, passes an empty result to the final check.
            BusinessResult businessResult = new BusinessResult();
            // Only the current step's association list is saved; a step id not listed falls to
            // default and saves nothing.
            switch (WizardManager.CurrentStep.Id.Id)
            {
                case "StepAssoJuridicalStatus":
                    //save association juridical status
                    ServiceProviderHelper<IImportService>.Instance.SaveJuridicalStatusAssociations(CurrentEntity.IEAssociations.RecoJuridicalStatus, CurrentEntity.Id, out businessResult);
                    break;
                case "StepAssoFarmLaborKind":
                    //Save association farm labor kind
                    if (CurrentEntity.IEAssociations.RecoFarmLaborKind != null)
                    {
                        ServiceProviderHelper<IImportService>.Instance.SaveFarmLaborKindsAssociations(CurrentEntity.IEAssociations.RecoFarmLaborKind, CurrentEntity.Id, out businessResult);
                    }
                    break;
                case "StepAssoDestructionMode":
                    //Save association destruction mode
                    if (CurrentEntity.IEAssociations.RecoDestructionModes != null)
                    {
                        ServiceProviderHelper<IImportService>.Instance.SaveDestructionModesAssociations(CurrentEntity.IEAssociations.RecoDestructionModes, CurrentEntity.Id, out businessResult);
                    }
                    break;
                case "StepAssoUnit":
                    //Save association unit
                    if (CurrentEntity.IEAssociations.RecoUnits != null)
                    {
                        ServiceProviderHelper<IImportService>.Instance.SaveUnitsAssociations(CurrentEntity.IEAssociations.RecoUnits, CurrentEntity.Id, out businessResult);
                    }
                    break;
                case "StepAssoCrop":
                    //Save association crop
                    if (CurrentEntity.IEAssociations.RecoCrops != null)
                    {
                        // The crop variable code comes from the Operation concept's key variables:
                        // among entries keyed Crop, the first list's first VariablePVCode is
                        // taken. The null-conditional chain leaves cropVariableCode null when
                        // there is no Operation concept, no Crop entry or an empty list, and the
                        // service is still called with that null.
                        ImportConcept importConceptWithVariables = this.CurrentEntity.ImportConcepts.FirstOrDefault(item => item.Concept == Concept.Operation);
                        List<List<ImportVariable>> listOfConceptVariables = importConceptWithVariables?.ConceptAndKeyVariables
                            .Where(item => item.Key == Concept.Crop).ToList().Select(item => item.Value).ToList();
                        string cropVariableCode = listOfConceptVariables?.FirstOrDefault()?.Select(item => item.VariablePVCode).FirstOrDefault();
                        ServiceProviderHelper<IImportService>.Instance.SaveCropsAssociations(CurrentEntity.IEAssociations.RecoCrops, CurrentEntity.Id, out businessResult, cropVariableCode);
                    }
                    break;
                case "StepAssoResidue":
                    //Save association residue
                    if (CurrentEntity.IEAssociations.RecoResidues != null)
                    {
                        ServiceProviderHelper<IImportService>.Instance.SaveResiduesAssociations(CurrentEntity.IEAssociations.RecoResidues, CurrentEntity.Id, out businessResult);
                    }
                    break;
                case "StepAssoPlot":
                    //Save association plot
                    this.SavePlotAsso();
                    break;
                case "StepAssoLaboratory":
                    //Save association laboratory
                    if (CurrentEntity.IEAssociations.RecoLaboratories != null)
                    {
                        // Some services return a new result, while others fill the local one
                        // through out. Either way, the final check sees the result of the current
                        // step.
                        businessResult = ServiceProviderHelper<IImportService>.Instance.SaveLaboratoriesAssociations(CurrentEntity.IEAssociations.RecoLaboratories, CurrentEntity.Id);
                    }
                    break;

                case "StepAssoExternalThird":
                    //Save association Provider
                    if (CurrentEntity.IEAssociations.RecoExternalThirds != null)
                    {
                        // External thirds and suppliers use the same service method and differ
                        // only in the list sent and the variable code passed.
                        businessResult = ServiceProviderHelper<IImportService>.Instance.SaveExternalThirdsAssociations(CurrentEntity.IEAssociations.RecoExternalThirds, CurrentEntity.Id, "VAR_EXTERNALTHIRD_NAME");
                    }
                    break;

                case "StepAssoSupplier":
                    //Save association Provider
                    if (CurrentEntity.IEAssociations.RecoSuppliers != null)
                    {
                        businessResult = ServiceProviderHelper<IImportService>.Instance.SaveExternalThirdsAssociations(CurrentEntity.IEAssociations.RecoSuppliers, CurrentEntity.Id, "VAR_SUPPLIER_NAME");
                    }
                    break;
                case "StepAssoFarmingKind":
                    //Save association farming kind
                    if (CurrentEntity.IEAssociations.RecoFarmingKinds != null)
                    {
                        ServiceProviderHelper<IImportService>.Instance.SaveFarmingKindsAssociations(CurrentEntity.IEAssociations.RecoFarmingKinds, CurrentEntity.Id, out businessResult);
                    }
                    break;
                case "StepAssoSupply":
                    //Save association supply
                    if (CurrentEntity.IEAssociations.RecoSupplies != null)
                    {
                        businessResult = ServiceProviderHelper<IImportService>.Instance.SaveSuppliesAssociations(CurrentEntity.IEAssociations.RecoSupplies, CurrentEntity.Id);
                    }
                    break;
                case "StepAssoOperation":
                    //Save association operation
                    if (CurrentEntity.IEAssociations.RecoOperations != null)
                    {
                        businessResult = ServiceProviderHelper<IImportService>.Instance.SaveOperationsAssociations(CurrentEntity.IEAssociations.RecoOperations, CurrentEntity.Id);
                    }
                    break;
                case "StepAssoTarget":
                    //Save association Target
                    if (CurrentEntity.IEAssociations.RecoTargets != null)
                    {
                        businessResult = ServiceProviderHelper<IImportService>.Instance.SaveTargetsAssociations(CurrentEntity.IEAssociations.RecoTargets, CurrentEntity.Id);
                    }
                    break;
                case "StepAssoAnimalCategory":
                    //Save association Animal cattagory
                    if (CurrentEntity.IEAssociations.RecoAnimalCategories != null)
                    {
                        businessResult = ServiceProviderHelper<IImportService>.Instance.SaveAnimalCategoriesAssociations(CurrentEntity.IEAssociations.RecoAnimalCategories, CurrentEntity.Id);
                    }
                    break;
                case "StepAssoEquipment":
                    //Save association equipment
                    if (CurrentEntity.IEAssociations.RecoEquipments != null)
                    {
                        businessResult = ServiceProviderHelper<IImportService>.Instance.SaveEquipmentsAssociations(CurrentEntity.IEAssociations.RecoEquipments, CurrentEntity.Id);
                    }
                    break;
                case "StepAssoFarmLabor":
                    //Save association farm labor
                    if (CurrentEntity.IEAssociations.RecoFarmLabors != null)
                    {
                        businessResult = ServiceProviderHelper<IImportService>.Instance.SaveFarmLaborsAssociations(CurrentEntity.IEAssociations.RecoFarmLabors, CurrentEntity.Id);
                    }
                    break;
                default:
                    break;
            }

            // Runs for every step, including those that saved nothing or whose result came back
            // through out instead of as a return value.
            CheckBusinessResult(businessResult);
        }


        /// <summary>
        /// Sends RecoPlots in slices of at most 2000, with isFromNewIE true only on the first call.
        /// For example, 4500 plots give 4500 / 2000 = 2.25, rounded up to 3 batches of 2000, 2000
        /// and 500, flagged true, false, false. Nothing is sent or checked when RecoPlots is null.
        /// </summary>
        private void SavePlotAsso()
        {
            if (CurrentEntity.IEAssociations.RecoPlots != null)
            {
                var maxBatchSize = 2000;
                BusinessResult plotsResult = new BusinessResult();

                // A list of exactly 2000 plots is not greater than the limit and takes the
                // single-call branch below.
                if (CurrentEntity.IEAssociations.RecoPlots.Count > maxBatchSize)
                {
                    //maxBatchSize => value to divide the total with (to obtain the nombre of batch) 
                    var result = (double)CurrentEntity.IEAssociations.RecoPlots.Count / maxBatchSize;
                    var isFromNewIE = true;
                    for (int index = 0; index < Math.Ceiling(result); index++)
                    {
                        int rangeSize;
                        var startIndex = maxBatchSize * index;

                        // The last slice is cut to what remains, so GetRange never reads past the
                        // end; with 4500 plots the third pass starts at 4000 and takes 500.
                        if (maxBatchSize <= CurrentEntity.IEAssociations.RecoPlots.Count - startIndex)
                        {
                            rangeSize = maxBatchSize;
                        }
                        else
                        {
                            rangeSize = CurrentEntity.IEAssociations.RecoPlots.Count - startIndex;
                        }
                        var range = CurrentEntity.IEAssociations.RecoPlots.GetRange(startIndex, rangeSize);

                        // Each batch gets its own result, which is merged and checked once all are sent.
                        // Batches already sent stay sent if a later call fails.
                        ServiceProviderHelper<IImportService>.Instance.SavePlotsAssociations(range, CurrentEntity.Id, isFromNewIE, out BusinessResult businessResult);
                        plotsResult.Merge(businessResult);

                        // Every batch after the first is sent with isFromNewIE false.
                        isFromNewIE = false;
                    }
                }
                else
                {
                    // Up to 2000 plots go in a single call flagged true, the same flag the first
                    // batch of a larger list gets.
                    ServiceProviderHelper<IImportService>.Instance.SavePlotsAssociations(CurrentEntity.IEAssociations.RecoPlots, CurrentEntity.Id, true, out BusinessResult businessResult);
                    plotsResult.Merge(businessResult);
                }

                // Checked here instead of in SaveAssociations, so plot errors from every batch
                // surface together.
                CheckBusinessResult(plotsResult);
            }
        }

        #endregion

        #region Public Methods
        internal void NextStep()
        {
            // Only delegates to the visual communication object; no options are saved or checked
            // here.
            _importVisualCommunication.NextStep();
        }
        // Must be kept update. Goes with UpdateImportOptions() method
        private BusinessResult CheckImportOptions()
        {
            BusinessResult businessResult = new BusinessResult();
            // The intra-plot check runs only on the Options step, with write right on intra-plot
            // options and a non-null ImportConcepts; otherwise an empty result is checked and
            // returned.
            if (CurrentItem.ImportConcepts != null && (IntraPlotOptionsRightType == RightType.Write) && WizardManager.CurrentStep.Id.Id == "Options")
            {
                businessResult.Merge(CheckIntraPlotOption());
            }
            // The result is both checked here and returned, so the caller can act on it as well.
            CheckBusinessResult(businessResult);
            return businessResult;
        }
        #endregion
    }
}
