using System.Collections.Generic;
using Lanlavik.Data;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.List.Claim;
using Lanlavik.PV.Common.Settings;
using Lanlavik.PV.Core.UIEntityForm;
using Lanlavik.ServiceModel;
using Lanlavik.Windows.Data;
using Lanlavik.Windows.Data.PropertyDescription;

namespace Lanlavik.PV.Core.List.Claim
{
    /// <summary>
    /// Module d'écran utilisé pour la saisie des hypothèses
    /// </summary>
    public class InputClaimModule : PVModule<Common.List.Claim.Claim, InputClaim.ClaimView>
    {
        /// <summary>
        /// Initialiser une nouvelle <see cref="InputClaimModule"/>
        /// </summary>
        public InputClaimModule()
            : base(UIListModuleOptions.ItemSaveMode, UIModuleBaseOptions.ValidationScopeStable)
        {
            // Defaults are applied whenever the view creates a new claim, before the user edits
            // it.
            InputClaim.ClaimView.ClaimViewInstance.SetDefaultValues += ClaimViewInstance_SetDefaultValues;
            // This handler replaces the standard save: deletions and the current row are sent to
            // the service here.
            Manager.SaveExecuted += Manager_SaveExecuted;
            // The confirmation text comes from the delete manager, so the prompt and the delete
            // share the same messages.
            CurrentItemsProperty.DeleteRequestMessage += CurrentItemsProperty_DeleteRequestMessage;
        }

        /// <summary>
        /// Met à jour les valeurs par défaut de l'hypothèse.
        /// </summary>
        /// <param name="sender">Sender</param>
        /// <param name="e">Paramètres de l'événements</param>
        private void ClaimViewInstance_SetDefaultValues(object sender, EntityInstancePropertySetDefaultValuesEventArgs<Common.List.Claim.Claim, InputClaim.ClaimView> e)
        {
            ClaimRule.InitializeDefaultValues(e.NewEntity);
        }

        /// <summary>
        /// Enregistrer les données SOIT en supprimant les éléments sélectionnés,
        /// SOIT directement en appelant le service
        /// </summary>
        /// <param name="sender">Le Manager parent</param>
        /// <param name="e">La description de l'événement de sauvegarde</param>
        private void Manager_SaveExecuted(object sender, ExecutedEventArgs e)
        {
            BusinessResult businessResult = new BusinessResult();
            // Suppression des hypothèses sélectionnées
            if (DeletedEntities.Count > 0)
            {
                // Deletion runs first and supplies the result that the add or update below is
                // merged into.
                new ClaimDeleteManager(this).TryDeleteEntities(out businessResult);
            }

            // Enregistrement de la saisie en cours
            if (CurrentItems.CurrentItem != null)
            {
                ClaimCollection selectedClaimCollection = new ClaimCollection();
                selectedClaimCollection.Add(CurrentItems.CurrentItem.Entity);
                // Only the current row is saved, and only when it was added or modified; a row
                // that is neither is never sent to the service.
                if (CurrentItems.CurrentItem.IsAdded)
                {
                    businessResult.Merge(ServiceProviderHelper<IInputClaimService>.Instance.AddClaims(selectedClaimCollection));
                }
                else if (CurrentItems.CurrentItem.IsModified)
                {
                    businessResult.Merge(ServiceProviderHelper<IInputClaimService>.Instance.UpdateClaims(selectedClaimCollection));
                }
            }

            // Sauvegarde des data et initialisation des flags en cas de succès
            if (businessResult.HasViolations())
            {
                // If deletion failed and no row is current, CurrentItem is null here.
                if (CurrentItems.CurrentItem != null)
                {
                    CurrentItems.CurrentItem.CheckBusinessResult(businessResult);
                }
                else
                {
                    CheckBusinessResult(businessResult);
                }
            }

            // Success is set only when neither the delete nor the save reported a violation, so
            // the flags are reset only then.
            e.Success = !businessResult.HasViolations();
        }

        /// <summary>
        /// Fait le rendu des messages de demande de suppression des lignes
        /// en fonction des contraintes par le module
        /// </summary>
        /// <param name="sender">CurrentItemContainer transmettant le message</param>
        /// <param name="e">message</param>
        private void CurrentItemsProperty_DeleteRequestMessage(object sender, DeleteRequestMessageEventArgs<InputClaim.ClaimView> e)
        {
            // The argument passed as false is read by the delete manager when it builds the
            // confirmation text.
            e.Message = new ClaimDeleteManager(this).GetDeleteRequestMessage(false);
        }

        /// <summary>
        /// Charger les donnés des Claims
        /// </summary>
        /// <param name="defaultFilterSettings">DefaultFilterSettings</param>
        public void LoadData(DefaultFilterSettings defaultFilterSettings)
        {
            // RespectThreshold is false, so the load is not limited by the threshold setting.
            ClaimFilter filter = new ClaimFilter()
            {
                DefaultFilterSettings = defaultFilterSettings,
                RespectThreshold = false
            };
            // Charger les données
            var claimCollectionResult = ServiceProviderHelper<IInputClaimService>.Instance.LoadClaims(filter, null);
            // The collection is loaded only when there are no violations, so on failure the
            // current rows stay as they are.
            CheckBusinessResult(claimCollectionResult);
            if (!claimCollectionResult.HasViolations())
            {
                CurrentEntities.LoadFrom<Common.List.Claim.Claim>(claimCollectionResult.Value);
            }
            
        }
    }
}
