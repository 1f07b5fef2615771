/*
 * Handles the farm list's farm-group commands: merging the groups of the selected farms, adding a
 * new farm into the current farm's group, opening InputFertiFormProxy with a filter built from the
 * list, and the field view consent action. A merge first passes CanExecute, which needs at least
 * two distinct groups among the selected farms. It then runs a chain of checks (one company, whole
 * groups selected, purchase farm count, sync basket), each showing its own message and stopping on
 * failure. Only after the dialog returns OK and the user confirms does MergeFarmGroupManager.Merge
 * run; the list is then notified, refreshed and the merged farms reselected. Confirmation for
 * adding a farm comes from subscribers of NeedAddFarmInFarmGroupConfirmation.
 */
using Lanlavik.Data;
using Lanlavik.PV.Common.Settings;
using Lanlavik.PV.Core.Third.MergeFarmGroup;
using Lanlavik.Windows;
using Lanlavik.Windows.Input;
using Lanlavik.Windows.Data.PropertyDescription;
using Lanlavik.Windows.Data.Internal;
using Lanlavik.Windows.Data;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Windows;
using Lanlavik.PV.Common;
using Lanlavik.ComponentModel;
using Lanlavik.PV.Core.Fertilizing;
using Lanlavik.PV.Core.Rules;

namespace Lanlavik.PV.Core.Third.Farm
{


    public partial class InputFarmModule : InputThirdModule<Common.Third.Farm.Farm, Core.Third.Farm.InputFarm.FarmView, FarmDeleteManager, Guid>, IFarmsInfo
    {
        #region MergeFarmGroupCommand

        /// <summary>
        /// Allows to merge the farm groups of the selected farms
        /// </summary>
        [DependOn("CurrentItems.CurrentPosition")]
        [DependOn("CurrentItems[AnyItems].IsSelected")]
        [DependOn("CurrentItems.IsEmpty")]
        public ViewCommand MergeFarmGroupCommand
        {
            get { return GetValue(MergeFarmGroupCommandProperty); }
        }

        /// <summary>
        /// Asks for confirmation, saves the current edits, then starts a new farm that belongs to
        /// the same group and company as the current one. Nothing happens unless a subscriber
        /// answers OK and the save succeeds.
        /// </summary>
        private static void AddFarmInFarmGroupCommandProperty_Execute(object sender, ViewCommandExecutedEventArgs<InputFarmModule> e)
        {
            string titleAddFarmInFarmGroup = "Core.Third.Farm.InputFarmForm.AddFarmInFarmGroupConfirmation";
            string[] options = { e.EntityView.CurrentItems.CurrentItem.Description.FarmGroupName };
            if (e.EntityView.OnNeedAddFarmInFarmGroupConfirmation(titleAddFarmInFarmGroup, options) == MessageBoxResult.OK)
            {
                // The new farm is only started when SaveExecutedDefault reports success, so a
                // failed save leaves the current item as it was.
                if (e.EntityView.Manager.SaveExecutedDefault(e.EntityView))
                {
                    if (e.EntityView.CurrentItems?.CurrentItem?.Description != null)
                    {
                        // The group fields are read into locals before Add, because the lines
                        // after Add read CurrentItem again and write into that item.
                        string tmp = e.EntityView.CurrentItems.CurrentItem.Description.FarmGroupName;
                        Guid tmpGuid = e.EntityView.CurrentItems.CurrentItem.Description.FarmGroupId;
                        Guid tmpGuidCompany = e.EntityView.CurrentItems.CurrentItem.Description.CompanyId;
                        string tmpClientNumber = e.EntityView.CurrentItems.CurrentItem.Description.FarmGroupCustomerId;
                        OrganismClientKinds tmpOrganismClientKinds = e.EntityView.CurrentItems.CurrentItem.Description.FarmGroupOrganismClientKind;
                        e.EntityView.CurrentItems.Add();
                        // BeginEdit is called before the group fields are assigned, and no EndEdit
                        // follows here, so the new farm stays in edit mode for the user to
                        // complete.
                        e.EntityView.CurrentItems.CurrentItem.Description.BeginEdit();
                        e.EntityView.CurrentItems.CurrentItem.Description.FarmGroupName = tmp;
                        e.EntityView.CurrentItems.CurrentItem.Description.FarmGroupId = tmpGuid;
                        e.EntityView.CurrentItems.CurrentItem.Description.CompanyId = tmpGuidCompany;
                        e.EntityView.CurrentItems.CurrentItem.Description.FarmGroupCustomerId = tmpClientNumber;
                        e.EntityView.CurrentItems.CurrentItem.Description.FarmGroupOrganismClientKind = tmpOrganismClientKinds;
                    }
                }
            }
        }

        /// <summary>
        /// Enabled only when the selection spans at least two groups. For example, three selected
        /// farms in groups A, A and B give two distinct ids and enable the command; farms all in
        /// group A do not.
        /// </summary>
        private static void MergeFarmGroupCommandProperty_CanExecute(object sender, ViewCommandCanExecuteEventArgs<InputFarmModule> e)
        {
            e.CanExecute = e.EntityView.CurrentItems.SelectedItems.Select(farm => farm.Description.FarmGroupId).Distinct().Count() >= 2;
        }

        private static void MergeFarmGroupCommandProperty_Execute(object sender, ViewCommandExecutedEventArgs<InputFarmModule> e)
        {
            // The checks run in this order and the first failure shows its message and ends the
            // command without opening the dialog.
            if (!CheckOneSociety(e.EntityView.CurrentItems))
            {
                return;
            }

            // The set holds each selected group once. It is used both for the whole-group check
            // and later as the list of groups to merge.
            var farmGroupIds = new HashSet<Guid>(e.EntityView.CurrentItems.SelectedItems.Select(farm => farm.Description.FarmGroupId));

            if (!CheckAllFarmsAreSelected(e.EntityView.CurrentItems, farmGroupIds))
            {
                return;
            }

            if (!CheckPurchaseFarmsNumber(e.EntityView.CurrentItems))
            {
                return;
            }

            if (!CheckFarmIsInSyncBacket(e.EntityView.CurrentItems.SelectedItems.Select(item => item.Entity).ToList()))
            {
                return;
            }

            var mergeFarmGroupParams = new MergeFarmGroupParams();
            mergeFarmGroupParams.FarmIds = new HashSet<Guid>(e.EntityView.CurrentItems.SelectedItems.Select(item => item.Id));
            mergeFarmGroupParams.FarmGroupIds = farmGroupIds;
            mergeFarmGroupParams.InputFarmModule = e.EntityView;
            // CheckOneSociety has already rejected selections spanning several companies, so First
            // yields the single shared company id.
            mergeFarmGroupParams.Company = e.EntityView.CurrentItems.SelectedItems.Select(farm => farm.Description.CompanyId).Distinct().First();

            if (MergeFarmGroupFormProxy.Instance.ShowDialog(mergeFarmGroupParams) == DialogResult.OK)
            {
                Common.Third.Farm.LookupFarmGroup farmGroup = null;
                // The destination group is looked up by _mergeFarmGroupDestinationId. If no entity
                // is found, needMerge stays false and the command returns without merging or any
                // message.
                farmGroup = e.EntityView.CurrentModule.InstanceFor<Farm.LookupFarmGroupDataProvider>().GetEntity(e.EntityView._mergeFarmGroupDestinationId);

                bool needMerge = false;
                if (farmGroup != null)
                {
                    // The confirmation text is filled with the number of groups involved and the
                    // destination group's name.
                    needMerge = DialogBoxService.Confirm(ApplicationResources.Instance.GetString("Core.Third.MergeFarmGroup.MergeFarmGroupForm.MergeConfirm"), farmGroupIds.Count, farmGroup.Name) == MessageBoxResult.OK;
                }

                if (!needMerge)
                {
                    return;
                }

                // The destination is removed from the source set. For example, groups {A, B, C}
                // with destination B merge {A, C} into B.
                var businessResult = MergeFarmGroupManager.Merge(new HashSet<Guid>(farmGroupIds.Where(item => item != e.EntityView._mergeFarmGroupDestinationId)), e.EntityView._mergeFarmGroupDestinationId);

                if (businessResult.IsSuccess)
                {
                    DialogBoxService.ShowMessage(ApplicationResources.Instance.GetString("Core.Third.Farm.InputFarmForm.MergeSuccess"), MessageBoxButton.OK);
                }
                else
                {
                    // On a partial result, the warning shows the message of the first NumberMerged
                    // violation together with the total number of selected groups.
                    DialogBoxService.Warning(ApplicationResources.Instance.GetString("Core.Third.Farm.InputFarmForm.PartialMerge"), MessageBoxButton.OK, businessResult.AllViolations(Lanlavik.Data.BusinessErrorKindsPV.Merge.NumberMerged).First().Message, farmGroupIds.Count);
                }
                e.EntityView.InstanceFor<UINotifier<DataChangedNotifierEventArgs>>(ThirdDataChangedNotifierDescriptions.FarmDataNotifierChangedDescription).Notify(new DataChangedNotifierEventArgs() { Action = StateContextInfoLevel.Input });

                // Any pending edit on the filter's current item is ended before RefreshData, so
                // the refresh runs with the filter as edited.
                if (e.EntityView.DefaultFilterModule.CurrentItem.IsEditing)
                {
                    e.EntityView.DefaultFilterModule.CurrentItem.EndEdit();
                }
                e.EntityView.RefreshData();

                // Refreshing replaces the list items, so selection is restored by matching each
                // item's Id against the farm ids captured before the dialog.
                foreach (var item in e.EntityView.CurrentItems)
                {
                    if (mergeFarmGroupParams.FarmIds.Contains(item.Id))
                    {
                        item.IsSelected = true;
                    }
                }
            }
        }

        /// <summary>
        /// Returns false and shows a message when the selected farms belong to more than one
        /// company. An empty selection yields zero distinct ids and passes.
        /// </summary>
        private static bool CheckOneSociety(ListView<Core.Third.Farm.InputFarm.FarmView> currentItems)
        {
            var isValid = true;
            if (currentItems.SelectedItems.Select(farm => farm.Description.CompanyId).Distinct().Count() > 1)
            {
                DialogBoxService.ShowMessage(ApplicationResources.Instance.GetString("Core.Third.MergeFarmGroup.MergeFarmGroupForm.NotSameSociety"), MessageBoxButton.OK);
                isValid = false;
            }
            return isValid;
        }

        /// <summary>
        /// Delegates the test to FarmRule.CheckFarmIsInSyncBacket. When it returns false, a message
        /// is shown and the merge stops.
        /// </summary>
        private static bool CheckFarmIsInSyncBacket(List<Common.Third.Farm.Farm> farms)
        {
            var isInBasket = FarmRule.CheckFarmIsInSyncBacket(farms);
            if (!isInBasket)
            {
                DialogBoxService.ShowMessage(ApplicationResources.Instance.GetString("Core.Third.MergeFarmGroup.MergeFarmGroupForm.FarmInSynchroBasket"), MessageBoxButton.OK);
            }
            return isInBasket;
        }

        /// <summary>
        /// For each selected group, compares how many of its farms are selected with how many
        /// appear in currentItems. For example, a group with three listed farms and two selected
        /// fails and stops at the first such group. Only farms loaded in the list are counted.
        /// </summary>
        private static bool CheckAllFarmsAreSelected(ListView<Core.Third.Farm.InputFarm.FarmView> currentItems, HashSet<Guid> farmGroupIds)
        {
            bool areAllFarmsSelected = true;

            foreach (var farmGroupId in farmGroupIds)
            {
                int numberFarmsgroupInListSelectd = 0;
                int numberFarmsGroupTotal = 0;

                numberFarmsgroupInListSelectd = currentItems.SelectedItems.Count(farm => farm.Description.FarmGroupId == farmGroupId);
                numberFarmsGroupTotal = currentItems.Count(farm => farm.Description.FarmGroupId == farmGroupId);

                if (!numberFarmsgroupInListSelectd.Equals(numberFarmsGroupTotal))
                {
                    DialogBoxService.ShowMessage(ApplicationResources.Instance.GetString("Core.Third.MergeFarmGroup.MergeFarmGroupForm.AllFarmNotSelected"), MessageBoxButton.OK);
                    areAllFarmsSelected = false; break;
                }
            }

            return areAllFarmsSelected;
        }

        private static bool CheckPurchaseFarmsNumber(ListView<Core.Third.Farm.InputFarm.FarmView> currentItems)
        {
            var isCorrectNumberPurchaseFarms = true;
            // Up to two distinct PurchaseFarmId values are accepted. For example, ids X and Y
            // pass, while X, Y and Z give three and are rejected.
            if (currentItems.SelectedItems.Select(farm => farm.Description.PurchaseFarmId).Distinct().Count() > 2)
            {
                DialogBoxService.ShowMessage(ApplicationResources.Instance.GetString("Core.Third.MergeFarmGroup.MergeFarmGroupForm.MergePurchaseUnicityError"), MessageBoxButton.OK);
                isCorrectNumberPurchaseFarms = false;
            }

            return isCorrectNumberPurchaseFarms;
        }

        #endregion // MergeFarmGroupCommand

        #region Select a Farm

        #region OpenFertiPlotFromFarmCommand
        public ViewCommand OpenFertiPlotFromFarmCommand
        {
            get { return GetValue(OpenFertiPlotFromFarmCommandProperty); }
        }
        private static void OpenFertiPlotFromFarmCommandProperty_CanExecute(object sender, ViewCommandCanExecuteEventArgs<InputFarmModule> e)
        {
            e.CanExecute = HasCurrentItem(e);
        }

        /// <summary>
        /// The form is shown only when the built filter holds at least one farm id; otherwise the
        /// command does nothing.
        /// </summary>
        private static void OpenFertiPlotFromFarmCommandProperty_Execute(object sender, ViewCommandExecutedEventArgs<InputFarmModule> e)
        {
            var defaultFilterSettings = InitializeFilter(e, true);

            if (defaultFilterSettings.FarmIds.Count > 0)
            {
                InputFertiFormProxy.Instance.Show(defaultFilterSettings);
            }
        }
        #endregion // OpenFertiPlotFromFarmCommand

        #region FieldViewConsentCommand
        public ViewCommand FieldViewConsentCommand
        {
            get { return GetValue(FieldViewConsentCommandProperty); }
        }

        /// <summary>
        /// Always enabled; the action is carried out by FieldViewConsent on the module.
        /// </summary>
        private static void FieldViewConsentCommandProperty_CanExecute(object sender, ViewCommandCanExecuteEventArgs<InputFarmModule> e)
        {
            e.CanExecute = true;
        }

        private static void FieldViewConsentCommandProperty_Execute(object sender, ViewCommandExecutedEventArgs<InputFarmModule> e)
        {
            e.EntityView.FieldViewConsent();
        }

        #endregion FieldViewConsentCommand

        #endregion

        #region NeedAddFarmInFarmGroupConfirmation

        public event EventHandler<DialogBoxEventArgs> NeedAddFarmInFarmGroupConfirmation;
        /// <summary>
        /// Raises NeedAddFarmInFarmGroupConfirmation and returns the Result set by the handlers.
        /// The delegate is copied to a local before the null test and the call.
        /// </summary>
        private MessageBoxResult OnNeedAddFarmInFarmGroupConfirmation(string resource, string[] parameters)
        {
            EventHandler<DialogBoxEventArgs> eventHandler = NeedAddFarmInFarmGroupConfirmation;
            if (eventHandler != null)
            {
                DialogBoxEventArgs e = new DialogBoxEventArgs() { Resource = resource, Parameters = parameters };
                eventHandler(this, e);
                return e.Result;
            }
            // With no subscriber the answer is Cancel, so
            // AddFarmInFarmGroupCommandProperty_Execute neither saves nor adds a farm.
            return MessageBoxResult.Cancel;
        }

        #endregion

        /// <summary>
        /// Used as CanExecute for opening InputFertiPlot. It is false on an empty list, with no
        /// current item, or while the current item is still being added.
        /// </summary>
        private static bool HasCurrentItem(ViewCommandCanExecuteEventArgs<InputFarmModule> e)
        {
            bool retVal = false;

            //On vérifie que la liste des items n'est pas vide, et que l'item courant existe (on est forcement en édition...)
            if (e.EntityView.CurrentItems.Count > 0 && e.EntityView.CurrentItem != null && !e.EntityView.CurrentItem.IsAdding)
            {
                retVal = true;
            }

            return retVal;
        }
    }
}
