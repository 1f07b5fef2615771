/*
 * Edits the list of burying delays and links each one to a national referential delay. The
 * constructor wires save, default-value, lookup, delete-message and NationalId change events.
 * LoadData loads the delays and first fills the shared LookupBurryingDelayDataProvider with the
 * referential entries they point to. Later handlers read from that provider. Confirmed NationalId
 * changes on saved items are collected in _nationalIdsAssociationChange, and UpdateFertiData hands
 * those ids to FertilizingManager, which the form does when it closes. The save handler runs
 * pending deletions first, then adds or updates the current item, and merges every result into
 * one.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;

using Lanlavik.ComponentModel;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.Fertilizing;
using Lanlavik.PV.Common.List.Burrying;
using Lanlavik.PV.Common.Lookup;
using Lanlavik.PV.Core.Fertilizing;
using Lanlavik.PV.Core.List.Burrying.InputBurrying;
using Lanlavik.PV.Core.UIEntityForm;
using Lanlavik.Windows.Controls;
using Lanlavik.Windows.Data;
using Lanlavik.Windows.Data.PropertyDescription;
using Lanlavik.Windows;
using Lanlavik.Windows.Lookups;
using Data = Lanlavik.Data;

namespace Lanlavik.PV.Core.List.Burrying
{
    /// <summary>
    /// Module utilisé pour la saisie d’un délai entre la date d’enfouissement de l’engrais de ferme et la date d’épandage.
    /// </summary>
    public class InputBurryingDelayModule : PVModule<BurryingDelay, BurryingDelayView>
    {
        /// <summary>
        /// Liste d'identifiants de délai de mise en terre, dont la valeur a changée.
        /// </summary>
        private HashSet<Guid> _nationalIdsAssociationChange;

        /// <inheritdoc/>
        public InputBurryingDelayModule()
            : base(new UIModuleOption[] { UIListModuleOptions.ItemSaveMode, UIModuleBaseOptions.ValidationScopeStable })
        {
            // Saving is handled by Manager_SaveExecuted, which reports success through e.Success.
            this.Manager.SaveExecuted += new EventHandler<ExecutedEventArgs>(Manager_SaveExecuted);

            // New entities get their defaults from BurryingDelayRule, and any violations are
            // thrown.
            BurryingDelayView.BurryingDelayViewInstance.SetDefaultValues += new EventHandler<EntityInstancePropertySetDefaultValuesEventArgs<BurryingDelay, BurryingDelayView>>(BurryingDelayViewInstance_SetDefaultValues);

            // Both lookups use the same handler, so the national-id lookup and the name lookup get
            // the same referential-only settings.
            LookupBurryingDelayModule.LookupEvents[BurryingDelayView.NationalIdProperty].Initialize += this.InputBurryingDelayModule_Initialize;
            LookupBurryingDelayReferentialModule.LookupEvents[BurryingDelayView.NameProperty].Initialize += this.InputBurryingDelayModule_Initialize;

            CurrentItemsProperty.DeleteRequestMessage += new EventHandler<DeleteRequestMessageEventArgs<BurryingDelayView>>(CurrentItemsProperty_DeleteRequestMessage);

            // Changing can cancel the new value before it is stored, while Changed runs afterwards
            // to fill in the name.
            BurryingDelayView.NationalIdProperty.Changing += this.NationalIdProperty_Changing;
            BurryingDelayView.NationalIdProperty.Changed += this.NationalIdProperty_Changed;
            BurryingDelayView.NationalIdProperty.IsNullable = false;
        }

        /// <summary>
        /// On Initialize lookup
        /// </summary>
        private void InputBurryingDelayModule_Initialize(object sender, InitializeLookupModuleEventArgs<LookupBurryingDelayFilter> e)
        {
            // Only referential entries are offered, and no user data can be created from them.
            e.Params.DataKinds = DataKinds.Referential;
            e.Params.CanCreateUserDataFromReferential = false;

            // With filter criteria the lookup loads at View level using the criteria text; on
            // initial loading it loads at Lookup level with the selected keys.
            if (e.FilterParams != null)
            {
                e.Params.LoadingLevel = LoadingLevel.View;
                e.Params.FilterValue = e.FilterParams.Criteria.ToString();
            }
            else if (e.CurrentTrigger == InitializeTrigger.InitialLoading)
            {
                e.Params.LoadingLevel = LoadingLevel.Lookup;
                e.Params.SelectedKeys = new HashSet<Guid>();

                // The current national id is added to SelectedKeys so that GetDisplayableEntities
                // still lists it even if that entry is hidden. With no national id the set stays
                // empty, and only visible entries appear.
                if (this.CurrentItems?.CurrentItem != null && !GuidHelper.IsNullOrEmpty(this.CurrentItems.CurrentItem.NationalId))
                {
                    e.Params.SelectedKeys.Add(this.CurrentItems.CurrentItem.NationalId.Value);
                }
            }

            if (this.CurrentItems != null && this.CurrentItems.CurrentItem != null)
            {
                // This is computed for every trigger, not only for the initial load.
                e.Params.IsFilterEnable = PVLookupHelper.GetIsFilterEnable(this.CurrentItems.CurrentItem, this.CurrentItems.CurrentItem.NationalId);
            }
        }

        /// <summary>
        /// Modification du délai national associé
        /// </summary>
        private void NationalIdProperty_Changing(object sender, UpdatablePropertyChangingEventArgs<BurryingDelay, BurryingDelayView, Guid?> e)
        {
            var businessResult = new Data.BusinessResult();

            // Confirmation is asked only for items that are already saved and only when
            // FertilizingManager allows updates for the NationalBurryingDelay concept. Items still
            // being added change freely.
            if (!this.CurrentItems.CurrentItem.IsAdding && FertilizingManager.CanManageUpdateFertiData(Concept.NationalBurryingDelay))
            {
                if (DialogBoxService.Warning(ApplicationResources.Instance.GetString("Core.List.Burrying.Message.ConfirmModifyNationalBurryingDelayWarning"), MessageBoxButton.YesNo) == MessageBoxResult.Yes)
                {
                    if (this._nationalIdsAssociationChange == null)
                    {
                        this._nationalIdsAssociationChange = new HashSet<Guid>();
                    }
                    // The recorded id is the burying delay's own Id, not the national id. The
                    // HashSet keeps one entry when the same item is changed several times.
                    this._nationalIdsAssociationChange.Add(this.CurrentItems.CurrentItem.Id);
                }
                else
                {
                    // Answering No cancels the change, so the previous national id is kept.
                    e.CancelValue = true;
                }
            }

            this.CheckBusinessResult(businessResult);
        }

        /// <summary>
        /// Raised when an item has been changed
        /// </summary>
        private void NationalIdProperty_Changed(object sender, UpdatablePropertyChangedEventArgs<BurryingDelay, BurryingDelayView, Guid?> e)
        {
            if (e.CurrentValue.HasValue == true)
            {
                if (e.CurrentValue.HasValue == true)
                {
                    // The referential entry is read from the shared provider that LoadData or the
                    // lookups filled.
                    var lookupValue = this.InstanceFor<LookupBurryingDelayDataProvider>(LookupBurryingDelayDataProvider.ContextDescription)
                                          .GetEntity(e.CurrentValue.Value);

                    // The name is copied only when it is empty, so a name the user already typed
                    // is never overwritten.
                    if (lookupValue != null && string.IsNullOrEmpty(e.EntityView.Name))
                    {
                        e.EntityView.Name = lookupValue.Name;
                    }
                }
            }
        }

        /// <summary>
        /// Delete request message of delete command.
        /// </summary>
        private void CurrentItemsProperty_DeleteRequestMessage(object sender, DeleteRequestMessageEventArgs<BurryingDelayView> e)
        {
            // A new delete manager built on this module supplies the confirmation text.
            e.Message = new BurryingDelayDeleteManager(this).GetDeleteRequestMessage(false);
        }

        /// <summary>
        /// Set default values
        /// </summary>
        private void BurryingDelayViewInstance_SetDefaultValues(object sender, EntityInstancePropertySetDefaultValuesEventArgs<BurryingDelay, BurryingDelayView> e)
        {
            var businessResult = new Data.BusinessResult();

            var rule = new BurryingDelayRule();
            rule.InitializeBurryingDelayDefaultValues(e.NewEntity, businessResult);

            if (businessResult.HasViolations())
            {
                this.ThrowBusinessResult(businessResult);
            }
        }

        /// <summary>
        /// Handles SaveExecuted event of the Manager.
        /// </summary>
        private void Manager_SaveExecuted(object sender, ExecutedEventArgs e)
        {
            var businessResult = new Data.BusinessResult();

            // Deleting first means businessResult holds the delete result before the add or update
            // results are merged into it.
            if (this.DeletedEntities.Count > 0)
            {
                // Pending deletions go first; the add or update below merges its result into theirs.
                new BurryingDelayDeleteManager(this).TryDeleteEntities(out businessResult);
            }

            //Enregistrement des nouvelles entités et mises à jour
            if (this.CurrentItems.CurrentItem != null)
            {
                // IsAdded is tested before IsModified, so a new item that was also edited is sent
                // to AddBurryingDelay.
                if (this.CurrentItems.CurrentItem.IsAdded)
                {
                    ServiceModel.ServiceProviderHelper<IInputBurryingDelayService>.Instance.AddBurryingDelay(this.CurrentItems.CurrentItem.Entity, out Data.BusinessResult addResult);
                    businessResult.Merge(addResult);
                }
                else if (this.CurrentItems.CurrentItem.IsModified)
                {
                    ServiceModel.ServiceProviderHelper<IInputBurryingDelayService>.Instance.UpdateBurryingDelay(this.CurrentItems.CurrentItem.Entity, out Data.BusinessResult updateResult);
                    businessResult.Merge(updateResult);
                }
            }

            if (businessResult.HasViolations())
            {
                // Violations are attached to the current item when there is one, otherwise to the
                // module.
                if (this.CurrentItems.CurrentItem != null)
                {
                    this.CurrentItems.CurrentItem.ThrowBusinessResult(businessResult);
                }
                else
                {
                    this.ThrowBusinessResult(businessResult);
                }
            }

            // Only Error-level violations fail the save. A result with warnings alone is thrown
            // above but still leaves Success true.
            e.Success = !businessResult.HasViolations(Data.BusinessViolationLevel.Error);
        }

        /// <summary>
        /// Charge les délais d'enfouissement.
        /// </summary>
        public void LoadData()
        {
            var businessResult = new Data.BusinessResult();

            // The filter uses the context's default filter settings and turns off
            // RespectThreshold.
            var burryingDelayFilter = new BurryingDelayFilter()
            {
                 DefaultFilterSettings = PVContextManager.DefaultFilterSettings,
                 RespectThreshold = false
            };

            var loadedBurryingDelay = ServiceModel.ServiceProviderHelper<IInputBurryingDelayService>.Instance.LoadBurryingDelays(burryingDelayFilter, out businessResult);
            if (loadedBurryingDelay != null)
            {
                //On reconstitue la liste des id des référentiels
                var nationalIdsToLoad = new HashSet<Guid>();
                // Ids are collected in a set, so three delays pointing to two national entries
                // cause only two ids to be loaded.
                foreach (var burryingDelay in loadedBurryingDelay)
                {
                    if (!GuidHelper.IsNullOrEmpty(burryingDelay.NationalId))
                    {
                        nationalIdsToLoad.Add(burryingDelay.NationalId.Value);
                    }
                }

                //Chargement des délais du référentiel associés
                if (nationalIdsToLoad.Count > 0)
                {
                    // This loads only the referenced referential entries at Data level, so later
                    // GetEntity calls find them without another load.
                    var burryingDelayFilterLookup = new LookupBurryingDelayFilter()
                    {
                        IdsToLoad = nationalIdsToLoad,
                        LoadingLevel = LoadingLevel.Data,
                        DataKinds = DataKinds.Referential
                    };

                    this.InstanceFor<LookupBurryingDelayDataProvider>(LookupBurryingDelayDataProvider.ContextDescription).InitEntities(burryingDelayFilterLookup, out var loadBusinessResult);
                    businessResult.Merge(loadBusinessResult);
                }
            }

            // The list is filled only when neither the delay load nor the referential load
            // reported violations; otherwise the result is thrown and the list stays as it was.
            if (!businessResult.HasViolations())
            {
                this.CurrentEntities.LoadFrom(loadedBurryingDelay);
            }
            else
            {
                this.ThrowBusinessResult(businessResult);
            }
        }

        /// <summary>
        /// Méthode permettant la mise à jour des données de fertilisation au fermé de l'application
        /// </summary>
        public void UpdateFertiData()
        {
            var businessResult = new Data.BusinessResult();

            // Nothing is sent when no change was confirmed.
            if(!Data.EnumerableHelper.IsNullOrEmpty(_nationalIdsAssociationChange))
            {
                // The confirmed burying delay ids are passed with IsSyncContext set to false.
                FertilizingManager.UpdateFertiData(new UpdateFertiDataParams()
                {
                    IsSyncContext = false,
                    BuryingDelayIds = _nationalIdsAssociationChange.ToList()
                }, true, businessResult);
            }
            this.CheckBusinessResult(businessResult);
        }
    }
}
