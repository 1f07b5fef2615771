/*
 * Reads and writes soil-analysis threshold rows in PV.PlotUserSettings. Rows are scoped by domain
 * and by either one third or a null-third row. The single-row load and save use the third filter
 * only when the level is ThirdLevel and a third id is given. Save tries an UPDATE and falls back
 * to an INSERT when no row changed. Delete removes the rows for a list of thirds in one statement.
 * The all-levels load and save serve synchronization: they read the current sync action and pass
 * their commands through the sync query helpers. Each session is completed only when its business
 * result reports success.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Lanlavik.Data;
using Lanlavik.Data.SqlClient;
using Lanlavik.PV.Common.BusinessFilter;
using Lanlavik.PV.Common.DalTools;
using Lanlavik.PV.Common.Settings;
using Lanlavik.PV.Common.Sync;
using Lanlavik.Progiciel.Data;

namespace Lanlavik.PV.Core.Settings
{
	public class PlotUserSettingsDalService : SettingsBaseDalService
	{
		/// <summary>
		/// Delegates with a null param and merges the inner result's outcome into the out
		/// parameter. It returns null when no row matches.
		/// </summary>
		public override SettingsBase LoadDataBaseSettings(PVContextLevel level, Guid? thirdId, int domainId, Connect connect, out BusinessResult businessResult)
		{
			businessResult = new BusinessResult();
			BusinessResult<SettingsBase> res = LoadDataBaseSettings(level, null, thirdId, domainId, connect);
			businessResult.Merge(res);
			return res.Value;
		}

		/// <summary>
		/// Only the first matching row is read, and Value stays null when nothing matches.
		/// </summary>
		public override BusinessResult<SettingsBase> LoadDataBaseSettings(PVContextLevel level, object param, Guid? thirdId, int domainId, Connect connect)
		{
			BusinessResult<SettingsBase> result = new BusinessResult<SettingsBase>();
            using (DataAccessSession<SqlDataExceptionHandler<object>> session = new DataAccessSession<SqlDataExceptionHandler<object>>(connect, result))
			{
				string query = @"
SELECT
    PUS.Id,
    PUS.ThirdId,
    PUS.SoilAnalysisVigilanceThreshold,
    PUS.SoilAnalysisAlertThreshold
FROM PV.PlotUserSettings PUS
WHERE PUS.DomainId = @DomainId ";

				// Both conditions must hold. For example, ThirdLevel with a null thirdId falls to
				// the IS NULL branch and loads the domain-wide row.
				if (level == PVContextLevel.ThirdLevel && (thirdId.HasValue))
				{
					query += " AND PUS.ThirdId = @ThirdId ;";
				}
				else
				{
					query += " AND PUS.ThirdId IS NULL ;";
				}

				using (DataAccessCommand cmd = session.CreateSqlCommand(query))
				{
					cmd.Parameters.Add(SqlQueryService.CreateIntParameter("@DomainId", domainId));
					// This uses the same condition as the query text, so the @ThirdId placeholder
					// and its parameter are always added together.
					if (level == PVContextLevel.ThirdLevel && (thirdId.HasValue))
					{
						cmd.Parameters.Add(SqlQueryService.CreateGuidParameter("@ThirdId", thirdId.Value));
					}

					using (DataAccessReaderResult res = cmd.ExecuteReader())
					{
						if (res.Read())
						{
							PlotUserSettings value = new PlotUserSettings()
							{
								SettingsId = res.GetGuidValue("Id"),
								ThirdId = res.GetGuidValue("ThirdId"),
								SoilAnalysisVigilanceThreshold = res.GetNullableValue<int>("SoilAnalysisVigilanceThreshold"),
								SoilAnalysisAlertThreshold = res.GetNullableValue<int>("SoilAnalysisAlertThreshold"),
							};

							result.Value = value;
						}
					}
				}

				// The session is completed only on success; otherwise it is disposed without
				// Complete.
				if (result.IsSuccess)
					session.Complete();
			}

			return result;
		}

		public override void SaveDataBaseSettings(PVContextLevel level, Guid? thirdId, int domainId, SettingsBase settings, Connect connect, out BusinessResult businessResult)
		{
			businessResult = SaveDataBaseSettings(level, thirdId, domainId, settings, connect);
		}

		public override BusinessResult SaveDataBaseSettings(PVContextLevel level, Guid? thirdId, int domainId, SettingsBase settings, Connect connect)
		{
			BusinessResult businessResult = new BusinessResult();
			// The cast throws InvalidCastException if settings is another SettingsBase subtype.
			PlotUserSettings plotUserSettings = (PlotUserSettings)settings;
            using (DataAccessSession<SqlDataExceptionHandler<object>> session = new DataAccessSession<SqlDataExceptionHandler<object>>(connect, businessResult))
			{
				string query = @"
UPDATE PV.PlotUserSettings
SET
    SoilAnalysisVigilanceThreshold = @SoilAnalysisVigilanceThreshold,
    SoilAnalysisAlertThreshold = @SoilAnalysisAlertThreshold
WHERE PV.PlotUserSettings.DomainId = @DomainId ";

				// The WHERE rule matches the load method, so a save targets the same row that a
				// load with the same arguments returns.
				if (level == PVContextLevel.ThirdLevel && (thirdId.HasValue))
				{
					query += " AND PV.PlotUserSettings.ThirdId = @ThirdId;";
				}
				else
				{
					query += " AND PV.PlotUserSettings.ThirdId IS NULL;";
				}

				int rowModified = 0;
				using (DataAccessCommand cmd2 = session.CreateSqlCommand(query))
				{
					cmd2.Parameters.Add(SqlQueryService.CreateIntParameter("@DomainId", domainId));
					// @ThirdId is added in both branches; the IS NULL text simply does not
					// reference it.
					cmd2.Parameters.Add(SqlQueryService.CreateNullableGuidParameter("@ThirdId", thirdId));
					cmd2.Parameters.Add(SqlQueryService.CreateNullableIntParameter("@SoilAnalysisVigilanceThreshold", plotUserSettings.SoilAnalysisVigilanceThreshold));
					cmd2.Parameters.Add(SqlQueryService.CreateNullableIntParameter("@SoilAnalysisAlertThreshold", plotUserSettings.SoilAnalysisAlertThreshold));
					rowModified = cmd2.ExecuteNonQuery().CommandResult;
				}

				// no row updated, we need to insert (Qag pas d'UPSERT en SQLSERVER2005)
				if (rowModified == 0)
				{
					// The insert uses the settings' own SettingsId as the key. ThirdId is stored
					// only at ThirdLevel, so a non-ThirdLevel save with a third id inserts a null
					// third, which matches the IS NULL filter of the next update.
					query = @"
INSERT INTO PV.PlotUserSettings (Id, DomainId, ThirdId, SoilAnalysisVigilanceThreshold, SoilAnalysisAlertThreshold)
VALUES (@Id, @DomainId, @ThirdId, @SoilAnalysisVigilanceThreshold, @SoilAnalysisAlertThreshold);";

					using (DataAccessCommand cmd2 = session.CreateSqlCommand(query))
					{
						cmd2.Parameters.Add(SqlQueryService.CreateGuidParameter("@Id", plotUserSettings.SettingsId));
						cmd2.Parameters.Add(SqlQueryService.CreateIntParameter("@DomainId", domainId));
						cmd2.Parameters.Add(SqlQueryService.CreateNullableGuidParameter("@ThirdId", level == PVContextLevel.ThirdLevel ? thirdId : null));
						cmd2.Parameters.Add(SqlQueryService.CreateNullableIntParameter("@SoilAnalysisVigilanceThreshold", plotUserSettings.SoilAnalysisVigilanceThreshold));
						cmd2.Parameters.Add(SqlQueryService.CreateNullableIntParameter("@SoilAnalysisAlertThreshold", plotUserSettings.SoilAnalysisAlertThreshold));
						cmd2.ExecuteNonQuery();
					}
				}

				if (businessResult.IsSuccess)
					session.Complete();
			}

			return businessResult;
		}

		public override void Delete(List<Guid> thirdIds, Connect connect, BusinessResult businessResult)
		{
			// The replacement object is assigned to the local parameter only; the caller still
			// holds its own reference, which may be null.
			if (businessResult == null)
			{
				businessResult = new BusinessResult();
			}

			// A null or empty list returns before any session is opened.
			if (thirdIds.IsNullOrEmpty())
			{
				return;
			}

            using (DataAccessSession<SqlDataExceptionHandler<object>> session = new DataAccessSession<SqlDataExceptionHandler<object>>(connect, businessResult))
			{
				string query = @"
DELETE PV.PlotUserSettings
WHERE DomainId = @DomainId AND ThirdId IN (SELECT Id FROM @ThirdIds) ";

				using (DataAccessCommand cmd = session.CreateSqlCommand(query))
				{
					// The domain comes from CreateDomainIdParameter rather than an argument. The
					// third ids go in as a table-valued parameter, so one DELETE covers all of
					// them.
					cmd.Parameters.Add(SqlQueryService.CreateDomainIdParameter("@DomainId"));
					cmd.Parameters.Add(SqlQueryService.CreateGuidTableParameter("@ThirdIds", thirdIds));
					cmd.ExecuteNonQuery();
				}

				if (businessResult.IsSuccess)
					session.Complete();
			}
		}

		/// <summary>
		/// Charge les paramètres utilisateur définit pour toutes les cooperatives
		/// </summary>
		/// <param name="filterBase">Filtre SQL</param>
		/// <param name="thirdId">Identifiant de la coopérative</param>
		/// <param name="connect">Connexion</param>
		/// <param name="businessResult">Résultat de l'opération</param>
		/// <returns>Liste des paramètres chargés</returns>
		/// <exception cref="PVBllException">
		/// Code "SyncError"
		/// : <paramref name="filterBase"/> n'est pas fourni.
		/// : <paramref name="filterBase"/> indique que la synchro est demandé alors que l'action de synchronisation n'a pas été précisé.
		/// </exception>
		public override SettingsBaseCollection LoadAllClientLevelsSettings(FilterBase filterBase, Nullable<Guid> thirdId, Connect connect, out BusinessResult businessResult)
		{
			Lanlavik.PV.Common.ParameterHelper.CheckNullParameter(filterBase, "filterBase");
			SyncSqlQueryService.CheckSyncNullParameter(filterBase.FilterInfoLevels == FilterInfoLevels.SynchroBaseOnly);

			// Résultat
			SettingsBaseCollection settingsPlotUserSettingsBaseCollection = new SettingsBaseCollection();
			businessResult = new BusinessResult();

			// Action de synchronisation
			SyncAction syncAction = SyncSqlQueryService.GetSyncAction();

			// The sync action is read once before the session and then drives both the key
			// handling and the later query completion.
			using (DataAccessSession<SqlDataExceptionHandler<object>> session = new DataAccessSession<SqlDataExceptionHandler<object>>(connect, businessResult))
			{
				// The @SELECT, @FROM and @WHERE tokens are not plain SQL; CompleteQuery processes
				// the text before execution. The filter returns the third's row plus the domain
				// rows with a null third. With a null thirdId, the equality never matches, so only
				// the null-third rows come back.
				string query = @"
@SELECT
    PV.PlotUserSettings.Id,
    PV.PlotUserSettings.ThirdId,
    PV.PlotUserSettings.SoilAnalysisVigilanceThreshold,
    PV.PlotUserSettings.SoilAnalysisAlertThreshold
@FROM PV.PlotUserSettings
@WHERE PV.PlotUserSettings.DomainId = @DomainId AND (PV.PlotUserSettings.ThirdId = @ThirdId OR PV.PlotUserSettings.ThirdId IS NULL) ;";

				using (var cmd = session.CreateSqlCommand(query))
				{
					cmd.Parameters.Add(SqlQueryService.CreateDomainIdParameter("@DomainId"));
					cmd.Parameters.Add(SqlQueryService.CreateNullableGuidParameter("@ThirdId", thirdId));

					// Gestion de la synchro si besoin
					if (filterBase.FilterInfoLevels == FilterInfoLevels.SynchroBaseOnly)
					{
						// La Key "PV.PlotUserSettings.Id" ne servira pas, on peut donc mettre n'importe quel guid différent de String.Empty
						// (permettra d'entrer dans la condition SQL)
						if (syncAction == SyncAction.AddedBaseOnly)
						{
							SyncSqlQueryService.CurrentSyncContext.LastAddedEntityId = Guid.Empty.ToString();
						}
						else if (syncAction == SyncAction.ModifiedBaseOnly)
						{
							SyncSqlQueryService.CurrentSyncContext.LastUpdatedEntityId = Guid.Empty.ToString();
						}
					}

					// CompleteQuery is given the table name and key column after the parameters
					// and sync context are set, and before the reader runs.
					SqlQueryService.CompleteQuery(cmd, "PV.PlotUserSettings", "Id");
					using (DataAccessReaderResult res = cmd.ExecuteReader())
					{
						// Every returned row becomes a PlotUserSettings entry, so the collection
						// can hold both the third's row and the null-third row.
						while (res.Read())
						{
							PlotUserSettings settingsPlotUserSettingsBase = new PlotUserSettings()
							{
								SettingsId = res.GetGuidValue("Id"),
								ThirdId = res.GetGuidValue("ThirdId"),
								SoilAnalysisVigilanceThreshold = res.GetNullableValue<int>("SoilAnalysisVigilanceThreshold"),
								SoilAnalysisAlertThreshold = res.GetNullableValue<int>("SoilAnalysisAlertThreshold"),
							};

							settingsPlotUserSettingsBaseCollection.Add(settingsPlotUserSettingsBase);
						}
					}
				}

				if (businessResult.IsSuccess)
					session.Complete();
			}

			return settingsPlotUserSettingsBaseCollection;
		}

		/// <summary>
		/// Enregistre les paramètres utilisateur fournis
		/// </summary>
		/// <param name="settingsBases">Listes des paramètres a enregistrer</param>
		/// <param name="connect">Connexion</param>
		/// <param name="businessResult">Résultat de l'opération</param>
		/// <exception cref="PVBllException">
		/// Code "NullParameter" : <paramref name="settingsBases"/>n'est pas fourni.
		/// </exception>
		public override void SaveAllClientLevelsSettings(SettingsBaseCollection settingsBases, Connect connect, out BusinessResult businessResult)
		{
			Lanlavik.PV.Common.ParameterHelper.CheckNullParameter(settingsBases, "settingsBases");
			businessResult = new BusinessResult();

			// Action de synchronisation
			SyncAction syncAction = SyncSqlQueryService.GetSyncAction();

			// Null entries are dropped before the cast. Cast is lazy, so an element of another
			// subtype throws only when the loops below enumerate it.
			IEnumerable<PlotUserSettings> settings = settingsBases.Where(item => item != default(SettingsBase)).Cast<PlotUserSettings>();

			using (DataAccessSession<SqlDataExceptionHandler<object>> session = new DataAccessSession<SqlDataExceptionHandler<object>>(connect, businessResult))
			{
				// Only ModifiedBaseOnly and AddedBaseOnly write anything; any other sync action
				// completes the session without executing a command.
				if (syncAction == SyncAction.ModifiedBaseOnly)
				{
					string query = @"
UPDATE PV.PlotUserSettings
SET
    SoilAnalysisVigilanceThreshold = @SoilAnalysisVigilanceThreshold,
    SoilAnalysisAlertThreshold = @SoilAnalysisAlertThreshold
WHERE PV.PlotUserSettings.DomainId = @DomainId ";

					foreach (PlotUserSettings settingsParm in settings)
					{
						// Each setting gets a fresh copy of the base text, so the ThirdId clause
						// added for one setting does not accumulate into the next.
						string queryLocal = query;
						// Mise à jour des modifications dans la base locale

						if (!GuidHelper.IsNullOrEmpty(settingsParm.ThirdId))
						{
							queryLocal += " AND PV.PlotUserSettings.ThirdId = @ThirdId";
						}
						else
						{
							queryLocal += " AND PV.PlotUserSettings.ThirdId IS NULL ;";
						}

						using (DataAccessCommand cmd2 = session.CreateSqlCommand(queryLocal))
						{
							cmd2.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
							// This uses the same test as the query text, so @ThirdId is supplied
							// only when the clause references it.
							if (!GuidHelper.IsNullOrEmpty(settingsParm.ThirdId))
							{
								cmd2.Parameters.Add(SqlQueryService.CreateNullableGuidParameter("@ThirdId", settingsParm.ThirdId));
							}

							cmd2.Parameters.Add(SqlQueryService.CreateNullableIntParameter("@SoilAnalysisVigilanceThreshold", settingsParm.SoilAnalysisVigilanceThreshold));
							cmd2.Parameters.Add(SqlQueryService.CreateNullableIntParameter("@SoilAnalysisAlertThreshold", settingsParm.SoilAnalysisAlertThreshold));
							// Each command is passed through the sync context for the
							// ThirdPlotUserSettings concept before it runs.
							SyncSqlQueryService.UseContextInQuery(SyncConcept.ThirdPlotUserSettings, cmd2);

							cmd2.ExecuteNonQuery();
						}
					}
				}
				else if (syncAction == SyncAction.AddedBaseOnly)
				{
					// Each setting is inserted under its own SettingsId.
					string query = @"
INSERT INTO PV.PlotUserSettings (Id, DomainId, ThirdId, SoilAnalysisVigilanceThreshold, SoilAnalysisAlertThreshold)
VALUES (@Id, @DomainId, @ThirdId, @SoilAnalysisVigilanceThreshold, @SoilAnalysisAlertThreshold);";

					foreach (PlotUserSettings settingsParm in settings)
					{
						using (DataAccessCommand cmd2 = session.CreateSqlCommand(query))
						{
							cmd2.Parameters.Add(SqlQueryService.CreateGuidParameter("@Id", settingsParm.SettingsId));
							cmd2.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
							// Settings without a usable third id take the one-argument
							// CreateNullableGuidParameter overload instead of passing their
							// ThirdId value.
							if (!GuidHelper.IsNullOrEmpty(settingsParm.ThirdId))
							{
								cmd2.Parameters.Add(SqlQueryService.CreateNullableGuidParameter("@ThirdId", settingsParm.ThirdId));
							}
							else
							{
								cmd2.Parameters.Add(SqlQueryService.CreateNullableGuidParameter("@ThirdId"));
							}

							cmd2.Parameters.Add(SqlQueryService.CreateNullableIntParameter("@SoilAnalysisVigilanceThreshold", settingsParm.SoilAnalysisVigilanceThreshold));
							cmd2.Parameters.Add(SqlQueryService.CreateNullableIntParameter("@SoilAnalysisAlertThreshold", settingsParm.SoilAnalysisAlertThreshold));
							SyncSqlQueryService.UseContextInQuery(SyncConcept.ThirdPlotUserSettings, cmd2);

							cmd2.ExecuteNonQuery();
						}
					}
				}

				// A failure on any setting leaves the whole batch uncompleted, because a single
				// session and result cover all commands.
				if (businessResult.IsSuccess)
					session.Complete();
			}
		}
	}
}
