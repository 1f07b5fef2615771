namespace Lanlavik.PV.Core.Economic.Supply
{
    using System;
    using System.Collections.Generic;
    using System.Globalization;
    using System.Linq;
    using System.Windows;
    using Lanlavik.ComponentModel;
    using Lanlavik.Data;
    using Lanlavik.Data.Internal;
    using Lanlavik.PV.Common;
    using Lanlavik.PV.Common.Action;
    using Lanlavik.PV.Common.BusinessFilter;
    using Lanlavik.PV.Common.Economic.Harvest;
    using Lanlavik.PV.Common.Economic.Supply;
    using Lanlavik.PV.Common.Equipment;
    using Lanlavik.PV.Common.List;
    using Lanlavik.PV.Common.List.HarvestYear;
    using Lanlavik.PV.Common.List.Unit;
    using Lanlavik.PV.Common.Parcels;
    using Lanlavik.PV.Common.Right;
    using Lanlavik.PV.Common.Settings;
    using Lanlavik.PV.Common.Third.Farm;
    using Lanlavik.PV.Common.Threshold;
    using Lanlavik.PV.Core.Action;
    using Lanlavik.PV.Core.Action.InputAction;
    using Lanlavik.PV.Core.Economic.Harvest;
    using Lanlavik.PV.Core.Economic.Supply.InputComputeSupplyPrice;
    using Lanlavik.PV.Core.Economic.Supply.InputStockPriceSupply;
    using Lanlavik.PV.Core.Economic.Supply.InputSupplyInvoice;
    using Lanlavik.PV.Core.Economic.Supply.Inventory;
    using Lanlavik.PV.Core.Economic.Supply.TransferInvoice;
    using Lanlavik.PV.Core.Economic.Supply.TransferInvoice.InputTransferInvoice;
    using Lanlavik.PV.Core.Equipment;
    using Lanlavik.PV.Core.List.HarvestYear;
    using Lanlavik.PV.Core.List.Target;
    using Lanlavik.PV.Core.List.Unit;
    using Lanlavik.PV.Core.Settings;
    using Lanlavik.PV.Core.Third.Farm;
    using Lanlavik.PV.Core.UIEntityForm;
    using Lanlavik.ServiceModel;
    using Lanlavik.Windows;
    using Lanlavik.Windows.Data;
    using Lanlavik.Windows.Data.Internal;
    using Lanlavik.Windows.Data.PropertyDescription;
    using Lanlavik.Windows.Host;
    using Lanlavik.Windows.Input;
    using Lanlavik.Windows.Rights;
    using ItemKind = Lanlavik.PV.Common.Economic.Supply.ItemKind;

    /// <summary>
    /// Module de la vue StockPriceSupplyView
    /// </summary>
    public class InputStockPriceSupplyModule : PVModule<StockPriceSupply, StockPriceSupplyView>
    {
        #region champs

        /// <summary>
        /// Variable permettant de charger une seule fois les filtres de saisie du stock et de prix.
        /// </summary>
        private bool _isFilterLoaded;

        /// <summary>
        /// Contrôle de détail de l'action affiché dans la modale
        /// </summary>
        private InputActionDetailControl actionDetail;

        /// <summary>
        /// Contrôle de détail de la facture affiché dans la modale
        /// </summary>
        private InputSupplyInvoiceDetailControl invoiceDetail;

        /// <summary>
        /// Contrôle de détail de l'inventaire affiché dans la modale
        /// </summary>
        private InputSupplyInventoryDetailControl inventoryDetail;

        /// <summary>
        /// Contrôle de détail du transfert affiché dans la modale
        /// </summary>
        private InputTransferInvoiceDetailControl transferInvoiceDetail;

        /// <summary>
        /// Contrôle de détail de la facture d'enlèvement affiché dans la modale
        /// </summary>
        private Lanlavik.PV.Core.Economic.Harvest.InputHarvestInvoiceDetail _harvestInvoiceDetail;

        #endregion

        #region propriétés

        /// <summary>
        /// Id du type de calcul pour la saisie de stock et prix.
        /// </summary>
        public int SupplyPriceKindId { get; private set; }

        #endregion

        #region initialize

        /// <summary>
        /// Initialise les totaux groupés de la classe <see cref="InputStockPriceSupplyModule"/>.
        /// </summary>
        static InputStockPriceSupplyModule()
        {
            IsGroupedWithTotals = true;
            GroupNameTotals = new Dictionary<string, string>()
            {
                { "EndingStockPreviousConvert", string.Empty },
                { "TotalInvoiceConvert", string.Empty },
                { "TotalPickedConvert", string.Empty },
                { "TotalConsumptionConvert", string.Empty },
                { "EndingStockConvert", string.Empty }
            };
        }

        /// <summary>
        /// Initialise une nouvelle instance de la classe <see cref="InputStockPriceSupplyModule"/>.
        /// </summary>
        public InputStockPriceSupplyModule()
            : base(UIListModuleOptions.ItemSaveMode, UIModuleBaseOptions.ValidationScopeStable)
        {
            this.LoadUnits();

            // Charge les paramètre utilisateurs
            EconomicUserSettings userSettings = SettingsManager.GetSettings<EconomicUserSettings>();

            this.SupplyPriceKindId = userSettings.SupplyCostKindId;

            // Inscrit le listener sur le message de changement de la donnée Action
            this.InstanceFor<UINotifier<InvalidateActionStockEventArgs>>(StockDataChangedNotifierDescriptions.ActionDataNotifierChangedDescription).Notified += this.InputStockPriceSupplyModule_Notified;

            // Inscrit le listener sur le message de changement de la donnée SupplyEntry (=invoice)
            this.InstanceFor<UINotifier<InvalidateSupplyEntryStockEventArgs>>(StockDataChangedNotifierDescriptions.SupplyEntryDataNotifierChangedDescription).Notified += this.InputStockPriceSupplyModule_Notified;

            // Inscrit le listener sur le message de changement de la donnée Maintenance
            this.InstanceFor<UINotifier<InvalidateMaintenanceStockEventArgs>>(StockDataChangedNotifierDescriptions.MaintenanceDescription).Notified += this.MaintenanceNotified;

            this.InstanceFor<UINotifier<ChangeSupplyPriceKindEventArgs>>(StockDataChangedNotifierDescriptions.SupplyPriceKindDescription).Notified += this.SupplyPriceKind_Notified;
            
            // Inscrit le listener sur le message de changement de la donnée Transfert
            this.InstanceFor<UINotifier<InvalidateTransferInvoiceEventArgs>>(StockDataChangedNotifierDescriptions.TransferInvoiceDescription).Notified += this.InputStockPriceSupplyModule_Notified;
            
            // Inscrit le listener sur le message de changement de la donnée Picking
            this.InstanceFor<UINotifier<HarvestInvoiceEventArgs>>(StockDataChangedNotifierDescriptions.HarvestInvoiceChangedDescription).Notified += this.HarvestInvoiceChanged_Notified;

            // Inscrit le listener sur le chargement à la volée des mouvements de stock
            StockPriceSupplyView.ItemStockPriceSuppliesProperty.LoadingValueOnVisible += this.ItemStockPriceSuppliesProperty_LoadingValueOnVisible;

            // pour savoir si l'enregistrement c'est bien passé
            this.Manager.SaveExecuted += new EventHandler<ExecutedEventArgs>(this.Manager_SaveExecuted);
            this.BusinessFilterModule = new StockPriceSupplyBusinessFilterModule();
            this.BusinessFilterModule.HostModule = this;
        }

        /// <summary>
        /// Notification de changement de <see cref="SupplyPriceKind"/>
        /// </summary>
        /// <param name="sender">oublet envoyant l'événement</param>
        /// <param name="e">Message envoyé pour la notification</param>
        private void SupplyPriceKind_Notified(object sender, ChangeSupplyPriceKindEventArgs e)
        {
            this.SupplyPriceKindId = e.SupplyPriceKindId;

            // Changement du type de prix pour tous les éléments
            foreach (StockPriceSupplyView item in this.CurrentItems)
            {
                item.SupplyPriceKindChanged();
            }
        }

        /// <summary>
        /// Gestion de l'enregistrement uniquement lors d'une édition de prix
        /// </summary>
        /// <param name="sender">objet qui envoi l'evenement</param>
        /// <param name="e">argument de l'evenement</param>
        private void Manager_SaveExecuted(object sender, ExecutedEventArgs e)
        {
            // While UpdateStock replaces rows, the save triggered by the refresh must not send the
            // reloaded entities back to the service.
            if (this._lockSave)
            {
                return;
            }

            // Starts with an empty result so an unchanged current item counts as a successful save
            // and e.Success is left untouched.
            BusinessResult result = new BusinessResult();

            // l'enregistrement est lancé uniquement lors d'une modification
            if (this.CurrentItems.CurrentItem.IsAdded || this.CurrentItems.CurrentItem.IsModified)
            {
                IInputStockPriceSupplyService service = ServiceProviderHelper<IInputStockPriceSupplyService>.Instance;
                StockPriceSupplyCollection prices = new StockPriceSupplyCollection();
                prices.Add(this.CurrentItems.CurrentItem.UpdatingEntity);
                result = service.UpdatePriceSupplies(prices);
            }

            // resultat de l'enregistrement
            if (result.HasViolations())
            {
                // Violations are attached to the current row and e.Success is set to false so the
                // manager treats the save as failed.
                this.CurrentItems.CurrentItem.CheckBusinessResult(result);
                e.Success = false;
            }
        }
        #endregion

        #region Filtres
        /// <summary>
        /// gestion du filtre
        /// </summary>
        public override bool HasBusinessFilterApplied
        {
            get
            {
                // The applied-filter indicator depends only on supply kinds; a null or empty list
                // means no business filter is shown as applied, whatever value the setter
                // received.
                if (this.StockFilter.StockPriceSupplyFilterSettings.SupplyKinds != null && this.StockFilter.StockPriceSupplyFilterSettings.SupplyKinds.Count > 0)
                {
                    return true;
                }

                return false;
            }

            set
            {
                base.HasBusinessFilterApplied = value;
            }
        }
        #endregion

        #region Notifier

        /// <summary>
        /// Chargement a la volée des mouvements de stock
        /// </summary>
        /// <param name="sender">objet qui envoie l'évènement</param>
        /// <param name="e">évènement associé à la collection</param>
        private void ItemStockPriceSuppliesProperty_LoadingValueOnVisible(
            object sender,
            LoadingOnVisibleEventArgs<StockPriceSupplyView> e)
        {
            // Movements are loaded once per row; a non-null collection, even an empty one, means
            // the detail was already fetched.
            if (e.ParentView.Entity.ItemStockPriceSupplies != null)
            {
                return;
            }

            BusinessResult<StockPriceSupply> result = ServiceProviderHelper<IInputStockPriceSupplyService>.Instance.LoadDetail(e.ParentView.Entity);
            // The result is checked before use, and Value is read only when the check succeeds.
            if (!this.CheckBusinessResult(result))
            {
                return;
            }

            e.ParentView.Entity.ItemStockPriceSupplies = result.Value.ItemStockPriceSupplies;
        }

        /// <summary>
        /// Notification de changement de Action
        /// </summary>
        /// <param name="sender">oublet envoyant l'événement</param>
        /// <param name="e">Message envoyé pour la notification</param>
        private void InputStockPriceSupplyModule_Notified(
            object sender,
            InvalidateActionStockEventArgs e)
        {
            // A HashSet removes duplicates when several changed actions touch the same supply.
            HashSet<Guid> supplyIdNeedRefresh = new HashSet<Guid>();
            foreach (StockPriceSupplyView stockView in this.CurrentItems)
            {
                // Rows whose movements were never loaded cannot reference the changed actions, so
                // they are skipped; only e.SupplyIds can bring them in.
                if (stockView.ItemStockPriceSupplies == null)
                {
                    continue;
                }

                // Récupère les supplyId impactés par les actions modifiées
                foreach (ItemStockPriceSupplyView supplyView in stockView.ItemStockPriceSupplies)
                {
                    // Movement ItemIds are matched against the action ids; a match marks the whole
                    // parent supply for reload.
                    if (e.ActionIds.Contains(supplyView.ItemId))
                    {
                        supplyIdNeedRefresh.Add(stockView.SupplyId);
                    }
                }
            }

            // Supplies named directly by the message are added even if no loaded movement
            // referenced them.
            supplyIdNeedRefresh.UnionWith(e.SupplyIds);
            this.RefreshData(supplyIdNeedRefresh);
        }
        
        /// <summary>
        /// Notification de changement de Maintenance
        /// </summary>
        /// <param name="sender">oublet envoyant l'événement</param>
        /// <param name="e">Message envoyé pour la notification</param>
        private void MaintenanceNotified(
            object sender,
            InvalidateMaintenanceStockEventArgs e)
        {
            // Same scheme as for actions, with maintenance ids matched against movement ItemIds.
            HashSet<Guid> supplyIdNeedRefresh = new HashSet<Guid>();
            foreach (StockPriceSupplyView stockView in this.CurrentItems)
            {
                if (stockView.ItemStockPriceSupplies == null)
                {
                    continue;
                }

                // Récupère les supplyId impactés par les maintenances modifiées
                foreach (ItemStockPriceSupplyView supplyView in stockView.ItemStockPriceSupplies)
                {
                    if (e.MaintenanceIds.Contains(supplyView.ItemId))
                    {
                        supplyIdNeedRefresh.Add(stockView.SupplyId);
                    }
                }
            }

            supplyIdNeedRefresh.UnionWith(e.SupplyIds);
            this.RefreshData(supplyIdNeedRefresh);
        }

        /// <summary>
        /// Notification de changement de Invoice
        /// </summary>
        /// <param name="sender">oublet envoyant l'événement</param>
        /// <param name="e">Message envoyé pour la notification</param>
        private void InputStockPriceSupplyModule_Notified(
            object sender,
            InvalidateSupplyEntryStockEventArgs e)
        {
            // Mise à jour des supply impactés
            this.RefreshData(e.SupplyIds);
        }
        
        /// <summary>
        /// Notification de changement de Transfert
        /// </summary>
        /// <param name="sender">oublet envoyant l'événement</param>
        /// <param name="e">Message envoyé pour la notification</param>
        private void InputStockPriceSupplyModule_Notified(
            object sender,
            InvalidateTransferInvoiceEventArgs e)
        {
            // Mise à jour des supply impactés
            this.RefreshData(e.SupplyIds);
        }
        
        /// <summary>
        /// Notification de changement de Enlevement
        /// </summary>
        /// <param name="sender">oublet envoyant l'événement</param>
        /// <param name="e">Message envoyé pour la notification</param>
        private void HarvestInvoiceChanged_Notified(
            object sender,
            HarvestInvoiceEventArgs e)
        {
            // Mise à jour des supply impactés
            this.RefreshData(e.PickingSupplyIds);
        }

        /// <summary>
        /// Rafraichi les supplyId données
        /// </summary>
        /// <param name="supplyIdNeedRefresh">Les supplyId impactés à recharger</param>
        private void RefreshData(HashSet<Guid> supplyIdNeedRefresh)
        {
            // An empty set means nothing to reload; returning avoids a service call with an empty
            // supply list.
            if (supplyIdNeedRefresh.Count == 0)
            {
                return;
            }

            // The count before the refresh tells whether the list was empty, which decides below
            // whether the group totals must be initialised.
            int countBef = this.CurrentItems.Count;

            // Recharge le rafraichissement ciblé sur les supply concernés
            StockPriceSupplyFilter filterRefresh = new StockPriceSupplyFilter();
            // Deep copy so the targeted reload can change SupplyIds and the used-only option
            // without altering the filter shown to the user.
            CloneableManager.DeepCopy(this.StockFilter, filterRefresh);
            // Null or empty Guids are removed because they cannot identify a supply.
            filterRefresh.SupplyIds = supplyIdNeedRefresh.Where(id => !GuidHelper.IsNullOrEmpty(id)).ToList();
            // All requested supplies are loaded, even unused ones; UpdateStock then applies the
            // user's used-only option itself so a row can be removed when it stops being used.
            filterRefresh.StockPriceSupplyFilterSettings.IsOnlySupplyUsed = false;

            BusinessResult<StockPriceSupplyCollection> result = ServiceProviderHelper<IInputStockPriceSupplyService>.Instance.Load(filterRefresh);
            if (!this.CheckBusinessResult(result))
            {
                return;
            }

            // The current row and movement are captured before rows are replaced, because
            // replacement removes the instances that held the selection.
            StockPriceSupplyView currentStockView = this.CurrentItems.CurrentItem;
            ItemStockPriceSupplyView currentItemStockView = this.CurrentItems.CurrentItem != null && this.CurrentItems.CurrentItem.ItemStockPriceSupplies != null ? this.CurrentItems.CurrentItem.ItemStockPriceSupplies.CurrentItem : null;
            
            // Ajoute / met à jour les supply modifiés
            foreach (StockPriceSupply stockReturned in result.Value)
            {
                this.UpdateStock(stockReturned, this.CurrentItems, this.StockFilter);
            }

            // Si l'élement courant a bougé, resélectionne l'élement courant
            this.SetCurrentStockAfterUpdate(currentStockView, currentItemStockView);

            // Totals are initialised only when the list goes from empty to non-empty; later filter
            // changes do not update them here.
            if (countBef == 0 && this.CurrentItems.Count > 0)
            {
                // On avait pas des données de disponible pour les totaux, on les force pour les affichés la première fois
                // Si l'utilisateur modifie ou retire le filtre par la suite les totaux ne seront pas mis à jour
                this.InitGroupDataTotals();
            }

            // Met à jour les totaux et l'affichage
            this.CurrentItems.Refresh();
            // Called after the rows are replaced and _lockSave is cleared.
            this.Manager.SaveExecutedDefault(this);
        }

        /// <summary>
        /// Celà permet de retrouver l'élément courant jadis quant l'objet vient d'etre modifié et déplacé dans la liste ou même exclus par les filtres
        /// </summary>
        /// <param name="currentStockView">le stock courant avant mise à jour</param>
        /// <param name="currentItemStockView">le stock item courant avant mise à jour</param>
        private void SetCurrentStockAfterUpdate(StockPriceSupplyView currentStockView, ItemStockPriceSupplyView currentItemStockView)
        {
            // Without a previous current row there is nothing to restore and the view keeps its
            // own position.
            if (currentStockView != null)
            {
                // Matched on farm and supply because the row object was replaced by a new one with
                // the same key.
                StockPriceSupplyView newCurrentStockView = this.CurrentItems.FirstOrDefault(stock => stock.FarmId == currentStockView.FarmId && stock.SupplyId == currentStockView.SupplyId);
                if (newCurrentStockView != null)
                {
                    this.CurrentItems.MoveCurrentTo(newCurrentStockView);
                }

                // Movement selection is restored only when the current row has loaded movements;
                // matching uses ItemId since the movement views are new instances.
                if (this.CurrentItems.CurrentItem != null && currentItemStockView != null && this.CurrentItems.CurrentItem.ItemStockPriceSupplies != null)
                {
                    ItemStockPriceSupplyView newCurrentItemStockView = this.CurrentItems.CurrentItem.ItemStockPriceSupplies.FirstOrDefault(itemStock => itemStock.ItemId == currentItemStockView.ItemId);
                    if (newCurrentItemStockView != null)
                    {
                        this.CurrentItems.CurrentItem.ItemStockPriceSupplies.MoveCurrentTo(newCurrentItemStockView);
                    }
                }
            }
        }
        #endregion

        /// <summary>
        /// StockFilter
        /// </summary>
        public StockPriceSupplyFilter StockFilter
        {
            get
            {
                // The filter lives in the business filter module; the cast assumes the constructor
                // assigned a StockPriceSupplyBusinessFilterModule.
                return (this.BusinessFilterModule as StockPriceSupplyBusinessFilterModule).CurrentEntity;
            }

            set
            {
                (this.BusinessFilterModule as StockPriceSupplyBusinessFilterModule).CurrentEntity = value;
            }
        }

        /// <summary>
        /// Chargement des stock et prix de supply
        /// </summary>
        /// <returns>retourne true si le chargement est un succes</returns>
        public bool LoadData()
        {
            Wait.ShowWaitStatus();
            // The filter is loaded on the first call only; later calls reuse what the user
            // changed.
            if (!this._isFilterLoaded)
            {
                // Filtre récupéré en synchrone pour l'instant pour ne pas perdre en performance
                this.BusinessFilterModule.LoadFilter();
                this._isFilterLoaded = true;
            }

            StockPriceSupplyView currentStockView = this.CurrentItems.CurrentItem;
            ItemStockPriceSupplyView currentItemStockView = this.CurrentItems.CurrentItem != null && this.CurrentItems.CurrentItem.ItemStockPriceSupplies != null ? this.CurrentItems.CurrentItem.ItemStockPriceSupplies.CurrentItem : null;
            StockPriceSupplyCollection stockPriceSupplies = new StockPriceSupplyCollection();

            // Original farm list kept so it can be restored after the per-farm loop temporarily
            // narrows the filter to one farm.
            List<Guid> farmsInFilter = this.StockFilter.DefaultFilterSettings.FarmIds;

            Int32? thresholdUsed = ServiceProviderHelper<IThresholdService>.Instance.GetThresholdValue(ThresholdConcept.CountAndSumStock).Value;
            // The cast throws if the threshold service returns null.
            int threshold = (int)thresholdUsed;

            // One service call per farm; results are accumulated and the threshold is checked
            // against the running total across all farms loaded so far.
            foreach (Guid farm in farmsInFilter)
            {
                // The shared filter is narrowed in place, so every exit path must restore FarmIds.
                this.StockFilter.DefaultFilterSettings.FarmIds = new List<Guid> { farm };

                BusinessResult<StockPriceSupplyCollection> result = ServiceProviderHelper<IInputStockPriceSupplyService>.Instance.Load(this.StockFilter);

                stockPriceSupplies.AddRange(result.Value);

                // Example: with a threshold of 500, farms returning 300 then 250 stop on the
                // second farm since 550 > 500; the items already gathered are not displayed.
                if (this.StockFilter.RespectThreshold && stockPriceSupplies.Count > threshold)
                {
                    result.Violations.Add(BusinessErrorKindsPV.Rule.HasTooManyItems);
                }

                if (result.HasViolations())
                {
                    // The farm list is restored before the early return.
                    this.StockFilter.DefaultFilterSettings.FarmIds = farmsInFilter;
                    return this.CheckBusinessResult(result);
                }
            }

            this.StockFilter.DefaultFilterSettings.FarmIds = farmsInFilter;
            // The list is replaced only after every farm loaded without violation.
            this.CurrentEntities.LoadFrom(stockPriceSupplies);

            // Reselectionne l'item courant si il existe encore
            this.SetCurrentStockAfterUpdate(currentStockView, currentItemStockView);

            // The consistency warning is raised after the list is shown, so the user sees the rows
            // it refers to.
            this.CheckStockNotConsistency(stockPriceSupplies);

            return true;
        }

        /// <summary>
        /// Permet d'avertir l'utilisateur qu'un supply a un stock qui n'est pas consistant.
        /// </summary>
        /// <param name="stockPriceSupplies">Collection des StockPriceSupplies chargés</param>
        private void CheckStockNotConsistency(StockPriceSupplyCollection stockPriceSupplies)
        {
            if (stockPriceSupplies.IsNullOrEmpty())
            {
                return;
            }

            // Only supplies flagged as inconsistent feed the warning; none flagged means no
            // message.
            List<StockPriceSupply> stockPriceSuppliesNotConsistency = stockPriceSupplies
                .Where(item => item.IsStockNotConsistency).ToList();

            if (stockPriceSuppliesNotConsistency.IsNullOrEmpty())
            {
                return;
            }

            BusinessResult result = new BusinessResult();
            string stockToDisplay = string.Empty;

            // Without right 10229 the warning is still raised but the supply list inside it stays
            // empty.
            bool hasPermission = !FunctionManagerClientHelper.IsRightTypeNone(FunctionManager.Instance, "10229");
            string farmLabel = string.Empty;

            if (hasPermission)
            {
                farmLabel = ApplicationResources.Instance.GetString("Core.Economic.Supply.InputStockPriceSupplyForm.Farm");
            }

            foreach (StockPriceSupply stockPriceSupply in stockPriceSuppliesNotConsistency)
            {
                if (hasPermission)
                {
                    // Each line lists supply name and farm name, so a supply present on several
                    // farms appears once per farm.
                    stockToDisplay += string.Format(CultureInfo.CurrentCulture, "- {0} ({1} {2}) \n", stockPriceSupply.SupplyName, farmLabel, stockPriceSupply.FarmName);
                }
            }

            result.AddWarning(BusinessErrorKinds.Empty, "Core.Economic.Supply.InputStockPriceSupplyForm.EndingStockNotConsistency", stockToDisplay);
            this.CheckBusinessResult(result);
        }

        #region Units
        /// <summary>
        /// Charge les unités pour le système
        /// </summary>
        private void LoadUnits()
        {
            // récupération de l'unité de surface de type parcelle
            PlotKindSurfaceUnit plotKindSurfaceUnit = UnitSettings.PlotKindSurfaceUnitCollection.First(unit => unit.PlotKindId == Convert.ToInt32(Lanlavik.PV.Common.EnumHelperPV.StringValueOf(PlotKindSurfaceUnitType.PlotUnit), CultureInfo.InvariantCulture));

            // lookup de l'unité de surface de type parcelle
            this.PlotUnit = this.InstanceFor<LookupUnitDataProvider>(LookupUnitDataProvider.ApplicationDescription).GetEntity(plotKindSurfaceUnit.UnitId);
        }

        /// <summary>
        /// Unité de surface de type parcelle
        /// </summary>
        public LookupUnit PlotUnit { get; set; }
        #endregion

        #region libellés des formulaires et des colonnes

        /// <summary>
        /// Titre du formulaire en fonction des droits
        /// </summary>
        public static string FormTitle
        {
            get
            {
                string formTitle = string.Empty;

                // Rights are checked in order 10245, 10243, 10244 and each granted one overwrites
                // the previous title, so the last granted right wins; with none granted the title
                // is empty.
                Lanlavik.Rights.Function function = FunctionManager.Instance.GetFunction("10245");
                if (function != null && function.RightType != Lanlavik.Rights.RightType.None)
                {
                    formTitle = ApplicationResources.Instance.GetString("Ribbon.StockPriceSupply");
                }

                Lanlavik.Rights.Function function1 = FunctionManager.Instance.GetFunction("10243");
                if (function1 != null && function1.RightType != Lanlavik.Rights.RightType.None)
                {
                    formTitle = ApplicationResources.Instance.GetString("Ribbon.StockSupply");
                }

                Lanlavik.Rights.Function function2 = FunctionManager.Instance.GetFunction("10244");
                if (function2 != null && function2.RightType != Lanlavik.Rights.RightType.None)
                {
                    formTitle = ApplicationResources.Instance.GetString("Ribbon.SupplyPrice");
                }

                return formTitle;
            }
        }

        /// <summary>
        /// Title column WorkedSurface
        /// </summary>
        public string WorkedSurfaceHeader
        {
            get
            {
                // Uses PlotUnit loaded in the constructor; the header shows the surface unit
                // symbol.
                return ApplicationResources.Instance.GetString("Core.Economic.Supply.InputStockPriceSupplyForm.WorkedArea", this.PlotUnit.Symbol);
            }
        }

        /// <summary>
        /// Titre du champ prix lorsque l'utilisateur clique sur retrieve post
        /// </summary>
        /// <returns>le titre de la colonne</returns>
        [DependOn("CurrentItems.CurrentPosition")]
        [DependOn("CurrentItems.IsEmpty")]
        public string PriceHeader
        {
            get
            {
                string harvestYear = string.Empty;
                // Without a default filter the year is left empty and the header is still built.
                if (this.DefaultFilter != null)
                {
                    // GetEntity result is dereferenced directly, so the filter's harvest year must
                    // exist in the lookup.
                    harvestYear = this.InstanceFor<LookupHarvestYearDataProvider>(LookupHarvestYearDataProvider.ApplicationDescription).GetEntity(this.DefaultFilter.HarvestYearId).YearId.ToString(CultureInfo.InvariantCulture);
                }

                return ApplicationResources.Instance.GetString("Core.Economic.Supply.InputStockPriceSupplyForm.Price", FunctionManagerClientHelper.GetSolutionMainCurrencySymbol(Lanlavik.Windows.Rights.FunctionManager.Instance).CurrencySymbol, harvestYear);
            }
        }

        /// <summary>
        /// titre du champ dose
        /// </summary>
        /// <returns>le titre de la colonne</returns>
        [DependOn("CurrentItems.CurrentPosition")]
        public string DoseHeader
        {
            get
            {
                string unitSuppliesPerUnitSurface = string.Empty;
                if (this.CurrentItems.CurrentItem != null)
                {
                    // Example: supply unit "L" and plot unit "ha" give "L/ha".
                    unitSuppliesPerUnitSurface = this.CurrentItems.CurrentItem.UnitSupply + "/" + this.PlotUnit.Symbol;
                }

                return ApplicationResources.Instance.GetString("Core.Economic.Supply.InputStockPriceSupplyForm.Amount", unitSuppliesPerUnitSurface);
            }
        }

        /// <summary>
        /// titre du champ quantité
        /// </summary>
        /// <returns>le titre de la colonne</returns>
        [DependOn("CurrentItems.CurrentPosition")]
        public string QuantityHeader
        {
            get
            {
                string unitSupplies = string.Empty;
                if (this.CurrentItems.CurrentItem != null)
                {
                    unitSupplies = this.CurrentItems.CurrentItem.UnitSupply;
                }

                return ApplicationResources.Instance.GetString("Core.Economic.Supply.InputStockPriceSupplyForm.Quantity", unitSupplies);
            }
        }

        /// <summary>
        /// titre du champ N-1 (N-1 correspond au même harvestYear que le filtre - 1)
        /// </summary>
        /// <returns>le titre de la colonne</returns>
        [DependOn("CurrentItems.CurrentPosition")]
        [DependOn("CurrentItems.IsEmpty")]
        public string EndingStockPreviousYearHeaderReturn
        {
            get
            {
                string harvestYear = string.Empty;

                if (this.DefaultFilter != null)
                {
                    harvestYear = this.InstanceFor<LookupHarvestYearDataProvider>(LookupHarvestYearDataProvider.ApplicationDescription).GetEntity(this.DefaultFilter.HarvestYearId).YearId.ToString(CultureInfo.InvariantCulture);
                }

                return ApplicationResources.Instance.GetString("Core.Economic.Supply.InputStockPriceSupplyForm.EndingStockPreviousYearReturn", harvestYear);
            }
        }

        /// <summary>
        /// Titre du champ Stock final N (N=HarvestYear du filtre)
        /// </summary>
        /// <returns>le titre de la colonne</returns>
        [DependOn("CurrentItems.CurrentPosition")]
        [DependOn("CurrentItems.IsEmpty")]
        public string EndingStockHeaderReturn
        {
            get
            {
                string harvestYear = string.Empty;

                if (this.DefaultFilter != null)
                {
                    harvestYear = this.InstanceFor<LookupHarvestYearDataProvider>(LookupHarvestYearDataProvider.ApplicationDescription).GetEntity(this.DefaultFilter.HarvestYearId).YearId.ToString(CultureInfo.InvariantCulture);
                }

                return ApplicationResources.Instance.GetString("Core.Economic.Supply.InputStockPriceSupplyForm.EndingStockYearReturn", harvestYear);
            }
        }

        /// <summary>
        /// titre du champ N-1 (N-1 correspond au même harvestYear que le filtre - 1)
        /// </summary>
        /// <returns>le titre de la colonne</returns>
        [DependOn("CurrentItems.CurrentPosition")]
        public string EndingStockPreviousYearHeader
        {
            get
            {
                string harvestYear = string.Empty;

                if (this.DefaultFilter != null)
                {
                    harvestYear = this.InstanceFor<LookupHarvestYearDataProvider>(LookupHarvestYearDataProvider.ApplicationDescription).GetEntity(this.DefaultFilter.HarvestYearId).YearId.ToString(CultureInfo.InvariantCulture);
                }

                return ApplicationResources.Instance.GetString("Core.Economic.Supply.InputStockPriceSupplyForm.EndingStockPreviousYear", harvestYear);
            }
        }

        /// <summary>
        /// titre du champ Stock final N (N=HarvestYear du filtre)
        /// </summary>
        /// <returns>le titre de la colonne</returns>
        [DependOn("CurrentItems.CurrentPosition")]
        public string EndingStockHeader
        {
            get
            {
                string harvestYear = string.Empty;

                if (this.DefaultFilter != null)
                {
                    harvestYear = this.InstanceFor<LookupHarvestYearDataProvider>(LookupHarvestYearDataProvider.ApplicationDescription).GetEntity(this.DefaultFilter.HarvestYearId).YearId.ToString(CultureInfo.InvariantCulture);
                }

                return ApplicationResources.Instance.GetString("Core.Economic.Supply.InputStockPriceSupplyForm.EndingStockYear", harvestYear);
            }
        }

        /// <summary>
        /// titre du champ stock
        /// </summary>
        /// <returns>le titre de la colonne</returns>
        [DependOn("CurrentItems.CurrentPosition")]
        public string StockHeader
        {
            get
            {
                string unitSupplies = string.Empty;
                if (this.CurrentItems.CurrentItem != null)
                {
                    unitSupplies = this.CurrentItems.CurrentItem.UnitSupply;
                }

                return ApplicationResources.Instance.GetString("Core.Economic.Supply.InputStockPriceSupplyForm.Stock", unitSupplies);
            }
        }

        /// <summary>
        /// titre du champ valeur du stock final
        /// </summary>
        /// <returns>le titre de la colonne</returns>
        public static string EndingStockValueHeader
        {
            get
            {
                return ApplicationResources.Instance.GetString("Core.Economic.Supply.InputStockPriceSupplyForm.EndingStockValue", FunctionManagerClientHelper.GetSolutionMainCurrencySymbol(Lanlavik.Windows.Rights.FunctionManager.Instance).CurrencySymbol);
            }
        }

        /// <summary>
        /// Option prix unitaire
        /// </summary>
        /// <returns>le titre de la colonne</returns>
        public static string UnitPriceHeader
        {
            get
            {
                return ApplicationResources.Instance.GetString("Core.Economic.Supply.InputStockPriceSupplyForm.UnitPrice", FunctionManagerClientHelper.GetSolutionMainCurrencySymbol(Lanlavik.Windows.Rights.FunctionManager.Instance).CurrencySymbol);
            }
        }

        /// <summary>
        /// titre du champ des prix de référence
        /// </summary>
        /// <returns>le titre de la colonne</returns>
        [DependOn("CurrentItems.CurrentPosition")]
        public string WeightedAveragePriceHeader
        {
            get
            {
                string harvestYear = string.Empty;
                if (this.DefaultFilter != null)
                {
                    harvestYear = this.InstanceFor<LookupHarvestYearDataProvider>(LookupHarvestYearDataProvider.ApplicationDescription).GetEntity(this.DefaultFilter.HarvestYearId).YearId.ToString(CultureInfo.InvariantCulture);
                }

                return ApplicationResources.Instance.GetString("Core.Economic.Supply.InputStockPriceSupplyForm.WeightedAveragePrice", FunctionManagerClientHelper.GetSolutionMainCurrencySymbol(Lanlavik.Windows.Rights.FunctionManager.Instance).CurrencySymbol, harvestYear);
            }
        }

        /// <summary>
        /// Id de l'image pour le détail du prix moyen
        /// </summary>
        public static string WAPDetailImageId
        {
            get
            {
                return "IconeInformation";
            }
        }
        #endregion

        #region commandes
        /// <summary>
        /// Propriété permettant de gérer la commande de modification via un double clic ou la touche Entrée.
        /// </summary>
        [DependOn("CurrentItems.CurrentItem.ItemStockPriceSupplies.CurrentPosition")]
        [DependOn("CurrentItems.CurrentPosition")]
        public ViewCommand ModifyCommand
        {
            get
            {
                return this.GetValue(ModifyCommandProperty);
            }
        }

        /// <summary>
        /// Déclaration du CommandProperty pour gérer la modification via un double clic ou la touche Entrée.
        /// </summary>
        public static readonly ViewBase<ListOfEntities<StockPriceSupply>>.ViewCommandProperty<InputStockPriceSupplyModule> ModifyCommandProperty = new ViewBase<ListOfEntities<StockPriceSupply>>.ViewCommandProperty<InputStockPriceSupplyModule>(
            "ModifyCommand",
            ModifyCommandProperty_Execute,
            ModifyCommandProperty_CanExecute);

        /// <summary>
        /// Exécution de la commande de modification.
        /// </summary>
        /// <param name="sender">Expéditeur</param>
        /// <param name="e">Paramètre de l'événement</param>
        private static void ModifyCommandProperty_Execute(
            object sender,
            ViewCommandExecutedEventArgs<InputStockPriceSupplyModule> e)
        {
            // The static command handler forwards to the instance owning the view.
            e.EntityView.OpenModal();
        }

        /// <summary>
        /// Ouverture de la modale pour la modification
        /// </summary>
        private void OpenModal()
        {
            Wait.ShowWaitStatus();
            // Assumes the current row and its current movement exist, which ModifyCanExecute
            // checks before the command runs; InitialStock and None movements open nothing.
            switch (this.CurrentItems.CurrentItem.ItemStockPriceSupplies.CurrentItem.ItemKind)
            {
                case ItemKind.Invoice:
                // Reversals open in the same invoice form as invoices.
                case ItemKind.Reversal:
                    this.OpenInvoiceModal(this.CurrentItems.CurrentItem.ItemStockPriceSupplies.CurrentItem.ItemId, this.CurrentItems.CurrentItem.SupplyId);
                    break;
                case ItemKind.Inventory:
                    this.OpenInventoryModal(this.CurrentItems.CurrentItem.ItemStockPriceSupplies.CurrentItem.ItemId, this.CurrentItems.CurrentItem.SupplyId);
                    break;
                case ItemKind.Action:
                    this.OpenActionModal(this.CurrentItems.CurrentItem.ItemStockPriceSupplies.CurrentItem.ItemId, this.CurrentItems.CurrentItem.SupplyId);
                    break;
                case ItemKind.Maintenance:
                    // Maintenance is opened by the farm group of the row's farm rather than by
                    // supply.
                    LookupFarm currentFarm = this.InstanceFor<LookupFarmDataProvider>(LookupFarmDataProvider.Description).GetEntity(this.CurrentItems.CurrentItem.FarmId);
                    this.OpenMaintenanceModal(this.CurrentItems.CurrentItem.ItemStockPriceSupplies.CurrentItem.ItemId, currentFarm.FarmGroupId);
                    break;
                case ItemKind.InputTransfer:
                case ItemKind.OutputTransfer:
                    this.OpenTransferInvoiceModal(this.CurrentItems.CurrentItem.ItemStockPriceSupplies.CurrentItem.ItemId, this.CurrentItems.CurrentItem.SupplyId);
                    break;
                case ItemKind.Picking:
                    this.OpenPickingModal(this.CurrentItems.CurrentItem.ItemStockPriceSupplies.CurrentItem.ItemId, this.CurrentItems.CurrentItem.SupplyId);
                    break;
            }
        }

        /// <summary>
        /// Ouvre la modal pour la saisie de la facture d'enlèvement
        /// </summary>
        /// <param name="itemId">identifiant de la supply entry</param>
        /// <param name="supplyId">identifiant de l'élement sélectionné dans la grid</param>
        private void OpenPickingModal(Guid itemId, Guid supplyId)
        {
            // The detail control is created once and reused by later openings.
            if (this._harvestInvoiceDetail == null)
            {
                this._harvestInvoiceDetail = new Lanlavik.PV.Core.Economic.Harvest.InputHarvestInvoiceDetail();
                this._harvestInvoiceDetail.Height = 295;
            }

            InputStockPriceHarvestModule.OpenInvoiceModal(this, this._harvestInvoiceDetail, itemId, supplyId);
        }

        /// <summary>
        /// Ouvre la modal pour la saisie de la facture de transfert
        /// </summary>
        /// <param name="itemId">identifiant de la supply entry</param>
        /// <param name="supplyId">identifiant de l'élement sélectionné dans la grid</param>
        private void OpenTransferInvoiceModal(Guid itemId, Guid supplyId)
        {
            InputTransferInvoiceModule transferInvoiceModule = this.InstanceFor<InputTransferInvoiceModule>(InputTransferInvoiceModule.StockDescription);
            // Loaded by id so a movement deleted meanwhile yields an empty list and the message
            // below instead of a failed editor.
            BusinessResult<List<Lanlavik.PV.Common.Economic.Supply.TransferInvoice.TransferInvoice>> result = ServiceProviderHelper<IInputTransferInvoiceService>.Instance.LoadByIds(new List<Guid> { itemId });
            this.CheckBusinessResult(result);

            if (!result.IsSuccess)
            {
                return;
            }

            if (!result.Value.Any())
            {
                DialogBox.ShowMessage(ApplicationResources.Instance.GetString("Core.Economic.Supply.InputStockPriceSupplyForm.MovementNotExist"), MessageBoxButton.OK);
                return;
            }

            transferInvoiceModule.LoadFromEntities(result.Value);
            if (this.transferInvoiceDetail == null)
            {
                this.transferInvoiceDetail = new InputTransferInvoiceDetailControl();
                this.transferInvoiceDetail.Height = 250;
            }

            // Nothing is shown when the loaded transfer cannot become current.
            if (!transferInvoiceModule.CurrentItems.MoveCurrentToFirst())
            {
                return;
            }

            transferInvoiceModule.CurrentItems.CurrentItem.IsSelected = true;

            // Tab index 1 is selected before the modal opens.
            transferInvoiceModule.CurrentTabControlIndex = 1;

            // The line for the supply selected in the grid is made current and scrolled into view;
            // when absent, the first selection is kept.
            TransferInvoiceItemView transferInvoiceItemView = transferInvoiceModule.CurrentItems.CurrentItem.TransferInvoiceItems.FirstOrDefault(line => line.SupplyId == supplyId);

            if (transferInvoiceItemView != null)
            {
                transferInvoiceModule.CurrentItems.CurrentItem.TransferInvoiceItems.MoveCurrentTo(transferInvoiceItemView);
                this.transferInvoiceDetail.xItemSupplyEntryDataGrid.ScrollIntoView(transferInvoiceItemView);
            }

            this.transferInvoiceDetail.DataContext = transferInvoiceModule.CurrentItems;
            using (UIModalForm ui = new UIModalForm(transferInvoiceModule, this.transferInvoiceDetail, ApplicationResources.Instance.GetString("Core.Economic.Supply.InputStockPriceSupplyForm.UpdateTransferInvoiceModal")))
            {
                ui.ShowDialog();
            }
        }

        /// <summary>
        /// Methode permettant d'ouvrir la modal concernant la maintenance
        /// </summary>
        /// <param name="itemId">identifiant de la supply entry</param>
        /// <param name="farmGroupId">identifiant de la ferme du parc material</param>
        private void OpenMaintenanceModal(Guid itemId, Guid farmGroupId)
        {
            InputEquipmentMaintenanceModule inputEquipmentMaintenanceModule = this.InstanceFor<InputEquipmentMaintenanceModule>(InputEquipmentMaintenanceModule.Description);

            inputEquipmentMaintenanceModule.CurrentFarmGroupId = farmGroupId;
            EquipmentMaintenanceFilter equipmentMaintenanceFilter = new EquipmentMaintenanceFilter();
            equipmentMaintenanceFilter.Ids = new HashSet<Guid> { itemId };
            inputEquipmentMaintenanceModule.LoadData(equipmentMaintenanceFilter);

            inputEquipmentMaintenanceModule.CurrentItems.MoveCurrentToFirst();

            InputEquipmentMaintenanceDetailControl equipmentMaintenanceDetail = new InputEquipmentMaintenanceDetailControl();
            equipmentMaintenanceDetail.DataContext = inputEquipmentMaintenanceModule.CurrentItems.CurrentItem;
            equipmentMaintenanceDetail.Module = inputEquipmentMaintenanceModule;
            string windowTitle = ApplicationResources.Instance.GetString("Core.Economic.Supply.InputStockPriceSupplyForm.Maintenance");

            using (UIModalForm supplyPriceModalForm = new UIModalForm(inputEquipmentMaintenanceModule, equipmentMaintenanceDetail, windowTitle))
            {
                supplyPriceModalForm.ShowDialog();
            }
        }

        /// <summary>
        /// Methode permettant d'ouvrir la modal concernant la facture
        /// </summary>
        /// <param name="invoiceId">identifiant de la supplyEntry</param>
        /// <param name="supplyId">identifiant de l'élement sélectionné dans la grid</param>
        private void OpenInvoiceModal(Guid invoiceId, Guid supplyId)
        {
            InputSupplyInvoiceModule supplyInvoiceModule = this.InstanceFor<InputSupplyInvoiceModule>(InputSupplyInvoiceModule.StockDescription);

            BusinessResult<SupplyEntryCollection> result = null;
            // Unlike inventories, the invoice load does not pass the default filter, only the id.
            SupplyEntryFilter supplyEntryFilter = new SupplyEntryFilter() { LoadingLevel = Lanlavik.PV.Common.LoadingLevel.LoadCurrent, IdsToLoad = new List<Guid>() { invoiceId }, SupplyEntryKindInfoLevel = SupplyEntryKindInfoLevel.WithSupplyEntryKindInfoLevel, SupplyEntryInfoLevel = SupplyEntryInfoLevel.WithResDistInformations };
            result = ServiceProviderHelper<IInputSupplyEntryService>.Instance.Load(supplyEntryFilter);

            if (!result.IsSuccess)
            {
                return;
            }

            if (!result.Value.Any())
            {
                DialogBox.ShowMessage(ApplicationResources.Instance.GetString("Core.Economic.Supply.InputStockPriceSupplyForm.MovementNotExist"), MessageBoxButton.OK);
                return;
            }

            supplyInvoiceModule.LoadFromEntities(result.Value);
            if (this.invoiceDetail == null)
            {
                this.invoiceDetail = new InputSupplyInvoiceDetailControl();
                this.invoiceDetail.Height = 295;
            }

            // If no invoice can become current the modal is not opened.
            if (!supplyInvoiceModule.CurrentItems.MoveCurrentToFirst())
            {
                return;
            }

            supplyInvoiceModule.CurrentItems.CurrentItem.IsSelected = true;
            supplyInvoiceModule.CurrentTabControlIndex = 1;

            ItemSupplyEntryView itemSupplyEntryView = supplyInvoiceModule.CurrentItems.CurrentItem.ItemSupplyEntries.FirstOrDefault(entry => entry.SupplyId == supplyId);

            this.invoiceDetail.DataContext = supplyInvoiceModule.CurrentItems;

            if (itemSupplyEntryView != null)
            {
                supplyInvoiceModule.CurrentItems.CurrentItem.ItemSupplyEntries.MoveCurrentTo(itemSupplyEntryView);
                this.invoiceDetail.xItemSupplyEntryDataGrid.ScrollIntoView(itemSupplyEntryView);
            }

            using (UIModalForm ui = new UIModalForm(supplyInvoiceModule, this.invoiceDetail, ApplicationResources.Instance.GetString("Core.Economic.Supply.InputStockPriceSupplyForm.UpdateInvoiceModal")))
            {
                ui.ShowDialog();
            }
        }

        /// <summary>
        /// Methode permettant d'ouvrir la modal concernant l'inventaire
        /// Sur le même principe que la fonction OpenInvoice
        /// </summary>
        /// <param name="inventoryId">identifiant de la supplyEntry</param>
        /// <param name="supplyId">identifiant de l'élement sélectionné dans la grid</param>
        private void OpenInventoryModal(Guid inventoryId, Guid supplyId)
        {
            InputSupplyInventoryModule supplyInventoryModule = this.InstanceFor<InputSupplyInventoryModule>(InputSupplyInventoryModule.InventoryDescription);

            BusinessResult<SupplyEntryCollection> result = null;
            // The inventory load also carries the default filter, so an inventory outside it may
            // come back empty and show the "movement does not exist" message.
            SupplyEntryFilter supplyEntryFilter = new SupplyEntryFilter() { DefaultFilterSettings = this.DefaultFilter, LoadingLevel = Lanlavik.PV.Common.LoadingLevel.LoadCurrent, IdsToLoad = new List<Guid>() { inventoryId }, SupplyEntryKindInfoLevel = SupplyEntryKindInfoLevel.WithSupplyEntryKindInvInfoLevel, SupplyEntryInfoLevel = SupplyEntryInfoLevel.WithResDistInformations };
            result = ServiceProviderHelper<IInputSupplyEntryService>.Instance.Load(supplyEntryFilter);

            if (!result.IsSuccess)
            {
                return;
            }

            if (!result.Value.Any())
            {
                DialogBox.ShowMessage(ApplicationResources.Instance.GetString("Core.Economic.Supply.InputStockPriceSupplyForm.MovementNotExist"), MessageBoxButton.OK);
                return;
            }

            supplyInventoryModule.LoadFromEntities(result.Value);
            if (this.inventoryDetail == null)
            {
                this.inventoryDetail = new InputSupplyInventoryDetailControl();
                this.inventoryDetail.Height = 395;
            }

            if (!supplyInventoryModule.CurrentItems.MoveCurrentToFirst())
            {
                return;
            }

            supplyInventoryModule.CurrentItems.CurrentItem.IsSelected = true;
            supplyInventoryModule.CurrentTabControlIndex = 1;

            ItemSupplyEntryView itemSupplyEntryView = supplyInventoryModule.CurrentItems.CurrentItem.ItemSupplyEntries.FirstOrDefault(entry => entry.SupplyId == supplyId);

            // The inventory control is bound to the current item, whereas the invoice and transfer
            // controls are bound to the collection.
            this.inventoryDetail.DataContext = supplyInventoryModule.CurrentItems.CurrentItem;

            if (itemSupplyEntryView != null)
            {
                supplyInventoryModule.CurrentItems.CurrentItem.ItemSupplyEntries.MoveCurrentTo(itemSupplyEntryView);
                this.inventoryDetail.xItemSupplyInventoryDataGrid.ScrollIntoView(itemSupplyEntryView);
            }

            // This modal is not wrapped in a using block, unlike the invoice and transfer ones.
            UIModalForm ui = new UIModalForm(supplyInventoryModule, this.inventoryDetail, ApplicationResources.Instance.GetString("Core.Economic.Supply.InputSupplyInventoryForm.UpdateInventoryModal"));
            ui.ShowDialog();
        }

        /// <summary>
        /// Methode permettant d'ouvrir la modal concernant l'action
        /// </summary>
        /// <param name="actionId">identifiant de l'action</param>
        /// <param name="supplyId">identifiant de la supply sous l'action</param>
        private void OpenActionModal(Guid actionId, Guid supplyId)
        {
            BusinessResult businessResult;
            // Loaded with supply doses, distribution and diagnosis info because the action editor
            // needs them.
            ActionCollection actions = ServiceProviderHelper<IInputActionService>.Instance.LoadActions(new List<Guid> { actionId }, LoadingLevel.LoadCurrent, ActionInfoLevels.WithDefaultSettings | ActionInfoLevels.WithActionSuppliesDose | ActionInfoLevels.WithActionResDist, new ActionFilter { WithDiagnosisInfo = true }, out businessResult);

            if (!businessResult.IsSuccess)
            {
                return;
            }

            if (!actions.Any())
            {
                DialogBox.ShowMessage(ApplicationResources.Instance.GetString("Core.Economic.Supply.InputStockPriceSupplyForm.MovementNotExist"), MessageBoxButton.OK);
                return;
            }

            // Chargement des infos spécifiques des actions et lookups
            InputActionModule actionModule = this.GetActionModule(supplyId, actions, businessResult);
            this.InitActionDetail(actionModule);

            UIModalForm ui = new UIModalForm(actionModule, this.actionDetail, ApplicationResources.Instance.GetString("Core.Action.InputActionForm.UpdateActionModalTitle"));
            ui.ShowDialog();
        }

        /// <summary>
        /// Commande d'ouverture du détail du prix moyen
        /// </summary>
        public ViewCommand WAPDetailCommand
        {
            get
            {
                return this.GetValue(WAPDetailCommandProperty);
            }
        }

        /// <summary>
        /// Déclaration de la propriété WAPDetail
        /// </summary>
        public static readonly ViewBase<ListOfEntities<StockPriceSupply>>.ViewCommandProperty<InputStockPriceSupplyModule> WAPDetailCommandProperty = new ViewBase<ListOfEntities<StockPriceSupply>>.ViewCommandProperty<InputStockPriceSupplyModule>(
            "WAPDetailCommand", WAPDetailCommandProperty_Execute);

        /// <summary>
        /// Exécution de la commande d'ouverture du détail du prix moyen
        /// </summary>
        /// <param name="sender">Commande</param>
        /// <param name="e">Paramètres de l'événement</param>
        private static void WAPDetailCommandProperty_Execute(
            object sender,
            ViewCommandExecutedEventArgs<InputStockPriceSupplyModule> e)
        {
            // Does nothing when no row is current.
            StockPriceSupplyView stock = e.EntityView.CurrentItems == null ? null : e.EntityView.CurrentItems.CurrentItem;

            if (stock != null)
            { 
                InputComputeSupplyPriceModule inputComputeSupplyPriceModule = new InputComputeSupplyPriceModule();
                inputComputeSupplyPriceModule.SupplyId = stock.SupplyId;
                inputComputeSupplyPriceModule.HarvestYearId = stock.HarvestYearId;
                inputComputeSupplyPriceModule.FarmId = stock.FarmId;
                inputComputeSupplyPriceModule.LoadData();

                DisplayComputeSupplyPriceDetailControl displayComputeSupplyPriceDetail = new DisplayComputeSupplyPriceDetailControl();
                displayComputeSupplyPriceDetail.DataContext = inputComputeSupplyPriceModule.CurrentItem;
                string windowTitle = ApplicationResources.Instance.GetString("Core.Economic.Supply.DisplayComputeSupplyPriceDetailControl.Title", stock.SupplyName);

                using (UIModalForm supplyPriceModalForm = new UIModalForm(inputComputeSupplyPriceModule, displayComputeSupplyPriceDetail, windowTitle))
                {
                    // The price detail is shown with a Cancel button only.
                    supplyPriceModalForm.ShowDialog(DialogHostButton.Cancel);
                }
            }
        }
        #endregion

        #region Méthodes Privées

        /// <summary>
        /// Gérer l'action dans un onglet séparé
        /// </summary>
        /// <param name="supplyId">id de la supply</param>
        /// <param name="actions">liste des actions chargé par le service</param>
        /// <param name="businessResult">résultat du service</param>
        /// <returns>la moodale de l'action à afficher</returns>
        private InputActionModule GetActionModule(Guid supplyId, ActionCollection actions, BusinessResult businessResult)
        {
            InputActionModule actionModule = this.InstanceFor<InputActionModule>(InputActionModule.ModaleDescription);
            // The supply target lookup of the shared modal action module is cleared so values from
            // a previous opening are not reused.
            actionModule.InstanceFor<LookupActionSupplyTargetDataProvider>(LookupActionSupplyTargetDataProvider.Description).Clear();
            if (actionModule.ActionFilter == null)
            {
                actionModule.ActionFilter = new ActionFilter();
            }

            // The action module takes this screen's default filter before loading the entities.
            actionModule.DefaultFilter = this.DefaultFilter;
            actionModule.LoadFromEntities(actions);
            actionModule.InitializeActionLookups(actions, businessResult);
            actionModule.CurrentItems.MoveCurrentToFirst();
            actionModule.CurrentTabControlIndex = 1;

            // get current entry
            ActionSupplyView supply = actionModule.CurrentItems.CurrentItem.ActionSupplies.FirstOrDefault(actionSupply => actionSupply.ProdFactId == supplyId);

            if (supply != null)
            {
                actionModule.CurrentItems.CurrentItem.ActionSupplies.MoveCurrentTo(supply);
            }

            return actionModule;
        }

        /// <summary>
        /// initialiser la form de detail de l'action
        /// </summary>
        /// <param name="inputActionModule">module d'action selectionnée</param>
        private void InitActionDetail(InputActionModule inputActionModule)
        {
            if (this.actionDetail == null)
            {
                this.actionDetail = new InputActionDetailControl();
            }

            this.actionDetail.Module = inputActionModule;
            // Marks the action module as running inside a modal form.
            this.actionDetail.Module.States.Include(CommonStates.UIModaleFormState);

            this.actionDetail.DataContext = inputActionModule.CurrentItems;
        }

        /// <summary>
        /// Détermine si la commande de modification peut être exécutée.
        /// </summary>
        /// <param name="sender">Donnée appelante.</param>
        /// <param name="e">Paramètre de l'appel de commande.</param>
        private static void ModifyCommandProperty_CanExecute(
            object sender,
            ViewCommandCanExecuteEventArgs<InputStockPriceSupplyModule> e)
        {
            e.CanExecute = e.EntityView.ModifyCanExecute();
        }

        /// <summary>
        /// permet de savoir si la touche entrée est active
        /// </summary>
        /// <returns>retourn true si le bouton est actif</returns>
        private bool ModifyCanExecute()
        {
            // No row, no loaded movements, no current movement, or a None or InitialStock movement
            // means nothing can be opened.
            if (this.CurrentItems.CurrentItem == null || this.CurrentItems.CurrentItem.ItemStockPriceSupplies == null || this.CurrentItems.CurrentItem.ItemStockPriceSupplies.CurrentItem == null || this.CurrentItems.CurrentItem.ItemStockPriceSupplies.CurrentItem.ItemKind == ItemKind.None || this.CurrentItems.CurrentItem.ItemStockPriceSupplies.CurrentItem.ItemKind == ItemKind.InitialStock)
            {
                return false;
            }

            // droit sur les actions
            if (this.CurrentItems.CurrentItem.ItemStockPriceSupplies.CurrentItem.ItemKind == ItemKind.Action)
            {
                Lanlavik.Rights.Function function = FunctionManager.Instance.GetFunction("99");

                // The action right 99 blocks only when it exists and is None; an unknown function
                // allows the command.
                if (function != null && function.RightType == Lanlavik.Rights.RightType.None)
                {
                    return false;
                }
            }

            // droit sur les maintenances matériel
            if (this.CurrentItems.CurrentItem.ItemStockPriceSupplies.CurrentItem.ItemKind == ItemKind.Maintenance)
            {
                Lanlavik.Rights.Function function = FunctionManager.Instance.GetFunction("285");

                // Same rule for maintenance with right 285.
                if (function != null && function.RightType == Lanlavik.Rights.RightType.None)
                {
                    return false;
                }
            }

            return true;
        }
        #endregion

        #region RetrieveSupplyPricesCommand
        /// <summary>
        /// Commande pour mettre à jour les données selectionnées ou toutes par défaut
        /// </summary>
        public ViewCommand RetrieveSupplyPricesCommand
        {
            get
            {
                return this.GetValue(RetrieveSupplyPricesCommandProperty);
            }
        }

        /// <summary>
        /// Description de la propriété RetrieveSupplyPricesCommand
        /// </summary>
        public static readonly ViewBase<ListOfEntities<StockPriceSupply>>.ViewCommandProperty<InputStockPriceSupplyModule> RetrieveSupplyPricesCommandProperty = new ViewBase<ListOfEntities<StockPriceSupply>>.ViewCommandProperty<InputStockPriceSupplyModule>(
            "RetrieveSupplyPricesCommand",
            RetrieveSupplyPricesCommandProperty_Execute);

        /// <summary>
        /// Executer la commande RetrieveSupplyPricesCommand
        /// </summary>
        /// <param name="sender">Objet permettant la commande</param>
        /// <param name="e">Argument de l'évenement</param>
        private static void RetrieveSupplyPricesCommandProperty_Execute(object sender, ViewCommandExecutedEventArgs<InputStockPriceSupplyModule> e)
        {
            // Pending edits are saved first; a failed save aborts copying prices.
            if (!e.EntityView.Manager.SaveExecutedDefault(e.EntityView))
            {
                return;
            }

            // récupère l'identifiant du HarvestYear
            Guid previousHarvestYearId = e.EntityView.InstanceFor<LookupHarvestYearDataProvider>(LookupHarvestYearDataProvider.ApplicationDescription).GetHarvestYear(e.EntityView.DefaultFilter.HarvestYearId, NavigationMode.Previous, false);

            // Si Identifiant nul ou égal au harvestYear on ne peut pas retrouver les prix
            if (GuidHelper.IsNullOrEmpty(previousHarvestYearId) || GuidHelper.IsEqual(previousHarvestYearId, e.EntityView.DefaultFilter.HarvestYearId))
            {
                DialogBox.ShowMessage("Core.Economic.Supply.InputStockPriceSupplyForm.RetrieveStockPriceSupplyFailedMessage", MessageBoxButton.OK);
                return;
            }

            // Lookup du HarvestYear précédent et du HarvestYear courant
            LookupHarvestYear currentHarvestYear = e.EntityView.InstanceFor<LookupHarvestYearDataProvider>(LookupHarvestYearDataProvider.ApplicationDescription).GetEntity(previousHarvestYearId);
            LookupHarvestYear previousHarvestYear = e.EntityView.InstanceFor<LookupHarvestYearDataProvider>(LookupHarvestYearDataProvider.ApplicationDescription).GetEntity(e.EntityView.DefaultFilter.HarvestYearId);

            // On demande confirmation de la mise à jour
            if (DialogBox.ShowMessage("Core.Economic.Supply.InputStockPriceSupplyForm.ConfirmRetrieveStockPriceSupply"
                , MessageBoxButton.YesNo
                , currentHarvestYear.YearId
                , previousHarvestYear.YearId) == MessageBoxResult.No)
            {
                return;
            }

            // Only supplies currently listed are updated, so the user's filter limits the copy.
            List<Guid> stockPriceSupplies = e.EntityView.CurrentItems.Select(supplyPriceItem => supplyPriceItem.SupplyId).ToList();

            // Appel service de mise à jour des supply prices suivant filtre et harvestYear précédent
            BusinessResult result = ServiceProviderHelper<IInputStockPriceSupplyService>.Instance.RetrieveSupplyPrices(stockPriceSupplies, e.EntityView.DefaultFilter, previousHarvestYearId);

            // Résultat de l'enregistrement
            if (!e.EntityView.CheckBusinessResult(result))
            {
                return;
            }

            // Full reload so the copied prices and derived totals are displayed.
            e.EntityView.LoadData();
        }
        #endregion

        #region Méthodes privées statiques
        private bool _lockSave = false;

        /// <summary>
        /// Retrouve l'index du stock correspondant à la supply et à la ferme
        /// </summary>
        /// <param name="supplyId">Identifiant de la supply</param>
        /// <param name="farmId">Ferme du supply</param>
        /// <param name="items">Liste des stocks à considérer</param>
        /// <returns>L'index du stock contenant la supply</returns>
        private static int GetIndexOfStockSupplyView(Guid supplyId, Guid farmId, ListView<StockPriceSupplyView> items)
        {
            StockPriceSupplyView stockView = items.FirstOrDefault(stock => stock.SupplyId == supplyId && stock.FarmId == farmId);
            if (stockView != null)
            {
                // Returns the position in the list, or -1 when the supply and farm pair is not
                // displayed.
                return items.IndexOf(stockView);
            }

            return -1;
        }

        #endregion

        /// <summary>
        /// Permet de modifier un stock spécifique
        /// </summary>
        /// <param name="newStock">Entité du stock à mettre à jour</param>
        /// <param name="items">Liste des stocks à considérer</param>
        /// <param name="stockFilter">Filtre donnant les contraintes</param>
        private void UpdateStock(StockPriceSupply newStock, ListView<StockPriceSupplyView> items, StockPriceSupplyFilter stockFilter)
        {
            // Raises the flag read by Manager_SaveExecuted so that removing and re-adding rows
            // during a refresh does not start a price save; it is reset at the end of the method,
            // so an exception in between leaves saving blocked.
            this._lockSave = true;

            // A stock row is identified by the pair supply and farm, not by supply alone, because
            // the same supply can appear once per farm.
            int indexSupplyToRefresh = GetIndexOfStockSupplyView(newStock.SupplyId, newStock.FarmId, items);
            // The row is shown when the "only used supplies" option is off, or when the reloaded
            // stock is used; a row that becomes unused is therefore dropped from the list rather
            // than updated.
            bool hasToStockBeShown = !stockFilter.StockPriceSupplyFilterSettings.IsOnlySupplyUsed || newStock.IsSupplyUsed;

            // Remove-then-add replaces the old row even when nothing else changed; -1 means the
            // stock was not displayed yet and is simply added if it must be shown.
            if (indexSupplyToRefresh != -1)
            {
                items.RemoveAt(indexSupplyToRefresh);
            }

            if (hasToStockBeShown)
            {
                // Added without moving the current position, so the selection is restored
                // afterwards by SetCurrentStockAfterUpdate rather than jumping to the new row.
                items.AddEntityWithoutMove(newStock);
            }

            this._lockSave = false;
        }
    }
}
