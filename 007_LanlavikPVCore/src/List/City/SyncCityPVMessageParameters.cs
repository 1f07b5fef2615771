using System.Collections.Generic;
using Lanlavik.PV.Common.Sync;

namespace Lanlavik.PV.Core.List.City
{
  /// <summary>
  /// <para xml:lang="fr">Paramètres de message de synchronisation de ville</para>
  /// <para xml:lang="en">City synchronization message parameters</para>
  /// </summary>
  public class SyncCityPVMessageParameters : SyncMessageParameters
  {
  }
}
