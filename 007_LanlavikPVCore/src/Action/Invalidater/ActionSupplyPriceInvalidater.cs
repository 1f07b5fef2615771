/*
 * Invalidates supply prices farm by farm for the IDs gathered in ActionInvalidationInformations,
 * passing along the BusinessResult and Connect given to the constructor.
 */
using System;
using Lanlavik.Data;
using Lanlavik.PV.Engine.Economic;
using Lanlavik.Progiciel.Data;

namespace Lanlavik.PV.Core.Action.Invalidater
{
    public class ActionSupplyPriceInvalidater
    {
        //Eléments généraux
        private BusinessResult _businessResult;
        private Connect _connect;
        
        public ActionSupplyPriceInvalidater(BusinessResult businessResult, Connect connect)
        {
            this._businessResult = businessResult;
            this._connect = connect;
        }
        
        /// <summary>
        /// Calcul des invalidations
        /// </summary>
        internal void Execute(ActionInvalidationInformations infos)
        {
            // An empty farm or supply set skips the work; otherwise InvalidateSuppliesPrice runs
            // once per farm with the whole supply set, so two farms and three supplies give two
            // calls.
            if (infos == null || infos.FarmIdsToInvalidate.IsNullOrEmpty() || infos.SupplyIdsToInvalidate.IsNullOrEmpty())
                return;

            // Parcourir chaque farmId
            foreach (Guid farmId in infos.FarmIdsToInvalidate)
            {
                // Invalider les prix, on sait déjà qu'ils ne sont pas nuls
                EconomicDalService.InvalidateSuppliesPrice(infos.SupplyIdsToInvalidate, farmId, this._connect, this._businessResult);
            }
        }
    }
}
