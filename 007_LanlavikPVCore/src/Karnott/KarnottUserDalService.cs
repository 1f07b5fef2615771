/*
 * Stores and reads the Karnott account (login and token) linked to each farm group, using SQL
 * commands run inside a DataAccessSession that is given the method's result. Every method follows
 * the same pattern: create the result, open the session, run a single command, and complete the
 * session only when the result reports no violations or is a success. CheckKarnottUser tests
 * whether a login is already linked to another farm group. SaveKarnottUser does not run that test
 * itself.
 */
using Lanlavik.PV.Common.DalTools;
using Lanlavik.PV.Common.Karnott;
using System;
using System.Collections.Generic;
using System.Linq.Expressions;
using Lanlavik.Data;
using Lanlavik.Data.SqlClient;

namespace Lanlavik.PV.Core.Karnott
{
    /// <summary>
    /// DAL Service des comptes Karnott
    /// </summary>
    public static class KarnottUserDalService
    {
        /// <summary>
        /// Enregistre les informations de user Karnott
        /// </summary>
        /// <param name="karnottUser">user Karnott</param>
        /// <returns>Résultat</returns>
        public static Data.BusinessResult SaveKarnottUser(KarnottUser karnottUser)
        {
            Data.BusinessResult businessResult = new Data.BusinessResult();

            using (var dataAccessSession = new DataAccessSession<SqlDataExceptionHandler<object>>(businessResult))
            {
                // Update-then-insert: the UPDATE must match Id, DomainId and FarmGroupId together.
                // When it changes no row (@@ROWCOUNT = 0), a row is inserted with those same keys.
                // A row with the same Id under another farm group is therefore not updated, and
                // the INSERT branch runs instead.
                string query = $@"UPDATE PV.KarnottUsers
                                                 SET PV.KarnottUsers.Login = @Login, PV.KarnottUsers.Token = @Token
                                                 WHERE PV.KarnottUsers.Id = @Id AND PV.KarnottUsers.DomainId = @DomainId AND PV.KarnottUsers.FarmGroupId = @FarmGroupId;
                                       IF @@ROWCOUNT = 0
                                       INSERT INTO PV.KarnottUsers
                                                    (PV.KarnottUsers.Id, PV.KarnottUsers.DomainId, PV.KarnottUsers.FarmGroupId, PV.KarnottUsers.Login, PV.KarnottUsers.Token)
                                                 VALUES(@Id, @DomainId, @FarmGroupId , @Login, @Token);";

                using (var cmd = dataAccessSession.CreateSqlCommand(query))
                {
                    // Supplies @DomainId, the only parameter that does not come from karnottUser,
                    // so the domain comes from the current context rather than from the caller.
                    cmd.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
                    cmd.Parameters.Add(SqlQueryService.CreateGuidParameter("@Id", karnottUser.Id));
                    cmd.Parameters.Add(SqlQueryService.CreateGuidParameter("@FarmGroupId", karnottUser.FarmGroupId));
                    cmd.Parameters.Add(SqlQueryService.CreateStringParameter("@Login", karnottUser.Login));
                    cmd.Parameters.Add(SqlQueryService.CreateStringParameter("@Token", karnottUser.Token));

                    cmd.ExecuteNonQuery();
                }

                // The session is completed only when no violation was recorded, so a failed
                // statement leaves it uncompleted.
                if (!businessResult.HasViolations())
                {
                    dataAccessSession.Complete();
                }
            }

            return businessResult;
        }

        /// <summary>
        /// Charge les informations de user Karnott
        /// </summary>
        /// <param name="farmGroupIds">Identifiant des apporteurs de travail</param>
        /// <returns>Résultat</returns>
        public static BusinessResult<List<KarnottUser>> LoadKarnottUsers(List<Guid> farmGroupIds)
        {
            var result = new BusinessResult<List<KarnottUser>>();

            using (var dataAccessSession = new DataAccessSession<SqlDataExceptionHandler<object>>(result))
            {
                // The LEFT JOIN starts from FarmGroup, so every requested farm group in the
                // current domain returns a row even if it has no account, with null Id, Login and
                // Token. Requested ids outside the domain return nothing. A farm group with two
                // account rows yields two entries.
                string query = $@"SELECT PV.FarmGroup.Id AS FarmGroupId, PV.KarnottUsers.Id, PV.KarnottUsers.Login, PV.KarnottUsers.Token
                                     FROM PV.FarmGroup
                                     LEFT JOIN PV.KarnottUsers ON PV.FarmGroup.Id = PV.KarnottUsers.FarmGroupId AND PV.FarmGroup.DomainId = PV.KarnottUsers.DomainId
                                     WHERE PV.FarmGroup.DomainId = @DomainId AND PV.FarmGroup.Id IN (SELECT Id FROM @FarmGroupIds)";

                using (var cmd = dataAccessSession.CreateSqlCommand(query))
                {
                    // Value is set before the query runs, so callers get a list, possibly empty or
                    // partial, even when reading fails.
                    result.Value = new List<KarnottUser>();

                    cmd.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
                    cmd.Parameters.Add(SqlQueryService.CreateGuidTableParameter("@FarmGroupIds", farmGroupIds));

                    using (var reader = cmd.ExecuteReader())
                    {
                        while (reader.Read())
                        {
                            var karnottUser = new KarnottUser();
                            karnottUser.FarmGroupId = reader.GetValue<Guid>("FarmGroupId");
                            var id = reader.GetNullableValue<Guid>("Id");
                            // A farm group with no account gets a fresh Guid. Passing that object
                            // to SaveKarnottUser then makes its UPDATE match nothing, so it
                            // inserts a new row.
                            karnottUser.Id = id.HasValue ? id.Value : Guid.NewGuid();
                            
                            // Null or empty login and token are not assigned, so the object keeps
                            // its default value for them.
                            var login = reader.GetStringValue("Login");
                            if (!string.IsNullOrEmpty(login))
                            {
                                karnottUser.Login = login;
                            }

                            var token = reader.GetStringValue("Token");
                            if (!string.IsNullOrEmpty(token))
                            {
                                karnottUser.Token = token;
                            }

                            result.Value.Add(karnottUser);
                        }
                    }
                }

                if (!result.HasViolations())
                {
                    dataAccessSession.Complete();
                }
            }

            return result;
        }

        /// <summary>
        /// Retourne les apporteurs de travail connectés parmi la liste passée en paramètre
        /// </summary>
        /// <param name="farmGroupIds">Identifiants des apporteur de travail à rechercher</param>
        /// <returns>Résultat</returns>
        public static BusinessResult<HashSet<Guid>> GetConnectedFarmGroupIds(List<Guid> farmGroupIds)
        {
            var result = new BusinessResult<HashSet<Guid>>();

            using (var dataAccessSession = new DataAccessSession<SqlDataExceptionHandler<object>>(result))
            {
                // Only farm groups that have at least one KarnottUsers row in the domain are
                // returned. DISTINCT collapses farm groups that have several accounts into one
                // row.
                string query = $@"SELECT DISTINCT PV.KarnottUsers.FarmGroupId
                                     FROM PV.KarnottUsers
                                     WHERE PV.KarnottUsers.DomainId = @DomainId AND PV.KarnottUsers.FarmGroupId IN (SELECT Id FROM @FarmGroupIds)";

                using (var cmd = dataAccessSession.CreateSqlCommand(query))
                {
                    result.Value = new HashSet<Guid>();

                    cmd.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
                    cmd.Parameters.Add(SqlQueryService.CreateGuidTableParameter("@FarmGroupIds", farmGroupIds));

                    using (var reader = cmd.ExecuteReader())
                    {
                        while (reader.Read())
                        {
                            result.Value.Add(reader.GetValue<Guid>("FarmGroupId"));
                        }
                    }
                }

                if (!result.HasViolations())
                {
                    dataAccessSession.Complete();
                }
            }

            return result;
        }

        /// <summary>
        /// Vérifie un compte Karnott
        /// </summary>
        /// <remarks>Vérifie qu'il n'existe pas d'association à un apporteur de travail différent</remarks>
        /// <param name="karnottUser">user Karnott</param>
        /// <returns>Résultat</returns>
        public static Data.BusinessResult CheckKarnottUser(KarnottUser karnottUser)
        {
            var businessResult = new Data.BusinessResult();

            using (var dataAccessSession = new DataAccessSession<SqlDataExceptionHandler<object>>(businessResult))
            {
                // Unlike the other queries, this one has no DomainId filter, so the login is
                // looked up across all domains. Example: login "x" is saved for farm group F1.
                // Checking "x" with farm group F2 finds that row, while checking it with F1 finds
                // nothing.
                string query = $@"
                SELECT 1
                FROM PV.KarnottUsers
                WHERE Login = @Login
                    AND FarmGroupId <> @FarmGroupId
                ";

                using (var cmd = dataAccessSession.CreateSqlCommand(query))
                {
                    cmd.Parameters.Add(SqlQueryService.CreateStringParameter("@Login", karnottUser.Login));
                    cmd.Parameters.Add(SqlQueryService.CreateGuidParameter("@FarmGroupId", karnottUser.FarmGroupId));

                    using (var reader = cmd.ExecuteReader())
                    {
                        // One matching row is enough to add the unicity error against the Login
                        // field; further rows are not read.
                        if (reader.Read())
                        {
                            businessResult.AddError(() => karnottUser.Login,
                                Data.BusinessErrorKindsPV.FieldRef.Unicity,
                                "Core.Karnott.InputKarnottUserForm.AlreadyOnOtherFarmGroupError");
                        }
                    }
                }

                // Completion depends on IsSuccess here, so adding the unicity error above also
                // stops the session from completing.
                if (businessResult.IsSuccess)
                {
                    dataAccessSession.Complete();
                }
            }

            return businessResult;
        }
    }
}
