/*
 * Enforces business rules on equipment records by running parameterised SQL against the PV schema
 * and recording each problem as a violation in a BusinessResult instead of throwing.
 * CheckEquipment combines a name unicity check with an owner-change check. The other methods check
 * whether equipment is referenced elsewhere, whether a stored self-propelled flag or category is
 * being changed incompatibly, whether linked farm groups and capacity units still exist, and
 * whether the domain has equipment usable for synchronization. Every query is limited to the
 * current domain through a DomainId parameter, and SqlExceptions are handed to
 * SqlDataExceptionHandlerEquipment, which writes into the same result. A lazily created
 * SyncEquipmentRuleService supplies the IsSynchronizing flag read by the unicity check and
 * receives the sync messages built by CheckLinkedData.
 */
namespace Lanlavik.PV.Core.Equipment
{
    using Lanlavik.Data;
    using Lanlavik.Data.Internal;
    using Lanlavik.PV.Common;
    using Lanlavik.PV.Common.DalTools;
    using Lanlavik.PV.Common.Equipment;
    using Lanlavik.PV.Common.Right;
    using Lanlavik.Progiciel.Data;
    using Lanlavik.Rights;
    using Lanlavik.ServiceModel;
    using Microsoft.Data.SqlClient;
    using System;
    using System.Collections.Generic;
    using System.Data;
    using System.Data.Common;
    using System.Globalization;
    using System.Linq;
    using System.Transactions;

    /// <summary>
    /// Service contenant la mise en oeuvre des règles métier du matériel
    /// </summary>
    public class EquipmentRuleService : ServiceBase, IEquipmentRuleService
    {
        #region Fields

        /// <summary>
        /// Equipment sync rule service
        /// </summary>
        private SyncEquipmentRuleService _syncEquipmentRuleService;

        #endregion

        #region Properties

        /// <summary>
        ///  Gets or sets Equipment Sync rule service.
        /// </summary>
        public SyncEquipmentRuleService SyncEquipmentRuleService
        {
            // Creates the sync rule service on first access and returns that same instance
            // afterwards. The IsSynchronizing flag read in CheckEquipmentUnicity and the messages
            // added in CheckLinkedData therefore all go through one instance per
            // EquipmentRuleService object.
            get
            {
                if (this._syncEquipmentRuleService == null)
                {
                    this._syncEquipmentRuleService = new SyncEquipmentRuleService();
                }

                return this._syncEquipmentRuleService;
            }
        }

        #endregion

        #region Public and internal methods

        /// <summary>
        /// Vérification des règles métier du matériel.
        /// </summary>
        /// <returns>Retour des règles métier</returns>
        /// <param name="equipment">Materiel</param>
        /// <param name="isWarningTestNeeded">Prise en compte des avertissements</param>
        public BusinessResult CheckEquipment(Equipment equipment, bool isWarningTestNeeded)
        {
            // A null equipment is rejected before any connection is opened; each sub-check repeats
            // the same guard when called directly.
            ParameterHelper.CheckNullParameter(equipment, "equipment");
            BusinessResult returnBusiness = new BusinessResult();

            // Both checks always run and their violations are merged into one result, so a name
            // clash and an owner change on the same equipment are reported together. Each check
            // opens its own connection.
            BusinessResult unicityMachineBusiness = this.CheckEquipmentUnicity(equipment, isWarningTestNeeded);
            returnBusiness.Merge(unicityMachineBusiness);

            BusinessResult farmGroupClientChangingBusiness = CheckEquipmentFarmGroupCompanyChanging(equipment);
            returnBusiness.Merge(farmGroupClientChangingBusiness);

            return returnBusiness;
        }

        /// <summary>
        /// CheckEquipmentFarmGroupClientChanging.
        /// </summary>
        /// <param name="equipment">The equipment</param>
        /// <returns>The business result</returns>
        public static BusinessResult CheckEquipmentFarmGroupCompanyChanging(Equipment equipment)
        {
            ParameterHelper.CheckNullParameter(equipment, "equipment");
            BusinessResult returnBusiness = new BusinessResult();
            string sqlCommandText = string.Empty;
            string resourceText = string.Empty;

            // One connection serves the owner-change query and, when a farm group change is found,
            // the rights lookup that chooses the message wording.
            using (Connect connect = new Connect())
            {
                connect.Open();

                // On vérifie que l'utilisateur n'a pas chnge l'équipement de société ou d'exploitation
                if (!GuidHelper.IsNullOrEmpty(equipment.CompanyId))
                {
                    // CompanyId takes precedence: when it is set, FarmGroupId is ignored. The
                    // query yields 1 only when a stored row with this Id in this domain already
                    // has a different company. New equipment with no stored row yields 0. A stored
                    // NULL CompanyId also yields 0, because NULL <> @CompanyId is not true in SQL.
                    sqlCommandText = @"IF EXISTS (SELECT PV.Equipment.Id
                                                                    FROM PV.Equipment
                                                                    WHERE PV.Equipment.DomainId = @DomainId
                                                                          AND PV.Equipment.Id = @EquipmentId                                                                               
                                                                          AND PV.Equipment.CompanyId <> @CompanyId)
                                                                    SELECT 1
                                                                ELSE
                                                                    SELECT 0;";
                }
                else if (!GuidHelper.IsNullOrEmpty(equipment.FarmGroupId))
                {
                    // Used only when no company is set; it applies the same pattern to the stored
                    // FarmGroupId.
                    sqlCommandText = @"IF EXISTS (SELECT PV.Equipment.Id
                                                                        FROM PV.Equipment
                                                                        WHERE PV.Equipment.DomainId = @DomainId
                                                                              AND PV.Equipment.Id = @EquipmentId 
                                                                              AND PV.Equipment.FarmGroupId <> @FarmGroupId)
                                                                        SELECT 1
                                                                    ELSE
                                                                        SELECT 0;";
                }

                // With neither owner set there is nothing to compare, so an empty result is
                // returned without a query; the using block still closes the opened connection.
                if (string.IsNullOrEmpty(sqlCommandText))
                {
                    return returnBusiness;
                }

                try
                {
                    using (SqlCommand command = connect.CreateSqlCommand(sqlCommandText))
                    {
                        command.Parameters.Clear();

                        // parameters
                        if (!GuidHelper.IsNullOrEmpty(equipment.CompanyId))
                        {
                            // Only the parameter referenced by the chosen query text is added. The
                            // test order is the same CompanyId-first order used when the text was
                            // chosen, so the two always agree.
                            command.Parameters.Add(SqlQueryService.CreateGuidParameter("@CompanyId", equipment.CompanyId.Value));
                        }
                        else if (!GuidHelper.IsNullOrEmpty(equipment.FarmGroupId))
                        {
                            command.Parameters.Add(SqlQueryService.CreateGuidParameter("@FarmGroupId", equipment.FarmGroupId.Value));
                        }

                        command.Parameters.Add(SqlQueryService.CreateGuidParameter("@EquipmentId", equipment.Id));
                        command.Parameters.Add(SqlQueryService.CreateDomainIdParameter());

                        // ExecuteScalar returns the single 0 or 1 produced by the IF EXISTS …
                        // SELECT; it is converted with the invariant culture so that it can be
                        // tested as an int.
                        int count = Convert.ToInt32(command.ExecuteScalar(), CultureInfo.InvariantCulture);

                        if (count > 0)
                        {
                            // The violation goes on the property whose stored value differs,
                            // CompanyId or FarmGroupId, again in CompanyId-first order.
                            if (!GuidHelper.IsNullOrEmpty(equipment.CompanyId))
                            {
                                returnBusiness.EntitiesRef[equipment].PropertiesRef["CompanyId"].Violations.Add(
                                            BusinessErrorKindsPV.EntityRef.UsingError,
                                            BusinessViolationLevel.Error, "Core.Equipment.Message.CompanyChangeError");
                            }
                            else if (!GuidHelper.IsNullOrEmpty(equipment.FarmGroupId))
                            {
                                // Rights are loaded on the same connection and passed to
                                // GetFarmGroupDisplayInfo together with "30". The display kind it
                                // returns decides whether the message speaks of a farm or a farm
                                // group. returnBusiness is given to both calls.
                                FarmGroupDisplayInfo farmGroupDisplayInfo = FunctionManagerServerHelper.GetFarmGroupDisplayInfo(
                                    ComputeRightDalService.GetFunctions(connect, returnBusiness, false),
                                    "30",
                                    returnBusiness);
                                // The switch has no default case. For any other resource kind,
                                // resourceText stays empty and the violation is added with an
                                // empty message key.
                                switch (farmGroupDisplayInfo.FarmGroupResourceKind)
                                {
                                    case FarmGroupResourceKind.Farm:
                                        resourceText = "Core.Equipment.Message.FarmChangeError";
                                        break;
                                    case FarmGroupResourceKind.FarmGroup:
                                        resourceText = "Core.Equipment.Message.FarmGroupChangeError";
                                        break;
                                }

                                returnBusiness.EntitiesRef[equipment].PropertiesRef["FarmGroupId"].Violations.Add(
                                       BusinessErrorKindsPV.EntityRef.UsingError,
                                       BusinessViolationLevel.Error, resourceText);
                            }
                        }
                    }
                }
                catch (SqlException exception)
                {
                    // A SQL error becomes a violation on this equipment instead of propagating,
                    // and the method then returns the result built so far.
                    SqlDataExceptionHandlerEquipment sqlDataExceptionHandler = new SqlDataExceptionHandlerEquipment();
                    sqlDataExceptionHandler.Analyze(exception, equipment, returnBusiness);
                }
            }

            return returnBusiness;
        }

        /// <summary>
        /// CheckEquipment unicity.
        /// </summary>
        /// <param name="equipment">The equipment</param>
        /// <param name="isWarningTestNeeded">Is warning test needed</param>
        /// <returns>The business result</returns>
        public BusinessResult CheckEquipmentUnicity(Equipment equipment, bool isWarningTestNeeded)
        {
            ParameterHelper.CheckNullParameter(equipment, "equipment");

            BusinessResult returnBusiness = new BusinessResult();
            string sqlCommandText = string.Empty;
            string subQueryText = string.Empty;
            string subQueryText2 = string.Empty;
            string message = string.Empty;
            // Stays null during synchronization because rights are loaded only outside it. Later
            // uses of functions sit in branches that test !IsSynchronizing before reaching it.
            FunctionManager functions = null;

            // A null or empty name skips every query and returns an empty result, so unnamed
            // equipment never receives a unicity violation.
            if (!string.IsNullOrEmpty(equipment.Name))
            {
                using (Connect connect = new Connect())
                {
                    connect.Open();

                    // Rights are needed only for the detailed message wording and for the warning
                    // step; both are skipped while synchronizing.
                    if (!this.SyncEquipmentRuleService.IsSynchronizing)
                    {
                        functions = ComputeRightDalService.GetFunctions(connect, returnBusiness, false);
                    }

                    // The query text is built in two parts. This prefix matches a different
                    // equipment (Id differs) with the same name in the domain, and the owner
                    // filter appended next narrows that match.
                    sqlCommandText = @"IF EXISTS (SELECT PV.Equipment.Id
                                                        FROM PV.Equipment
                                                        WHERE PV.Equipment.DomainId = @DomainId
                                                        AND PV.Equipment.Name = @Name
                                                        AND PV.Equipment.Id <> @EquipmentId ";

                    // The owner filter follows CompanyId-first order. With neither owner set no
                    // filter is appended, so the name must then be unique across the whole domain.
                    // Example: for company X and name "Plough", a clash exists only if another
                    // equipment of company X in this domain is named "Plough".
                    if (!GuidHelper.IsNullOrEmpty(equipment.CompanyId))
                    {
                        subQueryText = " AND PV.Equipment.CompanyId = @CompanyId  ";
                    }
                    else if (!GuidHelper.IsNullOrEmpty(equipment.FarmGroupId))
                    {
                        subQueryText = " AND PV.Equipment.FarmGroupId = @FarmGroupId ";
                    }

                    // Closes the IF EXISTS parenthesis and adds the 1/0 selection, so the finished
                    // text returns one scalar, like the owner-change query.
                    sqlCommandText += subQueryText +
                                                                         @" )
                                                                        SELECT 1
                                                                    ELSE
                                                                        SELECT 0;";

                    try
                    {
                        using (SqlCommand command = connect.CreateSqlCommand(sqlCommandText))
                        {
                            command.Parameters.Clear();

                            // parameters      
                            command.Parameters.Add(SqlQueryService.CreateGuidParameter("@Id", equipment.Id));
                            // The name is trimmed before comparison, so " Plough " is compared as
                            // "Plough". Both owner parameters are added whichever filter was
                            // chosen, through the nullable-Guid helper, which accepts an unset
                            // value.
                            command.Parameters.Add(SqlQueryService.CreateStringParameter("@Name", equipment.Name.Trim()));
                            command.Parameters.Add(SqlQueryService.CreateNullableGuidParameter("@CompanyId", equipment.CompanyId));
                            command.Parameters.Add(SqlQueryService.CreateNullableGuidParameter("@FarmGroupId", equipment.FarmGroupId));
                            command.Parameters.Add(SqlQueryService.CreateGuidParameter("@EquipmentId", equipment.Id));
                            command.Parameters.Add(SqlQueryService.CreateDomainIdParameter());

                            // count is 1 when a clashing equipment exists and 0 otherwise.
                            int count = Convert.ToInt32(command.ExecuteScalar(), CultureInfo.InvariantCulture);

                            if (count > 0)
                            {
                                // Outside sync, the error message gives the name of the owning
                                // company or farm group. During sync, or when there is no owner,
                                // the else branch records a bare unicity error with no message.
                                if (!this.SyncEquipmentRuleService.IsSynchronizing &&
                                    (!GuidHelper.IsNullOrEmpty(equipment.CompanyId) || !GuidHelper.IsNullOrEmpty(equipment.FarmGroupId)))
                                {
                                    // Chooses the owner-name lookup. A company's name comes from
                                    // PV.Third joined on the company id, and a farm group's name
                                    // comes from PV.FarmGroup. Both are aliased ThirdName, so one
                                    // reader column serves either case.
                                    if (!GuidHelper.IsNullOrEmpty(equipment.CompanyId))
                                    {
                                        subQueryText = @" SELECT PV.Third.Name AS ThirdName  
                                                                FROM PV.Third
                                                                    INNER JOIN PV.Company ON PV.Company.CompanyId = PV.Third.Id 
                                                                    WHERE PV.Company.CompanyId = @CompanyId AND PV.Company.DomainId = @DomainId";
                                    }
                                    else if (!GuidHelper.IsNullOrEmpty(equipment.FarmGroupId))
                                    {
                                        subQueryText = @" SELECT PV.FarmGroup.Name AS ThirdName  
                                                                    FROM PV.FarmGroup
                                                                        WHERE PV.FarmGroup.Id = @FarmGroupId AND PV.FarmGroup.DomainId = @DomainId";
                                    }

                                    // On recupère la farm ou farmgroup de l'equipment
                                    try
                                    {
                                        // The second command reuses the connection; the first
                                        // command returned a scalar, so no reader is still open on
                                        // it.
                                        using (SqlCommand command2 = connect.CreateSqlCommand(subQueryText))
                                        {
                                            command2.Parameters.Clear();

                                            command2.Parameters.Add(SqlQueryService.CreateDomainIdParameter());

                                            if (!GuidHelper.IsNullOrEmpty(equipment.CompanyId))
                                            {
                                                command2.Parameters.Add(SqlQueryService.CreateGuidParameter("@CompanyId", equipment.CompanyId.Value));
                                            }
                                            else if (!GuidHelper.IsNullOrEmpty(equipment.FarmGroupId))
                                            {
                                                command2.Parameters.Add(SqlQueryService.CreateGuidParameter("@FarmGroupId", equipment.FarmGroupId.Value));
                                            }

                                            using (SqlDataReader dataReader = command2.ExecuteReader())
                                            {
                                                // If the owner row is not found, Read returns false
                                                // and no violation is added, even though a name
                                                // clash was detected.
                                                if (dataReader.Read())
                                                {
                                                    // Slot 0 always holds the trimmed name. Slot 1 holds
                                                    // the owner's name, except in the
                                                    // individual-customer branch, where it stays null.
                                                    string[] messageParameters = new string[2];
                                                    messageParameters[0] = equipment.Name.Trim();

                                                    if (!GuidHelper.IsNullOrEmpty(equipment.CompanyId))
                                                    {
                                                        message = "Core.Equipment.Message.CompanyEquipmentUnicityError";
                                                        messageParameters[1] = SqlQueryService.GetStringFromDataReader(dataReader, "ThirdName");
                                                    }
                                                    else if (!GuidHelper.IsNullOrEmpty(equipment.FarmGroupId))
                                                    {
                                                        // For an individual customer, the farm-group message
                                                        // is fixed and the rights are not consulted.
                                                        // Otherwise the farm-group display kind selects farm
                                                        // or farm-group wording, and the individual wording
                                                        // is the fallback for any other kind.
                                                        if (FunctionManagerServerHelper.GetSolutionCustomerKind() == CustomerKind.Individual)
                                                        {
                                                            message = "Core.Equipment.Message.IndividualFarmEquipmentUnicityError";
                                                        }
                                                        else
                                                        {
                                                            FarmGroupDisplayInfo farmGroupDisplayInfo = FunctionManagerServerHelper.GetFarmGroupDisplayInfo(
                                                            functions,
                                                            "30",
                                                            returnBusiness);
                                                            switch (farmGroupDisplayInfo.FarmGroupResourceKind)
                                                            {
                                                                case FarmGroupResourceKind.Farm:
                                                                    message = "Core.Equipment.Message.FarmEquipmentUnicityError";
                                                                    break;
                                                                case FarmGroupResourceKind.FarmGroup:
                                                                    message = "Core.Equipment.Message.FarmGroupEquipmentUnicityError";
                                                                    break;
                                                                default:
                                                                    message = "Core.Equipment.Message.IndividualFarmEquipmentUnicityError";
                                                                    break;
                                                            }

                                                            messageParameters[1] = SqlQueryService.GetStringFromDataReader(dataReader, "ThirdName");
                                                        }
                                                    }

                                                    // Records an Error-level unicity violation on Name,
                                                    // carrying the chosen message key and its two
                                                    // parameters.
                                                    returnBusiness.EntitiesRef[equipment].PropertiesRef["Name"].Violations.Add(
                                                        BusinessErrorKindsPV.EntityRef.Unicity,
                                                        BusinessViolationLevel.Error,
                                                        message,
                                                        messageParameters);
                                                }
                                            }
                                        }
                                    }
                                    catch (SqlException exception)
                                    {
                                        SqlDataExceptionHandlerEquipment sqlDataExceptionHandler = new SqlDataExceptionHandlerEquipment();
                                        sqlDataExceptionHandler.Analyze(exception, equipment, returnBusiness);
                                    }
                                }
                                else
                                {
                                    // During synchronization, or when neither owner is set, the
                                    // clash is recorded with only its kind and level, without a
                                    // message key or parameters.
                                    returnBusiness.EntitiesRef[equipment].PropertiesRef["Name"].Violations.Add(
                                        BusinessErrorKindsPV.EntityRef.Unicity,
                                        BusinessViolationLevel.Error);
                                }
                            }
                        }

                        // The warning step runs only when all of these hold: not synchronizing, no
                        // violation recorded so far, warnings requested, the right checked under
                        // "29" not of type None, and a farm group set. & binds tighter than &&, so
                        // HasViolations and isWarningTestNeeded are combined first. A true
                        // IsSynchronizing stops evaluation before the rights are read.
                        if (!this.SyncEquipmentRuleService.IsSynchronizing && !returnBusiness.HasViolations() & isWarningTestNeeded && !FunctionManagerServerHelper.IsRightTypeNone(functions, "29") &&
                            !GuidHelper.IsNullOrEmpty(equipment.FarmGroupId))
                        {
                            // On cherche si le même materiel existe sur une exploitation de la société
                            subQueryText2 = @"IF EXISTS (
                                                                                SELECT PV.Equipment.Id
                                                                                FROM PV.Equipment 
                                                                                     INNER JOIN PV.FarmGroup ON PV.FarmGroup.CompanyId = PV.Equipment.CompanyId
                                                                                WHERE 
                                                                                     PV.Equipment.Name = @Name
                                                                                     AND PV.Equipment.DomainId = @DomainId
                                                                                     AND PV.Equipment.Id <> @EquipmentId
                                                                                     AND PV.FarmGroup.Id = @FarmGroupId
                                                                                )
                                                                                SELECT PV.Third.Name as CompanyName
                                                                                    FROM PV.Company
                                                                                        INNER JOIN PV.FarmGroup ON PV.Company.CompanyId = PV.FarmGroup.CompanyId
                                                                                        INNER JOIN PV.Third ON PV.Third.Id = PV.Company.CompanyId
                                                                                    WHERE PV.Company.DomainId = @DomainId
                                                                                        AND PV.FarmGroup.Id = @FarmGroupId;";

                            // The query looks for another equipment with the same name whose
                            // CompanyId is the company that owns this farm group, meaning
                            // equipment held at company level. Only when one exists does it select
                            // that company's name from PV.Third; otherwise no rows come back and
                            // the loop below adds nothing.
                            using (SqlCommand command3 = connect.CreateSqlCommand(subQueryText2))
                            {
                                command3.Parameters.Clear();
                                // Here the name is passed as stored on the entity, without the
                                // Trim applied in the unicity query.
                                command3.Parameters.Add(SqlQueryService.CreateStringParameter("@Name", equipment.Name));
                                command3.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
                                command3.Parameters.Add(SqlQueryService.CreateGuidParameter("@EquipmentId", equipment.Id));
                                command3.Parameters.Add(SqlQueryService.CreateGuidParameter("@FarmGroupId", equipment.FarmGroupId.Value));

                                using (SqlDataReader dataReader = command3.ExecuteReader())
                                {
                                    // Each row read adds a Warning-level violation of kind
                                    // FieldRef.Unicity, unlike the EntityRef kind used for the
                                    // errors above. Its parameters are the equipment name and the
                                    // company name.
                                    while (dataReader.Read())
                                    {
                                        string[] messageParameters = new string[] { equipment.Name, SqlQueryService.GetStringFromDataReader(dataReader, "CompanyName") };
                                        returnBusiness.EntitiesRef[equipment].PropertiesRef["Name"].Violations.Add(
                                            BusinessErrorKindsPV.FieldRef.Unicity,
                                            BusinessViolationLevel.Warning,
                                            "Core.Equipment.Message.FarmGroupEquipmentCompanyUnicityError",
                                            messageParameters);
                                    }
                                }
                            }
                        }
                    }
                    catch (SqlException exception)
                    {
                        // A SQL error from any query in this block, the warning query included,
                        // lands here. This overload of Analyze receives only the result, not the
                        // equipment.
                        SqlDataExceptionHandlerEquipment sqlDataExceptionHandler = new SqlDataExceptionHandlerEquipment();
                        sqlDataExceptionHandler.Analyze(exception, returnBusiness);
                    }
                }
            }

            return returnBusiness;
        }

        /// <summary>
        /// Check used equipment.
        /// </summary>
        /// <param name="equipmentIds">The ids to check</param>
        /// <returns>The result</returns>
        public BusinessResult<List<Guid>> CheckEquipmentUsed(List<Guid> equipmentIds)
        {
            ParameterHelper.CheckNullParameter(equipmentIds, "equipmentIds");
            BusinessResult<List<Guid>> returnBusiness = new BusinessResult<List<Guid>>();
            List<Guid> idsUsed = null;
            Guid idUsed;
            string sqlCommandText;
            BusinessResult<List<Guid>> businessResultForGuidance;

            // RequiresNew gives these reads their own transaction scope, independent of any
            // ambient one. The scope is completed only when the final merged result is a success.
            using (TransactionScope transactionScope = TransactionScopeHelper.GetNewTransactionScope(TransactionScopeOption.RequiresNew))
            {
                using (Connect connect = new Connect())
                {
                    connect.Open();

                    // Collects the ids referenced by operations, action supports or maintenance
                    // records in this domain. UNION already removes duplicates across the three
                    // sources. @EquipmentIds is a table-valued parameter built from the list, so
                    // the whole batch is checked in one statement.
                    sqlCommandText = @"
SELECT DISTINCT PV.Operation_Equipment.EquipmentId AS EquipmentId
FROM PV.Operation_Equipment
WHERE PV.Operation_Equipment.EquipmentId IN (SELECT Id FROM @EquipmentIds) 
AND PV.Operation_Equipment.DomainId = @DomainId
                                                
UNION
                                                
SELECT DISTINCT PV.ActionSupport_Equipment.EquipmentId AS EquipmentId
FROM PV.ActionSupport_Equipment
WHERE PV.ActionSupport_Equipment.EquipmentId IN (SELECT Id FROM @EquipmentIds)
AND PV.ActionSupport_Equipment.DomainId = @DomainId
                                                
UNION

SELECT DISTINCT EM.EquipmentId AS EquipmentId
FROM PV.EquipmentMaintenance EM
INNER JOIN @EquipmentIds T ON EM.EquipmentId = T.Id AND EM.DomainId = @DomainId
WHERE EM.DomainId = @DomainId
;";
                    try
                    {
                        using (SqlCommand command = connect.CreateSqlCommand(sqlCommandText))
                        {
                            command.Parameters.Clear();
                            command.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
                            command.Parameters.Add(SqlQueryService.CreateGuidTableParameter("@EquipmentIds", equipmentIds));

                            using (SqlDataReader dataReader = command.ExecuteReader())
                            {
                                // The list is created only once the reader is open. A SQL failure
                                // before this point leaves Value unset.
                                idsUsed = new List<Guid>();
                                while (dataReader.Read())
                                {
                                    idUsed = SqlQueryService.GetGuidFromDataReader(dataReader, "EquipmentId");
                                    // Each distinct used id gets one Warning-level UsingError. It
                                    // is attached to a new Equipment whose only set property is
                                    // that Id.
                                    if (!idsUsed.Contains(idUsed))
                                    {
                                        Equipment equipment = new Equipment();
                                        equipment.Id = idUsed;
                                        returnBusiness.EntitiesRef[equipment].Violations.Add(BusinessErrorKindsPV.EntityRef.UsingError, BusinessViolationLevel.Warning);
                                        idsUsed.Add(idUsed);
                                    }
                                }
                            }
                        }

                        returnBusiness.Value = idsUsed;
                    }
                    catch (SqlException exception)
                    {
                        SqlDataExceptionHandlerEquipment sqlDataExceptionHandler = new SqlDataExceptionHandlerEquipment();
                        sqlDataExceptionHandler.Analyze(exception, returnBusiness);
                        // Returning here skips the guidance check and leaves the transaction scope
                        // uncompleted.
                        return returnBusiness;
                    }

                    // The guidance check runs on the same open connection after the first reader
                    // has been closed. It runs inside the using block, before
                    // transactionScope.Complete() is called.
                    businessResultForGuidance = CheckEquipmentUsedInGuidance(equipmentIds, connect);
                    returnBusiness.Merge(businessResultForGuidance);
                    // Guidance violations were merged just above; guidance ids are then appended
                    // and duplicates dropped. Example: for ids {A, B, C}, with A used by an
                    // operation and B by a guidance row, the list goes from [A] to [A, B]. If A
                    // were also in guidance, Distinct would keep a single A.
                    if (businessResultForGuidance.Value != null && businessResultForGuidance.Value.Any())
                    {
                        returnBusiness.Value.AddRange(businessResultForGuidance.Value);
                        returnBusiness.Value = returnBusiness.Value.Distinct().ToList();
                    }

                    // Completion is decided after the guidance result has been merged, so its
                    // outcome counts too.
                    if (returnBusiness.IsSuccess)
                    {
                        transactionScope.Complete();
                    }
                }
            }

            return returnBusiness;
        }

        /// <summary>
        /// Check used equipment in Guidance.
        /// </summary>
        /// <param name="equipmentIds">The ids to check</param>
        /// <param name="connect">The connection.</param>
        /// <returns>The result</returns>
        public static BusinessResult<List<Guid>> CheckEquipmentUsedInGuidance(List<Guid> equipmentIds, Connect connect)
        {
            ParameterHelper.CheckNullParameter(equipmentIds, "equipmentIds");
            BusinessResult<List<Guid>> businessResult = null;
            Connect connectLocal = null;
            string sqlCommandText;
            List<Guid> idsUsed;
            Guid idUsed;

            // The transaction option and the connection actually used are both obtained from
            // DalHelper, based on the connect argument, which the one-argument overload passes as
            // null. connectLocal is returned to DisposeConnectLocal together with the original
            // connect in the finally block on every exit path.
            using (TransactionScope transactionScope = TransactionScopeHelper.GetNewTransactionScope(DalHelper.GetTransactionScopeOption(connect)))
            {
                try
                {
                    connectLocal = DalHelper.GetConnectLocal(connect);
                    // An id counts as used when it appears either as the equipment or as the
                    // vehicle of a guidance row in this domain; UNION merges the two columns' ids.
                    sqlCommandText = @"SELECT DISTINCT PV.Guidance.IdEquipment AS EquipmentId
                                                FROM PV.Guidance
                                                WHERE PV.Guidance.IdEquipment IN (SELECT Id FROM @EquipmentIds)
                                                AND PV.Guidance.DomainId = @DomainId
                                                
                                                UNION

                                                SELECT DISTINCT PV.Guidance.IdVehicule AS EquipmentId
                                                FROM PV.Guidance
                                                WHERE PV.Guidance.IdVehicule IN (SELECT Id FROM @EquipmentIds)
                                                AND PV.Guidance.DomainId = @DomainId

                                                ;";

                    businessResult = new BusinessResult<List<Guid>>();
                    using (SqlCommand command = connectLocal.CreateSqlCommand(sqlCommandText))
                    {
                        command.Parameters.Clear();
                        command.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
                        command.Parameters.Add(SqlQueryService.CreateGuidTableParameter("@EquipmentIds", equipmentIds));

                        using (SqlDataReader dataReader = command.ExecuteReader())
                        {
                            idsUsed = new List<Guid>();
                            while (dataReader.Read())
                            {
                                idUsed = SqlQueryService.GetGuidFromDataReader(dataReader, "EquipmentId");
                                // The Contains test keeps each id once, so each id gets a single
                                // warning.
                                if (!idsUsed.Contains(idUsed))
                                {
                                    Equipment equipment = new Equipment();
                                    equipment.Id = idUsed;
                                    businessResult.EntitiesRef[equipment].Violations.Add(BusinessErrorKindsPV.EntityRef.UsingError, BusinessViolationLevel.Warning);
                                    idsUsed.Add(idUsed);
                                }
                            }
                        }
                    }

                    businessResult.Value = idsUsed;

                    // The scope is completed only when IsSuccess holds for this result.
                    if (businessResult.IsSuccess)
                    {
                        transactionScope.Complete();
                    }
                }
                catch (SqlException exception)
                {
                    SqlDataExceptionHandlerEquipment sqlDataExceptionHandler = new SqlDataExceptionHandlerEquipment();
                    sqlDataExceptionHandler.Analyze(exception, businessResult);
                    // On a SQL error the result is returned with the scope uncompleted; the
                    // finally block still releases the connection.
                    return businessResult;
                }
                finally
                {
                    DalHelper.DisposeConnectLocal(connectLocal, connect);
                }
            }

            return businessResult;
        }

        /// <summary>
        /// Check used equipment in Guidance.
        /// </summary>
        /// <param name="equipmentIds">The ids to check</param>
        /// <returns>The result</returns>
        public static BusinessResult<List<Guid>> CheckEquipmentUsedInGuidance(List<Guid> equipmentIds)
        {
            // Delegates with a null connection, so the main overload's DalHelper calls receive
            // null.
            return CheckEquipmentUsedInGuidance(equipmentIds, null);
        }

        /// <summary>
        /// Set equipment name value to unique.
        /// </summary>
        /// <param name="equipment">Equipment</param>
        /// <param name="equipments">Equipments list</param>
        /// <returns>Name of equipment available</returns>
        public BusinessResult<Equipment> SetEquipmentUnicity(Equipment equipment, EquipmentCollection equipments)
        {
            // Callers must pass non-null equipment and equipments; neither argument is checked
            // here.
            BusinessResult<Equipment> returnBusiness = new BusinessResult<Equipment>();
            string sqlCommandText = string.Empty;

            // Holds the stored names first, then the names from the supplied collection.
            List<string> equipmentNames = new List<string>();

            using (Connect connect = new Connect())
            {
                connect.Open();

                // Stored names are gathered only for equipment of the same farm group in this
                // domain. When FarmGroupId is empty no query runs, and only the supplied
                // collection's names are used.
                if (!GuidHelper.IsNullOrEmpty(equipment.FarmGroupId))
                {
                    sqlCommandText = "SELECT Name FROM PV.Equipment WHERE FarmGroupId=@FarmGroupId and DomainId = @DomainId ";
                }

                // search all equipment names in database table
                if (!string.IsNullOrEmpty(sqlCommandText))
                {
                    using (SqlCommand command = connect.CreateSqlCommand(sqlCommandText))
                    {
                        command.Parameters.Clear();
                        command.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
                        if (!GuidHelper.IsNullOrEmpty(equipment.FarmGroupId))
                        {
                            command.Parameters.Add(SqlQueryService.CreateGuidParameter("@FarmGroupId", equipment.FarmGroupId.Value));
                        }

                        using (SqlDataReader dataReader = command.ExecuteReader())
                        {
                            while (dataReader.Read())
                            {
                                equipmentNames.Add(SqlQueryService.GetStringFromDataReader(dataReader, "Name"));
                            }
                        }
                    }
                }
            }

            // add other equipment names of the list
            equipmentNames.AddRange(equipments.Select(item => item.Name).Except(equipmentNames));

            // fill return parameter compute equipment name unicity
            equipment.Name = new CommonRule().FindAvailableName(equipment.Name, equipmentNames);
            // Value is the caller's own equipment instance. Its Name has just been replaced by
            // what FindAvailableName returned for the current name and the collected names: the
            // stored ones plus the supplied collection's names not already present, with Except
            // also removing duplicates among those.
            returnBusiness.Value = equipment;

            return returnBusiness;
        }

        /// <summary>
        /// Check the existance of equipments
        /// </summary>
        /// <param name="equipments">Equipments</param>
        /// <returns>Business result</returns>
        public BusinessResult CheckLinkedData(EquipmentCollection equipments)
        {
            ParameterHelper.CheckNullParameter(equipments, "equipments");

            List<Guid> ids = new List<Guid>();
            List<Guid> allIds = new List<Guid>();

            BusinessResult businessResult = new BusinessResult();
            // businessResultCheck collects problems from the existence lookups separately from the
            // sync messages gathered in businessResult, so a lookup problem can end the method on
            // its own.
            CommonRuleService commonRuleService = new CommonRuleService();

            BusinessResult businessResultCheck = new BusinessResult();

            // An empty collection yields an empty result without any lookup.
            if (!equipments.Any())
            {
                return businessResult;
            }

            // Only set, non-empty farm group ids are sent to the lookup; repeated ids are passed
            // as they are.
            allIds.AddRange(equipments.Where(item => !GuidHelper.IsNullOrEmpty(item.FarmGroupId)).Select(item => item.FarmGroupId.Value));
            // The ids returned are treated as farm groups that no longer exist in PV.FarmGroup.
            List<Guid> nonExistantLinkedIds = commonRuleService.GetUnexistingIds<Guid>(allIds, "PV.FarmGroup", "Id", null, businessResultCheck);
            if (businessResultCheck.HasViolations())
            {
                // If the lookup itself reported a problem, the method returns null rather than a
                // result, so callers must handle null.
                return null;
            }

            if (nonExistantLinkedIds.Any())
            {
                // Each equipment that points to a missing farm group gets a sync message of kind
                // FarmGroupDeleted, written into businessResult through the shared sync service.
                foreach (Equipment currentEquipment in equipments.Where(equipment => equipment.FarmGroupId.HasValue))
                {
                    if (nonExistantLinkedIds.Contains(currentEquipment.FarmGroupId.Value))
                    {
                        this.SyncEquipmentRuleService.AddBusinessSyncMessage(
                            currentEquipment,
                            new SyncEquipmentMessageParameters
                            {
                                MessageId = "Core.Equipment.Message.ShortEquipmentSyncMessage",
                                ErrorKind = BusinessErrorKindsPV.Sync.CommonRef.FarmGroupDeleted
                            },
                            null,
                            businessResult);
                    }
                }
            }

            // The id list is reused for the second lookup, this time on capacity unit ids checked
            // against PV.Unit with DataKinds.Description.
            allIds.Clear();
            allIds.AddRange(equipments.Where(item => !GuidHelper.IsNullOrEmpty(item.CapacityUnitId)).Select(item => item.CapacityUnitId.Value));
            // businessResultCheck is shared with the first lookup. That lookup had no violations,
            // or the method would have returned, so any violation now comes from this one.
            nonExistantLinkedIds = commonRuleService.GetUnexistingIds<Guid>(allIds.ToList(), "PV.Unit", "Id", DataKinds.Description, null, businessResultCheck);
            if (businessResultCheck.HasViolations())
            {
                return null;
            }

            if (nonExistantLinkedIds.Any())
            {
                // Same pattern as the farm-group pass, with kind DescriptionDataDeleted for a
                // missing capacity unit. An equipment with both links missing receives two
                // messages.
                foreach (Equipment equipement in equipments)
                {
                    if (!GuidHelper.IsNullOrEmpty(equipement.CapacityUnitId))
                    {
                        if (nonExistantLinkedIds.Contains(equipement.CapacityUnitId.Value))
                        {
                            this.SyncEquipmentRuleService.AddBusinessSyncMessage(
                                equipement,
                                new SyncEquipmentMessageParameters
                                {
                                    MessageId = "Core.Equipment.Message.ShortEquipmentSyncMessage",
                                    ErrorKind = BusinessErrorKindsPV.Sync.CommonRef.DescriptionDataDeleted
                                },
                                null,
                                businessResult);
                        }
                    }
                }
            }

           return businessResult;
        }

        /// <summary>
        /// Check is self propelled property.
        /// </summary>
        /// <param name="equipments">The equipments</param>
        /// <param name="connect">The connection.</param>
        /// <returns>The business result</returns>
        public static BusinessResult CheckIsSelfPropelledChanged(EquipmentCollection equipments, Connect connect)
        {
            ParameterHelper.CheckNullParameter(equipments, "equipments");
            BusinessResult businessResult = null;
            Connect connectLocal = null;
            string sqlCommandText;

            // The transaction option and connection come from DalHelper based on the caller's
            // connect, as in the guidance check. The scope is completed only when every equipment
            // has been checked without a SQL error.
            using (TransactionScope transactionScope = TransactionScopeHelper.GetNewTransactionScope(DalHelper.GetTransactionScopeOption(connect)))
            {
                try
                {
                    connectLocal = DalHelper.GetConnectLocal(connect);

                    // Yields 1 when the stored IsSelfPropelled differs from the new value. New
                    // equipment with no stored row gives 0. A stored NULL never satisfies <>, so
                    // it is not reported either.
                    sqlCommandText = @"  IF EXISTS ( SELECT PV.Equipment.Id
                                            FROM PV.Equipment
                                            WHERE PV.Equipment.Id = @EquipmentId
                                            AND PV.Equipment.IsSelfPropelled <> @IsSelfPropelled
                                            AND PV.Equipment.DomainId = @DomainId)
                                    SELECT 1
                                ELSE 
                                    SELECT 0;";

                    businessResult = new BusinessResult();

                    // One query runs per equipment, all on connectLocal, and violations accumulate
                    // in the single result.
                    foreach (Equipment equipment in equipments)
                    {
                        try
                        {
                            using (SqlCommand sqlCommand = connectLocal.CreateSqlCommand(sqlCommandText))
                            {
                                sqlCommand.Parameters.Clear();
                                sqlCommand.Parameters.Add(SqlQueryService.CreateGuidParameter("@EquipmentId", equipment.Id));
                                sqlCommand.Parameters.Add(SqlQueryService.CreateSmallIntParameter("@IsSelfPropelled", equipment.IsSelfPropelled));
                                sqlCommand.Parameters.Add(SqlQueryService.CreateDomainIdParameter());

                                // The scalar is read through its string form and parsed with the
                                // invariant culture; only the value 1 raises the error on
                                // IsSelfPropelled.
                                if (int.Parse(sqlCommand.ExecuteScalar().ToString(), CultureInfo.InvariantCulture) == 1)
                                {
                                    businessResult.EntitiesRef[equipment].PropertiesRef["IsSelfPropelled"].Violations.Add(BusinessErrorKindsPV.FieldRef.Consistency, BusinessViolationLevel.Error, "Core.Equipment.Message.IsSelfPropelledEquipmentChangingError");
                                }
                            }
                        }
                        catch (SqlException exception)
                        {
                            SqlDataExceptionHandlerEquipment sqlDataExceptionHandler = new SqlDataExceptionHandlerEquipment();
                            sqlDataExceptionHandler.Analyze(exception, businessResult);
                            // The first SQL error stops the loop. Violations already found stay in
                            // the returned result, and the scope is not completed.
                            return businessResult;
                        }
                    }

                    transactionScope.Complete();
                }
                finally
                {
                    DalHelper.DisposeConnectLocal(connectLocal, connect);
                }
            }

            return businessResult;
        }

        /// <summary>
        /// Check is self propelled property.
        /// </summary>
        /// <param name="equipments">The equipments</param>
        /// <returns>The business result</returns>
        public static BusinessResult CheckIsSelfPropelledChanged(EquipmentCollection equipments)
        {
            return CheckIsSelfPropelledChanged(equipments, null);
        }

        /// <summary>
        /// Check categories of All equipments
        /// </summary>
        /// <param name="equipments">The equipments</param>
        /// <param name="connect">The connection.</param>
        /// <returns>The business result</returns>
        public static BusinessResult CheckEquimentCategoryChanged(EquipmentCollection equipments, Connect connect)
        {
            ParameterHelper.CheckNullParameter(equipments, "equipments");
            BusinessResult businessResult = null;
            Connect connectLocal = null;
            string sqlCommandText;
            // Maps each EquipmentCategory to the integer ids of the EquipmentKindKinds values
            // grouped under it, each id parsed from the enum value's data-value string. This lets
            // the lists be compared with the int EquipmentKindId carried by equipment.
            Dictionary<EquipmentCategory, List<int>> equipmentCategoryEquipmentKind =
                            EnumHelperPV.GetEnumsForMasterDataValues<EquipmentCategory, EquipmentKindKinds>()
                            .ToDictionary(item => item.Key, item => item.Value.Select(item1 => int.Parse(EnumHelper.GetDataValue(item1), CultureInfo.InvariantCulture)).ToList());

            EquipmentKindKinds? equipmentKind = null;
            short? isSelfPropelled = null;
            EquipmentCategory equipmentCategory;
            EquipmentCategory equipmentKindCategory;
            List<int> equipmentKinds = new List<int>();

            using (TransactionScope transactionScope = TransactionScopeHelper.GetNewTransactionScope(DalHelper.GetTransactionScopeOption(connect)))
            {
                try
                {
                    connectLocal = DalHelper.GetConnectLocal(connect);

                    // Reads the stored kind and self-propelled flag of one equipment, for
                    // comparison with the values being saved.
                    sqlCommandText = @"  SELECT PV.Equipment.EquipmentKindId AS EquipmentKindId
                                , PV.Equipment.IsSelfPropelled AS IsSelfPropelled
                                FROM PV.Equipment
                                WHERE PV.Equipment.Id = @EquipmentId
                                AND PV.Equipment.DomainId = @DomainId;";

                    businessResult = new BusinessResult();
                    foreach (Equipment equipment in equipments)
                    {
                        try
                        {
                            using (SqlCommand sqlCommand = connectLocal.CreateSqlCommand(sqlCommandText))
                            {
                                sqlCommand.Parameters.Clear();
                                sqlCommand.Parameters.Add(SqlQueryService.CreateGuidParameter("@EquipmentId", equipment.Id));
                                sqlCommand.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
                                int equipmentKindId;
                                // Reset for each equipment, so values from the previous iteration
                                // cannot carry over when this equipment has no stored row.
                                equipmentKind = null;
                                isSelfPropelled = null;
                                using (SqlDataReader dataReader = sqlCommand.ExecuteReader())
                                {
                                    // When the row is not found, nothing is read here, and both
                                    // values stay null.
                                    if (dataReader.Read())
                                    {
                                        equipmentKindId = SqlQueryService.GetIntFromDataReader(dataReader, "EquipmentKindId");
                                        equipmentKind = EnumHelper.GetValueOfEnum<EquipmentKindKinds>(equipmentKindId.ToString(CultureInfo.InvariantCulture));
                                        isSelfPropelled = SqlQueryService.GetSmallIntFromDataReader(dataReader, "IsSelfPropelled");
                                    }
                                }

                                // Only equipment with a stored row is checked; new equipment
                                // passes without a violation.
                                if (equipmentKind.HasValue && isSelfPropelled.HasValue)
                                {
                                    // equipmentCategory is the category of the stored kind;
                                    // equipmentKindCategory is the category of the kind being
                                    // saved.
                                    equipmentCategory = EnumHelperPV.MasterEnumValueOf<EquipmentCategory, EquipmentKindKinds>(equipmentKind.Value);
                                    equipmentKindId = equipment.EquipmentKindId;
                                    equipmentKindCategory = EnumHelperPV.MasterEnumValueOf<EquipmentCategory, EquipmentKindKinds>(EnumHelper.GetValueOfEnum<EquipmentKindKinds>(equipmentKindId.ToString(CultureInfo.InvariantCulture)));
                                    // The allowed list is declared outside the loop, so it is
                                    // cleared for each equipment before being refilled.
                                    equipmentKinds.Clear();

                                    // check if isSelfPropelled == 0 and need tractor and traction equiment kind
                                    if (equipmentCategory == EquipmentCategory.Tractor && isSelfPropelled == 0)
                                    {
                                        equipmentKinds.AddRange(equipmentCategoryEquipmentKind[EquipmentCategory.Tractor]);
                                        equipmentKinds.AddRange(equipmentCategoryEquipmentKind[EquipmentCategory.Traction]);
                                    }
                                    else if (equipmentCategory == EquipmentCategory.Traction && equipmentKindCategory == EquipmentCategory.Tractor && equipment.IsSelfPropelled == 0)
                                    {
                                        // A stored tractor that was not self-propelled may move to
                                        // any tractor or traction kind. A stored traction kind may
                                        // become a tractor kind only if the new flag is 0. Every
                                        // other case must stay within the stored category.
                                        // Example: stored kind in Traction, new kind in Tractor,
                                        // new IsSelfPropelled 1: the else branch allows only
                                        // Traction kinds, so a kind listed only under Tractor
                                        // fails.
                                        equipmentKinds.AddRange(equipmentCategoryEquipmentKind[EquipmentCategory.Tractor]);
                                        equipmentKinds.AddRange(equipmentCategoryEquipmentKind[EquipmentCategory.Traction]);
                                    }
                                    else
                                    {
                                        equipmentKinds.AddRange(equipmentCategoryEquipmentKind[equipmentCategory]);
                                    }

                                    // The error goes on EquipmentKindId with the
                                    // CategoryEquipmentChangingError message.
                                    if (!equipmentKinds.Contains(equipment.EquipmentKindId))
                                    {
                                        businessResult.EntitiesRef[equipment].PropertiesRef["EquipmentKindId"].Violations.Add(BusinessErrorKindsPV.FieldRef.Consistency, BusinessViolationLevel.Error, "Core.Equipment.Message.CategoryEquipmentChangingError");
                                    }
                                }
                            }
                        }
                        catch (SqlException exception)
                        {
                            SqlDataExceptionHandlerEquipment sqlDataExceptionHandler = new SqlDataExceptionHandlerEquipment();
                            sqlDataExceptionHandler.Analyze(exception, businessResult);
                            // Here a SQL error returns null, dropping violations already found,
                            // and the scope is not completed.
                            return null;
                        }
                    }

                    transactionScope.Complete();
                }
                finally
                {
                    DalHelper.DisposeConnectLocal(connectLocal, connect);
                }
            }

            return businessResult;
        }

        /// <summary>
        /// Check categories of All equipments
        /// </summary>
        /// <param name="equipments">The equipments</param>
        /// <returns>The business result</returns>
        public static BusinessResult CheckEquimentCategoryChanged(EquipmentCollection equipments)
        {
            return CheckEquimentCategoryChanged(equipments, null);
        }

        /// <summary>
        /// Check available equipment for sync
        /// </summary>
        /// <param name="connect">The connection.</param>
        /// <returns>Equipment available for sync</returns>
        private static BusinessResult CheckAvailableEquipmentForSync(Connect connect)
        {
            BusinessResult returnBusiness = null;
            Connect connectLocal = null;
            string sqlCommandText;
            List<int> equipmentKinds = new List<int>();
            // Same category-to-kind-id map as in the category check, built for each call.
            Dictionary<EquipmentCategory, List<int>> equipmentCategoryEquipmentKind =
                            EnumHelperPV.GetEnumsForMasterDataValues<EquipmentCategory, EquipmentKindKinds>()
                            .ToDictionary(item => item.Key, item => item.Value.Select(item1 => int.Parse(EnumHelper.GetDataValue(item1), CultureInfo.InvariantCulture)).ToList());
            using (TransactionScope transactionScope = TransactionScopeHelper.GetNewTransactionScope(DalHelper.GetTransactionScopeOption(connect)))
            {
                try
                {
                    connectLocal = DalHelper.GetConnectLocal(connect);

                    returnBusiness = new BusinessResult();

                    // Tests for at least one visible equipment in the domain whose kind is in
                    // @EquipmentKindIds and whose IsSelfPropelled is NULL or 0. The same text runs
                    // twice with different kind lists.
                    sqlCommandText = @"  IF EXISTS ( SELECT PV.Equipment.Id
                                            FROM PV.Equipment
                                            WHERE PV.Equipment.DomainId = @DomainId
                                            AND PV.Equipment.EquipmentKindId IN (SELECT Id FROM @EquipmentKindIds)
                                            AND PV.Equipment.IsVisible = 1
                                            AND ((PV.Equipment.IsSelfPropelled IS NULL) OR (PV.Equipment.IsSelfPropelled = 0)))
                                    SELECT 1 AS Value
                                ELSE
                                    SELECT 0 AS Value;";

                    // Compute 'TRACTION' OR 'TRACTEUR' available
                    using (SqlCommand sqlCommand = connectLocal.CreateSqlCommand(sqlCommandText))
                    {
                        sqlCommand.Parameters.Clear();
                        sqlCommand.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
                        // First run: tractor and traction kinds together. If none qualifies, a
                        // consistency error is added to the result.
                        equipmentKinds.AddRange(equipmentCategoryEquipmentKind[EquipmentCategory.Traction]);
                        equipmentKinds.AddRange(equipmentCategoryEquipmentKind[EquipmentCategory.Tractor]);
                        sqlCommand.Parameters.Add(SqlQueryService.CreateIntTableParameter("@EquipmentKindIds", equipmentKinds));
                        using (SqlDataReader dataReader = sqlCommand.ExecuteReader())
                        {
                            if (dataReader.Read() && SqlQueryService.GetIntFromDataReader(dataReader, "Value") == 0)
                            {
                                returnBusiness.AddError(BusinessErrorKindsPV.FieldRef.Consistency, "Core.Equipment.Message.NoEquipmentAvailableForSyncMessage");
                            }
                        }
                    }

                    // Compute 'AUTOMOTEUR' available
                    if (returnBusiness.IsSuccess)
                    {
                        // The self-propelled category run happens only while the result is still a
                        // success, using the same filter, visible with IsSelfPropelled NULL or 0,
                        // on those kinds.
                        using (SqlCommand sqlCommand = connectLocal.CreateSqlCommand(sqlCommandText))
                        {
                            sqlCommand.Parameters.Clear();
                            sqlCommand.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
                            // The list is cleared so that only the self-propelled category's kinds
                            // are sent.
                            equipmentKinds.Clear();
                            equipmentKinds.AddRange(equipmentCategoryEquipmentKind[EquipmentCategory.SelfPropelled]);
                            sqlCommand.Parameters.Add(SqlQueryService.CreateIntTableParameter("@EquipmentKindIds", equipmentKinds));
                            using (SqlDataReader dataReader = sqlCommand.ExecuteReader())
                            {
                                if (dataReader.Read() && SqlQueryService.GetIntFromDataReader(dataReader, "Value") == 0)
                                {
                                    returnBusiness.AddError(BusinessErrorKindsPV.FieldRef.Consistency, "Core.Equipment.Message.NoEquipmentAvailableForSyncMessage");
                                }
                            }
                        }
                    }
                }
                catch (SqlException exception)
                {
                    SqlDataExceptionHandlerEquipment sqlDataExceptionHandler = new SqlDataExceptionHandlerEquipment();
                    sqlDataExceptionHandler.Analyze(exception, returnBusiness);
                    // A SQL error returns null rather than the result given to Analyze.
                    return null;
                }
                finally
                {
                    DalHelper.DisposeConnectLocal(connectLocal, connect);
                }
            }

            return returnBusiness;
        }

        /// <summary>
        /// Check available equipment for sync
        /// </summary>
        /// <returns>Equipment available for sync</returns>
        public BusinessResult CheckAvailableEquipmentForSync()
        {
            // The public entry point passes null as the connection to the private overload, which
            // then gets its connection from DalHelper.
            return CheckAvailableEquipmentForSync(null);
        }

        #endregion
    }
}
