/*
 * Serves sync for converters in two directions. LoadData reads converter rows for the given sync
 * context into a stream. UpdateData applies a received stream to the local database. UpdateData
 * first sorts the incoming rows by sync action. It then reconciles adds and updates against the
 * Ids that already exist. Finally it calls ConverterDalService to delete, update and insert, in
 * that order.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using Lanlavik.Data;
using Lanlavik.Progiciel.Data;
using Lanlavik.PV.Common.BusinessFilter;
using Lanlavik.PV.Common.Import;
using Lanlavik.PV.Common.Sync;
using Lanlavik.PV.Common;
using Lanlavik.PV.Sync;
using Lanlavik.ServiceModel;
using Lanlavik.ServiceModel.Streaming;

namespace Lanlavik.PV.Core.Import
{
	/// <summary>
	///  Classe de synchronisation des convertisseurs IE
	/// </summary>
	public class SyncIEConverterStreamingService : SyncStreamingServiceBase, ISyncIEConverterStreamingService
	{
	    public override LoadDataStreamResult LoadData(LoadDataStreamParameters parameters)
        {
            ParameterHelper.CheckNullParameter(parameters.SyncContext, "SyncContext");
            // The context is stored on SyncSqlQueryService before any query runs.
            SyncSqlQueryService.CurrentSyncContext = parameters.SyncContext;
            SyncSqlQueryService.CurrentSyncContext.SyncAction = parameters.SyncContext.SyncAction;
            LoadDataStreamResult result = new LoadDataStreamResult();
            ConverterParameters converterParameters = new ConverterParameters();
            // A filter in Sync mode makes LoadIEConverters skip the single-Id path and filter only
            // by the sync parameters' IdsToLoad, if any are given.
            converterParameters.Filter = new FilterBase();
            converterParameters.Filter.SyncFilter = parameters.SyncContext.Parameters;
	        converterParameters.Filter.FilterInfoLevels = FilterInfoLevels.Sync;
            ResponseConverter response = new ConverterDalService().LoadIEConverters(converterParameters);
            // LoadIEConverters may leave Stream null after a SqlException; that counts as no
            // data.
            result.HasData = response.Stream != null && response.Stream.Length > 0;
	        result.Br = response.Br;
            if (result.HasData)
            {
                result.Stream = response.Stream;
            }
            else
            {
                // Callers get an empty stream rather than null when nothing was loaded.
                result.Stream = new System.IO.MemoryStream();
            }
	        return result;
        }

	    public override UpdateDataStreamResult UpdateData(UpdateDataStreamParameters parameters)
	    {
	        ParameterHelper.CheckNullParameter(parameters.SyncContext, "SyncContext");
	        UpdateDataStreamResult updateDataResult = new UpdateDataStreamResult();
            BusinessResult businessResult = new BusinessResult();
            SyncSqlQueryService.CurrentSyncContext = parameters.SyncContext;
            // Marks the current service context as a sync caller before any write runs.
            ServiceContextPV.Current.CallerKind = ServiceCallerKind.Sync;
            BusinessResult tempResult;
	        CommonRuleService commonRuleService = new CommonRuleService();
            // The DAL service receives the sync concept so its write commands carry the sync
            // context.
            var converterService = new ConverterDalService(SyncSqlQueryService.CurrentSyncContext.SyncConcept);            var converters = new List<DllConverter>();
            var convertersToUpdate = new List<DllConverter>();
            var idToDelete = new List<Guid>();

            List<Guid> unExistingIds = null;
            List<Guid> existingIds = null;
            var syncAction = parameters.SyncContext.SyncAction;
            using (IDataReader dataReader = new DataContainerReader(parameters.Stream, true))
            {
                while (dataReader.Read())
                {
                    DllConverter item = new DllConverter();
                    item.Id = new Guid(dataReader["Id"].ToString());
                    // Delete rows are read for their Id only. Other actions read every column,
                    // with IEFormatId cast to int and IsSpecific cast to short, so the stream must
                    // hold exactly those types or the cast throws.
                    if (syncAction != SyncAction.Delete)
                    {
                        item.Dll = dataReader["DLL"] as Byte[];
                        item.TypeName = dataReader["TypeName"] as string;
                        item.Version = dataReader["Version"] as string;
                        item.AssemblyName = dataReader["AssemblyName"] as string;
                        item.IEFormatId = (int)dataReader["IEFormatId"];
                        item.IEFormatNameResourceId = dataReader["NameResourceId"] as string;
                        item.IEFormatExtension = dataReader["Extension"] as string;
                        item.IEFormatIsSpecific = (short)dataReader["IsSpecific"];
                    }
                    // An action other than Add, Update or Delete reads the row but puts it in no
                    // list.
                    switch (syncAction)
                    {
                        case SyncAction.Add:
                            converters.Add(item);
                            break;
                        case SyncAction.Update:
                            convertersToUpdate.Add(item);
                            break;
                        case SyncAction.Delete:
                            idToDelete.Add(item.Id);
                            break;
                    }
                }
            }
            // Each step runs only while businessResult is still successful, so the first failure
            // skips all later steps.
            if (businessResult.IsSuccess && idToDelete.Any())
            {
                tempResult = converterService.DeleteIEConverters(idToDelete, null);
                businessResult.Merge(tempResult);
            }
            if (businessResult.IsSuccess && converters.Any())
            {
                tempResult = new BusinessResult();
                // Adds whose Id already exists become updates. Example: adds A and B where B
                // exists, so B moves to convertersToUpdate and A stays to be inserted.
                existingIds = new CommonRuleService().GetExistingIds<Guid>(converters.Select(item => item.Id).ToList(), "PV.IEConverter", "Id", businessResult: tempResult);
                businessResult.Merge(tempResult);
                if (tempResult.IsSuccess && existingIds.IsNotNullOrEmpty())
                {
                    convertersToUpdate.AddRange(converters.Where(item => existingIds.Contains(item.Id)));
                    converters.RemoveAll(item => existingIds.Contains(item.Id));
                }
            }
            if (businessResult.IsSuccess && convertersToUpdate.Any())
            {
                tempResult = new BusinessResult();
                // Updates whose Id is missing locally become inserts. Continuing the example, B
                // exists and stays an update.
                unExistingIds = commonRuleService.GetUnexistingIds<Guid>(convertersToUpdate.Select(g => g.Id).ToList(), "PV.IEConverter", "Id", businessResult: tempResult);
                businessResult.Merge(tempResult);
                if (tempResult.IsSuccess && unExistingIds.IsNotNullOrEmpty())
                {
                    converters.AddRange(convertersToUpdate.Where(item => unExistingIds.Contains(item.Id)));
                    convertersToUpdate.RemoveAll(item => unExistingIds.Contains(item.Id));
                }
            }
            if (businessResult.IsSuccess && convertersToUpdate.Any())
            {
                // Updates run before inserts, each in its own DAL call with its own result merged
                // in.
                tempResult = converterService.UpdateIEConverters(convertersToUpdate);
                businessResult.Merge(tempResult);
            }
            if (businessResult.IsSuccess && converters.Any())
            {
                tempResult = converterService.AddIEConverters(converters, null);
                businessResult.Merge(tempResult);
            }

            updateDataResult.Stream = new System.IO.MemoryStream();
            updateDataResult.Br = new BusinessResult();
            updateDataResult.Br.Merge(businessResult);

            // Counts come from the final list sizes, not from rows written. In the example, added
            // is 1 and updated is 1.
            updateDataResult.AddedEntitiesCount += converters.Count;
            updateDataResult.UpdatedEntitiesCount += convertersToUpdate.Count;
            updateDataResult.DeletedEntitiesCount += idToDelete.Count;
            return updateDataResult;
        }
	}
}
