/*
 * Wraps an OperationSupplyKind as a view with two typed properties, an int Id and a string Name.
 * Each property pairs a static EntityValueProperty descriptor with an instance wrapper that goes
 * only through the inherited GetValue and SetValue. Unlike the Guid-keyed operation views, this
 * one types Id as int through the descriptor's third type argument.
 */
using Lanlavik.PV.Common.List.Operation;
using Lanlavik.Windows.Data;
using Lanlavik.Windows.Data.PropertyDescription;

namespace Lanlavik.PV.Core.List.Operation.InputOperation
{
    /// <summary>
    /// Interface visuelle pour un OperationSupplyKind.
    /// </summary>
    public class OperationSupplyKindView : EntityViewBase<OperationSupplyKind>
    {
        /// <summary>
        /// Propriété.
        /// </summary>
        public static readonly EntityInstanceProperty<OperationSupplyKind, OperationSupplyKindView> OperationSupplyKindViewInstance = new EntityInstanceProperty<OperationSupplyKind, OperationSupplyKindView>();

        /// <summary>
        /// Propriété.
        /// </summary>
        public static readonly EntityValueProperty<OperationSupplyKind, OperationSupplyKindView, int> IdProperty =
            new EntityValueProperty<OperationSupplyKind, OperationSupplyKindView, int>("Id");

        /// <summary>
        /// Propriété.
        /// </summary>
        public int Id
        {
            // There is no backing field here. Id is fetched through IdProperty, and its int type
            // comes from the descriptor, so no cast is needed.
            get
            {
                return GetValue(IdProperty);
            }
            set
            {
                // The setter shares IdProperty with the getter; the two must stay on the same
                // descriptor.
                SetValue(IdProperty, value);
            }
        }

        /// <summary>
        /// Propriété.
        /// </summary>
        public static readonly EntityValueProperty<OperationSupplyKind, OperationSupplyKindView, string> NameProperty =
            new EntityValueProperty<OperationSupplyKind, OperationSupplyKindView, string>("Name");

        /// <summary>
        /// Propriété.
        /// </summary>
        public string Name
        {
            // Name is read through NameProperty, whose string argument matches this property's
            // name.
            get
            {
                return GetValue(NameProperty);
            }
            set
            {
                // Writes use the same NameProperty descriptor as the getter.
                SetValue(NameProperty, value);
            }
        }
    }
}
