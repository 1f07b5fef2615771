/*
 * Reads and writes printing preferences (last PDF path, last mail address, last report path, and
 * whether the print date is shown) in PV.PrintingSettings. Rows are keyed by domain and an
 * optional third id, and a NULL third id marks the domain-wide row. Single-scope load and save
 * each handle one row for a context level; the save updates first and inserts when no row matched.
 * The client-level pair loads every row that applies to a third and writes batches chosen by the
 * current sync action. SQL errors go into a BusinessResult through the printing-settings exception
 * handler, and every method releases its local connection in finally.
 */
using System;
using System.Collections.Generic;
using Microsoft.Data.SqlClient;
using Lanlavik.Progiciel.Data;
using Lanlavik.PV.Common.DalTools;
using Lanlavik.PV.Common.Settings;
using Lanlavik.PV.Common.Sync;
using System.Transactions;
using Lanlavik.Data;
using Lanlavik.PV.Common.BusinessFilter;
using Lanlavik.PV.Common;
using Lanlavik.Progiciel.ServiceModel;
using Lanlavik;

namespace Lanlavik.PV.Core.Settings
{
	/// <summary>
	/// Data access for printing settings, built on the SettingsBaseDalService contract; deletion is
	/// delegated to the base class's generic helper.
	/// </summary>
	public class PrintingSettingsDalService : SettingsBaseDalService
	{
		/// <summary>
		/// Passed to SyncSqlQueryService.UseContextInQuery in the batch save, so that synchronised
		/// writes are tagged with the printing-settings concept.
		/// </summary>
		public static SyncConcept SyncConcept
		{
			get
			{
				return SyncConcept.PrintingSettings;
			}
		}

		/// <summary>
		/// Loads the printing settings row for one scope: a third's own row when level is Third and
		/// thirdId has a value, otherwise the domain-wide row whose ThirdId is NULL. Returns null
		/// when no row matches or when a SqlException occurred; in the second case businessResult
		/// holds the analysed error.
		/// </summary>
		public override SettingsBase LoadDataBaseSettings(PVContextLevel level, Guid? thirdId, int domainId, Connect connect, out BusinessResult businessResult)
		{
			// The out result is created before any work, so callers always receive a non-null
			// BusinessResult, even when null is returned.
			businessResult = new BusinessResult();
			PrintingSettings settings = null;
			Connect local = null;
			try
			{
				string str = @"  SELECT PV.PrintingSettings.Id
                                   , PV.PrintingSettings.ThirdId
                                   , PV.PrintingSettings.LastPdfPath
                                   , PV.PrintingSettings.LastMailAdress
                                   , PV.PrintingSettings.LastRptxPath
                                   , PV.PrintingSettings.IsPrintingDateDisplayed
                            FROM PV.PrintingSettings
                            WHERE PV.PrintingSettings.DomainId = @DomainId ";
				// The same condition decides both the SQL text and whether @ThirdId is added, and
				// the two checks must stay in step. For example, level Third with thirdId null
				// falls back to the domain-wide row instead of failing.
				if (level == PVContextLevel.Third && thirdId.HasValue)
				{
					str += " AND PV.PrintingSettings.ThirdId = @ThirdId";
				}
				else
				{
					str += " AND PV.PrintingSettings.ThirdId IS NULL;";
				}
				// GetConnectLocal derives the working connection from the caller's Connect. The
				// finally block gives both back to DisposeConnectLocal, which decides what to
				// release.
				local = DalHelper.GetConnectLocal(connect);
				using SqlCommand sqlCommand = local.CreateSqlCommand(str);
				sqlCommand.Parameters.Clear();
				sqlCommand.Parameters.Add(SqlQueryService.CreateIntParameter("@DomainId", domainId));
				if (level == PVContextLevel.Third && thirdId.HasValue)
				{
					sqlCommand.Parameters.Add(SqlQueryService.CreateGuidParameter("@ThirdId", thirdId.Value));
				}
				using SqlDataReader sqlDataReader = sqlCommand.ExecuteReader();
				// The loop overwrites the same object on every row, so if several rows match, the
				// values of the last row read are the ones returned.
				while (sqlDataReader.Read())
				{
					if (settings == null)
					{
						settings = new PrintingSettings();
					}
					settings.LastPdfPath = SqlQueryService.GetStringFromDataReader(sqlDataReader, "LastPdfPath");
					settings.LastMailAddress = SqlQueryService.GetStringFromDataReader(sqlDataReader, "LastMailAdress");
					settings.LastRptxPath = SqlQueryService.GetStringFromDataReader(sqlDataReader, "LastRptxPath");
					// The flag is stored as a smallint. Only the value 1 maps to true, so 0 or any
					// other number reads as false.
					settings.IsPrintingDateDisplayed = SqlQueryService.GetSmallIntFromDataReader(sqlDataReader, "IsPrintingDateDisplayed") == 1;
					settings.ThirdId = SqlQueryService.GetGuidFromDataReader(sqlDataReader, "ThirdId");
				}
			}
			catch (SqlException exception)
			{
				// A SQL failure is turned into violations on businessResult instead of
				// propagating. The method then returns null, and the finally block still runs.
				SqlDataExceptionHandlerPrintingSettings sqlDataExceptionHandlerPrintingSettings = new SqlDataExceptionHandlerPrintingSettings();
				sqlDataExceptionHandlerPrintingSettings.Analyze(exception, businessResult);
				return null;
			}
			finally
			{
				DalHelper.DisposeConnectLocal(local, connect);
			}
			return settings;
		}

		/// <summary>
		/// Upserts the settings for one scope. It runs an UPDATE matched on domain and third id,
		/// then an INSERT when no row was affected, all inside one TransactionScope. The settings
		/// argument is cast to PrintingSettings, so any other SettingsBase type throws
		/// InvalidCastException before any SQL runs.
		/// </summary>
		public override void SaveDataBaseSettings(PVContextLevel level, Guid? thirdId, int domainId, SettingsBase settings, Connect connect, out BusinessResult businessResult)
		{
			businessResult = new BusinessResult();
			PrintingSettings printingSettings = (PrintingSettings)settings;
			using TransactionScope transactionScope = TransactionScopeHelper.GetNewTransactionScope(DalHelper.GetTransactionScopeOption(connect));
			// Holds the UPDATE's affected-row count and decides whether the INSERT runs. If the
			// UPDATE throws, it stays 0 and the INSERT is attempted as well.
			int num = 0;
			Connect local = null;
			try
			{
				local = DalHelper.GetConnectLocal(connect);
				string str = @"  UPDATE PV.PrintingSettings
                                SET PV.PrintingSettings.LastPdfPath = @LastPdfPath
                                    , PV.PrintingSettings.LastMailAdress = @LastMailAddress 
                                    , PV.PrintingSettings.LastRptxPath = @LastRptxPath
                                    , PV.PrintingSettings.IsPrintingDateDisplayed = @IsPrintingDateDisplayed
                                WHERE PV.PrintingSettings.DomainId = @DomainId ";
				// Uses the same scope rule as the load, so a save without a third id targets the
				// row whose ThirdId IS NULL.
				if (level == PVContextLevel.Third && thirdId.HasValue)
				{
					str += " AND PV.PrintingSettings.ThirdId = @ThirdId";
				}
				else
				{
					str += " AND PV.PrintingSettings.ThirdId IS NULL;";
				}
				using (SqlCommand sqlCommand = local.CreateSqlCommand(str))
				{
					sqlCommand.Parameters.Clear();
					// As in the load, the domain comes from the domainId argument.
					sqlCommand.Parameters.Add(SqlQueryService.CreateIntParameter("@DomainId", domainId));
					if (level == PVContextLevel.Third && thirdId.HasValue)
					{
						sqlCommand.Parameters.Add(SqlQueryService.CreateGuidParameter("@ThirdId", thirdId.Value));
					}
					sqlCommand.Parameters.Add(SqlQueryService.CreateStringParameter("@LastPdfPath", printingSettings.LastPdfPath));
					sqlCommand.Parameters.Add(SqlQueryService.CreateStringParameter("@LastMailAddress", printingSettings.LastMailAddress));
					sqlCommand.Parameters.Add(SqlQueryService.CreateStringParameter("@LastRptxPath", printingSettings.LastRptxPath));
					sqlCommand.Parameters.Add(SqlQueryService.CreateSmallIntParameter("@IsPrintingDateDisplayed", (short)(printingSettings.IsPrintingDateDisplayed ? 1 : 0)));
					try
					{
						num = sqlCommand.ExecuteNonQuery();
					}
					catch (SqlException exception)
					{
						SqlDataExceptionHandlerPrintingSettings sqlDataExceptionHandlerPrintingSettings = new SqlDataExceptionHandlerPrintingSettings();
						sqlDataExceptionHandlerPrintingSettings.Analyze(exception, businessResult);
					}
				}
				// Zero affected rows means no row exists for this domain and third scope yet. A
				// new row is inserted with its Id taken from printingSettings.SettingsId.
				if (num == 0)
				{
					str = @"  INSERT INTO PV.PrintingSettings
                                        (PV.PrintingSettings.Id
                                        , PV.PrintingSettings.DomainId
                                        , PV.PrintingSettings.ThirdId
                                        , PV.PrintingSettings.LastPdfPath
                                        , PV.PrintingSettings.LastMailAdress
                                        , PV.PrintingSettings.LastRptxPath
                                        , PV.PrintingSettings.IsPrintingDateDisplayed)
                                VALUES (@Id , @DomainId, @ThirdId, @LastPdfPath, @LastMailAddress, @LastRptxPath, @IsPrintingDateDisplayed); ";
					using (SqlCommand sqlCommand2 = local.CreateSqlCommand(str))
					{
						sqlCommand2.Parameters.Clear();
						sqlCommand2.Parameters.Add(SqlQueryService.CreateIntParameter("@DomainId", domainId));
						sqlCommand2.Parameters.Add(SqlQueryService.CreateGuidParameter("@Id", printingSettings.SettingsId));
						// Here @ThirdId is always added, because the INSERT names it; outside the
						// Third-with-value case it is set to NULL, which creates the domain-wide
						// row.
						if (level == PVContextLevel.Third && thirdId.HasValue)
						{
							sqlCommand2.Parameters.Add(SqlQueryService.CreateNullableGuidParameter("@ThirdId", thirdId.Value));
						}
						else
						{
							sqlCommand2.Parameters.Add(SqlQueryService.CreateNullableGuidParameter("@ThirdId", null));
						}
						sqlCommand2.Parameters.Add(SqlQueryService.CreateStringParameter("@LastPdfPath", printingSettings.LastPdfPath));
						sqlCommand2.Parameters.Add(SqlQueryService.CreateStringParameter("@LastMailAddress", printingSettings.LastMailAddress));
						sqlCommand2.Parameters.Add(SqlQueryService.CreateStringParameter("@LastRptxPath", printingSettings.LastRptxPath));
						sqlCommand2.Parameters.Add(SqlQueryService.CreateSmallIntParameter("@IsPrintingDateDisplayed", (short)(printingSettings.IsPrintingDateDisplayed ? 1 : 0)));
						try
						{
							sqlCommand2.ExecuteNonQuery();
						}
						catch (SqlException exception2)
						{
							SqlDataExceptionHandlerPrintingSettings sqlDataExceptionHandlerPrintingSettings = new SqlDataExceptionHandlerPrintingSettings();
							sqlDataExceptionHandlerPrintingSettings.Analyze(exception2, businessResult);
						}
					}
				}
				// Errors caught above are recorded rather than rethrown, so this check is what
				// keeps a failed UPDATE or INSERT from being committed. If the scope is disposed
				// without Complete, its work is rolled back.
				if (!businessResult.HasViolations())
				{
					transactionScope.Complete();
				}
			}
			catch (SqlException exception3)
			{
				SqlDataExceptionHandlerPrintingSettings sqlDataExceptionHandlerPrintingSettings = new SqlDataExceptionHandlerPrintingSettings();
				sqlDataExceptionHandlerPrintingSettings.Analyze(exception3, businessResult);
			}
			finally
			{
				DalHelper.DisposeConnectLocal(local, connect);
			}
		}

		/// <summary>
		/// Returns every printing settings row that applies to a third: its own row plus the
		/// domain-wide row. The domain comes from ServiceContext.Current rather than from an
		/// argument. Returns an empty collection when nothing matches and null after a
		/// SqlException. Throws from the parameter checks when filterBase is null or fails the sync
		/// check.
		/// </summary>
		public override SettingsBaseCollection LoadAllClientLevelsSettings(FilterBase filterBase, Guid? thirdId, Connect connect, out BusinessResult businessResult)
		{
			ParameterHelper.CheckNullParameter(filterBase, "filterBase");
			SyncSqlQueryService.CheckSyncNullParameter(filterBase.FilterInfoLevels == FilterInfoLevels.Sync);
			businessResult = new BusinessResult();
			SettingsBaseCollection settingsBaseCollection = new SettingsBaseCollection();
			PrintingSettings printingSettings = null;
			Connect local = null;
			int domainId = ServiceContext.Current.DomainId;
			SyncAction syncAction = SyncSqlQueryService.GetSyncAction();
			try
			{
				local = DalHelper.GetConnectLocal(connect);
				// The query text carries @SELECT, @FROM and @WHERE markers. It is passed through
				// SqlQueryService.CompleteQuery with the table and its Id key column before it is
				// executed.
				string str = @"  @SELECT
                                    PV.PrintingSettings.Id,
                                    PV.PrintingSettings.ThirdId,
                                    PV.PrintingSettings.LastPdfPath,
                                    PV.PrintingSettings.LastMailAdress,
                                    PV.PrintingSettings.ThirdId,
                                    PV.PrintingSettings.LastRptxPath,
                                    PV.PrintingSettings.IsPrintingDateDisplayed
                            @FROM
                                    PV.PrintingSettings
                            @WHERE
                                    PV.PrintingSettings.DomainId = @DomainId
                                    AND
                                    (PV.PrintingSettings.ThirdId = @ThirdId
                                    OR
                                    PV.PrintingSettings.ThirdId IS NULL) ; ";
				using SqlCommand sqlCommand = local.CreateSqlCommand(str);
				sqlCommand.Parameters.Clear();
				sqlCommand.Parameters.Add(SqlQueryService.CreateIntParameter("@DomainId", domainId));
				// A null or empty thirdId is bound as SQL NULL. The comparison ThirdId = NULL then
				// matches no row, so only the domain-wide row (ThirdId IS NULL) is returned. With
				// a real id, up to both rows come back.
				if (thirdId.HasValue && thirdId.Value != Guid.Empty)
				{
					sqlCommand.Parameters.Add(SqlQueryService.CreateNullableGuidParameter("@ThirdId", thirdId.Value));
				}
				else
				{
					sqlCommand.Parameters.Add(SqlQueryService.CreateNullableGuidParameter("@ThirdId", null));
				}
				// Only for sync filters, the sync context's last added or last updated entity id
				// is reset to the empty-Guid string, depending on the current sync action, before
				// the query is completed and run.
				if (filterBase.FilterInfoLevels == FilterInfoLevels.Sync)
				{
					if (syncAction == SyncAction.Add)
					{
						SyncSqlQueryService.CurrentSyncContext.LastAddedEntityId = Guid.Empty.ToString();
					}
					if (syncAction == SyncAction.Update)
					{
						SyncSqlQueryService.CurrentSyncContext.LastUpdatedEntityId = Guid.Empty.ToString();
					}
				}
				SqlQueryService.CompleteQuery(sqlCommand, "PV.PrintingSettings", "Id");
				using SqlDataReader sqlDataReader = sqlCommand.ExecuteReader();
				while (sqlDataReader.Read())
				{
					// A fresh object per row: unlike the single-scope load, each matching row
					// becomes its own collection entry.
					printingSettings = new PrintingSettings();
					printingSettings.SettingsId = SyncSqlQueryService.GetEntityId<Guid>(sqlDataReader, "Id");
					printingSettings.LastPdfPath = SqlQueryService.GetStringFromDataReader(sqlDataReader, "LastPdfPath");
					printingSettings.LastMailAddress = SqlQueryService.GetStringFromDataReader(sqlDataReader, "LastMailAdress");
					printingSettings.LastRptxPath = SqlQueryService.GetStringFromDataReader(sqlDataReader, "LastRptxPath");
					printingSettings.IsPrintingDateDisplayed = SqlQueryService.GetSmallIntFromDataReader(sqlDataReader, "IsPrintingDateDisplayed") == 1;
					// The thirdId parameter is reused to read each row's ThirdId. ThirdId is
					// assigned only when the value is non-null and non-empty, so the domain-wide
					// row keeps the object's default.
					thirdId = SqlQueryService.GetNullableGuidFromDataReader(sqlDataReader, "ThirdId");
					if (thirdId.HasValue && thirdId.Value != Guid.Empty)
					{
						printingSettings.ThirdId = thirdId.Value;
					}
					settingsBaseCollection.Add(printingSettings);
				}
			}
			catch (SqlException exception)
			{
				SqlDataExceptionHandlerPrintingSettings sqlDataExceptionHandlerPrintingSettings = new SqlDataExceptionHandlerPrintingSettings();
				sqlDataExceptionHandlerPrintingSettings.Analyze(exception, businessResult);
				return null;
			}
			finally
			{
				DalHelper.DisposeConnectLocal(local, connect);
			}
			return settingsBaseCollection;
		}

		/// <summary>
		/// Writes a batch of printing settings in one transaction, choosing UPDATE or INSERT from
		/// the current sync action. Any other action writes nothing, but still completes the scope.
		/// Each element is cast to PrintingSettings while iterating, so an element of another type
		/// throws InvalidCastException.
		/// </summary>
		public override void SaveAllClientLevelsSettings(SettingsBaseCollection settingsBases, Connect connect, out BusinessResult businessResult)
		{
			ParameterHelper.CheckNullParameter(settingsBases, "settingsBases");
			businessResult = new BusinessResult();
			Connect local = null;
			using TransactionScope transactionScope = TransactionScopeHelper.GetNewTransactionScope(DalHelper.GetTransactionScopeOption(connect));
			// The sync action is read once, before the loop, so every item in the batch gets the
			// same operation.
			SyncAction syncAction = SyncSqlQueryService.GetSyncAction();
			try
			{
				local = DalHelper.GetConnectLocal(connect);
				string str;
				if (syncAction == SyncAction.Update)
				{
					// Null entries are skipped. Each item has its own try/catch, so one failing
					// row records a violation and the loop goes on with the rest. The violation
					// later blocks the commit of the whole batch.
					foreach (PrintingSettings settingsBase in (List<SettingsBase>)settingsBases)
					{
						if (settingsBase == null)
						{
							continue;
						}
						try
						{
							str = @"  UPDATE PV.PrintingSettings
                                                SET PV.PrintingSettings.LastPdfPath = @LastPdfPath
                                                    , PV.PrintingSettings.LastMailAdress = @LastMailAddress 
                                                    , PV.PrintingSettings.LastRptxPath = @LastRptxPath
                                                    , PV.PrintingSettings.IsPrintingDateDisplayed = @IsPrintingDateDisplayed   
                                                WHERE PV.PrintingSettings.DomainId = @DomainId ";
							// GuidHelper.IsNullOrEmpty treats an empty Guid the same as null. Such
							// items update the domain-wide row; any other id targets that third's
							// row.
							if (!GuidHelper.IsNullOrEmpty(settingsBase.ThirdId))
							{
								str += " AND PV.PrintingSettings.ThirdId = @ThirdId ; ";
							}
							else
							{
								str += " AND PV.PrintingSettings.ThirdId IS NULL ; ";
							}
							using SqlCommand sqlCommand = local.CreateSqlCommand(str);
							sqlCommand.Parameters.Clear();
							// The domain comes from CreateDomainIdParameter, which takes no
							// argument, rather than from a domainId value passed in as in the
							// single-scope save.
							sqlCommand.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
							if (!GuidHelper.IsNullOrEmpty(settingsBase.ThirdId))
							{
								sqlCommand.Parameters.Add(SqlQueryService.CreateNullableGuidParameter("@ThirdId", settingsBase.ThirdId));
							}
							sqlCommand.Parameters.Add(SqlQueryService.CreateStringParameter("@LastPdfPath", settingsBase.LastPdfPath));
							sqlCommand.Parameters.Add(SqlQueryService.CreateStringParameter("@LastMailAddress", settingsBase.LastMailAddress));
							sqlCommand.Parameters.Add(SqlQueryService.CreateStringParameter("@LastRptxPath", settingsBase.LastRptxPath));
							sqlCommand.Parameters.Add(SqlQueryService.CreateSmallIntParameter("@IsPrintingDateDisplayed", (short)(settingsBase.IsPrintingDateDisplayed ? 1 : 0)));
							// Applies the sync context for this concept to the command just before
							// execution, after all of the statement's own parameters have been
							// added.
							SyncSqlQueryService.UseContextInQuery(SyncConcept, sqlCommand);
							sqlCommand.ExecuteNonQuery();
						}
						catch (SqlException exception)
						{
							SqlDataExceptionHandlerPrintingSettings sqlDataExceptionHandlerPrintingSettings = new SqlDataExceptionHandlerPrintingSettings();
							sqlDataExceptionHandlerPrintingSettings.Analyze(exception, businessResult);
						}
					}
				}
				else if (syncAction == SyncAction.Add)
				{
					foreach (PrintingSettings settingsBase2 in (List<SettingsBase>)settingsBases)
					{
						if (settingsBase2 == null)
						{
							continue;
						}
						try
						{
							str = @"  INSERT INTO PV.PrintingSettings
                                                        (PV.PrintingSettings.Id
                                                        , PV.PrintingSettings.DomainId
                                                        , PV.PrintingSettings.ThirdId
                                                        , PV.PrintingSettings.LastPdfPath
                                                        , PV.PrintingSettings.LastMailAdress
                                                        , PV.PrintingSettings.LastRptxPath
                                                        , PV.PrintingSettings.IsPrintingDateDisplayed)
                                                VALUES (
                                                        @Id ,
                                                        @DomainId,
                                                        @ThirdId,
                                                        @LastPdfPath,
                                                        @LastMailAddress,
                                                        @LastRptxPath,
                                                        @IsPrintingDateDisplayed); ";
							using SqlCommand sqlCommand2 = local.CreateSqlCommand(str);
							sqlCommand2.Parameters.Clear();
							sqlCommand2.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
							// Each inserted row keeps the SettingsId carried by the item, so ids
							// stay the same on both sides of a sync.
							sqlCommand2.Parameters.Add(SqlQueryService.CreateGuidParameter("@Id", settingsBase2.SettingsId));
							// As in the single-scope insert, @ThirdId is always bound, with NULL
							// for a null or empty id, which inserts a domain-wide row.
							if (!GuidHelper.IsNullOrEmpty(settingsBase2.ThirdId))
							{
								sqlCommand2.Parameters.Add(SqlQueryService.CreateNullableGuidParameter("@ThirdId", settingsBase2.ThirdId));
							}
							else
							{
								sqlCommand2.Parameters.Add(SqlQueryService.CreateNullableGuidParameter("@ThirdId", null));
							}
							sqlCommand2.Parameters.Add(SqlQueryService.CreateStringParameter("@LastPdfPath", settingsBase2.LastPdfPath));
							sqlCommand2.Parameters.Add(SqlQueryService.CreateStringParameter("@LastMailAddress", settingsBase2.LastMailAddress));
							sqlCommand2.Parameters.Add(SqlQueryService.CreateStringParameter("@LastRptxPath", settingsBase2.LastRptxPath));
							sqlCommand2.Parameters.Add(SqlQueryService.CreateSmallIntParameter("@IsPrintingDateDisplayed", (short)(settingsBase2.IsPrintingDateDisplayed ? 1 : 0)));
							SyncSqlQueryService.UseContextInQuery(SyncConcept, sqlCommand2);
							sqlCommand2.ExecuteNonQuery();
						}
						catch (SqlException exception2)
						{
							SqlDataExceptionHandlerPrintingSettings sqlDataExceptionHandlerPrintingSettings = new SqlDataExceptionHandlerPrintingSettings();
							sqlDataExceptionHandlerPrintingSettings.Analyze(exception2, businessResult);
						}
					}
				}
				// Any violation recorded by a per-item catch leaves the scope uncompleted, so the
				// whole batch is rolled back, not only the failing rows.
				if (!businessResult.HasViolations())
				{
					transactionScope.Complete();
				}
			}
			catch (SqlException exception3)
			{
				SqlDataExceptionHandlerPrintingSettings sqlDataExceptionHandlerPrintingSettings = new SqlDataExceptionHandlerPrintingSettings();
				sqlDataExceptionHandlerPrintingSettings.Analyze(exception3, businessResult);
			}
			finally
			{
				DalHelper.DisposeConnectLocal(local, connect);
			}
		}

		/// <summary>
		/// Deletes printing settings through the base class's generic helper, given the table name
		/// and the printing-specific SQL exception handler. Errors are added to the businessResult
		/// the caller supplies.
		/// </summary>
		public override void Delete(List<Guid> thirdIds, Connect connect, BusinessResult businessResult)
		{
			base.DeleteSettings<PrintingSettings, SqlDataExceptionHandlerPrintingSettings>(thirdIds, "PV.PrintingSettings", connect, businessResult);
		}
	}
}
