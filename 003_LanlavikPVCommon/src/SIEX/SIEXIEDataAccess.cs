/*
 * Reads and writes the SQL rows that track SIEX exports: tracker ids and tracker states per export
 * history, the tracker result rows of an export, and deposit error JSON. It also looks up per-farm
 * data: the autonomous community web service address, the management unit and the authentication
 * settings. Each method builds its own BusinessResult, opens a DataAccessSession bound to it and
 * runs one parameterised command; most call Complete only while the result still reports success.
 * An export gets a tracking row and a state row with id 1, which GetSiexTrackerIdsOnPending later
 * finds by that id, and UpdateExportHistoryTrackerState and UpdateExportHistoryTrackerResult then
 * overwrite its state and results.
 */
using System;
using System.Data;
using System.Collections.Generic;
using Lanlavik.Data;
using Lanlavik.Progiciel.Data;
using Lanlavik.Progiciel.ServiceModel;
using Lanlavik.Data.SqlClient;
using Lanlavik.Diagnostics;
using Lanlavik.Diagnostics.Tracing;
using Lanlavik.PV.Common.DalTools;
using Lanlavik.PV.Common.Entities;
using Lanlavik.PV.Common.SIEX;

namespace Lanlavik.PV.Common.SIEX
{
    public class SIEXIEDataAccess : ISIEXIEDataAccess
    {
        #region public methods

        /// <summary>
        /// Links an export history to a tracker id in the caller's domain; one row is inserted per
        /// call, with no check for an existing row first.
        /// </summary>
        public BusinessResult AddExportHistroySiexTrackingData(Guid exportHistoryId, string trackerId)
        {
            BusinessResult businessResult = new BusinessResult();

            // The session receives businessResult, and Complete below is reached only while that
            // result reports success, so a command failure recorded there leaves the session
            // uncompleted.
            using (DataAccessSession<SqlDataExceptionHandler<object>> session = new DataAccessSession<SqlDataExceptionHandler<object>>(businessResult))
            {
				string query = @"   INSERT INTO PV.ExportHistory_SIEXTracking(ExportHistoryId,DomainId,TrackerId)
                                    SELECT @ExportHistoryId, @DomainId, @trackerId ";

                using (DataAccessCommand command = session.CreateSqlCommand(query))
                {
                    command.Parameters.Add(SqlParameterHelper.GetParameter("@DomainId", ServiceContext.Current.DomainId));
                    command.Parameters.Add(SqlParameterHelper.GetParameter("@ExportHistoryId", exportHistoryId));
                    command.Parameters.Add(SqlParameterHelper.GetParameter("@trackerId", trackerId));

                    command.ExecuteNonQuery();
                }

                if (businessResult.IsSuccess)
                {
                    session.Complete();
                }
            }
            return businessResult;
        }

		/// <summary>
		/// Creates the first state row of an export with TrackerStateCodeDetailsId fixed at 1, the
		/// same literal GetSiexTrackerIdsOnPending filters on, stamped with the current UTC time.
		/// </summary>
		public BusinessResult AddExportHistoryTrackerStateOnPending(Guid exportHistoryId)
		{
			BusinessResult businessResult = new BusinessResult();

			using (DataAccessSession<SqlDataExceptionHandler<object>> session = new DataAccessSession<SqlDataExceptionHandler<object>>(businessResult))
			{
				string query = @"   INSERT INTO PV.ExportHistory_TrackerState(ExportHistoryId, DomainId, TrackerStateCodeDetailsId, UpdatingStateDateTime)
                                    SELECT @ExportHistoryId, @DomainId, @TrackerStateCodeDetailsId, @UpdatingStateDateTime; ";

				using (DataAccessCommand command = session.CreateSqlCommand(query))
				{
					command.Parameters.Add(SqlParameterHelper.GetParameter("@ExportHistoryId", exportHistoryId));
					command.Parameters.Add(SqlParameterHelper.GetParameter("@DomainId", ServiceContext.Current.DomainId));
					command.Parameters.Add(SqlParameterHelper.GetParameter("@TrackerStateCodeDetailsId", 1));
					command.Parameters.Add(SqlParameterHelper.GetParameter("@UpdatingStateDateTime", DateTime.UtcNow));

					command.ExecuteNonQuery();
				}

				if (businessResult.IsSuccess)
				{
					session.Complete();
				}
			}
			return businessResult;
		}

		/// <summary>
		/// Returns (ExportHistoryId, FarmId, TrackerId) triples for exports of the given farms
		/// whose state row has TrackerStateCodeDetailsId 1, in the current domain.
		/// </summary>
		public BusinessResult<List<Tuple<Guid, Guid, string>>> GetSiexTrackerIdsOnPending(List<Guid> farmIds)
		{
			// Value starts as an empty list, so a query with no matching rows, or an empty farmIds
			// list, gives an empty list rather than null.
			BusinessResult<List<Tuple<Guid, Guid, string>>> businessResult = new BusinessResult<List<Tuple<Guid, Guid, string>>>()
			{
				Value = new List<Tuple<Guid, Guid, string>>()
			};
			using (DataAccessSession<SqlDataExceptionHandler<object>> session = new DataAccessSession<SqlDataExceptionHandler<object>>(businessResult))
			{
				// DISTINCT collapses duplicates produced by the joins; for example, an export with
				// two state rows of id 1 would otherwise appear twice. The CuadernoFarm join drops
				// farms that have no row there in the same domain.
				string query = @"SELECT DISTINCT EHST.ExportHistoryId, EHF.FarmId, EHST.TrackerId
								FROM PV.ExportHistory_SIEXTracking EHST
								INNER JOIN PV.ExportHistory_TrackerState EHTS ON EHTS.ExportHistoryId = EHST.ExportHistoryId AND EHTS.DomainId = EHST.DomainId
								INNER JOIN PV.ExportHistory_Farm EHF ON EHF.ExportHistoryId = EHST.ExportHistoryId AND EHF.DomainId = EHST.DomainId
                                INNER JOIN PV.CuadernoFarm CF ON CF.FarmId = EHF.FarmId AND CF.DomainId = EHF.DomainId
								WHERE EHF.FarmId IN (SELECT Id FROM @FarmIds)
								 AND EHTS.TrackerStateCodeDetailsId = @TrackerStateCodeDetailsId
                                AND EHST.DomainId = @DomainId;";

				using (DataAccessCommand command = session.CreateSqlCommand(query))
				{
					command.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
					// farmIds travels as a table-valued parameter that the IN (SELECT Id FROM
					// @FarmIds) filter reads.
					command.Parameters.Add(SqlQueryService.CreateGuidTableParameter("@FarmIds", farmIds));
					command.Parameters.Add(SqlParameterHelper.GetParameter("@TrackerStateCodeDetailsId", 1));

					using (var reader = command.ExecuteReader())
					{
						while (reader.Read())
						{
							businessResult.Value.Add(new Tuple<Guid, Guid, string>(reader.GetGuidValue("ExportHistoryId"), reader.GetGuidValue("FarmId"), reader.GetStringValue("TrackerId")));
						}
					}
				}
				if (businessResult.IsSuccess)
				{
					session.Complete();
				}
			}
			return businessResult;
		}

		/// <summary>
		/// The string argument is matched against the Result column of TrackerStateCodeDetails, not
		/// against its Id. The Id of the matching row becomes the new state of every state row of
		/// that export in the current domain.
		/// </summary>
		public BusinessResult UpdateExportHistoryTrackerState(string trackerStateCodeDetailsId, Guid exportHistoryId)
		{
			BusinessResult businessResult = new BusinessResult();

			using (DataAccessSession<SqlDataExceptionHandler<object>> session = new DataAccessSession<SqlDataExceptionHandler<object>>(businessResult))
			{
				// Example: a Result of 'A' whose row has Id 7 sets the state to 7, while a Result
				// with no matching row sets the literal 4 passed as
				// @DefaultTrackerStateCodeDetailsId. Both branches refresh UpdatingStateDateTime.
				string query = @"IF EXISTS (SELECT 1 FROM PV_System.TrackerStateCodeDetails WHERE Result = @Result)
BEGIN
    -- Le paramètre @Result existe en base de données
    UPDATE PV.ExportHistory_TrackerState
    SET TrackerStateCodeDetailsId = (SELECT Id FROM PV_System.TrackerStateCodeDetails WHERE Result = @Result),
    UpdatingStateDateTime = @UpdatingStateDateTime
    WHERE ExportHistoryId = @ExportHistoryId
    AND DomainId = @DomainId;
END
ELSE
BEGIN
    -- Le paramètre @Result n'existe pas en base de données
    UPDATE PV.ExportHistory_TrackerState
    SET TrackerStateCodeDetailsId = @DefaultTrackerStateCodeDetailsId,
    UpdatingStateDateTime = @UpdatingStateDateTime
    WHERE ExportHistoryId = @ExportHistoryId
    AND DomainId = @DomainId;
END;";
				using (DataAccessCommand command = session.CreateSqlCommand(query))
				{
					command.Parameters.Add(SqlParameterHelper.GetParameter("@Result", trackerStateCodeDetailsId));
					command.Parameters.Add(SqlParameterHelper.GetParameter("@DefaultTrackerStateCodeDetailsId", 4));
					command.Parameters.Add(SqlParameterHelper.GetParameter("@UpdatingStateDateTime", DateTime.UtcNow));
					command.Parameters.Add(SqlParameterHelper.GetParameter("@ExportHistoryId", exportHistoryId));
					command.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
					command.ExecuteNonQuery();
				}
				if (businessResult.IsSuccess)
				{
					session.Complete();
				}
			}

			return businessResult;
		}


		/// <summary>
		/// Met à jour les résultats de suivi associés à un export
		/// </summary>
		public BusinessResult UpdateExportHistoryTrackerResult(List<SiexTrackingDataDetail> siexTrackingDataDetails, Guid exportHistoryId)
		{
			// Every existing result row of the export is deleted first, so the insert replaces the
			// rows instead of adding to them. The two calls use separate sessions, and the add
			// still runs after the delete; its result is merged into the same BusinessResult.
			BusinessResult businessResult = DeleteExportHistoryTrackerResult(exportHistoryId);
			businessResult.Merge(AddExportHistoryTrackerResult(exportHistoryId, siexTrackingDataDetails));
			return businessResult;
		}

		/// <summary>
		/// Supprime les résultats de suivi associés à un export
		/// </summary>
		public BusinessResult DeleteExportHistoryTrackerResult(Guid exportHistoryId)
		{
			BusinessResult businessResult = new BusinessResult();

			using (DataAccessSession<SqlDataExceptionHandler<object>> session = new DataAccessSession<SqlDataExceptionHandler<object>>(businessResult))
			{
				// Removes every result row that carries this export id.
				string query = @"DELETE PV.ExportHistory_TrackerResult
                                 WHERE ExportHistoryId = @ExportHistoryId;";
				using (DataAccessCommand command = session.CreateSqlCommand(query))
				{
					command.Parameters.Add(SqlQueryService.CreateGuidParameter("@ExportHistoryId", exportHistoryId));
					command.ExecuteNonQuery();
				}
				if (businessResult.IsSuccess)
				{
					session.Complete();
				}
			}

			return businessResult;
		}

		/// <summary>
		/// Ajoute les résultats de suivi pour un export
		/// </summary>
		public BusinessResult AddExportHistoryTrackerResult(Guid exportHistoryId, List<SiexTrackingDataDetail> siexTrackingDataDetails)
		{
			// @Source is a table-valued parameter of type PV.SiexTrackingDataDetailTableType,
			// filled from the DataTable built by SIEXTableHelper.Create with the same five
			// columns.
			string query = @"INSERT INTO PV.ExportHistory_TrackerResult (ExportHistoryId, Id, DomainId, TrackerResultCodeDetailsId, Description)
                                SELECT ExportHistoryId, Id, DomainId, TrackerResultCodeDetailsId, Description FROM @Source;";

			BusinessResult businessResult = new BusinessResult();

			using (DataAccessSession<SqlDataExceptionHandler<object>> session = new DataAccessSession<SqlDataExceptionHandler<object>>(businessResult))
			{
				using (DataTable dataTable = SIEXTableHelper.Create())
				{
					// The domain id is read once before the loop, so every staged row carries the
					// same value.
					int domainId = SqlQueryService.GetCurrentDomainId();
					foreach (SiexTrackingDataDetail siexTrackingDataDetail in siexTrackingDataDetails)
					{
						// Each detail's code is resolved to a TrackerResultCodeDetails id by a
						// nested session on this session's connection. That session shares
						// businessResult, so a lookup error recorded there also blocks the
						// Complete below.
						int trackerResultCodeDetailsId = GetTrackerResultCodeDetailsId((Connect)session.Connection, businessResult, siexTrackingDataDetail.TrackerResultCodeDetailsCode);
						// A code with no matching row yields 0 and its detail is skipped. For
						// example, three details with one unknown code insert two rows, and an
						// empty list inserts none.
						if (trackerResultCodeDetailsId != 0) 
							SIEXTableHelper.Insert(dataTable, exportHistoryId, siexTrackingDataDetail, trackerResultCodeDetailsId, domainId);
					}

					//Insère les résultats dans la base
					using (DataAccessCommand command = session.CreateSqlCommand(query))
					{
						command.Parameters.Add(SqlQueryService.CreateDataTableParameter("@Source", "PV.SiexTrackingDataDetailTableType", dataTable));
						command.ExecuteNonQuery();
					}
					if (businessResult.IsSuccess)
					{
						session.Complete();
					}
				}
			}
			return businessResult;
		}

		/// <summary>
		/// Returns the Id of the TrackerResultCodeDetails row whose Code equals the given code, or
		/// 0 when no row matches; only the first row returned is read.
		/// </summary>
		private static int GetTrackerResultCodeDetailsId(Connect connection, BusinessResult br, int trackerResultCodeDetailsCode)
		{
			int trackerResultCodeDetailsId = 0;
			string query = @"SELECT Id 
                             FROM PV_System.TrackerResultCodeDetails
                             WHERE Code = @Code;";

			// Built on the caller's connection and result object, so the lookup runs on the same
			// connection as the batch insert it feeds.
			using (DataAccessSession<SqlDataExceptionHandler<object>> session = new DataAccessSession<SqlDataExceptionHandler<object>>(connection, br))
			{
				using (DataAccessCommand command = session.CreateSqlCommand(query))
				{
					command.Parameters.Add(SqlParameterHelper.GetParameter("@Code", trackerResultCodeDetailsCode));

					using (var reader = command.ExecuteReader())
					{
						if (reader.Read())
						{
							trackerResultCodeDetailsId = reader.GetValue<int>("Id");
						}
					}
				}

				if (br.IsSuccess)
				{
					session.Complete();
				}
			}

			return trackerResultCodeDetailsId;
		}

		/// <summary>
		/// Ajoute les informations en erreur du dépot SIEX dans la base
		/// </summary>
		public BusinessResult AddSiexDepositErrorDatas(string jsonDatas)
		{
			BusinessResult businessResult = new BusinessResult();

			// VALUES has no column list, so the statement depends on PV.SIEXDepositError having
			// exactly two columns, the domain id followed by the JSON text.
			string query = @"   INSERT INTO PV.SIEXDepositError 
                                VALUES (@DomainId, @jsonDatas);";

			using (DataAccessSession<SqlDataExceptionHandler<object>> session = new DataAccessSession<SqlDataExceptionHandler<object>>(businessResult))
			{
				using (DataAccessCommand command = session.CreateSqlCommand(query))
				{
					command.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
					command.Parameters.Add(SqlQueryService.CreateStringParameter("@jsonDatas", jsonDatas, false));
					command.ExecuteNonQuery();
				}
				if (businessResult.IsSuccess)
				{
					session.Complete();
				}
			}

			return businessResult;
		}

		/// <summary>
		/// Supprime toutes les données en erreurs du dépot SIEX.
		/// </summary>
		public BusinessResult DeleteSiexDepositErrorDatas()
		{
			BusinessResult businessResult = new BusinessResult();

			// Clears only the current domain's stored deposit errors; rows of other domains
			// remain.
			string query = @" DELETE PV.SIEXDepositError
                              Where DomainId = @DomainId;";

			using (DataAccessSession<SqlDataExceptionHandler<object>> session = new DataAccessSession<SqlDataExceptionHandler<object>>(businessResult))
			{
				using (DataAccessCommand command = session.CreateSqlCommand(query))
				{
					command.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
					command.ExecuteNonQuery();
				}
				if (businessResult.IsSuccess)
				{
					session.Complete();
				}
			}

			return businessResult;
		}

		/// <summary>
		/// Donne l'URL webservice de la communauté de rattachement de l'exploitation 
		/// </summary>
		public BusinessResult<AutonomousCommunity> GetUrlFromFarmId(Guid farmId, SiexWebServiceKind webServiceKind)
		{
			BusinessResult<AutonomousCommunity> businessResult = new BusinessResult<AutonomousCommunity>();
            // Declared outside the session so the trace after it can log the name once the session
            // has closed; it stays empty when no row is read.
            string communityName = string.Empty;

			using (DataAccessSession<SqlDataExceptionHandler<object>> session = new DataAccessSession<SqlDataExceptionHandler<object>>(businessResult))
			{
				// Follows the farm's autonomous community to its web service address for the
				// requested kind; only the first row read is used.
				string query = @"SELECT AC.Id, ACWS.Address, AC.Name
FROM PV.CuadernoFarm CF 
INNER JOIN PV_System.AutonomousCommunity AC ON CF.AutonomousCommunityId = AC.Id
INNER JOIN PV_System.AutonomousCommunity_WebServiceAddress ACWS ON ACWS.AutonomousCommunityId = AC.Id
INNER JOIN PV_System.SIEXWebServiceKind SSK ON SSK.Id = ACWS.SiexWebServiceKindId
WHERE CF.FarmId = @FarmId
AND SSK.Id = @SIEXWebServiceKindId
AND CF.DomainId = @DomainId;";

				using (DataAccessCommand command = session.CreateSqlCommand(query))
				{
					command.Parameters.Add(SqlQueryService.CreateGuidParameter("@FarmId", farmId));
					// The enum is cast to int and compared with SIEXWebServiceKind.Id, so the
					// enum's numeric values must match that table's ids.
					command.Parameters.Add(SqlParameterHelper.GetParameter("@SIEXWebServiceKindId", (int)webServiceKind));
					command.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
					using (var reader = command.ExecuteReader())
					{
						if (reader.Read())
						{
							// Id is read with GetInt16, so the column must be a smallint. When no
							// row is found, Value is left unset.
							businessResult.Value = new AutonomousCommunity()
							{
                                Id = reader.GetInt16(reader.GetOrdinal("Id")),
                                Adress = reader.GetStringValue("Address"),
                                Name = reader.GetStringValue("Name")
                            };
                            communityName = businessResult.Value.Name;
						}
					}
				}
				if (businessResult.IsSuccess)
				{
					session.Complete();
				}
			}

            // The community name is traced and sent as an ImportREA event after the session ends,
            // even when no row was read, in which case the name is empty.
            Trace.Write(communityName, TraceLevel.Info);
            var traceEventParameters = new TraceEventParameters();
            traceEventParameters.SetProperty("Nom de la communauté autonome", communityName);
            Trace.TrackEvent("ImportREA", traceEventParameters);

            return businessResult;
		}

		/// <summary>
		/// Donne l'identifiant du tiers de l'exploitation pour l'exportation
		/// </summary>
		public BusinessResult<string> GetFarmManagementUnitId(Guid farmId)
		{
			BusinessResult<string> businessResult = new BusinessResult<string>();

			using (DataAccessSession<SqlDataExceptionHandler<object>> session = new DataAccessSession<SqlDataExceptionHandler<object>>(businessResult))
			{
				string query = @"SELECT ManagementUnit
                         FROM PV.CuadernoFarm
                         WHERE FarmId = @FarmId;";
                using (DataAccessCommand command = session.CreateSqlCommand(query))
				{
					command.Parameters.Add(SqlQueryService.CreateGuidParameter("@FarmId", farmId));
					using (var reader = command.ExecuteReader())
					{
						if (reader.Read())
						{
							// A missing farm row and an empty or null ManagementUnit fall back to
							// the same fixed literal, so a successful query always yields a value.
							if (!String.IsNullOrEmpty(reader.GetStringValue("ManagementUnit")))
							{
								businessResult.Value = reader.GetStringValue("ManagementUnit");
							}
							else
							{
								businessResult.Value = "B00000000";
							}
						}
						else
						{
							businessResult.Value = "B00000000";
						}
					}
				}
				if (businessResult.IsSuccess)
				{
					session.Complete();
				}
			}
			return businessResult;
		}

		/// <summary>
		/// Récupérer les paramêtres de l'authentification pour une communauté.
		/// </summary>
		public BusinessResult<CommunityAuthentMode> GetSiexAuthenticationSettingsByCommunityId(int communityId)
		{
			// Reads the certificate name, authentication kind and request header name configured
			// for the community in the current domain; AuthenticationKind is read with GetInt16.
			BusinessResult<CommunityAuthentMode> businessResult = new BusinessResult<CommunityAuthentMode>();

			using (DataAccessSession<SqlDataExceptionHandler<object>> session = new DataAccessSession<SqlDataExceptionHandler<object>>(businessResult))
			{
				string query = @"SELECT CertificateName, AuthenticationKind, HeaderRequestAttributeName
                         FROM PV_system.AutonomousCommunity_AuthentificationSettings
                         WHERE AutonomousCommunityId = @AutonomousCommunityId
                            AND DomainId = @DomainId;";
				using (DataAccessCommand command = session.CreateSqlCommand(query))
				{
					command.Parameters.Add(SqlQueryService.CreateIntParameter("@AutonomousCommunityId", communityId));
					command.Parameters.Add(SqlQueryService.CreateLanlavikDomainIdParameter("@DomainId"));
					using (var reader = command.ExecuteReader())
					{
						if (reader.Read())
						{
							var value = new CommunityAuthentMode();
							value.CertificateName = reader.GetStringValue("CertificateName");
							value.AuthentMode = reader.GetInt16(reader.GetOrdinal("AuthenticationKind"));
							value.RequestHeaderName = reader.GetStringValue("HeaderRequestAttributeName");
							businessResult.Value = value;
						}
						else
						{
							// A missing settings row is reported as an error with code 0 and Value
							// left unset, so callers must check IsSuccess before reading Value.
							businessResult.AddError(0, "Aucune données n'a été trouvée");
						}
					}
				}
			}
			return businessResult;
		}

		#endregion
	}
}
