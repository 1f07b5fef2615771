using Lanlavik.PV.Common.Map.Spreading;
using System.Collections.Generic;
using System.Linq;
using Lanlavik.PV.Common;

namespace Lanlavik.PV.Core.Map.Spreading
{
    /// <summary>Classe métier gérant les règles de zone d'exclusion des causes d'exclusions</summary>
    public class ExclusionCauseRuleService
    {
        private SyncExclusionCauseRuleService _syncExclusionCauseRuleService;

        public SyncExclusionCauseRuleService SyncExclusionCauseRuleService => _syncExclusionCauseRuleService ??= new SyncExclusionCauseRuleService();

        /// <summary>Vérification des données liée pour Suppression de causes d'exclusions</summary>
        /// <param name="exclusionCauses">Liste des causes d'exclustion à vérifier</param>
        /// <returns>Résultat du business</returns>
        public Lanlavik.Data.BusinessResult CheckLinkedData(List<ExclusionCause> exclusionCauses)
        {
            ParameterHelper.CheckNullParameter(exclusionCauses, "exclusionCauses");

            Lanlavik.Data.BusinessResult br = new Lanlavik.Data.BusinessResult();
            // An empty list returns a successful result without querying the database.
            if (exclusionCauses.Any())
            {
                // Vérification en base pour toutes les causes d'exclusions portant sur des groupes d'exploitations
                List<ExclusionCause> localFarmGroupCauses = new List<ExclusionCause>(exclusionCauses.Where(item => !GuidHelper.IsNullOrEmpty(item.FarmGroupId)));
                
                // Message générique des causes d'exclusions portant sur des groupes d'exploitations
                SyncExclusionCauseMessageParameters exclusionCauseSyncMessageParameters = new SyncExclusionCauseMessageParameters()
                {
                    MessageId = "Core.Map.Spreading.Message.DeletedExclusionCauseFarmGroupSyncMessage",
                    ErrorKind = Sync.CommonRef.FarmGroupDeleted
                };
                // Unlike the zone check, the key is looked up in the Id column of PV.FarmGroup. A
                // missing group adds a FarmGroupDeleted error to br.
                SyncExclusionCauseRuleService.CheckExistingData(localFarmGroupCauses, item => item.FarmGroupId, exclusionCauseSyncMessageParameters, "PV.FarmGroup", "Id", br);
            }
            return br;
        }
    }
}
