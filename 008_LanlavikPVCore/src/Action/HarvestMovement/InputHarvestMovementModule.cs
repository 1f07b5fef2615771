/*
 * Lets the user edit the harvest movements (lots) of the current action harvest in a modal list,
 * either for one support or merged across all supports. For one support, OpenCurrentSupport loads
 * that support's movements, and on OK UpdateMovements writes the edited rows back into the
 * support's list. For the merged view, OpenGrouping calls GroupMovements, which merges movements
 * with the same third, code and characteristic values into one row and records the merged
 * originals in _originalMovements. On OK, UngroupMovements rebuilds every support's movement list
 * from those rows. Saving is checked against TotalQuantity, and the delete command is restricted
 * by the handlers wired in the constructor.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.Linq;
using System.Threading;
using System.Windows;

using Lanlavik.ComponentModel;
using Lanlavik.Data;
using Lanlavik.Windows;
using Lanlavik.Windows.Data;
using Lanlavik.Windows.Data.Internal;
using Lanlavik.Windows.Data.PropertyDescription;
using Lanlavik.Windows.Lookups;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.Action;
using Lanlavik.PV.Common.Characteristic;
using Lanlavik.PV.Common.Harvest;
using Lanlavik.PV.Common.Lookup;
using Lanlavik.PV.Common.List.Unit;
using Lanlavik.PV.Common.Third;
using Lanlavik.PV.Common.Third.ExternalThird;
using Lanlavik.PV.Common.Third.Farm;
using Lanlavik.PV.Core.Action.HarvestMovement.InputHarvestMovement;
using Lanlavik.PV.Core.Action.InputAction;
using Lanlavik.PV.Core.Characteristic;
using Lanlavik.PV.Core.Harvest;
using Lanlavik.PV.Core.List.Unit;
using Lanlavik.PV.Core.Third;
using Lanlavik.PV.Core.Third.ExternalThird;
using Lanlavik.PV.Core.Third.Farm;

namespace Lanlavik.PV.Core.Action.HarvestMovement
{
    public class InputHarvestMovementModule : UIListModule<Common.Action.HarvestMovement, HarvestMovementView>
    {
        #region attributs

        internal static ObjectDescription<InputHarvestMovementModule> Description = new ObjectDescription<InputHarvestMovementModule>(ObjectScope.Children);

        /// <summary>
        /// Set to false by OpenCurrentSupport and to true by OpenGrouping. It decides whether
        /// deletes are checked for support coverage and whether new rows get a support id.
        /// </summary>
        private bool _isGrouping;
        /// <summary>
        /// Maps each grouped row's id to clones of the per-support movements merged into it. Only
        /// GroupMovements builds it, so a row the user adds in the grouped dialog has no entry
        /// here.
        /// </summary>
        private Dictionary<Guid, List<Common.Action.HarvestMovement>> _originalMovements;

        /// <summary>
        /// Two keys are equal when their code and third match, they have the same number of
        /// characteristic entries, and at each position both values are null or the ids and values
        /// are equal. The comparison by position relies on IdxGroupMovement sorting its entries by
        /// characteristic id.
        /// </summary>
        private class IdxGroupMovementComparer : IEqualityComparer<IdxGroupMovement>
        {
            public bool Equals(IdxGroupMovement x, IdxGroupMovement y)
            {
                if (x.Code != y.Code)
                    return false;

                if (x.ThirdId != y.ThirdId)
                    return false;

                if (x.IdxCharacteristicValues.Count != y.IdxCharacteristicValues.Count)
                    return false;

                for (int i = 0; i < x.IdxCharacteristicValues.Count; i++)
                {
                    // A position where both values are null matches without its characteristic ids
                    // being compared.
                    if (x.IdxCharacteristicValues[i].Value != null || y.IdxCharacteristicValues[i].Value != null)
                    {
                        if (x.IdxCharacteristicValues[i].Value == null && y.IdxCharacteristicValues[i].Value != null)
                            return false;

                        if (x.IdxCharacteristicValues[i].Value != null && y.IdxCharacteristicValues[i].Value == null)
                            return false;

                        if (x.IdxCharacteristicValues[i].CharacteristicId != y.IdxCharacteristicValues[i].CharacteristicId)
                            return false;

                        if (!x.IdxCharacteristicValues[i].Value.Equals(y.IdxCharacteristicValues[i].Value))
                            return false;
                    }
                }

                return true;
            }

            /// <summary>
            /// Combines the third, the code and each non-null characteristic value with the
            /// multiplier 0x1D. Characteristic ids and null values are left out, which keeps keys
            /// that Equals accepts on the same hash. For example, a key with an empty third, code
            /// "A" and no values hashes to "A".GetHashCode().
            /// </summary>
            public int GetHashCode(IdxGroupMovement obj)
            {
                int hcode = 0;

                if (!GuidHelper.IsNullOrEmpty(obj.ThirdId))
                    hcode = 0x1D * hcode + obj.ThirdId.GetHashCode();

                if (!String.IsNullOrEmpty(obj.Code))
                    hcode = 0x1D * hcode + obj.Code.GetHashCode();

                for (int i = 0; i < obj.IdxCharacteristicValues.Count; i++)
                {
                    if (obj.IdxCharacteristicValues[i].Value != null)
                        hcode = 0x1D * hcode + obj.IdxCharacteristicValues[i].Value.GetHashCode();
                }

                return hcode;
            }
        }

        /// <summary>
        /// Snapshot of the fields a movement is grouped by. A missing ThirdId becomes Guid.Empty,
        /// so movements with no third group with movements whose third is the empty guid.
        /// </summary>
        private class IdxGroupMovement
        {
            public Guid ThirdId { get; private set; }
            public string Code { get; private set; }
            public List<IdxCharacteristicValue> IdxCharacteristicValues { get; private set; }

            public IdxGroupMovement(Common.Action.HarvestMovement mvt)
            {
                ThirdId = mvt.ThirdId.GetValueOrDefault();
                Code = mvt.Code;

                IdxCharacteristicValues = new List<IdxCharacteristicValue>();

                // A null characteristic list gives an empty key list.
                if (mvt.CharacteristicValues != null)
                {
                    // Sorting by characteristic id lines up entries of two keys by position for
                    // the comparer.
                    IdxCharacteristicValues.AddRange(mvt.CharacteristicValues.Select(i => new IdxCharacteristicValue(i.CharacteristicId, i.Value)).OrderBy(i => i.CharacteristicId));
                }
            }
        }

        private class IdxCharacteristicValue
        {
            public Guid CharacteristicId { get; private set; }
            public object Value { get; private set; }

            public IdxCharacteristicValue(Guid characteristicId, object value)
            {
                CharacteristicId = characteristicId;
                // A value whose text is empty is stored as null, so a blank value and a missing
                // one group together.
                if (value != null && value.ToString() == string.Empty)
                    Value = null;
                else
                    Value = value;
            }
        }

        #endregion attributs

        #region Properties

        public InputActionModule ActionModule { get; set; }
        /// <summary>
        /// Each of these three properties reads the current item of the level above. They need
        /// ActionModule to be set and an action, harvest and support to be current.
        /// </summary>
        public ActionView CurrentActionView { get { return ActionModule.CurrentItems.CurrentItem; } }
        public ActionHarvestView CurrentActionHarvest { get { return CurrentActionView.ActionHarvests.CurrentItem; } }
        public ActionSupportHarvestView CurrentActionSupportHarvest { get { return CurrentActionHarvest.ActionSupportProdFacts.CurrentItem; } }


        /// <summary>
        /// Set by OpenCurrentSupport to the support quantity and by OpenGrouping to the harvest
        /// total. CheckTotalQuantity compares the rows against it.
        /// </summary>
        public decimal TotalQuantity { get; set; }
        /// <summary>
        /// This recalculates whenever any lot's quantity changes. A lot without a converted
        /// quantity counts as zero.
        /// </summary>
        [DependOn("CurrentItems[AnyItems].Quantity")]
        public decimal RemainsToBeAffected
        { get { return TotalQuantity - CurrentItems.Sum(movement => movement.QuantityConvert.GetValueOrDefault()); } }

        #endregion Properties

        #region Constructeurs

        public InputHarvestMovementModule()
        {
            //evite les dépendance circulaires en rendant l'appel asynchrone
            LookupExternalThirdModule.LookupEvents[HarvestMovementView.ThirdIdProperty].Initialize += InputHarvestMovementModule_Initialize;
            // The posted call runs AddNotifier on the synchronization context after the
            // constructor has returned.
            System.ComponentModel.AsyncOperationManager.SynchronizationContext.Post(_ => AddNotifier(), null);
            // Every new HarvestMovementView gets its defaults from this module's current action
            // and harvest.
            HarvestMovementView.HarvestMovementViewInstance.SetDefaultValues += HarvestMovementViewInstance_SetDefaultValues;

            Manager.PreviewCommandCanExecute += Manager_PreviewCommandCanExecute;
            Manager.PreviewCommandExecuted += Manager_PreviewCommandExecuted;
            Manager.SaveExecuted += Manager_SaveExecuted;
            CurrentItemsProperty.DeleteRequestMessage += CurrentItemsProperty_DeleteRequestMessage;
        }

        /// <summary>
        /// In grouped mode, vetoes a delete when removing the first selected row would leave some
        /// support of the harvest with no movement. Only the first selected item is checked.
        /// </summary>
        private void Manager_PreviewCommandExecuted(object sender, PreviewCommandEventArgs e)
        {
            if (_isGrouping && e.Command.Equals(UIModuleManager.DeleteCommand))
            {
                if (!IsMovementRemoveable(CurrentItems.SelectedItems.FirstOrDefault()))
                {
                    DialogBox.Warning(ApplicationResources.Instance.GetString("Core.Action.HarvestMovement.InputHarvestMovementControl.MovementNotBeCancelled"));
                    e.CanExecute = false;
                }
            }
        }

        /// <summary>
        /// Collects the supports that are still covered by the other rows. A row without recorded
        /// originals counts for every support, and a row with originals counts only for the
        /// supports of those originals. For example, with supports S1 and S2 and one remaining row
        /// whose originals are all on S1, the set holds 1 id against 2 supports, so the result is
        /// false. A null row is always removable.
        /// </summary>
        private bool IsMovementRemoveable(HarvestMovementView deletedMovement)
        {
            if (deletedMovement == null)
                return true;

            HashSet<Guid> idSupport = new HashSet<Guid>();
            foreach (HarvestMovementView movement in CurrentItems)
            {
                if (deletedMovement != movement)
                {
                    List<Common.Action.HarvestMovement> movements;
                    // The lookup leaves movements null when the row has no entry, that is, when
                    // the row was added in the dialog.
                    _originalMovements.TryGetValue(movement.Id, out movements);

                    foreach (ActionSupportHarvestView supportHarvest in CurrentActionHarvest.ActionSupportProdFacts)
                    {
                        Common.Action.HarvestMovement original = movements == null ? null : movements.FirstOrDefault(mov => mov.SupportId == supportHarvest.SupportId);
                        if (movements == null || original != null)
                            idSupport.Add(supportHarvest.SupportId);
                    }
                }

            }

            // The set only receives support ids from this same list, so equal counts mean every
            // support is covered.
            return idSupport.Count == CurrentActionHarvest.ActionSupportProdFacts.Count;
        }

        /// <summary>
        /// When any row to delete is invoiced, the delete confirmation text is replaced by the
        /// invoiced warning.
        /// </summary>
        private void CurrentItemsProperty_DeleteRequestMessage(object sender, DeleteRequestMessageEventArgs<HarvestMovementView> e)
        {
            if (e.DeleteItems.FirstOrDefault(item => item.Entity.IsInvoiced) != null)
                e.Message = ApplicationResources.Instance.GetString("Core.Action.HarvestMovement.InputHarvestMovementControl.HarvestMovementIsInvoiced");
        }

        private void AddNotifier()
        {
            InstanceFor<UINotifier<ExternalThirdFooterNotifierEventArgs>>(ThirdFooterNotifierDescriptions.ExternalThirdFooterNotifierDescription).Notified += InputHarvestMovementModule_Notified;
        }


        /// <summary>
        /// Restricts the third lookup of a movement to partners of the current action's farm group,
        /// and to that group's company when the farm group is found.
        /// </summary>
        private void InputHarvestMovementModule_Initialize(object sender, InitializeLookupModuleEventArgs<LookupExternalThirdFilter> e)
        {
            e.Params.LoadingLevel = LoadingLevel.Loading;
            e.Params.ThirdKinds = ThirdKinds.Partner;
            Guid farmGroupId = CurrentActionView.ActionDescription.FarmGroupId;
            e.Params.FarmGroupId = farmGroupId;
            LookupFarmGroup farmGroup = InstanceFor<LookupFarmGroupDataProvider>(LookupFarmGroupDataProvider.Description).GetEntity(farmGroupId);
            if (farmGroup != null)
                e.Params.CompanyId = farmGroup.CompanyId;
        }

        #endregion Constructeurs

        #region Methodes


        /// <summary>
        /// Binds the current support's editable entities and shows the modal editor. _isGrouping is
        /// cleared first so that rows added in the dialog get this support's id.
        /// </summary>
        public void OpenCurrentSupport()
        {
            _isGrouping = false;
            Load(CurrentActionSupportHarvest.HarvestMovements.Select(item => item.UpdatingEntity).ToList());
            InputHarvestMovementControl control = new InputHarvestMovementControl(this);
            // The label shows the support quantity rounded to 4 decimals in the current culture,
            // followed by the action's unit symbol.
            control.xTotalQuantity.Text = ApplicationResources.Instance.GetString("Core.Action.HarvestMovement.InputHarvestMovementControl.QuantityLabel", (Lanlavik.Math.Round(Lanlavik.Math.RoundKind.Normal, CurrentActionSupportHarvest.Quantity, 4)).ToString(CultureInfo.CurrentCulture), CurrentActionView.TotalActionHarvestsUnitSymbol);

            //calcul du reste à affecter
            TotalQuantity = CurrentActionSupportHarvest.Quantity;

            string title = ApplicationResources.Instance.GetString("Core.Action.HarvestMovement.InputHarvestMovementControl.FormTitleWithPlot", CurrentActionSupportHarvest.SupportName);

            using (UIModalForm modalForm = new UIModalForm(this, control, title))
            {
                // On cancel the support's movement list is left as it was.
                if (modalForm.ShowDialog(false) == DialogResult.Ok)
                    UpdateMovements(CurrentActionSupportHarvest.HarvestMovements);
            }
        }

        /// <summary>
        /// Loads the merged rows, which also rebuilds _originalMovements, and shows the same editor
        /// against the harvest's total quantity. The support lists are only changed by
        /// UngroupMovements, after OK.
        /// </summary>
        public void OpenGrouping()
        {
            _isGrouping = true;
            Load(GroupMovements());

            InputHarvestMovementControl control = new InputHarvestMovementControl(this);

            control.xTotalQuantity.Text = ApplicationResources.Instance.GetString("Core.Action.HarvestMovement.InputHarvestMovementControl.QuantityLabel",
                                                                Lanlavik.Math.Round(Lanlavik.Math.RoundKind.Normal, CurrentActionHarvest.TotalActionQuantity, 4).ToString(CultureInfo.CurrentCulture),
                                                                CurrentActionView.TotalActionHarvestsUnitSymbol);

            //calcul du reste à affecter
            TotalQuantity = CurrentActionHarvest.TotalActionQuantity;

            string title = ApplicationResources.Instance.GetString("Core.Action.HarvestMovement.InputHarvestMovementControl.FormTitle");

            using (UIModalForm modalForm = new UIModalForm(this, control, title))
            {
                if (modalForm.ShowDialog(false) == DialogResult.Ok)
                    UngroupMovements();
            }
        }

        /// <summary>
        /// Handles the footer notifier for the third lookup. ThirdKind allows the action.
        /// LockedThirdKind presets and locks the action's farm group and the client kind.
        /// AddedThirdKind loads the newly created third and assigns it to the current row.
        /// </summary>
        private void InputHarvestMovementModule_Notified(object sender, ExternalThirdFooterNotifierEventArgs e)
        {
            if (e == null)
                return;

            switch (e.NotifierLevel)
            {
                case FooterNotifierLevel.ThirdKind:
                    e.CanExecute = true;
                    break;

                case FooterNotifierLevel.LockedThirdKind:
                    e.FarmGroupId = ActionModule.CurrentItems.CurrentItem.ActionDescription.FarmGroupId;
                    e.LockFarmGroup = true;
                    e.ThirdKind.IsClient = true;
                    e.LockClientKind = true;
                    break;

                case FooterNotifierLevel.AddedThirdKind:
                    // Loads only the added id, as a partner and client.
                    LookupThirdFilter lookup = new LookupThirdFilter() { IdsToLoad = new HashSet<Guid>() { e.AddedEntityId }, LoadingLevel = LoadingLevel.Loading, ThirdKinds = ThirdKinds.Partner, ThirdCategories = ThirdCategories.Client };
                    BusinessResult result;
                    InstanceFor<LookupThirdDataProvider>(LookupThirdDataProvider.Description).GetEntities(lookup, out result);
                    CheckBusinessResult(result);

                    // The new third goes on the current row only when the lookup reported no
                    // violations, and BeginEdit opens the row before ThirdId is set.
                    if (!result.HasViolations())
                    {
                        //Select the third
                        CurrentItems.CurrentItem.BeginEdit();
                        CurrentItems.CurrentItem.ThirdId = e.AddedEntityId;
                    }
                    break;
            }
        }

        private void Manager_SaveExecuted(object sender, Lanlavik.Windows.Data.ExecutedEventArgs e)
        {
            CheckTotalQuantity(e);
        }

        /// <summary>
        /// Sums the converted quantities of all rows, skipping rows that have none, and compares
        /// the sum with TotalQuantity after rounding both to 4 decimals. When they differ the user
        /// is asked, and any answer but Yes fails the save. For example, rows of 33.33333 and
        /// 66.66667 give 100 against 100, so no prompt appears; rows of 40 and 59.5 give 99.5
        /// against 100, so the prompt appears.
        /// </summary>
        private void CheckTotalQuantity(Lanlavik.Windows.Data.ExecutedEventArgs e)
        {
            decimal isSumQuantity = 0;
            foreach (var item in CurrentItems)
            {
                if (item.QuantityConvert.HasValue)
                    isSumQuantity += item.QuantityConvert.Value;
            }

            Guid unitId = CurrentActionHarvest.UnitId;

            LookupUnit unit = InstanceFor<LookupUnitDataProvider>(LookupUnitDataProvider.ApplicationDescription).GetEntity(unitId);
            string unitSymbol = string.Empty;
            // The space is only added when the harvest unit is found, otherwise the amounts are
            // shown with no symbol.
            if (unit != null)
                unitSymbol = " " + unit.Symbol;

            //this is necessary to reproduce the .Quantity given below to the left panel (representing the total quantity)
            isSumQuantity = Lanlavik.Math.Round(Lanlavik.Math.RoundKind.Normal, isSumQuantity, 4);
            decimal quantity = Lanlavik.Math.Round(Lanlavik.Math.RoundKind.Normal, TotalQuantity, 4);

            if (isSumQuantity != quantity && DialogBox.ShowMessage(ApplicationResources.Instance.GetString("Core.Action.HarvestMovement.InputHarvestMovementControl.TotalQuantityError", isSumQuantity.ToString() + unitSymbol, quantity.ToString() + unitSymbol), System.Windows.MessageBoxButton.YesNo) != MessageBoxResult.Yes)
                e.Success = false;
        }

        /// <summary>
        /// Delete is only enabled while more than one row exists, so deleting can never empty the
        /// list.
        /// </summary>
        private void Manager_PreviewCommandCanExecute(object sender, PreviewCommandEventArgs e)
        {
            if (e.Command.Equals(UIModuleManager.DeleteCommand))
            {
                e.CanExecute = CurrentItems.Count > 1;
            }
        }

        /// <summary>
        /// Fills a new movement with the harvest's unit and product, the action id and a support
        /// id, then adds one empty entry for each characteristic of the species.
        /// </summary>
        private void HarvestMovementViewInstance_SetDefaultValues(object sender, EntityInstancePropertySetDefaultValuesEventArgs<Common.Action.HarvestMovement, HarvestMovementView> e)
        {
            BusinessResult result = new BusinessResult();

            Guid unitId = CurrentActionHarvest.UnitId;
            Guid prodFactId = CurrentActionHarvest.ProdFactId;
            Guid actionId = CurrentActionView.Id;

            // A grouped row belongs to no support yet. UngroupNewMvt gives each of its copies a
            // plot's support id.
            Guid supportId = _isGrouping ? Guid.Empty : CurrentActionSupportHarvest.SupportId;

            HarvestMovementRule.InitializeDefaultValues(e.NewEntity, unitId, actionId, prodFactId, supportId);

            InitCharacteristics(new List<Common.Action.HarvestMovement>() { e.NewEntity });

            CheckBusinessResult(result);
        }

        /// <summary>
        /// Fetches all external thirds the movements refer to in a single lookup call and completes
        /// their characteristic entries. The rows are bound last, so they arrive with all entries
        /// in place.
        /// </summary>
        public void Load(List<Common.Action.HarvestMovement> movements)
        {
            var thirdIds = new HashSet<Guid>(movements.Where(mouv => mouv.ThirdId.HasValue).Select(mouv => mouv.ThirdId.Value));

            if (thirdIds.Any())
            {
                LookupExternalThirdFilter filter = new LookupExternalThirdFilter() { IdsToLoad = thirdIds, LoadingLevel = LoadingLevel.Loading };
                var result = InstanceFor<LookupExternalThirdDataProvider>(LookupExternalThirdDataProvider.Description).GetEntities(filter);
                CheckBusinessResult(result);
            }

            InitCharacteristics(movements);

            CurrentEntities.LoadFrom(movements);
        }

        /// <summary>
        /// Adds an empty CharacteristicValue for each characteristic of the harvest's botanical
        /// species that a movement lacks. It changes the movements in place. The harvest of the
        /// first movement is used for the whole list. It does nothing when the list is null or
        /// empty, or when the harvest or the characteristics are not found.
        /// </summary>
        private void InitCharacteristics(List<Common.Action.HarvestMovement> movements)
        {
            if (movements == null || !movements.Any())
            {
                return;
            }

            //Load characteristic
            Guid harvestId = movements.First().HarvestId;
            LookupHarvestFilter harvestFilter = new LookupHarvestFilter() { IdsToLoad = new HashSet<Guid> { harvestId }, LoadingLevel = LoadingLevel.Loading };
            Lanlavik.PV.Common.Harvest.LookupHarvest harvest = InstanceFor<LookupHarvestDataProvider>(LookupHarvestDataProvider.Description).GetEntities(harvestFilter).Value.FirstOrDefault();

            if (harvest == null)
                return;

            var characteristics = InstanceFor<CharacteristicDataProvider>(CharacteristicDataProvider.Description).Load(harvest.BotanicalSpeciesId, Concept.BotanicalSpeciesCharacteristic).Value;

            if (characteristics == null)
                return;

            foreach (var mvt in movements)
            {
                HashSet<Guid> idExistingCharacteristics = new HashSet<Guid>(mvt.CharacteristicValues.Select(item => item.CharacteristicId));

                foreach (var cha in characteristics)
                {
                    if (!idExistingCharacteristics.Contains(cha.Id))
                    {
                        mvt.CharacteristicValues.Add(new CharacteristicValue(cha.Id, mvt.Id));
                    }
                }
            }
        }

        /// <summary>
        /// Replaces the collection's content with the current row views and returns the sum of
        /// their quantities. Every row needs a Quantity, because Nullable.Value throws on a missing
        /// one.
        /// </summary>
        public decimal UpdateMovements(ListView<HarvestMovementView> harvestMovementViewCollection)
        {
            decimal total = 0;

            harvestMovementViewCollection.Clear();
            foreach (HarvestMovementView movement in CurrentItems)
            {
                harvestMovementViewCollection.Add(movement);
                total += movement.Quantity.Value;
            }
            harvestMovementViewCollection.Refresh();

            return total;
        }

        /// <summary>
        /// Turns the edited grouped rows back into per-support movements. A row without originals
        /// is spread over all action plots, and a row with originals is redistributed over them.
        /// Then every support list is cleared and refilled by SupportId. Plot support ids must be
        /// unique, each original's support must be an action plot, and each movement's support must
        /// have an entry in ActionSupportProdFacts, or the dictionary calls throw.
        /// </summary>
        public void UngroupMovements()
        {
            var movements = this.CurrentItems.Select(item => item.UpdatingEntity.Clone()).ToList();

            List<Common.Action.HarvestMovement> newMvts = new List<Common.Action.HarvestMovement>();

            var plots = CurrentActionView.ActionPlots.ToDictionary(item => item.SupportId);

            foreach (Common.Action.HarvestMovement movement in movements)
            {
                List<Common.Action.HarvestMovement> originalMvts;

                if (!_originalMovements.TryGetValue(movement.Id, out originalMvts))
                {
                    foreach (var plot in CurrentActionView.ActionPlots)
                    {
                        Common.Action.HarvestMovement mvt = UngroupNewMvt(movement, plot);
                        newMvts.Add(mvt);
                    }
                    continue;
                }

                decimal totalQuantityOriginal = originalMvts.Sum(item => item.Quantity);
                // Worked surfaces of the originals' plots, with a missing surface counting as
                // zero. UngroupExistingMvt only uses it when the originals total zero.
                decimal totalWorkedSurface = originalMvts.Sum(item => plots[item.SupportId].WorkedSurface.GetValueOrDefault());

                foreach (Common.Action.HarvestMovement original in originalMvts)
                {
                    Common.Action.HarvestMovement mvt = UngroupExistingMvt(movement, plots[original.SupportId], original, totalQuantityOriginal, totalWorkedSurface, originalMvts.Count);
                    newMvts.Add(mvt);
                }
            }

            // The lists are cleared only after all new movements are built, because the plot and
            // support data are still read above.
            foreach (var s in CurrentActionHarvest.ActionSupportProdFacts)
            {
                s.HarvestMovements.Clear();
            }

            var supports = CurrentActionHarvest.ActionSupportProdFacts.ToDictionary(item => item.SupportId);

            foreach (var mvt in newMvts)
            {
                AddMovement(supports[mvt.SupportId].HarvestMovements, mvt);
            }

            foreach (var s in CurrentActionHarvest.ActionSupportProdFacts)
            {
                s.HarvestMovements.EndEdit();
                s.EndEdit();
            }
        }

        /// <summary>
        /// Splits a row created in the grouped dialog by the plot's share of the action's worked
        /// surface. For example, a row of 90 over plots of 2 ha and 1 ha gives 60 and 30. With no
        /// worked surface, each copy gets an equal share by the number of supports. Each copy gets
        /// a new id.
        /// </summary>
        private Common.Action.HarvestMovement UngroupNewMvt(Common.Action.HarvestMovement group, ActionPlotView plot)
        {
            decimal percentQuantity;

            if (CurrentActionView.TotalWorkedSurface != decimal.Zero)
                percentQuantity = plot.WorkedSurface.GetValueOrDefault() / CurrentActionView.TotalWorkedSurface;
            else
                percentQuantity = decimal.One / CurrentActionHarvest.ActionSupportProdFacts.Count;

            Common.Action.HarvestMovement mvt = group.Clone();
            mvt.Id = Guid.NewGuid();
            mvt.Quantity = group.Quantity * percentQuantity;
            mvt.SupportId = plot.SupportId;

            return mvt;
        }

        /// <summary>
        /// Starts from a clone of the original, so the original's id and other fields are kept. The
        /// group's code, third and characteristic values are then applied to it.
        /// </summary>
        private static Common.Action.HarvestMovement UngroupExistingMvt(Common.Action.HarvestMovement group, ActionPlotView plot, Common.Action.HarvestMovement original, decimal totalQuantityOriginal, decimal totalWorkedSurface, int originalCount)
        {
            Common.Action.HarvestMovement mvt = original.Clone();

            // When the group total is unchanged, the original quantities are kept as they were.
            if (totalQuantityOriginal != group.Quantity)
            {
                if (totalQuantityOriginal == decimal.Zero)
                {
                    // When all the originals were zero there is nothing to scale from, so the
                    // split goes by worked surface. For example, a group of 90 over plots of 2 ha
                    // and 1 ha gives 60 and 30. With no worked surface either, the group is split
                    // evenly between the originals.
                    mvt.Quantity = totalWorkedSurface != decimal.Zero
                        ? group.Quantity * plot.WorkedSurface.GetValueOrDefault() / totalWorkedSurface
                        : group.Quantity / originalCount;
                }
                else
                {
                    // Scales in proportion to the original share. For example, originals of 30 and
                    // 70 in a group edited from 100 to 120 become 36 and 84.
                    mvt.Quantity = group.Quantity * mvt.Quantity / totalQuantityOriginal;
                }
            }

            mvt.Code = group.Code;
            mvt.ThirdId = group.ThirdId;
            // Each copy gets its own clones of the characteristic values, so no two supports share
            // an instance.
            mvt.CharacteristicValues = group.CharacteristicValues.Select(item => item.Clone()).ToList();

            return mvt;
        }

        public static void AddMovement(ListView<HarvestMovementView> target, Common.Action.HarvestMovement movement)
        {
            // Added in the New state, so the support list treats the movement as a new entry.
            target.AddEntity(movement, ListViewAddState.New);
        }

        /// <summary>
        /// Merges every support's movements by third, code and characteristic values, so the dialog
        /// shows one row per lot. For example, lot A of third T with 40 on S1 and 60 on S2 becomes
        /// one row of 100 whose originals are the 40 and the 60. The work is done on clones, so the
        /// support lists are untouched until UngroupMovements.
        /// </summary>
        private List<Common.Action.HarvestMovement> GroupMovements()
        {
            _originalMovements = new Dictionary<Guid, List<Common.Action.HarvestMovement>>();
            var movements = CurrentActionHarvest.ActionSupportProdFacts.SelectMany(item => item.HarvestMovements).Select(item => item.UpdatingEntity.Clone()).ToList();
            // Run before the keys are built, so every movement carries the same set of
            // characteristics and the keys compare entry for entry.
            InitCharacteristics(movements);

            Dictionary<IdxGroupMovement, Common.Action.HarvestMovement> groups = new Dictionary<IdxGroupMovement, Common.Action.HarvestMovement>(new IdxGroupMovementComparer());

            foreach (Common.Action.HarvestMovement mvt in movements)
            {
                IdxGroupMovement idxGroup = new IdxGroupMovement(mvt);

                Common.Action.HarvestMovement group;
                groups.TryGetValue(idxGroup, out group);

                if (group != null)
                {
                    // The group counts as invoiced when any member is, which brings up the
                    // invoiced warning when the row is deleted.
                    group.IsInvoiced = group.IsInvoiced || mvt.IsInvoiced;
                    group.Quantity += mvt.Quantity;
                }
                else
                {
                    group = mvt.Clone();
                    group.Id = Guid.NewGuid(); //le Id est réinitialisé pour le regroupement car il n'a plus d'interêt (les mouvements ne pointent plus vers un support)
                    groups.Add(idxGroup, group);
                    _originalMovements[group.Id] = new List<Common.Action.HarvestMovement>();
                }

                // A separate clone is recorded for each member, kept apart from the group object
                // that the dialog edits.
                _originalMovements[group.Id].Add(mvt.Clone());
            }

            return groups.Values.ToList();
        }

        #endregion Methodes
    }
}
