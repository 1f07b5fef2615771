/*
 * Reads, inserts and updates the TreatmentKind rows of the current domain. The insert and update
 * methods each open a RequiresNew TransactionScope and a connection, then run one parameterized
 * batch per non-null entity, stopping at the first SqlException. They complete the scope only when
 * businessResult has no violations. When NeedUpdateLockedUserData holds, each batch also carries
 * the change to linked rows in domains other than @LanlavikDomainId. The load method builds a
 * domain-filtered query, optionally narrowed to a set of ids, and in synchronisation mode bounds
 * it with a threshold value and then records the last entity id.
 */
using System;
using System.Collections.Generic;
using System.Data;
using Lanlavik.Data;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.BusinessFilter;
using Lanlavik.PV.Common.List.TreatmentKind;
using Lanlavik.Progiciel.Data;
using Lanlavik.PV.Common.DalTools;
using Lanlavik.PV.Common.Sync;
using Microsoft.Data.SqlClient;
using System.Transactions;
using Lanlavik.PV.Common.Threshold;

namespace Lanlavik.PV.Core.List.TreatmentKind
{
    using TreatmentKind = Lanlavik.PV.Common.List.TreatmentKind.TreatmentKind;

    /// <summary>
    /// Holds no instance state; every method opens and disposes its own connection.
    /// </summary>
    public class TreatmentKindDalService
    {
        /// <summary>
        /// The concept passed to SyncSqlQueryService.UseContextInQuery for every write command.
        /// </summary>
        public static SyncConcept SyncConcept
        {
            get
            {
                return SyncConcept.UtilisateurTraitement;
            }
        }

        /// <summary>
        /// True only when a sync context exists, its SynchronizationCode is non-empty, and that
        /// code maps to TaskPVKind.Year or TaskPVKind.Declarative. It is re-evaluated on every
        /// read, so the write methods read it twice: once to build the SQL text and once to add the
        /// parameter that text needs.
        /// </summary>
        public static bool NeedUpdateLockedUserData
        {
            get
            {
                return SyncSqlQueryService.CurrentSyncContext != null && !string.IsNullOrEmpty(SyncSqlQueryService.CurrentSyncContext.SynchronizationCode)
                     && (EnumHelperPV.EnumValueOf<TaskPVKind>(SyncSqlQueryService.CurrentSyncContext.SynchronizationCode) == TaskPVKind.Year || EnumHelperPV.EnumValueOf<TaskPVKind>(SyncSqlQueryService.CurrentSyncContext.SynchronizationCode) == TaskPVKind.Declarative);
            }
        }

        /// <summary>
        /// Ajout de nouveaux traitements d'une collection d'entité
        /// </summary>
        /// <param name="treatmentKindFilter">Contient le contexte de calcul</param>
        /// <param name="treatmentKinds">Collection d'entité dont il faut faire l'ajout</param>
        /// <param name="businessResult">Result obtenue à la fin de l'opération </param>
        public void AddTreatmentKinds(TreatmentKindFilter treatmentKindFilter, TreatmentKindCollection treatmentKinds, Lanlavik.Data.BusinessResult businessResult)
        {
            ParameterHelper.CheckNullParameter(treatmentKinds, "treatmentKinds");
            ParameterHelper.CheckNullParameter(treatmentKindFilter, "treatmentKindFilter");
            // The sync check receives true when the filter's FilterInfoLevels includes the
            // Synchronisation flag, whatever other flags are set.
            SyncSqlQueryService.CheckSyncNullParameter((treatmentKindFilter.FilterInfoLevels & FilterInfoLevels.Synchronisation) == FilterInfoLevels.Synchronisation);
            // A null businessResult is replaced by a local one, so the caller cannot see the
            // violations, though they still decide whether the scope completes.
            if (businessResult == null)
            {
                businessResult = new Lanlavik.Data.BusinessResult();
            }

            // RequiresNew gives these inserts a transaction of their own, apart from any ambient
            // one; leaving the scope without Complete means nothing enlisted in it is committed.
            using (TransactionScope scope = TransactionScopeHelper.GetNewTransactionScope(TransactionScopeOption.RequiresNew))
            {
                using (Lanlavik.Progiciel.Data.Connect conn = new Lanlavik.Progiciel.Data.Connect())
                {
                    conn.Open();

                    // Inserts the entity into the current domain under its own Id.
                    string treatKindQuery = @"INSERT INTO PV.TreatmentKind (  PV.TreatmentKind.Id,
                                                                            PV.TreatmentKind.Name,
                                                                            PV.TreatmentKind.Code,
                                                                            PV.TreatmentKind.NationalTreatmentKindId, 
                                                                            PV.TreatmentKind.DomainId)
                                                values( @Id,
                                                        @Name,
                                                        @Code,
                                                        @NationalTreatmentKindId,
                                                        @DomainId);";
                    // The copy statement adds one row per domain whose Id differs from
                    // @LanlavikDomainId. Each copy gets a fresh NEWID(), the same Name and Code,
                    // and a NationalTreatmentKindId equal to the new row's @Id. Example: with
                    // three such domains, one entity produces one plus three, so four rows.
                    if (NeedUpdateLockedUserData)
                    {
                        treatKindQuery += @" INSERT INTO PV.TreatmentKind (Id, Name, Code, NationalTreatmentKindId, DomainId)
                                                    SELECT NEWID(), @Name, @Code, @Id, D.Id
                                                    FROM PV.Domain D
                                                    WHERE D.Id <> @LanlavikDomainId; ";
                    }

                    // Null entries are skipped without recording anything.
                    foreach (TreatmentKind Treatment in treatmentKinds)
                    {
                        if (Treatment != null)
                        {
                            try
                            {
                                using (SqlCommand command = conn.CreateSqlCommand(treatKindQuery))
                                {
                                    command.Parameters.Clear();
                                    command.Parameters.Add(SqlQueryService.CreateGuidParameter("@Id", Treatment.Id));
                                    command.Parameters.Add(SqlQueryService.CreateStringParameter("@Name", Treatment.Name, false));
                                    command.Parameters.Add(SqlQueryService.CreateStringParameter("@Code", Treatment.Code, false));
                                    command.Parameters.Add(SqlQueryService.CreateNullableGuidParameter("@NationalTreatmentKindId", Treatment.NationalTreatmentKindId));
                                    // @LanlavikDomainId is declared only when the copy statement is
                                    // present, so this condition must match the one that built the
                                    // query text.
                                    if (NeedUpdateLockedUserData)
                                    {
                                        command.Parameters.Add(SqlQueryService.CreateLanlavikDomainIdParameter("@LanlavikDomainId"));
                                    }
                                    command.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
                                    // Called only after every parameter is in place, just before
                                    // execution.
                                    SyncSqlQueryService.UseContextInQuery(SyncConcept, command);
                                    command.ExecuteNonQuery();
                                }
                            }
                            catch (SqlException sqlEx)
                            {
                                // The handler records the SQL error against this entity in
                                // businessResult. The break then stops the loop, so later entities
                                // are never attempted.
                                SqlDataExceptionHandler<TreatmentKind> dataException = new SqlDataExceptionHandler<TreatmentKind>();
                                dataException.Analyze(sqlEx, Treatment, businessResult);
                                break;
                            }

                        }
                    }
                    // Violations already present in businessResult on entry also block completion,
                    // so a batch in which every insert succeeded can still go uncommitted.
                    if (!businessResult.HasViolations())
                    {
                        scope.Complete();
                    }
                }
            }
        }

        /// <summary>
        /// Chargement des traitements d'une collection d'entité
        /// </summary>
        /// <param name="treatmentKindFilter">Contient le contexte de calcul</param>
        /// <param name="businessResult">Result obtenue à la fin de l'opération </param>
        /// <returns> collection de Traitements </returns>
        public TreatmentKindCollection LoadTreatmentKinds(TreatmentKindFilter treatmentKindFilter, Lanlavik.Data.BusinessResult businessResult)
        {
            ParameterHelper.CheckNullParameter(treatmentKindFilter, "treatmentKindFilter");
            SyncSqlQueryService.CheckSyncNullParameter((treatmentKindFilter.FilterInfoLevels & FilterInfoLevels.Synchronisation) == FilterInfoLevels.Synchronisation);
            if (businessResult == null)
            {
                businessResult = new Lanlavik.Data.BusinessResult();
            }
            // Stays null until the command is built, which is why the early return on threshold
            // violations yields null rather than an empty collection.
            TreatmentKindCollection treatmentKinds = null;
            // Read once, up front; it decides for every row whether only Id is filled.
            var syncAction = SyncSqlQueryService.GetSyncAction();
            using (Connect connect = new Connect())
            {
                connect.Open();

                // Only rows of @DomainId are selected, and the command is passed to
                // SqlQueryService.CompleteQuery before it executes.
                string query = @"   @SELECT PV.TreatmentKind.Id,
                                                    PV.TreatmentKind.Name,
                                                    PV.TreatmentKind.Code,
                                                    PV.TreatmentKind.NationalTreatmentKindId 
                                            @FROM  PV.TreatmentKind 
                                            @WHERE PV.TreatmentKind.DomainId= @DomainId ";
                // The IN clause and the @TreatmentKindIds table parameter are added under the same
                // condition, so a null or empty IdsToLoad loads every row of the domain.
                if (treatmentKindFilter.SyncFilter != null && treatmentKindFilter.SyncFilter.IdsToLoad != null && treatmentKindFilter.SyncFilter.IdsToLoad.Count > 0)
                {
                    query += " AND PV.TreatmentKind.Id IN (SELECT Id FROM @TreatmentKindIds) ";
                }

                try
                {
                    using (SqlCommand command = connect.CreateSqlCommand(query))
                    {
                        command.Parameters.Clear();
                        command.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
                        if (treatmentKindFilter.SyncFilter != null && treatmentKindFilter.SyncFilter.IdsToLoad != null && treatmentKindFilter.SyncFilter.IdsToLoad.Count > 0)
                        {
                            command.Parameters.Add(SqlQueryService.CreateGuidTableParameter("@TreatmentKindIds", treatmentKindFilter.SyncFilter.IdsToLoad));
                        }

                        int lastEntityId = 0;
                        // This branch runs only when FilterInfoLevels equals Synchronisation
                        // exactly. The earlier sync check tests the flag alone, so a filter that
                        // combines Synchronisation with other levels takes the else branch.
                        if (treatmentKindFilter.FilterInfoLevels == FilterInfoLevels.Synchronisation)
                        {
                            var threshFound = new BusinessResult();
                            // Reads the stored value for ThresholdConcept.Concept1 into a separate
                            // result and merges it. The method then returns null if businessResult
                            // now holds any violation, including one present on entry.
                            lastEntityId = ThresholdService.GetThresholdValue(ThresholdConcept.Concept1, connect, threshFound);
                            businessResult.Merge(threshFound);
                            if (businessResult.HasViolations())
                            {
                                return treatmentKinds;
                            }

                            SqlQueryService.CompleteQuery(command, "PV.TreatmentKind", "Id", lastEntityId);
                        }
                        else
                        {
                            SqlQueryService.CompleteQuery(command, "PV.TreatmentKind", "Id");
                        }

                        treatmentKinds = new TreatmentKindCollection();

                        using (var dr = command.ExecuteReader())
                        {
                            TreatmentKind Treatment;
                            while (dr.Read())
                            {
                                Treatment = new Lanlavik.PV.Common.List.TreatmentKind.TreatmentKind();
                                Treatment.Id = SyncSqlQueryService.GetEntityId<Guid>(dr, "Id");
                                // For an AskingDelete sync action only Id is read, and the other
                                // fields keep their defaults.
                                if (syncAction != Common.Sync.SyncAction.AskingDelete)
                                {
                                    Treatment.NationalTreatmentKindId = SqlQueryService.GetNullableGuidFromDataReader(dr, "NationalTreatmentKindId");
                                    Treatment.Name = SqlQueryService.GetStringFromDataReader(dr, "Name");
                                    Treatment.Code = SqlQueryService.GetStringFromDataReader(dr, "Code");
                                }
                                treatmentKinds.Add(Treatment);
                            }

                            if (treatmentKindFilter.FilterInfoLevels == FilterInfoLevels.Synchronisation)
                            {
                                // Runs under the same exact Synchronisation test that read the
                                // threshold, passing the loaded Ids and that threshold value.
                                SyncSqlQueryService.SaveLastEntityId(treatmentKinds, item => item.Id, lastEntityId);
                            }
                        }
                    }
                }
                catch (SqlException sqlEx)
                {
                    // The error is analysed without an entity, and null is returned, discarding
                    // any rows already read.
                    SqlDataExceptionHandler<TreatmentKind> DataException = new SqlDataExceptionHandler<TreatmentKind>();
                    DataException.Analyze(sqlEx, businessResult);
                    return null;
                }
            }
            return treatmentKinds;
        }

        /// <summary>
        /// Mise à jour des traitements d'une collection d'entité
        /// </summary>
        /// <param name="treatmentKindFilter">Contient le contexte de calcul</param>
        /// <param name="treatmentKinds">Collection d'entité dont il faut faire la mise à jour</param>
        /// <param name="businessResult">Result obtenue à la fin de l'opération </param>
        public void UpdateTreatmentKinds(TreatmentKindFilter treatmentKindFilter, TreatmentKindCollection treatmentKinds, Lanlavik.Data.BusinessResult businessResult)
        {
            ParameterHelper.CheckNullParameter(treatmentKinds, "treatmentKinds");
            ParameterHelper.CheckNullParameter(treatmentKindFilter, "treatmentKindFilter");
            SyncSqlQueryService.CheckSyncNullParameter((treatmentKindFilter.FilterInfoLevels & FilterInfoLevels.Synchronisation) == FilterInfoLevels.Synchronisation);
            if (businessResult == null)
            {
                businessResult = new Lanlavik.Data.BusinessResult();
            }
            using (TransactionScope scope = TransactionScopeHelper.GetNewTransactionScope(TransactionScopeOption.RequiresNew))
            {

                using (Lanlavik.Progiciel.Data.Connect conn = new Lanlavik.Progiciel.Data.Connect())
                {
                    conn.Open();

                    // Updates only the row matching both @DomainId and @Id, overwriting Name, Code
                    // and NationalTreatmentKindId.
                    string sTreatment = @"UPDATE PV.TreatmentKind
                                                SET PV.TreatmentKind.Name=@Name,
                                                    PV.TreatmentKind.Code=@Code, 
                                                    PV.TreatmentKind.NationalTreatmentKindID=@NationalTreatmentKindId 
                                                WHERE PV.TreatmentKind.DomainId=@DomainId 
                                                AND PV.TreatmentKind.Id=@Id ; ";
                    if (NeedUpdateLockedUserData)
                    {
                        // Linked rows in other domains receive the new Name and Code. Their
                        // NationalTreatmentKindId still equals @Id, so the link made by
                        // AddTreatmentKinds is kept.
                        sTreatment += @"UPDATE TK
                                                        SET Name = @Name
                                                        , Code = @Code
                                                        FROM PV.TreatmentKind TK
                                                        WHERE TK.NationalTreatmentKindId = @Id
                                                        AND TK.DomainId <> @LanlavikDomainId;
                                                        ";
                    }

                    foreach (TreatmentKind Treatment in treatmentKinds)
                    {
                        if (Treatment != null)
                        {
                            try
                            {
                                using (SqlCommand command = conn.CreateSqlCommand(sTreatment))
                                {
                                    command.Parameters.Clear();
                                    command.Parameters.Add(SqlQueryService.CreateGuidParameter("@Id", Treatment.Id));
                                    command.Parameters.Add(SqlQueryService.CreateStringParameter("@Name", Treatment.Name, false));
                                    command.Parameters.Add(SqlQueryService.CreateStringParameter("@Code", Treatment.Code, false));
                                    command.Parameters.Add(SqlQueryService.CreateNullableGuidParameter("@NationalTreatmentKindId", Treatment.NationalTreatmentKindId));
                                    command.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
                                    if (NeedUpdateLockedUserData)
                                    {
                                        command.Parameters.Add(SqlQueryService.CreateLanlavikDomainIdParameter("@LanlavikDomainId"));
                                    }
                                    SyncSqlQueryService.UseContextInQuery(SyncConcept, command);
                                    // A zero row count is recorded as a NotExistError on the
                                    // entity. Unlike a SqlException it does not stop the loop, but
                                    // it still prevents the scope from completing.
                                    if (command.ExecuteNonQuery() == 0)
                                    {
                                        businessResult.EntitiesRef[Treatment].Violations.Add(BusinessErrorKindsPV.EntityRef.NotExistError, BusinessViolationLevel.Error, "Common.Message.ErrorEntityNotExist");
                                    }
                                }
                            }
                            catch (SqlException sqlEx)
                            {
                                SqlDataExceptionHandler<TreatmentKind> dataException = new SqlDataExceptionHandler<TreatmentKind>();
                                dataException.Analyze(sqlEx, Treatment, businessResult);
                                // The loop stops at the first SQL error, as in AddTreatmentKinds,
                                // and the recorded violation keeps the scope from completing.
                                break;
                            }
                        }
                    }
                    if (!businessResult.HasViolations())
                    {
                        scope.Complete();
                    }
                }
            }
        }
    }
}
