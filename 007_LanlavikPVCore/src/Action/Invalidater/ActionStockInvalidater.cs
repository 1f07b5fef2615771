/*
 * Hands the farm, supply, harvest-year and movement-date data collected in
 * ActionInvalidationInformations to StockEngine.InvalidateStock, using the BusinessResult and
 * Connect given to the constructor.
 */
using System;
using System.Collections.Generic;
using Lanlavik.Data;
using Lanlavik.PV.Engine.Economic.Stock;
using Lanlavik.Progiciel.Data;

namespace Lanlavik.PV.Core.Action.Invalidater
{
    public class ActionStockInvalidater
    {
        //Eléments généraux
        private BusinessResult _businessResult;
        private Connect _connect;
        
        public ActionStockInvalidater(BusinessResult businessResult, Connect connect)
        {
            this._businessResult = businessResult;
            this._connect = connect;
        }

        /// <summary>
        /// Calcul des invalidations
        /// </summary>
        internal void Execute(ActionInvalidationInformations infos)
        {
            // No stock call is made unless at least one farm and one supply are set, so a change
            // touching only plots, or plots whose farm lookup found nothing, invalidates no stock.
            if (infos == null || infos.FarmIdsToInvalidate.IsNullOrEmpty() || infos.SupplyIdsToInvalidate.IsNullOrEmpty())
                return;
            
            
            // Date de mouvement ?
            StockEngine.InvalidateStock(infos.HarvestYearId, (IReadOnlyCollection<System.Guid>)infos.FarmIdsToInvalidate, (IReadOnlyCollection<System.Guid>)infos.SupplyIdsToInvalidate, infos.MovementDate, this._connect, this._businessResult);
        }
    }
}
