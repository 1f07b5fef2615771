/*
 * Turns a stream of companies sent by a client into PC-format records, treating the whole batch as
 * added, updated or deleted according to the sync context's action. Each company is copied into a
 * FarmLabor carrying its name, a visible description and its third-kind flags. The copy is then
 * recorded under up to three nodes: FarmLabor if it is a work provider, FarmLaborSetting if it is
 * a laboratory, and FarmLaborDescription always. One PCFormatFromEntityParameters object is shared
 * by every call, with node and status set just before each one. All results are merged into one
 * BusinessResult, which is returned with the batch counts in an empty-stream result.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

using Lanlavik.Data;
using Lanlavik.Progiciel.Data;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.Mobility;
using Lanlavik.PV.Common.Sync;
using Lanlavik.PV.Common.Third;
using Lanlavik.PV.Common.Third.Company;
using Lanlavik.PV.Common.Third.FarmLabor;
using Lanlavik.PV.Core.Mobility;
using Lanlavik.PV.Core.Third.Company;
using Lanlavik.PV.Sync;

namespace Lanlavik.PV.Core
{
    /// <summary>
    /// Service permettant la synchronisation des tiers (<see cref="Lanlavik.PV.Common.Third.Third"/>).
    /// </summary>
    public class SyncPCFormatCompanyStreamingService : SyncStreamingServiceBase, ISyncPCFormatCompanyStreamingService
    {
        /// <inheritdoc />
        public override UpdateDataStreamResult UpdateData(UpdateDataStreamParameters parameters)
        {
            // Both the parameters and their SyncContext are checked here, before either is
            // dereferenced below.
            ParameterHelper.CheckNullParameter(parameters, "parameters");
            ParameterHelper.CheckNullParameter(parameters.SyncContext, "syncContext");

            UpdateDataStreamResult response = null;
            UpdateDataStreamResult streamResponse = null;

            BusinessResult br = new BusinessResult();

            CompanyCollection addedCompany = new CompanyCollection();
            CompanyCollection updatedCompany = new CompanyCollection();
            FarmLaborCollection addedFarmLabors = new FarmLaborCollection();
            FarmLaborCollection updatedFarmLabors = new FarmLaborCollection();
            FarmLaborCollection localAddedCompanies = new FarmLaborCollection();
            FarmLaborCollection localUpdatedCompanies = new FarmLaborCollection();
            FarmLaborCollection localDeletedCompanies = new FarmLaborCollection();
            List<FarmLabor> updatedFarmLaborsList = new List<FarmLabor>();
            List<FarmLabor> updatedCompaniesList = new List<FarmLabor>();
            List<Guid> deletedCompaniesIds = new List<Guid>();

            PCFormatFromEntityParameters pcFormatParameters = new PCFormatFromEntityParameters();
            SyncPCFormatService syncPCFormatService = new SyncPCFormatService();


            SyncAction syncAction = parameters.SyncContext.SyncAction;
            // The whole stream is read as one company collection, and the single action below
            // decides how every company in it is treated.
            CompanyCollection syncCompanies = CompanySerializer.Deserialize(parameters.Stream);
            SyncContext syncContext = parameters.SyncContext;


            // Only one branch fills its collection; the other two stay empty, so their loops and
            // record calls below do nothing. An action outside these three leaves all of them
            // empty, and every count comes out as zero.
            switch (syncAction)
            {
                case SyncAction.Add:
                    addedCompany = syncCompanies;
                    break;

                case SyncAction.Update:
                    updatedCompany = syncCompanies;
                    break;

                case SyncAction.Delete:
                    // A deletion needs only the ids, so the rest of each deserialized company is
                    // dropped.
                    deletedCompaniesIds = syncCompanies.Select(item => item.Id).ToList();
                    break;
            }

            // This is set before any AddPCFormatFromEntities call below, and this method never
            // resets it.
            SyncSqlQueryService.CurrentSyncContext = syncContext;
            // On informe que l'appel est un appel venant de l'appli client
            ServiceContextPV.Current.CallerKind = ServiceCallerKind.Synchronization;

            // This is an explicit cast: the context's Parameters must be a DeviceSyncFilter, or
            // the cast throws.
            DeviceSyncFilter mobilityParameters = (DeviceSyncFilter)syncContext.Parameters;
            pcFormatParameters.DeviceSyncFilter = mobilityParameters;
            pcFormatParameters.EntityKind = EntityKind.Company;
            pcFormatParameters.SyncDirection = SyncMobilityDirection.MobileToDb;
            // Direction, filter, entity kind and the status flag stay the same for every call.
            // Only PCFormatNode and SyncStatus change from one call to the next.
            pcFormatParameters.IsSyncStatusNeeded = true;

            if (deletedCompaniesIds.Any())
            {
                foreach (Guid deletedCompaniesId in deletedCompaniesIds)
                {
                    // Bare FarmLabor objects holding only an id are enough to mark the deletions.
                    localDeletedCompanies.Add(new FarmLabor() { Id = deletedCompaniesId });
                }

                pcFormatParameters.SyncStatus = SyncStatus.Deleted;
                pcFormatParameters.PCFormatNode = PCFormatNode.FarmLabor;
                // Unlike the add and update calls, the two delete calls are not gated on
                // br.IsSuccess. The second one still runs if the first has failed.
                br.Merge(syncPCFormatService.AddPCFormatFromEntities(pcFormatParameters, localDeletedCompanies));

                pcFormatParameters.PCFormatNode = PCFormatNode.FarmLaborSetting;
                br.Merge(syncPCFormatService.AddPCFormatFromEntities(pcFormatParameters, localDeletedCompanies));
            }

            if (updatedCompany.Any())
            {
                // This runs before the update records are written. An updated company that has
                // lost a flag is first marked Deleted under the node for that flag.
                DeleteFromUpdate(br, updatedCompany, pcFormatParameters, syncPCFormatService);
            }

            // The same FarmLabor instance can go into several lists. For example, a company that
            // is both a work provider and a laboratory goes into all three lists, while a company
            // with neither flag only gets a FarmLaborDescription record.
            foreach (Common.Third.Company.Company company in addedCompany)
            {
                FarmLabor farmLaborFromCompany = new FarmLabor();

                farmLaborFromCompany.Id = company.Id;
                farmLaborFromCompany.ThirdDescription = new ThirdDescription();
                farmLaborFromCompany.ThirdDescription.Name = company.ThirdDescription.Name;
                // Every synced company is written with IsVisible set to 1, whatever the company
                // said.
                farmLaborFromCompany.Description = new FarmLaborDescription() { IsVisible = 1 };

                farmLaborFromCompany.ThirdDescription.ThirdKind = new ThirdKind();
                farmLaborFromCompany.ThirdDescription.ThirdKind.IsClient = company.ThirdDescription.ThirdKind.IsClient;
                farmLaborFromCompany.ThirdDescription.ThirdKind.IsEffluentProducerReceiver = company.ThirdDescription.ThirdKind.IsEffluentProducerReceiver;
                farmLaborFromCompany.ThirdDescription.ThirdKind.IsEquipmentSupplier = company.ThirdDescription.ThirdKind.IsEquipmentSupplier;
                farmLaborFromCompany.ThirdDescription.ThirdKind.IsLaboratory = company.ThirdDescription.ThirdKind.IsLaboratory;
                farmLaborFromCompany.ThirdDescription.ThirdKind.IsOwner = company.ThirdDescription.ThirdKind.IsOwner;
                farmLaborFromCompany.ThirdDescription.ThirdKind.IsServiceProvider = company.ThirdDescription.ThirdKind.IsServiceProvider;
                farmLaborFromCompany.ThirdDescription.ThirdKind.IsSupplier = company.ThirdDescription.ThirdKind.IsSupplier;
                farmLaborFromCompany.ThirdDescription.ThirdKind.IsWorkProvider = company.ThirdDescription.ThirdKind.IsWorkProvider;

                if (company.ThirdDescription.ThirdKind.IsWorkProvider)
                {
                    addedFarmLabors.Add(farmLaborFromCompany);
                }

                if (company.ThirdDescription.ThirdKind.IsLaboratory)
                {
                    localAddedCompanies.Add(farmLaborFromCompany);
                }

                // Despite its name, this list holds every added company, and it is recorded with
                // status Added.
                updatedCompaniesList.Add(farmLaborFromCompany);
            }

            // Each add call is skipped once any earlier merge has failed, so a failure part way
            // through leaves the later nodes unwritten for this batch.
            if (addedFarmLabors.Any() && br.IsSuccess)
            {
                pcFormatParameters.PCFormatNode = PCFormatNode.FarmLabor;
                pcFormatParameters.SyncStatus = SyncStatus.Added;
                br.Merge(syncPCFormatService.AddPCFormatFromEntities(pcFormatParameters, addedFarmLabors));
            }

            if (localAddedCompanies.Any() && br.IsSuccess)
            {
                pcFormatParameters.PCFormatNode = PCFormatNode.FarmLaborSetting;
                pcFormatParameters.SyncStatus = SyncStatus.Added;
                br.Merge(syncPCFormatService.AddPCFormatFromEntities(pcFormatParameters, localAddedCompanies));
            }

            if (updatedCompaniesList.Any() && br.IsSuccess)
            {
                pcFormatParameters.PCFormatNode = PCFormatNode.FarmLaborDescription;
                pcFormatParameters.SyncStatus = SyncStatus.Added;
                br.Merge(syncPCFormatService.AddPCFormatFromEntities(pcFormatParameters, updatedCompaniesList));
            }

            #region update
            // This mirrors the add loop with status Updated. The FarmLabor and FarmLaborSetting
            // deletions for missing flags were already issued by DeleteFromUpdate.
            foreach (Common.Third.Company.Company company in updatedCompany)
            {
                FarmLabor farmLaborFromCompany = new FarmLabor();

                farmLaborFromCompany.Id = company.Id;
                farmLaborFromCompany.ThirdDescription = new ThirdDescription();
                farmLaborFromCompany.ThirdDescription.Name = company.ThirdDescription.Name;
                farmLaborFromCompany.Description = new FarmLaborDescription() { IsVisible = 1 };

                farmLaborFromCompany.ThirdDescription.ThirdKind = new ThirdKind();
                farmLaborFromCompany.ThirdDescription.ThirdKind.IsClient = company.ThirdDescription.ThirdKind.IsClient;
                farmLaborFromCompany.ThirdDescription.ThirdKind.IsEffluentProducerReceiver = company.ThirdDescription.ThirdKind.IsEffluentProducerReceiver;
                farmLaborFromCompany.ThirdDescription.ThirdKind.IsEquipmentSupplier = company.ThirdDescription.ThirdKind.IsEquipmentSupplier;
                farmLaborFromCompany.ThirdDescription.ThirdKind.IsLaboratory = company.ThirdDescription.ThirdKind.IsLaboratory;
                farmLaborFromCompany.ThirdDescription.ThirdKind.IsOwner = company.ThirdDescription.ThirdKind.IsOwner;
                farmLaborFromCompany.ThirdDescription.ThirdKind.IsServiceProvider = company.ThirdDescription.ThirdKind.IsServiceProvider;
                farmLaborFromCompany.ThirdDescription.ThirdKind.IsSupplier = company.ThirdDescription.ThirdKind.IsSupplier;
                farmLaborFromCompany.ThirdDescription.ThirdKind.IsWorkProvider = company.ThirdDescription.ThirdKind.IsWorkProvider;

                if (company.ThirdDescription.ThirdKind.IsWorkProvider)
                {
                    updatedFarmLabors.Add(farmLaborFromCompany);
                }

                if (company.ThirdDescription.ThirdKind.IsLaboratory)
                {
                    localUpdatedCompanies.Add(farmLaborFromCompany);
                }

                updatedFarmLaborsList.Add(farmLaborFromCompany);

            }

            // Like the add calls, each update call runs only while br is still successful.
            if (updatedFarmLabors.Any() && br.IsSuccess)
            {
                pcFormatParameters.PCFormatNode = PCFormatNode.FarmLabor;
                pcFormatParameters.SyncStatus = SyncStatus.Updated;
                br.Merge(syncPCFormatService.AddPCFormatFromEntities(pcFormatParameters, updatedFarmLabors));
            }

            if (localUpdatedCompanies.Any() && br.IsSuccess)
            {
                pcFormatParameters.PCFormatNode = PCFormatNode.FarmLaborSetting;
                pcFormatParameters.SyncStatus = SyncStatus.Updated;
                br.Merge(syncPCFormatService.AddPCFormatFromEntities(pcFormatParameters, localUpdatedCompanies));
            }

            if (updatedFarmLaborsList.Any() && br.IsSuccess)
            {
                pcFormatParameters.PCFormatNode = PCFormatNode.FarmLaborDescription;
                pcFormatParameters.SyncStatus = SyncStatus.Updated;
                br.Merge(syncPCFormatService.AddPCFormatFromEntities(pcFormatParameters, updatedFarmLaborsList));
            }
            #endregion

            // The caller kind goes back to Default once all records have been attempted, whether
            // or not they succeeded.
            ServiceContextPV.Current.CallerKind = ServiceCallerKind.Default;

            try
            {
                // The result carries an empty MemoryStream, since this direction returns no entity
                // data.
                streamResponse = new UpdateDataStreamResult { Stream = new MemoryStream(), Br = new BusinessResult() };

                streamResponse.Br.Merge(br);
                // The counts are the sizes of the deserialized batch, not the number of records
                // written successfully.
                streamResponse.AddedEntitiesCount = addedCompany.Count;
                streamResponse.DeletedEntitiesCount = deletedCompaniesIds.Count;
                streamResponse.UpdatedEntitiesCount = updatedCompany.Count;
                response = streamResponse;
                // Clearing the local variable hands ownership to response. The finally block then
                // disposes the object only if an exception was thrown before this point.
                streamResponse = null;
            }
            finally
            {
                streamResponse?.Dispose();
            }

            return response;
        }

        /// <summary>
        /// Writes Deleted records for each updated company that no longer has a flag: FarmLabor for
        /// companies without IsWorkProvider, and FarmLaborSetting for those without IsLaboratory.
        /// For example, a company with IsWorkProvider false and IsLaboratory true is deleted from
        /// FarmLabor only. The update loop then writes it as Updated under FarmLaborSetting and
        /// FarmLaborDescription. This method changes the node and status of the shared parameters,
        /// which the caller sets again before each later call. Its merges into businessResult are
        /// not gated on earlier success.
        /// </summary>
        private static void DeleteFromUpdate(BusinessResult businessResult, CompanyCollection updatedCompanies, PCFormatFromEntityParameters pcFormatFromEntityParameters, SyncPCFormatService syncPCFormatService)
        {
            // These are bare id-only FarmLabor objects built from the updated companies.
            List<FarmLabor> deletedFarmLaborCompanies = updatedCompanies.Where(company => (company.ThirdDescription.ThirdKind.IsWorkProvider == false)).Select(company => new FarmLabor() { Id = company.Id }).ToList();

            if (deletedFarmLaborCompanies.Any())
            {
                pcFormatFromEntityParameters.PCFormatNode = PCFormatNode.FarmLabor;
                pcFormatFromEntityParameters.SyncStatus = SyncStatus.Deleted;
                businessResult.Merge(syncPCFormatService.AddPCFormatFromEntities(pcFormatFromEntityParameters, deletedFarmLaborCompanies));
            }

            // The list is rebuilt from all updated companies, not from the previous selection.
            deletedFarmLaborCompanies = updatedCompanies.Where(company => (company.ThirdDescription.ThirdKind.IsLaboratory == false)).Select(company => new FarmLabor() { Id = company.Id }).ToList();

            if (deletedFarmLaborCompanies.Any())
            {
                pcFormatFromEntityParameters.PCFormatNode = PCFormatNode.FarmLaborSetting;
                pcFormatFromEntityParameters.SyncStatus = SyncStatus.Deleted;
                businessResult.Merge(syncPCFormatService.AddPCFormatFromEntities(pcFormatFromEntityParameters, deletedFarmLaborCompanies));
            }
        }
    }
}
