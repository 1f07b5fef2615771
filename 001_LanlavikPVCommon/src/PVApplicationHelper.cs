using Lanlavik.Progiciel;
using Lanlavik.Progiciel.Windows;
using Lanlavik.Windows;
using System;
using System.ServiceModel;

namespace Lanlavik.PV.Common
{
    /// <summary>
    /// Classe statique qui gère les informations de la version
    /// </summary>
    public static class PVApplicationHelper
    {
        /// <summary>
        /// Version courante de l'application
        /// </summary>
        private static Version _applicationVersion;

        /// <summary>
        /// Radical
        /// </summary>
        private static RadicalApplication _radicalApplication;

        /// <summary>
        /// Gets or sets the application version.
        /// </summary>
        /// <value>The application version.</value>
        public static Version ApplicationVersion
        {
            // The version is read from the running application on first use and cached; a value
            // assigned through the setter takes its place, and assigning null makes the next read
            // load it again.
            get
            {
                if (_applicationVersion == null)
                {
                    //On initialise la variable avec la version de l'application
                    _applicationVersion = Application.Current.ApplicationVersion;
                }
                return _applicationVersion;
            }
            set { _applicationVersion = value; }
        }

        /// <summary>
        /// Gets or sets the radical application.
        /// </summary>
        /// <value>The radical application.</value>
        public static RadicalApplication RadicalApplication
        {
            get
            {
                // Zero counts as unset, so the value is read lazily from the running application;
                // if the application's own value is zero, it is read again on every access.
                if (_radicalApplication == 0)
                {
                    //On initialise la variable avec le radical de l'application
                    _radicalApplication = Application.Current.RadicalApplication;
                }
                return _radicalApplication;
            }
            set { _radicalApplication = value; }
        }
    }
}
