/*
 * Manages instance rights: a PV.InstanceRight row per id, plus technical rights that tie each id
 * to user roles with a value. InitializeInstanceRight builds, in memory only, a default set
 * granting value 1 to every role under one new id. LoadInstanceRights reads technical role rights
 * and converts them into role instance rights. AddInstanceRights inserts each distinct id once and
 * one technical right per entry. UpdateInstanceRights converts the entries back and keeps those
 * whose id the technical update reported. DeleteInstanceRights removes technical rights before the
 * instance right rows. Each database method runs in a DataAccessSession bound to its result,
 * completes it only on success, and passes session.Connection to nested calls so they share that
 * connection.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Microsoft.Data.SqlClient;
using Lanlavik.Data;
using Lanlavik.Data.SqlClient;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.DalTools;
using Lanlavik.PV.Common.Referential;
using Lanlavik.PV.Common.Right;
using Lanlavik.PV.Common.Right.InstanceRight;
using Lanlavik.PV.Core.Right;
using Lanlavik.Progiciel.Data;

namespace Lanlavik.PV.Core.Right.InstanceRight
{
    public static class InstanceRightDalService
    {
        #region Initialisation des droits sur instance
        /// <summary>
        /// Initialisation des droits sur instance
        /// </summary>
        /// <param name="connect"></param>
        /// <returns></returns>
        public static BusinessResult<RoleInstanceRightCollection> InitializeInstanceRight(ConnectBase connect)
        {
            // Role loading reports into its own result, which is then merged, so its violations
            // also end up on outputResult.
            BusinessResult businessResult = new BusinessResult();
            BusinessResult<RoleInstanceRightCollection> outputResult = new BusinessResult<RoleInstanceRightCollection>();

            RoleInstanceRightCollection result = null;
            RoleCollection roleCollection = RoleDalService.LoadRoles(true, new RoleFilter(), businessResult);

            outputResult.Merge(businessResult);
            // Value stays null when role loading fails or finds no role.
            if (!outputResult.HasViolations() && !roleCollection.IsNullOrEmpty())
            {
                result = new RoleInstanceRightCollection();
                // A single id is shared by every role. Example: three roles give three entries
                // with the same InstanceRightId, each with value 1. Nothing is written to the
                // database here.
                Guid instanceRightId = Guid.NewGuid();
                foreach (Role role in roleCollection)
                {
                    result.Add(new RoleInstanceRight()
                    {
                        InstanceRightId = instanceRightId,
                        RoleId = role.Id,
                        RoleName = role.Name,
                        InstanceRightValue = 1,
                      IsUserRoleSystem = Convert.ToBoolean(role.IsSystem),
                        UserRoleKindCode = role.UserRoleKindCode
                    });
                }
            }

            outputResult.Value = result;
            return outputResult;
        }
        #endregion

        #region Chargement des droits sur instance via les droits techniques
        /// <summary>
        /// Chargement des droits via les droits techniques
        /// </summary>
        /// <param name="rightFilter"></param>
        /// <param name="connect"></param>
        /// <returns></returns>
        public static BusinessResult<RoleInstanceRightCollection> LoadInstanceRights(RightFilter rightFilter, ConnectBase connect)
        {
            // The filter must not be null, and its Ids must be set unless LoadingLevel is Custom.
            ParameterHelper.CheckNullParameter(rightFilter, "rightFilter");
            if (rightFilter.LoadingLevel != LoadingLevel.Custom)
            {
                ParameterHelper.CheckNullParameter(rightFilter.Ids, "ids");
            }

            RoleInstanceRightCollection result = null;
            BusinessResult<RoleInstanceRightCollection> outputResult = new BusinessResult<RoleInstanceRightCollection>();
            using (var session = new DataAccessSession<SqlDataExceptionHandler<RoleInstanceRight>>(connect, outputResult))
            {
                // Chargement des droits techniques
                BusinessResult<TechnicalRoleRightCollection> technicalRoleRightsResult = TechnicalRightDalService.LoadTechnicalRoleRights(rightFilter, session.Connection);
                TechnicalRoleRightCollection technicalRoleRights = technicalRoleRightsResult.Value;
                outputResult.Merge(technicalRoleRightsResult);
                // Conversion runs only when loading succeeded; otherwise result stays null.
                if (outputResult.IsSuccess)
                {
                    // Conversion des droits techniques en droits sur instance
                    BusinessResult<RoleInstanceRightCollection> conversionResult = RightRuleCommonService.ConvertTechnicalRoleInstanceRights(technicalRoleRights);
                    result = conversionResult.Value;
                    outputResult.Merge(conversionResult);
                }

                if (outputResult.IsSuccess)
                {
                    session.Complete();
                }
            }

            // Assigned after the session is disposed, so Value holds the converted collection or
            // null.
            outputResult.Value = result;
            return outputResult;
        }



        /// <summary>
        /// Récupère les Ids des droits sur instance d'un concept
        /// </summary>
        /// <param name="conceptIds">Liste des Ids  des concepts </param>
        /// <param name="tableNameConcept">Nom de la table du concept</param>
        /// <param name="idColumnNameConcept">Nom de la colonne Id</param>
        /// <param name="connect"></param>
        /// <returns></returns>
        public static BusinessResult<HashSet<Guid>> GetInstanceRightIdsFromConcept(HashSet<Guid> conceptIds, string tableNameConcept, string idColumnNameConcept, ConnectBase connect)
        {
            // With null or empty conceptIds no query runs and Value is null; an empty set instead
            // means the query ran and matched nothing.
            BusinessResult<HashSet<Guid>> outputResult = new BusinessResult<HashSet<Guid>>();
            HashSet<Guid> instanceRights = null;
            if (!conceptIds.IsNullOrEmpty())
            {
                using (var session = new DataAccessSession<SqlDataExceptionHandler<RoleInstanceRight>>(connect, outputResult))
                {
                    // Table and column names cannot be SQL parameters, so they are formatted into
                    // the text, delimited by QuoteSqlIdentifier, while the ids go in a
                    // table-valued parameter. Example: "PhytoUse" and "Id" give
                    // PV.[PhytoUse].[Id].
                    string cmdSql = string.Format(CultureInfo.InvariantCulture, @"SELECT PV.{0}.InstanceRightId 
                                                                        FROM PV.{0} 
                                                                        WHERE PV.{0}.DomainId = @DomainId
                                                                            AND PV.{0}.{1} IN (SELECT Id FROM @ConceptIds);",
                                                                        QuoteSqlIdentifier(tableNameConcept),
                                                                        QuoteSqlIdentifier(idColumnNameConcept));
                    using (var command = session.CreateSqlCommand(cmdSql))
                    {
                        command.SetParam("@DomainId", SqlQueryService.GetCurrentDomainId());
                        command.Parameters.Add(SqlQueryService.CreateGuidTableParameter("@ConceptIds", conceptIds));

                        using (DataAccessReaderResult soDataReader = command.ExecuteReader())
                        {
                            // A HashSet collapses duplicates when several concepts share one
                            // instance right.
                            instanceRights = new HashSet<Guid>();
                            while (soDataReader.Read())
                            {
                                instanceRights.Add(soDataReader.GetGuidValue("InstanceRightId"));
                            }
                        }
                    }
                    if (outputResult.IsSuccess)
                    {
                        session.Complete();
                    }
                }
            }

            outputResult.Value = instanceRights;
            return outputResult;
        }

        /// <summary>
        /// Délimite un nom de table ou de colonne pour l'insérer dans une requête SQL
        /// </summary>
        /// <param name="identifier">Nom de la table ou de la colonne</param>
        /// <returns>Nom délimité</returns>
        private static string QuoteSqlIdentifier(string identifier)
        {
            // Wraps the name in brackets and doubles any closing bracket, so "a]b" becomes
            // "[a]]b]"; null becomes "[]".
            return "[" + (identifier ?? string.Empty).Replace("]", "]]") + "]";
        }

        #endregion

        #region Gestion des droits sur instance
        /// <summary>
        /// Ajout des droits sur instance
        /// </summary>
        /// <param name="roleInstanceRights"></param>
        /// <param name="connect"></param>
        /// <returns></returns>
        public static BusinessResult AddInstanceRights(RoleInstanceRightCollection roleInstanceRights, ConnectBase connect, RightFilter rightFilter)
        {
            // roleInstanceRights must not be null; an empty collection returns a success without
            // opening a session.
            ParameterHelper.CheckNullParameter(roleInstanceRights, "roleInstanceRights");
            BusinessResult businessResult = new BusinessResult();
            if (!roleInstanceRights.IsNullOrEmpty())
            {
                using (var session = new DataAccessSession<SqlDataExceptionHandler<RoleInstanceRight>>(connect, businessResult))
                {
                    TechnicalRightCollection technicalRights = new TechnicalRightCollection();
                    string cmdSql = @"INSERT INTO PV.InstanceRight(Id,DomainId)
                                                        VALUES (@InstanceRightId,@DomainId);";
                    List<Guid> lstInstanceRightIdInserted = new List<Guid>();

                    foreach (RoleInstanceRight roleInstanceRight in roleInstanceRights)
                    {
                        // Null entries are skipped entirely.
                        if (roleInstanceRight != null)
                        {
                            // Un seul executecommand par id différent
                            if (!lstInstanceRightIdInserted.Contains(roleInstanceRight.InstanceRightId))
                            {
                                lstInstanceRightIdInserted.Add(roleInstanceRight.InstanceRightId);
                                using (var command = session.CreateSqlCommand(cmdSql))
                                {
                                    command.SetParam("@DomainId", SqlQueryService.GetCurrentDomainId());
                                    command.SetParam("@InstanceRightId", roleInstanceRight.InstanceRightId);                                
                                    command.ExecuteNonQuery();
                                }
                            }

                            // Every non-null entry gets its own technical right with a new id,
                            // linking its role to the instance right with the entry's value.
                            technicalRights.Add(new TechnicalRight()
                            {
                                Id = Guid.NewGuid(),
                                UserRoleId = roleInstanceRight.RoleId,
                                InstanceRightId = roleInstanceRight.InstanceRightId,
                                MaxValue = 1,
                                Value = roleInstanceRight.InstanceRightValue,
                                TechnicalRightsKindId = 4
                            });
                        }
                    }

                    // Technical rights are added only if the inserts left the result a success.
                    // The filter is copied into a TechnicalRightFilter, and the session connection
                    // is passed as Progiciel.Data.Connect; the as cast gives null when it is
                    // another type.
                    if (businessResult.IsSuccess && !technicalRights.IsNullOrEmpty())
                    {
                        businessResult.Merge(Lanlavik.PV.Common.Right.TechnicalRightDalService.AddTechnicalRights(technicalRights, CommonRule.CopyFilterBase<TechnicalRightFilter>(rightFilter, new TechnicalRightFilter()), session.Connection as Progiciel.Data.Connect));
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
        /// Mise à jour des droits sur instance
        /// </summary>
        /// <param name="roleInstanceRights"></param>
        /// <param name="connect"></param>
        /// <returns></returns>
        public static BusinessResult<RoleInstanceRightCollection> UpdateInstanceRights(RoleInstanceRightCollection roleInstanceRights, ConnectBase connect)
        {
            // Null or empty input returns a success with Value null.
            BusinessResult<RoleInstanceRightCollection> businessResult = new BusinessResult<RoleInstanceRightCollection>();
            if (!roleInstanceRights.IsNullOrEmpty())
            {
                using (var session = new DataAccessSession<SqlDataExceptionHandler<RoleInstanceRight>>(connect, businessResult))
                {
                    // Conversion des droits sur instance en droits techniques
                    BusinessResult<TechnicalRoleRightCollection> conversionResult = new RightRuleCommonService().ConvertRoleInstanceRightsToTechnicalRoleRights(roleInstanceRights);
                    TechnicalRoleRightCollection technicalRoleRights = conversionResult.Value;
                    businessResult.Merge(conversionResult);
                    if (businessResult.IsSuccess)
                    {
                        // Mise à jour des droits techniques
                        BusinessResult<List<Guid>> updateTechnicalRightsResult = TechnicalRightDalService.UpdateTechnicalRoleRights(technicalRoleRights.ToList());
                        businessResult.Merge(updateTechnicalRightsResult);

                        if (businessResult.IsSuccess)
                        {
                            // Example: entries with ids X and Y, and an update returning only X,
                            // give a Value holding just the X entries.
                            businessResult.Value = new RoleInstanceRightCollection();
                            foreach (RoleInstanceRight roleInstanceRight in roleInstanceRights)
                            {
                                // Si le droit a un correspondant parmi les droits techniques qu'on vient de mettre à jour cela veut dire que le droit sur instance est toujours valide
                                if (updateTechnicalRightsResult.Value.Contains(roleInstanceRight.InstanceRightId))
                                {
                                    businessResult.Value.Add(roleInstanceRight);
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

            return businessResult;
        }

        /// <summary>
        /// Suppression des droits sur instance
        /// </summary>
        /// <param name="instanceRightIds"></param>
        /// <param name="connect"></param>
        /// <returns></returns>
        public static BusinessResult DeleteInstanceRights(HashSet<Guid> instanceRightIds, ConnectBase connect)
        {
            // instanceRightIds must not be null; an empty set returns a success without opening a
            // session.
            ParameterHelper.CheckNullParameter(instanceRightIds, "instanceRightIds");
            BusinessResult businessResult = new BusinessResult();
            if (instanceRightIds.Any())
            {
                using (var session = new DataAccessSession<SqlDataExceptionHandler<RoleInstanceRight>>(connect, businessResult))
                {
                    // Suppression des droits techniques
                    businessResult.Merge(TechnicalRightDalService.DeleteTechnicalRights(instanceRightIds, session.Connection));
                    if (businessResult.IsSuccess)
                    {

                        string cmdSql = @"  DELETE PV.InstanceRight 
											        FROM PV.InstanceRight 
											        WHERE PV.InstanceRight.Id IN (SELECT Id FROM @InstanceRightIds)
                                                                AND PV.InstanceRight.DomainId = @DomainId;";

                        using (var command = session.CreateSqlCommand(cmdSql))
                        {
                            command.SetParam("@DomainId", SqlQueryService.GetCurrentDomainId());
                            // The ids go in as a table-valued parameter, and the DomainId
                            // condition limits deletion to the current domain.
                            command.Parameters.Add(SqlQueryService.CreateGuidTableParameter("@InstanceRightIds", instanceRightIds));
                            command.ExecuteNonQuery();
                        }
                    }

                    if (businessResult.IsSuccess)
                    {
                        session.Complete();
                    }
                }
            }
            return businessResult;
        }
        #endregion
    }
}
