using System.Collections.Generic;
using Lanlavik.Data;
using Lanlavik.Progiciel.Data;

namespace Lanlavik.PV.Core.Third.FarmLabor
{
  /// <summary>
  /// Fournit les fonctions de la couche d'accès aux données des main d'œuvre du RA (FarmLabor).
  /// </summary>
  public interface IFarmLaborDataAccess
  {
    /// <summary>
    /// Obtention du dictionnaire des main d'œuvre du RA pour un ensemble
    /// d'exploitations.
    /// </summary>
    /// <param name="farmIds">Liste des identifiants des exploitations à rechercher.</param>
    /// <param name="connect">Connection.</param>
    /// <returns>Le dictionnaire des RA possèdant au moins un code et initialisé avec la liste des codes des main d'œuvre pour chacun des RA des exploitations.</returns>
    BusinessResult<Dictionary<System.Guid, List<FarmerIdentification>>> GetFarmerIdentifications(IEnumerable<System.Guid> farmIds, ConnectBase connect = null);
  }
}
