/*
 * Turns PC-format synchronisation data into entity lists and map objects, and writes the Folder
 * header node of a sync exchange. GetJsonEntitiesFromPCFormat asks GetEntitiesFromPCFormat for
 * four groups of entities and merges them through AddListEntites, where deleted keys become stub
 * entities marked Deleted. AddFolderNode gathers the header attributes and writes the Folder node,
 * then the rights and last-sync-version nodes. It clears SyncSqlQueryService.CurrentSyncContext
 * while it works and puts the saved context back before returning. GetMapObjectsFromNodes parses
 * each status XML string and hands it to a per-kind helper that fills a PVMapObject; the guidance
 * helpers also return linked map objects and record descriptions in the caller's out lists.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Xml;

using Lanlavik.Data;
using Lanlavik.IC.Core.Geometries;
using Lanlavik.Progiciel.Data;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.Farm;
using Lanlavik.PV.Common.List.Unit;
using Lanlavik.PV.Common.Map;
using Lanlavik.PV.Common.Map.Config.SRS;
using Lanlavik.PV.Common.Mobility;
using Lanlavik.PV.Common.Parcels;
using Lanlavik.PV.Common.Right;
using Lanlavik.PV.Common.Settings;
using Lanlavik.PV.Common.Sync;
using Lanlavik.PV.Common.Third;
using Lanlavik.PV.Common.Threshold;
using Lanlavik.PV.Core.Map;
using Lanlavik.PV.Core.Settings;
using Lanlavik.PV.Core.Third;
using Lanlavik.Rights;
using Lanlavik.ServiceModel.Configuration;

using Microsoft.Data.SqlClient;

namespace Lanlavik.PV.Core.Mobility
{
	/// <summary>
	/// Implémentation du service de gestion des formats de synchro
	/// </summary>
	public partial class SyncPCFormatService : ISyncPCFormatService
	{
		/// <summary>
		/// Reads one PC-format node kind as plain PV entities, with no threshold concept. The
		/// merged result carries any violations, but the list is built and returned whatever that
		/// result says.
		/// </summary>
		internal BusinessResult<List<TEntity>> GetJsonEntitiesFromPCFormat<TEntity, TKey>(DeviceSyncFilter deviceSyncFilter,
																						List<TEntity> list,
																						PCFormatNode xmlKind,
																						Func<TEntity, TKey> idSelector,
																						SyncMobilityDirection syncDirection,
																						object idAttributeName,
																						Lanlavik.Progiciel.Data.Connect connect = null)
where TEntity : class, new() where TKey : struct
		{
			BusinessResult<List<TEntity>> businessResult = new BusinessResult<List<TEntity>>();
			IEnumerable addedEntities, updatedEntities, deletedEntities, withoutStatusEntities;

			businessResult.Merge(this.GetEntitiesFromPCFormat<TEntity, TKey>(EntityKind.PVEntity,
																					 deviceSyncFilter,
																					 null,
																					 xmlKind,
																					 ThresholdConcept.None,
																					 idSelector,
																					 syncDirection,
																					 idAttributeName,
																					 null,
																					 out withoutStatusEntities,
																					 out addedEntities,
																					 out updatedEntities,
																					 out deletedEntities,
																					 connect));



			// A null list is replaced by a new one. A list passed in is extended in place, so the
			// caller's instance also receives the read entities.
			if (list == null)
			{
				list = new List<TEntity>();
			}

			list = AddListEntites<TEntity, TKey>(list, withoutStatusEntities, addedEntities, updatedEntities, deletedEntities);

			businessResult.Value = list;
			return businessResult;
		}

		/// <summary>
		/// Appends in a fixed order: existing items, then entities without status, then added, then
		/// updated, then stubs for deleted ones. Each non-null entity group must really be an
		/// IEnumerable&lt;TEntity&gt;, because the as cast yields null otherwise and AddRange then
		/// throws.
		/// </summary>
		private List<TEntity> AddListEntites<TEntity, TKey>(List<TEntity> list, IEnumerable withoutStatusEntities, IEnumerable addedEntities, IEnumerable updatedEntities, IEnumerable deletedEntities)
			where TEntity : class, new() where TKey : struct
		{
			if (list == null)
			{
				list = new List<TEntity>();
			}

			if (withoutStatusEntities != null)
			{
				list.AddRange(withoutStatusEntities as IEnumerable<TEntity>);
			}

			if (addedEntities != null)
			{
				list.AddRange(addedEntities as IEnumerable<TEntity>);
			}

			if (updatedEntities != null)
			{
				list.AddRange(updatedEntities as IEnumerable<TEntity>);
			}

			if (deletedEntities != null)
			{
				// The deleted group holds keys, not entities, so it is cast to IEnumerable<TKey>.
				List<TKey> deletedIds = (deletedEntities as IEnumerable<TKey>).ToList();
				List<TEntity> listToDelete = new List<TEntity>();

				foreach (TKey iD in deletedIds)
				{
					Object ID;
					// Each stub is a fresh TEntity whose only set member is Id, written by
					// reflection from the key as formatted by SyncPCFormatRule; all other members
					// keep their defaults.
					TEntity ent = new TEntity();
					ID = this.SyncPCFormatRule.GetFormatedString(iD);

					ReflectionHelper.SetValue(ent, "Id", ID);
					listToDelete.Add(ent);
				}

				// The whole stub list is marked Deleted in one call, before it is appended, so
				// every stub carries that status in the result.
				this.SyncPCFormatRule.SetSyncStatus<TEntity>(listToDelete, SyncStatus.Deleted);

				list.AddRange(listToDelete);
			}

			return list;
		}

		/// <summary>
		/// Returns the value's ToString when the key is present, and an empty string when the key
		/// is absent.
		/// </summary>
		private string GetPCFormatFolderProperty(Dictionary<PCFormatFolderProperty, object> pcFormatFolderProperties, PCFormatFolderProperty xmlFolderHeader)
		{
			string resultat = string.Empty;

			if (pcFormatFolderProperties.ContainsKey(xmlFolderHeader))
			{
				resultat = pcFormatFolderProperties[xmlFolderHeader].ToString();
			}

			return resultat;
		}

		/// <summary>
		/// Builds the Folder header for one sync history entry. Attributes given by the caller are
		/// used as they are; otherwise they are computed from application, unit, map and SRS
		/// settings.
		/// </summary>
		private BusinessResult AddFolderNode(DeviceSyncFilter deviceSyncFilter, SyncMobilityDirection syncDirection, Dictionary<PCFormatFolderProperty, object> attributes, Connect connect)
		{
			string folderProperties = string.Empty;
			string str;
			string spatialRefSyste = null;
			ApplicationInformation appInformation;
			BusinessResult businessResult = new BusinessResult();
			BusinessResult refBusinessResult, lstBusinessResult;
			FunctionManager functionManager;
			List<string> whereConditionColumnToField;
			LookupSrsCollection dtReferenceSrs;
			MapDomainSettings mapDomainSettings;
			SyncContext syncContext;
			SyncDeviceHistory entity = new SyncDeviceHistory();

			ParameterHelper.CheckNullParameter(deviceSyncFilter, "deviceSyncFilter");
			// The where conditions pick the row of the sync history table for this history id,
			// direction and Folder node, and are used only by the ToPC write.
			whereConditionColumnToField = SyncPCFormatRule.GetQueryConditions(deviceSyncFilter.SyncDeviceHistoryId, syncDirection, PCFormatNode.Folder);
			// The current sync context is saved here and put back at the end of the method, so the
			// caller's context survives this call.
			syncContext = SyncSqlQueryService.CurrentSyncContext;
			// Sinon, s'il y a des données à synchroniser, on a une violation car la synchro n'est pas terminée
			SyncSqlQueryService.CurrentSyncContext = null;
			BusinessResult<SyncDeviceHistoryCollection> dtBusRes;
			Guid? farmId = null;

			// A farm id is passed to the information service only when the default filter holds
			// exactly one farm; with none or several it stays null.
			if (DefaultFilterSettings.FarmIds.Count == 1)
			{
				farmId = DefaultFilterSettings.FarmIds.FirstOrDefault();
			}

			//Chargement des informations de version la base de données de l'application en cours
			BusinessResult<TitleInformations> businessTitleInformations = new InformationService().GetInformation(DefaultFilterSettings.HarvestYearId, farmId);
			appInformation = businessTitleInformations.Value.ApplicationInformation;
			businessResult.Merge(businessTitleInformations);

			//Chargement du SyncDeviceHistoryId
			dtBusRes = new SyncDeviceHistoryService().LoadSyncParameters(Guid.Empty, deviceSyncFilter.SyncDeviceHistoryId);
			SyncDeviceHistoryCollection dt = dtBusRes.Value;
			businessResult.Merge(dtBusRes);

			// Every later step runs only if the information and history loads both succeeded;
			// otherwise the merged failures are returned as they are.
			if (businessResult.IsSuccess)
			{
				if (dt.IsNotNullOrEmpty())
				{
					// First throws if the loaded collection has no item with this history id. When
					// the collection is null or empty, entity stays a new SyncDeviceHistory, so
					// OriginId and ContextId keep its defaults.
					entity = dt.First(item => item.Id == deviceSyncFilter.SyncDeviceHistoryId);
				}

				// The function manager is loaded before the attributes because AddRightNodes needs
				// it once the Folder node is written.
				functionManager = ComputeRightDalService.GetFunctions(connect, businessResult, false);

				// Each caller-given key and value pair is appended in dictionary order, and no
				// computed attribute is added in that case.
				if (attributes != null)
				{
					foreach (var pcFormatFolderProperty in attributes)
					{
						folderProperties = SyncPCFormatRule.AddAttribut(folderProperties, pcFormatFolderProperty.Key, pcFormatFolderProperty.Value);
					}
				}
				else
				{
					// The surface unit supplies the WorkDefaultAreaUnit attribute below.
					Unit unitsSurface = LoadUnitService.LoadPlotKindSurfaceUnit(PlotKindSurfaceUnitType.Surface, connect, out lstBusinessResult);
					businessResult.Merge(lstBusinessResult);

					if (businessResult.IsSuccess)
					{
						// The map settings are read at the farm group level; their
						// SpatialRefSystemId picks the SRS to load and gives the projection
						// attribute.
						mapDomainSettings = (MapDomainSettings)new MapDomainSettingsDalService().LoadSettings(PVContextLevel.FarmGroup, out refBusinessResult);
						businessResult.Merge(refBusinessResult);

						if (businessResult.IsSuccess)
						{
							LoadMapService loadMapService = new LoadMapService();
							LookupSrsFilter srsFilter = new LookupSrsFilter
							{
								LoadingLevel = LoadingLevel.Full,
								IdsToLoad = new HashSet<int> { mapDomainSettings.SpatialRefSystemId }
							};

							// Only that one SRS id is requested, at full loading level.
							dtReferenceSrs = loadMapService.LoadSrs(srsFilter, out refBusinessResult);
							businessResult.Merge(refBusinessResult);
							if (businessResult.IsSuccess)
							{
								// When no SRS comes back, spatialRefSyste stays null and that null
								// goes into WorkReferenceSrsName.
								if (dtReferenceSrs.IsNotNullOrEmpty())
								{
									spatialRefSyste = dtReferenceSrs[0].Name;
								}

								folderProperties = SyncPCFormatRule.AddAttribut(folderProperties, PCFormatFolderProperty.WorkVersion, ConfigurationDeployment.ApplicationInformations.Version);
								folderProperties = SyncPCFormatRule.AddAttribut(folderProperties, PCFormatFolderProperty.WorkHavestyear, InformationHelper.GetYear());
								folderProperties = SyncPCFormatRule.AddAttribut(folderProperties, PCFormatFolderProperty.WorkFarmGroup, SyncPCFormatRule.GetFormatedGuid(appInformation.FarmGroupId));
								folderProperties = SyncPCFormatRule.AddAttribut(folderProperties, PCFormatFolderProperty.WorkFarmGroupName, appInformation.FarmGroupName);
								folderProperties = SyncPCFormatRule.AddAttribut(folderProperties, PCFormatFolderProperty.WorkSolutionCountryCode, FunctionManagerServerHelper.GetSolutionCountryCode());
								folderProperties = SyncPCFormatRule.AddAttribut(folderProperties, PCFormatFolderProperty.WorkDefaultAreaUnit, unitsSurface.Id);
								folderProperties = SyncPCFormatRule.AddAttribut(folderProperties, PCFormatFolderProperty.DatabaseGuid, entity.OriginId);
								folderProperties = SyncPCFormatRule.AddAttribut(folderProperties, PCFormatFolderProperty.DeviceDatabaseGuid, entity.ContextId);
								// The SRS id is cast to PVProjection and written as that enum's
								// string value.
								folderProperties = SyncPCFormatRule.AddAttribut(folderProperties, PCFormatFolderProperty.SpatializationProjection, EnumHelperPV.StringValueOf((PVProjection)mapDomainSettings.SpatialRefSystemId));
								folderProperties = SyncPCFormatRule.AddAttribut(folderProperties, PCFormatFolderProperty.WorkReferenceSrsName, spatialRefSyste);
							}
						}
					}
				}

				if (businessResult.IsSuccess)
				{
					// ToPC writes Folder as the root node into the history table column chosen for
					// the direction. FromPC builds a self-closing Folder element with the
					// attribute text inside and adds it through AddNode. Any other direction
					// writes no Folder node.
					if (syncDirection == SyncMobilityDirection.ToPC)
					{
						businessResult = XmlDalService.AddRootNode(PCFormatNode.Folder.ToString(), folderProperties, _syncDeviceHistoryTable, SyncPCFormatRule.GetSyncDeviceHistoryColumn(syncDirection), whereConditionColumnToField, null, connect);
					}
					else if (syncDirection == SyncMobilityDirection.FromPC)
					{
						str = string.Format(CultureInfo.InvariantCulture, "<{0} {1}/>", PCFormatNode.Folder, folderProperties);
						businessResult = AddNode(deviceSyncFilter.SyncDeviceHistoryId, str, null, syncDirection, PCFormatNode.Folder, connect);
					}
				}

				// From here each step assigns businessResult rather than merging into it, so the
				// value returned reflects the latest step that ran. The rights and last-version
				// nodes are written only after the Folder node succeeded.
				if (businessResult.IsSuccess)
				{
					businessResult = AddRightNodes(deviceSyncFilter, functionManager, syncDirection, connect);
				}

				if (businessResult.IsSuccess)
				{
					businessResult = AddLastSyncServerVersionsNode(deviceSyncFilter, syncDirection, connect);

				}
			}

			// Runs on both the success and the failure path, since no step above returns early.
			SyncSqlQueryService.CurrentSyncContext = syncContext;
			return businessResult;
		}

		/// <summary>
		/// Reads map objects of one node kind from the status XML strings. Objects without an id or
		/// geometry are dropped. The out lists start empty and collect guidance and reference line
		/// descriptions found along the way.
		/// </summary>
		private BusinessResult<List<PVMapObject>> GetMapObjectsFromNodes(DeviceSyncFilter deviceSyncFilter, SyncMobilityDirection syncDirection, string srsId, PCFormatNode pcFormatNode, List<string> statusNodes, out List<GuidanceDescription> guidanceDescription, out List<ReferenceLineDescription> referenceLineDescriptions, Connect connect)
		{
			guidanceDescription = new List<GuidanceDescription>();
			referenceLineDescriptions = new List<ReferenceLineDescription>();
			BusinessResult<List<PVMapObject>> businessResult = new BusinessResult<List<PVMapObject>>();
			businessResult.Value = new List<PVMapObject>();
			Guid sheetId;
			BusinessResult businessResult1;
			BusinessResult<Dictionary<ObjectKind, Guid>> dictonnaryObject;
			BusinessResult<List<PVMapObject>> refBusinessResult;
			List<String> fieldsNode = new List<string>();

			// Gives the sheet id placed on every map object and the dictionary of object business
			// kind ids that the helpers index by ObjectKind.
			GetSheetInfo(pcFormatNode, out sheetId, out businessResult1, out dictonnaryObject);
			if (pcFormatNode == PCFormatNode.Plot)
			{
				// The fields node is loaded only for Plot nodes and only when there is at least
				// one status string to read.
				if (statusNodes.Any())
				{
					fieldsNode = GetFieldsNode(deviceSyncFilter, syncDirection, connect);
				}
			}

			businessResult.Merge(businessResult1);

			// Violations from the sheet lookup stop the method before any parsing, and it returns
			// an empty list.
			if (businessResult.HasViolations())
			{
				return businessResult;
			}


			foreach (string status in statusNodes)
			{
				using (StringReader stringReader = (new StringReader(status)))
				{
					// Each string is parsed on its own. ReadToFollowing moves to the first element
					// named after the node kind, and a string without such an element adds
					// nothing.
					XmlReader reader = XmlReader.Create(stringReader, new XmlReaderSettings { IgnoreComments = true, IgnoreWhitespace = true });
					if (reader.ReadToFollowing(pcFormatNode.ToString()))
					{
						PVMapObject mapObject = new PVMapObject { SrsId = srsId, SheetId = sheetId };

						// Node kinds without a case leave mapObject with no id and no geometry, so
						// the check below drops it.
						switch (pcFormatNode)
						{
							default: break;
							case PCFormatNode.Plot: GetMapObjectForPlotNode(dictonnaryObject, fieldsNode, reader, mapObject); break;
							case PCFormatNode.SoilAnalysis: GetMapObjectForSoilAnalysisNode(dictonnaryObject, reader, mapObject); break;
							case PCFormatNode.FreeGeometry: GetMapObjectForFreeGeometryNode(dictonnaryObject, reader, mapObject); break;
							case PCFormatNode.ReferenceLine: GetMapObjectForRefLineNode(dictonnaryObject, referenceLineDescriptions, reader, mapObject); break;
							case PCFormatNode.ReferencePoint: GetMapObjectForRefPointNode(dictonnaryObject, reader, mapObject); break;
							// Guidance helpers return linked objects, which are added as returned.
							// The guidance's own mapObject still has to pass the check below.
							case PCFormatNode.Guidance:
								refBusinessResult = GetMapObjectsForGuidanceNode(deviceSyncFilter, syncDirection, srsId, guidanceDescription, connect, sheetId, dictonnaryObject, reader, mapObject);
								businessResult.Merge(refBusinessResult);
								businessResult.Value.AddRange(refBusinessResult.Value);
								break;
							case PCFormatNode.FreeGuidance:
								refBusinessResult = GetMapObjectsForFreeGuidanceNode(deviceSyncFilter, syncDirection, srsId, guidanceDescription, connect, sheetId, dictonnaryObject, reader, mapObject);
								businessResult.Merge(refBusinessResult);
								businessResult.Value.AddRange(refBusinessResult.Value);
								break;
							case PCFormatNode.PlantedGrape: GetMapObjectForPlantedGrapeNode(dictonnaryObject, reader, mapObject); break;
						}

						// Keeps an object only if it has a non-empty id and a non-empty geometry
						// byte array.
						if (!(GuidHelper.IsNullOrEmpty(mapObject.Id)) &&
							mapObject.Wkb != null &&
							mapObject.Wkb.Length != 0)
						{
							businessResult.Value.Add(mapObject);
						}
					}
				}
			}

			return businessResult;
		}

		/// <summary>
		/// Fills a free guidance map object and returns the map objects of its linked FreeGuidance
		/// concepts. Its Id attribute must be a valid GUID, because it is parsed without a check
		/// for the linked lookup.
		/// </summary>
		private BusinessResult<List<PVMapObject>> GetMapObjectsForFreeGuidanceNode(DeviceSyncFilter deviceSyncFilter, SyncMobilityDirection syncDirection, string srsId, List<GuidanceDescription> guidanceDescriptions, Connect connect, Guid sheetId, BusinessResult<Dictionary<ObjectKind, Guid>> objectBusinessKindIds, XmlReader xmlReader, PVMapObject mapObject)
		{
			// Despite its name, ownerId holds the Id attribute, which later becomes the
			// description's PlotId.
			string ownerId = xmlReader.GetAttribute(PCFormatGuidanceMapProperty.Id.ToString());
			string guidanceId = xmlReader.GetAttribute(PCFormatGuidanceMapProperty.GuidanceId.ToString());
			string strId = xmlReader.GetAttribute(PCFormatFreeGuidanceMapProperty.ParcelId.ToString());
			if (!String.IsNullOrWhiteSpace(strId))
			{
				mapObject.Id = new Guid(strId);
			}

			// Si l'identifiant de l'objet Carto est nul, pas de données carto ni de géométrie. On saute la récupération de ces données
			if (GuidHelper.IsNullOrEmpty(mapObject.Id) || String.IsNullOrWhiteSpace(xmlReader.GetAttribute(PCFormatFreeGuidanceMapProperty.DefMapData.ToString())))
			{
				mapObject.Wkb = null;
			}
			else
			{
				mapObject.Wkb = Convert.FromBase64String(xmlReader.GetAttribute(PCFormatFreeGuidanceMapProperty.DefMapData.ToString()));
			}
			// Indexing throws KeyNotFoundException if the sheet lookup gave no FreeGuidance kind
			// id.
			mapObject.ObjectBusinessKindId = objectBusinessKindIds.Value[ObjectKind.FreeGuidance];

			BusinessResult<List<PVMapObject>> refBusinessResult = GetMapObjectsForGuidanceLinkedConcept(PCFormatNode.FreeGuidance, PCFormatFreeGuidanceMapProperty.Id.ToString(), new List<PCFormatNode>
			{
				PCFormatNode.FreeGuidanceOrchard,
				PCFormatNode.FreeGuidanceGroundGrid,
				PCFormatNode.FreeGuidanceDraining,
				PCFormatNode.FreeGuidanceVineyard,
				PCFormatNode.FreeGuidanceRange
			}, deviceSyncFilter, syncDirection, new Guid(xmlReader.GetAttribute(PCFormatFreeGuidanceMapProperty.Id.ToString())), srsId, sheetId, objectBusinessKindIds, connect);

			// A description is recorded only when GuidanceId is present and either this object has
			// an id or linked objects were found. Both this object and the linked ones then get
			// the guidance id as OwnerId.
			if (!String.IsNullOrWhiteSpace(guidanceId))
			{
				if (!(GuidHelper.IsNullOrEmpty(mapObject.Id)) || refBusinessResult.Value.Count > 0)
				{
					GuidanceDescription curGuidanceDescription = new GuidanceDescription { GuidanceId = new Guid(guidanceId) };
					mapObject.OwnerId = curGuidanceDescription.GuidanceId;
					refBusinessResult.Value.ForEach(mo => mo.OwnerId = curGuidanceDescription.GuidanceId);
					// A missing Id attribute gives Guid.Empty as PlotId, not null.
					if (!String.IsNullOrWhiteSpace(ownerId))
					{
						curGuidanceDescription.PlotId = new Guid(ownerId);
					}
					else
					{
						curGuidanceDescription.PlotId = Guid.Empty;
					}
					guidanceDescriptions.Add(curGuidanceDescription);
				}
			}
			return refBusinessResult;
		}

		/// <summary>
		/// Fills a guidance map object from its GuidanceParcelRef and DefMapData attributes and
		/// returns its linked map objects. Unlike the free guidance case, the geometry is decoded
		/// whenever DefMapData is present, even if no id was read.
		/// </summary>
		private BusinessResult<List<PVMapObject>> GetMapObjectsForGuidanceNode(DeviceSyncFilter deviceSyncFilter, SyncMobilityDirection syncDirection, string srsId, List<GuidanceDescription> guidanceDescriptions, Connect connect, Guid sheetId, BusinessResult<Dictionary<ObjectKind, Guid>> objectBusinessKindIds, XmlReader xmlReader, PVMapObject mapObject)
		{
			string guidanceId = xmlReader.GetAttribute(PCFormatGuidanceMapProperty.GuidanceId.ToString());
			string strId = xmlReader.GetAttribute(PCFormatGuidanceMapProperty.GuidanceParcelRef.ToString());
			string mapData = xmlReader.GetAttribute(PCFormatGuidanceMapProperty.DefMapData.ToString());
			string plotId = xmlReader.GetAttribute(PCFormatGuidanceMapProperty.Id.ToString());
			if (!String.IsNullOrWhiteSpace(strId))
			{
				mapObject.Id = new Guid(strId);
			}

			if (!String.IsNullOrWhiteSpace(mapData))
			{
				mapObject.Wkb = Convert.FromBase64String(mapData);
			}

			// The FreeGuidance kind id is used here as well.
			mapObject.ObjectBusinessKindId = objectBusinessKindIds.Value[ObjectKind.FreeGuidance];

			// Without a GuidanceId there is no linked lookup, and an empty successful result is
			// used so the caller can still add its Value.
			BusinessResult<List<PVMapObject>> refBusinessResult = String.IsNullOrWhiteSpace(guidanceId) ? new BusinessResult<List<PVMapObject>> { Value = new List<PVMapObject>() } : GetMapObjectsForGuidanceLinkedConcept(PCFormatNode.Guidance, PCFormatGuidanceMapProperty.GuidanceId.ToString(), new List<PCFormatNode>
			{
				PCFormatNode.GuidanceOrchard,
				PCFormatNode.GuidanceGroundGrid,
				PCFormatNode.GuidanceDraining,
				PCFormatNode.GuidanceVineyard,
				PCFormatNode.GuidanceRange
			}, deviceSyncFilter, syncDirection, new Guid(xmlReader.GetAttribute(PCFormatGuidanceMapProperty.GuidanceId.ToString())), srsId, sheetId, objectBusinessKindIds, connect);

			// Uses the same rule as the free guidance case, with PlotId taken from the Id
			// attribute or Guid.Empty.
			if (!String.IsNullOrWhiteSpace(guidanceId))
			{
				if (!(GuidHelper.IsNullOrEmpty(mapObject.Id)) || refBusinessResult.Value.Count > 0)
				{
					GuidanceDescription curGuidanceDescription = new GuidanceDescription { GuidanceId = new Guid(guidanceId) };
					mapObject.OwnerId = curGuidanceDescription.GuidanceId;
					refBusinessResult.Value.ForEach(mo => mo.OwnerId = curGuidanceDescription.GuidanceId);
					if (!String.IsNullOrWhiteSpace(plotId))
					{
						curGuidanceDescription.PlotId = new Guid(plotId);
					}
					else
					{
						curGuidanceDescription.PlotId = Guid.Empty;
					}

					guidanceDescriptions.Add(curGuidanceDescription);
				}
			}
			return refBusinessResult;
		}

		/// <summary>
		/// Needs both PlotId and RefPointMapData. If either is missing or blank, mapObject is left
		/// unfilled and the caller drops it.
		/// </summary>
		private void GetMapObjectForRefPointNode(BusinessResult<Dictionary<ObjectKind, Guid>> objectBusinessKindIds, XmlReader xmlReader, PVMapObject mapObject)
		{
			string id = xmlReader.GetAttribute(PCFormatRefPointProperty.PlotId.ToString());
			string wkb = xmlReader.GetAttribute(PCFormatRefPointProperty.RefPointMapData.ToString());
			if (String.IsNullOrWhiteSpace(id) || String.IsNullOrWhiteSpace(wkb))
			{
				return;
			}

			mapObject.Id = new Guid(id);
			mapObject.Wkb = Convert.FromBase64String(wkb);
			mapObject.ObjectBusinessKindId = objectBusinessKindIds.Value[ObjectKind.ReferencePoint];
		}

		/// <summary>
		/// Fills a reference line map object and records a description that links the reference
		/// line, its plot and the map object.
		/// </summary>
		private void GetMapObjectForRefLineNode(BusinessResult<Dictionary<ObjectKind, Guid>> objectBusinessKindIds, List<ReferenceLineDescription> referenceLineDescription, XmlReader xmlReader, PVMapObject mapObject)
		{
			string id = xmlReader.GetAttribute(PCFormatRefLineProperty.MapObjectId.ToString());
			string wkb = xmlReader.GetAttribute(PCFormatRefLineProperty.MapObjectWkb.ToString());
			string referenceLineId = xmlReader.GetAttribute(PCFormatRefLineProperty.ReferenceLineId.ToString());
			string PlotId = xmlReader.GetAttribute(PCFormatRefLineProperty.PlotId.ToString());
			// With no id or geometry, nothing is filled and no description is recorded.
			if (String.IsNullOrWhiteSpace(id) || String.IsNullOrWhiteSpace(wkb))
			{
				return;
			}

			mapObject.Id = new Guid(id);
			mapObject.Wkb = Convert.FromBase64String(wkb);
			mapObject.ObjectBusinessKindId = objectBusinessKindIds.Value[ObjectKind.ReferenceLine];

			// Once id and geometry are present, ReferenceLineId must be a valid GUID, since it is
			// parsed without a check.
			ReferenceLineDescription curReferenceLineDescription = new ReferenceLineDescription { ReferenceLineId = new Guid(referenceLineId) };
			// A missing plot gives a null PlotId here, unlike the Guid.Empty used for guidance
			// descriptions.
			if (String.IsNullOrWhiteSpace(PlotId))
			{
				curReferenceLineDescription.PlotId = null;
			}
			else
			{
				curReferenceLineDescription.PlotId = new Guid(PlotId);
			}

			// The description uses the id just parsed from MapObjectId, the same id the caller
			// keeps the object under.
			curReferenceLineDescription.MapObjectId = mapObject.Id;
			referenceLineDescription.Add(curReferenceLineDescription);
		}

		/// <summary>
		/// Fills a free geometry and picks its business kind from the geometry type read from the
		/// WKB.
		/// </summary>
		private void GetMapObjectForFreeGeometryNode(BusinessResult<Dictionary<ObjectKind, Guid>> objectBusinessKindIds, XmlReader xmlReader, PVMapObject mapObject)
		{
			string id = xmlReader.GetAttribute(PCFormatFreeGeometryProperty.MapObjectId.ToString());
			string wkb = xmlReader.GetAttribute(PCFormatFreeGeometryProperty.MapData.ToString());
			if (String.IsNullOrWhiteSpace(id) || String.IsNullOrWhiteSpace(wkb))
			{
				return;
			}

			mapObject.Id = new Guid(id);
			mapObject.Wkb = Convert.FromBase64String(wkb);

			// Stops before parsing when the decoded bytes are empty, leaving the object for the
			// caller's filter to drop.
			if (mapObject.Wkb == null || mapObject.Wkb.Length == 0)
			{
				return;
			}

			// The geometry is built with the SRS id that the caller put on mapObject.
			GeometryBase geometry = GeometryBase.FromWKB(mapObject.Wkb, mapObject.SrsId);

			// Point, Polygon and Polyline map to FreePoint, FreeZone and FreeLine. Any other
			// geometry type leaves ObjectBusinessKindId unset, yet the object still passes the
			// caller's check because its id and geometry are filled.
			switch (geometry.GeometryType)
			{
				case GeometryType.Point:
					mapObject.ObjectBusinessKindId = objectBusinessKindIds.Value[ObjectKind.FreePoint];
					break;
				case GeometryType.Polygon:
					mapObject.ObjectBusinessKindId = objectBusinessKindIds.Value[ObjectKind.FreeZone];
					break;
				case GeometryType.Polyline:
					mapObject.ObjectBusinessKindId = objectBusinessKindIds.Value[ObjectKind.FreeLine];
					break;
			}
		}
	}
}
