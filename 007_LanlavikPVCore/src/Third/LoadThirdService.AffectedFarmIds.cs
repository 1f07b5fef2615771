/*
 * Works out which farms of the current domain are affected by changes to fertilizing reference
 * data or farm structures, and builds the SQL parameters used for farm lookups. LoadFarmIds turns
 * each non-empty id list in its input into a concept. It then calls
 * GetFarmIdsAffectedByFertiDataConceptsQuery to append one predicate per concept, joined by OR or
 * AND. After that it binds only the table parameters those predicates use and reads back distinct
 * farm ids. The predicate helpers return fixed SQL fragments that point at PV.Farm from the outer
 * query and, where they filter by domain or advice, at @DomainId and @AdviceKindId.
 * LoadFarmCommandParameters separately maps a LookupFarmFilter to a parameter list, adding each
 * optional parameter only when its filter value is set.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.Linq;
using System.Text;
using Lanlavik.Data;
using Lanlavik.Progiciel.Data;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.DalTools;
using Lanlavik.PV.Common.Lookup;
using Lanlavik.PV.Common.Third;
using Lanlavik.PV.Common.Third.Farm;
using Lanlavik.PV.Core.Fertilizing;
using Lanlavik.PV.Core.Third.Farm;
using Lanlavik.ServiceModel;

using Microsoft.Data.SqlClient;

namespace Lanlavik.PV.Core.Third
{
	/// <summary>
	/// class which implements ILoadThirdService interface defined in PV.Core.Contracts project
	/// </summary>
	public partial class LoadThirdService : ServiceBase, ILoadThirdService
	{
		/// <summary>
		/// Build list of params for Farm's load
		/// </summary>
		/// <param name="lookupFarmFilter">data of filter to build params</param>
		/// <returns>list of params for Farm's load</returns>
		private static List<SqlParameter> LoadFarmCommandParameters(LookupFarmFilter lookupFarmFilter)
		{
			// The list grows in a fixed order: three context parameters always come first, then
			// optional filters in the order of the checks below.
			List<SqlParameter> returnLst = new();

			// Domain, Lanlavik domain and current user are added whatever the filter holds, so
			// even an empty filter yields these three parameters.
			returnLst.Add(SqlQueryService.CreateDomainIdParameter());
			returnLst.Add(SqlQueryService.CreateLanlavikDomainIdParameter("@LanlavikDomainId"));
			returnLst.Add(SqlQueryService.CreateCurrentUserIdParameter());
			// Sync basket farm groups are only bound when at least one id is given, so no empty
			// table parameter is sent for an absent list.
			if (!EnumerableHelper.IsNullOrEmpty(lookupFarmFilter.SyncBasketFarmGroupIds))
			{
				returnLst.Add(SqlQueryService.CreateGuidTableParameter("@SyncBasketFarmGroupIds", lookupFarmFilter.SyncBasketFarmGroupIds));
			}
			// @FarmIds is bound only for non-light loading levels. For example, with
			// LoadingLevelLight and two ids this parameter is skipped, while @IdsToLoad below is
			// still added from the same list.
			if ((lookupFarmFilter.LoadingLevel != LoadingLevel.LoadingLevelLight) && EnumerableHelper.IsNotNullOrEmpty(lookupFarmFilter.IdsToLoad))
			{
				returnLst.Add(SqlQueryService.CreateGuidTableParameter("@FarmIds", lookupFarmFilter.IdsToLoad));
			}
			// FilterValue becomes a starts-with parameter only in entity help search; at any other
			// loading level it is ignored here.
			if (lookupFarmFilter.LoadingLevel == LoadingLevel.EntityHelpSearch)
			{
				returnLst.Add(SqlQueryService.CreateStartsWithStringParameter("@FilterValue", lookupFarmFilter.FilterValue));
			}
			if (EnumerableHelper.IsNotNullOrEmpty(lookupFarmFilter.CompanyIds))
			{
				returnLst.Add(SqlQueryService.CreateGuidTableParameter("@CompanyIds", lookupFarmFilter.CompanyIds));
			}
			if (EnumerableHelper.IsNotNullOrEmpty(lookupFarmFilter.CityIds))
			{
				// City ids arrive as strings and are turned into Guids one by one; a string that
				// is not a valid Guid makes the Guid constructor throw a FormatException before
				// any query runs.
				returnLst.Add(SqlQueryService.CreateGuidTableParameter("@CityIds", lookupFarmFilter.CityIds.Select(item => new Guid(item)).ToList()));
			}
			// Name-like filters that are null, empty or whitespace only are skipped; the others
			// become contains-style parameters, unlike the starts-with FilterValue above.
			if (!string.IsNullOrWhiteSpace(lookupFarmFilter.FarmGroupName))
			{
				returnLst.Add(SqlQueryService.CreateContainsStringParameter("@FarmGroupName", lookupFarmFilter.FarmGroupName));
			}
			if (!string.IsNullOrWhiteSpace(lookupFarmFilter.Name))
			{
				returnLst.Add(SqlQueryService.CreateContainsStringParameter("@Name", lookupFarmFilter.Name));
			}
			if (!string.IsNullOrWhiteSpace(lookupFarmFilter.NationalIdentification))
			{
				returnLst.Add(SqlQueryService.CreateContainsStringParameter("@NationalIdentification", lookupFarmFilter.NationalIdentification));
			}
			if (!string.IsNullOrWhiteSpace(lookupFarmFilter.PACIdentification))
			{
				returnLst.Add(SqlQueryService.CreateContainsStringParameter("@PACIdentification", lookupFarmFilter.PACIdentification));
			}
			if (!string.IsNullOrWhiteSpace(lookupFarmFilter.Code))
			{
				returnLst.Add(SqlQueryService.CreateContainsStringParameter("@Code", lookupFarmFilter.Code));
			}
			if (EnumerableHelper.IsNotNullOrEmpty(lookupFarmFilter.CompanyLaborIds))
			{
				returnLst.Add(SqlQueryService.CreateGuidTableParameter("@CompanyLaborIds", lookupFarmFilter.CompanyLaborIds));
				// Labor company ids always come paired with @CompanyKindId, which is the CUMA
				// kind's string value converted to an int with the invariant culture, so it does
				// not depend on the server locale.
				returnLst.Add(SqlQueryService.CreateIntParameter("@CompanyKindId", Convert.ToInt32(EnumHelperPV.StringValueOf(CompanyKind.CUMA), CultureInfo.InvariantCulture)));
			}
			// This check has no loading level condition, so @IdsToLoad is present whenever
			// IdsToLoad has items, even at the light level where @FarmIds is left out.
			if (EnumerableHelper.IsNotNullOrEmpty(lookupFarmFilter.IdsToLoad))
			{
				returnLst.Add(SqlQueryService.CreateGuidTableParameter("@IdsToLoad", lookupFarmFilter.IdsToLoad));
			}
			if (EnumerableHelper.IsNotNullOrEmpty(lookupFarmFilter.FarmGroupIds))
			{
				returnLst.Add(SqlQueryService.CreateGuidTableParameter("@FarmGroupIds", lookupFarmFilter.FarmGroupIds));
			}
			
			if (EnumerableHelper.IsNotNullOrEmpty(lookupFarmFilter.SpecificationIds))
			{
				returnLst.Add(SqlQueryService.CreateGuidTableParameter("@SpecificationIds", lookupFarmFilter.SpecificationIds));
			}

			// The harvest year is bound only when GuidHelper considers it neither null nor empty.
			if (!GuidHelper.IsNullOrEmpty(lookupFarmFilter.HarvestYearId))
			{
				returnLst.Add(SqlQueryService.CreateGuidParameter("@HarvestYearId", lookupFarmFilter.HarvestYearId));
			}

			// Parameters for empty or missing filter values are not in the list, so the SQL that
			// uses this list must cope with each optional parameter being absent.
			return returnLst;
		}


		/// <summary>
		/// Load farm ids depending of different elements which were updated and need to re-load farms
		/// </summary>
		/// <param name="parameters">parameters</param>
		/// <returns>
		/// list of corresponding Farm ids
		/// </returns>
		[SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes")]
		[SuppressMessage("SonarQube", "S3457:Composite format strings should be correct", Justification = "Assignment of parameters in StringBuilder")]
		public BusinessResult<List<Guid>> LoadFarmIds(LoadFarmIdsParams parameters)
		{
			// Rejects a null parameters object before any concept or SQL is built.
			ParameterHelper.CheckNullParameter(parameters, nameof(parameters));

			List<Guid> companyIdsToReturn = null;
			BusinessResult<List<Guid>> returnBusinesResult = new();
			// Records which kinds of changed data are present; being a set, each concept appears
			// at most once and so produces exactly one predicate.
			HashSet<UpdateFertiDataConcept> updateFertiDataConcepts = new();

			// Each id list that holds at least one item enables its concept; null and empty lists
			// add nothing. For example, PlotIds with two items and FarmIds empty gives the set
			// {Plot}.
			if (!EnumerableHelper.IsNullOrEmpty(parameters.FertiPlotCropIds))
			{
				updateFertiDataConcepts.Add(UpdateFertiDataConcept.FertiPlotCrop);
			}

			if (!EnumerableHelper.IsNullOrEmpty(parameters.FertiPlotVarietyIds))
			{
				updateFertiDataConcepts.Add(UpdateFertiDataConcept.FertiPlotVariety);
			}

			if (!EnumerableHelper.IsNullOrEmpty(parameters.SupplyIds))
			{
				updateFertiDataConcepts.Add(UpdateFertiDataConcept.Supply);
			}

			if (!EnumerableHelper.IsNullOrEmpty(parameters.GrowthStageIds))
			{
				updateFertiDataConcepts.Add(UpdateFertiDataConcept.GrowthStage);
			}

			if (!EnumerableHelper.IsNullOrEmpty(parameters.FarmGroupIds))
			{
				updateFertiDataConcepts.Add(UpdateFertiDataConcept.FarmGroup);
			}

			if (!EnumerableHelper.IsNullOrEmpty(parameters.PlotIds))
			{
				updateFertiDataConcepts.Add(UpdateFertiDataConcept.Plot);
			}

			if (!EnumerableHelper.IsNullOrEmpty(parameters.FertiPlotIds))
			{
				updateFertiDataConcepts.Add(UpdateFertiDataConcept.FertiPlot);
			}

			if (!EnumerableHelper.IsNullOrEmpty(parameters.FarmIds))
			{
				updateFertiDataConcepts.Add(UpdateFertiDataConcept.Farm);
			}

			if (!EnumerableHelper.IsNullOrEmpty(parameters.BuryingModeIds))
			{
				updateFertiDataConcepts.Add(UpdateFertiDataConcept.BuryingMode);
			}

			if (!EnumerableHelper.IsNullOrEmpty(parameters.BuryingDelayIds))
			{
				updateFertiDataConcepts.Add(UpdateFertiDataConcept.BuryingDelay);
			}

			// Joins the concept predicates: OR (the default) keeps farms that match any concept,
			// and AND keeps only farms that match every concept present.
			string requestCriteria = " OR ";

			if (parameters.RequestWithAnd)
			{
				requestCriteria = " AND ";
			}

			// DISTINCT keeps each farm once even when several subqueries or joined rows point to
			// it; the domain filter is always present, so with no concept the query returns every
			// farm of the domain.
			string request = "SELECT DISTINCT PV.Farm.FarmId AS FarmId FROM PV.Farm WHERE PV.Farm.DomainId = @DomainId ";
			// The appended text is empty when no concept is set, or " AND ( ... )" with one
			// predicate per concept, which narrows the domain filter above.
			request += GetFarmIdsAffectedByFertiDataConceptsQuery(updateFertiDataConcepts, requestCriteria);

			using (Connect connect = new())
			{
				// The connection is opened outside the try block, so only SqlException thrown
				// while building and running the command is turned into a business result.
				connect.Open();
				try
				{
					using (SqlCommand sqlCommand = connect.CreateSqlCommand(request))
					{
						// Starts the command's parameter list empty so the only parameters sent
						// are the ones added below.
						sqlCommand.Parameters.Clear();
						sqlCommand.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
						sqlCommand.Parameters.Add(SqlQueryService.CreateIntParameter("@AdviceKindId", 1)); // Enum Classic AdviceKind (VALUE = 1)

						// Each concept's table parameters are added only when that concept's
						// predicate was put into the query text. Their names must match the names
						// inside the SQL fragments exactly, including the @BurryingModeIds and
						// @BurryingDelayIds spelling.
						if (updateFertiDataConcepts.Contains(UpdateFertiDataConcept.FertiPlotCrop))
						{
							sqlCommand.Parameters.Add(SqlQueryService.CreateGuidTableParameter("@CropIds", parameters.FertiPlotCropIds));
							// @YearId is the current harvest year. The crop predicate uses it to
							// take into account plots of that harvest year and later ones.
							int currentHarvestYear = FertilizingHelper.GetCurrentHarvestYear();
							sqlCommand.Parameters.Add(SqlQueryService.CreateIntParameter("@YearId", currentHarvestYear));
						}

						if (updateFertiDataConcepts.Contains(UpdateFertiDataConcept.FertiPlotVariety))
						{
							sqlCommand.Parameters.Add(SqlQueryService.CreateGuidTableParameter("@VarietyIds", parameters.FertiPlotVarietyIds));
						}

						// Supply ids are bound as @FertilizerIds, because the supply predicate
						// compares them with both ActionSupport_Supply.SupplyId and
						// FertiPlot_Fertilizer.FertilizerId.
						if (updateFertiDataConcepts.Contains(UpdateFertiDataConcept.Supply))
						{
							sqlCommand.Parameters.Add(SqlQueryService.CreateGuidTableParameter("@FertilizerIds", parameters.SupplyIds));
						}

						if (updateFertiDataConcepts.Contains(UpdateFertiDataConcept.GrowthStage))
						{
							sqlCommand.Parameters.Add(SqlQueryService.CreateGuidTableParameter("@GrowthStageIds", parameters.GrowthStageIds));
						}

						if (updateFertiDataConcepts.Contains(UpdateFertiDataConcept.FarmGroup))
						{
							sqlCommand.Parameters.Add(SqlQueryService.CreateGuidTableParameter("@FarmGroupIds", parameters.FarmGroupIds));
						}

						if (updateFertiDataConcepts.Contains(UpdateFertiDataConcept.Plot))
						{
							sqlCommand.Parameters.Add(SqlQueryService.CreateGuidTableParameter("@PlotIds", parameters.PlotIds));
						}

						if (updateFertiDataConcepts.Contains(UpdateFertiDataConcept.FertiPlot))
						{
							sqlCommand.Parameters.Add(SqlQueryService.CreateGuidTableParameter("@FertiPlotIds", parameters.FertiPlotIds));
						}

						if (updateFertiDataConcepts.Contains(UpdateFertiDataConcept.Farm))
						{
							sqlCommand.Parameters.Add(SqlQueryService.CreateGuidTableParameter("@FarmIds", parameters.FarmIds));
						}

						// The burying mode and burying delay lists are bound under the
						// @Burrying... names used by their SQL fragments.
						if (updateFertiDataConcepts.Contains(UpdateFertiDataConcept.BuryingMode))
						{
							sqlCommand.Parameters.Add(SqlQueryService.CreateGuidTableParameter("@BurryingModeIds", parameters.BuryingModeIds));
						}

						if (updateFertiDataConcepts.Contains(UpdateFertiDataConcept.BuryingDelay))
						{
							sqlCommand.Parameters.Add(SqlQueryService.CreateGuidTableParameter("@BurryingDelayIds", parameters.BuryingDelayIds));
						}



						using SqlDataReader reader = sqlCommand.ExecuteReader();
						// The list is created only once the reader is open, so it holds exactly
						// the FarmId values that the query returned.
						companyIdsToReturn = new();
						while (reader.Read())
						{
							// Despite the variable name, each value read is a farm id taken from
							// the FarmId column alias of the SELECT.
							Guid companyId = SqlQueryService.GetGuidFromDataReader(reader, "FarmId");
							companyIdsToReturn.Add(companyId);
						}
					}
				}
				catch (SqlException ex)
				{
					// The farm-specific handler fills the result from the SQL error. The method
					// returns at once, leaving Value unset, and exceptions of any other type are
					// not caught here.
					new SqlDataExceptionHandlerFarm().Analyze(ex, returnBusinesResult);
					return returnBusinesResult;
				}
			}

			// On success Value is the list of distinct affected farm ids; it is an empty list, not
			// null, when no farm matched.
			returnBusinesResult.Value = companyIdsToReturn;
			return returnBusinesResult;
		}

		/// <summary>
		/// Return the query to find farmIds affected by certains updates
		/// </summary>
		/// <param name="updateFertiDataConcepts">the kind of entities which was affected by reception</param>
		/// <param name="requestCriteria">request criteria (OR or AND)</param>
		/// <returns>
		/// the query to find farmIds
		/// </returns>
		private static string GetFarmIdsAffectedByFertiDataConceptsQuery(HashSet<UpdateFertiDataConcept> updateFertiDataConcepts, string requestCriteria)
		{
			// Produces either an empty string or a parenthesised group of predicates meant to
			// follow "WHERE PV.Farm.DomainId = @DomainId".
			StringBuilder returnStringBuilder = new();
			bool firstConcept = true;

			// An empty set returns an empty string right away, so the caller's query keeps only
			// the domain filter and never gets an empty "AND ( )".
			if (updateFertiDataConcepts.Any())
			{
				returnStringBuilder.Append(" AND ( ");
			}
			else
			{
				return returnStringBuilder.ToString();
			}

			// Predicates appear in the order the set enumerates them. Because they are joined with
			// a single OR or AND operator, that order does not change which farms match. Example
			// with {Plot, Farm} and OR: " AND ( " plus the plot predicate, then " OR ", then the
			// farm predicate, then " )".
			foreach (UpdateFertiDataConcept updateFertiDataConcept in updateFertiDataConcepts)
			{
				switch (updateFertiDataConcept)
				{
					case UpdateFertiDataConcept.FertiPlotCrop:
						// firstConcept makes the join operator appear only between predicates,
						// never before the first one, and every case below follows the same
						// pattern.
						if (!firstConcept)
						{
							// Add condition if it's needed
							returnStringBuilder.AppendLine(requestCriteria);
						}

						returnStringBuilder.AppendLine(GetFarmIdsAffectedByFertiPlotCropQuery());
						firstConcept = false;
						break;
					case UpdateFertiDataConcept.FertiPlotVariety:
						if (!firstConcept)
						{
							// Add condition if it's needed
							returnStringBuilder.AppendLine(requestCriteria);
						}

						returnStringBuilder.AppendLine(GetFarmIdsAffectedByFertiPlotVarietyQuery());
						firstConcept = false;
						break;
					case UpdateFertiDataConcept.Supply:
						if (!firstConcept)
						{
							// Add condition if it's needed
							returnStringBuilder.AppendLine(requestCriteria);
						}

						returnStringBuilder.AppendLine(GetFarmIdsAffectedBySupplyQuery());
						firstConcept = false;
						break;
					case UpdateFertiDataConcept.GrowthStage:
						if (!firstConcept)
						{
							// Add condition if it's needed
							returnStringBuilder.AppendLine(requestCriteria);
						}

						returnStringBuilder.AppendLine(GetFarmIdsAffectedByGrowthStageQuery());
						firstConcept = false;
						break;
					case UpdateFertiDataConcept.Plot:
						if (!firstConcept)
						{
							// Add condition if it's needed
							returnStringBuilder.AppendLine(requestCriteria);
						}

						returnStringBuilder.AppendLine(GetFarmIdsAffectedByPlotQuery());
						firstConcept = false;
						break;
					case UpdateFertiDataConcept.FertiPlot:
						if (!firstConcept)
						{
							// Add condition if it's needed
							returnStringBuilder.AppendLine(requestCriteria);
						}

						returnStringBuilder.AppendLine(GetFarmIdsAffectedByFertiPlotQuery());
						firstConcept = false;
						break;
					case UpdateFertiDataConcept.Farm:
						if (!firstConcept)
						{
							// Add condition if it's needed
							returnStringBuilder.AppendLine(requestCriteria);
						}

						returnStringBuilder.AppendLine(GetFarmIdsAffectedByFarmQuery());
						firstConcept = false;
						break;
					case UpdateFertiDataConcept.BuryingMode:
						if (!firstConcept)
						{
							// Add condition if it's needed
							returnStringBuilder.AppendLine(requestCriteria);
						}

						returnStringBuilder.AppendLine(GetFarmIdsAffectedByBuryingModeQuery());
						firstConcept = false;
						break;
					case UpdateFertiDataConcept.BuryingDelay:
						if (!firstConcept)
						{
							// Add condition if it's needed
							returnStringBuilder.AppendLine(requestCriteria);
						}

						returnStringBuilder.AppendLine(GetFarmIdsAffectedByBuryingDelayQuery());
						firstConcept = false;
						break;
					case UpdateFertiDataConcept.FarmGroup:
						if (!firstConcept)
						{
							// Add condition if it's needed
							returnStringBuilder.AppendLine(requestCriteria);
						}

						// Farm groups need no subquery: the farm's own FarmGroupId is tested
						// directly against the @FarmGroupIds table parameter.
						returnStringBuilder.AppendLine("PV.Farm.FarmGroupId IN (SELECT Id FROM @FarmGroupIds)");
						firstConcept = false;
						break;
				}
			}

			// Closes the group opened by " AND ( "; the same non-empty check guarantees the
			// parentheses always balance.
			if (updateFertiDataConcepts.Any())
			{
				returnStringBuilder.AppendLine(" )");
			}

			return returnStringBuilder.ToString();
		}

		/// <summary>
		/// Returns query to return farmIds affected by FertiPlotCrop update
		/// </summary>
		/// <returns>query to return farmIds affected by FertiPlotCrop update</returns>
		private static string GetFarmIdsAffectedByFertiPlotCropQuery()
		{
			// A farm matches through either of two branches. The first is a ferti plot that has an
			// open advice (IsClosed <> 1) of the given kind for the same domain, harvest year and
			// farm, where any of seven crop columns (current, undersown, previous, penultimate,
			// previous undersown, next, post-next) is in @CropIds. The second is a plot whose crop
			// is in @CropIds in a harvest year with YearId >= @YearId, and this branch does not
			// require an advice.
			return @"
( 
    PV.Farm.FarmId IN 
        (SELECT PV.FertiPlot.FarmId 
        FROM PV.FertiPlot 
            INNER JOIN PV.Advice ON (PV.FertiPlot.DomainId = PV.Advice.DomainId AND PV.FertiPlot.HarvestYearId = PV.Advice.HarvestYearId AND PV.FertiPlot.FarmId = PV.Advice.FarmId AND PV.Advice.IsClosed <> 1 AND PV.Advice.AdviceKindId = @AdviceKindId)		                                             
        WHERE PV.FertiPlot.DomainId = @DomainId 
            AND (PV.FertiPlot.CropId IN (SELECT Id FROM @CropIds) 
                OR PV.FertiPlot.UndersownCropId IN (SELECT Id FROM @CropIds) 
                OR PV.FertiPlot.PreviousCropId IN (SELECT Id FROM @CropIds) 
                OR PV.FertiPlot.PenultimateCropId IN (SELECT Id FROM @CropIds) 
                OR PV.FertiPlot.PreviousUndersownCropId IN (SELECT Id FROM @CropIds)
                OR PV.FertiPlot.NextCropId IN (SELECT Id FROM @CropIds)
                OR PV.FertiPlot.PostNextCropId IN (SELECT Id FROM @CropIds) ) ) 
    OR  PV.Farm.FarmId IN 
	    (SELECT PV.Plot.FarmId
		FROM PV.Plot
		    INNER JOIN PV.HarvestYear ON Plot.HarvestYearId = HarvestYear.Id AND Plot.DomainId = HarvestYear.DomainId
		WHERE PV.Plot.DomainId = @DomainId 
            AND PV.Plot.CropId IN (SELECT Id FROM @CropIds) 
		    AND PV.HarvestYear.YearId >= @YearId)
)";
		}

		/// <summary>
		/// Returns query to return farmIds affected by FertiPlotVariety update
		/// </summary>
		/// <returns> query to return farmIds affected by FertiPlotVariety update</returns>
		private static string GetFarmIdsAffectedByFertiPlotVarietyQuery()
		{
			// Only ferti plots that have an open advice of the @AdviceKindId kind for their
			// harvest year and farm count; a matching variety on a ferti plot without such an
			// advice does not select the farm.
			return @" ( PV.Farm.FarmId IN (SELECT PV.FertiPlot.FarmId 
                                                                FROM PV.FertiPlot 
                                                                    INNER JOIN PV.Advice ON (PV.FertiPlot.DomainId = PV.Advice.DomainId AND PV.FertiPlot.HarvestYearId = PV.Advice.HarvestYearId AND PV.FertiPlot.FarmId = PV.Advice.FarmId AND PV.Advice.IsClosed <> 1 AND PV.Advice.AdviceKindId = @AdviceKindId)		                                                                                                             
                                                                WHERE PV.FertiPlot.DomainId = @DomainId AND PV.FertiPlot.VarietyId IN (SELECT Id FROM @VarietyIds) ) ) ";
		}

		/// <summary>
		/// Returns query to return farmIds affected by Supply update
		/// </summary>
		/// <returns>query to return farmIds affected by Supply update</returns>
		private static string GetFarmIdsAffectedBySupplyQuery()
		{
			// Three subqueries are combined with UNION. The first finds plots whose support has a
			// supply in @FertilizerIds and whose ferti plot has an open advice. The second finds
			// ferti plots with an open advice whose fertilizer is in @FertilizerIds. The third
			// finds plots whose support has a supply in @FertilizerIds, with no advice condition.
			return @" ( PV.Farm.FarmId IN (
                                       (SELECT PV.Plot.FarmId 
                                        FROM PV.Plot
                                           INNER JOIN PV.Support ON PV.Plot.SupportId = PV.Support.Id AND PV.Plot.DomainId = PV.Support.DomainId
                                           INNER JOIN PV.FertiPlot ON (PV.Plot.Id = PV.FertiPlot.PlotId AND PV.Plot.DomainId = PV.FertiPlot.DomainId)
                                           INNER JOIN PV.Advice ON (PV.FertiPlot.DomainId = PV.Advice.DomainId AND PV.FertiPlot.HarvestYearId = PV.Advice.HarvestYearId AND PV.FertiPlot.FarmId = PV.Advice.FarmId AND PV.Advice.IsClosed <> 1 AND PV.Advice.AdviceKindId = @AdviceKindId)		                                             
                                           INNER JOIN PV.ActionSupport_Supply ON PV.Support.Id = PV.ActionSupport_Supply.SupportId AND PV.Support.DomainId = PV.ActionSupport_Supply.DomainId AND PV.ActionSupport_Supply.SupplyId IN (SELECT Id FROM @FertilizerIds)                                                                     
                                        WHERE PV.Plot.DomainId = @DomainId
                                                                                              
                                        UNION

                                        SELECT PV.Plot.FarmId 
                                        FROM PV.Plot
                                           INNER JOIN PV.FertiPlot ON (PV.Plot.Id = PV.FertiPlot.PlotId AND PV.Plot.DomainId = PV.FertiPlot.DomainId)
                                           INNER JOIN PV.Advice ON (PV.FertiPlot.DomainId = PV.Advice.DomainId AND PV.FertiPlot.HarvestYearId = PV.Advice.HarvestYearId AND PV.FertiPlot.FarmId = PV.Advice.FarmId AND PV.Advice.IsClosed <> 1 AND PV.Advice.AdviceKindId = @AdviceKindId)		                                             
                                           INNER JOIN PV.FertiPlot_Fertilizer ON (PV.FertiPlot.Id = PV.FertiPlot_Fertilizer.FertiPlotId AND PV.FertiPlot.DomainId = PV.FertiPlot_Fertilizer.DomainId AND PV.FertiPlot_Fertilizer.FertilizerId IN (SELECT Id FROM @FertilizerIds))
                                        WHERE PV.Plot.DomainId = @DomainId

                                       UNION                                                        

                                       SELECT PV.Plot.FarmId 
                                        FROM PV.Plot
                                            INNER JOIN PV.Support ON PV.Plot.SupportId = PV.Support.Id AND PV.Plot.DomainId = PV.Support.DomainId                                                            
                                           INNER JOIN PV.ActionSupport_Supply ON PV.Support.Id = PV.ActionSupport_Supply.SupportId AND PV.Support.DomainId = PV.ActionSupport_Supply.DomainId AND PV.ActionSupport_Supply.SupplyId IN (SELECT Id FROM @FertilizerIds)                                                                     
                                        WHERE PV.Plot.DomainId = @DomainId)
                                        ) 
                       ) ";
		}

		/// <summary>
		/// Returns query to return farmIds affected by GrowthStage update
		/// </summary>
		/// <returns>query to return farmIds affected by GrowthStage update</returns>
		private static string GetFarmIdsAffectedByGrowthStageQuery()
		{
			// A farm matches when one of its plots has a support with an ActionSupport whose
			// growth stage is in @GrowthStageIds, and that plot's ferti plot has an open advice of
			// the given kind for the same harvest year and farm.
			return @" ( PV.Farm.FarmId IN (
                                        (SELECT PV.Plot.FarmId 
                                         FROM PV.Plot
                                            INNER JOIN PV.Support ON PV.Plot.SupportId = PV.Support.Id AND PV.Plot.DomainId = PV.Support.DomainId
                                            INNER JOIN PV.FertiPlot ON (PV.Plot.Id = PV.FertiPlot.PlotId AND PV.Plot.DomainId = PV.FertiPlot.DomainId)
                                            INNER JOIN PV.Advice ON (PV.FertiPlot.DomainId = PV.Advice.DomainId AND PV.FertiPlot.HarvestYearId = PV.Advice.HarvestYearId AND PV.FertiPlot.FarmId = PV.Advice.FarmId AND PV.Advice.IsClosed <> 1 AND PV.Advice.AdviceKindId = @AdviceKindId)		                                             
                                            INNER JOIN PV.ActionSupport ON PV.Support.Id = PV.ActionSupport.SupportId AND PV.Support.DomainId = PV.ActionSupport.DomainId AND PV.ActionSupport.GrowthStageId IN (SELECT Id FROM @GrowthStageIds) 
                                         WHERE PV.Plot.DomainId = @DomainId)
                                         ) 
                        ) ";
		}

		/// <summary>
		/// Returns query to return farmIds affected by Plot update
		/// </summary>
		/// <returns> query to return farmIds affected by Plot update</returns>
		private static string GetFarmIdsAffectedByPlotQuery()
		{
			// Maps changed plot ids to their owning farms within the domain, without any advice or
			// harvest year condition.
			return @" ( PV.Farm.FarmId IN (
                                            SELECT PV.Plot.FarmId 
                                            FROM PV.Plot
                                            WHERE PV.Plot.DomainId = @DomainId
                                            AND PV.Plot.Id IN (SELECT Id FROM @PlotIds)
                                            ) 
                        ) ";
		}

		/// <summary>
		/// Returns query to return farmIds affected by FertiPlot update
		/// </summary>
		/// <returns> query to return farmIds affected by FertiPlot update</returns>
		private static string GetFarmIdsAffectedByFertiPlotQuery()
		{
			// Maps changed ferti plot ids to their farms within the domain; unlike the variety and
			// crop predicates, this one does not require an open advice.
			return @" ( PV.Farm.FarmId IN (
                                            SELECT PV.FertiPlot.FarmId 
                                            FROM PV.FertiPlot
                                            WHERE PV.FertiPlot.DomainId = @DomainId
                                            AND PV.FertiPlot.Id IN (SELECT Id FROM @FertiPlotIds)
                                            ) 
                        ) ";
		}

		/// <summary>
		/// Returns query to return farmIds affected by Farm update
		/// </summary>
		/// <returns> query to return farmIds affected by Farm update</returns>
		private static string GetFarmIdsAffectedByFarmQuery()
		{
			// The farm ids are tested directly against @FarmIds, with no subquery; the outer query
			// still restricts matches to the current domain.
			return	"  ( PV.Farm.FarmId IN (SELECT Id FROM @FarmIds)) ";
		}

		/// <summary>
		/// Returns query to return farmIds affected by BuryingMode update
		/// </summary>
		/// <returns>query to return farmIds affected by BuryingMode update</returns>
		private static string GetFarmIdsAffectedByBuryingModeQuery()
		{
			// Two branches are combined with UNION. The first finds actions attached to an open
			// advice of the farm's ferti plot whose burying mode is in @BurryingModeIds. The
			// second finds actions with no advice (AdviceId is null), reached through the
			// ActionSupport rows of the plot's support, with a burying mode in the same list.
			return @" ( PV.Farm.FarmId IN (
                                       (SELECT PV.Plot.FarmId 
                                            FROM PV.Plot
                                            INNER JOIN PV.FertiPlot ON (PV.Plot.Id = PV.FertiPlot.PlotId 
                                                AND PV.Plot.DomainId = PV.FertiPlot.DomainId)
                                            INNER JOIN PV.Advice ON (PV.FertiPlot.DomainId = PV.Advice.DomainId 
                                                AND PV.FertiPlot.HarvestYearId = PV.Advice.HarvestYearId 
                                                AND PV.FertiPlot.FarmId = PV.Advice.FarmId 
                                                AND PV.Advice.IsClosed <> 1
                                                AND PV.Advice.AdviceKindId = @AdviceKindId)		                                             
                                            INNER JOIN PV.Action ON PV.Action.AdviceId = PV.Advice.Id 
                                                AND PV.Action.DomainId = PV.Advice.DomainId 
                                                AND PV.Action.BurryingModeId IN (SELECT Id FROM @BurryingModeIds) 
                                            WHERE PV.Plot.DomainId = @DomainId)

                                        UNION

                                        (SELECT PV.Plot.FarmId 
                                            FROM PV.Plot
                                            INNER JOIN PV.ActionSupport ON (PV.Plot.SupportId = PV.ActionSupport.SupportId 
                                                AND PV.Plot.DomainId = PV.ActionSupport.DomainId)		                                             
                                            INNER JOIN PV.Action ON (PV.Action.Id = PV.ActionSupport.ActionId AND 
                                                PV.Action.DomainId = PV.ActionSupport.DomainId AND
                                                PV.Action.BurryingModeId IN (SELECT Id FROM @BurryingModeIds)  AND
                                                PV.Action.AdviceId is null)  
                                            WHERE PV.Plot.DomainId = @DomainId)
                                        ) 
                       ) ";
		}
	}
}
