/*
 * Wraps an OperationEquipment as a view with two typed properties, a Guid Id and a string Name.
 * Each property pairs a static EntityValueProperty descriptor with an instance wrapper that reads
 * and writes only through the inherited GetValue and SetValue. A static instance descriptor typed
 * on this view sits alongside them.
 */
using System;
using Lanlavik.PV.Common.List.Operation;
using Lanlavik.Windows.Data;
using Lanlavik.Windows.Data.PropertyDescription;

namespace Lanlavik.PV.Core.List.Operation.InputOperation
{
    /// <summary>
    /// Interface visuelle pour un OperationEquipment.
    /// </summary>
    public class OperationEquipmentView : EntityViewBase<OperationEquipment>
    {
        /// <summary>
        /// Propriété.
        /// </summary>
        public static readonly EntityInstanceProperty<OperationEquipment, OperationEquipmentView> OperationEquipmentViewInstance = new EntityInstanceProperty<OperationEquipment, OperationEquipmentView>();

        /// <summary>
        /// Propriété.
        /// </summary>
        public static readonly EntityValueProperty<OperationEquipment, OperationEquipmentView, Guid> IdProperty =
            new EntityValueProperty<OperationEquipment, OperationEquipmentView, Guid>("Id");

        /// <summary>
        /// Propriété.
        /// </summary>
        public Guid Id
        {
            // The view has no backing field for Id. The value comes from GetValue with IdProperty,
            // typed Guid by the descriptor's third type argument.
            get
            {
                return GetValue(IdProperty);
            }
            set
            {
                // The setter uses the same descriptor as the getter; pointing them at different
                // descriptors would split writes from reads.
                SetValue(IdProperty, value);
            }
        }

        /// <summary>
        /// Propriété.
        /// </summary>
        public static readonly EntityValueProperty<OperationEquipment, OperationEquipmentView, string> NameProperty =
            new EntityValueProperty<OperationEquipment, OperationEquipmentView, string>("Name");

        /// <summary>
        /// Propriété.
        /// </summary>
        public string Name
        {
            get
            {
                // Name is read through NameProperty, whose string argument matches this property's
                // name.
                return GetValue(NameProperty);
            }
            set
            {
                // Writes go through the same NameProperty descriptor the getter reads.
                SetValue(NameProperty, value);
            }
        }
    }
}
