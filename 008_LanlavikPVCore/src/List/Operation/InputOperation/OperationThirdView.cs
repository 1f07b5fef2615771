/*
 * Wraps an OperationThird as a view with two typed properties, a Guid Id and a string Name. Each
 * property pairs a static EntityValueProperty descriptor with an instance wrapper that reads and
 * writes only through the inherited GetValue and SetValue. A static instance descriptor typed on
 * this view is declared alongside them.
 */
using System;
using Lanlavik.PV.Common.List.Operation;
using Lanlavik.Windows.Data;
using Lanlavik.Windows.Data.PropertyDescription;

namespace Lanlavik.PV.Core.List.Operation.InputOperation
{
    /// <summary>
    /// Interface visuelle pour un OperationThird.
    /// </summary>
    public class OperationThirdView : EntityViewBase<OperationThird>
    {
        /// <summary>
        /// Propriété.
        /// </summary>
        public static readonly EntityInstanceProperty<OperationThird, OperationThirdView> OperationThirdViewInstance = new EntityInstanceProperty<OperationThird, OperationThirdView>();

        /// <summary>
        /// Propriété.
        /// </summary>
        public static readonly EntityValueProperty<OperationThird, OperationThirdView, Guid> IdProperty =
            new EntityValueProperty<OperationThird, OperationThirdView, Guid>("Id");

        /// <summary>
        /// Propriété.
        /// </summary>
        public Guid Id
        {
            // There is no backing field for Id. The Guid value comes from GetValue with
            // IdProperty.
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
        public static readonly EntityValueProperty<OperationThird, OperationThirdView, string> NameProperty =
            new EntityValueProperty<OperationThird, OperationThirdView, string>("Name");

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
                // Writes use the same NameProperty descriptor that the getter reads.
                SetValue(NameProperty, value);
            }
        }
    }
}
