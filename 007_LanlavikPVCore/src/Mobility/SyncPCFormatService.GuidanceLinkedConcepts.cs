/*
 * Turns XML nodes from a device sync exchange into PVMapObject instances, each carrying an id, WKB
 * geometry decoded from base64, and a business kind id. The kind id is looked up in a dictionary
 * of the kind GetSheetInfo builds for each node type. Plot objects get their kind from a Field
 * node in the same group, and GetFieldsNode fetches those Field nodes. Guidance-linked objects are
 * found by locating the main node for a guidance id, appending a child element name to its
 * positioned path for each linked node type, and parsing each query result into a shared result
 * list. Query and lookup errors are gathered with BusinessResult.Merge rather than thrown.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Xml;
using System.Xml.Linq;
using Lanlavik.Data;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.Map;
using Lanlavik.PV.Common.Mobility;
using Lanlavik.PV.Common.Mobility.Json;
using Lanlavik.PV.Common.Model;
using Lanlavik.PV.Core.Map;
using Lanlavik.PV.Core.Map.Config.Sheet;
using Newtonsoft.Json;
using Task = System.Threading.Tasks.Task;
using Path = System.IO.Path;


namespace Lanlavik.PV.Core.Mobility
{
	/// <summary>
	/// Implémentation du service SyncPCFormatService.
	/// </summary>
	public partial class SyncPCFormatService : ISyncPCFormatService
	{
		/// <summary>
		/// Reads the spatial node id and base64 WKB attributes from the current soil-analysis
		/// element. If either attribute is missing or blank, mapObject is returned untouched. A
		/// malformed id throws FormatException from the Guid constructor. The dictionary must
		/// contain SoilSample, or the indexer throws KeyNotFoundException.
		/// </summary>
		private void GetMapObjectForSoilAnalysisNode(BusinessResult<Dictionary<ObjectKind, Guid>> objectBusinessKindIds, XmlReader xmlReader, PVMapObject mapObject)
		{
			string spatialNodeId = xmlReader.GetAttribute(PCFormatSoilAnalysisProperty.SpatialNodeId.ToString());
			string wkb = xmlReader.GetAttribute(PCFormatSoilAnalysisProperty.GeometryWkb.ToString());
			if (string.IsNullOrWhiteSpace(spatialNodeId) || string.IsNullOrWhiteSpace(wkb))
			{
				return;
			}
			mapObject.Id = new Guid(spatialNodeId);
			mapObject.Wkb = Convert.FromBase64String(wkb);
			mapObject.ObjectBusinessKindId = objectBusinessKindIds.Value[ObjectKind.SoilSample];
		}

		/// <summary>
		/// Works the same way as the soil-analysis reader, but uses the planted grape id and WKB
		/// attributes and the PlantedGrape kind. The same dictionary-key and Guid-format rules
		/// apply.
		/// </summary>
		private static void GetMapObjectForPlantedGrapeNode(BusinessResult<Dictionary<ObjectKind, Guid>> objectBusinessKindIds, XmlReader xmlReader, PVMapObject mapObject)
		{
			string id = xmlReader.GetAttribute(PCFormatPlantedGrapeProperty.Id.ToString());
			string wkb = xmlReader.GetAttribute(PCFormatPlantedGrapeProperty.Wkb.ToString());
			if (string.IsNullOrWhiteSpace(id) || string.IsNullOrWhiteSpace(wkb))
			{
				return;
			}
			mapObject.Id = new Guid(id);
			mapObject.Wkb = Convert.FromBase64String(wkb);
			mapObject.ObjectBusinessKindId = objectBusinessKindIds.Value[ObjectKind.PlantedGrape];
		}

		/// <summary>
		/// Sets the plot's id and geometry, then takes the business kind from the Field node whose
		/// GroupId equals the plot's GroupId. If no field matches, or the matching field's type is
		/// not one of the five handled, ObjectBusinessKindId keeps its prior value.
		/// </summary>
		private void GetMapObjectForPlotNode(BusinessResult<Dictionary<ObjectKind, Guid>> objectBusinessKindIds, List<string> fieldNodes, XmlReader xmlReader, PVMapObject mapObject)
		{
			string plotId = xmlReader.GetAttribute(PCFormatPlotProperty.PlotId.ToString());
			string wkb = xmlReader.GetAttribute(PCFormatPlotProperty.GeometryWkb.ToString());
			if (string.IsNullOrWhiteSpace(plotId) || string.IsNullOrWhiteSpace(wkb))
			{
				return;
			}
			mapObject.Id = new Guid(plotId);
			mapObject.Wkb = Convert.FromBase64String(wkb);
			// Each serialized Field string gets its own reader, so every field is matched
			// independently. The loop never breaks, so when several fields share the group, the
			// last one with a handled type decides the kind.
			foreach (XmlReader fieldReader in fieldNodes.Select(fieldNode => new StringReader(fieldNode)).Select(reader => XmlReader.Create(reader, new XmlReaderSettings { IgnoreComments = true, IgnoreWhitespace = true })))
			{
				if (fieldReader.ReadToFollowing(PCFormatNode.Field.ToString()))
				{
					// The raw attribute strings are compared. If both the plot and the field lack
					// GroupId, null equals null and the field is treated as a match.
					if (xmlReader.GetAttribute(PCFormatPlotProperty.GroupId.ToString()) != fieldReader.GetAttribute(PCFormatFieldProperty.GroupId.ToString()))
					{
						continue;
					}
					// Convert.ToInt32 turns a missing Type attribute (null) into 0. A non-numeric
					// value throws FormatException.
					switch (Convert.ToInt32(fieldReader.GetAttribute(PCFormatFieldProperty.Type.ToString()), CultureInfo.InvariantCulture))
					{
						case (int)FieldType.Apport:
						{
							mapObject.ObjectBusinessKindId = objectBusinessKindIds.Value[ObjectKind.Plot];
							break;
						}

						case (int)FieldType.Plantation:
						{
							mapObject.ObjectBusinessKindId = objectBusinessKindIds.Value[ObjectKind.SugarcanePlanting];
							break;
						}

						case (int)FieldType.Cutting:
						{
							mapObject.ObjectBusinessKindId = objectBusinessKindIds.Value[ObjectKind.SugarcaneCutting];
							break;
						}

						case (int)FieldType.Culture:
						{
							mapObject.ObjectBusinessKindId = objectBusinessKindIds.Value[ObjectKind.Culture];
							break;
						}

						case (int)FieldType.PPF:
						{
							mapObject.ObjectBusinessKindId = objectBusinessKindIds.Value[ObjectKind.PPF];
							break;
						}
					}
				}
			}
		}

		/// <summary>
		/// Returns every Field element for this sync history and direction, each one serialized as
		/// an XML string, for GetMapObjectForPlotNode to re-read. If the query cannot be built, or
		/// the fetch returns nothing, the result is an empty list and no error is passed on.
		/// </summary>
		private List<string> GetFieldsNode(DeviceSyncFilter deviceSyncFilter, SyncMobilityDirection syncDirection, Progiciel.Data.Connect connect)
		{
			List<string> fieldNodes = new List<string>();
			string nodePath = this.SyncPCFormatRule.GetNodePath(PCFormatNode.Field, false);
			BusinessResult<string> selectQuery = null;
			BusinessResult<string> selectedNodes = null;
			selectQuery = XmlDalService.GetSelectQuery(PrepareQueryParameters(deviceSyncFilter.SyncDeviceHistoryId, syncDirection, PCFormatNode.Field, nodePath));
			if (selectQuery != null && selectQuery.IsSuccess)
			{
				selectedNodes = this.GetNodes(connect, selectQuery.Value);
			}
			if (selectedNodes != null && !string.IsNullOrEmpty(selectedNodes.Value))
			{
				// Elements are taken only under a root whose name is the Field master node, so a
				// result with any other root yields an empty list. XDocument.Parse throws on text
				// that is not well-formed XML.
				fieldNodes = XDocument.Parse(selectedNodes.Value).Elements((XName)this.SyncPCFormatRule.GetPCFormatNodeMaster(PCFormatNode.Field).ToString()).Elements((XName)EnumHelperPV.StringValueOf(PCFormatNode.Field)).Select(elem => elem.ToString()).ToList();
			}
			return fieldNodes;
		}
		/// <summary>
		/// Collects the map objects linked to one guidance. It finds the position of the
		/// mainpcFormatNode whose columnName equals guidanceId, then queries one child path for
		/// each entry in linkedPCFormatNodes. Every object found is appended to the returned list,
		/// and each sub-result is merged into it.
		/// </summary>
		private BusinessResult<List<PVMapObject>> GetMapObjectsForGuidanceLinkedConcept(PCFormatNode mainpcFormatNode, string columnName, List<PCFormatNode> linkedPCFormatNodes, DeviceSyncFilter deviceSyncFilter, SyncMobilityDirection syncDirection, Guid guidanceId
, string srsId, Guid sheetId, BusinessResult<Dictionary<ObjectKind, Guid>> objectBusinessKindIds, Progiciel.Data.Connect connect)
		{
			BusinessResult<string> selectedNodes = new BusinessResult<string>();
			BusinessResult<List<PVMapObject>> businessResult = new BusinessResult<List<PVMapObject>>();
			businessResult.Value = new List<PVMapObject>();
			// Filters the main node on a uniqueidentifier column equal to the guidance id,
			// formatted by SyncPCFormatRule so it matches how ids are stored.
			XmlCondition xmlCondition = new XmlCondition()
			{
				ColumnName = columnName,
				NodeType = SqlDbType.UniqueIdentifier.ToString(),
				RelationalOperator = RelationalOperator.Equal,
				Value = this.SyncPCFormatRule.GetFormatedGuid(guidanceId)
			};
			BusinessResult<long> guidanceSoilAnalysisNodePosition = this.GetNodePosition(deviceSyncFilter.SyncDeviceHistoryId, mainpcFormatNode, xmlCondition, syncDirection);
			businessResult.Merge(guidanceSoilAnalysisNodePosition);
			// Only the main node receives a position, so CreateNodePathWithPosition pins the path
			// to that single occurrence.
			Dictionary<PCFormatNode, long> nodePositions = new Dictionary<PCFormatNode, long> { { mainpcFormatNode, guidanceSoilAnalysisNodePosition.Value } };
			BusinessResult<string> nodePathWithPosition = this.CreateNodePathWithPosition(this.SyncPCFormatRule.GetNodePath(mainpcFormatNode, true), nodePositions);
			businessResult.Merge(nodePathWithPosition);
			foreach (PCFormatNode pcFormatNode in linkedPCFormatNodes)
			{
				BusinessResult<string> localNodePathWithPosition = new BusinessResult<string>();
				// Each linked node type starts from the same base positioned path, so suffixes
				// from earlier iterations never pile up.
				localNodePathWithPosition.Value = string.Copy(nodePathWithPosition.Value);
				// Appends the child element name as the enum name. For example, GuidanceArcLine
				// gives "<base>/ArcLine". A linked node type outside these cases gets no suffix
				// and queries the main node's own path.
				switch (pcFormatNode)
				{
					case PCFormatNode.GuidanceArcLine:
						{
							localNodePathWithPosition.Value += String.Format(CultureInfo.InvariantCulture, "/{0}", PCFormatNode.ArcLine);
							break;
						}
					case PCFormatNode.GuidanceArcPolygon:
						{
							localNodePathWithPosition.Value += String.Format(CultureInfo.InvariantCulture, "/{0}", PCFormatNode.ArcPolygon);
							break;
						}
					case PCFormatNode.GuidanceGuidanceLine:
						{
							localNodePathWithPosition.Value += String.Format(CultureInfo.InvariantCulture, "/{0}", PCFormatNode.GuidanceLine);
							break;
						}
					case PCFormatNode.GuidanceLineLine:
						{
							localNodePathWithPosition.Value += String.Format(CultureInfo.InvariantCulture, "/{0}", PCFormatNode.LineLine);
							break;
						}
					case PCFormatNode.GuidanceLinePolygon:
						{
							localNodePathWithPosition.Value += String.Format(CultureInfo.InvariantCulture, "/{0}", PCFormatNode.LinePolygon);
							break;
						}
					case PCFormatNode.GuidancePartitionLine:
						{
							localNodePathWithPosition.Value += String.Format(CultureInfo.InvariantCulture, "/{0}", PCFormatNode.PartitionLine);
							break;
						}
					case PCFormatNode.GuidancePartitionPolygon:
						{
							localNodePathWithPosition.Value += String.Format(CultureInfo.InvariantCulture, "/{0}", PCFormatNode.PartitionPolygon);
							break;
						}
					case PCFormatNode.GuidancePartitionRefPolygon:
						{
							localNodePathWithPosition.Value += String.Format(CultureInfo.InvariantCulture, "/{0}", PCFormatNode.PartitionRefPolygon);
							break;
						}
					case PCFormatNode.SoilAnalysisPoints:
						{
							localNodePathWithPosition.Value += String.Format(CultureInfo.InvariantCulture, "/{0}", PCFormatNode.SoilAnalysisPointsLink);
							break;
						}
					case PCFormatNode.GuidanceForagePoints:
						{
							localNodePathWithPosition.Value += String.Format(CultureInfo.InvariantCulture, "/{0}", PCFormatNode.GuidanceForagePointsLink);
							break;
						}
				}
				// The path is used as a composite format string, with the main node position as
				// argument 0. Any {0} left in the path receives that position, and stray braces
				// would throw FormatException.
				BusinessResult<string> selectQueryBr = XmlDalService.GetSelectQuery(PrepareQueryParameters(deviceSyncFilter.SyncDeviceHistoryId, syncDirection, pcFormatNode, String.Format(CultureInfo.InvariantCulture, localNodePathWithPosition.Value, guidanceSoilAnalysisNodePosition.Value)));
				businessResult.Merge(selectQueryBr);
				// Once any merged result has failed, including the position lookup, this and every
				// later fetch are skipped.
				if (businessResult.IsSuccess)
				{
					selectedNodes = this.GetNodes(connect, selectQueryBr.Value);
					businessResult.Merge(selectedNodes);
				}
				// Nodes are parsed only when the fetch returned text.
				if (selectedNodes.Value != null && !string.IsNullOrEmpty(selectedNodes.Value))
				{
					GetMapObjectsFromGuidanceLinkedNode(srsId, sheetId, objectBusinessKindIds, selectedNodes, businessResult, pcFormatNode);
				}
			}
			return businessResult;
		}
		/// <summary>
		/// Parses one query result and appends a PVMapObject for each linked element it holds.
		/// Elements are selected under the master root by the node's string value. Each element is
		/// then re-read with ReadToFollowing on the enum name, so elements whose name differs from
		/// that enum name are skipped. Every object gets the given srsId and sheetId.
		/// </summary>
		private void GetMapObjectsFromGuidanceLinkedNode(string srsId, Guid sheetId, BusinessResult<Dictionary<ObjectKind, Guid>> objectBusinessKindIds, BusinessResult<string> allLinkedNodesBR, BusinessResult<List<PVMapObject>> businessResult, PCFormatNode pcFormatNode)
		{
			XDocument allLinkedNodesDoc = XDocument.Parse(allLinkedNodesBR.Value);
			PCFormatNode SyncPcFormatNodeMaster = SyncPCFormatRule.GetPCFormatNodeMaster(pcFormatNode);
			List<string> linkedNodes = allLinkedNodesDoc.Elements(SyncPcFormatNodeMaster.ToString()).Elements(EnumHelperPV.StringValueOf(pcFormatNode)).Select(elem => elem.ToString()).ToList();
			foreach (string linkedNode in linkedNodes)
			{
				using (StringReader stringReader = new StringReader(linkedNode))
				{
					XmlReader reader = XmlReader.Create(stringReader, new XmlReaderSettings { IgnoreComments = true, IgnoreWhitespace = true });
					if (!reader.ReadToFollowing(pcFormatNode.ToString()))
					{
						continue;
					}
					PVMapObject mapObject = new PVMapObject();
					mapObject.SrsId = srsId;
					mapObject.SheetId = sheetId;
					string idObject = string.Empty;
					string wkbObject = string.Empty;
					// Node types are handled in pairs that share an attribute set and a business
					// kind. Types not listed here set no id or geometry.
					switch (pcFormatNode)
					{
						case PCFormatNode.GuidanceArcLine:
						case PCFormatNode.GuidancePartitionLine:
							{
								idObject = reader.GetAttribute(PCFormatRefLineProperty.Id.ToString());
								wkbObject = reader.GetAttribute(PCFormatRefLineProperty.Wkb.ToString());
								if (!string.IsNullOrWhiteSpace(idObject) && !string.IsNullOrWhiteSpace(wkbObject))
								{
									mapObject.Id = new Guid(idObject);
									mapObject.Wkb = Convert.FromBase64String(wkbObject);
									mapObject.ObjectBusinessKindId = objectBusinessKindIds.Value[ObjectKind.ReferenceLine];
								}
								break;
							}
						case PCFormatNode.GuidanceArcPolygon:
						case PCFormatNode.GuidancePartitionPolygon:
							{
								idObject = reader.GetAttribute(PCFormatGuidancePointProperty.Id.ToString());
								wkbObject = reader.GetAttribute(PCFormatGuidancePointProperty.Wkb.ToString());
								if (!string.IsNullOrWhiteSpace(idObject) && !string.IsNullOrWhiteSpace(wkbObject))
								{
									mapObject.Id = new Guid(idObject);
									mapObject.Wkb = Convert.FromBase64String(wkbObject);
									mapObject.ObjectBusinessKindId = objectBusinessKindIds.Value[ObjectKind.GuidancePoint];
								}
								break;
							}
						case PCFormatNode.GuidanceGuidanceLine:
						case PCFormatNode.GuidanceLineLine:
							{
								idObject = reader.GetAttribute(PCFormatGeometryProperty.Id.ToString());
								wkbObject = reader.GetAttribute(PCFormatGeometryProperty.Wkb.ToString());
								if (!string.IsNullOrWhiteSpace(idObject) && !string.IsNullOrWhiteSpace(wkbObject))
								{
									mapObject.Id = new Guid(idObject);
									mapObject.Wkb = Convert.FromBase64String(wkbObject);
									mapObject.ObjectBusinessKindId = objectBusinessKindIds.Value[ObjectKind.GuidanceLine];
								}
								break;
							}
						case PCFormatNode.GuidanceLinePolygon:
						case PCFormatNode.GuidancePartitionRefPolygon:
							{
								idObject = reader.GetAttribute(PCFormatGeometryProperty.Id.ToString());
								wkbObject = reader.GetAttribute(PCFormatGeometryProperty.Wkb.ToString());
								if (!string.IsNullOrWhiteSpace(idObject) && !string.IsNullOrWhiteSpace(wkbObject))
								{
									mapObject.Id = new Guid(idObject);
									mapObject.Wkb = Convert.FromBase64String(wkbObject);
									mapObject.ObjectBusinessKindId = objectBusinessKindIds.Value[ObjectKind.GuidanceRefPolygon];
								}
								break;
							}
						case PCFormatNode.SoilAnalysisPoints:
						case PCFormatNode.GuidanceForagePoints:
							{
								idObject = reader.GetAttribute(PCFormatGeometryProperty.Id.ToString());
								wkbObject = reader.GetAttribute(PCFormatGeometryProperty.Wkb.ToString());
								if (!string.IsNullOrWhiteSpace(idObject) && !string.IsNullOrWhiteSpace(wkbObject))
								{
									mapObject.Id = new Guid(idObject);
									mapObject.Wkb = Convert.FromBase64String(wkbObject);
									mapObject.ObjectBusinessKindId = objectBusinessKindIds.Value[ObjectKind.GuidancePoints];
								}
								break;
							}
					}
					// Only objects with a non-empty id and at least one WKB byte are added. This
					// drops unhandled node types and elements that lack either attribute.
					if (!GuidHelper.IsNullOrEmpty(mapObject.Id) && mapObject.Wkb != null && mapObject.Wkb.Length > 0)
					{
						businessResult.Value.Add(mapObject);
					}
				}
			}
		}
		/// <summary>
		/// Resolves, for one node type, the system sheet id and the dictionary of business kind ids
		/// that the map object readers index. Sheet lookup errors go into br. A node type not
		/// listed leaves sheetId as Guid.Empty, br empty, and the dictionary result with no value
		/// set.
		/// </summary>
		private void GetSheetInfo(PCFormatNode pcFormatNode, out Guid sheetId, out BusinessResult br, out BusinessResult<Dictionary<ObjectKind, Guid>> objectBusinessKindIds)
		{
			sheetId = Guid.Empty;
			br = new BusinessResult();
			objectBusinessKindIds = new BusinessResult<Dictionary<ObjectKind, Guid>>();
			switch (pcFormatNode)
			{
				case PCFormatNode.SoilAnalysis:
					{
						sheetId = SheetDalService.GetSystemSheetId(SheetBusinessKindKind.SoilAnalysis, null, br);
						// This branch does not request SoilSample, the kind
						// GetMapObjectForSoilAnalysisNode indexes. Only the SoilAnalysis_v2 branch
						// requests it.
						objectBusinessKindIds = MapObjectDalService.GetObjectBusinessKindIds(new List<ObjectKind> { ObjectKind.SoilAnalysis, ObjectKind.SoilAnalysisAttributes, ObjectKind.SoilAnalysisClasses }, SheetBusinessKindKind.SoilAnalysis);
						break;
					}
				case PCFormatNode.Plot:
					{
						sheetId = SheetDalService.GetSystemSheetId(SheetBusinessKindKind.Plot, null, br);
						// The Plot kind list requests every kind that GetMapObjectForPlotNode can
						// assign, PPF included.
						objectBusinessKindIds = MapObjectDalService.GetObjectBusinessKindIds(new List<ObjectKind> { ObjectKind.Plot, ObjectKind.Culture, ObjectKind.SugarcaneCutting, ObjectKind.SugarcanePlanting, ObjectKind.PPF }, SheetBusinessKindKind.Plot);
						break;
					}
				case PCFormatNode.SoilAnalysis_v2:
					{
						sheetId = SheetDalService.GetSystemSheetId(SheetBusinessKindKind.SoilSample, null, br);
						objectBusinessKindIds = MapObjectDalService.GetObjectBusinessKindIds(new List<ObjectKind> { ObjectKind.SoilSample }, SheetBusinessKindKind.SoilSample);
						break;
					}
				case PCFormatNode.Guidance:
					{
						sheetId = SheetDalService.GetSystemSheetId(SheetBusinessKindKind.Guidance, null, br);
						// Only ReferenceLine is requested here, so this dictionary cannot serve
						// the other guidance kinds.
						objectBusinessKindIds = MapObjectDalService.GetObjectBusinessKindIds(new List<ObjectKind> { ObjectKind.ReferenceLine }, SheetBusinessKindKind.Guidance);
						break;
					}
				case PCFormatNode.PlantedGrape:
					{
						sheetId = SheetDalService.GetSystemSheetId(SheetBusinessKindKind.PlantedGrape, null, br);
						objectBusinessKindIds = MapObjectDalService.GetObjectBusinessKindIds(new List<ObjectKind> { ObjectKind.PlantedGrape  }, SheetBusinessKindKind.PlantedGrape);
						break;
					}
				// Every guidance-linked node type shares the MapGuidance sheet. They also share
				// one dictionary that holds each kind GetMapObjectsFromGuidanceLinkedNode can
				// index, plus PartitionLine.
				case PCFormatNode.GuidanceArcLine:
				case PCFormatNode.GuidanceArcPolygon:
				case PCFormatNode.GuidanceGuidanceLine:
				case PCFormatNode.GuidanceGuidancePolygon:
				case PCFormatNode.GuidanceLineLine:
				case PCFormatNode.GuidanceLinePolygon:
				case PCFormatNode.GuidancePartition:
				case PCFormatNode.GuidancePartitionLine:
				case PCFormatNode.GuidancePartitionPolygon:
				case PCFormatNode.GuidancePartitionRefPolygon:
				case PCFormatNode.SoilAnalysisPoints:
				case PCFormatNode.GuidanceForagePoints:
					{
						sheetId = SheetDalService.GetSystemSheetId(SheetBusinessKindKind.MapGuidance, null, br);
						objectBusinessKindIds = MapObjectDalService.GetObjectBusinessKindIds(new List<ObjectKind> 
						{ 
							ObjectKind.ReferenceLine, ObjectKind.GuidancePoint, ObjectKind.PartitionLine, ObjectKind.GuidanceLine, ObjectKind.GuidancePoints, 
							ObjectKind.GuidanceRefPolygon 
						}, SheetBusinessKindKind.MapGuidance);
						break;
					}
				case PCFormatNode.GuidanceForage_v2:
					{
						sheetId = SheetDalService.GetSystemSheetId(SheetBusinessKindKind.GuidanceForage, null, br);
						objectBusinessKindIds = MapObjectDalService.GetObjectBusinessKindIds(new List<ObjectKind>
						{
							ObjectKind.GuidanceForage
						}, SheetBusinessKindKind.GuidanceForage);
						break;
					}
			}
		}
		/// <summary>
		/// Builds one complete inventory per entry of json.SupplyInventories, in that order. Each
		/// is copied through ReflectionHelper and receives the items whose SupplyInventoryId equals
		/// its Id. Items whose id matches no inventory are left out. If two inventories share an
		/// id, both receive the same items. Every inventory scans all items, so the work grows as
		/// inventories times items.
		/// </summary>
		internal static List<JsonCompleteSupplyInventory> GetCompleteJsonSupplyInventories(JsonFolderDataExchange json)
		{
			List<JsonCompleteSupplyInventory> jsonCompleteSupplyInventories = new List<JsonCompleteSupplyInventory>();
			foreach (var supplyInventory in json.SupplyInventories)
			{
				JsonCompleteSupplyInventory completeSupplyInventory = ReflectionHelper.GetEntity<JsonSupplyInventory, JsonCompleteSupplyInventory>(supplyInventory);
				// The filter is a deferred query, evaluated once by Any and again by AddRange.
				IEnumerable<JsonItemSupplyInventory> items = json.ItemSupplyInventories.Where(item => item.SupplyInventoryId == completeSupplyInventory.Id);
				if (items.Any())
				{
					completeSupplyInventory.JsonItemSupplyInventories.AddRange(items);
				}
				jsonCompleteSupplyInventories.Add(completeSupplyInventory);
			}
			return jsonCompleteSupplyInventories;
		}
	}
}
