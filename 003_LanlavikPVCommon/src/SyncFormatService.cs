/*
 * Gathers format definitions for synchronization and writes received ones back through
 * FormatService. LoadData puts the caller's SyncContext on SyncSqlQueryService.CurrentSyncContext
 * and switches its SyncAction between added, updated and deleted phases while asking FormatService
 * for format ids. It runs a company-level pass and then an agent-level pass, wrapping each loaded
 * MainFormatState in a SyncFormat tagged with its level. UpdateData takes those SyncFormat objects
 * and saves each one with the Synchronization caller kind set. DeleteTempCTTable hands cleanup of
 * the temporary change-tracking table to SyncTrackingService.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Lanlavik.Data;
using Lanlavik.Data.FormatState;
using Lanlavik.PV.Common.BusinessFilter;
using Lanlavik.PV.Common.Settings;
using Lanlavik.PV.Common.Sync;
using Lanlavik.PV.Common.UIEntityForm;
using Lanlavik.PV.Sync;
using Lanlavik.ServiceModel;

namespace Lanlavik.PV.Common
{
    /// <summary>
    /// Service de synchronisation des formats
    /// </summary>
    public class SyncFormatService : ServiceBase, ISyncFormatService
    {
        /// <summary>
        /// Charge les données à synchroniser
        /// </summary>        
        /// <param name="syncContext"></param>
        /// <param name="addedEntities"></param>
        /// <param name="updatedEntities"></param>
        /// <param name="deletedEntityIds"></param>
        /// <param name="businessResult"></param>
        public SyncContext LoadData(SyncContext syncContext, out IEnumerable addedEntities, out IEnumerable updatedEntities, out IEnumerable deletedEntityIds, out BusinessResult businessResult)
        {
            FormatFilter formatFilter = new FormatFilter();
            // Violations from the id queries are collected here, apart from businessResult, so
            // each phase can test them before going on. Errors from LoadMainFormatState go
            // straight into businessResult.
            BusinessResult businessResultIds = new BusinessResult();
            businessResult = new BusinessResult();
            // The out parameters start as empty lists, so a caller gets non-null collections even
            // when a phase finds nothing or stops on violations.
            addedEntities = new List<MainFormatState>();
            updatedEntities = new List<MainFormatState>();
            deletedEntityIds = new List<Guid>();
            // syncFormats collects added entries from both the company and agent passes, and
            // syncFormatsToUpdated collects updated entries from both, so one out list can hold
            // both levels.
            List<SyncFormat> syncFormats = new List<SyncFormat>();
            List<SyncFormat> syncFormatsToUpdated = new List<SyncFormat>();

            List<Format> formatIds;

            //sauvegarde du contexte de synchro
            SyncSqlQueryService.CurrentSyncContext = syncContext;
            // The last-entity markers are reset to the empty Guid string before any query runs. At
            // the end, the added and updated markers are read back from the shared context.
            syncContext.LastAddedEntityId = Guid.Empty.ToString();
            syncContext.LastDeletedEntityId = Guid.Empty.ToString();
            syncContext.LastUpdatedEntityId = Guid.Empty.ToString();
            SyncSqlQueryService.CurrentSyncContext.SyncAction = SyncAction.LoadAddedEntities;

            // ajouts
            formatFilter.FilterInfoLevels = FilterInfoLevels.IdsAndPKValues;
            formatFilter.PVContextLevel = PVContextLevel.LevelForCompany;
            // The filter asks only for ids and key values. Each returned format then has its full
            // MainFormatState loaded one at a time.
            formatIds = new FormatService().GetFormatIds(formatFilter, businessResultIds);

            if (EnumerableHelper.IsNotNullOrEmpty(formatIds))
            {
                foreach (var format in formatIds)
                {
                    var mainFormatState = FormatService.LoadMainFormatState(format.IdForm, format.FormId, format.FormatId, businessResult);
                    // Formats whose state cannot be loaded are skipped, so the output can hold
                    // fewer entries than the number of ids returned.
                    if (mainFormatState == null)
                        continue;
                    var syncForm = new SyncFormat();
                    syncForm.FormatId = format.FormatId;
                    syncForm.MainFormatState = mainFormatState;
                    syncForm.InfoLevel = PVContextLevel.LevelForCompany;
                    syncFormats.Add(syncForm);
                }
                addedEntities = syncFormats;
            }
            // A violation in the added query ends the company pass here. It is merged into
            // businessResult, and the collector is replaced with a fresh one so the agent pass
            // below starts with no violations.
            if (businessResultIds.HasViolations())
            {
                businessResult.Merge(businessResultIds);
                businessResultIds = new BusinessResult();
            }
            else
            {
                // modification
                SyncSqlQueryService.CurrentSyncContext.SyncAction = SyncAction.LoadUpdatedEntities;
                // The filter values are set again unchanged, so between the added and updated
                // calls only the SyncAction on the shared context differs.
                formatFilter.FilterInfoLevels = FilterInfoLevels.IdsAndPKValues;
                formatFilter.PVContextLevel = PVContextLevel.LevelForCompany;

                if (formatIds != null)
                {
                    formatIds.Clear();
                }
                formatIds = new FormatService().GetFormatIds(formatFilter, businessResultIds);

                if (EnumerableHelper.IsNotNullOrEmpty(formatIds))
                {
                    foreach (var format in formatIds)
                    {
                        var mainFormatState = FormatService.LoadMainFormatState(format.IdForm, format.FormId, format.FormatId, businessResult);
                        if (mainFormatState == null)
                            continue;
                        var syncForm = new SyncFormat();
                        syncForm.FormatId = format.FormatId;
                        syncForm.MainFormatState = mainFormatState;
                        syncForm.InfoLevel = PVContextLevel.LevelForCompany;
                        syncFormatsToUpdated.Add(syncForm);
                    }
                    updatedEntities = syncFormatsToUpdated;
                }
                if (businessResultIds.HasViolations())
                {
                    businessResult.Merge(businessResultIds);
                    businessResultIds = new BusinessResult();
                }
                else
                {
                    //suppression
                    SyncSqlQueryService.CurrentSyncContext.SyncAction = SyncAction.LoadDeletedEntities;

                    if (formatIds != null)
                    {
                        formatIds.Clear();
                    }
                    // Deleted formats are reported by id only, and no state is loaded for them.
                    // This phase runs only at company level; the agent pass has no delete step.
                    formatIds = new FormatService().GetFormatIds(formatFilter, businessResultIds);
                    deletedEntityIds = formatIds.Select(format => format.FormatId).ToList();
                }
            }

            if (formatIds != null)
            {
                formatIds.Clear();
            }

            // The agent pass runs whatever happened in the company pass. It appends to the same
            // lists with InfoLevel set to LevelForAgent.
            SyncSqlQueryService.CurrentSyncContext.SyncAction = SyncAction.LoadAddedEntities;
            formatFilter.FilterInfoLevels = FilterInfoLevels.IdsAndPKValues;
            formatFilter.PVContextLevel = PVContextLevel.LevelForAgent;
            formatIds = new FormatService().GetFormatIds(formatFilter, businessResultIds);
            if (EnumerableHelper.IsNotNullOrEmpty(formatIds))
            {
                foreach (var format in formatIds)
                {
                    var mainFormatState = FormatService.LoadMainFormatState(format.IdForm, format.FormId, format.FormatId, businessResult);
                    if (mainFormatState == null)
                        continue;
                    var syncForm = new SyncFormat();
                    syncForm.FormatId = format.FormatId;
                    syncForm.MainFormatState = mainFormatState;
                    syncForm.InfoLevel = PVContextLevel.LevelForAgent;
                    syncFormats.Add(syncForm);
                }
                // Assigned here as well because addedEntities is still the empty default when the
                // company pass found no formats. For example, if the company query returns 3
                // formats with 1 null state and the agent query returns 2 formats, addedEntities
                // holds 4 entries: 2 company entries followed by 2 agent entries.
                addedEntities = syncFormats;
            }


            if (formatIds != null)
            {
                formatIds.Clear();
            }

            SyncSqlQueryService.CurrentSyncContext.SyncAction = SyncAction.LoadUpdatedEntities;

            formatFilter.PVContextLevel = PVContextLevel.LevelForAgent;
            formatIds = new FormatService().GetFormatIds(formatFilter, businessResultIds);

            if (EnumerableHelper.IsNotNullOrEmpty(formatIds))
            {
                foreach (var format in formatIds)
                {
                    var mainFormatState = FormatService.LoadMainFormatState(format.IdForm, format.FormId, format.FormatId, businessResult);
                    if (mainFormatState == null)
                        continue;
                    var syncForm = new SyncFormat();
                    syncForm.FormatId = format.FormatId;
                    syncForm.MainFormatState = mainFormatState;
                    syncForm.InfoLevel = PVContextLevel.LevelForAgent;
                    syncFormatsToUpdated.Add(syncForm);
                }
                updatedEntities = syncFormatsToUpdated;
            }

            // One check covers both agent phases. It also picks up any violations left in the
            // collector by the company delete query, since that branch does not merge them itself.
            if (businessResultIds.HasViolations())
            {
                businessResult.Merge(businessResultIds);
            }

            // The markers are read back from SyncSqlQueryService.CurrentSyncContext, which was set
            // to this context at the start. The deleted marker is set to null here rather than to
            // the empty Guid string.
            syncContext.LastAddedEntityId = SyncSqlQueryService.CurrentSyncContext.LastAddedEntityId;
            syncContext.LastUpdatedEntityId = SyncSqlQueryService.CurrentSyncContext.LastUpdatedEntityId;
            syncContext.LastDeletedEntityId = null;

            return syncContext;
        }



        /// <summary>
        /// Met à jour les données
        /// </summary>
        /// <param name="syncContext"></param>
        /// <param name="addedEntities"></param>
        /// <param name="updatedEntities"></param>
        /// <param name="deletedEntityIds"></param>
        /// <param name="switchedEntityIds"></param>
        /// <param name="businessResult"></param>
        public UpdateDataResult UpdateData(SyncContext syncContext, IEnumerable addedEntities, IEnumerable updatedEntities, IEnumerable deletedEntityIds, Dictionary<object, object> switchedEntityIds, out BusinessResult businessResult)
        {
            ParameterHelper.CheckNullParameter(syncContext, "syncContext");
            ParameterHelper.CheckNullParameter(addedEntities, "addedEntities");
            ParameterHelper.CheckNullParameter(updatedEntities, "updatedEntities");
            ParameterHelper.CheckNullParameter(deletedEntityIds, "deletedEntityIds");

            UpdateDataResult updateDataResult = new UpdateDataResult();
            businessResult = new BusinessResult();

            SyncSqlQueryService.CurrentSyncContext = syncContext;
            // The caller kind is switched to Synchronization for the saves and set back to
            // Interactive after both loops.
            ServiceContextPV.Current.CallerKind = ServiceCallerKind.Synchronization;


            FormatService formatService = new FormatService();

            // Elements come from a non-generic IEnumerable, so each one is cast to SyncFormat, and
            // any other element type throws InvalidCastException. Added items are saved before
            // updated ones, both through the same SaveFormat call with the level that LoadData
            // recorded.
            foreach (SyncFormat syncFormat in addedEntities)
            {
                formatService.SaveFormat(syncFormat.InfoLevel, syncFormat.MainFormatState,
                    syncFormat.FormatId, out businessResult);
            }

            foreach (SyncFormat syncFormat in updatedEntities)
            {
                formatService.SaveFormat(syncFormat.InfoLevel, syncFormat.MainFormatState,
                    syncFormat.FormatId, out businessResult);
            }

            ServiceContextPV.Current.CallerKind = ServiceCallerKind.Interactive;
            // The result object is returned as created; nothing in this method fills it.
            return updateDataResult;
        }

        /// <summary>
        /// Supprimer la table de synchronisation CT transitoire
        /// </summary>
        /// <param name="syncConcept"></param>
        /// <param name="tempId"></param>
        public BusinessResult DeleteTempCTTable(SyncConcept syncConcept, Guid tempId)
        {
            // Cleanup covers all three load actions, matching the SyncAction values that LoadData
            // sets on the shared context.
            return SyncTrackingService.DeleteTempCTTable(syncConcept, tempId, new HashSet<SyncAction>() { SyncAction.LoadAddedEntities, SyncAction.LoadUpdatedEntities, SyncAction.LoadDeletedEntities });

        }

    }
}
