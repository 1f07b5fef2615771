/*
 * Reads a SQL datasource, always within the current domain, to find farm ids from national
 * identification codes, to list plot ids for a year, and to count records that are new or changed
 * since the last export timestamp. Each method builds its SQL text, opens a DataAccessSession on
 * Connect bound to a BusinessResult, fills scalar and table-valued parameters, and reads either a
 * list of ids or a single count. The session is completed only when the result has recorded no
 * failure. CustomerKind and Connect are set by the constructor and shared by every call.
 * CustomerKind picks which farm group, specification and collaboration joins the check methods
 * append.
 */
using Lanlavik.Data;
using Lanlavik.Data.SqlClient;
using Lanlavik.PV.Common.Action;
using Lanlavik.PV.Common.DalTools;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

namespace Lanlavik.PV.Common.Platform
{
	/// <summary>
	/// Expose services methods to access the platform datasource
	/// </summary>
	public class PlatformDalService
	{
		/// <summary>
		/// Get or set the customer kind
		/// </summary>
		public CustomerKind CustomerKind { get; set; }
		/// <summary>
		/// Connection used by every DataAccessSession opened below. The setter is public, so each
		/// call uses whatever connection is assigned at that moment.
		/// </summary>
		public Progiciel.Data.Connect Connect { get; set; }

		#region contrusctors
		/// <summary>
		/// Create an instance of PlateformDalService
		/// </summary>
		/// <param name="connect">Connection service</param>
		public PlatformDalService(CustomerKind customerKind, Progiciel.Data.Connect connect)
		{
			// Both values are stored as given, with no null check. A null connection only shows up
			// when a method opens its session.
			Connect = connect;
			CustomerKind = customerKind;
		}
		#endregion

		/// <summary>
		/// Gets Xvir farm ids for given siret's
		/// </summary>
		/// <param name="siretsToCheck">Siret list</param>
		/// <returns></returns>
		public BusinessResult<List<Guid>> GetFarmIds(List<string> siretsToCheck)
		{
			// The result is handed to the session so its exception handler can record a failure on
			// it. IsSuccess is then tested before the session is completed.
			BusinessResult<List<Guid>> businessResult = new BusinessResult<List<Guid>>();
			using (DataAccessSession<SqlDataExceptionHandler<Object>> oSession = new DataAccessSession<SqlDataExceptionHandler<Object>>(Connect, businessResult))
			{
				// A farm matches when a Third row with the same Id and DomainId carries one of the
				// given codes. Only FarmId is read back below; NationalIdentification is selected
				// but not used.
				string sql = @"SELECT F.FarmId, T.NationalIdentification 
                                FROM PV.Farm F
                                JOIN PV.Third T ON (T.Id = F.FarmId AND T.DomainId = F.DomainId)
                                WHERE T.NationalIdentification IN (SELECT Code FROM @Sirets)
                                AND	F.DomainId = @DomainId";

				using (DataAccessCommand command = oSession.CreateSqlCommand(sql))
				{
					command.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
					// The IN subquery reads the Code column of this table parameter. An empty list
					// matches no rows, so it returns an empty result rather than an error.
					command.Parameters.Add(SqlQueryService.CreateStringTableParameter("@Sirets", siretsToCheck));

					using (DataAccessReaderResult reader = command.ExecuteReader())
					{
						// The list is created before the first Read. A query that matches nothing
						// therefore returns an empty list, not null.
						businessResult.Value = new List<Guid>();
						while (reader.Read())
						{
							businessResult.Value.Add(reader.GetGuidValue("FarmId"));
						}
					}
				}

				// Completion is skipped when a failure was recorded, and the session is then
				// disposed without being completed.
				if (businessResult.IsSuccess)
				{
					oSession.Complete();
				}
			}
			return businessResult;
		}

		/// <summary>
		/// Gets plot ids
		/// </summary>
		/// <param name="filter">Data export parameters</param>
		/// <param name="farmIds">Farm ids</param>
		/// <returns></returns>
		public BusinessResult<List<Guid>> GetPlotIds(IEDataFilter filter, List<Guid> farmIds)
		{
			// Both checks run before any SQL is built, because filter.SubscriptionCode and farmIds
			// are used throughout the method.
			ParameterHelper.CheckNullParameter(filter, "filter");
			ParameterHelper.CheckNullParameter(farmIds, "farmIds");

			// The query has two halves joined by UNION. The first half takes plots of the main and
			// previous-undersown kinds, and the second half takes plots of the secondary kind.
			string sql = @"SELECT Plot.Id
                            FROM PV.Plot
                            INNER JOIN PV.HarvestYear ON PV.Plot.HarvestYearId = PV.HarvestYear.Id  AND PV.Plot.DomainId = PV.HarvestYear.DomainId ";
			// This join and the SubscriptionCode test appended further down are guarded by the
			// same condition. The WHERE clause refers to PV.Specification, which exists only when
			// this join is present. In this half the specification is reached through the plot's
			// MainPlotId.
			if (filter.SubscriptionCode.IsNotNullOrEmpty())
			{
				sql += @"INNER Join PV.Specification_Plot on PV.Specification_Plot.PlotId = PV.Plot.MainPlotId And Specification_Plot.DomainId = PV.Plot.DomainId
                                INNER Join PV.Specification on PV.Specification.Id = PV.Specification_Plot.SpecificationId AND PV.Specification.DomainId = PV.Specification_Plot.DomainId";
			}
			sql += @" WHERE PV.Plot.DomainId = @DomainId
                                AND PV.HarvestYear.YearId = @Year
                                AND PV.Plot.FarmId In (Select Id From @FarmIds) 
                                AND (PV.Plot.PVPlotKindId = @PVPlotKindMain or PV.Plot.PVPlotKindId = @PVPlotKindPreviousUndersown)";

			if (filter.SubscriptionCode.IsNotNullOrEmpty())
			{
				sql += @" AND PV.Specification.SubscriptionCode = @SubscriptionCode";
			}

			// UNION drops duplicates, so a plot id that both halves return appears only once in
			// the list.
			sql += @" UNION
                            SELECT Plot.Id
                            FROM PV.Plot
                            INNER JOIN PV.HarvestYear ON PV.Plot.HarvestYearId = PV.HarvestYear.Id  AND PV.Plot.DomainId = PV.HarvestYear.DomainId ";
			// In the secondary half the specification is joined on the plot's own Id, not on
			// MainPlotId as in the first half.
			if (filter.SubscriptionCode.IsNotNullOrEmpty())
			{
				sql += @" INNER Join PV.Specification_Plot on PV.Specification_Plot.PlotId = PV.Plot.Id And Specification_Plot.DomainId = PV.Plot.DomainId
                                INNER Join PV.Specification on PV.Specification.Id = PV.Specification_Plot.SpecificationId AND PV.Specification.DomainId = PV.Specification_Plot.DomainId";
			}
			sql += @" WHERE PV.Plot.DomainId = @DomainId 
                                AND PV.HarvestYear.YearId = @Year
                                AND PV.Plot.FarmId In (Select Id From @FarmIds) 
                                AND (PV.Plot.PVPlotKindId = @PVPlotKindSecondary )";

			if (filter.SubscriptionCode.IsNotNullOrEmpty())
			{
				// The fragment has no leading space. The text before it ends with a closing
				// parenthesis, so the keywords still stay separate.
				sql += "AND PV.Specification.SubscriptionCode = @SubscriptionCode";
			}
			sql += ";";
			BusinessResult<List<Guid>> businessResult = new BusinessResult<List<Guid>>();

			using (DataAccessSession<SqlDataExceptionHandler<Object>> oSession = new DataAccessSession<SqlDataExceptionHandler<Object>>(Connect, businessResult))
			{
				using (DataAccessCommand command = oSession.CreateSqlCommand(sql))
				{
					// The parameter list is cleared so that only the values set below are sent.
					command.Parameters.Clear();
					command.SetParam("@DomainId", SqlQueryService.GetCurrentDomainId());
					command.Parameters.Add(SqlQueryService.CreateGuidTableParameter("@FarmIds", farmIds));
					// This value is set even when the subscription code is empty. The SQL refers
					// to it only when the code is non-empty.
					command.SetParam("@SubscriptionCode", filter.SubscriptionCode);
					command.SetParam("@Year", filter.Year);
					// The three plot kind values are 1 for main, 2 for secondary and 4 for
					// previous undersown. The same 4 appears as a literal PVPlotKindId in the CIP
					// queries below.
					command.SetParam("@PVPlotKindMain", 1);
					command.SetParam("@PVPlotKindSecondary", 2);
					command.SetParam("@PVPlotKindPreviousUndersown", 4);
					using (DataAccessReaderResult reader = command.ExecuteReader())
					{
						// As in GetFarmIds, the list exists before reading, so no matching plot
						// yields an empty list.
						businessResult.Value = new List<Guid>();
						while (reader.Read())
						{
							businessResult.Value.Add(reader.GetValue<Guid>("Id"));
						}
					}
					// Here completion sits inside the command block, but it still runs only after
					// the reader has been disposed.
					if (businessResult.IsSuccess)
					{
						oSession.Complete();
					}
				}
			}
			return businessResult;
		}

		/// <summary>
		/// Check unsubscribed element
		/// </summary>
		/// <param name="filter">Data export parameters</param>
		/// <param name="farmIds">Farm ids</param>
		/// <returns></returns>
		public BusinessResult<int> CheckUnsubscribedElements(IEDataFilter filter, List<Guid> farmIds)
		{
			ParameterHelper.CheckNullParameter(filter, "filter");
			ParameterHelper.CheckNullParameter(farmIds, "farmIds");
			// The parse uses the invariant culture. It fails on a null, empty or unreadable
			// timestamp, leaving lastExportDate at its default and result false.
			bool result = DateTime.TryParse(filter.LastExportTimeStamp, CultureInfo.InvariantCulture, DateTimeStyles.None, out DateTime lastExportDate);

			// Value starts at 0, so 0 is returned if no row is read.
			BusinessResult<int> businessResult = new BusinessResult<int>
			{
				Value = 0
			};

			using (DataAccessSession<SqlDataExceptionHandler<Object>> oSession = new DataAccessSession<SqlDataExceptionHandler<Object>>(Connect, businessResult))
			{
				// The query counts unsubscription rows for the subscription code, the listed
				// farms, the year and the concepts in @ConceptIds. COUNT skips rows whose
				// IdElement is null.
				string sql = @"SELECT Count(IEUE.IdElement) as Result
                                FROM PV.IEUnsubscriptionElement IEUE
                                INNER JOIN PV.HarvestYear HY ON HY.Id = IEUE.HarvestYearId AND HY.DomainId = IEUE.DomainId
                                WHERE   IEUE.SubscriptionCode = @SubscriptionCode
                                        AND IEUE.FarmId in (SELECT Id FROM @FarmIds)
                                        AND HY.YearId = @Year
                                        AND IEUE.ConceptId IN (SELECT Id FROM @ConceptIds)
                                        AND IEUE.DomainId = @DomainId ";
				// When the timestamp did not parse, no date test is added, and every matching
				// unsubscription is counted regardless of its date.
				if (result)
				{
					sql += " AND IEUE.UnsubscriptionDate > @LastExportDate;";
				}

				using (DataAccessCommand command = oSession.CreateSqlCommand(sql))
				{
					command.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
					// The concept table holds the integer values of three PvConcept members: PLOT,
					// Plot_History and Plot_Link_History_Plot.
					command.Parameters.Add(SqlQueryService.CreateIntTableParameter("@ConceptIds", new List<int>() { (int)PvConcept.PLOT, (int)PvConcept.Plot_History, (int)PvConcept.Plot_Link_History_Plot }));
					command.Parameters.Add(SqlQueryService.CreateIntParameter("@Year", filter.Year));
					command.Parameters.Add(SqlQueryService.CreateStringParameter("@SubscriptionCode", filter.SubscriptionCode, false));
					command.Parameters.Add(SqlQueryService.CreateGuidTableParameter("@FarmIds", farmIds));
					// The date parameter is added under the same condition as its SQL clause, so
					// the parameters stay in step with the text.
					if (result)
					{
						command.Parameters.Add(SqlQueryService.CreateDateParameter("@LastExportDate", lastExportDate));
					}
					using (DataAccessReaderResult reader = command.ExecuteReader())
					{
						// COUNT returns exactly one row, so this Read succeeds whenever the query
						// itself ran.
						if (reader.Read())
						{
							businessResult.Value = reader.GetValue<int>("Result");
						}
					}
				}

				if (businessResult.IsSuccess)
				{
					oSession.Complete();
				}
			}
			return businessResult;
		}

		/// <summary>
		/// Check if AMA,AMP plot is subscribed since last datetime(specified in filter)
		/// </summary>
		/// <param name="filter">Data export parameters</param>
		/// <param name="plotIds">Plot ids</param>
		/// <returns></returns>
		public BusinessResult<int> CheckAmaAmpPlotBasedOnLastExportTimestamp(IEDataFilter filter, IList<Guid> plotIds)
		{
			ParameterHelper.CheckNullParameter(filter, "filter");
			ParameterHelper.CheckNullParameter(plotIds, "plotIds");

			// Value is left at its default of 0 when no row is read.
			BusinessResult<int> businessResult = new BusinessResult<int>();
			bool result = DateTime.TryParse(filter.LastExportTimeStamp, CultureInfo.InvariantCulture, DateTimeStyles.None, out DateTime lastExportDate);
			string sqlSelect = string.Empty;
			string sqlFrom = string.Empty;
			string sqlInnerJoin = string.Empty;
			string sqlWhere = string.Empty;
			// The query is kept in four fragments so the customer-kind branches can append joins
			// and date tests independently. They are joined in a fixed order further down.
			sqlSelect += @" SELECT COUNT(Plot.Id) AS Result";
			// The selected plots come from the @plotIds table parameter. Ids that are not in
			// PV.Plot, or whose plot has no farm, drop out of the count.
			sqlFrom += @"  FROM @plotIds SelectedPlots ";
			sqlInnerJoin += @"  JOIN PV.Plot Plot ON Plot.Id = SelectedPlots.Id 
                        JOIN PV.Farm Farm ON Farm.FarmId = Plot.FarmId ";
			sqlWhere += @" WHERE Plot.DomainId = @DomainId 
                            AND Farm.DomainId = @DomainId ";
			// For a CustomerKind that is neither BO nor MyLanlavik, only the base joins are used
			// and no date test is added. The result is then the count of listed plots in the
			// domain.
			if (this.CustomerKind == CustomerKind.BO)
			{
				sqlInnerJoin += @"  JOIN PV.Specification_Plot SpecifPlot ON SpecifPlot.PlotId = Plot.Id
                            JOIN PV.Specification Cdc ON Cdc.Id = SpecifPlot.SpecificationId AND Cdc.DomainId = @DomainId
                            JOIN PV.FarmGroup FarmGroup On FarmGroup.Id = Farm.FarmGroupId AND FarmGroup.DomainId = @DomainId 
                            JOIN PV.FarmGroupCollabPlatform FarmGroupCollab ON FarmGroupCollab.FarmGroupId = FarmGroup.Id
                                AND FarmGroupCollab.DomainId = @DomainId AND FarmGroupCollab.SpecificationId = Cdc.Id ";
				// A plot counts when any one of three dates is newer than the timestamp. COUNT is
				// not DISTINCT, so a plot reached through two specification or collaboration rows
				// is counted twice. For example, three listed plots where only one has a newer
				// attachment date return 1.
				if (result)
				{
					sqlWhere += @" AND ( SpecifPlot.AttachementUTCDate > @LastExportTimeStamp
                                 OR Plot.LastModificationUTCDate > @LastExportTimeStamp
                                 OR FarmGroupCollab.ConsentementUTCDate > @LastExportTimeStamp) ";

				}
			}
			else if (this.CustomerKind == CustomerKind.MyLanlavik)
			{
				// MyLanlavik keeps only farm groups with OrganismClientKindId = 1 and a non-empty
				// CustomerId. The partner methods below use the opposite condition.
				sqlInnerJoin += @" JOIN PV.FarmGroup FarmGroup On FarmGroup.Id = Farm.FarmGroupId AND OrganismClientKindId = 1 AND LEN(CustomerId) > 0 ";
				sqlInnerJoin += @"  JOIN PV.Specification_Plot SpecifPlot ON SpecifPlot.PlotId = Plot.Id
                            JOIN PV.Specification Cdc ON Cdc.Id = SpecifPlot.SpecificationId AND Cdc.DomainId = @DomainId
                            JOIN PV.FarmGroupCollabPlatform FarmGroupCollab ON FarmGroupCollab.FarmGroupId = FarmGroup.Id 
                                AND FarmGroupCollab.DomainId = @DomainId AND FarmGroupCollab.SpecificationId = Cdc.Id  ";
				if (result)
				{
					sqlWhere += @" AND (SpecifPlot.AttachementUTCDate > @LastExportTimeStamp
                                    OR Plot.LastModificationUTCDate > @LastExportTimeStamp
                                    OR FarmGroupCollab.ConsentementUTCDate > @LastExportTimeStamp) ";
				}
			}
			// Joins must come before the WHERE fragment, which already starts with WHERE and the
			// domain tests. The customer-kind branches append only AND clauses to it.
			string sql = sqlSelect + sqlFrom + sqlInnerJoin + sqlWhere + "; ";
			using (DataAccessSession<SqlDataExceptionHandler<Object>> oSession = new DataAccessSession<SqlDataExceptionHandler<Object>>(Connect, businessResult))
			{
				using (DataAccessCommand command = oSession.CreateSqlCommand(sql))
				{
					command.Parameters.Add(SqlQueryService.CreateDomainIdParameter("@DomainId"));
					command.Parameters.Add(SqlQueryService.CreateGuidTableParameter("@plotIds", plotIds.ToList()));
					// This parameter is added even when parsing failed and the SQL does not refer
					// to it. In that case it holds the default DateTime.
					command.Parameters.Add(SqlQueryService.CreateDateParameter("@LastExportTimeStamp", lastExportDate));
					using (DataAccessReaderResult reader = command.ExecuteReader())
					{
						if (reader.Read())
						{
							businessResult.Value = reader.GetValue<int>("Result");
						}
					}
				}
				if (businessResult.IsSuccess)
				{
					oSession.Complete();
				}
			}
			return businessResult;
		}

		/// <summary>
		/// Check if AMO Partner AMO plot is subscribed since last datetime
		/// </summary>
		/// <param name="filter">Data export parameters</param>
		/// <param name="plotIds">Plot ids</param>
		/// <returns></returns>
		public BusinessResult<int> CheckAmoPartnerAmoPlotBasedOnLastExportTimestamp(IEDataFilter filter, List<Guid> plotIds)
		{
			// This method does not read CustomerKind. The farm group join below always takes the
			// groups outside the MyLanlavik condition.
			ParameterHelper.CheckNullParameter(filter, "filter");
			ParameterHelper.CheckNullParameter(plotIds, "plotIds");

			BusinessResult<int> businessResult = new BusinessResult<int>();
			bool result = DateTime.TryParse(filter.LastExportTimeStamp, CultureInfo.InvariantCulture, DateTimeStyles.None, out DateTime lastExportDate);
			string sqlSelect = "SELECT Count(Plot.Id) AS Result ";
			string sqlFrom = "  FROM @plotIds SelectedPlots ";
			string sqlInnerJoin = @"  JOIN PV.Plot Plot ON Plot.Id = SelectedPlots.Id 
                        JOIN PV.Farm Farm ON Farm.FarmId = Plot.FarmId ";
			string sqlWhere = @" WHERE Plot.DomainId = @DomainId 
                            AND Farm.DomainId = @DomainId ";
			// A farm group passes when its OrganismClientKindId differs from 1, or when its
			// CustomerId is empty or null.
			sqlInnerJoin += @" JOIN PV.FarmGroup FarmGroup On FarmGroup.Id = Farm.FarmGroupId AND((OrganismClientKindId <> 1)OR(LEN(CustomerId) = 0 or CustomerId Is Null)) ";
			// The specification joins are added only when a subscription code is given. In that
			// case the specification's PlatformLinkingUTCDate is one of the dates tested.
			if (!filter.SubscriptionCode.IsNullOrEmpty())
			{
				sqlInnerJoin += @" JOIN PV.Specification_Plot SpecifPlot ON SpecifPlot.PlotId = Plot.Id
                                    JOIN PV.Specification Cdc ON Cdc.Id = SpecifPlot.SpecificationId AND Cdc.DomainId = @DomainId ";

				if (result)
				{
					sqlWhere += @" AND (Cdc.PlatformLinkingUTCDate > @LastExportTimeStamp
                                        OR SpecifPlot.AttachementUTCDate > @LastExportTimeStamp
                                        OR Plot.LastModificationUTCDate > @LastExportTimeStamp) ";
				}
			}
			else
			{
				// Without a subscription code, only the plot's own modification date is compared.
				// Without a parsed timestamp, every listed plot that passes the joins is counted.
				if (result)
				{
					sqlWhere += " AND Plot.LastModificationUTCDate > @LastExportTimeStamp ";
				}
			}
			// The same fixed fragment order is used as in the AMA/AMP check, with a semicolon
			// closing the statement.
			string sql = sqlSelect + sqlFrom + sqlInnerJoin + sqlWhere + "; ";
			using (DataAccessSession<SqlDataExceptionHandler<Object>> oSession = new DataAccessSession<SqlDataExceptionHandler<Object>>(Connect, businessResult))
			{
				using (DataAccessCommand command = oSession.CreateSqlCommand(sql))
				{
					command.Parameters.Add(SqlQueryService.CreateDomainIdParameter("@DomainId"));
					command.Parameters.Add(SqlQueryService.CreateGuidTableParameter("@plotIds", plotIds.ToList()));
					command.Parameters.Add(SqlQueryService.CreateDateParameter("@LastExportTimeStamp", lastExportDate));
					using (DataAccessReaderResult reader = command.ExecuteReader())
					{
						if (reader.Read())
						{
							businessResult.Value = reader.GetValue<int>("Result");
						}
					}
				}
				if (businessResult.IsSuccess)
				{
					oSession.Complete();
				}
			}
			return businessResult;
		}

		/// <summary>
		/// Checks if AMA,AMP_CIP plot is subscribed since last datetime(specified in filter)
		/// </summary>
		/// <param name="filter">Data export parameters</param>
		/// <param name="plotIds">Plot ids</param>
		/// <returns></returns>
		public BusinessResult<int> CheckAmaAmpCIPPlotBasedOnLastExportTimestamp(IEDataFilter filter, List<Guid> plotIds)
		{
			ParameterHelper.CheckNullParameter(filter, "filter");
			ParameterHelper.CheckNullParameter(plotIds, "plotIds");

			BusinessResult<int> businessResult = new BusinessResult<int>();
			bool result = DateTime.TryParse(filter.LastExportTimeStamp, CultureInfo.InvariantCulture, DateTimeStyles.None, out DateTime lastExportDate);
			string sqlSelect = string.Empty;
			string sqlFrom = string.Empty;
			string sqlWhere = string.Empty;
			string sqlInnerJoin = string.Empty;
			// The count is over CIPPlot.MainPlotId, which COUNT skips when null. The MainPlot join
			// below already requires a matching main plot.
			sqlSelect += @" SELECT COUNT(CIPPlot.MainPlotId) AS Result ";
			sqlFrom += @" FROM @plotIds SelectedPlots ";
			// Only listed plots of kind 4 take part. The specification is then looked up through
			// the main plot, while the modification date tested is the CIP plot's own.
			sqlInnerJoin += @" JOIN PV.Plot CIPPlot ON CIPPlot.Id = SelectedPlots.Id AND CIPPlot.PVPlotKindId = 4 AND CIPPlot.DomainId = @DomainId
                                        JOIN PV.Plot MainPlot ON MainPlot.Id = CIPPlot.MainPlotId AND MainPlot.DomainId = @DomainId
                                        JOIN PV.Farm Farm ON Farm.FarmId = CIPPlot.FarmId  ";
			// For a CustomerKind other than BO and MyLanlavik, no further joins are added and
			// sqlWhere stays empty. The domain tests live in the join conditions instead.
			if (this.CustomerKind == CustomerKind.BO)
			{
				sqlInnerJoin += @"  JOIN PV.Specification_Plot SpecifPlot ON SpecifPlot.PlotId = MainPlot.Id
                                             JOIN PV.Specification Cdc ON Cdc.Id = SpecifPlot.SpecificationId AND Cdc.DomainId = @DomainId
                                             JOIN PV.FarmGroup FarmGroup On FarmGroup.Id = Farm.FarmGroupId AND FarmGroup.DomainId = @DomainId 
                                             JOIN PV.FarmGroupCollabPlatform FarmGroupCollab ON FarmGroupCollab.FarmGroupId = FarmGroup.Id 
                                                AND FarmGroupCollab.DomainId = @DomainId AND FarmGroupCollab.SpecificationId = Cdc.Id ";
				if (result)
				{
					// Unlike the non-CIP check, this fragment starts with WHERE itself, because
					// the base query has no WHERE. Without a parsed timestamp there is no WHERE
					// clause at all.
					sqlWhere += @" WHERE SpecifPlot.AttachementUTCDate > @LastExportTimeStamp
                                                        OR CIPPlot.LastModificationUTCDate > @LastExportTimeStamp
                                                        OR FarmGroupCollab.ConsentementUTCDate > @LastExportTimeStamp";
				}
			}
			else if (this.CustomerKind == CustomerKind.MyLanlavik)
			{
				sqlInnerJoin += @" JOIN PV.FarmGroup FarmGroup On FarmGroup.Id = Farm.FarmGroupId AND OrganismClientKindId = 1 AND LEN(CustomerId) > 0 ";
				sqlInnerJoin += @" JOIN PV.Specification_Plot SpecifPlot ON SpecifPlot.PlotId = MainPlot.Id
                                            JOIN PV.Specification Cdc ON Cdc.Id = SpecifPlot.SpecificationId AND Cdc.DomainId = @DomainId
                                            JOIN PV.FarmGroupCollabPlatform FarmGroupCollab ON FarmGroupCollab.FarmGroupId = FarmGroup.Id
                                                AND FarmGroupCollab.DomainId = @DomainId AND FarmGroupCollab.SpecificationId = Cdc.Id ";
				if (result)
				{
					sqlWhere += @" WHERE SpecifPlot.AttachementUTCDate > @LastExportTimeStamp
                                                        OR CIPPlot.LastModificationUTCDate > @LastExportTimeStamp
                                                        OR FarmGroupCollab.ConsentementUTCDate > @LastExportTimeStamp ";
				}
			}
			// The statement is assembled in fixed order. An empty sqlWhere leaves the joins as the
			// only filter.
			string sql = sqlSelect + sqlFrom + sqlInnerJoin + sqlWhere + "; ";
			using (DataAccessSession<SqlDataExceptionHandler<Object>> oSession = new DataAccessSession<SqlDataExceptionHandler<Object>>(Connect, businessResult))
			{
				using (DataAccessCommand command = oSession.CreateSqlCommand(sql))
				{
					command.Parameters.Add(SqlQueryService.CreateDomainIdParameter("@DomainId"));
					command.Parameters.Add(SqlQueryService.CreateGuidTableParameter("@plotIds", plotIds.ToList()));
					command.Parameters.Add(SqlQueryService.CreateDateParameter("@LastExportTimeStamp", lastExportDate));
					using (DataAccessReaderResult reader = command.ExecuteReader())
					{
						if (reader.Read())
						{
							businessResult.Value = reader.GetValue<int>("Result");
						}
					}
				}
				if (businessResult.IsSuccess)
				{
					oSession.Complete();
				}
			}
			return businessResult;
		}

		/// <summary>
		/// Checks if AMO Partner AMO CIP plot is subscribed since last datetime
		/// </summary>
		/// <param name="filter">Data export parameters</param>
		/// <param name="plotIds">Plot ids</param>
		/// <returns></returns>
		public BusinessResult<int> CheckAmoPartnerAmoCIPPlotBasedOnLastExportTimestamp(IEDataFilter filter, List<Guid> plotIds)
		{
			ParameterHelper.CheckNullParameter(filter, "filter");
			ParameterHelper.CheckNullParameter(plotIds, "plotIds");

			BusinessResult<int> businessResult = new BusinessResult<int>();
			bool result = DateTime.TryParse(filter.LastExportTimeStamp, CultureInfo.InvariantCulture, DateTimeStyles.None, out DateTime lastExportDate);
			string sqlSelect = @" SELECT COUNT(CIPPlot.MainPlotId) AS Result ";
			string sqlFrom = " FROM @plotIds SelectedPlots ";
			string sqlWhere = string.Empty;
			string sqlInnerJoin = @" JOIN PV.Plot CIPPlot ON CIPPlot.Id = SelectedPlots.Id AND CIPPlot.PVPlotKindId = 4 AND CIPPlot.DomainId = @DomainId
                                        JOIN PV.Plot MainPlot ON MainPlot.Id = CIPPlot.MainPlotId AND MainPlot.DomainId = @DomainId
                                        JOIN PV.Farm Farm ON Farm.FarmId = CIPPlot.FarmId  ";
			// This uses the same farm group condition as the non-CIP partner check, applied to the
			// CIP plot's farm.
			sqlInnerJoin += @" JOIN PV.FarmGroup FarmGroup On FarmGroup.Id = Farm.FarmGroupId AND((OrganismClientKindId <> 1)OR(LEN(CustomerId) = 0 or CustomerId Is Null)) ";
			// With a subscription code, the specification is reached through the main plot and
			// three dates are tested. Without one, only the CIP plot's modification date is
			// tested, and only when the timestamp parsed.
			if (!filter.SubscriptionCode.IsNullOrEmpty())
			{
				sqlInnerJoin += @" JOIN PV.Specification_Plot SpecifPlot ON SpecifPlot.PlotId = MainPlot.Id
                                             JOIN PV.Specification Cdc ON Cdc.Id = SpecifPlot.SpecificationId AND Cdc.DomainId = @DomainId ";
				if (result)
				{
					sqlWhere += @" WHERE Cdc.PlatformLinkingUTCDate > @LastExportTimeStamp
                                                    OR SpecifPlot.AttachementUTCDate > @LastExportTimeStamp
                                                    OR CIPPlot.LastModificationUTCDate > @LastExportTimeStamp ";
				}
			}
			else if (result)
			{
				sqlWhere += " WHERE CIPPlot.LastModificationUTCDate > @LastExportTimeStamp ";
			}
			// The statement is assembled in fixed order. If the timestamp did not parse, the WHERE
			// fragment is empty.
			string sql = sqlSelect + sqlFrom + sqlInnerJoin + sqlWhere + "; ";
			using (DataAccessSession<SqlDataExceptionHandler<Object>> oSession = new DataAccessSession<SqlDataExceptionHandler<Object>>(Connect, businessResult))
			{
				using (DataAccessCommand command = oSession.CreateSqlCommand(sql))
				{
					command.Parameters.Add(SqlQueryService.CreateDomainIdParameter("@DomainId"));
					command.Parameters.Add(SqlQueryService.CreateGuidTableParameter("@plotIds", plotIds.ToList()));
					command.Parameters.Add(SqlQueryService.CreateDateParameter("@LastExportTimeStamp", lastExportDate));
					using (DataAccessReaderResult reader = command.ExecuteReader())
					{
						// COUNT yields one row, so this loop assigns Value at most once.
						while (reader.Read())
						{
							businessResult.Value = reader.GetValue<int>("Result");
						}
					}
				}
				if (businessResult.IsSuccess)
				{
					oSession.Complete();
				}
			}
			return businessResult;
		}

		/// <summary>
		/// Check export actions 
		/// </summary>
		/// <param name="filter">Data export parameters</param>
		/// <param name="plotIds">Plot ids</param>
		/// <returns></returns>
		public BusinessResult<int> CheckAction(IEDataFilter filter, List<Guid> plotIds)
		{
			// Value keeps its default of 0 when no row is read. filter is read directly, without
			// the null check used for plotIds.
			BusinessResult<int> businessResult = new BusinessResult<int>();
			ParameterHelper.CheckNullParameter(plotIds, "plotIds");

			bool result = DateTime.TryParse(filter.LastExportTimeStamp, CultureInfo.InvariantCulture, DateTimeStyles.None, out DateTime lastExportDate);
			// The outer query counts rows of a derived table built from up to four UNION parts:
			// actions on directly listed plots, an optional partner part, actions on listed CIP
			// plots, and an optional third CIP part. UNION removes rows that are identical in
			// ActionId, PlotId, FarmGroupId and ActionOrder.
			string sqlSelect = @"SELECT COUNT(PlotId) As RESULT FROM (";
			string sqlSelect1 = @" SELECT PV.ActionSupport.ActionId as ActionId, PV.Plot.Id as PlotId, PV.Action.FarmGroupId, PV.Action.ActionOrder ";
			string sqlFrom1 = @"  FROM PV.ActionSupport ";
			// Actions reach plots through the shared SupportId, not through a plot id column.
			string sqlInnerJoin1 = @"  INNER JOIN PV.Plot ON PV.Plot.SupportId = PV.ActionSupport.SupportId
                                        AND PV.Plot.DomainId = @DomainId
                                        AND PV.Plot.Id IN (SELECT Id FROM @PlotIds)
                                    INNER JOIN PV.Action ON PV.Action.Id = PV.ActionSupport.ActionId ";
			string sqlWhere1 = @" WHERE PV.ActionSupport.DomainId = @DomainId ";
			string sqlUnion2 = string.Empty;
			string sqlSelect2 = @" UNION SELECT PV.ActionSupport.ActionId as ActionId, CIPPlot.Id as PlotId, PV.Action.FarmGroupId, PV.Action.ActionOrder  ";
			string sqlFrom2 = @" FROM PV.ActionSupport ";
			// The CIP part takes listed plots of kind 4 and joins each to its main plot. The
			// specification joins added later go through that main plot.
			string sqlInnerJoin2 = @" JOIN PV.Plot CIPPlot ON CIPPlot.SupportId = PV.ActionSupport.SupportId 
                                                        AND CIPPlot.DomainId = @DomainId
                                                        AND CIPPlot.Id IN (SELECT Id FROM @PlotIds)
                                                        AND CIPPlot.PVPlotKindId = 4
                                                   JOIN PV.Action ON PV.Action.Id = PV.ActionSupport.ActionId 
                                                   JOIN PV.Plot MainPlot ON MainPlot.Id = CIPPlot.MainPlotId AND MainPlot.DomainId = @DomainId";
			string sqlWhere2 = @" WHERE PV.ActionSupport.DomainId = @DomainId ";
			string sqlSelect3 = string.Empty;
			string sqlFrom3 = string.Empty;
			string sqlInnerJoin3 = string.Empty;
			string sqlWhere3 = string.Empty;
			List<int> actionStatusIds = new List<int>();
			ActionStatuses exportedActionStatuses;

			// A negative ActionStatuses value is treated as Undefined, which means no status
			// filter is applied.
			if ((int)filter.ActionStatuses >= 0)
			{
				exportedActionStatuses = (ActionStatuses)filter.ActionStatuses;
			}
			else
			{
				exportedActionStatuses = ActionStatuses.Undefined;
			}

			// Each flag that is set adds one status id. For example, ToBeConfirmed together with
			// Realized gives two ids, and Planned actions are then excluded. A defined value with
			// none of the three flags gives an empty table, so the IN test fails for every row and
			// the count is 0.
			if (exportedActionStatuses != ActionStatuses.Undefined)
			{
				sqlWhere1 += @" AND PV.Action.ActionStatusId IN (SELECT Id FROM @ActionStatusIds) ";
				sqlWhere2 += @" AND PV.Action.ActionStatusId IN (SELECT Id FROM @ActionStatusIds) ";
				// sqlWhere3 still lacks its WHERE keyword at this point; the MyLanlavik branch
				// prepends it later, so this must run first.
				sqlWhere3 += @" AND PV.Action.ActionStatusId IN (SELECT Id FROM @ActionStatusIds) ";
				if ((exportedActionStatuses & ActionStatuses.ToBeConfirmed) == ActionStatuses.ToBeConfirmed)
					actionStatusIds.Add((int)ActionStatus.ToBeConfirmed);
				if ((exportedActionStatuses & ActionStatuses.Planned) == ActionStatuses.Planned)
					actionStatusIds.Add((int)ActionStatus.Planned);
				if ((exportedActionStatuses & ActionStatuses.Realized) == ActionStatuses.Realized)
					actionStatusIds.Add((int)ActionStatus.Realized);
			}
			// Without a parsed timestamp, no customer-kind joins are added for any kind, and the
			// count covers every action on the listed plots that passes the status filter.
			if (result)
			{
				// BO adds the specification, farm, farm group and collaboration joins to both base
				// parts. Each part then keeps a row when the consent date, the attachment date or
				// the action's modification date is newer than the timestamp.
				if (this.CustomerKind == CustomerKind.BO)
				{
					sqlInnerJoin1 += @" JOIN PV.Specification_Plot SpecifPlot ON SpecifPlot.PlotId = Plot.Id
                                    JOIN PV.Specification Cdc ON Cdc.Id = SpecifPlot.SpecificationId AND Cdc.DomainId = @DomainId  
                                    JOIN PV.Farm Farm ON Farm.FarmId = PV.Plot.FarmId AND Farm.DomainId = @DomainId 
                                    JOIN PV.FarmGroup FarmGroup On FarmGroup.Id = Farm.FarmGroupId AND FarmGroup.DomainId = @DomainId 
                                    JOIN PV.FarmGroupCollabPlatform FarmGroupCollab ON FarmGroupCollab.FarmGroupId = FarmGroup.Id AND FarmGroupCollab.DomainId = @DomainId AND FarmGroupCollab.SpecificationId = Cdc.Id";
					sqlInnerJoin2 += @"  JOIN PV.Specification_Plot SpecifPlot ON SpecifPlot.PlotId = MainPlot.Id
                                                      JOIN PV.Specification Cdc ON Cdc.Id = SpecifPlot.SpecificationId AND Cdc.DomainId = @DomainId
                                                      JOIN PV.Farm Farm ON Farm.FarmId = CIPPlot.FarmId
                                                      JOIN PV.FarmGroup FarmGroup On FarmGroup.Id = Farm.FarmGroupId AND FarmGroup.DomainId = @DomainId
                                                      JOIN PV.FarmGroupCollabPlatform FarmGroupCollab ON FarmGroupCollab.FarmGroupId = FarmGroup.Id 
                                                        AND FarmGroupCollab.DomainId = @DomainId AND FarmGroupCollab.SpecificationId = Cdc.Id ";
					sqlWhere2 += @" AND ( FarmGroupCollab.ConsentementUTCDate > @LastExportTimeStamp
                                                            OR SpecifPlot.AttachementUTCDate > @LastExportTimeStamp
                                                            OR PV.Action.LastModificationUTCDate > @LastExportTimeStamp) ";
					sqlWhere1 += @" AND ( FarmGroupCollab.ConsentementUTCDate > @LastExportTimeStamp
                                        OR SpecifPlot.AttachementUTCDate > @LastExportTimeStamp
                                        OR PV.Action.LastModificationUTCDate > @LastExportTimeStamp) ";
				}
				else if (this.CustomerKind == CustomerKind.MyLanlavik)
				{
					// These partner copies are taken before the MyLanlavik joins and date tests are
					// appended below. The partner branch therefore starts from the bare
					// plot/action join plus any status filter.
					string sqlSelectPartner = @" UNION SELECT PV.ActionSupport.ActionId as ActionId, PV.Plot.Id as PlotId, PV.Action.FarmGroupId, PV.Action.ActionOrder ";
					string sqlInnerJoinPartner = sqlInnerJoin1;
					string sqlFromPartner = sqlFrom1;
					string sqlWherePartner = sqlWhere1;
					// Part three is built as the CIP counterpart of the partner part. Only its
					// WHERE fragment carries over the status test added earlier.
					sqlSelect3 = @" UNION SELECT PV.ActionSupport.ActionId as ActionId, CIPPlot.Id as PlotId, PV.Action.FarmGroupId, PV.Action.ActionOrder  ";
					sqlFrom3 = @" FROM PV.ActionSupport ";
					sqlInnerJoin3 = @" JOIN PV.Plot CIPPlot ON CIPPlot.SupportId = PV.ActionSupport.SupportId 
                                                    AND CIPPlot.DomainId = @DomainId
                                                    AND CIPPlot.Id IN (SELECT Id FROM @PlotIds)
                                                    AND CIPPlot.PVPlotKindId = 4
                                                 JOIN PV.Action ON PV.Action.Id = PV.ActionSupport.ActionId 
                                                 JOIN PV.Plot MainPlot ON MainPlot.Id = CIPPlot.MainPlotId AND MainPlot.DomainId = @DomainId";
					sqlWhere3 = @" WHERE PV.ActionSupport.DomainId = @DomainId " + sqlWhere3;
					// Parts one and two are limited to MyLanlavik farm groups, while the partner
					// part and part three take the opposite set. Between them, the four parts
					// cover both kinds of farm group.
					sqlInnerJoin1 += @" JOIN PV.Farm Farm ON Farm.FarmId = PV.Plot.FarmId AND Farm.DomainId = @DomainId 
                                    JOIN PV.FarmGroup FarmGroup On FarmGroup.Id = Farm.FarmGroupId AND FarmGroup.DomainId = @DomainId AND OrganismClientKindId = 1 AND LEN(CustomerId) > 0 ";
					sqlInnerJoin2 += @" JOIN PV.Farm Farm ON Farm.FarmId = CIPPlot.FarmId AND Farm.DomainId = @DomainId 
                                                     JOIN PV.FarmGroup FarmGroup On FarmGroup.Id = Farm.FarmGroupId AND FarmGroup.DomainId = @DomainId AND OrganismClientKindId = 1 AND LEN(CustomerId) > 0 ";
					sqlInnerJoinPartner += @" JOIN PV.Farm Farm ON Farm.FarmId = PV.Plot.FarmId AND Farm.DomainId = @DomainId 
                                    JOIN PV.FarmGroup FarmGroup On FarmGroup.Id = Farm.FarmGroupId AND FarmGroup.DomainId = @DomainId  AND((OrganismClientKindId <> 1)OR(LEN(CustomerId) = 0 or CustomerId Is Null)) ";
					sqlInnerJoin3 += @" JOIN PV.Farm Farm ON Farm.FarmId = CIPPlot.FarmId AND Farm.DomainId = @DomainId 
                                    JOIN PV.FarmGroup FarmGroup On FarmGroup.Id = Farm.FarmGroupId AND FarmGroup.DomainId = @DomainId  AND((OrganismClientKindId <> 1)OR(LEN(CustomerId) = 0 or CustomerId Is Null)) ";
					// For MyLanlavik, the collaboration join is tied to the plot's
					// specification, as in the BO joins above.
					sqlInnerJoin1 += @"  JOIN PV.Specification_Plot SpecifPlot ON SpecifPlot.PlotId = Plot.Id
                                     JOIN PV.Specification Cdc ON Cdc.Id = SpecifPlot.SpecificationId AND Cdc.DomainId = @DomainId  
                                     JOIN PV.FarmGroupCollabPlatform FarmGroupCollab ON FarmGroupCollab.FarmGroupId = FarmGroup.Id AND FarmGroupCollab.DomainId = @DomainId AND FarmGroupCollab.SpecificationId = Cdc.Id ";
					sqlInnerJoin2 += @"  JOIN PV.Specification_Plot SpecifPlot ON SpecifPlot.PlotId = MainPlot.Id
                                     JOIN PV.Specification Cdc ON Cdc.Id = SpecifPlot.SpecificationId AND Cdc.DomainId = @DomainId  
                                     JOIN PV.FarmGroupCollabPlatform FarmGroupCollab ON FarmGroupCollab.FarmGroupId = FarmGroup.Id AND FarmGroupCollab.DomainId = @DomainId AND FarmGroupCollab.SpecificationId = Cdc.Id ";
					sqlWhere1 += @" AND (SpecifPlot.AttachementUTCDate > @LastExportTimeStamp
                                    OR PV.Action.LastModificationUTCDate > @LastExportTimeStamp
                                    OR FarmGroupCollab.ConsentementUTCDate > @LastExportTimeStamp) ";
					sqlWhere2 += @"AND (SpecifPlot.AttachementUTCDate > @LastExportTimeStamp
                                                            OR PV.Action.LastModificationUTCDate > @LastExportTimeStamp
                                                            OR FarmGroupCollab.ConsentementUTCDate > @LastExportTimeStamp) ";
					// With a subscription code, the partner parts join the specification, and the
					// specification's PlatformLinkingUTCDate becomes one of the tested dates.
					// Without one, they test only the action's modification date.
					if (!filter.SubscriptionCode.IsNullOrEmpty())
					{
						sqlInnerJoinPartner += @" JOIN PV.Specification_Plot SpecifPlot ON SpecifPlot.PlotId = Plot.Id
                                    JOIN PV.Specification Cdc ON Cdc.Id = SpecifPlot.SpecificationId  AND Cdc.DomainId = @DomainId  ";
						sqlInnerJoin3 += @" JOIN PV.Specification_Plot SpecifPlot ON SpecifPlot.PlotId = MainPlot.Id
                                    JOIN PV.Specification Cdc ON Cdc.Id = SpecifPlot.SpecificationId  AND Cdc.DomainId = @DomainId  ";
						sqlWherePartner += @" AND (Cdc.PlatformLinkingUTCDate > @LastExportTimeStamp
                                        OR SpecifPlot.AttachementUTCDate > @LastExportTimeStamp
                                        OR PV.Action.LastModificationUTCDate > @LastExportTimeStamp) ";
						sqlWhere3 += @" AND (Cdc.PlatformLinkingUTCDate > @LastExportTimeStamp
                                                                OR SpecifPlot.AttachementUTCDate > @LastExportTimeStamp
                                                                OR PV.Action.LastModificationUTCDate > @LastExportTimeStamp) ";
					}
					else
					{
						sqlWherePartner += @" AND PV.Action.LastModificationUTCDate > @LastExportTimeStamp ";
						sqlWhere3 += @" AND PV.Action.LastModificationUTCDate > @LastExportTimeStamp ";
					}
					// sqlUnion2 stays empty except for MyLanlavik with a parsed timestamp, so for
					// other cases only the two base parts are concatenated.
					sqlUnion2 = sqlSelectPartner + sqlFromPartner + sqlInnerJoinPartner + sqlWherePartner;
				}
			}
			// sqlUnion2 and sqlSelect2 both begin with UNION, so the parts chain correctly with or
			// without the partner part between them.
			string sql = sqlSelect + sqlSelect1 + sqlFrom1 + sqlInnerJoin1 + sqlWhere1 + sqlUnion2 + sqlSelect2 + sqlFrom2 + sqlInnerJoin2 + sqlWhere2;
			// For MyLanlavik without a parsed timestamp, the third-part strings are still empty, so
			// this appends nothing.
			if (this.CustomerKind == CustomerKind.MyLanlavik)
			{
				sql += sqlSelect3 + sqlFrom3 + sqlInnerJoin3 + sqlWhere3;
			}
			// The alias closes the derived table that the outer COUNT reads. SQL Server requires
			// an alias on a subquery in FROM.
			sql += " ) x ";
			using (DataAccessSession<SqlDataExceptionHandler<Object>> oSession = new DataAccessSession<SqlDataExceptionHandler<Object>>(Connect, businessResult))
			{
				using (DataAccessCommand command = oSession.CreateSqlCommand(sql))
				{
					// The parameter list is cleared so that only the parameters added below are
					// sent.
					command.Parameters.Clear();
					command.Parameters.Add(SqlQueryService.CreateDomainIdParameter("@DomainId"));
					command.Parameters.Add(SqlQueryService.CreateGuidTableParameter("@PlotIds", plotIds));
					if (exportedActionStatuses != ActionStatuses.Undefined)
					{
						// The status table is sent under the same condition that added its IN
						// clauses, so the SQL never refers to a missing parameter.
						command.Parameters.Add(SqlQueryService.CreateIntTableParameter("@ActionStatusIds", actionStatusIds));
					}
					if (result)
					{
						// The date parameter is added only when the timestamp parsed, which is the
						// only case where the SQL refers to it.
						command.Parameters.Add(SqlQueryService.CreateDateParameter("@LastExportTimeStamp", lastExportDate));
					}
					using (DataAccessReaderResult reader = command.ExecuteReader())
					{
						// The outer COUNT returns exactly one row when the query runs.
						if (reader.Read())
						{
							businessResult.Value = reader.GetValue<int>("Result");
						}
					}
				}
				if (businessResult.IsSuccess)
				{
					oSession.Complete();
				}
			}
			return businessResult;
		}
	}
}
