// Stand-in for the maker's framework class Lanlavik.Progiciel.Windows.Controls.PostalAddressControl: the fields of a postal
// address (its city and postal code taken in lookups of locations); it tells the screen holding it when the city or the
// postal code lookup is initialized, so that the screen sets the location filter they load with.
using System.Windows.Controls;
using Lanlavik.Progiciel.Data.PostalAddress;
using Lanlavik.Windows.Lookups;

namespace Lanlavik.Progiciel.Windows.Controls
{
    public class PostalAddressControl : UserControl
    {
        /// <summary>Handles the initialization of a lookup of the address (its location filter in the event data).</summary>
        public delegate void LookupInitializeEventHandler(object sender, InitializeLookupModuleEventArgs<LocationFilter> e);

        /// <summary>Raised when the city lookup is initialized.</summary>
        public event LookupInitializeEventHandler LookupCityInitializing;

        /// <summary>Raised when the postal code lookup is initialized.</summary>
        public event LookupInitializeEventHandler LookupPostalCodeInitializing;

        /// <summary>Tells the handlers that the city lookup is being initialized.</summary>
        protected virtual void OnLookupCityInitializing(InitializeLookupModuleEventArgs<LocationFilter> e)
        {
            LookupCityInitializing?.Invoke(this, e);
        }

        /// <summary>Tells the handlers that the postal code lookup is being initialized.</summary>
        protected virtual void OnLookupPostalCodeInitializing(InitializeLookupModuleEventArgs<LocationFilter> e)
        {
            LookupPostalCodeInitializing?.Invoke(this, e);
        }
    }
}
