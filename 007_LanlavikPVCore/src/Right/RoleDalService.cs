/*
 * Reads and writes user roles (PV.UserRole) and their links to third persons (PV.UserRole_Third)
 * for the current domain, and keeps the user directory in step with those links. LoadRoles,
 * AddRoles, DeleteRoles and UpdateRoles each open a Connect inside a RequiresNew transaction scope
 * and run their SQL. They record SQL errors in a BusinessResult and complete the scope only when
 * no violations were collected. Add and update write role rows and links, and lock the linked
 * labor record under the Role sync concept. They then make users of roles holding the
 * admin-instance right root. Delete and update afterwards pass thirds left without any role to
 * ThirdDalService.DeleteUsers. LoadThirdUsers, CreateDomainAdminUsersForRoles and
 * DeleteUsersWithoutRole can take the caller's open Connect so the batch shares one connection.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Lanlavik.Data;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.BusinessFilter;
using Lanlavik.Progiciel.Data;
using Lanlavik.Progiciel.Data.Authentication;
using System.Transactions;
using Lanlavik.PV.Common.DalTools;
using Microsoft.Data.SqlClient;
using Lanlavik.PV.Common.Right;
using Lanlavik.PV.Common.Sync;
using Lanlavik.Progiciel.Data.Domain;
using Lanlavik.PV.Core.Third;
using Acl = Lanlavik.Rights;
using RightKind = Lanlavik.Rights.RightKind;

namespace Lanlavik.PV.Core.Right
{
    /// <summary>
    /// Stateless data access for roles: every method takes its inputs as parameters and reports
    /// problems through a BusinessResult rather than through shared fields, so calls need no setup
    /// order beyond what each method does itself.
    /// </summary>
    public static class RoleDalService
    {
        #region Constants

        /// <summary>
        /// Sync concept passed to UseContextInQuery and LockRecordWithSyncContext, so every role
        /// insert, update, delete and labor lock in this class is tagged as a Role change.
        /// </summary>
        public static SyncConcept SyncConcept { get { return SyncConcept.Role; } }

        #endregion
        #region Methods

        #region Load

        /// <summary>
        /// Returns the domain's roles ordered by name, or null when a SqlException was analysed
        /// into businessResult. With loadAllDomainRoles false on a supplier solution, external-user
        /// roles can be excluded; unless the filter asks for attribute names only, each role also
        /// gets its linked third users.
        /// </summary>
        public static RoleCollection LoadRoles(bool loadAllDomainRoles, RoleFilter roleFilter, BusinessResult businessResult)
        {
            ParameterHelper.CheckNullParameter(roleFilter, "roleFilter");
            // Passes whether only attribute names are requested, the same condition that later
            // decides whether third-user links are read.
            SyncSqlQueryService.CheckSyncNullParameter(roleFilter.FilterInfoLevels == FilterInfoLevels.AttributeNameOnly);

            var roles = (RoleCollection)null;
            var role = (Role)null;
            var sqlQuery = "";
            var sqlCmd = (SqlCommand)null;
            var sqlDataReader = (SqlDataReader)null;
            var userRoleChecking = false;
            // Read once before the query; it decides below whether rows are fully filled or only
            // carry their Id.
            var syncAction = SyncSqlQueryService.GetSyncAction();

            // A null result gets a local instance so violations can still block scope.Complete and
            // stop the loading of third users.
            if (businessResult == null)
            {
                businessResult = new BusinessResult();
            }

            // External-user roles are only candidates for hiding on a supplier solution and when
            // the caller did not ask for every domain role; for a client solution userRoleChecking
            // stays false.
            if (!loadAllDomainRoles && FunctionManagerServerHelper.GetSolutionCustomerKind() == CustomerKind.Supplier)
            {
                // Looks up the function with code 139 in the computed functions, passing the same
                // businessResult so lookup problems are collected with the rest.
                var externalUserRoleKindFunction = ComputeRightDalService.GetFunctions(null, businessResult, false).GetFunction("139");

                // A missing function is treated the same as one whose right type is None: both
                // turn on the exclusion of external-user roles.
                if (externalUserRoleKindFunction == null || externalUserRoleKindFunction.RightType == Acl.RightType.None)
                {
                    userRoleChecking = true;
                }
            }

            using (var scope = TransactionScopeHelper.GetNewTransactionScope(TransactionScopeOption.RequiresNew))
            {
                var connect = new Connect();

                try
                {
                    connect.Open();
                    // Name and Comment fall back through ISNULL to the resource strings built by
                    // SqlQueryService, so a role stored without its own text still gets a display
                    // value, and ORDER BY Name sorts on that fallback too.
                    sqlQuery = @" @SELECT PV.UserRole.Id, 
                                                PV.UserRole.UserRoleKindCode, 
                                                ISNULL(PV.UserRole.Name," + SqlQueryService.GetResourceString("PV.UserRole.NameResourceId") + ") as Name,   \r\n                                                ISNULL(PV.UserRole.Comment," + SqlQueryService.GetResourceString("PV.UserRole.CommentResourceId") + @") as Comment, 
                                                PV.UserRole.IsSystem 
                                        @FROM PV.UserRole
                                        @WHERE PV.UserRole.DomainId = @DomainId ";

                    // The kind filter is only appended for full loads of a restricted role list;
                    // attribute-name-only loads and loadAllDomainRoles keep every kind.
                    if (roleFilter.FilterInfoLevels != FilterInfoLevels.AttributeNameOnly && !loadAllDomainRoles)
                    {
                        if (userRoleChecking)
                        {
                            sqlQuery += " AND PV.UserRole.UserRoleKindCode <> @ExternalUserRoleKindCode ";
                        }
                    }

                    // Appended last so it follows any optional AND clause added above.
                    sqlQuery += " ORDER BY Name;";

                    try
                    {
                        using (sqlCmd = connect.CreateSqlCommand(sqlQuery))
                        {
                            sqlCmd.Parameters.Clear();
                            sqlCmd.Parameters.Add(SqlQueryService.CreateDomainIdParameter());

                            if (userRoleChecking)
                            {
                                sqlCmd.Parameters.Add(SqlQueryService.CreateStringParameter("@ExternalUserRoleKindCode", EnumHelper.GetDataValue(UserRoleKinds.ExternalUser), false));
                            }

                            // Hands the command to SqlQueryService with the table and key column
                            // before it runs; the query text must already be complete at this
                            // point.
                            SqlQueryService.CompleteQuery(sqlCmd, "PV.UserRole", "Id");

                            using (sqlDataReader = sqlCmd.ExecuteReader())
                            {
                                roles = new RoleCollection();

                                // Builds one Role per row; a query with no rows still yields an
                                // empty collection rather than null.
                                while (sqlDataReader.Read())
                                {
                                    role = new Role();
                                    // The Id is read through the sync helper for every row,
                                    // including those later filled only partly.
                                    role.Id = SyncSqlQueryService.GetEntityId<Guid>(sqlDataReader, "Id");

                                    // For a sync delete only the Id is needed, so kind, name,
                                    // system flag and comment are left at their defaults.
                                    if (syncAction != SyncAction.SyncDelete)
                                    {
                                        role.UserRoleKindCode = EnumHelperPV.EnumValueOf<UserRoleKinds>(SqlQueryService.GetStringFromDataReader(sqlDataReader, "UserRoleKindCode"));
                                        role.Name = SqlQueryService.GetStringFromDataReader(sqlDataReader, "Name");
                                        role.IsSystem = SqlQueryService.GetSmallIntFromDataReader(sqlDataReader, "IsSystem");
                                        role.Comment = SqlQueryService.GetStringFromDataReader(sqlDataReader, "Comment");
                                    }

                                    roles.Add(role);
                                }
                            }

                            // Third users are read only after the reader is disposed, because each
                            // LoadThirdUsers call issues a new command on the same connect.
                            if (roleFilter.FilterInfoLevels != FilterInfoLevels.AttributeNameOnly && roles.Count > 0)
                            {
                                foreach (var roleIt in roles)
                                {
                                    // One query per role with a single-id list, so each role's
                                    // ThirdUsers holds only its own links; a failing call leaves
                                    // null on that role.
                                    roleIt.ThirdUsers = LoadThirdUsers(new List<Guid> { roleIt.Id }, connect, businessResult);
                                }
                            }
                        }
                    }
                    catch (SqlException se)
                    {
                        // The SqlException is turned into violations on businessResult and the
                        // method yields null; the scope is left without Complete.
                        new SqlDataExceptionHandlerRole().Analyze(se, businessResult);
                        return null;
                    }
                }
                finally
                {
                    if (connect != null)
                    {
                        connect.Dispose();
                    }
                }


                // The scope is completed only when neither the query nor the third-user loading
                // recorded a violation.
                if (!businessResult.HasViolations())
                {
                    scope.Complete();
                }
            }

            // Null only if the catch returned early; otherwise a collection, possibly empty.
            return roles;
        }

        /// <summary>
        /// Returns the third persons linked to any of the given roles, each with its login copied
        /// from the user directory when it has a UserId. Uses the given connect when one is passed,
        /// else opens and disposes its own. Returns null on a SqlException or a directory
        /// violation, and an empty collection when no non-empty id remains.
        /// </summary>
        public static ThirdUserCollection LoadThirdUsers(List<Guid> roleIds, Connect connect, BusinessResult businessResult)
        {
            ParameterHelper.CheckNullParameter(roleIds, "roleIds");
            // Empty ids are removed from the caller's own list, not from a copy, so the caller
            // sees the trimmed list afterwards. Example: [A, empty, B] becomes [A, B] and the
            // query runs for both.
            roleIds.RemoveAll(roleId => roleId.IsNullOrEmpty());

            var thirdUsers = (ThirdUserCollection)null;
            var user = (User)null;
            var thirdUser = (ThirdUser)null;
            var sqlQuery = "";
            var sqlCmd = (SqlCommand)null;
            var sqlDataReader = (SqlDataReader)null;
            var newConnect = false;

            // With no ids left, no scope or connection is opened and an empty collection is
            // returned.
            if (roleIds.Count > 0)
            {
                if (businessResult == null)
                {
                    businessResult = new BusinessResult();
                }

                BusinessResult businessResultUserDir;

                // The read runs in its own RequiresNew scope; the scope is never completed here,
                // which leaves nothing uncommitted because the block only reads.
                using (var scope = TransactionScopeHelper.GetNewTransactionScope(TransactionScopeOption.RequiresNew))
                {
                    // newConnect records ownership: only a connection opened here is disposed
                    // here, and a caller's connect stays open for its further commands.
                    if (connect == null)
                    {
                        connect = new Connect();
                        connect.Open();
                        newConnect = true;
                    }

                    // Both the link table and the third are matched on DomainId, and the role ids
                    // arrive as a table-valued parameter, so any number of roles is served by one
                    // query. A third linked to two of the roles appears once per link.
                    sqlQuery = @"SELECT PV.Third.UserId as UserId,
                                                   PV.Third.FirstName as FirstName, 
                                                   PV.Third.Name as LastName, 
                                                   PV.Third.Id as ThirdId 
                                              FROM PV.Third
                                                   INNER JOIN PV.UserRole_Third  ON PV.UserRole_Third.ThirdId = PV.Third.Id AND PV.UserRole_Third.DomainId = PV.Third.DomainId
                                              WHERE PV.UserRole_Third.UserRoleId IN (SELECT Id FROM @UserRoleIds)
                                                   AND PV.Third.DomainId = @DomainId ;";

                    try
                    {
                        using (sqlCmd = connect.CreateSqlCommand(sqlQuery))
                        {
                            sqlCmd.Parameters.Clear();
                            // The list becomes the table parameter read by SELECT Id FROM
                            // @UserRoleIds.
                            sqlCmd.Parameters.Add(SqlQueryService.CreateGuidTableParameter("@UserRoleIds", roleIds));
                            sqlCmd.Parameters.Add(SqlQueryService.CreateDomainIdParameter());

                            using (sqlDataReader = sqlCmd.ExecuteReader())
                            {
                                thirdUsers = new ThirdUserCollection();

                                while (sqlDataReader.Read())
                                {
                                    thirdUser = new ThirdUser();
                                    thirdUser.ThirdId = SqlQueryService.GetGuidFromDataReader(sqlDataReader, "ThirdId");
                                    thirdUser.FirstName = SqlQueryService.GetStringFromDataReader(sqlDataReader, "FirstName");
                                    thirdUser.LastName = SqlQueryService.GetStringFromDataReader(sqlDataReader, "LastName");
                                    thirdUser.UserId = SqlQueryService.GetNullableGuidFromDataReader(sqlDataReader, "UserId");
                                    thirdUsers.Add(thirdUser);
                                }
                            }
                        }
                    }
                    catch (SqlException se)
                    {
                        new SqlDataExceptionHandlerRole().Analyze(se, businessResult);
                        return null;
                    }

                    if (newConnect)
                    {
                        connect.Dispose();
                    }
                }

                // Directory lookups run after the transaction scope is disposed and only for
                // thirds with a UserId; the others keep a null Login.
                foreach (var thirdUserIt in thirdUsers.Where(third => third.UserId.HasValue))
                {
                    // Each lookup reports into businessResultUserDir, which is merged at once so
                    // its violations become visible on businessResult.
                    user = UserDirectoryManager.DirectoryService.GetUser(thirdUserIt.UserId.Value, out businessResultUserDir);
                    businessResult.Merge(businessResultUserDir);

                    // Stops at the first violation, whether it came from this lookup or was
                    // already on businessResult, and then returns null instead of a partly filled
                    // collection.
                    if (businessResult.HasViolations())
                    {
                        return null;
                    }

                    // Only the login is copied; the directory user object is not kept on the
                    // ThirdUser.
                    thirdUserIt.Login = user.Login;
                }
            }
            else
            {
                // Empty input yields an empty collection, so callers can iterate the result
                // without a null check in this case.
                thirdUsers = new ThirdUserCollection();
            }

            return thirdUsers;
        }

        /// <summary>
        /// Marks as root, in the user directory, every user linked to one of the given roles whose
        /// AdminInstance right is set to anything other than Undefined. Users who are already root
        /// are left untouched, and no user is ever demoted here. businessResult must not be null,
        /// because violations are merged into it and decide the early returns.
        /// </summary>
        public static void CreateDomainAdminUsersForRoles(List<Guid> roleIds, Connect connect, BusinessResult businessResult)
        {
            ParameterHelper.CheckNullParameter(roleIds, "roleIds");
            ParameterHelper.CheckNullParameter(businessResult, "businessResult");
            // Unlike LoadThirdUsers, the empty ids are dropped into a new list, so the caller's
            // list is left as it was.
            roleIds = roleIds.Where(roleId => !roleId.IsNullOrEmpty()).ToList();

            var thirdUsers = (ThirdUserCollection)null;
            var user = (User)null;
            var businessResultUserDir = (BusinessResult)null;
            var roleRights = new List<RoleRight>();
            // The AdminInstance concept's string value, converted to the integer function code
            // that LoadRoleRights expects.
            var function = Convert.ToInt32(EnumHelperPV.StringValueOf(ConceptRight.AdminInstance));

            // An empty id list ends the method before any rights query is made.
            if (roleIds.Count > 0)
            {
                // Loads the AdminInstance rights of the listed roles on the shared connect; the
                // rights service reports through its own result, merged next.
                roleRights = new InputRightService().LoadRoleRights(function, new RightFilter() { RoleIds = roleIds }, connect, out businessResultUserDir);
                businessResult.Merge(businessResultUserDir);
            }
            else
            {
                return;
            }

            // Stops when loading rights, or anything earlier, left a violation.
            if (businessResult.HasViolations())
            {
                return;
            }

            // Keeps only rows that are for the AdminInstance right and hold a defined value.
            // Example: roles A and B with AdminInstance values Undefined and a set value keep only
            // B's row, so only B's users become root.
            roleRights = roleRights.Where(roleRight => roleRight.RightValue != RightKind.Undefined && roleRight.RightId == Convert.ToInt32(EnumHelperPV.StringValueOf(ConceptRight.AdminInstance), CultureInfo.CurrentCulture)).ToList();

            if (roleRights.Count > 0)
            {
                // Role ids are rebuilt from the kept rights, narrowing the list to the roles that
                // actually grant AdminInstance.
                roleIds = roleRights.Where(roleRight => !roleRight.RoleId.IsNullOrEmpty()).Select(roleRight => roleRight.RoleId).ToList();
                // The shared connect and businessResult are passed on, so LoadThirdUsers reuses
                // the open connection and its violations are seen by the check below.
                thirdUsers = LoadThirdUsers(roleIds, connect, businessResult);

                if (businessResult.HasViolations())
                {
                    return;
                }

                // Thirds without a UserId have no directory account and are skipped.
                foreach (var thirdUserIt in thirdUsers.Where(third => third.UserId.HasValue))
                {
                    user = UserDirectoryManager.DirectoryService.GetUser(thirdUserIt.UserId.Value, out businessResultUserDir);

                    // A failing lookup is merged and ends the method, so users later in the list
                    // are not promoted.
                    if (businessResultUserDir.HasViolations())
                    {
                        businessResult.Merge(businessResultUserDir);
                        return;
                    }
                    else if (!user.IsRoot)
                    {
                        // The directory is only written when the flag actually changes, which
                        // keeps repeated calls for the same roles from issuing updates.
                        user.IsRoot = true;
                        UserDirectoryManager.DirectoryService.UpdateUser(user, out businessResultUserDir);

                        if (businessResultUserDir.HasViolations())
                        {
                            businessResult.Merge(businessResultUserDir);
                            return;
                        }
                    }
                }
            }
        }

        #endregion

        #region Add

        /// <summary>
        /// Inserts each non-null role, with its third-user links and technical rights unless only
        /// attribute names are requested. It then makes the users of the added roles root when
        /// those roles hold AdminInstance. The first SqlException stops the batch; because any
        /// violation blocks scope.Complete, nothing of the batch is then kept.
        /// </summary>
        public static void AddRoles(RoleCollection roles, RoleFilter roleFilter, BusinessResult businessResult)
        {
            ParameterHelper.CheckNullParameter(roles, "roles");
            ParameterHelper.CheckNullParameter(roleFilter, "roleFilter");
            SyncSqlQueryService.CheckSyncNullParameter(roleFilter.FilterInfoLevels == FilterInfoLevels.AttributeNameOnly);

            var businessResultSync = (BusinessResult)null;
            var customerKind = CustomerKind.Client;
            var sqlQuery = "";
            var sqlQueryThirdUser = "";
            var sqlCmd = (SqlCommand)null;
            // Collects only roles whose statements all ran without a SqlException; this list
            // drives the admin-user step afterwards.
            var addedRoleIds = new List<Guid>();

            if (businessResult == null)
            {
                businessResult = new BusinessResult();
            }

            using (var scope = TransactionScopeHelper.GetNewTransactionScope(TransactionScopeOption.RequiresNew))
            {
                var connect = new Connect();

                try
                {
                    connect.Open();
                    sqlQuery = @"INSERT INTO PV.UserRole (Id, DomainId, UserRoleKindCode,Name,Comment,IsSystem, NameResourceId, CommentResourceId) 
                                        VALUES (@UserRoleId,@DomainId,@UserRoleKindCode,@Name,@Comment,@IsSystem,@NameResourceId,@CommentResourceId);";
                    sqlQueryThirdUser = "INSERT INTO PV.UserRole_Third (UserRoleId,ThirdId,DomainId)\r\n                                                VALUES (@UserRoleId,@ThirdId, @DomainId);";
                    // Read once per batch; together with each role's kind it picks the labor table
                    // to lock for every link.
                    customerKind = FunctionManagerServerHelper.GetSolutionCustomerKind();

                    // Each role reuses the open connect and the prepared query texts; null entries
                    // are skipped without a violation.
                    foreach (var role in roles)
                    {
                        // A null role is not inserted and not added to addedRoleIds.
                        if (role != null)
                        {
                            try
                            {
                                using (sqlCmd = connect.CreateSqlCommand(sqlQuery))
                                {
                                    sqlCmd.Parameters.Clear();
                                    sqlCmd.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
                                    sqlCmd.Parameters.Add(SqlQueryService.CreateGuidParameter("@UserRoleId", role.Id));
                                    sqlCmd.Parameters.Add(SqlQueryService.CreateStringParameter("@UserRoleKindCode", EnumHelperPV.StringValueOf(role.UserRoleKindCode), false));
                                    sqlCmd.Parameters.Add(SqlQueryService.CreateStringParameter("@Name", role.Name, false));
                                    sqlCmd.Parameters.Add(SqlQueryService.CreateStringParameter("@NameResourceId", role.NameResourceId, false));
                                    sqlCmd.Parameters.Add(SqlQueryService.CreateStringParameter("@Comment", role.Comment, false));
                                    sqlCmd.Parameters.Add(SqlQueryService.CreateStringParameter("@CommentResourceId", role.CommentResourceId, false));
                                    sqlCmd.Parameters.Add(SqlQueryService.CreateIntParameter("@IsSystem", role.IsSystem));
                                    SyncSqlQueryService.UseContextInQuery(SyncConcept, sqlCmd);
                                    sqlCmd.ExecuteNonQuery();
                                }

                                // Links and technical rights are only written in full mode; an
                                // attribute-name-only add stores just the role row.
                                if (roleFilter.FilterInfoLevels != FilterInfoLevels.AttributeNameOnly)
                                {
                                    foreach (var thirdUserIt in role.ThirdUsers)
                                    {
                                        using (sqlCmd = connect.CreateSqlCommand(sqlQueryThirdUser))
                                        {
                                            businessResultSync = new BusinessResult();

                                            // Internal-user roles on a supplier solution lock the
                                            // third's PV.CompanyLabor record; every other
                                            // combination locks PV.FarmLabor, each keyed by the
                                            // third's id.
                                            if (role.UserRoleKindCode == UserRoleKinds.InternalUser && customerKind == CustomerKind.Supplier)
                                            {
                                                SyncSqlQueryService.LockRecordWithSyncContext(SyncConcept, "PV.CompanyLabor", new List<TableKeyColumn> { new TableKeyColumn() { Name = "CompanyLaborId", Value = thirdUserIt.ThirdId.ToString() } }, connect, businessResultSync);
                                            }
                                            else
                                            {
                                                SyncSqlQueryService.LockRecordWithSyncContext(SyncConcept, "PV.FarmLabor", new List<TableKeyColumn> { new TableKeyColumn() { Name = "FarmLaborId", Value = thirdUserIt.ThirdId.ToString() } }, connect, businessResultSync);
                                            }

                                            // Lock violations are merged but do not stop the
                                            // insert; they only prevent the final commit.
                                            businessResult.Merge(businessResultSync);
                                            sqlCmd.Parameters.Clear();
                                            sqlCmd.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
                                            sqlCmd.Parameters.Add(SqlQueryService.CreateGuidParameter("@UserRoleId", role.Id));
                                            sqlCmd.Parameters.Add(SqlQueryService.CreateGuidParameter("@ThirdId", thirdUserIt.ThirdId));
                                            sqlCmd.ExecuteNonQuery();
                                        }
                                    }

                                    // Creates the role's technical rights on the same connect,
                                    // passing a null list and whether IsSystem equals 1, and
                                    // merges the returned result.
                                    businessResult.Merge(TechnicalRightDalService.CreateTechnicalRoleRightsForRole(role.Id, (List<int>)null, role.IsSystem == 1, connect));
                                }
                            }
                            catch (SqlException se)
                            {
                                // The role is handed to the analyser with the error; break leaves
                                // the loop, so later roles are not attempted and this role is not
                                // recorded as added.
                                new SqlDataExceptionHandlerRole().Analyze(se, role, businessResult);
                                break;
                            }

                            // Reached only when every statement for this role succeeded.
                            addedRoleIds.Add(role.Id);
                        }
                    }

                    // The admin step needs the links written above, so it is skipped for
                    // attribute-name-only adds and when no role was added.
                    if (roleFilter.FilterInfoLevels != FilterInfoLevels.AttributeNameOnly && addedRoleIds.Count > 0)
                    {
                        CreateDomainAdminUsersForRoles(addedRoleIds, connect, businessResult);
                    }

                    // Any violation from inserts, locks, technical rights or directory updates
                    // leaves the whole scope uncommitted.
                    if (!businessResult.HasViolations())
                    {
                        scope.Complete();
                    }
                }
                finally
                {
                    if (connect != null)
                    {
                        connect.Dispose();
                    }
                }
            }
        }

        #endregion

        #region Delete

        /// <summary>
        /// Deletes the given roles with their technical rights and third links in one transaction
        /// and, unless only attribute names are requested, removes users left without any role. An
        /// empty list does nothing, not even opening a connection.
        /// </summary>
        public static void DeleteRoles(List<Guid> roleIds, RoleFilter roleFilter, BusinessResult businessResult)
        {
            ParameterHelper.CheckNullParameter(roleIds, "roleIds");
            ParameterHelper.CheckNullParameter(roleFilter, "roleFilter");
            SyncSqlQueryService.CheckSyncNullParameter(roleFilter.FilterInfoLevels == FilterInfoLevels.AttributeNameOnly);

            if (businessResult == null)
            {
                businessResult = new BusinessResult();
            }

            if (roleIds.Count > 0)
            {
                var sqlQuery = "";
                var sqlCmd = (SqlCommand)null;

                using (var scope = TransactionScopeHelper.GetNewTransactionScope(TransactionScopeOption.RequiresNew))
                {
                    var connect = new Connect();

                    try
                    {
                        connect.Open();
                        // Technical rights go first, and their violations are collected into
                        // businessResult, where they later block the commit.
                        TechnicalRightDalService.DeleteTechnicalRoleRightsForRoles(roleIds, connect, businessResult);

                        //DELETE REL
                        sqlQuery = @" DELETE PV.UserRole_Third 
                                    FROM PV.UserRole_Third 
                                        WHERE PV.UserRole_Third.UserRoleId IN (SELECT Id FROM @roleIds) 
																						AND DomainId = @DomainId;";

                        // Links are deleted before the roles they point to, so no UserRole_Third
                        // row is left referring to a removed role.
                        using (sqlCmd = connect.CreateSqlCommand(sqlQuery))
                        {
                            sqlCmd.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
                            sqlCmd.Parameters.Add(SqlQueryService.CreateGuidTableParameter("@roleIds", roleIds));
                            sqlCmd.ExecuteNonQuery();
                        }

                        //DELETE ROLES
                        sqlQuery = @"DELETE PV.UserRole 
																								FROM PV.UserRole 
																								WHERE PV.UserRole.Id IN (SELECT Id FROM @roleIds) 
																								AND DomainId = @DomainId;";

                        // Only this statement carries the sync context; the link delete above does
                        // not.
                        using (sqlCmd = connect.CreateSqlCommand(sqlQuery))
                        {
                            sqlCmd.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
                            sqlCmd.Parameters.Add(SqlQueryService.CreateGuidTableParameter("@roleIds", roleIds));
                            SyncSqlQueryService.UseContextInQuery(SyncConcept, sqlCmd);
                            sqlCmd.ExecuteNonQuery();
                        }

                        // Orphan cleanup runs after both deletes so that thirds whose only role
                        // was just removed are found by its query.
                        if (roleFilter.FilterInfoLevels != FilterInfoLevels.AttributeNameOnly)
                        {
                            DeleteUsersWithoutRole(connect, businessResult);
                        }

                        // Any violation from the rights removal or the cleanup keeps all deletions
                        // from being committed.
                        if (!businessResult.HasViolations())
                        {
                            scope.Complete();
                        }
                    }
                    catch (SqlException se)
                    {
                        new SqlDataExceptionHandlerRole().Analyze(se, businessResult);
                    }
                    finally
                    {
                        if (connect != null)
                        {
                            connect.Dispose();
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Finds every third in the domain that has a UserId but no row in PV.UserRole_Third and
        /// passes their ids to ThirdDalService.DeleteUsers, merging its result into businessResult.
        /// A SqlException is analysed into businessResult instead of escaping.
        /// </summary>
        public static void DeleteUsersWithoutRole(Connect connect, BusinessResult businessResult)
        {
            if (businessResult == null)
            {
                businessResult = new BusinessResult();
            }

            var thirdIds = (List<Guid>)null;
            var sqlQuery = "";
            var sqlCmd = (SqlCommand)null;
            var sqlDataReader = (SqlDataReader)null;
            var businessResultThird = (BusinessResult)null;
            var connectLocal = (Connect)null;

            using (var scope = TransactionScopeHelper.GetNewTransactionScope(TransactionScopeOption.RequiresNew))
            {
                // Uses the caller's connect when one is given, or a local one otherwise; the
                // finally block hands both to DisposeConnectLocal, which decides what to close.
                connectLocal = DalHelper.GetConnectLocal(connect);

                try
                {
                    // The select is limited to the current domain through the DomainId parameter
                    // added below.
                    sqlQuery = @"SELECT PV.Third.Id as ThirdId
                                                            FROM PV.Third
                                                            LEFT OUTER JOIN PV.UserRole_Third ON PV.UserRole_Third.ThirdId = PV.Third.Id 
                                                            WHERE PV.UserRole_Third.UserRoleId IS NULL AND PV.Third.UserId IS NOT NULL AND PV.Third.DomainId = @DomainId; ";

                    using (sqlCmd = connectLocal.CreateSqlCommand(sqlQuery))
                    {
                        sqlCmd.Parameters.Clear();
                        sqlCmd.Parameters.Add(SqlQueryService.CreateDomainIdParameter());

                        using (sqlDataReader = sqlCmd.ExecuteReader())
                        {
                            // An empty list is still passed to DeleteUsers when no orphan is
                            // found.
                            thirdIds = new List<Guid>();

                            while (sqlDataReader.Read())
                            {
                                thirdIds.Add(SqlQueryService.GetGuidFromDataReader(sqlDataReader, "ThirdId"));
                            }
                        }
                    }

                    // The scope is completed after the read, before the users are deleted.
                    if (!businessResult.HasViolations())
                    {
                        scope.Complete();
                    }

                    businessResultThird = new BusinessResult();
                    // The delete reports into its own result, which is merged afterwards so its
                    // violations reach the caller's businessResult.
                    ThirdDalService.DeleteUsers(thirdIds, connect, businessResultThird);
                    businessResult.Merge(businessResultThird);
                }
                catch (SqlException se)
                {
                    new SqlDataExceptionHandlerRole().Analyze(se, businessResult);
                }
                finally
                {
                    DalHelper.DisposeConnectLocal(connectLocal, connect);
                }
            }
        }

        #endregion

        #region Update

        /// <summary>
        /// Updates the kind, name and comment of each non-null role and, unless only attribute
        /// names are requested, replaces its third links with role.ThirdUsers. Orphaned users are
        /// then removed and admin users refreshed. IsSystem and the resource ids are not changed by
        /// this method. The first SqlException stops the batch and any violation blocks the commit.
        /// </summary>
        public static void UpdateRoles(RoleCollection roles, RoleFilter roleFilter, BusinessResult businessResult)
        {
            ParameterHelper.CheckNullParameter(roles, "roles");
            ParameterHelper.CheckNullParameter(roleFilter, "roleFilter");
            SyncSqlQueryService.CheckSyncNullParameter(roleFilter.FilterInfoLevels == FilterInfoLevels.AttributeNameOnly);

            var businessResultSync = (BusinessResult)null;
            var customerKind = CustomerKind.Client;
            var sqlQueryClass = "";
            var sqlQueryThirdUserDelete = "";
            var sqlQueryThirdUserAdd = "";
            var sqlCmd = (SqlCommand)null;
            var updatedRoleIds = new List<Guid>();

            if (businessResult == null)
            {
                businessResult = new BusinessResult();
            }

            using (var scope = TransactionScopeHelper.GetNewTransactionScope(TransactionScopeOption.RequiresNew))
            {
                var connect = new Connect();

                try
                {
                    connect.Open();
                    // Read once for the batch and used with each role's new kind to choose the
                    // labor table to lock.
                    customerKind = FunctionManagerServerHelper.GetSolutionCustomerKind();
                    sqlQueryClass = @"UPDATE PV.UserRole 
                                SET UserRoleKindCode = @RoleKindCode, Name = @Name, Comment = @Comment 
                                WHERE Id = @UserRoleId AND PV.UserRole.DomainId = @DomainId; ";
                    sqlQueryThirdUserDelete = @"DELETE PV.UserRole_Third
                                     FROM PV.UserRole_Third 
                                     WHERE UserRoleId = @UserRoleId AND DomainId = @DomainId; ";
                    sqlQueryThirdUserAdd = @"INSERT INTO PV.UserRole_Third (UserRoleId,ThirdId,DomainId) 
                                     VALUES (@UserRoleId,@ThirdId,@DomainId); ";

                    // Roles are processed in collection order on the shared connect; a null entry
                    // is skipped.
                    foreach (var role in roles)
                    {
                        if (role != null)
                        {
                            try
                            {
                                // In full mode the role's links are rewritten before its row is
                                // updated.
                                if (roleFilter.FilterInfoLevels != FilterInfoLevels.AttributeNameOnly)
                                {
                                    // Removes all current links of the role, so the insert loop
                                    // below leaves exactly role.ThirdUsers; an empty ThirdUsers
                                    // leaves the role with no links.
                                    using (sqlCmd = connect.CreateSqlCommand(sqlQueryThirdUserDelete))
                                    {
                                        sqlCmd.Parameters.Clear();
                                        sqlCmd.Parameters.Add(SqlQueryService.CreateGuidParameter("@UserRoleId", role.Id));
                                        sqlCmd.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
                                        sqlCmd.ExecuteNonQuery();
                                    }

                                    // The lock table follows the role's new kind, as in AddRoles:
                                    // CompanyLabor for an internal-user role on a supplier
                                    // solution, FarmLabor otherwise.
                                    foreach (var thirdUserIt in role.ThirdUsers)
                                    {
                                        using (sqlCmd = connect.CreateSqlCommand(sqlQueryThirdUserAdd))
                                        {
                                            businessResultSync = new BusinessResult();

                                            if (role.UserRoleKindCode == UserRoleKinds.InternalUser && customerKind == CustomerKind.Supplier)
                                            {
                                                SyncSqlQueryService.LockRecordWithSyncContext(SyncConcept, "PV.CompanyLabor", new List<TableKeyColumn> { new TableKeyColumn() { Name = "CompanyLaborId", Value = thirdUserIt.ThirdId.ToString() } }, connect, businessResultSync);
                                            }
                                            else
                                            {
                                                SyncSqlQueryService.LockRecordWithSyncContext(SyncConcept, "PV.FarmLabor", new List<TableKeyColumn> { new TableKeyColumn() { Name = "FarmLaborId", Value = thirdUserIt.ThirdId.ToString() } }, connect, businessResultSync);
                                            }

                                            businessResult.Merge(businessResultSync);
                                            sqlCmd.Parameters.Clear();
                                            sqlCmd.Parameters.Add(SqlQueryService.CreateGuidParameter("@UserRoleId", role.Id));
                                            sqlCmd.Parameters.Add(SqlQueryService.CreateGuidParameter("@ThirdId", thirdUserIt.ThirdId));
                                            sqlCmd.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
                                            sqlCmd.ExecuteNonQuery();
                                        }
                                    }
                                }

                                // The role row is updated with the sync context after its links,
                                // and also in attribute-name-only mode.
                                using (sqlCmd = connect.CreateSqlCommand(sqlQueryClass))
                                {
                                    sqlCmd.Parameters.Clear();
                                    sqlCmd.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
                                    sqlCmd.Parameters.Add(SqlQueryService.CreateGuidParameter("@UserRoleId", role.Id));
                                    sqlCmd.Parameters.Add(SqlQueryService.CreateStringParameter("@RoleKindCode", EnumHelperPV.StringValueOf(role.UserRoleKindCode), false));
                                    sqlCmd.Parameters.Add(SqlQueryService.CreateStringParameter("@Name", role.Name, false));
                                    sqlCmd.Parameters.Add(SqlQueryService.CreateStringParameter("@Comment", role.Comment, false));
                                    SyncSqlQueryService.UseContextInQuery(SyncConcept, sqlCmd);
                                    sqlCmd.ExecuteNonQuery();
                                }
                            }
                            catch (SqlException se)
                            {
                                // The failing role goes to the analyser; break skips the remaining
                                // roles and leaves this one out of updatedRoleIds.
                                new SqlDataExceptionHandlerRole().Analyze(se, role, businessResult);
                                break;
                            }

                            // Only roles whose statements all succeeded are passed on to the
                            // cleanup and admin steps.
                            updatedRoleIds.Add(role.Id);
                        }
                    }

                    // Runs once after every role's links are replaced, so people moved between
                    // roles in the batch are not seen as orphaned.
                    if (roleFilter.FilterInfoLevels != FilterInfoLevels.AttributeNameOnly && updatedRoleIds.Count > 0)
                    {
                        DeleteUsersWithoutRole(connect, businessResult);
                    }

                    // Unlike AddRoles, the admin step also runs in attribute-name-only mode, using
                    // whatever links the updated roles already have.
                    if (updatedRoleIds.Count > 0)
                    {
                        CreateDomainAdminUsersForRoles(updatedRoleIds, connect, businessResult);
                    }

                    // Commits the link changes, role updates, user deletions and directory
                    // promotions together only if no step recorded a violation.
                    if (!businessResult.HasViolations())
                    {
                        scope.Complete();
                    }
                }
                finally
                {
                    if (connect != null)
                    {
                        connect.Dispose();
                    }
                }
            }
        }

        #endregion

        #endregion
    }
}
