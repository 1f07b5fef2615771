/*
 * Reads and writes the PV.WelmeToUsers rows that link a farm group to a WelmeTo login and account
 * id within the current domain. Each method opens its own DataAccessSession tied to a
 * BusinessResult, runs one SQL command, and calls Complete only when that result shows no
 * violations or is a success. CheckWelmeToUser only reports whether a login is already used by
 * another farm group, and SaveWelmeToUser does not call it, so callers run it first.
 * DeleteFromFarmGroupIds is the exception: it runs on a connection the caller supplies and
 * completes without checking the result.
 */
using Lanlavik.Data;
using Lanlavik.Data.SqlClient;
using Lanlavik.PV.Common.DalTools;
using Lanlavik.PV.Common.WelmeTo;
using System;
using System.Collections.Generic;
using System.Data;
using DataAccessSession = Lanlavik.PV.Common.DalTools.DataAccessSession<Lanlavik.PV.Common.DalTools.SqlDataExceptionHandler<object>>;

namespace Lanlavik.PV.Core.WelmeTo
{
    /// <summary>
    /// Classe de service métier "Accès aux données" lié aux utilisateurs WelmeTo.
    /// </summary>
    public static class WelmeToUserDalService
    {
        /// <summary>
        /// Méthode statique de sauvegarde d'un utilisateur WelmeTo.
        /// </summary>
        /// <param name="welmeToUser">L'utilisateur WelmeTo à sauvegarder</param>
        /// <returns>Le résultat de l'opération</returns>
        public static BusinessResult SaveWelmeToUser(WelmeToUser welmeToUser)
        {
            // The same result is handed to the session and checked before Complete, so failures
            // recorded in it stop the session from being completed.
            BusinessResult businessResult = new BusinessResult();
            using (DataAccessSession session = new DataAccessSession(businessResult))
            {
                // Upsert in one batch: the UPDATE matches on Id, DomainId and FarmGroupId, and
                // when @@ROWCOUNT is 0 the INSERT runs. For example, a user that LoadWelmeToUsers
                // gave a fresh Guid has no row yet, so the update touches zero rows and a new row
                // is inserted.
                string sqlCommand =
                    "UPDATE PV.WelmeToUsers\r\n" +
                    "    SET PV.WelmeToUsers.Login = @Login, PV.WelmeToUsers.AccountId = @AccountId\r\n" +
                    "    WHERE PV.WelmeToUsers.Id = @Id AND PV.WelmeToUsers.DomainId = @DomainId AND PV.WelmeToUsers.FarmGroupId = @FarmGroupId;\r\n" +
                    "IF @@ROWCOUNT = 0\r\n" +
                    "    INSERT INTO PV.WelmeToUsers\r\n" +
                    "    (PV.WelmeToUsers.Id, PV.WelmeToUsers.DomainId, PV.WelmeToUsers.FarmGroupId, PV.WelmeToUsers.Login, PV.WelmeToUsers.AccountId)\r\n" +
                    "    VALUES(@Id, @DomainId, @FarmGroupId , @Login, @AccountId);";
                using (DataAccessCommand cmd = session.CreateSqlCommand(sqlCommand))
                {
                    // The domain comes from SqlQueryService, not from the user object, so the row
                    // is always written under the current domain.
                    cmd.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
                    cmd.Parameters.Add(SqlQueryService.CreateGuidParameter("@Id", welmeToUser.Id));
                    cmd.Parameters.Add(SqlQueryService.CreateGuidParameter("@FarmGroupId", welmeToUser.FarmGroupId));
                    cmd.Parameters.Add(SqlQueryService.CreateStringParameter("@Login", welmeToUser.Login, false));
                    cmd.Parameters.Add(SqlQueryService.CreateStringParameter("@AccountId", welmeToUser.AccountId, false));
                    cmd.ExecuteNonQuery();
                }
                // Complete is skipped when the command or its handler left violations in the
                // result.
                if (!businessResult.HasViolations())
                {
                    session.Complete();
                }
            }
            return businessResult;
        }

        /// <summary>
        /// Méthode de chargement des utilisateurs WelmeTo.
        /// </summary>
        /// <param name="farmGroupIds">Les identifiants groupes fermes des utilisateurs WelmeTo à charger</param>
        /// <returns>Les utilisateurs WelmeTo</returns>
        public static BusinessResult<List<WelmeToUser>> LoadWelmeToUsers(List<Guid> farmGroupIds)
        {
            BusinessResult<List<WelmeToUser>> businessResult = new BusinessResult<List<WelmeToUser>>();
            using (DataAccessSession session = new DataAccessSession(businessResult))
            {
                // The LEFT JOIN starts from PV.FarmGroup, so each requested farm group of the
                // current domain yields at least one row even without a WelmeTo user, with null
                // user columns. Ids not found in the domain yield no row, and a farm group with
                // several user rows yields several users.
                string sqlCommand =
                    "SELECT PV.FarmGroup.Id AS FarmGroupId, PV.WelmeToUsers.Id, PV.WelmeToUsers.Login, PV.WelmeToUsers.AccountId\r\n" +
                    "FROM PV.FarmGroup\r\n" +
                    "LEFT JOIN PV.WelmeToUsers ON PV.FarmGroup.Id = PV.WelmeToUsers.FarmGroupId AND PV.FarmGroup.DomainId = PV.WelmeToUsers.DomainId\r\n" +
                    "WHERE PV.FarmGroup.DomainId = @DomainId AND PV.FarmGroup.Id IN (SELECT Id FROM @FarmGroupIds)";
                using (DataAccessCommand cmd = session.CreateSqlCommand(sqlCommand))
                {
                    // Set before the query runs, so the caller gets an empty list rather than null
                    // when no farm group matches.
                    businessResult.Value = new List<WelmeToUser>();
                    cmd.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
                    cmd.Parameters.Add(SqlQueryService.CreateGuidTableParameter("@FarmGroupIds", farmGroupIds));
                    using (DataAccessReaderResult reader = cmd.ExecuteReader())
                    {
                        while (reader.Read())
                        {
                            WelmeToUser user = new WelmeToUser()
                            {
                                FarmGroupId = reader.GetValue<Guid>("FarmGroupId"),
                            };
                            Guid? userId = reader.GetNullableValue<Guid>("Id");
                            // A farm group with no user row gets a new Guid here, so saving this
                            // object later through SaveWelmeToUser inserts instead of updating.
                            user.Id = userId.HasValue ? userId.Value : Guid.NewGuid();
                            string login = reader.GetStringValue("Login");
                            if (!string.IsNullOrEmpty(login))
                            {
                                // LoginDatabase keeps the value read from the database next to
                                // Login, which the caller may change; both stay at their defaults
                                // when the column is null or empty.
                                user.Login = login;
                                user.LoginDatabase = login;
                            }
                            string accountId = reader.GetStringValue("AccountId");
                            if (!string.IsNullOrEmpty(accountId))
                            {
                                // An empty or null account id leaves AccountId at its default
                                // value.
                                user.AccountId = accountId;
                            }
                            businessResult.Value.Add(user);
                        }
                    }
                }
                if (!businessResult.HasViolations())
                {
                    session.Complete();
                }
            }
            return businessResult;
        }

        /// <summary>
        /// Méthode de chargement des identifiants de groupes fermes conecté à WelmeTo
        /// </summary>
        /// <param name="farmGroupIds">Les identifiants de groupes fermes à vérifier</param>
        /// <returns>Les identifiants de groupes fermes conecté à WelmeTo</returns>
        public static BusinessResult<HashSet<Guid>> GetConnectedFarmGroupIds(List<Guid> farmGroupIds)
        {
            BusinessResult<HashSet<Guid>> businessResult = new BusinessResult<HashSet<Guid>>();
            using (DataAccessSession session = new DataAccessSession(businessResult))
            {
                // DISTINCT returns each farm group once even when it has several user rows; farm
                // groups without any row are absent from the set.
                string sqlCommand =
                    "SELECT DISTINCT PV.WelmeToUsers.FarmGroupId\r\n" +
                    "    FROM PV.WelmeToUsers\r\n" +
                    "    WHERE PV.WelmeToUsers.DomainId = @DomainId AND PV.WelmeToUsers.FarmGroupId IN (SELECT Id FROM @FarmGroupIds)";
                using (DataAccessCommand cmd = session.CreateSqlCommand(sqlCommand))
                {
                    // Created before execution so an empty set, not null, means no requested farm
                    // group is connected.
                    businessResult.Value = new HashSet<Guid>();
                    cmd.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
                    cmd.Parameters.Add(SqlQueryService.CreateGuidTableParameter("@FarmGroupIds", farmGroupIds));
                    using (DataAccessReaderResult reader = cmd.ExecuteReader())
                    {
                        while (reader.Read())
                        {
                            businessResult.Value.Add(reader.GetValue<Guid>("FarmGroupId"));
                        }
                    }
                }
                if (!businessResult.HasViolations())
                {
                    session.Complete();
                }
            }
            return businessResult;
        }

        /// <summary>
        /// Méthode statique de vérification d'un utilisateur WelmeTo avant sa sauvegarde.
        /// </summary>
        /// <param name="welmeToUser">L'utilisateur WelmeTo à vérifier</param>
        /// <returns>Le résultat de l'opération</returns>
        public static BusinessResult CheckWelmeToUser(WelmeToUser welmeToUser)
        {
            BusinessResult businessResult = new BusinessResult();
            using (DataAccessSession session = new DataAccessSession(businessResult))
            {
                // A login counts as taken when any row with that login belongs to a different farm
                // group; rows of the same farm group are allowed. This query has no DomainId
                // filter, so rows of every domain are considered.
                string sqlCommand =
                    "SELECT 1\r\n" +
                    "FROM PV.WelmeToUsers\r\n" +
                    "WHERE Login = @Login\r\n" +
                    "    AND FarmGroupId <> @FarmGroupId\r\n";
                using (DataAccessCommand cmd = session.CreateSqlCommand(sqlCommand))
                {
                    cmd.Parameters.Add(SqlQueryService.CreateStringParameter("@Login", welmeToUser.Login, false));
                    cmd.Parameters.Add(SqlQueryService.CreateGuidParameter("@FarmGroupId", welmeToUser.FarmGroupId));

                    using (DataAccessReaderResult reader = cmd.ExecuteReader())
                    {
                        // One row is enough; the error is attached to the Login property with the
                        // Unicity kind and a resource key for the message.
                        if (reader.Read())
                        {
                            businessResult.AddError(() => welmeToUser.Login, Lanlavik.Data.BusinessErrorKindsPV.FieldRef.Unicity, "Core.WelmeTo.InputWelmeToUserForm.AlreadyOnOtherFarmGroupError");
                        }
                    }
                }

                // Unlike the other methods, this one completes on IsSuccess instead of
                // HasViolations.
                if (businessResult.IsSuccess)
                {
                    session.Complete();
                }
            }

            return businessResult;
        }

        /// <summary>
        /// Méthode statique de suppression des utilisateurs WelmeTo d'un groupe ferme.
        /// </summary>
        /// <param name="farmGroupIds">Les groupes fermes des utilisateurs WelmeTo à supprimer</param>
        /// <param name="connect">La connexion</param>
        /// <param name="br">Le résultat de l'opération</param>
        public static void DeleteFromFarmGroupIds(IEnumerable<Guid> farmGroupIds, ConnectBase connect, BusinessResult br)
        {
            // A null result is replaced by a local one so the session always has somewhere to
            // record errors, but the caller then cannot see them.
            if (br == null)
            {
                br = new BusinessResult();
            }

            // The session is built on the caller's connection, so this delete runs as part of the
            // caller's data access instead of on a connection of its own.
            using (DataAccessSession session = new DataAccessSession(connect, br))
            {
                string sqlCommand =
                    "DELETE PV.WelmeToUsers\r\n" +
                    "WHERE FarmGroupId IN (SELECT Id FROM @FarmGroupIds)\r\n" +
                    "AND DomainId = @DomainId;";

                using (DataAccessCommand cmd = session.CreateSqlCommand(sqlCommand))
                {
                    cmd.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
                    cmd.Parameters.Add(SqlQueryService.CreateGuidTableParameter("@FarmGroupIds", farmGroupIds));
                    // The value returned by ExecuteNonQuery is disposed right away; nothing is
                    // read from it.
                    using (cmd.ExecuteNonQuery())
                    {
                    }

                    // Completed whatever the state of br, unlike the other methods of this class.
                    session.Complete();
                }
            }
        }
    }
}
