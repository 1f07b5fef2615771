using System;
using System.Data.Common;
using System.Globalization;
using Lanlavik.Data;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.Guidance;
using Lanlavik.PV.Common.Third.Farm;
using Lanlavik.PV.Common.Sync;
using Lanlavik.Progiciel.Data;

#pragma warning disable CS8625

namespace Lanlavik.PV.Core.Guidance
{
    /// <summary>Les paramètres de message de synchronisation pour les guidés libres</summary>
    public class SyncFreeGuidanceMessageParameters : SyncMessageParameters
	{
	
    }

    /// <summary>Service permettant de gérer les règles métier du module GPS lors de la suppression de données</summary>
    public class SyncFreeGuidanceRuleService : SyncRuleService<FreeGuidance, SyncFreeGuidanceMessageParameters>
    {
        /// <summary>Surcharge de la méthode pour remonter les messages de synchronisation des guidés libres</summary>
        /// <param name="entity">Guidé</param>
        /// <param name="syncMessageParameters">Les paramètres de message</param>
        /// <param name="connect">Contexte d'exécution de requêtes</param>
        /// <param name="businessResult">Résultat du service</param>
        protected override string GetSyncMessage(FreeGuidance entity, SyncFreeGuidanceMessageParameters syncMessageParameters, Connect connect, BusinessResult businessResult)
        {
            var message = string.Empty;
            var farmName = string.Empty;
            LookupFarm farm = null;

            // Two empty strings are the default so that placeholders {0} and {1} still resolve for
            // error kinds other than DescriptionDataDeleted. A resource with an index of 2 or more
            // would make String.Format throw FormatException.
            object[] messageParameters = new object[] { string.Empty, string.Empty };

            message = ApplicationResources.Instance.GetString(syncMessageParameters.MessageId);

            // Récupération de la ferme
            if (!GuidHelper.IsNullOrEmpty(entity.FarmId))
            {
                // The farm is loaded only when FarmId is set. If no farm is found, farmName stays
                // empty and the message is still built.
                farm = Third.LoadThirdService.GetFarm(entity.FarmId, GetLookupCache<LookupFarm>(), connect, businessResult);

                if (farm != null)
                    farmName = farm.Name;
            }

            // Message pour la ferme
            if (syncMessageParameters.ErrorKind == BusinessErrorKindsPV.Sync.CommonRef.DescriptionDataDeleted)
                messageParameters = new object[] { farmName, entity.Caption };

            // Mise en forme du message
            message = String.Format(CultureInfo.CurrentCulture, message, messageParameters);

            return message;
        }
    }
}
