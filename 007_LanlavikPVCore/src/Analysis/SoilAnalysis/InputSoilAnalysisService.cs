/*
 * Validates and stores soil analyses, loads them, and copies them onto map objects and secondary
 * objects. Add and update paths first run rule checks from SoilAnalysisRuleService into a
 * BusinessResult. They call SoilAnalysisDalService only while that result has no violations, so a
 * collection is either rejected before any write or handed over whole. Loads check the filter
 * fields needed by its loading level. Map-object helpers first resolve the system sheet for a
 * sheet kind. MergeData renumbers entities whose only problem is unicity and then updates them all
 * in one call.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Lanlavik;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.Analysis;
using Lanlavik.PV.Common.Analysis.SoilAnalysis;
using Lanlavik.PV.Common.BusinessFilter;
using Lanlavik.PV.Common.Map;
using Lanlavik.PV.Common.Map.Copy;
using Lanlavik.PV.Common.Map.Secondary;
using Lanlavik.PV.Common.Right;
using Lanlavik.PV.Common.Settings;
using Lanlavik.PV.Core.Map;
using Lanlavik.PV.Core.Map.Config.Sheet;
using Lanlavik.PV.Core.Map.Secondary;
using Lanlavik.ServiceModel;

namespace Lanlavik.PV.Core.Analysis.SoilAnalysis
{
	/// <summary>
	/// Each public method creates its own rule and data services, and most return their outcome
	/// through a fresh BusinessResult rather than by throwing.
	/// </summary>
	public class InputSoilAnalysisService : ServiceBase, IInputSoilAnalysisService, IServiceBase, ILoader<Common.Analysis.SoilAnalysis.SoilAnalysis, SoilAnalysisFilter>, IMerger<Common.Analysis.SoilAnalysis.SoilAnalysis, SoilAnalysisFilter>
	{
		public void AddSoilAnalysis(Common.Analysis.SoilAnalysis.SoilAnalysis soilAnalysis, out Data.BusinessResult businessResult)
		{
			ParameterHelper.CheckNullParameter(soilAnalysis, "soilAnalysis");
			businessResult = new Data.BusinessResult();
			SoilAnalysisRuleService soilAnalysisRuleService = new SoilAnalysisRuleService();
			// The unicity check writes into businessResult itself, so a violation found here is
			// what the caller receives when nothing is stored.
			soilAnalysisRuleService.CheckSoilAnalysisUnicity(soilAnalysis, businessResult);
			if (!businessResult.HasViolations())
			{
				SoilAnalysisDalService soilAnalysisDalService = new SoilAnalysisDalService();
				SoilAnalysisCollection soilAnalysisCollection = new SoilAnalysisCollection();
				soilAnalysisCollection.Add(soilAnalysis);
				// A single add goes through the collection call of the data layer with an empty
				// filter, no map objects and Guid.Empty as sheet id.
				soilAnalysisDalService.AddSoilAnalyses(new SoilAnalysisFilter(), soilAnalysisCollection, new List<PVMapObject>(), Guid.Empty, businessResult);
			}
		}

		public void AddSoilAnalyses(SoilAnalysisCollection soilAnalyses, List<PVMapObject> mapObjects, Guid sheetId, out Data.BusinessResult businessResult)
		{
			ParameterHelper.CheckNullParameter(soilAnalyses, "soilAnalyses");
			businessResult = new Data.BusinessResult();
			SoilAnalysisRuleService soilAnalysisRuleService = new SoilAnalysisRuleService();
			foreach (Common.Analysis.SoilAnalysis.SoilAnalysis soilAnalysis in soilAnalyses)
			{
				// Every check writes into the same result, so once one analysis fails the method
				// returns before the data layer is reached, and none of the analyses is stored.
				soilAnalysisRuleService.CheckSoilAnalysisUnicity(soilAnalysis, businessResult);
				if (businessResult.HasViolations())
				{
					return;
				}
			}
			SoilAnalysisDalService soilAnalysisDalService = new SoilAnalysisDalService();
			soilAnalysisDalService.AddSoilAnalyses(new SoilAnalysisFilter(), soilAnalyses, mapObjects, sheetId, businessResult);
		}

		public Data.BusinessResult<SoilAnalysisCollection> LoadSoilAnalyses(SoilAnalysisFilter soilAnalysisFilter)
		{
			ParameterHelper.CheckNullParameter(soilAnalysisFilter, "soilAnalysisFilter");
			ParameterHelper.CheckNullParameter(soilAnalysisFilter.LoadingLevel, "soilAnalysisFilter.LoadingLevel");
			ParameterHelper.CheckNullParameter(soilAnalysisFilter.SoilAnalysisInfoLevels, "soilAnalysisFilter.SoilAnalysisInfoLevels");
			// SingleIdLoading needs SoilAnalysisId and MultiIdLoading needs nothing more here.
			// Every other level needs DefaultFilterSettings.
			if (soilAnalysisFilter.LoadingLevel == LoadingLevel.SingleIdLoading)
			{
				ParameterHelper.CheckNullParameter(soilAnalysisFilter.SoilAnalysisId, "soilAnalysisFilter.SoilAnalysisId");
			}
			else if (soilAnalysisFilter.LoadingLevel != LoadingLevel.MultiIdLoading)
			{
				ParameterHelper.CheckNullParameter(soilAnalysisFilter.DefaultFilterSettings, "soilAnalysisFilter.DefaultFilterSettings");
			}
			SoilAnalysisDalService soilAnalysisDalService = new SoilAnalysisDalService();
			Data.BusinessResult<SoilAnalysisCollection> result = new Data.BusinessResult<SoilAnalysisCollection>();
			// Only MultiIdLoading passes the filter's Ids. Every other level passes a one-element
			// set holding SoilAnalysisId, even when it is not single-id loading.
			result.Value = soilAnalysisDalService.LoadSoilAnalyses(soilAnalysisFilter, soilAnalysisFilter.LoadingLevel, (soilAnalysisFilter.LoadingLevel != LoadingLevel.MultiIdLoading) ? new HashSet<Guid> { soilAnalysisFilter.SoilAnalysisId } : soilAnalysisFilter.Ids, soilAnalysisFilter.DefaultFilterSettings, soilAnalysisFilter.SoilAnalysisInfoLevels, result);
			return result;
		}

		public void UpdateSoilAnalysis(Common.Analysis.SoilAnalysis.SoilAnalysis soilAnalysis, SoilAnalysisInfoLevels soilAnalysisInfoLevels, out Data.BusinessResult businessResult)
		{
			ParameterHelper.CheckNullParameter(soilAnalysis, "soilAnalysis");
			businessResult = new Data.BusinessResult();
			// Rule checks run only when the Description flag is among the requested levels.
			// Updates of other levels alone go straight to the data layer.
			if ((soilAnalysisInfoLevels & SoilAnalysisInfoLevels.Description) == SoilAnalysisInfoLevels.Description)
			{
				SoilAnalysisRuleService soilAnalysisRuleService = new SoilAnalysisRuleService();
				// CheckSoilAnalysisUsed returns its own result. Unicity then gets a fresh result,
				// and both are merged so the caller sees both kinds of violation together.
				Data.BusinessResult businessResult2 = soilAnalysisRuleService.CheckSoilAnalysisUsed(soilAnalysis, null);
				businessResult.Merge(businessResult2);
				businessResult2 = new Data.BusinessResult();
				soilAnalysisRuleService.CheckSoilAnalysisUnicity(soilAnalysis, businessResult2);
				businessResult.Merge(businessResult2);
			}
			if (!businessResult.HasViolations())
			{
				SoilAnalysisDalService soilAnalysisDalService = new SoilAnalysisDalService();
				SoilAnalysisCollection soilAnalysisCollection = new SoilAnalysisCollection();
				soilAnalysisCollection.Add(soilAnalysis);
				// As in AddSoilAnalysis, the single update passes an empty filter, empty modified
				// and added map-object lists, and Guid.Empty.
				soilAnalysisDalService.UpdateSoilAnalyses(new SoilAnalysisFilter(), soilAnalysisCollection, soilAnalysisInfoLevels, new List<PVMapObject>(), new List<PVMapObject>(), Guid.Empty, businessResult);
			}
		}

		public void UpdateSoilAnalyses(SoilAnalysisCollection soilAnalyses, SoilAnalysisInfoLevels soilAnalysisInfoLevels, List<PVMapObject> modifiedMapObjects, List<PVMapObject> addedMapObjects, Guid sheetId, out Data.BusinessResult businessResult)
		{
			ParameterHelper.CheckNullParameter(soilAnalyses, "soilAnalyses");
			businessResult = new Data.BusinessResult();
			if ((soilAnalysisInfoLevels & SoilAnalysisInfoLevels.Description) == SoilAnalysisInfoLevels.Description)
			{
				SoilAnalysisRuleService soilAnalysisRuleService = new SoilAnalysisRuleService();
				foreach (Common.Analysis.SoilAnalysis.SoilAnalysis soilAnalysis in soilAnalyses)
				{
					Data.BusinessResult businessResult2 = soilAnalysisRuleService.CheckSoilAnalysisUsed(soilAnalysis, null);
					businessResult.Merge(businessResult2);
					businessResult2 = new Data.BusinessResult();
					soilAnalysisRuleService.CheckSoilAnalysisUnicity(soilAnalysis, businessResult2);
					businessResult.Merge(businessResult2);
					// Checking stops at the first analysis with violations. Since the update call
					// comes after the loop, no analysis in the collection is updated then.
					if (businessResult.HasViolations())
					{
						return;
					}
				}
			}
			SoilAnalysisDalService soilAnalysisDalService = new SoilAnalysisDalService();
			soilAnalysisDalService.UpdateSoilAnalyses(new SoilAnalysisFilter(), soilAnalyses, soilAnalysisInfoLevels, modifiedMapObjects, addedMapObjects, sheetId, businessResult);
		}

		public Data.BusinessResult DeleteSoilAnalyses(List<Guid> soilAnalysisIds)
		{
			ParameterHelper.CheckNullParameter(soilAnalysisIds, "soilAnalysisIds");
			SoilAnalysisDalService soilAnalysisDalService = new SoilAnalysisDalService();
			// Deletion runs no rule check here and returns the data layer's result as it is.
			return soilAnalysisDalService.DeleteSoilAnalyses(new SoilAnalysisFilter(), soilAnalysisIds);
		}

		public AnalysisDataCollection LoadAnalysisDatas(out Data.BusinessResult businessResult)
		{
			businessResult = new Data.BusinessResult();
			SoilAnalysisDalService soilAnalysisDalService = new SoilAnalysisDalService();
			return soilAnalysisDalService.LoadAnalysisDatas(businessResult);
		}

		public PVMapObject GetMapObjectSoilAnalysis(Guid idMapObject, SheetBusinessKindKind sheetKind, out Data.BusinessResult br)
		{
			br = new Data.BusinessResult();
			// Map objects of soil analyses live on a system sheet chosen by sheet kind, so that
			// sheet id is needed before loading.
			Guid systemSheetId = SheetDalService.GetSystemSheetId(sheetKind, null, br);
			if (!br.HasViolations())
			{
				List<PVMapObject> list = MapObjectDalService.LoadMapObjects(new List<Guid> { idMapObject }, systemSheetId, br);
				// Null comes back when the sheet lookup fails, the load fails, or no map object
				// has that id. br tells the failure cases apart from the not-found case.
				if (!br.HasViolations() && list.Count > 0)
				{
					return list[0];
				}
			}
			return null;
		}

		public Guid DuplicateMapObjectSoilAnalysis(Guid idMapObject, out Data.BusinessResult br)
		{
			br = new Data.BusinessResult();
			// The new id is made up front and paired with the source id in a (source, new) tuple,
			// the form Duplicate takes.
			Guid guid = Guid.NewGuid();
			Guid systemSheetId = SheetDalService.GetSystemSheetId(SheetBusinessKindKind.SoilAnalysis, null, br);
			if (!br.HasViolations())
			{
				List<Tuple<Guid, Guid>> list = new List<Tuple<Guid, Guid>>();
				list.Add(Tuple.Create(idMapObject, guid));
				new MapObjectDalService().Duplicate(list, systemSheetId, null, null, br);
				if (!br.HasViolations())
				{
					return guid;
				}
			}
			// Guid.Empty marks failure, with the reason in br.
			return Guid.Empty;
		}

		public CopyToResult CopySoilAnalysisToSecondaryObjects(HashSet<Guid> ids, CopyToSettings copyToSettings, out Data.BusinessResult businessResult)
		{
			businessResult = new Data.BusinessResult();
			CopyToResult copyToResult = new CopyToResult();
			copyToResult.NameGenerated = false;
			// The source farms, farm groups and harvest year limit which of the given ids are
			// found.
			DefaultFilterSettings filterSettings = new DefaultFilterSettings
			{
				FarmIds = copyToSettings.SourceFarmIds,
				HarvestYearId = copyToSettings.SourceHarvestYearId,
				FarmGroupIds = copyToSettings.SourceFarmGroupIds
			};
			SoilAnalysisDalService soilAnalysisDalService = new SoilAnalysisDalService();
			SoilAnalysisCollection soilAnalysisCollection = soilAnalysisDalService.LoadSoilAnalyses(new SoilAnalysisFilter(), LoadingLevel.MultiIdLoading, ids, filterSettings, SoilAnalysisInfoLevels.Description, businessResult);
			// An empty CopyToResult with NameGenerated false and no copied ids is returned both on
			// failure and when nothing matched.
			if (!businessResult.IsSuccess || soilAnalysisCollection == null || soilAnalysisCollection.Count == 0)
			{
				return copyToResult;
			}
			List<PVMapObject> list = MapObjectDalService.LoadMapObjects(soilAnalysisCollection.Select((Common.Analysis.SoilAnalysis.SoilAnalysis item) => item.MapObjectId).ToList(), copyToSettings.SourceSheetId, businessResult);
			if (!businessResult.IsSuccess)
			{
				return copyToResult;
			}
			// ToDictionary throws if two loaded map objects share an id.
			Dictionary<Guid, PVMapObject> dictionary = list.ToDictionary((PVMapObject item) => item.Id);
			// An empty DestinationFarmGroupId gives Farm level and a null FarmGroupId on each
			// secondary object. A set one gives FarmGroup level and copies that id.
			RightLinkLevel rightLinkLevel = (GuidHelper.IsNullOrEmpty(copyToSettings.DestinationFarmGroupId) ? RightLinkLevel.Farm : RightLinkLevel.FarmGroup);
			List<SecondaryObjectMapObject> list2 = new List<SecondaryObjectMapObject>();
			foreach (Common.Analysis.SoilAnalysis.SoilAnalysis item2 in soilAnalysisCollection)
			{
				SecondaryObjectMapObject secondaryObjectMapObject = new SecondaryObjectMapObject();
				secondaryObjectMapObject.SecondaryObject = new Common.Map.Secondary.SecondaryObject();
				secondaryObjectMapObject.SecondaryObject.Id = Guid.NewGuid();
				secondaryObjectMapObject.SecondaryObject.Name = item2.Description.Name;
				secondaryObjectMapObject.SecondaryObject.Comment = item2.Description.Comment;
				secondaryObjectMapObject.SecondaryObject.ObjectBusinessKindId = copyToSettings.DestinationObjectBusinessKindId;
				secondaryObjectMapObject.SecondaryObject.FarmGroupId = ((rightLinkLevel == RightLinkLevel.FarmGroup) ? new Guid?(copyToSettings.DestinationFarmGroupId) : ((Guid?)null));
				secondaryObjectMapObject.SecondaryObject.MapObjectId = Guid.NewGuid();
				// The indexer throws if an analysis's map object was not loaded from the source
				// sheet.
				secondaryObjectMapObject.MapObject = dictionary[item2.MapObjectId];
				// The loaded map object is changed in place: it gets the new id, the destination
				// kind and the destination sheet, so its other data is carried over to the copy.
				secondaryObjectMapObject.MapObject.Id = secondaryObjectMapObject.SecondaryObject.MapObjectId;
				secondaryObjectMapObject.MapObject.ObjectBusinessKindId = copyToSettings.DestinationObjectBusinessKindId;
				secondaryObjectMapObject.MapObject.SheetId = copyToSettings.DestinationSheetId;
				list2.Add(secondaryObjectMapObject);
			}
			// Setting Br makes the data service report into the same result that the caller gets.
			new SecondaryObjectDalService
			{
				Br = businessResult
			}.Add(list2, rightLinkLevel);
			if (!businessResult.IsSuccess)
			{
				return copyToResult;
			}
			// The copied ids follow the order of the loaded analyses, one map-object id and one
			// secondary-object id per analysis.
			copyToResult.CopiedMapObjectIds = list2.Select((SecondaryObjectMapObject item) => item.SecondaryObject.MapObjectId).ToList();
			copyToResult.CopiedIds = list2.Select((SecondaryObjectMapObject item) => item.SecondaryObject.Id).ToList();
			return copyToResult;
		}

		public Data.BusinessResult<List<Common.Analysis.SoilAnalysis.SoilAnalysis>> LoadData(SoilAnalysisFilter filter)
		{
			Data.BusinessResult<List<Common.Analysis.SoilAnalysis.SoilAnalysis>> businessResult = new Data.BusinessResult<List<Common.Analysis.SoilAnalysis.SoilAnalysis>>();
			// Validation and loading are delegated to LoadSoilAnalyses. Its value is taken over
			// only when the merged result shows success.
			Data.BusinessResult<SoilAnalysisCollection> br = LoadSoilAnalyses(filter);
			businessResult.Merge(br);
			if (businessResult.IsSuccess)
			{
				businessResult.Value = br.Value;
			}
			return businessResult;
		}

		public Data.BusinessResult MergeData(List<Common.Analysis.SoilAnalysis.SoilAnalysis> entities, SoilAnalysisFilter filter)
		{
			Data.BusinessResult result = new Data.BusinessResult();
			SoilAnalysisRuleService soilAnalysisRuleService = new SoilAnalysisRuleService();
			foreach (Common.Analysis.SoilAnalysis.SoilAnalysis entity in entities)
			{
				Data.BusinessResult businessResult = new Data.BusinessResult();
				soilAnalysisRuleService.CheckSoilAnalysisUnicity(entity, businessResult);
				// When unicity is the only kind of violation, the entity is renumbered instead of
				// rejected. A new number comes from SetSoilAnalysisUnicity on a one-item
				// collection and is copied into Description.Number.
				if (businessResult.AllViolations(Data.BusinessErrorKindsPV.EntityRef.Unicity) != null && businessResult.AllViolations(Data.BusinessErrorKindsPV.EntityRef.Unicity).Any())
				{
					if (businessResult.AllViolationsExcept(Data.BusinessErrorKindsPV.EntityRef.Unicity) == null || !businessResult.AllViolationsExcept(Data.BusinessErrorKindsPV.EntityRef.Unicity).Any())
					{
						SoilAnalysisCollection soilAnalyses = new SoilAnalysisCollection { entity };
						Data.BusinessResult<SoilAnalysisCollection> businessResult2 = SoilAnalysisRuleService.SetSoilAnalysisUnicity(soilAnalyses);
						result.Merge(businessResult2);
						// A failed renumbering, or one that returns no analysis, stops the
						// examination of further entities.
						if (!result.IsSuccess || businessResult2.Value == null || !businessResult2.Value.Any())
						{
							break;
						}
						entity.Description.Number = businessResult2.Value.First().Description.Number;
						continue;
					}
				}
				// Any other kind of violation, alone or together with unicity, is merged into the
				// result and ends the loop.
				if (businessResult.AllViolationsExcept(Data.BusinessErrorKindsPV.EntityRef.Unicity) != null && businessResult.AllViolationsExcept(Data.BusinessErrorKindsPV.EntityRef.Unicity).Any())
				{
					result.Merge(businessResult);
					break;
				}
			}
			// The update runs only while no failure has been merged. It then covers every entity,
			// including renumbered ones.
			if (result.IsSuccess)
			{
				SoilAnalysisDalService soilAnalysisDalService = new SoilAnalysisDalService();
				Data.BusinessResult br = new Data.BusinessResult();
				// Only Description is written, under the caller's filter, with no map objects and
				// Guid.Empty as sheet id. The data layer's result is merged into the returned one.
				soilAnalysisDalService.UpdateSoilAnalyses(filter, new SoilAnalysisCollection(entities), SoilAnalysisInfoLevels.Description, new List<PVMapObject>(), new List<PVMapObject>(), Guid.Empty, br);
				result.Merge(br);
			}
			return result;
		}
	}
}
