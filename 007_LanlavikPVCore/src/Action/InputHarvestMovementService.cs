using Lanlavik.Data;
using Lanlavik.PV.Common.Action;
using Lanlavik.PV.Common.DalTools;
using Lanlavik.ServiceModel;
using Microsoft.Data.SqlClient;
using System;

namespace Lanlavik.PV.Core.Action
{
    /// <summary>
    /// Service pour le chargement des opérations de livraison et de sortie pour la saisie de facture.
    /// </summary>
    public class InputHarvestMovementService : ServiceBase, IInputHarvestMovementService
    {
        /// <summary>
        /// Charge les opérations de livraison et de sortie pour une affaire et un type de facture donnés.
        /// </summary>
        /// <param name="filter">Filtre de recherche indiquant l'affaire et le type de facture à retourner.</param>
        /// <returns>
        /// Business Result contenant la liste des opérations <see cref="LookupHarvestMovement"/> retournées ou un
        /// message d'erreur métier en cas d'échec du chargement.
        /// </returns>
        public BusinessResult<List<LookupHarvestMovement>> LoadLookupHarvestMovements(LookupHarvestMovementFilter filter)
        {
            var result = new BusinessResult<List<LookupHarvestMovement>>();
            using (var session = new DataAccessSession<SqlDataExceptionHandlerHarvestMovement>(result))
            {
                // The loader writes its errors into the same result it returns, so the session
                // below sees them before completing.
                var dalLoader = new LookupHarvestMovementDalLoader
                {
                    Br = result,
                    Connect = session.Connection
                };

                // Value is set even on failure; callers should check IsSuccess before using it.
                result.Value = dalLoader.Load(filter);

                // Without Complete, disposing the session does not commit its work.
                if (result.IsSuccess)
                {
                    session.Complete();
                }
            }

            return result;
        }

        /// <summary>
        /// Récupère les quantités facturées pour une liste d'opérations d'intrants.
        /// </summary>
        /// <param name="harvestMovementIds">Opérations d'intrants pour lesquelles récupérer les quantités facturées.</param>
        /// <returns>
        /// Résultat de l'exécution du service contenant les quantités facturées pour chaque opération d'intrant sous
        /// la forme d'une liste de tuples dans laquelle l'<see cref="Tuple{T1, T2}.Item1"/> est l'identifiant de
        /// l'opération et l'<see cref="Tuple{T1, T2}.Item2"/> la quantité facturée.
        /// </returns>
        public BusinessResult<List<Tuple<Guid, decimal>>> GetInvoicedQuantities(IList<Guid> harvestMovementIds)
        {
            var result = new BusinessResult<List<Tuple<Guid, decimal>>>();
            using (var session = new DataAccessSession<SqlDataExceptionHandlerHarvestMovement>(result))
            {
                // Shares the returned result and the session's connection, so errors from the
                // loader show up in the result this method returns.
                var dalLoader = new LookupHarvestMovementDalLoader
                {
                    Br = result,
                    Connect = session.Connection
                };

                // Each tuple pairs a movement identifier (Item1) with its invoiced quantity
                // (Item2).
                result.Value = dalLoader.GetInvoicedQuantities(harvestMovementIds);

                if (result.IsSuccess)
                {
                    // Completed only on success, leaving the session uncommitted when any error
                    // was recorded.
                    session.Complete();
                }
            }

            return result;
        }
    }
}
