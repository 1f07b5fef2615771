/*
 * Handles footer-notifier events raised while the import wizard's association grids are edited,
 * and answers two requests from the visual import communication. Each notifier handler switches on
 * the notifier level. For a loaded object it decides CanExecute. For WithParent it presets and
 * locks values on the event args. For WithoutParent it reloads the newly created entity into its
 * lookup provider and writes its id into the current association row. Every add path follows the
 * same order: invalidate the provider, load the single id at full level, check or throw the
 * business result, then BeginEdit the current row and set BusinessId. Supply and external-third
 * handling also depend on the current wizard step, ConceptId and the farm group ids in
 * _defaultFilter.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using Lanlavik.PV.Common.Right;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.List;
using Lanlavik.PV.Core.List;
using Lanlavik.PV.Core.List.AnimalCategory;
using Lanlavik.PV.Core.List.Target;
using Lanlavik.PV.Core.Supply;
using Lanlavik.PV.Core.Third.ExternalThird;
using Lanlavik.PV.Core.Right;
using Lanlavik.PV.Core.Import;
using Lanlavik.PV.Core.Import.WizardImport;
using Lanlavik.PV.Common.Import;
using Lanlavik.PV.Common.Settings;
using Lanlavik.PV.Common.Lookup;
using Lanlavik.PV.Common.Supply;
using Lanlavik.PV.Common.Third.ExternalThird;
using Lanlavik.PV.Core;
using Lanlavik.PV.Core.Equipment;
using Lanlavik.PV.Core.List.Operation;
using Lanlavik.PV.Common.List.AnimalCategory;
using Lanlavik.PV.Common.List.Operation;
using Lanlavik.PV.Common.List.Target;
using Lanlavik.PV.Common.Equipment;
using Lanlavik.PV.Common.Third;


using Lanlavik.Data;
using Lanlavik.Windows.Data;
using Lanlavik.Windows;
using Lanlavik.Windows.Rights;
using Lanlavik.Rights;
using TargetFooterNotifierEventArgs = Lanlavik.PV.Core.List.TargetFooterNotifierEventArgs;

namespace Lanlavik.PV.Core.Import
{
    public partial class WizardImportModule : UIItemModule<ImportParameters, ImportParametersView>
    {
        #region Notifier

        /// <summary>
        /// Loads one equipment id into the equipment lookup and points the current RecoEquipments
        /// row at it. Unlike the animal category, target and operation paths, it calls
        /// InvalidateAllQueries rather than Invalidate and sets no DataKinds on the filter.
        /// </summary>
        private void AddEquipment(Guid equipmentId)
        {
            InstanceFor<LookupEquipmentDataProvider>().InvalidateAllQueries();

            var filter = new LookupEquipmentFilter
                {
                    IdsToLoad = new HashSet<Guid> { equipmentId },
                    LoadingLevel = LoadingLevel.Full,
                };

            BusinessResult businessResult;

            var lookupEquipmentFilter = filter;

            // The returned entities are not kept; only businessResult is read after this call.
            InstanceFor<LookupEquipmentDataProvider>().GetEntities(lookupEquipmentFilter,
                                                                    out businessResult);

            // No HasViolations test follows, unlike SupplyAdded, so the row update below runs
            // whenever this call returns.
            CheckBusinessResult(businessResult);


            // BeginEdit is called on the editable association row before BusinessId changes, the
            // same pair of calls that ends each add path that updates a row.
            CurrentItem.IEAssociations.RecoEquipments.CurrentItem.BeginEdit();
            CurrentItem.IEAssociations.RecoEquipments.CurrentItem.BusinessId = equipmentId;
        }

        /// <summary>
        /// NotLoadedObject leaves CanExecute as it arrived, and LoadedObject enables the action.
        /// There is no WithParent case here, so for that level the args stay untouched, unlike the
        /// target and operation handlers.
        /// </summary>
        private void UINotifier_AnimalCategoryNotified(object sender, AnimalCategoryFooterNotifierEventArgs e)
        {
            if (e != null)
            {
                switch (e.NotifierLevel)
                {
                    case FooterNotifierLevel.NotLoadedObject:
                        break;
                    case FooterNotifierLevel.LoadedObject:
                        e.CanExecute = true;
                        break;
                    case FooterNotifierLevel.WithoutParent:
                        AddAnimalCategory(e.AddedEntityId);
                        break;
                }
            }
        }

        /// <summary>
        /// Same sequence as AddEquipment, but it resets the provider with Invalidate and restricts
        /// the load to referential data.
        /// </summary>
        private void AddAnimalCategory(Guid animalCategoryId)
        {
            HashSet<Guid> animalCategories = new HashSet<Guid> { animalCategoryId };

            InstanceFor<LookupAnimalCategoryDataProvider>().Invalidate();

            var filter = new LookupAnimalCategoryFilter
            {
                IdsToLoad = animalCategories,
                LoadingLevel =  LoadingLevel.Full,
                DataKinds = DataKinds.OnlyReferential
            };

            BusinessResult businessResult;

            var lookupAnimalCategoryFilter = filter;

            InstanceFor<LookupAnimalCategoryDataProvider>().GetEntities(lookupAnimalCategoryFilter,
                                                                    out businessResult);

            // The result is checked rather than thrown, so the row update below runs whenever this
            // call returns.
            CheckBusinessResult(businessResult);

            CurrentItem.IEAssociations.RecoAnimalCategories.CurrentItem.BeginEdit();
            CurrentItem.IEAssociations.RecoAnimalCategories.CurrentItem.BusinessId = animalCategoryId;
        }

        /// <summary>
        /// Both LoadedObject and WithParent enable the footer action; WithoutParent reloads the new
        /// target and assigns it to the current row.
        /// </summary>
        private void UINotifier_TargetNotified(object sender, TargetFooterNotifierEventArgs e)
        {
            if (e != null)
            {
                switch (e.NotifierLevel)
                {
                    case FooterNotifierLevel.NotLoadedObject:
                        break;
                    case FooterNotifierLevel.LoadedObject:
                        e.CanExecute = true;
                        break;
                    case FooterNotifierLevel.WithParent:
                        e.CanExecute = true;
                        break;
                    case FooterNotifierLevel.WithoutParent:
                        AddTarget(e.AddedEntityId);
                        break;
                }
            }
        }

        private void AddTarget(Guid id)
        {
            HashSet<Guid> lookupId = new HashSet<Guid> { id };

            //Permet de forcer le rechargement dans la map du nouveau Lookup
            InstanceFor<LookupTargetDataProvider>().Invalidate();

            // Only the new id is requested, limited to referential data at full loading level.
            var filter = new LookupTargetFilter
            {
                IdsToLoad = lookupId
                ,
                DataKinds = DataKinds.OnlyReferential,
                LoadingLevel = LoadingLevel.Full
            };

            BusinessResult businessResult;

            var lookupTargetFilter = filter;

            InstanceFor<LookupTargetDataProvider>().GetEntities(lookupTargetFilter,
                                                                 out businessResult);

            // Uses ThrowBusinessResult where the equipment and animal category paths use
            // CheckBusinessResult; the row below is written only if this call returns.
            ThrowBusinessResult(businessResult);

            CurrentItem.IEAssociations.RecoTargets.CurrentItem.BeginEdit();

            CurrentItem.IEAssociations.RecoTargets.CurrentItem.BusinessId = id;
        }

        /// <summary>
        /// Same level handling as the target handler: LoadedObject and WithParent enable, and
        /// WithoutParent adds the operation.
        /// </summary>
        private void UINotifier_OperationNotified(object sender, OperationFooterNotifierEventArgs e)
        {
            if (e != null)
            {
                switch (e.NotifierLevel)
                {
                    case FooterNotifierLevel.NotLoadedObject:
                        break;
                    case FooterNotifierLevel.LoadedObject:
                        e.CanExecute = true;
                        break;
                    case FooterNotifierLevel.WithParent:
                        e.CanExecute = true;
                        break;
                    case FooterNotifierLevel.WithoutParent:
                        AddOperation(e.AddedEntityId);
                        break;
                }
            }
        }

        private void AddOperation(Guid operationId)
        {
            HashSet<Guid> lookupId = new HashSet<Guid> { operationId };

            //Permet de forcer le rechargement dans la map du nouveau Lookup
            InstanceFor<LookupOperationDataProvider>().Invalidate();

            // The combined OperationInfoLevels flags ask for keying, correction and display
            // information in one load.
            var filter = new LookupOperationFilter
                {
                    IdsToLoad = lookupId,
                    DataKinds = DataKinds.OnlyReferential,
                    LoadingLevel = LoadingLevel.Full,
                    OperationInfoLevels =
                        OperationInfoLevels.Keying | OperationInfoLevels.Correction | OperationInfoLevels.Display
                };

            BusinessResult businessResult;

            var lookupOperationFilter = filter;

            InstanceFor<LookupOperationDataProvider>().GetEntities(lookupOperationFilter,
                                                                    out businessResult);
            ThrowBusinessResult(businessResult);

            CurrentItem.IEAssociations.RecoOperations.CurrentItem.BeginEdit();

            CurrentItem.IEAssociations.RecoOperations.CurrentItem.BusinessId = operationId;
        }

        /// <summary>
        /// Supply behaviour splits on whether the wizard is on the "Options" step, which edits a
        /// fertilizer option rather than a supply association row.
        /// </summary>
        private void UINotifier_SupplyNotified(object sender, SupplyFooterNotifierEventArgs e)
        {
            if (e != null)
            {
                switch (e.NotifierLevel)
                {
                    case FooterNotifierLevel.LoadedObject:
                        // The step is matched by comparing its id as a string with the id of a
                        // WizardStepId built from "Options".
                        if (WizardManager.CurrentStep.Id.ToString() == new WizardStepId("Options").Id)
                        {
                            e.SupplyCategories = SupplyCategories.Fertilizer;
                            e.CanExecute = true;
                        }
                        else
                        {
                            e.SupplyCategories = SupplyCategories.Variety | SupplyCategories.Fertilizer | SupplyCategories.PhytoTreatment | SupplyCategories.AnimalFood;
                            // Enabled only when _defaultFilter holds exactly one farm group and it
                            // is the current row's farm group. For example, {A} with row farm
                            // group A gives true, while {A, B} gives false even when the row is in
                            // A.
                            if (_defaultFilter.FarmGroupIds.Count == 1 && _defaultFilter.FarmGroupIds.Contains(CurrentItem.IEAssociations.RecoSupplies.CurrentItem.FarmGroupId))
                                e.CanExecute = true;
                            else
                                e.CanExecute = false;
                        }                        
                        break;
                    case FooterNotifierLevel.WithParent:
                        e.CanExecute = true;
                        // WithParent always enables the action and hands the module's default
                        // filter to the footer.
                        e.DefaultFilter = _defaultFilter;
                        // On the Options step with Modify right, the farm group comes from the
                        // first entry of _defaultFilter.FarmGroupIds, so that list must hold at
                        // least one id for this branch.
                        if (WizardManager.CurrentStep.Id.ToString() == new WizardStepId("Options").Id && IntraPlotOptionsRightType == RightType.Modify)
                        {
                            e.CurrentFarmGroupId = _defaultFilter.FarmGroupIds[0];
                            e.SupplyCategories = SupplyCategories.Fertilizer;
                        }
                        else
                        {
                            // Otherwise the new supply inherits the farm group and supply category
                            // of the current association row.
                            e.CurrentFarmGroupId = CurrentItem.IEAssociations.RecoSupplies.CurrentItem.FarmGroupId;
                            e.SupplyCategories = CurrentItem.IEAssociations.RecoSupplies.CurrentItem.SupplyCategoryEnum;
                        }
                        break;
                    case FooterNotifierLevel.WithoutParent:
                        // The lookup cache is reset before SupplyAdded loads the new supply.
                        InstanceFor<LookupSupplyDataProvider>().InvalidateAllQueries();
                        SupplyAdded(e);
                        break;
                }
            }
        }

        /// <summary>
        /// Loads the new supply with the same category set the LoadedObject case exposes for the
        /// current step. Only if the result has no violations does it write the id, either into the
        /// options' FertilizerId or into the current RecoSupplies row.
        /// </summary>
        private void SupplyAdded(SupplyFooterNotifierEventArgs e)
        {
            BusinessResult businessResult;
            var filter = new LookupSupplyFilter
            {
                IdsToLoad = new HashSet<Guid> { e.AddedEntityId },
                LoadingLevel = LoadingLevel.Full,
                DataKinds = DataKinds.OnlyReferential

            };

            if (WizardManager.CurrentStep.Id.ToString() == new WizardStepId("Options").Id)
            {
                filter.SupplyCategories = SupplyCategories.Fertilizer;
            }
            else
            {
                filter.SupplyCategories = SupplyCategories.Variety | SupplyCategories.Fertilizer | SupplyCategories.PhytoTreatment | SupplyCategories.AnimalFood;
            }

            InstanceFor<LookupSupplyDataProvider>().GetEntities(filter, out businessResult);
            CheckBusinessResult(businessResult);
            // Guards the assignment, so a load with violations leaves both the options and the
            // association row unchanged.
            if (!businessResult.HasViolations())
            {
                if (WizardManager.CurrentStep.Id.ToString() == new WizardStepId("Options").Id)
                {
                    CurrentItem.VisualImportOpt.FertilizerId = e.AddedEntityId;
                }
                else
                {
                    CurrentItem.IEAssociations.RecoSupplies.CurrentItem.BeginEdit();
                    CurrentItem.IEAssociations.RecoSupplies.CurrentItem.BusinessId = e.AddedEntityId;
                }

            }
        }

        private void UINotifier_ExternalThirdNotified(object sender, ExternalThirdFooterNotifierEventArgs e)
        {
            // Returning early for null args and NotLoadedObject means the switch below needs no
            // case for that level.
            if (e == null || e.NotifierLevel == FooterNotifierLevel.NotLoadedObject)
                return;

            switch (e.NotifierLevel)
            {
                case FooterNotifierLevel.LoadedObject:
                    // For the Cooperative concept, function "127" decides. If it exists and lacks
                    // Modify right, the action is always enabled. If it is missing or has Modify
                    // right, the action is enabled only when the row's farm group is in
                    // _defaultFilter.
                    if (ConceptId == Lanlavik.PV.Common.Concept.Cooperative)
                    {
                        if (FunctionManager.Instance.GetFunction("127") != null && FunctionManager.Instance.GetFunction("127").RightType != RightType.Modify)
                        {
                            e.CanExecute = true;
                        }
                        else
                        {
                            e.CanExecute = _defaultFilter.FarmGroupIds.Contains(CurrentItem.IEAssociations.RecoExternalThirds.CurrentItem.FarmGroupId);
                        }
                    }
                    else
                    {
                        // Outside the cooperative concept, the action needs exactly one default
                        // farm group and function "23" with Modify right. Two farm groups, a
                        // missing function or a read-only right each give false.
                        e.CanExecute = _defaultFilter.FarmGroupIds.Count == 1 && FunctionManager.Instance.GetFunction("23") != null && FunctionManager.Instance.GetFunction("23").RightType == RightType.Modify;
                    }
                    break;
                case FooterNotifierLevel.WithParent:
                    // Cooperative creation is tied to the row's farm group as a locked owner.
                    // Otherwise, values are preset only with a single default farm group, and the
                    // third kind is locked to supplier on the AssoSupplier step or laboratory
                    // elsewhere. With zero or several farm groups outside cooperative, the args
                    // stay unchanged.
                    if (ConceptId == Lanlavik.PV.Common.Concept.Cooperative)
                    {
                        e.FarmGroupId = CurrentItem.IEAssociations.RecoExternalThirds.CurrentItem.FarmGroupId;
                        e.LockFarmGroup = true;
                        e.ThirdKind.IsOwner = true;
                        e.LockOwnerKind = true;
                    }
                    else if (_defaultFilter.FarmGroupIds.Count == 1)
                    {
                        e.FarmGroupId = _defaultFilter.FarmGroupIds[0];
                        e.LockFarmGroup = true;

                        if (WizardManager.CurrentStep.Id == AssoSupplier)
                        {
                            e.ThirdKind.IsSupplier = true;
                            e.LockSupplierKind = true;
                        }
                        else
                        {
                            e.ThirdKind.IsLaboratory = true;
                            e.LockLaboratoryKind = true;
                        }
                    }
                    break;
                case FooterNotifierLevel.WithoutParent:
                    ExternalThirdAddedNotified(e);
                    break;
            }
        }

        /// <summary>
        /// Resets the external third lookup, then reloads the new third filtered by the kind the
        /// current context creates, and assigns it to the matching association row.
        /// </summary>
        private void ExternalThirdAddedNotified(ExternalThirdFooterNotifierEventArgs e)
        {
            InstanceFor<LookupExternalThirdDataProvider>().InvalidateAllQueries();

            // The cooperative path loads owners and writes the row only when the result has no
            // violations.
            if (ConceptId == Lanlavik.PV.Common.Concept.Cooperative)
            {
                BusinessResult businessResult;
                var filter = new LookupExternalThirdFilter
                    {
                        IdsToLoad = new HashSet<Guid> { e.AddedEntityId },
                        LoadingLevel = LoadingLevel.Full,
                        ThirdKinds = ThirdKinds.IsOwner
                    };

                InstanceFor<LookupExternalThirdDataProvider>().GetEntities(filter,
                                                                            out businessResult);
                CheckBusinessResult(businessResult);
                if (!businessResult.HasViolations())
                {
                    //ObjetBaseItem IEAssociation est un objet EditableObjectBase, il a donc besoin de l'appel à BeginEdit()
                    CurrentItem.IEAssociations.RecoExternalThirds.CurrentItem.BeginEdit();
                    CurrentItem.IEAssociations.RecoExternalThirds.CurrentItem.BusinessId = e.AddedEntityId;
                }
            }
            else
            {
                // The non-cooperative path uses the GetEntities overload that returns its result,
                // chooses supplier or laboratory kind from the current step, and writes the row
                // before the result is checked.
                BusinessResult<IEnumerable<LookupExternalThird>> businessResult;
                var filter = new LookupExternalThirdFilter
                    {
                        IdsToLoad = new HashSet<Guid>(),
                    };

                filter.IdsToLoad.Add(e.AddedEntityId);
                filter.LoadingLevel = LoadingLevel.Full;

                if (WizardManager.CurrentStep.Id == AssoSupplier)
                {
                    filter.ThirdKinds = ThirdKinds.IsSupplier;
                }
                else
                {
                    filter.ThirdKinds = ThirdKinds.IsLaboratory;
                }

                businessResult = InstanceFor<LookupExternalThirdDataProvider>().GetEntities(filter);

                if (WizardManager.CurrentStep.Id == AssoSupplier)
                {
                    CurrentItem.IEAssociations.RecoSuppliers.CurrentItem.BeginEdit();
                    CurrentItem.IEAssociations.RecoSuppliers.CurrentItem.BusinessId = e.AddedEntityId;
                }
                else
                {
                    // The laboratory row is written only when both the association collection and
                    // its current item exist; the supplier branch above has no such guard.
                    if (CurrentItem.IEAssociations.RecoLaboratories != null && CurrentItem.IEAssociations.RecoLaboratories.CurrentItem != null)
                    {
                        CurrentItem.IEAssociations.RecoLaboratories.CurrentItem.BeginEdit();
                        CurrentItem.IEAssociations.RecoLaboratories.CurrentItem.BusinessId = e.AddedEntityId;
                    }
                }
                // Checking happens after the assignment, so the row already carries the new id
                // whatever this check reports.
                CheckBusinessResult(businessResult);
            }
        }

        /// <summary>
        /// Supplies the module's stored active sheet id whenever the visual import communication
        /// asks for it.
        /// </summary>
        private void ImportVisualCommunication_NeedActiveSheetId(object sender, NeedActiveSheetIdEventArgs e)
        {
            e.ActiveSheetId = _activeSheetId;
        }

        /// <summary>
        /// Supplies the stored save level for secondary objects on request.
        /// </summary>
        private void ImportVisualCommunication_NeedSaveLevelSecondaryObject(object sender, NeedSaveLevelSecondaryObjectEventArgs e)
        {
            e.SaveLevel = _levelSaveObjetSecondary;
        }
        #endregion
    }
}
