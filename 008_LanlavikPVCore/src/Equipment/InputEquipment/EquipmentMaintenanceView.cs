namespace Lanlavik.PV.Core.Equipment.InputEquipment
{
    using System;
    using System.CodeDom.Compiler;
    using System.Collections.Generic;
    using System.Globalization;
    using System.Linq;
    using System.ServiceModel;
    using System.Text;
    using System.Windows;
    using Lanlavik;
    using Lanlavik.Collections;
    using Lanlavik.ComponentModel;
    using Lanlavik.Data;
    using Lanlavik.IC.Common.Linq;
    using Lanlavik.PV.Common;
    using Lanlavik.PV.Common.Equipment;
    using Lanlavik.PV.Common.List.Operation;
    using Lanlavik.PV.Common.Right;
    using Lanlavik.PV.Common.Supply;
    using Lanlavik.PV.Common.Third;
    using Lanlavik.PV.Common.Third.ExternalThird;
    using Lanlavik.PV.Core.List.Operation;
    using Lanlavik.PV.Core.Supply;
    using Lanlavik.PV.Core.Third;
    using Lanlavik.PV.Core.Third.ExternalThird;
    using Lanlavik.Rights;
    using Lanlavik.ServiceModel;
    using Lanlavik.Windows;
    using Lanlavik.Windows.Data;
    using Lanlavik.Windows.Data.PropertyDescription;
    using Lanlavik.Windows.Input;
    using Lanlavik.Windows.Rights;
    using FunctionManager = global::Lanlavik.Windows.Rights.FunctionManager;


    public class EquipmentMaintenanceView : EntityViewBase<EquipmentMaintenance>
    {
        public static readonly ViewValueProperty<EquipmentMaintenanceView, Nullable<decimal>> TotalCostProperty = new ViewValueProperty<EquipmentMaintenanceView, Nullable<decimal>>("TotalCost");
        public static readonly ViewCommandProperty<EquipmentMaintenanceView> UpdateTotalCostCommandProperty = new ViewCommandProperty<EquipmentMaintenanceView>("UpdateTotalCostCommand", UpdateTotalCostCommand_Execute);

        #region Static constructor (EquipmentMaintenanceView)
        #region Generated code (EquipmentMaintenanceView)
        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityInstanceProperty<EquipmentMaintenance, EquipmentMaintenanceView> EquipmentMaintenanceViewInstance = new EntityInstanceProperty<EquipmentMaintenance, EquipmentMaintenanceView>();

        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityValueProperty<EquipmentMaintenance, EquipmentMaintenanceView, System.Guid> IdProperty = new EntityValueProperty<EquipmentMaintenance, EquipmentMaintenanceView, System.Guid>("Id");

        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityValueProperty<EquipmentMaintenance, EquipmentMaintenanceView, System.String> CommentProperty = new EntityValueProperty<EquipmentMaintenance, EquipmentMaintenanceView, System.String>("Comment");

        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityValueProperty<EquipmentMaintenance, EquipmentMaintenanceView, System.Nullable<System.Int32>> DurationProperty = new EntityValueProperty<EquipmentMaintenance, EquipmentMaintenanceView, System.Nullable<System.Int32>>("Duration");

        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityValueProperty<EquipmentMaintenance, EquipmentMaintenanceView, System.Guid> EquipmentIdProperty = new EntityValueProperty<EquipmentMaintenance, EquipmentMaintenanceView, System.Guid>("EquipmentId");

        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityValueProperty<EquipmentMaintenance, EquipmentMaintenanceView, System.Guid> HarvestYearIdProperty = new EntityValueProperty<EquipmentMaintenance, EquipmentMaintenanceView, System.Guid>("HarvestYearId");

        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityValueProperty<EquipmentMaintenance, EquipmentMaintenanceView, System.Guid> OperationIdProperty = new EntityValueProperty<EquipmentMaintenance, EquipmentMaintenanceView, System.Guid>("OperationId");

        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityValueProperty<EquipmentMaintenance, EquipmentMaintenanceView, System.Nullable<System.DateTime>> OrderDateProperty = new EntityValueProperty<EquipmentMaintenance, EquipmentMaintenanceView, System.Nullable<System.DateTime>>("OrderDate");

        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityValueProperty<EquipmentMaintenance, EquipmentMaintenanceView, System.Nullable<System.DateTime>> StartingDateProperty = new EntityValueProperty<EquipmentMaintenance, EquipmentMaintenanceView, System.Nullable<System.DateTime>>("StartingDate");

        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityValueProperty<EquipmentMaintenance, EquipmentMaintenanceView, System.Nullable<System.Int32>> StatusIdProperty = new EntityValueProperty<EquipmentMaintenance, EquipmentMaintenanceView, System.Nullable<System.Int32>>("StatusId");

        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityReferenceProperty<EquipmentMaintenance, EquipmentMaintenanceView, EquipmentMaintenanceSupplier, EquipmentMaintenanceSupplierView> SupplierProperty = new EntityReferenceProperty<EquipmentMaintenance, EquipmentMaintenanceView, EquipmentMaintenanceSupplier, EquipmentMaintenanceSupplierView>("Supplier");

        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityListProperty<EquipmentMaintenance, EquipmentMaintenanceView, EquipmentMaintenanceFarmLabor, EquipmentMaintenanceFarmLaborView> FarmLaborsProperty = new EntityListProperty<EquipmentMaintenance, EquipmentMaintenanceView, EquipmentMaintenanceFarmLabor, EquipmentMaintenanceFarmLaborView>("FarmLabors");

        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityListProperty<EquipmentMaintenance, EquipmentMaintenanceView, EquipmentMaintenanceSupply, EquipmentMaintenanceSupplyView> SuppliesProperty = new EntityListProperty<EquipmentMaintenance, EquipmentMaintenanceView, EquipmentMaintenanceSupply, EquipmentMaintenanceSupplyView>("Supplies");

        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityReferenceProperty<EquipmentMaintenance, EquipmentMaintenanceView, EquipmentMaintenanceDepreciation, EquipmentMaintenanceDepreciationView> DepreciationProperty = new EntityReferenceProperty<EquipmentMaintenance, EquipmentMaintenanceView, EquipmentMaintenanceDepreciation, EquipmentMaintenanceDepreciationView>("Depreciation");

        #endregion Generated code (EquipmentMaintenanceView)

        static EquipmentMaintenanceView()
        {
            EquipmentMaintenanceViewInstance.SetDefaultValues += new EventHandler<EntityInstancePropertySetDefaultValuesEventArgs<EquipmentMaintenance, EquipmentMaintenanceView>>(EquipmentMaintenanceViewInstance_SetDefaultValues);

            StartingDateProperty.Changed += StartingDateProperty_Changed;
            OperationIdProperty.Changed += OperationIdProperty_Changed;
            EquipmentMaintenanceSupplierView.CostProperty.Changed += SupplierCostProperty_Changed;
            FarmLaborsProperty.DeleteItems += FarmLaborsProperty_DeleteItems;
            SuppliesProperty.DeleteItems += SuppliesProperty_DeleteItems;
            EquipmentMaintenanceSupplyView.SupplyIdProperty.Changed += SupplySupplyIdProperty_Changed;
            EquipmentMaintenanceSupplyView.QuantityProperty.Changed += SupplyQuantityProperty_Changed;
            EquipmentMaintenanceFarmLaborView.FarmLaborIdProperty.Changed += FarmLaborFarmLaborIdProperty_Changed;
            EquipmentMaintenanceFarmLaborView.DurationProperty.Changed += FarmLaborDurationProperty_Changed;
        }

        private static void FarmLaborDurationProperty_Changed(object sender, UpdatablePropertyChangedEventArgs<EquipmentMaintenanceFarmLabor, EquipmentMaintenanceFarmLaborView, Int32?> e)
        {
            e.EntityView.Parent.ClearTotalCost();
        }

        private static void FarmLaborFarmLaborIdProperty_Changed(object sender, UpdatablePropertyChangedEventArgs<EquipmentMaintenanceFarmLabor, EquipmentMaintenanceFarmLaborView, Guid> e)
        {
            e.EntityView.Parent.ClearTotalCost();
        }

        private static void FarmLaborsProperty_DeleteItems(object sender, DeleteItemsEventArgs<EquipmentMaintenanceFarmLaborView> e)
        {
            e.DeleteItems.First().Parent.ClearTotalCost();
        }

        private static void SupplyQuantityProperty_Changed(object sender, UpdatablePropertyChangedEventArgs<EquipmentMaintenanceSupply, EquipmentMaintenanceSupplyView, Nullable<decimal>> e)
        {
            e.EntityView.Parent.ClearTotalCost();
        }

        private static void SupplySupplyIdProperty_Changed(object sender, UpdatablePropertyChangedEventArgs<EquipmentMaintenanceSupply, EquipmentMaintenanceSupplyView, Guid> e)
        {
            e.EntityView.Parent.ClearTotalCost();
        }

        private static void SuppliesProperty_DeleteItems(object sender, DeleteItemsEventArgs<EquipmentMaintenanceSupplyView> e)
        {
            e.DeleteItems.First().Parent.ClearTotalCost();
        }

        private static void SupplierCostProperty_Changed(object sender, UpdatablePropertyChangedEventArgs<EquipmentMaintenanceSupplier, EquipmentMaintenanceSupplierView, Nullable<decimal>> e)
        {
            e.EntityView.Parent.ClearTotalCost();
        }

        private static void OperationIdProperty_Changed(object sender, UpdatablePropertyChangedEventArgs<EquipmentMaintenance, EquipmentMaintenanceView, Guid> e)
        {
            e.EntityView.ClearTotalCost();
        }

        private static void StartingDateProperty_Changed(object sender, UpdatablePropertyChangedEventArgs<EquipmentMaintenance, EquipmentMaintenanceView, Nullable<DateTime>> e)
        {
            e.EntityView.ClearTotalCost();
        }

        #region Events

        private static void EquipmentMaintenanceViewInstance_SetDefaultValues(object sender, EntityInstancePropertySetDefaultValuesEventArgs<EquipmentMaintenance, EquipmentMaintenanceView> e)
        {
            e.NewEntity.Depreciation = new EquipmentMaintenanceDepreciation();
        }

        #endregion
        #endregion

        #region Constructors

        public EquipmentMaintenanceView()
        {
        }

        #region Generated code (EquipmentMaintenanceView)

        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public System.Guid Id
        {
            get
            {
                return GetValue(IdProperty);
            }
            set
            {
                SetValue(IdProperty, value);
            }
        }

        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public System.String Comment
        {
            get
            {
                return GetValue(CommentProperty);
            }
            set
            {
                SetValue(CommentProperty, value);
            }
        }

        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public System.Nullable<System.Int32> Duration
        {
            get
            {
                return GetValue(DurationProperty);
            }
            set
            {
                SetValue(DurationProperty, value);
            }
        }

        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public System.Guid EquipmentId
        {
            get
            {
                return GetValue(EquipmentIdProperty);
            }
            set
            {
                SetValue(EquipmentIdProperty, value);
            }
        }

        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public System.Guid HarvestYearId
        {
            get
            {
                return GetValue(HarvestYearIdProperty);
            }
            set
            {
                SetValue(HarvestYearIdProperty, value);
            }
        }

        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public System.Guid OperationId
        {
            get
            {
                return GetValue(OperationIdProperty);
            }
            set
            {
                SetValue(OperationIdProperty, value);
            }
        }

        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public System.Nullable<System.DateTime> OrderDate
        {
            get
            {
                return GetValue(OrderDateProperty);
            }
            set
            {
                SetValue(OrderDateProperty, value);
            }
        }

        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public System.Nullable<System.DateTime> StartingDate
        {
            get
            {
                return GetValue(StartingDateProperty);
            }
            set
            {
                SetValue(StartingDateProperty, value);
            }
        }

        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public System.Nullable<System.Int32> StatusId
        {
            get
            {
                return GetValue(StatusIdProperty);
            }
            set
            {
                SetValue(StatusIdProperty, value);
            }
        }

        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public EquipmentMaintenanceSupplierView Supplier
        {
            get
            {
                return GetValue(SupplierProperty);
            }
        }

        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public Lanlavik.Windows.Data.ListView<EquipmentMaintenanceFarmLaborView> FarmLabors
        {
            get
            {
                return GetValue(FarmLaborsProperty);
            }
        }

        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public Lanlavik.Windows.Data.ListView<EquipmentMaintenanceSupplyView> Supplies
        {
            get
            {
                return GetValue(SuppliesProperty);
            }
        }

        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public EquipmentMaintenanceDepreciationView Depreciation
        {
            get
            {
                return GetValue(DepreciationProperty);
            }
        }
        #endregion Generated code (EquipmentMaintenanceView)

        #endregion Constructors

        #region Properties

        #region Label Properties

        public string SuppliesLabel
        {
            get
            {
                var result = new StringBuilder();
                for (int i = 0; i < Supplies.Count; i++)
                {
                    result.Append(Module.InstanceFor<LookupSupplyDataProvider>().GetEntity(Supplies[i].SupplyId)?.Name);
                    if (i < Supplies.Count - 1)
                    {
                        result.AppendLine();
                    }
                }
                return result.ToString();
            }
        }

        public string SupplierLabel
        {
            get
            {
                if (!Supplier.SupplierId.HasValue)
                {
                    return string.Empty;
                }

                var result = new StringBuilder();
                result.Append(Module.InstanceFor<LookupExternalThirdDataProvider>().GetEntity(Supplier.SupplierId.Value)?.FirstName);
                result.Append(" ");
                result.Append(Module.InstanceFor<LookupExternalThirdDataProvider>().GetEntity(Supplier.SupplierId.Value)?.Name);
                return result.ToString();
            }
        }

        public string TotalCostLabel
        {
            get
            {
                if (!TotalCost.HasValue)
                {
                    return null;
                }
                else
                {
                    return string.Format(CultureInfo.CurrentCulture, "{0:###,###,##0.00} {1}", TotalCost.Value, FunctionManager.Instance.GetSolutionMainCurrencySymbol().CurrencySymbol);
                }
            }
        }

        public string QuantitiesLabel
        {
            get
            {
                var result = new StringBuilder();
                for (int i = 0; i < Supplies.Count; i++)
                {
                    result.Append(Supplies[i].Quantity.HasValue
                                      ? String.Format(CultureInfo.CurrentCulture, "{0:0.##}", Supplies[i].Quantity.Value)
                                      : "0");
                    result.Append(" ");
                    result.Append(Supplies[i].UnitName);
                    if (i < Supplies.Count - 1)
                    {
                        result.AppendLine();
                    }
                }
                return result.ToString();
            }
        }

        public string OperationLabel
        {
            get
            {
                LookupOperation lookup = Module.InstanceFor<LookupOperationDataProvider>().GetEntity(this.OperationId);
                if (lookup != null)
                {
                    return lookup.Name;
                }
                return string.Empty;
            }
        }

        public string FarmLaborsLabel
        {
            get
            {
                var result = new StringBuilder();
                for (int i = 0; i < FarmLabors.Count; i++)
                {
                    result.Append(Module.InstanceFor<LookupThirdDataProvider>().GetEntity(FarmLabors[i].FarmLaborId)?.FirstName + " " + Module.InstanceFor<LookupThirdDataProvider>().GetEntity(FarmLabors[i].FarmLaborId)?.Name);
                    if (i < FarmLabors.Count - 1)
                    {
                        result.AppendLine();
                    }
                }
                return result.ToString();
            }
        }

        public string StatusToolTip
        {
            get
            {
                if (!this.StatusId.HasValue)
                {
                    return string.Empty;
                }
                return this.StatusId.Value.GetValueOfEnum<Status>().GetResourceString();
            }
        }
        #endregion Label Properties

        #region TotalCost
        [DependOn("OperationId")]
        public RightType DepreciationRightType
        {
            get
            {
                if (GuidHelper.IsNullOrEmpty(this.OperationId))
                {
                    return RightType.Hidden;
                }
                var functionDepreciation = FunctionManager.Instance.GetFunction("143");
                if (functionDepreciation == null || functionDepreciation.RightType == RightType.Hidden)
                {
                    return RightType.Hidden;
                }

                LookupOperation lookupOperation = Module.InstanceFor<LookupOperationDataProvider>().GetEntity(this.OperationId);
                if (lookupOperation == null)
                {
                    return RightType.Hidden;
                }

                if (!lookupOperation.IsDepreciable)
                {
                    return RightType.Hidden;
                }

                return RightType.ReadWrite;
            }
        }
        public Nullable<decimal> TotalCost
        {
            get { return GetValue(TotalCostProperty); }
            set { SetValue(TotalCostProperty, value); }
        }

        public void ClearTotalCost()
        {
            this.TotalCost = null;
        }

        public void UpdateTotalCost()
        {
            var entity = UpdatingEntity.Clone();
            entity.Depreciation = null;

            if (entity.Supplies != null)
            {
                entity.Supplies.RemoveAll(item => item.SupplyId == Guid.Empty);
            }
            if (entity.FarmLabors != null)
            {
                entity.FarmLabors.RemoveAll(item => item.FarmLaborId == Guid.Empty);
            }

            var result = ServiceProviderHelper<IInputEquipmentMaintenanceService>.Instance.ComputeMaintenanceCost(entity.Id.Yield().ToList(), entity.Yield().ToList(), null);
            this.CheckBusinessResult(result);
            TotalCost = result.Value[0].Item2;
        }

        public bool CanExecuteUpdateTotalCost()
        {
            return !TotalCost.HasValue;
        }

        [DependOn("TotalCost")]
        public RightType UpdateTotalCostButtonRightType
        {
            get
            {
                if (CanExecuteUpdateTotalCost())
                {
                    return RightType.ReadWrite;
                }
                return RightType.ReadOnly;
            }
        }

        [DependOn("TotalCost")]
        public ViewCommand UpdateTotalCostCommand
        {
            get { return GetValue(UpdateTotalCostCommandProperty); }
        }

        private static void UpdateTotalCostCommand_Execute(object sender, ViewCommandExecutedEventArgs<EquipmentMaintenanceView> e)
        {
            e.EntityView.UpdateTotalCost();
        }
        #endregion TotalCost

        [DependOn("TotalCost")]
        [DependOn("Depreciation.HarvestYearCount")]
        public string DepreciationPerYear
        {
            get
            {
                if (this.TotalCost.GetValueOrDefault() == 0)
                {
                    return string.Empty;
                }
                var harvestYearCount = this.Depreciation?.HarvestYearCount.GetValueOrDefault(0);
                if (harvestYearCount == 0)
                {
                    return string.Empty;
                }
                var depreciationPerYear = this.TotalCost / harvestYearCount;
                return ApplicationResources.Instance.GetString("Core.Equipment.EquipmentMaintenance.DepreciationPerYear", string.Format(CultureInfo.CurrentCulture, "{0:N}", depreciationPerYear), PVContextManager.GetCountryInfoFunction().MainCurrency.CurrencySymbol);
            }
        }
        #endregion Properties
    }
}
