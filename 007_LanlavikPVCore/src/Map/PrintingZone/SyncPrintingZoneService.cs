using System;
using System.Collections.Generic;
using Lanlavik.Data;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.BusinessFilter;
using Lanlavik.PV.Common.DalTools;
using Lanlavik.PV.Common.Sync;
using Lanlavik.PV.Core;
using Lanlavik.PV.Common.Map;
using Lanlavik.PV.Sync;
using Lanlavik.PV.Common.Map.PrintingZone;

namespace Lanlavik.PV.Core.Map.PrintingZone
{
    /// <summary>
    /// Service qui permet de synchroniser les zones d'impression
    /// </summary>
    public class SyncPrintingZoneService :
        SyncPCServiceBase<Common.Map.PrintingZone.PrintingZone, PrintingZoneCollection, PrintingZoneFilter>, ISyncPrintingZoneService
    {

        /// <summary>
        /// Nom de la table pour la synchronisation
        /// </summary>
        protected override string TableName
        {
            get
            {
                return "PV.PrintingZone";
            }
        }
        /// <summary>
        /// Clé de la table
        /// </summary>
        protected override string TableKey
        {
            get
            {
                return "Id";
            }
        }

        /// <summary>
        /// charge les données
        /// </summary>
        /// <param name="filter">filtre sur les données</param>
        /// <returns></returns>
        protected override BusinessResult<PrintingZoneCollection> LoadEntities(PrintingZoneFilter filter)
        {
            // The result is created first and handed to the DAL service so that load errors are
            // recorded on the same object that is returned.
            BusinessResult<PrintingZoneCollection> br = new BusinessResult<PrintingZoneCollection>();
            PrintingZoneDalService dalService = new PrintingZoneDalService() { Br = br };
            // The collection is assigned before loading so the caller always gets a non-null
            // value, even when the load reports a failure.
            br.Value = new PrintingZoneCollection();
            dalService.Load(filter, br.Value);
            return br;
        }

        /// <summary>
        /// Ajoute des zones d'impression
        /// </summary>
        /// <param name="addedEntities">zones d'impression à ajouter</param>
        /// <param name="filter">filtre à appliquer</param>
        /// <returns>résultat de l'opération</returns>
        protected override BusinessResult AddEntities(global::Lanlavik.PV.Common.Map.PrintingZone.PrintingZoneCollection addedEntities, PrintingZoneFilter filter)
        {
            BusinessResult br = new BusinessResult();
            // Each add runs in its own data access session; the handler type maps SQL errors
            // specific to print zones into the business result.
            using (DataAccessSession<SqlDataExceptionHandlerPrintingZone> session = new DataAccessSession<SqlDataExceptionHandlerPrintingZone>(br))
            {
                PrintingZoneDalService dalService = new PrintingZoneDalService()
                {
                    Connect = session.Connection as Lanlavik.Progiciel.Data.Connect,
                    Br = br
                };

                dalService.Add(addedEntities);

                // Without Complete the session ends without committing, so a failed add leaves
                // none of the batch written.
                if (br.IsSuccess)
                {
                    session.Complete();
                }
            }
            return br;
        }

        /// <summary>
        /// Met à jour des zones d'impression
        /// </summary>
        /// <param name="updatedEntities">zones d'impression à mettre à jour</param>
        /// <param name="filter">filtre à appliquer</param>
        /// <returns>résultat de l'opération</returns>
        protected override BusinessResult UpdateEntities(global::Lanlavik.PV.Common.Map.PrintingZone.PrintingZoneCollection updatedEntities, PrintingZoneFilter filter)
        {
            BusinessResult br = new BusinessResult();
            using (DataAccessSession<SqlDataExceptionHandlerPrintingZone> session = new DataAccessSession<SqlDataExceptionHandlerPrintingZone>(br))
            {
                PrintingZoneDalService dalService = new PrintingZoneDalService()
                {
                    Connect = session.Connection as Lanlavik.Progiciel.Data.Connect,
                    Br = br
                };

                dalService.Update(updatedEntities);

                // Only a fully successful update is committed; any error recorded on br drops the
                // whole batch.
                if (br.IsSuccess)
                {
                    session.Complete();
                }
            }

            return br;
        }

        /// <summary>
        /// Supprime des zones d'impression
        /// </summary>
        /// <param name="deletedEntityIds">zones d'impression à supprimer</param>
        /// <param name="filter">filtre à appliquer</param>
        /// <returns>résultat de l'opération</returns>
        protected override BusinessResult DeleteEntities(List<Guid> deletedEntityIds, PrintingZoneFilter filter)
        {
            BusinessResult br = new BusinessResult();
            using (DataAccessSession<SqlDataExceptionHandlerPrintingZone> session = new DataAccessSession<SqlDataExceptionHandlerPrintingZone>(br))
            {
                PrintingZoneDalService dalService = new PrintingZoneDalService()
                {
                    Connect = session.Connection as Lanlavik.Progiciel.Data.Connect,
                    Br = br
                };

                dalService.Delete(deletedEntityIds);

                // Deletions follow the same rule: one error in br and none of the listed ids are
                // deleted.
                if (br.IsSuccess)
                {
                    session.Complete();
                }
            }

            return br;
        }

        /// <summary>
        /// Vérifie s'il y a un violation sur les exploitations supprimées
        /// </summary>
        /// <param name="entities">liste des entités en cours de synchronisation</param>
        /// <returns>résultat de l'opération avec la liste des entités à supprimer</returns>
        protected override BusinessResult<List<Guid>> CheckDeletedFarms(PrintingZoneCollection entities)
        {
            BusinessResult<List<Guid>> br = new BusinessResult<List<Guid>>();
            // With nothing to check, the result stays successful and its Value stays unset, so
            // callers must allow a null list.
            if (entities.Count == 0)
                return br;
            SyncPrintingZoneRuleService ruleService = new SyncPrintingZoneRuleService();
            // Each print zone's FarmId is looked up in PV.Farm; a zone whose farm is absent is
            // recorded on br as a FarmDeleted violation with the given message.
            ruleService.CheckExistingData(entities, i => i.FarmId, new SyncPrintingZoneMessageParameters() 
            { 
                MessageId = "Core.Map.PrintingZone.Message.DeletedFarmSyncMessage",
                ErrorKind = BusinessErrorKindsPV.Sync.CommonRef.FarmDeleted
            }, "PV.Farm", "FarmId", br);
            // Only FarmDeleted violations are turned into ids to remove, read from the "Id" key;
            // violations of other kinds stay on br and add no ids.
            br.Value = (new CommonRule().GetViolatedEntityIds(br, "Id", new int[] { BusinessErrorKindsPV.Sync.CommonRef.FarmDeleted }));
            return br;
        }

        /// <summary>
        /// Filtres sur les tables de synchronisation 
        /// </summary>
        /// <param name="syncContext">Données de synchro</param>
        /// <returns>requête personnalisée</returns>
        public static System.Collections.Generic.Dictionary<SyncVersion, string> AddFilterCTTable(SyncContext syncContext)
        {
            // Change tracking is limited to farms of the synchronised farm groups, read from
            // PV.Farm.
            return Lanlavik.PV.Sync.SyncHelper.GetFarmGroupFilterQueries(syncContext, "PV.Farm", false);
        }

        /// <summary>
        /// Join sur les tables de synchronisation 
        /// </summary>
        /// <param name="syncContext">Données de synchro</param>
        /// <returns>requête personnalisée</returns>
        public static string AddJoinCTTable(SyncContext syncContext)
        {
            // Joins PV.PrintingZone to the farm so the farm group filter above can apply to print
            // zones.
            return Lanlavik.PV.Sync.SyncHelper.GetFarmJoin("PV.PrintingZone");
        }
    }
}
