/*
 * Turns entities into PC-format markup strings and passes them on for device sync.
 * AddPCFormatFromEntities converts each entity through AddPCFormatFromEntity, marking only the
 * first one, and then hands all the resulting strings to AddNodes in one call. The three-type
 * overload runs twice when the child and parent types differ: first as the child type without sync
 * status, then as the parent type with it. WriteElement and WriteElements call each other
 * recursively, appending to one string passed by ref. AddPCFormatEntitySpecific appends extra
 * content by type: risk data for supplies, surfaces and rain corrections for plots, and polygon
 * groups for guidances.
 */
using Lanlavik.Data;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.Guidance;
using Lanlavik.PV.Common.Mobility;
using Lanlavik.PV.Common.Mobility.Json;
using Lanlavik.PV.Common.Parcels.Plot;
using Lanlavik.PV.Common.Supply;
using Lanlavik.Progiciel.Data;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Dynamic;
using System.Globalization;
using System.Linq;

namespace Lanlavik.PV.Core.Mobility
{
	using Guidance = Lanlavik.PV.Common.Guidance.Guidance;
	using Plot = Lanlavik.PV.Common.Parcels.Plot.Plot;
	using Supply = Lanlavik.PV.Common.Supply.Supply;

	public partial class SyncPCFormatService : ISyncPCFormatService
	{
		#region Add PC Format from Entities

		/// <summary>
		/// Chooses a branch by the static type argument TEntity, not by the runtime type of entity,
		/// and returns addingNode with content appended. If no branch matches, it returns
		/// addingNode unchanged. The Supply branch runs for every node except ProductSupply.
		/// </summary>
		private string AddPCFormatEntitySpecific<TEntity>(PCFormatFromEntityParameters param, TEntity entity, Connect connect, string addingNode, BusinessResult<string> businessResult) where TEntity : class
		{
			if (typeof(TEntity) == typeof(Supply) && param.PCFormatNode != PCFormatNode.ProductSupply)
			{
				Supply sy = entity as Supply;
				addingNode = AddSupplyToxicitiesAndRiskPhrases(addingNode, sy);
			}
			else if (typeof(TEntity) == typeof(Plot) && param.PCFormatNode == PCFormatNode.Plot)
			{
				Plot plot = entity as Plot;
				SurfaceKindCollection surfaceKinds = GetSurfaceKinds(connect, out var secondBusinessResult);

				businessResult.Merge(secondBusinessResult);

				// IsSuccess reflects the whole accumulated result, so an earlier failure also
				// skips the surfaces.
				if (businessResult.IsSuccess)
				{
					addingNode = AddPlotSurfaces(addingNode, plot.PlotSurfaces, surfaceKinds);
				}

				// Rain corrections are appended even when the surface-kind lookup failed.
				addingNode += SerializePlotMileosRainCorrectionToPcFormat(plot.PlotMileos?.RainCorrections);
			}
			else if (typeof(TEntity) == typeof(JsonPlot))
			{
				JsonPlot jsonPlot = entity as JsonPlot;
				SurfaceKindCollection surfaceKinds = GetSurfaceKinds(connect, out var businessResulGeSurface);

				businessResult.Merge(businessResulGeSurface);

				if (businessResult.IsSuccess)
				{
					addingNode = AddPlotSurfaces(addingNode, CreatePlotSurfacesFromJsonPlot(jsonPlot, surfaceKinds), surfaceKinds);
				}

				addingNode += SerializePlotMileosRainCorrectionToPcFormat(FromJson(jsonPlot.MileosRainCorrections));
			}
			else if (typeof(TEntity) == typeof(FreeGuidance))
			{
				FreeGuidance guidance = entity as FreeGuidance;
				// Appends three wrapper groups in a fixed order: tracked path, worked headland,
				// then not-worked headland. Each group may be empty.
				addingNode += GetPolyNodesFromIds(param.DeviceSyncFilter, guidance.TrackPolygonMapObjectIds, PCFormatNode.GuidanceMapPolyFreeGuidance, SyncMobilityDirection.ToMobile, connect).Value;
				addingNode += GetPolyNodesFromIds(param.DeviceSyncFilter, guidance.WorkedHeadLandPolygonMapObjectIds, PCFormatNode.GuidanceMapPolyFreeGuidanceWorkedHeadland, SyncMobilityDirection.ToMobile, connect).Value;
				addingNode += GetPolyNodesFromIds(param.DeviceSyncFilter, guidance.NotWorkedHeadLandPolygonMapObjectIds, PCFormatNode.GuidanceMapPolyFreeGuidanceNotWorkedHeadland, SyncMobilityDirection.ToMobile, connect).Value;
			}
			else if (typeof(TEntity) == typeof(Guidance))
			{
				Guidance guidance = entity as Guidance;
				addingNode += GetPolyNodesFromIds(param.DeviceSyncFilter, guidance.TrackPolygonMapObjectIds, PCFormatNode.GuidanceMapPolyGuidanceTracedPath, SyncMobilityDirection.ToMobile, connect).Value;
				addingNode += GetPolyNodesFromIds(param.DeviceSyncFilter, guidance.WorkedHeadLandPolygonMapObjectIds, PCFormatNode.GuidanceMapPolyGuidanceWorkedHeadland, SyncMobilityDirection.ToMobile, connect).Value;
				addingNode += GetPolyNodesFromIds(param.DeviceSyncFilter, guidance.NotWorkedHeadLandPolygonMapObjectIds, PCFormatNode.GuidanceMapPolyGuidanceNotWorkedHeadland, SyncMobilityDirection.ToMobile, connect).Value;
			}

			return addingNode;
		}

		/// <summary>
		/// Surface kinds drive the loop, so JSON surfaces whose kind is not in surfaceKinds are
		/// dropped, and kinds with no JSON surface are skipped. Kinds that are neither SPE nor ZNT
		/// fall through the switch. new Guid throws FormatException on a SurfaceKindId that does
		/// not parse.
		/// </summary>
		private static PlotSurfaces CreatePlotSurfacesFromJsonPlot(JsonPlot jsonPlot, SurfaceKindCollection surfaceKinds)
		{
			var plotSurfaces = new PlotSurfaces();

			plotSurfaces.Surface = jsonPlot.Surface;
			plotSurfaces.PlanSurface = jsonPlot.PlanSurface;

			var spesSurfaces = new List<PlotSPESpreadingSurface>();
			var zntSurfaces = new List<PlotZNTSpreadingSurface>();

			foreach (var sk in surfaceKinds)
			{
				JsonPlotSurface jsonSurface = jsonPlot.PlotSurfaces.FirstOrDefault(item => new Guid(item.SurfaceKindId) == sk.Id);

				if (jsonSurface is null)
				{
					continue;
				}

				var spreadingSurface = jsonSurface.Surface;

				switch (sk.SurfaceKinds)
				{
					case SurfaceKinds.SPE:
					{
						// Known SPE codes get orders 0, 1 and 2, and every other code keeps 99.
						// Because OrderBy is stable, kinds [X, HTHighNonGlass, Overall] get orders
						// 99, 2, 0 and sort to Overall, HTHighNonGlass, X.
						var spes = new PlotSPESpreadingSurface
						{
							SPEKindId = sk.Id,
							SPEKindName = sk.Name,
							SpreadingSurface = spreadingSurface,
							Order = 99
						};

						if (sk.Code == EnumHelper.GetDataValue(SPEKinds.OverallSPESurface))
						{
							spes.Order = 0;
						}
						else if (sk.Code == EnumHelper.GetDataValue(SPEKinds.HTHighGlassArea))
						{
							spes.Order = 1;
						}
						else if (sk.Code == EnumHelper.GetDataValue(SPEKinds.HTHighNonGlassArea))
						{
							spes.Order = 2;
						}

						spesSurfaces.Add(spes);
						break;
					}

					case SurfaceKinds.ZNT:
					{
						var znt = new PlotZNTSpreadingSurface()
						{
							ZNTKindId = sk.Id,
							Name = sk.Name,
							SpreadingSurface = spreadingSurface
						};

						zntSurfaces.Add(znt);
						break;
					}
				}
			}

			plotSurfaces.PlotSPESpreadingSurfaces = new SPESpreadingSurfaceCollection();
			plotSurfaces.PlotSPESpreadingSurfaces.AddRange(spesSurfaces.OrderBy(x => x.Order));

			plotSurfaces.PlotZNTSpreadingSurfaces = new PlotZNTSpreadingSurfaceCollection();
			// ZNT surfaces keep the iteration order of surfaceKinds.
			plotSurfaces.PlotZNTSpreadingSurfaces.AddRange(zntSurfaces);
			return plotSurfaces;
		}

		/// <summary>
		/// Writes the opening tag named after the node with the entity's properties, then one list
		/// element per child node value via WriteElements, then the closing tag followed by a
		/// space.
		/// </summary>
		private void WriteElement<TEntity, TParentEntity>(PCFormatNode node, ref string xml, PCFormatFromEntityParameters param, TEntity entity, TParentEntity parentEntity) where TEntity : class where TParentEntity : class
		{
			xml += string.Format(CultureInfo.InvariantCulture, "<{0} ", node);

			var businessResult = GetEntityPCFormatProperties(param.EntityKind, param.DeviceSyncFilter.SyncDeviceHistoryId, entity, parentEntity, node, param.SyncDirection);
			// Without properties the tag becomes "<Node >". With properties such as a="1" it
			// becomes "<Node a="1">".
			if (string.IsNullOrEmpty(businessResult.Value))
			{
				xml += ">";
			}
			else
			{
				xml += string.Format(CultureInfo.InvariantCulture, "{0}>", businessResult.Value);
			}

			var childs = SyncPCFormatRule.ChildEnumValuesOf(node);
			if (childs.Any())
			{
				foreach (var item in childs)
				{
					WriteElements(item, ref xml, param, entity, parentEntity);
				}
			}

			xml += string.Format(CultureInfo.InvariantCulture, "</{0}> ", node);
		}

		/// <summary>
		/// Writes a wrapper tag and finds the entity's list property for this node by reflection.
		/// It then writes each item as a WriteElement using the node's first child value. If no
		/// property name is mapped, or the value is not enumerable (including null), only
		/// "&lt;Node&gt; &lt;/Node&gt; " is written. GetProperty returns null for an unknown name,
		/// which makes GetValue throw.
		/// </summary>
		private void WriteElements<TEntity, TParentEntity>(PCFormatNode node, ref string xml, PCFormatFromEntityParameters param, TEntity entity, TParentEntity parentEntity) where TEntity : class where TParentEntity : class
		{
			xml += string.Format(CultureInfo.InvariantCulture, "<{0}> ", node);

			string sPropertyName = SyncPCFormatRule.GetEntityListName(param.EntityKind, node);
			if (!string.IsNullOrEmpty(sPropertyName))
			{
				// Get childs
				if (entity.GetType().GetProperty(sPropertyName).GetValue(entity, null) is IEnumerable childs)
				{
					// First throws if the list node has no child node values.
					var childNode = SyncPCFormatRule.ChildEnumValuesOf(node).First();

					foreach (var item in childs)
					{
						WriteElement(childNode, ref xml, param, item, parentEntity);
					}
				}
			}

			xml += string.Format(CultureInfo.InvariantCulture, "</{0}> ", node);
		}

		/// <summary>
		/// Wraps the geometries in a tag named by the node's master enum value, with one
		/// self-closing element per geometry named by the node itself. If ids is null, or
		/// GetGeometries fails, the wrapper is returned empty. In the failure case the errors are
		/// carried in the result.
		/// </summary>
		public BusinessResult<string> GetPolyNodesFromIds(DeviceSyncFilter deviceSyncFilter, List<Guid> ids, PCFormatNode pcFormatNode, SyncMobilityDirection syncDirection, Connect connect)
		{
			var businessResult = new BusinessResult<string>();
			businessResult.Value = string.Empty;

			string polyNodes = string.Format(CultureInfo.InvariantCulture, "<{0}>", EnumHelperPV.MasterEnumValueOf<PCFormatNode, PCFormatNode>(pcFormatNode).ToString());

			if (ids != null)
			{
				var geometriesResult = GetGeometries(deviceSyncFilter.SyncDeviceHistoryId, ids, syncDirection, connect);
				businessResult.Merge(geometriesResult);

				if (businessResult.IsSuccess)
				{
					foreach (var geometry in geometriesResult.Value)
					{
						// The "B" format writes the Guid in braces, for example
						// {00000000-0000-0000-0000-000000000000}.
						polyNodes += string.Format(CultureInfo.InvariantCulture, "<{0} {1}=\"{2}\" {3}=\"{4}\"/>", pcFormatNode, PCFormatGeometryProperty.Id, geometry.Key.ToString("B"), PCFormatGeometryProperty.Geometry, geometry.Value);
					}
				}
			}

			polyNodes += string.Format(CultureInfo.InvariantCulture, "</{0}>", EnumHelperPV.MasterEnumValueOf<PCFormatNode, PCFormatNode>(pcFormatNode).ToString());
			businessResult.Value = polyNodes;
			return businessResult;
		}

		public BusinessResult AddPCFormatFromEntities(PCFormatFromEntityParameters param, IEnumerable entities)
		{
			// Materializes the sequence as List<object> and passes no connection.
			return AddPCFormatFromEntities<object>(param, entities.Cast<object>().ToList(), null);
		}

		/// <summary>
		/// Each entity's string is added even when its own result failed. isFirst is true only for
		/// the first entity. An empty list skips AddNodes and returns a fresh result with nothing
		/// merged.
		/// </summary>
		public BusinessResult AddPCFormatFromEntities<TEntity>(PCFormatFromEntityParameters param, List<TEntity> entities, Connect connect = null) where TEntity : class
		{
			var businessResult = new BusinessResult();
			var nodes = new List<string>();

			if (entities.Any())
			{
				bool isFirst = true;

				foreach (var entity in entities)
				{
					var entityResult = AddPCFormatFromEntity<TEntity>(param, entity, isFirst, false, connect);
					businessResult.Merge(entityResult);
					nodes.Add(entityResult.Value);
					isFirst = false;
				}

				var nodesResult = AddNodes(param.DeviceSyncFilter.SyncDeviceHistoryId, nodes, param.PCFormatNode, param.SyncDirection, connect);
				businessResult.Merge(nodesResult);
			}

			return businessResult;
		}

		public BusinessResult AddPCFormatFromEntities<TEntity, TParentEntity, TKey>(PCFormatFromEntityParameters<TEntity, TParentEntity, TKey> param, List<TEntity> entities, Connect connect = null) where TEntity : class, new() where TParentEntity : class, new()
		{
			var businessResult = new BusinessResult();
			// Works on a deep copy, so changing PCFormatNode and IsSyncStatusNeeded does not alter
			// the caller's param, which still supplies ParentPCFormatNode below.
			var paramCopy = CloneableManager.DeepCopy(param);

			if (entities.Any())
			{
				// Two passes over the same list: first as the child type under its own node
				// without sync status, then, only if that succeeded, cast to the parent type under
				// ParentPCFormatNode with sync status. Cast throws InvalidCastException for items
				// that are not TParentEntity.
				if (typeof(TEntity) != typeof(TParentEntity))
				{
					paramCopy.IsSyncStatusNeeded = false;
					businessResult.Merge(AddPCFormatFromEntities<TEntity>(paramCopy, entities, connect));

					if (businessResult.IsSuccess)
					{
						paramCopy.PCFormatNode = param.ParentPCFormatNode;
						paramCopy.IsSyncStatusNeeded = true;
						businessResult.Merge(AddPCFormatFromEntities<TParentEntity>(paramCopy, entities.Cast<TParentEntity>().ToList(), connect));
					}
				}
				else
				{
					// When child and parent types match, a single pass with sync status is enough.
					paramCopy.IsSyncStatusNeeded = true;
					businessResult.Merge(AddPCFormatFromEntities<TEntity>(paramCopy, entities, connect));
				}
			}

			return businessResult;
		}
		#endregion
	}
}
