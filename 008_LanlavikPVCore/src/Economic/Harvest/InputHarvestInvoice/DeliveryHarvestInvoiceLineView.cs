/*
 * Editable view over one delivery invoice line that keeps Quantity, UnitPrice and a view-only
 * TotalPrice consistent and passes each edit up to the owning invoice's total. The static
 * constructor wires the change handlers once for the type. Editing Quantity or UnitPrice
 * recomputes TotalPrice, editing TotalPrice back-computes UnitPrice, and each handler then asks
 * Parent to re-sum. New lines get a fresh Id and an empty characteristic list, and loaded lines
 * get their total computed on initialization. Display properties look up the linked harvest
 * movement by HarvestMovementId and are refreshed when that id changes.
 */
using System;
using Lanlavik.Data;
using Lanlavik.Rights;
using Lanlavik.Windows.Data;
using Lanlavik.PV.Common.Harvest.Characteristic;
using Lanlavik.Windows.Data.PropertyDescription;
using Lanlavik.PV.Core.Harvest.Characteristic.InputCharacteristic;
using Lanlavik.PV.Core.Action;
using Lanlavik.PV.Core.List.Unit;

namespace Lanlavik.PV.Core.Economic.Harvest.InputHarvestInvoice
{
    public class DeliveryHarvestInvoiceLineView : EntityViewBase<DeliveryHarvestInvoiceLine>
    {
        public static readonly EntityInstanceProperty<DeliveryHarvestInvoiceLine, DeliveryHarvestInvoiceLineView> DeliveryHarvestInvoiceLineViewInstance = new EntityInstanceProperty<DeliveryHarvestInvoiceLine, DeliveryHarvestInvoiceLineView>();
        public static readonly EntityValueProperty<DeliveryHarvestInvoiceLine, DeliveryHarvestInvoiceLineView, Guid> IdProperty = new EntityValueProperty<DeliveryHarvestInvoiceLine, DeliveryHarvestInvoiceLineView, Guid>("Id");
        public static readonly EntityValueProperty<DeliveryHarvestInvoiceLine, DeliveryHarvestInvoiceLineView, Guid> HarvestMovementIdProperty = new EntityValueProperty<DeliveryHarvestInvoiceLine, DeliveryHarvestInvoiceLineView, Guid>("HarvestMovementId");
        public static readonly EntityValueProperty<DeliveryHarvestInvoiceLine, DeliveryHarvestInvoiceLineView, decimal> QuantityProperty = new EntityValueProperty<DeliveryHarvestInvoiceLine, DeliveryHarvestInvoiceLineView, decimal>("Quantity");
        public static readonly EntityValueProperty<DeliveryHarvestInvoiceLine, DeliveryHarvestInvoiceLineView, decimal> UnitPriceProperty = new EntityValueProperty<DeliveryHarvestInvoiceLine, DeliveryHarvestInvoiceLineView, decimal>("UnitPrice");
        /// <summary>
        /// TotalPrice is not a field of DeliveryHarvestInvoiceLine, so it lives only on the view
        /// and has to be rebuilt by UpdateTotalPrice whenever a line is created or loaded.
        /// </summary>
        public static readonly ViewValueProperty<DeliveryHarvestInvoiceLineView, decimal> TotalPriceProperty = new ViewValueProperty<DeliveryHarvestInvoiceLineView, decimal>("TotalPrice");
        public static readonly EntityListProperty<DeliveryHarvestInvoiceLine, DeliveryHarvestInvoiceLineView, MovementCharacteristic, MovementCharacteristicView> CharacteristicsProperty = new EntityListProperty<DeliveryHarvestInvoiceLine, DeliveryHarvestInvoiceLineView, MovementCharacteristic, MovementCharacteristicView>("Characteristics");


        /// <summary>
        /// Owning invoice view, or null when ParentView is absent or of another type; the change
        /// handlers below use it to refresh the invoice total.
        /// </summary>
        public HarvestInvoiceVView Parent
        {
            get
            {
                return ParentView as HarvestInvoiceVView;
            }
        }


        static DeliveryHarvestInvoiceLineView()
        {
            QuantityProperty.Changed += QuantityProperty_Changed;
            UnitPriceProperty.Changed += UnitPriceProperty_Changed;
            TotalPriceProperty.Changed += TotalPriceProperty_Changed;

            DeliveryHarvestInvoiceLineViewInstance.Initialized += DeliveryHarvestInvoiceLineViewInstance_Initialized;
            DeliveryHarvestInvoiceLineViewInstance.SetDefaultValues += DeliveryHarvestInvoiceLineViewInstance_SetDefaultValues;
        }

        /// <summary>
        /// Runs for newly created lines: gives each a new Id and a non-null, empty Characteristics
        /// list.
        /// </summary>
        private static void DeliveryHarvestInvoiceLineViewInstance_SetDefaultValues(object sender,
            EntityInstancePropertySetDefaultValuesEventArgs<DeliveryHarvestInvoiceLine, DeliveryHarvestInvoiceLineView> e)
        {
            e.NewEntity.Id = Guid.NewGuid();
            e.NewEntity.Characteristics = new System.Collections.Generic.List<MovementCharacteristic>();
        }

        /// <summary>
        /// Fills the view-only total from the loaded values, e.g. Quantity 4 and UnitPrice 2.5 give
        /// TotalPrice 10.
        /// </summary>
        private static void DeliveryHarvestInvoiceLineViewInstance_Initialized(object sender,
            EntityInstancePropertyInitializedEventArgs<DeliveryHarvestInvoiceLine, DeliveryHarvestInvoiceLineView> e)
        {
            e.EntityView.UpdateTotalPrice();
        }

        private static void UnitPriceProperty_Changed(object sender, UpdatablePropertyChangedEventArgs<DeliveryHarvestInvoiceLine, DeliveryHarvestInvoiceLineView, decimal> e)
        {
            // Changes raised with any trigger other than the enum's default are ignored. The
            // handlers feed each other, since a Quantity or UnitPrice change writes TotalPrice and
            // a TotalPrice change writes UnitPrice, so this guard decides which writes start a
            // recomputation.
            if (e.PropertyChangeTrigger != default(PropertyChangeTrigger))
                return;

            e.EntityView.UpdateTotalPrice();
            // The line total is updated first because the parent sums the lines' TotalPrice
            // values.
            e.EntityView.Parent.UpdateTotalPrice();
        }

        private static void QuantityProperty_Changed(object sender, UpdatablePropertyChangedEventArgs<DeliveryHarvestInvoiceLine, DeliveryHarvestInvoiceLineView, decimal> e)
        {
            if (e.PropertyChangeTrigger != default(PropertyChangeTrigger))
                return;

            e.EntityView.UpdateTotalPrice();
            e.EntityView.Parent.UpdateTotalPrice();
        }

        private static void TotalPriceProperty_Changed(object sender, UpdatablePropertyChangedEventArgs<DeliveryHarvestInvoiceLine, DeliveryHarvestInvoiceLineView, decimal> e)
        {
            if (e.PropertyChangeTrigger != default(PropertyChangeTrigger))
                return;

            // Back-computes the unit price from the edited total, e.g. total 12 over quantity 4
            // gives 3, then re-sums the invoice.
            e.EntityView.UpdateUnitPrice();
            e.EntityView.Parent.UpdateTotalPrice();
        }

        public Guid Id
        {
            get { return GetValue(IdProperty); }
            set { SetValue(IdProperty, value); }
        }

        public Guid HarvestMovementId
        {
            get { return GetValue(HarvestMovementIdProperty); }
            set { SetValue(HarvestMovementIdProperty, value); }
        }

        public decimal Quantity
        {
            get { return GetValue(QuantityProperty); }
            set { SetValue(QuantityProperty, value); }
        }

        public decimal UnitPrice
        {
            get { return GetValue(UnitPriceProperty); }
            set { SetValue(UnitPriceProperty, value); }
        }

        public decimal TotalPrice
        {
            get { return GetValue(TotalPriceProperty); }
            set { SetValue(TotalPriceProperty, value); }
        }

        public ListView<MovementCharacteristicView> Characteristics
        {
            get { return GetValue(CharacteristicsProperty); }
        }

        /// <summary>
        /// Empty when no movement is found for the id, otherwise the movement's delivery date in
        /// the current culture's short date format.
        /// </summary>
        [DependOn("HarvestMovementId")]
        public string DeliveryDate
        {
            get
            {
                var movement = Module.InstanceFor<Lanlavik.PV.Core.Action.LookupHarvestMovementDataProvider>(Lanlavik.PV.Core.Action.LookupHarvestMovementDataProvider.Description).GetEntity(HarvestMovementId);
                if (movement != null)
                {
                    return movement.DeliveryDate.ToShortDateString();
                }
                return string.Empty;
            }
        }

        /// <summary>
        /// Tooltip text rebuilt whenever any characteristic value changes; the text itself comes
        /// from InputHarvestInvoiceModule.CharacteristicsSummary.
        /// </summary>
        [DependOn("Characteristics[AnyItems].Value")]
        public string CharactInfosToolType
        {
            get { return InputHarvestInvoiceModule.CharacteristicsSummary(Characteristics); }
        }

        /// <summary>
        /// Resolves the unit in two lookups, first the movement by HarvestMovementId and then the
        /// unit by the movement's UnitId; empty when the movement is not found.
        /// </summary>
        [DependOn("HarvestMovementId")]
        public string UnitSymbol
        {
            get
            {
                var harvestMovement = Module.InstanceFor<Lanlavik.PV.Core.Action.LookupHarvestMovementDataProvider>(Lanlavik.PV.Core.Action.LookupHarvestMovementDataProvider.Description).GetEntity(HarvestMovementId);
                if (harvestMovement == null) return string.Empty;

                return Module.InstanceFor<List.Unit.LookupUnitDataProvider>(List.Unit.LookupUnitDataProvider.ApplicationDescription).GetEntity(harvestMovement.UnitId).Symbol;


            }
        }

        [DependOn("HarvestMovementId")]
        public string Code
        {
            get
            {
                var movement = Module.InstanceFor<Lanlavik.PV.Core.Action.LookupHarvestMovementDataProvider>(Lanlavik.PV.Core.Action.LookupHarvestMovementDataProvider.Description).GetEntity(HarvestMovementId);
                if (movement != null)
                {
                    return movement.Code;
                }
                return string.Empty;
            }
        }

        /// <summary>
        /// The total cell becomes editable only once a movement is linked and at least one of
        /// Quantity or UnitPrice is non-zero, so a fresh line with both at 0 keeps it read-only.
        /// </summary>
        [DependOn("HarvestMovementId")]
        [DependOn("Quantity")]
        [DependOn("UnitPrice")]
        public RightType TotalCellOverrideRightType
        {
            get
            {
                if (!HarvestMovementId.IsNullOrEmpty() && (Quantity != 0 || UnitPrice != 0))
                    return RightType.Edit;

                return RightType.ReadOnly;
            }
        }

        /// <summary>
        /// Quantity and unit price cells stay read-only until a movement is linked.
        /// </summary>
        [DependOn("HarvestMovementId")]
        public RightType QuantityAndPriceCellOverrideRightType
        {
            get
            {
                if (!HarvestMovementId.IsNullOrEmpty())
                    return RightType.Edit;

                return RightType.ReadOnly;
            }
        }

        /// <summary>
        /// Writes Quantity × UnitPrice into TotalPrice; callers that need the invoice total
        /// refreshed call Parent.UpdateTotalPrice afterwards.
        /// </summary>
        public void UpdateTotalPrice()
        {
            decimal totalPrice = ComputeTotalPrice();

            TotalPrice = totalPrice;
        }

        private decimal ComputeTotalPrice()
        {
            return Quantity * UnitPrice;
        }

        public void UpdateUnitPrice()
        {
            decimal unitPrice = ComputeUnitPrice();

            // Unlike TotalPrice, UnitPrice is backed by the entity, so the view is put into edit
            // mode before it is written.
            this.BeginEdit();
            UnitPrice = unitPrice;
        }

        private decimal ComputeUnitPrice()
        {
            // A zero quantity yields a unit price of 0 instead of a decimal division by zero, so a
            // total typed on a line with no quantity clears the unit price.
            if (Quantity == 0)
            {
                return 0;
            }

            return TotalPrice / Quantity;
        }
    }
}
