using System.Runtime.Serialization;
using Lanlavik.PV.Common.Sync;

// ReSharper disable once CheckNamespace - Compatibilité ascendante avec le WCF, ne pas modifier.

namespace Lanlavik.PV.Core.List.AnimalCategory
{
  /// <summary>
  /// Paramètres d'un message de synchronisation des types d'animaux.
  /// </summary>
  [DataContract]
  public sealed class SyncAnimalCategoryMessageParameters : SyncMessageParameters
  {
  }
}
