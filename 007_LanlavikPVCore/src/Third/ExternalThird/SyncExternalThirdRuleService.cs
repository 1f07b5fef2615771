using Lanlavik.Data;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.BusinessFilter;
using Lanlavik.PV.Common.Sync;
using Lanlavik.PV.Common.Third.ExternalThird;
using Lanlavik.PV.Core.Third;
using Lanlavik.PV.Sync;
using System.Globalization;
using static Lanlavik.PV.Core.Third.LoadThirdService;

namespace Lanlavik.PV.Core.Third.ExternalThird
{
    /// <summary>
    /// Classe permettant la gestion de la synchronisation
    /// des rapports de synchronisation en rapport avec les tiers externes.
    /// </summary>
    public class SyncExternalThirdRuleService : SyncRuleService<Common.Third.ExternalThird.ExternalThird, SyncExternalThirdMessageParameters>
    {
        # region protected override method

        /// <summary>
        /// Méthode permettant de retourner un message spécifique 
        /// en fonction des paramètres du message.
        /// </summary>
        /// <param name="entity">Le tier externe ayant généré le rapport.</param>
        /// <param name="syncMessageParameters">Paramètres du rapport.</param>
        /// <param name="connect">Connecteur.</param>
        /// <param name="businessResult">Objet contenant les résultats métier.</param>
        /// <returns>Le message de synchronisation.</returns>
        protected override string GetSyncMessage(Common.Third.ExternalThird.ExternalThird entity, SyncExternalThirdMessageParameters syncMessageParameters, Progiciel.Data.Connect connect, BusinessResult businessResult)
        {
            ParameterHelper.CheckNullParameter(entity, "entity");
            ParameterHelper.CheckNullParameter(syncMessageParameters, "syncMessageParameters");
            ParameterHelper.CheckNullParameter(syncMessageParameters.MessageId, "MessageId");

            string errorMessage;
            string attachmentName = string.Empty;
            object[] messageParameterValues = new object[0];

            // The resource string is used as a composite format; for the four kinds below it gets
            // {0} = partner name and {1} = company or farm group name, for every other kind it is
            // formatted with no arguments.
            errorMessage = ApplicationResources.Instance.GetString(syncMessageParameters.MessageId);

            // Resolved before the kind check, so a lookup happens for every message even when the
            // name ends up unused.
            attachmentName = GetAttachmentName(entity, connect, businessResult);

            // Only these four kinds receive the name pair; a message for another kind that holds
            // placeholders will throw when formatted with no arguments.
            if (syncMessageParameters.ErrorKind == BusinessErrorKindsPV.Sync.CommonRef.DescriptionDataDeleted || 
                syncMessageParameters.ErrorKind == BusinessErrorKindsPV.Sync.ThirdRef.UsedThirdKind ||
                syncMessageParameters.ErrorKind == BusinessErrorKindsPV.Sync.CommonRef.DeletedModified ||
                syncMessageParameters.ErrorKind == BusinessErrorKindsPV.Sync.CommonRef.FarmGroupDeleted)
            {
                messageParameterValues = new object[] { entity.ThirdDescription.Name, attachmentName };
            }

            errorMessage = string.Format(CultureInfo.CurrentCulture, errorMessage, messageParameterValues);
            return errorMessage;
        }

        # endregion protected override method

        # region Private method

        /// <summary>
        /// Récupère les informations concernant la pièce jointe impactée par le rapport de synchronisation.
        /// </summary>
        /// <param name="entity">Tier externe.</param>
        /// <param name="connect">Lien de connexion.</param>
        /// <param name="businessResult">Le résultat métier contenant les alertes et les erreurs.</param>
        /// <returns>Les informations de la pièce jointe.</returns>
        private string GetAttachmentName(Common.Third.ExternalThird.ExternalThird entity, ConnectBase connect, BusinessResult businessResult)
        {
            Common.Third.Company.LookupCompany centralCompany = null;
            Common.Third.Farm.LookupFarmGroup centralFarmGroup = null;

            string attachmentName = string.Empty;

            // A null or empty company id skips the lookup and leaves the name empty.
            if (!GuidHelper.IsNullOrEmpty(entity.Description.CompanyId))
            {
                centralCompany = GetCompany(entity.Description.CompanyId.Value, GetLookupCache<Common.Third.Company.LookupCompany>(), connect, businessResult);
                if (centralCompany != null)
                {
                    attachmentName = centralCompany.Name;
                }
            }

            // Checked after the company on purpose: when both ids are set and the farm group
            // resolves, its name wins over the company name.
            if (!GuidHelper.IsNullOrEmpty(entity.Description.FarmGroupId))
            {
                centralFarmGroup = GetFarmGroup(entity.Description.FarmGroupId.Value, GetLookupCache<Common.Third.Farm.LookupFarmGroup>(), connect, businessResult);
                // A farm group that is not found keeps whatever company name was already found, or
                // the empty string.
                if (centralFarmGroup != null)
                {
                    attachmentName = centralFarmGroup.Name;
                }
            }

            return attachmentName;
        }

        # endregion Private method
    }
}
