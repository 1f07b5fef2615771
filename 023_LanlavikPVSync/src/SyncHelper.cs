using System;
using System.Collections.Generic;
using System.Linq;

using Lanlavik.PV.Common;
using Lanlavik.PV.Common.Sync;

using Lanlavik.Progiciel;
using System.Globalization;
using Lanlavik.ServiceModel.Configuration;

namespace Lanlavik.PV.Sync
{
    /// <summary>
    /// Méthodes utilitaires pour la synchronisation
    /// </summary>
    public static class SyncHelper
    {
        /// <summary>
        /// Pattern générique du login de synchronisation
        /// </summary>
        private static string _syncLoginPattern = "SyncUser{0}";

        /// <summary>
        /// Pattern générique du DataSetLabel de synchronisation
        /// </summary>
        private static string _syncDataSetLabel = "IS-{0}-{1}_{2}";

        /// <summary>
        /// Renvoie la valeur du domainId dans la table SyncDomain. 
        /// Permet de synchroniser selon le type de données (standard ou référentiel/mobile)
        /// </summary>
        /// <param name="synchronization">Les informations de synchronisation</param>
        /// <param name="task">Les données de synchronisation</param>
        /// <returns>L'identifiant du domaine de synchronisation</returns>
        public static int GetSyncDomainId(Synchronization synchronization, SyncTask task)
        {
            ParameterHelper.CheckNullParameter(synchronization, "synchronization");
            ParameterHelper.CheckNullParameter(task, "task");
            // Recherche du domaine de synchro correspondant à la demande du client (Standard, Mobile)
            int syncDomainId = -1;
            // Any DataKind other than Standard or ReferentialAndMobile leaves the result at -1, so
            // callers must treat -1 as "no matching domain".
            switch (task.DataKind)
            {
                case DataKinds.Standard:
                    syncDomainId = synchronization.SyncDomainId;
                    break;
                case DataKinds.ReferentialAndMobile:
                    syncDomainId = synchronization.ReferentialDomainId;
                    break;
            }
            return syncDomainId;
        }

        /// <summary>
        /// Permet de récupérer le login de synchronisation pour ce client
        /// </summary>
        /// <param name="syncDomainId">L'identifiant du domaine de synchronisation</param>
        /// <returns>Le login</returns>
        public static string GetSyncLogin(int syncDomainId)
        {
            // The domain id is inserted into "SyncUser{0}"; for example, domain 12 gives
            // "SyncUser12".
            return string.Format(CultureInfo.CurrentCulture, _syncLoginPattern, syncDomainId);
        }

        /// <summary>
        /// Permet de récupérer le DataSetLabel de synchronisation pour ce client
        /// </summary>
        /// <param name="radical">Le radical de l'application</param>
        /// <param name="syncDomainId">L'identifiant du domaine de synchronisation</param>
        /// <returns>Le DataSetLabel</returns>
        public static string GetSyncDataSetLabel(RadicalApplication radical, int syncDomainId)
        {
            // The label is built as "IS-{radical}-{VersionBaseMax}_{domain}" with invariant
            // culture, so the same inputs give the same label on every server culture.
            return string.Format(CultureInfo.InvariantCulture, _syncDataSetLabel,  radical, ConfigurationDeployment.ApplicationInformations.VersionBaseMax, syncDomainId);
        }

        /// <summary>
        /// Permet de récupérer la liste des versions pour chaque exploitation groupe ou la version globale
        /// (MESSAGERIE, FARMGROUP...)
        /// </summary>
        /// <param name="versions">Collection des versions par exploitation groupe ou de la version globale</param>
        /// <param name="getVersion">Méthode de récupération de la dernière version de chaque objet d'une vue Sync</param>
        /// <returns>Collection de SyncVersion</returns>
        public static HashSet<SyncVersion> GetSyncVersion(HashSet<SyncVersions> versions, Func<SyncVersions, LastAndEndVersion> getVersion)
        {
            // Farm groups that share the same LastAndEndVersion are merged into one SyncVersion,
            // and the global entry (null FarmGroupId) is added on its own.
            HashSet<SyncVersion> uniqueVersions = new HashSet<SyncVersion>();

            // on récupère la liste des versions par version globale pour chaque exploitation groupe
            HashSet<LastAndEndVersion> farmGroupVersions = new HashSet<LastAndEndVersion>(
                                                                versions.Where(item => item.FarmGroupId != null)
                                                                        .Select(item => getVersion(item)));

            foreach (LastAndEndVersion farmGroupVersion in farmGroupVersions)
            {
                SyncVersion uniqueversion = new SyncVersion
                {
                    Version = farmGroupVersion.LastVersion,
                    EndVersion = farmGroupVersion.EndVersion,
                    FarmGroupIds = new List<Guid?>()
                };

                // This matching relies on LastAndEndVersion equality; if that type does not
                // override equality, each group stays separate unless getVersion returns the same
                // instance.
                foreach (SyncVersions item in versions.Where(item => getVersion(item) == farmGroupVersion))
                {
                    if (item.FarmGroupId != null)
                        uniqueversion.FarmGroupIds.Add(item.FarmGroupId);
                }

                // on supprime les doublons
                uniqueversion.FarmGroupIds = uniqueversion.FarmGroupIds.Distinct().ToList();
                uniqueVersions.Add(uniqueversion);
            }

            // on prend la version globale s'il y en a une.
            SyncVersions commonVersion = versions.FirstOrDefault(item => item.FarmGroupId == null);
            // Only the first entry with a null FarmGroupId is taken; any later global entries are
            // ignored.
            if (commonVersion != null)
                uniqueVersions.Add(
                    new SyncVersion
                    {
                        Version = getVersion(commonVersion).LastVersion,
                        EndVersion = getVersion(commonVersion).EndVersion,
                        FarmGroupIds = null
                    });

            return uniqueVersions;
        }

        /// <summary>
        /// Associe à chaque version du contexte la requête donnée
        /// </summary>
        /// <param name="syncContext">Le contexte de synchronisation</param>
        /// <param name="query">La requête à associer</param>
        /// <returns>La requête associée à chaque SyncVersion</returns>
        public static Dictionary<SyncVersion, string> GetFilterQueries(SyncContext syncContext, string query)
        {
          // on associe à chaque version la requête correspondant à la table à traiter
          Dictionary<SyncVersion, string> filterQueries = new Dictionary<SyncVersion, string>();
          // A null LastVersions gives an empty dictionary rather than an exception.
          if (syncContext.LastVersions != null)
          {
            foreach (SyncVersion version in syncContext.LastVersions)
            {
              // Add throws if LastVersions holds two equal SyncVersion keys.
              filterQueries.Add(version, query);
            }
          }

          return filterQueries;
        }

        /// <summary>
        /// Trie les versions à filtrer selon les exploitations groupes
        /// </summary>
        /// <param name="syncContext">Le contexte de synchronisation</param>
        /// <param name="farmGroupTable">La table portant l'exploitation groupe</param>
        /// <param name="isFarmGroupNullable">Indique si l'exploitation groupe peut être nulle</param>
        /// <returns>Collection des SyncVersion à filtrés suivant les exploitations groupes</returns>
        public static Dictionary<SyncVersion, string> GetFarmGroupFilterQueries(this SyncContext syncContext, string farmGroupTable, bool isFarmGroupNullable = false)
        {
            // on associe à chaque version la requête correspondant à la table à traiter
            Dictionary<SyncVersion, string> filterQueries = new Dictionary<SyncVersion, string>();
            // Unlike GetFilterQueries, this loop has no null check, so LastVersions must not be
            // null here.
            foreach (SyncVersion version in syncContext.LastVersions)
            {
                // The global version (null FarmGroupIds) selects the rows shared by all farm
                // groups only when the column allows null; otherwise it falls back to the
                // @FarmGroupIds filter.
                if (version.FarmGroupIds == null && isFarmGroupNullable)
                {
                    // il est nécessaire d'obtenir les enregistrements communs des exploitations groupes
                    filterQueries.Add(version, string.Format(CultureInfo.InvariantCulture, " AND {0}.FarmGroupId IS NULL", farmGroupTable));
                }
                else
                {
                    // The SQL command that uses this fragment must declare @FarmGroupIds as a
                    // table with an Id column.
                    filterQueries.Add(version, string.Format(CultureInfo.InvariantCulture, " AND {0}.FarmGroupId IN (SELECT Id FROM @FarmGroupIds)", farmGroupTable));
                }
            }

            return filterQueries;
        }

        /// <summary>
        /// Retourne la jointure pour la table associée à PV.MapObject
        /// </summary>
        /// <param name="mapObjectTableName">Table de type PV.MapObject</param>
        /// <param name="table">Table tirée vers la table PV.MapObject</param>
        /// <returns>Jointure avec les infos spécifiées</returns>
        public static string GetMapObjectJoin(string mapObjectTableName, string table)
        {
            // The table and mapObjectTableName values are pasted straight into the SQL, so they
            // must be fixed table names and never user input. The DomainId must match as well as
            // the Id.
            return string.Format(CultureInfo.InvariantCulture, " INNER JOIN {0} ON ({0}.MapObjectId = {1}.Id AND {0}.DomainId = {1}.DomainId)",
                                                                table, mapObjectTableName);
        }

        /// <summary>
        /// Retourne la jointure pour la table associée à PV.MapObject
        /// </summary>
        /// <param name="table">Table tirée vers la table PV.MapObject</param>
        /// <returns>Jointure avec les infos spécifiées</returns>
        public static string GetMapObjectJoin(string table)
        {
            return GetMapObjectJoin("PV.MapObject", table);
        }

        /// <summary>
        /// Retourne la jointure pour la table associée à PV.Farm
        /// </summary>
        /// <param name="table">Table tirée vers la table PV.Farm</param>
        /// <returns>Jointure avec les infos spécifiées</returns>
        public static string GetFarmJoin(string table)
        {
            // The join also matches DomainId, so rows from another domain that share the same
            // FarmId are never joined.
            return string.Format(CultureInfo.InvariantCulture, " INNER JOIN PV.Farm ON ({0}.FarmId = PV.Farm.FarmId AND {0}.DomainId = PV.Farm.DomainId)",
                                                                table);
        }

        public static bool IsNotDeletedSync(SyncConcept syncConcept)
        {
            // This is true for every map concept except MapObjectColor.
            return (GetSyncMapConcepts().Contains(syncConcept) && syncConcept != SyncConcept.MapObjectColor);
        }

        /// <summary>
        /// Renvoie la liste des concepts de synchronisation intervenant MapObject au cas par cas (selon le DataSetLabel/la version mobile)
        /// </summary>
        public static List<SyncConcept> GetSyncMapConcepts()
        {
            // A new list is built on each call, so callers may change it without affecting other
            // callers.
            return new List<SyncConcept> { SyncConcept.MapObjectColor, SyncConcept.MapObject, SyncConcept.MobileFieldLivestockGroup, SyncConcept.MobileFieldCrop,
                                           SyncConcept.Farm, SyncConcept.FieldSpreadRecord, SyncConcept.FieldFarmYear, SyncConcept.DairyZone,
                                           SyncConcept.DairyHousingSection, SyncConcept.DairyWorkGroup, SyncConcept.LivestockBuilding, SyncConcept.MobileFieldRotationCrop,
                                           SyncConcept.MobileFieldCropInRotation, SyncConcept.MobileFieldFarm, SyncConcept.SyncMobileWorker, SyncConcept.MobileFieldTask,
                                           SyncConcept.FarmingTask, SyncConcept.FarmingCampaignTask, SyncConcept.ExecutedFarmingTask, SyncConcept.WorkOnPlot, SyncConcept.DairyCow};
        }
    }
}
