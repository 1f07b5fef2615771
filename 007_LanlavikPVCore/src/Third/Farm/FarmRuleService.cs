/*
 * Validates farms against rules backed by SQL Server tables in the PV schema, with every query
 * filtered by the current domain id, and records problems as violations, warnings or errors in a
 * BusinessResult. CheckFarms is the main entry: for each farm it reads the FarmInfoLevels flags to
 * choose which checks to run, then collects their violations in the caller's result. The checks
 * cover national identification, code, PAC and customer-id unicity, company changes, purchase-farm
 * links and characteristics. Other public members check deletion, company and group membership,
 * thresholds, deleted parent data and changed values. Some checks open their own connection or
 * data-access session, while those taking a ConnectBase use the caller's. The private
 * national-identification check and the per-farm CheckUnicity rethrow SQL errors after recording
 * them; the other checks only record them.
 */
using Lanlavik.PV.Common.Characteristic;
using Lanlavik.Data;
using Lanlavik.Data.SqlClient;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.DalTools;
using Lanlavik.PV.Common.Export;
using Lanlavik.PV.Common.Right;
using Lanlavik.PV.Common.Threshold;
using Lanlavik.PV.Common.Third;
using Lanlavik.PV.Common.Third.Farm;
using Lanlavik.PV.Core.Characteristic;
using Lanlavik.PV.Core.Third;
using Lanlavik.Rights;
using Lanlavik.Progiciel.Data;
using Lanlavik.Progiciel.Data.PostalAddress;
using Lanlavik.ServiceModel;
using Lanlavik.Progiciel.ServiceModel;
using Microsoft.Data.SqlClient;
using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.Linq;
using System.Transactions;

namespace Lanlavik.PV.Core.Third.Farm
{
    /// <summary>
    /// Farm rule service built on ThirdRuleService for the Farm entity and exposed through
    /// IFarmRuleService. The class declares no fields, so calls share no state beyond the objects
    /// passed in and the database, and its methods can be called in any order.
    /// </summary>
    public class FarmRuleService : ThirdRuleService<Lanlavik.PV.Common.Third.Farm.Farm>, IFarmRuleService
    {
        #region methods

        #region public methods
        /// <summary>
        /// Runs, farm by farm, the checks selected by farmInfoLevel and adds their violations to
        /// businessResult. The flags combine, so several blocks can run for one farm. For example,
        /// with farmInfoLevel = Farm | WithCharacteristic, the unicity, company and purchase-farm
        /// checks and both characteristic checks run, while the national-identification unicity
        /// check is skipped.
        /// </summary>
        public void CheckFarms(Common.Third.Farm.FarmCollection farms, Common.Third.Farm.FarmInfoLevels farmInfoLevel, FunctionManagerBase
            functionManager, BusinessResult businessResult)
        {
            ParameterHelper.CheckNullParameter(farms, "farms");
            ParameterHelper.CheckNullParameter(businessResult, "businessResult");

            foreach (Common.Third.Farm.Farm farm in farms)
            {
                // The length limit runs whatever farmInfoLevel holds, but only when function "239"
                // in functionManager has a nonzero RightType. With that right, a national
                // identification of 10 or more characters is reported as an input-format error,
                // and one of exactly 9 passes.
                if (functionManager.GetFunction("239").RightType != 0 && farm.ThirdDescription.NationalIdentification != null && farm.ThirdDescription.NationalIdentification.Length
                    > 9)
                {
                    // The violation is attached along the path farm, ThirdDescription,
                    // NationalIdentification, so it is tied to that nested field rather than to
                    // the farm as a whole. The third's name is the message argument.
                    businessResult.EntitiesRef[farm].PropertiesRef["ThirdDescription"].EntityChildRef[farm.ThirdDescription].PropertiesRef["NationalIdentification"]
                    .Violations.Add(BusinessErrorKindsPV.FieldRef.InputFormat, BusinessViolationLevel.Error, "Core.Third.Farm.Message.InvalidData", farm.ThirdDescription.Name);
                }
                // A bit test on the flags enum: the block runs only when the
                // NationalIdentification bit is set, whatever other bits farmInfoLevel also
                // carries.
                if ((farmInfoLevel & Lanlavik.PV.Common.Third.Farm.FarmInfoLevels.NationalIdentification) == Lanlavik.PV.Common.Third.Farm.FarmInfoLevels.NationalIdentification)
                {
                    // Writes straight into businessResult. It also trims the farm's national
                    // identification in place, and it rethrows SQL errors after recording them.
                    CheckNationalIdentificationUnicity(farm, "Core.Third.Farm.Message", businessResult);
                }
                if ((farmInfoLevel & FarmInfoLevels.Farm) == FarmInfoLevels.Farm)
                {
                    // Calls the private one-farm overload, which returns a fresh result. Merging
                    // it adds its code, PAC and customer-id violations to the caller's result.
                    businessResult.Merge(CheckUnicity(farm));
                    // Unlike its neighbours, CheckCompany adds its violations directly to
                    // businessResult instead of returning a result to merge. It can also throw
                    // when an existing group has no usable company for the current customer kind.
                    CheckCompany(farm, businessResult, functionManager);
                    // The two purchase-farm checks each return early when the farm has no purchase
                    // farm, so for such farms they add nothing.
                    businessResult.Merge(CheckPurchaseFarmUnicity(farm));
                    businessResult.Merge(CheckPurchaseFarmOnPurchase(farm));
                }
                if ((farmInfoLevel & Lanlavik.PV.Common.Third.Farm.FarmInfoLevels.WithCharacteristic) == Lanlavik.PV.Common.Third.Farm.FarmInfoLevels.WithCharacteristic)
                {
                    // Both characteristic checks use the same rule service on
                    // farm.DataCharacteristics and differ only in which existence test they call
                    // and which message they report.
                    businessResult.Merge(CheckCharacteristicExisting(farm));
                    businessResult.Merge(CheckCharacteristicItemListExisting(farm));
                }
            }
        }

        /// <summary>
        /// Contrôle qu'aucune des exploitations n'est utilisée dans le module ou supprimée
        /// </summary>
        /// <param name="farmIds">Liste des id des exploitations d'un groupe d'exploitation</param>
        public BusinessResult CheckFarmsUsed(List<Guid> farmIds, ConnectBase connect)
        {
            // For each farm id, asks whether the farm is still used and adds a UsingError warning
            // for each farm found in use. Empty Guids in the list are skipped. An SQL error on one
            // farm is analysed into the result and the loop goes on to the next id, so one failing
            // farm does not hide the others.
            ParameterHelper.CheckNullParameter(farmIds, "farmIds");

            BusinessResult result = new BusinessResult();

            // The IF/ELSE chain returns 1 as soon as a plot, islet or cadastral plot of the farm
            // exists whose kind is not the Trace kind. It returns 4 when another farm names this
            // farm as its PurchaseFarmId, and 0 otherwise. Trace-kind parcels therefore never
            // block the farm.
            string query = @"IF EXISTS (   SELECT P.FarmId
                                                    FROM PV.Plot P
                                                    WHERE P.FarmId = @FarmId
                                                        AND P.DomainId = @DomainId
                                                        AND P.PVPlotKindId <> @PlotTrace)                                   
                                    SELECT 1                               
                               ELSE                                   
                                    IF EXISTS ( SELECT ISL.FarmId                                            
                                                FROM PV.Islet ISL                                               
                                                WHERE ISL.FarmId = @FarmId                                      
                                                    AND ISL.DomainId = @DomainId
                                                    AND ISL.PVIsletKindId <> @IsletTrace)                                      
                                    SELECT 1
                                ELSE                                   
                                    IF EXISTS ( SELECT CP.FarmId
                                                FROM PV.CadastralPlot CP
                                                WHERE CP.FarmId = @FarmId
                                                    AND CP.DomainId = @DomainId
                                                    AND CP.PVCadastralPlotKindId <> @CadastralPlotTrace)
                                    SELECT 1
                                ELSE
                                    IF EXISTS ( SELECT F.FarmId
                                                FROM PV.Farm F
                                                WHERE F.PurchaseFarmId = @FarmId
                                                AND F.DomainId = @DomainId)
                                    SELECT 4                             
                                ELSE                                     
                                    SELECT 0;";

            // The session runs on the caller's connect and reports its own data errors into
            // result. It is completed only if result is still a success at the end.
            using (DataAccessSession<SqlDataExceptionHandler<object>> dataAccessSession = new
                 DataAccessSession<SqlDataExceptionHandler<object>>(connect, result))
            {
                using (DataAccessCommand command = dataAccessSession.CreateSqlCommand(query))
                {
                    foreach (Guid farmId in farmIds)
                    {
                        if (farmId != Guid.Empty)
                        {
                            try
                            {
                                // One command is reused for every farm id, so its parameters are
                                // cleared and rebuilt on each pass. Without the clear, parameter
                                // names such as @FarmId would be added a second time.
                                command.Parameters.Clear();
                                command.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
                                command.Parameters.Add(SqlQueryService.CreateIntParameter("@PlotTrace", (int)Lanlavik.PV.Common.Parcels.Plot.PVPlotKinds.Trace));
                                command.Parameters.Add(SqlQueryService.CreateIntParameter("@IsletTrace", (int)Lanlavik.PV.Common.Parcels.Islet.PVIsletKinds.Trace));
                                command.Parameters.Add(SqlQueryService.CreateIntParameter("@CadastralPlotTrace", (int)Lanlavik.PV.Common.Parcels.CadastralPlot.PVCadastralPlotKind.Trace));
                                command.Parameters.Add(SqlQueryService.CreateGuidParameter("@FarmId", farmId));

                                // CommandResultAsInt is nullable, and a null result compares false
                                // with "> 0", so it is handled like 0 (farm not used). Both 1 and
                                // 4 count as in use.
                                int? commandResult = command.ExecuteScalar().CommandResultAsInt;

                                if (commandResult > 0)
                                {
                                    // A farm holding only the id is enough for the warning to
                                    // identify which entity is in use.
                                    Common.Third.Farm.Farm farm = new Common.Third.Farm.Farm { Id = farmId };
                                    result.AddWarning(() => farm, BusinessErrorKindsPV.EntityRef.UsingError, string.Empty);
                                    continue;
                                }
                            }
                            catch (SqlException ex)
                            {
                                // The farm-specific handler turns the SqlException into violations
                                // tied to a farm with this id instead of letting it escape.
                                new SqlDataExceptionHandlerFarm().Analyze(ex, new Common.Third.Farm.Farm { Id = farmId }, result);
                            }
                        }
                    }
                }

                // Completing the session only on success leaves the data-access work uncommitted
                // when any violation was recorded.
                if (result.IsSuccess)
                {
                    dataAccessSession.Complete();
                }
            }

            return result;
        }

        /// <summary>
        /// Vérifie le nombre d'exploitations acceptées dans les groupes d'exploitation sélectionnés
        /// </summary>
        public BusinessResult CheckFarmsThreshold(IEnumerable<Guid> farmGroupIds)
        {
            // Compares the total farm count of the given farm groups with the FarmByCompanyCount
            // threshold. If either lookup fails, its violations are merged and returned at once,
            // and no comparison is made.
            BusinessResult result = new BusinessResult();

            BusinessResult<int> thresholdValueResult = new ThresholdService().GetThresholdValue(ThresholdConcept.FarmByCompanyCount);
            if (!thresholdValueResult.IsSuccess)
            {
                result.Merge(thresholdValueResult);
                return result;
            }

            BusinessResult<int> farmCountResult = FarmDalService.GetFarmCount(farmGroupIds);
            if (!farmCountResult.IsSuccess)
            {
                result.Merge(farmCountResult);
                return result;
            }

            // The comparison is strict. With a threshold of 10, a count of 10 passes and a count
            // of 11 adds the HasTooManyItems error.
            if (farmCountResult.Value > thresholdValueResult.Value)
            {
                result.AddError(BusinessErrorKinds.Lookup.HasTooManyItems, "Common.Message.HasTooManyItems");
            }

            return result;
        }

        /// <summary>
        /// Tells whether farmGroupId belongs, in the current domain, to one of companyIds. Value
        /// starts false and stays false when the query finds nothing or raises an SQL error; that
        /// error is analysed into the result rather than thrown.
        /// </summary>
        public BusinessResult<bool> CheckCompanyFarmGroup(Guid farmGroupId, List<Guid> companyIds)
        {
            BusinessResult<bool> result = new BusinessResult<bool>
            {
                Value = false
            };

            ParameterHelper.CheckNullParameter(farmGroupId, "farmGroupId");
            ParameterHelper.CheckNullParameter(companyIds, "companyIds");

            // Opens its own connection, so the check does not take part in a caller's connection
            // or session.
            using (Progiciel.Data.Connect connect = new Progiciel.Data.Connect())
            {
                connect.Open();

                try
                {
                    string query = @"IF EXISTS (SELECT PV.FarmGroup.Id
                                                FROM PV.FarmGroup                                                    
                                                WHERE PV.FarmGroup.CompanyId IN (SELECT Id FROM @CompanyIds)
                                                  AND PV.FarmGroup.DomainId = @DomainId AND PV.FarmGroup.Id = @FarmGroupId)                                                                                                
                                        SELECT 1
                                     ELSE
                                        SELECT 0;";

                    using (SqlCommand command = connect.CreateSqlCommand(query))
                    {
                        command.Parameters.Clear();

                        command.Parameters.Add(SqlQueryService.CreateGuidParameter("@FarmGroupId", farmGroupId));
                        // companyIds is sent as a table-valued parameter, which the query reads
                        // with "SELECT Id FROM @CompanyIds", so the whole list is checked in one
                        // round trip.
                        command.Parameters.Add(SqlQueryService.CreateGuidTableParameter("@CompanyIds", companyIds));
                        command.Parameters.Add(SqlQueryService.CreateDomainIdParameter());

                        // The query always selects the integer 1 or 0, which is why the scalar can
                        // be cast directly to int.
                        if ((int)command.ExecuteScalar() > 0)
                        {
                            result.Value = true;
                        }
                    }
                }
                catch (SqlException ex)
                {
                    new SqlDataExceptionHandler<object>().Analyze(ex, result);
                }
            }

            return result;
        }

        /// <summary>
        /// Returns the subset of farmGroupIds that belong to one of companyIds, merging every
        /// per-group result. The test uses the accumulated result, so once any call has added a
        /// violation, no later group id is added to Value, even one that matches.
        /// </summary>
        public BusinessResult<List<Guid>> CheckFarmGroupsInCompanies(List<Guid> farmGroupIds, List<Guid> companyIds)
        {
            BusinessResult<List<Guid>> result = new BusinessResult<List<Guid>>
            {
                Value = new List<Guid>()
            };

            // A separate FarmRuleService instance runs the per-group check. Since the class holds
            // no state, it behaves the same as calling the method on this instance.
            var farmRule = new FarmRuleService();

            foreach (var farmGroupId in farmGroupIds)
            {
                var res = farmRule.CheckCompanyFarmGroup(farmGroupId, companyIds);
                result.Merge(res);

                if (!result.HasViolations() && res.Value == true)
                {
                    result.Value.Add(farmGroupId);
                }
            }

            return result;
        }

        /// <summary>
        /// Decides whether a farm may have its company changed. It compares the company of the
        /// farm's group with farm.Description.CompanyId, and when they differ and the former
        /// company still has data tied to the group, it adds a CompanyUpdatedFarmGroup error to
        /// businessResult. The query code from query4 tells apart an update or a creation, and an
        /// existing or a missing group.
        /// </summary>
        private static void CheckCompany(Common.Third.Farm.Farm farm, BusinessResult businessResult, FunctionManagerBase functionManager)
        {
            Guid? currentCompanyId = null;
            bool companyIsAvailable = true;

            string query;
            SqlCommand command;

            string farmGroupName = string.Empty;
            string query2;
            SqlCommand command2;

            string companyName = string.Empty;
            string query4;
            SqlCommand command4;

            // queryCode keeps 0 if the reader returns no row, which leads to the same NotExist
            // path as an edit on a missing group.
            int queryCode = 0;

            // When no result is passed, violations go only to this local instance and the caller
            // does not receive them.
            if (businessResult == null)
            {
                businessResult = new BusinessResult();
            }

            // RequiresNew runs these reads in their own transaction, apart from any ambient
            // transaction of the caller.
            using (TransactionScope scope = Lanlavik.Data.TransactionScopeHelper.GetNewTransactionScope(TransactionScopeOption.RequiresNew))
            {
                using (Connect connect = new Connect())
                {
                    connect.Open();

                    // Codes returned: 0 means the farm exists but its group does not; 1 means the
                    // farm and its group exist; 2 means a new farm in an existing group; 3 means a
                    // new farm in a new group. For codes 1 and 2 the company column is the group's
                    // CompanyId; otherwise it comes from PV.NEWEMPTYID().
                    query4 = @"IF EXISTS (SELECT 1 FROM PV.Farm
                                                            WHERE PV.Farm.FarmId = @FarmId
                                                            AND PV.Farm.DomainId = @DomainId)
                                                    -- modification d'exploitation
                                                    IF EXISTS (SELECT 1 FROM PV.FarmGroup
                                                                WHERE PV.FarmGroup.Id = @FarmGroupId
                                                                AND PV.FarmGroup.DomainId = @DomainId)
                                                                -- groupe existant, récupération de la société de ce groupe
                                                                SELECT 1 as QueryCode, (SELECT PV.FarmGroup.CompanyId 
                                                                            FROM PV.FarmGroup 
                                                                            WHERE Id = @FarmGroupId 
                                                                            AND DomainId = @DomainId) as CompanyId
                                                                ELSE
                                                                -- groupe, non existant, faire planter!
                                                                SELECT 0 as QueryCode, PV.NEWEMPTYID() as CompanyId;
                                                ELSE
                                                    -- ajout d'exploitation
                                                    IF EXISTS (SELECT 1 FROM PV.FarmGroup
                                                                WHERE PV.FarmGroup.Id = @FarmGroupId
                                                                AND PV.FarmGroup.DomainId = @DomainId)
                                                                -- groupe existant, récupération de la société de ce groupe
                                                                SELECT 2 as QueryCode, (SELECT PV.FarmGroup.CompanyId 
                                                                            FROM PV.FarmGroup 
                                                                            WHERE Id = @FarmGroupId 
                                                                            AND DomainId = @DomainId) as CompanyId
                                                                ELSE
                                                                -- nouveau groupe, on ne fait rien
                                                                SELECT 3 as QueryCode, PV.NEWEMPTYID() as CompanyId;";
                    using (command4 = connect.CreateSqlCommand(query4))
                    {
                        command4.Parameters.Clear();

                        command4.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
                        command4.Parameters.Add(SqlQueryService.CreateGuidParameter("@FarmId", farm.Id));
                        command4.Parameters.Add(SqlQueryService.CreateGuidParameter("@FarmGroupId", farm.Description.FarmGroupId));

                        using (SqlDataReader reader = command4.ExecuteReader())
                        {
                            // The query yields a single row. Reading in a loop would keep the
                            // values of the last row if there were several.
                            while (reader.Read())
                            {
                                queryCode = SqlQueryService.GetIntFromDataReader(reader, "QueryCode");
                                currentCompanyId = SqlQueryService.GetGuidFromDataReader(reader, "CompanyId");
                            }
                        }

                        // A farm being edited into a group that does not exist is rejected here,
                        // before any company logic runs.
                        if (queryCode == 0)
                        {
                            businessResult.EntitiesRef[farm].Violations.Add(BusinessErrorKindsPV.EntityRef.NotExistError, BusinessViolationLevel.Error, "Common.Message.ErrorEntityNotExist");
                            return;
                        }

                        // Only when the group already exists is there a former company to protect.
                        // Code 3, a new group, skips all company checks and leaves
                        // companyIsAvailable true.
                        if (queryCode == 1 || queryCode == 2)
                        {
                            CustomerKind customerKind = FunctionManagerServerHelper.GetSolutionCustomerKind();

                            // The comparison runs for the TBP kind only when the group has a
                            // company, and always for the CDI kind. Any other case reaching this
                            // point, such as TBP with a null or empty company or another customer
                            // kind, goes to the else branch and throws.
                            if ((customerKind == CustomerKind.TBP && !GuidHelper.IsNullOrEmpty(currentCompanyId))
                                || customerKind == CustomerKind.CDI)
                            {
                                // Comparison of nullable Guids: a null on one side and a value on
                                // the other also counts as a change. An unchanged company skips
                                // the dependency query entirely.
                                if (currentCompanyId != farm.Description.CompanyId)
                                {
                                    string existsCompanyProdFactQuery = GetExistsCompanyProdFactQuery();

                                    using (SqlCommand command5 = connect.CreateSqlCommand(existsCompanyProdFactQuery))
                                    {
                                        command5.Parameters.Clear();
                                        command5.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
                                        command5.Parameters.Add(SqlQueryService.CreateNullableGuidParameter("@FormerCompanyId", currentCompanyId));
                                        command5.Parameters.Add(SqlQueryService.CreateGuidParameter("@FarmGroupId", farm.Description.FarmGroupId));

                                        // A result of 1 means the former company still has linked
                                        // data, in this group or in the domain, so the change is
                                        // refused.
                                        if ((int)command5.ExecuteScalar() == 1)
                                        {
                                            companyIsAvailable = false;
                                        }
                                    }
                                }
                            }
                            else
                            {
                                throw new Exception("Existing farmgroup can't have no companyId!");
                            }
                        }

                        if (!companyIsAvailable)
                        {
                            // The company name is read only when an error will be reported, and it
                            // becomes the first message argument.
                            query = @"SELECT PV.Third.Name 
                                                                FROM PV.Third
                                                                INNER JOIN PV.Company ON PV.Company.CompanyId = PV.Third.Id
                                                                WHERE PV.Company.CompanyId = @CompanyId
                                                                AND PV.Third.DomainId = @DomainId
                                                                AND PV.Company.DomainId = @DomainId;";
                            using (command = connect.CreateSqlCommand(query))
                            {
                                command.Parameters.Clear();

                                command.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
                                // currentCompanyId is read with .Value here, so this path relies
                                // on the earlier branch having left a company id.
                                command.Parameters.Add(SqlQueryService.CreateGuidParameter("@CompanyId", currentCompanyId.Value));

                                companyName = (string)command.ExecuteScalar();
                            }

                            // Users whose function "19" exists with a nonzero RightType get the
                            // farm group name as the second message argument. All other users get
                            // the farm's own third name instead, under the same message key.
                            if (functionManager.GetFunction("19") != null && functionManager.GetFunction("19").RightType != 0)
                            {
                                query2 = @"SELECT PV.FarmGroup.Name 
                                                    FROM PV.FarmGroup
                                                    WHERE PV.FarmGroup.Id = @FarmGroupId
                                                    AND PV.FarmGroup.DomainId = @DomainId;";
                                using (command2 = connect.CreateSqlCommand(query2))
                                {
                                    command2.Parameters.Clear();

                                    command2.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
                                    command2.Parameters.Add(SqlQueryService.CreateGuidParameter("@FarmGroupId", farm.Description.FarmGroupId));

                                    farmGroupName = (string)command2.ExecuteScalar();
                                }

                                // The argument order matches the message: first the former
                                // company's name, then the farm group name.
                                object[] farmGroupNameValues = new object[] { companyName, farmGroupName };

                                businessResult.AddError(() => farm.Description.CompanyId, BusinessErrorKindsPV.EntityRef.UsingError, "Core.Third.Farm.Message.CompanyUpdatedFarmGroup", farmGroupNameValues);
                            }
                            else
                            {
                                object[] companyNameValues = new object[] { companyName, farm.ThirdDescription.Name };

                                businessResult.AddError(() => farm.Description.CompanyId, BusinessErrorKindsPV.EntityRef.UsingError, "Core.Third.Farm.Message.CompanyUpdatedFarmGroup", companyNameValues);
                            }
                        }
                    }
                }
            }
        }

        private static string GetExistsCompanyProdFactQuery()
        {
            return
            @"IF EXISTS(SELECT 1
                                        FROM PV.ActionSupport_Third
                                        INNER JOIN PV.Action ON PV.Action.Id = PV.ActionSupport_Third.ActionId
                                        INNER JOIN PV.ExternalThird ON PV.ExternalThird.ExternalThirdId = PV.ActionSupport_Third.ThirdId
                                        WHERE PV.ExternalThird.CompanyId = @FormerCompanyId
                                        AND PV.Action.FarmGroupId = @FarmGroupId
                                        AND PV.ActionSupport_Third.DomainId = @DomainId
                                        AND PV.ExternalThird.DomainId = @DomainId
                                        AND PV.Action.DomainId = @DomainId
                                        UNION
                                        SELECT 1
                                        FROM PV.ActionSupport_Equipment
                                        INNER JOIN PV.Action ON PV.Action.Id = PV.ActionSupport_Equipment.ActionId
                                        INNER JOIN PV.Equipment ON PV.Equipment.Id = PV.ActionSupport_Equipment.EquipmentId
                                        WHERE PV.Action.FarmGroupId = @FarmGroupId
                                        AND PV.Equipment.CompanyId = @FormerCompanyId
                                        AND PV.ActionSupport_Equipment.DomainId = @DomainId
                                        AND PV.Action.DomainId = @DomainId
                                        AND PV.Equipment.DomainId = @DomainId
                                        UNION
                                        SELECT 1
                                        FROM PV.SoilAnalysis
                                        INNER JOIN PV.FarmGroup ON (PV.FarmGroup.Id = PV.SoilAnalysis.FarmGroupId AND PV.FarmGroup.DomainId = PV.SoilAnalysis.DomainId)
                                        INNER JOIN PV.Company ON (PV.SoilAnalysis.LaboratoryId	= PV.Company.CompanyId AND PV.SoilAnalysis.DomainId = PV.Company.DomainId) 
                                        WHERE PV.SoilAnalysis.DomainId = @DomainId
                                        AND PV.SoilAnalysis.FarmGroupId	= @FarmGroupId
                                        AND PV.SoilAnalysis.LaboratoryId = @FormerCompanyId
                                        AND PV.FarmGroup.CompanyId = @FormerCompanyId
                                        UNION
                                        SELECT 1
                                        FROM PV.Action
                                        INNER JOIN PV.FarmGroup ON (PV.FarmGroup.Id = PV.Action.FarmGroupId	AND PV.FarmGroup.DomainId = PV.Action.DomainId)
                                        INNER JOIN PV.ActionSupport_Third ON (PV.ActionSupport_Third.ActionId = PV.Action.Id AND PV.ActionSupport_Third.DomainId = PV.Action.DomainId)
                                        WHERE PV.Action.DomainId = @DomainId
                                        AND PV.Action.FarmGroupId	= @FarmGroupId
                                        AND PV.ActionSupport_Third.thirdId = @FormerCompanyId
                                        AND PV.FarmGroup.CompanyId = @FormerCompanyId
                                        UNION
                                        SELECT 1
                                        FROM PV.Guidance
                                        INNER JOIN PV.Equipment ON (PV.Equipment.Name = PV.Guidance.EquipmentName AND PV.Equipment.DomainId = PV.Guidance.DomainId)
                                        WHERE PV.Equipment.FarmGroupId = @FarmGroupId
                                        AND PV.Equipment.CompanyId = @FormerCompanyId
                                        AND PV.Guidance.DomainId = @DomainId
                                        UNION
                                        SELECT 1
                                        FROM PV.CadastralPlot CP
                                        WHERE CP.OwnerId = @FormerCompanyId
                                        AND CP.DomainId = @DomainId
                                        UNION
                                        SELECT 1
                                        FROM PV.CadastralPlot CP
                                        INNER JOIN PV.ExternalThird ET ON (CP.OwnerId = ET.ExternalThirdId AND CP.DomainId = ET.DomainId)
                                        WHERE ET.CompanyId = @FormerCompanyId
                                        AND ET.DomainId = @DomainId
                                        UNION
                                        SELECT 1
                                        FROM PV.SupplyEntry SE
                                        INNER JOIN PV.ExternalThird ET ON (SE.ThirdId = ET.ExternalThirdId AND SE.DomainId = ET.DomainId)
                                        WHERE ET.CompanyId = @FormerCompanyId
                                        AND ET.DomainId = @DomainId
                                        UNION
                                        SELECT 1
                                        FROM PV.SupplyEntry SE
                                        WHERE SE.ThirdId = @FormerCompanyId
                                        AND SE.DomainId = @DomainId
                                        UNION
                                        SELECT 1
                                        FROM PV.FertilizerDeliveryNote FDN
                                        INNER JOIN PV.ExternalThird ET ON ((FDN.ProducerId = ET.ExternalThirdId OR FDN.ReceiverId = ET.ExternalThirdId) AND FDN.DomainId = ET.DomainId)
                                        WHERE ET.CompanyId = @FormerCompanyId
                                        AND ET.DomainId = @DomainId
                                        UNION
                                        SELECT 1
                                        FROM PV.FertilizerDeliveryNote FDN
                                        WHERE (FDN.ProducerId = @FormerCompanyId OR FDN.ReceiverId = @FormerCompanyId)
                                        AND FDN.DomainId = @DomainId
                                        UNION
                                        SELECT 1
                                        FROM PV.OtherCreditCost OCC
                                        INNER JOIN PV.ExternalThird ET ON (OCC.ThirdId = ET.ExternalThirdId AND OCC.DomainId = ET.DomainId)
                                        WHERE ET.CompanyId = @FormerCompanyId
                                        AND ET.DomainId = @DomainId
                                        UNION
                                        SELECT 1
                                        FROM PV.OtherCreditCost OCC
                                        WHERE OCC.ThirdId = @FormerCompanyId
                                        AND OCC.DomainId = @DomainId
                                        UNION
                                        SELECT 1
                                        FROM PV.Specification S
                                        INNER JOIN PV.Specification_Plot SP ON (S.Id = SP.SpecificationId AND S.DomainId = SP.DomainId)
                                        WHERE S.CompanyId = @FormerCompanyId
                                        AND S.DomainId = @DomainId
                                        UNION
                                        SELECT 1
                                        FROM PV.SpreadingUnit SU
                                        INNER JOIN PV.ExternalThird ET ON (SU.LandLenderId = ET.ExternalThirdId AND SU.DomainId = ET.DomainId)
                                        WHERE ET.CompanyId = @FormerCompanyId
                                        AND ET.DomainId = @DomainId
                                        UNION
                                        SELECT 1
                                        FROM PV.CompanyLabor CL
                                        INNER JOIN PV.Third T ON (CL.CompanyLaborId = T.Id AND CL.DomainId = T.DomainId)
                                        WHERE CL.CompanyId = @FormerCompanyId
                                        AND CL.DomainId = @DomainId
                                        AND T.HasAllFarmGroupRights = 1
                                        AND T.UserId IS NOT NULL
                                        UNION
                                        SELECT 1
                                        FROM PV.CompanyLabor CL
                                        INNER JOIN PV.Third T ON (CL.CompanyLaborId = T.Id AND CL.DomainId = T.DomainId)
                                        INNER JOIN PV.Third_FarmGroup TFG ON (T.Id = TFG.ThirdId AND T.DomainId = TFG.DomainId)
                                        WHERE CL.CompanyId = @FormerCompanyId
                                        AND CL.DomainId = @DomainId
                                        AND TFG.FarmGroupId = @FarmGroupId
                                  )
                                SELECT 1;
                            ELSE
                                SELECT 0;";
        }

        /// <summary>
        /// CheckPacageUnicity pour farmInfoExport
        /// </summary>
        public static BusinessResult CheckPacageUnicity(FarmInfoExport farmInfoExport)
        {
            // Checks that the export's Pacage is not already the PACIdentification of another farm
            // in the domain. When the current country maps to USA, or Pacage is null or empty, no
            // query runs and an empty result is returned. SQL errors are analysed into the result,
            // not rethrown.
            ParameterHelper.CheckNullParameter(farmInfoExport, "farmInfoExport");

            BusinessResult result = new BusinessResult();
            if (EnumHelperPV.EnumValueOf<TargetCountries>(ServiceContext.Current.Country) == TargetCountries.USA)
            {
                return result;
            }

            using (Connect connect = new Connect())
            {
                connect.Open();

                try
                {
                    if (!string.IsNullOrEmpty(farmInfoExport.Pacage))
                    {
                        // Excluding @Id lets a farm keep its own Pacage on update. Only a
                        // different farm with the same value counts.
                        string query = @"IF EXISTS (SELECT Farm.FarmId
                                                        FROM PV.Farm
                                                        WHERE PV.Farm.FarmId <> @Id
                                                        AND PV.Farm.PACIdentification = @PACIdentification
                                                        AND PV.Farm.DomainId = @DomainId)
                                                SELECT 1
                                            ELSE
                                                SELECT 0;";
                        SqlCommand command = connect.CreateSqlCommand(query);

                        command.Parameters.Clear();
                        command.Parameters.Add(SqlQueryService.CreateGuidParameter("@Id", farmInfoExport.Id));
                        command.Parameters.Add(SqlQueryService.CreateStringParameter("@PACIdentification", farmInfoExport.Pacage, false));
                        command.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
                        // The scalar is converted through ToString and parsed with the invariant
                        // culture, so the 1 or 0 from the query becomes an int whatever the
                        // current culture.
                        if (int.Parse(command.ExecuteScalar().ToString(), CultureInfo.InvariantCulture) > 0)
                        {
                            result.AddError(() => farmInfoExport.Pacage, BusinessErrorKindsPV.FieldRef.Unicity, "Core.Third.Farm.Message.FarmPacageUnicity", farmInfoExport.Pacage);
                        }
                    }
                }
                catch (SqlException ex)
                {
                    new SqlDataExceptionHandler<FarmInfoExport>().Analyze(ex, farmInfoExport, result);
                }
            }

            return result;
        }

        /// <summary>
        /// Checks that no other farm in the domain has the same national identification, and
        /// records a Unicity violation on the nested NationalIdentification field. It trims the
        /// value on the farm itself before checking, so the caller's object is changed. A null or
        /// blank value, after trimming, skips the check.
        /// </summary>
        private void CheckNationalIdentificationUnicity(Common.Third.Farm.Farm farm, string resourceContext, BusinessResult businessResult)
        {
            ParameterHelper.CheckNullParameter(farm, "farm");
            ParameterHelper.CheckNullParameter(farm.ThirdDescription, "farm.ThirdDescription");

            if (businessResult == null)
            {
                businessResult = new BusinessResult();
            }

            if (farm.ThirdDescription.NationalIdentification != null)
            {
                farm.ThirdDescription.NationalIdentification = farm.ThirdDescription.NationalIdentification.Trim();
            }

            if (!string.IsNullOrEmpty(farm.ThirdDescription.NationalIdentification))
            {
                using (Connect connect = new Connect())
                {
                    connect.Open();

                    try
                    {
                        string query = @"IF EXISTS (SELECT PV.Farm.FarmId as FarmId
                                            FROM PV.Farm
                                            INNER JOIN PV.Third ON PV.Third.Id = PV.Farm.FarmId ";

                        // With a postal address country code, the WHERE clause tests two
                        // spellings, with and without the code. Without one it tests the value as
                        // entered. The same condition is repeated below when binding parameters,
                        // so the SQL text and the parameters always match.
                        if (farm.ThirdDescription.PostalAddress != null && !string.IsNullOrEmpty(farm.ThirdDescription.PostalAddress.CountryCodeISO))
                        {
                            query += "WHERE (PV.Third.NationalIdentification = @NationalIdentificationWithoutCountryCode\r\n" +
                        "                                    OR PV.Third.NationalIdentification = @NationalIdentificationWithCountryCode) ";
                        }
                        else
                        {
                            query += "WHERE PV.Third.NationalIdentification = @NationalIdentification ";
                        }
                        // The query excludes the farm's own id, so saving an existing farm with
                        // its unchanged identification is not reported as a duplicate.
                        query += " AND PV.Farm.DomainId = @DomainId    \r\n" +
                        "                                    AND PV.Third.DomainId = @DomainId                            \r\n" +
                        "                                            AND PV.Farm.FarmId <> @Id)\r\n" +
                        "                                        SELECT 1\r\n" +
                        "                                    ELSE\r\n" +
                        "                                        SELECT 0; ";

                        SqlCommand command = connect.CreateSqlCommand(query);

                        if (farm.ThirdDescription.PostalAddress != null && !string.IsNullOrEmpty(farm.ThirdDescription.PostalAddress.CountryCodeISO))
                        {
                            String nationalIdentificationWithCountryCode = String.Empty;
                            String nationalIdentificationWithoutCountryCode = String.Empty;

                            // Dans le cas ou le sirent contient d√©j√† le code pays, tel quel , on va effectuer la recherche sur les 2 versions car pour le moment on ne sait pas si la donn√©e saisie par l'exploitant
                            // dans le cache contient le code pays (cf envoi booster) ou non (saisie directe dans HV)
                            if (farm.ThirdDescription.NationalIdentification.StartsWith(farm.ThirdDescription.PostalAddress.CountryCodeISO, true, CultureInfo.CurrentCulture))
                            {
                                nationalIdentificationWithCountryCode = farm.ThirdDescription.NationalIdentification;
                                // StartsWith ignores case, so with code "FR" both "FR123" and
                                // "fr123" match. In either case the variant without the code drops
                                // the first two characters and gives "123".
                                nationalIdentificationWithoutCountryCode = farm.ThirdDescription.NationalIdentification.Remove(0, farm.ThirdDescription.PostalAddress.CountryCodeISO.Length);
                            }
                            else
                            {
                                // With code "FR" and an entered value "123", the variant with the
                                // code becomes "FR123" and the one without stays "123". Both
                                // spellings are then searched.
                                nationalIdentificationWithCountryCode = farm.ThirdDescription.PostalAddress.CountryCodeISO + farm.ThirdDescription.NationalIdentification;
                                nationalIdentificationWithoutCountryCode = farm.ThirdDescription.NationalIdentification;
                            }
                            command.Parameters.Add(SqlQueryService.CreateStringParameter("@NationalIdentificationWithCountryCode", nationalIdentificationWithCountryCode, false));
                            command.Parameters.Add(SqlQueryService.CreateStringParameter("@NationalIdentificationWithoutCountryCode", nationalIdentificationWithoutCountryCode, false));
                        }
                        else
                        {
                            command.Parameters.Add(SqlQueryService.CreateStringParameter("@NationalIdentification", farm.ThirdDescription.NationalIdentification, false));
                        }
                        command.Parameters.Add(SqlQueryService.CreateGuidParameter("@Id", farm.Id));
                        command.Parameters.Add(SqlQueryService.CreateDomainIdParameter());

                        // The query returns exactly 1 or 0, so equality with 1 means a duplicate
                        // was found.
                        if ((int)command.ExecuteScalar() == 1)
                        {
                            businessResult.EntitiesRef[farm].PropertiesRef["ThirdDescription"].EntityChildRef[farm.ThirdDescription].PropertiesRef["NationalIdentification"].Violations.Add(BusinessErrorKindsPV.FieldRef.Unicity, BusinessViolationLevel.Error, resourceContext + ".NationalIdentificationUnicityError", farm.ThirdDescription.NationalIdentification);
                        }
                    }
                    catch (SqlException ex)
                    {
                        // After closing the connection and recording the error on the farm, the
                        // SqlException is rethrown, so it stops CheckFarms for the remaining
                        // farms.
                        connect.Close();
                        new SqlDataExceptionHandlerFarm().Analyze(ex, farm, businessResult);
                        throw;
                    }
                }
            }
        }

        /// <summary>
        /// Export variant of the national-identification check, using Siret. When FarmGroupId is
        /// set, the value must be unique among farms; otherwise it must be unique among companies,
        /// in both cases excluding the entity with the same Id. Siret is trimmed in place. Empty
        /// input returns an empty result, and SQL errors are recorded rather than rethrown.
        /// </summary>
        public static BusinessResult CheckNationalIdentificationUnicity(FarmInfoExport farmInfoExport, string resourceContext)
        {
            ParameterHelper.CheckNullParameter(farmInfoExport, "farmInfoExport");

            BusinessResult result = new BusinessResult();

            if (!string.IsNullOrEmpty(farmInfoExport.Siret))
            {
                farmInfoExport.Siret = farmInfoExport.Siret.Trim();

                using (Connect connect = new Connect())
                {
                    connect.Open();

                    try
                    {
                        string query;
                        // The FarmGroupId test picks both the table joined here and the matching
                        // domain and id filters added below. The two concatenated parts must stay
                        // on the same branch, or the SQL would refer to a table missing from the
                        // FROM clause.
                        if (!GuidHelper.IsNullOrEmpty(farmInfoExport.FarmGroupId))
                        {
                            query = @"IF EXISTS (SELECT PV.Farm.FarmId as Id
                                            FROM PV.Farm
                                            INNER JOIN PV.Third ON PV.Third.Id = PV.Farm.FarmId ";
                        }
                        else
                        {
                            query = @"IF EXISTS (SELECT PV.Company.CompanyId as Id
                                            FROM PV.Company
                                            INNER JOIN PV.Third ON PV.Third.Id = PV.Company.CompanyId ";
                        }

                        if (!string.IsNullOrEmpty(farmInfoExport.CountryCodeISO))
                        {
                            query += "WHERE (PV.Third.NationalIdentification = @NationalIdentificationWithoutCountryCode\r\n" +
                        "                                    OR PV.Third.NationalIdentification = @NationalIdentificationWithCountryCode) ";
                        }
                        else
                        {
                            query += "WHERE PV.Third.NationalIdentification = @NationalIdentification ";
                        }
                        if (!GuidHelper.IsNullOrEmpty(farmInfoExport.FarmGroupId))
                        {
                            query += " AND PV.Farm.DomainId = @DomainId    \r\n" +
                        "                                    AND PV.Third.DomainId = @DomainId                            \r\n" +
                        "                                            AND PV.Farm.FarmId <> @Id)\r\n" +
                        "                                        SELECT 1\r\n" +
                        "                                    ELSE\r\n" +
                        "                                        SELECT 0; ";
                        }
                        else
                        {
                            query += " AND PV.Company.DomainId = @DomainId    \r\n" +
                        "                                    AND PV.Third.DomainId = @DomainId                            \r\n" +
                        "                                            AND PV.Company.CompanyId <> @Id)\r\n" +
                        "                                        SELECT 1\r\n" +
                        "                                    ELSE\r\n" +
                        "                                        SELECT 0; ";
                        }

                        SqlCommand command = connect.CreateSqlCommand(query);

                        if (!string.IsNullOrEmpty(farmInfoExport.CountryCodeISO))
                        {
                            String nationalIdentificationWithCountryCode = String.Empty;
                            String nationalIdentificationWithoutCountryCode = String.Empty;

                            // Dans le cas ou le sirent contient d√©j√† le code pays, tel quel , on va effectuer la recherche sur les 2 versions car pour le moment on ne sait pas si la donn√©e saisie par l'exploitant
                            // dans le cache contient le code pays (cf envoi booster) ou non (saisie directe dans HV)
                            if (farmInfoExport.Siret.StartsWith(farmInfoExport.CountryCodeISO, true, CultureInfo.CurrentCulture))
                            {
                                nationalIdentificationWithCountryCode = farmInfoExport.Siret;
                                // As in the farm overload, a case-insensitive prefix match on
                                // CountryCodeISO gives the two spellings that are searched.
                                nationalIdentificationWithoutCountryCode = farmInfoExport.Siret.Remove(0, farmInfoExport.CountryCodeISO.Length);
                            }
                            else
                            {
                                nationalIdentificationWithCountryCode = farmInfoExport.CountryCodeISO + farmInfoExport.Siret;
                                nationalIdentificationWithoutCountryCode = farmInfoExport.Siret;
                            }
                            command.Parameters.Add(SqlQueryService.CreateStringParameter("@NationalIdentificationWithCountryCode", nationalIdentificationWithCountryCode, false));
                            command.Parameters.Add(SqlQueryService.CreateStringParameter("@NationalIdentificationWithoutCountryCode", nationalIdentificationWithoutCountryCode, false));
                        }
                        else
                        {
                            command.Parameters.Add(SqlQueryService.CreateStringParameter("@NationalIdentification", farmInfoExport.Siret, false));
                        }
                        command.Parameters.Add(SqlQueryService.CreateGuidParameter("@Id", farmInfoExport.Id));
                        command.Parameters.Add(SqlQueryService.CreateDomainIdParameter());

                        // A match adds a Unicity error on the Siret property, with the message key
                        // built from resourceContext.
                        if ((int)command.ExecuteScalar() == 1)
                        {
                            result.AddError(() => farmInfoExport.Siret, BusinessErrorKindsPV.FieldRef.Unicity, resourceContext + ".NationalIdentificationUnicityError", farmInfoExport.Siret);
                        }
                    }
                    catch (SqlException ex)
                    {
                        connect.Close();
                        new SqlDataExceptionHandler<FarmInfoExport>().Analyze(ex, farmInfoExport, result);
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// Contrôle que l'on n'est pas en train de supprimer les dernières exploitations d'un groupe d'exploitations
        /// </summary>
        internal void CheckLastFarm(List<Guid> farmIds, BusinessResult businessResult)
        {
            // Refuses a deletion that would leave a farm group with no farm. A null or empty list
            // returns at once. Any violation already in businessResult, whether from GetUserKind
            // or from earlier checks, also stops the check before any query runs.
            if (EnumerableHelper.IsNullOrEmpty(farmIds))
            {
                return;
            }

            List<Guid> farmGroupsIds; // liste des groupes d'exploitations des couples de groupes/exploitations sélectionnés 
            Guid? farmGroupId = null;

            bool result = false;
            FunctionManager fm = new FunctionManager();
            CustomerKind customerKind = FunctionManagerServerHelper.GetSolutionCustomerKind();
            UserKind userKind = FunctionManagerServerHelper.GetUserKind(fm, null, businessResult);

            if (businessResult.HasViolations())
            {
                return;
            }

            // Only the CDI customer kind, or TBP with a Labor user, is checked. For other
            // combinations the method adds nothing.
            if (customerKind == CustomerKind.CDI || (customerKind == CustomerKind.TBP && userKind == UserKind.Labor))
            {
                // For a given farm, the query lists the other farms of the same group in the
                // domain. An unknown farm id gives a NULL group, so no rows come back.
                string query = @"SELECT FarmId as FarmId
                                            FROM PV.Farm
                                            WHERE PV.Farm.FarmGroupId = (SELECT PV.Farm.FarmGroupId 
                                                                        FROM PV.Farm 
                                                                        WHERE PV.Farm.FarmId = @FarmId
                                                                        AND PV.Farm.DomainId = @DomainId)
                                            AND PV.Farm.FarmId <> @FarmId
                                            AND PV.Farm.DomainId = @DomainId;";

                // The reads run in a new transaction of their own, apart from any ambient
                // transaction of the caller.
                using (TransactionScope trs = Lanlavik.Data.TransactionScopeHelper.GetNewTransactionScope(TransactionScopeOption.RequiresNew))
                {
                    using (Connect connect = new Connect())
                    {
                        connect.Open();
                        try
                        {
                            foreach (Guid farmId in farmIds)
                            {
                                // A new command is created for each farm id, so parameters are
                                // never added twice to the same command.
                                using (SqlCommand command = connect.CreateSqlCommand(query))
                                {
                                    command.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
                                    command.Parameters.Add(SqlQueryService.CreateGuidParameter("@FarmId", farmId));

                                    using (SqlDataReader rdr = command.ExecuteReader())
                                    {
                                        farmGroupsIds = new List<Guid>();

                                        while (rdr.Read())
                                        {
                                            // Each FarmId read here is another farm of the same
                                            // group, collected in farmGroupsIds under the names
                                            // given.
                                            farmGroupId = SqlQueryService.GetGuidFromDataReader(rdr, "FarmId");

                                            if (!GuidHelper.IsNullOrEmpty(farmGroupId))
                                            {
                                                farmGroupsIds.Add(farmGroupId.Value);
                                            }
                                        }
                                    }

                                    // No other farm means the group would be left empty, so the
                                    // error is added and the method returns at once. This also
                                    // happens for a farm id that is not in the database.
                                    if (farmGroupsIds.Count == 0)
                                    {
                                        businessResult.Violations.Add(BusinessErrorKindsPV.EntityRef.ViolationRight, BusinessViolationLevel.Error, "Core.Third.Farm.Message.CantDeleteAllFarms");
                                        return;
                                    }
                                    else
                                    {
                                        result = false;
                                        // Example: a group holds A, B and C. Deleting A and B
                                        // passes, because C, a remaining farm, is not in farmIds.
                                        // Deleting A, B and C fails on A, since B and C are both
                                        // being deleted too.
                                        foreach (Guid farmGroupIdItem in farmGroupsIds)
                                        {
                                            if (!farmIds.Contains(farmGroupIdItem))
                                            {
                                                result = true;
                                                break;
                                            }
                                        }
                                        if (!result)
                                        {
                                            businessResult.Violations.Add(BusinessErrorKindsPV.EntityRef.ViolationRight, BusinessViolationLevel.Error, "Core.Third.Farm.Message.CantDeleteAllFarms");
                                        }
                                    }
                                    // The first farm that fails ends the loop, so at most one
                                    // CantDeleteAllFarms error is added.
                                    if (businessResult.HasViolations())
                                    {
                                        break;
                                    }
                                }
                            }
                        }
                        catch (SqlException ex)
                        {
                            // The SqlException is analysed into businessResult and not rethrown.
                            new SqlDataExceptionHandlerFarm().Analyze(ex, businessResult);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// ContrÙle des donnÈes parentes
        /// </summary>
        public void CheckLinkedData(FarmCollection farms, BusinessResult businessResult)
        {
            // Checks that the company and the city referenced by each farm still exist in
            // PV.Company and PV.City, and adds a DeletedModified sync error for each one that is
            // missing. An empty collection adds nothing.
            ParameterHelper.CheckNullParameter(farms, "farms");
            ParameterHelper.CheckNullParameter(businessResult, "businessResult");

            SyncFarmRuleService syncFarmRuleService = new SyncFarmRuleService();

            if (farms != null && farms.Any())
            {
                // The selector takes each farm's CompanyId, which CheckExistingData looks up in
                // column CompanyId of PV.Company.
                syncFarmRuleService.CheckExistingData(farms, farm => farm.Description.CompanyId, new SyncFarmMessageParameters
                {
                    MessageId = "Core.Third.Farm.Message.SyncFarmDeletedCompanyError",
                    ErrorKind = BusinessErrorKindsPV.Sync.CommonRef.DeletedModified
                }, "PV.Company", "CompanyId", businessResult);

                // CityId is held as a string and parsed with new Guid for the lookup against
                // column Id of PV.City.
                syncFarmRuleService.CheckExistingData(farms, farm => new Guid(farm.ThirdDescription.PostalAddress.CityId), new SyncFarmMessageParameters
                {
                    MessageId = "Core.Third.Farm.Message.SyncFarmDeletedCityError",
                    ErrorKind = BusinessErrorKindsPV.Sync.CommonRef.DeletedModified
                }, "PV.City", "Id", businessResult);
            }
        }

        /// <summary>
        /// Tells whether currentCompanyId differs from the company stored for the farm. It reads
        /// the stored value on the caller's connect and completes the session only on success.
        /// </summary>
        public static BusinessResult<bool> IsCompanyIdChanged(Guid farmId, Guid currentCompanyId, ConnectBase connect)
        {
            BusinessResult<bool> result = new BusinessResult<bool>();

            using (DataAccessSession<SqlDataExceptionHandlerFarm> dataAccessSession = new DataAccessSession<SqlDataExceptionHandlerFarm>(connect, result))
            {
                BusinessResult<Dictionary<Guid, Guid?>> farmsCompanyIdresult = FarmDalService.GetCompanyIds(new List<Guid> { farmId }, dataAccessSession.Connection);

                result.Merge(farmsCompanyIdresult);

                if (result.IsSuccess)
                {
                    //En mode autonome, le CompanyId n'est pas renseign√© dans la table PV.Farm,
                    //d√®s lors si l'√† la valeur √† null correspondante renseign√©e dans le dictionnaire on consid√®re que l'id de la soci√©t√© a chang√©
                    Guid? companyId = farmsCompanyIdresult.Value[farmId];
                    // A stored null always counts as changed. A stored X with a current X gives
                    // false, and a stored X with a current Y gives true.
                    result.Value = companyId == null || currentCompanyId != companyId;
                }

                if (result.IsSuccess)
                {
                    dataAccessSession.Complete();
                }
            }

            return result;
        }

        public static BusinessResult<bool> IsNationalIdentificationChanged(Guid farmId, string currentSiret, ConnectBase connect)
        {
            BusinessResult<bool> result = new BusinessResult<bool>();

            using (DataAccessSession<SqlDataExceptionHandlerFarm> dataAccessSession = new DataAccessSession<SqlDataExceptionHandlerFarm>(connect, result))
            {
                // Loads the stored Siret of this single farm through the caller's connection.
                BusinessResult<Dictionary<Guid, string>> farmDalServiceResult = new FarmDalService().GetFarmSirets(new List<Guid> { farmId }, dataAccessSession.Connection);

                result.Merge(farmDalServiceResult);

                if (result.IsSuccess)
                {
                    string sirent = farmDalServiceResult.Value[farmId];

                    // String inequality is ordinal and case-sensitive, so "123" against "123 " or
                    // a different casing counts as changed. A stored null also counts as changed.
                    result.Value = sirent == null || currentSiret != sirent;
                }

                if (result.IsSuccess)
                {
                    dataAccessSession.Complete();
                }
            }

            return result;
        }

        /// <summary>
        /// Requires every farm of a group that has a purchase farm to share the same one. A farm
        /// with no purchase farm is never checked, and the method returns an empty result for it.
        /// </summary>
        private static BusinessResult CheckPurchaseFarmUnicity(Common.Third.Farm.Farm farm)
        {
            ParameterHelper.CheckNullParameter(farm, "farm");

            BusinessResult businessResult = new BusinessResult();

            if (GuidHelper.IsNullOrEmpty(farm.Description.PurchaseFarmId)) return businessResult;

            // Finds other farms of the same group whose PurchaseFarmId differs from this farm's.
            // Rows whose PurchaseFarmId is NULL fail the inequality test in SQL, so farms without
            // a purchase farm never conflict.
            string query = @"SELECT pt.Name
                                        FROM PV.Farm F
                                        INNER JOIN PV.Third t on (t.Id = F.FarmId AND t.DomainId = F.DomainId)
                                        INNER JOIN PV.Third pt on (pt.Id = F.PurchaseFarmId AND pt.DomainId = F.DomainId)
                                        WHERE F.FarmId <> @Id
                                        AND F.FarmGroupId = @FarmGroupId
                                        AND F.DomainId = @DomainId
                                        AND F.PurchaseFarmId <> @PurchaseFarmId;";

            using (DataAccessSession<SqlDataExceptionHandler<object>> dataAccessSession = new DataAccessSession<SqlDataExceptionHandler<object>>(businessResult))
            {
                using (DataAccessCommand command = dataAccessSession.CreateSqlCommand(query))
                {
                    command.Parameters.Add(SqlQueryService.CreateGuidParameter("@Id", farm.Id));
                    command.Parameters.Add(SqlQueryService.CreateGuidParameter("@FarmGroupId", farm.Description.FarmGroupId));
                    command.Parameters.Add(SqlQueryService.CreateNullableGuidParameter("@PurchaseFarmId", farm.Description.PurchaseFarmId));
                    command.Parameters.Add(SqlQueryService.CreateDomainIdParameter());

                    using (DataAccessReaderResult reader = command.ExecuteReader())
                    {
                        // Only the first conflicting row is reported, with that farm's purchase
                        // farm name as the message argument.
                        if (reader.Read())
                        {
                            businessResult.AddError(() => farm.Description.PurchaseFarmId, BusinessErrorKindsPV.FieldRef.Unicity, "Core.Third.Farm.Message.SelectPurchaseUnicityError",
                                SqlQueryService.GetStringFromDataReader(reader, "Name"));
                        }
                    }
                }

                if (businessResult.IsSuccess)
                {
                    dataAccessSession.Complete();
                }
            }

            return businessResult;
        }

        /// <summary>
        /// Prevents chains of purchase farms. A farm cannot be its own purchase farm, and it cannot
        /// get a purchase farm while another farm of its group already uses it as theirs. Both
        /// cases give the SelectPurchaseOnPurchaseError message with the farm's name.
        /// </summary>
        private static BusinessResult CheckPurchaseFarmOnPurchase(Common.Third.Farm.Farm farm)
        {
            ParameterHelper.CheckNullParameter(farm, "farm");

            BusinessResult businessResult = new BusinessResult();

            if (GuidHelper.IsNullOrEmpty(farm.Description.PurchaseFarmId)) return businessResult;

            // The self-reference case needs no query, so it returns before any database access.
            if (GuidHelper.IsEqual(farm.Id, farm.Description.PurchaseFarmId))
            {
                businessResult.AddError(() => farm.Description.PurchaseFarmId, BusinessErrorKindsPV.FieldRef.Unicity, "Core.Third.Farm.Message.SelectPurchaseOnPurchaseError",
                        farm.ThirdDescription.Name);
                return businessResult;
            }

            // Any row means this farm is already the purchase farm of a farm in the same group, so
            // it cannot have a purchase farm of its own.
            string query = @"SELECT F.PurchaseFarmId
                                    FROM PV.Farm F
                                    WHERE F.PurchaseFarmId = @Id
                                    AND F.DomainId = @DomainId
                                    AND F.FarmGroupId = @FarmGroupId;";

            using (DataAccessSession<SqlDataExceptionHandler<object>> dataAccessSession = new DataAccessSession<SqlDataExceptionHandler<object>>(businessResult))
            {
                using (DataAccessCommand command = dataAccessSession.CreateSqlCommand(query))
                {
                    command.Parameters.Add(SqlQueryService.CreateGuidParameter("@Id", farm.Id));
                    command.Parameters.Add(SqlQueryService.CreateGuidParameter("@FarmGroupId", farm.Description.FarmGroupId));
                    command.Parameters.Add(SqlQueryService.CreateNullableGuidParameter("@PurchaseFarmId", farm.Description.PurchaseFarmId));
                    command.Parameters.Add(SqlQueryService.CreateDomainIdParameter());

                    using (DataAccessReaderResult reader = command.ExecuteReader())
                    {
                        if (reader.Read())
                        {
                            businessResult.AddError(() => farm.Description.PurchaseFarmId, BusinessErrorKindsPV.FieldRef.Unicity, "Core.Third.Farm.Message.SelectPurchaseOnPurchaseError",
                                farm.ThirdDescription.Name);
                        }
                    }
                }

                if (businessResult.IsSuccess)
                {
                    dataAccessSession.Complete();
                }
            }

            return businessResult;
        }

        /// <summary>
        /// V√©rifier si les exploitations sont uniques
        /// </summary>
        /// <param name="farms">Liste des exploitations</param>
        public BusinessResult CheckUnicity(FarmCollection farms)
        {
            // Runs the one-farm unicity check on each farm and gathers all their violations in one
            // new result. A rethrown SQL error from any farm stops the loop.
            ParameterHelper.CheckNullParameter(farms, "farms");

            BusinessResult businessResult = new BusinessResult();

            foreach (Common.Third.Farm.Farm farm in farms)
            {
                businessResult.Merge(CheckUnicity(farm));
            }

            return businessResult;
        }

        /// <summary>
        /// V√©rifier si l'exploitation est unique
        /// </summary>
        /// <param name="farm">Exploitation</param>
        private BusinessResult CheckUnicity(Common.Third.Farm.Farm farm)
        {
            // Runs up to three unicity tests on one farm over one connection, skipping each one
            // whose value is empty. The tests cover the farm code within the groups of the same
            // company, the PAC identification across the domain, and the group customer id across
            // other groups of the same company. Violations go under the Description child entity,
            // and SQL errors are recorded and then rethrown.
            ParameterHelper.CheckNullParameter(farm, "farm");
            ParameterHelper.CheckNullParameter(farm.Description, "farm.Description");

            BusinessResult businessResult = new BusinessResult();

            using (Connect connect = new Connect())
            {
                connect.Open();
                try
                {
                    // √Ä l'import le code peut ne pas √™tre renseign√©, on ne contr√¥le si le code est renseign√©
                    if (!String.IsNullOrEmpty(farm.Description.FarmCode))
                    {
                        // A code may repeat across companies but not within one. The join on
                        // FarmGroup scopes the test to groups whose CompanyId equals the farm's
                        // company, and the farm's own id is excluded.
                        string queryCode = @"IF EXISTS (SELECT Farm.FarmId
                                                        FROM PV.Farm
                                                        INNER JOIN PV.FarmGroup ON PV.FarmGroup.Id = PV.Farm.FarmGroupId
                                                        WHERE PV.Farm.Code = @Code
                                                        AND PV.Farm.FarmId <> @Id
                                                        AND PV.FarmGroup.CompanyId = @CompanyId
                                                        AND PV.Farm.DomainId = @DomainId)
                                                    SELECT 1
                                                ELSE
                                                    SELECT 0;";
                        SqlCommand command = connect.CreateSqlCommand(queryCode);

                        command.Parameters.Clear();
                        command.Parameters.Add(SqlQueryService.CreateGuidParameter("@Id", farm.Id));
                        command.Parameters.Add(SqlQueryService.CreateStringParameter("@Code", farm.Description.FarmCode, false));
                        command.Parameters.Add(SqlQueryService.CreateGuidParameter("@CompanyId", farm.Description.CompanyId));
                        command.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
                        if (int.Parse(command.ExecuteScalar().ToString(), CultureInfo.InvariantCulture) > 0)
                        {
                            object[] values = new object[] { farm.Description.FarmCode };
                            businessResult.EntitiesRef[farm].PropertiesRef["Description"].EntityChildRef[farm.Description].PropertiesRef["FarmCode"].Violations.Add(
                                BusinessErrorKindsPV.EntityRef.Unicity, BusinessViolationLevel.Error, "Core.Third.Farm.Message.FarmCodeUnicity", values);
                        }
                    }

                    // Same test as CheckPacageUnicity, but without its country check, so it also
                    // runs when the country is USA.
                    if (!string.IsNullOrEmpty(farm.Description.PACIdentification))
                    {
                        string query = @"IF EXISTS (SELECT Farm.FarmId
                                                        FROM PV.Farm
                                                        WHERE PV.Farm.FarmId <> @Id
                                                        AND PV.Farm.PACIdentification = @PACIdentification
                                                        AND PV.Farm.DomainId = @DomainId)
                                                SELECT 1
                                            ELSE
                                                SELECT 0;";
                        SqlCommand command = connect.CreateSqlCommand(query);

                        command.Parameters.Clear();
                        command.Parameters.Add(SqlQueryService.CreateGuidParameter("@Id", farm.Id));
                        command.Parameters.Add(SqlQueryService.CreateStringParameter("@PACIdentification", farm.Description.PACIdentification, false));
                        command.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
                        if (int.Parse(command.ExecuteScalar().ToString(), CultureInfo.InvariantCulture) > 0)
                        {
                            object[] values = new object[] { farm.Description.PACIdentification };
                            businessResult.EntitiesRef[farm].PropertiesRef["Description"].EntityChildRef[farm.Description].PropertiesRef["PACIdentification"].Violations.Add(
                                BusinessErrorKindsPV.EntityRef.Unicity, BusinessViolationLevel.Error, "Core.Third.Farm.Message.FarmPacageUnicity", values);
                        }
                    }

                    // Groups of the Cast and Oad organism client kinds are not tested for
                    // customer-id unicity.
                    if (!String.IsNullOrEmpty(farm.Description.FarmGroupCustomerId)
                        && farm.Description.FarmGroupOrganismClientKind != OrganismClientKinds.Cast
                        && farm.Description.FarmGroupOrganismClientKind != OrganismClientKinds.Oad)
                    {
                        // Excluding @FarmGroupId lets the farms of one group share the group's
                        // customer id. A conflict is only another group of the same company using
                        // the same value.
                        string queryCode = @"IF EXISTS (SELECT Farm.FarmId
                                                                FROM
                                                                    PV.Farm
                                                                    INNER JOIN PV.FarmGroup ON PV.FarmGroup.Id = PV.Farm.FarmGroupId
                                                                WHERE
                                                                    PV.FarmGroup.CustomerId = @FarmGroupCustomerId
                                                                    AND PV.Farm.FarmId <> @Id
                                                                    AND PV.Farm.FarmGroupId <> @FarmGroupId
                                                                    AND PV.FarmGroup.CompanyId = @CompanyId
                                                                    AND PV.Farm.DomainId = @DomainId)
                                                            SELECT 1
                                                        ELSE
                                                            SELECT 0;";
                        SqlCommand command = connect.CreateSqlCommand(queryCode);

                        command.Parameters.Clear();
                        command.Parameters.Add(SqlQueryService.CreateGuidParameter("@Id", farm.Id));
                        command.Parameters.Add(SqlQueryService.CreateStringParameter("@FarmGroupCustomerId", farm.Description.FarmGroupCustomerId, false));
                        command.Parameters.Add(SqlQueryService.CreateGuidParameter("@FarmGroupId", farm.Description.FarmGroupId));
                        command.Parameters.Add(SqlQueryService.CreateGuidParameter("@CompanyId", farm.Description.CompanyId));
                        command.Parameters.Add(SqlQueryService.CreateDomainIdParameter());

                        if (int.Parse(command.ExecuteScalar().ToString(), CultureInfo.InvariantCulture) > 0)
                        {
                            object[] values = new object[] { farm.Description.FarmGroupCustomerId };
                            businessResult.EntitiesRef[farm].PropertiesRef["Description"].EntityChildRef[farm.Description].PropertiesRef["FarmGroupCustomerId"].Violations.Add(
                                BusinessErrorKindsPV.EntityRef.Unicity, BusinessViolationLevel.Error, "Core.Third.Farm.Message.FarmCustomerIdUnicity", values);
                        }
                    }
                }
                catch (SqlException ex)
                {
                    // After recording the error on the farm, the exception is rethrown to the
                    // caller.
                    new SqlDataExceptionHandlerFarm().Analyze(ex, farm, businessResult);
                    throw;
                }
            }

            return businessResult;
        }

        /// <summary>
        /// G√©n√©rer un nom unique pour les exploitations
        /// </summary>
        /// <param name="farms">Liste des exploitations</param>
        /// <param name="dbFarms">Liste des exploitations d√©j√† pr√©sentes en base</param>
        public BusinessResult SetUnicity(FarmCollection farms, FarmCollection dbFarms)
        {
            // Rewrites each incoming farm's FarmCode through CommonRule.FindAvailableName so that
            // it does not clash with codes already in dbFarms or given earlier in this batch. The
            // farms are changed in place.
            ParameterHelper.CheckNullParameter(dbFarms, "dbFertilizers");

            CommonRule commonRule = new CommonRule();
            BusinessResult businessResult = null;

            if (EnumerableHelper.IsNullOrEmpty(farms))
            {
                return businessResult;
            }

            // HashSet uses the default string comparer, which is ordinal and case-sensitive, so
            // "A1" and "a1" count as different codes.
            HashSet<string> unavailableCodes = new HashSet<string>(dbFarms.Select(item => item.Description.FarmCode));

            foreach (var farm in farms)
            {
                farm.Description.FarmCode = commonRule.FindAvailableName(farm.Description.FarmCode, unavailableCodes);

                // Adding each chosen code makes later farms in the same batch avoid it too. Two
                // incoming farms with one code therefore end up with different codes.
                unavailableCodes.Add(farm.Description.FarmCode);
            }

            return businessResult;
        }
        /// <summary>
        /// Tells whether farmId is the only farm of farmGroupId, and returns the group name through
        /// farmGroupName. The query counts the group's other farms, so when there are none GROUP BY
        /// returns no row: Value stays true and the name stays empty.
        /// </summary>
        public static BusinessResult<bool> FarmIsOnlyInFarmGroup(Guid farmGroupId, Guid farmId, out string farmGroupName)
        {
            BusinessResult<bool> res = new BusinessResult<bool>();
            // COUNT runs per group name over farms other than @FarmId. For a group holding A and
            // B, asking about A returns one row with FarmsNumber 1.
            string q = @"
SELECT 
	COUNT(PV.FarmGroup.Name) as FarmsNumber,
	PV.FarmGroup.Name as FarmGroupName
FROM PV.Farm 
INNER JOIN PV.FarmGroup ON (PV.FarmGroup.Id = PV.Farm.FarmGroupId AND PV.FarmGroup.DomainId = PV.Farm.DomainId)
WHERE PV.Farm.FarmGroupId = @Id 
AND PV.Farm.FarmId <> @FarmId
AND PV.Farm.DomainId = @DomainId 
GROUP BY PV.FarmGroup.Name";

            using (DataAccessSession<SqlDataExceptionHandler<object>> dataAccessSession = new DataAccessSession<SqlDataExceptionHandler<object>>(res))
            {
                using (DataAccessCommand command = dataAccessSession.CreateSqlCommand(q))
                {
                    command.Parameters.Clear();
                    command.SetParam("@DomainId", SqlQueryService.GetCurrentDomainId());
                    command.SetParam("@Id", farmGroupId);
                    command.SetParam("@FarmId", farmId);
                    using (DataAccessReaderResult drr = command.ExecuteReader())
                    {
                        // The defaults cover the no-row case, when the farm has no sibling. The
                        // out parameter is set here, before any row is read.
                        res.Value = true;
                        farmGroupName = string.Empty;
                        if (drr.Read())
                        {
                            // With a row present, Value is false whenever the count is at least 1.
                            // In the A and B example, the result is false and the group's name is
                            // returned.
                            res.Value = drr.GetValue<int>("FarmsNumber") == 0;
                            farmGroupName = drr.GetStringValue("FarmGroupName");
                        }
                    }

                    if (res.IsSuccess)
                    {
                        dataAccessSession.Complete();
                    }
                }
            }

            return res;
        }

        /// <summary>
        /// For each non-empty id, looks up the matching farm groups on the caller's connect and
        /// then updates their customer id to that same value. The OAD lookup passes its id in the
        /// first argument and null in the second, and the other lookup does the reverse. All lookup
        /// and update results are merged into one result.
        /// </summary>
        public static BusinessResult UpdateAMPConsult(string mobileOnlyOADCustomerId, string mobileOnlyCustomerId, ConnectBase connect)
        {
            BusinessResult result = new BusinessResult();
            var farmGroupFromOADCustomerIdResult = new BusinessResult<List<Guid>>();
            var farmGroupFromCustomerIdResult = new BusinessResult<List<Guid>>();

            if (!String.IsNullOrEmpty(mobileOnlyOADCustomerId))
            {           
               farmGroupFromOADCustomerIdResult = FarmDalService.GetFarmGroupFromFarmGroupId(mobileOnlyOADCustomerId, null, connect);
               result.Merge(farmGroupFromOADCustomerIdResult);
            }

            if (!String.IsNullOrEmpty(mobileOnlyCustomerId))
            {
                farmGroupFromCustomerIdResult = FarmDalService.GetFarmGroupFromFarmGroupId(null, mobileOnlyCustomerId, connect);
                result.Merge(farmGroupFromCustomerIdResult);
            }

            // An update runs only when its lookup succeeded and returned a list. An empty input
            // string therefore leads to no update for that id.
            if (farmGroupFromOADCustomerIdResult.IsSuccess && farmGroupFromOADCustomerIdResult.Value != null)
            {
                result.Merge(FarmDalService.UpdateFarmGroupCustomerId(farmGroupFromOADCustomerIdResult.Value, mobileOnlyOADCustomerId, connect));
            }

            if (farmGroupFromCustomerIdResult.IsSuccess && farmGroupFromCustomerIdResult.Value != null)
            {
                result.Merge(FarmDalService.UpdateFarmGroupCustomerId(farmGroupFromCustomerIdResult.Value, mobileOnlyCustomerId, connect));
            }

            return result;
        }
        #endregion

        #region private methods
        /// <summary>
        /// Asks the characteristic rule service which of the farm's characteristics are reported as
        /// already existing, and adds an error on the Value field of each one. It returns early on
        /// a failed lookup or an empty set.
        /// </summary>
        private static BusinessResult CheckCharacteristicExisting(Common.Third.Farm.Farm farm)
        {
            ParameterHelper.CheckNullParameter(farm, "farm");

            BusinessResult result = new BusinessResult();

            CharacteristicDalService dalService = new CharacteristicDalService();
            // The DAL service writes its own data errors into the same result that this method
            // returns.
            dalService.BR = result;

            // The rule service is built for Concept.FarmWorker and given the DAL service above
            // through CharacDA.
            CharacteristicRuleService ruleService = new CharacteristicRuleService(Concept.FarmWorker);
            ruleService.CharacDA = dalService;
            BusinessResult<HashSet<Guid>> existingCharacteristicsResult = ruleService.CheckCharacteristicExisting(farm.DataCharacteristics);

            result.Merge(existingCharacteristicsResult);

            if (!result.IsSuccess || EnumerableHelper.IsNullOrEmpty(existingCharacteristicsResult.Value))
            {
                return result;
            }

            foreach (Guid characteristicId in existingCharacteristicsResult.Value)
            {
                // First finds the farm's characteristic whose CharacteristicId matches the
                // reported id, so the violation points at that entry of DataCharacteristics and
                // names it in the message.
                DataCharacteristic characteristic = farm.DataCharacteristics.First(item => item.CharacteristicId == characteristicId);

                if (characteristic != null)
                {
                    result.EntitiesRef[farm].PropertiesRef["DataCharacteristics"].EntityChildRef[characteristic].PropertiesRef["Value"].Violations.
                        Add(BusinessErrorKindsPV.FieldRef.FieldRefBase, BusinessViolationLevel.Error, "Core.Characteristic.Supplement.Message.ExistingErrorMessage", characteristic.Name);
                }
            }

            return result;
        }

        /// <summary>
        /// Same flow as CheckCharacteristicExisting, but it runs the item-list existence test and
        /// reports the ItemListExistingErrorMessage instead.
        /// </summary>
        private static BusinessResult CheckCharacteristicItemListExisting(Common.Third.Farm.Farm farm)
        {
            ParameterHelper.CheckNullParameter(farm, "farm");

            BusinessResult result = new BusinessResult();

            CharacteristicDalService dalService = new CharacteristicDalService();
            dalService.BR = result;

            CharacteristicRuleService ruleService = new CharacteristicRuleService(Concept.FarmWorker);
            ruleService.CharacDA = dalService;
            // The returned set holds the ids of the characteristics that fail the item-list test.
            // Each id is matched back to the farm's own entry below.
            BusinessResult<HashSet<Guid>> existingCharacteristicsResult = ruleService.CheckCharacteristicItemListExisting(farm.DataCharacteristics);

            result.Merge(existingCharacteristicsResult);

            if (!result.IsSuccess || EnumerableHelper.IsNullOrEmpty(existingCharacteristicsResult.Value))
            {
                return result;
            }

            foreach (Guid characteristicId in existingCharacteristicsResult.Value)
            {
                DataCharacteristic characteristic = farm.DataCharacteristics.First(item => item.CharacteristicId == characteristicId);

                if (characteristic != null)
                {
                    result.EntitiesRef[farm].PropertiesRef["DataCharacteristics"].EntityChildRef[characteristic].PropertiesRef["Value"].Violations.
                        Add(BusinessErrorKindsPV.FieldRef.FieldRefBase, BusinessViolationLevel.Error, "Core.Characteristic.Supplement.Message.ItemListExistingErrorMessage", characteristic.Name);
                }
            }

            return result;
        }
        #endregion

        #endregion
    }
}
