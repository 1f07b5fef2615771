/*
 * Builds and runs the SQL lookups of crops for the partial LoadListService. GetLoadCropsQuery
 * assembles a crop lookup query whose selected columns, joins and WHERE conditions depend on the
 * flags and loading level of a LookupCropFilter, and it leaves the binding of its parameters to
 * the caller. LoadAllCrops opens one data session. When national data is requested, it first runs
 * LoadAllReferentialCrops to collect domain crops and the national crop ids they point to. It then
 * runs a second query whose rows are added unless one of those ids already covers them.
 * LoadEDISowingPeriods reads the sowing period list over its own connection and turns SQL errors
 * into a BusinessResult.
 */
#region Namespaces

using System;
using System.Collections.Generic;
using System.Data;
using Lanlavik.Data;
using Lanlavik.Data.SqlClient;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.DalTools;
using Lanlavik.PV.Common.List;
using Lanlavik.PV.Common.List.Crop;
using Lanlavik.PV.Common.Parcels.Plot;
using Lanlavik.PV.Common.Right;
using Lanlavik.PV.Common.Supply.ActiveSubstance;
using Lanlavik.PV.Core.List.Crop;
using Lanlavik.Progiciel.Data;
using Lanlavik.Rights;
using Microsoft.Data.SqlClient;

#endregion

namespace Lanlavik.PV.Core.List
{
	public partial class LoadListService
	{

		#region Load LookUp

		private static string GetLoadCropsQuery(LookupCropFilter lookupCropFilter)
		{
			// These seven columns are always selected. The PAC, PER association and OFAG columns
			// come from LEFT OUTER JOINs, so they are NULL for a crop without a match.
			string query = @"SELECT  PV.Crop.FertiCropId
									  , PV.Crop.PACCropId
									  , PV.Crop.CropId
									  , PV.PACCrop.Code as CodePAC
                                      , PV.OFAGCrop.Code as OFAGCropCode
                                      , PV.OFAGCrop.Id as OFAGCropId
                                      , PV.PERCropAssociation.NormCropId as NormCropId ";

			// The descriptive columns are added only when the AdditionalInfoCropLevel flag is
			// clear. With that flag set, only the base columns and the ferti crop code below are
			// selected.
			if ((lookupCropFilter.CropInfoLevels & CropInfoLevels.AdditionalInfoCropLevel) != CropInfoLevels.AdditionalInfoCropLevel)
			{
				query += @" ,
									PV.Crop.IsVisible, 
									PV.Crop.ImageId,
									PV.Harvest.Name,
									PV.Harvest.BotanicalSpeciesId,
									PV_System.BotanicalSpecies.Name 'BotanicalSpeciesName',
									PV_System.BotanicalSpecies.UnitId 'BotanicalSpeciesUnitId',
									PV.Crop.IsPerennial,
									PV.Crop.ObjectiveYield,
									PV.Crop.EstimatedSowingDate,
									PV.Crop.EstimatedHarvestDate,
									PV.Crop.UnitId,
									PV.Crop.AspectId,
									PV.Crop.DomainId,
									PV.Crop.CropDestinationId,
									PV.Crop.ResiduesId,
									PV.Crop.RegrowthId,
                                    PV.Crop.MinistryCode,
									PV.Crop.DestructionModeId,
									PV.Crop.PACSpecificationId,
									CropNational.Code 'ReferentialCode',
									PV_System.BotanicalSpecies.Code 'BotanicalSpeciesCode',
                                    PV_System.BotanicalSpecies.AttachmentKindId,
                                    PV.Crop.ResidueYield,
                                    PV.Crop.ResidueYieldUnitId,
                                    PV.Crop.IsExportMethodWithCropResidue,
                                    PV.Crop.IsExportedGrapeStalks,
                                    PV.Crop.SiexCode ";
			}

			// The same two-flag test guards the ferti columns, the ferti joins and the ferti
			// species condition further down. The three must stay in step, because the selected
			// columns and the WHERE condition name tables that only these joins bring in.
			if ((lookupCropFilter.CropInfoLevels & CropInfoLevels.CodeFertiCropCropLevel) == CropInfoLevels.CodeFertiCropCropLevel ||
				(lookupCropFilter.CropInfoLevels & CropInfoLevels.AdditionalInfoCropLevel) == CropInfoLevels.AdditionalInfoCropLevel)
			{
				query += ", PV.FertiCrop.Code 'FertiCropCode'";

				// The species id needs CodeFertiCropCropLevel itself; AdditionalInfoCropLevel
				// alone gives only the code.
				if ((lookupCropFilter.CropInfoLevels & CropInfoLevels.CodeFertiCropCropLevel) == CropInfoLevels.CodeFertiCropCropLevel)
				{
					query += " , PV.FertiBotanicalSpecies.Id 'FertiBotanicalSpeciesId'";
				}
			}
			query += @" FROM PV.Crop 
						INNER JOIN PV.Harvest ON (PV.Crop.CropId = PV.Harvest.Id AND PV.Harvest.DomainId = PV.Crop.DomainId)
						INNER JOIN PV_System.BotanicalSpecies ON (PV.Harvest.BotanicalSpeciesId = PV_System.BotanicalSpecies.Id)
						LEFT OUTER JOIN PV.Crop as CropNational on PV.Crop.NationalCropId=CropNational.CropId AND CropNational.DomainId = @LanlavikDomainId                                      
						LEFT OUTER JOIN PV.PACCrop ON PV.PACCrop.Id = PV.Crop.PACCropId AND PV.PACCrop.DomainId = @LanlavikDomainId
                        LEFT OUTER JOIN PV.PERCropAssociation ON PV.PERCropAssociation.CropId = PV.Crop.CropId
                        LEFT OUTER JOIN PV.OFAGCrop ON PV.OFAGCrop.Id = PV.PERCropAssociation.OFAGCropId
						";
			if ((lookupCropFilter.CropInfoLevels & CropInfoLevels.CodeFertiCropCropLevel) == CropInfoLevels.CodeFertiCropCropLevel ||
				(lookupCropFilter.CropInfoLevels & CropInfoLevels.AdditionalInfoCropLevel) == CropInfoLevels.AdditionalInfoCropLevel)
			{
				// FertiReferenceData is matched by comparing its text column CriteriaValue1 with
				// the crop's FertiCropId cast to nvarchar(36), the length of a GUID in text form.
				// A crop can match several reference rows, which is why a condition on
				// FVD_FertiBotanicalSpecies is later added to the WHERE.
				query += @" LEFT OUTER JOIN PV.FertiCrop ON (PV.Crop.FertiCropId = PV.FertiCrop.Id AND PV.FertiCrop.DomainId = PV_System.BotanicalSpecies.DomainId) 
							LEFT OUTER JOIN PV.FertiReferenceData AS FRD_FertiBotanicalSpecies ON (FRD_FertiBotanicalSpecies.CriteriaValue1 = CAST(PV.Crop.FertiCropId AS nvarchar(36)) AND FRD_FertiBotanicalSpecies.DomainId = PV_System.BotanicalSpecies.DomainId) 
							LEFT OUTER JOIN PV_System.FertiVariableDescription AS FVD_FertiBotanicalSpecies ON (FVD_FertiBotanicalSpecies.Id = FRD_FertiBotanicalSpecies.FertiVariableDescriptionId AND FVD_FertiBotanicalSpecies.DomainId = PV_System.BotanicalSpecies.DomainId)
							LEFT OUTER JOIN PV.FertiBotanicalSpecies ON (FRD_FertiBotanicalSpecies.ReferenceValue = PV.FertiBotanicalSpecies.Code AND PV.FertiBotanicalSpecies.DomainId = PV_System.BotanicalSpecies.DomainId) ";
			}
			// The parenthesis opened here is closed by whichever of the three loading level
			// branches below runs. Conditions appended after those branches apply outside it.
			query += @"WHERE (PV.Crop.DomainId = @DomainId
					   AND PV_System.BotanicalSpecies.DomainId = @LanlavikDomainId ";

			if (lookupCropFilter.LoadingLevel == LoadingLevel.LoadDetail)
			{
				// LoadDetail restricts the rows to the ids in the @CropIds table parameter and
				// closes the parenthesis in the same string.
				query += " AND PV.Crop.CropId in (SELECT id FROM @CropIds)) ";
			}
			else if (lookupCropFilter.LoadingLevel == LoadingLevel.LoadAll)
			{
				// Hidden crops stay listed when the lookup is limited to crops used in plots or
				// when DisplayAllOnList is set.
				if (!lookupCropFilter.IsUsedInPlotOnly && !lookupCropFilter.DisplayAllOnList)
				{
					query += " AND PV.Crop.IsVisible = 1 ";
				}
				query += " )";
			}
			else if (lookupCropFilter.LoadingLevel == LoadingLevel.LoadOneByFilter)
			{
				if (lookupCropFilter.DataKinds == DataKinds.Both)
				{
					// With DataKinds.Both, reference crops from the Lanlavik domain are also
					// matched. A reference crop is left out when a crop in the current domain
					// already points to it through NationalCropId, so a crop is not listed twice.
					query += " OR (PV.Crop.DomainId = @LanlavikDomainId AND PV.Crop.CropId NOT IN (Select PV.Crop.NationalCropId From PV.Crop where DomainId = @DomainId))";
				}
				// The name match sits after the closing parenthesis, so it applies both to current
				// domain crops and to the reference crops added by the OR above.
				query += ") AND PV.Harvest.Name LIKE @FilterValue ";
				// The text from GetCollate follows the LIKE directly, so no other condition may be
				// inserted between them.
				query += SqlQueryService.GetCollate();
				if (!lookupCropFilter.IsUsedInPlotOnly && !lookupCropFilter.DisplayAllOnList)
				{
					query += " AND PV.Crop.IsVisible = 1 ";
				}
			}

			//these parameters are for all LoadingLevels
			if (lookupCropFilter.AttachmentKind != AttachmentKind.None && lookupCropFilter.AttachmentKind != AttachmentKind.Forest)
			{
				// AttachmentKind.None and AttachmentKind.Forest add no condition here, so both
				// list crops of every attachment kind.
				query += " AND PV_System.BotanicalSpecies.AttachmentKindId = @AttachmentKindId ";
			}

			if ((lookupCropFilter.CropInfoLevels & CropInfoLevels.CodeFertiCropCropLevel) == CropInfoLevels.CodeFertiCropCropLevel ||
				(lookupCropFilter.CropInfoLevels & CropInfoLevels.AdditionalInfoCropLevel) == CropInfoLevels.AdditionalInfoCropLevel)
			{
				// Keeps rows whose matched variable description has the requested code. It also
				// keeps rows where the LEFT OUTER JOIN found no description and left it NULL, so
				// crops without ferti reference data still appear.
				query += " AND (FVD_FertiBotanicalSpecies.Code = @FertiBotanicalSpeciesCode OR FVD_FertiBotanicalSpecies.Id IS NULL)";
			}

			if (lookupCropFilter.IsUsedInPlotOnly)
			{
				// Keeps only crops planted on at least one plot of the domain for the harvest year
				// in @HarvestId. The closing parenthesis of EXISTS is appended by the farm branch
				// below.
				query += @" AND EXISTS
						(
							SELECT 1
							FROM PV.Plot
							WHERE PV.Plot.DomainId = @DomainId
							AND PV.Plot.CropId = PV.Crop.CropId
							AND PV.Plot.HarvestYearId = @HarvestId
						";
				// With farm ids, plots of those farms count; with an empty list, only plots that
				// have no farm count. FarmIds must not be null here.
				if (lookupCropFilter.FarmIds.Count > 0)
				{
					query += " AND PV.Plot.FarmId IN (SELECT Id FROM @FarmIds))";
				}
				else
				{
					query += " AND PV.Plot.FarmId IS NULL)";
				}
			}

			if (lookupCropFilter.IsUsedInFertiPlotOnly)
				{
					// The same test as above, run against ferti plots. Both flags can be set, and
					// then a crop must appear in both kinds of plot.
					query += @" AND EXISTS
								(
									SELECT 1                                                         
									FROM PV.FertiPlot                                                        
									WHERE PV.FertiPlot.DomainId = @DomainId                                                         
									AND PV.FertiPlot.CropId = PV.Crop.CropId
									AND PV.FertiPlot.HarvestYearId = @HarvestId";
					if (lookupCropFilter.FarmIds.Count > 0)
					{
						query += " AND PV.FertiPlot.FarmId IN (SELECT Id FROM @FarmIds))";
					}
					else
					{
						query += " AND PV.FertiPlot.FarmId IS NULL)";
					}
			}

			if (lookupCropFilter.IsFertiPlotCrop)
			{
				// Unlike the two EXISTS checks above, this one ignores the harvest year and the
				// farm.
				query += "	AND PV.Crop.CropId IN (SELECT PV.FertiPlot.CropId FROM PV.FertiPlot WHERE PV.FertiPlot.DomainId = @DomainId) ";
			}

			return query;
		}

		/// <summary>
		/// Returns the crops of the filter in a BusinessResult. Value is set only when no error was
		/// recorded; otherwise it stays unset while the messages gathered through the session
		/// remain in the result.
		/// </summary>
		public BusinessResult<LookupAllCropCollection> LoadAllCrops(LookupAllCropFilter lookupAllCropFilter)
		{
			List<Guid?> nationalIds = new List<Guid?>();

			var lBusinessResult = new BusinessResult<LookupAllCropCollection>();
			ParameterHelper.CheckNullParameter(lookupAllCropFilter, "lookupAllCropFilter");

			LookupAllCropCollection result = null;

			bool isFilteredByOne = false;
			// LoadDetail and LoadOne both need IdsToLoad. They are distinct levels, so @Ids is
			// added to a query and bound at most once.
			if (lookupAllCropFilter.LoadingLevel == LoadingLevel.LoadDetail)
			{
				ParameterHelper.CheckNullParameter(lookupAllCropFilter.IdsToLoad, "Ids");
			}

			if (lookupAllCropFilter.LoadingLevel == LoadingLevel.LoadOne)
			{
				ParameterHelper.CheckNullAllParameters(new Dictionary<string, object>() { { "Ids", lookupAllCropFilter.IdsToLoad } });
				// isFilteredByOne is true only for exactly one id. With zero or several ids under
				// LoadOne, neither query gets an id condition.
				isFilteredByOne = lookupAllCropFilter.IdsToLoad != null && lookupAllCropFilter.IdsToLoad.Count == 1;
			}

			using (DataAccessSession<SqlDataExceptionHandlerCrop> session = new DataAccessSession<SqlDataExceptionHandlerCrop>(lBusinessResult))
			{
				// The function rights are read once here and used below, row by row, to decide
				// whether a crop is flagged as referential.
				FunctionManager functions = ComputeRightDalService.GetFunctions(session.Connection, lBusinessResult, false);

				//Referentiel
				if ((lookupAllCropFilter.DataKinds & DataKinds.NationalData) == DataKinds.NationalData)
				{
					// Runs first so that nationalIds is filled before the rows of the second query
					// are checked against it.
					result = LoadAllReferentialCrops(lookupAllCropFilter, isFilteredByOne, session, nationalIds);
				}

				string query = string.Empty;
				query += @"
								SELECT  
									PV.Crop.CropId AS Id, 
									PV.Crop.IsVisible AS IsVisible,
									PV.Harvest.Name,
									PV.Crop.AspectId
								FROM PV.Crop 
								INNER JOIN PV.Harvest ON (PV.Crop.CropId = PV.Harvest.Id)
								WHERE PV.Crop.DomainId = @DomainId";
				if (lookupAllCropFilter.LoadingLevel == LoadingLevel.LoadDetail)
				{
					query += " AND PV.Crop.CropId in (SELECT id FROM @Ids)";
				}
				if (lookupAllCropFilter.LoadingLevel == LoadingLevel.LoadAll)
				{
					// LoadAll keeps only visible crops, while LoadDetail and LoadOne can also
					// return hidden ones.
					query += " AND PV.Crop.IsVisible = 1";
				}
				if (isFilteredByOne)
				{
					query += " AND PV.Crop.CropId IN (SELECT id FROM @Ids) ";
				}

				if (lookupAllCropFilter.LoadingLevel == LoadingLevel.LoadOneByFilter)
				{
					// Filtering by name also requires the crop to be visible.
					query += " AND PV.Harvest.Name like @FilterValue AND PV.Crop.IsVisible = 1";
				}
				query += " ORDER BY Name;";

				using (DataAccessCommand cmd = session.CreateSqlCommand(query))
				{
					if (lookupAllCropFilter.LoadingLevel == LoadingLevel.LoadDetail)
					{
						cmd.Parameters.Add(SqlQueryService.CreateGuidTableParameter("@Ids", lookupAllCropFilter.IdsToLoad as IEnumerable<Guid>));
					}
					if (isFilteredByOne)
					{
						cmd.Parameters.Add(SqlQueryService.CreateGuidTableParameter("@Ids", lookupAllCropFilter.IdsToLoad as IEnumerable<Guid>));
					}
					if (lookupAllCropFilter.LoadingLevel == LoadingLevel.LoadOneByFilter)
					{
						cmd.Parameters.Add(SqlQueryService.CreateContainsStringParameter("@FilterValue", lookupAllCropFilter.FilterValue));
					}
					// When NationalData is requested, @DomainId is bound to the Lanlavik domain
					// instead of the current one. Any error from resolving that domain is merged
					// into the result.
					if ((lookupAllCropFilter.DataKinds & DataKinds.NationalData) == DataKinds.NationalData)
					{
						BusinessResult intResult;
						cmd.Parameters.Add(SqlQueryService.CreateIntParameter("@DomainId", PVContextService.GetLanlavikDomain(out intResult)));
						lBusinessResult.Merge(intResult);
					}
					else
					{
						cmd.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
					}

					using (DataAccessReaderResult reader = cmd.ExecuteReader())
					{
						// result is still null when NationalData was not requested, since no
						// referential load ran.
						if (result == null)
						{
							result = new LookupAllCropCollection();
						}

						while (reader.Read())
						{
							LookupAllCrop lLookupAllCrop = new LookupAllCrop
							{
								Id = reader.GetValue<Guid>("Id"),
								Name = reader.GetStringValue("Name"),
								IsVisible = reader.GetValue<short>("IsVisible"),
								IsReferential = 0,
								IsAllCrop = 0,
								AspectId = reader.GetNullableValue<Guid>("AspectId")
							};
							// IsReferential becomes 1 only when rights were read, the reverse
							// right for function "13" is not None, and NationalData was requested.
							// In every other case it stays 0.
							if (functions != null && FunctionManagerServerHelper.GetReverseFunctionRightType(functions, "13") != RightType.None)
							{
								if ((lookupAllCropFilter.DataKinds & DataKinds.NationalData) == DataKinds.NationalData)
								{
									lLookupAllCrop.IsReferential = 1;
								}
							}
							// A row is skipped when a crop loaded first points to it through
							// NationalCropId, so a national crop and the domain crop linked to it
							// are not both listed. Example: if domain crop A has NationalCropId N,
							// the row for N is dropped and A stays. Without NationalData the list
							// is empty, and every row is kept.
							if (!nationalIds.Contains(lLookupAllCrop.Id))
							{
								result.Add(lLookupAllCrop);
							}
						}
					}
				}
			}

			if ((lBusinessResult.IsSuccess))
			{
				lBusinessResult.Value = result;
			}
			return lBusinessResult;
		}

		/// <summary>
		/// Applies the same level filters as LoadAllCrops to the domain bound by
		/// CreateDomainIdParameter. It adds every non-null NationalCropId to the caller's
		/// nationalIds list. It reuses the caller's session and returns a new collection, which is
		/// empty when no row matches.
		/// </summary>
		private static LookupAllCropCollection LoadAllReferentialCrops(LookupAllCropFilter lookupAllCropFilter, bool isFilteredByOne, DataAccessSession<SqlDataExceptionHandlerCrop> session, List<Guid?> nationalIds)
		{
			LookupAllCropCollection result = null;
			string query = @"
								SELECT  
									PV.Crop.CropId AS Id, 
									PV.Crop.IsVisible AS IsVisible,
									PV.Harvest.Name,
									PV.Crop.AspectId,
									PV.Crop.NationalCropId
								FROM PV.Crop 
								INNER JOIN PV.Harvest ON (PV.Crop.CropId = PV.Harvest.Id)
								WHERE PV.Crop.DomainId = @DomainId ";
			if (lookupAllCropFilter.LoadingLevel == LoadingLevel.LoadDetail)
			{
				query += " AND PV.Crop.CropId in (SELECT id FROM @Ids)";
			}
			if (lookupAllCropFilter.LoadingLevel == LoadingLevel.LoadAll)
			{
				query += " AND PV.Crop.IsVisible = 1";
			}
			if (isFilteredByOne)
			{
				query += " AND PV.Crop.CropId IN (SELECT id FROM @Ids) ";
			}

			if (lookupAllCropFilter.LoadingLevel == LoadingLevel.LoadOneByFilter)
			{
				query += " AND PV.Harvest.Name like @FilterValue AND PV.Crop.IsVisible = 1";
			}
			using (DataAccessCommand cmd = session.CreateSqlCommand(query))
			{
				if (lookupAllCropFilter.LoadingLevel == LoadingLevel.LoadDetail)
				{
					cmd.Parameters.Add(SqlQueryService.CreateGuidTableParameter("@Ids", lookupAllCropFilter.IdsToLoad as IEnumerable<Guid>));
				}
				if (isFilteredByOne)
				{
					cmd.Parameters.Add(SqlQueryService.CreateGuidTableParameter("@Ids", lookupAllCropFilter.IdsToLoad as IEnumerable<Guid>));
				}
				if (lookupAllCropFilter.LoadingLevel == LoadingLevel.LoadOneByFilter)
				{
					cmd.Parameters.Add(SqlQueryService.CreateContainsStringParameter("@FilterValue", lookupAllCropFilter.FilterValue));
				}
				// Here @DomainId always comes from CreateDomainIdParameter. The second query in
				// LoadAllCrops binds it to the Lanlavik domain when NationalData is requested, so
				// the two queries read different domains.
				cmd.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
				using (DataAccessReaderResult reader = cmd.ExecuteReader())
				{
					result = new LookupAllCropCollection();
					while (reader.Read())
					{
						LookupAllCrop lLookupAllCrop = new LookupAllCrop
						{
							Id = reader.GetValue<Guid>("Id"),
							Name = reader.GetStringValue("Name"),
							IsVisible = reader.GetValue<short>("IsVisible"),
							IsReferential = 0,
							IsAllCrop = 0,
							AspectId = reader.GetNullableValue<Guid>("AspectId")
						};
						result.Add(lLookupAllCrop);
						// Crops without a national counterpart add nothing. If several crops share
						// one national id, it is added more than once, which Contains in
						// LoadAllCrops tolerates.
						var lNationalId = SqlQueryService.GetNullableGuidFromDataReader(reader, "NationalCropId");
						if (lNationalId != null)
						{
							nationalIds.Add(lNationalId);
						}
					}
				}
			}

			return result;
		}

		/// <summary>
		/// Returns every EDI sowing period ordered by name, or null when a SqlException occurs
		/// inside the try block. In that case businessResult holds what
		/// SqlDataExceptionHandlerCrop.Analyze recorded. Open is called before the try, so an
		/// exception from it reaches the caller.
		/// </summary>
		public LookupEDISowingPeriodCollection LoadEDISowingPeriods(out BusinessResult businessResult)
		{
			var result = new LookupEDISowingPeriodCollection();
			businessResult = new BusinessResult();
			using (Connect lConnect = new Connect())
			{
				lConnect.Open();
				var query = @"SELECT 
										Code, 
										Name
										FROM PV_System.EDISowingPeriod
										ORDER BY Name;";
				try
				{
					using (SqlCommand cmd = lConnect.CreateSqlCommand(query))
					{
						using (SqlDataReader reader = cmd.ExecuteReader())
						{
							while (reader.Read())
							{
								LookupEDISowingPeriod item = new LookupEDISowingPeriod();
								item.Code = SqlQueryService.GetStringFromDataReader(reader, "Code");
								item.Name = SqlQueryService.GetStringFromDataReader(reader, "Name");
								result.Add(item);
							}
						}
					}
					return result;
				}
				catch (SqlException e)
				{
					var previewConstraint = new SqlDataExceptionHandlerCrop();
					previewConstraint.Analyze(e, businessResult);
					return null;
				}
			}
		}

		#endregion

	}
}
