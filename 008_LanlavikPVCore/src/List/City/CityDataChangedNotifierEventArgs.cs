using Lanlavik.PV.Common;

namespace Lanlavik.PV.Core.List.City
{
    /// <summary>
    /// Arguments d'évènement pour la notion de changement de données des villes
    /// </summary>
    public class CityDataChangedNotifierEventArgs : DataChangedNotifierEventArgs
    {
        /// <summary>
        /// Constructeur
        /// </summary>
        public CityDataChangedNotifierEventArgs()
        {

        }
    }
}
