/*
 * Loads the import parameter sets for a business-object import screen, turns import matches into
 * lookup queries, controls the save and delete commands, and works out the access rights for the
 * configuration tabs. Most Load*Reco helpers collect the distinct business ids that imported rows
 * were matched to in IEAssociations. Each helper then asks a lookup data provider for those ids
 * and hands back the provider's BusinessResult. LoadData fetches the parameter sets through the
 * import service and initialises lookups when any came back. It loads the entities only if no
 * violation was raised and then selects the first one. The module manager's save and
 * command-preview events are handled here, and the rights properties combine function "146", SAV
 * mode and the current item.
 */
using System;
using System.ComponentModel;
using System.Linq;
using System.Collections.Generic;

using Lanlavik.Data;
using Lanlavik.Rights;
using Lanlavik.Windows.Data;

using Lanlavik.PV.Common;
using Lanlavik.PV.Common.BusinessFilter;

using Lanlavik.PV.Common.Third;
using Lanlavik.PV.Core.Third;
using Lanlavik.PV.Common.Parcels;
using Lanlavik.PV.Common.Import;
using Lanlavik.PV.Common.List.Crop;
using Lanlavik.PV.Common.Parcels.Plot;
using Lanlavik.PV.Common.List.Target;
using Lanlavik.PV.Common.List.Unit;
using Lanlavik.PV.Core.Third.FarmLabor;
using Lanlavik.PV.Core.Import.WizardImport;
using Lanlavik.PV.Core.List;
using Lanlavik.PV.Core.List.Crop;
using Lanlavik.PV.Core.List.Target;
using Lanlavik.PV.Core.List.Unit;
using Lanlavik.PV.Core.Parcels.Plot;
using Lanlavik.PV.Common.Lookup;
using Lanlavik.PV.Common.Third.FarmLabor;
using Lanlavik.PV.Core.Parcels.CadastralPlot;
using Lanlavik.PV.Common.Parcels.CadastralPlot;
using Lanlavik.PV.Core.UIEntityForm;
using Lanlavik.ServiceModel;
using Lanlavik.Windows.Rights;
using Lanlavik.PV.Contracts.Core.Import;

namespace Lanlavik.PV.Core.Import
{

    /// <summary>
    /// Module de gestion des entités <see cref="ImportParameters"/>
    /// </summary>
    public partial class InputBOImportModule : PVModule<ImportParameters, ImportParametersView>
    {
        #region Private

        /// <summary>
        /// Récupère la liste des cibles reconnues a la partir des données importées
        /// </summary>
        /// <param name="currentItem">Paramètres d'import courants</param>
        private BusinessResult LoadTargetReco(ImportParametersView currentItem)
        {
            // loadResult is filled only through the out parameter of GetEntities and is returned
            // without being checked, so the caller must look for violations. The HashSet drops
            // rows whose BusinessId is null and also drops repeated ids: RecoTargets holding ids
            // {A, A, null} gives the set {A}.
            BusinessResult loadResult = null;
            // Chargement ciblé sur les cibles
            var allIdsForLoading = new HashSet<Guid>(currentItem.IEAssociations.RecoTargets.Where(itemTarget => itemTarget.BusinessId.HasValue)
                .Select(itemTarget1 => itemTarget1.BusinessId.Value));
            {
                // The provider is resolved by its Description and queried with a filter that
                // restricts the query to the collected target ids.
                var residuesProvider = this.InstanceFor<LookupTargetDataProvider>(LookupTargetDataProvider.Description);
                var filter = new LookupTargetFilter();
                filter.LoadingLevel = LoadingLevel.OnlyId;
                filter.IdsToLoad = allIdsForLoading;
                filter.DataKinds = DataKinds.Authorized;
                residuesProvider.GetEntities(filter, out loadResult);
            }
            return loadResult;
        }


        /// <summary>
        /// Unlike the other loaders, this one takes no current item and sets no IdsToLoad, so the
        /// filter is not narrowed to recognised ids. The result comes back through the inline out
        /// variable.
        /// </summary>
        private BusinessResult LoadFarmingKindReco()
        {
            var farmingKindProvider = this.InstanceFor<LookupFarmingKindDataProvider>(LookupFarmingKindDataProvider.Description);
            var lGFilter = new LookupFarmingKindFilter();
            lGFilter.LoadingLevel = LoadingLevel.OnlyId;
            farmingKindProvider.GetEntities(lGFilter, out var loadResult);
            return loadResult;
        }

        /// <summary>
        /// Récupère la liste des unités reconnues a la partir des données importées
        /// </summary>
        /// <param name="currentItem">Paramètres d'import courants</param>
        private BusinessResult LoadUnitReco(ImportParametersView currentItem)
        {
            // Same pattern as the target loader, but here the filter's LoadingLevel is not set and
            // keeps its default.
            BusinessResult loadResult = null;
            // Chargement ciblé sur les unités
            var allIdsForLoading = new System.Collections.Generic.HashSet<Guid>(currentItem.IEAssociations.RecoUnits
                .Where(itemUnit => itemUnit.BusinessId.HasValue).Select(itemUnit => itemUnit.BusinessId.Value));
            {
                // The unit provider is resolved with ApplicationDescription rather than
                // Description, as the other loaders use.
                var unitKindProvider = this.InstanceFor<LookupUnitDataProvider>(LookupUnitDataProvider.ApplicationDescription);
                var filter = new LookupUnitFilter();
                filter.IdsToLoad = allIdsForLoading;
                filter.DataKinds = DataKinds.Authorized;
                unitKindProvider.GetEntities(filter, out loadResult);
            }
            return loadResult;
        }


        /// <summary>
        /// Récupère la liste des résidus reconnus a la partir des données importées
        /// </summary>
        /// <param name="currentItem">Paramètres d'import courants</param>
        private BusinessResult LoadResidueReco(ImportParametersView currentItem)
        {
            // Residue business ids are Int32 rather than Guid, so the set is HashSet<Int32>, and
            // null BusinessId rows are skipped in the same way.
            BusinessResult loadResult = null;
            // Chargement ciblé sur les résidus de récolte
            var allIdsForLoading = new System.Collections.Generic.HashSet<Int32>(currentItem.IEAssociations.RecoResidues
                .Where(itemResidue => itemResidue.BusinessId.HasValue).Select(itemResidue => itemResidue.BusinessId.Value));
            {
                var residuesProvider = this.InstanceFor<LookupResiduesDataProvider>(LookupResiduesDataProvider.Description);
                var filter = new LookupResiduesFilter();
                filter.LoadingLevel = LoadingLevel.OnlyId;
                filter.IdsToLoad = allIdsForLoading;
                filter.DataKinds = DataKinds.Authorized;
                residuesProvider.GetEntities(filter, out loadResult);
            }
            return loadResult;
        }


        /// <summary>
        /// Récupère la liste des types de main d'oeuvre reconnus a la partir des données importées
        /// </summary>
        /// <param name="currentItem">Paramètres d'import courants</param>
        private BusinessResult LoadFarmLaborKindReco(ImportParametersView currentItem)
        {
            // Farm labor kind ids are also Int32, and duplicate or null ids are removed before the
            // provider call.
            BusinessResult loadResult = null;
            // Chargement ciblé sur les types de main d'oeuvre
            var allIdsForLoading = new System.Collections.Generic.HashSet<Int32>(currentItem.IEAssociations.RecoFarmLaborKind
                .Where(itemFarmLaborKind => itemFarmLaborKind.BusinessId.HasValue).Select(itemFarmLaborKind => itemFarmLaborKind.BusinessId.Value));
            {
                // This provider is resolved with ContextDescription, not Description, even though
                // the filter is built the same way as in the other loaders.
                var juridicalStatusProvider = this.InstanceFor<LookupFarmLaborKindDataProvider>(LookupFarmLaborKindDataProvider.ContextDescription);
                var filter = new LookupFarmLaborKindFilter();
                filter.LoadingLevel = LoadingLevel.OnlyId;
                filter.IdsToLoad = allIdsForLoading;
                filter.DataKinds = DataKinds.Authorized;
                juridicalStatusProvider.GetEntities(filter, out loadResult);
            }
            return loadResult;
        }


        /// <summary>
        /// Récupère la liste des statuts juridique reconnues a la partir des données importées
        /// </summary>
        /// <param name="currentItem">Paramètres d'import courants</param>
        private BusinessResult LoadJuridicalStatusReco(ImportParametersView currentItem)
        {
            // Juridical status ids are Int32 and are collected from RecoJuridicalStatus under the
            // same null and duplicate rules.
            BusinessResult loadResult = null;
            // Chargement ciblé sur les statut juridique
            var allIdsForLoading = new System.Collections.Generic.HashSet<Int32>(currentItem.IEAssociations.RecoJuridicalStatus
                .Where(itemJuridicalStatus => itemJuridicalStatus.BusinessId.HasValue).Select(itemJuridicalStatus => itemJuridicalStatus.BusinessId.Value));
            {
                var juridicalStatusProvider = this.InstanceFor<LookupJuridicalStatusDataProvider>(LookupJuridicalStatusDataProvider.Description);
                var filter = new LookupJuridicalStatusFilter();
                filter.LoadingLevel = LoadingLevel.OnlyId;
                filter.IdsToLoad = allIdsForLoading;
                filter.DataKinds = DataKinds.Authorized;
                juridicalStatusProvider.GetEntities(filter, out loadResult);
            }
            return loadResult;
        }


        /// <summary>
        /// Récupère la liste des cultures reconnues a la partir des données importées
        /// </summary>
        /// <param name="currentItem">Paramètres d'import courants</param>
        private BusinessResult LoadCropsReco(ImportParametersView currentItem)
        {
            // Crop ids are Guid values taken from RecoCrops, keeping only rows with a BusinessId.
            BusinessResult loadResult = null;
            var allIdsForLoading = new System.Collections.Generic.HashSet<Guid>(currentItem.IEAssociations.RecoCrops
                .Where(itemCrops => itemCrops.BusinessId.HasValue).Select(itemCrops => itemCrops.BusinessId.Value));
            {
                var cropKindProvider = this.InstanceFor<LookupCropDataProvider>(LookupCropDataProvider.Description);
                var filter = new LookupCropFilter();
                filter.IdsToLoad = allIdsForLoading;
                filter.LoadingLevel = LoadingLevel.OnlyId;
                filter.DataKinds = DataKinds.Authorized;
                // Only the crop loader sets CropInfoLevels to Language and DisplayAllOnList to
                // true, on top of the shared id, loading level and DataKinds settings.
                filter.CropInfoLevels = LookupCropInfoLevels.Language;
                filter.DisplayAllOnList = true;
                cropKindProvider.GetEntities(filter, out loadResult);
            }
            return loadResult;
        }
        #endregion Private

        #region Public

        /// <summary>
        /// Builds an IEFilter that carries the module's DefaultFilter settings and passes it to the
        /// import service.
        /// </summary>
        public void LoadData()
        {
            IEFilter parameters = new IEFilter
            {
                DefaultFilterSettings = DefaultFilter
            };

            // The service is reached synchronously through the ServiceProviderHelper instance, and
            // every later step works on the returned BusinessResult.
            BusinessResult<ImportParametersCollection> res = ServiceProviderHelper<IInputBOImportService>.Instance.LoadImportsParameters(parameters);
            // Lookups are initialised only when at least one parameter set came back. Their result
            // is merged into res, so a lookup violation also stops the entity load below.
            if (res.Value != null && res.Value.Any())
            {
                BusinessResult initLookupResult = this.InitializeLookup(res.Value);
                res.Merge(initLookupResult);
            }
            // Entities are loaded only when neither the service nor the lookup initialisation
            // reported a violation and a value exists.
            if (!res.HasViolations() && res.Value != null)
                this.CurrentEntities.LoadFrom(res.Value);
            // Moving to position 0 depends on CheckBusinessResult. For example, three returned
            // sets with no violations are loaded and the first one becomes current.
            if (CheckBusinessResult(res))
                this.MoveCurrentToPosition(0);
        }

        /// <summary>
        /// Handles the save command. Work happens only when the current item has IESettings with a
        /// non-zero TransportKindId; otherwise the handler does nothing.
        /// </summary>
        private void Manager_SaveExecuted(object sender, ExecutedEventArgs e)
        {
            // On ne sauvegarde pas les données d'intitulé
            if (CurrentItems.CurrentItem != null && CurrentItems.CurrentItem.IESettings != null
                && (CurrentItems.CurrentItem.IESettings.TransportKindId) != 0)
            {
                BusinessResult PerformResult;
                // If any entities are pending deletion, only the delete manager runs and the
                // current item is not saved in this pass. Otherwise the current item's Entity is
                // saved. Either way the result goes through CheckBusinessResult.
                if (DeletedEntities.Count > 0)
                    new BOImportDeleteManager(this).TryDeleteEntities(out PerformResult);
                else
                    PerformResult = ServiceProviderHelper<IInputBOImportService>.Instance.SaveImportParameters(CurrentItems.CurrentItem.Entity);
                CheckBusinessResult(PerformResult);
            }
        }

        /// <summary>
        /// In SAV mode every command is enabled and the delete checks below are skipped by the
        /// early return.
        /// </summary>
        private void Manager_PreviewCommandCanExecute(object sender, PreviewCommandEventArgs e)
        {
            if (IsSavMode)
            {
                e.CanExecute = true;
                return;
            }
            // Only the delete command is examined, so other commands keep the CanExecute value the
            // event already carries.
            if (e.Command == UIModuleManager.DeleteCommand)
            {
                // Because || binds looser than &&, delete is allowed when any selected item has
                // CategoryId 2, or when the user is in the GetLanlavikDomain domain even if nothing
                // is selected.
                if ((CurrentItems.SelectedItems != null
                    && (CurrentItems.SelectedItems.FirstOrDefault(item => item.CategoryId == 2) != null)
                        || PVContextManager.AuthenticatedUser.Domain.Id ==
                                PVContextManager.GetLanlavikDomain()))
                {
                    e.CanExecute = true;
                }
                else if (e.Parameter is ListView<ImportParametersView>)
                {
                    // When neither delete condition holds, CanExecute is forced to false only if
                    // the parameter is a ListView<ImportParametersView>; for any other parameter
                    // it is left as it was.
                    e.CanExecute = false;
                }
            }
        }
        #endregion

        #region Rights

        /// <summary>
        /// Renvoie les droits de configuration (onglet libellé et données importées)
        /// </summary>
        public RightType BOCustomizeDataRightType
        {
            // Grants WriteData when function "146" exists and is not NoAccess, or in SAV mode;
            // every other case falls back to ReadOnly. The function is looked up twice with the
            // same key.
            get
            {
                if ((FunctionManager.Instance.GetFunction("146") != null
                    && (FunctionManager.Instance.GetFunction("146").RightType != RightType.NoAccess)) || IsSavMode)
                {
                    return RightType.WriteData;
                }
                return RightType.ReadOnly;
            }
        }

        /// <summary>
        /// Renvoie les droits de configuration de l'élément courant (onglet libellé et données importées)
        /// </summary>
        [DependOn("CurrentItems[AnyItems].IsSelected")]
        [DependOn(nameof(CurrentItems) + "." + nameof(CurrentItems.CurrentItem) + "." + nameof(CurrentItems.CurrentItem.IsAdded))]

        public RightType BOCustomizeItemDataRightType
        {
            // Uses the same function and SAV checks but also needs a current item, and then
            // returns that item's own BODescriptionAndImportedDataRightType, so the item can grant
            // less than WriteData. It is declared as depending on item selection and on the
            // current item's IsAdded.
            get
            {
                if (((FunctionManager.Instance.GetFunction("146") != null
                    && (FunctionManager.Instance.GetFunction("146").RightType != RightType.NoAccess)) || IsSavMode) 
                    && CurrentItems.CurrentItem != null)
                {
                    return CurrentItems.CurrentItem.BODescriptionAndImportedDataRightType;
                }
                return RightType.ReadOnly;
            }
        }

        /// <summary>
        /// Renvoie les droits de configuration des libellés
        /// </summary>
        [DependOn("CurrentItems[AnyItems].IsSelected")]
        [DependOn(nameof(CurrentItems) + "." + nameof(CurrentItems.CurrentItem) + "." + nameof(CurrentItems.CurrentItem.IsAdded))]
        public RightType BOCustomizeDescriptionDataRightType
        {
            // Three separate ReadOnly fallbacks cover a denied function, a missing current item
            // and a failed category or domain test. With access granted and a current item whose
            // CategoryId is 2, a user from another domain gets WriteData; with CategoryId 5, the
            // same user gets ReadOnly.
            get
            {
                if ((FunctionManager.Instance.GetFunction("146") != null
                    && (FunctionManager.Instance.GetFunction("146").RightType != RightType.NoAccess)) || IsSavMode)
                {
                    if (CurrentItems.CurrentItem != null)
                    {
                        // The condition reduces to CategoryId == 2 or a user from the domain
                        // returned by GetLanlavikDomain; the domain inequality in the first branch
                        // adds nothing, since the second branch already covers that domain.
                        if ((CurrentItems.CurrentItem.CategoryId == 2
                            && PVContextManager.AuthenticatedUser.Domain.Id != PVContextManager.GetLanlavikDomain())
                             || PVContextManager.AuthenticatedUser.Domain.Id == PVContextManager.GetLanlavikDomain())
                        {
                            return RightType.WriteData;
                        }
                        return RightType.ReadOnly;
                    }
                    return RightType.ReadOnly;
                }
                return RightType.ReadOnly;
            }
        }
        #endregion

    }
}
