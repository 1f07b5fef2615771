/*
 * Reads and writes other credit and cost entries in PV.OtherCreditCost and their plot supports in
 * PV.OtherCreditCostSupport, always scoped by the current domain id. Add, update and delete run
 * the parent statements, the support statements and InvalidateEconomic on one session's
 * connection, and each step runs only while the BusinessResult is still successful. Each session
 * is completed only when its result is still successful. Support surfaces are multiplied by the
 * hectare unit's conversion factor when saved and divided by it when loaded. Loading builds its
 * SQL from an optional filter, then attaches supports and sums each entry's TotalSurface.
 */
using Lanlavik.Data;
using Lanlavik.Data.SqlClient;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.DalTools;
using Lanlavik.PV.Common.BusinessFilter;
using Lanlavik.PV.Common.Economic.OtherCreditCost;
using Lanlavik.PV.Common.List.Unit;
using Lanlavik.PV.Common.Parcels;
using Lanlavik.PV.Common.Settings;
using Lanlavik.PV.Common.Threshold;
using Lanlavik.PV.Engine.Economic;
using Microsoft.Data.SqlClient;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Lanlavik.PV.Core.Economic.OtherCreditCost
{
	using OtherCreditCost = Lanlavik.PV.Common.Economic.OtherCreditCost.OtherCreditCost;

	/// <summary>
	/// All members are static. The connection comes from the caller when given, and the nested
	/// helpers reuse the outer session's connection so their statements run on it.
	/// </summary>
	public static class OtherCreditCostDalService
	{
		#region service methods

		/// <summary>
		/// Inserts the given costs, then their supports, then invalidates economic data for their
		/// farm and harvest-year pairs, all on one session's connection. A null collection is
		/// rejected by CheckNullParameter. The returned result merges the support insert and
		/// invalidation outcomes, and the session completes only if all of them succeeded.
		/// </summary>
		public static BusinessResult AddOtherCreditCosts(OtherCreditCostCollection otherCreditCosts, ConnectBase connect = null)
		{
			ParameterHelper.CheckNullParameter(otherCreditCosts, "OtherCreditCosts");
			BusinessResult br = new BusinessResult();
			using (DataAccessSession<SqlDataExceptionHandlerOtherCreditCost> session = new DataAccessSession<SqlDataExceptionHandlerOtherCreditCost>(connect, br))
			{
				// Each non-null cost in the collection becomes one row here. Null entries are
				// skipped here and in AddOtherCreditCostSupports.
				string commandText = @"INSERT INTO PV.OtherCreditCost 
								(Id, DomainId, HarvestYearId, ThirdId, FarmId, EconomicItemId, InputDate, Description, TotalAmount, OrderDate) 
								VALUES (@Id, @DomainId, @HarvestYearId, @ThirdId, @FarmId, @EconomicItemId, @InputDate, @Description, @TotalAmount, @OrderDate);";

				// The domain id comes from the current context, not from the cost objects, so
				// every row is written to the caller's domain.
				int domainId = SqlQueryService.GetCurrentDomainId();

				foreach (OtherCreditCost otherCreditCost in otherCreditCosts)
				{
					if (otherCreditCost != null)
					{
						using (DataAccessCommand cmd = session.CreateSqlCommand(commandText))
						{
							cmd.SetParam("@DomainId", domainId);
							cmd.SetParam("@Id", otherCreditCost.Id);
							cmd.SetParam("@HarvestYearId", otherCreditCost.HarvestYearId);
							cmd.SetParam("@ThirdId", otherCreditCost.ThirdId);
							cmd.SetParam("@FarmId", otherCreditCost.FarmId);
							cmd.SetParam("@EconomicItemId", otherCreditCost.EconomicItemId);
							cmd.SetParam("@InputDate", otherCreditCost.InputDate);
							cmd.SetParam("@Description", otherCreditCost.Description);
							cmd.SetParam("@TotalAmount", otherCreditCost.TotalAmount);
							cmd.SetParam("@OrderDate", otherCreditCost.OrderDate);
							cmd.ExecuteNonQuery();
						}
					}
				}

				// Supports are inserted after the parent rows so each support's OtherCreditCostId
				// refers to a row that already exists on this connection.
				BusinessResult tempBr = AddOtherCreditCostSupports(otherCreditCosts, session.Connection);
				br.Merge(tempBr);
				// Invalidation writes into br directly, so its errors land in the same result
				// checked below.
				InvalidateEconomic(otherCreditCosts, session.Connection, br);

				if (br.IsSuccess)
				{
					session.Complete();
				}
			}
			return br;
		}

		/// <summary>
		/// Inserts one PV.OtherCreditCostSupport row per non-null support of every non-null cost.
		/// The plot's SupportId is looked up from PlotId inside the insert itself, within the
		/// current domain.
		/// </summary>
		private static BusinessResult AddOtherCreditCostSupports(OtherCreditCostCollection otherCreditCosts, ConnectBase connect)
		{
            ParameterHelper.CheckNullParameter(otherCreditCosts, "otherCreditCosts");

			string commandText = @"
INSERT INTO PV.OtherCreditCostSupport (OtherCreditCostId, SupportId, DomainId, Surface, SupportOrder) 
VALUES (
    @OtherCreditCostId, 
    (SELECT SupportId FROM PV.Plot WHERE PV.Plot.DomainId = @DomainId AND PV.Plot.Id = @PlotId),
    @DomainId, 
    @Surface, 
    @SupportOrder
);";

            BusinessResult br = new BusinessResult();
            // Stays 1 when no hectare unit is loaded, so surfaces are then stored unchanged.
            decimal conversion = decimal.One;
			// Shared by all costs in the call and not reset per cost. If cost A holds two supports
			// and cost B one, they get SupportOrder 0, 1 and 2. Order within each cost still
			// increases, and that is what the load query sorts on.
			int supportIndex = 0;

			using (DataAccessSession<SqlDataExceptionHandlerOtherCreditCostSupport> session = new DataAccessSession<SqlDataExceptionHandlerOtherCreditCostSupport>(connect, br))
			{
				Unit unit = LoadUnitService.LoadPlotKindSurfaceUnit(PlotKindSurfaceUnitType.Ha, session.Connection, out BusinessResult unitBr);
				if (unit is not null)
				{
					conversion = unit.Conversion;
				}

				int domainId = SqlQueryService.GetCurrentDomainId();

				foreach (OtherCreditCost otherCreditCost in otherCreditCosts)
				{
					foreach (OtherCreditCostSupport support in otherCreditCost?.OtherCreditCostSupports ?? Enumerable.Empty<OtherCreditCostSupport>())
					{
						if (support != null)
						{
							using (DataAccessCommand cmd = session.CreateSqlCommand(commandText))
							{
								cmd.SetParam("@OtherCreditCostId", otherCreditCost.Id);
								cmd.SetParam("@PlotId", support.PlotId);
								cmd.SetParam("@DomainId", domainId);
								// The stored surface is the entered surface times the conversion,
								// and LoadOtherCreditCostSupports divides it back. With conversion
								// 100, a surface of 2.5 is stored as 250 and read as 250 / 100 =
								// 2.5.
								cmd.SetParam("@Surface", support.Surface * conversion);
								cmd.SetParam("@SupportOrder", supportIndex);
								cmd.ExecuteNonQuery();
							}
							// Counted only for supports that were inserted, so null entries leave
							// no gap in the order.
							supportIndex++;
						}
					}
				}
                if (br.IsSuccess)
				{
					session.Complete();
				}
			}
			return br;
		}

		/// <summary>
		/// Removes every support row belonging to the listed costs in the current domain with one
		/// statement, passing the ids as a table-valued parameter.
		/// </summary>
		private static BusinessResult DeleteOtherCreditCostSupports(List<Guid> otherCreditCostIds, ConnectBase connect)
		{
			ParameterHelper.CheckNullParameter(otherCreditCostIds, "otherCreditCostIds");
			BusinessResult br = new BusinessResult();

			using (DataAccessSession<SqlDataExceptionHandlerOtherCreditCostSupport> session = new DataAccessSession<SqlDataExceptionHandlerOtherCreditCostSupport>(connect, br))
			{
				int domainId = SqlQueryService.GetCurrentDomainId();

				string commandText = @"DELETE PV.OtherCreditCostSupport 
										FROM PV.OtherCreditCostSupport 
										WHERE PV.OtherCreditCostSupport.OtherCreditCostId in (SELECT Id FROM @OtherCreditCostIds)
										AND PV.OtherCreditCostSupport.DomainId = @DomainId;";

				using (DataAccessCommand cmd = session.CreateSqlCommand(commandText))
				{
					cmd.SetParam("@DomainId", domainId);
					cmd.Parameters.Add(SqlQueryService.CreateGuidTableParameter("@OtherCreditCostIds", otherCreditCostIds));
					cmd.ExecuteNonQuery();
				}
                if (br.IsSuccess)
				{
					session.Complete();
				}
			}

			return br;
		}

		/// <summary>
		/// Deletes the listed costs and their supports. An empty list opens no session and returns
		/// a new, successful result.
		/// </summary>
		public static BusinessResult DeleteOtherCreditCosts(List<Guid> otherCreditCostIds, ConnectBase connect = null)
		{
			ParameterHelper.CheckNullParameter(otherCreditCostIds, "otherCreditCostIds");
			BusinessResult br = new BusinessResult();

			if (otherCreditCostIds.Any())
			{
				using (DataAccessSession<SqlDataExceptionHandlerOtherCreditCost> session = new DataAccessSession<SqlDataExceptionHandlerOtherCreditCost>(connect, br))
				{
					// Must run before the deletes: this overload reads FarmId and HarvestYearId
					// from the stored PV.OtherCreditCost rows, which would be gone afterwards.
					InvalidateEconomic(otherCreditCostIds, session.Connection, br);
					if (br.IsSuccess)
					{
						// Child support rows are removed before their parent rows.
						BusinessResult br2 = DeleteOtherCreditCostSupports(otherCreditCostIds, session.Connection);
						br.Merge(br2);
					}
					if (br.IsSuccess)
					{
						int domainId = SqlQueryService.GetCurrentDomainId();
						string commandText = @"DELETE PV.OtherCreditCost 
											FROM PV.OtherCreditCost 
											WHERE PV.OtherCreditCost.Id in (SELECT Id FROM @OtherCreditCostIds)
											AND PV.OtherCreditCost.DomainId = @DomainId;";
						using (DataAccessCommand cmd = session.CreateSqlCommand(commandText))
						{
							cmd.SetParam("@DomainId", domainId);
							cmd.Parameters.Add(SqlQueryService.CreateGuidTableParameter("@OtherCreditCostIds", otherCreditCostIds));
							cmd.ExecuteNonQuery();
						}
					}

                    if (br.IsSuccess)
					{
						session.Complete();
					}
				}
			}

			return br;
		}

		/// <summary>
		/// Rewrites the given costs. It loads their stored versions, invalidates both old and new
		/// farm and harvest-year pairs, and deletes all their supports. It then updates the parent
		/// columns and re-inserts supports from the collection, so supports are replaced rather
		/// than merged.
		/// </summary>
		public static BusinessResult UpdateOtherCreditCosts(OtherCreditCostCollection otherCreditCosts, ConnectBase connect = null)
		{
			ParameterHelper.CheckNullParameter(otherCreditCosts, "otherCreditCosts");

			BusinessResult br = new BusinessResult();

			using (DataAccessSession<SqlDataExceptionHandlerOtherCreditCost> session = new DataAccessSession<SqlDataExceptionHandlerOtherCreditCost>(connect, br))
			{
				// Null entries are dropped here and in the update loop. The whole collection,
				// nulls included, still goes to InvalidateEconomic and AddOtherCreditCostSupports,
				// which skip nulls themselves.
				List<Guid> otherCreditCostIds = otherCreditCosts.Where(item => item != null).Select(item => item.Id).ToList();
				BusinessResult<OtherCreditCostCollection> tempValue = LoadOtherCreditCosts(otherCreditCostIds, LoadingLevel.Detail, null, session.Connection);
				br.Merge(tempValue);
				if (br.IsSuccess)
				{
					// Concatenating stored and new versions covers a changed farm or year: moving
					// a cost from farm F1 to F2 invalidates both (F1, year) and (F2, year).
					InvalidateEconomic(otherCreditCosts.Concat(tempValue.Value), session.Connection, br);
				}
				if (br.IsSuccess)
				{
					BusinessResult tempBr = DeleteOtherCreditCostSupports(otherCreditCostIds, session.Connection);
					br.Merge(tempBr);
				}
				if (br.IsSuccess)
				{
					int domainId = SqlQueryService.GetCurrentDomainId();
					string commandText = @"UPDATE PV.OtherCreditCost 
					    SET HarvestYearId = @HarvestYearId
						    ,ThirdId = @ThirdId
						    ,FarmId = @FarmId
						    ,EconomicItemId = @EconomicItemId
						    ,InputDate = @InputDate
						    ,Description = @Description
						    ,TotalAmount = @TotalAmount
					    WHERE PV.OtherCreditCost.DomainId = @DomainId AND PV.OtherCreditCost.Id = @OtherCreditCostId;";
					foreach (OtherCreditCost otherCreditCost in otherCreditCosts)
					{
						if (otherCreditCost != null)
						{
							using (DataAccessCommand cmd = session.CreateSqlCommand(commandText))
							{
								cmd.SetParam("@DomainId", domainId);
								cmd.SetParam("@HarvestYearId", otherCreditCost.HarvestYearId);
								cmd.SetParam("@ThirdId", otherCreditCost.ThirdId);
								cmd.SetParam("@FarmId", otherCreditCost.FarmId);
								cmd.SetParam("@EconomicItemId", otherCreditCost.EconomicItemId);
								cmd.SetParam("@InputDate", otherCreditCost.InputDate);
								cmd.SetParam("@Description", otherCreditCost.Description);
								cmd.SetParam("@TotalAmount", otherCreditCost.TotalAmount);
								cmd.SetParam("@OtherCreditCostId", otherCreditCost.Id);
								cmd.ExecuteNonQuery();
							}
						}
					}
					if (br.IsSuccess)
					{
						// Re-adding after the update numbers SupportOrder again from 0 across this
						// call's supports.
						BusinessResult br2 = AddOtherCreditCostSupports(otherCreditCosts, session.Connection);
						br.Merge(br2);
					}

                    if (br.IsSuccess)
					{
						session.Complete();
					}
				}
			}
			return br;
		}

		/// <summary>
		/// Loads costs either by id list or by filter, chosen by loadingLevel: LoadingLevel.Filter
		/// requires a filter, and every other level requires the id list. The threshold is read
		/// first, and if that yields violations the method returns null instead of a result.
		/// Otherwise it builds the query, binds parameters, reads rows, attaches supports and sums
		/// TotalSurface per cost.
		/// </summary>
		public static BusinessResult<OtherCreditCostCollection> LoadOtherCreditCosts(List<Guid> otherCreditCostIds,
			LoadingLevel loadingLevel, OtherCreditCostFilter filter, ConnectBase connect = null)
		{
			ParameterHelper.CheckNullParameter(loadingLevel, "loadingLevel");

			if (loadingLevel == LoadingLevel.Filter)
			{
				ParameterHelper.CheckNullParameter(filter, "filter");
			}
			else
			{
				ParameterHelper.CheckNullParameter(otherCreditCostIds, "otherCreditCostIds");
			}

			OtherCreditCostCollection otherCreditCosts = null;
			BusinessResult<OtherCreditCostCollection> br = new BusinessResult<OtherCreditCostCollection>();
            BusinessResult tempBr = new BusinessResult();
            // Read on the caller's connection before the session opens. It is used only when the
            // filter asks to respect it.
            int threshold = ThresholdService.GetThresholdValue(ThresholdConcept.OtherCreditCost, connect, tempBr);
            br.Merge(tempBr); 
            if (br.HasViolations())
			{
				return null;
			}

			using (DataAccessSession<SqlDataExceptionHandlerOtherCreditCost> session = new DataAccessSession<SqlDataExceptionHandlerOtherCreditCost>(connect, br))
			{
				int domainId = SqlQueryService.GetCurrentDomainId();
				int lanlavikDomainId = SqlQueryService.GetLanlavikDomainId();
				// BuildLoadQuery must run before the parameters are bound. For ForNumberDays it
				// writes StartingFilterDate and EndingFilterDate on the filter, and the dates
				// bound below are those written values.
				string commandText = BuildLoadQuery(filter, loadingLevel);

				using (DataAccessCommand cmd = session.CreateSqlCommand(commandText))
				{
					cmd.SetParam("@DomainId", domainId);
					cmd.SetParam("@LanlavikDomainId", lanlavikDomainId);

					if (loadingLevel == LoadingLevel.Filter)
					{
						// Category and date parameters are bound in more cases than the query text
						// refers to them. For example, the category id is bound for any category
						// but used only for Cost and OtherCredit.
						if (filter.OtherCreditCostCategoryKind != OtherCreditCostCategoryKind.None)
						{
							cmd.SetParam("@OtherCreditCostCategoryId", (int)filter.OtherCreditCostCategoryKind);
						}
						if (filter.DefaultFilterSettings != null)
						{
							cmd.SetParam("@HarvestYearId", filter.DefaultFilterSettings.HarvestYearId);
							cmd.Parameters.Add(SqlQueryService.CreateGuidTableParameter("@FarmIds", filter.DefaultFilterSettings.FarmIds));
						}
						// LastOtherCreditCost uses TOP and ORDER BY instead of a date range, so no
						// dates are bound for it.
						if (filter.PeriodKind != OtherCreditCostPeriodKind.None
							&& filter.PeriodKind != OtherCreditCostPeriodKind.LastOtherCreditCost)
						{
							cmd.SetParam("@StartingDate", filter.StartingFilterDate);
							cmd.SetParam("@EndingDate", filter.EndingFilterDate);
						}
						if (filter.OtherCreditCostKindIds.IsNotNullOrEmpty())
						{
							cmd.Parameters.Add(SqlQueryService.CreateGuidTableParameter("@EconomicItemIds", filter.OtherCreditCostKindIds));
						}
						if (filter.ThirdIds.IsNotNullOrEmpty())
						{
							cmd.Parameters.Add(SqlQueryService.CreateGuidTableParameter("@ThirdIds", filter.ThirdIds));
						}
						if (filter.PlotIds.IsNotNullOrEmpty())
						{
							cmd.Parameters.Add(SqlQueryService.CreateGuidTableParameter("@PlotIds", filter.PlotIds));
						}
					}
					else
					{
						cmd.Parameters.Add(SqlQueryService.CreateGuidTableParameter("@OtherCreditCostIds", otherCreditCostIds));
					}

					using (DataAccessReaderResult readerResult = cmd.ExecuteReader())
					{
						otherCreditCosts = new OtherCreditCostCollection();
						while (readerResult.Read())
						{
							OtherCreditCost otherCreditCost = new OtherCreditCost();
							otherCreditCost.Id = readerResult.GetGuidValue("Id");
							otherCreditCost.HarvestYearId = readerResult.GetGuidValue("HarvestYearId");
							otherCreditCost.ThirdId = readerResult.GetNullableValue<Guid>("ThirdId");
							otherCreditCost.FarmId = readerResult.GetGuidValue("FarmId");
							otherCreditCost.EconomicItemId = readerResult.GetGuidValue("EconomicItemId");
							otherCreditCost.InputDate = readerResult.GetValue<DateTime>("InputDate");
							otherCreditCost.Description = readerResult.GetStringValue("Description");
							otherCreditCost.TotalAmount = readerResult.GetValue<decimal>("TotalAmount");
							otherCreditCost.OrderDate = readerResult.GetValue<DateTime>("OrderDate");
							// Zero holds until supports are attached below. It stays zero if the
							// threshold check returns early.
							otherCreditCost.TotalSurface = decimal.Zero;

							otherCreditCosts.Add(otherCreditCost);
						}
					}
				}

				// Applies only when a filter is given and RespectThreshold is set. With a
				// threshold of 500 and 501 rows, the error is added and the method returns before
				// supports are loaded and before br.Value is assigned, so the caller receives no
				// collection.
				if (filter is not null && filter.RespectThreshold && otherCreditCosts.Count > threshold)
				{
					br.AddError(BusinessErrorKindsPV.Rule.HasTooManyItems, string.Empty);
					if (br.IsSuccess)
					{
						session.Complete();
					}
					return br;
				}

				// Supports for all loaded ids are fetched in one query and then assigned to each
				// cost. Costs without rows get an empty list.
				Dispatch(otherCreditCosts, LoadOtherCreditCostSupports(otherCreditCosts, session.Connection, br));

				foreach (OtherCreditCost otherCreditCost in otherCreditCosts)
				{
					// Sums surfaces already divided by the conversion factor, so TotalSurface is
					// in the same unit as each support's Surface. An empty list sums to zero.
					otherCreditCost.TotalSurface = otherCreditCost.OtherCreditCostSupports.Sum(item => item.Surface);
				}

				if (br.IsSuccess)
				{
					session.Complete();
				}
			}
			br.Value = otherCreditCosts;
			return br;
		}

		/// <summary>
		/// Assembles the SELECT text piece by piece from the filter and loading level. Only the TOP
		/// count is written as a literal; every other value is left to parameters bound by
		/// LoadOtherCreditCosts. As a side effect it sets the filter's date range for
		/// ForNumberDays.
		/// </summary>
		private static string BuildLoadQuery(OtherCreditCostFilter filter, LoadingLevel loadingLevel)
		{
			string commandText = @"SELECT ";

			if (filter is not null && loadingLevel == LoadingLevel.Filter)
			{
				if (filter.PeriodKind == OtherCreditCostPeriodKind.LastOtherCreditCost)
				{
					if (filter.LastOtherCreditCost is not null)
					{
						// Together with the ORDER BY added at the end, this keeps the newest
						// entries. A LastOtherCreditCost of 5 yields SELECT TOP 5 ... ORDER BY
						// InputDate DESC, which returns the five latest by InputDate.
						commandText += " TOP " + filter.LastOtherCreditCost.ToString();
					}
				}
			}

			commandText += @" PV.OtherCreditCost.Id
						, PV.OtherCreditCost.HarvestYearId
						, PV.OtherCreditCost.ThirdId
						, PV.OtherCreditCost.FarmId
						, PV.OtherCreditCost.EconomicItemId
						, PV.OtherCreditCost.InputDate
						, PV.OtherCreditCost.Description
						, PV.OtherCreditCost.TotalAmount
                        , PV.OtherCreditCost.OrderDate";

			commandText += "	FROM PV.OtherCreditCost";

			if (filter is not null)
			{
				if (filter.OtherCreditCostCategoryKind == OtherCreditCostCategoryKind.Cost
                    || filter.OtherCreditCostCategoryKind == OtherCreditCostCategoryKind.OtherCredit)
				{
					// The join is added only for the Cost and OtherCredit categories. It matches
					// kinds from the current domain or the Lanlavik domain. Every other category,
					// Operation included, adds no category condition.
					commandText += @" INNER JOIN PV.OtherCreditCostKind ON (PV.OtherCreditCost.EconomicItemId = PV.OtherCreditCostKind.EconomicItemId
            				AND (PV.OtherCreditCostKind.DomainId = @DomainId OR PV.OtherCreditCostKind.DomainId = @LanlavikDomainId)) ";
				}
			}

			if (loadingLevel == LoadingLevel.Filter)
			{
				// Filter queries always restrict to the current domain, and each condition below
				// is appended with AND.
				commandText += @" WHERE PV.OtherCreditCost.DomainId = @DomainId ";

				if (filter is not null)
				{
					if (filter.OtherCreditCostCategoryKind == OtherCreditCostCategoryKind.Cost
						|| filter.OtherCreditCostCategoryKind == OtherCreditCostCategoryKind.OtherCredit)
					{
						commandText += @" AND PV.OtherCreditCostKind.OtherCreditCostCategoryId = @OtherCreditCostCategoryId";
					}
				}

				if (filter is not null)
				{
					if (filter.DefaultFilterSettings != null)
					{
						// @HarvestYearId is bound whenever DefaultFilterSettings exists, but the
						// condition appears only when the id is set, so an empty id matches every
						// harvest year.
						if (!GuidHelper.IsNullOrEmpty(filter.DefaultFilterSettings.HarvestYearId))
						{
							commandText += @" AND PV.OtherCreditCost.HarvestYearId = @HarvestYearId";
						}
						if (filter.DefaultFilterSettings.FarmIds != null && filter.DefaultFilterSettings.FarmIds.Any())
						{
							commandText += @" AND PV.OtherCreditCost.FarmId IN (SELECT Id FROM @FarmIds)";
						}
					}

					if (filter.PeriodKind == OtherCreditCostPeriodKind.ForNumberDays)
					{
						// The range ends now and starts ForNumberDays earlier: with 30, the window
						// is the last 30 days up to the current time. Zero clears both dates,
						// which drops the date condition below.
						if (filter.ForNumberDays != 0)
						{
							filter.EndingFilterDate = DateTime.Now;
							filter.StartingFilterDate = DateTime.Now.AddDays(-filter.ForNumberDays);
							// Keeps the start within the range of SQL Server's datetime type when
							// a very large day count is given.
							if (filter.StartingFilterDate < new DateTime(1753, 1, 2))
							{
								filter.StartingFilterDate = new DateTime(1753, 1, 2);
							}
						}
						else
						{
							filter.StartingFilterDate = null;
							filter.EndingFilterDate = null;
						}
					}

                    if (filter.PeriodKind == OtherCreditCostPeriodKind.ForNumberDays
						|| filter.PeriodKind == OtherCreditCostPeriodKind.Date)
					{
						// Either bound may be missing, which leaves that side of the range open.
						if (filter.StartingFilterDate is not null)
						{
							commandText += @" AND @StartingDate <= PV.OtherCreditCost.InputDate";
						}
						if (filter.EndingFilterDate is not null)
						{
							commandText += @" AND PV.OtherCreditCost.InputDate <= @EndingDate";
						}
					}

					if (filter.OtherCreditCostKindIds != null && filter.OtherCreditCostKindIds.Any())
					{
						commandText += @" AND PV.OtherCreditCost.EconomicItemId IN (SELECT Id FROM @EconomicItemIds)";
					}

					if (filter.ThirdIds != null && filter.ThirdIds.Any())
					{
						commandText += @" AND PV.OtherCreditCost.ThirdId IN (SELECT Id FROM @ThirdIds)";
					}

					if (filter.PlotIds != null && filter.PlotIds.Any())
					{
						// A cost matches when at least one of its supports sits on a listed plot.
						// The support is linked to the plot by SupportId within the same domain.
						commandText += @" AND EXISTS
                                    (SELECT 1
                                    FROM PV.OtherCreditCostSupport
                                    INNER JOIN PV.Plot ON (PV.OtherCreditCostSupport.SupportId = PV.PLot.SupportId AND PV.OtherCreditCostSupport.DomainId = PV.Plot.DomainId)
                                    WHERE PV.OtherCreditCostSupport.OtherCreditCostId = PV.OtherCreditCost.Id
                                    AND PV.OtherCreditCostSupport.DomainId = @DomainId
                                    AND PV.Plot.Id IN (SELECT Id FROM @PlotIds))";
					}

					if (filter.PeriodKind == OtherCreditCostPeriodKind.LastOtherCreditCost)
					{
						if (filter.LastOtherCreditCost != null)
						{
							commandText += @" ORDER BY PV.OtherCreditCost.InputDate DESC ";
						}
					}
				}
			}
			else
			{
				// Id-based loads select the listed ids. An id with no stored row simply produces
				// no row.
				commandText += @" WHERE PV.OtherCreditCost.Id IN (SELECT Id From @OtherCreditCostIds)";
			}

			commandText += ";";

			return commandText;
		}

		/// <summary>
		/// Returns supports grouped by cost id for the given costs. The join with PV.Plot maps each
		/// SupportId back to a PlotId, so a support whose SupportId matches no plot in the domain
		/// is not returned. Rows come ordered by cost and SupportOrder, so each list keeps its
		/// saved order.
		/// </summary>
		private static Dictionary<Guid, List<OtherCreditCostSupport>> LoadOtherCreditCostSupports(OtherCreditCostCollection otherCreditCosts, ConnectBase connect
            , BusinessResult br)
		{
			Dictionary<Guid, List<OtherCreditCostSupport>> results = new Dictionary<Guid, List<OtherCreditCostSupport>>();

			using (DataAccessSession<SqlDataExceptionHandlerOtherCreditCostSupport> session = new DataAccessSession<SqlDataExceptionHandlerOtherCreditCostSupport>(connect, br))
			{
				// This is the same hectare unit used when saving, so the division below undoes the
				// multiplication. The factor stays 1 when no unit is returned.
				Unit unit = LoadUnitService.LoadPlotKindSurfaceUnit(PlotKindSurfaceUnitType.Ha, connect, out BusinessResult tempBr);
                br.Merge(tempBr);
				decimal conversion = decimal.One;
				if (unit is not null)
				{
					conversion = unit.Conversion;
				}

				string commandText = @"
SELECT 
    PV.OtherCreditCostSupport.OtherCreditCostId,
	PV.OtherCreditCostSupport.Surface,
    PV.Plot.Id As PlotId
FROM @OtherCreditCostIds Ids
    INNER JOIN PV.OtherCreditCostSupport ON PV.OtherCreditCostSupport.OtherCreditCostId = Ids.Id
        INNER JOIN PV.Plot ON (PV.OtherCreditCostSupport.SupportId = PV.Plot.SupportId and PV.OtherCreditCostSupport.DomainId = PV.Plot.DomainId)
WHERE 
    PV.OtherCreditCostSupport.DomainId = @DomainId
ORDER BY 
    PV.OtherCreditCostSupport.OtherCreditCostId, 
    PV.OtherCreditCostSupport.SupportOrder
;";

				using (DataAccessCommand cmd = session.CreateSqlCommand(commandText))
				{
					cmd.SetParam("@DomainId", SqlQueryService.GetCurrentDomainId());
					cmd.Parameters.Add(SqlQueryService.CreateGuidTableParameter("@OtherCreditCostIds", otherCreditCosts.Select(item => item.Id)));

					using (DataAccessReaderResult readerResult = cmd.ExecuteReader())
					{
						while (readerResult.Read())
						{
							Guid otherCreditCostId = readerResult.GetGuidValue("OtherCreditCostId");
							// The first row for a cost creates its list, and later rows append to
							// it.
							if (!results.TryGetValue(otherCreditCostId, out List<OtherCreditCostSupport> otherCreditCostSupports))
							{
								otherCreditCostSupports = new List<OtherCreditCostSupport>();
								results.Add(otherCreditCostId, otherCreditCostSupports);
							}

							OtherCreditCostSupport support = new OtherCreditCostSupport();
							decimal surface = readerResult.GetValue<decimal>("Surface");
							surface /= conversion;
							support.Surface = surface;
							support.PlotId = readerResult.GetGuidValue("PlotId");

							otherCreditCostSupports.Add(support);
						}
					}
				}

                if (br.IsSuccess)
				{
					session.Complete();
				}
			}

			return results;
		}

		/// <summary>
		/// Assigns each cost its list from the dictionary, or an empty one, so afterwards
		/// OtherCreditCostSupports is non-null for every cost passed in.
		/// </summary>
		private static void Dispatch(IEnumerable<OtherCreditCost> otherCreditCosts, Dictionary<Guid, List<OtherCreditCostSupport>> supports)
		{
			foreach (OtherCreditCost item in otherCreditCosts)
			{
				if (supports.TryGetValue(item.Id, out List<OtherCreditCostSupport> itemSupports))
				{
					item.OtherCreditCostSupports = itemSupports;
				}
				else
				{
					item.OtherCreditCostSupports = new List<OtherCreditCostSupport>();
				}
			}
		}

		/// <summary>
		/// Finds costs linked to the given plots, invalidates their farm and harvest-year pairs,
		/// then deletes every support row whose SupportId is in supportIds. It does nothing when
		/// businessResult already holds a failure or supportIds is empty. It reports through
		/// businessResult instead of returning a result.
		/// </summary>
		public static void DeleteSupportsAndInvalidateEconomicItemValue(HashSet<Guid> supportIds, HashSet<Guid> plotIds, ConnectBase connect, BusinessResult businessResult)
		{
			if (!businessResult.IsSuccess)
			{
				return;
			}

			if (supportIds.Count == 0)
			{
				return;
			}

			using (DataAccessSession<SqlDataExceptionHandlerOtherCreditCostSupport> session = new DataAccessSession<SqlDataExceptionHandlerOtherCreditCostSupport>(connect, businessResult))
			{
				// The load must come before the delete, since its plot condition finds costs
				// through the support rows removed below. The Operation category adds no category
				// join, and a null DefaultFilterSettings adds no farm or harvest-year restriction.
				BusinessResult<OtherCreditCostCollection> tempTvalue = LoadOtherCreditCosts(null, LoadingLevel.Filter, new OtherCreditCostFilter()
				{
					OtherCreditCostCategoryKind = OtherCreditCostCategoryKind.Operation,
					PlotIds = new List<Guid>(plotIds),
					DefaultFilterSettings = null
				}, session.Connection);
                businessResult.Merge(tempTvalue ); 
                if (tempTvalue.IsSuccess)
				{
					InvalidateEconomic(tempTvalue.Value, session.Connection, businessResult);
				}

				int domainId = SqlQueryService.GetCurrentDomainId();
				string commandText = @"DELETE PV.OtherCreditCostSupport 
										FROM PV.OtherCreditCostSupport 
										WHERE PV.OtherCreditCostSupport.SupportId in (SELECT Id FROM @SupportIds)
										AND PV.OtherCreditCostSupport.DomainId = @DomainId;";

				using (DataAccessCommand cmd = session.CreateSqlCommand(commandText))
				{
					cmd.SetParam("@DomainId", domainId);
					cmd.Parameters.Add(SqlQueryService.CreateGuidTableParameter("@SupportIds", supportIds));
					cmd.ExecuteNonQuery();
				}

				if (businessResult.IsSuccess)
				{
					session.Complete();
				}
			}
		}

		/// <summary>
		/// Collects the ids of all costs in the given harvest years within the current domain. It
		/// then deletes them through DeleteOtherCreditCosts, so supports are removed and economic
		/// data invalidated as for any other delete.
		/// </summary>
		public static BusinessResult DeleteFromHarvestYear(List<Guid> harvestYearIds, ConnectBase connect)
		{
			ParameterHelper.CheckNullParameter(harvestYearIds, "harvestYearIds");
			BusinessResult br = new BusinessResult();

			List<Guid> ids = new List<Guid>();
			using (DataAccessSession<SqlDataExceptionHandlerOtherCreditCost> session = new DataAccessSession<SqlDataExceptionHandlerOtherCreditCost>(connect, br))
			{
				string commandText = @"SELECT PV.OtherCreditCost.Id
                                FROM PV.OtherCreditCost
                                WHERE PV.OtherCreditCost.HarvestYearId in (SELECT Id FROM @HarvestYearIds)
                                AND PV.OtherCreditCost.DomainId = @DomainId;";

				using (DataAccessCommand cmd = session.CreateSqlCommand(commandText))
				{
					cmd.SetParam("@DomainId", SqlQueryService.GetCurrentDomainId());
					cmd.Parameters.Add(SqlQueryService.CreateGuidTableParameter("@HarvestYearIds", harvestYearIds));
					using (DataAccessReaderResult readerResult = cmd.ExecuteReader())
					{
						while (readerResult.Read())
						{
							ids.Add(readerResult.GetGuidValue("Id"));
						}
					}
				}
				if (br.IsSuccess)
				{
					session.Complete();
				}
			}
			// Runs after the reading session is disposed and passes the caller's connect. With no
			// matching ids the delete is skipped.
			if (br.IsSuccess && ids.Any())
			{
				br.Merge(DeleteOtherCreditCosts(ids, connect));
			}

			return br;
		}

		/// <summary>
		/// Invalidates economic data for the distinct farm and harvest-year pairs taken from the
		/// given objects. It reads no stored cost rows for them, so the pairs are those the objects
		/// currently hold.
		/// </summary>
		public static void InvalidateEconomic(IEnumerable<OtherCreditCost> otherCreditCosts, ConnectBase conn, BusinessResult br)
		{
			const string queryText = @"
SELECT Ids.Value1 AS FarmId, Ids.Value2 AS HarvestYearId
FROM @FarmHarvestYearIds Ids
";

			List<SqlParameter> commandParams = new List<SqlParameter>();
			// Tuples compare by value, so Distinct collapses repeats: costs on (F1, Y1), (F1, Y1)
			// and (F2, Y1) produce two rows. The query returns the pairs from the table parameter
			// as FarmId and HarvestYearId.
			commandParams.Add(SqlQueryService.CreateNListParameter("@FarmHarvestYearIds",
				otherCreditCosts.Where(item => item != null).Select(item => Tuple.Create(item.FarmId, item.HarvestYearId)).Distinct().ToList()));
			EconomicDalService.InvalidateEconomicFarms(queryText, true, commandParams, conn, br);
		}

		/// <summary>
		/// Invalidates by cost id, reading the pairs from the stored rows in the current domain.
		/// Ids with no stored row contribute nothing, so it must run before those rows are deleted.
		/// </summary>
		public static void InvalidateEconomic(IEnumerable<Guid> ids, ConnectBase conn, BusinessResult br)
		{
			const string queryText = @"
SELECT DISTINCT PV.OtherCreditCost.HarvestYearId, PV.OtherCreditCost.FarmId
FROM PV.OtherCreditCost
WHERE PV.OtherCreditCost.DomainId = @DomainId AND PV.OtherCreditCost.Id IN (SELECT Id FROM @Ids)
";

			List<SqlParameter> commandParams = new List<SqlParameter>();
			commandParams.Add(SqlQueryService.CreateGuidTableParameter("@Ids",ids));
			EconomicDalService.InvalidateEconomicFarms(queryText, true, commandParams, conn, br);
		}

		#endregion service methods
	}
}
