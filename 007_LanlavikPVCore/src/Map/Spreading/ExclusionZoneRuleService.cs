using Lanlavik.PV.Common.Map.Spreading;
using System.Collections.Generic;
using System.Linq;
using Lanlavik.PV.Common;

namespace Lanlavik.PV.Core.Map.Spreading
{
    /// <summary>Classe métier gérant les règles de zone d'exclusion des zones d'exclusion spatiales</summary>
    public class ExclusionZoneRuleService
    {
        private SyncExclusionZoneRuleService _syncExclusionZoneRuleService;

        /// <summary>
        /// The sync service is created on first use and then reused for every later check.
        /// </summary>
        public SyncExclusionZoneRuleService SyncExclusionZoneRuleService => _syncExclusionZoneRuleService ??= new SyncExclusionZoneRuleService();

        /// <summary>Vérification des données liée pour Suppression de zones d'exclusion</summary>
        /// <param name="exclusionZones">Liste des zones d'exclustion à vérifier</param>
        /// <returns>Résultat du business</returns>
        public Lanlavik.Data.BusinessResult CheckLinkedData(List<ExclusionZone> exclusionZones)
        {
            ParameterHelper.CheckNullParameter(exclusionZones, "exclusionZones");

            Lanlavik.Data.BusinessResult br = new Lanlavik.Data.BusinessResult();
            // An empty list returns a successful result without querying the database, and a null
            // list is rejected before this point.
            if (exclusionZones.Any())
            {
                // Zones d'exclusion portant sur des exploitations
                List<ExclusionZone> localFarmZones = new List<ExclusionZone>(exclusionZones.Where(item => !GuidHelper.IsNullOrEmpty(item.FarmId)));
                
                // Vérification en base pour toutes les zones d'exclusions portant sur des exploitations
                SyncExclusionZoneMessageParameters exclusionZoneSyncMessageParameters = new SyncExclusionZoneMessageParameters()
                {
                    MessageId = "Core.Map.Spreading.Message.DeletedExclusionZoneFarmSyncMessage",
                    ErrorKind = Sync.CommonRef.FarmDeleted
                };
                // Each FarmId is looked up in PV.Farm.FarmId. A zone whose farm no longer exists
                // adds a FarmDeleted error with the given message to br instead of throwing.
                SyncExclusionZoneRuleService.CheckExistingData(localFarmZones, item => item.FarmId, exclusionZoneSyncMessageParameters, "PV.Farm", "FarmId", br);
            }
            return br;
        }
    }
}
