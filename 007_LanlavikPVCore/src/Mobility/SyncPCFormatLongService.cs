/*
 * Converts synchronization data between a mobile device's JSON exchange and the PC format held by
 * SyncPCFormatService, in both directions. ConvertJsonToPCFormat reads the device's JSON sync file
 * and deserializes it into a JsonFolderDataExchange. It then hands each concept list to the
 * PC-format service in a fixed order, reusing one mutable parameters object whose node, sync
 * status and status flag are changed before each call. ConvertPCFormatToJson fills a fresh
 * exchange concept by concept from the PC format, then serializes, gzips and uploads each
 * non-empty list as numbered packages. Both paths check whether the queued task asked to stop and
 * record progress labels on the sync history. Every step merges into a single BusinessResult, and
 * many later steps are skipped once that result has failed.
 */
using Lanlavik.Data;
using Lanlavik.Data.Task;
using Lanlavik.Progiciel.Task;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.List.Unit;
using Lanlavik.PV.Common.Mobility;
using Lanlavik.PV.Common.Mobility.Json;
using Lanlavik.PV.Common.Parcels;
using Lanlavik.PV.Common.Supply;
using Lanlavik.ServiceModel.Streaming;
using Lanlavik.PV.Core.List.Unit;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using Newtonsoft.Json;
using System.Linq;


namespace Lanlavik.PV.Core.Mobility
{
	/// <summary>
	/// Stateful service: it owns one SyncPCFormatService, so both conversions of an instance share
	/// that service and whatever state it keeps, such as its PCFormatNode.
	/// </summary>
	public class SyncPCFormatLongService : ISyncPCFormatLongService
	{
		/// <summary>
		/// Backing field for the lazily created service, created by the property on first read and
		/// kept for the instance's lifetime.
		/// </summary>
		private SyncPCFormatService _syncPCFormatService;

		/// <summary>
		/// Lazy accessor used for every PC-format call in this class. ConvertPCFormatToJson reads
		/// this same instance's PCFormatNode in its finally block, so the instance must not be
		/// replaced mid-conversion.
		/// </summary>
		public SyncPCFormatService SyncPCFormatService
		{
			get
			{
				// Created only on first access; later reads return the same object.
				if (_syncPCFormatService == null)
				{
					_syncPCFormatService = new SyncPCFormatService();
				}
				return _syncPCFormatService;
			}
		}

		/// <summary>
		/// Reads the JSON file stored for the sync history in jsonFileDirection, converts its
		/// concepts and writes them with xmlFileDirection as the parameters' SyncDirection. The
		/// returned result holds everything merged along the way. If the file cannot be read, has
		/// no stream, or does not deserialize, no converter runs. Because the stream response's own
		/// result is not merged here, such a case returns only what the status check and label
		/// updates produced.
		/// </summary>
		public BusinessResult ConvertJsonToPCFormat(Guid syncDeviceHistoryId, Guid taskQueueId, SyncMobilityDirection jsonFileDirection, SyncMobilityDirection xmlFileDirection)
		{
			BusinessResult businessResult = new BusinessResult();
			// Created before the try so the finally block can read PCFormatNode. Each converter
			// sets that node before calling the service, so the final label names the last node
			// reached, or the default value if no converter got that far.
			PCFormatFromEntityParameters pcFormatFromEntityParameters = new PCFormatFromEntityParameters();
      // Cooperative cancellation: the queued task's status is read once, before any work, and not
      // checked again during conversion.
      BusinessResult<QueueTaskStatus> queueTaskStatus = (new TaskManagerService()).GetQueueTaskStatus(taskQueueId);

      // Merged so a failed status lookup is recorded. Such a failure does not stop conversion,
      // because only a successful read of ResquestedStop leads to the early return.
      businessResult.Merge(queueTaskStatus);

			// The early return sits before the try, so neither label update runs when a stop was
			// requested.
			if (queueTaskStatus.IsSuccess && queueTaskStatus.Value == Lanlavik.Data.Task.QueueTaskStatus.ResquestedStop)
			{
				businessResult.AddError(BusinessErrorKindsPV.Sync.VoluntaryInterruptedSynchronization, "Sync.Message.VoluntaryInterruptedSynchronizationError");
				return businessResult;
			}

			// Sets the progress label to the bare method name before reading the file. The finally
			// block later replaces it with the name plus the last node reached.
			businessResult.Merge(SyncDeviceHistoryService.UpdateCurrentSyncLabel(syncDeviceHistoryId, "ConvertJsonToPCFormat"));
			try
			{
				// Selects the JSON file for this sync history in the given direction. The
				// GetSyncFile call passes tryUseSyncContext false.
				SyncStreamParameters syncStreamParameters = new SyncStreamParameters();
				syncStreamParameters.Direction = jsonFileDirection;
				syncStreamParameters.FileKind = SyncFileKind.Json;
				syncStreamParameters.SyncId = syncDeviceHistoryId;
				using SyncStreamResponse syncStreamResponse = SyncDeviceHistoryStreamingService.GetSyncFile(syncStreamParameters, tryUseSyncContext: false);

				// Both conditions are needed: a successful result can still come with a null
				// stream, and no error is added here in that case.
				if (syncStreamResponse.Br.IsSuccess && syncStreamResponse.Stream != null)
				{
					using StreamReader streamReader = new StreamReader(syncStreamResponse.Stream);
					// The whole file is read into memory as one string. The deserializer's error
					// message is discarded and only the isOk flag is kept.
					JsonFolderDataExchange folderDataExchange = JSONHelper.Deserialize<JsonFolderDataExchange>(streamReader.ReadToEnd(), out bool isOk, out string _);

					if (isOk && folderDataExchange != null)
					{
						// Scopes every PC-format write in this run to the current sync history.
						pcFormatFromEntityParameters.DeviceSyncFilter = new DeviceSyncFilter
						{
							SyncDeviceHistoryId = syncDeviceHistoryId
						};
						// These three settings stay fixed for all converters, except
						// IsSyncStatusNeeded, which is cleared before the catalog concepts and
						// temporarily cleared inside ConvertPlots.
						pcFormatFromEntityParameters.EntityKind = EntityKind.Json;
						pcFormatFromEntityParameters.SyncDirection = xmlFileDirection;
						pcFormatFromEntityParameters.IsSyncStatusNeeded = true;
						// Order matters. The plot and planted-grape converters read Workfiles[0]
						// for the projection system. The supply lists are converted with status
						// splitting before ConvertPhytos reuses the same Supplies list without it.
						ConvertWorkfiles(businessResult, pcFormatFromEntityParameters, folderDataExchange);
						ConvertLastSyncServerVersions(businessResult, pcFormatFromEntityParameters, folderDataExchange);
						ConvertHarvestYears(businessResult, pcFormatFromEntityParameters, folderDataExchange);
						ConvertPlots(businessResult, pcFormatFromEntityParameters, folderDataExchange);
						ConvertPlantedGrapes(businessResult, pcFormatFromEntityParameters, folderDataExchange);
						ConvertActions(businessResult, pcFormatFromEntityParameters, folderDataExchange);
						ConvertSuppliesInventories(businessResult, pcFormatFromEntityParameters, folderDataExchange);
						ConvertSupplyInvoices(businessResult, pcFormatFromEntityParameters, folderDataExchange);
						ConvertSupplyBatchNumbers(businessResult, pcFormatFromEntityParameters, folderDataExchange);
						ConvertSupplies(businessResult, pcFormatFromEntityParameters, folderDataExchange);
						// From here on the concepts are sent as single batches with no per-status
						// split. SyncStatus is not reset and keeps whatever the last status-split
						// converter left in it.
						pcFormatFromEntityParameters.IsSyncStatusNeeded = false;
						ConvertPhytos(businessResult, pcFormatFromEntityParameters, folderDataExchange);
						ConvertFertilizers(businessResult, pcFormatFromEntityParameters, folderDataExchange);
						ConvertSeeds(businessResult, pcFormatFromEntityParameters, folderDataExchange);
						ConvertPlotOADPhytoKinds(businessResult, pcFormatFromEntityParameters, folderDataExchange);
					}
				}
			}
			finally
			{
				// Runs even when a converter throws. It records e.g.
				// "ConvertJsonToPCFormat.FolderSupplies" when ConvertSupplies was the last
				// converter to set a node.
				businessResult.Merge(SyncDeviceHistoryService.UpdateCurrentSyncLabel(syncDeviceHistoryId, string.Format(CultureInfo.InvariantCulture, "{0}.{1}", "ConvertJsonToPCFormat", pcFormatFromEntityParameters.PCFormatNode)));
			}

			return businessResult;
		}

		/// <summary>
		/// Sends only the first workfile, as a single entity under the folder tree node.
		/// Precondition: a non-null Workfiles list must hold at least one entry, since index 0 is
		/// read unconditionally; further entries are ignored.
		/// </summary>
		private void ConvertWorkfiles(BusinessResult businessResult, PCFormatFromEntityParameters pcFormatFromEntityParameters, JsonFolderDataExchange smartphoneFolderDataExchange)
		{
			if (smartphoneFolderDataExchange.Workfiles != null)
			{
				pcFormatFromEntityParameters.PCFormatNode = PCFormatNode.FolderTree;
				businessResult.Merge(SyncPCFormatService.AddPCFormatFromEntity(pcFormatFromEntityParameters, smartphoneFolderDataExchange.Workfiles[0]));
			}
		}

		/// <summary>
		/// Only null is checked here, so an empty non-null list is still passed to the service as
		/// one call. No SyncStatus is set for this concept.
		/// </summary>
		private void ConvertLastSyncServerVersions(BusinessResult businessResult, PCFormatFromEntityParameters pcFormatFromEntityParameters, JsonFolderDataExchange smartphoneFolderDataExchange)
		{
			if (smartphoneFolderDataExchange.LastSyncServerVersions != null)
			{
				pcFormatFromEntityParameters.PCFormatNode = PCFormatNode.JsonLastSyncServerVersions;
				businessResult.Merge(SyncPCFormatService.AddPCFormatFromEntities(pcFormatFromEntityParameters, smartphoneFolderDataExchange.LastSyncServerVersions));
			}
		}

		/// <summary>
		/// Campaigns are written under the FolderCampaigns node in one call, skipped when the list
		/// is null or empty.
		/// </summary>
		private void ConvertHarvestYears(BusinessResult businessResult, PCFormatFromEntityParameters pcFormatFromEntityParameters, JsonFolderDataExchange smartphoneFolderDataExchange)
		{
			if (smartphoneFolderDataExchange.Campaigns != null && smartphoneFolderDataExchange.Campaigns.Count != 0)
			{
				pcFormatFromEntityParameters.PCFormatNode = PCFormatNode.FolderCampaigns;
				businessResult.Merge(SyncPCFormatService.AddPCFormatFromEntities(pcFormatFromEntityParameters, smartphoneFolderDataExchange.Campaigns));
			}
		}

		/// <summary>
		/// Three steps, in this order: rewrite plot geometry in place, send the plots grouped by
		/// sync status, then derive one field record per plot and send those without status. The
		/// geometry rewrite and the field step run even if an earlier service call failed; only the
		/// per-status sends check IsSuccess.
		/// </summary>
		private void ConvertPlots(BusinessResult businessResult, PCFormatFromEntityParameters pcFormatFromEntityParameters, JsonFolderDataExchange smartphoneFolderDataExchange)
		{
			if (smartphoneFolderDataExchange.Plots != null && smartphoneFolderDataExchange.Plots.Count != 0)
			{
				// Precondition: Workfiles must be non-null and non-empty whenever plots are
				// present, or this line throws.
				string projectionSystemId = smartphoneFolderDataExchange.Workfiles[0].ProjectionSystemId;

        // Only plots that carry geometry are rewritten. The JsonPlot objects themselves are
        // modified, so the exchange no longer holds the device's original values afterwards.
        foreach (JsonPlot n in from item in smartphoneFolderDataExchange.Plots
                               where item.Wkb != null
                               select item)
				{
					// Replaces the stored geometry with the service's WKB conversion, using the
					// workfile's projection system id as srsId.
					n.Wkb = SyncPCFormatService.ConvertWgs84DegToWkb(n.Wkb, srsId: projectionSystemId);
				}

        pcFormatFromEntityParameters.PCFormatNode = PCFormatNode.FolderPlots;
				// Enum.GetValues returns members in ascending numeric order, so groups are sent in
				// that order. The zero member is skipped, so plots carrying its data value are
				// never sent to the plots node. Example: statuses X, X, Y give two calls, one with
				// two plots under X and one with one plot under Y. After a failure the remaining
				// groups are skipped.
				foreach (SyncStatus syncStatus in Enum.GetValues(typeof(SyncStatus)))
				{
					if (syncStatus != 0 && businessResult.IsSuccess)
					{
						List<JsonPlot> collection = (from item in smartphoneFolderDataExchange.Plots
						where item.SyncStatus == syncStatus.GetDataValue()
						select item).ToList();
						if (collection.Count != 0)
						{
							pcFormatFromEntityParameters.SyncStatus = syncStatus;
							businessResult.Merge(SyncPCFormatService.AddPCFormatFromEntities(pcFormatFromEntityParameters, collection));
						}
					}
				}
				// Built from every plot, whatever its sync status and whether or not the plot
				// sends above succeeded. Each field copies the plot's Id, crop type and main field
				// id.
				List<JsonField> list = new List<JsonField>();
				foreach (JsonPlot item2 in smartphoneFolderDataExchange.Plots)
				{
					JsonField jsonField = new JsonField
					{
						Id = item2.Id,
						IdCropKind = item2.CropType,
						MainFieldId = item2.MainFieldId
					};
					list.Add(jsonField);
				}
				pcFormatFromEntityParameters.PCFormatNode = PCFormatNode.FolderFields;
				// The caller's flag is saved and restored around the call, so the fields go
				// without sync status while the converters after ConvertPlots still see the
				// original value.
				bool isSyncStatusNeeded = pcFormatFromEntityParameters.IsSyncStatusNeeded;
				pcFormatFromEntityParameters.IsSyncStatusNeeded = false;
				businessResult.Merge(SyncPCFormatService.AddPCFormatFromEntities(pcFormatFromEntityParameters, list));
				pcFormatFromEntityParameters.IsSyncStatusNeeded = isSyncStatusNeeded;
			}
		}

		/// <summary>
		/// Same geometry rewrite and per-status grouping as ConvertPlots, plus an in-place surface
		/// conversion. It has the same precondition that Workfiles holds at least one entry.
		/// </summary>
		private void ConvertPlantedGrapes(BusinessResult businessResult, PCFormatFromEntityParameters pcFormatFromEntityParameters, JsonFolderDataExchange smartphoneFolderDataExchange)
		{
			if (smartphoneFolderDataExchange.PlantedGrapes != null && smartphoneFolderDataExchange.PlantedGrapes.Count != 0)
			{
				string projectionSystemId = smartphoneFolderDataExchange.Workfiles[0].ProjectionSystemId;

        foreach (JsonPlantedGrape l in from item in smartphoneFolderDataExchange.PlantedGrapes
                                       where item.Wkb != null
                                       select item)
				{
					l.Wkb = SyncPCFormatService.ConvertWgs84DegToWkb(l.Wkb, srsId: projectionSystemId);
				}

				// Looks up the unit used for plot surfaces, passing null as the second argument.
				// Its result is merged, so a failed lookup is recorded in businessResult.
				BusinessResult<Lanlavik.PV.Common.List.Unit.Unit> unit = UnitHelperService.GetUnit(PlotKindSurfaceUnitType.Plot, null);
				businessResult.Merge(unit);
				// Surfaces are converted only when the unit lookup succeeded; otherwise they are
				// sent exactly as received.
				if (unit.IsSuccess)
				{
					// Deleted entries keep their surface untouched. Every other entry's Surface is
					// overwritten with the value converted from the reference unit into the
					// looked-up unit, and the conversion result's Value is taken without checking
					// its success.
					foreach (JsonPlantedGrape item in from item in smartphoneFolderDataExchange.PlantedGrapes
					where item.SyncStatus != SyncStatus.Deleted.GetDataValue()
					select item)
					{
						item.Surface = UnitHelper.ConvertFromReferenceUnit(unit.Value, item.Surface).Value;
					}
				}
				// Grouped by sync status exactly like plots. The zero status is skipped, and
				// groups stop being sent once businessResult has failed.
				pcFormatFromEntityParameters.PCFormatNode = PCFormatNode.FolderPlantedGrapes;
				foreach (SyncStatus syncStatus in Enum.GetValues(typeof(SyncStatus)))
				{
					if (syncStatus != 0 && businessResult.IsSuccess)
					{
						List<JsonPlantedGrape> collection = (from item in smartphoneFolderDataExchange.PlantedGrapes
						where item.SyncStatus == syncStatus.GetDataValue()
						select item).ToList();
						if (collection.Count != 0)
						{
							pcFormatFromEntityParameters.SyncStatus = syncStatus;
							businessResult.Merge(SyncPCFormatService.AddPCFormatFromEntities(pcFormatFromEntityParameters, collection));
						}
					}
				}
			}
		}

		/// <summary>
		/// Interventions are first combined by the service into complete intervention records built
		/// from the whole exchange. Those records, not the raw Interventions list, are then grouped
		/// by status and sent.
		/// </summary>
		private void ConvertActions(BusinessResult businessResult, PCFormatFromEntityParameters pcFormatFromEntityParameters, JsonFolderDataExchange smartphoneFolderDataExchange)
		{
			if (smartphoneFolderDataExchange.Interventions != null && smartphoneFolderDataExchange.Interventions.Count != 0)
			{
				pcFormatFromEntityParameters.PCFormatNode = PCFormatNode.FolderActions;
				// Built once from the full exchange, before grouping, so each record's SyncStatus
				// decides its group.
				List<JsonCompleteIntervention> completeJsonInterventions = SyncPCFormatService.GetCompleteJsonInterventions(smartphoneFolderDataExchange);
				foreach (SyncStatus syncStatus in Enum.GetValues(typeof(SyncStatus)))
				{
					if (syncStatus != 0 && businessResult.IsSuccess)
					{
						List<JsonCompleteIntervention> collection = (from item in completeJsonInterventions
						where item.SyncStatus == syncStatus.GetDataValue()
						select item).ToList();
						// The second IsSuccess test repeats the outer one and has no further
						// effect, since nothing between them changes businessResult.
						if (collection.Count != 0 && businessResult.IsSuccess)
						{
							pcFormatFromEntityParameters.SyncStatus = syncStatus;
							businessResult.Merge(SyncPCFormatService.AddPCFormatFromEntities(pcFormatFromEntityParameters, collection));
						}
					}
				}
			}
		}

		/// <summary>
		/// The whole method is skipped if businessResult has already failed. The loop skips
		/// SyncStatus.None explicitly and breaks after the first failed send instead of testing
		/// IsSuccess on each pass; the effect matches the other converters.
		/// </summary>
		private void ConvertSuppliesInventories(BusinessResult businessResult, PCFormatFromEntityParameters pcFormatFromEntityParameters, JsonFolderDataExchange smartphoneFolderDataExchange)
		{
			if (businessResult.IsSuccess && smartphoneFolderDataExchange.SupplyInventories != null && smartphoneFolderDataExchange.SupplyInventories.Count != 0)
			{
				pcFormatFromEntityParameters.PCFormatNode = PCFormatNode.FolderSupplyInventories;
				// The service assembles complete inventory records from the whole exchange; these
				// records are what get grouped and sent.
				List<JsonCompleteSupplyInventory> completeJsonSupplyInventories = SyncPCFormatService.GetCompleteJsonSupplyInventories(smartphoneFolderDataExchange);
				foreach (SyncStatus syncStatus in Enum.GetValues(typeof(SyncStatus)))
				{
					if (syncStatus == SyncStatus.None)
					{
						continue;
					}
					List<JsonCompleteSupplyInventory> collection = (from item in completeJsonSupplyInventories
					where item.SyncStatus == syncStatus.GetDataValue()
					select item).ToList();
					if (collection.Count != 0)
					{
						pcFormatFromEntityParameters.SyncStatus = syncStatus;
						businessResult.Merge(SyncPCFormatService.AddPCFormatFromEntities(pcFormatFromEntityParameters, collection));
						if (!businessResult.IsSuccess)
						{
							// Stops the remaining status groups once a send has failed.
							break;
						}
					}
				}
			}
		}

		/// <summary>
		/// Same pattern as the inventories, with the null-or-empty test done by IsNotNullOrEmpty
		/// and complete invoice records assembled by the service.
		/// </summary>
		private void ConvertSupplyInvoices(BusinessResult businessResult, PCFormatFromEntityParameters pcFormatFromEntityParameters, JsonFolderDataExchange smartphoneFolderDataExchange)
		{
			if (businessResult.IsSuccess && smartphoneFolderDataExchange.SupplyInvoices.IsNotNullOrEmpty())
			{
				pcFormatFromEntityParameters.PCFormatNode = PCFormatNode.FolderSupplyInvoices;
				List<JsonCompleteSupplyInvoice> completeJsonSupplyInvoices = SyncPCFormatService.GetCompleteJsonSupplyInvoices(smartphoneFolderDataExchange);
				foreach (SyncStatus syncStatus in Enum.GetValues(typeof(SyncStatus)))
				{
					if (syncStatus == SyncStatus.None)
					{
						continue;
					}
					List<JsonCompleteSupplyInvoice> collection = (from item in completeJsonSupplyInvoices
					where item.SyncStatus == syncStatus.GetDataValue()
					select item).ToList();
					if (collection.Count != 0)
					{
						pcFormatFromEntityParameters.SyncStatus = syncStatus;
						businessResult.Merge(SyncPCFormatService.AddPCFormatFromEntities(pcFormatFromEntityParameters, collection));
						if (!businessResult.IsSuccess)
						{
							break;
						}
					}
				}
			}
		}

		/// <summary>
		/// Batch numbers are sent directly from the exchange list, grouped by sync status, with the
		/// zero status skipped.
		/// </summary>
		private void ConvertSupplyBatchNumbers(BusinessResult businessResult, PCFormatFromEntityParameters pcFormatFromEntityParameters, JsonFolderDataExchange smartphoneFolderDataExchange)
		{
			if (smartphoneFolderDataExchange.SupplyBatchNumbers != null && smartphoneFolderDataExchange.SupplyBatchNumbers.Count != 0)
			{
				pcFormatFromEntityParameters.PCFormatNode = PCFormatNode.FolderSupplyBatchNumbers;
				foreach (SyncStatus syncStatus in Enum.GetValues(typeof(SyncStatus)))
				{
					if (syncStatus != 0 && businessResult.IsSuccess)
					{
						List<JsonSupplyBatchNumber> collection = (from item in smartphoneFolderDataExchange.SupplyBatchNumbers
						where item.SyncStatus == syncStatus.GetDataValue()
						select item).ToList();
						if (collection.Count != 0)
						{
							pcFormatFromEntityParameters.SyncStatus = syncStatus;
							businessResult.Merge(SyncPCFormatService.AddPCFormatFromEntities(pcFormatFromEntityParameters, collection));
						}
					}
				}
			}
		}

		/// <summary>
		/// Runs while IsSyncStatusNeeded is still true, so supplies are sent split by status.
		/// ConvertPhytos then sends a filtered subset of the same list without that split.
		/// </summary>
		private void ConvertSupplies(BusinessResult businessResult, PCFormatFromEntityParameters pcFormatFromEntityParameters, JsonFolderDataExchange smartphoneFolderDataExchange)
		{
			if (smartphoneFolderDataExchange.Supplies != null && smartphoneFolderDataExchange.Supplies.Count != 0)
			{
				pcFormatFromEntityParameters.PCFormatNode = PCFormatNode.FolderSupplies;
				foreach (SyncStatus syncStatus in Enum.GetValues(typeof(SyncStatus)))
				{
					if (syncStatus != 0 && businessResult.IsSuccess)
					{
						List<JsonSupply> collection = (from item in smartphoneFolderDataExchange.Supplies
						where item.SyncStatus == syncStatus.GetDataValue()
						select item).ToList();
						if (collection.Count != 0 && businessResult.IsSuccess)
						{
							pcFormatFromEntityParameters.SyncStatus = syncStatus;
							businessResult.Merge(SyncPCFormatService.AddPCFormatFromEntities(pcFormatFromEntityParameters, collection));
						}
					}
				}
			}
		}

		/// <summary>
		/// Sends, as one batch, the supplies whose FamilyId belongs to a supply kind of the Phyto
		/// category. Deleted supplies are not filtered out. The guard reads Supplies, not a
		/// separate phyto list.
		/// </summary>
		private void ConvertPhytos(BusinessResult businessResult, PCFormatFromEntityParameters pcFormatFromEntityParameters, JsonFolderDataExchange smartphoneFolderDataExchange)
		{
			if (smartphoneFolderDataExchange.Supplies != null && smartphoneFolderDataExchange.Supplies.Count != 0)
			{
				// Collects the data values of every SupplyKinds member linked to
				// SupplyCategories.Phyto. If none are linked, the method sends nothing.
				List<string> familyIds = EnumHelperPV.GetEnumsForMasterDataValue<SupplyCategories, SupplyKinds>(SupplyCategories.Phyto).Select((SupplyKinds item) => item.GetDataValue()).ToList();
				if (familyIds.Count != 0)
				{
					// List.FindAll returns an empty list when nothing matches, so the null test
					// below never fires for it.
					List<JsonSupply> list = smartphoneFolderDataExchange.Supplies.FindAll((JsonSupply item) => familyIds.Contains(item.FamilyId));
					if (list != null && list.Count != 0 && businessResult.IsSuccess)
					{
						pcFormatFromEntityParameters.PCFormatNode = PCFormatNode.FolderPhytos;
						businessResult.Merge(SyncPCFormatService.AddPCFormatFromEntities(pcFormatFromEntityParameters, list));
					}
				}
			}
		}

		/// <summary>
		/// Sent in one call under the fertilizers node, skipped when the list is empty or
		/// businessResult has failed.
		/// </summary>
		private void ConvertFertilizers(BusinessResult businessResult, PCFormatFromEntityParameters pcFormatFromEntityParameters, JsonFolderDataExchange smartphoneFolderDataExchange)
		{
			if (smartphoneFolderDataExchange.Fertilizers != null && smartphoneFolderDataExchange.Fertilizers.Count != 0 && businessResult.IsSuccess)
			{
				pcFormatFromEntityParameters.PCFormatNode = PCFormatNode.FolderFertilizers;
				businessResult.Merge(SyncPCFormatService.AddPCFormatFromEntities(pcFormatFromEntityParameters, smartphoneFolderDataExchange.Fertilizers));
			}
		}

		/// <summary>
		/// Seeds go in one call under the seeds node, with the same guards as fertilizers.
		/// </summary>
		private void ConvertSeeds(BusinessResult businessResult, PCFormatFromEntityParameters pcFormatFromEntityParameters, JsonFolderDataExchange smartphoneFolderDataExchange)
		{
			if (smartphoneFolderDataExchange.Seeds != null && smartphoneFolderDataExchange.Seeds.Count != 0 && businessResult.IsSuccess)
			{
				pcFormatFromEntityParameters.PCFormatNode = PCFormatNode.FolderSeeds;
				businessResult.Merge(SyncPCFormatService.AddPCFormatFromEntities(pcFormatFromEntityParameters, smartphoneFolderDataExchange.Seeds));
			}
		}

		/// <summary>
		/// Last converter of the run; one call under its own node, with the same guards.
		/// </summary>
		private void ConvertPlotOADPhytoKinds(BusinessResult businessResult, PCFormatFromEntityParameters pcFormatFromEntityParameters, JsonFolderDataExchange smartphoneFolderDataExchange)
		{
			if (smartphoneFolderDataExchange.PlotOADPhytoKinds != null && smartphoneFolderDataExchange.PlotOADPhytoKinds.Count != 0 && businessResult.IsSuccess)
			{
				pcFormatFromEntityParameters.PCFormatNode = PCFormatNode.FolderPlotOADPhytoKinds;
				businessResult.Merge(SyncPCFormatService.AddPCFormatFromEntities(pcFormatFromEntityParameters, smartphoneFolderDataExchange.PlotOADPhytoKinds));
			}
		}

		/// <summary>
		/// Builds a complete JSON exchange from the PC format of this sync history and uploads it.
		/// Unlike ConvertJsonToPCFormat, an empty taskQueueId skips the stop check.
		/// isDiffHarvestYearCompleteData is used only when building the workfile. If the folder
		/// attributes are null or empty, nothing is read or saved, and only the status and label
		/// results are returned.
		/// </summary>
		public BusinessResult ConvertPCFormatToJson(Guid syncDeviceHistoryId, Guid taskQueueId, SyncMobilityDirection xmlFileDirection, SyncMobilityDirection jsonFileDirection, bool isDiffHarvestYearCompleteData)
		{
			BusinessResult businessResult = new BusinessResult();
			// Stays Guid.Empty when the folder's FarmGroupID attribute renders as an empty string;
			// the filter below is then built with Guid.Empty.
			Guid farmGroupId = Guid.Empty;
			// The label is updated before the stop check here, so even an interrupted run records
			// FolderTree as its current step.
			businessResult.Merge(SyncDeviceHistoryService.UpdateCurrentSyncLabel(syncDeviceHistoryId, string.Format(CultureInfo.InvariantCulture, "{0}.{1}", "ConvertPCFormatToJson", PCFormatNode.FolderTree)));
			JsonFolderDataExchange completeJsonFolderDataExchange = new JsonFolderDataExchange();
			if (!GuidHelper.IsNullOrEmpty(taskQueueId))
			{
        BusinessResult<QueueTaskStatus> queueTaskStatus = new TaskManagerService().GetQueueTaskStatus(taskQueueId);

        businessResult.Merge(queueTaskStatus);

				if (queueTaskStatus.IsSuccess && queueTaskStatus.Value == Lanlavik.Data.Task.QueueTaskStatus.ResquestedStop)
				{
					businessResult.AddError(BusinessErrorKindsPV.Sync.VoluntaryInterruptedSynchronization, "Sync.Message.VoluntaryInterruptedSynchronizationError");
					// Returns before the try, so the closing label update does not run on an
					// interrupted run.
					return businessResult;
				}
			}
			try
			{
				// Only Value is taken; the lookup's own result is not merged. A failed lookup
				// therefore shows up only as a null or empty dictionary, which skips the rest.
				Dictionary<PCFormatFolderProperty, object> folderAttributes = SyncPCFormatService.GetFolderAttributes(syncDeviceHistoryId, xmlFileDirection).Value;
				if (folderAttributes != null && folderAttributes.Count != 0)
				{
					// Builds the exchange's workfile from the folder attributes. This is the only
					// call that receives isDiffHarvestYearCompleteData.
					SyncPCFormatService.AddJsonWorkFile(syncDeviceHistoryId, xmlFileDirection, completeJsonFolderDataExchange, folderAttributes, isDiffHarvestYearCompleteData);
					// Precondition: the dictionary must contain FarmGroupID with a non-null value,
					// or this line throws. A non-empty value must be in Guid format, since the
					// Guid constructor throws otherwise.
					if (!string.IsNullOrEmpty(folderAttributes[PCFormatFolderProperty.FarmGroupID].ToString()))
					{
						farmGroupId = new Guid(folderAttributes[PCFormatFolderProperty.FarmGroupID].ToString());
					}
					// Every read below is scoped to this sync history and to a single farm group.
					DeviceSyncFilter deviceSyncFilter = new DeviceSyncFilter
					{
						SyncDeviceHistoryId = syncDeviceHistoryId,
						FarmGroupIds = new List<Guid>
						{
							farmGroupId
						}
					};
					// Settings are added before any concept is read. SaveJsonFolderDataExchange
					// later saves them second, right after the workfiles.
					SyncPCFormatService.AddJsonSettings(completeJsonFolderDataExchange);
					// Each call passes the current list, the node to read, a key selector, the
					// direction and one property of that node, and stores the returned Value.
					// Failures inside are not merged here. The selectors parse Id with Guid.Parse
					// or invariant-culture int.Parse, so ids of those concepts must be in that
					// form, or a FormatException is thrown.
					completeJsonFolderDataExchange.LastSyncServerVersions = SyncPCFormatService.GetJsonEntitiesFromPCFormat(deviceSyncFilter, completeJsonFolderDataExchange.LastSyncServerVersions, PCFormatNode.JsonLastSyncServerVersions, (JsonLastSyncServerVersion item) => item.ConceptId, xmlFileDirection, PCFormatLastSyncServerVersionProperty.Id).Value;
					completeJsonFolderDataExchange.Plots = SyncPCFormatService.GetJsonEntitiesFromPCFormat(deviceSyncFilter, completeJsonFolderDataExchange.Plots, PCFormatNode.FolderPlots, (JsonPlot item) => Guid.Parse(item.Id), xmlFileDirection, PCFormatPlotProperty.Id).Value;
					completeJsonFolderDataExchange.BuryingModes = SyncPCFormatService.GetJsonEntitiesFromPCFormat(deviceSyncFilter, completeJsonFolderDataExchange.BuryingModes, PCFormatNode.FolderBuryingModes, (JsonBuryingMode item) => Guid.Parse(item.Id), xmlFileDirection, PCFormatBuryingModeProperty.Id).Value;
					completeJsonFolderDataExchange.BuryingDelays = SyncPCFormatService.GetJsonEntitiesFromPCFormat(deviceSyncFilter, completeJsonFolderDataExchange.BuryingDelays, PCFormatNode.FolderBuryingDelays, (JsonBuryingDelay item) => Guid.Parse(item.Id), xmlFileDirection, PCFormatBuryingDelayProperty.Id).Value;
					// Unlike most concepts, campaigns, crops, farms and a few others pass their
					// Name property instead of Id as the last argument, while still keying on the
					// parsed Id.
					completeJsonFolderDataExchange.Campaigns = SyncPCFormatService.GetJsonEntitiesFromPCFormat(deviceSyncFilter, completeJsonFolderDataExchange.Campaigns, PCFormatNode.FolderCampaigns, (JsonCampaign item) => Guid.Parse(item.Id), xmlFileDirection, PCFormatHarvestYearProperty.Name).Value;
					completeJsonFolderDataExchange.Crops = SyncPCFormatService.GetJsonEntitiesFromPCFormat(deviceSyncFilter, completeJsonFolderDataExchange.Crops, PCFormatNode.FolderCrops, (JsonCrop item) => Guid.Parse(item.Id), xmlFileDirection, PCFormatCropProperty.Name).Value;
					completeJsonFolderDataExchange.Equipments = SyncPCFormatService.GetJsonEntitiesFromPCFormat(deviceSyncFilter, completeJsonFolderDataExchange.Equipments, PCFormatNode.FolderEquipments, (JsonEquipment item) => Guid.Parse(item.Id), xmlFileDirection, PCFormatEquipmentProperty.Id).Value;
					// Family and category style concepts use integer ids, parsed with the
					// invariant culture so the result does not depend on the server's locale.
					completeJsonFolderDataExchange.EquipmentFamilies = SyncPCFormatService.GetJsonEntitiesFromPCFormat(deviceSyncFilter, completeJsonFolderDataExchange.EquipmentFamilies, PCFormatNode.FolderEquipmentKinds, (JsonEquipmentFamily item) => int.Parse(item.Id, CultureInfo.InvariantCulture), xmlFileDirection, PCFormatEquipmentKindProperty.Id).Value;
					completeJsonFolderDataExchange.Farms = SyncPCFormatService.GetJsonEntitiesFromPCFormat(deviceSyncFilter, completeJsonFolderDataExchange.Farms, PCFormatNode.FolderFarms, (JsonFarm item) => Guid.Parse(item.Id), xmlFileDirection, PCFormatFarmProperty.Name).Value;
					completeJsonFolderDataExchange.Operations = SyncPCFormatService.GetJsonEntitiesFromPCFormat(deviceSyncFilter, completeJsonFolderDataExchange.Operations, PCFormatNode.FolderOperations, (JsonOperation item) => Guid.Parse(item.Id), xmlFileDirection, PCFormatOperationProperty.Name).Value;
					// Supplies are filled through a call that receives the whole exchange, not
					// through an assignment like the surrounding concepts.
					SyncPCFormatService.GetJsonSupplies(deviceSyncFilter, completeJsonFolderDataExchange, xmlFileDirection);
					// Seeds are keyed on SupplyId rather than Id, so each seed's SupplyId must be
					// a valid Guid string.
					completeJsonFolderDataExchange.Seeds = SyncPCFormatService.GetJsonEntitiesFromPCFormat(deviceSyncFilter, completeJsonFolderDataExchange.Seeds, PCFormatNode.FolderSeeds, (JsonSeed item) => Guid.Parse(item.SupplyId), xmlFileDirection, PCFormatSeedProperty.SupplyId).Value;
					completeJsonFolderDataExchange.Units = SyncPCFormatService.GetJsonEntitiesFromPCFormat(deviceSyncFilter, completeJsonFolderDataExchange.Units, PCFormatNode.FolderUnits, (JsonUnit item) => Guid.Parse(item.Id), xmlFileDirection, PCFormatUnitProperty.Id).Value;
					completeJsonFolderDataExchange.Targets = SyncPCFormatService.GetJsonEntitiesFromPCFormat(deviceSyncFilter, completeJsonFolderDataExchange.Targets, PCFormatNode.FolderTargets, (JsonTarget item) => Guid.Parse(item.Id), xmlFileDirection, PCFormatTargetProperty.Id).Value;
					completeJsonFolderDataExchange.Uses = SyncPCFormatService.GetJsonEntitiesFromPCFormat(deviceSyncFilter, completeJsonFolderDataExchange.Uses, PCFormatNode.FolderTreatmentSites, (JsonUse item) => Guid.Parse(item.Id), xmlFileDirection, PCFormatPhytoUseProperty.Id).Value;
					completeJsonFolderDataExchange.SupplyFamilies = SyncPCFormatService.GetJsonEntitiesFromPCFormat(deviceSyncFilter, completeJsonFolderDataExchange.SupplyFamilies, PCFormatNode.FolderSupplyKinds, (JsonSupplyFamily item) => int.Parse(item.Id, CultureInfo.InvariantCulture), xmlFileDirection, PCFormatSupplyKindProperty.Id).Value;
					completeJsonFolderDataExchange.SupplyFamilyTypes = SyncPCFormatService.GetJsonEntitiesFromPCFormat(deviceSyncFilter, completeJsonFolderDataExchange.SupplyFamilyTypes, PCFormatNode.FolderSupplyCategories, (JsonSupplyFamilyType item) => int.Parse(item.Id, CultureInfo.InvariantCulture), xmlFileDirection, PCFormatSupplyCategoryProperty.Id).Value;
					completeJsonFolderDataExchange.SurfaceTypes = SyncPCFormatService.GetJsonEntitiesFromPCFormat(deviceSyncFilter, completeJsonFolderDataExchange.SurfaceTypes, PCFormatNode.FolderSurfaceKinds, (JsonSurfaceType item) => Guid.Parse(item.Id), xmlFileDirection, PCFormatSurfaceKindProperty.Name).Value;
					completeJsonFolderDataExchange.VegetativeStages = SyncPCFormatService.GetJsonEntitiesFromPCFormat(deviceSyncFilter, completeJsonFolderDataExchange.VegetativeStages, PCFormatNode.FolderGrowthStages, (JsonVegetativeStage item) => Guid.Parse(item.Id), xmlFileDirection, PCFormatGrowthStageProperty.Name).Value;
					completeJsonFolderDataExchange.Labours = SyncPCFormatService.GetJsonEntitiesFromPCFormat(deviceSyncFilter, completeJsonFolderDataExchange.Labours, PCFormatNode.FolderFarmLabors, (JsonLabour item) => Guid.Parse(item.Id), xmlFileDirection, PCFormatFarmLaborProperty.Id).Value;
					completeJsonFolderDataExchange.LabourTeams = SyncPCFormatService.GetJsonEntitiesFromPCFormat(deviceSyncFilter, completeJsonFolderDataExchange.LabourTeams, PCFormatNode.FolderFarmLaborTeams, (JsonLabourTeam item) => Guid.Parse(item.Id), xmlFileDirection, PCFormatFarmLaborTeamProperty.Id).Value;
					completeJsonFolderDataExchange.TargetFamilies = SyncPCFormatService.GetJsonEntitiesFromPCFormat(deviceSyncFilter, completeJsonFolderDataExchange.TargetFamilies, PCFormatNode.FolderTargetKinds, (JsonTargetFamily item) => int.Parse(item.Id, CultureInfo.InvariantCulture), xmlFileDirection, PCFormatTargetKindProperty.Id).Value;
					completeJsonFolderDataExchange.OperationCategories = SyncPCFormatService.GetJsonEntitiesFromPCFormat(deviceSyncFilter, completeJsonFolderDataExchange.OperationCategories, PCFormatNode.FolderOperationKinds, (JsonOperationCategory item) => int.Parse(item.Id, CultureInfo.InvariantCulture), xmlFileDirection, PCFormatOperationKindProperty.Id).Value;
					// Interventions are also filled through the whole exchange. That is the source
					// of the several intervention lists saved later by SaveJsonInterventions.
					SyncPCFormatService.GetJsonInterventions(deviceSyncFilter, completeJsonFolderDataExchange, xmlFileDirection);
					completeJsonFolderDataExchange.Toxicities = SyncPCFormatService.GetJsonEntitiesFromPCFormat(deviceSyncFilter, completeJsonFolderDataExchange.Toxicities, PCFormatNode.FolderToxicities, (JsonToxicity item) => Guid.Parse(item.Id), xmlFileDirection, PCFormatToxicityProperty.Id).Value;
					completeJsonFolderDataExchange.RiskPhrases = SyncPCFormatService.GetJsonEntitiesFromPCFormat(deviceSyncFilter, completeJsonFolderDataExchange.RiskPhrases, PCFormatNode.FolderRiskPhrases, (JsonRiskPhrase item) => Guid.Parse(item.Id), xmlFileDirection, PCFormatRiskPhraseProperty.Id).Value;
					completeJsonFolderDataExchange.BotanicalSpeciesCollection = SyncPCFormatService.GetJsonEntitiesFromPCFormat(deviceSyncFilter, completeJsonFolderDataExchange.BotanicalSpeciesCollection, PCFormatNode.FolderBotanicalSpeciesCollection, (JsonBotanicalSpecies item) => int.Parse(item.Id, CultureInfo.InvariantCulture), xmlFileDirection, PCFormatBotanicalSpeciesProperty.Id).Value;
					completeJsonFolderDataExchange.Harvests = SyncPCFormatService.GetJsonEntitiesFromPCFormat(deviceSyncFilter, completeJsonFolderDataExchange.Harvests, PCFormatNode.FolderHarvests, (JsonHarvest item) => Guid.Parse(item.Id), xmlFileDirection, PCFormatHarvestProperty.Id).Value;
					completeJsonFolderDataExchange.Varieties = SyncPCFormatService.GetJsonEntitiesFromPCFormat(deviceSyncFilter, completeJsonFolderDataExchange.Varieties, PCFormatNode.FolderVarieties, (JsonVariety item) => Guid.Parse(item.Id), xmlFileDirection, PCFormatVarietyProperty.Name).Value;
					completeJsonFolderDataExchange.SeedOrigins = SyncPCFormatService.GetJsonEntitiesFromPCFormat(deviceSyncFilter, completeJsonFolderDataExchange.SeedOrigins, PCFormatNode.FolderSeedOrigins, (JsonSeedOrigin item) => int.Parse(item.Id, CultureInfo.InvariantCulture), xmlFileDirection, PCFormatSeedOriginProperty.Id).Value;
					// The four used-concept lists are read after supplies and interventions and
					// before stocks and advices.
					CompleteUsedConcept(xmlFileDirection, completeJsonFolderDataExchange, deviceSyncFilter);
					completeJsonFolderDataExchange.SupplyStocks = SyncPCFormatService.GetJsonEntitiesFromPCFormat(deviceSyncFilter, completeJsonFolderDataExchange.SupplyStocks, PCFormatNode.FolderSupplyStocks, (JsonSupplyStock item) => Guid.Parse(item.Id), xmlFileDirection, PCFormatSupplyStockProperty.Id).Value;
					completeJsonFolderDataExchange.FertiAdvices = SyncPCFormatService.GetJsonEntitiesFromPCFormat(deviceSyncFilter, completeJsonFolderDataExchange.FertiAdvices, PCFormatNode.FolderFertiAdvices, (JsonFertiAdvice item) => Guid.Parse(item.Id), xmlFileDirection, PCFormatFertiAdviceProperty.Id).Value;
					completeJsonFolderDataExchange.Thirds = SyncPCFormatService.GetJsonEntitiesFromPCFormat(deviceSyncFilter, completeJsonFolderDataExchange.Thirds, PCFormatNode.FolderThird, (JsonThird item) => Guid.Parse(item.Id), xmlFileDirection, PCFormatThirdProperty.Name).Value;
					completeJsonFolderDataExchange.MovementInvoices = SyncPCFormatService.GetJsonEntitiesFromPCFormat(deviceSyncFilter, completeJsonFolderDataExchange.MovementInvoices, PCFormatNode.FolderMovementInvoices, (JsonMovementInvoice item) => Guid.Parse(item.Id), xmlFileDirection, PCFormatMovementInvoiceProperty.Id).Value;
					completeJsonFolderDataExchange.OperationPrices = SyncPCFormatService.GetJsonEntitiesFromPCFormat(deviceSyncFilter, completeJsonFolderDataExchange.OperationPrices, PCFormatNode.FolderOperationPrices, (JsonOperationPrice item) => Guid.Parse(item.Id), xmlFileDirection, PCFormatOperationPriceProperty.Id).Value;
					completeJsonFolderDataExchange.PlantedGrapes = SyncPCFormatService.GetJsonEntitiesFromPCFormat(deviceSyncFilter, completeJsonFolderDataExchange.PlantedGrapes, PCFormatNode.FolderPlantedGrapes, (JsonPlantedGrape item) => Guid.Parse(item.Id), xmlFileDirection, PCFormatPlantedGrapeProperty.Id).Value;
					completeJsonFolderDataExchange.SoilKinds = SyncPCFormatService.GetJsonEntitiesFromPCFormat(deviceSyncFilter, completeJsonFolderDataExchange.SoilKinds, PCFormatNode.FolderSoilKinds, (JsonSoilKind item) => Guid.Parse(item.Id), xmlFileDirection, PCFormatSoilKindProperty.Id).Value;
					completeJsonFolderDataExchange.SupplyBatchNumbers = SyncPCFormatService.GetJsonEntitiesFromPCFormat(deviceSyncFilter, completeJsonFolderDataExchange.SupplyBatchNumbers, PCFormatNode.FolderSupplyBatchNumbers, (JsonSupplyBatchNumber item) => Guid.Parse(item.Id), xmlFileDirection, PCFormatSupplyBatchNumberProperty.Name).Value;
					// The only selector here that takes Id as is, without parsing it.
					completeJsonFolderDataExchange.FarmingPractices = SyncPCFormatService.GetJsonEntitiesFromPCFormat(deviceSyncFilter, completeJsonFolderDataExchange.FarmingPractices, PCFormatNode.FolderFarmingPractices, (JsonFarmingPractice item) => item.Id, xmlFileDirection, PCFormatFarmingPracticeProperty.Id).Value;
					completeJsonFolderDataExchange.MileosTechnicians = SyncPCFormatService.GetJsonEntitiesFromPCFormat(deviceSyncFilter, completeJsonFolderDataExchange.MileosTechnicians, PCFormatNode.FolderMileosTechnicians, (JsonMileosTechnician item) => Guid.Parse(item.Id), xmlFileDirection, PCFormatMileosTechnicianProperty.Id).Value;
					// These three calls receive the whole exchange, like the supplies and
					// interventions calls, after every single-list concept has been read.
					SyncPCFormatService.GetJsonCropLists(deviceSyncFilter, completeJsonFolderDataExchange, xmlFileDirection);
					SyncPCFormatService.GetJsonSupplyList(deviceSyncFilter, completeJsonFolderDataExchange, xmlFileDirection);
					SyncPCFormatService.GetJsonOperationLists(deviceSyncFilter, completeJsonFolderDataExchange, xmlFileDirection);
					// Must run after every read. It replaces Fertilizers and two unmanaged lists
					// with empty lists, so whatever was read for them is dropped, and their saves
					// later return without uploading anything.
					InitUnmanagedConcept(completeJsonFolderDataExchange);
					// Skipped entirely if an exception escapes a read above. The finally block
					// still records the service's current node as the label.
					SaveJsonFolderDataExchange(completeJsonFolderDataExchange, syncDeviceHistoryId, businessResult);
				}
			}
			finally
			{
				// Uses the service's own PCFormatNode, not a parameters object, so the label shows
				// the node the service last worked on when the run ended or failed.
				businessResult.Merge(SyncDeviceHistoryService.UpdateCurrentSyncLabel(syncDeviceHistoryId, string.Format(CultureInfo.InvariantCulture, "{0}.{1}", "ConvertPCFormatToJson", SyncPCFormatService.PCFormatNode)));
			}
			return businessResult;
		}

		/// <summary>
		/// Reads the used crops, harvests, supplies and operations, each under its own node, keyed
		/// by Guid Id and passing the same used-concept property.
		/// </summary>
		private void CompleteUsedConcept(SyncMobilityDirection xmlFileDirection, JsonFolderDataExchange completeJsonFolderDataExchange, DeviceSyncFilter deviceSyncFilter)
		{
			completeJsonFolderDataExchange.UsedCrops = SyncPCFormatService.GetJsonEntitiesFromPCFormat(deviceSyncFilter, completeJsonFolderDataExchange.UsedCrops, PCFormatNode.FolderCropsUsed, (JsonUsedConcept item) => Guid.Parse(item.Id), xmlFileDirection, PCFormatUsedConceptProperty.Id).Value;
			completeJsonFolderDataExchange.UsedHarvests = SyncPCFormatService.GetJsonEntitiesFromPCFormat(deviceSyncFilter, completeJsonFolderDataExchange.UsedHarvests, PCFormatNode.FolderHarvestsUsed, (JsonUsedConcept item) => Guid.Parse(item.Id), xmlFileDirection, PCFormatUsedConceptProperty.Id).Value;
			completeJsonFolderDataExchange.UsedSupplies = SyncPCFormatService.GetJsonEntitiesFromPCFormat(deviceSyncFilter, completeJsonFolderDataExchange.UsedSupplies, PCFormatNode.FolderSuppliesUsed, (JsonUsedConcept item) => Guid.Parse(item.Id), xmlFileDirection, PCFormatUsedConceptProperty.Id).Value;
			completeJsonFolderDataExchange.UsedOperations = SyncPCFormatService.GetJsonEntitiesFromPCFormat(deviceSyncFilter, completeJsonFolderDataExchange.UsedOperations, PCFormatNode.FolderOperationsUsed, (JsonUsedConcept item) => Guid.Parse(item.Id), xmlFileDirection, PCFormatUsedConceptProperty.Id).Value;
		}

		/// <summary>
		/// Gives three lists fixed empty values, so the matching saves send no package and never
		/// see null.
		/// </summary>
		private static void InitUnmanagedConcept(JsonFolderDataExchange completeJsonFolderDataExchange)
		{
			completeJsonFolderDataExchange.RiskedSupplyMixtures = new List<JsonConceptNonGere>();
			completeJsonFolderDataExchange.RiskPhraseRules = new List<JsonConceptNonGere>();
			completeJsonFolderDataExchange.Fertilizers = new List<JsonFertilizer>();
		}

		/// <summary>
		/// Uploads every concept list in a fixed order. Each save, including those inside the
		/// grouped helpers, runs only while br is still successful, so the first failure stops all
		/// later uploads. Precondition: every list passed on must be non-null, because
		/// SaveOneConceptJsonContent reads Count before anything else.
		/// </summary>
		private static void SaveJsonFolderDataExchange(JsonFolderDataExchange jsonFolderDataExchange, Guid syncDeviceHistoryId, BusinessResult br)
		{
			if (br.IsSuccess)
			{
        // Workfiles and settings are the only uploads with withUselessData true. They are
        // serialized with null settings, so null properties are not dropped by this method.
        SaveOneConceptJsonContent(jsonFolderDataExchange.Workfiles, SmartphoneConcepts.Workfiles, syncDeviceHistoryId, withConceptCutting: false, br, withUselessData: true);
			}
			if (br.IsSuccess)
			{
        SaveOneConceptJsonContent(jsonFolderDataExchange.Settings, SmartphoneConcepts.Settings, syncDeviceHistoryId, withConceptCutting: false, br, withUselessData: true);
			}
			if (br.IsSuccess)
			{
        // From here on withUselessData keeps its default of false, so null properties are left out
        // of the serialized JSON.
        SaveOneConceptJsonContent(jsonFolderDataExchange.LastSyncServerVersions, SmartphoneConcepts.LastSyncServerVersions, syncDeviceHistoryId, withConceptCutting: false, br);
			}
			if (br.IsSuccess)
			{
        SaveOneConceptJsonContent(jsonFolderDataExchange.Plots, SmartphoneConcepts.Plots, syncDeviceHistoryId, withConceptCutting: false, br);
			}
			if (br.IsSuccess)
			{
        SaveOneConceptJsonContent(jsonFolderDataExchange.Crops, SmartphoneConcepts.Crops, syncDeviceHistoryId, withConceptCutting: false, br);
			}
			// The grouped helpers check br themselves before each upload, so they need no guard
			// here.
			SaveJsonEquipments(jsonFolderDataExchange, syncDeviceHistoryId, br);
			if (br.IsSuccess)
			{
        SaveOneConceptJsonContent(jsonFolderDataExchange.Farms, SmartphoneConcepts.Farms, syncDeviceHistoryId, withConceptCutting: false, br);
			}
			SaveJsonOperations(jsonFolderDataExchange, syncDeviceHistoryId, br);
			SaveJsonSupplies(jsonFolderDataExchange, syncDeviceHistoryId, br);
			SaveJsonLists(jsonFolderDataExchange, syncDeviceHistoryId, br);
			if (br.IsSuccess)
			{
        SaveOneConceptJsonContent(jsonFolderDataExchange.SurfaceTypes, SmartphoneConcepts.SurfaceTypes, syncDeviceHistoryId, withConceptCutting: false, br);
			}
			if (br.IsSuccess)
			{
        SaveOneConceptJsonContent(jsonFolderDataExchange.VegetativeStages, SmartphoneConcepts.VegetativeStages, syncDeviceHistoryId, withConceptCutting: false, br);
			}
			if (br.IsSuccess)
			{
        SaveOneConceptJsonContent(jsonFolderDataExchange.Labours, SmartphoneConcepts.Labours, syncDeviceHistoryId, withConceptCutting: false, br);
			}
			SaveJsonInterventions(jsonFolderDataExchange, syncDeviceHistoryId, br);
			if (br.IsSuccess)
			{
        SaveOneConceptJsonContent(jsonFolderDataExchange.BotanicalSpeciesCollection, SmartphoneConcepts.BotanicalSpeciesCollection, syncDeviceHistoryId, withConceptCutting: false, br);
			}
			if (br.IsSuccess)
			{
        SaveOneConceptJsonContent(jsonFolderDataExchange.Harvests, SmartphoneConcepts.Harvests, syncDeviceHistoryId, withConceptCutting: false, br);
			}
			if (br.IsSuccess)
			{
        SaveOneConceptJsonContent(jsonFolderDataExchange.SeedOrigins, SmartphoneConcepts.SeedOrigins, syncDeviceHistoryId, withConceptCutting: false, br);
			}
			SaveJsonUsedConcepts(jsonFolderDataExchange, syncDeviceHistoryId, br);
			if (br.IsSuccess)
			{
        SaveOneConceptJsonContent(jsonFolderDataExchange.SupplyStocks, SmartphoneConcepts.SupplyStocks, syncDeviceHistoryId, withConceptCutting: false, br);
			}
			if (br.IsSuccess)
			{
        SaveOneConceptJsonContent(jsonFolderDataExchange.FertiAdvices, SmartphoneConcepts.FertiAdvices, syncDeviceHistoryId, withConceptCutting: false, br);
			}
			if (br.IsSuccess)
			{
				// Harvest movements of plot interventions are saved here, apart from the other
				// intervention lists in SaveJsonInterventions.
				SaveOneConceptJsonContent(jsonFolderDataExchange.InterventionPlotHarvestMovements, SmartphoneConcepts.InterventionPlotHarvestMovements, syncDeviceHistoryId, withConceptCutting: false, br);
			}
			if (br.IsSuccess)
			{
        SaveOneConceptJsonContent(jsonFolderDataExchange.Thirds, SmartphoneConcepts.Thirds, syncDeviceHistoryId, withConceptCutting: false, br);
			}
			if (br.IsSuccess)
			{
				SaveOneConceptJsonContent(jsonFolderDataExchange.MovementInvoices, SmartphoneConcepts.MovementInvoices, syncDeviceHistoryId, withConceptCutting: false, br);
			}
			if (br.IsSuccess)
			{
        SaveOneConceptJsonContent(jsonFolderDataExchange.Varieties, SmartphoneConcepts.Varieties, syncDeviceHistoryId, withConceptCutting: false, br);
			}
			if (br.IsSuccess)
			{
				SaveOneConceptJsonContent(jsonFolderDataExchange.CropVegetativeStages, SmartphoneConcepts.CropVegetativeStages, syncDeviceHistoryId, withConceptCutting: false, br);
			}
			if (br.IsSuccess)
			{
				SaveOneConceptJsonContent(jsonFolderDataExchange.OperationPrices, SmartphoneConcepts.OperationPrices, syncDeviceHistoryId, withConceptCutting: false, br);
			}
			if (br.IsSuccess)
			{
        SaveOneConceptJsonContent(jsonFolderDataExchange.PlantedGrapes, SmartphoneConcepts.PlantedGrapes, syncDeviceHistoryId, withConceptCutting: false, br);
			}
			if (br.IsSuccess)
			{
        SaveOneConceptJsonContent(jsonFolderDataExchange.SoilKinds, SmartphoneConcepts.SoilKinds, syncDeviceHistoryId, withConceptCutting: false, br);
			}
			// Last group saved. After InitUnmanagedConcept, only its Seeds list can hold entries.
			SaveJsonNotManaged(jsonFolderDataExchange, syncDeviceHistoryId, br);
		}

		/// <summary>
		/// Uploads the reference lists, from units through technicians, one package each, stopping
		/// at the first failure.
		/// </summary>
		private static void SaveJsonLists(JsonFolderDataExchange jsonFolderDataExchange, Guid syncDeviceHistoryId, BusinessResult br)
		{
			if (br.IsSuccess)
			{
        SaveOneConceptJsonContent(jsonFolderDataExchange.Units, SmartphoneConcepts.Units, syncDeviceHistoryId, withConceptCutting: false, br);
			}
			if (br.IsSuccess)
			{
        SaveOneConceptJsonContent(jsonFolderDataExchange.Targets, SmartphoneConcepts.Targets, syncDeviceHistoryId, withConceptCutting: false, br);
			}
			if (br.IsSuccess)
			{
        SaveOneConceptJsonContent(jsonFolderDataExchange.TargetFamilies, SmartphoneConcepts.TargetFamilies, syncDeviceHistoryId, withConceptCutting: false, br);
			}
			if (br.IsSuccess)
			{
        SaveOneConceptJsonContent(jsonFolderDataExchange.BuryingModes, SmartphoneConcepts.BuryingModes, syncDeviceHistoryId, withConceptCutting: false, br);
			}
			if (br.IsSuccess)
			{
        SaveOneConceptJsonContent(jsonFolderDataExchange.BuryingDelays, SmartphoneConcepts.BuryingDelays, syncDeviceHistoryId, withConceptCutting: false, br);
			}
			if (br.IsSuccess)
			{
        SaveOneConceptJsonContent(jsonFolderDataExchange.Campaigns, SmartphoneConcepts.Campaigns, syncDeviceHistoryId, withConceptCutting: false, br);
			}
			if (br.IsSuccess)
			{
        SaveOneConceptJsonContent(jsonFolderDataExchange.FarmingPractices, SmartphoneConcepts.FarmingPractices, syncDeviceHistoryId, withConceptCutting: false, br);
			}
			if (br.IsSuccess)
			{
        SaveOneConceptJsonContent(jsonFolderDataExchange.MileosTechnicians, SmartphoneConcepts.MileosTechnicians, syncDeviceHistoryId, withConceptCutting: false, br);
			}
		}

		/// <summary>
		/// Equipments are uploaded before equipment families.
		/// </summary>
		private static void SaveJsonEquipments(JsonFolderDataExchange jsonFolderDataExchange, Guid syncDeviceHistoryId, BusinessResult br)
		{
			if (br.IsSuccess)
			{
        SaveOneConceptJsonContent(jsonFolderDataExchange.Equipments, SmartphoneConcepts.Equipments, syncDeviceHistoryId, withConceptCutting: false, br);
			}
			if (br.IsSuccess)
			{
        SaveOneConceptJsonContent(jsonFolderDataExchange.EquipmentFamilies, SmartphoneConcepts.EquipmentFamilies, syncDeviceHistoryId, withConceptCutting: false, br);
			}
		}

		/// <summary>
		/// Uploads supplies and their related lists, ending with the general toxicity and
		/// risk-phrase lists.
		/// </summary>
		private static void SaveJsonSupplies(JsonFolderDataExchange jsonFolderDataExchange, Guid syncDeviceHistoryId, BusinessResult br)
		{
			if (br.IsSuccess)
			{
        SaveOneConceptJsonContent(jsonFolderDataExchange.Supplies, SmartphoneConcepts.Supplies, syncDeviceHistoryId, withConceptCutting: false, br);
			}
			if (br.IsSuccess)
			{
        SaveOneConceptJsonContent(jsonFolderDataExchange.SupplyBatchNumbers, SmartphoneConcepts.SupplyBatchNumbers, syncDeviceHistoryId, withConceptCutting: false, br);
			}
			if (br.IsSuccess)
			{
        SaveOneConceptJsonContent(jsonFolderDataExchange.SupplyToxicities, SmartphoneConcepts.SupplyToxicities, syncDeviceHistoryId, withConceptCutting: false, br);
			}
			if (br.IsSuccess)
			{
        SaveOneConceptJsonContent(jsonFolderDataExchange.SupplyRiskPhrases, SmartphoneConcepts.SupplyRiskPhrases, syncDeviceHistoryId, withConceptCutting: false, br);
			}
			if (br.IsSuccess)
			{
        SaveOneConceptJsonContent(jsonFolderDataExchange.SupplyFamilies, SmartphoneConcepts.SupplyFamilies, syncDeviceHistoryId, withConceptCutting: false, br);
			}
			if (br.IsSuccess)
			{
        SaveOneConceptJsonContent(jsonFolderDataExchange.SupplyFamilyTypes, SmartphoneConcepts.SupplyFamilyTypes, syncDeviceHistoryId, withConceptCutting: false, br);
			}
			if (br.IsSuccess)
			{
        SaveOneConceptJsonContent(jsonFolderDataExchange.Toxicities, SmartphoneConcepts.Toxicities, syncDeviceHistoryId, withConceptCutting: false, br);
			}
			if (br.IsSuccess)
			{
        SaveOneConceptJsonContent(jsonFolderDataExchange.RiskPhrases, SmartphoneConcepts.RiskPhrases, syncDeviceHistoryId, withConceptCutting: false, br);
			}
		}

		/// <summary>
		/// Uploads operations, followed by their labour, equipment, supply-family and category
		/// lists.
		/// </summary>
		private static void SaveJsonOperations(JsonFolderDataExchange jsonFolderDataExchange, Guid syncDeviceHistoryId, BusinessResult br)
		{
			if (br.IsSuccess)
			{
        SaveOneConceptJsonContent(jsonFolderDataExchange.Operations, SmartphoneConcepts.Operations, syncDeviceHistoryId, withConceptCutting: false, br);
			}
			if (br.IsSuccess)
			{
        SaveOneConceptJsonContent(jsonFolderDataExchange.OperationLabours, SmartphoneConcepts.OperationLabours, syncDeviceHistoryId, withConceptCutting: false, br);
			}
			if (br.IsSuccess)
			{
        SaveOneConceptJsonContent(jsonFolderDataExchange.OperationEquipments, SmartphoneConcepts.OperationEquipments, syncDeviceHistoryId, withConceptCutting: false, br);
			}
			if (br.IsSuccess)
			{
        SaveOneConceptJsonContent(jsonFolderDataExchange.OperationSupplyFamilies, SmartphoneConcepts.OperationSupplyFamilies, syncDeviceHistoryId, withConceptCutting: false, br);
			}
			if (br.IsSuccess)
			{
        SaveOneConceptJsonContent(jsonFolderDataExchange.OperationCategories, SmartphoneConcepts.OperationCategories, syncDeviceHistoryId, withConceptCutting: false, br);
			}
		}

		/// <summary>
		/// Risk mixtures, risk-phrase rules and fertilizers arrive here as empty lists and send
		/// nothing. Seeds were read from the PC format and are uploaded if not empty.
		/// </summary>
		private static void SaveJsonNotManaged(JsonFolderDataExchange jsonFolderDataExchange, Guid syncDeviceHistoryId, BusinessResult br)
		{
			if (br.IsSuccess)
			{
				SaveOneConceptJsonContent(jsonFolderDataExchange.RiskedSupplyMixtures, SmartphoneConcepts.RiskSupplyMixtures, syncDeviceHistoryId, withConceptCutting: false, br);
			}
			if (br.IsSuccess)
			{
				SaveOneConceptJsonContent(jsonFolderDataExchange.RiskPhraseRules, SmartphoneConcepts.RiskPhraseRules, syncDeviceHistoryId, withConceptCutting: false, br);
			}
			if (br.IsSuccess)
			{
				SaveOneConceptJsonContent(jsonFolderDataExchange.Seeds, SmartphoneConcepts.Seeds, syncDeviceHistoryId, withConceptCutting: false, br);
			}
			if (br.IsSuccess)
			{
				SaveOneConceptJsonContent(jsonFolderDataExchange.Fertilizers, SmartphoneConcepts.Fertilizers, syncDeviceHistoryId, withConceptCutting: false, br);
			}
		}

		/// <summary>
		/// The order here (operations, supplies, crops, harvests) differs from the read order in
		/// CompleteUsedConcept.
		/// </summary>
		private static void SaveJsonUsedConcepts(JsonFolderDataExchange jsonFolderDataExchange, Guid syncDeviceHistoryId, BusinessResult br)
		{
			if (br.IsSuccess)
			{
				SaveOneConceptJsonContent(jsonFolderDataExchange.UsedOperations, SmartphoneConcepts.UsedOperations, syncDeviceHistoryId, withConceptCutting: false, br);
			}
			if (br.IsSuccess)
			{
				SaveOneConceptJsonContent(jsonFolderDataExchange.UsedSupplies, SmartphoneConcepts.UsedSupplies, syncDeviceHistoryId, withConceptCutting: false, br);
			}
			if (br.IsSuccess)
			{
				SaveOneConceptJsonContent(jsonFolderDataExchange.UsedCrops, SmartphoneConcepts.UsedCrops, syncDeviceHistoryId, withConceptCutting: false, br);
			}
			if (br.IsSuccess)
			{
				SaveOneConceptJsonContent(jsonFolderDataExchange.UsedHarvests, SmartphoneConcepts.UsedHarvests, syncDeviceHistoryId, withConceptCutting: false, br);
			}
		}

		/// <summary>
		/// Uploads the intervention lists filled by GetJsonInterventions, with the intervention
		/// headers first.
		/// </summary>
		private static void SaveJsonInterventions(JsonFolderDataExchange jsonFolderDataExchange, Guid syncDeviceHistoryId, BusinessResult br)
		{
			if (br.IsSuccess)
			{
        SaveOneConceptJsonContent(jsonFolderDataExchange.Interventions, SmartphoneConcepts.Interventions, syncDeviceHistoryId, withConceptCutting: false, br);
			}
			if (br.IsSuccess)
			{
        SaveOneConceptJsonContent(jsonFolderDataExchange.InterventionDocuments, SmartphoneConcepts.InterventionDocuments, syncDeviceHistoryId, withConceptCutting: false, br);
			}
			if (br.IsSuccess)
			{
        SaveOneConceptJsonContent(jsonFolderDataExchange.InterventionPlots, SmartphoneConcepts.InterventionPlots, syncDeviceHistoryId, withConceptCutting: false, br);
			}
			if (br.IsSuccess)
			{
        SaveOneConceptJsonContent(jsonFolderDataExchange.InterventionSupplies, SmartphoneConcepts.InterventionSupplies, syncDeviceHistoryId, withConceptCutting: false, br);
			}
			if (br.IsSuccess)
			{
        SaveOneConceptJsonContent(jsonFolderDataExchange.InterventionHarvests, SmartphoneConcepts.InterventionHarvests, syncDeviceHistoryId, withConceptCutting: false, br);
			}
			if (br.IsSuccess)
			{
        SaveOneConceptJsonContent(jsonFolderDataExchange.InterventionLabours, SmartphoneConcepts.InterventionLabours, syncDeviceHistoryId, withConceptCutting: false, br);
			}
			if (br.IsSuccess)
			{
        SaveOneConceptJsonContent(jsonFolderDataExchange.InterventionEquipments, SmartphoneConcepts.InterventionEquipments, syncDeviceHistoryId, withConceptCutting: false, br);
			}
			if (br.IsSuccess)
			{
				SaveOneConceptJsonContent(jsonFolderDataExchange.InterventionPlotSupplies, SmartphoneConcepts.InterventionPlotSupplies, syncDeviceHistoryId, withConceptCutting: false, br);
			}
			if (br.IsSuccess)
			{
				SaveOneConceptJsonContent(jsonFolderDataExchange.InterventionPlotHarvests, SmartphoneConcepts.InterventionPlotHarvests, syncDeviceHistoryId, withConceptCutting: false, br);
			}
			if (br.IsSuccess)
			{
				SaveOneConceptJsonContent(jsonFolderDataExchange.InterventionPlotLabours, SmartphoneConcepts.InterventionPlotLabours, syncDeviceHistoryId, withConceptCutting: false, br);
			}
			if (br.IsSuccess)
			{
				SaveOneConceptJsonContent(jsonFolderDataExchange.InterventionPlotEquipments, SmartphoneConcepts.InterventionPlotEquipments, syncDeviceHistoryId, withConceptCutting: false, br);
			}
		}

		/// <summary>
		/// Serializes a list, gzips it and uploads it with AddJsonOut under the concept name and a
		/// package number starting at 1. An empty list uploads nothing and leaves br untouched; a
		/// null list throws. When withUselessData is false, null properties are omitted. In cutting
		/// mode br is not checked between packages, so every package is attempted and each response
		/// merged.
		/// </summary>
		private static void SaveOneConceptJsonContent<T>(List<T> entities, string conceptName, Guid syncDeviceHistoryId, bool withConceptCutting, BusinessResult br, bool withUselessData = false)
		{
			if (entities.Count == 0)
			{
				return;
			}
			int packageNumber = 1;
			JsonSerializerSettings jsonSerializerSettings;
			if (!withUselessData)
			{
				jsonSerializerSettings = new JsonSerializerSettings();
				jsonSerializerSettings.NullValueHandling = NullValueHandling.Ignore;
			}
			else
			{
				jsonSerializerSettings = null;
			}
			JsonSerializerSettings settings = jsonSerializerSettings;
			if (withConceptCutting)
			{
				// Target uncompressed size per package, in bytes of serialized JSON.
				double maxPackageLength = 2000000.0;
				// The first ten entities, or all of them if fewer, serve as a sample for
				// estimating entity size.
				int additionalEntitiesNumber = Lanlavik.Math.Min(entities.Count, 10);
				int packageSize = 1;
				// The sample is serialized with null settings, not with the settings used for the
				// packages, so the estimate can differ from the real package size when nulls are
				// omitted.
				using (Stream int32Stream = JSONHelper.SerializeFlushAtPos0(entities.GetRange(0, additionalEntitiesNumber), null))
				{
					// Example: a 10-entity sample of 50,000 bytes gives 10 * 2,000,000 / 50,000 =
					// 400 entities per package. A sample larger than 20,000,000 bytes would
					// truncate to 0, which Max raises to 1.
					packageSize = Lanlavik.Math.Max((int)(additionalEntitiesNumber * maxPackageLength / int32Stream.Length), 1);
				}
				int startIndex = 0;
				// With 1,050 entities and packages of 400, this gives 2 full packages and a
				// remainder of 250.
				int packageCount = entities.Count / packageSize;
				int remainingCount = entities.Count % packageSize;
				// packageNumber and startIndex advance together. In the 1,050 example, package 1
				// covers entities 0 to 399 and package 2 covers 400 to 799.
				for (int i = 0; i < packageCount; packageNumber++, i++, startIndex += packageSize)
				{
					using MemoryStream json = new MemoryStream(GZipHelper.Compress(JSONHelper.SerializeFlushAtPos0(entities.GetRange(startIndex, packageSize), settings)));
					AddJsonOutParameters parameters = new AddJsonOutParameters
					{
						Json = json,
						ConceptName = conceptName,
						PackageNumber = packageNumber,
						SyncDeviceHistoryId = syncDeviceHistoryId
					};
					using StreamResponse streamResponse = new SyncDeviceHistoryStreamingService().AddJsonOut(parameters);

					// Each package's response is merged. A failure is recorded but does not stop
					// the remaining packages.
					br.Merge(streamResponse.Br);
				}
				// After the loop, startIndex and packageNumber point past the full packages. In
				// the example, package 3 carries the last 250 entities starting at index 800.
				if (remainingCount > 0)
				{
					using MemoryStream json2 = new MemoryStream(GZipHelper.Compress(JSONHelper.SerializeFlushAtPos0(entities.GetRange(startIndex, remainingCount), settings)));
					AddJsonOutParameters parameters2 = new AddJsonOutParameters
					{
						Json = json2,
						ConceptName = conceptName,
						PackageNumber = packageNumber,
						SyncDeviceHistoryId = syncDeviceHistoryId
					};
					using StreamResponse streamResponse2 = new SyncDeviceHistoryStreamingService().AddJsonOut(parameters2);

					br.Merge(streamResponse2.Br);
				}
			}
			else
			{
				using MemoryStream json3 = new MemoryStream(GZipHelper.Compress(JSONHelper.SerializeFlushAtPos0(entities, settings)));
				// Without cutting, the whole list goes in one compressed package numbered 1.
				AddJsonOutParameters parameters3 = new AddJsonOutParameters
				{
					Json = json3,
					ConceptName = conceptName,
					PackageNumber = packageNumber,
					SyncDeviceHistoryId = syncDeviceHistoryId
				};
				using StreamResponse streamResponse3 = new SyncDeviceHistoryStreamingService().AddJsonOut(parameters3);

				br.Merge(streamResponse3.Br);
			}
		}
	}
}
