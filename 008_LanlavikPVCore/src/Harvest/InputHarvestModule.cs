using Lanlavik.Data;
using Lanlavik.ComponentModel;
using Lanlavik.Data.Internal;
using Lanlavik.Windows.Data;
using Lanlavik.Windows.Data.PropertyDescription;
using Lanlavik.Windows.Controls;
using Lanlavik.Windows.Lookups;
using Lanlavik.Windows.Lookups.Internal;
using Lanlavik.Rights;
using Lanlavik.ServiceModel;

using Lanlavik.PV.Common;
using Lanlavik.PV.Common.Economic;
using Lanlavik.PV.Common.List.Crop;
using Lanlavik.PV.Common.List.Unit;
using Lanlavik.PV.Common.UIEntityForm;
using Lanlavik.PV.Core.Economic;
using Lanlavik.PV.Core.List;
using Lanlavik.PV.Core.List.Crop;
using Lanlavik.PV.Core.List.Unit;
using Lanlavik.PV.Common.Harvest;
using Lanlavik.PV.Core.Harvest.VegetalProduct;
using Lanlavik.PV.Common.Harvest.VegetalProduct;
using Lanlavik.PV.Core.UIEntityForm;
using Lanlavik.PV.Core.Harvest.InputHarvest;
using Lanlavik.PV.Core.Harvest;
using Lanlavik.PV.Core.Right;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using Lanlavik.Data.Query;

namespace Lanlavik.PV.Core.Harvest
{
    /// <summary>
    /// Module de saisie des récoltes
    /// </summary>
    public class InputHarvestModule : UIEntityForm.PVModule<Lanlavik.PV.Common.Harvest.Harvest,Lanlavik.PV.Core.Harvest.InputHarvest.HarvestView>
    {
        /// <summary>
        /// Set while AddSort rewrites CurrentItems.SortDescriptions, so the CollectionChanged
        /// events that rewrite raises are ignored instead of being recorded again and re-entering
        /// AddSort.
        /// </summary>
        private bool _isSorting = false;

        /// <summary>
        /// Accès au filtre de la liste des récoltes
        /// </summary>
        public HarvestFilter HarvestFilter
        {
            get
            {
                // The cast assumes BusinessFilterModule is the HarvestBusinessFilterModule set in
                // the constructor; any other module type gives null here and a
                // NullReferenceException on access.
                return (this.BusinessFilterModule as HarvestBusinessFilterModule).CurrentEntity;
            }
            set
            {
                (this.BusinessFilterModule as HarvestBusinessFilterModule).CurrentEntity = value;
            }
        }

        /// <summary>
        /// Permet d'avoir l'objet avec lequel nous déterminons si la rubrique des produits végétaux doit être visible ou non.
        /// </summary>
        public Lanlavik.Rights.RightType VegetalProductDisplayRightType
        {
            get
            {
                // The plant-product section shows only when the user holds the Siex right;
                // otherwise the right type is None.
                if(UIRightHelper.HasSiex())
                    return Lanlavik.Rights.RightType.Exist;
                else
                return Lanlavik.Rights.RightType.None;
            }
        }

        /// <summary>
        /// Species id as it was before the first change on the current item; 0 means nothing
        /// recorded yet. Reset when the current item changes.
        /// </summary>
        private int _oldBotanicalSpeciesId;

        /// <summary>
        /// Unit id as it was before the first change of unit kind on the current item; Guid.Empty
        /// means nothing recorded yet.
        /// </summary>
        private Guid _oldUnitId = Guid.Empty;

        /// <summary>
        /// Flags sent with UpdateHarvest so the service knows which parts of the harvest changed.
        /// Built up by the property handlers and SetHarvestInfoLevels, and cleared after every
        /// save.
        /// </summary>
        private HarvestInfoLevels _harvestInfoLevels;

        /// <summary>
        /// Harvest kind before the first change; None means unchanged. At save, a difference
        /// triggers ComputeRealizedYield.
        /// </summary>
        private HarvestKinds _oldHarvestKinds;

        /// <summary>
        /// Sort order chosen by the user, kept apart from the view's own collection so AddSort can
        /// put it back after adding its extra IsCustom and Name keys.
        /// </summary>
        private SortDescriptionCollection _currentSortDescriptions;

        /// <summary>
        /// Makes sure the business filter is loaded only once, on the first LoadData.
        /// </summary>
        private bool _isFilterLoaded;

        /// <summary>
        /// Constructeur
        /// </summary>
        public InputHarvestModule()
            : base(UIListModuleOptions.ItemSaveMode, UIModuleBaseOptions.ValidationScopeStable)
        {
            //evènements liés à l'affichage des entités
            CurrentItemsProperty.CurrentItemChange += new EventHandler<CurrentItemChangeEventArgs<HarvestView>>(CurrentItemsProperty_CurrentItemChange);
            // Saving is done here through IInputHarvestService and not by the default save of the
            // base module.
            Manager.SaveExecuted += new EventHandler<ExecutedEventArgs>(Manager_SaveExecuted);
            // New harvests get their defaults from HarvestRule.InitializeDefaultValues.
            HarvestView.HarvestViewInstance.SetDefaultValues += new EventHandler<EntityInstancePropertySetDefaultValuesEventArgs<Common.Harvest.Harvest,HarvestView>>(HarvestViewInstance_SetDefaultValues);
            // The delete confirmation text depends on whether built-in harvests are part of the
            // selection.
            CurrentItemsProperty.DeleteRequestMessage += new EventHandler<DeleteRequestMessageEventArgs<HarvestView>>(CurrentItemsProperty_DeleteRequestMessage);

            //Il faut récuperer l'information UnitKinds de l'élément sélectionné et l'envoyer dans le paramètre du filtre pour une future comparaison.
            //Le filtre est forcé par HarvestRule => ApplyLookupUnitFilter mais on ne le connait pas au click sur l'éditeur d'entité.
            HarvestDescriptionView.UnitIdProperty.Changing += new EventHandler<UpdatablePropertyChangingEventArgs<Common.Harvest.HarvestDescription,HarvestDescriptionView,Guid>>(UnitIdProperty_Changing);
            // Changing saves the earlier value and Changed compares against it, so the two
            // handlers must stay registered as a pair.
            HarvestDescriptionView.UnitIdProperty.Changed += new EventHandler<UpdatablePropertyChangedEventArgs<Common.Harvest.HarvestDescription,HarvestDescriptionView,Guid>>(UnitIdProperty_Changed);
            HarvestDescriptionView.BotanicalSpeciesIdProperty.Changing += new EventHandler<UpdatablePropertyChangingEventArgs<Common.Harvest.HarvestDescription, HarvestDescriptionView, int?>>(BotanicalSpeciesIdProperty_Changing);
            HarvestDescriptionView.BotanicalSpeciesIdProperty.Changed += new EventHandler<UpdatablePropertyChangedEventArgs<Common.Harvest.HarvestDescription, HarvestDescriptionView, int?>>(BotanicalSpeciesIdProperty_Changed);
            HarvestDescriptionView.HarvestKindProperty.Changed += new EventHandler<UpdatablePropertyChangedEventArgs<Common.Harvest.HarvestDescription, HarvestDescriptionView, HarvestKinds>>(HarvestKindProperty_Changed);

            // On commence par appliquer des filtres sur le type d'unité pour les ressources biologiques ( Types ressources biologiques )
            LookupUnitModule.LookupEvents[HarvestDescriptionView.UnitIdProperty].Initialize += new EventHandler<InitializeLookupModuleEventArgs<LookupUnitFilter>>(InputHarvestModule_Initialize);
            // The species lookup uses its own overload of InputHarvestModule_Initialize. The
            // compiler picks the overload from the filter type of the event.
            LookupBotanicalSpeciesModule.LookupEvents[HarvestDescriptionView.BotanicalSpeciesIdProperty].Initialize += new EventHandler<InitializeLookupModuleEventArgs<LookupBotanicalSpeciesFilter>>(InputHarvestModule_Initialize);
            // The plant-product lookup is limited to the species of the current harvest.
            LookupVegetalProductModule.LookupEvents[HarvestCuadernoInfoView.VegetalProductIdProperty].Initialize += new EventHandler<InitializeLookupModuleEventArgs<LookupVegetalProductFilter>>(InitializeLookupVegetalProduct);
            // Controls whether the Delete command can run, based on whether the selection holds
            // built-in harvests.
            Manager.PreviewCommandCanExecute += new EventHandler<PreviewCommandEventArgs>(Manager_PreviewCommandCanExecute);
            //L'unité de la récolte
            InstanceFor<UINotifier<UnitFooterNotifierEventArgs>>(ListFooterNotifierDescriptions.UnitFooterNotifierDescription).Notified += new EventHandler<UnitFooterNotifierEventArgs>(InputHarvestModule_Notified);
            ((System.Collections.Specialized.INotifyCollectionChanged)CurrentItems.SortDescriptions).CollectionChanged += new System.Collections.Specialized.NotifyCollectionChangedEventHandler(InputHarvestModule_CollectionChanged);

            // HarvestFilter and HasBusinessFilterApplied depend on this exact module type.
            BusinessFilterModule = new HarvestBusinessFilterModule();
            BusinessFilterModule.HostModule = this;
        }

        /// <summary>
        /// Records the sort the user chooses from the view's events, so that AddSort can add its
        /// extra keys on top of it.
        /// </summary>
        private void InputHarvestModule_CollectionChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
            if (_currentSortDescriptions == null)
            {
                _currentSortDescriptions = new SortDescriptionCollection();
            }
            // Skips changes made by AddSort itself and changes made while a row is being edited,
            // so neither is mistaken for a user sort.
            if (_isSorting == false && CurrentItems.IsEditing == false)
            {
                // A Reset clears the view's sort, so the stored sort is cleared too. Only the
                // first new item of an Add is recorded.
                if (e.Action == System.Collections.Specialized.NotifyCollectionChangedAction.Reset)
                {
                    _currentSortDescriptions.Clear();
                }

                if (e.Action == System.Collections.Specialized.NotifyCollectionChangedAction.Add)
                {
                    _currentSortDescriptions.Add((SortDescription)e.NewItems[0]);
                }

                // An empty sort is left empty; the species keys are added only when some sort is
                // present.
                if (CurrentItems.SortDescriptions.Count > 0)
                    AddSort();
            }
        }

        /// <summary>
        /// Reapplies the stored sort. When the species column is sorted, it adds IsCustom so
        /// built-in harvests group apart from custom ones within a species. Example: a sort on
        /// species alone becomes species, IsCustom ascending, Name ascending.
        /// </summary>
        public void AddSort()
        {
            _isSorting = true;
            // DeferRefresh groups the Clear and Add calls into one refresh of the view instead of
            // one refresh for each change.
            using (CurrentItems.DeferRefresh())
            {
                if (_currentSortDescriptions == null)
                {
                    _currentSortDescriptions = new SortDescriptionCollection();
                }

                // The stored sort is copied back to the view. When none is stored, the view's
                // current sort is stored instead.
                if (_currentSortDescriptions.Count > 0)
                {
                    CurrentItems.SortDescriptions.Clear();
                    foreach (SortDescription sortDesc in _currentSortDescriptions)
                    {
                        CurrentItems.SortDescriptions.Add(sortDesc);
                    }
                }
                else
                {
                    _currentSortDescriptions.Clear();
                    foreach (SortDescription sortDesc in CurrentItems.SortDescriptions)
                    {
                        _currentSortDescriptions.Add(sortDesc);
                    }
                }

                // With exactly species and Name, IsCustom goes right after species, but only when
                // species is first. Example: species then Name becomes species, IsCustom, Name.
                // Name then species is left as it is.
                if (CurrentItems.SortDescriptions.Count == 2)
                {
                    if (CurrentItems.SortDescriptions.Contains(new SortDescription("HarvestDescription.BotanicalSpeciesId", ListSortDirection.Ascending))
                            || CurrentItems.SortDescriptions.Contains(new SortDescription("HarvestDescription.BotanicalSpeciesId", ListSortDirection.Descending)))
                    {
                        if (CurrentItems.SortDescriptions.Contains(new SortDescription("HarvestDescription.Name", ListSortDirection.Ascending))
                            || CurrentItems.SortDescriptions.Contains(new SortDescription("HarvestDescription.Name", ListSortDirection.Descending)))
                        {
                            // on determine la position du tri par espèce botanique
                            int index = 0;
                            if (CurrentItems.SortDescriptions.Contains(new SortDescription("HarvestDescription.BotanicalSpeciesId", ListSortDirection.Ascending)))
                            {
                                index = CurrentItems.SortDescriptions.IndexOf(new SortDescription("HarvestDescription.BotanicalSpeciesId", ListSortDirection.Ascending));
                            }
                            else
                            {
                                index = CurrentItems.SortDescriptions.IndexOf(new SortDescription("HarvestDescription.BotanicalSpeciesId", ListSortDirection.Descending));
                            }

                            if (index == 0)
                            {
                                CurrentItems.SortDescriptions.Insert(index + 1, new SortDescription("IsCustom", ListSortDirection.Ascending));
                            }
                        }
                    }
                }

                // A sort on species alone gets IsCustom and then Name ascending added after it,
                // which gives 3 keys.
                if (CurrentItems.SortDescriptions.Count == 1)
                {
                    if (CurrentItems.SortDescriptions.Contains(new SortDescription("HarvestDescription.BotanicalSpeciesId", ListSortDirection.Ascending))
                        || CurrentItems.SortDescriptions.Contains(new SortDescription("HarvestDescription.BotanicalSpeciesId", ListSortDirection.Descending)))
                    {
                        CurrentItems.SortDescriptions.Add(new SortDescription("IsCustom", ListSortDirection.Ascending));
                        CurrentItems.SortDescriptions.Add(new SortDescription("HarvestDescription.Name", ListSortDirection.Ascending));
                    }
                }
            }
            // This line runs only if nothing inside the block throws. The flag is not reset in a
            // finally.
            _isSorting = false;
        }
        #region EventHandlers

        /// <summary>
        /// Deleting is allowed when at least one selected harvest is custom (IsCustom == 1). A
        /// selection made only of built-in harvests, or an empty one, disables Delete.
        /// </summary>
        private void Manager_PreviewCommandCanExecute(object sender, PreviewCommandEventArgs e)
        {
            //On interdit de supprimer les récoltes propres à la base.
            if (e.Command.Equals(UIModuleManager.DeleteCommand))
            {
                if (CurrentItems.SelectedItems.FirstOrDefault(item => item.Entity.HarvestDescription.IsCustom==1) != null)
                {
                    e.CanExecute = true;
                }
                else
                    e.CanExecute = false;
            }
        }

        /// <summary>
        /// Evénement d'initialisation de l'éditeur d'entité
        /// 
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void InputHarvestModule_Initialize(object sender, InitializeLookupModuleEventArgs<LookupBotanicalSpeciesFilter> e)
        {
            // Filter parameters mean a quick search from typed text: only the top level is loaded,
            // with the criteria used as the filter value.
            if (e.FilterParams != null)
            {
                e.Params.LoadingLevel = LoadingLevel.NoChildren;
                e.Params.FilterValue = e.FilterParams.Criteria.ToString();
                return;
            }

            // Opening the full lookup view loads entities with their children.
            if (e.CurrentTrigger == InitializeTrigger.View)
            {
                e.Params.LoadingLevel = LoadingLevel.CompleteWithChildren;
            }
        }


        /// <summary>
        /// Evénement d'initialisation de l'éditeur d'entité
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void InputHarvestModule_Initialize(object sender, InitializeLookupModuleEventArgs<LookupUnitFilter> e)
        {
            // Starts from None, so the allowed unit kinds are only those added below.
            UnitKinds unitKinds = UnitKinds.None;

            // Only active units for activity use are offered, and a footer lets the user create a
            // new unit (see InputHarvestModule_Notified).
            e.Params.UnitUsageKinds = Lanlavik.PV.Common.List.Unit.UnitUsageKinds.Activity;
            e.Params.UnitVisibility = Lanlavik.PV.Common.List.Unit.UnitVisibilityKind.ActiveMarked;
            e.Params.HasFooterNotifier = true;
            // The harvest's current unit is preselected in the lookup.
            if (CurrentItems.CurrentItem != null && !CurrentItems.CurrentItem.HarvestDescription.UnitId.IsNullOrEmpty())
            {
                e.Params.SelectedKeys = new HashSet<Guid>() { CurrentItems.CurrentItem.HarvestDescription.UnitId };
            }

            // On, autorise toutes les unités de masse et de volume sauf les unités protégées si on est sur une quantité récoltée ou une quantité à récolter
            // ou une évaluation de rendement dans le cas d'une récolte prévisionnelle ( ici donc : rempli )
            // ou qu'on a déjà donné une valeur de type surface;

            if (CurrentItems.CurrentItem != null && CurrentItems.CurrentItem.HarvestDescription.BotanicalSpeciesId !=null && CurrentItems.CurrentItem.HarvestDescription.BotanicalSpeciesId!=0 && CurrentItems.CurrentItem.HarvestDescription.HarvestKind==HarvestKinds.Real)
            {
                // For a real harvest with a species set, only units of the same kind as the
                // species' unit are offered. Any other case offers mass and volume units. This
                // assumes GetEntity returns a species and a unit for these ids.
                LookupBotanicalSpecies botanicalSpecies = InstanceFor<LookupBotanicalSpeciesDataProvider>(LookupBotanicalSpeciesDataProvider.ContextDescription).GetEntity((int)CurrentItems.CurrentItem.HarvestDescription.BotanicalSpeciesId);
                LookupUnit botanicalUnit = InstanceFor<LookupUnitDataProvider>(LookupUnitDataProvider.ApplicationDescription).GetEntity(botanicalSpecies.UnitId);
                unitKinds = unitKinds|botanicalUnit.UnitKinds;
            }
            else
            {
                unitKinds = unitKinds | UnitKinds.Mass | UnitKinds.Volume;
            }

            e.Params.UnitKinds = unitKinds;

             // The unit kinds and usage are set before this check, so they also apply to the quick
             // search.
             if (e.FilterParams != null)
            {
                e.Params.LoadingLevel = LoadingLevel.NoChildren;
                e.Params.FilterValue = e.FilterParams.Criteria.ToString();
                return;
            }

            if (e.CurrentTrigger == InitializeTrigger.View)
            {
                e.Params.LoadingLevel = LoadingLevel.CompleteWithChildren;
            }
        }

        private void InitializeLookupVegetalProduct(object sender, InitializeLookupModuleEventArgs<LookupVegetalProductFilter> e)
        {
                // Null when there is no current item or no description. The lookup then gets no
                // species to filter on.
                e.Params.BotanicalSpeciesId = CurrentItems.CurrentItem?.HarvestDescription?.BotanicalSpeciesId;
        }

        /// <summary>
        /// Déclenché par le sélecteur d'unité
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void InputHarvestModule_Notified(object sender, UnitFooterNotifierEventArgs e)
        {
            // Only the footer's creation results are handled; a plain Notify level is ignored.
            if (e != null && e.NotifierLevel != FooterNotifierLevel.Notify)
            {
                // A unit created locally is accepted without further checks.
                if (e.NotifierLevel == FooterNotifierLevel.CreatedLocal)
                {
                    e.CanExecute = true;
                    return;
                }
                if (e.NotifierLevel == FooterNotifierLevel.CreatedServer)
                {
                    if (CurrentItems.CurrentItem != null && CurrentItems.CurrentItem.HarvestDescription != null)
                    {
                        // The cache is invalidated first so that the unit just created on the
                        // server can be found by GetEntity.
                        InstanceFor<LookupUnitDataProvider>(LookupUnitDataProvider.ApplicationDescription).Invalidate();
                        if (InstanceFor<LookupUnitDataProvider>(LookupUnitDataProvider.ApplicationDescription).GetEntity(e.AddedEntityId) != null)
                        {
                            // BeginEdit puts the description into edit mode before the new unit is
                            // set.
                            CurrentItems.CurrentItem.HarvestDescription.BeginEdit();
                            CurrentItems.CurrentItem.HarvestDescription.UnitId = e.AddedEntityId;
                        }
                    }
                }
    
            }
        }

        /// <summary>
        /// Evénement de message de confirmation de suppression de la liste
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void CurrentItemsProperty_DeleteRequestMessage(object sender, DeleteRequestMessageEventArgs<HarvestView> e)
        {
            // If any selected harvest is built-in (IsCustom == 0), the message for built-in
            // harvests is used; otherwise the custom one.
            if (e.DeleteItems.FirstOrDefault(item => item.Entity.HarvestDescription.IsCustom == 0) != null)
            {
                //Le cas d'une récolte de base
                e.Message = new HarvestDeleteManager(this).GetDeleteRequestMessage(true);
            }
            else
                e.Message = new HarvestDeleteManager(this).GetDeleteRequestMessage(false);
        }

        /// <summary>
        /// Evénement de création de nouveau de transaction cultural
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void HarvestViewInstance_SetDefaultValues(object sender, EntityInstancePropertySetDefaultValuesEventArgs<Common.Harvest.Harvest,HarvestView> e)
        {
            // If the default rules report violations, they are shown in the editor window.
            BusinessResult businessResult = new BusinessResult();
            new HarvestRule().InitializeDefaultValues(e.NewEntity, Guid.Empty, businessResult);
            //Contrôle si nous avons reçu des violations dans le résultat.
            if (businessResult.HasViolations())
            {
                //Sinon on envoi la liste des violations pour affichage dans la fenêtre d' éditeur
                ThrowBusinessResult(businessResult);
            }
        } 
           
        /// <summary>
        /// Evénement de changement d'unité , nous envoi l'unité sélectionnée pour une comparaison qui sera utilisée pour les règles liées au choix des unités
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void UnitIdProperty_Changing(object sender, UpdatablePropertyChangingEventArgs<Common.Harvest.HarvestDescription, HarvestDescriptionView, Guid> e)
        {
            //Avant que cela ne change on sauvegarde l'unité existante
            LookupUnit oldUnit = InstanceFor<LookupUnitDataProvider>(LookupUnitDataProvider.ApplicationDescription).GetEntity(e.CurrentValue);
            // Both the current and the proposed unit are looked up so their kinds can be compared.
            LookupUnit newUnit = InstanceFor<LookupUnitDataProvider>(LookupUnitDataProvider.ApplicationDescription).GetEntity(e.ProposedValue);

            // Only a change to another unit kind is recorded, and only the first one while
            // _oldUnitId is still empty. This keeps the unit that was loaded from the database.
            if (oldUnit != null && newUnit != null && oldUnit.UnitKinds != newUnit.UnitKinds && _oldUnitId==Guid.Empty)
                _oldUnitId = e.CurrentValue;

        }

        /// <summary>
        /// Clears the unit violations left from the previous save. Sets the UnitChanged flag when
        /// the new value differs from the recorded one.
        /// </summary>
        private void UnitIdProperty_Changed(object sender, UpdatablePropertyChangedEventArgs<Common.Harvest.HarvestDescription, HarvestDescriptionView, Guid> e)
        {

            // On clean les violations liées à l'unité pour ne pas avoir un message au chargement des données
            HarvestDescriptionView.HarvestDescriptionViewInstance.ClearViolations(e.EntityView);

            //Récolte : si l'unité a changé par rapport an base 37694 alors on met à jour les quantités ( l' unité est pris en compte dans une règle) 
            if (e.CurrentValue != _oldUnitId)
            {
                // UnitChanged lets a later EstimateYield save retry UpdateHarvestQuantity after a
                // UsingError.
                _harvestInfoLevels = _harvestInfoLevels | HarvestInfoLevels.UnitChanged;

            }
            else // l'utilisateur est revenu sur la même unité que dans la base
            {
                // XOR flips the UnitChanged bit, so the flag's state depends on what was set
                // before.
                _harvestInfoLevels  = _harvestInfoLevels  ^ HarvestInfoLevels.UnitChanged;
            }
        }

        /// <summary>
        /// Il faut récuperer l'unité de l'élément sélectionnée pour une comparaison interne 
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void BotanicalSpeciesIdProperty_Changing(object sender, UpdatablePropertyChangingEventArgs<Common.Harvest.HarvestDescription, HarvestDescriptionView, int?> e)
        {
            // Sauvegarde de l'id de l'ancienne espèce botanique if exists
            if (_oldBotanicalSpeciesId == 0)
                _oldBotanicalSpeciesId = e.CurrentValue.GetValueOrDefault();
        }

        /// <summary>
        /// Evénement de changement d'espèce botanique
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void BotanicalSpeciesIdProperty_Changed(object sender, UpdatablePropertyChangedEventArgs<Common.Harvest.HarvestDescription, HarvestDescriptionView, int?> e)
        {
            // On clean les violations liées à l'unité pour ne pas avoir un message au chargement des données
            HarvestDescriptionView.HarvestDescriptionViewInstance.ClearViolations(e.EntityView);

            //Nous utilisons le provider pour aller chercher l'espèce botanique par rapport à son Id.
            LookupBotanicalSpeciesDataProvider botanicalSpeciesProvider = InstanceFor<LookupBotanicalSpeciesDataProvider>(LookupBotanicalSpeciesDataProvider.ContextDescription);
           
            // A cleared species leaves nothing to sync.
            int? IdSpecies = e.CurrentValue;
            if (!IdSpecies.HasValue)
                return;
            LookupBotanicalSpecies lookupBotanicalSpecies = botanicalSpeciesProvider.GetEntity(IdSpecies.Value);

            // The default plant product must follow the new species before the image and unit are
            // synced.
            SetVegetalProductId(e, lookupBotanicalSpecies);

            // The harvest picture follows the chosen species.
            if (e.EntityView.ImageId != lookupBotanicalSpecies.ImageId)
            {
                //On met à jour l'image de l'entité récolte en fonction de l'espèce sélectionnée.
                e.EntityView.ImageId = lookupBotanicalSpecies.ImageId;
            }

            //On vérifie si l'espèce sélectionnée est différente de l'espèce d'origine de récolte pour savoir ce qu'il faut faire de la qté récoltée.
            if (e.CurrentValue != _oldBotanicalSpeciesId)
            {
                //Sélection de l'espèce botanique
                //On met à jour une information dans InputHarvestView pour prendre en compte ce changement lors de la mise à jour sur le serveur
                _harvestInfoLevels = _harvestInfoLevels | HarvestInfoLevels.BotanicalSpecies;

                // Cas d'une récolte envisagée 
                // On synchronise l'unité avec l'espèce s'il n'a pas de valeur
                if (e.EntityView.UnitId .IsNullOrEmpty())
                {
                    // When no unit is set, the unit is synced to the species: the yield unit of
                    // the first visible crop of that species in name order. If there is no such
                    // crop, the species' own unit is used.
                    LookupCropFilter filter = new LookupCropFilter();
                    filter.LoadingLevel = Common.LoadingLevel.CompleteWithChildren;
                    filter.DataKinds = Common.DataKinds.Visible;
                    filter.CropInfoLevels = LookupCropInfoLevels.General;

                    Lanlavik.Data.BusinessResult businessResult;
                    LookupCrop lookupCrop = InstanceFor<LookupCropDataProvider>(LookupCropDataProvider.Description)
                        .GetEntities(filter, out businessResult).Where(item => { return item.BotanicalSpeciesId == lookupBotanicalSpecies.Id; }).OrderBy(item => { return item.Name; }).FirstOrDefault();

                    // Errors from the crop lookup are shown on the harvest view.
                    e.EntityView.CheckBusinessResult(businessResult);

                    if (lookupCrop != null)
                    {
                        e.EntityView.UnitId = lookupCrop.YieldUnitId;
                    }
                    else
                    {
                        e.EntityView.UnitId = lookupBotanicalSpecies.UnitId;
                    }
                }
            }
            else // l'utilisateur est revenu sur la même espèce 
            {
                // XOR flips the BotanicalSpecies bit back when the user returns to the recorded
                // species.
                _harvestInfoLevels = _harvestInfoLevels^ HarvestInfoLevels.BotanicalSpecies;
            }
        }

        /// <summary>
        /// Set the vegetalProductId according to the botanicalSpecies defaultVegetalProductId, when it's different from the actual vegetalProductId
        /// </summary>
        /// <param name="e"></param>
        /// <param name="lookupBotanicalSpecies"></param>
        private void SetVegetalProductId(UpdatablePropertyChangedEventArgs<Common.Harvest.HarvestDescription, HarvestDescriptionView, Int32?> e, LookupBotanicalSpecies lookupBotanicalSpecies)
        {
            // Only with the Siex right. The Cuaderno plant product is reset to the new species'
            // default, even when that default is null.
            if (UIRightHelper.HasSiex())
            {
                // Assumes the description view's parent is a HarvestView.
                HarvestCuadernoInfoView harvestCuadernoInfo = ((HarvestView)e.EntityView.ParentView).CuadernoInfo;
                harvestCuadernoInfo.BeginEdit();
                harvestCuadernoInfo.VegetalProductId = lookupBotanicalSpecies.CuadernoInfo.DefaultVegetalProductId;
                if (harvestCuadernoInfo.VegetalProductId.HasValue)
                {
                    // Loads the plant products of this species so the chosen default can be shown.
                    // Errors are reported through CheckBusinessResult.
                    var result = InstanceFor<LookupVegetalProductDataProvider>(LookupVegetalProductDataProvider.Description).GetEntities(new LookupVegetalProductFilter { BotanicalSpeciesId = lookupBotanicalSpecies.Id });
                    CheckBusinessResult(result);
                }
            }
           
        }


        /// <summary>
        ///  on verifie qu'on a pas eu d'erreur de validation lies à l'espece botanique. Si c'est le cas, on vide le message d'erreur
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void HarvestKindProperty_Changed(object sender, UpdatablePropertyChangedEventArgs<Common.Harvest.HarvestDescription, HarvestDescriptionView, HarvestKinds> e)
        {
            // Clears the violations from a previous unit kind error that was attached to
            // HarvestKind.
            HarvestDescriptionView.HarvestDescriptionViewInstance.ClearViolations(e.EntityView);
            // Only the first earlier kind is kept, so the comparison at save is against the kind
            // that was loaded.
            if(_oldHarvestKinds == HarvestKinds.None)
                _oldHarvestKinds = e.OldValue;
        }

        /// <summary>
        /// Evénement de changement d'entité courante
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void CurrentItemsProperty_CurrentItemChange(object sender, CurrentItemChangeEventArgs<HarvestView> e)
        {
            //Réinitialiser les paramètres si on change d'entité ou si annulation
            _oldBotanicalSpeciesId = 0;
            // All "first earlier value" markers go back to their sentinels, so the next item
            // starts recording fresh.
            _oldUnitId=Guid.Empty;
            _harvestInfoLevels = HarvestInfoLevels.None;
            _oldHarvestKinds=HarvestKinds.None;
        }

        /// <summary>
        /// Méthode déclenchée lors d'un appui sur le bouton de sauvegarde
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Manager_SaveExecuted(object sender, Windows.Data.ExecutedEventArgs e)
        {
            // Deletions are handled first, and their result is kept in businessResult. The later
            // add or update merges its result into it.
            BusinessResult businessResult = new BusinessResult();
            //On supprime les récoltes
            if (DeletedEntities.Count > 0)
            {
                HarvestDeleteManager deleteManager = new HarvestDeleteManager(this);
                deleteManager.TryDeleteEntities(out businessResult);
            }
            //Si on a sélectionné une récolte dans la base
            if (CurrentItems.CurrentItem != null)
            {
                // Only the current item is saved here, which matches the module's item save mode.
                if (CurrentItems.CurrentItem.IsAdded)
                {
                    // La récolte est nouvelle, on l'envoie
                    ServiceProviderHelper<IInputHarvestService>.Instance.AddHarvest(CurrentItems.CurrentItem.Entity, out BusinessResult addBusinessResult);
                    businessResult.Merge(addBusinessResult);
                    // EntityRefBase means the unit kind does not match the species. The service's
                    // references are replaced by errors on UnitId and HarvestKind, which name the
                    // species and the unit kind it requires. The cast throws if the species id is
                    // null.
                    if (businessResult.HasViolations(BusinessErrorKindsPV.EntityRef.EntityRefBase))
                    {
                        businessResult.EntitiesRef.Clear();
                        var botanicalSpecies = InstanceFor<LookupBotanicalSpeciesDataProvider>(LookupBotanicalSpeciesDataProvider.ContextDescription).GetEntity((int)CurrentItems.CurrentItem.HarvestDescription.BotanicalSpeciesId);
                        var botanicalUnits = InstanceFor<LookupUnitDataProvider>(LookupUnitDataProvider.ApplicationDescription).GetEntity(botanicalSpecies.UnitId);
                        if (botanicalSpecies != null && botanicalUnits != null)
                        {
                            string[] parameters = { botanicalSpecies.Name, botanicalUnits.UnitKindName };
                            businessResult.EntitiesRef[CurrentItems.CurrentItem.Entity].PropertiesRef["HarvestDescription"].EntityChildRef[CurrentItems.CurrentItem.Entity.HarvestDescription].PropertiesRef["UnitId"].Violations.Add
                                (BusinessErrorKindsPV.EntityRef.EntityRefBase, BusinessViolationLevel.Error, "Core.Harvest.Message.HarvestUnitKindError",parameters);
                            businessResult.EntitiesRef[CurrentItems.CurrentItem.Entity].PropertiesRef["HarvestDescription"].EntityChildRef[CurrentItems.CurrentItem.Entity.HarvestDescription].PropertiesRef["HarvestKind"].Violations.Add
                                (BusinessErrorKindsPV.EntityRef.EntityRefBase, BusinessViolationLevel.Error, "Core.Harvest.Message.HarvestUnitKindError",parameters);
                        } 
                    }
                }
                else if (CurrentItems.CurrentItem.IsModified)
                {
                    // The flags have to be complete before UpdateHarvest reads them.
                    SetHarvestInfoLevels();
                    // La récolte existe déjà mais on l'a modifiée, on l'envoie
                    BusinessResult updateBusinessResult = ServiceProviderHelper<IInputHarvestService>.Instance.UpdateHarvest(CurrentItems.CurrentItem.Entity,  _harvestInfoLevels );
                    businessResult.Merge(updateBusinessResult);
                    // Si l'on a pas pu modifier l'espèce sur le serveur
                    if (businessResult.HasViolations(BusinessErrorKindsPV.EntityRef.UsingError))
                    {
                        businessResult.EntitiesRef.Clear();
                        if (_harvestInfoLevels.HasFlag(HarvestInfoLevels.BotanicalSpecies))
                        {
                            // _oldBotanicalSpeciesId was recorded by
                            // BotanicalSpeciesIdProperty_Changing before the first change.
                            string oldSpeciesName = InstanceFor<LookupBotanicalSpeciesDataProvider>(LookupBotanicalSpeciesDataProvider.ContextDescription).GetEntity(_oldBotanicalSpeciesId).Name;
                            var parameters = new[] { CurrentItems.CurrentItem.HarvestDescription.Name, oldSpeciesName };
                            businessResult.EntitiesRef[CurrentItems.CurrentItem.Entity].PropertiesRef["HarvestDescription"].EntityChildRef[CurrentItems.CurrentItem.Entity.HarvestDescription].PropertiesRef["BotanicalSpeciesId"].Violations.Add
                            (BusinessErrorKindsPV.EntityRef.UsingError, BusinessViolationLevel.Error, "Core.Harvest.Message.CanNotChangeBontanicalSpecies",parameters);
                        }
                        else if (_harvestInfoLevels.HasFlag(HarvestInfoLevels.UnitChanged) && CurrentItems.CurrentItem.HarvestDescription.HarvestKind == HarvestKinds.EstimateYield)
                        {
                            // Nouvelle unité -> on update "normalement" la quantité selon le new unit
                            businessResult.Clear(BusinessErrorKindsPV.EntityRef.UsingError);
                            ServiceProviderHelper<IInputHarvestService>.Instance.UpdateHarvestQuantity(CurrentItems.CurrentItem.UpdatingEntity, _harvestInfoLevels ,out BusinessResult quantityBusinessResult);
                            businessResult.Merge(quantityBusinessResult);
                        }
                    }
                    // Cas d'unité qui ne correspond pas à la plage liée à l'espece botanique
                    if (businessResult.HasViolations(BusinessErrorKindsPV.EntityRef.EntityRefBase))
                    {
                        businessResult.EntitiesRef.Clear();
                        var botanicalSpecies = InstanceFor<LookupBotanicalSpeciesDataProvider>(LookupBotanicalSpeciesDataProvider.ContextDescription).GetEntity((int)CurrentItems.CurrentItem.HarvestDescription.BotanicalSpeciesId);
                        var botanicalUnits = InstanceFor<LookupUnitDataProvider>(LookupUnitDataProvider.ApplicationDescription).GetEntity(botanicalSpecies.UnitId);
                        if (botanicalSpecies != null && botanicalUnits != null)
                        {
                            string[] parameters = { botanicalSpecies.Name, botanicalUnits.UnitKindName };
                            businessResult.EntitiesRef[CurrentItems.CurrentItem.Entity].PropertiesRef["HarvestDescription"].EntityChildRef[CurrentItems.CurrentItem.Entity.HarvestDescription].PropertiesRef["UnitId"].Violations.Add
                                (BusinessErrorKindsPV.EntityRef.EntityRefBase, BusinessViolationLevel.Error, "Core.Harvest.Message.HarvestUnitKindError",parameters);

                            if (_harvestInfoLevels.HasFlag(HarvestInfoLevels.BotanicalSpecies))
                            {
                                businessResult.EntitiesRef[CurrentItems.CurrentItem.Entity].PropertiesRef["HarvestDescription"].EntityChildRef[CurrentItems.CurrentItem.Entity.HarvestDescription].PropertiesRef["BotanicalSpeciesId"].Violations.Add
                                (BusinessErrorKindsPV.EntityRef.EntityRefBase, BusinessViolationLevel.Error, "Core.Harvest.Message.HarvestUnitKindError", parameters);
                            }
                            else
                            {
                                businessResult.EntitiesRef[CurrentItems.CurrentItem.Entity].PropertiesRef["HarvestDescription"].EntityChildRef[CurrentItems.CurrentItem.Entity.HarvestDescription].PropertiesRef["HarvestKind"].Violations.Add
                                (BusinessErrorKindsPV.EntityRef.EntityRefBase, BusinessViolationLevel.Error, "Core.Harvest.Message.HarvestUnitKindError", parameters);
                            }
                        }
                    }
                    //Le type de récolte a changé, il faut mettre à jour la quantité récoltée au besoin.
                    if (CurrentItems.CurrentItem.Entity.HarvestDescription.HarvestKind != _oldHarvestKinds)
                    {
                        businessResult.Merge(ServiceProviderHelper<IInputHarvestService>.Instance.ComputeRealizedYield(CurrentItems.CurrentItem.UpdatingEntity.Id));
                    }
                }
            }

            //Réinitialiser les paramètres si on change d'entité ou si annulation
            _harvestInfoLevels = HarvestInfoLevels.None;
            _oldHarvestKinds = HarvestKinds.None;
            if (businessResult.HasViolations())
            {
                ThrowBusinessResult(businessResult);
                // Marking the save as failed stops the economic figures from being refreshed
                // below.
                e.Success = false;
            }
            // Economic figures that depend on harvests are refreshed only after a save that
            // succeeded.
            if (e.Success)
                UpdateEconomicUIHelper.EconomicConceptNotify(EconomicConcept.Harvest, ((IObjectProviderOwner)this).Context);
        }

        /// <summary>
        /// A change to the description adds the SiexHarvest and UnitId flags. A change to the
        /// Cuaderno info, when present, adds HarvestCuadernoInfo.
        /// </summary>
        private void SetHarvestInfoLevels()
        {
            // Si la base Harvest a été modifié alors on ajoute SiexHarvest et UnitId
            if (CurrentItems.CurrentItem.HarvestDescription.IsModified)
            {
                _harvestInfoLevels = _harvestInfoLevels | HarvestInfoLevels.SiexHarvest;
                _harvestInfoLevels = _harvestInfoLevels | HarvestInfoLevels.UnitId;
            }
            if (CurrentItems.CurrentItem.CuadernoInfo != null && CurrentItems.CurrentItem.CuadernoInfo.IsModified)
            {
                _harvestInfoLevels = _harvestInfoLevels | HarvestInfoLevels.HarvestCuadernoInfo;
            }
        }
        #endregion

        /// <summary>
        /// Méthode de chargement des données
        /// </summary>
        /// <returns></returns>
        public bool LoadData()
        {
            // The filter is loaded only once. After that, reloads reuse the current HarvestFilter.
            if (!this._isFilterLoaded)
            {
                BusinessFilterModule.LoadFilter();
                this._isFilterLoaded = true;
            }            
            BusinessResult<Common.Harvest.HarvestCollection> businessResult = ServiceProviderHelper<IInputHarvestService>.Instance.LoadHarvests(HarvestFilter);
            //Contrôle si nous avons reçu des violations dans le résultat.
            if (!businessResult.HasViolations())
            {
                Common.Harvest.HarvestCollection harvests;
                // A null value loads an empty collection, which clears the list.
                if (businessResult.Value != null)
                {
                    harvests = businessResult.Value;
                    List<Guid> imageIds = new List<Guid>();
                    HashSet<short> vegetalProductIds = new HashSet<short>();
                    // Plant-product ids are collected only with the Siex right. The HashSet
                    // removes duplicate ids, while image ids may repeat.
                    bool getSiexInformation = UIRightHelper.HasSiex();
                    foreach (Common.Harvest.Harvest item in harvests)
                    {
                        imageIds.Add(item.HarvestDescription.ImageId);
                        if (getSiexInformation)
                        {
                            if (item.CuadernoInfo.VegetalProductId.HasValue)
                                vegetalProductIds.Add(item.CuadernoInfo.VegetalProductId.Value);
                        }
                    }
                    // Caches are filled before LoadFrom, so units, images and plant products are
                    // already cached when the rows are shown.
                    InitCaches(imageIds, vegetalProductIds);
                }
                else
                    harvests = new Common.Harvest.HarvestCollection();

                CurrentEntities.LoadFrom(harvests);
                return true;
            }
            else
            {
                ThrowBusinessResult(businessResult);
                return false;
            }
        }

        /// <summary>
        /// Méthode d'initialisation des caches des données liées
        /// </summary>
        private void InitCaches(List<Guid> imageIds, HashSet<short> vegetalProductIds)
        {
            #region InitCache Unit
            LookupUnitDataProvider unitDataProvider = InstanceFor<LookupUnitDataProvider>(LookupUnitDataProvider.ApplicationDescription);
            // Loads all visible units, of every kind and usage, into the provider's cache.
            var units = unitDataProvider.GetEntities(new LookupUnitFilter { UnitKinds=UnitKinds.None,UnitUsageKinds=UnitUsageKinds.None, UnitVisibility = UnitVisibilityKind.Visible,LoadingLevel = Common.LoadingLevel.CompleteWithChildren 
            }, out BusinessResult unitsResult);
            CheckBusinessResult(unitsResult);

            #endregion
            #region InitCache Image
            //Pour l'affichage de l'image de l'entité récolte.
            ImageDataProvider imageDataProvider = InstanceFor<ImageDataProvider>(ImageDataProvider.ContextDescription);
            imageDataProvider.LoadImages(imageIds, out BusinessResult loadImagesResult);
            CheckBusinessResult(loadImagesResult);
            #endregion
            #region InitCache VegetalProduct
            // The plant-product query is skipped when no harvest has a plant product.
            if (vegetalProductIds.Count > 0)
            {
                LookupVegetalProductDataProvider vegetalProductDataProvider = InstanceFor<LookupVegetalProductDataProvider>(LookupVegetalProductDataProvider.Description);
                vegetalProductDataProvider.GetEntities(new LookupVegetalProductFilter
                {
                    IdsToLoad = vegetalProductIds
                }, out BusinessResult vegetalProducts);
                CheckBusinessResult(vegetalProducts);
            }
            #endregion
        }

        /// <summary>
        /// Reports a filter as applied only when at least one botanical species is selected. Other
        /// filter settings are not taken into account.
        /// </summary>
        public override bool HasBusinessFilterApplied
        {
            get
            {
                return !(HarvestFilter.HarvestFilterSettings.BotanicalSpeciesIds == null || HarvestFilter.HarvestFilterSettings.BotanicalSpeciesIds.Count == 0);
            }
            set
            {
                base.HasBusinessFilterApplied = value;
            }
        }

    }
}
