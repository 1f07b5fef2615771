/*
 * Loads a filtered list of crops for lookup use from SQL Server and maps each row into a
 * LookupCrop. LoadCrops validates the filter and builds the query text with GetLoadCropsQuery.
 * When sorting by use is requested and function "217" is active, it appends _isCropUsed. It adds
 * only the parameters the chosen options need, reads crops from the first result set and usage
 * flags from the second, then calls LoadFertiCropSeasonAndNeedsKindCodes to fill fertilization
 * kind codes with a separate query. All of this runs in one transaction scope that is completed
 * only when businessResult holds no violations.
 */
using Lanlavik.Data;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.DalTools;
using Lanlavik.PV.Common.List.Crop;
using Lanlavik.PV.Common.List.Unit;
using Lanlavik.PV.Common.List.HarvestYear;
using Lanlavik.PV.Common.Parcels.Plot;
using Lanlavik.PV.Common.Right;
using Lanlavik.Progiciel.Data;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Linq;
using Lanlavik.PV.Common.List.Unit;
using Lanlavik.ServiceModel;
using Lanlavik.Rights;
using Microsoft.Data.SqlClient;

namespace Lanlavik.PV.Core.List
{
	public partial class LoadListService : ServiceBase, ILoadListService
	{
		#region LoadCrops
		/// <summary>
		/// Returns null when the function lookup, the unit conversion lookup or the SQL execution
		/// reports a problem, and an empty collection when the query runs but matches no rows.
		/// </summary>
		public LookupCropCollection LoadCrops(Lanlavik.PV.Common.List.Crop.LookupCropFilter lookupCropFilter, Connect connect, out Lanlavik.Data.BusinessResult businessResult)
		{
			LookupCropCollection lookupCrops = null;
			businessResult = new Lanlavik.Data.BusinessResult();

			ParameterHelper.CheckNullParameter(lookupCropFilter, "lookupCropFilter");
			ParameterHelper.CheckNullParameter(lookupCropFilter.LoadingLevel, "loadingLevel");
			ParameterHelper.CheckNullParameter(lookupCropFilter.DataKinds, "dataKinds");
			ParameterHelper.CheckNullParameter(lookupCropFilter.CropInfoLevels, "cropInfoLevels");
			// SelectedItems needs IdsToLoad because the @CropIds table parameter is built from it
			// further down.
			if (lookupCropFilter.LoadingLevel == LoadingLevel.SelectedItems)
			{
				ParameterHelper.CheckNullParameter(lookupCropFilter.IdsToLoad, "Ids");
			}
			// PartialList needs FilterValue because it becomes the @FilterValue
			// contains-parameter.
			if (lookupCropFilter.LoadingLevel == LoadingLevel.PartialList)
			{
				ParameterHelper.CheckNullParameter(lookupCropFilter.FilterValue, "FilterValue");
			}
			// Either plot filter needs FarmIds and HarvestYearId, which feed @FarmIds and
			// @HarvestId.
			if (lookupCropFilter.IsUsedInPlotOnly || lookupCropFilter.IsUsedInFertiPlotOnly)
			{
				ParameterHelper.CheckNullParameter(lookupCropFilter.FarmIds, "FarmIds");
				ParameterHelper.CheckNullParameter(lookupCropFilter.HarvestYearId, "HarvestYearId");
			}
			if (lookupCropFilter.IsUsedSorted)
			{
				// Sorting by use is switched off on the caller's own filter object when there is
				// no usable farm group. For example, FarmGroupIds = [Guid.Empty] sets IsUsedSorted
				// to false, so neither the rights lookup nor the usage query runs.
				if (lookupCropFilter.FarmGroupIds == null || lookupCropFilter.FarmGroupIds.Count == 0 || lookupCropFilter.FarmGroupIds[0] == Guid.Empty)
				{
					lookupCropFilter.IsUsedSorted = false;
				}
			}

			// The transaction scope option is derived from the incoming connect, so this call can
			// join an ambient transaction or start its own.
			using (var transactionScope = TransactionScopeHelper.GetNewTransactionScope(DalHelper.GetTransactionScopeOption(connect)))
			{
				Connect connectLocal = null;
				try
				{
					// connectLocal is either derived from connect or newly opened;
					// DisposeConnectLocal in finally receives both so it can decide what to
					// release.
					connectLocal = DalHelper.GetConnectLocal(connect);
					var query = GetLoadCropsQuery(lookupCropFilter);
					bool isComputeRightFonctionActive = false;
					if (lookupCropFilter.IsUsedSorted)
					{
						// On a violation here the method returns null before the scope is
						// completed, and the finally block still releases the connection.
						var functionManager = Lanlavik.PV.Common.Right.ComputeRightDalService.GetFunctions(connectLocal, businessResult, false);
						if (businessResult.HasViolations())
						{
							return lookupCrops;
						}
						// The usage query is appended only when function "217" does not have right
						// type none; otherwise IsUsed is never set.
						isComputeRightFonctionActive = !FunctionManagerServerHelper.IsRightTypeNone(functionManager, "217");
						if (isComputeRightFonctionActive)
						{
							// The appended text produces a second result set, which is read after
							// the crop rows through NextResult.
							query = query + _isCropUsed;
						}
					}
					query += "; ";
					// These conversion factors are used below to turn ResidueYield and
					// ObjectiveYield from the reference unit into each crop's own unit.
					Dictionary<Guid, decimal> unitConvertionList = CommonUnitRuleDalService.GetUnitConversions(UnitUsageKinds.Standard, connectLocal, businessResult);
					if (!businessResult.HasViolations())
					{
						try
						{
							using (var sqlCommand = connectLocal.CreateSqlCommand(query))
							{
								// The same two-flag test is used again when reading FertiCropCode,
								// so this parameter and those columns go together.
								if ((lookupCropFilter.CropInfoLevels & CropInfoLevels.FertiIdsOnly) == CropInfoLevels.FertiIdsOnly ||
									(lookupCropFilter.CropInfoLevels & CropInfoLevels.FertiCompleteInfo) == CropInfoLevels.FertiCompleteInfo)
								{
									sqlCommand.Parameters.Add(SqlQueryService.CreateStringParameter("@FertiBotanicalSpeciesCode", "EspeceFumure", false));
								}
								if (lookupCropFilter.LoadingLevel == LoadingLevel.SelectedItems)
								{
									sqlCommand.Parameters.Add(SqlQueryService.CreateGuidTableParameter("@CropIds", lookupCropFilter.IdsToLoad));
								}
								if (lookupCropFilter.DataKinds == DataKinds.ReferenceData)
								{
									sqlCommand.Parameters.Add(SqlQueryService.CreateIntParameter("@DomainId", PVContextService.GetLanlavikDomain(out businessResult)));
								}
								// @AttachmentKindId is added only for kinds other than Default and
								// Organic, so those two kinds add no attachment parameter.
								if (lookupCropFilter.AttachmentKind != AttachmentKind.Default && lookupCropFilter.AttachmentKind != AttachmentKind.Organic)
								{
									sqlCommand.Parameters.Add(SqlQueryService.CreateIntParameter("@AttachmentKindId", (int)lookupCropFilter.AttachmentKind));
								}
								// UserData and ReferenceAndUserData both add the domain id
								// parameter; ReferenceData adds @DomainId from the Lanlavik domain
								// instead.
								if (lookupCropFilter.DataKinds == DataKinds.UserData)
								{
									sqlCommand.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
								}
								//Toujours nécessaire pour le test de referentiel
								sqlCommand.Parameters.Add(SqlQueryService.CreateLanlavikDomainIdParameter("@LanlavikDomainId"));
								if (lookupCropFilter.DataKinds == DataKinds.ReferenceAndUserData)
								{
									sqlCommand.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
								}
								if (lookupCropFilter.LoadingLevel == LoadingLevel.PartialList)
								{
									sqlCommand.Parameters.Add(SqlQueryService.CreateContainsStringParameter("@FilterValue", lookupCropFilter.FilterValue));
								}
								if (lookupCropFilter.IsUsedInPlotOnly || lookupCropFilter.IsUsedInFertiPlotOnly)
								{
									// @FarmIds is added only when at least one farm id is given,
									// while @HarvestId is always added for the plot filters.
									if (lookupCropFilter.FarmIds.Count > 0)
									{
										sqlCommand.Parameters.Add(SqlQueryService.CreateGuidTableParameter("@FarmIds", lookupCropFilter.FarmIds));
									}
									sqlCommand.Parameters.Add(SqlQueryService.CreateGuidParameter("@HarvestId", lookupCropFilter.HarvestYearId));
								}
								if (isComputeRightFonctionActive)
								{
									// @FarmGroupIds is needed only by the appended usage query.
									sqlCommand.Parameters.Add(SqlQueryService.CreateGuidTableParameter("@FarmGroupIds", lookupCropFilter.FarmGroupIds));
								}

								using (var sqlDataReader = sqlCommand.ExecuteReader())
								{
									// The collection is created only once the reader is open,
									// which is why a successful query with no rows gives an empty
									// collection rather than null.
									lookupCrops = new LookupCropCollection();
									while (sqlDataReader.Read())
									{
										var lookupCrop = new LookupCrop();
										lookupCrop.Id = SqlQueryService.GetGuidFromDataReader(sqlDataReader, "CropId");
										lookupCrop.FertiCropId = SqlQueryService.GetGuidFromDataReader(sqlDataReader, "FertiCropId");
										lookupCrop.PACCropId = SqlQueryService.GetNullableGuidFromDataReader(sqlDataReader, "PACCropId");
										lookupCrop.CodePAC = SqlQueryService.GetStringFromDataReader(sqlDataReader, "CodePAC");
										lookupCrop.OFAGCropCode = SqlQueryService.GetStringFromDataReader(sqlDataReader, "OFAGCropCode");
										lookupCrop.OFAGCropId = SqlQueryService.GetNullableGuidFromDataReader(sqlDataReader, "OFAGCropId");
										lookupCrop.NormCropId = SqlQueryService.GetNullableGuidFromDataReader(sqlDataReader, "NormCropId");
										// With the FertiIdsOnly bit set, only the identifier and
										// code columns above are read and all descriptive fields
										// keep their defaults.
										if ((lookupCropFilter.CropInfoLevels & CropInfoLevels.FertiIdsOnly) != CropInfoLevels.FertiIdsOnly)
										{
											lookupCrop.Name = SqlQueryService.GetStringFromDataReader(sqlDataReader, "Name");
											lookupCrop.BotanicalSpeciesId = SqlQueryService.GetIntFromDataReader(sqlDataReader, "BotanicalSpeciesId");
											lookupCrop.BotanicalSpeciesName = SqlQueryService.GetStringFromDataReader(sqlDataReader, "BotanicalSpeciesName");
											lookupCrop.BotanicalSpeciesUnitId = SqlQueryService.GetGuidFromDataReader(sqlDataReader, "BotanicalSpeciesUnitId");
											lookupCrop.ImageId = SqlQueryService.GetGuidFromDataReader(sqlDataReader, "ImageId");
											lookupCrop.IsVisible = SqlQueryService.GetSmallIntFromDataReader(sqlDataReader, "IsVisible");
											lookupCrop.EstimatedHarvestDate = SqlQueryService.GetNullableDateFromDataReader(sqlDataReader, "EstimatedHarvestDate", DateTimeKind.Unspecified);
											lookupCrop.EstimatedSowingDate = SqlQueryService.GetNullableDateFromDataReader(sqlDataReader, "EstimatedSowingDate", DateTimeKind.Unspecified);
											lookupCrop.IsPerennial = SqlQueryService.GetSmallIntFromDataReader(sqlDataReader, "IsPerennial");
											lookupCrop.YieldUnitId = SqlQueryService.GetGuidFromDataReader(sqlDataReader, "UnitId");
											lookupCrop.AspectId = SqlQueryService.GetNullableGuidFromDataReader(sqlDataReader, "AspectId");
											// IsReferential is 1 when the row's DomainId equals
											// the Lanlavik domain and 0 otherwise.
											lookupCrop.IsReferential = (short)(SqlQueryService.GetIntFromDataReader(sqlDataReader, "DomainId") == PVContextService.GetLanlavikDomain(out businessResult) ? 1 : 0);
											lookupCrop.CropDestinationId = SqlQueryService.GetNullableIntFromDataReader(sqlDataReader, "CropDestinationId");
											lookupCrop.ResiduesId = SqlQueryService.GetNullableIntFromDataReader(sqlDataReader, "ResiduesId");
											lookupCrop.DestructionModeId = SqlQueryService.GetNullableIntFromDataReader(sqlDataReader, "DestructionModeId");
											lookupCrop.PACSpecificationId = SqlQueryService.GetNullableGuidFromDataReader(sqlDataReader, "PACSpecificationId");
											lookupCrop.RegrowthId = SqlQueryService.GetNullableIntFromDataReader(sqlDataReader, "RegrowthId");
											lookupCrop.MinistryCode = SqlQueryService.GetStringFromDataReader(sqlDataReader, "MinistryCode");
											lookupCrop.ReferentialCode = SqlQueryService.GetStringFromDataReader(sqlDataReader, "ReferentialCode");
											lookupCrop.BotanicalSpeciesCode = SqlQueryService.GetStringFromDataReader(sqlDataReader, "BotanicalSpeciesCode");
											lookupCrop.AttachmentKind = (AttachmentKind)SqlQueryService.GetIntFromDataReader(sqlDataReader, "AttachmentKindId");
											lookupCrop.ResidueYieldUnitId = SqlQueryService.GetGuidFromDataReader(sqlDataReader, "ResidueYieldUnitId");
											lookupCrop.SiexCode = SqlQueryService.GetStringFromDataReader(sqlDataReader, "SiexCode");
											// When ResidueYield is NULL the property is left
											// unset; otherwise it is converted from the reference
											// unit to ResidueYieldUnitId.
											decimal? residueYield = SqlQueryService.GetNullableDecimalFromDataReader(sqlDataReader, "ResidueYield");
											if (residueYield != null)
											{
												lookupCrop.ResidueYield = CommonUnitRuleDalService.ConvertFromReferenceUnit(lookupCrop.ResidueYieldUnitId, residueYield, unitConvertionList);
											}
											lookupCrop.IsExportMethodWithCropResidue = SqlQueryService.GetBoolFromDataReader(sqlDataReader, "IsExportMethodWithCropResidue");
											lookupCrop.IsExportedGrapeStalks = SqlQueryService.GetBoolFromDataReader(sqlDataReader, "IsExportedGrapeStalks");
											var objectiveYieldDataReader = SqlQueryService.GetDecimalFromDataReader(sqlDataReader, "ObjectiveYield");
											// With a yield unit, a negative stored value becomes
											// null and zero or more is converted; for example, -1
											// gives null and 12 is converted with the factor for
											// YieldUnitId. Without a unit, the raw value is kept
											// even if negative.
											if (lookupCrop.YieldUnitId != Guid.Empty)
											{
												if (objectiveYieldDataReader >= 0)
												{
													lookupCrop.ObjectiveYield = CommonUnitRuleDalService.ConvertFromReferenceUnit(lookupCrop.YieldUnitId, (decimal?)objectiveYieldDataReader, unitConvertionList);
												}
												else
												{
													lookupCrop.ObjectiveYield = null;
												}
											}
											else
											{
												lookupCrop.ObjectiveYield = SqlQueryService.GetDecimalFromDataReader(sqlDataReader, "ObjectiveYield");
											}
										}
										// FertiCropCode is read for either ferti flag, but
										// FertiBotanicalSpeciesId only for FertiCompleteInfo.
										if ((lookupCropFilter.CropInfoLevels & CropInfoLevels.FertiIdsOnly) == CropInfoLevels.FertiIdsOnly ||
											(lookupCropFilter.CropInfoLevels & CropInfoLevels.FertiCompleteInfo) == CropInfoLevels.FertiCompleteInfo)
										{
											lookupCrop.FertiCropCode = SqlQueryService.GetStringFromDataReader(sqlDataReader, "FertiCropCode");
											if ((lookupCropFilter.CropInfoLevels & CropInfoLevels.FertiCompleteInfo) == CropInfoLevels.FertiCompleteInfo)
											{
												lookupCrop.FertiBotanicalSpeciesId = SqlQueryService.GetNullableGuidFromDataReader(sqlDataReader, "FertiBotanicalSpeciesId");
											}
										}
										lookupCrops.Add(lookupCrop);
									}
									// Usage flags are computed only when the usage query was
									// appended and at least one crop came back.
									if (isComputeRightFonctionActive &&
										lookupCrops.IsNotNullOrEmpty())
									{
										var hashCropUsed = new HashSet<Guid>();
										// The second result set lists the crop ids in use; each
										// crop whose Id is in this set gets IsUsed = 1 and every
										// other crop keeps its default.
										if (sqlDataReader.NextResult())
										{
											while (sqlDataReader.Read())
											{
												hashCropUsed.Add(SqlQueryService.GetGuidFromDataReader(sqlDataReader, "CropId"));
											}
										}
										foreach (var lookupCrop in lookupCrops)
										{
											if (hashCropUsed.Contains(lookupCrop.Id))
											{
												lookupCrop.IsUsed = 1;
											}
										}
									}
								}
							}
						}
						catch (SqlException sqlEx)
						{
							// A SqlException is translated into violations on businessResult and
							// null is returned; the scope is not completed, and the finally block
							// still releases the connection.
							var sqlExceptionHandler = new Core.List.Crop.SqlDataExceptionHandlerCrop();
							sqlExceptionHandler.Analyze(sqlEx, businessResult);
							return null;
						}
					}
					if (!businessResult.HasViolations())
					{
						// This runs only after a successful load, so lookupCrops is not null here.
						LoadFertiCropSeasonAndNeedsKindCodes(lookupCrops, lookupCropFilter, connectLocal);
					}
					if (!businessResult.HasViolations())
					{
						// Completing the scope only without violations leaves any enlisted work
						// uncommitted whenever a step reported a problem.
						transactionScope.Complete();
					}
				}
				finally
				{
					DalHelper.DisposeConnectLocal(connectLocal, connect);
				}
			}
			return lookupCrops;
		}

		/// <summary>
		/// Jointure supplémentaire avec une table temporaire car jointure avec les tables de fumure
		/// ralentit les requêtes.
		/// </summary>
		private static void LoadFertiCropSeasonAndNeedsKindCodes(Lanlavik.PV.Common.List.Crop.LookupCropCollection lookupCrops, Lanlavik.PV.Common.List.Crop.LookupCropFilter lookupCropFilter, Connect connectLocal)
		{
			// Nothing is loaded unless FertiCompleteInfo is requested; otherwise both kind codes
			// stay unset.
			if ((lookupCropFilter.CropInfoLevels & CropInfoLevels.FertiCompleteInfo) == CropInfoLevels.FertiCompleteInfo)
			{
				// This sequence is lazy and is first enumerated when the table parameter is built
				// from it.
				var fertiCropIds = lookupCrops.Where(c => !c.FertiCropId.IsNullOrEmpty()).Select(c => c.FertiCropId);
				// Returns one row per ferti crop id sent, with both kind codes resolved by
				// PV.GetFertiReferenceValue for the Lanlavik domain and the current domain.
				var fertiQuery = @"
SELECT FC.Id, PV.GetFertiReferenceValue(@FertiCropSeasonKindCode, CAST(FC.Id AS nvarchar(36)), @LanlavikDomainId, @DomainId) 'FertiCropSeasonKindCode',
	PV.GetFertiReferenceValue(@FertiCropNeedsKindCode, CAST(FC.Id AS nvarchar(36)), @LanlavikDomainId, @DomainId) 'FertiCropNeedsKindCode'
FROM @FertiCropIds FC";
				var seasonKindCodeList = new Dictionary<Guid, string>();
				var needsKindCodeList = new Dictionary<Guid, string>();
				using (var sqlCommand = connectLocal.CreateSqlCommand(fertiQuery))
				{
					sqlCommand.Parameters.Add(SqlQueryService.CreateStringParameter("@FertiCropSeasonKindCode", "TypeSaisonnier", false));
					sqlCommand.Parameters.Add(SqlQueryService.CreateStringParameter("@FertiCropNeedsKindCode", "TypeDeBesoinN", false));
					sqlCommand.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
					sqlCommand.Parameters.Add(SqlQueryService.CreateLanlavikDomainIdParameter("@LanlavikDomainId"));
					// Distinct is needed because several crops can share a ferti crop, and a
					// repeated id would return a repeated row, which would make Dictionary.Add
					// throw.
					sqlCommand.Parameters.Add(SqlQueryService.CreateGuidTableParameter("@FertiCropIds", fertiCropIds.Distinct()));
					using (var sqlDataReader = sqlCommand.ExecuteReader())
					{
						while (sqlDataReader.Read())
						{
							var fertiCropId = SqlQueryService.GetGuidFromDataReader(sqlDataReader, "Id");
							seasonKindCodeList.Add(fertiCropId, SqlQueryService.GetStringFromDataReader(sqlDataReader, "FertiCropSeasonKindCode"));
							needsKindCodeList.Add(fertiCropId, SqlQueryService.GetStringFromDataReader(sqlDataReader, "FertiCropNeedsKindCode"));
						}
					}
				}
				foreach (var lookupCrop in lookupCrops)
				{
					if (lookupCrop.FertiCropId.IsNullOrEmpty() == false)
					{
						// The indexers throw KeyNotFoundException if the query returned no row for
						// an id, so every non-empty FertiCropId here must have been sent in
						// @FertiCropIds.
						lookupCrop.FertiCropNeedsKindCode = needsKindCodeList[lookupCrop.FertiCropId];
						lookupCrop.FertiCropSeasonKindCode = seasonKindCodeList[lookupCrop.FertiCropId];
					}
				}
			}
		}
		#endregion

	}
}
