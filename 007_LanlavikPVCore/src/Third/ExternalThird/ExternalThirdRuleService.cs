/*
 * Validates external third-party records before they are saved, using plain SQL over its own or
 * the caller's connection. CheckExternalThirds runs a fixed chain of kind checks, each writing
 * into a fresh BusinessResult that is then merged into the caller's. CheckUnicity looks for
 * duplicate names inside a farm group. CheckUsed collects the ids of thirds that other data still
 * references. CheckLinkedData confirms that the company, farm group and city each third points to
 * still exist. Most problems are reported as violations added to a BusinessResult, not as
 * exceptions.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Linq;
using Lanlavik.Data;
using Lanlavik.Data.SqlClient;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.DalTools;
using Lanlavik.PV.Common.DatabaseConstraint;
using Lanlavik.PV.Common.Right;
using Lanlavik.PV.Common.Third.ExternalThird;
using Lanlavik.PV.Core.Equipment;
using Lanlavik.PV.Core.Third;
using Lanlavik.Progiciel.Data;
using Lanlavik.Rights;
using Microsoft.Data.SqlClient;

namespace Lanlavik.PV.Core.Third.ExternalThird
{
    /// <summary>
    /// Specializes the generic third rules for ExternalThird entities; the kind and usage checks
    /// called here without a receiver are resolved through the ThirdRuleService base.
    /// </summary>
    public class ExternalThirdRuleService : ThirdRuleService<Common.Third.ExternalThird.ExternalThird>
    {
        /// <summary>
        /// Adds the kind-related violations for a batch of thirds to businessResult, which must not
        /// be null because HasViolations is called on it straight away.
        /// </summary>
        internal void CheckExternalThirds(ExternalThirdCollection externalThirds, BusinessResult businessResult)
        {
            ParameterHelper.CheckNullParameter(externalThirds, "externalThirds");
            // If the result already carries violations the whole chain is skipped, so a caller
            // that reports earlier failures gets no kind messages on top of them.
            if (!businessResult.HasViolations())
            {
                // A fresh result per check matters: CheckExternalThirdFarmGroupCompanyChanging
                // tests HasViolations on the result it is given, so sharing the caller's result
                // would let an earlier violation hide its farm group message.
                BusinessResult tempBusinessResult = new BusinessResult();
                CheckExternalThirdFarmGroupCompanyChanging(externalThirds, tempBusinessResult);
                businessResult.Merge(tempBusinessResult);
                tempBusinessResult = new BusinessResult();
                CheckLaboratoryKind(externalThirds, "Core.Third.ExternalThird.Message.LaboratoryExternalThirdUsedError", tempBusinessResult);
                businessResult.Merge(tempBusinessResult);
                tempBusinessResult = new BusinessResult();
                CheckWorkProviderKind(externalThirds, "Core.Third.ExternalThird.Message.WorkProviderUsedError", tempBusinessResult);
                businessResult.Merge(tempBusinessResult);
                tempBusinessResult = new BusinessResult();
                CheckFarmLaborTeamWorkProviderKind(externalThirds, "Core.Third.ExternalThird.Message.WorkProviderFarmLaborTeamUsedError", tempBusinessResult);
                businessResult.Merge(tempBusinessResult);
                // From here on the checks build and return their own result, so no temporary
                // object is created first.
                tempBusinessResult = CheckSupplierKind(externalThirds, "Core.Third.ExternalThird.Message.SupplierExternalThirdUsedError");
                businessResult.Merge(tempBusinessResult);
                tempBusinessResult = CheckOwnerKind(externalThirds, "Core.Third.ExternalThird.Message.OwnerExternalThirdUsedError");
                businessResult.Merge(tempBusinessResult);
                // Client check against harvest movement action support rows, given the table name
                // and the column holding the third id; the message key keeps its %Activity% token
                // exactly as written.
                tempBusinessResult = CheckClientKind(externalThirds, "PV.ActionSupport_HarvestMovement", "ThirdId", "Core.Third.ExternalThird.%Activity%.Message.ClientExternalThirdUsedError");
                businessResult.Merge(tempBusinessResult);
                tempBusinessResult = CheckEffluentProducerReceiverKind(externalThirds, "Core.Third.ExternalThird.Message.EffluentProducerReceiverExternalThirdUsedError");
                businessResult.Merge(tempBusinessResult);
                // Same client check, run against harvest invoice rows with a key that has no
                // placeholder token.
                tempBusinessResult = CheckClientKind(externalThirds, "PV.HarvestInvoice", "ThirdId", "Core.Third.ExternalThird.Message.ClientExternalThirdUsedInHarvestInvoiceError");
                businessResult.Merge(tempBusinessResult);
                // These two checks get null as their second argument, and their returned results
                // are merged directly.
                businessResult.Merge(CheckEquipmentMaintenanceSupplierChangedKind(externalThirds, null));
                businessResult.Merge(CheckServiceProviderChangedKind(externalThirds, null));
            }
        }

        /// <summary>
        /// For each third of kind Company or FarmGroup, asks the database whether the stored row in
        /// the current domain has a different CompanyId or FarmGroupId than the incoming
        /// description, and adds an Error on that property if so. One connection and one command
        /// are reused for the whole batch.
        /// </summary>
        private static void CheckExternalThirdFarmGroupCompanyChanging(ExternalThirdCollection externalThirds, BusinessResult businessResult)
        {
            ParameterHelper.CheckNullParameter(externalThirds, "externalThirds");
            ParameterHelper.CheckNullParameter(businessResult, "businessResult");

            // An empty batch returns before any connection is opened.
            if (externalThirds.Count == 0)
            {
                return;
            }

            // Loaded at most once per call, and only when a farm group change is actually found.
            FunctionManager functionManager = null;
            // Returns 1 when the stored row with this id differs in CompanyId; under SQL null
            // rules a NULL on either side makes <> unknown, so a change to or from no company is
            // not reported.
            string query = @"
                                            IF EXISTS (SELECT PV.ExternalThird.ExternalThirdId
                                                        FROM PV.ExternalThird
                                                        WHERE PV.ExternalThird.CompanyId <> @CompanyId
                                                        AND PV.ExternalThird.ExternalThirdId = @thirdId
                                                        AND PV.ExternalThird.DomainId = @DomainId)
                                                SELECT 1 
                                             ELSE
                                                SELECT 0;";

            // Same test as the query above, applied to FarmGroupId.
            string queryFarmGroup = @"
                                            IF EXISTS (SELECT PV.ExternalThird.ExternalThirdId
                                                        FROM PV.ExternalThird
                                                        WHERE PV.ExternalThird.FarmGroupId <> @FarmGroupId
                                                        AND PV.ExternalThird.ExternalThirdId = @thirdId
                                                        AND PV.ExternalThird.DomainId = @DomainId)
                                                SELECT 1 
                                             ELSE
                                                SELECT 0;";

            using (Connect connect = new Connect())
            {
                connect.Open();
                using (SqlCommand command = connect.CreateSqlCommand(string.Empty))
                {
                    foreach (Common.Third.ExternalThird.ExternalThird externalThird in externalThirds)
                    {
                        // Thirds without a Description have no kind to test and are skipped.
                        if (externalThird.Description != null)
                        {
                            // The command is reused across iterations, so the previous third's
                            // parameters have to be removed first.
                            command.Parameters.Clear();
                            command.Parameters.Add(SqlQueryService.CreateGuidParameter("@thirdId", externalThird.Id));
                            command.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
                            switch (externalThird.Description.Kind)
                            {
                                case ExternalThirdKind.Company:
                                    command.CommandText = query;
                                    command.Parameters.Add(SqlQueryService.CreateNullableGuidParameter("@CompanyId", externalThird.Description.CompanyId));
                                    break;
                                case ExternalThirdKind.FarmGroup:
                                    command.CommandText = queryFarmGroup;
                                    command.Parameters.Add(SqlQueryService.CreateNullableGuidParameter("@FarmGroupId", externalThird.Description.FarmGroupId));
                                    break;
                            }
                            // The IF/ELSE always returns one row holding either 1 or 0, which
                            // ExecuteScalar reads.
                            int result = Convert.ToInt32(command.ExecuteScalar());

                            if (result == 1)
                            {
                                switch (externalThird.Description.Kind)
                                {
                                    case ExternalThirdKind.Company:
                                        // The violation goes on the CompanyId of the exact
                                        // Description instance, so the UI can point at that field.
                                        businessResult.EntitiesRef[externalThird].PropertiesRef["Description"].EntityChildRef[externalThird.Description].PropertiesRef["CompanyId"].Violations.Add(BusinessErrorKindsPV.EntityRef.UsingError, BusinessViolationLevel.Error, "Core.Third.ExternalThird.Message.CompanyChangeError");
                                        break;
                                    case ExternalThirdKind.FarmGroup:
                                        //Treatment of functions is launched only when necessary
                                        if (functionManager == null)
                                        {
                                            // GetFunctions may itself record violations in
                                            // businessResult, which the check below then honours.
                                            functionManager = ComputeRightDalService.GetFunctions(connect, businessResult);
                                        }

                                        // If loading the functions failed, no farm group message
                                        // is added, because the resource kind needed for its key
                                        // cannot be read.
                                        if (!businessResult.HasViolations())
                                        {
                                            // The message key is built from parts: a resource kind
                                            // of X gives
                                            // "Core.Third.ExternalThird.Message.XChangeError".
                                            businessResult.EntitiesRef[externalThird].PropertiesRef["Description"].EntityChildRef[externalThird.Description].PropertiesRef["FarmGroupId"].Violations.Add(BusinessErrorKindsPV.EntityRef.UsingError, BusinessViolationLevel.Error,
                                                                                                                                                                  "Core.Third.ExternalThird.Message." + FunctionManagerServerHelper.GetFarmGroupDisplayInfo(functionManager, "23", businessResult).FarmGroupResourceKind + "ChangeError");
                                        }

                                        break;
                                }
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Returns the ids of the given thirds that any usage check finds referenced; duplicates
        /// collapse because every result is unioned into one set. The caller's connection is passed
        /// to every check, and violations from the checks are added to businessResult.
        /// </summary>
        internal HashSet<Guid> CheckUsed(List<Guid> externalThirdIds, Connect connect, BusinessResult businessResult)
        {
            // A plain base-class instance, used only for the scheduled IE check.
            ThirdRuleService<Common.Third.ExternalThird.ExternalThird> thirdRuleService = new ThirdRuleService<Common.Third.ExternalThird.ExternalThird>();
            // Later checks get this set, which drops any duplicate ids from the list.
            HashSet<Guid> externalThirdsSearched = new HashSet<Guid>(externalThirdIds);
            HashSet<Guid> result = new HashSet<Guid>();

            result.UnionWith(CheckSoilAnalysisThirdUsed(externalThirdIds, connect, businessResult));
            result.UnionWith(CheckActionThirdUsed(externalThirdIds, connect, businessResult));
            result.UnionWith(CheckOperationThirdUsed(externalThirdIds, connect, businessResult));
            result.UnionWith(CheckSupplyEntryThirdUsed(externalThirdIds, connect, businessResult));
            result.UnionWith(CheckCadastralPlotThirdUsed(externalThirdIds, connect, businessResult));
            result.UnionWith(CheckOtherCreditCostThirdUsed(externalThirdIds, connect, businessResult));
            result.UnionWith(CheckFertilizerDeliveryNoteThirdUsed(externalThirdIds, connect, businessResult));
            result.UnionWith(CheckSpreadingUnitThirdUsed(externalThirdsSearched, connect, businessResult));
            result.UnionWith(CheckOADPhytoPrescriberUsed(externalThirdsSearched, connect, businessResult));
            result.UnionWith(CheckOADPhytoTechnicianUsed(externalThirdsSearched, connect, businessResult));
            result.UnionWith(thirdRuleService.CheckScheduledIEThirdUsed(externalThirdsSearched, connect, businessResult));
            result.UnionWith(CheckHarvestInvoiceThirdUsed(externalThirdsSearched, connect, businessResult));
            result.UnionWith(CheckActionThirdUsed(externalThirdsSearched, connect, businessResult));
            result.UnionWith(CheckFarmOADThirdUsed(externalThirdsSearched, connect, businessResult));
            // This check returns a used flag for each id plus its own violations; only the ids
            // flagged true are kept, and its violations are then merged into the caller's result.
            BusinessResult<Dictionary<Guid, bool>> equipmentMaintenanceSupplierGuidsDict = CheckEquipmentMaintenanceSupplierUsed(externalThirdsSearched, connect);
            result.UnionWith(equipmentMaintenanceSupplierGuidsDict.Value.Where(item => item.Value).Select(item => item.Key));
            businessResult.Merge(equipmentMaintenanceSupplierGuidsDict);

            return result;
        }

        /// <summary>
        /// Asks the DAL which ids are used by equipment maintenance, inside a session on the
        /// caller's connection, and adds an Info-level UsingError for each used id. The session is
        /// completed only when the DAL call succeeded.
        /// </summary>
        private static BusinessResult<Dictionary<Guid, bool>> CheckEquipmentMaintenanceSupplierUsed(IEnumerable<Guid> ids, ConnectBase connect)
        {
            BusinessResult<Dictionary<Guid, bool>> businessResult = null;
            using (DataAccessSession<SqlDataExceptionHandlerEquipmentMaintenance> dataAccessSession = new DataAccessSession<SqlDataExceptionHandlerEquipmentMaintenance>(connect, businessResult))
            {
                businessResult = ExternalThirdDalService.IsUsedInEquipmentMaintenance(ids, dataAccessSession.Connection);
                if (businessResult.IsSuccess)
                {
                    dataAccessSession.Complete();
                }
            }

            foreach (KeyValuePair<Guid, bool> item in businessResult.Value)
            {
                if (item.Value)
                {
                    // The violation key is a new ExternalThird that carries only the Id, because
                    // no loaded entity is available here.
                    businessResult.EntitiesRef[new Common.Third.ExternalThird.ExternalThird { Id = item.Key }].Violations.Add(BusinessErrorKindsPV.EntityRef.UsingError, BusinessViolationLevel.Info);
                }
            }

            return businessResult;
        }

        /// <summary>
        /// Runs the name check only on thirds that have both a ThirdDescription and a Description;
        /// each check opens its own connection.
        /// </summary>
        internal void CheckUnicity(ExternalThirdCollection externalThirds, BusinessResult businessResult)
        {
            ParameterHelper.CheckNullParameter(externalThirds, "externalThirds");

            foreach (Common.Third.ExternalThird.ExternalThird externalThird in externalThirds)
            {
                if (externalThird.ThirdDescription != null && externalThird.Description != null)
                {
                    CheckNameUnicity(externalThird, businessResult);
                }
            }
        }

        /// <summary>
        /// For a FarmGroup-kind third that has a name, reports an Info-level Unicity violation when
        /// another external third in the same domain, whose CompanyId is the company owning the
        /// target farm group, has the same name and first name. The check runs only when function
        /// "22" grants some right.
        /// </summary>
        private void CheckNameUnicity(Common.Third.ExternalThird.ExternalThird externalThird, BusinessResult businessResult)
        {
            ParameterHelper.CheckNullParameter(externalThird, "externalThird");
            ParameterHelper.CheckNullParameter(externalThird.ThirdDescription, "externalThird.ThirdDescription");
            ParameterHelper.CheckNullParameter(externalThird.Description, "externalThird.Description");

            // When null is passed, violations go into a local result, so the caller receives none
            // of them.
            if (businessResult == null)
            {
                businessResult = new BusinessResult();
            }

            // The concatenation is empty only when both parts are null or empty; "Dupont" plus a
            // null first name still passes.
            if (externalThird.Description.Kind == ExternalThirdKind.FarmGroup && !string.IsNullOrEmpty(externalThird.ThirdDescription.Name + externalThird.ThirdDescription.FirstName))
            {
                // Joining FarmGroup on CompanyId limits the candidates to thirds belonging to the
                // company that owns the target farm group.
                string query = @"IF EXISTS (
                                                SELECT PV.ExternalThird.ExternalThirdId
                                                FROM PV.ExternalThird 
                                                     INNER JOIN PV.Third ON PV.ExternalThird.ExternalThirdId = PV.Third.Id
                                                     INNER JOIN PV.FarmGroup ON PV.FarmGroup.CompanyId = PV.ExternalThird.CompanyId
                                                WHERE 
                                                     PV.Third.Name = @Name";
                // An empty first name matches only stored NULL first names; a stored empty string
                // would not match.
                if (string.IsNullOrEmpty(externalThird.ThirdDescription.FirstName))
                {
                    query += " AND PV.Third.FirstName IS NULL ";
                }
                else
                {
                    query += " AND PV.Third.FirstName = @FirstName ";
                }

                // When a duplicate exists the batch returns the owning company's name for use in
                // the message; otherwise it returns no rows at all and the read loop never runs.
                query += @" AND PV.ExternalThird.DomainId = @DomainId
                                         AND PV.ExternalThird.ExternalThirdId <> @ExternalThirdId
                                         AND PV.FarmGroup.Id = @FarmGroupId
                                    )
                                SELECT PV.Third.Name as CompanyName
                                FROM PV.Company
                                INNER JOIN PV.FarmGroup ON PV.Company.CompanyId = PV.FarmGroup.CompanyId
                                INNER JOIN PV.Third ON PV.Third.Id = PV.Company.CompanyId
                                WHERE PV.Company.DomainId = @DomainId
                                AND PV.FarmGroup.Id = @FarmGroupId;";

                // The command is created before Open is called; it runs only after the connection
                // has been opened.
                using (Connect connect = new Connect())
                using (SqlCommand command = connect.CreateSqlCommand(query))
                {
                    connect.Open();

                    //use of functions is ONLY allowed in Farm Groups
                    FunctionManager functionManager = ComputeRightDalService.GetFunctions(connect, businessResult);

                    // Rights loading can add violations; if it does, no query is run.
                    if (!businessResult.HasViolations() && functionManager.GetFunction("22").RightType != RightType.None)
                    {
                        try
                        {
                            command.Parameters.Clear();
                            command.Parameters.Add(SqlQueryService.CreateStringParameter("@Name", externalThird.ThirdDescription.Name));
                            // @FirstName is added only in the branch where the query text refers
                            // to it.
                            if (!string.IsNullOrEmpty(externalThird.ThirdDescription.FirstName))
                            {
                                command.Parameters.Add(SqlQueryService.CreateStringParameter("@FirstName", externalThird.ThirdDescription.FirstName));
                            }
                            command.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
                            command.Parameters.Add(SqlQueryService.CreateGuidParameter("@ExternalThirdId", externalThird.Id));
                            command.Parameters.Add(SqlQueryService.CreateNullableGuidParameter("@FarmGroupId", externalThird.Description.FarmGroupId));
                            using (SqlDataReader dataReader = command.ExecuteReader())
                            {
                                // One violation is added for each returned company row, and the
                                // company name becomes the last message argument.
                                while (dataReader.Read())
                                {
                                    if (!string.IsNullOrEmpty(externalThird.ThirdDescription.FirstName))
                                    {
                                        businessResult.EntitiesRef[externalThird].PropertiesRef["ThirdDescription"].EntityChildRef[externalThird.ThirdDescription].PropertiesRef["Name"].Violations.Add(
                                            BusinessErrorKindsPV.FieldRef.Unicity,
                                            BusinessViolationLevel.Info,
                                            "Core.Third.ExternalThird.Message.ExternalThirdFirstNameUnicityError",
                                            new string[] { externalThird.ThirdDescription.Name, externalThird.ThirdDescription.FirstName, SqlQueryService.GetStringFromDataReader(dataReader, "CompanyName") });
                                    }
                                    else
                                    {
                                        businessResult.EntitiesRef[externalThird].PropertiesRef["ThirdDescription"].EntityChildRef[externalThird.ThirdDescription].PropertiesRef["Name"].Violations.Add(
                                            BusinessErrorKindsPV.FieldRef.Unicity,
                                            BusinessViolationLevel.Info,
                                            "Core.Third.ExternalThird.Message.ExternalThirdNameUnicityError",
                                            new string[] { externalThird.ThirdDescription.Name, SqlQueryService.GetStringFromDataReader(dataReader, "CompanyName") });
                                    }
                                }
                            }
                        }
                        catch (SqlException sqlException)
                        {
                            // Database errors are turned into violations on this third by the
                            // handler, not rethrown.
                            new SqlDataExceptionHandlerExternalThird().Analyze(sqlException, externalThird, businessResult);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Makes three passes, each limited to thirds that reference a company, a farm group or a
        /// city, and asks CheckExistingData whether that id is still present in the given table and
        /// column; missing data is reported with the given message and error kind. Every third must
        /// have a Description and a ThirdDescription with a PostalAddress, since the filters read
        /// them without null checks.
        /// </summary>
        public void CheckLinkedData(ExternalThirdCollection externalThirds, BusinessResult businessResult)
        {
            ParameterHelper.CheckNullParameter(externalThirds, "externalThirds");
            ParameterHelper.CheckNullParameter(businessResult, "businessResult");

            ExternalThirdCollection filteredExternalThirds = new ExternalThirdCollection(externalThirds.Where(externalThird => !GuidHelper.IsNullOrEmpty(externalThird.Description.CompanyId)));
            // Companies are checked against PV.Third.Id, in line with the unicity query, which
            // joins Third.Id to Company.CompanyId.
            SyncExternalThirdRuleService.CheckExistingData(filteredExternalThirds, externalThird => externalThird.Description.CompanyId,
                                                           new SyncExternalThirdMessageParameters
                                                           { MessageId = "Core.Third.ExternalThird.Message.DeletedCompanySyncMessage", ErrorKind = BusinessErrorKindsPV.Sync.CommonRef.DescriptionDataDeleted },
                                                           "PV.Third", "Id", businessResult);

            filteredExternalThirds = new ExternalThirdCollection(externalThirds.Where(externalThird => !GuidHelper.IsNullOrEmpty(externalThird.Description.FarmGroupId)));
            SyncExternalThirdRuleService.CheckExistingData(filteredExternalThirds, externalThird => externalThird.Description.FarmGroupId,
                                                           new SyncExternalThirdMessageParameters
                                                           { MessageId = "Core.Third.ExternalThird.Message.DeletedFarmGroupSyncMessage", ErrorKind = BusinessErrorKindsPV.Sync.CommonRef.FarmGroupDeleted },
                                                           "PV.FarmGroup", "Id", businessResult);

            filteredExternalThirds = new ExternalThirdCollection(externalThirds.Where(externalThird => !string.IsNullOrEmpty(externalThird.ThirdDescription.PostalAddress.CityId)));
            // CityId is a string converted with new Guid, so a non-empty value that is not a GUID
            // throws a FormatException.
            SyncExternalThirdRuleService.CheckExistingData(filteredExternalThirds, externalThird => new Guid(externalThird.ThirdDescription.PostalAddress.CityId),
                                                           new SyncExternalThirdMessageParameters
                                                           { MessageId = "Core.Third.ExternalThird.Message.DeletedCitySyncMessage", ErrorKind = BusinessErrorKindsPV.Sync.CommonRef.DescriptionDataDeleted },
                                                           "PV.City", "Id", businessResult);
        }
    }
}
