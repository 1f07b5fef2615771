using System;
using System.Collections.Generic;
using Lanlavik.Data;
using Lanlavik.PV.Common.Sync;
using Lanlavik.PV.Common.Wanaka;

namespace Lanlavik.PV.Core.Wanaka
{
    /// <summary>
    /// Service pour les commandes localisées
    /// </summary>
    public class InputWanakaOrderService : Lanlavik.ServiceModel.ServiceBase, IInputWanakaOrderService
    {
        /// <summary>
        /// Ajoute une commande localisée
        /// </summary>
        public BusinessResult AddOrder(WanakaOrder order)
        {
            // Each operation only forwards to the data-access layer, which owns validation and its
            // business result.
            return WanakaOrderDalService.AddOrder(order);
        }

        /// <summary>
        /// Supprime une commande localisée
        /// </summary>
        /// <returns>Résultat de l'opération</returns>
        public BusinessResult DeleteOrders(List<Guid> orderIds)
        {
            // The whole id list is passed in one call.
            return WanakaOrderDalService.DeleteOrders(orderIds);
        }

        /// <summary>
        /// Met à jour une commande localisée existante.
        /// </summary>
        /// <returns>Résultat opération</returns>
        public BusinessResult UpdateOrder(WanakaOrder order)
        {
            return WanakaOrderDalService.UpdateOrder(order);
        }

        /// <summary>
        /// Charge des commandes localisées correspondant au filtre
        /// </summary>
        /// <param name="filter">Filtre WanakaOrderFilter</param>
        /// <returns>Liste des commandes localisées</returns>
        public BusinessResult<List<WanakaOrder>> LoadOrders(WanakaOrderFilter filter)
        {
            return WanakaOrderDalService.LoadWanakaOrders(filter);
        }
    }
}
