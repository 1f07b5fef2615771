/*
 * Builds the role and right structures used to display and edit permissions in the current domain,
 * starting from rows of technical role rights. LoadRoles reads roles in its own data access
 * session and resolves roles that have no name through resource strings.
 * ConvertTechnicalRoleRightsToFlatRights and ConvertTechnicalRoleRightsToHierarchicalRights first
 * load roles, then pass each row to AddRight, which fills a dictionary of Right objects keyed by
 * right id. Inside AddRight, GetRoleRightValue folds the successive rows for one role into a
 * single RightKind and caps it at a licence-derived maximum. Child lists are attached afterwards,
 * and the hierarchical path also prunes headings left without content. The remaining methods
 * convert between role rights, role instance rights, FunctionPV objects and technical rows, and
 * ConvertRoleRightsToTechnicalRoleRights splits each role right back into three technical rows.
 */
namespace Lanlavik.PV.Common.Right
{
    using System;
    using System.Collections.Generic;
    using System.Globalization;
    using System.Linq;
    using Lanlavik.Data;
    using Lanlavik.Data.SqlClient;
    using Lanlavik.PV.Common.DalTools;
    using Lanlavik.PV.Common.Right;
    using Lanlavik.PV.Common.Right.InstanceRight;
    using Lanlavik.Rights;
    using Lanlavik.ServiceModel;
    using Lanlavik.Progiciel.ServiceModel;
    using Lanlavik.Progiciel.Data;

    /// <summary>
    /// PV Common - RightRuleCommon
    /// </summary>
    public class RightRuleCommonService : ServiceBase
    {
        /// <summary>
        /// Loads the roles.
        /// </summary>
        /// <param name="userRole">if set to <c>true</c> [user role].</param>
        /// <param name="roleIds">The role ids.</param>
        /// <param name="userRoleKind">Kind of the user role.</param>
        /// <param name="connect">The connect.</param>
        /// <returns>Roles collection</returns>
        /// <contract>
        ///     <param name="roleIds" locked="false" />
        /// </contract>
        public static RoleCollection LoadRoles(bool userRole, List<Guid> roleIds, UserRoleKinds userRoleKind, ConnectBase connect, BusinessResult businessResult)
        {
            // The script is a fixed SELECT to which exactly one FROM/WHERE tail, chosen by the
            // branches below, is appended.
            string loadRolesScript;
            RoleCollection roleCollection = new RoleCollection();

            // Collects roles whose Name column is null. Until translation, their NameResourceId is
            // held in Name, and it is replaced once the reader is closed.
            List<Role> rolesToTranslate = new List<Role>();

            loadRolesScript = @"
SELECT 
    UR.Id as UserRoleId,
	UR.Name,
    UR.NameResourceId";

            // The branches are tried in order: userRole first, then a non-empty roleIds, then a
            // kind other than None, and finally all roles of the current domain. A null or empty
            // roleIds therefore falls through to the next branch rather than producing an empty IN
            // list.
            if (userRole)
            {
                // Returns the roles linked, through the third, to the current user id within the
                // current domain.
                loadRolesScript +=
        @"
FROM PV.Third
    INNER JOIN PV.UserRole_Third ON PV.Third.Id = PV.UserRole_Third.ThirdId                                   
    INNER JOIN PV.UserRole UR ON PV.UserRole_Third.UserRoleId = UR.Id  
WHERE PV.Third.UserId = @UserId 
    AND PV.Third.DomainId = @DomainId; ";
            }
            else if (roleIds != null && roleIds.Count > 0)
            {
                // @UserRoleIds is a table-valued parameter filled from roleIds, so the id list is
                // never concatenated into the SQL text.
                loadRolesScript +=
        @"
FROM PV.UserRole UR
WHERE UR.Id IN (SELECT Id FROM @UserRoleIds)
    AND UR.DomainId = @DomainId; ";
            }
            else if (userRoleKind != UserRoleKinds.None)
            {
                // Filters on the string code returned by EnumHelperPV.StringValueOf for the
                // requested kind.
                loadRolesScript +=
        @"
FROM PV.UserRole UR
WHERE UR.UserRoleKindCode = @UserRoleKindCode AND UR.DomainId = @DomainId ; ";
            }
            else
            {
                loadRolesScript +=
        @"
FROM PV.UserRole UR
WHERE UR.DomainId = @DomainId; ";
            }

            // Errors raised inside the session go into this separate result, which is merged into
            // the caller's businessResult before deciding whether to complete the session.
            BusinessResult loadRolesResult = new BusinessResult();
            // RequiresNew gives the read its own transaction scope, separate from any ambient
            // transaction of the caller. SqlDataExceptionHandlerRole is the handler type this
            // session uses for SQL errors.
            using (DataAccessSession<SqlDataExceptionHandlerRole> session = new DataAccessSession<SqlDataExceptionHandlerRole>(connect, System.Transactions.TransactionScopeOption.RequiresNew, loadRolesResult))
            {
                using (DataAccessCommand dac = session.CreateSqlCommand(loadRolesScript))
                {
                    // The domain parameter is added unconditionally because every branch of the
                    // script filters on @DomainId.
                    dac.Parameters.Add(SqlQueryService.CreateDomainIdParameter(false));

                    // Each parameter is added whenever its own condition holds, independently of
                    // the branch chosen for the SQL. A parameter that the selected tail does not
                    // reference is simply not used by it.
                    if (userRole)
                    {
                        // ServiceContext.Current.UserId is a string parsed by the Guid
                        // constructor, which throws FormatException if the string is not a valid
                        // Guid.
                        dac.Parameters.Add(SqlQueryService.CreateGuidParameter("@UserId", new Guid(ServiceContext.Current.UserId)));
                    }

                    if (roleIds != null && roleIds.Count > 0)
                    {
                        dac.Parameters.Add(SqlQueryService.CreateGuidTableParameter("@UserRoleIds", roleIds));
                    }

                    if (userRoleKind != UserRoleKinds.None)
                    {
                        dac.Parameters.Add(SqlQueryService.CreateStringParameter("@UserRoleKindCode", EnumHelperPV.StringValueOf(userRoleKind), false));
                    }

                    using (DataAccessReaderResult resultReader = dac.ExecuteReader())
                    {
                        // Creates one Role per row. The script has no ORDER BY, so the order is
                        // whatever the database returns.
                        while (resultReader.Read())
                        {
                            Role role = new Role();

                            role.Id = SqlQueryService.GetGuidFromDataReader(resultReader, "UserRoleId");
                            role.Name = SqlQueryService.GetStringFromDataReader(resultReader, "Name");
                            // A null Name means the role has no literal name. The resource id is
                            // stored in Name as a lookup key, and the role is queued for
                            // translation.
                            if (role.Name == null)
                            {
                                role.Name = SqlQueryService.GetStringFromDataReader(resultReader, "NameResourceId");
                                rolesToTranslate.Add(role);
                            }

                            roleCollection.Add(role);
                        }
                    }
                }

                // Translation runs only when at least one role lacked a name. It happens after the
                // reader is disposed and reuses session.Connection within the same session.
                if (rolesToTranslate.Count != 0)
                {
                    // LoadResourceString returns a map from resource id to text. Its errors are
                    // written directly into the caller's businessResult, not into loadRolesResult.
                    Dictionary<string, string> resourceStrings = SqlQueryService.LoadResourceString(rolesToTranslate.Select(item => item.Name), session.Connection, businessResult);

                    // The dictionary indexer requires every queued resource id to be present as a
                    // key; a missing id throws KeyNotFoundException.
                    foreach (Role roleToTranslate in rolesToTranslate) { roleToTranslate.Name = resourceStrings[roleToTranslate.Name]; }
                }

                // The merge happens before the success check, so errors from both the session and
                // the resource lookup decide whether Complete is called.
                businessResult.Merge(loadRolesResult);

                if (businessResult.IsSuccess)
                {
                    // Complete is called only when the merged result reports success.
                    session.Complete();
                }
            }

            // The collection is returned even on failure, possibly partly filled, so callers must
            // inspect businessResult.
            return roleCollection;
        }

        /// <summary>
        /// Roles the right.
        /// </summary>
        /// <param name="maxValue">if set to <c>true</c> [max value].</param>
        /// <param name="technicalRoleRight">The right technical.</param>
        /// <param name="oldRightKind">The right value.</param>
        /// <param name="maxAuthorizedRightKind">The right value.</param>
        /// <returns>RightKind value</returns>
        private static RightKind GetRoleRightValue(bool maxValue, TechnicalRoleRight technicalRoleRight, RightKind oldRightKind, RightKind maxAuthorizedRightKind)
        {
            // Folds one technical row into an accumulated RightKind. The same rules are used both
            // for the current value and for the maximum value.
            ParameterHelper.CheckNullParameter(technicalRoleRight, "technicalRoleRight");

            // Starting from oldRightKind lets several rows for the same role and right be applied
            // in turn. Each call may raise the accumulated value, lower it, or leave it unchanged.
            RightKind rightKind = oldRightKind;
            int value = 0;

            // With maxValue true the row's MaxValue column is used, otherwise its Value column.
            // All the rules below are identical for both.
            if (maxValue)
            {
                value = technicalRoleRight.MaxValue;
            }
            else
            {
                value = technicalRoleRight.Value;
            }

            // A grant of 1 is turned into 0 when the row's Kind, cast to int, is below
            // MaxTechnicalRightsKindId. For example, if Kind casts to 2 and
            // MaxTechnicalRightsKindId is 3, the value becomes 0 and the withdrawal rules apply
            // instead.
            if (value == 1 && (int)technicalRoleRight.Kind < technicalRoleRight.MaxTechnicalRightsKindId)
            {
                value = 0;
            }

            // A value of 1 grants access. Values other than 0 and 1 leave rightKind equal to
            // oldRightKind, apart from the cap applied at the end.
            if (value == 1)
            {
                switch (technicalRoleRight.Kind)
                {
                    case TechnicalRightKinds.ManageAccess:
                        rightKind = RightKind.ManageAccess;
                        break;
                    case TechnicalRightKinds.ReadWriteAccess:
                        // Only raises the result: an accumulated value already at or above
                        // ReadWriteAccess in enum order is kept.
                        if ((int)oldRightKind < (int)RightKind.ReadWriteAccess)
                        {
                            // When bit 8 or bit 32 of the row's RightKind is set, this grant
                            // yields ReadAccess instead of ReadWriteAccess.
                            if (((int)technicalRoleRight.RightKind & 8) == 8 || ((int)technicalRoleRight.RightKind & 32) == 32)
                            {
                                rightKind = RightKind.ReadAccess;
                            }
                            else
                            {
                                rightKind = RightKind.ReadWriteAccess;
                            }
                        }

                        break;
                    case TechnicalRightKinds.ReadOnlyAccess:
                        // Likewise only raises the result: an existing value at or above
                        // ReadOnlyAccess is kept.
                        if ((int)oldRightKind < (int)RightKind.ReadOnlyAccess)
                        {
                            rightKind = RightKind.ReadOnlyAccess;
                        }

                        break;
                    // Aggregation and AddFromReferential grants set ManageAccess unconditionally,
                    // just as a ManageAccess grant does.
                    case TechnicalRightKinds.Aggregation:
                        rightKind = RightKind.ManageAccess;
                        break;
                    case TechnicalRightKinds.AddFromReferential:
                        rightKind = RightKind.ManageAccess;
                        break;
                    default:
                        break;
                }
            }
            else if (value == 0)
            {
                // A value of 0 withdraws access, always stepping down from the accumulated value.
                // For example, with oldRightKind ManageAccess and RightKind bit 8 clear, a
                // ManageAccess row with 0 yields ReadWriteAccess.
                switch (technicalRoleRight.Kind)
                {
                    case TechnicalRightKinds.ManageAccess:
                        // Takes effect only when the accumulated value is at least ManageAccess;
                        // it then drops to ReadAccess or ReadWriteAccess according to the same bit
                        // 8 / bit 32 test as the grant rule.
                        if ((int)oldRightKind >= (int)RightKind.ManageAccess)
                        {
                            if (((int)technicalRoleRight.RightKind & 8) == 8 || ((int)technicalRoleRight.RightKind & 32) == 32)
                            {
                                rightKind = RightKind.ReadAccess;
                            }
                            else
                            {
                                rightKind = RightKind.ReadWriteAccess;
                            }
                        }

                        break;
                    case TechnicalRightKinds.ReadWriteAccess:
                        // Any accumulated value at or above ReadAccess, in int order, drops to
                        // ReadOnlyAccess.
                        if ((int)oldRightKind >= (int)RightKind.ReadAccess)
                        {
                            rightKind = RightKind.ReadOnlyAccess;
                        }

                        break;

                    case TechnicalRightKinds.ReadOnlyAccess:
                        // Applies unconditionally, so a denied ReadOnlyAccess row overrides
                        // everything accumulated from earlier rows.
                        rightKind = RightKind.NoAccess;
                        break;
                    default:
                        break;
                }
            }

            // The cap is applied only when RightKind has bit 4, 16, 8 or 32 set; for other right
            // kinds the result can exceed maxAuthorizedRightKind. Example: with a cap of
            // ReadOnlyAccess, a result of ManageAccess and bit 4 set, the method returns
            // ReadOnlyAccess.
            if (((int)technicalRoleRight.RightKind & 4) == 4
                || ((int)technicalRoleRight.RightKind & 16) == 16
                || ((int)technicalRoleRight.RightKind & 8) == 8
                || ((int)technicalRoleRight.RightKind & 32) == 32)
            {
                if (rightKind > maxAuthorizedRightKind)
                {
                    rightKind = maxAuthorizedRightKind;
                }
            }

            return rightKind;
        }

        /// <summary>
        /// Creates the role right.
        /// </summary>
        /// <param name="technicalRoleRight">The technical role right.</param>
        /// <param name="maxAuthorizedRightKind">Maximum kind of the authorized right.</param>
        /// <param name="rightInfoLevels">The right information levels.</param>
        /// <returns>Role right</returns>
        private static RoleRight CreateRoleRight(TechnicalRoleRight technicalRoleRight, RightKind maxAuthorizedRightKind, RightInfoLevels rightInfoLevels)
        {
            // Builds the entry for the first row seen for a given role and right. Later rows for
            // that role are merged by AddRight instead.
            ParameterHelper.CheckNullParameter(technicalRoleRight, "technicalRoleRight");

            // These defaults are what a Minimal request keeps: no computed values, IsReadOnly 0,
            // only ids and IsManageable.
            RightKind rightValue = RightKind.NoAccess;
            RightKind rightMaxValue = RightKind.NoAccess;
            Int16 isReadOnly = 0;

            RoleRight roleRight = null;

            if (((int)rightInfoLevels & (int)RightInfoLevels.Minimal) != (int)RightInfoLevels.Minimal)
            {
                // The current value starts from NoAccess because no earlier row for this role has
                // been folded yet.
                rightValue = GetRoleRightValue(false, technicalRoleRight, RightKind.NoAccess, maxAuthorizedRightKind);
                // With bit 64 of RightKind set, the maximum starts from ReadOnlyAccess, otherwise
                // from ManageAccess, and the row's MaxValue then adjusts it. Example: bit 64
                // clear, MaxValue 0 and Kind ManageAccess give ReadWriteAccess (or ReadAccess when
                // bit 8 or 32 is set), before the cap is applied.
                if (((int)technicalRoleRight.RightKind & 64) == 64)
                {
                    rightMaxValue = GetRoleRightValue(true, technicalRoleRight, RightKind.ReadOnlyAccess, maxAuthorizedRightKind);
                }
                else
                {
                    rightMaxValue = GetRoleRightValue(true, technicalRoleRight, RightKind.ManageAccess, maxAuthorizedRightKind);
                }

                // Both system roles and roles whose computed maximum is NoAccess are marked
                // read-only.
                if (technicalRoleRight.IsSystem == (int?)1)
                {
                    isReadOnly = 1;
                }
                else if (rightMaxValue == RightKind.NoAccess)
                {
                    isReadOnly = 1;    // isReadOnly car accès non présent dans la licence
                }
            }

            roleRight = new RoleRight();
            // RightId.Value throws InvalidOperationException if the row has no right id.
            roleRight.RightId = technicalRoleRight.RightId.Value;
            roleRight.RoleId = technicalRoleRight.RoleId;
            roleRight.IsReadOnly = isReadOnly;
            roleRight.IsManageable = technicalRoleRight.IsManageable;

            // The name and the computed values are copied only for non-Minimal requests, matching
            // the computation above.
            if (((int)rightInfoLevels & (int)RightInfoLevels.Minimal) != (int)RightInfoLevels.Minimal)
            {
                roleRight.RoleName = technicalRoleRight.RoleName;
                roleRight.RightValue = rightValue;
                roleRight.MaxValue = rightMaxValue;
            }

            return roleRight;
        }

        /// <summary>
        /// Adds a flat right.
        /// </summary>
        /// <param name="rightDictionary">Le dictionnaire des droits plats.</param>
        /// <param name="technicalRoleRight">The technical role right.</param>
        /// <param name="maxAuthorizedRightKind">Maximum kind of the authorized right.</param>
        /// <param name="allRoles">Le nom des roles.</param>
        /// <param name="rightInfoLevels">Le niveau des informations souhaité pour les droits.</param>
        private static void AddRight(
            Dictionary<int, Right> rightDictionary,
            TechnicalRoleRight technicalRoleRight,
            RightKind maxAuthorizedRightKind,
            List<Role> allRoles,
            RightInfoLevels rightInfoLevels)
        {
            // Adds one technical row to the dictionary of rights keyed by right id. The dictionary
            // is filled row by row across calls and can be shared by several callers.
            ParameterHelper.CheckNullParameter(rightDictionary, "rightDictionary");
            ParameterHelper.CheckNullParameter(technicalRoleRight, "technicalRoleRight");
            ParameterHelper.CheckNullParameter(allRoles, "allRoles");

            // Gathers the per-role entries created for a right seen for the first time.
            List<RoleRight> roleRights = new List<RoleRight>();
            Right right = null;

            RoleRight roleRight = null;
            int indice;
            Int16 isReadOnly = 0;

            // The first row for a right id creates the Right. Later rows for the same id only
            // update role entries, and only at Full level (see the else branch).
            if (!rightDictionary.ContainsKey(technicalRoleRight.RightId.Value))
            {
                right = new Right();
                right.Id = technicalRoleRight.RightId.Value;
                right.IsVisible = technicalRoleRight.IsVisible;
                // Right.Kind is taken from the row's RightKind, not from its technical Kind.
                right.Kind = technicalRoleRight.RightKind;

                // At Minimal level, the Right keeps only its id, visibility and kind.
                if (((int)rightInfoLevels & (int)RightInfoLevels.Minimal) != (int)RightInfoLevels.Minimal)
                {
                    right.Name = technicalRoleRight.RightName;
                    right.OrderNumber = technicalRoleRight.OrderNumber;
                    right.RightLinkLevel = technicalRoleRight.RightLinkLevel;
                    right.FarmGroupLinkedRightsId = technicalRoleRight.FarmGroupLinkedRightsId;
                    right.DomainLinkedRightsId = technicalRoleRight.DomainLinkedRightsId;
                    right.CompanyLinkedRightsId = technicalRoleRight.CompanyLinkedRightsId;

                    // Role entries are built only at Full level; at other non-Minimal levels the
                    // Right has no RoleRights assigned here.
                    if (((int)rightInfoLevels & (int)RightInfoLevels.Full) == (int)RightInfoLevels.Full)
                    {
                        ////  Le droit n'est pas dans la dictionnaire, 
                        ////  S'il s'agit d'un droit d'agrégation,
                        ////  Les privilèges agrégés sont lus en readonly sur tous les rôles non valorisé
                        ////  Si l'agrégation découle d'une connaissance des niveaux d'accès d'un autre droit qui ne serait pas dans cette méthode (08)
                        ////  on crée un roleRight avec Lecture seule à 0 et les 2 boolean à zero
                        ////  Pour les droits de type lecture/ecriture, recherche, ou confromité (06, 05, 02 et 01),
                        ////  on crée un roleRight

                        if (((int)technicalRoleRight.Kind & (int)TechnicalRightKinds.Aggregation) == (int)TechnicalRightKinds.Aggregation
                            || ((int)technicalRoleRight.Kind & (int)TechnicalRightKinds.AddFromReferential) == (int)TechnicalRightKinds.AddFromReferential)
                        {
                            // For rows whose Kind has the Aggregation or AddFromReferential flag,
                            // every loaded role other than the row's own role gets a read-only
                            // entry, valued at maxAuthorizedRightKind for both value and maximum.
                            // Example: with roles A, B and C and a row for B, entries are created
                            // for A and C.
                            foreach (Role role in allRoles)
                            {
                                if (role.Id != technicalRoleRight.RoleId)
                                {
                                    roleRight = new RoleRight();
                                    roleRight.RightId = technicalRoleRight.RightId.Value;
                                    roleRight.RoleId = role.Id;
                                    roleRight.IsReadOnly = 1;     // isReadOnly car valeur droit des autres roles à lire en readonly
                                    roleRight.IsManageable = technicalRoleRight.IsManageable;

                                    if (((int)rightInfoLevels & (int)RightInfoLevels.Minimal) != (int)RightInfoLevels.Minimal)
                                    {
                                        roleRight.RoleName = role.Name;
                                        roleRight.RightValue = maxAuthorizedRightKind;
                                        roleRight.MaxValue = maxAuthorizedRightKind;
                                        roleRights.Add(roleRight);
                                    }
                                }
                            }
                        }

                        // Unless Kind carries the Aggregation flag, the row's own role also gets
                        // an entry through CreateRoleRight. For an AddFromReferential row, that
                        // entry is added after the entries for the other roles.
                        if (((int)technicalRoleRight.Kind & (int)TechnicalRightKinds.Aggregation) != (int)TechnicalRightKinds.Aggregation)
                        {
                            roleRight = CreateRoleRight(technicalRoleRight, maxAuthorizedRightKind, rightInfoLevels);
                            roleRights.Add(roleRight);

                            right.RoleRights = roleRights;
                        }

                        // roleRight is non-null only if at least one entry was created above. This
                        // attaches the list when only the Aggregation loop ran; if no other role
                        // exists, RoleRights is not assigned here.
                        if (roleRight != null && roleRights.Count > 0)
                        {
                            right.RoleRights = roleRights;
                        }
                    }
                }

                // The Right is stored at every info level, including Minimal, so later rows for
                // the same id take the else branch.
                rightDictionary.Add(right.Id, right);
            }
            else
            {
                // Merging into an existing Right happens only at Full level without the Minimal
                // flag; otherwise repeated rows for that id change nothing.
                if (((int)rightInfoLevels & (int)RightInfoLevels.Minimal) != (int)RightInfoLevels.Minimal
                    && ((int)rightInfoLevels & (int)RightInfoLevels.Full) == (int)RightInfoLevels.Full)
                {
                    // A Right stored without a RoleRights list is never given one by later rows.
                    if (rightDictionary[technicalRoleRight.RightId.Value].RoleRights != null)
                    {
                        // Finds the stored entry for this row's role, if there is one.
                        indice = rightDictionary[technicalRoleRight.RightId.Value].RoleRights.FindIndex(tRoleRight => tRoleRight.RoleId == technicalRoleRight.RoleId);
                        if (indice < 0)
                        {
                            // A role not yet seen for this right gets a fresh entry, built as if
                            // this were its first row, and appended at the end of the list.
                            roleRight = CreateRoleRight(technicalRoleRight, maxAuthorizedRightKind, rightInfoLevels);
                            rightDictionary[technicalRoleRight.RightId.Value].RoleRights.Add(roleRight);
                        }
                        else
                        {
                            // For an existing entry, the stored value and maximum are used as
                            // starting points, so the order of the rows matters. For example, a
                            // denied ReadOnlyAccess row sets NoAccess, and a later ManageAccess
                            // grant raises the value again.
                            RightKind value = GetRoleRightValue(false, technicalRoleRight, rightDictionary[technicalRoleRight.RightId.Value].RoleRights[indice].RightValue, maxAuthorizedRightKind);
                            RightKind maxValue = GetRoleRightValue(true, technicalRoleRight, rightDictionary[technicalRoleRight.RightId.Value].RoleRights[indice].MaxValue, maxAuthorizedRightKind);

                            rightDictionary[technicalRoleRight.RightId.Value].RoleRights[indice].RightValue = value;
                            rightDictionary[technicalRoleRight.RightId.Value].RoleRights[indice].MaxValue = maxValue;

                            // Read-only is recomputed from the merged maximum, so an entry can
                            // become editable again after a later row.
                            if (technicalRoleRight.IsSystem == (int?)1 || maxValue == RightKind.NoAccess)
                            {
                                isReadOnly = 1;    // isReadOnly car valeur max droit à NoAccess ou profil systeme
                            }
                            else
                            {
                                isReadOnly = 0;    // isReadOnly car valeur max droit != à NoAccess ou profil non systeme
                            }

                            // After each merge, the list is re-sorted by role name, ignoring case,
                            // using the current culture. Entries appended through the branch above
                            // stay in insertion order until a later merge sorts them.
                            rightDictionary[technicalRoleRight.RightId.Value].RoleRights[indice].IsReadOnly = isReadOnly;

                            // Tri sur les roles pour réordoner la list
                            rightDictionary[technicalRoleRight.RightId.Value].RoleRights.Sort((r1, r2) =>
                                string.Compare(r1.RoleName, r2.RoleName, StringComparison.CurrentCultureIgnoreCase));
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Adds right to parent right (recursive).
        /// </summary>
        /// <param name="parentRight">The parent right.</param>
        /// <param name="parentsAndChildrenRights">The parents and children rights.</param>
        /// <param name="businessResult">Business result.</param>
        private void AddChildRight(Right parentRight, Dictionary<int, Right> parentsAndChildrenRights, BusinessResult businessResult)
        {
            // Attaches child lists recursively, starting from a root Right and using the lists
            // already built in parentsAndChildrenRights.
            ParameterHelper.CheckNullParameter(parentRight, "parentRight");
            ParameterHelper.CheckNullParameter(parentsAndChildrenRights, "parentsAndChildrenRights");

            List<Right> childRight = null;

            // The lookup uses the id, because the root passed in can be a different Right object
            // with the same id as the one held in the dictionary. Parent links must contain no
            // cycle, or the recursion never ends.
            if (parentsAndChildrenRights.ContainsKey(parentRight.Id))
            {
                childRight = parentsAndChildrenRights[parentRight.Id].ChildRights;

                if (childRight != null)
                {
                    // Assigns the same list instance, not a copy, so both objects share their
                    // children.
                    parentRight.ChildRights = childRight;

                    if (childRight.Count > 0)
                    {
                        foreach (Right right in childRight)
                        {
                            // Children whose IsVisible is not 1, including null, stay in the list,
                            // but their own children are not attached.
                            if (right.IsVisible == (Int16?)1)
                            {
                                this.AddChildRight(right, parentsAndChildrenRights, businessResult);
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Creates the child rights.
        /// </summary>
        /// <param name="parentsAndChildrenRights">The parents and children rights.</param>
        /// <param name="technicalRoleRights">The technical roles rights.</param>
        /// <param name="manageVisibility">if set to <c>true</c> [manage visibility].</param>
        /// <param name="rightInfoLevels">The right information levels.</param>
        private static void CreateChildRightsAndVariables(Dictionary<int, Right> parentsAndChildrenRights, List<TechnicalRoleRight> technicalRoleRights, bool manageVisibility, RightInfoLevels rightInfoLevels)
        {
            // Links each row's Right under its parent's Right, in ChildRights or
            // ChildRightVariables, according to its RightKind and the requested info level.
            ParameterHelper.CheckNullParameter(parentsAndChildrenRights, "parentRight");
            ParameterHelper.CheckNullParameter(technicalRoleRights, "technicalRoleRights");

            // whithparent keeps its last assigned value between rows; it is reassigned for every
            // row that reaches the parent check.
            bool whithparent = false;
            List<Right> childRight = null;
            List<Right> childRightVariable = null;
            // The copied dictionary holds the same Right objects, so children added through either
            // dictionary change the same instances.
            Dictionary<int, Right> flatRights = new Dictionary<int, Right>(parentsAndChildrenRights);

            foreach (TechnicalRoleRight technicalRoleRight in technicalRoleRights)
            {
                // When manageVisibility is set, only rows with IsVisible equal to 0 are skipped; a
                // null visibility still passes.
                if (manageVisibility)
                {
                    if (technicalRoleRight.IsVisible == (Int16?)0)
                    {
                        continue;
                    }
                }

                // Rows without a positive parent id are roots and are not linked here.
                if (technicalRoleRight.ParentRightId.HasValue && technicalRoleRight.ParentRightId > 0)
                {
                    if (technicalRoleRight.ParentRightId != null)
                    {
                        whithparent = parentsAndChildrenRights.ContainsKey(technicalRoleRight.ParentRightId.Value);
                    }

                    // A child is linked only if AddRight has already stored its Right in the
                    // dictionary.
                    if (flatRights.ContainsKey(technicalRoleRight.RightId.Value))
                    {
                        if (whithparent)
                        {
                            // These kinds are compared with ==, not as flags, so a value that
                            // combines several flags matches none of them. Any kind outside these
                            // and ContextValue is not linked at all.
                            if (technicalRoleRight.RightKind == RightKinds.HeadingUserGuideProcess
                                || technicalRoleRight.RightKind == RightKinds.ReadOnlyAccess
                                || technicalRoleRight.RightKind == RightKinds.ReadWriteAccess
                                || technicalRoleRight.RightKind == RightKinds.AddFromReferential
                                || technicalRoleRight.RightKind == RightKinds.Aggregation
                                || technicalRoleRight.RightKind == RightKinds.ManageAccess)
                            {
                                // Child rights are linked only when the ChildRights level flag is
                                // requested.
                                if (((int)rightInfoLevels & (int)RightInfoLevels.ChildRights) == (int)RightInfoLevels.ChildRights)
                                {
                                    if (parentsAndChildrenRights[technicalRoleRight.ParentRightId.Value].ChildRights == null)
                                    {
                                        childRight = new List<Right>();
                                        childRight.Add(flatRights[technicalRoleRight.RightId.Value]);
                                        parentsAndChildrenRights[technicalRoleRight.ParentRightId.Value].ChildRights = childRight;
                                    }
                                    else
                                    {
                                        // Several rows share a right id (one per role or per
                                        // technical kind), so FindIndex keeps each child only once
                                        // in its parent's list.
                                        if (parentsAndChildrenRights[technicalRoleRight.ParentRightId.Value].ChildRights.FindIndex(r => r.Id == technicalRoleRight.RightId) < 0)
                                        {
                                            parentsAndChildrenRights[technicalRoleRight.ParentRightId.Value].ChildRights.Add(flatRights[technicalRoleRight.RightId.Value]);
                                        }
                                    }
                                }
                            }
                            else if (technicalRoleRight.RightKind == RightKinds.ContextValue)
                            {
                                // Context values go into ChildRightVariables, and only when the
                                // ChildRightVariables level flag is requested.
                                if (((int)rightInfoLevels & (int)RightInfoLevels.ChildRightVariables) == (int)RightInfoLevels.ChildRightVariables)
                                {
                                    if (parentsAndChildrenRights[technicalRoleRight.ParentRightId.Value].ChildRightVariables == null)
                                    {
                                        childRightVariable = new List<Right>();
                                        childRightVariable.Add(flatRights[technicalRoleRight.RightId.Value]);
                                        parentsAndChildrenRights[technicalRoleRight.ParentRightId.Value].ChildRightVariables = childRightVariable;
                                    }
                                    else
                                    {
                                        // Deduplicates by id in the same way as for child rights.
                                        if (parentsAndChildrenRights[technicalRoleRight.ParentRightId.Value].ChildRightVariables.FindIndex(t => t.Id == technicalRoleRight.RightId) < 0)
                                        {
                                            parentsAndChildrenRights[technicalRoleRight.ParentRightId.Value].ChildRightVariables.Add(flatRights[technicalRoleRight.RightId.Value]);
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Récupère les headings qui n'ont pas de droit visible non vide.
        /// </summary>
        /// <param name="parentAndChildRights">Le dictionnaire de droits parents/enfants.</param>
        private static void DeleteHeadingWithoutVisibleChild(Dictionary<int, Right> parentAndChildRights)
        {
            // Iterates over a snapshot because removing from a dictionary while enumerating its
            // Values throws InvalidOperationException.
            foreach (Right right in parentAndChildRights.Values.ToList())
            {
                if (DeleteHeadingWithoutVisibleChild(right))
                {
                    parentAndChildRights.Remove(right.Id);
                }
            }
        }

        /// <summary>
        /// Supprime les headings sans droit visible non vide.
        /// </summary>
        /// <param name="right">Le droit spécifié.</param>
        /// <returns>Booléen indiquant si le droit doit être supprimé.</returns>
        private static bool DeleteHeadingWithoutVisibleChild(Right right)
        {
            // Suppression des enfants sans variables
            if (right.ChildRights != null)
            {
                // Walks the list backwards so that RemoveAt never shifts entries not yet visited.
                // Children are pruned before their parent is tested, so a heading whose children
                // were all empty headings is removed as well.
                for (int i = right.ChildRights.Count - 1; i >= 0; i--)
                {
                    if (DeleteHeadingWithoutVisibleChild(right.ChildRights[i]))
                    {
                        right.ChildRights.RemoveAt(i);
                    }
                }
            }

            // Suppression du headings lui-même
            return ShouldDeleteHeading(right);
        }

        /// <summary>
        /// Teste si un headings doit être supprimé.
        /// </summary>
        /// <param name="right">Droit testé.</param>
        /// <returns>Booléen indiquant si le droit doit être supprimé.</returns>
        private static bool ShouldDeleteHeading(Right right)
        {
            // Suppression du heading s'il n'a pas d'enfant visible et de recherche
            if ((right.Kind & RightKinds.HeadingUserGuideProcess) == RightKinds.HeadingUserGuideProcess)
            {
                // Only rights whose Kind carries the heading flag can be deleted, and only when
                // they have neither child rights nor child variables; all other rights return
                // false.
                if (right.ChildRights == null || right.ChildRights.Count == 0)
                {
                    return right.ChildRightVariables == null || right.ChildRightVariables.Count == 0;
                }
            }

            return false;
        }

        /// <summary>
        /// Converts the technical roles instances rights to role instance rights.
        /// </summary>
        /// <param name="technicalRoleRights">The technical role rights.</param>
        /// <returns>The role instances rights.</returns>
        public static BusinessResult<RoleInstanceRightCollection> ConvertTechnicalRoleInstanceRights(TechnicalRoleRightCollection technicalRoleRights)
        {
            // Maps each technical row to a role instance right, one for one.
            BusinessResult<RoleInstanceRightCollection> roleInstanceRights = new BusinessResult<RoleInstanceRightCollection>();
            RoleInstanceRightCollection roleInstanceRightCollection = null;
            // A null or empty input yields a result whose Value is null rather than an empty
            // collection.
            if (!EnumerableHelper.IsNullOrEmpty(technicalRoleRights))
            {
                roleInstanceRightCollection = new RoleInstanceRightCollection();
                foreach (TechnicalRoleRight technicalRoleRight in technicalRoleRights)
                {
                    // InstanceRightId.Value throws if the row has no instance right id.
                    // Convert.ToInt16 throws OverflowException for values outside the Int16 range.
                    // Convert.ToBoolean treats a non-zero IsSystem as true and a null one as
                    // false.
                    roleInstanceRightCollection.Add(new RoleInstanceRight()
                    {
                        InstanceRightId = technicalRoleRight.InstanceRightId.Value,
                        RoleId = technicalRoleRight.RoleId,
                        RoleName = technicalRoleRight.RoleName,
                        InstanceRightValue = Convert.ToInt16(technicalRoleRight.Value, CultureInfo.InvariantCulture),
                        IsUserRoleSystem = Convert.ToBoolean(technicalRoleRight.IsSystem, CultureInfo.InvariantCulture),
                        UserRoleKindCode = technicalRoleRight.UserRoleKindCode
                    });
                }
            }

            roleInstanceRights.Value = roleInstanceRightCollection;
            return roleInstanceRights;
        }

        /// <summary>
        /// Converts the business role instance rights to technical role rights.
        /// </summary>
        /// <param name="roleInstanceRights">The role instance rights.</param>
        /// <returns>The technical role rights.</returns>
        public BusinessResult<TechnicalRoleRightCollection> ConvertRoleInstanceRightsToTechnicalRoleRights(RoleInstanceRightCollection roleInstanceRights)
        {
            BusinessResult<TechnicalRoleRightCollection> roleRights = new BusinessResult<TechnicalRoleRightCollection>();
            TechnicalRoleRightCollection technicalRoleRights = null;
            // As in the reverse conversion, a null or empty input gives a null Value.
            if (!EnumerableHelper.IsNullOrEmpty(roleInstanceRights))
            {
                technicalRoleRights = new TechnicalRoleRightCollection();
                foreach (RoleInstanceRight roleInstanceRight in roleInstanceRights)
                {
                    // Each instance right becomes a ReadOnlyAccess row with MaxValue 1; RightId
                    // and the name fields are left unset.
                    technicalRoleRights.Add(new TechnicalRoleRight()
                    {
                        InstanceRightId = roleInstanceRight.InstanceRightId,
                        RoleId = roleInstanceRight.RoleId,
                        Value = roleInstanceRight.InstanceRightValue,
                        MaxValue = 1,
                        Kind = TechnicalRightKinds.ReadOnlyAccess
                    });
                }
            }

            roleRights.Value = technicalRoleRights;
            return roleRights;
        }

        /// <summary>
        /// Converts the flat rights to technical role rights.
        /// </summary>
        /// <param name="rights">The rights.</param>
        /// <returns>
        /// the technical role rights
        /// </returns>
        private static List<FunctionPV> ConvertRightsToFunctions(Dictionary<int, Right> rights)
        {
            // Produces one FunctionPV per right that has role entries, reflecting the highest
            // value among those entries.
            ParameterHelper.CheckNullParameter(rights, "rights");

            List<FunctionPV> functions = new List<FunctionPV>();
            FunctionPV functionPV = null;
            List<RoleRight> roleRights = null;

            foreach (Right right in rights.Values)
            {
                // Rights whose RoleRights is null, for example those built below Full level,
                // produce no function.
                roleRights = right.RoleRights;
                if (roleRights != null)
                {
                    // Sorts the right's own list in place, in descending order, so element 0 holds
                    // the highest value across roles. Example: roles with ReadOnlyAccess and
                    // ReadWriteAccess give ReadWriteAccess, hence WriteAccess with Modification 1.
                    roleRights.Sort((r1, r2) => r2.RightValue.CompareTo(r1.RightValue));

                    functionPV = new FunctionPV();
                    functionPV.RightKind = right.Kind;
                    functionPV.Modification = 0;
                    functionPV.AddFromReferential = 0;
                    // ReadAccess sets AddFromReferential to 1 and ReadWriteAccess sets
                    // Modification to 1. ManageAccess maps to WriteAccess with both flags left at
                    // 0.
                    switch (roleRights[0].RightValue)
                    {
                        case RightKind.NoAccess:
                            functionPV.RightType = RightType.NoAccess;
                            break;
                        case RightKind.ReadOnlyAccess:
                            functionPV.RightType = RightType.ReadAccess;
                            break;
                        case RightKind.ReadAccess:
                            functionPV.RightType = RightType.ReadAccess;
                            functionPV.AddFromReferential = 1;
                            break;
                        case RightKind.ReadWriteAccess:
                            functionPV.RightType = RightType.WriteAccess;
                            functionPV.Modification = 1;
                            break;
                        case RightKind.ManageAccess:
                            functionPV.RightType = RightType.WriteAccess;
                            break;
                        default:
                            functionPV.RightType = RightType.NoAccess;
                            break;
                    }

                    // The numeric id is formatted with the invariant culture, so the string does
                    // not depend on the server's regional settings.
                    functionPV.Id = right.Id.ToString(CultureInfo.InvariantCulture);
                    functionPV.Label = right.Name;
                   
                    functionPV.RightLinkLevel = right.RightLinkLevel;
                    functionPV.FarmGroupLinkedRightsId = right.FarmGroupLinkedRightsId;
                    functionPV.DomainLinkedRightsId = right.DomainLinkedRightsId;
                    functionPV.CompanyLinkedRightsId = right.CompanyLinkedRightsId;

                    functions.Add(functionPV);
                }
            }

            return functions;
        }

        /// <summary>
        /// Converts the technical role rights to functions.
        /// </summary>       
        /// <param name="rightFilter">The right filter.</param>
        /// <param name="technicalRoleRights">The technical role rights.</param>
        /// <param name="connect">The connect.</param>
        /// <param name="businessResult">The business result</param>     
        /// <returns>
        /// the functions
        /// </returns>
        public List<FunctionPV> ConvertTechnicalRoleRightsToFunctions(
            RightFilter rightFilter,
            List<TechnicalRoleRight> technicalRoleRights,
            ConnectBase connect,
            out BusinessResult businessResult)
        {
            // Runs the flat conversion at Full level and then maps each right to a function.
            ParameterHelper.CheckNullParameter(technicalRoleRights, "technicalRoleRights");

            businessResult = new BusinessResult();

            // Full level is needed because ConvertRightsToFunctions skips any right without role
            // entries. The businessResult filled by the flat conversion is the one returned
            // through the out parameter.
            return ConvertRightsToFunctions(ConvertTechnicalRoleRightsToFlatRights(rightFilter, technicalRoleRights, RightInfoLevels.Full, connect, out businessResult));
        }


        /// <summary>
        /// Converts the technical role rights to role rights.
        /// </summary>
        /// <param name="roleRights">The technical role rights.</param>
        /// <param name="rightKinds">The right kind.</param>
        /// <param name="businessResult">businessResult.</param>
        /// <returns>
        /// the role rights
        /// </returns>
        public List<TechnicalRoleRight> ConvertRoleRightsToTechnicalRoleRights(List<RoleRight> roleRights, RightKinds rightKinds, out BusinessResult businessResult)
        {
            // Splits each role right into three technical rows, whose Kind is ManageAccess,
            // ReadWriteAccess and ReadOnlyAccess, with values derived from RightValue and
            // MaxValue.
            ParameterHelper.CheckNullParameter(roleRights, "roleRights");

            TechnicalRoleRight technicalRoleRight = null;
            List<TechnicalRoleRight> technicalRoleRights = new List<TechnicalRoleRight>();
            int value = 0;
            int addFromReferential = 0;
            int aggregation = 0;
            // The maximums start at 1 and the values at 0. A role right whose kind matches no case
            // in a switch keeps the numbers left by the previous role right, or these initial ones
            // for the first.
            int maxValue = 1;
            int maxAddFromReferential = 1;
            int maxAggregation = 1;

            businessResult = new BusinessResult();

            foreach (RoleRight roleRight in roleRights)
            {
                // Clamps the value to the maximum in enum order. This changes the caller's
                // RoleRight object.
                if (roleRight.RightValue > roleRight.MaxValue)
                {
                    roleRight.RightValue = roleRight.MaxValue;
                }

                // Maps the value onto three 0/1 flags. Example: ReadWriteAccess (or ReadAccess)
                // gives value 0, addFromReferential 1 and aggregation 1, while ManageAccess sets
                // all three to 1.
                switch (roleRight.RightValue)
                {
                    case RightKind.NoAccess:
                        value = 0;
                        addFromReferential = 0;
                        aggregation = 0;
                        break;
                    case RightKind.ReadOnlyAccess:
                        value = 0;
                        addFromReferential = 0;
                        aggregation = 1;
                        break;
                    case RightKind.ReadWriteAccess:
                    case RightKind.ReadAccess:
                        value = 0;
                        addFromReferential = 1;
                        aggregation = 1;
                        break;
                    case RightKind.ManageAccess:
                        value = 1;
                        addFromReferential = 1;
                        aggregation = 1;
                        break;
                    default:
                        break;
                }

                // The maximum is mapped onto the three max flags with the same table.
                switch (roleRight.MaxValue)
                {
                    case RightKind.NoAccess:
                        maxValue = 0;
                        maxAddFromReferential = 0;
                        maxAggregation = 0;
                        break;
                    case RightKind.ReadOnlyAccess:
                        maxValue = 0;
                        maxAddFromReferential = 0;
                        maxAggregation = 1;
                        break;
                    case RightKind.ReadWriteAccess:
                    case RightKind.ReadAccess:
                        maxValue = 0;
                        maxAddFromReferential = 1;
                        maxAggregation = 1;
                        break;
                    case RightKind.ManageAccess:
                        maxValue = 1;
                        maxAddFromReferential = 1;
                        maxAggregation = 1;
                        break;
                    default:
                        break;
                }

                // The row of Kind ManageAccess carries value and maxValue. Every row gets an empty
                // name, parent id 0, IsVisible 0 and the caller's rightKinds.
                technicalRoleRight = new TechnicalRoleRight();
                technicalRoleRight.RightId = roleRight.RightId;
                technicalRoleRight.RightName = "";
                technicalRoleRight.RightKind = rightKinds;
                technicalRoleRight.RoleId = roleRight.RoleId;
                technicalRoleRight.RoleName = roleRight.RoleName;
                technicalRoleRight.Kind = TechnicalRightKinds.ManageAccess;
                technicalRoleRight.Value = value;
                technicalRoleRight.MaxValue = maxValue;
                technicalRoleRight.ParentRightId = 0;
                technicalRoleRight.IsVisible = 0;
                technicalRoleRight.OrderNumber = 0;
                technicalRoleRights.Add(technicalRoleRight);

                // The row of Kind ReadWriteAccess carries addFromReferential and its maximum.
                technicalRoleRight = new TechnicalRoleRight();
                technicalRoleRight.RightId = roleRight.RightId;
                technicalRoleRight.RightName = "";
                technicalRoleRight.RightKind = rightKinds;
                technicalRoleRight.RoleId = roleRight.RoleId;
                technicalRoleRight.RoleName = roleRight.RoleName;
                technicalRoleRight.Kind = TechnicalRightKinds.ReadWriteAccess;
                technicalRoleRight.Value = addFromReferential;
                technicalRoleRight.MaxValue = maxAddFromReferential;
                technicalRoleRight.ParentRightId = 0;
                technicalRoleRight.IsVisible = 0;
                technicalRoleRight.OrderNumber = 0;
                technicalRoleRights.Add(technicalRoleRight);

                // The row of Kind ReadOnlyAccess carries aggregation and its maximum.
                technicalRoleRight = new TechnicalRoleRight();
                technicalRoleRight.RightId = roleRight.RightId;
                technicalRoleRight.RightName = "";
                technicalRoleRight.RightKind = rightKinds;
                technicalRoleRight.RoleId = roleRight.RoleId;
                technicalRoleRight.RoleName = roleRight.RoleName;
                technicalRoleRight.Kind = TechnicalRightKinds.ReadOnlyAccess;
                technicalRoleRight.Value = aggregation;
                technicalRoleRight.MaxValue = maxAggregation;
                technicalRoleRight.ParentRightId = 0;
                technicalRoleRight.IsVisible = 0;
                technicalRoleRight.OrderNumber = 0;
                technicalRoleRights.Add(technicalRoleRight);
            }

            return technicalRoleRights;
        }

        /// <summary>
        /// Converts the technical role rights to flat rights.
        /// </summary>       
        /// <param name="rightFilter">The right filter.</param>
        /// <param name="technicalRoleRights">The technical role rights.</param>
        /// <param name="rightInfoLevels">The level of the right info wanted.</param>
        /// <param name="connect">The connect.</param>
        /// <param name="businessResult">Business result</param>
        /// <returns>
        /// the flat rights.
        /// </returns>
        public static Dictionary<int, Right> ConvertTechnicalRoleRightsToFlatRights(
            RightFilter rightFilter,
            List<TechnicalRoleRight> technicalRoleRights,
            RightInfoLevels rightInfoLevels,
            ConnectBase connect,
            out BusinessResult businessResult)
        {
            // Returns every right keyed by id, with child lists attached to the same objects when
            // the info level requests them.
            ParameterHelper.CheckNullParameter(technicalRoleRights, "technicalRoleRights");

            // The cap defaults to ManageAccess and is lowered only by the licence checks below.
            RightKind maxAuthorizedRightKind = RightKind.ManageAccess;
            Dictionary<int, Right> flatrights = new Dictionary<int, Right>();

            List<Role> allRoles = null;

            businessResult = new BusinessResult();

            if (technicalRoleRights != null)
            {
                // The roles used for other-role entries come from the current user's roles, the
                // roles of a given kind, or the filter's role ids, in that order of priority.
                if (rightFilter.AllUserRole)
                {
                    allRoles = LoadRoles(true, null, UserRoleKinds.None, connect, businessResult);
                }
                else if (rightFilter.Initialization)
                {
                    allRoles = LoadRoles(false, null, rightFilter.RoleKind, connect, businessResult);
                }
                else
                {
                    allRoles = LoadRoles(false, rightFilter.RoleIds, UserRoleKinds.None, connect, businessResult);
                }

                // A read-only licence caps every right. A limited read-only filter caps only when
                // some row has RightId 264.
                if (rightFilter.IsLicenceReadOnly)
                {
                    maxAuthorizedRightKind = RightKind.ReadOnlyAccess;
                }
                else if (rightFilter.IsLimitedReadOnly)
                {
                    if (technicalRoleRights.FirstOrDefault(role => role.RightId == 264) != null)
                    {
                        maxAuthorizedRightKind = RightKind.ReadOnlyAccess;
                    }
                }

                // Every row is added, whatever its visibility, and rows for the same right id
                // merge in input order.
                foreach (TechnicalRoleRight technicalRoleRight in technicalRoleRights)
                {
                    AddRight(flatrights, technicalRoleRight, maxAuthorizedRightKind, allRoles, rightInfoLevels);
                }

                if (((int)rightInfoLevels & (int)RightInfoLevels.ChildRights) == (int)RightInfoLevels.ChildRights
                    || ((int)rightInfoLevels & (int)RightInfoLevels.ChildRightVariables) == (int)RightInfoLevels.ChildRightVariables)
                {
                    // manageVisibility is false here, so invisible rows are linked too. The
                    // dictionary stays flat: children remain top-level entries in addition to
                    // appearing in their parent's list.
                    CreateChildRightsAndVariables(flatrights, technicalRoleRights, false, rightInfoLevels);
                }
            }

            return flatrights;
        }

        /// <summary>
        /// Converts the technical role rights to hierarchical rights.
        /// </summary>        
        /// <param name="technicalRoleRights">The technical role rights.</param>
        /// <param name="rightInfoLevels">The level of the right info wanted.</param>
        /// <param name="connect">The connect.</param>
        /// <param name="businessResult">Business result</param>
        /// <returns>
        /// the hierarchical rights.
        /// </returns>
        public Dictionary<int, Right> ConvertTechnicalRoleRightsToHierarchicalRights(
            List<TechnicalRoleRight> technicalRoleRights, 
            RightInfoLevels rightInfoLevels,
            Connect connect, 
            out BusinessResult businessResult)
        {
            // Returns only root rights, each with its descendants attached and, unless Minimal is
            // requested, with empty headings removed.
            ParameterHelper.CheckNullParameter(technicalRoleRights, "technicalRoleRights");

            RightKind maxAuthorizedRightKind = RightKind.ManageAccess;
            Dictionary<int, Right> parentRights = new Dictionary<int, Right>();
            // parentRights holds every accepted right, while parentsAndChildranRights holds only
            // rows without a parent id. Each dictionary is filled by its own AddRight calls, so a
            // root right exists as two separate Right objects.
            Dictionary<int, Right> parentsAndChildranRights = new Dictionary<int, Right>();

            List<Role> allRoles = null;

            businessResult = new BusinessResult();

            if (technicalRoleRights != null)
            {
                // Loads all roles of the domain. No licence cap is applied here, so
                // maxAuthorizedRightKind stays ManageAccess.
                allRoles = LoadRoles(false, null, UserRoleKinds.None, connect, businessResult);

                foreach (TechnicalRoleRight technicalRoleRight in technicalRoleRights)
                {
                    // Rows are kept if they are visible, or at Minimal level where invisible rows
                    // are kept too.
                    if (technicalRoleRight.IsVisible == (Int16?)1 || ((int)rightInfoLevels & (int)RightInfoLevels.Minimal) == (int)RightInfoLevels.Minimal)
                    {
                        AddRight(parentRights, technicalRoleRight, maxAuthorizedRightKind, allRoles, rightInfoLevels);
                    }

                    // A root has a null parent id. A parent id of 0 is not a root here, and
                    // CreateChildRightsAndVariables does not link it either.
                    if (technicalRoleRight.ParentRightId == null)
                    {
                        if (technicalRoleRight.IsVisible == (Int16?)1 || ((int)rightInfoLevels & (int)RightInfoLevels.Minimal) == (int)RightInfoLevels.Minimal)
                        {
                            AddRight(parentsAndChildranRights, technicalRoleRight, maxAuthorizedRightKind, allRoles, rightInfoLevels);
                        }
                    }
                }
            }

            if (((int)rightInfoLevels & (int)RightInfoLevels.ChildRights) == (int)RightInfoLevels.ChildRights
                || ((int)rightInfoLevels & (int)RightInfoLevels.ChildRightVariables) == (int)RightInfoLevels.ChildRightVariables)
            {
                // Children are linked among the objects in parentRights, skipping rows with
                // IsVisible 0. AddChildRight then copies those lists onto the root objects.
                CreateChildRightsAndVariables(parentRights, technicalRoleRights, true, rightInfoLevels);

                if (parentsAndChildranRights.Count > 0)
                {
                    foreach (Right right in parentsAndChildranRights.Values)
                    {
                        if (right.IsVisible == (Int16?)1 || ((int)rightInfoLevels & (int)RightInfoLevels.Minimal) == (int)RightInfoLevels.Minimal)
                        {
                            // Looks up each root by id in parentRights and attaches its
                            // descendants recursively.
                            this.AddChildRight(right, parentRights, businessResult);
                        }
                    }
                }
            }

            // Pruning runs only at non-Minimal levels; it removes headings without content, both
            // from the root dictionary and from nested child lists.
            if (((int)rightInfoLevels & (int)RightInfoLevels.Minimal) != (int)RightInfoLevels.Minimal)
            {
                DeleteHeadingWithoutVisibleChild(parentsAndChildranRights);
            }

            return parentsAndChildranRights;
        }
    }
}
