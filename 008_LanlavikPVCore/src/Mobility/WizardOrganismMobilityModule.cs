/*
 * Drives the organism mobility wizard, whose only handled step is choosing which farm groups
 * (folders) go into the synchronization basket. A WizardManager created in the constructor asks
 * this module whether Next, Previous, Cancel and Finish are allowed, and reports when they run.
 * The OrganismMobilityVisualCommunication passed in asks the module to start, show a step or stop.
 * Next and Cancel are passed on to that visual communication, while Finish and stop requests stop
 * the manager. The view calls ApplyFilter and SwapFarmGroupBasket to narrow the folder list and to
 * fill or empty the basket that Finish depends on.
 */
using System;
using System.Linq;
using Lanlavik.PV.Common.Mobility;
using Lanlavik.PV.Common.Wizard;
using Lanlavik.PV.Core.Import;
using Lanlavik.PV.Core.Mobility.WizardOrganismMobility;
using Lanlavik.Windows.Data;

namespace Lanlavik.PV.Core.Mobility
{
    /// <summary>
    /// Module du wizard de mobilité organisme : choix des dossiers (groupes d'exploitations) à mettre dans le panier de synchronisation
    /// </summary>
    public class WizardOrganismMobilityModule : UIItemModule<WizardOrganismMobilityEntity, WizardOrganismMobilityEntityView>
    {
        #region Propriétés

        /// <summary>
        /// Identifiant de l'étape du choix des dossiers
        /// </summary>
        public static readonly WizardStepId FarmGroupsSelection = new WizardStepId(OrganismMobilityVisualCommunication.FarmGroupsSelectionStep);

        /// <summary>
        /// Gestionnaire du Wizard
        /// </summary>
        public WizardManager WizardManager { get; set; }

        /// <summary>
        /// VisualCommunication de la mobilité organisme
        /// </summary>
        public OrganismMobilityVisualCommunication OrganismMobilityVisualCommunication { get; private set; }

        /// <summary>
        /// Demande de démarrage du wizard
        /// </summary>
        public event EventHandler<EventArgs> NeedWizardStart;

        /// <summary>
        /// Fermeture des boites de dialogues de rapports
        /// </summary>
        public event EventHandler<EventArgs> ReportClosed;

        #endregion

        #region Constructeur

        /// <summary>
        /// Constructeur du module
        /// </summary>
        public WizardOrganismMobilityModule(OrganismMobilityVisualCommunication organismMobilityVisualCommunication)
        {
            OrganismMobilityVisualCommunication = organismMobilityVisualCommunication;

            // The manager is built here and its handlers are attached before anything can show the
            // wizard, so every button check already reaches this module.
            WizardManager = new WizardManager();
            WizardManager.CanNextExecute += WizardManager_CanNextExecute;
            WizardManager.CanCancelExecute += WizardManager_CanCancelExecute;
            WizardManager.CanPreviousExecute += WizardManager_CanPreviousExecute;
            WizardManager.CanFinishExecute += WizardManager_CanFinishExecute;
            WizardManager.NextExecuted += WizardManager_NextExecuted;
            WizardManager.CancelExecuted += WizardManager_CancelExecuted;
            WizardManager.FinishExecuted += WizardManager_FinishExecuted;

            // The visual communication decides when the wizard starts, which step shows and when
            // it stops; this module only reacts.
            OrganismMobilityVisualCommunication.NeedWizardStart += OrganismMobilityVisualCommunication_NeedWizardStart;
            OrganismMobilityVisualCommunication.NeedDisplayStep += OrganismMobilityVisualCommunication_NeedDisplayStep;
            OrganismMobilityVisualCommunication.NeedWizardStop += OrganismMobilityVisualCommunication_NeedWizardStop;

            // The module's entity comes from the visual communication rather than being created
            // here.
            this.CurrentEntity = OrganismMobilityVisualCommunication.WizardOrganismMobilityEntity;
        }

        #endregion

        #region Méthodes WizardManager

        private void WizardManager_CanNextExecute(object sender, WizardCanExecuteEventArgs e)
        {
            // Next and Previous are always disabled and Cancel is always enabled, whatever the
            // step.
            e.CanExecute = false;
        }

        private void WizardManager_CanCancelExecute(object sender, WizardCanExecuteEventArgs e)
        {
            e.CanExecute = true;
        }

        private void WizardManager_CanPreviousExecute(object sender, WizardCanExecuteEventArgs e)
        {
            e.CanExecute = false;
        }

        /// <summary>
        /// Le bouton Terminer est disponible sur l'étape du choix des dossiers, une fois un dossier dans le panier
        /// </summary>
        private void WizardManager_CanFinishExecute(object sender, WizardCanExecuteEventArgs e)
        {
            // Finish needs both the folder step shown and at least one id in the entity's basket
            // id set. With no current step or no entity it stays disabled.
            e.CanExecute = WizardManager.CurrentStep?.Id?.Id == OrganismMobilityVisualCommunication.FarmGroupsSelectionStep
                && this.CurrentEntity != null && this.CurrentEntity.SyncBasketFarmGroupIds.Count > 0;
        }

        private void WizardManager_NextExecuted(object sender, EventArgs e)
        {
            this.NextStep();
        }

        private void WizardManager_CancelExecuted(object sender, WizardFinishEventArgs e)
        {
            // Cancel is handed to the visual communication; the manager is not stopped here.
            OrganismMobilityVisualCommunication.Cancel();
        }

        private void WizardManager_FinishExecuted(object sender, WizardFinishEventArgs e)
        {
            this.WizardManager.Stop();
        }

        private void OrganismMobilityVisualCommunication_NeedWizardStart(object sender, EventArgs e)
        {
            // Relayed with this module as sender and empty event data.
            NeedWizardStart?.Invoke(this, EventArgs.Empty);
        }

        private void OrganismMobilityVisualCommunication_NeedDisplayStep(object sender, StepIdEventArgs e)
        {
            // Only the folder step id is mapped to a wizard step; any other id is ignored.
            if (e.StepId == OrganismMobilityVisualCommunication.FarmGroupsSelectionStep)
            {
                this.WizardManager.GotoStep(FarmGroupsSelection);
            }
        }

        private void OrganismMobilityVisualCommunication_NeedWizardStop(object sender, EventArgs e)
        {
            this.WizardManager.Stop();
        }

        /// <summary>
        /// Passage à l'étape suivante
        /// </summary>
        public void NextStep()
        {
            // Only forwards the request; which step comes next is decided by the visual
            // communication.
            OrganismMobilityVisualCommunication.NextStep();
        }

        #endregion

        #region Méthodes de la vue

        /// <summary>
        /// Filtre les dossiers proposés sur leur nom (le texte saisi, sans distinction de casse ; tous quand il est vide)
        /// </summary>
        public void ApplyFilter(string text)
        {
            if (this.CurrentItem == null)
                return;

            // A null filter shows every folder. Otherwise the match is a substring test that
            // ignores case, so "ferme" keeps "La Ferme Nord", and folders with a null name are
            // hidden.
            this.CurrentItem.AllFarmGroups.Filter = string.IsNullOrEmpty(text)
                ? null
                : new Predicate<FarmGroupBasketView>(item => item.Name != null && item.Name.IndexOf(text, StringComparison.CurrentCultureIgnoreCase) >= 0);
            // Refresh makes the list apply the new filter at once.
            this.CurrentItem.AllFarmGroups.Refresh();
        }

        /// <summary>
        /// Met le dossier dans le panier de synchronisation, ou l'en retire
        /// </summary>
        public void SwapFarmGroupBasket(BasketAction basketAction, FarmGroupBasketView farmGroupBasket)
        {
            // Does nothing without a current item or a folder.
            if (this.CurrentItem == null || farmGroupBasket == null)
                return;

            // The basket list and the id set are updated together, and a folder already in the id
            // set is not added twice. A MoveToBasket for such a folder matches neither branch and
            // does nothing.
            if (basketAction == BasketAction.MoveToBasket && !this.CurrentItem.SyncBasketFarmGroupIds.Contains(farmGroupBasket.Id))
            {
                this.CurrentItem.SyncBasketFarmGroups.AddEntity(farmGroupBasket.Entity);
                this.CurrentItem.SyncBasketFarmGroupIds.Add(farmGroupBasket.Id);
            }
            else if (basketAction == BasketAction.RemoveFromBasket)
            {
                // Looked up by id rather than by reference, and only the first entry with that id
                // is removed.
                FarmGroupBasketView inBasket = this.CurrentItem.SyncBasketFarmGroups.FirstOrDefault(item => item.Id == farmGroupBasket.Id);
                if (inBasket != null)
                {
                    this.CurrentItem.SyncBasketFarmGroups.Remove(inBasket);
                }
                // The id leaves the set even when no basket entry was found, so the set never
                // keeps an id the list lacks.
                this.CurrentItem.SyncBasketFarmGroupIds.Remove(farmGroupBasket.Id);
            }
        }

        #endregion
    }
}
