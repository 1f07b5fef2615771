using System.Globalization;
using Lanlavik.Data;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.List;
using Lanlavik.PV.Common.List.HarvestYear;
using Lanlavik.PV.Common.Parcels.Islet;
using Lanlavik.PV.Common.Sync;
using Lanlavik.PV.Common.Third.Farm;
using Lanlavik.PV.Core.List;
using Lanlavik.PV.Core.Third;
using Lanlavik.Progiciel.Data;

namespace Lanlavik.PV.Core.Parcels.Islet
{
    /// <summary>
    /// Classe des règles métier concernant les messages de synchronisation sur ilôts.
    /// </summary>
    public class SyncIsletRuleService : SyncRuleService<Common.Parcels.Islet.Islet, SyncIsletMessageParameters>
    {
        /// <summary>
        /// Message de synchro à retourner.
        /// </summary>
        /// <param name="entity">Entité.</param>
        /// <param name="syncMessageParameters">Paramètre des messages de synchro.</param>
        /// <param name="connect">Connexion.</param>
        /// <param name="businessResult">Erreur à remplir.</param>
        /// <returns>Le message de synchronisation.</returns>
        protected override string GetSyncMessage(Common.Parcels.Islet.Islet entity, SyncIsletMessageParameters syncMessageParameters, Connect connect, BusinessResult businessResult)
        {
            // The resource text is a format string whose placeholders must match the argument
            // order built below for the error kind.
            string message = ApplicationResources.Instance.GetString(syncMessageParameters.MessageId);
            // For error kinds not handled below this stays empty, and the resource text is still
            // passed through string.Format.
            object[] messageParams = new object[0];

            // Farm and harvest year go through lookup caches, so repeated messages for the same
            // farm or year can reuse them.
            var farm = LoadThirdService.GetFarm(entity.FarmId, GetLookupCache<LookupFarm>(), connect, businessResult);
            var harvestYear = LoadListService.GetHarvestYear(entity.HarvestYearId, GetLookupCache<LookupHarvestYear>(), connect, businessResult);
            if (syncMessageParameters.ErrorKind == BusinessErrorKindsPV.Sync.IsletRef.UsedIslet ||
                syncMessageParameters.ErrorKind == BusinessErrorKindsPV.Sync.CommonRef.DescriptionDataDeleted)
            {
                messageParams = new object[] { farm.Name, harvestYear.YearId, entity.Code, entity.Name };
            }
            else if (syncMessageParameters.ErrorKind == BusinessErrorKindsPV.Sync.IsletRef.DeletedExistingIsletCode)
            {
                // OldValue is passed twice so the text can quote the old code in two places.
                messageParams = new object[] { farm.Name, harvestYear.YearId, syncMessageParameters.OldValue, entity.Name, syncMessageParameters.OldValue, entity.Code };
            }
            else if (syncMessageParameters.ErrorKind == BusinessErrorKindsPV.Sync.CommonRef.DeletedModified)
            {
                // This kind orders its arguments code, year, farm, unlike the other kinds.
                messageParams = new object[] { entity.Code, harvestYear.YearId, farm.Name };
            }

            // Current culture is used because this text is shown to the user.
            message = string.Format(CultureInfo.CurrentCulture, message, messageParams);
            return message;
        }
    }
}
