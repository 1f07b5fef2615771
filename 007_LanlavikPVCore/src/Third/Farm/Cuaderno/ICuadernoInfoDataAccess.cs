using System.Collections.Generic;
using Lanlavik.Data;
using Lanlavik.PV.Common;

namespace Lanlavik.PV.Core.Third.Farm.Cuaderno
{
    /// <summary>
    /// Interface qui fournit les fonctions de la couche d'accès aux données des informations Cuaderno de la fiche exploitation (Farm).
    /// </summary>
    public interface ICuadernoInfoDataAccess
    {
        /// <summary>
        /// Obtention de la liste des codes de Unités de Gestion qui sont rattachés à une liste d'exploitations.
        /// </summary>
        /// <param name="farmIds">Liste des identifiants des exploitations à rechercher.</param>
        /// <param name="connect">connexion base de données.</param>
        /// <returns>Le dictionnaire des RA possèdant au moins un code et initialisé avec les codes des unités de gestion.</returns>
        BusinessResult<Dictionary<System.Guid, string>> GetManagementUnits(IEnumerable<System.Guid> farmIds, ConnectBase connect = null);
    }
}
