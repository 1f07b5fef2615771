using Lanlavik.PV.Common;

namespace Lanlavik.PV.Core.Wanaka
{
    /// <summary>
    /// Informations concernant les tirages à synchroniser
    /// </summary>
    public class WanakaOfferDataChangedNotifierEventArgs : DataChangedNotifierEventArgs
    {
        /// <summary>
        /// Construit une instance.
        /// </summary>
        public WanakaOfferDataChangedNotifierEventArgs() : base()
        {
        }
    }
}
