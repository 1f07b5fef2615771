namespace Lanlavik.PV.Core.Economic.Harvest.InputHarvestInvoice
{
    using System;
    using System.CodeDom.Compiler;
    using System.Collections.Generic;
    using System.Linq;
    using Lanlavik.Data;
    using Lanlavik.PV.Common.Harvest.Characteristic;
    using Lanlavik.PV.Core.Harvest.Characteristic.InputCharacteristic;
    using Lanlavik.Windows.Data;
    using Lanlavik.Windows.Data.PropertyDescription;

    /// <summary>
    /// Entity view over a harvest line of a harvest invoice's stock (<see cref="StockHarvestInvoiceLine"/>): the harvest and
    /// its stock movements. The line sums up where its movements go (the supplies, units and farm of their destinations,
    /// and the quantity sent there); the movement views bring the sums up to date when a destination changes.
    /// </summary>
    public class StockHarvestInvoiceLineView : EntityViewBase<StockHarvestInvoiceLine>
    {
        #region Descriptions
        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityInstanceProperty<StockHarvestInvoiceLine, StockHarvestInvoiceLineView> StockHarvestInvoiceLineViewInstance = new EntityInstanceProperty<StockHarvestInvoiceLine, StockHarvestInvoiceLineView>();

        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityValueProperty<StockHarvestInvoiceLine, StockHarvestInvoiceLineView, Guid> HarvestIdProperty = new EntityValueProperty<StockHarvestInvoiceLine, StockHarvestInvoiceLineView, Guid>("HarvestId");

        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityListProperty<StockHarvestInvoiceLine, StockHarvestInvoiceLineView, MovementStock, MovementStockView> MovementsProperty = new EntityListProperty<StockHarvestInvoiceLine, StockHarvestInvoiceLineView, MovementStock, MovementStockView>("Movements");

        /// <summary>The supplies the line's movements go to (those of their destinations, each once).</summary>
        public static readonly ViewValueProperty<StockHarvestInvoiceLine, StockHarvestInvoiceLineView, List<Guid>> SupplyIdsProperty = new ViewValueProperty<StockHarvestInvoiceLine, StockHarvestInvoiceLineView, List<Guid>>("SupplyIds");

        /// <summary>The first of <see cref="SupplyIds"/> (the supply the line shows).</summary>
        public static readonly ViewValueProperty<StockHarvestInvoiceLine, StockHarvestInvoiceLineView, Guid?> FirstSupplyIdProperty = new ViewValueProperty<StockHarvestInvoiceLine, StockHarvestInvoiceLineView, Guid?>("FirstSupplyId");

        /// <summary>The units of the line's destinations (each once).</summary>
        public static readonly ViewValueProperty<StockHarvestInvoiceLine, StockHarvestInvoiceLineView, List<Guid>> UnitIdsProperty = new ViewValueProperty<StockHarvestInvoiceLine, StockHarvestInvoiceLineView, List<Guid>>("UnitIds");

        /// <summary>The farm of the first destination that has one.</summary>
        public static readonly ViewValueProperty<StockHarvestInvoiceLine, StockHarvestInvoiceLineView, Guid?> FirstDestinationFarmIdProperty = new ViewValueProperty<StockHarvestInvoiceLine, StockHarvestInvoiceLineView, Guid?>("FirstDestinationFarmId");

        /// <summary>The quantity the line's movements send to their destinations (in the destinations' units).</summary>
        public static readonly ViewValueProperty<StockHarvestInvoiceLine, StockHarvestInvoiceLineView, decimal?> DestinationQuantityProperty = new ViewValueProperty<StockHarvestInvoiceLine, StockHarvestInvoiceLineView, decimal?>("DestinationQuantity");

        /// <summary>The quantity of the line's movements.</summary>
        public static readonly ViewValueProperty<StockHarvestInvoiceLine, StockHarvestInvoiceLineView, decimal> TotalQuantityProperty = new ViewValueProperty<StockHarvestInvoiceLine, StockHarvestInvoiceLineView, decimal>("TotalQuantity");

        /// <summary>The price of the line's movements.</summary>
        public static readonly ViewValueProperty<StockHarvestInvoiceLine, StockHarvestInvoiceLineView, decimal> TotalPriceProperty = new ViewValueProperty<StockHarvestInvoiceLine, StockHarvestInvoiceLineView, decimal>("TotalPrice");

        /// <summary>The unit price of the line's movements, weighted by their quantities (a movement given a quantity starts from it).</summary>
        public static readonly ViewValueProperty<StockHarvestInvoiceLine, StockHarvestInvoiceLineView, decimal> AverageUnitPriceProperty = new ViewValueProperty<StockHarvestInvoiceLine, StockHarvestInvoiceLineView, decimal>("AverageUnitPrice");
        #endregion

        static StockHarvestInvoiceLineView()
        {
            StockHarvestInvoiceLineViewInstance.Initialized += (sender, e) =>
            {
                // The sums are not saved with the entity: they are made when the view is initialized.
                e.EntityView.UpdateDestinationSupply();
                e.EntityView.UpdateDestinationUnit();
                e.EntityView.UpdateDestinationFarm();
                e.EntityView.UpdateDestinationQuantity();
                e.EntityView.UpdateTotalQuantity();
                e.EntityView.UpdateTotalPrice();
                e.EntityView.UpdateAverageUnitPrice();
            };
        }

        #region Properties
        /// <summary>The invoice the line belongs to.</summary>
        public HarvestInvoiceVView Parent
        {
            get { return ParentView as HarvestInvoiceVView; }
        }

        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public Guid HarvestId
        {
            get { return GetValue(HarvestIdProperty); }
            set { SetValue(HarvestIdProperty, value); }
        }

        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public ListView<MovementStockView> Movements
        {
            get { return GetValue(MovementsProperty); }
        }

        public List<Guid> SupplyIds
        {
            get { return GetValue(SupplyIdsProperty); }
            set { SetValue(SupplyIdsProperty, value); }
        }

        public Guid? FirstSupplyId
        {
            get { return GetValue(FirstSupplyIdProperty); }
            set { SetValue(FirstSupplyIdProperty, value); }
        }

        public List<Guid> UnitIds
        {
            get { return GetValue(UnitIdsProperty); }
            set { SetValue(UnitIdsProperty, value); }
        }

        public Guid? FirstDestinationFarmId
        {
            get { return GetValue(FirstDestinationFarmIdProperty); }
            set { SetValue(FirstDestinationFarmIdProperty, value); }
        }

        public decimal? DestinationQuantity
        {
            get { return GetValue(DestinationQuantityProperty); }
            set { SetValue(DestinationQuantityProperty, value); }
        }

        public decimal TotalQuantity
        {
            get { return GetValue(TotalQuantityProperty); }
            set { SetValue(TotalQuantityProperty, value); }
        }

        public decimal TotalPrice
        {
            get { return GetValue(TotalPriceProperty); }
            set { SetValue(TotalPriceProperty, value); }
        }

        public decimal AverageUnitPrice
        {
            get { return GetValue(AverageUnitPriceProperty); }
            set { SetValue(AverageUnitPriceProperty, value); }
        }
        #endregion

        #region Methods
        /// <summary>Brings <see cref="TotalQuantity"/> up to date with the movements' quantities.</summary>
        public void UpdateTotalQuantity()
        {
            SetValueWithoutEdit(TotalQuantityProperty, Movements != null ? Movements.Sum(movement => movement.Quantity) : decimal.Zero);
        }

        /// <summary>Brings <see cref="TotalPrice"/> up to date with the movements' prices.</summary>
        public void UpdateTotalPrice()
        {
            SetValueWithoutEdit(TotalPriceProperty, Movements != null ? Movements.Sum(movement => movement.TotalPrice) : decimal.Zero);
        }

        /// <summary>
        /// Brings <see cref="AverageUnitPrice"/> up to date: the movements' price over their quantity (zero while they have
        /// none). Example: 10 at 2 and 30 at 4 give 140 / 40 = 3.5.
        /// </summary>
        public void UpdateAverageUnitPrice()
        {
            decimal quantity = Movements != null ? Movements.Sum(movement => movement.Quantity) : decimal.Zero;
            SetValueWithoutEdit(AverageUnitPriceProperty, quantity != decimal.Zero ? Movements.Sum(movement => movement.TotalPrice) / quantity : decimal.Zero);
        }

        /// <summary>Brings <see cref="SupplyIds"/> and <see cref="FirstSupplyId"/> up to date with the destinations.</summary>
        public void UpdateDestinationSupply()
        {
            List<Guid> supplyIds = Destinations()
                .Where(destination => destination.SupplyId.HasValue && destination.SupplyId.Value != Guid.Empty)
                .Select(destination => destination.SupplyId.Value)
                .Distinct()
                .ToList();
            SetValueWithoutEdit(SupplyIdsProperty, supplyIds);
            SetValueWithoutEdit(FirstSupplyIdProperty, supplyIds.Count > 0 ? supplyIds[0] : (Guid?)null);
        }

        /// <summary>Brings <see cref="UnitIds"/> up to date with the destinations' units.</summary>
        public void UpdateDestinationUnit()
        {
            SetValueWithoutEdit(UnitIdsProperty, Destinations()
                .Where(destination => destination.UnitId.HasValue && destination.UnitId.Value != Guid.Empty)
                .Select(destination => destination.UnitId.Value)
                .Distinct()
                .ToList());
        }

        /// <summary>Brings <see cref="FirstDestinationFarmId"/> up to date with the destinations' farms.</summary>
        public void UpdateDestinationFarm()
        {
            MovementStockDestinationView destination = Destinations().FirstOrDefault(item => item.FarmId != Guid.Empty);
            SetValueWithoutEdit(FirstDestinationFarmIdProperty, destination != null ? destination.FarmId : (Guid?)null);
        }

        /// <summary>Brings <see cref="DestinationQuantity"/> up to date: the quantities of the destinations that have a
        /// supply (null when none has).</summary>
        public void UpdateDestinationQuantity()
        {
            List<MovementStockDestinationView> destinations = Destinations().Where(destination => destination.SupplyId.HasValue).ToList();
            SetValueWithoutEdit(DestinationQuantityProperty, destinations.Count > 0 ? destinations.Sum(destination => destination.Quantity) : (decimal?)null);
        }

        /// <summary>
        /// The characteristics the line's movements share, to be edited at once: those of its first movement with a
        /// quantity, each with its value where every such movement has the same one and empty elsewhere (the movements
        /// list their characteristics in the same order).
        /// </summary>
        public List<MovementCharacteristic> CreateMovementsCharacteristics()
        {
            var result = new List<MovementCharacteristic>();
            if (Movements == null)
            {
                return result;
            }

            List<MovementStockView> movements = Movements.Where(movement => movement.Quantity != decimal.Zero && movement.Characteristics != null).ToList();
            if (movements.Count == 0)
            {
                return result;
            }

            ListView<MovementCharacteristicView> first = movements[0].Characteristics;
            for (int i = 0; i < first.Count; i++)
            {
                MovementCharacteristic characteristic = CloneableManager.DeepCopy(first[i].UpdatingEntity);
                object value = characteristic.Value;
                bool shared = movements.All(movement => movement.Characteristics.Count > i && Equals(movement.Characteristics[i].UpdatingEntity.Value, value));
                if (!shared)
                {
                    characteristic.Value = null;
                }

                result.Add(characteristic);
            }

            return result;
        }

        private IEnumerable<MovementStockDestinationView> Destinations()
        {
            if (Movements == null)
            {
                return Enumerable.Empty<MovementStockDestinationView>();
            }

            return Movements.Where(movement => movement.Destination != null).Select(movement => movement.Destination);
        }
        #endregion
    }
}
