using Lanlavik.Progiciel.Data.PostalAddress;
using System;

namespace Lanlavik.PV.Core.Location
{
    /// <summary>
    /// Représente les arguments des évènements propres à <see cref="LocationKinds"/>
    /// </summary>
    public class LocationKindsEventArgs : EventArgs
    {
        /// <summary>
        /// Code ISO 2 du pays
        /// </summary>
        public string CountryCodeIso
        {
            // Holds the two-letter ISO country code. Nothing here validates or normalizes it, so
            // handlers receive whatever the raiser set.
            get;
            set;
        }

        /// <summary>
        /// Type de localisations
        /// </summary>
        public LocationKinds LocationKinds
        {
            get;
            set;
        }
    }
}
