using System.Collections.Generic;
using Lanlavik.Data;
using Lanlavik.PV.Common;
using Lanlavik.Progiciel.Data;

namespace Lanlavik.PV.Core.Third.Farm
{
  /// <summary>
  /// Fournit les fonctions de la couche d'accès aux données des exploitations (Farm).
  /// </summary>
  public interface IFarmDataAccess
  {
    /// <summary>
    /// Obtention de la liste des SIRET pour un ensemble d'identifiants d'exploitation.
    /// </summary>
    /// <param name="farmIds">Liste des identifiants des exploitations à rechercher.</param>
    /// <param name="connect">connexion base de donnkées.</param>
    /// <returns>Un dictionnaire complété avec l'identifiant de l'exploitation, et le SIRET correspondant</returns>
    BusinessResult<Dictionary<System.Guid, string>> GetFarmSirets(List<System.Guid> farmIds, ConnectBase connect);
  }
}
