using System;
using System.Collections.Generic;
using System.Linq;
using Lanlavik.Windows.Data;
using Lanlavik.Windows.Data.Internal;
using Lanlavik.PV.Core.UIEntityForm;
using Lanlavik.Data;
using Lanlavik.ComponentModel;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.Action;
using Lanlavik.PV.Core.UI;
using Lanlavik.PV.Core.Action.InputAction;
using Lanlavik.Windows.Data.PropertyDescription;
using Lanlavik.Rights;
using ListAction = System.Collections.Generic.List<Lanlavik.PV.Common.Action.Action>;
using Lanlavik.PV.Common.Supply;
using Lanlavik.PV.Common.BusinessFilter;

namespace Lanlavik.PV.Core.Action
{
  /// <summary>
  /// Activité dédiée à la gestion des modules d’action.
  /// Remarque : module PvActionX au moins
  /// </summary>
  public partial class InputActionModule : PVModule<Common.Action.Action, ActionView>, ICropProvider
  {
    /// <summary>
    /// Gets or sets the filter to use to restrain the perimeter to use for loading actions for any day in the list
    /// </summary>
    /// <value>The <see cref="ActionFilter"/> to use to restrain the perimeter to use for loading actions for any day in the list</value>
    public ActionFilter ActionFilter { get; set; }


    /// <summary>
    /// Permet le chargement de l'action
    /// </summary>
    /// <param name="actionView">La vue à remplir</param>
    /// <param name="actionInfoLevels">Les sous parties de l'actions à charger</param>
    /// <param name="supportIdsBeforeChange">Un éventuel ancien plot sélectionné pour la ligne de focus</param>
    /// <param name="businessResult">Pour le resultat de l'exécution du service</param>
    public void LoadActionDetail(ActionView actionView, ActionInfoLevels actionInfoLevels, List<Guid> supportIdsBeforeChange, BusinessResult businessResult)
    {
      // The requested levels are kept here because actionInfoLevels is recalculated just below;
      // this original value decides whether editing is ended and whether a missing-action error is
      // raised.
      var loadedActionInfoLevel = actionInfoLevels;

      // The levels to load may differ from those requested. If they come back as None, nothing is
      // loaded and no rights are refreshed.
      actionInfoLevels = CalculateActionInfoLevelForProdFact(actionView, actionInfoLevels);

      if (actionInfoLevels != ActionInfoLevels.None)
      {
        //On charge l'action
        ActionCollection actions = null;
        bool isActionDeleted = false;

        if ((actionInfoLevels & ActionInfoLevels.ActionPlot) == ActionInfoLevels.ActionPlot)
        {
          // A NotExistError already on the view means the action was deleted. The service is then
          // not called, actions stays null, and no sub-list of the view is replaced.
          isActionDeleted = actionView.Violations.Any(item => item.ErrorKind == BusinessErrorKindsPV.EntityRef.NotExistError);
        }

        if (!isActionDeleted)
        {
          // businessResult is overwritten by the service result, so violations passed in by the
          // caller are not kept past this call.
          actions = this.InstanceOf<IInputActionService>().LoadActions(new List<Guid>() { actionView.Id }, LoadingLevel.List, actionInfoLevels, GetActionFilterForLoadingOne(), out businessResult);
        }

        //Si on a bien récupéré l'action
        if (actions != null && !businessResult.HasViolations())
        {
          // Only a result of exactly one action fills the view. Two or more actions leave the view
          // untouched, and only an empty result resets the lists.
          if (actions.Count == 1)
          {
            Common.Action.Action ActionComplete = actions.First();

            //Completer les champs de l'action
            this.CompleteInitialAction(ActionComplete, actionInfoLevels);

            //Initialiser les lookups de l'action
            this.InitializeActionLookups(actions, businessResult);

            //On remplace les actionplot de l'action 
            if ((actionInfoLevels & ActionInfoLevels.ActionPlot) == ActionInfoLevels.ActionPlot)
            {
              if (ActionComplete.ActionPlots != null)
              {
                actionView.SetValueWithoutEdit(ActionView.ActionPlotsProperty, ActionComplete.ActionPlots);

                // This is read after the plots are set, so the edit ended below is only one
                // started by setting NeedCalculateDrenchVolume. It is ended only when the caller
                // asked for None levels.
                bool oldIsEditing = this.IsEditing;

                actionView.ActionDescription.NeedCalculateDrenchVolume = true;

                if (loadedActionInfoLevel == ActionInfoLevels.None && this.IsEditing && !oldIsEditing)
                {
                  this.EndEdit();
                }

                // Initialisation des prodfacts

                if (actionView != null && actionView.ActionPlots != null && !actionView.ActionPlots.DataTotal.IsInitialized)
                {
                  actionView.ActionPlots.DataTotal.AddSum(ActionPlotView.WorkedSurfaceProperty.Name);
                  actionView.ActionPlots.InitTotals();
                }
              }
            }//Fin action plot

            if ((actionInfoLevels & ActionInfoLevels.ActionEquipment) == ActionInfoLevels.ActionEquipment)
            {
              //On remplace les actionequipment dans le actionview crée, On met à jour la vue, on n'appelle pas From Entity car le crash si l'id est présent aug passage en modif
              if (ActionComplete.ActionEquipments != null)
              {
                //On applique les données des prodfacts équipements d'autres utilisateurs

                if (!UpdateProdFactsInMultiUsers(ActionInfoLevels.ActionEquipment, actionView, ActionComplete.ActionEquipments, supportIdsBeforeChange))
                {
                  // The list is replaced without starting an edit. Per the comments above,
                  // FromEntity is avoided here because of the crash on rows that have an id.
                  actionView.SetValueWithoutEdit(ActionView.ActionEquipmentsProperty, ActionComplete.ActionEquipments);
                }
                else if (actionView.ActionEquipments.Any())
                {
                  actionView.ActionEquipments.First().BeginEdit();
                  actionView.ActionEquipments.First().SimulateEditing = !actionView.ActionEquipments.First().SimulateEditing;
                }
              }
            }//Fin action equipment

            if ((actionInfoLevels & ActionInfoLevels.ActionThird) == ActionInfoLevels.ActionThird)
            {
              //On remplace les actionthird dans le actionview crée, On met à jour la vue, on n'appelle pas From Entity car le crash si l'id est présent aug passage en modif
              if (ActionComplete.ActionThirds != null)
              {
                //On applique les données des prodfacts intervenants d'autres utilisateurs
                if (!UpdateProdFactsInMultiUsers(ActionInfoLevels.ActionThird, actionView, ActionComplete.ActionThirds, supportIdsBeforeChange))
                {
                  actionView.SetValueWithoutEdit(ActionView.ActionThirdsProperty, ActionComplete.ActionThirds);
                  // Positionnement sur la première ligne
                  actionView.ActionThirds.MoveCurrentToFirst();
                }
                else if (actionView.ActionThirds.Any())
                {
                  actionView.ActionThirds.First().BeginEdit();
                  actionView.ActionThirds.First().SimulateEditing = !actionView.ActionThirds.First().SimulateEditing;
                }
              }
            }//Fin action third

            if ((actionInfoLevels & ActionInfoLevels.ActionSupply) == ActionInfoLevels.ActionSupply)
            {
              //On remplace les actionsupply dans le actionview crée, On met à jour la vue, on n'appelle pas From Entity car le crash si l'id est présent aug passage en modif
              if (ActionComplete.ActionSupplies != null)
              {
                //On applique les données des prodfacts fourniture d'autres utilisateurs
                if (!UpdateProdFactsInMultiUsers(ActionInfoLevels.ActionSupply, actionView, ActionComplete.ActionSupplies, supportIdsBeforeChange))
                {
                  actionView.SetValueWithoutEdit(ActionView.ActionSuppliesProperty, ActionComplete.ActionSupplies);

                  // Renseigne les doses d'origine des fournitures.
                  // Faut le faire maintenant que les fournitures sont chargées.
                  actionView.MemorizeIntakeDose();
                }
                else if (actionView.ActionSupplies.Any())
                {
                  actionView.ActionSupplies.First().BeginEdit();
                  actionView.ActionSupplies.First().SimulateEditing = !actionView.ActionSupplies.First().SimulateEditing;
                }

                // This runs on both the replace and the merge paths, so every support quantity
                // notifies its bindings after the load.
                foreach (var actionSupply in actionView.ActionSupplies)
                {
                  foreach (var actionSupportSupply in actionSupply.ActionSupportProdFacts)
                  {
                    ActionSupportSupplyView.QuantityProperty.RaiseProperty(actionSupportSupply);
                  }
                }
              }
            }//Fin ActionSupply

            if ((actionInfoLevels & ActionInfoLevels.ActionHarvest) == ActionInfoLevels.ActionHarvest)
            {
              //On remplace les actionharvest dans le actionview crée, On met à jour la vue, On n'appelle pas From Entity car le crash si l'id est présent aug passage en modif
              if (ActionComplete.ActionHarvests != null)
              {
                //On applique les données des prodfacts récolte d'autres utilisateurs
                if (!UpdateProdFactsInMultiUsers(ActionInfoLevels.ActionHarvest, actionView, ActionComplete.ActionHarvests, supportIdsBeforeChange))
                {
                  actionView.SetValueWithoutEdit(ActionView.ActionHarvestsProperty, ActionComplete.ActionHarvests);
                }
                else if (actionView.ActionHarvests.Any())
                {
                  actionView.ActionHarvests.First().BeginEdit();
                  actionView.ActionHarvests.First().SimulateEditing = !actionView.ActionHarvests.First().SimulateEditing;
                }
              }
            }//Fin Actionharvest

            //Mode Détail et documents
            if ((actionInfoLevels & ActionInfoLevels.ActionDocuments) > 0)
            {
              if (ActionComplete.ActionDocuments != null)
              {
                actionView.SetValueWithoutEdit(ActionView.ActionDocumentsProperty, ActionComplete.ActionDocuments);
              }
            }
          }
          //Sinon le résultat du service est vide
          else if (actions.IsEmpty())
          {
            // An empty service result leaves the view with empty equipment, contractor, supply and
            // harvest lists. Plots and documents are not reset.
            if ((actionInfoLevels & ActionInfoLevels.ActionEquipment) == ActionInfoLevels.ActionEquipment)
            {
              ActionView.ActionEquipmentsProperty.CreateViewFromEntity(actionView, new ActionEquipmentCollection());
            }
            if ((actionInfoLevels & ActionInfoLevels.ActionThird) == ActionInfoLevels.ActionThird)
            {
              ActionView.ActionThirdsProperty.CreateViewFromEntity(actionView, new ActionThirdCollection());
            }
            if ((actionInfoLevels & ActionInfoLevels.ActionSupply) == ActionInfoLevels.ActionSupply)
            {
              ActionView.ActionSuppliesProperty.CreateViewFromEntity(actionView, new ActionSupplyCollection());
            }
            if ((actionInfoLevels & ActionInfoLevels.ActionHarvest) == ActionInfoLevels.ActionHarvest)
            {
              ActionView.ActionHarvestsProperty.CreateViewFromEntity(actionView, new ActionHarvestCollection());
            }
          }
        }

        // A NotExistError is swallowed only when the caller requested None levels. Any other
        // violation is always thrown.
        if (loadedActionInfoLevel != ActionInfoLevels.None || !businessResult.HasViolations(BusinessErrorKindsPV.EntityRef.NotExistError))
        {
          this.ThrowBusinessResult(businessResult);
        }

        if (this.CurrentItems.CurrentItem != null)
        {
          // The detailed flags of the current item are recorded after the load, so they reflect
          // the freshly loaded prodfacts.
          this.CurrentItems.CurrentItem.SaveActionProdFactsIsDetailedValues();
        }

        // Charge les droits de gestion de la désactivation du mode d'enfouissement lors du chargement des fournitures.
        if ((actionInfoLevels & ActionInfoLevels.ActionSupply) == ActionInfoLevels.ActionSupply)
        {
          // The right is refreshed whenever supplies were requested, even if the load above failed
          // or returned no action.
          SupplyBurryingOverrideRightType = GetBurryingModeDelayRightType();
        }
      }
    }

    /// <summary>
    /// Copies the action filter for loading a single action.
    /// </summary>
    private ActionFilter GetActionFilterForLoadingOne()
    {
      ActionFilter actionFilter = null;

      if (this.ActionFilter != null)
      {
        // The filter is deep copied so that clearing its settings does not change the module's
        // ActionFilter. A null module filter is passed on as null.
        actionFilter = this.ActionFilter.DeepCopy();
        actionFilter.DefaultFilterSettings = null;
        actionFilter.ActionFilterSettings = null;
      }

      return actionFilter;
    }
  }

}
