/*
 * Exposes a harvest movement entity as a view whose stored fields are read and written through
 * static property descriptors, each built with a name string and passed to GetValue or SetValue.
 * Alongside the stored fields it derives values: a quantity scaled by the selected unit's
 * conversion factor, a destination kind from ThirdId and a right type from IsInvoiced. Each view
 * subscribes to the shared instance property's Initialized event. When that event carries this
 * view, the characteristic values list is copied into a dictionary keyed by characteristic id,
 * which backs later display.
 */
namespace Lanlavik.PV.Core.Action.HarvestMovement.InputHarvestMovement
{
    using Lanlavik.ComponentModel;
    using Lanlavik.Data;
    using Lanlavik.PV.Common.Action;
    using Lanlavik.PV.Common.Characteristic;
    using Lanlavik.PV.Common.List;
    using Lanlavik.PV.Core.Characteristic.InputCharacteristic;
    using Lanlavik.PV.Core.Harvest;
    using Lanlavik.PV.Core.List.Unit;
    using Lanlavik.Rights;
    using Lanlavik.Windows.Data;
    using Lanlavik.Windows.Data.PropertyDescription;
    using System;
    using System.Collections.Generic;

    /// <summary>
    /// Defines the view of the function "HarvestMovement."
    /// </summary>
    public class HarvestMovementView : EntityViewBase<Common.Action.HarvestMovement>
    {
        /// <summary>
        /// Entity instance property.
        /// </summary>
        public static readonly EntityInstanceProperty<Common.Action.HarvestMovement, HarvestMovementView> HarvestMovementViewInstance = new EntityInstanceProperty<Common.Action.HarvestMovement, HarvestMovementView>();

        /// <summary>
        /// Id description.
        /// </summary>
        public static readonly EntityValueProperty<Common.Action.HarvestMovement, HarvestMovementView, Guid> IdProperty = new EntityValueProperty<Common.Action.HarvestMovement, HarvestMovementView, Guid>("Id");
        /// <summary>
        /// Code description.
        /// </summary>
        public static readonly EntityValueProperty<Common.Action.HarvestMovement, HarvestMovementView, string> CodeProperty = new EntityValueProperty<Common.Action.HarvestMovement, HarvestMovementView, string>("Code");
        /// <summary>
        /// Quantity description.
        /// </summary>
        public static readonly EntityValueProperty<Common.Action.HarvestMovement, HarvestMovementView, decimal?> QuantityProperty = new EntityValueProperty<Common.Action.HarvestMovement, HarvestMovementView, decimal?>("Quantity");
        /// <summary>
        /// ThirdId description.
        /// </summary>
        public static readonly EntityValueProperty<Common.Action.HarvestMovement, HarvestMovementView, Guid?> ThirdIdProperty = new EntityValueProperty<Common.Action.HarvestMovement, HarvestMovementView, Guid?>("ThirdId");
        /// <summary>
        /// ActionId description.
        /// </summary>
        public static readonly EntityValueProperty<Common.Action.HarvestMovement, HarvestMovementView, Guid> ActionIdProperty = new EntityValueProperty<Common.Action.HarvestMovement, HarvestMovementView, Guid>("ActionId");
        /// <summary>
        /// SupportId description.
        /// </summary>
        public static readonly EntityValueProperty<Common.Action.HarvestMovement, HarvestMovementView, Guid> SupportIdProperty = new EntityValueProperty<Common.Action.HarvestMovement, HarvestMovementView, Guid>("SupportId");
        /// <summary>
        /// HarvestId description.
        /// </summary>
        public static readonly EntityValueProperty<Common.Action.HarvestMovement, HarvestMovementView, Guid> HarvestIdProperty = new EntityValueProperty<Common.Action.HarvestMovement, HarvestMovementView, Guid>("HarvestId");
        /// <summary>
        /// HarvestName description.
        /// </summary>
        public static readonly EntityValueProperty<Common.Action.HarvestMovement, HarvestMovementView, string> HarvestNameProperty = new EntityValueProperty<Common.Action.HarvestMovement, HarvestMovementView, string>("HarvestName");
        /// <summary>
        /// ActionDate description.
        /// </summary>
        public static readonly EntityValueProperty<Common.Action.HarvestMovement, HarvestMovementView, DateTime?> ActionDateProperty = new EntityValueProperty<Common.Action.HarvestMovement, HarvestMovementView, DateTime?>("ActionDate");
        /// <summary>
        /// Plot Name
        /// </summary>
        public static readonly EntityValueProperty<Common.Action.HarvestMovement, HarvestMovementView, string> PlotNameProperty = new EntityValueProperty<Common.Action.HarvestMovement, HarvestMovementView, string>("PlotName");
        /// <summary>
        /// UnitId description.
        /// </summary>
        public static readonly EntityValueProperty<Common.Action.HarvestMovement, HarvestMovementView, Guid> UnitIdProperty = new EntityValueProperty<Common.Action.HarvestMovement, HarvestMovementView, Guid>("UnitId");
        /// <summary>
        /// IsInvoiced description.
        /// </summary>
        public static readonly EntityValueProperty<Common.Action.HarvestMovement, HarvestMovementView, bool?> IsInvoicedProperty = new EntityValueProperty<Common.Action.HarvestMovement, HarvestMovementView, bool?>("IsInvoiced");

        /// <summary>
        /// CharacteristicValues description.
        /// </summary>
        public static readonly EntityListProperty<Common.Action.HarvestMovement, HarvestMovementView, CharacteristicValue, CharacteristicValueView> CharacteristicValuesProperty = new EntityListProperty<Common.Action.HarvestMovement, HarvestMovementView, CharacteristicValue, CharacteristicValueView>("CharacteristicValues");

        /// <summary>
        /// Creates the dictionary before subscribing, so the handler always finds a collection to
        /// clear and fill.
        /// </summary>
        public HarvestMovementView()
        {
            this.CharacteristicValuesToDisplay = new Dictionary<Guid, CharacteristicValueView>();
            // The handler is attached to the static instance property, so it runs on every
            // initialisation raised there. It acts only when the view carried by the event
            // arguments is this instance.
            HarvestMovementViewInstance.Initialized += this.HarvestMovementViewInstance_Initialized;
        }

        /// <summary>
        /// Rebuilds CharacteristicValuesToDisplay from the view's CharacteristicValues list each
        /// time this view is initialised.
        /// </summary>
        private void HarvestMovementViewInstance_Initialized(object sender, EntityInstancePropertyInitializedEventArgs<Common.Action.HarvestMovement, HarvestMovementView> e)
        {
            // Every view subscribes to the same static event. Without this check, one view's
            // initialisation would also rebuild the dictionaries of all other live views.
            if (!object.ReferenceEquals(e.EntityView, this))
            {
                return;
            }

            // Clearing first discards entries left by an earlier initialisation, so the dictionary
            // reflects only the current list.
            this.CharacteristicValuesToDisplay.Clear();
            // A null list leaves the dictionary empty rather than failing.
            if (e.EntityView.CharacteristicValues == null)
            {
                return;
            }

            // Items are keyed by CharacteristicId. Dictionary.Add throws ArgumentException when
            // two values share an id, and the entries added before that point remain.
            for (int index = 0; index < e.EntityView.CharacteristicValues.Count; index++)
            {
                this.CharacteristicValuesToDisplay.Add(e.EntityView.CharacteristicValues[index].CharacteristicId, e.EntityView.CharacteristicValues[index]);
            }
        }

        /// <summary>
        /// Liste des <see cref="CharacteristicValueView"/> à afficher à terme dans la grille principale
        /// </summary>
        public Dictionary<Guid, CharacteristicValueView> CharacteristicValuesToDisplay { get; set; }

        /// <summary>
        /// Fonction de calcul du coefficient de conversion de la quantité
        /// </summary>
        /// <returns>Le ratio de conversion de la réference de l'unité</returns>
        private decimal UnitRatio()
        {
            // Without a module the ratio is 1, so QuantityConvert equals Quantity. Otherwise it is
            // the Conversion of the unit entity that the unit lookup provider returns for UnitId.
            return this.Module == null ? decimal.One : ((IObjectProvider)this.Module).InstanceFor<LookupUnitDataProvider>(LookupUnitDataProvider.ApplicationDescription).GetEntity(this.UnitId).Conversion;         
        }

        /// <summary>
        /// A affiche ou à remplir ! 
        /// propriété virtuelle, calculée "humainement"
        /// </summary>
        [DependOn(nameof(UnitId))]
        [DependOn(nameof(Quantity))]
        public decimal? QuantityConvert
        {
            // Divides the stored Quantity by the ratio. With Quantity 2500 and Conversion 1000 the
            // result is 2.5. A null Quantity gives null, because lifted decimal arithmetic carries
            // the null through.
            get
            {
                decimal? quantity = this.Quantity;
                // The ratio is looked up again on every read, so a UnitId change is reflected at
                // once without any cached state.
                decimal ratio = this.UnitRatio();

                return quantity / ratio;
            }
            set
            {
                // Multiplies back by the ratio: entering 3 with Conversion 1000 stores 3000. A
                // null input stores zero rather than null, so this setter never leaves Quantity
                // null.
                this.Quantity = value.HasValue ? value * this.UnitRatio() : decimal.Zero;
            }
        }

        /// <summary>
        /// IsInvoiceOverrideRightType description.
        /// </summary>        
        public RightType IsInvoiceOverrideRightType
        {
            // Maps the invoiced flag to the right needed to change it.
            get
            {
                // Reads IsInvoiced.Value, so IsInvoiced must have a value here or
                // InvalidOperationException is thrown. Invoiced maps to Execute, not invoiced to
                // ExecuteOverride.
                return this.IsInvoiced.Value ? RightType.Execute : RightType.ExecuteOverride;
            }
        }

        /// <summary>
        /// Destination description.
        /// </summary>
        [DependOn(nameof(ThirdId))]
        public HarvestDestinationKind Destination
        {
            // Derived only from ThirdId and never stored.
            get
            {
                // Any ThirdId with a value yields ExternalHarvest, and only a null ThirdId yields
                // InternalHarvest.
                return this.ThirdId != null ? HarvestDestinationKind.ExternalHarvest : HarvestDestinationKind.InternalHarvest;
            }
        }

        /// <summary>
        /// This and the following accessor pairs keep no fields of their own. Each value lives
        /// behind its static descriptor, whose name string repeats the property name.
        /// </summary>
        public Guid Id
        {
            get { return this.GetValue<Guid>(IdProperty); }
            set { this.SetValue<Guid>(IdProperty, value); }
        }

        public string Code
        {
            get { return this.GetValue<string>(CodeProperty); }
            set { this.SetValue<string>(CodeProperty, value); }
        }

        /// <summary>
        /// Quantity holds the stored amount in the unit reference. QuantityConvert reads and writes
        /// it through the unit ratio.
        /// </summary>
        public decimal? Quantity
        {
            get { return this.GetValue<decimal?>(QuantityProperty); }
            set { this.SetValue<decimal?>(QuantityProperty, value); }
        }

        public Guid? ThirdId
        {
            get { return this.GetValue<Guid?>(ThirdIdProperty); }
            set { this.SetValue<Guid?>(ThirdIdProperty, value); }
        }

        public Guid ActionId
        {
            get { return this.GetValue<Guid>(ActionIdProperty); }
            set { this.SetValue<Guid>(ActionIdProperty, value); }
        }

        public Guid SupportId
        {
            get { return this.GetValue<Guid>(SupportIdProperty); }
            set { this.SetValue<Guid>(SupportIdProperty, value); }
        }

        public Guid HarvestId
        {
            get { return this.GetValue<Guid>(HarvestIdProperty); }
            set { this.SetValue<Guid>(HarvestIdProperty, value); }
        }

        public string HarvestName
        {
            get { return this.GetValue<string>(HarvestNameProperty); }
            set { this.SetValue<string>(HarvestNameProperty, value); }
        }

        public DateTime? ActionDate
        {
            get { return this.GetValue<DateTime?>(ActionDateProperty); }
            set { this.SetValue<DateTime?>(ActionDateProperty, value); }
        }

        public string PlotName
        {
            get { return this.GetValue<string>(PlotNameProperty); }
            set { this.SetValue<string>(PlotNameProperty, value); }
        }

        public Guid UnitId
        {
            get { return this.GetValue<Guid>(UnitIdProperty); }
            set { this.SetValue<Guid>(UnitIdProperty, value); }
        }

        public bool? IsInvoiced
        {
            get { return this.GetValue<bool?>(IsInvoicedProperty); }
            set { this.SetValue<bool?>(IsInvoicedProperty, value); }
        }

        /// <summary>
        /// The list has a getter only, so callers change its items rather than replace it. The
        /// Initialized handler indexes those items by characteristic id.
        /// </summary>
        public ListView<CharacteristicValueView> CharacteristicValues
        {
            get { return this.GetValue<ListView<CharacteristicValueView>>(CharacteristicValuesProperty); }
        }
    }
}
