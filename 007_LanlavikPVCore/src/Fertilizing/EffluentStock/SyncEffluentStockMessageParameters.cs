using Lanlavik.Data;
using Lanlavik.PV.Common.Sync;

namespace Lanlavik.PV.Core.Fertilizing.EffluentStock
{
    /// <summary>
    /// Message paramètre helper des messages métiers du Rule de l'EffluentStock dans une fichier de sync
    /// </summary>
    public class SyncEffluentStockMessageParameters : SyncMessageParameters
    {
        #region Constructor
        /// <summary>
        /// Constructeur par défaut
        /// </summary>
        public SyncEffluentStockMessageParameters()
            : base()
        {
        }
        #endregion
    }
}
