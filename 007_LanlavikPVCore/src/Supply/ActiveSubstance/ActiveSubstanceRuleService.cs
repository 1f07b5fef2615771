/*
 * Checks active substances for duplicate names and codes, picks a free name for a substance, and
 * reports which active substances are still referenced, all against SQL data filtered to the
 * current domain. CheckActiveSubstancesUnicity runs the in-memory duplicate checks on the
 * submitted collection first, then one database check per substance, and merges every error into a
 * single BusinessResult. Code checks run only when the user has a right on one function. Each
 * database method opens its own DataAccessSession and completes it only when the errors it holds
 * are the expected business ones, such as unicity or usage errors.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.DalTools;
using Lanlavik.PV.Common.Right;
using Lanlavik.PV.Common.Supply.ActiveSubstance;
using Lanlavik.Data;
using Lanlavik.Rights;
using Lanlavik.PV.Common.Sync;

namespace Lanlavik.PV.Core.Supply.ActiveSubstance
{
    /// <summary>
    /// Service métier de l'entité ActiveSubstance
    /// </summary>
    public static class ActiveSubstanceRuleService
    {
        /// <summary>
        /// Vérifie l'unicité du nom et du code pour une liste de substances actives.
        /// </summary>
        /// <param name="activeSubstances">Liste de substances actives à vérifier.</param>
        /// <returns>BusinessResult contenant les éventuelles erreurs.</returns>
        public static BusinessResult CheckActiveSubstancesUnicity(ActiveSubstanceCollection activeSubstances)
        {
            // A null collection is rejected here, before the rights lookup and before any query
            // runs.
            ParameterHelper.CheckNullParameter(activeSubstances, "activeSubstances");
            var businessResult = new BusinessResult();

            FunctionManager functionManager = null;
            // If loading the function rights fails, businessResult is not successful, so no
            // unicity check runs and the caller gets only the rights error.
            functionManager = ComputeRightDalService.GetFunctions(null, businessResult, false);
            if (businessResult.IsSuccess)
            {
                // This function decides whether codes are checked. When it is missing or its right
                // type is None, only names are checked, both inside the collection and in the
                // database.
                Function functionActiveSubstance = functionManager.GetFunction("13");
                // The in-collection check catches duplicates between submitted items that the
                // database queries cannot see, since those items are not stored yet.
                businessResult.Merge(CheckActiveSubstanceNameUnicityInCollection(activeSubstances));
                if (functionActiveSubstance is not null && functionActiveSubstance.RightType != RightType.None)
                {
                    businessResult.Merge(CheckActiveSubstanceCodeUnicityInCollection(activeSubstances));
                }

                // Each substance costs one query per checked field, each in its own session: 10
                // substances with the code right give 20 queries. Their errors add to those from
                // the in-collection checks, so one duplicate can be reported by both.
                foreach (Common.Supply.ActiveSubstance.ActiveSubstance activeSubstance in activeSubstances)
                {
                    businessResult.Merge(CheckActiveSubstanceNameUnicity(activeSubstance));
                    if (functionActiveSubstance is not null && functionActiveSubstance.RightType != RightType.None)
                    {
                        businessResult.Merge(CheckActiveSubstanceCodeUnicity(activeSubstance));
                    }
                }
            }

            return businessResult;
        }

        /// <summary>
        /// Check l'unicité du nom de la substance active.
        /// </summary>
        /// <param name="activeSubstance">La substance active à vérifier.</param>
        /// <returns>Résultat du traitement.</returns>
        [ExcludeFromCodeCoverage]
        private static BusinessResult CheckActiveSubstanceNameUnicity(Common.Supply.ActiveSubstance.ActiveSubstance activeSubstance)
        {
            // A null substance is rejected before a session is opened.
            ParameterHelper.CheckNullParameter(activeSubstance, "activeSubstance");
            var businessResult = new BusinessResult();
            string sql = null;
            using (var dataAccessSession = new DataAccessSession<SqlDataExceptionHandlerActiveSubstance>(businessResult))
            {
                // The query returns 0 when another row of the same domain already has this name,
                // and 1 otherwise. Excluding the row's own Id lets an update keep its current name
                // without an error.
                sql = @"IF EXISTS (SELECT PV.ActiveSubstance.Id
                                                         FROM PV.ActiveSubstance 
                                                         WHERE PV.ActiveSubstance.Name = @Name
                                                         AND PV.ActiveSubstance.Id <> @Id 
                                                         AND PV.ActiveSubstance.DomainId = @DomainId)

                                                    SELECT 0
                                              ELSE
                                                    SELECT 1;";

                using (var command = dataAccessSession.CreateSqlCommand(sql))
                {
                    // The domain comes from the current context and not from the entity, so only
                    // rows of the active domain count as conflicts.
                    command.SetParam("@DomainId", SqlQueryService.GetCurrentDomainId());
                    command.SetParam("@Id", activeSubstance.Id);
                    command.SetParam("@Name", activeSubstance.Name);
                    var dataAccessScalarResult = command.ExecuteScalar();
                    // When the command fails, the session's exception handler records the error in
                    // businessResult, and the scalar is then not read.
                    if (businessResult.IsSuccess)
                    {
                        // The IF/ELSE always yields exactly one integer row, so Value is read
                        // directly; 0 means the name is taken.
                        if (dataAccessScalarResult.CommandResultAsInt.Value == 0)
                        {
                            // The error is attached to the Name property and carries the
                            // conflicting name as its message argument.
                            businessResult.AddError(() => activeSubstance.Name, BusinessErrorKindsPV.FieldRef.Unicity, "Core.Supply.ActiveSubstance.Message.ActiveSubstanceNameUnicityError", activeSubstance.Name);
                        }
                    }
                }

                // A null or empty list of other violations counts as none, so the session is
                // completed even when a unicity error was added; any other violation leaves it
                // uncompleted.
                if (businessResult.AllViolationsExcept(BusinessErrorKindsPV.FieldRef.Unicity) == null || !businessResult.AllViolationsExcept(BusinessErrorKindsPV.FieldRef.Unicity).Any())
                {
                    dataAccessSession.Complete();
                }
            }

            return businessResult;
        }

        /// <summary>
        /// Check l'unicité du code de la substance active.
        /// </summary>
        /// <param name="activeSubstance">La substance active à vérifier.</param>
        /// <returns>Résultat du traitement.</returns>
        [ExcludeFromCodeCoverage]
        private static BusinessResult CheckActiveSubstanceCodeUnicity(Common.Supply.ActiveSubstance.ActiveSubstance activeSubstance)
        {
            ParameterHelper.CheckNullParameter(activeSubstance, "activeSubstance");
            var businessResult = new BusinessResult();
            string sql = null;
            using (var dataAccessSession = new DataAccessSession<SqlDataExceptionHandlerActiveSubstance>(businessResult))
            {
                // Same test as for the name, on Code: 0 when another row of the domain has this
                // code, 1 otherwise.
                sql = @"IF EXISTS (SELECT PV.ActiveSubstance.Id
                                                         FROM PV.ActiveSubstance 
                                                         WHERE PV.ActiveSubstance.Code = @Code
                                                         AND PV.ActiveSubstance.Id <> @Id 
                                                         AND PV.ActiveSubstance.DomainId = @DomainId)

                                                    SELECT 0
                                              ELSE
                                                    SELECT 1;";

                using (var command = dataAccessSession.CreateSqlCommand(sql))
                {
                    command.SetParam("@DomainId", SqlQueryService.GetCurrentDomainId());
                    command.SetParam("@Id", activeSubstance.Id);
                    command.SetParam("@Code", activeSubstance.Code);
                    var dataAccessScalarResult = command.ExecuteScalar();
                    // A failed command leaves the scalar unread; the error is already in
                    // businessResult through the session's handler.
                    if (businessResult.IsSuccess)
                    {
                        if (dataAccessScalarResult.CommandResultAsInt.Value == 0)
                        {
                            businessResult.AddError(() => activeSubstance.Code, BusinessErrorKindsPV.FieldRef.Unicity, "Core.Supply.ActiveSubstance.Message.ActiveSubstanceCodeUnicityError", activeSubstance.Code);
                        }
                    }
                }

                // As for the name check, a code unicity error alone still lets the session
                // complete.
                if (businessResult.AllViolationsExcept(BusinessErrorKindsPV.FieldRef.Unicity) == null || !businessResult.AllViolationsExcept(BusinessErrorKindsPV.FieldRef.Unicity).Any())
                {
                    dataAccessSession.Complete();
                }
            }

            return businessResult;
        }

        /// <summary>
        /// Check l'unicité du nom de la substance active dans une collection de substances actives.
        /// </summary>
        /// <param name="activeSubstances">Collection de substances actives à vérifier.</param>
        /// <returns>Résultat du traitement.</returns>
        private static BusinessResult CheckActiveSubstanceNameUnicityInCollection(ActiveSubstanceCollection activeSubstances)
        {
            var businessResult = new BusinessResult();

            // Each item is counted against the whole collection, so n items cost n×n comparisons.
            // Every member of a duplicate group gets its own error: three items named "A" give
            // three errors. The == comparison on strings is ordinal and case-sensitive, and two
            // null names count as equal.
            foreach (var substance in activeSubstances)
            {
                if (activeSubstances.Count(s => s.Name == substance.Name) > 1)
                {
                    businessResult.AddError(() => substance.Name, BusinessErrorKindsPV.FieldRef.Unicity, "Core.Supply.ActiveSubstance.Message.ActiveSubstanceNameUnicityError", substance.Name);
                }
            }

            return businessResult;
        }

        /// <summary>
        /// Check l'unicité du code de la substance active dans une collection de substances actives.
        /// </summary>
        /// <param name="activeSubstances">Collection de substances actives à vérifier.</param>
        /// <returns>Résultat du traitement.</returns>
        private static BusinessResult CheckActiveSubstanceCodeUnicityInCollection(ActiveSubstanceCollection activeSubstances)
        {
            var businessResult = new BusinessResult();

            foreach (var substance in activeSubstances)
            {
                // Same per-item count on Code; two items with null codes are duplicates of each
                // other.
                if (activeSubstances.Count(s => s.Code == substance.Code) > 1)
                {
                    businessResult.AddError(() => substance.Code, BusinessErrorKindsPV.FieldRef.Unicity, "Core.Supply.ActiveSubstance.Message.ActiveSubstanceCodeUnicityError", substance.Code);
                }
            }

            return businessResult;
        }

        /// <summary>
        /// Changer le nom de la substance active pour avoir une combinaison unique du nom et du code.
        /// </summary>
        /// <param name="activeSubstance">La substance active à vérifier.</param>
        /// <param name="activeSubstances">Liste de substances actives existantes.</param>
        /// <returns>BusinessResult contenant la substance active avec le nom modifié.</returns>
        public static BusinessResult<Common.Supply.ActiveSubstance.ActiveSubstance> SetActiveSubstanceUnicity(Common.Supply.ActiveSubstance.ActiveSubstance activeSubstance, ActiveSubstanceCollection activeSubstances)
        {
            // On success, Value is the same instance that was passed in, with its Name replaced.
            var businessResult = new BusinessResult<Common.Supply.ActiveSubstance.ActiveSubstance>();

            string sql = string.Empty;
            // Gathers every name stored in the current domain, then the names from the collection,
            // as the set a new name must avoid.
            var existingNames = new List<string>();
            using (var dataAccessSession = new DataAccessSession<SqlDataExceptionHandlerActiveSubstance>(businessResult))
            {
                sql = @"SELECT PV.ActiveSubstance.Name AS Name
                                              FROM PV.ActiveSubstance 
                                              WHERE PV.ActiveSubstance.DomainId = @DomainId;";

                using (var command = dataAccessSession.CreateSqlCommand(sql))
                {
                    command.SetParam("@DomainId", SqlQueryService.GetCurrentDomainId());
                    using (var reader = command.ExecuteReader())
                    {
                        // Rows are read only if the reader was obtained without error; otherwise
                        // existingNames stays empty and the name is left unchanged.
                        if (businessResult.IsSuccess)
                        {
                            while (reader.Read())
                            {
                                existingNames.Add(reader.GetStringValue("Name"));
                            }
                        }
                    }
                }

                // The session is completed only when reading succeeded.
                if (businessResult.IsSuccess)
                {
                    dataAccessSession.Complete();
                }
            }

            if (businessResult.IsSuccess)
            {
                // Adds only collection names not already loaded; Except also drops repeats, so
                // database {"A","B"} and collection {"B","C","C"} add just "C".
                existingNames.AddRange(activeSubstances.Select(item => item.Name).Except(existingNames));
                // The current name is replaced by the name CommonRule.FindAvailableName returns
                // for it against the combined list.
                activeSubstance.Name = new CommonRule().FindAvailableName(activeSubstance.Name, existingNames);
                businessResult.Value = activeSubstance;
            }

            return businessResult;
        }

        /// <summary>
        /// Vérifie si les substances actives référentielles sont utilisées pour l'import entrant de substances actives référentielles.
        /// </summary>
        /// <param name="activeSubstanceIds">Les identifiants des substances actives à vérifier.</param>
        /// <param name="connect">Connexion à la base de données.</param>
        /// <returns>Résultat contenant la liste des identifiants des substances non utilisées, sinon les identifiants utilisés et leur violation.</returns>
        public static BusinessResult<List<Guid>> CheckActiveSubstancesUsed(List<Guid> activeSubstanceIds, ConnectBase connect)
        {
            // A null id list is rejected before the session is opened on the given connection.
            ParameterHelper.CheckNullParameter(activeSubstanceIds, "activeSubstanceIds");

            // results collects the rows and the usage violations for each entity. result is bound
            // to the session, so it receives the session's SQL errors. Merging them gives one
            // result that holds both.
            var result = new BusinessResult<List<Guid>>();
            var results = new BusinessResult<List<Guid>>();

            using (var dataAccessSession = new DataAccessSession<SqlDataExceptionHandlerActiveSubstance>(connect, result))
            {
                // UNION removes repeated ids, so a substance used both in a phyto composition and
                // in a restriction group is returned and flagged once.
                var sql = @" SELECT PV.PhytoComposition.ActiveSubstanceId
                                                    FROM PV.PhytoComposition
                                                    WHERE PV.PhytoComposition.ActiveSubstanceId IN (SELECT Id FROM @ActiveSubstanceIds)
                                                    AND PV.PhytoComposition.DomainId = @DomainId

                                                    UNION

                                                    SELECT PV.RestrictionActiveSubstanceGroup_ActiveSubstance.ActiveSubstanceId
                                                    FROM PV.RestrictionActiveSubstanceGroup_ActiveSubstance
                                                    WHERE PV.RestrictionActiveSubstanceGroup_ActiveSubstance.ActiveSubstanceId IN (SELECT Id FROM @ActiveSubstanceIds)
                                                    AND PV.RestrictionActiveSubstanceGroup_ActiveSubstance.DomainId = @DomainId
                                                    ";

                // Outside a sync context a third part is added. It returns substances of this
                // domain whose linked referential substance (NationalActiveSubstanceId) appears in
                // the composition of a locked supply tied to a national supply, with that
                // composition taken from the domain of the second domain parameter.
                if (SyncSqlQueryService.CurrentSyncContext == null)
                {
                    sql += @"
                                                    UNION
    
                                                    -- Cette partie permet de ne pas supprimer les substances actives dossiers rattachées à des 
                                                    -- substances actives référentielles utilisées dans l'onglet composition des phytos verrouillées.
                                                    SELECT UserActiveSubstance.Id
                                                    FROM PV.Phyto UserPhyto
                                                    INNER JOIN PV.Supply UserSupply
                                                    ON ((UserPhyto.PhytoId = UserSupply.Id) AND (UserPhyto.DomainId = UserSupply.DomainId))
                                                    INNER JOIN PV.PhytoComposition
                                                    ON (UserSupply.NationalSupplyId = PV.PhytoComposition.PhytoId)
                                                    INNER JOIN PV.ActiveSubstance RefActiveSubstance
                                                    ON ((PV.PhytoComposition.ActiveSubstanceId = RefActiveSubstance.Id) AND (PV.PhytoComposition.DomainId = RefActiveSubstance.DomainId))
                                                    INNER JOIN PV.ActiveSubstance UserActiveSubstance
                                                    ON (RefActiveSubstance.Id = UserActiveSubstance.NationalActiveSubstanceId)
                                                    WHERE UserPhyto.DomainId = @DomainId
                                                    AND UserSupply.IsLocked = 1
                                                    AND UserSupply.NationalSupplyId IS NOT NULL
                                                    AND PV.PhytoComposition.DomainId = @LanlavikDomainId
                                                    AND UserActiveSubstance.DomainId = @DomainId
                                                    AND UserActiveSubstance.Id IN (SELECT Id FROM @ActiveSubstanceIds);";
                }

                using (var cmd = dataAccessSession.CreateSqlCommand(sql))
                {
                    cmd.SetParam("@DomainId", SqlQueryService.GetCurrentDomainId());
                    cmd.SetParam("@LanlavikDomainId", SqlQueryService.GetLanlavikDomainId());
                    // The ids are sent as one table-valued parameter, so the SQL text stays the
                    // same whatever the number of ids.
                    cmd.Parameters.Add(SqlQueryService.CreateGuidTableParameter("@ActiveSubstanceIds", activeSubstanceIds));
                    using (var reader = cmd.ExecuteReader())
                    {
                        // Starting from an empty list means an empty Value tells the caller that
                        // none of the given ids is in use.
                        results.Value = new List<Guid>();
                        while (reader.Read())
                        {
                            // In a UNION the column names come from the first SELECT, so ids from
                            // every part, including UserActiveSubstance.Id, are read as
                            // ActiveSubstanceId.
                            var id = reader.GetGuidValue("ActiveSubstanceId");
                            results.Value.Add(id);

                            // An entity holding only the Id serves as the key in EntitiesRef, so
                            // the violation is attached to that substance.
                            var activeSubstance = new Common.Supply.ActiveSubstance.ActiveSubstance
                            {
                                Id = id,
                            };

                            // Every id returned gets a UsingError at Error level. The method's
                            // result is therefore not successful whenever any id is in use.
                            results.EntitiesRef[activeSubstance].Violations.Add(BusinessErrorKindsPV.EntityRef.UsingError, BusinessViolationLevel.Error, "Core.Supply.ActiveSubstance.Message.ActiveSubstanceUsedError");
                        }
                    }
                }

                result.Merge(results);
                // The ids are copied into a new list, so result and results do not share one list
                // instance.
                if (results.Value is not null)
                {
                    result.Value = new List<Guid>(results.Value);
                }

                // Usage errors are expected outcomes here, so they alone do not stop the session
                // from completing; any other violation does.
                if (result.AllViolationsExcept(BusinessErrorKindsPV.EntityRef.UsingError) == null || !result.AllViolationsExcept(BusinessErrorKindsPV.EntityRef.UsingError).Any())
                {
                    dataAccessSession.Complete();
                }
            }

            return result;
        }
    }
}
