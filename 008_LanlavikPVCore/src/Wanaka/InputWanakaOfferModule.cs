/*
 * Runs an editable list of Wanaka offers. The constructor wires handlers for saving, for whether
 * the append command can run, for delete messages, for default values, for validation and for
 * lookup setup. LoadData fills the list from the offer service and imports domain offers when none
 * come back. Name uniqueness, the append guard and the lookup's hidden ids all read the rows held
 * in CurrentItems. A save sends one kind of change to the service and, if it succeeds, raises a
 * data-changed notification.
 */
using System;
using System.Linq;
using Lanlavik.ComponentModel;
using Lanlavik.Data;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.Wanaka;
using Lanlavik.PV.Core.BusinessFilter;
using Lanlavik.PV.Core.List;
using Lanlavik.PV.Core.UIEntityForm;
using Lanlavik.PV.Core.Wanaka.InputWanakaOffer;
using Lanlavik.PV.Core.Wanaka.Lookups;
using Lanlavik.ServiceModel;
using Lanlavik.Windows.Data;
using Lanlavik.Windows.Data.PropertyDescription;
using Lanlavik.Windows.Input;
using Lanlavik.Windows.Lookups;

namespace Lanlavik.PV.Core.Wanaka
{
    /// <summary>
    /// Module UI de gestion des offres Wanaka.
    /// </summary>
    public class InputWanakaOfferModule : PVModule<WanakaOffer, WanakaOfferView>
    {
        #region Constructeur

        /// <summary>
        /// Constructeur du module de gestion des offres Wanaka.
        /// </summary>
        public InputWanakaOfferModule() :
            base(UIListModuleOptions.ItemSaveMode, UIModuleBaseOptions.ValidationScopeStable)
        {
            Manager.SaveExecuted += Manager_SaveExecuted;
            Manager.PreviewCommandCanExecute += Manager_PreviewCommandCanExecute;
            CurrentItemsProperty.DeleteRequestMessage += CurrentItemsProperty_DeleteRequestMessage;
            WanakaOfferView.WanakaOfferViewInstance.SetDefaultValues += WanakaOfferViewInstance_SetDefaultValues;
            WanakaOfferView.WanakaOfferViewInstance.Validating += WanakaOfferViewInstance_Validating;

            // Each time the national offer lookup initializes, InputWanakaOfferModule_Initialize
            // supplies the ids it should hide.
            LookupOfferModule.LookupEvents[WanakaOfferView.NationalOfferIdProperty].Initialize
                += InputWanakaOfferModule_Initialize;
        }

        private void WanakaOfferViewInstance_Validating(object sender, EntityInstancePropertyValidatingEventArgs<WanakaOffer, WanakaOfferView> e)
        {
            if (!string.IsNullOrEmpty(e.EntityView.Name))
            {
                // On regarde si les offres chargées en "CurrentItems" ont le même nom en ignorant les offres qui sont
                // placées en édition
                var offerNames = CurrentItems.Where(x => !x.IsEditing).Select(x => x.Name);

                // Contains uses ordinal, case-sensitive equality, so "Offre A" does not clash with
                // an existing "offre a".
                if (offerNames.Contains(e.EntityView.Name))
                {
                    // The duplicate name is reported on the Name property under the Required error
                    // kind, with the uniqueness message key.
                    e.BusinessResult.AddError(() => e.EntityView.Name,
                        BusinessErrorKindsPV.FieldRef.Required, "Core.Wanaka.InputWanakaOfferForm.WanakaOfferNameUnicity");
                }
            }
        }

        private void Manager_PreviewCommandCanExecute(object sender, PreviewCommandEventArgs e)
        {
            // Only a delegate command named "AppendCommand", compared without case, is examined;
            // every other command keeps its CanExecute value.
            if (e.Command is UIDelegateCommand uiCommand && string.Equals(uiCommand.CommandName, "AppendCommand", StringComparison.OrdinalIgnoreCase))
            {
                // Domain offers are fetched again from the provider every time the append
                // command's availability is previewed.
                var domainOffersResults = InstanceFor<LookupOfferDataProvider>(LookupOfferDataProvider.Description).GetEntities(new WanakaOfferLookupFilter() { LoadingDomainOffers = false, });
                CheckBusinessResult(domainOffersResults);

                var domainOffersId = domainOffersResults.Value.Select(x => x.Id);
                // Rows without a NationalOfferId are skipped. For example, domain ids {A, B} and
                // row ids {A, B} leave Except empty, so appending is disabled; row ids {A} leave
                // B, so it stays enabled.
                var offersId = CurrentItems.Where(x => x.NationalOfferId.HasValue).Select(x => x.NationalOfferId.Value);

                // Si toutes les offres domaines sont déjà chargées on empêche de cliquer sur le bouton ajouter
                if (!domainOffersId.Except(offersId).Any())
                {
                    e.CanExecute = false;
                }
            }
        }

        private void CurrentItemsProperty_DeleteRequestMessage(object sender, DeleteRequestMessageEventArgs<WanakaOfferView> e)
        {
            var deleteManager = new WanakaOfferDeleteManager(this);

            // The delete manager builds the confirmation text shown before rows are removed.
            e.Message = deleteManager.GetDeleteRequestMessage(false);
        }

        /// <summary>
        /// Initialisation du lookup.
        /// </summary>
        /// <param name="sender">Emetteur.</param>
        /// <param name="e">Evènement.</param>
        private void InputWanakaOfferModule_Initialize(object sender, InitializeLookupModuleEventArgs<WanakaOfferLookupFilter> e)
        {
            // The row being edited is excluded by Id so that its own national offer stays
            // selectable. For example, with rows X (A) and Y (B) and Y current, the hidden set is
            // {A}. Rows with no national offer add null to the set.
            e.Params.HiddenOfferIds = CurrentItems.Where(x => !GuidHelper.IsEqual(x.Id, CurrentItems.CurrentItem?.Id)).Select(x => x.NationalOfferId).ToHashSet();
        }

        private void WanakaOfferViewInstance_SetDefaultValues(object sender, EntityInstancePropertySetDefaultValuesEventArgs<WanakaOffer, WanakaOfferView> e)
        {
            // A new row gets its Guid at once so that the Id comparison in the lookup
            // initialization can tell it apart from the other rows.
            e.NewEntity.Id = Guid.NewGuid();
            e.NewEntity.IsVisible = true;
        }

        /// <summary>
        /// Evènement exécuté lors de la sauvegarde des données.
        /// </summary>
        /// <param name="sender">Emetteur.</param>
        /// <param name="e">Evènement.</param>
        private void Manager_SaveExecuted(object sender, ExecutedEventArgs e)
        {
            var businessResult = new BusinessResult();

            // Pending deletions take precedence. When any exist, an added or modified current item
            // is not sent in the same save.
            if (DeletedEntities != null && DeletedEntities.Any())
            {
                var deleteManager = new WanakaOfferDeleteManager(this);

                deleteManager.TryDeleteEntities(out var deleteBusinessResult);

                businessResult.Merge(deleteBusinessResult);
            }
            else if (CurrentItems != null && CurrentItems.CurrentItem != null && CurrentItems.CurrentItem.IsAdded)
            {
                // Only the current item is considered, and its UpdatingEntity is the copy sent to
                // the service.
                businessResult.Merge(ServiceProviderHelper<IInputWanakaOfferService>.Instance.AddOffer(CurrentItems.CurrentItem.UpdatingEntity));
            }
            else if (CurrentItems != null && CurrentItems.CurrentItem != null && CurrentItems.CurrentItem.IsModified)
            {
                businessResult.Merge(ServiceProviderHelper<IInputWanakaOfferService>.Instance.UpdateOffer(CurrentItems.CurrentItem.UpdatingEntity));
            }

            e.Success = CheckBusinessResult(businessResult);

            if (e.Success)
            {
                // Listeners registered on this notifier description are told about the change only
                // after a successful save.
                InstanceFor<UINotifier<WanakaOfferDataChangedNotifierEventArgs>>(ListDataChangedNotifierDescriptions.WanakaOfferNotifierChangedDescription).Notify(new WanakaOfferDataChangedNotifierEventArgs());
            }
        }

        #endregion
        #region Méthodes

        public bool LoadData()
        {
            Wait.ShowWaitStatus();

            // Only the business result of the domain offer query is checked; the returned entities
            // are not kept.
            CheckBusinessResult(InstanceFor<LookupOfferDataProvider>(LookupOfferDataProvider.Description).GetEntities(new WanakaOfferLookupFilter() { LoadingDomainOffers = false, }));

            // Only offers of the Pro data kind are requested.
            BusinessResult<System.Collections.Generic.List<WanakaOffer>> result = ServiceProviderHelper<IInputWanakaOfferService>.Instance
                .LoadOffers(new WanakaOfferFilter() { DataKinds = DataKinds.Pro });

            if (CheckBusinessResult(result))
            {
                // Par défaut les offres domaines ne sont pas importées. Si la liste est vide alors il faut importer les offres domaines.
                if (result.Value.Count == 0)
                {
                    // Domain offers are imported only when the Pro query succeeded and returned an
                    // empty list.
                    BusinessResult<System.Collections.Generic.List<WanakaOffer>> importDomainResult =
                        ServiceProviderHelper<IInputWanakaOfferService>.Instance
                            .InitializeDomainOffers();

                    // The import result only replaces the list when the import succeeds.
                    if (CheckBusinessResult(importDomainResult))
                    {
                        result = importDomainResult;
                    }
                }

                // If the import failed, result still holds the original empty list, so the grid is
                // loaded empty.
                CurrentEntities.LoadFrom(result.Value);
            }

            // True is returned whatever the checks gave, so the form's LoadData cannot tell a
            // failed load from a successful one.
            return true;
        }

        #endregion
    }
}
