/*
 * Drives the modal for editing an existing action. PrepareData records the support ids the action
 * is attached to, loads that one action into InputActionModule, and may switch the modal to the
 * diagnosis tab. After a successful save, PostTreatement compares the saved action's supports with
 * that record, sorts the ids into kept, deleted and added, and updates each affected entity view
 * to match. OriginalSupportIds is filled by PrepareData and read by PostTreatement, so PrepareData
 * must run first.
 */
using System;
using System.Collections.Generic;
using Lanlavik.PV.Common.Action;
using Lanlavik.PV.Common.Diagnosis;
using Lanlavik.PV.Core.Action.InputAction;
using Lanlavik.PV.Engine.Diagnosis;
using Lanlavik.PV.Core.Fertilizing;
using Lanlavik.PV.Core.Parcels.Plot;
using Lanlavik.PV.Core.UIEntityForm;
using Lanlavik.Windows.Data;
using System.Linq;

namespace Lanlavik.PV.Core.Action.ActionModalHelper
{
    public class UpdateActionModalHelper<TModule, TEntity, TEntityView> : ActionModalHelper<TModule, TEntity, TEntityView> 
        where TModule : PVModule<TEntity, TEntityView>
        where TEntity : class
        where TEntityView : EntityViewBase<TEntity>, IActionSupportInfo {

        protected override InputActionModule PrepareData(TModule tModule)
        {
            // Copied into a new list before any edit so that PostTreatement can compare the saved
            // supports with these original ones.
            OriginalSupportIds = new List<Guid>(tModule.CurrentItems.CurrentItem.Actions.CurrentItem.ActionPlots.Select(x => x.SupportId));

            // The collection holds only the action being edited, so LoadData loads just that
            // action.
            ActionCollection actionCol = new ActionCollection { tModule.CurrentItems.CurrentItem.Actions.CurrentItem.Entity };
            InputActionModule.IsFilterLoaded = true;

            ActionInfoLevels loadLevel = ActionInfoLevels.WithEventSlope | ActionInfoLevels.WithPlot; // Lot + Planche
            if (InputActionModule.HasCuadernoRight)
            {
                loadLevel |= ActionInfoLevels.WithBlock;  // Ajout de la charge de l'info du bloc pour les actions avec droit carnet
            }

            InputActionModule.LoadData(loadLevel, actionCol);

            // Diagnosis runs here only for a plot module whose current action is not advised; the
            // fertilizing branch below needs a Read right on its diagnosis column instead.
            if (tModule is InputPlotModule && !tModule.CurrentItems.CurrentItem.Actions.CurrentItem.IsAdvised)
            {
                InputPlotModule tInputPlotModule = tModule as InputPlotModule;
                ActionModalParameter.DiagnosisParameters = new DiagnosisParameters
                {
                    IsSpecificationDiagnosisActive = tInputPlotModule.IsSpecificationDiagnosisActive,
                    Origin = ModuleOrigin.EventOnPlot
                };
                // The module gets the same DiagnosisParameters instance that is stored on
                // ActionModalParameter.
                InputActionModule.DiagnosisParameters = ActionModalParameter.DiagnosisParameters;

                InputActionModule.CurrentTabControlIndex = (int)ActionTabItem.DiagnosisIssue;
                InputActionModule.CurrentDiagnosisContext = DiagnosisContext.Action;
                InputActionModule.RunDiagnosisWithDispatcher(tInputPlotModule.CurrentDiagnosisCategory);
                // The index is read back after diagnosis has run, so the modal opens on whichever
                // tab the module ends up showing.
                ActionModalParameter.ActionTabItem = (ActionTabItem)InputActionModule.CurrentTabControlIndex;

            }else if (tModule is InputFertiModule && (tModule as InputFertiModule).DisplayDiagnosisColumn == Rights.RightType.Read)
            {
                // Same steps as the plot branch, except that no DiagnosisParameters are set.
                InputActionModule.CurrentTabControlIndex = (int)ActionTabItem.DiagnosisIssue;
                InputActionModule.CurrentDiagnosisContext = DiagnosisContext.Action;
                InputActionModule.RunDiagnosisWithDispatcher((tModule as InputFertiModule).CurrentDiagnosisCategory);
                ActionModalParameter.ActionTabItem = (ActionTabItem)InputActionModule.CurrentTabControlIndex;
            }
            return InputActionModule;
     }

        protected override void PostTreatement(TModule tModule)
        {
            // Nothing is synchronised unless the save succeeded and the edited action has a
            // non-empty id.
            if (tModule.Manager.SaveExecutedDefault(this)
                && !GuidHelper.IsNullOrEmpty(InputActionModule.CurrentItems.CurrentItem?.Id))
            {
                List<Guid> supportIdsConcerned = new List<Guid>(InputActionModule.CurrentItems.CurrentItem.ActionPlots.Select(x => x.SupportId));
                // If the original ids are {A,B} and the saved ones are {B,C}, then kept is B,
                // deleted is A and added is C.
                KeptSupportIds.AddRange(OriginalSupportIds.Where(id => supportIdsConcerned.Contains(id)));
                DeletedSupportIds.AddRange(OriginalSupportIds.Where(id => !supportIdsConcerned.Contains(id)));
                AddedSupportIds.AddRange(supportIdsConcerned.Where(id => !OriginalSupportIds.Contains(id)));

                // Views with null EntityActions are skipped. Each remaining view is handled by the
                // first list that holds its SupportId, and a view whose support is in none of the
                // lists is left unchanged.
                foreach (TEntityView entityView in tModule.CurrentItems.Where(x => x.EntityActions != null))
                {
                    if (KeptSupportIds.Contains(entityView.SupportId))
                    {
                        UpdateSupportAction(entityView, InputActionModule.CurrentItems.CurrentItem.Entity);
                    }
                    else if (AddedSupportIds.Contains(entityView.SupportId))
                    {
                        AddSupportAction(entityView, InputActionModule.CurrentItems.CurrentItem.Entity);
                    }
                    else if (DeletedSupportIds.Contains(entityView.SupportId))
                    {
                        // Removal needs only the action id, not the whole entity.
                        DeleteSupportAction(entityView, InputActionModule.CurrentItems.CurrentItem.Entity.Id);
                    }
                }
               
            }
        }
    }
}
