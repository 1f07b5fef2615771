/*
 * Reads and writes rows of the PV.Report table. LoadReports builds its SELECT text from the filter
 * and info-level flags, binds the domain parameters, hands the command to the shared query helper,
 * maps rows to Report objects and can then drop reports whose computed right is not authorized.
 * AddReports, UpdateReports and DeleteReports each open one data-access session and run one
 * command per report. They stop on the first violation and complete the session only when the
 * accumulated business result is successful. Private helpers choose the INSERT and UPDATE text
 * from whether a name resource id or binary file content is present.
 */
namespace Lanlavik.PV.Core.Printing.Report
{
	using System;
	using System.Collections.Generic;
	using System.IO;
	using System.Linq;
	using System.Security;
	using Lanlavik.Data;
	using Lanlavik.Data.SqlClient;
	using Lanlavik.Progiciel.Data;
	using Lanlavik.PV.Common.DalTools;
	using Lanlavik.PV.Common.Printing.Report;
	using Lanlavik.PV.Common.Settings;
	using Lanlavik.PV.Common.Sync; 

	using Lanlavik.PV.Common;
	using Lanlavik.PV.Common.BusinessFilter;
	using Lanlavik.ServiceModel.Streaming;

	/// <summary>
	/// PVReport dal
	/// </summary>
	public static class ReportDalService
	{
   		/// <summary>
		/// Chargement d'une liste de PVReport par rapport à un PVFilter
		/// </summary>
		/// <param name="reportFilter">filtre</param>
		/// <param name="reportInfoLevel">niveau d'informations</param>
		/// <param name="connect">connexion</param>
		/// <returns>Reports</returns>
		public static BusinessResult<ReportCollection> LoadReports(ReportFilter reportFilter, ReportInfoLevel reportInfoLevel, Connect connect = null)
		{
			Lanlavik.PV.Common.ParameterHelper.CheckNullParameter(reportInfoLevel, "reportInfoLevel");
			Lanlavik.PV.Common.ParameterHelper.CheckNullParameter(reportFilter, "reportFilter");
			// The sync check receives true only when the SyncFilter bit is set in
			// FilterInfoLevels.
			SyncSqlQueryService.CheckSyncNullParameter((reportFilter.FilterInfoLevels & FilterInfoLevels.SyncFilter) == FilterInfoLevels.SyncFilter);

			var reports = (ReportCollection)null;
			Report report;
			var query = string.Empty;
			int? borneMax = null;
			var businessResult = new BusinessResult<ReportCollection>();
			var loadReportComputedRightIdsBusinessResult = new BusinessResult<List<int?>>();
			SyncAction syncAction = SyncSqlQueryService.GetSyncAction();
			var rightService = new Core.Right.RightRuleService();

			// With a threshold, the last loaded id is handed to the sync query service and the row
			// cap becomes 10. Without one, borneMax stays null, and that null is what
			// CompleteQuery receives.
			if (reportFilter.RespectThreshold)
			{
				SyncSqlQueryService.CurrentLastEntityId = reportFilter.LastLoadedId.ToString();
				borneMax = 10;
			}

			using (var session = new DataAccessSession<SqlDataExceptionHandlerReport>(connect, businessResult))
			{
				// The resolved resource name is aliased NameResource; it is read later only as a
				// fallback for an empty Name during an Insert sync action.
				query = @"@SELECT
											PV.Report.Id,
											PV.Report.Name,
											" + Lanlavik.PV.Common.DalTools.SqlQueryService.GetResourceStringFromTarget("PV.Report.NameResourceId", "NameResource") + @",
											PV.Report.VersionId,
											PV.Report.IfmFileName,
											PV.Report.DomainId,
											PV.Report.ComputedRightId,
											PV.Report.NameResourceId";
				// The Ifm column is selected only under the same flag test that later reads
				// reader["Ifm"], so the two tests must stay identical or the read fails.
				if ((reportInfoLevel & ReportInfoLevel.WithIfmBinary) == ReportInfoLevel.WithIfmBinary)
				{
					query += @",
											PV.Report.Ifm";
				}
				
				query += @"
									  @FROM PV.Report ";

			
				// This compares for exact equality, so a value that combines SyncFilter with other
				// flags takes this non-sync branch. Non-sync loads see the current domain plus the
				// Lanlavik domain, or only the current domain when OnlyLoadFromCustomerDomain is
				// set. Sync loads are restricted by id only, and get no WHERE clause at all when
				// the sync id list is empty.
				if (reportFilter.FilterInfoLevels != FilterInfoLevels.SyncFilter)
				{
					if (!reportFilter.OnlyLoadFromCustomerDomain)
					{
						query += " @WHERE ( PV.Report.DomainId = @DomainId OR  PV.Report.DomainId = @LanlavikDomainId ) ";

						// The @IdsToLoad reference is added under the same HaveIdsToLoad test that
						// later adds the table parameter, which keeps the text and the parameters
						// in step.
						if (reportFilter.HaveIdsToLoad)
						{
							query += " AND PV.Report.Id IN (SELECT Id FROM @IdsToLoad) ";
						}
					}
					else
					{
						query += " @WHERE PV.Report.DomainId = @DomainId ";

						if (reportFilter.HaveIdsToLoad)
						{
							query += " AND PV.Report.Id IN (SELECT Id FROM @IdsToLoad)";
						}
					}
				}
				else   if (reportFilter.SyncFilter.IdsToLoad != null && reportFilter.SyncFilter.IdsToLoad.Count > 0)
				{
					query += " @WHERE PV.Report.Id IN (SELECT Id FROM @IdsToLoad)";
				}
				
				query += " ; ";

				using (DataAccessCommand command = session.CreateSqlCommand(query))
				{
					///Parammetre recherche du domaine Lanlavik
					command.SetParam("@DomainId",  Lanlavik.PV.Common.DalTools.SqlQueryService.GetCurrentDomainId());
					BusinessResult lanlavikDomainBr;
					// The Lanlavik domain lookup reports through its own result, which is merged
					// below before any row is read.
					command.SetParam("@LanlavikDomainId", PVContextService.GetLanlavikDomain(out lanlavikDomainBr));

					/// Ajout param Id¨PVReport peut être null
					if (reportFilter.HaveIdsToLoad)
					{
						command.Parameters.Add(Lanlavik.PV.Common.DalTools.SqlQueryService.CreateGuidTableParameter("@IdsToLoad", reportFilter.IdsToLoad));
					}

					/// Completion de la requête selon les filtres
					Lanlavik.PV.Common.DalTools.SqlQueryService.CompleteQuery(command, "PV.Report", "Id", borneMax, reportFilter);

					
					businessResult.Merge(lanlavikDomainBr);

					/// Iteration sur les résultat de la requête
					using (var reader = command.ExecuteReader())
					{
						// Rows are mapped only when no violation has been merged so far; otherwise
						// reports stays null and the returned Value is null.
						if (!businessResult.HasViolations())
						{
							reports = new ReportCollection();
							while (reader.Read())
							{
								report = new Report {							
														Id = SyncSqlQueryService.GetEntityId<Guid>(reader, "Id")
													};

								// Under the InsertOrUpdateOrDelete sync action, each report
								// carries only its Id and every other property keeps its default.
								if (syncAction != SyncAction.InsertOrUpdateOrDelete)
								{	
									report.Name = reader.GetStringValue("Name");
									
									// The fallback to the resource name applies only to the Insert
									// sync action; other actions keep an empty Name as read.
									if (syncAction == SyncAction.Insert && report.Name.IsNullOrEmpty())
									{
										report.Name = reader.GetStringValue("NameResource");
									}

									report.NameResourceId = reader.GetStringValue("NameResourceId");
									report.Version = reader.GetStringValue("VersionId");

									report.FileName = reader.GetStringValue("IfmFileName");

									// The Lanlavik domain is looked up again for every row and its
									// result merged each time. A row in that domain is marked
									// System; any other domain is marked Customer.
									if (reader.GetValue<int>("DomainId") == PVContextService.GetLanlavikDomain(out lanlavikDomainBr))
									{
										report.PrintingDataKind = PrintingDataKind.System;
									}
									else
									{
										report.PrintingDataKind = PrintingDataKind.Customer;
									}
									businessResult.Merge(lanlavikDomainBr);

									if ((reportInfoLevel & ReportInfoLevel.WithIfmBinary) == ReportInfoLevel.WithIfmBinary)
									{
										// The byte array read from the row is wrapped in a new
										// MemoryStream held by the report.
										report.IfmBinary = new MemoryStream((byte[])reader["Ifm"]);
									}

									report.ComputedRightId = reader.GetNullableValue<int>("ComputedRightId");
								}
							
								reports.Add(report);
							}
						}
					}

					// Rights are applied only when requested and at least one report was read. The
					// nullable ComputedRightId of every report, nulls and duplicates included, is
					// sent with the session's connection. Reports whose id is missing from the
					// authorized list are removed. For example, reports with rights 3, 5 and null
					// against an authorized list {3} leave only the first.
					if (reportFilter.ApplyRights && reports != null && reports.Any())
					{
						var listOfComputedRightsToLoad = reports.Select(item => item.ComputedRightId).ToList();
						loadReportComputedRightIdsBusinessResult = rightService.GetAuthorizedComputedRights(listOfComputedRightsToLoad, session.Connection as Lanlavik.Progiciel.Data.Connect);
																
						businessResult.Merge(loadReportComputedRightIdsBusinessResult);

						// An empty authorized list removes every report.
						if (businessResult.IsSuccess && loadReportComputedRightIdsBusinessResult != null && loadReportComputedRightIdsBusinessResult.Value != null)
						{
							reports.RemoveAll(item => !loadReportComputedRightIdsBusinessResult.Value.Contains(item.ComputedRightId));
						}
					}
				}

				// The session is completed only on success; any violation leaves it uncompleted
				// when it is disposed.
				if (businessResult.IsSuccess)
				{
					session.Complete();
				}
			}

			// Value is assigned even on failure, so the caller must check the result before
			// trusting the collection.
			businessResult.Value = reports;

			return businessResult;
		}

		/// <summary>
		/// Ajoute les PVReport contenus dans la PVReportCollection à la base de données
		/// </summary>
		/// <param name="reports">reports à ajouter</param>
		/// <param name="reportFilter">filtre</param>
		/// <param name="connect">connexion</param>
		/// <returns>stream response</returns>
		public static StreamResponse AddReports(ReportCollection reports, ReportFilter reportFilter, Connect connect = null)
		{
			Lanlavik.PV.Common.ParameterHelper.CheckNullParameter(reports, "reports");
			Lanlavik.PV.Common.ParameterHelper.CheckNullParameter(reportFilter, "reportFilter");
			SyncSqlQueryService.CheckSyncNullParameter((reportFilter.FilterInfoLevels & FilterInfoLevels.SyncFilter) == FilterInfoLevels.SyncFilter);

			var streamInsertResponse = new StreamResponse();
			var query = string.Empty;
			var businessResult = new BusinessResult();

			using (var session = new DataAccessSession<SqlDataExceptionHandlerReport>(connect, businessResult))
			{
				// Null entries in the collection are skipped without a violation.
				foreach (Report report in reports)
				{
					if (report != null)
					{
						query = AddReportQueryFromReport(report);

						using (DataAccessCommand command = session.CreateSqlCommand(query))
						{
							// A missing id is replaced by a new Guid on the caller's own Report
							// object, so the caller can read the generated id afterwards.
							if (report.Id.IsNullOrEmpty())
							{
								report.Id = Guid.NewGuid();
							}
							command.SetParam("@Id", report.Id);
							command.SetParam("@Name", report.Name);
							command.SetParam("@VersionId", report.Version);
							command.SetParam("@IfmFileName", report.FileName);
							command.SetParam("@Ifm", report.IfmBinary);

                            command.SetParam("@DomainId",  Lanlavik.PV.Common.DalTools.SqlQueryService.GetCurrentDomainId());

							// @NameResourceId is bound only when the chosen INSERT text contains
							// it. The helper makes that choice with the same IsNullOrEmpty test,
							// so the text and the parameters match.
							if (!String.IsNullOrEmpty(report.NameResourceId))
							{
								command.SetParam("@NameResourceId", report.NameResourceId);
							}


							// Attaches the sync context for the print-file concept to the command
							// before it runs.
							SyncSqlQueryService.UseContextInQuery(SyncConcept.PrintFile, command);

							command.ExecuteNonQuery();

							// The first violation stops the loop, so later reports are not
							// inserted, and the session is left uncompleted below.
							if (businessResult.HasViolations())
							{
								break;
							}
						}
					}
				}

				if (businessResult.IsSuccess)
				{
					session.Complete();
				}
			}

			// Only the business result is set on the response; this method never assigns its
			// Stream.
			streamInsertResponse.Br = businessResult;

			return streamInsertResponse;
		}

		/// <summary>
		/// Requête SQL d'ajout selon le contenu du PVReport
		/// </summary>
		/// <param name="report">report</param>
		/// <returns>SQLString</returns>
		private static string AddReportQueryFromReport(Report report)
		{
            // Returns one of two INSERT texts that differ only by the NameResourceId column. A
            // null or empty resource id both pick the shorter text, which leaves that column out.
            string query = string.Empty;

			if (string.IsNullOrEmpty(report.NameResourceId))
			{
				query = @"INSERT INTO PV.Report 
									(
									PV.Report.Id,
									PV.Report.Name,
									PV.Report.VersionId,
									PV.Report.IfmFileName,
									PV.Report.Ifm,
									PV.Report.DomainId) 
								VALUES 
									(@Id,
									@Name,
									@VersionId,
									@IfmFileName,
									@Ifm,
									@DomainId);";					
			}
			else
			{
				query = @"INSERT INTO PV.Report 
									(
									PV.Report.Id,
									PV.Report.Name,
									PV.Report.NameResourceId,
									PV.Report.VersionId,
									PV.Report.IfmFileName,
									PV.Report.Ifm,
									PV.Report.DomainId) 
								VALUES 
									(@Id,
									@Name,
									@NameResourceId,
									@VersionId,
									@IfmFileName,
									@Ifm,
									@DomainId);";
			}

            return query;		
		}

		/// <summary>
		/// Supprime de la base de donnée les PVReport selectionnés dans la liste d'Guid passée en paramètre
		/// </summary>
		/// <param name="reportIdsParametersBases">ids des reports à supprimer</param>
		/// <param name="reportFilter">filtre</param>
		/// <param name="connect">connexion</param>
		/// <returns>stream response</returns>
		public static StreamResponse DeleteReports(ReportIdsParametersBases reportIdsParametersBases, ReportFilter reportFilter, Connect connect = null)
		{
			Lanlavik.PV.Common.ParameterHelper.CheckNullParameter(reportIdsParametersBases, "reportIdsreportIdsParametersBases");
			Lanlavik.PV.Common.ParameterHelper.CheckNullParameter(reportFilter, "reportFilter");
			SyncSqlQueryService.CheckSyncNullParameter((reportFilter.FilterInfoLevels & FilterInfoLevels.SyncFilter) == FilterInfoLevels.SyncFilter);

			var streamDeleteResponse = new StreamResponse();
		    string query;
		    string query2;
		    DataAccessCommand command;
			var businessResult = new BusinessResult();
			// Unlike add and update, the delete response always carries an empty MemoryStream,
			// even when nothing is deleted.
			streamDeleteResponse.Stream = new MemoryStream();
			SyncAction syncAction = SyncSqlQueryService.GetSyncAction();

			// An empty id list opens no session and returns a fresh business result with no
			// command run.
			if (reportIdsParametersBases.Ids.Count > 0)
			{
				using (var session = new DataAccessSession<SqlDataExceptionHandlerReport>(connect, businessResult))
				{
					// Only under the InsertOrUpdateOrDelete sync action are the PV.Document_Report
					// link rows for each id deleted first. All of them are removed before any
					// report row.
					if (syncAction == SyncAction.InsertOrUpdateOrDelete)
					{
						query2 = 	@"DELETE PV.Document_Report
												FROM PV.Document_Report
												WHERE PV.Document_Report.ReportId = @Id
												AND DomainId = @DomainId;";


						foreach (Guid reportId in reportIdsParametersBases.Ids)
						{
							using (DataAccessCommand command2 = session.CreateSqlCommand(query2))
							{
								command2.SetParam("@DomainId",  Lanlavik.PV.Common.DalTools.SqlQueryService.GetCurrentDomainId());
								command2.SetParam("@Id", reportId);
								command2.ExecuteNonQuery();

								// A violation here stops the link deletes, and the check just
								// below then skips every report delete.
								if (businessResult.HasViolations())
								{
									break;
								}
							}
						}
					}

					if (!businessResult.HasViolations())
					{
						query = @"DELETE PV.Report 
													FROM PV.Report 
													WHERE PV.Report.Id = @reportId 
													AND DomainId = @DomainId;";
						

						// Each report delete is guarded by IsSuccess: after a failure the loop
						// keeps running but issues no further command.
						foreach (Guid reportId in reportIdsParametersBases.Ids)
						{
							if (businessResult.IsSuccess)
							{
								using (command = session.CreateSqlCommand(query))
								{
								    command.SetParam("@DomainId",  Lanlavik.PV.Common.DalTools.SqlQueryService.GetCurrentDomainId());
									command.SetParam("@reportId", reportId);
									// The sync context is attached to the report delete only, not
									// to the link deletes above.
									SyncSqlQueryService.UseContextInQuery(SyncConcept.PrintFile, command);

									command.ExecuteNonQuery();
								}
							}
						}
					}

					if (businessResult.IsSuccess)
					{
						session.Complete();
					}
				}
			}

			streamDeleteResponse.Br = businessResult;

			return streamDeleteResponse;
		}

		/// <summary>
		/// Met à jour les reports commentés en base
		/// </summary>
		/// <param name="reports">reports</param>
		/// <param name="reportFilter">filtre</param>
		/// <param name="connect">connexion</param>
		/// <returns>stream response</returns>
		public static StreamResponse UpdateReports(ReportCollection reports, ReportFilter reportFilter, Connect connect = null)
		{
			Lanlavik.PV.Common.ParameterHelper.CheckNullParameter(reports, "reports");
			Lanlavik.PV.Common.ParameterHelper.CheckNullParameter(reportFilter, "reportFilter");
			SyncSqlQueryService.CheckSyncNullParameter((reportFilter.FilterInfoLevels & FilterInfoLevels.SyncFilter) == FilterInfoLevels.SyncFilter);

			var streamUpdateResponse = new StreamResponse();
			var query = string.Empty;
			var businessResult = new BusinessResult();

			using (var session = new DataAccessSession<SqlDataExceptionHandlerReport>(connect, businessResult))
			{
				foreach (Report report in reports)
				{
					if (report != null)
					{
						query = UpdateReportQueryFromReport(report);

						using (DataAccessCommand command = session.CreateSqlCommand(query))
						{
						    // Every update matches on both the current domain and the Id, so a
						    // report that belongs to another domain matches no row.
						    command.SetParam("@DomainId",  Lanlavik.PV.Common.DalTools.SqlQueryService.GetCurrentDomainId());
							command.SetParam("@Name", report.Name);
							command.SetParam("@VersionId", report.Version);
							command.SetParam("@Id", report.Id);

							// The file name and binary are bound only when new binary content is
							// supplied. Without it, the chosen UPDATE text leaves IfmFileName and
							// Ifm as they are stored.
							if (report.IfmBinary != null)
							{
								command.SetParam("@IfmFileName", report.FileName);
								command.SetParam("@Ifm", report.IfmBinary);
							}

							// This must use the same IsNullOrEmpty test as the query helper so
							// that @NameResourceId is bound exactly when the text references it.
							if (!string.IsNullOrEmpty(report.NameResourceId))
							{
								command.SetParam("@NameResourceId", report.NameResourceId);
							}
		 
							// Attaches the sync context for the print-file concept to each update
							// command.
							SyncSqlQueryService.UseContextInQuery(SyncConcept.PrintFile, command);

							command.ExecuteNonQuery();

							// The first violation stops the loop, so the remaining reports are not
							// updated and the session is not completed.
							if (businessResult.HasViolations())
							{
								break;
							}
						}
					}
				}

				if (businessResult.IsSuccess)
				{
					session.Complete();
				}
			}

			streamUpdateResponse.Br = businessResult;

			return streamUpdateResponse;
		}

		/// <summary>
		/// Requete de mise à jour du report passé en paramètre
		/// </summary>
		/// <param name="report">report</param>
		/// <returns>Chaine contenant la requête de mise à jour</returns>
        private static string UpdateReportQueryFromReport(Report report)
		{
			// Two tests pick one of four UPDATE texts: whether IfmBinary is null, and whether
			// NameResourceId is empty. Name and VersionId are always set. For example, a report
			// with binary content and NameResourceId "R1" takes the last text, which sets all five
			// columns.
			string query;

			if (report.IfmBinary == null)
			{
				if (string.IsNullOrEmpty(report.NameResourceId))
				{
					query = @" UPDATE PV.Report 
				SET  
					PV.Report.Name = @Name,
					PV.Report.VersionId = @VersionId
				WHERE
					PV.Report.DomainId = @DomainId AND PV.Report.Id = @Id;";		
				}
				else
				{
					query = @" UPDATE PV.Report 
				SET  
					PV.Report.Name = @Name,
					PV.Report.NameResourceId = @NameResourceId,
					PV.Report.VersionId = @VersionId
				WHERE
					PV.Report.DomainId = @DomainId AND PV.Report.Id = @Id;";
				}

			}
			else
			{
				if (string.IsNullOrEmpty(report.NameResourceId))
				{
					query = @" UPDATE PV.Report 
				SET  
					PV.Report.Name = @Name,
					PV.Report.VersionId = @VersionId,
					PV.Report.IfmFileName = @IfmFileName,
					PV.Report.Ifm = @Ifm
				WHERE
					PV.Report.DomainId = @DomainId AND PV.Report.Id = @Id;";				
				}
				else
				{
					query = @" UPDATE PV.Report 
				SET  
					PV.Report.Name = @Name,
					PV.Report.NameResourceId = @NameResourceId,
					PV.Report.VersionId = @VersionId,
					PV.Report.IfmFileName = @IfmFileName,
					PV.Report.Ifm = @Ifm
				WHERE
					PV.Report.DomainId = @DomainId AND PV.Report.Id = @Id;";
				}
			}

			return query;
		}
	}

    /// <summary>
    /// Used as the type argument of every DataAccessSession in this file; it adds no members, so
    /// all its handling comes from SqlDataExceptionHandler&lt;Report&gt;.
    /// </summary>
    public class SqlDataExceptionHandlerReport : SqlDataExceptionHandler<Report>
    {

    }
}
