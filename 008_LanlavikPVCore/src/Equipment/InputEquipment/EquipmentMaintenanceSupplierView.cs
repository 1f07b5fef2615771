/*
 * Holds one supplier line of an equipment maintenance record, storing a nullable supplier id and a
 * nullable cost through generated entity properties. SupplierOverrideRightType combines two inputs
 * to decide whether the line can be edited. The first is a function right that FunctionManager
 * looks up by a fixed key. The second is whether a supplier is chosen. Together they give None,
 * Read or Write.
 */
using System;
using Lanlavik.Windows.Data;
using Lanlavik.Windows;
using Lanlavik.Data;
using Lanlavik.Windows.Data.PropertyDescription;
using Lanlavik.Rights;
using System.Data;
using System.Linq.Expressions;
using System.Windows;
using System.Windows.Markup;
using Lanlavik.PV.Common.Equipment; 
using Lanlavik.PV.Core.Supply;
using Lanlavik.Windows.Rights;
using Lanlavik.PV.Common.Supply;

namespace Lanlavik.PV.Core.Equipment.InputEquipment
{
    /// <summary>
    /// Represents the EquipmentMaintenanceSupplierView class
    /// </summary>

    public class EquipmentMaintenanceSupplierView : Lanlavik.Windows.Data.EntityViewBase<Lanlavik.PV.Common.Equipment.EquipmentMaintenanceSupplier>
    {
        #region public methods

        /// <summary>
        /// Null when the parent view is missing or is not an EquipmentMaintenanceView.
        /// </summary>
        public EquipmentMaintenanceView Parent => ParentView as EquipmentMaintenanceView;

        /// <summary>
        /// Listed as depending on SupplierId only; the function right the getter also reads is not
        /// named in the attribute.
        /// </summary>
        [DependOn("SupplierId")]
        public RightType SupplierOverrideRightType
        {
            get
            {
                // The function is fetched from the shared FunctionManager instance on every read,
                // using the fixed key given here.
                var function = FunctionManager.Instance.GetFunction("143");
                // A missing function and a function whose right is None both return None. This
                // check runs first, so choosing a supplier cannot raise the result above None.
                if (function == null || function.RightType == RightType.None)
                {
                    return RightType.None;
                }

                // SupplierId is a nullable Guid, so null and Guid.Empty both fall through to Read.
                // For example, a function right of Read with a supplier set returns Write.
                if (!GuidHelper.IsNullOrEmpty(SupplierId))
                {
                    return RightType.Write;
                }

                return RightType.Read;
            }
        }
        #endregion
        #region generated members
        #region public fields
        /// <summary>
        /// Gets the EquipmentMaintenanceSupplierView EntityInstanceProperty.
        /// </summary>
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityInstanceProperty<Lanlavik.PV.Common.Equipment.EquipmentMaintenanceSupplier, EquipmentMaintenanceSupplierView> EquipmentMaintenanceSupplierViewInstance =
            new EntityInstanceProperty<Lanlavik.PV.Common.Equipment.EquipmentMaintenanceSupplier, EquipmentMaintenanceSupplierView>();
        /// <summary>
        /// Gets the Cost property name.
        /// </summary>
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityValueProperty<Lanlavik.PV.Common.Equipment.EquipmentMaintenanceSupplier, EquipmentMaintenanceSupplierView, System.Nullable<decimal>> CostProperty =
            new EntityValueProperty<Lanlavik.PV.Common.Equipment.EquipmentMaintenanceSupplier, EquipmentMaintenanceSupplierView, System.Nullable<decimal>>("Cost");
        /// <summary>
        /// Gets the SupplierId property name.
        /// </summary>
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityValueProperty<Lanlavik.PV.Common.Equipment.EquipmentMaintenanceSupplier, EquipmentMaintenanceSupplierView, System.Nullable<System.Guid>> SupplierIdProperty =
            new EntityValueProperty<Lanlavik.PV.Common.Equipment.EquipmentMaintenanceSupplier, EquipmentMaintenanceSupplierView, System.Nullable<System.Guid>>("SupplierId");
        #endregion
        #region instance getters and setters
        /// <summary>
        /// Gets or sets the Cost property value.
        /// </summary>
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public System.Nullable<decimal> Cost
        {
            // Cost is only stored; the right computed above does not depend on it.
            get { return this.GetValue<System.Nullable<decimal>>(CostProperty); }
            set { base.SetValue<System.Nullable<decimal>>(CostProperty, value); }
        }
        /// <summary>
        /// Gets or sets the SupplierId property value.
        /// </summary>
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public System.Nullable<System.Guid> SupplierId
        {
            // Null is allowed here and counts as no supplier in SupplierOverrideRightType.
            get { return this.GetValue<System.Nullable<System.Guid>>(SupplierIdProperty); }
            set { base.SetValue<System.Nullable<System.Guid>>(SupplierIdProperty, value); }
        }
        #endregion
        #endregion

    }
}
