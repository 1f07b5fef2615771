/*
 * Validates collections of farm labor entities before they are saved, recording each problem as a
 * violation on the matching entity property of a BusinessResult instead of throwing.
 * CheckFarmLabors is the entry point: it runs the identification unicity check, the date check
 * against linked actions, equipment maintenance and team compositions, the farm group change check
 * and the e-mail check for labors attached to a user, then merges their results in that order.
 * Each database check opens its own RequiresNew transaction scope and connection, runs one scalar
 * query per eligible labor in the current domain, and passes any SqlException to a farm-labor
 * exception handler. A lazily created sync rule service is exposed through a property, and the
 * unicity check reads IsSynchronizing from it.
 */
using System;

using System.Linq;
using System.Transactions;
using Microsoft.Data.SqlClient;
using System.Globalization;

using Lanlavik.PV.Common;
using Lanlavik.Data;
using Lanlavik.Rights;
using Lanlavik.PV.Common.Right;
using Lanlavik.PV.Common.Third.FarmLabor;
using Lanlavik.PV.Common.Third;
using Lanlavik.PV.Common.DalTools;

namespace Lanlavik.PV.Core.Third.FarmLabor
{
    /// <summary>
    /// Farm-labor rule service built on ThirdRuleService; its only state is the lazily built sync
    /// rule service.
    /// </summary>
    public class FarmLaborRuleService : ThirdRuleService<Common.Third.FarmLabor.FarmLabor>
    {
        /// <summary>
        /// Backing field for SyncFarmLaborRuleService; stays null until the property is first read.
        /// </summary>
        private SyncFarmLaborRuleService _syncFarmLaborRuleService;

        public SyncFarmLaborRuleService SyncFarmLaborRuleService
        {
            get
            {
                // Created on first access and then reused for the life of this service, so
                // IsSynchronizing is always read from the same instance.
                if (_syncFarmLaborRuleService == null)
                {
                    _syncFarmLaborRuleService = new SyncFarmLaborRuleService();
                }

                return _syncFarmLaborRuleService;
            }
        }

        /// <summary>
        /// Runs all four checks against the same collection. CheckUnicity builds and returns its
        /// own BusinessResult, while the other three write into fresh results that are merged
        /// afterwards, so violations reach businessResult in the order unicity, dates, farm group
        /// change, user data.
        /// </summary>
        public void CheckFarmLabors(FarmLaborCollection farmLabors, BusinessResult businessResult)
        {
            ParameterHelper.CheckNullParameter(farmLabors, "farmLabors");

            // CheckUnicity completes or abandons its own transaction scope based only on its own
            // violations, whatever businessResult already holds.
            BusinessResult unicityResult = CheckUnicity(farmLabors);
            businessResult.Merge(unicityResult);

            // Separate result objects keep each check's transaction decision independent: each
            // database check decides whether to complete its scope from its own result, so a
            // violation raised by an earlier check does not stop a later scope from completing.
            BusinessResult datesResult = new BusinessResult();
            this.CheckFarmLaborsDates(farmLabors, datesResult);
            BusinessResult farmGroupChangingResult = new BusinessResult();
            CheckFarmLaborsFarmGroupChanging(farmLabors, farmGroupChangingResult);
            BusinessResult userResult = new BusinessResult();
            this.CheckFarmLaborsUserData(farmLabors, userResult);

            // On intègre le résultat de ces opérations au businessResult
            businessResult.Merge(datesResult);
            businessResult.Merge(farmGroupChangingResult);
            businessResult.Merge(userResult);
        }

        /// <summary>
        /// Flags each labor whose stored farm group differs from the requested one by adding a
        /// Fatal UsingError violation on Description.FarmGroupId. Labors with a null Description or
        /// an empty FarmGroupId are skipped, and a labor with no stored row yields no violation
        /// because the query then returns 0.
        /// </summary>
        private static void CheckFarmLaborsFarmGroupChanging(FarmLaborCollection farmLabors, BusinessResult businessResult)
        {
            // When no result is supplied, a local one is used, and any violations then stay in
            // that local instance.
            if (businessResult == null)
            {
                businessResult = new BusinessResult();
            }

            // vérification préalable
            ParameterHelper.CheckNullParameter(farmLabors, "farmLabors");

            // RequiresNew gives this check its own transaction, separate from any ambient one the
            // caller holds.
            using (TransactionScope scope = TransactionScopeHelper.GetNewTransactionScope(TransactionScopeOption.RequiresNew))
            {
                using (Progiciel.Data.Connect cn = new Progiciel.Data.Connect())
                {
                    cn.Open();

                    try
                    {
                        foreach (var farmLabor in farmLabors)
                        {
                            // Guid.Empty counts as no farm group requested, so no change is
                            // checked for that labor.
                            if (farmLabor != null && farmLabor.Description != null && farmLabor.Description.FarmGroupId != Guid.Empty)
                            {
                                // Returns 1 when a row for this labor exists in the current domain
                                // with a different FarmGroupId, otherwise 0; for example, stored
                                // group A with requested group B gives 1, while requested group A
                                // gives 0.
                                string query = @"IF EXISTS (SELECT FarmLaborId 
                                                                FROM PV.FarmLabor
                                                                WHERE PV.FarmLabor.FarmLaborId = @FarmLaborId
                                                                AND PV.FarmLabor.FarmGroupId <> @newFarmGroupId
                                                                AND PV.FarmLabor.DomainId = @DomainId
                                                        )
                                                        SELECT 1
                                                    ELSE
                                                        SELECT 0;";

                                // Each labor gets its own command on the shared open connection.
                                using (SqlCommand cmd = cn.CreateSqlCommand(query))
                                {
                                    cmd.Parameters.Clear();
                                    cmd.Parameters.Add(SqlQueryService.CreateGuidParameter("@FarmLaborId", farmLabor.Id));
                                    cmd.Parameters.Add(SqlQueryService.CreateGuidParameter("@newFarmGroupId", farmLabor.Description.FarmGroupId));
                                    cmd.Parameters.Add(SqlQueryService.CreateDomainIdParameter());

                                    // The IF/ELSE always yields 0 or 1, parsed with the invariant
                                    // culture.
                                    int nb = int.Parse(cmd.ExecuteScalar().ToString(), CultureInfo.InvariantCulture);

                                    if (nb == 1)
                                    {
                                        // on notifie l'erreur
                                        FunctionManager functionManager = ComputeRightDalService.GetFunctions(cn, businessResult, false);
                                        // The message key is the prefix, then the
                                        // FarmGroupResourceKind name, then ChangeError; for
                                        // example, kind Farm yields
                                        // Core.Third.FarmLabor.Message.FarmChangeError.
                                        string id = "Core.Third.FarmLabor.Message." + FunctionManagerServerHelper.GetFarmGroupDisplayInfo(functionManager, "21", businessResult).FarmGroupResourceKind.ToString() + "ChangeError";
                                        // The violation is attached through the path labor,
                                        // Description, FarmGroupId, so it is reported against that
                                        // field.
                                        businessResult.EntitiesRef[farmLabor].PropertiesRef["Description"].EntityChildRef[farmLabor.Description].PropertiesRef["FarmGroupId"].
                                        Violations.Add(BusinessErrorKindsPV.EntityRef.UsingError, BusinessViolationLevel.Fatal, id);
                                    }
                                }
                            }
                        }
                    }
                    catch (SqlException ex)
                    {
                        // The try wraps the whole loop, so a database error stops checking the
                        // remaining labors and the handler records the error in businessResult.
                        SqlDataExceptionHandlerFarmLabor sqlDataExceptionHandlerFarmLabor =
                         new SqlDataExceptionHandlerFarmLabor();
                        sqlDataExceptionHandlerFarmLabor.Analyze(ex, businessResult);
                    }

                    // The scope completes only when AllViolationsExcept returns a non-null, empty
                    // list, that is, when every violation present is a UsingError; a violation of
                    // any other kind leaves the transaction uncompleted. AllViolationsExcept is
                    // evaluated twice, once for each test.
                    if (businessResult.AllViolationsExcept(BusinessErrorKindsPV.EntityRef.UsingError) != null && businessResult.AllViolationsExcept(BusinessErrorKindsPV.EntityRef.UsingError).Count == 0) { scope.Complete(); }
                }
            }
        }

        /// <summary>
        /// Checks each labor that has a start or end date, making sure the new period does not
        /// exclude linked actions, equipment maintenance or team compositions, and adds Fatal
        /// DateToDate violations on StartingDate, EndingDate or both. Labors with neither date set
        /// are skipped entirely, so clearing both dates is never checked here.
        /// </summary>
        internal void CheckFarmLaborsDates(FarmLaborCollection farmLabors, BusinessResult businessResult)
        {
            if (businessResult == null)
            {
                businessResult = new BusinessResult();
            }

            ParameterHelper.CheckNullParameter(farmLabors, "farmLabors");

            using (TransactionScope scope = TransactionScopeHelper.GetNewTransactionScope(TransactionScopeOption.RequiresNew))
            {
                using (Progiciel.Data.Connect cn = new Progiciel.Data.Connect())
                {
                    cn.Open();

                    try
                    {
                        // on teste pour chaque MO dont on a modifié la date de début et/ou de fin "Est-ce que des interventions correspondantes à une nouvelle période (date de début et/ou date de fin) existent sans compétente valable à ces dates?"
                        foreach (var farmLabor in farmLabors)
                        {
                            if ((farmLabor != null && farmLabor.Description != null && (farmLabor.Description.StartingDate.HasValue || farmLabor.Description.EndingDate.HasValue)))
                            {
                                // The query returns a code: 0 when the stored dates equal the new
                                // ones or no row exists (the NULL branches count null against a
                                // value as a change), 1 when the dates changed but nothing linked
                                // falls outside them, 2 when only the start date is a problem, 3
                                // when only the end date is, and 4 when both are. In the first
                                // test, a team composition for YearId 2024 fails a new start after
                                // 2024-12-31 or a new end before 2023-09-01.
                                string query = @"
-- on vérifie que les dates des MO ont été modifiées (date déb ou date fin)
IF EXISTS (
    SELECT PV.FarmLabor.FarmLaborId
    FROM PV.FarmLabor
    WHERE PV.FarmLabor.DomainId = @DomainId
    AND PV.FarmLabor.FarmLaborId = @farmLaborId
    AND (
            (
                (PV.FarmLabor.StartingDate <> @newStartingDate) 
                OR (PV.FarmLabor.StartingDate IS NULL AND @newStartingDate IS NOT NULL)
                OR (PV.FarmLabor.StartingDate IS NOT NULL AND @newStartingDate IS NULL)
            ) OR (			
                (PV.FarmLabor.EndingDate <> @newEndingDate) 
                OR (PV.FarmLabor.EndingDate IS NULL AND @newEndingDate IS NOT NULL)
                OR (PV.FarmLabor.EndingDate IS NOT NULL AND @newEndingDate IS NULL)
            )
    )
) 
BEGIN
    -- on cherche s'il y au moins une intervention pour laquelle les dates modifiées ne sont pas OK
    IF EXISTS (
        SELECT PV.Action.Id
        FROM PV.ActionSupport_Third
        INNER JOIN PV.Action ON PV.Action.Id = PV.ActionSupport_Third.ActionId
        WHERE PV.ActionSupport_Third.DomainId = @DomainId
        AND PV.Action.DomainId = @DomainId
        AND PV.ActionSupport_Third.ThirdId = @farmLaborId
        AND (((@newStartingDate IS NOT NULL) AND (@newStartingDate > PV.Action.StartingDate))
        OR ((@newEndingDate IS NOT NULL) AND (@newEndingDate < PV.Action.EndingDate)))
    ) OR EXISTS (
        SELECT EM.Id
        FROM PV.EquipmentMaintenanceFarmLabor EMFL
        INNER JOIN PV.EquipmentMaintenance EM ON EM.Id = EMFL.EquipmentMaintenanceId AND EM.DomainId = EMFL.DomainId
        WHERE EMFL.DomainId = @DomainId AND EMFL.FarmLaborId = @farmLaborId
        AND (((@newStartingDate IS NOT NULL) AND (@newStartingDate > EM.StartingDate))
        OR ((@newEndingDate IS NOT NULL) AND (@newEndingDate < EM.StartingDate)))
    ) OR EXISTS (
        SELECT FLTC.FarmLaborTeamId
        FROM PV.FarmLaborTeamComposition FLTC
        INNER JOIN PV.HarvestYear HY ON HY.Id = FLTC.HarvestYearId AND HY.DomainId = FLTC.DomainId
        WHERE FLTC.DomainId = @DomainId AND FLTC.ThirdId = @farmLaborId
        AND 
        ((@newStartingDate IS NOT NULL AND @newStartingDate > DATEFROMPARTS(HY.YearId, 12,31))
        OR ((@newEndingDate IS NOT NULL AND @newEndingDate < DATEFROMPARTS(HY.YearId-1, 09,01)))
        )
    )
        -- si le nb d'intervention est différent   
        BEGIN
            -- on cherche si la date deb n'est pas OK pour une intervention au moins
            IF EXISTS (
                SELECT PV.Action.Id
                FROM PV.ActionSupport_Third
                INNER JOIN PV.Action ON PV.Action.Id = PV.ActionSupport_Third.ActionId
                WHERE PV.ActionSupport_Third.DomainId = @DomainId
                AND PV.Action.DomainId = @DomainId
                AND PV.ActionSupport_Third.ThirdId = @farmLaborId
                AND ((@newStartingDate IS NOT NULL) AND (@newStartingDate > PV.Action.StartingDate))
            ) OR EXISTS (
                SELECT EM.Id
                FROM PV.EquipmentMaintenanceFarmLabor EMFL
                INNER JOIN PV.EquipmentMaintenance EM ON EM.Id = EMFL.EquipmentMaintenanceId AND EM.DomainId = EMFL.DomainId
                WHERE EMFL.DomainId = @DomainId AND ((@newStartingDate IS NOT NULL) AND (@newStartingDate > EM.StartingDate))
            ) OR EXISTS (
                SELECT FLTC.FarmLaborTeamId
                FROM PV.FarmLaborTeamComposition FLTC
                INNER JOIN PV.HarvestYear HY ON HY.Id = FLTC.HarvestYearId AND HY.DomainId = FLTC.DomainId
                WHERE FLTC.DomainId = @DomainId AND FLTC.ThirdId = @farmLaborId
                AND (@newStartingDate IS NOT NULL AND @newStartingDate > DATEFROMPARTS(HY.YearId-1, 09,01))
            )
                -- date début pas OK
                BEGIN
                    IF EXISTS (
                        SELECT PV.Action.Id
                        FROM PV.FarmLabor
                        INNER JOIN PV.ActionSupport_Third ON PV.ActionSupport_Third.ThirdId = PV.FarmLabor.FarmLaborId
                        INNER JOIN PV.Action ON PV.Action.Id = PV.ActionSupport_Third.ActionId
                        WHERE PV.FarmLabor.DomainId = @DomainId
                        AND PV.Action.DomainId = @DomainId
                        AND PV.ActionSupport_Third.DomainId = @DomainId
                        AND PV.FarmLabor.FarmLaborId = @farmLaborId
                        AND ((@newEndingDate IS NOT NULL) AND (@newEndingDate < PV.Action.EndingDate))
                    ) OR EXISTS (
                        SELECT EM.Id
                        FROM PV.FarmLabor FL
                        INNER JOIN PV.EquipmentMaintenanceFarmLabor EMFL ON FL.FarmLaborId = EMFL.FarmLaborId AND FL.DomainId = EMFL.DomainId
                        INNER JOIN PV.EquipmentMaintenance EM ON EM.Id = EMFL.EquipmentMaintenanceId AND EM.DomainId = EMFL.DomainId
                        WHERE FL.DomainId = @DomainId AND FL.FarmLaborId = @farmLaborId
                        AND ((@newEndingDate IS NOT NULL) AND (@newEndingDate < EM.StartingDate))
                    ) OR EXISTS (
                        SELECT FLTC.FarmLaborTeamId
                        FROM PV.FarmLabor FL
                        INNER JOIN PV.FarmLaborTeamComposition FLTC ON FL.FarmLaborId = FLTC.ThirdId AND FL.DomainId = FLTC.DomainId
                        INNER JOIN PV.HarvestYear HY ON HY.Id = FLTC.HarvestYearId AND HY.DomainId = FLTC.DomainId
                        WHERE FL.DomainId = @DomainId AND FL.FarmLaborId = @farmLaborId
                        AND ((@newEndingDate IS NOT NULL) AND (@newEndingDate < DATEFROMPARTS(HY.YearId, 12, 31)))
                    )
                        -- date debut pas OK et date fin pas OK
                        SELECT 4
                    ELSE
                        -- date debut pas OK et date fin OK
                        SELECT 2
                END
            ELSE
                -- date début OK dc date fin pas OK
                SELECT 3
        END
    ELSE
        -- dates modifiées OK
        SELECT 1
END
ELSE
    -- dates pas modifiées donc OK
    SELECT 0;";

                                using (SqlCommand cmd = cn.CreateSqlCommand(query))
                                {
                                    cmd.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
                                    cmd.Parameters.Add(SqlQueryService.CreateGuidParameter("@farmLaborId", farmLabor.Id));
                                    // Every linked-record test in the SQL guards its date with IS
                                    // NOT NULL, so a NULL date parameter acts as an open bound
                                    // that excludes nothing.
                                    cmd.Parameters.Add(SqlQueryService.CreateDateParameter("@newStartingDate", farmLabor.Description.StartingDate));
                                    cmd.Parameters.Add(SqlQueryService.CreateDateParameter("@newEndingDate", farmLabor.Description.EndingDate));

                                    // Codes 0 and 1 add no violation.
                                    int displayError = int.Parse(cmd.ExecuteScalar().ToString(), CultureInfo.InvariantCulture);

                                    // Codes 2 and 4 come only from the start-date branch, whose
                                    // tests all require @newStartingDate to be non-null, so
                                    // StartingDate has a value here. ToShortDateString formats it
                                    // with the current culture.
                                    if (displayError == 2 || displayError == 4)
                                    {
                                        // On affecte une violation sur la date début de la MO au BusinessResult
                                        businessResult.EntitiesRef[farmLabor].PropertiesRef["Description"].EntityChildRef[farmLabor.Description].PropertiesRef["StartingDate"].
                                                         Violations.Add(Lanlavik.Data.BusinessErrorKindsPV.FieldRef.DateToDate,
                                                                        Lanlavik.Data.BusinessViolationLevel.Fatal,
                                                                        "Core.Third.FarmLabor.Message.FarmLaborStartingDateError",
                                                                        farmLabor.Description.StartingDate.Value.ToShortDateString());
                                    }
                                    // Code 4 needs a non-null @newEndingDate in all its tests.
                                    // Code 3 arises only when the first test matched and the
                                    // start-date tests did not; those start tests cover at least
                                    // the cases of the first test's start conditions, so the match
                                    // came from an end condition, which needs a non-null
                                    // @newEndingDate, and EndingDate has a value here.
                                    if (displayError == 3 || displayError == 4)
                                    {
                                        // On affecte une violation sur la date fin de la MO au BusinessResult
                                        businessResult.EntitiesRef[farmLabor].PropertiesRef["Description"].EntityChildRef[farmLabor.Description].PropertiesRef["EndingDate"].
                                                         Violations.Add(Lanlavik.Data.BusinessErrorKindsPV.FieldRef.DateToDate,
                                                                        Lanlavik.Data.BusinessViolationLevel.Fatal,
                                                                        "Core.Third.FarmLabor.Message.FarmLaborEndingDateError",
                                                                        farmLabor.Description.EndingDate.Value.ToShortDateString());
                                    }
                                }
                            }
                        }
                    }
                    catch (SqlException ex)
                    {
                        // As in the farm group check, a SqlException ends the loop and is analysed
                        // into businessResult.
                        SqlDataExceptionHandlerFarmLabor sqlDataExceptionHandlerFarmLabor = new SqlDataExceptionHandlerFarmLabor();
                        sqlDataExceptionHandlerFarmLabor.Analyze(ex, businessResult);
                    }
                    // Completes only when every violation in businessResult is of kind DateToDate.
                    if (businessResult.AllViolationsExcept(BusinessErrorKindsPV.FieldRef.DateToDate) != null && businessResult.AllViolationsExcept(BusinessErrorKindsPV.FieldRef.DateToDate).Count == 0) { scope.Complete(); }
                }
            }
        }

        /// <summary>
        /// Requires an e-mail for each labor attached to a user and adds a Fatal Required violation
        /// on ThirdDescription.Email when it is missing. This check reads only the entities, so it
        /// opens no connection or transaction scope.
        /// </summary>
        private void CheckFarmLaborsUserData(FarmLaborCollection farmLabors, BusinessResult businessResult)
        {
            if (businessResult == null)
            {
                businessResult = new BusinessResult();
            }

            ParameterHelper.CheckNullParameter(farmLabors, "farmLabors");

            foreach (var farmLabor in farmLabors)
            {
                // Labors without an AttachedUser or without a ThirdDescription are not checked.
                if (farmLabor != null && farmLabor.AttachedUser != null && farmLabor.ThirdDescription != null && farmLabor.ThirdDescription.Email.IsNullOrEmpty())
                {
                    // L'e-mail est obligatoire pour une MO rattachée à un user
                    businessResult.EntitiesRef[farmLabor].PropertiesRef["ThirdDescription"].EntityChildRef[farmLabor.ThirdDescription].PropertiesRef["Email"].
                                   Violations.Add(Lanlavik.Data.BusinessErrorKindsPV.FieldRef.Required, Lanlavik.Data.BusinessViolationLevel.Fatal, "Core.Third.FarmLabor.Message.FarmLaborEmailRequired");
                }
            }
        }

        /// <summary>
        /// Hands the collection to CheckExistingData with a selector for Description.FarmGroupId,
        /// the PV.FarmGroup table and its Id column, and the generic sync message with the
        /// DeletedModified error kind. Both arguments go through CheckNullParameter, and an empty
        /// collection makes no call.
        /// </summary>
        public void CheckLinkedData(FarmLaborCollection farmLabors, BusinessResult businessResult)
        {
            ParameterHelper.CheckNullParameter(farmLabors, "farmLabors");
            ParameterHelper.CheckNullParameter(businessResult, "businessResult");

            if (farmLabors.Any())
            {
                // A new sync service instance is created here rather than the cached one from the
                // property.
                SyncFarmLaborRuleService syncFarmLaborRuleService = new SyncFarmLaborRuleService();
                syncFarmLaborRuleService.CheckExistingData(farmLabors, (farmLabor => farmLabor.Description.FarmGroupId), new SyncFarmLaborMessageParameters
                {
                    MessageId = "Core.Third.FarmLabor.Message.GenericFarmLaborSyncMessage",
                    ErrorKind = Lanlavik.Data.BusinessErrorKindsPV.Sync.CommonRef.DeletedModified
                }, "PV.FarmGroup", "Id", businessResult);
            }
        }

        /// <summary>
        /// Returns a new BusinessResult listing labors whose Identification is already used by
        /// another stored labor in the same farm group and current domain. Each labor is compared
        /// only with stored rows, so two unsaved labors sharing an identification in the same
        /// collection are not compared with each other. Labors with a null Description or an empty
        /// Identification are skipped.
        /// </summary>
        public BusinessResult CheckUnicity(FarmLaborCollection farmLabors)
        {
            ParameterHelper.CheckNullParameter(farmLabors, "farmLabors");

            // Rights are loaded inside the loop, and only for a duplicate found when not
            // synchronising and the customer kind is not Ip.
            FunctionManager functionManager = null;
            BusinessResult functionManagerResult = null;
            BusinessResult businessResult = new BusinessResult();
            using (TransactionScope scope = TransactionScopeHelper.GetNewTransactionScope(TransactionScopeOption.RequiresNew))
            {
                using (Progiciel.Data.Connect cn = new Progiciel.Data.Connect())
                {
                    cn.Open();

                    try
                    {
                        foreach (var farmLabor in farmLabors)
                        {
                            if (farmLabor != null && farmLabor.Description != null && !string.IsNullOrEmpty(farmLabor.Description.Identification))
                            {
                                // Returns 1 if another labor with a different FarmLaborId has the
                                // same Identification and FarmGroupId, joined to PV.Third in the
                                // same domain. Excluding @Id lets an existing labor keep its own
                                // identification on update.
                                string query = @"
                                            IF EXISTS (SELECT PV.FarmLabor.FarmLaborId
                                                        FROM PV.FarmLabor
                                                        INNER JOIN PV.Third ON PV.Third.Id = PV.FarmLabor.FarmLaborId
                                                        WHERE PV.FarmLabor.Identification = @Identification
                                                        AND PV.FarmLabor.FarmLaborId <> @Id
                                                        AND PV.FarmLabor.FarmGroupId = @FarmGroupId
                                                        AND PV.FarmLabor.DomainId = @DomainId
                                                        AND PV.Third.DomainId = @DomainId)
                                                SELECT 1
                                            ELSE
                                                SELECT 0;";

                                SqlCommand cmd = cn.CreateSqlCommand(query);
                                cmd.Parameters.Clear();
                                cmd.Parameters.Add(SqlQueryService.CreateGuidParameter("@Id", farmLabor.Id));
                                cmd.Parameters.Add(SqlQueryService.CreateGuidParameter("@FarmGroupId", farmLabor.Description.FarmGroupId));
                                cmd.Parameters.Add(SqlQueryService.CreateStringParameter("@Identification", farmLabor.Description.Identification, false));
                                cmd.Parameters.Add(SqlQueryService.CreateDomainIdParameter());

                                int existError = int.Parse(cmd.ExecuteScalar().ToString(), CultureInfo.InvariantCulture);
                                if (existError > 0)
                                {
                                    // While synchronising, only the violation kind and level are
                                    // recorded, with no message key or arguments.
                                    if (!this.SyncFarmLaborRuleService.IsSynchronizing)
                                    {
                                        // Ip customers get the plain message with the
                                        // identification as its only argument; other customers get
                                        // a message that also names the farm group.
                                        if (FunctionManagerServerHelper.GetSolutionCustomerKind() == Common.CustomerKind.Ip)
                                        {
                                            businessResult.EntitiesRef[farmLabor].PropertiesRef["Description"].EntityChildRef[farmLabor.Description].PropertiesRef["Identification"].Violations.Add(BusinessErrorKindsPV.EntityRef.Unicity,
                                                                                                                                                                       BusinessViolationLevel.Fatal,
                                                                                                                                                                       "Core.Third.FarmLabor.Message.FarmLaborIdentificationUnicity",
                                                                                                                                                                       farmLabor.Description.Identification);
                                        }
                                        else
                                        {
                                            // Reads the farm group name for the message;
                                            // ExecuteScalar returns null when no group matches,
                                            // and the string cast passes that null through.
                                            query = @"SELECT PV.FarmGroup.Name 
                                                                        FROM PV.FarmGroup
                                                                        WHERE PV.FarmGroup.Id = @FarmGroupId
                                                                        AND PV.FarmGroup.DomainId = @DomainId;";

                                            // cmd is reassigned to the new command; the loop
                                            // creates a fresh command for the next labor.
                                            cmd = cn.CreateSqlCommand(query);
                                            cmd.Parameters.Clear();
                                            cmd.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
                                            cmd.Parameters.Add(SqlQueryService.CreateGuidParameter("@FarmGroupId", farmLabor.Description.FarmGroupId));

                                            string farmGroupName = (string)cmd.ExecuteScalar();

                                            functionManagerResult = new BusinessResult();
                                            // Rights loading reports into its own result, which is
                                            // then merged, so its violations also count when
                                            // deciding whether to complete the scope.
                                            functionManager = ComputeRightDalService.GetFunctions(cn, functionManagerResult, false);
                                            businessResult.Merge(functionManagerResult);

                                            if (functionManager != null)
                                            {
                                                FarmGroupDisplayInfo farmGroupDisplayInfo = FunctionManagerServerHelper.GetFarmGroupDisplayInfo(functionManager, "21", businessResult);
                                                if (farmGroupDisplayInfo != null)
                                                {
                                                    string id = string.Empty;
                                                    // The Farm and FarmGroup kinds pick their own
                                                    // message keys; any other kind falls back to the
                                                    // plain unicity key, which then also receives the
                                                    // farm group name as an extra argument.
                                                    switch (farmGroupDisplayInfo.FarmGroupResourceKind)
                                                    {
                                                        case Lanlavik.PV.Common.Right.FarmGroupResourceKind.Farm:
                                                            id = "Core.Third.FarmLabor.Message.FarmLaborIdentificationUnicityOrganismeFarm";
                                                            break;
                                                        case Lanlavik.PV.Common.Right.FarmGroupResourceKind.FarmGroup:
                                                            id = "Core.Third.FarmLabor.Message.FarmLaborIdentificationUnicityOrganismeFarmGroup";
                                                            break;
                                                        default:
                                                            id = "Core.Third.FarmLabor.Message.FarmLaborIdentificationUnicity";
                                                            break;
                                                    }

                                                    businessResult.EntitiesRef[farmLabor].PropertiesRef["Description"].EntityChildRef[farmLabor.Description].PropertiesRef["Identification"].Violations.Add(
                                                                                                          BusinessErrorKindsPV.EntityRef.Unicity,
                                                                                                          BusinessViolationLevel.Fatal,
                                                                                                          id,
                                                                                                          farmLabor.Description.Identification,
                                                                                                          farmGroupName);
                                                }
                                                else
                                                {
                                                    // These throws are not SqlException, so the catch
                                                    // does not handle them; the scope is disposed
                                                    // without completing, and the caller gets the
                                                    // exception instead of a BusinessResult.
                                                    throw new Exception("farmGroupDisplayInfo shouldn't be null");
                                                }
                                            }
                                            else
                                            {
                                                throw new Exception("FunctionManager shouldn't be null");
                                            }
                                        }
                                    }
                                    else
                                    {
                                        businessResult.EntitiesRef[farmLabor].PropertiesRef["Description"].EntityChildRef[farmLabor.Description].PropertiesRef["Identification"].Violations.Add(Lanlavik.Data.BusinessErrorKindsPV.EntityRef.Unicity, Lanlavik.Data.BusinessViolationLevel.Fatal);
                                    }
                                }
                            }
                        }
                    }
                    catch (SqlException ex)
                    {
                        SqlDataExceptionHandlerFarmLabor sqlDataExceptionHandlerFarmLabor = new SqlDataExceptionHandlerFarmLabor();
                        sqlDataExceptionHandlerFarmLabor.Analyze(ex, businessResult);
                    }
                    // Unlike the other checks, any violation at all, including a unicity one,
                    // leaves the scope uncompleted.
                    if (!businessResult.HasViolations())
                    {
                        scope.Complete();
                    }
                }
            }

            return businessResult;
        }

        /// <summary>
        /// Clears Identification on every labor, so CheckUnicity, which skips empty
        /// identifications, no longer queries them. A collection that IsNullOrEmpty reports as null
        /// or empty is left alone.
        /// </summary>
        public void SetUnicity(FarmLaborCollection farmLabors)
        {
            if (!farmLabors.IsNullOrEmpty())
            {
                foreach (var farmLabor in farmLabors)
                {
                    farmLabor.Description.Identification = null;
                }
            }
        }
    }
}
