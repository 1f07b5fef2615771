/*
 * Applies settings uploaded from a mobile device during an upward sync. UpdateData removes
 * duplicate SyncSettings, then sorts the added and updated settings into collections that
 * SyncPCFormatService writes in PC format. Ids gathered while processing the additions keep an
 * entity sent both as added and as updated from being handled twice. DefaultFilterSettings never
 * reach those collections; instead UpdateDefaultFilterSettings registers the farms their filter
 * selects. The code depends on static state: SyncSqlQueryService.CurrentSyncContext must be set
 * before the helpers run, and ServiceContextPV.Current.CallerKind is set to UploadSynch for the
 * duration of the upload.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.Mobility;
using Lanlavik.PV.Common.Sync;
using Lanlavik.PV.Common.Settings;
using Lanlavik.PV.Common.Action;
using Lanlavik.PV.Common.BusinessFilter;
using Lanlavik.PV.Common.DalTools;
using Lanlavik.PV.Common.Third.Farm;
using Lanlavik.PV.Core;
using Lanlavik.PV.Core.Mobility;
using Lanlavik.PV.Core.Third.Farm;
using Lanlavik.PV.Sync;
using Lanlavik.Data;
using Lanlavik.Data.SqlClient;
using Lanlavik.Progiciel.Data;

namespace Lanlavik.PV.Core.Settings
{
    public class SyncPCFormatSettingsService : SyncServiceBase, ISyncPCFormatSettingsService
    {
        #region ISyncService Membres
        public override UpdateDataResult UpdateData(SyncContext syncContext, IEnumerable addedEntities, IEnumerable updatedEntities, IEnumerable deletedEntityIds, Dictionary<object, object> switchedEntityIds, out BusinessResult businessResult)
        {
            // All four inputs must be non-null. updatedEntities and deletedEntityIds are checked
            // even though deletions are not processed here.
            ParameterHelper.CheckNullParameter(syncContext, "syncContext");
            ParameterHelper.CheckNullParameter(addedEntities, "addedEntities");
            ParameterHelper.CheckNullParameter(updatedEntities, "updatedEntities");
            ParameterHelper.CheckNullParameter(deletedEntityIds, "deletedEntityIds");

            SyncPCFormatService service = new SyncPCFormatService();

            businessResult = new BusinessResult();
            // Must be set before GetSettingsAdded, because UpdateDefaultFilterSettings reads and
            // temporarily changes the LoadingMode of this static context.
            SyncSqlQueryService.CurrentSyncContext = syncContext;
            // Set for the whole upload and reset to None just before returning.
            ServiceContextPV.Current.CallerKind = ServiceCallerKind.UploadSynch;

            // syncContext.Parameters must be a DeviceSyncFilter, otherwise this cast throws.
            DeviceSyncFilter deviceSyncFilter = (DeviceSyncFilter)syncContext.Parameters;

            List<Guid> addedSettingIds;
            SettingsBaseCollection addedEntitiesSettings = new SettingsBaseCollection(addedEntities.Cast<SettingsBase>().ToList());
            // When more than one SyncSettings arrives, those without a ThirdId are removed so the
            // third-scoped ones remain. For example, one domain SyncSettings plus one for third T
            // leaves only T's. A lone SyncSettings is kept even without a ThirdId, but if several
            // arrive and all lack a ThirdId, all of them are removed.
            if (addedEntitiesSettings.Count(item => item is SyncSettings) > 1)
            {
                addedEntitiesSettings.RemoveAll(item => item is SyncSettings && GuidHelper.IsNullOrEmpty((item as SyncSettings).ThirdId));
            }
            // The addedSettingIds filled here are consumed by GetSettingsUpdated, so an entity
            // present in both lists is treated only as an addition.
            SettingsBaseCollection addedSettings = GetSettingsAdded(syncContext, deviceSyncFilter, addedEntitiesSettings, businessResult, out addedSettingIds);

            SettingsBaseCollection updatedEntitiesSettings = new SettingsBaseCollection(updatedEntities.Cast<SettingsBase>().ToList());
            // The same SyncSettings filtering as for the additions, applied separately to the
            // updates.
            if (updatedEntitiesSettings.Count(item => item is SyncSettings) > 1)
            {
                updatedEntitiesSettings.RemoveAll(item => item is SyncSettings && GuidHelper.IsNullOrEmpty((item as SyncSettings).ThirdId));
            }
            SettingsBaseCollection updatedSettings = GetSettingsUpdated(syncContext, deviceSyncFilter, updatedEntitiesSettings, businessResult, addedSettingIds);

            // Added and updated settings are written in one call in the Up direction, and its
            // errors are merged into the shared result.
            businessResult.Merge(service.AddPCFormatActionSettings(addedSettings, updatedSettings, deviceSyncFilter, SyncMobilityDirection.Up));

            ServiceContextPV.Current.CallerKind = ServiceCallerKind.None;
            // The counts come from the filtered collections, so DefaultFilterSettings and settings
            // of unhandled types are never counted.
            return new UpdateDataResult()
            {
                SynchronizedElementsInfos = new SynchronizedElementsInfos()
                {
                    AddedEntitiesCount = addedSettings.Count(),
                    UpdatedEntitiesCount = updatedSettings.Count()
                }
            };
        }
        #endregion

        #region Private Membres
        /// <summary>
        /// Create a list of settings added
        /// </summary>
        /// <param name="syncContext">The <see cref="SyncContext"/> object of the current synchronize</param>
        /// <param name="deviceSyncFilter">A <see cref="DeviceSyncFilter"/> corresponding to the given parameters for
        /// the synchronize</param>
        /// <param name="addedSettings">The settings added of the current synchronize</param>
        /// <param name="businessResult">The <see cref="BusinessResult"/> containing a list of errors or warnings that occur during the synchronize</param>
        /// <param name="addedSettingIds">A settings ids added of this synchronize</param>
        /// <returns>A <see cref="SettingsBase"/> added corresponding to the given setting</returns>
        static SettingsBaseCollection GetSettingsAdded(SyncContext syncContext, DeviceSyncFilter deviceSyncFilter, SettingsBaseCollection addedSettings, BusinessResult businessResult, out List<Guid> addedSettingIds)
        {
            // Returns the additions to write in PC format and reports, through addedSettingIds,
            // every id the later update filter must skip.
            SettingsBaseCollection settingsBaseCollection = new SettingsBaseCollection();
            addedSettingIds = new List<Guid>();
            foreach (var settings in addedSettings)
            {
                // For action-domain, diagnosis-domain and action-user settings both Id and
                // SettingsId are recorded, so an update matching either one is skipped later.
                if (settings is ActionDomainSettings)
                {
                    settingsBaseCollection.Add(settings);
                    addedSettingIds.Add((settings as ActionDomainSettings).Id);
                    addedSettingIds.Add((settings as ActionDomainSettings).SettingsId);
                }
                else if (settings is DiagnosisDomainSettings)
                {
                    settingsBaseCollection.Add(settings);
                    addedSettingIds.Add((settings as DiagnosisDomainSettings).Id);
                    addedSettingIds.Add((settings as DiagnosisDomainSettings).SettingsId);
                }
                else if (settings is ActionUserSettings)
                {
                    settingsBaseCollection.Add(settings);
                    addedSettingIds.Add((settings as ActionUserSettings).Id);
                    addedSettingIds.Add((settings as ActionUserSettings).SettingsId);
                }
                else if (settings is ActionFilterSettings || settings is PlotSettings)
                {
                    // Action filter and plot settings record only their SettingsId.
                    settingsBaseCollection.Add(settings);
                    addedSettingIds.Add(settings.SettingsId);
                }
                else if (settings is DefaultFilterSettings)
                {
                    // Default filter settings are not returned. Their id is still recorded, and
                    // their farms are registered right away.
                    addedSettingIds.Add(settings.SettingsId);
                    UpdateDefaultFilterSettings(syncContext, deviceSyncFilter, businessResult, settings);
                }
                else if (settings is SyncSettings)
                {
                    settingsBaseCollection.Add(settings);
                    addedSettingIds.Add((settings as SyncSettings).SettingsId);
                }
            }

            // Settings of any other type match no branch and are neither returned nor recorded.
            return settingsBaseCollection;
        }

        /// <summary>
        /// Create a list of settings updated
        /// </summary>
        /// <param name="syncContext">The <see cref="SyncContext"/> object of the current synchronize</param>
        /// <param name="deviceSyncFilter">A <see cref="DeviceSyncFilter"/> corresponding to the given parameters for
        /// the synchronize</param>
        /// <param name="updatedSettings">The settings updated of the current synchronize</param>
        /// <param name="businessResult">The <see cref="BusinessResult"/> containing a list of errors or warnings that occur during the synchronize</param>
        /// <param name="addedSettingIds">A settings ids added of this synchronize</param>
        /// <returns>A <see cref="SettingsBase"/> updated corresponding to the given setting</returns>
        static SettingsBaseCollection GetSettingsUpdated(SyncContext syncContext, DeviceSyncFilter deviceSyncFilter, SettingsBaseCollection updatedSettings, BusinessResult businessResult, List<Guid> addedSettingIds)
        {
            // Keeps an update only when its ids were not recorded by GetSettingsAdded. For
            // example, an ActionDomainSettings whose Id A is in addedSettingIds is dropped, since
            // no later branch matches its type.
            SettingsBaseCollection settingsBaseCollection = new SettingsBaseCollection();
            foreach (var settings in updatedSettings)
            {
                if (settings is ActionDomainSettings && !addedSettingIds.Contains((settings as ActionDomainSettings).Id) && !addedSettingIds.Contains((settings as ActionDomainSettings).SettingsId))
                {
                    settingsBaseCollection.Add(settings);
                }
                else if (settings is DiagnosisDomainSettings && !addedSettingIds.Contains((settings as DiagnosisDomainSettings).Id) && !addedSettingIds.Contains((settings as DiagnosisDomainSettings).SettingsId))
                {
                    settingsBaseCollection.Add(settings);
                }
                else if (settings is ActionUserSettings && !addedSettingIds.Contains((settings as ActionUserSettings).Id) && !addedSettingIds.Contains((settings as ActionUserSettings).SettingsId))
                {
                    settingsBaseCollection.Add(settings);
                }
                else if ((settings is ActionFilterSettings || settings is PlotSettings) && !addedSettingIds.Contains(settings.SettingsId))
                {
                    settingsBaseCollection.Add(settings);
                }
                else if (settings is DefaultFilterSettings && !addedSettingIds.Contains(settings.SettingsId))
                {
                    // Updated default filter settings get the same farm registration as added
                    // ones, also with status Added.
                    UpdateDefaultFilterSettings(syncContext, deviceSyncFilter, businessResult, settings);
                }
                else if (settings is SyncSettings && !addedSettingIds.Contains(settings.SettingsId))
                {
                    settingsBaseCollection.Add(settings);
                }
            }

            return settingsBaseCollection;
        }

        /// <summary>
        /// Adds the farms of the default filter settings that are not yet synchronized
        /// </summary>
        /// <param name="syncContext">The <see cref="SyncContext"/> object of the current synchronize</param>
        /// <param name="deviceSyncFilter">A <see cref="DeviceSyncFilter"/> corresponding to the given parameters for
        /// the synchronize</param>
        /// <param name="businessResult">The <see cref="BusinessResult"/> containing a list of errors or warnings that occur during the synchronize</param>
        /// <param name="settingsBase">A setting base</param>
        static void UpdateDefaultFilterSettings(SyncContext syncContext, DeviceSyncFilter deviceSyncFilter, BusinessResult businessResult, SettingsBase settingsBase)
        {
            // Loads the farms chosen by the default filter settings and adds, in PC format, those
            // not yet recorded for this device's sync history. Errors go into the shared
            // businessResult.
            SyncPCFormatService service = new SyncPCFormatService();

            PCFormatFromEntityParameters parameters = new PCFormatFromEntityParameters();
            parameters.DeviceSyncFilter = deviceSyncFilter;
            parameters.EntityKind = EntityKind.Settings;
            parameters.PCFormatNode = PCFormatNode.SettingsDefaultFilterSettings;
            parameters.SyncDirection = SyncMobilityDirection.Up;
            parameters.IsSyncStatusNeeded = true;
            parameters.SyncStatus = SyncStatus.Added;

            // The current loading mode is saved so that farms load with FullLoading, then restored
            // right after the load.
            LoadingMode loadingMode = SyncSqlQueryService.CurrentSyncContext.LoadingMode;
            SyncSqlQueryService.CurrentSyncContext.LoadingMode = LoadingMode.FullLoading;
            // Active, non-hidden farms with full properties and community data, limited by the
            // sync parameters and by this default filter.
            List<Farm> farms = FarmDalService.LoadFarms(new FarmFilter()
            {
                FilterInfoLevels = FilterInfoLevels.ActiveNoHidden,
                SyncFilter = syncContext.Parameters,
                FarmInfoLevels = FarmInfoLevels.CommercialRelationService,
                LoadingLevel = LoadingLevel.FullProperties | LoadingLevel.Community,
                DefaultFilterSettings = settingsBase as DefaultFilterSettings
            }, businessResult);
            SyncSqlQueryService.CurrentSyncContext.LoadingMode = loadingMode;

            List<Guid> farmIds = new List<Guid>();
            farmIds.AddRange(farms.Select(item => item.Id));

            // Asks which of these farm ids already exist for this node and SyncDeviceHistoryId.
            // Those are removed next, so for farms A, B and C with B already recorded, only A and
            // C are added.
            BusinessResult<List<Guid>> existingIdsBR = service.GetExistingIds(farmIds, PCFormatNode.SettingsDefaultFilterSettings, deviceSyncFilter.SyncDeviceHistoryId, "Id", SyncMobilityDirection.Up);
            businessResult.Merge(existingIdsBR);
            farms.RemoveAll(s => existingIdsBR.Value.Contains(s.Id));
            // businessResult is shared across the whole upload, so an error recorded earlier, even
            // for another setting, also blocks this addition.
            if (farms.Any() && businessResult.IsSuccess)
            {
                parameters.SyncStatus = SyncStatus.Added;
                businessResult.Merge(service.AddPCFormatFromEntities(parameters, farms));
            }
        }
        #endregion
    }
}
