/*
 * Reads and writes the PV records for thirds (the PV.Third rows) and the data attached to them:
 * kind rows in PV.Third_ThirdKind, role links in PV.UserRole_Third, farm-group rights in
 * PV.Third_FarmGroup, the attached directory user and the back-office default filter. Nearly every
 * method follows one pattern: open a transaction scope and a connection, run SQL limited to the
 * current domain id, record problems in a BusinessResult, and complete the scope only when that
 * result has no violations, so a failed step rolls its writes back. AddThird and UpdateThird drive
 * the write path in a fixed order (aspect, third row, kinds, user, farm-group rights), and
 * UpdateThird picks which parts to write from ThirdInfoLevels flags. DeleteThirds removes
 * dependent data step by step, stopping at the first violation, and deletes the third rows last;
 * three instance switches let callers keep advice and OAD records.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.Linq;
using System.Transactions;

using Microsoft.Data.SqlClient;

using Lanlavik.Data;
using Lanlavik.Data.Internal;
using Lanlavik.Data.SqlClient;
using Lanlavik.IC.Core.Geometries;
using Lanlavik.IC.Common.Linq;
using Lanlavik.Progiciel.Data.Authentication;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.DalTools;
using Lanlavik.PV.Common.Mobility;
using Lanlavik.PV.Common.Advice;
using Lanlavik.PV.Common.Map.Representation;
using Lanlavik.PV.Common.Right;
using Lanlavik.PV.Common.Settings;
using Lanlavik.PV.Common.Task;
using Lanlavik.PV.Common.Third;
using Lanlavik.PV.Common.Third.CompanyLabor;
using Lanlavik.PV.Common.Third.FarmLabor;
using Lanlavik.PV.Core.Advice;
using Lanlavik.PV.Core.Fertilizing;
using Lanlavik.PV.Core.Mobility;
using Lanlavik.PV.Core.Map.Representation;
using Lanlavik.PV.Core.Right;
using Lanlavik.PV.Core.Settings;
using Lanlavik.PV.Core.Third.Farm;
using Lanlavik.PV.Core.Parcels.Plot;
using LanlavikProgicielData = Lanlavik.Progiciel.Data;
using PlotSynthesisDalService = Lanlavik.PV.Core.Parcels.Plot.PlotSynthesisDalService;
using RightKind = Lanlavik.Rights.RightKind;
using Lanlavik.PV.Core.Parcels.Plot.OAD;
using Lanlavik.PV.Core.Export;
using FrameworkBusinessErrorKinds = Lanlavik.Progiciel.Data.FrameworkBusinessErrorKinds;
using DomainDescription = Lanlavik.Progiciel.Data.Domain.DomainDescription;
using Lanlavik.PV.Engine.Printing.PrintingSettingsService;
using Lanlavik.Progiciel.ServiceModel;

namespace Lanlavik.PV.Core.Third
{
    /// <summary>
    /// Only the three deletion switches are instance state. DeleteThirds, its three switch-driven
    /// helpers and GetThirdId are instance methods. The other methods are static and share nothing
    /// but the connection and BusinessResult their callers pass along, which is how AddThird,
    /// UpdateThird and DeleteThirds chain many steps into one unit of work.
    /// </summary>
    public class ThirdDalService : IThirdDalService
    {
        #region Attributs
        private const string DeleteThirdsQuery = @"
UPDATE PV.IESettings
SET RecipientId = NULL WHERE RecipientId IN (SELECT Id FROM @thirdIds) 
AND PV.IESettings.DomainId = @DomainId; 
DELETE PV.Third 
FROM PV.Third 
WHERE PV.Third.Id IN (SELECT Id FROM @thirdIds) 
AND PV.Third.DomainId = @DomainId;";

        /// <summary>
        /// When true, DeleteThirds also deletes the PV.Advice rows whose ThirdId is one of the
        /// deleted thirds. When false those rows are left as they are and the advice step returns
        /// an empty result.
        /// </summary>
        public bool DeleteAdvice { get; set; }
        /// <summary>
        /// When true, DeleteThirds also deletes the PV.OADValidating rows whose ThirdId is one of
        /// the deleted thirds; false skips that step.
        /// </summary>
        public bool DeleteOADValidating { get; set; }
        /// <summary>
        /// When true, DeleteThirds also deletes the PV.OADPhytoValidating rows in which a deleted
        /// third appears either as PrescriberId or as TechnicianId; false skips that step.
        /// </summary>
        public bool DeleteOADPhytoValidating { get; set; }
        #endregion

        #region Constructeurs
        /// <summary>
        /// A default instance deletes every dependent record kind guarded by the switches. Callers
        /// that must keep advice or OAD validation data turn the matching switch off before calling
        /// DeleteThirds.
        /// </summary>
        public ThirdDalService()
            : base()
        {
            DeleteAdvice = true;
            DeleteOADValidating = true;
            DeleteOADPhytoValidating = true;
        }
        #endregion

        #region Méthodes protégées
        #region ThirdKinds
        /// <summary>
        /// Folds all PV.Third_ThirdKind rows of one third into a single ThirdKind. Each row carries
        /// one kind id and can only switch a flag on, so a third with rows for the client and owner
        /// kinds comes back with IsClient and IsOwner both true. With no rows every flag stays
        /// false, and on a normal return the object is never null. SqlException is not caught here
        /// and reaches the caller.
        /// </summary>
        public static ThirdKind LoadThirdKinds(Guid thirdId, BusinessResult businessResult, Progiciel.Data.Connect connect = null)
        {
            //----- Vérification des données en entrée -----
            ParameterHelper.CheckNullParameter(thirdId, "thirdId");


            ThirdKind thirdKind = null;
            string currentTarget = string.Empty;

            // A null result is replaced by a local one so the HasViolations test further down
            // still works. Nothing in this method adds violations, so whether the scope completes
            // depends only on violations the caller had already recorded in the result it passed.
            if (businessResult == null)
            {
                businessResult = new BusinessResult();
            }

            using (TransactionScope transactionScope = TransactionScopeHelper.GetNewTransactionScope())
            {
                // connect is optional here and defaults to null. The connection actually used
                // comes from DalHelper, and the finally block releases it together with the
                // caller's original on every exit path.
                Progiciel.Data.Connect connectLocal = DalHelper.GetConnectLocal(connect);

                try
                {
                    string query = @"SELECT ThirdKindId as ThirdKindId
                                        FROM PV.Third_ThirdKind 
                                        WHERE PV.Third_ThirdKind.ThirdId = @ThirdId
                                        AND PV.Third_ThirdKind.DomainId = @DomainId;";
                    using (SqlCommand command = connectLocal.CreateSqlCommand(query))
                    {
                        //------- Paramètre de l'instruction SQL --------
                        command.Parameters.Clear();
                        command.Parameters.Add(SqlQueryService.CreateGuidParameter("@ThirdId", thirdId));
                        command.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
                        //-----------------------------------------------

                        using (SqlDataReader myReader = command.ExecuteReader())
                        {
                            // The object is created before the loop, so a third with no kind rows
                            // still returns an object with all flags false.
                            thirdKind = new ThirdKind();
                            while (myReader.Read())
                            {
                                // The stored kind id is an int, while each ThirdKinds member
                                // carries a string value. The id is turned into an
                                // invariant-culture string so the two can be compared; for
                                // example, an id of 3 becomes "3" whatever the current culture.
                                currentTarget = SqlQueryService.GetIntFromDataReader(myReader, "ThirdKindId").ToString(CultureInfo.InvariantCulture);

                                // Every flag is ORed with its own previous value. Without the
                                // trailing term, a later row would reset a flag that an earlier
                                // row had set, and a third with two kinds would keep only the last
                                // one read. The order of the rows therefore does not matter.
                                thirdKind.IsClient = currentTarget == EnumHelperPV.StringValueOf(Common.Third.ThirdKinds.CLIENT) || thirdKind.IsClient;
                                thirdKind.IsSupplier = currentTarget == EnumHelperPV.StringValueOf(Common.Third.ThirdKinds.SUPPLIER) || thirdKind.IsSupplier;
                                thirdKind.IsWorkProvider = currentTarget == EnumHelperPV.StringValueOf(Common.Third.ThirdKinds.WORK_PROVIDER) || thirdKind.IsWorkProvider;
                                thirdKind.IsServiceProvider = currentTarget == EnumHelperPV.StringValueOf(Common.Third.ThirdKinds.SERVICE_PROVIDER) || thirdKind.IsServiceProvider;
                                thirdKind.IsEquipmentSupplier = currentTarget == EnumHelperPV.StringValueOf(Common.Third.ThirdKinds.EQUIPMENT_SUPPLIER) || thirdKind.IsEquipmentSupplier;
                                thirdKind.IsLaboratory = currentTarget == EnumHelperPV.StringValueOf(Common.Third.ThirdKinds.LABORATORY) || thirdKind.IsLaboratory;
                                thirdKind.IsOwner = currentTarget == EnumHelperPV.StringValueOf(Common.Third.ThirdKinds.OWNER) || thirdKind.IsOwner;
                                thirdKind.IsEffluentProducerReceiver = currentTarget == EnumHelperPV.StringValueOf(Common.Third.ThirdKinds.EFFLUENT_PRODUCER_RECEIVER) || thirdKind.IsEffluentProducerReceiver;
                            }
                        }
                    }

                    // Completing the scope is what makes the work inside count. When the result
                    // already holds violations, the scope is disposed uncompleted and its
                    // transaction is rolled back.
                    if (!businessResult.HasViolations())
                        transactionScope.Complete();
                }
                finally
                {
                    DalHelper.DisposeConnectLocal(connectLocal, connect);
                }
            }
            return thirdKind;
        }

        /// <summary>
        /// Batch form for lookups: one query fetches the kind rows of every third in the collection
        /// through a table-valued parameter. The flags are set on the LookupThird objects
        /// themselves, so the collection returned in Value is the same instance that was passed in.
        /// A third with no kind rows keeps whatever ThirdKind it already had, possibly null. Value
        /// is assigned only when the session reports success.
        /// </summary>
        public static BusinessResult<LookupThirdCollection> LoadThirdKinds(LookupThirdCollection thirds, Progiciel.Data.Connect connect)
        {
            BusinessResult<LookupThirdCollection> businessResult = new BusinessResult<LookupThirdCollection>();

            // The session binds the caller's connection to businessResult. Complete is called
            // below only on success, so any failure leaves its transaction uncompleted.
            using (DataAccessSession<SqlDataExceptionHandlerThird<Common.Third.Third>> dataAccessSession = new DataAccessSession<SqlDataExceptionHandlerThird<Common.Third.Third>>(connect, businessResult))
            {
                string query = @"SELECT ThirdKindId, ThirdId
                                    FROM PV.Third_ThirdKind 
                                    WHERE PV.Third_ThirdKind.ThirdId IN (SELECT Id FROM @ThirdIds)
                                    AND PV.Third_ThirdKind.DomainId = @DomainId;";

                using (DataAccessCommand command = dataAccessSession.CreateSqlCommand(query))
                {
                    //------- Paramètre de l'instruction SQL --------
                    command.SetParam("@DomainId", SqlQueryService.GetCurrentDomainId());
                    // Every id of the collection goes into the @ThirdIds table parameter. An empty
                    // collection yields an empty table, no rows and an unchanged collection.
                    command.Parameters.Add(SqlQueryService.CreateGuidTableParameter("@ThirdIds", thirds.Select(x => x.Id)));
                    //-----------------------------------------------

                    using (DataAccessReaderResult dataAccessReaderResult = command.ExecuteReader())
                    {
                        while (dataAccessReaderResult.Read())
                        {
                            Guid thirdId = dataAccessReaderResult.GetGuidValue("ThirdId");
                            string currentTarget = dataAccessReaderResult.GetValue<int>("ThirdKindId").ToString(CultureInfo.InvariantCulture);
                            // Each ThirdId read comes from the ids that were sent, so First finds
                            // a match. If the collection holds the same id twice, only the first
                            // object with that id receives the flags.
                            LookupThird third = thirds.First(x => x.Id.IsEqual(thirdId));
                            // The ThirdKind is created only when a row for the third arrives.
                            // Thirds without rows are therefore not given an all-false object
                            // here, unlike in the single-third overload.
                            if (third.ThirdKind == null)
                            {
                                third.ThirdKind = new ThirdKind();
                            }
                            // This is the same OR accumulation as in the single-third overload:
                            // each row can only set a flag, never clear one already set by an
                            // earlier row of the same third.
                            third.ThirdKind.IsClient = currentTarget == EnumHelperPV.StringValueOf(ThirdKinds.CLIENT) || third.ThirdKind.IsClient;
                            third.ThirdKind.IsSupplier = currentTarget == EnumHelperPV.StringValueOf(ThirdKinds.SUPPLIER) || third.ThirdKind.IsSupplier;
                            third.ThirdKind.IsWorkProvider = currentTarget == EnumHelperPV.StringValueOf(ThirdKinds.WORK_PROVIDER) || third.ThirdKind.IsWorkProvider;
                            third.ThirdKind.IsServiceProvider = currentTarget == EnumHelperPV.StringValueOf(ThirdKinds.SERVICE_PROVIDER) || third.ThirdKind.IsServiceProvider;
                            third.ThirdKind.IsEquipmentSupplier = currentTarget == EnumHelperPV.StringValueOf(ThirdKinds.EQUIPMENT_SUPPLIER) || third.ThirdKind.IsEquipmentSupplier;
                            third.ThirdKind.IsLaboratory = currentTarget == EnumHelperPV.StringValueOf(ThirdKinds.LABORATORY) || third.ThirdKind.IsLaboratory;
                            third.ThirdKind.IsOwner = currentTarget == EnumHelperPV.StringValueOf(ThirdKinds.OWNER) || third.ThirdKind.IsOwner;
                            third.ThirdKind.IsEffluentProducerReceiver = currentTarget == EnumHelperPV.StringValueOf(ThirdKinds.EFFLUENT_PRODUCER_RECEIVER) || third.ThirdKind.IsEffluentProducerReceiver;
                        }
                    }
                }

                if (businessResult.IsSuccess)
                {
                    dataAccessSession.Complete();
                    businessResult.Value = thirds;
                }
            }
            return businessResult;
        }

        /// <summary>
        /// Removes every PV.Third_ThirdKind row of the given thirds in the current domain.
        /// UpdateThird calls it right before AddThirdKinds so the stored kinds end up matching the
        /// flags exactly. DeleteThirds calls it before the third rows are deleted.
        /// </summary>
        private static void DeleteThirdKinds(List<Guid> thirdIds, Progiciel.Data.Connect connect, BusinessResult businessResult)
        {
            ParameterHelper.CheckNullParameter(thirdIds, "thirdIds");
            ParameterHelper.CheckNullParameter(connect, "connect");

            if (businessResult == null)
            {
                businessResult = new BusinessResult();
            }

            // An empty id list returns at once, without opening a scope or touching the database.
            if (thirdIds.Count == 0)
            {
                return;
            }

            using (TransactionScope transactionScope = TransactionScopeHelper.GetNewTransactionScope())
            {
                Progiciel.Data.Connect connectLocal = DalHelper.GetConnectLocal(connect);

                try
                {
                    string query = @"DELETE PV.Third_ThirdKind 
                                                FROM PV.Third_ThirdKind 
                                                WHERE PV.Third_ThirdKind.ThirdId IN (SELECT Id FROM @thirdIds) 
                                                AND PV.Third_ThirdKind.DomainId = @DomainId;";

                    using (SqlCommand command = connectLocal.CreateSqlCommand(query))
                    {
                        //------- Paramètre de l'instruction SQL --------
                        command.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
                        command.Parameters.Add(SqlQueryService.CreateGuidTableParameter("@thirdIds", thirdIds));
                        //-----------------------------------------------

                        command.ExecuteNonQuery();
                    }

                    if (!businessResult.HasViolations())
                        transactionScope.Complete();
                }
                finally
                {
                    DalHelper.DisposeConnectLocal(connectLocal, connect);
                }
            }
        }
        private static void AddThirdKinds(Guid thirdId, ThirdKind thirdKind, Progiciel.Data.Connect connect, BusinessResult businessResult)
        {
            ParameterHelper.CheckNullParameter(thirdId, "thirdId");
            ParameterHelper.CheckNullParameter(thirdKind, "thirdKind");
            ParameterHelper.CheckNullParameter(connect, "connect");

            if (businessResult == null)
            {
                businessResult = new BusinessResult();
            }

            string query = string.Empty;
            string queryPart1 = @" INSERT INTO PV.Third_ThirdKind 
                                                    (ThirdKindId, ThirdId, DomainId )
                                                VALUES (";
            // Each statement is queryPart1, the kind id, then queryPart2, so the pieces close into
            // a full VALUES list made of the kind id, @ThirdId and @DomainId.
            string queryPart2 = @", @ThirdId, @DomainId); ";

            if (thirdKind.IsClient)
            {
                query = query + queryPart1 + EnumHelperPV.StringValueOf(ThirdKinds.CLIENT) + queryPart2;
            }
            if (thirdKind.IsSupplier)
            {
                query = query + queryPart1 + EnumHelperPV.StringValueOf(ThirdKinds.SUPPLIER) + queryPart2;
            }
            if (thirdKind.IsWorkProvider)
            {
                query = query + queryPart1 + EnumHelperPV.StringValueOf(ThirdKinds.WORK_PROVIDER) + queryPart2;
            }
            if (thirdKind.IsServiceProvider)
            {
                query = query + queryPart1 + EnumHelperPV.StringValueOf(ThirdKinds.SERVICE_PROVIDER) + queryPart2;
            }
            if (thirdKind.IsEquipmentSupplier)
            {
                query = query + queryPart1 + EnumHelperPV.StringValueOf(ThirdKinds.EQUIPMENT_SUPPLIER) + queryPart2;
            }
            if (thirdKind.IsLaboratory)
            {
                query = query + queryPart1 + EnumHelperPV.StringValueOf(ThirdKinds.LABORATORY) + queryPart2;
            }
            if (thirdKind.IsOwner)
            {
                query = query + queryPart1 + EnumHelperPV.StringValueOf(ThirdKinds.OWNER) + queryPart2;
            }
            if (thirdKind.IsEffluentProducerReceiver)
            {
                query = query + queryPart1 + EnumHelperPV.StringValueOf(ThirdKinds.EFFLUENT_PRODUCER_RECEIVER) + queryPart2;
            }

            // With no flag set the text stays empty. Returning here avoids sending an empty
            // command, and the third simply has no kind rows.
            if (string.IsNullOrEmpty(query))
            {
                return;
            }

            using (TransactionScope transactionScope = TransactionScopeHelper.GetNewTransactionScope())
            {
                Progiciel.Data.Connect connectLocal = DalHelper.GetConnectLocal(connect);

                try
                {
                    using (SqlCommand command = connectLocal.CreateSqlCommand(query))
                    {
                        //------- Paramètre de l'instruction SQL --------
                        command.Parameters.Clear();
                        command.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
                        command.Parameters.Add(SqlQueryService.CreateGuidParameter("@ThirdId", thirdId));
                        //-----------------------------------------------

                        command.ExecuteNonQuery();
                    }

                    if (!businessResult.HasViolations())
                        transactionScope.Complete();
                }
                finally
                {
                    DalHelper.DisposeConnectLocal(connectLocal, connect);
                }
            }
        }
        #endregion

        #region UserRoles
        /// <summary>
        /// Returns every role of the given directory kind in the current domain, each marked with
        /// whether this third is linked to it, rather than only the linked roles. It opens its own
        /// connection instead of taking one from the caller. On SqlException the error is analysed
        /// into businessResult and null is returned; otherwise the list is not null, though it may
        /// be empty.
        /// </summary>
        public static List<UserRole> LoadUserRoles(Guid thirdId, Common.DirectoryKind directoryKind, BusinessResult businessResult)
        {
            //----- Vérification des données en entrée -----
            ParameterHelper.CheckNullParameter(thirdId, "thirdId");
            ParameterHelper.CheckNullParameter(directoryKind, "directoryKind");
            // businessResult must be supplied here, unlike in most methods of this class, because
            // the catch block writes the analysed SQL error into it.
            ParameterHelper.CheckNullParameter(businessResult, "businessResult");
            //----------------------------------------------

            List<UserRole> userRoles = null;
            using (Progiciel.Data.Connect connectLocal = new Progiciel.Data.Connect())
            {
                connectLocal.Open();

                try
                {
                    // The third and domain conditions sit in the ON clause of the LEFT OUTER JOIN,
                    // not in WHERE. Roles without a link row for this third are therefore still
                    // returned, with ThirdId NULL. Moving those conditions to WHERE would drop
                    // every unlinked role.
                    string query = @"SELECT PV.UserRole.Id as UserRoleId,
                                                     PV.UserRole_Third.ThirdId as ThirdId, 
                                                     PV.UserRole.UserRoleKindCode as UserRoleKindCode,
                                                     PV.UserRole.IsSystem as IsSystem
                                                  FROM PV.UserRole
                                                  LEFT OUTER JOIN PV.UserRole_Third ON (PV.UserRole_Third.UserRoleId = PV.UserRole.Id AND PV.UserRole_Third.ThirdId = @ThirdId AND PV.UserRole_Third.DomainId = @DomainId)
                                                  WHERE PV.UserRole.UserRoleKindCode = @Directory
                                                  AND PV.UserRole.DomainId = @DomainId;";

                    using (SqlCommand command = connectLocal.CreateSqlCommand(query))
                    {
                        //------- Paramètre de l'instruction SQL --------
                        command.Parameters.Clear();
                        command.Parameters.Add(SqlQueryService.CreateGuidParameter("@ThirdId", thirdId));
                        command.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
                        command.Parameters.Add(SqlQueryService.CreateStringParameter("@Directory", EnumHelperPV.StringValueOf(directoryKind)));
                        //-----------------------------------------------

                        using (SqlDataReader myReader = command.ExecuteReader())
                        {
                            userRoles = new List<UserRole>();
                            while (myReader.Read())
                            {
                                UserRole userRole = new UserRole();
                                userRole.Id = SqlQueryService.GetGuidFromDataReader(myReader, "UserRoleId");
                                // A role reached only through the outer join has no ThirdId. The
                                // code treats Guid.Empty as that case and marks the role 0 (not
                                // affected), while a linked role gets 1. AddUserRoles later
                                // inserts links only for roles marked 1.
                                userRole.IsAffected = SqlQueryService.GetGuidFromDataReader(myReader, "ThirdId") == Guid.Empty ? (short)0 : (short)1;
                                // UserRoleKindCode is stored as the string value of the enum
                                // member and is parsed back into UserRoleKinds here.
                                userRole.UserRoleKindCode = EnumHelperPV.EnumValueOf<Common.Right.UserRoleKinds>(SqlQueryService.GetStringFromDataReader(myReader, "UserRoleKindCode"));
                                userRole.IsSystem = SqlQueryService.GetSmallIntFromDataReader(myReader, "IsSystem");
                                userRoles.Add(userRole);
                            }
                        }
                    }
                }
                catch (SqlException exception)
                {
                    SqlDataExceptionHandlerThird<Common.Third.Third> dataExceptionHandler = new SqlDataExceptionHandlerThird<Common.Third.Third>();
                    dataExceptionHandler.Analyze(exception, businessResult);
                    userRoles = null;
                    return userRoles;
                }
            }

            return userRoles;
        }

        /// <summary>
        /// Removes all PV.UserRole_Third links of the given thirds in the current domain; the roles
        /// themselves are kept. An empty list returns without touching the database.
        /// UpdateUserRoles uses this method as the first half of its replace.
        /// </summary>
        public static void DeleteUserRoles(List<Guid> thirdIds, Progiciel.Data.Connect connect, BusinessResult businessResult)
        {
            ParameterHelper.CheckNullParameter(thirdIds, "thirdIds");
            ParameterHelper.CheckNullParameter(connect, "connect");

            if (businessResult == null)
            {
                businessResult = new BusinessResult();
            }

            if (thirdIds.Count == 0)
            {
                return;
            }

            using (TransactionScope transactionScope = TransactionScopeHelper.GetNewTransactionScope())
            {
                Progiciel.Data.Connect connectLocal = DalHelper.GetConnectLocal(connect);

                try
                {
                    string query = @"DELETE PV.UserRole_Third
                                            WHERE PV.UserRole_Third.ThirdId IN (SELECT Id FROM @ThirdIds)
                                            AND PV.UserRole_Third.DomainId = @DomainId;";
                    using (SqlCommand command = connectLocal.CreateSqlCommand(query))
                    {
                        //------- Paramètre de l'instruction SQL --------
                        command.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
                        command.Parameters.Add(SqlQueryService.CreateGuidTableParameter("@ThirdIds", thirdIds));
                        //-----------------------------------------------

                        command.ExecuteNonQuery();
                    }

                    if (!businessResult.HasViolations())
                        transactionScope.Complete();
                }
                finally
                {
                    DalHelper.DisposeConnectLocal(connectLocal, connect);
                }
            }
        }

        /// <summary>
        /// Inserts one PV.UserRole_Third link per role whose IsAffected is 1, with one command per
        /// role; null entries and roles marked 0 are skipped. It does not remove existing links, so
        /// calling it without a prior delete can try to add a link that already exists. An empty
        /// list still opens and completes a scope without running any command.
        /// </summary>
        private static void AddUserRoles(Guid thirdId, List<UserRole> userRoles, Progiciel.Data.Connect connect, BusinessResult businessResult)
        {
            ParameterHelper.CheckNullParameter(userRoles, "userRoles");
            ParameterHelper.CheckNullParameter(connect, "connect");

            if (businessResult == null)
            {
                businessResult = new BusinessResult();
            }

            using (TransactionScope transactionScope = TransactionScopeHelper.GetNewTransactionScope())
            {
                Progiciel.Data.Connect connectLocal = DalHelper.GetConnectLocal(connect);

                try
                {
                    string query = @"INSERT INTO PV.UserRole_Third (ThirdId, UserRoleId, DomainId)
                                    VALUES (@ThirdId, @UserRoleId, @DomainId);";

                    foreach (UserRole userRole in userRoles)
                    {
                        if (userRole != null && userRole.IsAffected == 1)
                        {
                            using (SqlCommand command = connectLocal.CreateSqlCommand(query))
                            {
                                //------- Paramètre de l'instruction SQL --------
                                command.Parameters.Clear();
                                command.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
                                command.Parameters.Add(SqlQueryService.CreateGuidParameter("@ThirdId", thirdId));
                                command.Parameters.Add(SqlQueryService.CreateGuidParameter("@UserRoleId", userRole.Id));
                                //-----------------------------------------------

                                command.ExecuteNonQuery();
                            }
                        }
                    }

                    if (!businessResult.HasViolations())
                        transactionScope.Complete();
                }
                finally
                {
                    DalHelper.DisposeConnectLocal(connectLocal, connect);
                }
            }
        }

        /// <summary>
        /// Replaces the role links of one third inside one scope: all its links are deleted, then
        /// the roles marked affected are inserted. For example, with roles A (1), B (0) and C (1),
        /// the third ends up linked to A and C only, whatever it was linked to before. The insert
        /// is skipped if the delete recorded violations, and the scope then rolls both back.
        /// </summary>
        private static void UpdateUserRoles(Guid thirdId, List<UserRole> userRoles, Progiciel.Data.Connect connect, BusinessResult businessResult)
        {
            //----- Vérification des données en entrée -----
            ParameterHelper.CheckNullParameter(thirdId, "thirdId");
            ParameterHelper.CheckNullParameter(userRoles, "userRoles");
            ParameterHelper.CheckNullParameter(connect, "connect");
            //----------------------------------------------

            if (businessResult == null)
            {
                businessResult = new BusinessResult();
            }

            using (TransactionScope transactionScope = TransactionScopeHelper.GetNewTransactionScope())
            {
                Progiciel.Data.Connect connectLocal = DalHelper.GetConnectLocal(connect);

                try
                {
                    // connectLocal is passed down so the delete and the insert run on the same
                    // connection within this scope.
                    ThirdDalService.DeleteUserRoles(new List<Guid>() { thirdId }, connectLocal, businessResult);

                    if (!businessResult.HasViolations())
                        ThirdDalService.AddUserRoles(thirdId, userRoles, connectLocal, businessResult);

                    if (!businessResult.HasViolations())
                        transactionScope.Complete();
                }
                finally
                {
                    DalHelper.DisposeConnectLocal(connectLocal, connect);
                }
            }
        }

        #endregion

        #region Third
        /// <summary>
        /// Builds the key description of the PV.Third row (column Id, value as a string) and hands
        /// it to CommonDalService.LockRecord together with the caller's connection and result.
        /// UpdateThird calls this instead of rewriting the row when core infos are not part of the
        /// update.
        /// </summary>
        protected static void LockThird(Guid thirdId, Progiciel.Data.Connect connect, BusinessResult businessResult)
        {
            CommonDalService commonDalService = new CommonDalService();

            List<TableKeyColumn> tableKeyColumns = new List<TableKeyColumn>()
            {
                new TableKeyColumn()
                {
                    Name = "Id"
                    , Value = thirdId.ToString()
                }
            };

            commonDalService.LockRecord("PV.Third", tableKeyColumns, connect, businessResult);
        }

        /// <summary>
        /// Creates a third in a fixed order: the aspect when needed, the PV.Third row, its kind
        /// rows, then, when a user is attached, the directory user and role links, and finally the
        /// per-farm-group rights. The scope is completed when the result has no ERROR-level
        /// violations, so lower-level violations do not roll the insert back, unlike in most
        /// methods here, which check for any violation. A SqlException is analysed against the
        /// third and leaves the scope uncompleted.
        /// </summary>
        protected static void AddThird(Common.Third.Third third, Progiciel.Data.Connect connect, BusinessResult businessResult)
        {
            //----- Vérification des données en entrée -----
            ParameterHelper.CheckNullParameter(third, "third");
            ParameterHelper.CheckNullParameter(connect, "connect");
            //----------------------------------------------

            if (businessResult == null)
            {
                businessResult = new BusinessResult();
            }

            // Unlike most scopes in this class, this one takes its option from
            // DalHelper.GetTransactionScopeOption(connect). How it relates to a transaction
            // already running is therefore decided from the connection passed in.
            using (TransactionScope transactionScope = TransactionScopeHelper.GetNewTransactionScope(DalHelper.GetTransactionScopeOption(connect)))
            {
                Progiciel.Data.Connect connectLocal = DalHelper.GetConnectLocal(connect);

                // RegionLevel2LocationId and CountryLocationId are not passed in; they are
                // resolved inside the INSERT from @RegionCode and @CountryCode. The region lookup
                // reads the PV.RegionLevel2 rows of @LanlavikDomainId, not those of the current
                // domain. When no row matches, the subquery yields NULL and the column is stored
                // as NULL. When more than one row matches, SQL Server raises an error and the
                // catch below analyses it.
                string query = @" INSERT INTO PV.Third (Id, DomainId, UserId, FirstName, Name, NationalIdentification, Address,
                                                        AddressComplement, Region, CityId, CityCode, RegionLevel2LocationId, CountryLocationId, 
                                                        PostOfficeCityId, PostalCode, PostalCodeCityId, PostOfficeNumber, PostOfficePostalCode, PostOfficePostalCodeCityId, 
                                                        PostOfficeCity, PostOfficeCedex, Telephone, MobilePhone, Fax, EmailAddress, 
                                                        UrlAddress, Comment, ImageId, HasAllFarmGroupRights, AspectId, Code)
                                    VALUES (@ThirdId, @DomainId, @UserId, @FirstName, @Name, @NationalIdentification, @Address,
                                            @AddressComplement, @Region, @CityId, @CityCode,
                                                                        (SELECT PV.RegionLevel2.LocationId
                                                                            FROM PV.RegionLevel2
                                                                            INNER JOIN PV_System.RegionLevel1 ON PV_System.RegionLevel1.LocationId = PV.RegionLevel2.RegionLevel1LocationId
                                                                            INNER JOIN PV_System.Country ON PV_System.Country.LocationId = PV_System.RegionLevel1.CountryLocationId
                                                                            WHERE PV.RegionLevel2.Code = @RegionCode
                                                                            AND PV_System.Country.Code = @CountryCode
                                                                            AND PV.RegionLevel2.DomainId = @LanlavikDomainId),
                                                                        (SELECT PV_System.Country.LocationId
                                                                            FROM PV_System.Country
                                                                            WHERE PV_System.Country.Code = @CountryCode),
                                                                        @PostOfficeCityId,
                                            @PostalCode, @PostalCodeCityId, @PostOfficeNumber, @PostOfficePostalCode, @PostOfficePostalCodeCityId, 
                                            @PostOfficeCity, @PostOfficeCedex, @Telephone, @MobilePhone, @Fax, @EmailAddress, 
                                            @UrlAddress, @Comment, @ImageId, @HasAllFarmGroupRights, @AspectId, @Code);";

                try
                {
                    // The aspect is saved before the third row because the row stores AspectId.
                    // AddThirdAspect may create a new aspect and assign it to
                    // third.ThirdDescription.Aspect, so the @AspectId parameter built below
                    // already sees that new id. Owners and effluent producer/receivers get an
                    // aspect even when none was given; other thirds get one only when it was
                    // supplied.
                    if (third.ThirdDescription.ThirdKind.IsOwner || third.ThirdDescription.ThirdKind.IsEffluentProducerReceiver || third.ThirdDescription.Aspect != null)
                    {
                        businessResult.Merge(AddThirdAspect(connectLocal, third));
                    }

                    using (SqlCommand command = connectLocal.CreateSqlCommand(query))
                    {
                        //------- Paramètre de l'instruction SQL --------
                        command.Parameters.Clear();
                        command.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
                        command.Parameters.Add(SqlQueryService.CreateLanlavikDomainIdParameter("@LanlavikDomainId"));
                        command.Parameters.Add(SqlQueryService.CreateGuidParameter("@ThirdId", third.Id));
                        command.Parameters.Add(SqlQueryService.CreateNullableGuidParameter("@UserId", third.ThirdDescription.UserId));
                        command.Parameters.Add(SqlQueryService.CreateStringParameter("@FirstName", third.ThirdDescription.FirstName));
                        command.Parameters.Add(SqlQueryService.CreateStringParameter("@Name", third.ThirdDescription.Name));
                        command.Parameters.Add(SqlQueryService.CreateStringParameter("@NationalIdentification", third.ThirdDescription.NationalIdentification));
                        command.Parameters.Add(SqlQueryService.CreateStringParameter("@Address", third.ThirdDescription.PostalAddress.Address));
                        command.Parameters.Add(SqlQueryService.CreateStringParameter("@AddressComplement", third.ThirdDescription.PostalAddress.AddressComplement));
                        command.Parameters.Add(SqlQueryService.CreateStringParameter("@Region", third.ThirdDescription.PostalAddress.Region));
                        command.Parameters.Add(SqlQueryService.CreateStringParameter("@RegionCode", third.ThirdDescription.PostalAddress.RegionCode));
                        command.Parameters.Add(SqlQueryService.CreateStringParameter("@CountryCode", third.ThirdDescription.PostalAddress.CountryCodeISO));
                        command.Parameters.Add(SqlQueryService.CreateStringParameter("@City", third.ThirdDescription.PostalAddress.City));
                        command.Parameters.Add(SqlQueryService.CreateStringParameter("@CityCode", third.ThirdDescription.PostalAddress.CityCode));
                        // An empty or null id string is stored as NULL. Any other string is parsed
                        // with new Guid, which throws FormatException before the command runs when
                        // the string is not a valid Guid. The same rule applies to the other city
                        // id fields below.
                        command.Parameters.Add(SqlQueryService.CreateNullableGuidParameter("@CityId", string.IsNullOrEmpty(third.ThirdDescription.PostalAddress.CityId) ? (Guid?)null : new Guid(third.ThirdDescription.PostalAddress.CityId)));
                        command.Parameters.Add(SqlQueryService.CreateStringParameter("@PostalCode", third.ThirdDescription.PostalAddress.PostalCode));
                        command.Parameters.Add(SqlQueryService.CreateNullableGuidParameter("@PostalCodeCityId", string.IsNullOrEmpty(third.ThirdDescription.PostalAddress.PostalCodeCityId) ? (Guid?)null : new Guid(third.ThirdDescription.PostalAddress.PostalCodeCityId)));
                        command.Parameters.Add(SqlQueryService.CreateStringParameter("@PostOfficeCity", third.ThirdDescription.PostalAddress.PostOfficeCity));
                        command.Parameters.Add(SqlQueryService.CreateNullableGuidParameter("@PostOfficeCityId", string.IsNullOrEmpty(third.ThirdDescription.PostalAddress.PostOfficeCityId) ? (Guid?)null : new Guid(third.ThirdDescription.PostalAddress.PostOfficeCityId)));
                        command.Parameters.Add(SqlQueryService.CreateStringParameter("@PostOfficePostalCode", third.ThirdDescription.PostalAddress.PostOfficePostalCode));
                        command.Parameters.Add(SqlQueryService.CreateNullableGuidParameter("@PostOfficePostalCodeCityId", string.IsNullOrEmpty(third.ThirdDescription.PostalAddress.PostOfficePostalCodeCityId) ? (Guid?)null : new Guid(third.ThirdDescription.PostalAddress.PostOfficePostalCodeCityId)));
                        command.Parameters.Add(SqlQueryService.CreateStringParameter("@PostOfficeNumber", third.ThirdDescription.PostalAddress.PostOfficeNumber));
                        command.Parameters.Add(SqlQueryService.CreateStringParameter("@PostOfficeCedex", third.ThirdDescription.PostalAddress.PostOfficeCedex));
                        command.Parameters.Add(SqlQueryService.CreateStringParameter("@Telephone", third.ThirdDescription.Telephone));
                        command.Parameters.Add(SqlQueryService.CreateStringParameter("@MobilePhone", third.ThirdDescription.MobilePhone));
                        command.Parameters.Add(SqlQueryService.CreateStringParameter("@Fax", third.ThirdDescription.Fax));
                        command.Parameters.Add(SqlQueryService.CreateStringParameter("@EmailAddress", third.ThirdDescription.Email));
                        command.Parameters.Add(SqlQueryService.CreateStringParameter("@UrlAddress", third.ThirdDescription.UrlAddress));
                        command.Parameters.Add(SqlQueryService.CreateStringParameter("@Comment", third.ThirdDescription.Comment));
                        command.Parameters.Add(SqlQueryService.CreateNullableGuidParameter("@ImageId", third.ThirdDescription.ImageId));
                        // HasAllFarmGroupRights is sent as an int parameter. The farm-group
                        // methods below read 1 as a third that has every farm group and 0 as one
                        // whose groups are listed in PV.Third_FarmGroup.
                        command.Parameters.Add(SqlQueryService.CreateIntParameter("@HasAllFarmGroupRights", third.ThirdDescription.HasAllFarmGroupRights));
                        command.Parameters.Add(SqlQueryService.CreateNullableGuidParameter("@AspectId", third.ThirdDescription.Aspect == null ? (Guid?)null : third.ThirdDescription.Aspect.Id));
                        command.Parameters.Add(SqlQueryService.CreateStringParameter("@Code", third.ThirdDescription.Code));
                        //-----------------------------------------------

                        command.ExecuteNonQuery();

                        // Kind rows go in after the third row exists and on the same connection,
                        // so they fall in the same scope and are rolled back with it.
                        ThirdDalService.AddThirdKinds(third.Id, third.ThirdDescription.ThirdKind, connectLocal, businessResult);

                        // The user work starts at core infos and adds specific infos only if at
                        // least one role is marked affected. For example, a user whose roles are
                        // all 0 is created or updated in the directory, but UpdateUser then
                        // neither recomputes IsRoot nor writes role links.
                        if (!businessResult.HasViolations() && third.AttachedUser != null)
                        {
                            UserInfoLevels userInfoLevels = UserInfoLevels.UserCoreInfos;
                            foreach (UserRole userRole in third.AttachedUser.Roles)
                            {
                                if (userRole.IsAffected == 1)
                                {
                                    userInfoLevels |= UserInfoLevels.UserSpecificInfos;
                                    break;
                                }
                            }

                            ThirdDalService.UpdateUser(userInfoLevels, third, connectLocal, businessResult);

                            // Per-group rows are written only when the third does not have all
                            // farm groups and a collection was given. This sits inside the
                            // attached-user block, so a third added without a user gets no
                            // PV.Third_FarmGroup rows from this method.
                            if (!businessResult.HasViolations() && third.FarmGroupRights != null && third.ThirdDescription.HasAllFarmGroupRights == 0)
                            {
                                ThirdDalService.AddThirdFarmGroupRights(third.Id, third.FarmGroupRights, connectLocal, businessResult);
                            }
                        }
                    }

                    // Only ERROR-level violations block completion here; warnings and other lower
                    // levels let the insert commit.
                    if (!businessResult.HasViolations(BusinessViolationLevel.ERROR))
                    {
                        transactionScope.Complete();
                    }
                }
                catch (SqlException exception)
                {
                    // The SQL error is mapped onto the third entity in businessResult. The scope
                    // is disposed uncompleted, so every write above is rolled back.
                    SqlDataExceptionHandlerThird<Common.Third.Third> dataExceptionHandler = new SqlDataExceptionHandlerThird<Common.Third.Third>();
                    dataExceptionHandler.Analyze(exception, third, businessResult);
                }
                finally
                {
                    DalHelper.DisposeConnectLocal(connectLocal, connect);
                }
            }
        }
        /// <summary>
        /// Rewrites the PV.Third row of an existing third and returns its own result, which the
        /// caller merges. It runs no scope of its own and relies on the caller's connection and
        /// transaction. The Code column is rewritten only for thirds that also exist in PV.Company;
        /// for other thirds the stored Code is left as it is.
        /// </summary>
        private static BusinessResult UpdateThirdTable(ConnectBase connectLocal, Common.Third.Third third)
        {
            bool thirdIsCompany = false;
            BusinessResult businessResult = new BusinessResult();

            // IF EXISTS returns a literal 1 or 0, which is an int, so the scalar can be cast to
            // int directly.
            string query = @"  IF EXISTS (SELECT * FROM PV.Company WHERE PV.Company.CompanyId = @ThirdId AND PV.Company.DomainId = @DomainId) 
                                                    SELECT 1 
                                                ELSE
                                                    SELECT 0 ;";

            using (SqlCommand command = connectLocal.CreateSqlCommand(query))
            {
                //------- Paramètre de l'instruction SQL --------
                command.Parameters.Clear();
                command.Parameters.Add(SqlQueryService.CreateGuidParameter("@ThirdId", third.Id));
                command.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
                //-----------------------------------------------

                thirdIsCompany = (int)command.ExecuteScalar() == 1;
            }

            // Region and country location ids are recomputed from the codes, as in AddThird.
            // Changing only the country code therefore also changes CountryLocationId, and it sets
            // RegionLevel2LocationId to NULL if the region code has no match under the new
            // country.
            query = @"UPDATE 
                                        PV.Third
                                    SET 
                                        PV.Third.UserId = @UserId,
                                        PV.Third.FirstName = @FirstName,
                                        PV.Third.Name = @Name,
                                        PV.Third.NationalIdentification = @NationalIdentification,
                                        PV.Third.Address = @Address,
                                        PV.Third.AddressComplement = @AddressComplement,
                                        PV.Third.Region = @Region,
                                        PV.Third.RegionLevel2LocationId = (SELECT   PV.RegionLevel2.LocationId
                                                                            FROM    PV.RegionLevel2
                                                                        INNER JOIN  PV_System.RegionLevel1 ON PV_System.RegionLevel1.LocationId = PV.RegionLevel2.RegionLevel1LocationId
                                                                        INNER JOIN  PV_System.Country ON PV_System.Country.LocationId = PV_System.RegionLevel1.CountryLocationId
                                                                            WHERE   PV.RegionLevel2.Code = @RegionCode
                                                                                AND PV_System.Country.Code = @CountryCode
                                                                                AND PV.RegionLevel2.DomainId = @LanlavikDomainId),
                                        PV.Third.CountryLocationId = (SELECT    PV_System.Country.LocationId
                                                                        FROM    PV_System.Country
                                                                        WHERE   PV_System.Country.Code = @CountryCode),
                                        PV.Third.CityId = @CityId,
                                        PV.Third.CityCode = @CityCode,
                                        PV.Third.PostalCode = @PostalCode,
                                        PV.Third.PostalCodeCityId = @PostalCodeCityId,
                                        PV.Third.PostOfficeNumber = @PostOfficeNumber,
                                        PV.Third.PostOfficePostalCode = @PostOfficePostalCode,
                                        PV.Third.PostOfficePostalCodeCityId = @PostOfficePostalCodeCityId,
                                        PV.Third.PostOfficeCity = @PostOfficeCity,
                                        PV.Third.PostOfficeCityId = @PostOfficeCityId,
                                        PV.Third.PostOfficeCedex = @PostOfficeCedex,
                                        PV.Third.Telephone = @Telephone, 
                                        PV.Third.MobilePhone = @MobilePhone, 
                                        PV.Third.Fax = @Fax, 
                                        PV.Third.EmailAddress = @EmailAddress, 
                                        PV.Third.UrlAddress = @UrlAddress, 
                                        PV.Third.Comment = @Comment,
                                        PV.Third.ImageId = @ImageId,
                                        PV.Third.HasAllFarmGroupRights = @HasAllFarmGroupRights,
                                        PV.Third.AspectId = @AspectId ";

            // The SET list is built in pieces so that Code is included only for companies. The
            // @Code parameter is added under the same test below, which keeps the text and its
            // parameters in step.
            if (thirdIsCompany)
            {
                query += ", PV.Third.Code = @Code ";
            }

            // The WHERE clause is appended last, after the optional Code assignment, so the SET
            // list stays one comma-separated block.
            query += @"  WHERE 
                                            PV.Third.DomainId = @DomainId
                                        AND PV.Third.Id = @ThirdId; ";

            using (SqlCommand command = connectLocal.CreateSqlCommand(query))
            {
                //------- Paramètre de l'instruction SQL --------
                command.Parameters.Clear();
                command.Parameters.Add(SqlQueryService.CreateGuidParameter("@ThirdId", third.Id));
                command.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
                command.Parameters.Add(SqlQueryService.CreateNullableGuidParameter("@UserId", third.ThirdDescription.UserId));
                command.Parameters.Add(SqlQueryService.CreateStringParameter("@FirstName", third.ThirdDescription.FirstName));
                command.Parameters.Add(SqlQueryService.CreateStringParameter("@Name", third.ThirdDescription.Name));
                command.Parameters.Add(SqlQueryService.CreateStringParameter("@NationalIdentification", third.ThirdDescription.NationalIdentification));
                command.Parameters.Add(SqlQueryService.CreateStringParameter("@Address", third.ThirdDescription.PostalAddress.Address));
                command.Parameters.Add(SqlQueryService.CreateStringParameter("@AddressComplement", third.ThirdDescription.PostalAddress.AddressComplement));
                command.Parameters.Add(SqlQueryService.CreateStringParameter("@Region", third.ThirdDescription.PostalAddress.Region));
                command.Parameters.Add(SqlQueryService.CreateStringParameter("@RegionCode", third.ThirdDescription.PostalAddress.RegionCode));
                command.Parameters.Add(SqlQueryService.CreateStringParameter("@CountryCode", third.ThirdDescription.PostalAddress.CountryCodeISO));
                command.Parameters.Add(SqlQueryService.CreateStringParameter("@CityCode", third.ThirdDescription.PostalAddress.CityCode));
                command.Parameters.Add(SqlQueryService.CreateNullableGuidParameter("@CityId", string.IsNullOrEmpty(third.ThirdDescription.PostalAddress.CityId) ? (Guid?)null : new Guid(third.ThirdDescription.PostalAddress.CityId)));
                command.Parameters.Add(SqlQueryService.CreateStringParameter("@PostalCode", third.ThirdDescription.PostalAddress.PostalCode));
                command.Parameters.Add(SqlQueryService.CreateNullableGuidParameter("@PostalCodeCityId", string.IsNullOrEmpty(third.ThirdDescription.PostalAddress.PostalCodeCityId) ? (Guid?)null : new Guid(third.ThirdDescription.PostalAddress.PostalCodeCityId)));
                command.Parameters.Add(SqlQueryService.CreateStringParameter("@PostOfficeCity", third.ThirdDescription.PostalAddress.PostOfficeCity));
                command.Parameters.Add(SqlQueryService.CreateNullableGuidParameter("@PostOfficeCityId", string.IsNullOrEmpty(third.ThirdDescription.PostalAddress.PostOfficeCityId) ? (Guid?)null : new Guid(third.ThirdDescription.PostalAddress.PostOfficeCityId)));
                command.Parameters.Add(SqlQueryService.CreateStringParameter("@PostOfficePostalCode", third.ThirdDescription.PostalAddress.PostOfficePostalCode));
                command.Parameters.Add(SqlQueryService.CreateNullableGuidParameter("@PostOfficePostalCodeCityId", string.IsNullOrEmpty(third.ThirdDescription.PostalAddress.PostOfficePostalCodeCityId) ? (Guid?)null : new Guid(third.ThirdDescription.PostalAddress.PostOfficePostalCodeCityId)));
                command.Parameters.Add(SqlQueryService.CreateLanlavikDomainIdParameter("@LanlavikDomainId"));
                command.Parameters.Add(SqlQueryService.CreateStringParameter("@PostOfficeNumber", third.ThirdDescription.PostalAddress.PostOfficeNumber));
                command.Parameters.Add(SqlQueryService.CreateStringParameter("@PostOfficeCedex", third.ThirdDescription.PostalAddress.PostOfficeCedex));
                command.Parameters.Add(SqlQueryService.CreateStringParameter("@Telephone", third.ThirdDescription.Telephone));
                command.Parameters.Add(SqlQueryService.CreateStringParameter("@MobilePhone", third.ThirdDescription.MobilePhone));
                command.Parameters.Add(SqlQueryService.CreateStringParameter("@Fax", third.ThirdDescription.Fax));
                command.Parameters.Add(SqlQueryService.CreateStringParameter("@EmailAddress", third.ThirdDescription.Email));
                command.Parameters.Add(SqlQueryService.CreateStringParameter("@UrlAddress", third.ThirdDescription.UrlAddress));
                command.Parameters.Add(SqlQueryService.CreateStringParameter("@Comment", third.ThirdDescription.Comment));
                command.Parameters.Add(SqlQueryService.CreateNullableGuidParameter("@ImageId", third.ThirdDescription.ImageId));
                command.Parameters.Add(SqlQueryService.CreateIntParameter("@HasAllFarmGroupRights", third.ThirdDescription.HasAllFarmGroupRights));
                command.Parameters.Add(SqlQueryService.CreateNullableGuidParameter("@AspectId", third.ThirdDescription.Aspect == null ? (Guid?)null : third.ThirdDescription.Aspect.Id));

                if (thirdIsCompany)
                {
                    command.Parameters.Add(SqlQueryService.CreateStringParameter("@Code", third.ThirdDescription.Code));
                }
                //-----------------------------------------------

                SqlQueryService.ExecuteUpdateQuery(command, businessResult);
            }

            return businessResult;
        }

        /// <summary>
        /// Updates the parts of a third chosen by thirdInfoLevels, in this order: core data
        /// (aspect, row, kinds) or else a lock on the row; the attached user; removal of per-group
        /// rows when the third now has all farm groups; and the farm-group list. Each stage returns
        /// at the first violation, leaving the scope uncompleted so everything already written is
        /// rolled back. For example, thirdInfoLevels set to UserInfos alone locks the row, updates
        /// the user and does nothing else.
        /// </summary>
        protected static void UpdateThird(Common.Third.Third third, Common.Third.ThirdInfoLevels thirdInfoLevels, Progiciel.Data.Connect connect, BusinessResult businessResult)
        {
            //----- Vérification des données en entrée -----
            ParameterHelper.CheckNullParameter(third, "third");
            ParameterHelper.CheckNullParameter(thirdInfoLevels, "thirdInfoLevels");
            ParameterHelper.CheckNullParameter(connect, "connect");
            //----------------------------------------------

            if (businessResult == null)
            {
                businessResult = new BusinessResult();
            }

            using (TransactionScope transactionScope = TransactionScopeHelper.GetNewTransactionScope())
            {
                Progiciel.Data.Connect connectLocal = DalHelper.GetConnectLocal(connect);

                try
                {
                    // userIds stays null unless core infos are updated; in that case
                    // UpdateThirdUser receives null as the list of previously attached users.
                    List<Guid> userIds = null;

                    if ((thirdInfoLevels & ThirdInfoLevels.ThirdCoreInfos) == ThirdInfoLevels.ThirdCoreInfos)
                    {
                        if (third.ThirdDescription.ThirdKind.IsOwner || third.ThirdDescription.ThirdKind.IsEffluentProducerReceiver)
                        {
                            // Créer un aspect vide si le tiers a le type propriétaire ou producteur destinataire d'effluent
                            businessResult.Merge(ThirdDalService.AddThirdAspect(connectLocal, third));
                        }

                        // The current user ids are read before UpdateThirdTable runs, because that
                        // UPDATE overwrites Third.UserId. The list keeps the user attached before
                        // this update, which UpdateThirdUser needs when the user is detached.
                        userIds = LoadUsers(third.Id.Yield(), connectLocal, businessResult);
                        businessResult.Merge(ThirdDalService.UpdateThirdTable(connectLocal, third));
                        // Kinds are replaced, not merged: every stored kind row is deleted and
                        // only the flags set now are inserted, so a flag switched off disappears
                        // from the database.
                        ThirdDalService.DeleteThirdKinds(new List<Guid>() { third.Id }, connectLocal, businessResult);

                        if (!businessResult.HasViolations())
                        {
                            ThirdDalService.AddThirdKinds(third.Id, third.ThirdDescription.ThirdKind, connectLocal, businessResult);
                        }
                    }
                    else
                    {
                        ThirdDalService.LockThird(third.Id, connectLocal, businessResult);
                    }

                    // Returning inside the using block disposes the scope without Complete, which
                    // rolls the work back; the finally block still releases the connection.
                    if (businessResult.HasViolations())
                    {
                        return;
                    }

                    if ((thirdInfoLevels & ThirdInfoLevels.UserInfos) == ThirdInfoLevels.UserInfos)
                    {
                        // This runs after the core update, so a detached user is handled with the
                        // user ids captured before the row was rewritten.
                        ThirdDalService.UpdateThirdUser(third, businessResult, connectLocal, userIds);
                    }

                    if (businessResult.HasViolations())
                    {
                        return;
                    }

                    if ((thirdInfoLevels & ThirdInfoLevels.ThirdCoreInfos) == ThirdInfoLevels.ThirdCoreInfos)
                    {
                        // When the third now has every farm group, its per-group rows are removed
                        // so that the stored rows agree with the new all-groups flag.
                        if (third.ThirdDescription.HasAllFarmGroupRights == 1)
                        {
                            ThirdDalService.DeleteThirdFarmGroupRights(new List<Guid>() { third.Id }, DeleteThirdFarmGroupRightsLevel.Third, connectLocal, businessResult);
                        }
                    }

                    if (businessResult.HasViolations())
                    {
                        return;
                    }

                    if ((thirdInfoLevels & ThirdInfoLevels.ThirdFarmGroupRightInfos) == ThirdInfoLevels.ThirdFarmGroupRightInfos)
                    {
                        // Replaces the per-group list. UpdateThirdFarmGroupRights also sets
                        // HasAllFarmGroupRights back to 0 when the new list is not empty.
                        ThirdDalService.UpdateThirdFarmGroupRights(third.Id, third.FarmGroupRights, connectLocal, businessResult);
                    }

                    if (!businessResult.HasViolations())
                        transactionScope.Complete();
                }
                catch (SqlException exception)
                {
                    SqlDataExceptionHandlerThird<Common.Third.Third> dataExceptionHandler = new SqlDataExceptionHandlerThird<Common.Third.Third>();
                    dataExceptionHandler.Analyze(exception, third, businessResult);
                }
                finally
                {
                    DalHelper.DisposeConnectLocal(connectLocal, connect);
                }
            }
        }
        /// <summary>
        /// Updates the third user.
        /// </summary>
        /// <param name="third">The <see cref="Third"/>.</param>
        /// <param name="businessResult">The <see cref="BusinessResult"/>.</param>
        /// <param name="connectLocal">The <see cref="Progiciel.Data.Connect"/>.</param>
        /// <param name="userIds">Mobile users identifiers involved in the update.</param>
        private static void UpdateThirdUser(Common.Third.Third third, BusinessResult businessResult, Progiciel.Data.Connect connectLocal, List<Guid> userIds)
        {
            // Builds the single-id list used by the delete helpers, which all take lists.
            List<Guid> thirdIds = new List<Guid> { third.Id };

            // No attached user means the third is being detached: its directory user and links are
            // deleted, its farm-group rows are removed, and the scheduled-task data of the
            // previously attached users in userIds is updated. Each step runs only if the earlier
            // ones left no violation.
            if (third.AttachedUser == null)
            {
                // DeleteUsers writes into a fresh result, which is then merged so that its
                // violations are added to businessResult as a whole.
                BusinessResult participantTemporaryBusinessResult = new BusinessResult();
                ThirdDalService.DeleteUsers(thirdIds, connectLocal, participantTemporaryBusinessResult);
                businessResult.Merge(participantTemporaryBusinessResult);

                if (!businessResult.HasViolations())
                {
                    ThirdDalService.DeleteThirdFarmGroupRights(thirdIds, DeleteThirdFarmGroupRightsLevel.Third, connectLocal, businessResult);
                }

                if (!businessResult.HasViolations())
                {
                    businessResult.Merge(TaskPVDalService.UpdateUserMileosScheduledTask(userIds, connectLocal));
                }
            }
            else
            {
                // With a user attached, every user level is processed: IsRoot from the roles, the
                // directory data and UserId, and then the role links.
                ThirdDalService.UpdateUser(UserInfoLevels.AllInfos, third, connectLocal, businessResult);
            }
        }
        #endregion

        #region Third
        /// <summary>
        /// Deletes thirds and everything attached to them, in this order: inforeports, sync
        /// history, users, farm-group rights, kinds, task logs, advice, OAD validations, OAD phyto
        /// validations, plot synthesis settings, sale report printing settings, intra-plot rasters,
        /// third events and farm OAD data. The third rows, unused aspects and scheduled-task
        /// updates come last. After each step a violation ends the method and leaves the session
        /// uncompleted. An empty id list returns without opening a session.
        /// </summary>
        protected void DeleteThirds(List<Guid> thirdIds, ConnectBase connect, BusinessResult br)
        {
            if (thirdIds.Count == 0)
            {
                return;
            }

            using (DataAccessSession<SqlDataExceptionHandlerThird<Common.Third.Third>> dataAccessSession = new DataAccessSession<SqlDataExceptionHandlerThird<Common.Third.Third>>(connect, br))
            {
                // The session's connection is cast to the concrete Connect type because most of
                // the helpers called below take that type.
                LanlavikProgicielData.Connect connectLocal = (LanlavikProgicielData.Connect)dataAccessSession.Connection;
                br.Merge(ExportService.DeleteInforeport(null, thirdIds, connectLocal));
                if (br.HasViolations())
                {
                    return;
                }

                // Aspect ids are read while the third rows still exist, because once the rows are
                // deleted their AspectId values can no longer be found.
                List<Guid> aspectIds = ThirdDalService.GetAspectIds(thirdIds, connectLocal);
                SyncDeviceHistoryService.DeleteHistory(SyncDeleteMode.Third, false, thirdIds, connectLocal, br);
                if (br.HasViolations())
                {
                    return;
                }

                BusinessResult userDeleteBusinessResult = new BusinessResult();
                // User ids are captured before DeleteUsers runs, so the scheduled-task update at
                // the end still knows which users were attached.
                List<Guid> userIds = ThirdDalService.LoadUsers(thirdIds, connectLocal, br);
                ThirdDalService.DeleteUsers(thirdIds, connectLocal, userDeleteBusinessResult);
                br.Merge(userDeleteBusinessResult);

                if (br.HasViolations())
                {
                    return;
                }

                ThirdDalService.DeleteThirdFarmGroupRights(thirdIds, DeleteThirdFarmGroupRightsLevel.Third, connectLocal, br);
                if (br.HasViolations())
                {
                    return;
                }

                ThirdDalService.DeleteThirdKinds(thirdIds, connectLocal, br);
                if (br.HasViolations())
                {
                    return;
                }

                br.Merge(TaskPVInstanceDalService.DeleteThirdTaskLog(thirdIds, connectLocal));
                if (br.HasViolations())
                {
                    return;
                }

                br.Merge(DeleteAdviceFromThirdIds(thirdIds, connectLocal));
                if (br.HasViolations())
                {
                    return;
                }

                br.Merge(DeleteOADValidatingFromThirdIds(thirdIds, connectLocal));
                if (br.HasViolations())
                {
                    return;
                }

                br.Merge(DeleteOADPhytoValidatingFromThirdIds(thirdIds, connectLocal));
                if (br.HasViolations())
                {
                    return;
                }

                br.Merge(PlotSynthesisDalService.DeletePlotSynthesisSettingsFromThirdIds(thirdIds, connectLocal));
                if (br.HasViolations())
                {
                    return;
                }

                new SaleReportPrintingSettingsDalService().Delete(thirdIds, connectLocal, br);
                if (br.HasViolations())
                {
                    return;
                }

                Lanlavik.PV.Core.Map.IntraPlotRasterDalService.DeleteIntraPLotRasterFromThirdIds(thirdIds, br, connect);
                if (br.HasViolations())
                {
                    return;
                }

                br.Merge(DeleteThirdEventFromThirdIds(thirdIds, connectLocal));
                if (br.HasViolations())
                {
                    return;
                }

                // FarmOADDal reports into br through its Br property rather than returning a
                // result, so the outcome is read from br after Delete.
                DeleteFarmOADParameters parameters = new DeleteFarmOADParameters() { ThirdIds = thirdIds };
                FarmOADDal farmOADDal = new Lanlavik.PV.Core.Third.Farm.FarmOADDal()
                {
                    Connect = connect,
                    Br = br
                };
                farmOADDal.Delete(parameters);

                if (!br.IsSuccess)
                {
                    return;
                }

                // The settings references are cleared and the third rows deleted only when every
                // dependent step succeeded, using the shared batch defined at the top of the
                // class.
                string query = ThirdDalService.DeleteThirdsQuery;

                using (SqlCommand command = connectLocal.CreateSqlCommand(query))
                {
                    command.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
                    command.Parameters.Add(SqlQueryService.CreateGuidTableParameter("@thirdIds", thirdIds));

                    command.ExecuteNonQuery();
                }

                // Aspects are deleted when there is at least one id and every violation recorded
                // so far is of the UsingError kind, or there are none. For example, a br holding a
                // single UsingError violation still lets the aspects be deleted. The aspect
                // deletion reports into its own result, which is merged afterwards.
                if (aspectIds != null && aspectIds.Any() && br.AllViolationsExcept(BusinessErrorKindsPV.EntityRef.UsingError).Count == 0)
                {
                    // Supprime tous les aspects inutilisés
                    BusinessResult aspectUsingBusinessResult = new BusinessResult();
                    AspectDalService.DeleteAspects(aspectIds, connectLocal, aspectUsingBusinessResult);
                    br.Merge(aspectUsingBusinessResult);
                }

                // This runs whether or not aspects were deleted, with the user ids captured before
                // the users were removed.
                br.Merge(TaskPVDalService.UpdateUserMileosScheduledTask(userIds, connectLocal));

                if (!br.HasViolations())
                {
                    // Complete makes the whole cascade count only when no step recorded a
                    // violation.
                    dataAccessSession.Complete();
                }
            }
        }

        /// <summary>
        /// Finds the PV.Advice ids linked to the thirds by ThirdId and deletes them through
        /// AdviceDalService, passing a fresh AdviceFilter. When the switch is off or no advice is
        /// found, it returns an empty result and deletes nothing.
        /// </summary>
        private BusinessResult DeleteAdviceFromThirdIds(List<Guid> thirdIds, ConnectBase connect)
        {
            BusinessResult result = new BusinessResult();
            if (DeleteAdvice)
            {
                List<Guid> adviceIds = ThirdDalService.GetThirdConceptIds("PV.Advice", "Id", "ThirdId", thirdIds, result, connect);
                if (result.HasViolations())
                {
                    return result;
                }
                if (adviceIds.Any())
                {
                    result.Merge(AdviceDalService.DeleteAdvices(new AdviceFilter(), adviceIds, null, connect));
                }
            }
            return result;
        }

        /// <summary>
        /// Follows the same pattern as the advice step: the ids of PV.OADValidating rows with a
        /// matching ThirdId are collected, then deleted through OADValidatingDalService when there
        /// are any.
        /// </summary>
        private BusinessResult DeleteOADValidatingFromThirdIds(List<Guid> thirdIds, ConnectBase connect)
        {
            BusinessResult result = new BusinessResult();
            if (DeleteOADValidating)
            {
                List<Guid> oadValidatingIds = ThirdDalService.GetThirdConceptIds("PV.OADValidating", "Id", "ThirdId", thirdIds, result, connect);
                if (result.HasViolations())
                {
                    return result;
                }
                if (oadValidatingIds.Any())
                {
                    result.Merge(Lanlavik.PV.Core.Fertilizing.OADValidatingDalService.DeleteOADValidatings(oadValidatingIds, connect));
                }
            }
            return result;
        }

        /// <summary>
        /// A phyto validation is deleted when any deleted third is its prescriber or its
        /// technician. The two id lists are combined in a HashSet, so a record where the same
        /// third, or two deleted thirds, fill both roles is deleted once. For example, a record R
        /// found through PrescriberId and again through TechnicianId appears once in the list
        /// handed to OADPhytoValidatingDalService.Delete.
        /// </summary>
        private BusinessResult DeleteOADPhytoValidatingFromThirdIds(List<Guid> thirdIds, ConnectBase connect)
        {
            BusinessResult result = new BusinessResult();
            if (DeleteOADPhytoValidating)
            {
                HashSet<Guid> inferedOadPhytoValidationIds = new HashSet<Guid>(ThirdDalService.GetThirdConceptIds("PV.OADPhytoValidating", "Id", "PrescriberId", thirdIds, result, connect));
                if (result.HasViolations())
                {
                    return result;
                }
                inferedOadPhytoValidationIds.UnionWith(ThirdDalService.GetThirdConceptIds("PV.OADPhytoValidating", "Id", "TechnicianId", thirdIds, result, connect));

                if (inferedOadPhytoValidationIds.Any())
                {
                    OADPhytoValidatingDalService.Delete(inferedOadPhytoValidationIds.ToList(), connect, result);
                }

                result.HasViolations();
                return result;
            }

            return result;
        }

        /// <summary>
        /// ThirdEventDalService reports into the fresh result set on its Br property. That result
        /// is returned so DeleteThirds can merge it like the other steps.
        /// </summary>
        private static BusinessResult DeleteThirdEventFromThirdIds(List<Guid> thirdIds, Progiciel.Data.Connect connectLocal)
        {
            BusinessResult result = new BusinessResult();
            new Lanlavik.PV.Core.Third.ThirdEventDalService()
            {
                Connect = connectLocal,
                Br = result
            }.Delete(thirdIds);

            return result;
        }

        private static List<Guid> GetThirdConceptIds(string tableName, string idName, string columnName, List<Guid> thirdIds, BusinessResult businessResult, ConnectBase connect)
        {
            List<Guid> ids = new List<Guid>();

            using (DataAccessSession<SqlDataExceptionHandler<object>> dataAccessSession = new DataAccessSession<SqlDataExceptionHandler<object>>(connect, businessResult))
            {
                string query = @"SELECT {0}.{1}
                                FROM {0}
                                WHERE {0}.{2} IN (SELECT id FROM @thirdIds)
                                AND {0}.DomainId = @DomainId;";

                // Only names come in through the format arguments; every value is still a
                // parameter. The callers in this class pass fixed table and column names.
                query = string.Format(CultureInfo.InvariantCulture, query, tableName, idName, columnName);

                using (DataAccessCommand command = dataAccessSession.CreateSqlCommand(query))
                {
                    command.ClearParams();
                    command.SetParam("@DomainId", SqlQueryService.GetCurrentDomainId());
                    command.Parameters.Add(SqlQueryService.CreateGuidTableParameter("@thirdIds", thirdIds));
                    using (DataAccessReaderResult reader = command.ExecuteReader())
                    {
                        if (businessResult.IsSuccess)
                        {
                            while (reader.Read())
                            {
                                // The id column is read by the same name that was placed in the
                                // SELECT list.
                                ids.Add(reader.GetGuidValue(idName));
                            }
                        }
                    }
                }

                if (businessResult.IsSuccess)
                    dataAccessSession.Complete();
            }

            return ids;
        }

        /// <summary>
        /// Makes sure the third has an aspect with a surface before it is stored. A missing aspect
        /// is replaced by a random polygon aspect with a new id. An aspect without a surface gets
        /// the surface of a random polygon aspect built with the aspect's own id. The third object
        /// is changed in place, so later code reads the aspect id from it. The aspect is then saved
        /// through AspectDalService.AddAspects and that result is returned.
        /// </summary>
        private static BusinessResult AddThirdAspect(Progiciel.Data.Connect connectLocal, Common.Third.Third third)
        {
            BusinessResult temp = new BusinessResult();

            AspectDalService aspectDalService = new AspectDalService();

            if (third.ThirdDescription.Aspect == null)
            {
                third.ThirdDescription.Aspect = AspectRule.GetRandomAspect(Guid.NewGuid(), GeometryType.POLYGON);
            }

            if (third.ThirdDescription.Aspect.AspectSurface == null)
            {
                third.ThirdDescription.Aspect.AspectSurface = AspectRule.GetRandomAspect(third.ThirdDescription.Aspect.Id, GeometryType.POLYGON).AspectSurface;
            }

            temp.Merge(aspectDalService.AddAspects(new AspectCollection() { third.ThirdDescription.Aspect }, connectLocal));

            return temp;
        }

        /// <summary>
        /// Finds the third whose UserId is the given directory user in the current domain. When no
        /// third has this user, Value is left unassigned. The session is completed only on success.
        /// </summary>
        public BusinessResult<Guid> GetThirdId(Guid userId, ConnectBase connect)
        {
            BusinessResult<Guid> businessResult = new BusinessResult<Guid>();

            ParameterHelper.CheckNullParameter(userId, "userId");

            string query = @"SELECT PV.Third.Id
                                FROM PV.Third
                                WHERE PV.Third.UserId = @userId
                                AND PV.Third.DomainId = @DomainId;";

            using (DataAccessSession<SqlDataExceptionHandler<object>> dataAccessSession = new DataAccessSession<SqlDataExceptionHandler<object>>(
                  connect
                , businessResult))
            {
                Guid? thirdId;

                using (DataAccessCommand command = dataAccessSession.CreateSqlCommand(query))
                {
                    //------- Paramètre de l'instruction SQL --------
                    command.SetParam("@userId", userId);
                    command.SetParam("@DomainId", SqlQueryService.GetCurrentDomainId());
                    //-----------------------------------------------

                    thirdId = command.ExecuteScalar().CommandResultAsGuid;
                }

                if (businessResult.IsSuccess)
                {
                    if (thirdId != null)
                        businessResult.Value = (Guid)thirdId;

                    dataAccessSession.Complete();
                }
            }
            return businessResult;
        }
        #endregion

        #region Common
        /// <summary>
        /// Returns the aspect ids of the given thirds, dropping null or empty ones, so thirds
        /// without an aspect add nothing and the caller can test the list with Any. It uses
        /// DalHelper's connection pairing without a scope of its own.
        /// </summary>
        private static List<Guid> GetAspectIds(List<Guid> thirdIds, Progiciel.Data.Connect connect)
        {
            List<Guid> aspectIds;

            string query = @"SELECT PV.Third.AspectId FROM PV.Third
                                    WHERE PV.Third.Id IN (SELECT Id FROM @thirdIds)
                                                    AND DomainId = @DomainId;";

            Progiciel.Data.Connect connectLocal = DalHelper.GetConnectLocal(connect);

            try
            {
                using (SqlCommand command = connectLocal.CreateSqlCommand(query))
                {
                    //------- Paramètre de l'instruction SQL --------
                    command.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
                    command.Parameters.Add(SqlQueryService.CreateGuidTableParameter("@thirdIds", thirdIds));
                    //-----------------------------------------------

                    using (SqlDataReader myReader = command.ExecuteReader())
                    {
                        aspectIds = new List<Guid>();
                        while (myReader.Read())
                        {
                            aspectIds.Add(SqlQueryService.GetGuidFromDataReader(myReader, "AspectId"));
                        }
                    }
                }
            }
            finally
            {
                DalHelper.DisposeConnectLocal(connectLocal, connect);
            }

            return aspectIds.Where(guid => !GuidHelper.IsNullOrEmpty(guid)).ToList();
        }

        /// <summary>
        /// Returns the directory user ids attached to the given thirds in the current domain;
        /// thirds without a user add nothing because of the IS NOT NULL test. The session is
        /// completed only when businessResult holds no violations, including ones recorded before
        /// this call.
        /// </summary>
        private static List<Guid> LoadUsers(IEnumerable<Guid> thirdIds, Progiciel.Data.Connect connect, BusinessResult businessResult)
        {
            List<Guid> results = new List<Guid>();
            using (DataAccessSession<SqlDataExceptionHandler<object>> dataAccessSession = new DataAccessSession<SqlDataExceptionHandler<object>>(connect, businessResult))
            {
                string query = @"SELECT T.UserId FROM PV.Third  T
                                    WHERE T.Id IN (SELECT Id FROM @thirdIds) 
                                    AND T.DomainId = @DomainId
                                    AND T.UserId IS NOT NULL;";

                using (DataAccessCommand command = dataAccessSession.CreateSqlCommand(query))
                {
                    command.Parameters.Add(SqlQueryService.CreateGuidTableParameter("@thirdIds", thirdIds));
                    command.Parameters.Add(SqlQueryService.CreateDomainIdParameter());

                    using (DataAccessReaderResult result = command.ExecuteReader())
                    {
                        while (result.Read())
                        {
                            // The query selects a single column, so it is read by position.
                            results.Add(result.GetGuid(0));
                        }
                    }
                }

                if (!businessResult.HasViolations())
                {
                    dataAccessSession.Complete();
                }
            }

            return results;
        }
        #endregion

        #region Users

        /// <summary>
        /// Builds the PVUser attached to a third in four steps on its own connection. It reads
        /// Third.UserId, reads a role kind through the third's role links, optionally loads every
        /// role of directoryKind with its affected mark, and then fills name, login, email, root
        /// flag, password and domain from the directory service. A third without a user gives null.
        /// A SqlException, or violations from the directory lookup, also give null.
        /// </summary>
        public static PVUser LoadUser(UserInfoLevels userInfoLevels, Guid thirdId, DirectoryKind directoryKind, BusinessResult businessResult)
        {
            //----- Vérification des données en entrée -----
            ParameterHelper.CheckNullParameter(userInfoLevels, "userInfoLevels");
            ParameterHelper.CheckNullParameter(thirdId, "thirdId");
            ParameterHelper.CheckNullParameter(directoryKind, "directoryKind");
            ParameterHelper.CheckNullParameter(businessResult, "businessResult");
            //----------------------------------------------

            PVUser user = null;
            using (Progiciel.Data.Connect connectLocal = new Progiciel.Data.Connect())
            {
                connectLocal.Open();
                try
                {
                    string query = @"SELECT PV.Third.UserId as UserId
                                           FROM PV.Third
                                          WHERE PV.Third.DomainId = @DomainId
                                            AND PV.Third.Id = @ThirdId;";

                    using (SqlCommand command = connectLocal.CreateSqlCommand(query))
                    {
                        //------- Paramètre de l'instruction SQL --------
                        command.Parameters.Add(SqlQueryService.CreateGuidParameter("@ThirdId", thirdId));
                        command.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
                        //-----------------------------------------------

                        object userIdObject = command.ExecuteScalar();

                        // ExecuteScalar yields null when no third row matches and DBNull.Value
                        // when UserId is NULL. DBNull's ToString is empty, so both cases leave
                        // user null and skip the later steps.
                        if (userIdObject != null && !string.IsNullOrEmpty(userIdObject.ToString()))
                        {
                            user = new PVUser();
                            user.Id = (Guid)userIdObject;
                        }
                    }

                    if (user != null)
                    {
                        // This query reaches the roles through the link table of the third that
                        // carries this user. ExecuteScalar keeps the first column of the first
                        // row, so a single kind is taken even when several roles are linked.
                        query = @"SELECT PV.UserRole.UserRoleKindCode as Directory 
                                            FROM PV.Third
                                            INNER JOIN PV.UserRole_Third ON (PV.UserRole_Third.ThirdId = PV.Third.Id AND PV.UserRole_Third.DomainId = PV.Third.DomainId)
                                            INNER JOIN PV.UserRole ON (PV.UserRole.Id = PV.UserRole_Third.UserRoleId AND PV.UserRole.DomainId = PV.UserRole_Third.DomainId)
                                            WHERE PV.Third.UserId = @UserId
                                            AND PV.Third.DomainId = @DomainId;";

                        using (SqlCommand command = connectLocal.CreateSqlCommand(query))
                        {
                            //------- Paramètre de l'instruction SQL --------
                            command.Parameters.Clear();
                            command.Parameters.Add(SqlQueryService.CreateGuidParameter("@UserId", user.Id));
                            command.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
                            //-----------------------------------------------

                            object userRoleKindObject = command.ExecuteScalar();

                            if (userRoleKindObject != null && !string.IsNullOrEmpty(userRoleKindObject.ToString()))
                            {
                                user.UserRoleKind = EnumHelperPV.EnumValueOf<UserRoleKinds>(userRoleKindObject.ToString());
                            }
                        }
                    }

                    if (user != null && ((userInfoLevels & UserInfoLevels.UserSpecificInfos) == UserInfoLevels.UserSpecificInfos))
                    {
                        // Roles are loaded only for UserSpecificInfos, through LoadUserRoles,
                        // which opens a second connection of its own.
                        user.Roles = ThirdDalService.LoadUserRoles(thirdId, directoryKind, businessResult);
                    }
                }
                catch (SqlException exception)
                {
                    SqlDataExceptionHandlerThird<Common.Third.Third> dataExceptionHandler = new SqlDataExceptionHandlerThird<Common.Third.Third>();
                    dataExceptionHandler.Analyze(exception, businessResult);
                    return null;
                }
            }

            if (user != null)
            {
                // GetUser hands back a new result through the out parameter, and the HasViolations
                // test below reads that one. Any violation turns the whole answer into null.
                Progiciel.Data.Domain.User _user = UserDirectoryManager.DirectoryService.GetUser(user.Id, out businessResult);

                if (!businessResult.HasViolations())
                {
                    user.FirstName = _user.FirstName;
                    user.LastName = _user.LastName;
                    user.Email = _user.Email;
                    user.IsRoot = _user.IsRoot;
                    user.Login = _user.Login;
                    user.Password = _user.Password;
                    user.Domain = _user.Domain;
                }
                else
                {
                    return null;
                }
            }

            return user;
        }

        /// <summary>
        /// Translates violations returned by the user directory into violations attached to
        /// properties of third.AttachedUser, each with a Startup.Errors resource key, so the error
        /// shows on the field concerned. Only the entries AllErrors returns are read. Each known
        /// error kind maps to one property path; for example, UserAlreadyExists lands on
        /// AttachedUser.Login. Unknown kinds are copied unchanged onto the new result's own
        /// violation list.
        /// </summary>
        private static BusinessResult GetPVUserDirectoryBusinessResult(Common.Third.Third third, BusinessResult userDirectoryBusinessResult)
        {
            ParameterHelper.CheckNullParameter(userDirectoryBusinessResult, "userDirectoryBusinessResult");

            ParameterHelper.CheckNullParameter(third, "third");
            ParameterHelper.CheckNullParameter(third.AttachedUser, "third.AttachedUser");
            ParameterHelper.CheckNullParameter(third.AttachedUser.Domain, "third.AttachedUser.Domain");

            BusinessResult pvTemporaryBusinessResult = new BusinessResult();
            foreach (BusinessViolation violation in userDirectoryBusinessResult.AllErrors())
            {
                // ClientIdLengthError and ClientIdNotFound both go on the ClientId property of the
                // attached user.
                if (violation.ErrorKind == FrameworkBusinessErrorKinds.DomainRef.ClientIdLengthError)
                {
                    pvTemporaryBusinessResult.EntitiesRef[third].PropertiesRef["AttachedUser"].EntityChildRef[third.AttachedUser].PropertiesRef["ClientId"].Violations
                        .Add(FrameworkBusinessErrorKinds.DomainRef.ClientIdLengthError, BusinessViolationLevel.ERROR, ResourceTypes.Mandatory, "Startup.Errors.ClientIdLengthError");
                }
                else if (violation.ErrorKind == FrameworkBusinessErrorKinds.DomainRef.ClientIdNotFound)
                {
                    pvTemporaryBusinessResult.EntitiesRef[third].PropertiesRef["AttachedUser"].EntityChildRef[third.AttachedUser].PropertiesRef["ClientId"].Violations
                        .Add(FrameworkBusinessErrorKinds.DomainRef.ClientIdNotFound, BusinessViolationLevel.ERROR, ResourceTypes.Mandatory, "Startup.Errors.ClientIdNotFound");
                }
                else if (violation.ErrorKind == FrameworkBusinessErrorKinds.DomainRef.DomainIdAlreadyExists)
                {
                    // Errors about the domain id or name go one level deeper, onto the Id or Name
                    // of the attached user's Domain child entity.
                    pvTemporaryBusinessResult.EntitiesRef[third].PropertiesRef["AttachedUser"].EntityChildRef[third.AttachedUser].PropertiesRef["Domain"].EntityChildRef[third.AttachedUser.Domain].PropertiesRef["Id"].Violations
                        .Add(FrameworkBusinessErrorKinds.DomainRef.DomainIdAlreadyExists, BusinessViolationLevel.ERROR, ResourceTypes.Mandatory, "Startup.Errors.DomainIdAlreadyExists");
                }
                else if (violation.ErrorKind == FrameworkBusinessErrorKinds.DomainRef.DomainIdNotFound)
                {
                    pvTemporaryBusinessResult.EntitiesRef[third].PropertiesRef["AttachedUser"].EntityChildRef[third.AttachedUser].PropertiesRef["Domain"].EntityChildRef[third.AttachedUser.Domain].PropertiesRef["Id"].Violations
                        .Add(FrameworkBusinessErrorKinds.DomainRef.DomainIdNotFound, BusinessViolationLevel.ERROR, ResourceTypes.Mandatory, "Startup.Errors.DomainIdNotFound");
                }
                else if (violation.ErrorKind == FrameworkBusinessErrorKinds.DomainRef.DomainNameAlreadyExists)
                {
                    pvTemporaryBusinessResult.EntitiesRef[third].PropertiesRef["AttachedUser"].EntityChildRef[third.AttachedUser].PropertiesRef["Domain"].EntityChildRef[third.AttachedUser.Domain].PropertiesRef["Name"].Violations
                        .Add(FrameworkBusinessErrorKinds.DomainRef.DomainNameAlreadyExists, BusinessViolationLevel.ERROR, ResourceTypes.Mandatory, "Startup.Errors.DomainNameAlreadyExists");
                }
                else if (violation.ErrorKind == FrameworkBusinessErrorKinds.DomainRef.DomainNameNotFound)
                {
                    pvTemporaryBusinessResult.EntitiesRef[third].PropertiesRef["AttachedUser"].EntityChildRef[third.AttachedUser].PropertiesRef["Domain"].EntityChildRef[third.AttachedUser.Domain].PropertiesRef["Name"].Violations
                        .Add(FrameworkBusinessErrorKinds.DomainRef.DomainNameNotFound, BusinessViolationLevel.ERROR, ResourceTypes.Mandatory, "Startup.Errors.DomainNameNotFound");
                }
                else if (violation.ErrorKind == FrameworkBusinessErrorKinds.DomainRef.DomainsNotFound)
                {
                    // DomainsNotFound has no single property, so it is attached to the Domain
                    // child entity as a whole, as are DomainBase and UserDomainIdChangeNotAllowed
                    // below.
                    pvTemporaryBusinessResult.EntitiesRef[third].PropertiesRef["AttachedUser"].EntityChildRef[third.AttachedUser].PropertiesRef["Domain"].EntityChildRef[third.AttachedUser.Domain].Violations
                        .Add(FrameworkBusinessErrorKinds.DomainRef.DomainsNotFound, BusinessViolationLevel.ERROR, ResourceTypes.Mandatory, "Startup.Errors.DomainsNotFound");
                }
                else if (violation.ErrorKind == FrameworkBusinessErrorKinds.DomainRef.InvalidDomainName)
                {
                    pvTemporaryBusinessResult.EntitiesRef[third].PropertiesRef["AttachedUser"].EntityChildRef[third.AttachedUser].PropertiesRef["Domain"].EntityChildRef[third.AttachedUser.Domain].PropertiesRef["Name"].Violations
                        .Add(FrameworkBusinessErrorKinds.DomainRef.InvalidDomainName, BusinessViolationLevel.ERROR, ResourceTypes.Mandatory, "Startup.Errors.InvalidDomainName");
                }
                else if (violation.ErrorKind == FrameworkBusinessErrorKinds.DomainRef.InvalidLogOn)
                {
                    // InvalidLogOn goes on Login with the resource key InvalidLogin.
                    // UserAlreadyExists, UserIsNotRoot and UserLogOnNotFound below also land on
                    // Login.
                    pvTemporaryBusinessResult.EntitiesRef[third].PropertiesRef["AttachedUser"].EntityChildRef[third.AttachedUser].PropertiesRef["Login"].Violations
                        .Add(FrameworkBusinessErrorKinds.DomainRef.InvalidLogOn, BusinessViolationLevel.ERROR, ResourceTypes.Mandatory, "Startup.Errors.InvalidLogin");
                }
                else if (violation.ErrorKind == FrameworkBusinessErrorKinds.DomainRef.InvalidMail)
                {
                    pvTemporaryBusinessResult.EntitiesRef[third].PropertiesRef["AttachedUser"].EntityChildRef[third.AttachedUser].PropertiesRef["Email"].Violations
                        .Add(FrameworkBusinessErrorKinds.DomainRef.InvalidMail, BusinessViolationLevel.ERROR, ResourceTypes.Mandatory, "Startup.Errors.InvalidMail");
                }
                else if (violation.ErrorKind == FrameworkBusinessErrorKinds.DomainRef.InvalidPassword)
                {
                    pvTemporaryBusinessResult.EntitiesRef[third].PropertiesRef["AttachedUser"].EntityChildRef[third.AttachedUser].PropertiesRef["Password"].Violations
                        .Add(FrameworkBusinessErrorKinds.DomainRef.InvalidPassword, BusinessViolationLevel.ERROR, ResourceTypes.Mandatory, "Startup.Errors.InvalidPassword");
                }
                else if (violation.ErrorKind == FrameworkBusinessErrorKinds.DomainRef.UserAlreadyExists)
                {
                    pvTemporaryBusinessResult.EntitiesRef[third].PropertiesRef["AttachedUser"].EntityChildRef[third.AttachedUser].PropertiesRef["Login"].Violations
                        .Add(FrameworkBusinessErrorKinds.DomainRef.UserAlreadyExists, BusinessViolationLevel.ERROR, ResourceTypes.Mandatory, "Startup.Errors.UserAlreadyExists");
                }
                else if (violation.ErrorKind == FrameworkBusinessErrorKinds.DomainRef.UserIdNotFound)
                {
                    // UserIdNotFound is the only kind attached to the user's Id property.
                    pvTemporaryBusinessResult.EntitiesRef[third].PropertiesRef["AttachedUser"].EntityChildRef[third.AttachedUser].PropertiesRef["Id"].Violations
                        .Add(FrameworkBusinessErrorKinds.DomainRef.UserIdNotFound, BusinessViolationLevel.ERROR, ResourceTypes.Mandatory, "Startup.Errors.UserIdNotFound");
                }
                else if (violation.ErrorKind == FrameworkBusinessErrorKinds.DomainRef.UserIsNotRoot)
                {
                    pvTemporaryBusinessResult.EntitiesRef[third].PropertiesRef["AttachedUser"].EntityChildRef[third.AttachedUser].PropertiesRef["Login"].Violations
                        .Add(FrameworkBusinessErrorKinds.DomainRef.UserIsNotRoot, BusinessViolationLevel.ERROR, ResourceTypes.Mandatory, "Startup.Errors.UserIsNotRoot");
                }
                else if (violation.ErrorKind == FrameworkBusinessErrorKinds.DomainRef.UserLogOnNotFound)
                {
                    pvTemporaryBusinessResult.EntitiesRef[third].PropertiesRef["AttachedUser"].EntityChildRef[third.AttachedUser].PropertiesRef["Login"].Violations
                        .Add(FrameworkBusinessErrorKinds.DomainRef.UserLogOnNotFound, BusinessViolationLevel.ERROR, ResourceTypes.Mandatory, "Startup.Errors.UserLogOnNotFound");
                }
                else if (violation.ErrorKind == FrameworkBusinessErrorKinds.DomainRef.DomainBase)
                {
                    pvTemporaryBusinessResult.EntitiesRef[third].PropertiesRef["AttachedUser"].EntityChildRef[third.AttachedUser].PropertiesRef["Domain"].EntityChildRef[third.AttachedUser.Domain].Violations
                        .Add(FrameworkBusinessErrorKinds.DomainRef.DomainBase, BusinessViolationLevel.ERROR, ResourceTypes.Mandatory, "Startup.Errors.DomainBase");
                }
                else if (violation.ErrorKind == FrameworkBusinessErrorKinds.DomainRef.UserDomainIdChangeNotAllowed)
                {
                    pvTemporaryBusinessResult.EntitiesRef[third].PropertiesRef["AttachedUser"].EntityChildRef[third.AttachedUser].PropertiesRef["Domain"].EntityChildRef[third.AttachedUser.Domain].Violations
                        .Add(FrameworkBusinessErrorKinds.DomainRef.UserDomainIdChangeNotAllowed, BusinessViolationLevel.ERROR, ResourceTypes.Mandatory, "Startup.Errors.UserDomainIdChangeNotAllowed");
                }
                else
                {
                    // Any other kind keeps its original violation object, added at result level
                    // rather than to a property.
                    pvTemporaryBusinessResult.Violations.Add(violation);
                }
            }

            return pvTemporaryBusinessResult;
        }

        /// <summary>
        /// Creates the directory user for third.AttachedUser in the current domain and translates
        /// the directory's answer with GetPVUserDirectoryBusinessResult. Only when there are no
        /// violations does it write third.AttachedUser.Id into Third.UserId. The id written is
        /// whatever AttachedUser.Id holds after CreateUser returns.
        /// </summary>
        private static void AddUser(UserInfoLevels userInfoLevels, Common.Third.Third third, Progiciel.Data.Connect connect, BusinessResult businessResult)
        {
            ParameterHelper.CheckNullParameter(userInfoLevels, "userInfoLevels");
            ParameterHelper.CheckNullParameter(third, "third");
            ParameterHelper.CheckNullParameter(third.AttachedUser, "third.AttachedUser");
            ParameterHelper.CheckNullParameter(connect, "connect");
            ParameterHelper.CheckNullParameter(businessResult, "businessResult");

            // Any domain already on the attached user is replaced by a new description carrying
            // the current domain id, so the user is created in the domain the third belongs to.
            third.AttachedUser.Domain = new DomainDescription();
            third.AttachedUser.Domain.Id = SqlQueryService.GetCurrentDomainId();

            UserDirectoryBase userDirectory;

            userDirectory = UserDirectoryManager.DirectoryService;

            BusinessResult userBusinessResult;
            userDirectory.CreateUser(third.AttachedUser, out userBusinessResult);

            businessResult.Merge(ThirdDalService.GetPVUserDirectoryBusinessResult(third, userBusinessResult));

            // The test covers the whole businessResult, so a violation recorded by the caller
            // before this call also skips the Third.UserId update.
            if (!businessResult.HasViolations())
            {
                using (TransactionScope transactionScope = TransactionScopeHelper.GetNewTransactionScope())
                {
                    Progiciel.Data.Connect connectLocal = DalHelper.GetConnectLocal(connect);

                    try
                    {
                        string query = @"UPDATE PV.Third 
                                            SET PV.Third.UserId = @UserId
                                            WHERE PV.Third.DomainId = @DomainId
                                            AND PV.Third.Id = @ThirdId";

                        using (SqlCommand command = connectLocal.CreateSqlCommand(query))
                        {
                            //------- Paramètre de l'instruction SQL --------
                            command.Parameters.Add(SqlQueryService.CreateGuidParameter("@UserId", third.AttachedUser.Id));
                            command.Parameters.Add(SqlQueryService.CreateGuidParameter("@ThirdId", third.Id));
                            command.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
                            //-----------------------------------------------

                            command.ExecuteNonQuery();
                        }

                        if (!businessResult.HasViolations())
                            transactionScope.Complete();
                    }
                    finally
                    {
                        DalHelper.DisposeConnectLocal(connectLocal, connect);
                    }
                }
            }
        }

        /// <summary>
        /// Works out the root flag for a user. It starts from the directory's IsRoot, false when
        /// the user is not found there, and becomes true if any of roleIds holds the input-user
        /// right with a value other than NONE. It can raise false to true but never lowers a
        /// directory true. When businessResult holds violations, including earlier ones, the
        /// directory value is returned as it is. Example: directory false and one role with that
        /// right at a value other than NONE gives true.
        /// </summary>
        private static bool GetIsRootValue(Guid userId, List<Guid> roleIds, Progiciel.Data.Connect connect, BusinessResult businessResult)
        {
            ParameterHelper.CheckNullParameter(roleIds, "roleIds");
            ParameterHelper.CheckNullParameter(businessResult, "businessResult");

            List<RoleRight> roleRights = new List<RoleRight>();
            // The right id is the ConceptRight member's string value converted to an int, so it
            // can be compared with RoleRight.RightId.
            int inputUserRightId = Convert.ToInt32(EnumHelperPV.StringValueOf(ConceptRight.InputUserRight), CultureInfo.InvariantCulture);
            bool isRoot = false;

            BusinessResult temporaryBusinessResult;
            Progiciel.Data.Domain.User user = UserDirectoryManager.DirectoryService.GetUser(userId, out temporaryBusinessResult);

            if (user != null)
            {
                isRoot = user.IsRoot;
            }
            else
            {
                isRoot = false;
            }

            // With no role ids the rights are not loaded and roleRights stays empty, so only the
            // directory value counts.
            if (roleIds.Count > 0)
            {
                InputRightService inputRightService = new InputRightService();
                RightFilter rightFilter = new RightFilter()
                {
                    RoleIds = roleIds
                };
                roleRights = inputRightService.LoadRoleRights(inputUserRightId, rightFilter, connect, out temporaryBusinessResult);

                businessResult.Merge(temporaryBusinessResult);
            }

            if (businessResult.HasViolations())
            {
                return isRoot;
            }
            else if (roleRights.Any(roleRight => roleRight.RightId == inputUserRightId && roleRight.RightValue != RightKind.NONE))
            {
                isRoot = true;
            }

            return isRoot;
        }

        /// <summary>
        /// Brings an attached user up to date in up to three phases picked by userInfoLevels. With
        /// UserSpecificInfos, IsRoot is recomputed from the affected roles. With UserCoreInfos, an
        /// existing directory user is checked, linked in Third.UserId and updated in the directory,
        /// while a missing one is created through AddUser. Finally, with UserSpecificInfos and no
        /// violations, the role links are replaced.
        /// </summary>
        private static void UpdateUser(UserInfoLevels userInfoLevels, Common.Third.Third third, Progiciel.Data.Connect connect, BusinessResult businessResult)
        {
            ParameterHelper.CheckNullParameter(userInfoLevels, "userInfoLevels");
            ParameterHelper.CheckNullParameter(third, "third");
            ParameterHelper.CheckNullParameter(third.AttachedUser, "third.AttachedUser");
            ParameterHelper.CheckNullParameter(third.Id, "third.Id");
            ParameterHelper.CheckNullParameter(connect, "connect");
            ParameterHelper.CheckNullParameter(businessResult, "businessResult");

            if ((userInfoLevels & UserInfoLevels.UserSpecificInfos) == UserInfoLevels.UserSpecificInfos)
            {
                List<Guid> roleIds = new List<Guid>();
                foreach (UserRole role in third.AttachedUser.Roles)
                {
                    if (role.IsAffected == 1)
                    {
                        roleIds.Add(role.Id);
                    }
                }

                // IsRoot is set before the directory update below, so the value sent to the
                // directory already reflects the roles marked affected.
                third.AttachedUser.IsRoot = ThirdDalService.GetIsRootValue(third.AttachedUser.Id, roleIds, connect, businessResult);
            }

            if ((userInfoLevels & UserInfoLevels.UserCoreInfos) == UserInfoLevels.UserCoreInfos)
            {
                UserDirectoryBase userDirectory;
                Progiciel.Data.Domain.User user;
                BusinessResult businessResultUser;
                userDirectory = UserDirectoryManager.DirectoryService;
                // The directory is asked whether the user exists; the answer decides between
                // updating the user here and creating it through AddUser.
                user = userDirectory.GetUser(third.AttachedUser.Id, out businessResultUser);

                if (user != null)
                {
                    BusinessResult temporaryBusinessResult = new BusinessResult();
                    PVUserRuleService userRuleService = new PVUserRuleService();
                    // The usage check reports into a fresh result, which is then translated onto
                    // the third's user properties in the same way as directory errors.
                    userRuleService.CheckUserUsed(third, connect, temporaryBusinessResult);
                    businessResult.Merge(ThirdDalService.GetPVUserDirectoryBusinessResult(third, temporaryBusinessResult));

                    // A change of login triggers an extra check tied to the stored user id, whose
                    // result is merged with its own resource key for the message.
                    if (third.AttachedUser.Login != user.Login)
                    {
                        businessResult.Merge(PVUserRuleService.CheckLinkUserIdAndUserPartner(user.Id, "Core.Third.CompanyLabor.InputCompanyLaborForm.ChangeUserLoginOnUserAttachedWithOwnerPartnerError"));
                    }

                    // Nothing is written unless every check so far, and anything the caller
                    // recorded, left no violation.
                    if (!businessResult.HasViolations())
                    {
                        using (TransactionScope transactionScope = TransactionScopeHelper.GetNewTransactionScope())
                        {
                            Progiciel.Data.Connect connectLocal = DalHelper.GetConnectLocal(connect);

                            try
                            {
                                string query = @"UPDATE PV.Third SET PV.Third.UserId = @UserId
                                                        WHERE PV.Third.DomainId = @DomainId
                                                        AND PV.Third.Id = @ThirdId;";

                                using (SqlCommand command = connectLocal.CreateSqlCommand(query))
                                {
                                    //------- Paramètre de l'instruction SQL --------
                                    command.Parameters.Clear();
                                    command.Parameters.Add(SqlQueryService.CreateGuidParameter("@UserId", third.AttachedUser.Id));
                                    command.Parameters.Add(SqlQueryService.CreateGuidParameter("@ThirdId", third.Id));
                                    command.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
                                    //-----------------------------------------------

                                    command.ExecuteNonQuery();
                                }
                                if (!businessResult.HasViolations())
                                    transactionScope.Complete();
                            }
                            finally
                            {
                                DalHelper.DisposeConnectLocal(connectLocal, connect);
                            }
                        }

                        // The domain is reset to the current domain before the directory update,
                        // as in AddUser.
                        third.AttachedUser.Domain = new DomainDescription();
                        third.AttachedUser.Domain.Id = SqlQueryService.GetCurrentDomainId();

                        BusinessResult temporaryBusinessResult2;
                        // The directory update runs after the inner scope has closed, and its
                        // translated violations are merged into businessResult.
                        userDirectory.UpdateUser(third.AttachedUser, out temporaryBusinessResult2);
                        businessResult.Merge(ThirdDalService.GetPVUserDirectoryBusinessResult(third, temporaryBusinessResult2));
                    }
                }
                else
                {
                    ThirdDalService.AddUser(UserInfoLevels.UserCoreInfos, third, connect, businessResult);
                }
            }

            // Role links are replaced last, and only if no earlier phase recorded a violation.
            if (!businessResult.HasViolations() && ((userInfoLevels & UserInfoLevels.UserSpecificInfos) == UserInfoLevels.UserSpecificInfos))
            {
                ThirdDalService.UpdateUserRoles(third.Id, third.AttachedUser.Roles, connect, businessResult);
            }
        }

        /// <summary>
        /// Removes the directory users attached to the given thirds by handing the ids, the
        /// connection and the result to UserDeleter. An empty list returns at once. A SqlException
        /// is analysed into businessResult and the scope is not completed.
        /// </summary>
        public static void DeleteUsers(List<Guid> thirdIds, Progiciel.Data.Connect connect, BusinessResult businessResult)
        {
            ParameterHelper.CheckNullParameter(thirdIds, "thirdIds");
            ParameterHelper.CheckNullParameter(connect, "connect");

            if (businessResult == null)
            {
                businessResult = new BusinessResult();
            }

            if (thirdIds.Count == 0)
            {
                return;
            }

            using (TransactionScope transactionScope = TransactionScopeHelper.GetNewTransactionScope())
            {
                Progiciel.Data.Connect connectLocal = DalHelper.GetConnectLocal(connect);

                try
                {
                    UserDeleter userDeleter = new UserDeleter()
                    {
                        ThirdIds = thirdIds,
                        Connect = connectLocal,
                        BusinessResult = businessResult
                    };

                    userDeleter.Execute();

                    if (!businessResult.HasViolations())
                        transactionScope.Complete();
                }
                catch (SqlException exception)
                {
                    SqlDataExceptionHandlerThird<Common.Third.Third> dataExceptionHandler = new SqlDataExceptionHandlerThird<Common.Third.Third>();
                    dataExceptionHandler.Analyze(exception, businessResult);
                }
                finally
                {
                    DalHelper.DisposeConnectLocal(connectLocal, connect);
                }
            }
        }
        #endregion

        #region ThirdFarmGroupRights
        /// <summary>
        /// Inserts one PV.Third_FarmGroup row per right with a non-empty Id, using one command
        /// each; null rights and empty ids are skipped. Existing rows are not removed, so replacing
        /// the list needs DeleteThirdFarmGroupRights first, as UpdateThirdFarmGroupRights does.
        /// </summary>
        protected static void AddThirdFarmGroupRights(Guid thirdId, ThirdFarmGroupRightCollection thirdFarmGroupRights, Progiciel.Data.Connect connect, BusinessResult businessResult)
        {
            //----- Vérification des données en entrée -----
            ParameterHelper.CheckNullParameter(thirdId, "thirdId");
            ParameterHelper.CheckNullParameter(thirdFarmGroupRights, "thirdFarmGroupRights");
            ParameterHelper.CheckNullParameter(connect, "connect");
            //----------------------------------------------

            if (businessResult == null)
            {
                businessResult = new BusinessResult();
            }

            using (TransactionScope transactionScope = TransactionScopeHelper.GetNewTransactionScope())
            {
                string query = @"INSERT INTO PV.Third_FarmGroup (ThirdId, FarmGroupId, DomainId)
                                           VALUES (@ThirdId, @FarmGroupId, @DomainId);";

                Progiciel.Data.Connect connectLocal = DalHelper.GetConnectLocal(connect);

                try
                {
                    foreach (ThirdFarmGroupRight farmGroupRight in thirdFarmGroupRights)
                    {
                        if (farmGroupRight != null && farmGroupRight.Id != Guid.Empty)
                        {
                            using (SqlCommand command = connectLocal.CreateSqlCommand(query))
                            {
                                //------- Paramètre de l'instruction SQL --------
                                command.Parameters.Clear();
                                command.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
                                command.Parameters.Add(SqlQueryService.CreateGuidParameter("@ThirdId", thirdId));
                                command.Parameters.Add(SqlQueryService.CreateGuidParameter("@FarmGroupId", farmGroupRight.Id));
                                //-----------------------------------------------

                                command.ExecuteNonQuery();
                            }
                        }
                    }

                    if (!businessResult.HasViolations())
                        transactionScope.Complete();
                }
                finally
                {
                    DalHelper.DisposeConnectLocal(connectLocal, connect);
                }
            }
        }
        #endregion

        #region UpdateFarmGroupRights
        /// <summary>
        /// Sets Third.HasAllFarmGroupRights for one third and returns a new result holding any
        /// analysed SQL error. UpdateThirdFarmGroupRights calls it with 0 when a group list is
        /// stored.
        /// </summary>
        private static BusinessResult UpdateThirdHasAllFarmGroupRights(Guid thirdId, short value, Progiciel.Data.Connect connect)
        {
            BusinessResult businessResult = new BusinessResult();

            //----- Vérification des données en entrée -----
            ParameterHelper.CheckNullParameter(thirdId, "thirdId");
            ParameterHelper.CheckNullParameter(connect, "connect");
            //----------------------------------------------

            using (TransactionScope transactionScope = TransactionScopeHelper.GetNewTransactionScope())
            {
                string query = @"UPDATE PV.Third SET PV.Third.HasAllFarmGroupRights = @Value WHERE PV.Third.DomainId = @DomainId AND PV.Third.Id = @thirdId;";

                Progiciel.Data.Connect connectLocal = DalHelper.GetConnectLocal(connect);

                try
                {
                    using (SqlCommand command = connectLocal.CreateSqlCommand(query))
                    {
                        //------- Paramètre de l'instruction SQL --------
                        command.Parameters.Clear();
                        command.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
                        command.Parameters.Add(SqlQueryService.CreateSmallIntParameter("@Value", value));
                        command.Parameters.Add(SqlQueryService.CreateGuidParameter("@ThirdId", thirdId));
                        //-----------------------------------------------

                        command.ExecuteNonQuery();
                    }

                    if (!businessResult.HasViolations())
                        transactionScope.Complete();
                }
                catch (SqlException exception)
                {
                    SqlDataExceptionHandlerThird<Common.Third.Third> dataExceptionHandler = new SqlDataExceptionHandlerThird<Common.Third.Third>();
                    dataExceptionHandler.Analyze(exception, businessResult);
                }
                finally
                {
                    DalHelper.DisposeConnectLocal(connectLocal, connect);
                }
            }

            return businessResult;
        }

        /// <summary>
        /// Returns the farm groups listed for one third, ordered by farm group name, with only Id
        /// filled in. The inner join leaves out links whose farm group row does not exist in the
        /// domain. It opens its own connection. On SqlException the error is analysed and null is
        /// returned; otherwise the collection may be empty but is not null.
        /// </summary>
        public static ThirdFarmGroupRightCollection LoadThirdFarmGroupRights(Guid thirdId, BusinessResult businessResult)
        {
            //----- Vérification des données en entrée -----
            ParameterHelper.CheckNullParameter(thirdId, "thirdId");
            //----------------------------------------------

            ThirdFarmGroupRightCollection thirdFarmGroupRights = null;

            if (businessResult == null)
            {
                businessResult = new BusinessResult();
            }

            using (Progiciel.Data.Connect connectLocal = new Progiciel.Data.Connect())
            {
                connectLocal.Open();

                string query = @"SELECT PV.Third_FarmGroup.FarmGroupId as FarmGroupId
                                            FROM PV.Third_FarmGroup 
                                            INNER JOIN PV.FarmGroup ON ( PV.FarmGroup.DomainId = PV.Third_FarmGroup.DomainId AND PV.FarmGroup.Id = PV.Third_FarmGroup.FarmGroupId )
                                            WHERE PV.Third_FarmGroup.ThirdId = @ThirdId 
                                            AND PV.Third_FarmGroup.DomainId = @DomainId ORDER BY PV.FarmGroup.Name ASC;";

                try
                {
                    using (SqlCommand command = connectLocal.CreateSqlCommand(query))
                    {
                        //------- Paramètre de l'instruction SQL --------
                        command.Parameters.Clear();
                        command.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
                        command.Parameters.Add(SqlQueryService.CreateGuidParameter("@ThirdId", thirdId));
                        //-----------------------------------------------

                        thirdFarmGroupRights = new ThirdFarmGroupRightCollection();
                        using (SqlDataReader myReader = command.ExecuteReader())
                        {
                            while (myReader.Read())
                            {
                                ThirdFarmGroupRight thirdFarmGroupRight = new ThirdFarmGroupRight();
                                thirdFarmGroupRight.Id = SqlQueryService.GetGuidFromDataReader(myReader, "FarmGroupId");
                                thirdFarmGroupRights.Add(thirdFarmGroupRight);
                            }
                        }
                    }
                }
                catch (SqlException exception)
                {
                    SqlDataExceptionHandlerThird<Common.Third.Third> dataExceptionHandler = new SqlDataExceptionHandlerThird<Common.Third.Third>();
                    dataExceptionHandler.Analyze(exception, businessResult);
                    thirdFarmGroupRights = null;
                    return thirdFarmGroupRights;
                }
            }

            return thirdFarmGroupRights;
        }

        /// <summary>
        /// Replaces the farm-group list of one third inside one scope: all its rows are deleted,
        /// HasAllFarmGroupRights is set to 0 when the new list has entries, and then the entries
        /// are inserted. For example, a list {G1, G2} leaves the flag at 0 and exactly rows G1 and
        /// G2. An empty list removes every row and leaves the flag untouched.
        /// </summary>
        private static void UpdateThirdFarmGroupRights(Guid thirdId, ThirdFarmGroupRightCollection thirdFarmGroupRights, Progiciel.Data.Connect connect, BusinessResult businessResult)
        {
            //----- Vérification des données en entrée -----
            ParameterHelper.CheckNullParameter(thirdFarmGroupRights, "thirdFarmGroupRights");
            ParameterHelper.CheckNullParameter(connect, "connect");
            //----------------------------------------------

            if (businessResult == null)
            {
                businessResult = new BusinessResult();
            }

            using (TransactionScope transactionScope = TransactionScopeHelper.GetNewTransactionScope())
            {
                Progiciel.Data.Connect connectLocal = DalHelper.GetConnectLocal(connect);

                try
                {
                    ThirdDalService.DeleteThirdFarmGroupRights(new List<Guid>() { thirdId }, DeleteThirdFarmGroupRightsLevel.Third, connectLocal, businessResult);

                    if (!businessResult.HasViolations() && thirdFarmGroupRights.Any())
                    {
                        BusinessResult temporaryBusinessResult = ThirdDalService.UpdateThirdHasAllFarmGroupRights(thirdId, 0, connectLocal);

                        businessResult.Merge(temporaryBusinessResult);
                    }

                    if (!businessResult.HasViolations())
                        ThirdDalService.AddThirdFarmGroupRights(thirdId, thirdFarmGroupRights, connectLocal, businessResult);

                    if (!businessResult.HasViolations())
                        transactionScope.Complete();
                }
                catch (SqlException exception)
                {
                    SqlDataExceptionHandlerThird<Common.Third.Third> dataExceptionHandler = new SqlDataExceptionHandlerThird<Common.Third.Third>();
                    dataExceptionHandler.Analyze(exception, businessResult);
                }
                finally
                {
                    DalHelper.DisposeConnectLocal(connectLocal, connect);
                }
            }
        }
        #endregion

        #region Suppressions
        protected static void DeleteThirdFarmGroupRights(List<Guid> ids, DeleteThirdFarmGroupRightsLevel deleteThirdFarmGroupRightsLevel, Progiciel.Data.Connect connect, BusinessResult businessResult)
        {
            //----- Vérification des données en entrée -----
            ParameterHelper.CheckNullParameter(ids, "ids");
            ParameterHelper.CheckNullParameter(deleteThirdFarmGroupRightsLevel, "deleteThirdFarmGroupRightsLevel");
            //----------------------------------------------

            if (businessResult == null)
            {
                businessResult = new BusinessResult();
            }

            if (ids.Count == 0)
            {
                return;
            }

            // As in AddThird, the scope option comes from the connection passed in.
            using (TransactionScope transactionScope = TransactionScopeHelper.GetNewTransactionScope(DalHelper.GetTransactionScopeOption(connect)))
            {
                Progiciel.Data.Connect connectLocal = DalHelper.GetConnectLocal(connect);

                try
                {
                    string query = @"DELETE PV.Third_FarmGroup";

                    if (deleteThirdFarmGroupRightsLevel == DeleteThirdFarmGroupRightsLevel.Third)
                    {
                        query += " WHERE PV.Third_FarmGroup.ThirdId";
                    }
                    else
                    {
                        if (deleteThirdFarmGroupRightsLevel == DeleteThirdFarmGroupRightsLevel.FarmGroup)
                        {
                            query += " WHERE PV.Third_FarmGroup.FarmGroupId";
                        }
                    }

                    query += @"  IN (SELECT id FROM @ids) AND PV.Third_FarmGroup.DomainId = @DomainId;";

                    using (SqlCommand command = connectLocal.CreateSqlCommand(query))
                    {
                        //------- Paramètre de l'instruction SQL --------
                        command.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
                        command.Parameters.Add(SqlQueryService.CreateGuidTableParameter("@ids", ids));
                        //-----------------------------------------------

                        command.ExecuteNonQuery();
                    }

                    if (!businessResult.HasViolations())
                        transactionScope.Complete();
                }
                catch (SqlException exception)
                {
                    SqlDataExceptionHandlerThird<Common.Third.Third> dataExceptionHandler = new SqlDataExceptionHandlerThird<Common.Third.Third>();
                    dataExceptionHandler.Analyze(exception, businessResult);
                }
                finally
                {
                    DalHelper.DisposeConnectLocal(connectLocal, connect);
                }
            }
        }
        #endregion

        /// <summary>
        /// Maps each id in ids to a farm group id. When the records point straight at a farm group,
        /// the FarmGroupId column of tableName, keyed by tableConceptId, is read through
        /// CommonRuleService.GetValues. When they point at a farm, FarmId is read first, then each
        /// farm's FarmGroupId is read from PV.Farm, and the two maps are combined by
        /// CommonRule.MergeDictionary. For example, a record R with farm F, where F is in group G,
        /// goes from R to F and then from F to G.
        /// </summary>
        public static Dictionary<Guid, Guid> GetFarmGroupIds(List<Guid> ids
            , string tableName
            , string tableConceptId
            , bool isFarmLinked
            , Progiciel.Data.Connect connect
            , BusinessResult businessResult
            )
        {
            CommonRuleService commonRuleService = new CommonRuleService();
            Dictionary<Guid, Guid> resultLookupThirds;
            if (!isFarmLinked)
            {
                resultLookupThirds = commonRuleService.GetValues<Guid>(ids, tableName, tableConceptId, "FarmGroupId", connect, businessResult);
            }
            else
            {
                Dictionary<Guid, Guid> resultFarmIds = commonRuleService.GetValues<Guid>(ids, tableName, tableConceptId, "FarmId", connect, businessResult);
                Dictionary<Guid, Guid> resultFarmGroupIdsOfFarmId = commonRuleService.GetValues<Guid>(resultFarmIds.Select(item => item.Value).ToList(), "PV.Farm", "FarmId", "FarmGroupId", connect, businessResult);
                resultLookupThirds = new CommonRule().MergeDictionary(resultFarmIds, resultFarmGroupIdsOfFarmId);
            }

            return resultLookupThirds;
        }

        /// <summary>
        /// Maps each id to the CompanyId column of tableName, keyed by tableConceptId, through
        /// CommonRuleService.GetValues.
        /// </summary>
        public static Dictionary<Guid, Guid> GetCompanyIds(List<Guid> ids, string tableName, string tableConceptId, Progiciel.Data.Connect connect, BusinessResult businessResult)
        {
            CommonRuleService commonRuleService = new CommonRuleService();
            return commonRuleService.GetValues<Guid>(ids, tableName, tableConceptId, "CompanyId", connect, businessResult);
        }

        /// <summary>
        /// Works like GetCompanyIds, but for the FarmId column.
        /// </summary>
        public static Dictionary<Guid, Guid> GetFarmIds(List<Guid> ids, string tableName, string tableConceptId, Progiciel.Data.Connect connect, BusinessResult businessResult)
        {
            CommonRuleService commonRuleService = new CommonRuleService();
            return commonRuleService.GetValues<Guid>(ids, tableName, tableConceptId, "FarmId", connect, businessResult);
        }

        /// <summary>
        /// Tells whether the user's third has a farm-group right on the farm identified by a
        /// national identification (siret). The SQL answers 1 when the third has
        /// HasAllFarmGroupRights = 1. Otherwise it answers 1 when the third has a
        /// PV.Third_FarmGroup row for the farm group of the farm whose own third carries that
        /// identification, and 0 in all other cases. Value is set to true only for 1 and is
        /// otherwise left unassigned.
        /// </summary>
        public static BusinessResult<bool> HasFarmGroupRight(Guid userId, string siret, ConnectBase connect)
        {
            BusinessResult<bool> result = new BusinessResult<bool>();

            using (DataAccessSession<SqlDataExceptionHandler<Common.Third.Third>> dataAccessSession = new DataAccessSession<SqlDataExceptionHandler<Common.Third.Third>>(connect, result))
            {
                string query = @"IF EXISTS 
                                    (
                                        SELECT HasAllFarmGroupRights 
                                            FROM PV.Third ThirdUser 
                                            WHERE ThirdUser.DomainId = @DomainId
                                                AND ThirdUser.UserId = @UserId  
                                                AND HasAllFarmGroupRights = 1
                                    ) 
                                        SELECT 1
                                    ELSE
                                        IF EXISTS
                                        (
                                            SELECT FarmGroupId
                                                FROM PV.Third ThirdUser
                                                    INNER JOIN PV.Third_FarmGroup ON (PV.Third_FarmGroup.FarmGroupId = 
                                                        (Select FarmGroupId
                                                            From PV.Farm
                                                                INNER JOIN PV.Third ON (PV.Third.Id = PV.Farm.FarmId
                                                                                     AND PV.Third.NationalIdentification = @Siret 
                                                                                     AND PV.Third.DomainId = PV.Farm.DomainId)                            
                                                            )
                                                            AND PV.Third_FarmGroup.DomainId = ThirdUser.DomainId AND PV.Third_FarmGroup.ThirdId = ThirdUser.id )
                                                        WHERE ThirdUser.DomainId = @DomainId
                                                        AND ThirdUser.UserId = @UserId
                                        ) 
                                            SELECT 1
                                        ELSE
                                            SELECT 0;";

                using (DataAccessCommand command = dataAccessSession.CreateSqlCommand(query))
                {
                    //------- Paramètre de l'instruction SQL --------
                    command.Parameters.Add(SqlQueryService.CreateStringParameter("@Siret", siret));
                    command.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
                    command.Parameters.Add(SqlQueryService.CreateGuidParameter("@UserId", userId));
                    //-----------------------------------------------

                    using (DataAccessScalarResult dataAccessScalarResult = command.ExecuteScalar())
                    {
                        if (dataAccessScalarResult.CommandResultAsInt == 1)
                        {
                            result.Value = true;
                        }
                    }
                }

                if (!result.HasViolations())
                    dataAccessSession.Complete();
            }

            return result;
        }

        /// <summary>
        /// Batch form of HasFarmGroupRight that handles many sirets in one round trip. A table
        /// variable is seeded with every siret at 0. If the user's third has all farm groups, every
        /// entry becomes 1; otherwise only sirets whose farm's third is reachable through the
        /// user's PV.Third_FarmGroup rows become 1. Example: with sirets {A, B}, a user linked to
        /// group G, and the farm of the third with identification A in G, the result is A true and
        /// B false.
        /// </summary>
        public static BusinessResult<Dictionary<string, bool>> HasFarmGroupRightV2(Guid userId, HashSet<string> sirets, ConnectBase connect)
        {
            BusinessResult<Dictionary<string, bool>> result = new BusinessResult<Dictionary<string, bool>>();

            result.Value = new Dictionary<string, bool>();

            using (DataAccessSession<SqlDataExceptionHandler<Common.Third.Third>> dataAccessSession = new DataAccessSession<SqlDataExceptionHandler<Common.Third.Third>>(connect, result))
            {
                // The seed step makes sirets with no matching farm come back as 0 instead of being
                // missing from the reader.
                string query = @"DECLARE @SIRETRIGHTS TABLE (Code nvarchar(200), HasRight smallint);
                                 INSERT INTO @SIRETRIGHTS
                                 SELECT Code, 0 FROM @Sirets; 

                IF EXISTS 
                    (
                        SELECT 1 
                            FROM PV.Third ThirdUser 
                            WHERE ThirdUser.DomainId = @DomainId
                                AND ThirdUser.UserId = @UserId
                                AND HasAllFarmGroupRights = 1
                    ) 
                        UPDATE @SIRETRIGHTS SET HasRight = 1;
                    ELSE
                    UPDATE @SIRETRIGHTS 
                    SET HasRight = 1
                    WHERE Code IN (
                        SELECT T.NationalIdentification 
                             FROM PV.Third ThirdUser
                             INNER JOIN PV.Third_FarmGroup ON  PV.Third_FarmGroup.DomainId = ThirdUser.DomainId AND PV.Third_FarmGroup.ThirdId = ThirdUser.id
                             INNER JOIN PV.Farm F ON  PV.Third_FarmGroup.FarmGroupId = F.FarmGroupId AND PV.Third_FarmGroup.DomainId = F .DomainId
                             INNER JOIN PV.Third T ON F.FarmId = T.Id and T.NationalIdentification IN (SELECT Code FROM @SIRETRIGHTS)
                             WHERE ThirdUser.DomainId = @DomainId AND ThirdUser.UserId = @UserId);

                                SELECT Code, HasRight FROM @SIRETRIGHTS;";

                using (DataAccessCommand command = dataAccessSession.CreateSqlCommand(query))
                {
                    //------- Paramètre de l'instruction SQL --------
                    command.Parameters.Add(SqlQueryService.CreateStringTableParameter("@Sirets", sirets));
                    command.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
                    command.Parameters.Add(SqlQueryService.CreateGuidParameter("@UserId", userId));
                    //-----------------------------------------------

                    using (DataAccessReaderResult dataAccessReaderResult = command.ExecuteReader())
                    {
                        while (dataAccessReaderResult.Read())
                        {
                            // HasRight is a smallint in the table variable, so it is read as a
                            // short. The input is a HashSet, so no code is sent twice and
                            // Dictionary.Add does not meet a duplicate key.
                            result.Value.Add(dataAccessReaderResult.GetStringValue("Code"), dataAccessReaderResult.GetValue<short>("HasRight") == 1);
                        }
                    }
                }

                if (!result.HasViolations())
                    dataAccessSession.Complete();
            }

            return result;
        }

        #region Default filter

        /// <summary>
        /// Initializes the default filter of the third.
        /// </summary>
        /// <param name="third">The <see cref="Third"/> that has a default filter.</param>
        /// <param name="thirdInfoLevels">The <see cref="ThirdInfoLevels"/> about the <see cref="Third"/>.</param>
        /// <param name="connect">The <see cref="Progiciel.Data.Connect"/>.</param>
        /// <param name="businessResult">The <see cref="BusinessResult"/>.</param>
        protected static void InitializeDefaultFilter(Common.Third.Third third, ThirdInfoLevels thirdInfoLevels, Progiciel.Data.Connect connect, BusinessResult businessResult)
        {
            // Runs only when user infos are part of the operation and a user is attached;
            // otherwise nothing is done. The lookups feed LoadAndSaveDefaultFilter in order:
            // company ids, then farm group ids, from which the farm ids are read.
            ParameterHelper.CheckNullParameter(third, "third");
            ParameterHelper.CheckNullParameter(connect, "connect");

            if ((thirdInfoLevels & ThirdInfoLevels.UserInfos) != ThirdInfoLevels.UserInfos)
            {
                return;
            }

            if (third.AttachedUser == null)
            {
                return;
            }

            using (TransactionScope transactionScope = TransactionScopeHelper.GetNewTransactionScope())
            {
                Progiciel.Data.Connect connectLocal = DalHelper.GetConnectLocal(connect);

                try
                {
                    // A violation already in the result stops the work before any lookup, and the
                    // scope is then disposed uncompleted.
                    if (businessResult.HasViolations())
                    {
                        return;
                    }

                    // Recupère les identifiants de sociétés
                    List<Guid> companyIds = ThirdDalService.GetDefaultFilterCompanyIds(third, connectLocal);

                    // Récupère les identifiants des groupes de fermes
                    List<Guid> farmGroupIds = ThirdDalService.GetDefaultFilterFarmGroupIds(third);

                    // Recupère les identifiants de fermes
                    List<Guid> farmIds = ThirdDalService.GetDefaultFilterFarmIds(connectLocal, farmGroupIds);

                    // Charge et enregistre le filtre par défaut
                    businessResult.Merge(ThirdDalService.LoadAndSaveDefaultFilter(third, connectLocal, companyIds, farmIds));

                    if (!businessResult.HasViolations())
                        transactionScope.Complete();
                }
                finally
                {
                    DalHelper.DisposeConnectLocal(connectLocal, connect);
                }
            }
        }

        /// <summary>
        /// Gets the company identifiers of the default filter of the third.
        /// </summary>
        /// <param name="third">The <see cref="Third"/> that has a default filter.</param>
        /// <param name="connectLocal">The local <see cref="Progiciel.Data.Connect"/>.</param>
        /// <returns>The identifiers of the companies.</returns>
        private static List<Guid> GetDefaultFilterCompanyIds(Common.Third.Third third, Progiciel.Data.Connect connectLocal)
        {
            // For a COOP solution the list stays empty. Otherwise a FarmLabor gets the company of
            // its own farm group. A CompanyLabor gets its own company or, when that company is of
            // the cooperative kind, every company of the domain that is not cooperative. Other
            // thirds run no query. Empty ids are dropped.
            CustomerKind customerKind = FunctionManagerServerHelper.GetSolutionCustomerKind();

            List<Guid> companyIds;
            Guid farmGroupId = Guid.Empty;
            Guid companyId = Guid.Empty;
            companyIds = new List<Guid>();

            if (customerKind != CustomerKind.COOP)
            {
                string query = string.Empty;
                if (third is Common.Third.FarmLabor.FarmLabor)
                {
                    farmGroupId = (third as Common.Third.FarmLabor.FarmLabor).Description.FarmGroupId;
                    query = @"SELECT PV.FarmGroup.CompanyId as CompanyId
                                                    FROM PV.FarmGroup 
                                                    WHERE PV.FarmGroup.Id = @FarmGroupId
                                                    AND PV.FarmGroup.DomainId = @DomainId;";
                }
                if (third is Common.Third.CompanyLabor.CompanyLabor)
                {
                    companyId = (third as Common.Third.CompanyLabor.CompanyLabor).Description.CompanyId;
                    // IF EXISTS tests whether the third's company is cooperative. If it is, the
                    // query returns every non-cooperative company of the domain; otherwise it
                    // returns the third's own company id as a single row.
                    query = @" IF EXISTS (SELECT PV.Company.CompanyId 
                                                                    FROM PV.Company 
                                                                    WHERE PV.Company.DomainId = @DomainId
                                                                    AND PV.Company.CompanyId = @CompanyId
                                                                    AND PV.Company.CompanyKindId = @CompanyKindId)
                                                            SELECT PV.Company.CompanyId as CompanyId
                                                            FROM PV.Company
                                                            WHERE PV.Company.DomainId = @DomainId
                                                            AND PV.Company.CompanyKindId <> @CompanyKindId
                                                        ELSE
                                                            SELECT @CompanyId as CompanyId;";
                }

                if (!string.IsNullOrEmpty(query))
                {
                    using (SqlCommand command = connectLocal.CreateSqlCommand(query))
                    {
                        //------- Paramètre de l'instruction SQL --------
                        command.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
                        // All parameters are added whichever of the two texts was chosen, and each
                        // text uses only the ones it names.
                        command.Parameters.Add(SqlQueryService.CreateGuidParameter("@CompanyLaborId", third.Id));
                        command.Parameters.Add(SqlQueryService.CreateGuidParameter("@FarmGroupId", farmGroupId));
                        command.Parameters.Add(SqlQueryService.CreateGuidParameter("@CompanyId", companyId));
                        command.Parameters.Add(SqlQueryService.CreateIntParameter(
                            "CompanyKindId"
                            , Convert.ToInt32(EnumHelperPV.StringValueOf(CompanyKind.COOPERATIVE), CultureInfo.InvariantCulture)
                            ));
                        //-----------------------------------------------

                        using (SqlDataReader myReader = command.ExecuteReader())
                        {
                            while (myReader.Read())
                            {
                                if (!GuidHelper.IsNullOrEmpty(SqlQueryService.GetGuidFromDataReader(myReader, "CompanyId")))
                                {
                                    companyIds.Add(SqlQueryService.GetGuidFromDataReader(myReader, "CompanyId"));
                                }
                            }
                        }
                    }
                }
            }

            return companyIds;
        }

        /// <summary>
        /// Gets the farm group identifiers of the default filter of the third.
        /// </summary>
        /// <param name="third">The <see cref="Third"/> that has a default filter.</param>
        /// <returns>The identifiers of the farm groups.</returns>
        private static List<Guid> GetDefaultFilterFarmGroupIds(Common.Third.Third third)
        {
            List<Guid> farmGroupIds = new List<Guid>();

            // A FarmLabor with listed rights (flag 0) takes its ids from FarmGroupRights, and one
            // with all rights (flag 1) takes only its own farm group id. Any other third, or any
            // other flag value, gives an empty list.
            if (third.ThirdDescription.HasAllFarmGroupRights == 0)
            {
                if (third is Common.Third.FarmLabor.FarmLabor && third.FarmGroupRights != null)
                {
                    foreach (ThirdFarmGroupRight farmGroupRight in third.FarmGroupRights)
                    {
                        farmGroupIds.Add(farmGroupRight.Id);
                    }
                }
            }
            else if (third.ThirdDescription.HasAllFarmGroupRights == 1)
            {
                if (third is Common.Third.FarmLabor.FarmLabor)
                {
                    farmGroupIds.Add((third as Common.Third.FarmLabor.FarmLabor).Description.FarmGroupId);
                }
            }

            return farmGroupIds;
        }

        /// <summary>
        /// Gets the farm identifiers of the default filter of the third.
        /// </summary>
        /// <param name="connectLocal">The local <see cref="Progiciel.Data.Connect"/>.</param>
        /// <param name="farmGroupIds">The identifiers of the farm groups.</param>
        /// <returns>The identifiers of the farms.</returns>
        private static List<Guid> GetDefaultFilterFarmIds(Progiciel.Data.Connect connectLocal, List<Guid> farmGroupIds)
        {
            List<Guid> farmIds = new List<Guid>();

            // No farm group ids means no farms, so the query is skipped and an empty list is
            // returned.
            if (farmGroupIds.Count > 0)
            {
                string query = @"SELECT PV.Farm.FarmId as FarmId 
                                                    FROM PV.Farm 
                                                    WHERE PV.Farm.DomainId = @DomainId 
                                                    AND PV.Farm.FarmGroupId IN (SELECT Id FROM @FarmGroupIds); ";

                using (SqlCommand command = connectLocal.CreateSqlCommand(query))
                {
                    //------- Paramètre de l'instruction SQL --------
                    command.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
                    command.Parameters.Add(SqlQueryService.CreateGuidTableParameter("@FarmGroupIds", farmGroupIds));
                    //-----------------------------------------------

                    using (SqlDataReader myReader = command.ExecuteReader())
                    {
                        while (myReader.Read())
                        {
                            farmIds.Add(SqlQueryService.GetGuidFromDataReader(myReader, "FarmId"));
                        }
                    }
                }
            }

            return farmIds;
        }

        /// <summary>
        /// Loads and saves the default filter of the third.
        /// </summary>
        /// <param name="third">The <see cref="Third"/>.</param>
        /// <param name="connectLocal">The local <see cref="Progiciel.Data.Connect"/>.</param>
        /// <param name="companyIds">The identifiers of the companies.</param>
        /// <param name="farmIds">The identifiers of the farms.</param>
        /// <returns>A <see cref="BusinessResult"/>.</returns>
        private static BusinessResult LoadAndSaveDefaultFilter(Common.Third.Third third, Progiciel.Data.Connect connectLocal, List<Guid> companyIds, List<Guid> farmIds)
        {
            // If the third already has back-office settings stored, only their farm and company
            // ids are replaced and saved. Otherwise new settings are built. The harvest year comes
            // from the global rule when it is set, else from the solution's back-office settings.
            // IsSettingsAlwaysUpdated and StartingScreen come from the rule, as does IsShowOnLoad
            // for managers; IsShowOnLoad is false for plain users. Without solution settings
            // nothing is saved.
            BusinessResult result;
            DefaultFilterSettingsDalService defaultFilterSettingsDalService = new DefaultFilterSettingsDalService();
            // These are the settings stored for this third in the back-office context; a null here
            // means the third has none yet.
            DefaultFilterSettings thirdDefaultFilterSettings = defaultFilterSettingsDalService.LoadDataBaseSettings(PVContextLevel.backoffice, third.Id, ServiceContext.Current.DomainId, connectLocal, out result) as DefaultFilterSettings;

            if (!result.HasViolations() && thirdDefaultFilterSettings != null)
            {
                thirdDefaultFilterSettings.FarmIds = farmIds;
                thirdDefaultFilterSettings.CompanyIds = companyIds;
                BusinessResult businessResultUpdateDefaultFilter;
                defaultFilterSettingsDalService.SaveDataBaseSettings(PVContextLevel.backoffice, third.Id, ServiceContext.Current.DomainId, thirdDefaultFilterSettings, connectLocal, out businessResultUpdateDefaultFilter);
                result.Merge(businessResultUpdateDefaultFilter);

                return result;
            }

            BusinessResult businessResult;

            // The harvest year is taken only from the global rule. When that rule is missing, the
            // computing-rule fallback below supplies the other fields but not the harvest year,
            // which then comes from the solution settings.
            Guid harvestYearIdRule = Guid.Empty;
            DefaultFilterSettings defaultFilterSettingsRule = defaultFilterSettingsDalService.LoadSettings(PVContextLevel.globalRule, connectLocal, out businessResult) as DefaultFilterSettings;

            if (defaultFilterSettingsRule != null)
            {
                harvestYearIdRule = defaultFilterSettingsRule.HarvestYearId;
            }

            result.Merge(businessResult);

            if (result.HasViolations())
            {
                return result;
            }

            if (defaultFilterSettingsRule == null)
            {
                // This is the fallback used when no global rule exists.
                defaultFilterSettingsRule = defaultFilterSettingsDalService.LoadSettings(PVContextLevel.computingRule, connectLocal, out businessResult) as DefaultFilterSettings;
                result.Merge(businessResult);
            }

            if (result.HasViolations())
            {
                return result;
            }

            DefaultFilterSettings solutionDefaultFilterSettings = defaultFilterSettingsDalService.LoadSettings(PVContextLevel.backoffice, connectLocal, out businessResult) as DefaultFilterSettings;
            result.Merge(businessResult);

            if (result.HasViolations() || solutionDefaultFilterSettings == null)
            {
                return result;
            }

            DefaultFilterSettings newDefaultFilterSettings = new DefaultFilterSettings();
            newDefaultFilterSettings.FarmIds = farmIds;
            newDefaultFilterSettings.CompanyIds = companyIds;

            // An empty rule harvest year counts as unset, so the solution's year is used instead.
            if (!GuidHelper.IsNullOrEmpty(harvestYearIdRule))
            {
                newDefaultFilterSettings.HarvestYearId = harvestYearIdRule;
            }
            else
            {
                newDefaultFilterSettings.HarvestYearId = solutionDefaultFilterSettings.HarvestYearId;
            }

            newDefaultFilterSettings.IsSettingsAlwaysUpdated = defaultFilterSettingsRule.IsSettingsAlwaysUpdated;

            // The user kind decides IsShowOnLoad: MANAGER copies the rule, USER forces false, and
            // any other kind keeps the default of a new DefaultFilterSettings.
            ThirdUserKind thirdKind = ComputeRightDalService.GetThirdUserKind(third.AttachedUser.Id, connectLocal, result);
            if (result.HasViolations())
            {
                return result;
            }

            if (thirdKind == ThirdUserKind.MANAGER)
            {
                newDefaultFilterSettings.IsShowOnLoad = defaultFilterSettingsRule.IsShowOnLoad;
            }
            else
            {
                if (thirdKind == ThirdUserKind.USER)
                {
                    newDefaultFilterSettings.IsShowOnLoad = false;
                }
            }

            newDefaultFilterSettings.StartingScreen = defaultFilterSettingsRule.StartingScreen;

            BusinessResult businessResultSave;
            defaultFilterSettingsDalService.SaveDataBaseSettings(PVContextLevel.backoffice, third.Id, ServiceContext.Current.DomainId, newDefaultFilterSettings, connectLocal, out businessResultSave);
            result.Merge(businessResultSave);

            return result;
        }

        #endregion

        #region Login

        /// <summary>
        /// Reads the login of a user from PV.Users in the current domain. If no row matches, the
        /// result is null; if several did, the loop would keep the last one read. The session is
        /// completed only when br reports success.
        /// </summary>
        public static string GetLogin(Guid userId, ConnectBase connect, BusinessResult br)
        {
            string query = @"SELECT U.Login AS Login FROM PV.Users U WHERE U.Id = @UserId AND U.DomainId = @DomainId";

            string login = null;

            using (DataAccessSession<SqlDataExceptionHandler<object>> dataAccessSession = new DataAccessSession<SqlDataExceptionHandler<object>>(connect, br))
            {
                using (DataAccessCommand command = dataAccessSession.CreateSqlCommand(query))
                {
                    command.Parameters.Add(SqlQueryService.CreateGuidParameter("@UserId", userId));
                    command.Parameters.Add(SqlQueryService.CreateDomainIdParameter("@DomainId"));
                    using (DataAccessReaderResult dataAccessReaderResult = command.ExecuteReader())
                    {
                        while (dataAccessReaderResult.Read())
                        {
                            login = SqlQueryService.GetStringFromDataReader(dataAccessReaderResult, "Login");
                        }
                    }

                    if (br.IsSuccess)
                        dataAccessSession.Complete();
                }

                return login;
            }
        }

        #endregion

        #endregion
    }
}
