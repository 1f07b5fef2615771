using Lanlavik.Windows.Data.Internal;
using Lanlavik.Windows.Data.PropertyDescription;

namespace Lanlavik.PV.Core.Location
{
    /// <summary>
    /// An input property of an address and the view that holds it: the location helpers read and set the address's
    /// fields (postal code, city, region...) through it when the country, the city or the postal code changes.
    /// </summary>
    /// <typeparam name="T">The type of the property's value.</typeparam>
    public class InputPropertyData<T>
    {
        /// <summary>
        /// An empty one, its property and view given afterwards.
        /// </summary>
        public InputPropertyData()
        {
        }

        /// <summary>
        /// The property given, on the view that holds it.
        /// </summary>
        public InputPropertyData(IInputPropertyDescriptor<T> property, IView propertyOwnerView)
        {
            Property = property;
            PropertyOwnerView = propertyOwnerView;
        }

        /// <summary>
        /// The property.
        /// </summary>
        public IInputPropertyDescriptor<T> Property { get; set; }

        /// <summary>
        /// The view that holds the property.
        /// </summary>
        public IView PropertyOwnerView { get; set; }
    }
}
