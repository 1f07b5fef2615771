using System;
using System.Collections.Generic;
using System.Linq;

namespace Lanlavik.PV.Core.Map.POI
{
    public partial class SyncPieceOfInformationService
    {
        /// <summary>
        /// Supprime les enfants des types d'informations : les informations données par leurs identifiants et celles qui
        /// portent un des types donnés (avant leurs types, le lien des informations vers leur type étant restreint).
        /// </summary>
        /// <param name="pieceOfInformationIds">Les identifiants des informations à supprimer (null : aucune par identifiant)</param>
        /// <param name="informationTypeIds">Les identifiants des types dont les informations sont à supprimer</param>
        /// <param name="service">Le service d'accès aux données, sur la session de la synchro</param>
        private static void DeleteAssociations(IEnumerable<Guid> pieceOfInformationIds, IEnumerable<Guid> informationTypeIds, InformationTypeDalService service)
        {
            service.DeletePiecesOfInformation(pieceOfInformationIds?.ToList(), informationTypeIds?.ToList());
        }
    }
}
