using System.Collections.Generic;
using System.Globalization;
using Lanlavik.Data;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.List.City;
using Lanlavik.PV.Common.Sync;
using Lanlavik.PV.Sync;
using Lanlavik.Progiciel.Data;
using Lanlavik.PV.Common.Rules;

namespace Lanlavik.PV.Core.List.City
{
  /// <summary>
  /// <para xml:lang="fr">Service de synchronisation des villes</para>
  /// <para xml:lang="en">Cities synchronization service</para>
  /// </summary>
  public class SyncCityPVRuleService : SyncRuleService<CityPV, SyncCityPVMessageParameters>
  {
    /// <summary>
    /// <para xml:lang="fr">Obtient le message de synchronisation spécifique à l'entité de type ville</para>
    /// <para xml:lang="en">Gets synchronization message specific to entity of type city</para>
    /// </summary>
    /// <param name="entity"><para xml:lang="fr">La ville concernée par le message de synchronisation</para><para xml:lang="en">The city concerned by the synchronization message</para></param>
    /// <param name="syncMessageParameters"><para xml:lang="fr">Les paramètres spécifiques au message de synchronisation</para><para xml:lang="en">The parameters specific to the synchronization message</para></param>
    /// <param name="connect"><para xml:lang="fr">Connection à la base de données</para><para xml:lang="en">The database connection</para></param>
    /// <param name="businessResult"><para xml:lang="fr">Résultat de l'opération métier en cours</para><para xml:lang="en">The result of action in progress</para></param>
    /// <returns><para xml:lang="fr">message de synchronisation spécifique à l'entité de type ville</para><para xml:lang="en">synchronization message specific to entity of type city</para></returns>
    protected override string GetSyncMessage(CityPV entity, SyncCityPVMessageParameters syncMessageParameters, Connect connect, BusinessResult businessResult)
    {
      string message;
      object[] messageParameters = null;

      message = ApplicationResources.Instance.GetString(syncMessageParameters.MessageId);

      // Each error kind supplies its own arguments in the order the resource string expects: name,
      // old value, then code for a deleted existing code.
      if (syncMessageParameters.ErrorKind == BusinessErrorKindsPV.Sync.CityRef.DeletedExistingCityCode)
      {
        messageParameters = new object[] { entity.Name, syncMessageParameters.OldValue, entity.Code };
      }

      // Any other error kind leaves messageParameters null, so its resource string must contain no
      // placeholders or formatting will fail.
      if (syncMessageParameters.ErrorKind == BusinessErrorKindsPV.Sync.CommonRef.DeletedModified)
      {
        messageParameters = new object[] { entity.Name, entity.Code };
      }

      // CurrentCulture is used because the text is shown to the user, not stored.
      message = string.Format(CultureInfo.CurrentCulture, message, messageParameters ?? new object[0]);

      return message;
    }
  }
}
