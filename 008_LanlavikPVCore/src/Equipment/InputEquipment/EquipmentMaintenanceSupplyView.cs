/*
 * Holds one supply line of an equipment maintenance record: supply id, quantity, comment, order,
 * batch number ids and the supply's unit. Choosing a supply fires a static Changed handler that
 * looks the supply up in LookupSupplyDataProvider and writes its unit id into UnitId, so the
 * stored unit follows the selection. Three right-type properties unlock the quantity, batch number
 * and comment cells once a supply is chosen. UnitName reads the unit symbol from the same lookup
 * for display. Both lookups go through Module, the view's entry point to the provider.
 */
using System;
using Lanlavik.Windows.Data;
using Lanlavik.Windows;
using Lanlavik.Data;
using Lanlavik.Windows.Data.PropertyDescription;
using Lanlavik.Rights;
using System.ComponentModel;
using System.Data;
using System.Linq.Expressions;
using System.Windows;
using System.Windows.Markup;
using System.Collections.Generic;
using System.Reflection;
using Lanlavik.PV.Common.Equipment; 
using Lanlavik.PV.Core.Supply;
using Lanlavik.PV.Common.Supply;

namespace Lanlavik.PV.Core.Equipment.InputEquipment
{
    /// <summary>
    /// Represents the EquipmentMaintenanceSupplyView class
    /// </summary>

    public class EquipmentMaintenanceSupplyView : Lanlavik.Windows.Data.EntityViewBase<Lanlavik.PV.Common.Equipment.EquipmentMaintenanceSupply>
    {
        #region public methods

        /// <summary>
        /// Null when the parent view is missing or is not an EquipmentMaintenanceView.
        /// </summary>
        public EquipmentMaintenanceView Parent => ParentView as EquipmentMaintenanceView;
        /// <summary>
        /// Runs once per type before first use, so the handler is attached to the shared static
        /// SupplyIdProperty a single time and serves every instance of this view.
        /// </summary>
        static EquipmentMaintenanceSupplyView()
        {
            SupplyIdProperty.Changed += new EventHandler<UpdatablePropertyChangedEventArgs<EquipmentMaintenanceSupply, EquipmentMaintenanceSupplyView, Guid>>(SupplyIdProperty_Changed);
        }

        private static void SupplyIdProperty_Changed(object sender, UpdatablePropertyChangedEventArgs<EquipmentMaintenanceSupply, EquipmentMaintenanceSupplyView, Guid> e)
        {
            // Setting the supply back to Guid.Empty leaves the previous UnitId in place; only a
            // non-empty id updates it.
            if (e.CurrentValue != Guid.Empty)
            {
                // Writes through the UnitId setter, so after each non-empty selection the stored
                // unit matches that supply; an id the provider does not know writes Guid.Empty.
                e.EntityView.UnitId = e.EntityView.GetSupplyUnit(e.CurrentValue);
            }
        }

        /// <summary>
        /// An id unknown to the supply provider gives no unit (Guid.Empty).
        /// </summary>
        private Guid GetSupplyUnit(Guid supplyId)
        {
            // Nothing is kept between calls: each selection asks Module again for the provider
            // registered under LookupSupplyDataProvider.Description.
            return Module.InstanceFor<LookupSupplyDataProvider>(LookupSupplyDataProvider.Description).GetEntity(supplyId)?.UnitId ?? Guid.Empty;
        }

        /// <summary>
        /// Returns Write once a supply is chosen and Read while SupplyId is Guid.Empty; the two
        /// properties below repeat the same rule for their own cells.
        /// </summary>
        [DependOn("SupplyId")]
        public RightType QuantityCellOverrideRightType
        {
            get
            {
                if (!GuidHelper.IsNullOrEmpty(SupplyId))
                {
                    return RightType.Write;
                }

                return RightType.Read;
            }
        }

        /// <summary>
        /// Same rule as QuantityCellOverrideRightType, exposed as a separate property for the batch
        /// number cell.
        /// </summary>
        [DependOn("SupplyId")]
        public RightType BatchNumberCellOverrideRightType
        {
            get
            {
                if (!GuidHelper.IsNullOrEmpty(SupplyId))
                {
                    return RightType.Write;
                }

                return RightType.Read;
            }
        }

        /// <summary>
        /// Same rule again, exposed as a separate property for the comment cell.
        /// </summary>
        [DependOn("SupplyId")]
        public RightType SupplyCommentCellOverrideRightType
        {
            get
            {
                if (!GuidHelper.IsNullOrEmpty(SupplyId))
                {
                    return RightType.Write;
                }

                return RightType.Read;
            }
        }

        /// <summary>
        /// Recomputed from SupplyId. It reads the provider directly rather than UnitId, so it shows
        /// the symbol of the supply's current unit, not of the stored UnitId.
        /// </summary>
        [DependOn("SupplyId")]
        public string UnitName
        {
            get
            {
                // Module is checked here, which GetSupplyUnit does not do, so a view without a
                // module shows an empty name instead of attempting a lookup.
                if (!GuidHelper.IsNullOrEmpty(SupplyId) && Module != null)
                {
                    // There are three outcomes. No supply or no module gives an empty string. An
                    // unknown supply id gives null through the ?. operator. A known supply gives
                    // its UnitSymbol.
                    return Module.InstanceFor<LookupSupplyDataProvider>(LookupSupplyDataProvider.Description).GetEntity(SupplyId)?.UnitSymbol;
                }
                return string.Empty;
            }
        }

        #endregion

        #region generated members
        #region public fields
        /// <summary>
        /// Gets the EquipmentMaintenanceSupplyView EntityInstanceProperty.
        /// </summary>
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityInstanceProperty<Lanlavik.PV.Common.Equipment.EquipmentMaintenanceSupply, EquipmentMaintenanceSupplyView> EquipmentMaintenanceSupplyViewInstance =
            new EntityInstanceProperty<Lanlavik.PV.Common.Equipment.EquipmentMaintenanceSupply, EquipmentMaintenanceSupplyView>();
        /// <summary>
        /// Gets the Comment property name.
        /// </summary>
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityValueProperty<Lanlavik.PV.Common.Equipment.EquipmentMaintenanceSupply, EquipmentMaintenanceSupplyView, string> CommentProperty =
            new EntityValueProperty<Lanlavik.PV.Common.Equipment.EquipmentMaintenanceSupply, EquipmentMaintenanceSupplyView, string>("Comment");
        /// <summary>
        /// Gets the Order property name.
        /// </summary>
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityValueProperty<Lanlavik.PV.Common.Equipment.EquipmentMaintenanceSupply, EquipmentMaintenanceSupplyView, System.Nullable<short>> OrderProperty =
            new EntityValueProperty<Lanlavik.PV.Common.Equipment.EquipmentMaintenanceSupply, EquipmentMaintenanceSupplyView, System.Nullable<short>>("Order");
        /// <summary>
        /// Gets the Quantity property name.
        /// </summary>
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityValueProperty<Lanlavik.PV.Common.Equipment.EquipmentMaintenanceSupply, EquipmentMaintenanceSupplyView, System.Nullable<decimal>> QuantityProperty =
            new EntityValueProperty<Lanlavik.PV.Common.Equipment.EquipmentMaintenanceSupply, EquipmentMaintenanceSupplyView, System.Nullable<decimal>>("Quantity");
        /// <summary>
        /// Gets the SupplyBatchNumberIds property name.
        /// </summary>
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityListPrimitiveProperty<Lanlavik.PV.Common.Equipment.EquipmentMaintenanceSupply, EquipmentMaintenanceSupplyView, System.Guid> SupplyBatchNumberIdsProperty =
            new EntityListPrimitiveProperty<Lanlavik.PV.Common.Equipment.EquipmentMaintenanceSupply, EquipmentMaintenanceSupplyView, System.Guid>("SupplyBatchNumberIds");
        /// <summary>
        /// Gets the SupplyId property name.
        /// </summary>
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityValueProperty<Lanlavik.PV.Common.Equipment.EquipmentMaintenanceSupply, EquipmentMaintenanceSupplyView, System.Guid> SupplyIdProperty =
            new EntityValueProperty<Lanlavik.PV.Common.Equipment.EquipmentMaintenanceSupply, EquipmentMaintenanceSupplyView, System.Guid>("SupplyId");
        /// <summary>
        /// Gets the UnitId property name.
        /// </summary>
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityValueProperty<Lanlavik.PV.Common.Equipment.EquipmentMaintenanceSupply, EquipmentMaintenanceSupplyView, System.Guid> UnitIdProperty =
            new EntityValueProperty<Lanlavik.PV.Common.Equipment.EquipmentMaintenanceSupply, EquipmentMaintenanceSupplyView, System.Guid>("UnitId");
        #endregion
        #region instance getters and setters
        /// <summary>
        /// Gets or sets the Comment property value.
        /// </summary>
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public string Comment
        {
            // Stored as given; whether the cell can be edited follows
            // SupplyCommentCellOverrideRightType.
            get { return this.GetValue<string>(CommentProperty); }
            set { base.SetValue<string>(CommentProperty, value); }
        }
        /// <summary>
        /// Gets or sets the Order property value.
        /// </summary>
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public System.Nullable<short> Order
        {
            // Order is only stored and read here; no logic in this view uses it.
            get { return this.GetValue<System.Nullable<short>>(OrderProperty); }
            set { base.SetValue<System.Nullable<short>>(OrderProperty, value); }
        }
        /// <summary>
        /// Gets or sets the Quantity property value.
        /// </summary>
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public System.Nullable<decimal> Quantity
        {
            // Editable according to QuantityCellOverrideRightType; the value is not checked
            // against the unit anywhere in this view.
            get { return this.GetValue<System.Nullable<decimal>>(QuantityProperty); }
            set { base.SetValue<System.Nullable<decimal>>(QuantityProperty, value); }
        }
        /// <summary>
        /// Gets or sets the SupplyBatchNumberIds property value.
        /// </summary>
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public System.Collections.Generic.IList<System.Guid> SupplyBatchNumberIds
        {
            // Read and replaced as a whole list through SupplyBatchNumberIdsProperty, which is a
            // list property rather than a single-value property.
            get { return this.GetValue<System.Collections.Generic.IList<System.Guid>>(SupplyBatchNumberIdsProperty); }
            set { base.SetValue<System.Collections.Generic.IList<System.Guid>>(SupplyBatchNumberIdsProperty, value); }
        }
        /// <summary>
        /// Gets or sets the SupplyId property value.
        /// </summary>
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public System.Guid SupplyId
        {
            // Assigning here stores through SupplyIdProperty, the descriptor whose Changed event
            // the static constructor handles. The DependOn attributes above name the same string,
            // "SupplyId".
            get { return this.GetValue<System.Guid>(SupplyIdProperty); }
            set { base.SetValue<System.Guid>(SupplyIdProperty, value); }
        }
        /// <summary>
        /// Gets or sets the UnitId property value.
        /// </summary>
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public System.Guid UnitId
        {
            // Normally written by SupplyIdProperty_Changed; a value assigned directly stays until
            // the next non-empty supply selection replaces it.
            get { return this.GetValue<System.Guid>(UnitIdProperty); }
            set { base.SetValue<System.Guid>(UnitIdProperty, value); }
        }
        #endregion
        #endregion

    }
}
