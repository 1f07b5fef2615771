using Lanlavik.Data;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.Sync;
using Lanlavik.PV.Common.Third.Farm;
using Lanlavik.PV.Common.Third.FarmLabor;
using Lanlavik.PV.Core.Third;
using System;
using System.Globalization;
using System.Text;
using ThirdEntity = Lanlavik.PV.Common.Third.Third;

namespace Lanlavik.PV.Core.Third.FarmLabor
{
    /// <summary>
    /// Service de traitements des main d'oeuvres pour la synchronisation.
    /// </summary>
    public class SyncFarmLaborRuleService : SyncRuleService<Common.Third.FarmLabor.FarmLabor, SyncFarmLaborMessageParameters>
    {
        /// <summary>
        /// Retourne le message de synchronisation.
        /// </summary>
        /// <param name="entity">L'entité créée, modifiée ou supprimée.</param>
        /// <param name="syncMessageParameters">Paramètres pour la création du message de synchronisation.</param>
        /// <param name="connect">Informations de connexion.</param>
        /// <param name="businessResult">Contient les informations sur l'exécution de la méthode.</param>
        /// <returns>Le message de synchronisation.</returns>
        protected override string GetSyncMessage(Common.Third.FarmLabor.FarmLabor entity, SyncFarmLaborMessageParameters syncMessageParameters, Lanlavik.Progiciel.Data.Connect connect, BusinessResult businessResult)
        {
            ParameterHelper.CheckNullParameter(entity, "farmLabor");
            ParameterHelper.CheckNullParameter(syncMessageParameters, "syncMessageParameters");
            // MessageId is checked because it is the key of the format resource used below.
            ParameterHelper.CheckNullParameter(syncMessageParameters.MessageId, "MessageId");

            // The lookup cache is shared across messages, so each farm group is fetched once per
            // cache.
            LookupFarmGroup lkpFarmGroup = LoadThirdService.GetFarmGroup(entity.Description.FarmGroupId, base.GetLookupCache<LookupFarmGroup>(), connect, businessResult);

            string resourceString = ApplicationResources.Instance.GetString(syncMessageParameters.MessageId);

            // With no farm group found, the message still builds, with an empty group name.
            string FarmGroupName = String.Empty;
            if (lkpFarmGroup != null)
            {
                FarmGroupName = lkpFarmGroup.Name;
            }
            // Argument {0} is the name, then a space, then the first name; {1} is the farm group
            // name.
            return String.Format(CultureInfo.CurrentCulture, resourceString, ((ThirdEntity)entity).ThirdDescription.Name + " " + ((ThirdEntity)entity).ThirdDescription.FirstName, FarmGroupName);
        }
    }
}
