/*
 * Reads and writes the per-domain action settings rows in PV.ActionUserSettings, together with the
 * linked PV.MeteusSettings row that holds an email and a password encrypted through
 * AESEncodingHelper. The single-level load and save target either one third's row (user level with
 * a thirdId) or the domain default row whose ThirdId is NULL; saving tries an UPDATE first and
 * INSERTs only when no row matched. The sync methods load all levels for a client in one query and
 * write a batch as all updates or all adds, chosen by SyncSqlQueryService.GetSyncAction. The
 * Meteus helpers run on the caller's connection or session, and the methods that open a session or
 * TransactionScope complete it only when the merged BusinessResult shows no failure.
 */
using Lanlavik.Data;
using Lanlavik.Data.SqlClient;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.Action;
using Lanlavik.PV.Common.BusinessFilter;
using Lanlavik.PV.Common.DalTools;
using Lanlavik.PV.Common.Mobility;
using Lanlavik.PV.Common.Settings;
using Lanlavik.PV.Common.Sync;
using Lanlavik.Progiciel.Data;
using Lanlavik.Progiciel.ServiceModel;
using Microsoft.Data.SqlClient;
using System;
using System.Collections.Generic;
using System.Data.Common;
using System.Linq;
using System.Transactions;

namespace Lanlavik.PV.Core.Settings
{
	/// <summary>
	/// DalService des informations de l'action des utilisateurs
	/// </summary>
	public class ActionUserSettingsDalService : SettingsBaseDalService
	{
		#region Properties

		/// <summary>
		/// Concept de synchronisation
		/// </summary>
		public static SyncConcept SyncConcept
		{
			// Fixed concept that the batch Update and Add pass to
			// SyncSqlQueryService.UseContextInQuery, so both sync writers hand the same concept
			// along with each command.
			get { return SyncConcept.ActionUserSettings; }
		}
		
		#endregion

		#region Méthodes héritées

		/// <summary>
		/// Charger les réglages de la base de données
		/// </summary>
		/// <param name="level">Niveau d'informations</param>
		/// <param name="thirdId">ThirdId concerné</param>
		/// <param name="domainId">Domain d'application</param>
		/// <param name="connect">Connexion à la base de données</param>
		/// <param name="businessResult">Résultat de l'opération</param>
		/// <returns>Réglages de la base de données</returns>
		public override SettingsBase LoadDataBaseSettings(PVContextLevel level, Guid? thirdId, int domainId, Connect connect, out BusinessResult businessResult)
		{
			// The result is created before anything else so the out parameter is assigned on every
			// path, including the SqlException path that returns null.
			businessResult = new BusinessResult();
			// Stays null when no row matches, so callers receive null rather than an empty
			// settings object when the requested row does not exist.
			ActionUserSettings actionUserSettings = null;
			Connect connectLocal = null;

			try
			{
				string sqlText = @"
SELECT  PV.ActionUserSettings.Id
    , PV.ActionUserSettings.ThirdId
    , PV.ActionUserSettings.DefaultStartingDateId
    , PV.ActionUserSettings.IsUnlicensedPhytoShowed
    , PV.ActionUserSettings.IsUnlicensedTargetShowed
    , PV.ActionUserSettings.IsPhytoDoseInitialized
    , PV.MeteusSettings.Id as MeteusSettingsId
    , PV.MeteusSettings.Email
    , PV.MeteusSettings.Password
    , PV.ActionUserSettings.AmountKindId
FROM PV.ActionUserSettings
LEFT JOIN PV.MeteusSettings ON PV.ActionUserSettings.MeteusSettingsId = PV.MeteusSettings.Id
                            AND PV.ActionUserSettings.DomainId = PV.MeteusSettings.DomainId
WHERE PV.ActionUserSettings.DomainId = @DomainId";

				// Niveau utilisateur => on prend les paramètres de l'utilisateur
				// Sinon => on prend les paramètres du tiers par défaut
				if (level == PVContextLevel.User && thirdId.HasValue)
				{
					// There is no fallback here: at user level with a thirdId only that third's
					// row is read, so a third without its own row yields null even when a domain
					// default row exists.
					sqlText += @" AND PV.ActionUserSettings.ThirdId = @ThirdId;";
				}
				else
				{
					sqlText += @" AND PV.ActionUserSettings.ThirdId IS NULL;";
				}

				// GetConnectLocal receives the caller's connect; the finally block hands both back
				// to DisposeConnectLocal, and it runs on success, on the handled SqlException and
				// on any other exception.
				connectLocal = DalHelper.GetConnectLocal(connect);
				using (SqlCommand command = connectLocal.CreateSqlCommand(sqlText))
				{
					command.Parameters.Clear();
					command.Parameters.Add(SqlQueryService.CreateIntParameter("@DomainId", domainId));

					// This test must stay identical to the one that appended the ThirdId clause,
					// so @ThirdId gets a value exactly when the SQL text references it.
					if (level == PVContextLevel.User && thirdId.HasValue)
					{
						command.Parameters.Add(SqlQueryService.CreateNullableGuidParameter("@ThirdId", thirdId.Value));
					}

					using (SqlDataReader reader = command.ExecuteReader())
					{
						// The same object is refilled for each row, so if several rows match, the
						// values of the last row read are the ones returned.
						while (reader.Read())
						{
							if (actionUserSettings == null)
							{
								actionUserSettings = new ActionUserSettings();
							}

							actionUserSettings.Id = SqlQueryService.GetGuidFromDataReader(reader, "Id");
							// The integer column is turned into text and parsed into the
							// DefaulStartingDate enum by EnumHelper.GetValueOfEnum; the save
							// methods go the other way with EnumHelper.GetDataValue and
							// Convert.ToInt32.
							actionUserSettings.DefaultStartingDate = EnumHelper.GetValueOfEnum<DefaulStartingDate>(SqlQueryService.GetIntFromDataReader(reader, "DefaultStartingDateId").ToString());
							actionUserSettings.IsUnlicensedPhytoShowed = SqlQueryService.GetSmallIntFromDataReader(reader, "IsUnlicensedPhytoShowed");
							actionUserSettings.IsUnlicensedTargetShowed = SqlQueryService.GetSmallIntFromDataReader(reader, "IsUnlicensedTargetShowed");
							actionUserSettings.IsPhytoDoseInitialized = SqlQueryService.GetSmallIntFromDataReader(reader, "IsPhytoDoseInitialized");
							actionUserSettings.AmountKindId = SqlQueryService.GetIntFromDataReader(reader, "AmountKindId");

							string email = SqlQueryService.GetStringFromDataReader(reader, "Email");
							string password = SqlQueryService.GetStringFromDataReader(reader, "Password");

							// MeteusSettings is built only when the LEFT JOIN returned both a
							// non-empty email and a non-empty password; with no linked Meteus row,
							// or with either value empty, this method assigns no MeteusSettings.
							if (!email.IsNullOrEmpty() && !password.IsNullOrEmpty())
							{
								actionUserSettings.MeteusSettings = new MeteusSettings();
								actionUserSettings.MeteusSettings.SettingsId = SqlQueryService.GetGuidFromDataReader(reader, "MeteusSettingsId");
								actionUserSettings.MeteusSettings.Email = email;
								// The stored password is the string produced by
								// AESEncodingHelper.EncryptToString in AddMeteusSettings or
								// UpdateMeteusSettings; it is decrypted here so callers get the
								// plain value.
								actionUserSettings.MeteusSettings.Password = new AESEncodingHelper().DecryptString(password);
							}
						}
					}
				}
			}
			catch (SqlException sex)
			{
				// Only SqlException is turned into violations on businessResult; the method then
				// returns null, so callers must check the result before using the settings. Other
				// exceptions propagate after the finally block.
				new SqlDataExceptionHandler<ActionUserSettings>().Analyze(sex, businessResult);
				return (null);
			}
			finally
			{
				DalHelper.DisposeConnectLocal(connectLocal, connect);
			}

			return (actionUserSettings);
		}

		/// <summary>
		/// Sauvegarder les réglages de la base de données
		/// </summary>
		/// <param name="level">Niveau d'informations</param>
		/// <param name="thirdId">ThirdId concerné</param>
		/// <param name="domainId">Domain d'application</param>
		/// <param name="settings">Réglages</param>
		/// <param name="connect">Connexion à la base de données</param>
		/// <param name="businessResult">Résultat de l'opération</param>
		public override void SaveDataBaseSettings(PVContextLevel level, Guid? thirdId, int domainId, SettingsBase settings, Connect connect, out BusinessResult businessResult)
		{
			businessResult = new BusinessResult();

			string sqlQuery;
			int count = 0;
			Guid? meteusSettingsId = null;

			// A settings object of another SettingsBase type makes this cast throw
			// InvalidCastException; a null one throws at the first MeteusSettings access below.
			ActionUserSettings actionUserSettings = (ActionUserSettings)settings;

			// UpsertMeteusSettings and DeleteMeteusSettings receive session.Connection so their
			// writes go through this session's connection, and the session is completed only if
			// businessResult ends successful.
			using (DataAccessSession<SqlDataExceptionHandler<ActionUserSettings>> session = new DataAccessSession<SqlDataExceptionHandler<ActionUserSettings>>(connect, businessResult))
			{
				if (actionUserSettings.MeteusSettings != null)
				{
					// Meteus data is written as soon as either email or password is set; the
					// upsert keys on MeteusSettings.SettingsId, updating the row with that id or
					// inserting it.
					if (!actionUserSettings.MeteusSettings.Email.IsNullOrEmpty() || !actionUserSettings.MeteusSettings.Password.IsNullOrEmpty())
					{
						BusinessResult<Guid> meteusSettingsUpsertResult = UpsertMeteusSettings(actionUserSettings.MeteusSettings, session.Connection);
						businessResult.Merge(meteusSettingsUpsertResult);

						// UpsertMeteusSettings sets Value only on success, so after a failure
						// meteusSettingsId stays null and the settings row is written without a
						// Meteus reference, while the merged violations still prevent
						// session.Complete.
						if (!meteusSettingsUpsertResult.Value.IsNullOrEmpty())
						{
							meteusSettingsId = meteusSettingsUpsertResult.Value;
						}
					}
				}

				// Update first; the affected-row count decides below whether an INSERT is needed.
				// With no Meteus data to write, @MeteusSettingsId is null, so this statement also
				// clears any existing reference.
				sqlQuery = @"
UPDATE PV.ActionUserSettings
SET PV.ActionUserSettings.DefaultStartingDateId = @DefaultStartingDateId
    , PV.ActionUserSettings.IsUnlicensedPhytoShowed = @IsUnlicensedPhytoShowed
    , PV.ActionUserSettings.IsUnlicensedTargetShowed = @IsUnlicensedTargetShowed
    , PV.ActionUserSettings.IsPhytoDoseInitialized = @IsPhytoDoseInitialized
    , PV.ActionUserSettings.MeteusSettingsId = @MeteusSettingsId
    , PV.ActionUserSettings.AmountKindId = @AmountKindId
WHERE PV.ActionUserSettings.DomainId = @DomainId";

				if (level == PVContextLevel.User && thirdId.HasValue)
				{
					sqlQuery += @" AND PV.ActionUserSettings.ThirdId = @ThirdId;";
				}
				else
				{
					sqlQuery += @" AND PV.ActionUserSettings.ThirdId IS NULL;";
				}

				using (DataAccessCommand command = session.CreateSqlCommand(sqlQuery))
				{
					command.Parameters.Clear();
					// @DomainId comes from SqlQueryService.CreateDomainIdParameter here; the
					// domainId argument is not read by this method.
					command.Parameters.Add(SqlQueryService.CreateDomainIdParameter());

					if (level == PVContextLevel.User && thirdId.HasValue)
					{
						command.Parameters.Add(SqlQueryService.CreateNullableGuidParameter("@ThirdId", thirdId));
					}

					command.Parameters.Add(SqlQueryService.CreateIntParameter("@DefaultStartingDateId", Convert.ToInt32(EnumHelper.GetDataValue(actionUserSettings.DefaultStartingDate))));
					command.Parameters.Add(SqlQueryService.CreateSmallIntParameter("@IsUnlicensedPhytoShowed", actionUserSettings.IsUnlicensedPhytoShowed));
					command.Parameters.Add(SqlQueryService.CreateSmallIntParameter("@IsUnlicensedTargetShowed", actionUserSettings.IsUnlicensedTargetShowed));
					command.Parameters.Add(SqlQueryService.CreateSmallIntParameter("@IsPhytoDoseInitialized", actionUserSettings.IsPhytoDoseInitialized));
					command.Parameters.Add(SqlQueryService.CreateNullableGuidParameter("@MeteusSettingsId", meteusSettingsId));
					command.Parameters.Add(SqlQueryService.CreateIntParameter("@AmountKindId", actionUserSettings.AmountKindId));

					// CommandResult holds the number of rows the UPDATE affected; 0 means no row
					// exists yet for this domain and level.
					count = command.ExecuteNonQuery().CommandResult;
				}

				// Email and password both empty with a known SettingsId means the Meteus data was
				// cleared: the UPDATE above already wrote a null reference, so the Meteus row it
				// pointed to is deleted only afterwards.
				if (actionUserSettings.MeteusSettings != null &&
					actionUserSettings.MeteusSettings.Email.IsNullOrEmpty() && actionUserSettings.MeteusSettings.Password.IsNullOrEmpty() &&
					!actionUserSettings.MeteusSettings.SettingsId.IsNullOrEmpty())
				{
					businessResult.Merge(DeleteMeteusSettings(actionUserSettings.MeteusSettings.SettingsId, session.Connection));
				}

				// Example: the first save for a third at user level matches no row, count is 0,
				// and the INSERT below creates the row keyed by SettingsId with the Meteus id
				// resolved above.
				if (count == 0)
				{
					sqlQuery = @"
INSERT INTO PV.ActionUserSettings 
    (PV.ActionUserSettings.Id
    , PV.ActionUserSettings.DomainId
    , PV.ActionUserSettings.ThirdId
    , PV.ActionUserSettings.DefaultStartingDateId
    , PV.ActionUserSettings.IsUnlicensedPhytoShowed
    , PV.ActionUserSettings.IsUnlicensedTargetShowed
    , PV.ActionUserSettings.IsPhytoDoseInitialized
    , PV.ActionUserSettings.MeteusSettingsId
    , PV.ActionUserSettings.AmountKindId)
VALUES  (@Id
    , @DomainId
    , @ThirdId
    , @DefaultStartingDateId
    , @IsUnlicensedPhytoShowed
    , @IsUnlicensedTargetShowed
    , @IsPhytoDoseInitialized
    , @MeteusSettingsId
    , @AmountKindId);";

					using (DataAccessCommand command2 = session.CreateSqlCommand(sqlQuery))
					{
						command2.Parameters.Clear();
						command2.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
						// The new row's key is SettingsId, whereas LoadDataBaseSettings fills the
						// Id property from the same column.
						command2.Parameters.Add(SqlQueryService.CreateGuidParameter("@Id", actionUserSettings.SettingsId));
						command2.Parameters.Add(SqlQueryService.CreateNullableGuidParameter("@ThirdId", thirdId));
						command2.Parameters.Add(SqlQueryService.CreateIntParameter("@DefaultStartingDateId", Convert.ToInt32(EnumHelper.GetDataValue(actionUserSettings.DefaultStartingDate))));
						command2.Parameters.Add(SqlQueryService.CreateSmallIntParameter("@IsUnlicensedPhytoShowed", actionUserSettings.IsUnlicensedPhytoShowed));
						command2.Parameters.Add(SqlQueryService.CreateSmallIntParameter("@IsUnlicensedTargetShowed", actionUserSettings.IsUnlicensedTargetShowed));
						command2.Parameters.Add(SqlQueryService.CreateSmallIntParameter("@IsPhytoDoseInitialized", actionUserSettings.IsPhytoDoseInitialized));
						command2.Parameters.Add(SqlQueryService.CreateNullableGuidParameter("@MeteusSettingsId", meteusSettingsId));
						command2.Parameters.Add(SqlQueryService.CreateIntParameter("@AmountKindId", actionUserSettings.AmountKindId));

						command2.ExecuteNonQuery();
					}
				}

				// IsSuccess includes the merged upsert and delete results, so a failed Meteus
				// write also leaves the settings row change uncompleted.
				if (businessResult.IsSuccess)
				{
					session.Complete();
				}
			}
		}

		/// <summary>
		/// Supprimer les réglages de la base de données
		/// </summary>
		/// <param name="thirdIds">Liste d'identifiants des tiers concernés</param>
		/// <param name="connect">Connexion à la base de données</param>
		/// <param name="businessResult">Résultat de l'opération</param>
		public override void Delete(List<Guid> thirdIds, Connect connect, BusinessResult businessResult)
		{
			// Both arguments are checked before any transaction scope or connection is opened.
			ParameterHelper.CheckNullParameter(connect, "connect");
			ParameterHelper.CheckNullParameter(thirdIds, "thirdIds");

			// A null businessResult is replaced by a local instance; the parameter is not ref, so
			// the caller then cannot read violations recorded here.
			if (businessResult == null)
			{
				businessResult = new BusinessResult();
			}

			String sqlText;
			SqlCommand command;

			using (TransactionScope transaction = TransactionScopeHelper.GetNewTransactionScope(DalHelper.GetTransactionScopeOption(connect)))
			{
				Connect connectLocal = null;

				try
				{
					connectLocal = DalHelper.GetConnectLocal(connect);

					// Third ids travel as one table-valued parameter matched with IN, so an empty
					// list deletes nothing and the domain default row, whose ThirdId is NULL, is
					// never matched.
					sqlText = @"    DELETE PV.ActionUserSettings 
                                                    WHERE PV.ActionUserSettings.DomainId = @DomainId
                                                    AND PV.ActionUserSettings.ThirdId IN (SELECT Id FROM @ThirdIds);";

					using (command = connectLocal.CreateSqlCommand(sqlText))
					{
						command.Parameters.Clear();
						command.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
						command.Parameters.Add(SqlQueryService.CreateGuidTableParameter("@ThirdIds", thirdIds));
						command.ExecuteNonQuery();
					}

					// Reached only when the DELETE did not throw; on SqlException the catch
					// analyses the error, Complete is skipped, and disposing the scope rolls the
					// work back.
					if (!businessResult.HasViolations())
					{
						transaction.Complete();
					}
				}
				catch (SqlException sex)
				{
					new SqlDataExceptionHandlerActionDomainSettings().Analyze(sex, businessResult);
				}
				finally
				{
					DalHelper.DisposeConnectLocal(connectLocal, connect);
				}
			}
		}

		/// <summary>
		/// Charger tous les paramètres d'un client (service pour une synchronisation)
		/// </summary>
		/// <param name="filterBase">Filtre</param>
		/// <param name="thirdId">ThirdId concerné</param>
		/// <param name="connect">Connexion à la base de données</param>
		/// <param name="businessResult">Resultat de l'opération</param>
		/// <returns>Liste de Paramètres</returns>
		public override SettingsBaseCollection LoadAllClientLevelsSettings(FilterBase filterBase, Guid? thirdId, Connect connect, out BusinessResult businessResult)
		{
			// filterBase must be non-null because its FilterInfoLevels and SyncFilter choose both
			// the SQL text and the processing after it.
			ParameterHelper.CheckNullParameter(filterBase, "filterBase");
			SyncSqlQueryService.CheckSyncNullParameter(filterBase.FilterInfoLevels == FilterInfoLevels.SyncOnly);

			businessResult = new BusinessResult();
			SettingsBaseCollection settingsBases = new SettingsBaseCollection();

			ActionUserSettings actionUserSettings = null;

			Connect connectLocal = null;

			string sqlText = string.Empty;
			SqlCommand command = null;
			SqlDataReader reader = null;

			// Get domainId
			int domainId = ServiceContext.Current.DomainId;

			// The domain comes from ServiceContext.Current rather than from an argument, and the
			// sync action is read once so the reset of the sync context below matches it.
			SyncAction syncAction = SyncSqlQueryService.GetSyncAction();

			try
			{
				connectLocal = DalHelper.GetConnectLocal(connect);

				#region Get ActionUserSettings from Local Device

				// Device sync resolves a fallback in SQL: the rows of @ThirdId if any exist,
				// otherwise the domain default rows with a NULL ThirdId, otherwise every row of
				// the domain bound to @LanlavikDomainId. Example: a third without its own row, in
				// a domain that has a default row, receives just the default row.
				if (filterBase.FilterInfoLevels == FilterInfoLevels.SyncOnly && filterBase.SyncFilter is DeviceSyncFilter)
				{
					// On remonte des actionUserSettings propres
					sqlText += @"
IF EXISTS(
            SELECT 
                PV.ActionUserSettings.Id
                , PV.ActionUserSettings.ThirdId
                , PV.ActionUserSettings.DefaultStartingDateId
                , PV.ActionUserSettings.IsUnlicensedPhytoShowed
                , PV.ActionUserSettings.IsUnlicensedTargetShowed
                , PV.ActionUserSettings.IsPhytoDoseInitialized
                , PV.ActionUserSettings.MeteusSettingsId
                , PV.MeteusSettings.Email
                , PV.MeteusSettings.Password
                , PV.ActionUserSettings.AmountKindId
            FROM PV.ActionUserSettings
            LEFT JOIN PV.MeteusSettings ON PV.ActionUserSettings.MeteusSettingsId = PV.MeteusSettings.Id
                                        AND PV.ActionUserSettings.DomainId = PV.MeteusSettings.DomainId
            WHERE
                PV.ActionUserSettings.DomainId = @DomainId
                AND
                PV.ActionUserSettings.ThirdId = @ThirdId
)
BEGIN
        SELECT 
            PV.ActionUserSettings.Id
            , PV.ActionUserSettings.ThirdId
            , PV.ActionUserSettings.DefaultStartingDateId
            , PV.ActionUserSettings.IsUnlicensedPhytoShowed
            , PV.ActionUserSettings.IsUnlicensedTargetShowed
            , PV.ActionUserSettings.IsPhytoDoseInitialized
            , PV.ActionUserSettings.MeteusSettingsId
            , PV.MeteusSettings.Email
            , PV.MeteusSettings.Password
            , PV.ActionUserSettings.AmountKindId
        FROM PV.ActionUserSettings
        LEFT JOIN PV.MeteusSettings ON PV.ActionUserSettings.MeteusSettingsId = PV.MeteusSettings.Id
                                    AND PV.ActionUserSettings.DomainId = PV.MeteusSettings.DomainId
        WHERE
            PV.ActionUserSettings.DomainId = @DomainId
            AND
            PV.ActionUserSettings.ThirdId = @ThirdId
END

ELSE

BEGIN
    IF EXISTS(
                SELECT 
                    PV.ActionUserSettings.Id
                    , PV.ActionUserSettings.ThirdId
                    , PV.ActionUserSettings.DefaultStartingDateId
                    , PV.ActionUserSettings.IsUnlicensedPhytoShowed
                    , PV.ActionUserSettings.IsUnlicensedTargetShowed
                    , PV.ActionUserSettings.IsPhytoDoseInitialized
                    , PV.ActionUserSettings.MeteusSettingsId
                    , PV.MeteusSettings.Email
                    , PV.MeteusSettings.Password
                    , PV.ActionUserSettings.AmountKindId
                FROM PV.ActionUserSettings
                LEFT JOIN PV.MeteusSettings ON PV.ActionUserSettings.MeteusSettingsId = PV.MeteusSettings.Id
                                            AND PV.ActionUserSettings.DomainId = PV.MeteusSettings.DomainId
                WHERE
                    PV.ActionUserSettings.DomainId = @DomainId
                    AND
                    PV.ActionUserSettings.ThirdId IS NULL
            )
            BEGIN
                    SELECT 
                        PV.ActionUserSettings.Id
                        , PV.ActionUserSettings.ThirdId
                        , PV.ActionUserSettings.DefaultStartingDateId
                        , PV.ActionUserSettings.IsUnlicensedPhytoShowed
                        , PV.ActionUserSettings.IsUnlicensedTargetShowed
                        , PV.ActionUserSettings.IsPhytoDoseInitialized
                        , PV.ActionUserSettings.MeteusSettingsId
                        , PV.MeteusSettings.Email
                        , PV.MeteusSettings.Password
                        , PV.ActionUserSettings.AmountKindId
                    FROM PV.ActionUserSettings
                    LEFT JOIN PV.MeteusSettings ON PV.ActionUserSettings.MeteusSettingsId = PV.MeteusSettings.Id
                                                AND PV.ActionUserSettings.DomainId = PV.MeteusSettings.DomainId
                    WHERE
                        PV.ActionUserSettings.DomainId = @DomainId
                        AND
                        PV.ActionUserSettings.ThirdId IS NULL
            END
    ELSE
            BEGIN
                    SELECT 
                        PV.ActionUserSettings.Id
                        , PV.ActionUserSettings.ThirdId
                        , PV.ActionUserSettings.DefaultStartingDateId
                        , PV.ActionUserSettings.IsUnlicensedPhytoShowed
                        , PV.ActionUserSettings.IsUnlicensedTargetShowed
                        , PV.ActionUserSettings.IsPhytoDoseInitialized
                        , PV.ActionUserSettings.MeteusSettingsId
                        , PV.MeteusSettings.Email
                        , PV.MeteusSettings.Password
                        , PV.ActionUserSettings.AmountKindId
                    FROM PV.ActionUserSettings
                    LEFT JOIN PV.MeteusSettings ON PV.ActionUserSettings.MeteusSettingsId = PV.MeteusSettings.Id
                                                AND PV.ActionUserSettings.DomainId = PV.MeteusSettings.DomainId
                    WHERE
                        PV.ActionUserSettings.DomainId = @LanlavikDomainId 
            END
END ";
				}
				else
				{
					#region Standard query

					// This query returns the third's rows and the default rows together, so the
					// collection can hold both levels; with a null @ThirdId only default rows
					// match, since an equality with NULL is not true under the default ANSI_NULLS
					// setting. The @SELECT, @FROM and @WHERE markers are not plain SQL and are
					// processed by SqlQueryService.CompleteQuery before execution.
					sqlText += @"  @SELECT 
                                PV.ActionUserSettings.Id
                                , PV.ActionUserSettings.ThirdId
                                , PV.ActionUserSettings.DefaultStartingDateId
                                , PV.ActionUserSettings.IsUnlicensedPhytoShowed
                                , PV.ActionUserSettings.IsUnlicensedTargetShowed
                                , PV.ActionUserSettings.IsPhytoDoseInitialized
                                , PV.ActionUserSettings.MeteusSettingsId
                                , PV.MeteusSettings.Email
                                , PV.MeteusSettings.Password
                                , PV.ActionUserSettings.AmountKindId
                            @FROM PV.ActionUserSettings
                                LEFT JOIN PV.MeteusSettings ON PV.ActionUserSettings.MeteusSettingsId = PV.MeteusSettings.Id
                                AND PV.ActionUserSettings.DomainId = PV.MeteusSettings.DomainId
                            @WHERE
                                PV.ActionUserSettings.DomainId = @DomainId
                                AND
                                (PV.ActionUserSettings.ThirdId = @ThirdId
                                OR
                                PV.ActionUserSettings.ThirdId IS NULL) ";

					#endregion
				}

				// The statement terminator is appended after either branch.
				sqlText += " ; ";

				using (command = connectLocal.CreateSqlCommand(sqlText))
				{
					command.Parameters.Clear();
					// @DomainId is bound from the context domain, and @ThirdId is added in every
					// case, as null when there is no third, because both queries reference it.
					command.Parameters.Add(SqlQueryService.CreateIntParameter("@DomainId", domainId));

					// @LanlavikDomainId appears only in the device query, so it is added only in
					// that branch.
					if (filterBase.FilterInfoLevels == FilterInfoLevels.SyncOnly && filterBase.SyncFilter is DeviceSyncFilter)
					{
						command.Parameters.Add(SqlQueryService.CreateLanlavikDomainIdParameter("@LanlavikDomainId"));
					}

					// A thirdId that has a value but fails the IsNullOrEmpty check is also bound
					// as null, so it behaves as if no third were given.
					if (thirdId.HasValue && !thirdId.IsNullOrEmpty())
					{
						command.Parameters.Add(SqlQueryService.CreateNullableGuidParameter("@ThirdId", thirdId.Value));
					}
					else
					{
						command.Parameters.Add(SqlQueryService.CreateNullableGuidParameter("@ThirdId", null));
					}

					// Vider le GUID qui summarize l'état (ajout/modifié/suppr)
					if (filterBase.FilterInfoLevels == FilterInfoLevels.SyncOnly)
					{
						// Only the field matching the current action is reset; any other sync
						// action leaves both fields as they were.
						if (syncAction == SyncAction.Add)
						{
							SyncSqlQueryService.CurrentSyncContext.LastAddedEntityId = Guid.Empty.ToString();
						}
						else if (syncAction == SyncAction.Update)
						{
							SyncSqlQueryService.CurrentSyncContext.LastUpdatedEntityId = Guid.Empty.ToString();
						}
					}

					// Get full SQL Query
					if (filterBase.FilterInfoLevels == FilterInfoLevels.SyncOnly && filterBase.SyncFilter is DeviceSyncFilter)
					{
						// The device query has no @SELECT, @FROM or @WHERE markers and only goes
						// through UnmarkMainSqlWord; the standard query goes through CompleteQuery
						// with the table name and its key column.
						SqlQueryService.UnmarkMainSqlWord(command);
					}
					else
					{
						SqlQueryService.CompleteQuery(command, "PV.ActionUserSettings", "Id");
					}

					using (reader = command.ExecuteReader())
					{
						while (reader.Read())
						{
							// A new object is created per row, unlike LoadDataBaseSettings, so
							// every row becomes its own entry; the key is stored in SettingsId
							// through SyncSqlQueryService.GetEntityId.
							actionUserSettings = new ActionUserSettings();

							actionUserSettings.SettingsId = SyncSqlQueryService.GetEntityId<Guid>(reader, "Id");
							actionUserSettings.DefaultStartingDate = EnumHelper.GetValueOfEnum<DefaulStartingDate>(SqlQueryService.GetIntFromDataReader(reader, "DefaultStartingDateId").ToString(System.Globalization.CultureInfo.InvariantCulture));
							actionUserSettings.IsUnlicensedPhytoShowed = SqlQueryService.GetSmallIntFromDataReader(reader, "IsUnlicensedPhytoShowed");
							actionUserSettings.IsUnlicensedTargetShowed = SqlQueryService.GetSmallIntFromDataReader(reader, "IsUnlicensedTargetShowed");
							actionUserSettings.IsPhytoDoseInitialized = SqlQueryService.GetSmallIntFromDataReader(reader, "IsPhytoDoseInitialized");
							actionUserSettings.AmountKindId = SqlQueryService.GetIntFromDataReader(reader, "AmountKindId");

							// Here MeteusSettings is built whenever the reference column is set,
							// even with an empty email or password, unlike LoadDataBaseSettings
							// which needs both; the password is decrypted only when non-empty.
							Guid? meteusSettingsId = SqlQueryService.GetNullableGuidFromDataReader(reader, "MeteusSettingsId");
							if (!meteusSettingsId.IsNullOrEmpty())
							{
								actionUserSettings.MeteusSettings = new MeteusSettings();
								actionUserSettings.MeteusSettings.SettingsId = meteusSettingsId.Value;
								actionUserSettings.MeteusSettings.Email = SqlQueryService.GetStringFromDataReader(reader, "Email");

								string password = SqlQueryService.GetStringFromDataReader(reader, "Password");
								if (!string.IsNullOrEmpty(password))
								{
									actionUserSettings.MeteusSettings.Password = new AESEncodingHelper().DecryptString(password);
								}
							}

							// The thirdId parameter is reused as a scratch variable; the command
							// parameters were bound earlier, so this does not change the query. A
							// default row with a NULL ThirdId leaves ThirdId as constructed.
							thirdId = SqlQueryService.GetNullableGuidFromDataReader(reader, "ThirdId");
							if (!thirdId.IsNullOrEmpty())
							{
								actionUserSettings.ThirdId = thirdId.Value;
							}

							settingsBases.Add(actionUserSettings);
						}
					}
				}

				#endregion
			}
			catch (SqlException sex)
			{
				new SqlDataExceptionHandler<ActionUserSettings>().Analyze(sex, businessResult);
				// On SqlException the method returns null, not the partly filled collection.
				return (null);
			}
			finally
			{
				DalHelper.DisposeConnectLocal(connectLocal, connect);
			}

			return (settingsBases);
		}

		/// <summary>
		/// Enregistrer toutes les paramètres d'un client (service pour une synchronisation)
		/// </summary>
		/// <param name="settingsBases">Paramètres</param>
		/// <param name="connect">Connexion à la base de données</param>
		/// <param name="businessResult">Résultat de l'opération</param>
		public override void SaveAllClientLevelsSettings(SettingsBaseCollection settingsBases, Connect connect, out BusinessResult businessResult)
		{
			ParameterHelper.CheckNullParameter(settingsBases, "settingsBases");

			businessResult = new BusinessResult();

			Connect connectLocal = null;
			// The sync action picks one writer for the whole batch, Update or Add; with any other
			// action no row is written, yet the scope still completes when there are no
			// violations.
			SyncAction syncAction = SyncSqlQueryService.GetSyncAction();

			using (TransactionScope transaction = TransactionScopeHelper.GetNewTransactionScope(DalHelper.GetTransactionScopeOption(connect)))
			{
				try
				{
					connectLocal = DalHelper.GetConnectLocal(connect);

					// Book un objet type actionUserSettings
					IEnumerable<ActionUserSettings> actionUserSettingses = settingsBases.OfType<ActionUserSettings>();

					// OfType keeps only ActionUserSettings instances and drops nulls, so other
					// setting types in the same collection are ignored by this class.
					if (syncAction == SyncAction.Update)
					{
						Update(actionUserSettingses, connectLocal, businessResult);
					}
					else if (syncAction == SyncAction.Add)
					{
						Add(actionUserSettingses, connectLocal, businessResult);
					}

					// Update and Add catch SqlException per item and record it on businessResult,
					// so a failing item does not stop the loop, but if the handler recorded a
					// violation the scope is not completed and the batch is not committed.
					if (!businessResult.HasViolations())
					{
						transaction.Complete();
					}
				}
				catch (SqlException sex)
				{
					new SqlDataExceptionHandler<ActionUserSettings>().Analyze(sex, businessResult);
				}
				finally
				{
					DalHelper.DisposeConnectLocal(connectLocal, connect);
				}
			}
		}

		/// <summary>
		/// Modification en masse des paramètres utilisateurs
		/// </summary>
		/// <param name="settingsBases">Paramètres</param>
		/// <param name="connectLocal">Connexion à la base de données</param>
		/// <param name="businessResult">Résultat de l'opération</param>
		private static void Update(IEnumerable<ActionUserSettings> settingsBases, Connect connectLocal, BusinessResult businessResult)
		{
			// Each item is written on the shared connection; unlike SaveDataBaseSettings, no
			// INSERT follows when the UPDATE matches no row, so a missing row stays missing.
			foreach (ActionUserSettings actionUserSettings in settingsBases)
			{
				if (actionUserSettings != null)
				{
					try
					{
						Guid? meteusSettingsId = null;

						// Email or password set: upsert the Meteus row and reference its id. Both
						// empty with a known SettingsId: the Meteus row is deleted first, then the
						// UPDATE below writes a null reference because meteusSettingsId stays
						// null.
						if (actionUserSettings.MeteusSettings != null &&
							(!actionUserSettings.MeteusSettings.Email.IsNullOrEmpty() || !actionUserSettings.MeteusSettings.Password.IsNullOrEmpty()))
						{
							BusinessResult<Guid> meteusSettingsUpsertResult = UpsertMeteusSettings(actionUserSettings.MeteusSettings, connectLocal);
							businessResult.Merge(meteusSettingsUpsertResult);
							meteusSettingsId = meteusSettingsUpsertResult.Value;
						}
						else if (actionUserSettings.MeteusSettings != null && !actionUserSettings.MeteusSettings.SettingsId.IsNullOrEmpty())
						{
							businessResult.Merge(DeleteMeteusSettings(actionUserSettings.MeteusSettings.SettingsId, connectLocal));
						}

						string sqlQuery = @"
UPDATE PV.ActionUserSettings
SET PV.ActionUserSettings.DefaultStartingDateId = @DefaultStartingDateId
    , PV.ActionUserSettings.IsUnlicensedPhytoShowed = @IsUnlicensedPhytoShowed
    , PV.ActionUserSettings.IsUnlicensedTargetShowed = @IsUnlicensedTargetShowed
    , PV.ActionUserSettings.IsPhytoDoseInitialized = @IsPhytoDoseInitialized
    , PV.ActionUserSettings.MeteusSettingsId = @MeteusSettingsId
    , PV.ActionUserSettings.AmountKindId = @AmountKindId
WHERE PV.ActionUserSettings.DomainId = @DomainId";

						// The row is matched by the item's own ThirdId; an empty ThirdId targets
						// the domain default row, and the same test below decides whether @ThirdId
						// is bound.
						if (!actionUserSettings.ThirdId.IsNullOrEmpty())
						{
							sqlQuery += @" AND PV.ActionUserSettings.ThirdId = @ThirdId;";
						}
						else
						{
							sqlQuery += @" AND PV.ActionUserSettings.ThirdId IS NULL;";
						}

						using (SqlCommand command = connectLocal.CreateSqlCommand(sqlQuery))
						{
							command.Parameters.Add(SqlQueryService.CreateDomainIdParameter());

							if (!actionUserSettings.ThirdId.IsNullOrEmpty())
							{
								command.Parameters.Add(SqlQueryService.CreateNullableGuidParameter("@ThirdId", actionUserSettings.ThirdId));
							}

							command.Parameters.Add(SqlQueryService.CreateIntParameter("@DefaultStartingDateId", Convert.ToInt32(EnumHelper.GetDataValue(actionUserSettings.DefaultStartingDate), System.Globalization.CultureInfo.InvariantCulture)));
							command.Parameters.Add(SqlQueryService.CreateSmallIntParameter("@IsUnlicensedPhytoShowed", actionUserSettings.IsUnlicensedPhytoShowed));
							command.Parameters.Add(SqlQueryService.CreateSmallIntParameter("@IsUnlicensedTargetShowed", actionUserSettings.IsUnlicensedTargetShowed));
							command.Parameters.Add(SqlQueryService.CreateSmallIntParameter("@IsPhytoDoseInitialized", actionUserSettings.IsPhytoDoseInitialized));
							command.Parameters.Add(SqlQueryService.CreateNullableGuidParameter("@MeteusSettingsId", meteusSettingsId));
							command.Parameters.Add(SqlQueryService.CreateIntParameter("@AmountKindId", actionUserSettings.AmountKindId));

							// SyncSqlQueryService receives this class's sync concept together with
							// the command just before it runs.
							SyncSqlQueryService.UseContextInQuery(SyncConcept, command);
							command.ExecuteNonQuery();
						}
					}
					catch (SqlException sex)
					{
						// The error is analysed into the shared businessResult and the loop moves
						// on to the next item.
						new SqlDataExceptionHandler<ActionUserSettings>().Analyze(sex, businessResult);
					}
				}
			}
		}

		/// <summary>
		/// Ajout en masse des paramètres utilisateurs
		/// </summary>
		/// <param name="settingsBases">Paramètres</param>
		/// <param name="connectLocal">Connexion à la base de données</param>
		/// <param name="businessResult">Résultat de l'opération</param>
		private static void Add(IEnumerable<ActionUserSettings> settingsBases, Connect connectLocal, BusinessResult businessResult)
		{
			// Rows are inserted keyed by each item's SettingsId, with the same per-item error
			// handling and sync-context step as Update.
			foreach (ActionUserSettings actionUserSettings in settingsBases)
			{
				if (actionUserSettings != null)
				{
					try
					{
						Guid? meteusSettingsId = null;

						if (actionUserSettings.MeteusSettings != null)
						{
							if (!string.IsNullOrEmpty(actionUserSettings.MeteusSettings.Email) || !string.IsNullOrEmpty(actionUserSettings.MeteusSettings.Password))
							{
								// The Meteus row is inserted rather than upserted, and the
								// reference is taken from MeteusSettings.SettingsId itself, not
								// from the returned result.
								businessResult.Merge(AddMeteusSettings(actionUserSettings.MeteusSettings, connectLocal));
								meteusSettingsId = actionUserSettings.MeteusSettings.SettingsId;
							}
						}

						string sqlQuery = @"
INSERT INTO PV.ActionUserSettings 
    (PV.ActionUserSettings.Id
    , PV.ActionUserSettings.DomainId
    , PV.ActionUserSettings.ThirdId
    , PV.ActionUserSettings.DefaultStartingDateId
    , PV.ActionUserSettings.IsUnlicensedPhytoShowed
    , PV.ActionUserSettings.IsUnlicensedTargetShowed
    , PV.ActionUserSettings.IsPhytoDoseInitialized
    , PV.ActionUserSettings.MeteusSettingsId
    , PV.ActionUserSettings.AmountKindId)
VALUES  (@Id
    , @DomainId
    , @ThirdId
    , @DefaultStartingDateId
    , @IsUnlicensedPhytoShowed
    , @IsUnlicensedTargetShowed
    , @IsPhytoDoseInitialized
    , @MeteusSettingsId
    , @AmountKindId);";

						using (SqlCommand command = connectLocal.CreateSqlCommand(sqlQuery))
						{
							command.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
							command.Parameters.Add(SqlQueryService.CreateGuidParameter("@Id", actionUserSettings.SettingsId));

							// An empty ThirdId is stored as NULL, which makes the inserted row a
							// domain default row.
							if (!actionUserSettings.ThirdId.IsNullOrEmpty())
							{
								command.Parameters.Add(SqlQueryService.CreateNullableGuidParameter("@ThirdId", actionUserSettings.ThirdId));
							}
							else
							{
								command.Parameters.Add(SqlQueryService.CreateNullableGuidParameter("@ThirdId", null));
							}

							command.Parameters.Add(SqlQueryService.CreateIntParameter("@DefaultStartingDateId", Convert.ToInt32(EnumHelper.GetDataValue(actionUserSettings.DefaultStartingDate), System.Globalization.CultureInfo.InvariantCulture)));
							command.Parameters.Add(SqlQueryService.CreateSmallIntParameter("@IsUnlicensedPhytoShowed", actionUserSettings.IsUnlicensedPhytoShowed));
							command.Parameters.Add(SqlQueryService.CreateSmallIntParameter("@IsUnlicensedTargetShowed", actionUserSettings.IsUnlicensedTargetShowed));
							command.Parameters.Add(SqlQueryService.CreateSmallIntParameter("@IsPhytoDoseInitialized", actionUserSettings.IsPhytoDoseInitialized));
							command.Parameters.Add(SqlQueryService.CreateNullableGuidParameter("@MeteusSettingsId", meteusSettingsId));
							command.Parameters.Add(SqlQueryService.CreateIntParameter("@AmountKindId", actionUserSettings.AmountKindId));

							SyncSqlQueryService.UseContextInQuery(SyncConcept, command);
							command.ExecuteNonQuery();
						}
					}
					catch (SqlException sex)
					{
						new SqlDataExceptionHandler<ActionUserSettings>().Analyze(sex, businessResult);
					}
				}
			}
		}

		/// <summary>
		/// Add MeteusSettings
		/// </summary>
		/// <param name="meteusSettings">Paramètres</param>
		/// <param name="connect">Connexion à la base de données</param>
		/// <returns>Résultat de l'opération</returns>
		public static BusinessResult<Guid> AddMeteusSettings(MeteusSettings meteusSettings, ConnectBase connect)
		{
			ParameterHelper.CheckNullParameter(meteusSettings, "meteusSettings");

			BusinessResult<Guid> businessResult = new BusinessResult<Guid>();

			// DomainId comes from the current context through GetCurrentDomainId, and the password
			// column receives only the string returned by AESEncodingHelper.EncryptToString.
			string sqlText = @"INSERT INTO PV.MeteusSettings (Id, DomainId, Email, Password) 
                                        VALUES (@Id, @DomainId, @Email, @Password)";

			// The session wraps the given connect, which may be another session's connection as in
			// UpsertMeteusSettings.
			using (DataAccessSession<SqlDataExceptionHandler<object>> session = new DataAccessSession<SqlDataExceptionHandler<object>>(connect, businessResult))
			{
				using (DataAccessCommand command = session.CreateSqlCommand(sqlText))
				{
					command.SetParam("@Id", meteusSettings.SettingsId);
					command.SetParam("@DomainId", SqlQueryService.GetCurrentDomainId());
					command.SetParam("@Email", meteusSettings.Email);
					command.SetParam("@Password", new AESEncodingHelper().EncryptToString(meteusSettings.Password));

					command.ExecuteNonQuery();
				}

				// Complete and Value are set only on success, so a failed insert returns a result
				// whose Value was never assigned the id.
				if (businessResult.IsSuccess)
				{
					session.Complete();
					businessResult.Value = meteusSettings.SettingsId;
				}
			}

			return (businessResult);
		}

		/// <summary>
		/// Update MeteusSettings
		/// </summary>
		/// <param name="meteusSettings">Paramètres</param>
		/// <param name="connect">Connexion à la base de données</param>
		/// <returns>Résultat de l'opération</returns>
		public static BusinessResult<int> UpdateMeteusSettings(MeteusSettings meteusSettings, ConnectBase connect)
		{
			ParameterHelper.CheckNullParameter(meteusSettings, "meteusSettings");

			BusinessResult<int> businessResult = new BusinessResult<int>();
			// Value starts at 0 and becomes the affected-row count, which UpsertMeteusSettings
			// reads to decide whether an insert is needed.
			businessResult.Value = 0;

			// Matching on both Id and the current domain means a row with the same Id in another
			// domain is left alone and the count stays 0.
			string sqlText = @"UPDATE PV.MeteusSettings 
                                        SET Email = @Email,
                                            Password = @Password
                                        WHERE Id = @Id AND 
                                              DomainId = @DomainId";

			using (DataAccessSession<SqlDataExceptionHandler<object>> session = new DataAccessSession<SqlDataExceptionHandler<object>>(connect, businessResult))
			{
				using (DataAccessCommand command = session.CreateSqlCommand(sqlText))
				{
					command.SetParam("@Email", meteusSettings.Email);
					command.SetParam("@Password", new AESEncodingHelper().EncryptToString(meteusSettings.Password));
					command.SetParam("@Id", meteusSettings.SettingsId);
					command.SetParam("@DomainId", SqlQueryService.GetCurrentDomainId());

					businessResult.Value = command.ExecuteNonQuery().CommandResult;
				}

				if (businessResult.IsSuccess)
				{
					session.Complete();
				}
			}

			return (businessResult);
		}

		/// <summary>
		/// Upsert MeteusSettings
		/// </summary>
		/// <param name="meteusSettings">Paramètres</param>
		/// <param name="connect">Connexion à la base de données</param>
		/// <returns>Résultat de l'opération</returns>
		public static BusinessResult<Guid> UpsertMeteusSettings(MeteusSettings meteusSettings, ConnectBase connect)
		{
			ParameterHelper.CheckNullParameter(meteusSettings, "meteusSettings");

			BusinessResult<Guid> businessResult = new BusinessResult<Guid>();

			using (DataAccessSession<SqlDataExceptionHandler<object>> session = new DataAccessSession<SqlDataExceptionHandler<object>>(connect, businessResult))
			{
				// The update and, when needed, the insert both run on session.Connection. Example:
				// a fresh SettingsId matches no row, the update returns 0 and AddMeteusSettings
				// inserts it; an existing id returns 1 and no insert happens.
				BusinessResult<int> updateMeteusSettingsResult = UpdateMeteusSettings(meteusSettings, session.Connection);
				businessResult.Merge(updateMeteusSettingsResult);

				if (updateMeteusSettingsResult.Value == 0)
				{
					businessResult.Merge(AddMeteusSettings(meteusSettings, session.Connection));
				}

				// Value receives the id only on success; SaveDataBaseSettings relies on that to
				// keep a null reference after a failed upsert.
				if (businessResult.IsSuccess)
				{
					session.Complete();
					businessResult.Value = meteusSettings.SettingsId;
				}
			}

			return (businessResult);
		}

		/// <summary>
		/// Delete MeteusSettings
		/// </summary>
		/// <param name="meteusSettingsId">Id des paramètres</param>
		/// <param name="connect">Connexion à la base de données</param>
		/// <returns>Résultat de l'opération</returns>
		public static BusinessResult DeleteMeteusSettings(Guid meteusSettingsId, ConnectBase connect)
		{
			ParameterHelper.CheckNullParameter(meteusSettingsId, "meteusSettings");

			BusinessResult businessResult = new BusinessResult();

			// Deleting an id with no row in the current domain affects no row and adds no
			// violation here.
			string sqlText = @"DELETE PV.MeteusSettings
                                        WHERE Id = @Id AND 
                                              DomainId = @DomainId";

			using (DataAccessSession<SqlDataExceptionHandler<object>> session = new DataAccessSession<SqlDataExceptionHandler<object>>(connect, businessResult))
			{
				using (DataAccessCommand command = session.CreateSqlCommand(sqlText))
				{
					command.SetParam("@Id", meteusSettingsId);
					command.SetParam("@DomainId", SqlQueryService.GetCurrentDomainId());

					command.ExecuteNonQuery();
				}

				// The session is completed only when no SQL error was recorded, mirroring the Add
				// and Update helpers.
				if (businessResult.IsSuccess)
				{
					session.Complete();
				}
			}

			return (businessResult);
		}

		#endregion
	}
}
