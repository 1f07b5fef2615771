using Lanlavik.PV.Common.Parcels;
using Lanlavik.PV.Common.Parcels.CadastralPlot;
using Lanlavik.PV.Common.Sync;
using Lanlavik.PV.Common.Third.Farm;
using Lanlavik.PV.Core.Third;
using Lanlavik.Progiciel.Data;
using System.Globalization;

namespace Lanlavik.PV.Core.Parcels.CadastralPlot
{
    /// <summary>
    /// Classe de sychronisation des contrôles métiers d'une parcelle
    /// </summary>
    public class SyncCadastralPlotRuleService : SyncRuleService<Common.Parcels.CadastralPlot.CadastralPlot, SyncCadastralPlotMessageParameters>
    {
        /// <summary>
        /// Obtient le message associé au message de synchronisation
        /// </summary>
        /// <param name="entity">Entité métier.</param>
        /// <param name="syncMessageParameters">Paramètres du message à insérer en base</param>
        /// <param name="connect">objet de repository</param>
        /// <param name="businessResult">traitement résultat</param>
        /// <returns>le message</returns>
        protected override string GetSyncMessage(Common.Parcels.CadastralPlot.CadastralPlot entity, SyncCadastralPlotMessageParameters syncMessageParameters, Connect connect, Lanlavik.Data.BusinessResult businessResult)
        {
            string message = string.Empty;
            object[] messageParams = new object[0];
            // The resource text is a format string whose placeholders must match the argument
            // count chosen below for the error kind.
            message = ApplicationResources.Instance.GetString(syncMessageParameters.MessageId);

            // chargement de la ferme afin de obtenir le nom de la ferme pour les affichages dans les logs
            LookupFarm parentEntity = LoadThirdService.GetFarm(entity.FarmId, this.GetLookupCache<LookupFarm>(), connect, businessResult);

            // DescriptionDataDeleted/UsedFarmGroupCadastralPlot
            if (syncMessageParameters.ErrorKind == Lanlavik.Data.BusinessErrorKindsPV.Sync.CommonRef.DescriptionDataDeleted)
            {
                // Deleted-data messages take three arguments: locality, section and plan number.
                messageParams = new object[] { entity.Locality, entity.Section, entity.PlanNumber };
            }
            else if (syncMessageParameters.ErrorKind == Lanlavik.Data.BusinessErrorKindsPV.Sync.CadastralPlotRef.UsedFarmGroupCadastralPlot)
            {
                // Used-farm-group messages put the farm name first, then locality, section and
                // plan number.
                messageParams = new object[] { parentEntity.Name, entity.Locality, entity.Section, entity.PlanNumber };
            }

            // For any other error kind messageParams stays empty, so the message text must then
            // contain no placeholders.
            message = string.Format(CultureInfo.CurrentCulture, message, messageParams);
            return message;
        }
    }
}
