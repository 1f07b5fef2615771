/*
 * Part of the farm input module that works on the loaded farm list (CurrentItems) and its current
 * farm. After a save it keeps farms of the same group consistent, either by renaming a farm left
 * alone in its group or by copying group fields from the current farm to its siblings. It builds
 * flags for the parts of the current farm that changed, runs required-field checks during
 * validation, and picks the ids for a transfer. Before a Mileos diagnosis it compares farmer ids
 * against the _firstLoadFarmerIdsByFarmId snapshot. It also sets up the preventive-measure and
 * specification lookups and opens the consent link returned for a farm.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Globalization;
using System.Linq;
using Lanlavik.Data;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.Contracts;
using Lanlavik.PV.Common.Lookup;
using Lanlavik.PV.Common.Parcels.Plot;
using Lanlavik.PV.Common.Parcels.Plot.Specification;
using Lanlavik.PV.Common.Right;
using Lanlavik.PV.Common.Sync;
using Lanlavik.PV.Common.Third.Farm;
using Lanlavik.PV.Common.Third.Farm.Cuaderno;
using Lanlavik.PV.Core.Location;
using Lanlavik.PV.Core.Mileos;
using Lanlavik.PV.Core.Parcels.Plot;
using Lanlavik.PV.Core.Parcels.Plot.InputPlot;
using Lanlavik.PV.Core.Platform;
using Lanlavik.PV.Core.Third.Farm.InputFarm;
using Lanlavik.PV.Core.Third.Farm.InputFarm.Cuaderno;
using Lanlavik.Rights;
using Lanlavik.ServiceModel;
using Lanlavik.Windows;
using Lanlavik.Windows.Controls;
using Lanlavik.Windows.Data;
using Lanlavik.Windows.Data.Internal;
using Lanlavik.Windows.Data.PropertyDescription;
using Lanlavik.Windows.Input;
using Lanlavik.Windows.Lookups;
using Lanlavik.Windows.Rights;

namespace Lanlavik.PV.Core.Third.Farm
{
    /// <summary>
    ///     Module de saisie des exploitations agricoles.
    /// </summary>
    public partial class InputFarmModule : InputThirdModule<Lanlavik.PV.Common.Third.Farm.Farm, FarmView,
        FarmDeleteManager, Guid>, IFarmsInfo
    {
        /// <summary>
        ///     Met à jour les noms des groupes d'exploitation et les entreprises si des exploitations autonomes y on été
        ///     ajoutées.
        /// </summary>
        private void UpdateFarmGroupNamesAndCompaniesAfterSave()
        {
            //Supprime les enregistrements d'exploitations dont on a supprimé le dernier enregistrement pour le passer en "autonome" toutes les données sont reportées
            if (DeletedEntities.Count > 0)
            {
                // Distinct keeps one entry per group, so a group is handled once even when several
                // of its farms were deleted in the same save.
                List<Guid> deletedFarmGroupIds = DeletedEntities.Select(farm => farm.Description.FarmGroupId)
                    .Distinct().ToList();

                if (deletedFarmGroupIds.IsNullOrEmpty())
                {
                    return;
                }

                // The deleted ids are used to exclude deleted farms that may still appear in
                // CurrentItems when counting what is left in each group.
                List<Guid> deletedFarmIds = DeletedEntities.Select(farm => farm.Id).ToList();

                // Example: group G holds farms A and B, and B is deleted; the remaining list is
                // [A], so A becomes standalone. With three farms and one deleted, two remain and
                // nothing changes.
                foreach (Guid deletedFarmGroupId in deletedFarmGroupIds)
                {
                    //Récupère la liste des exploitations appartenant au même groupe que la supprimée
                    List<Guid> remainingFarmIdsAfterDelete = CurrentItems
                        .Where(farm => farm.Description.FarmGroupId == deletedFarmGroupId
                                       && !deletedFarmIds.Contains(farm.Id))
                        .Select(farm => farm.Id).ToList();

                    //Le groupe n'avais qu'un enregistrement donc il devient autonome il faut bien remplir les données qui ne sont pas reportées par le Choco
                    if (remainingFarmIdsAfterDelete.Count == 1)
                    {
                        // FirstOrDefault and the null check below cover the case where the
                        // remaining id no longer resolves to a view.
                        FarmView firstFarmOfGroup =
                            CurrentItems.Where(farm => farm.Id == remainingFarmIdsAfterDelete[0])
                                .FirstOrDefault();
                        if (firstFarmOfGroup != null)
                        {
                            // A farm left alone takes its own third-party name as its group name,
                            // inside a BeginEdit/EndEdit pair, and then the name and the cell
                            // right-type override are raised so the grid refreshes.
                            firstFarmOfGroup.Description.BeginEdit();
                            firstFarmOfGroup.Description.FarmGroupName = firstFarmOfGroup.ThirdDescription.Name;
                            firstFarmOfGroup.Description.EndEdit();
                            //Notye le changement
                            ((InputPropertyDescriptor<FarmDescription, FarmDescriptionView, string>)
                                FarmDescriptionView.FarmGroupNameProperty).RaiseProperty(
                                firstFarmOfGroup.Description);
                            ((InputPropertyDescriptor<
                                Lanlavik.PV.Common.Third.Farm.Farm, FarmView, RightType>)FarmView
                                .FarmGroupNameCellOverrideRightTypeProperty).RaiseProperty(firstFarmOfGroup);
                        }
                    }
                }

                // When any deletion happened, the method stops here and the propagation from the
                // current farm below does not run in that call.
                return;
            }

            // Without deletions, the current farm is the source: every farm sharing its
            // FarmGroupId gets its group name, company and group customer id.
            List<FarmView> farmViews = CurrentItems
                .Where(farm => farm.Description.FarmGroupId == CurrentItems.CurrentItem.Description.FarmGroupId)
                .ToList();
            // A count of one means the current farm is the only member of its group, so there is
            // nothing to copy.
            if (farmViews.Count <= 1)
            {
                return;
            }

            foreach (FarmView farmView in farmViews)
            {
                // The source farm is skipped so that it is never edited against itself.
                if (farmView.Id == CurrentItems.CurrentItem.Id)
                {
                    continue;
                }

                // Each field is written only when it differs, and each write is wrapped in
                // BeginEdit/EndEdit and followed by a RaiseProperty for that field, so unchanged
                // siblings get no edit or field notification.
                if (farmView.Description.FarmGroupName != CurrentItems.CurrentItem.Description.FarmGroupName)
                {
                    farmView.Description.BeginEdit();
                    farmView.Description.FarmGroupName = CurrentItems.CurrentItem.Description.FarmGroupName;
                    farmView.Description.EndEdit();
                    ((InputPropertyDescriptor<FarmDescription, FarmDescriptionView, string>)
                        FarmDescriptionView.FarmGroupNameProperty).RaiseProperty(farmView
                        .Description);
                }
                
                if (farmView.Description.CompanyId != CurrentItems.CurrentItem.Description.CompanyId)
                {
                    farmView.Description.BeginEdit();
                    farmView.Description.CompanyId = CurrentItems.CurrentItem.Description.CompanyId;
                    farmView.Description.EndEdit();
                    ((InputPropertyDescriptor<FarmDescription, FarmDescriptionView, Guid>)
                        FarmDescriptionView.CompanyIdProperty).RaiseProperty(farmView
                        .Description);
                }
                
                if (farmView.Description.FarmGroupCustomerId != CurrentItems.CurrentItem.Description.FarmGroupCustomerId)
                {
                    farmView.Description.BeginEdit();
                    farmView.Description.FarmGroupCustomerId = CurrentItems.CurrentItem.Description.FarmGroupCustomerId;
                    farmView.Description.EndEdit();
                    ((InputPropertyDescriptor<FarmDescription, FarmDescriptionView, string>)
                        FarmDescriptionView.FarmGroupCustomerIdProperty).RaiseProperty(farmView
                        .Description);
                }

                ((InputPropertyDescriptor<
                    Lanlavik.PV.Common.Third.Farm.Farm, FarmView, RightType>)FarmView
                    .FarmGroupNameCellOverrideRightTypeProperty).RaiseProperty(farmView);
            }
        }

        /// <summary>
        ///     Permet de calculer si on doit appeler ou pas le charger des bénéfices des exploitations.
        /// </summary>
        /// <returns>un int qui donne les informations supplémentaires à charger.</returns>
        private FarmInfoLevels CalculateFarmInfoLevel()
        {
            // Flags are combined with |= starting from NONE. Example: a modified description plus
            // a non-null FarmerIds gives FARM_DESCRIPTION | FARM_JOIN_ENTITIES.
            FarmInfoLevels result = FarmInfoLevels.NONE;

            if (CurrentItems.CurrentItem.Description.IsModified)
            {
                result |= FarmInfoLevels.FARM_DESCRIPTION;
            }

            if (CurrentItems.CurrentItem.ThirdDescription.IsModified)
            {
                result |= FarmInfoLevels.FARM_THIRD_DESCRIPTION;
            }

            // This flag depends only on FarmerIds being present, not on any modification state.
            if (CurrentItems.CurrentItem.FarmerIds != null)
            {
                result |= FarmInfoLevels.FARM_JOIN_ENTITIES;
            }

            if (CurrentItems.CurrentItem.FarmBenefits != null && CurrentItems.CurrentItem.FarmBenefits.IsModified)
            {
                result |= FarmInfoLevels.FARM_BENEFIT;
            }

            if (CurrentItems.CurrentItem.DataCharacteristics != null &&
                CurrentItems.CurrentItem.DataCharacteristics.IsModified)
            {
                result |= FarmInfoLevels.FARM_CHARACTERISTIC;
            }

            if (CurrentItems.CurrentItem.CuadernoInfo != null && CurrentItems.CurrentItem.CuadernoInfo.IsModified)
            {
                result |= FarmInfoLevels.CUADERNO_INFO;
            }

            // FARM_MILEOS depends on the right on function "223" and not on the current farm's
            // data, so it is set for every farm whenever that right is not None.
            if (!FunctionManagerClientHelper.IsRightTypeNone(FunctionManager.Instance, "223"))
            {
                result |= FarmInfoLevels.FARM_MILEOS;
            }

            // A null FarmOADs falls back to false through ?? and adds no flag.
            if (CurrentItems.CurrentItem.FarmOADs?.IsModified ?? false)
            {
                result |= FarmInfoLevels.FARM_OAD;
            }

            return result;
        }

        /// <summary>
        ///     Permet de gérer la validation des vues
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void FarmViewInstance_Validating(object sender,
            EntityInstancePropertyValidatingEventArgs<Lanlavik.PV.Common.Third.Farm.Farm, FarmView> e)
        {
            BusinessResult businessResult = new BusinessResult();
            FarmRule farmRule = new FarmRule();

            //--------- backup des infos utilisateurs ---------
            Lanlavik.PV.Common.Third.Farm.Farm curEntity =
                e.EntityView.UpdatingEntity.DeepCopy();
            // A custom city id is cleared on the DeepCopy result before the checks run, so the
            // required-field rules see no city id for it; the view's UpdatingEntity is not changed
            // by this line.
            if (InstanceFor<LocationDataProvider>(LocationDataProvider.AppDescription).IsCustomCity(curEntity
                    .ThirdDescription.PostalAddress.CityId))
            {
                curEntity.ThirdDescription.PostalAddress.CityId = null;
            }


            // The second argument is true only when FarmGroupNameOverrideRightType is ReadWrite.
            // Any violations are merged into the event's BusinessResult.
            farmRule.CheckRequiredFields(curEntity, this.FarmGroupNameOverrideRightType == RightType.ReadWrite,
                Lanlavik.PV.Common.Right.FunctionManagerClientHelper.GetSolutionCustomerKind(), businessResult);

            if (businessResult.HasViolations())
            {
                e.BusinessResult.Merge(businessResult);
            }
        }

        /// <summary>
        ///     Retourne les clés des exploitations vers les quelles le ou les identifiants seront transferés
        /// </summary>
        /// <returns></returns>
        public override List<Guid> GetSelectedIds()
        {
            List<Guid> selectedItems = new List<Guid>();
            // Only the current farm is returned when functions "19" and "127" both exist and both
            // have RightType.None. If either is missing or has another right, every selected farm
            // is returned instead.
            if (FunctionManager.Instance.GetFunction("19") != null
                && FunctionManager.Instance.GetFunction("19").RightType == RightType.None &&
                FunctionManager.Instance.GetFunction("127") != null
                && FunctionManager.Instance.GetFunction("127").RightType ==
                RightType.None)
            {
                selectedItems.Add(CurrentItems.CurrentItem.Id);
            }
            else
            {
                foreach (FarmView selectedItem in CurrentItems.SelectedItems)
                {
                    selectedItems.Add(selectedItem.Id);
                }
            }

            return selectedItems;
        }

        /// <summary>
        ///     Retourne le concept associé au module
        /// </summary>
        /// <returns></returns>
        public override Concept GetSelectedConcept()
        {
            return Concept.Exploitation;
        }

        /// <summary>
        ///     Lance la comparaison des données au serveur Mileos
        /// </summary>
        internal void LaunchMileosDiagnosisAndSendDatas()
        {
            // Nothing happens when no Mileos helper exists. Otherwise farms whose farmers changed
            // are added first, so the diagnosis includes them.
            if (_mileosUIHelper != null)
            {
                CompleteMileosFarmIdsFromChangedFarmers();
                BusinessResult businessResult = _mileosUIHelper.LaunchDiagnosisAndSendDatas();
                CheckBusinessResult(businessResult);
            }
        }

        /// <summary>
        /// Adds to the Mileos helper each farm whose set of farmer ids differs from the one
        /// recorded in _firstLoadFarmerIdsByFarmId. Farms without a recorded entry or with a null
        /// FarmerIds are not compared.
        /// </summary>
        void CompleteMileosFarmIdsFromChangedFarmers()
        {
            if (_firstLoadFarmerIdsByFarmId.IsNullOrEmpty())
            {
                return;
            }

            Dictionary<Guid, HashSet<Guid>> currentFarmerIdsByFarmId = CurrentEntities
                .Where(item => item.FarmerIds != null)
                .ToDictionary(
                    farm => farm.Id,
                    farm => farm.FarmerIds.Select(farmer => farmer.Id).ToHashSet()
                );

            // Entries for farms absent from the snapshot are dropped so that the indexer lookup
            // below always finds a key.
            currentFarmerIdsByFarmId.RemoveAll(item => !_firstLoadFarmerIdsByFarmId.ContainsKey(item.Key));

            foreach (KeyValuePair<Guid, HashSet<Guid>> current in currentFarmerIdsByFarmId)
            {
                if (!CompareHashSet(current.Value, _firstLoadFarmerIdsByFarmId[current.Key]))
                {
                    _mileosUIHelper.AddFarmId(current.Key);
                }
            }
        }

        /// <summary>
        /// Set equality. Sizes must match, and the union of both sets must be no larger than either
        /// one. Example: {a,b} and {a,c} both count 2, but their union {a,b,c} counts 3, so the
        /// result is false.
        /// </summary>
        static bool CompareHashSet(HashSet<Guid> h1, HashSet<Guid> h2)
        {
            if (h1.Count != h2.Count)
            {
                return false;
            }

            // Optionally check if the elements are the same
            return new HashSet<Guid>(h1.Concat(h2)).Count == h1.Count;
        }

        /// <summary>
        /// Commande permettant d'afficher la modale de lookup des mesures préventives
        /// </summary>
        /// <returns></returns>
        public ViewCommand ShowPreventiveMeasureLookupCommand
        {
            get
            {
                // The command instance comes from the ShowPreventiveMeasureLookupCommandProperty
                // value and is not created by this getter.
                return GetValue<ViewCommand>(ShowPreventiveMeasureLookupCommandProperty);
            }
        }

        /// <summary>
        /// Fills AlreadyAffectedIds with the measure ids already used by other rows of the current
        /// farm. Null ids and the id of the row being edited are excluded, so that row can keep its
        /// own measure.
        /// </summary>
        void PreventiveMeasureIdLookupInitialize(object sender, InitializeLookupModuleEventArgs<LookupPreventiveMeasureFilter> e)
        {
            if (CurrentItems.CurrentItem is not null
                && CurrentItems.CurrentItem.CuadernoInfo is not null
                && CurrentItems.CurrentItem.CuadernoInfo.PreventiveMeasureInfo is not null)
            {
                e.Params.AlreadyAffectedIds = CurrentItems.CurrentItem.CuadernoInfo.PreventiveMeasureInfo
                        .Where(item => item.PreventiveMeasureId is not null
                        && item.PreventiveMeasureId != CurrentItems.CurrentItem.CuadernoInfo.PreventiveMeasureInfo.CurrentItem.PreventiveMeasureId)
                        .Select(item => item.PreventiveMeasureId.Value);
            }
        }

        /// <summary>
        /// Affiche la popup de lookup des mesures préventives
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private static void ShowFarmLaborLookupCommandPropertyExecute(object sender, ViewCommandExecutedEventArgs<InputFarmModule> e)
        {
            // Leaves when there is no current farm, no Cuaderno info or no preventive-measure list
            // to edit.
            if (e.EntityView.CurrentItems is null
                || e.EntityView.CurrentItems.CurrentItem is null
                || e.EntityView.CurrentItems.CurrentItem.CuadernoInfo is null
                || e.EntityView.CurrentItems.CurrentItem.CuadernoInfo.PreventiveMeasureInfo is null)
            {
                return;
            }

            ListView<PreventiveMeasureInfoView>? preventiveMeasureListView = e.EntityView.CurrentItems.CurrentItem.CuadernoInfo.PreventiveMeasureInfo;
            // A row still being added with no id or a negative id is discarded. A row with an id
            // that fails validation stops the command so the user can correct it first.
            if (preventiveMeasureListView.CurrentItem != null
                && preventiveMeasureListView.CurrentItem.IsAdding)
            {
                if (!preventiveMeasureListView.CurrentItem.PreventiveMeasureId.HasValue || preventiveMeasureListView.CurrentItem.PreventiveMeasureId.Value < 0)
                {
                    preventiveMeasureListView.CurrentItem.CancelEdit();
                }
                else if (!preventiveMeasureListView.CurrentItem.Validate(CultureInfo.CurrentCulture))
                {
                    return;
                }
            }

            // The ids already present are both the preselection for the multi-selection lookup and
            // the baseline for the diff after it closes.
            List<short> previousPreventiveMeasureIds = preventiveMeasureListView
                .Where(item => item.PreventiveMeasureId is not null)
                .Select(item => item.PreventiveMeasureId.Value).ToList();

            LookupHelper lookupHelper = LookupHelper.CreateHelper(e.EntityView);
            lookupHelper.KindId = "PV.Core.Third.Farm.LookupPreventiveMeasureModal";
            lookupHelper.IsMultiSelection = true;
            lookupHelper.SelectedKeys = previousPreventiveMeasureIds;
            lookupHelper.Show();

            // The comparison is order-sensitive. Example: previous [1,2] and selected [2,3] add a
            // row for 3 and remove the row for 1. The same ids in a different order enter the
            // branch, but then nothing is added or removed.
            if (!previousPreventiveMeasureIds.SequenceEqual((List<short>)lookupHelper.SelectedKeys))
            {
                foreach (short item in ((List<short>)lookupHelper.SelectedKeys).Except(previousPreventiveMeasureIds))
                {
                    // The id is written to CurrentItem right after Add, so the new row is expected
                    // to be current at that point.
                    preventiveMeasureListView.Add();
                    preventiveMeasureListView.CurrentItem.PreventiveMeasureId = item;

                }

                // The edit of the row left current by the adds is committed before any rows are
                // removed.
                if (!(preventiveMeasureListView.CurrentItem is null))
                {
                    preventiveMeasureListView.CurrentItem.EndEdit();
                }

                // ToList copies the rows to remove before Remove is called, so the list is not
                // changed while it is being enumerated.
                foreach (PreventiveMeasureInfoView itemToRemove in preventiveMeasureListView.Where(item => item.PreventiveMeasureId.HasValue && !lookupHelper.SelectedKeys.Contains(item.PreventiveMeasureId.Value)).ToList())
                {
                    preventiveMeasureListView.Remove(itemToRemove);
                }
            }
        }

        /// <summary>
        /// Counts the loaded farms that carry the given group id, and returns 0 when none match.
        /// </summary>
        public int GetFarmsCountInSameGroup(Guid farmGroupId)
        {
           return CurrentItems.Where(farm => farm.Description.FarmGroupId == farmGroupId).Select(farm => farm.Id).ToList().Count;
        }

        public FarmView GetFarmView(Guid farmId)
        {
            // The key names the farm type and its "Id" value, and CurrentItems resolves it to the
            // matching loaded view.
            EntityKey entityKey = new EntityKey(typeof(Lanlavik.PV.Common.Third.Farm.Farm));
            entityKey.AddValue("Id", farmId);
            return (FarmView)CurrentItems.GetViewFromEntityKey(entityKey);
        }
        
        private void FieldViewConsent()
        {
            var farm = (FarmView)CurrentItem;

            // Asks the consent service for a link for the current farm's national identification.
            // CheckBusinessResult handles any failure, and the returned value is opened with
            // Process.Start only on success.
            BusinessResult<string> magicLinkBusinessResult = ServiceProviderHelper<IFieldViewConsentAPIService>.Instance.GetFieldViewConsentMagicLink(farm.ThirdDescription.NationalIdentification);
            CheckBusinessResult(magicLinkBusinessResult);
            
            if (magicLinkBusinessResult.IsSuccess)
            {
                Process.Start(magicLinkBusinessResult.Value);
            }
        }

        /// <summary>
        ///     Met à jour le filtre du lookup des spécifications.
        /// </summary>
        private void SpecificationId_LookupInitialize(object sender,
            InitializeLookupModuleEventArgs<LookupSpecificationFilter> e)
        {
            // The lookup shows only visible specifications for the current farm and its group. Ids
            // already associated with the farm are passed as AffectedIds, and the current row's id
            // is passed as the selected key.
            e.Params.IsOnlyVisible = true; 
            e.Params.FarmIds = new List<Guid>() { CurrentItems.CurrentItem.Id };   
            e.Params.FarmGroupIds = new List<Guid>() { CurrentItems.CurrentItem.Description.FarmGroupId };
            List<Guid> AffectedIds = CurrentItems.CurrentItem.Specifications
                .Select(item => item.SpecificationId).ToList();
            e.Params.AffectedIds = new List<Guid>(AffectedIds);
            if (CurrentItems.CurrentItem.Specifications.CurrentItem != null)
            {
                e.Params.SelectedKeys =
                    new HashSet<Guid>() { CurrentItems.CurrentItem.Specifications.CurrentItem.SpecificationId };
            }

            // When filter parameters come with the request, the typed criteria become the filter
            // value and SimpleName is the loading level. Otherwise the level is None.
            if (e.FilterParams != null)
            {
                e.Params.LoadingLevel = LoadingLevel.SimpleName;
                e.Params.FilterValue = e.FilterParams.Criteria.ToString();
            }
            else
            {
                e.Params.LoadingLevel = LoadingLevel.None;
            }

        }

        /// <summary>
        ///     Permet de trier la liste des spécilation dans le widget par clé de spécifiation.
        /// </summary>
        private void SpecificationsProperty_Created(object sender,
            ListPropertyEventArgs<FarmSpecificationView> e)
        {
            // Rows are sorted by SpecificationId in ascending order as soon as the list view is
            // created.
            e.ListView.SortDescriptions.Add(new SortDescription("SpecificationId", ListSortDirection.Ascending));
        }
        
        /// <summary>
        /// Commande permettant d'associer une ou plusieurs spécifications aux exploitations.
        /// </summary>
        public ViewCommand AssociateSpecificationsCommand
        {
            get
            {
                return GetValue<ViewCommand>(AssociateSpecificationsCommandProperty);
            }
        }

        private static void AssociateSpecificationsCommand_CanExecute(object sender, ViewCommandCanExecuteEventArgs<InputFarmModule> e)
        {
            InputFarmModule farmView = e.EntityView;
            // Enabled when at least one farm is selected or a current farm exists.
            e.CanExecute = farmView.CurrentItems.SelectedItems.Count != 0 || farmView.CurrentItems.CurrentItem != null;
        }
    }
}
