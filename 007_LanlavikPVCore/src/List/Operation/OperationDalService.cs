/*
 * Reads and writes PV.Operation rows and their equipment, third and supply-kind link rows, and
 * reports SQL failures into a BusinessResult. Add and update paths run in a new TransactionScope
 * on one connection, write each operation row before its links, and stop at a violation so that
 * the scope is not completed. Loading builds a select from the filter flags, then fetches the
 * three link tables in bulk and attaches them by operation id. Deletion removes unreferenced
 * operations and hides used ones, and the order helpers place hidden operations after the last
 * visible order.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;
using System.Transactions;
using Microsoft.Data.SqlClient;
using Lanlavik.Data;
using Lanlavik.Data.SqlClient;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.Action;
using Lanlavik.PV.Common.BusinessFilter;
using Lanlavik.PV.Common.DalTools;
using Lanlavik.PV.Common.Action.Support;
using Lanlavik.PV.Common.List.Operation;
using Lanlavik.PV.Common.List.Unit;
using Lanlavik.PV.Common.Map.Representation;
using Lanlavik.PV.Common.Parcels;
using Lanlavik.PV.Common.Parcels.Plot;
using Lanlavik.PV.Common.Right;
using Lanlavik.PV.Common.Settings;
using Lanlavik.PV.Common.Sync;
using Lanlavik.PV.Common.Threshold;
using Lanlavik.PV.Core.List.HarvestYear;
using Lanlavik.PV.Core.List.Unit;
using Lanlavik.PV.Core.Map.Representation;
using Lanlavik.PV.Core.Right;
using Lanlavik.PV.Core.Settings;
using Lanlavik.Progiciel.Data;

namespace Lanlavik.PV.Core.List.Operation
{
    using Operation = Lanlavik.PV.Common.List.Operation.Operation;
    using Unit = Lanlavik.PV.Common.List.Unit.Unit;

    public class OperationDalService
    {
        /// <summary>
        /// Constant sync concept tag. It is handed to SyncSqlQueryService.UseContextInQuery before
        /// the insert, update, order, hide and delete commands of this class, so a change here
        /// changes how every one of them is tagged.
        /// </summary>
        public static SyncConcept SyncConcept
        {
            get { return SyncConcept.Operation; }
        }

        /// <summary>
        /// Inserts every non-null operation of the collection with its links, then renumbers the
        /// domain's hidden operations, all in one RequiresNew transaction. The last visible order
        /// and the visible count are read first on separate connections. The insert loop advances
        /// lastOrder, and the renumbering continues from wherever the loop left it. Results go only
        /// into businessResult: the method returns nothing and commits only when no violation was
        /// recorded.
        /// </summary>
        public void AddOperations(OperationFilter operationFilter, OperationCollection operations, BusinessResult businessResult)
        {
            ParameterHelper.CheckNullParameter(operations, "operations");
            ParameterHelper.CheckNullParameter(operationFilter, "operationFilter");
            // The sync check receives whether SyncOnly is among the filter's flags. Later branches
            // of this method instead test whether FilterInfoLevels equals SyncOnly, so a value
            // that combines SyncOnly with other flags passes this check but not those branches.
            SyncSqlQueryService.CheckSyncNullParameter(operationFilter.FilterInfoLevels.HasFlag(FilterInfoLevels.SyncOnly));

            // Filled after the inserts with the ids of every hidden operation of the domain,
            // including any just inserted, so that they can be moved behind the last order
            // reached.
            List<Guid> operationIdsToUpdateOrder = new List<Guid>();
            // These conversion values are used only in ReferenceOnly mode. With the defaults (a
            // null table, a factor of one and an empty unit id), the other branch stores the
            // drench volume unchanged.
            Dictionary<Guid, decimal> unitConversions = null;
            decimal fieldUnitConversion = decimal.One;
            Guid drenchVolumeUnitId = Guid.Empty;
            // A null businessResult is replaced by a local one, so a caller passing null cannot
            // see the violations. The method still rolls back on them.
            if (businessResult == null)
            {
                businessResult = new BusinessResult();
            }
            // Read before the transaction opens, on a connection of its own. It is the highest
            // OperationOrder among the visible operations of the domain, or null when there is
            // none or the read failed.
            int? lastOrder = GetLastOperationOrder((int)BoolEnumYesNo.Yes, businessResult);
            // Count of visible operations in the domain, taken once before any insert. It decides
            // whether visible operations sent with order zero keep zero or follow lastOrder.
            int? visibleOperationsNumber = GetVisibleOperationsNumber(businessResult);

            // RequiresNew gives this batch its own transaction whatever ambient one exists. Every
            // early return below leaves the scope without Complete, so the rows already inserted
            // by the batch are rolled back with the rest.
            using (TransactionScope tscope = TransactionScopeHelper.GetNewTransactionScope(TransactionScopeOption.RequiresNew))
            {
                using (Progiciel.Data.Connect connect = new Progiciel.Data.Connect())
                {
                    connect.Open();

                    // In ReferenceOnly mode the parcel surface unit and the conversion table are
                    // loaded once here and reused for every operation of the batch. If no parcel
                    // unit is found, the factor stays one.
                    if (operationFilter != null && operationFilter.UnitConversionMode == UnitConversionMode.ReferenceOnly)
                    {
                        BusinessResult childBusinessResult;
                        Unit fieldUnit = LoadUnitService.LoadPlotKindSurfaceUnit(PlotKindSurfaceUnitType.ParcelUnit, connect, out childBusinessResult);
                        if (fieldUnit != null)
                        {
                            fieldUnitConversion = fieldUnit.Conversion;
                        }
                        // The child result from the unit load is merged first. Conversions and the
                        // spray volume unit are read only when that merge left no violation;
                        // otherwise the violation check further down stops the insert.
                        businessResult.Merge(childBusinessResult);

                        if (!businessResult.HasViolations())
                        {
                            unitConversions = CommonUnitRuleDalService.GetUnitConversions(UnitUsageKinds.OperationAndProduct, connect, businessResult);
                            // SprayVolumeUnitId is the unit id passed to ConvertToReferenceUnit
                            // for every drench volume of the batch.
                            drenchVolumeUnitId = UnitSettingsDalService.Load(connect, businessResult).SprayVolumeUnitId;
                        }
                    }

                    // In SyncOnly mode with LoadAspect, the aspects arrive with the operations and
                    // are inserted as given for the current domain. Otherwise OperationRuleService
                    // fills in aspects for the operations that have none. The insert below reads
                    // operation.Aspect.Id, so each non-null operation has to carry an aspect by
                    // then.
                    if (operationFilter.FilterInfoLevels == FilterInfoLevels.SyncOnly && operationFilter.SyncFilter != null && operationFilter.SyncFilter.LoadAspect)
                    {
                        new AspectDalService().AddAspects(operations.Where(item => item != null).Select(item => item.Aspect), SqlQueryService.GetCurrentDomainId(), connect);
                    }
                    else
                    {
                        OperationRuleService.AddAspects(operations.Where(item => item != null && item.Aspect == null), connect, businessResult);
                    }
                    if (!businessResult.HasViolations())
                    {
                        // One parameterised row is inserted per operation. The column list and the
                        // VALUES list match by position and must stay aligned. @DomainId comes
                        // from the current context, not from the operation.
                        string insertOperationQuery = @"
INSERT INTO PV.Operation (Id,ZNTKindId,OperationKindId,DomainId,NationalId,SPEKindId,MotivationId,BurryingModeId,BurryingDelayId,Name,OperationOrder,IsVisible,DisplayTarget,DisplayDrenchVolume,DisplayPMG
,IsHarvestVisible,Code,CodeEventKind,IsFertilizerQuantityVisible,PMGDensityUnitId,DrenchVolume,DisplayBatchNumber, IsDepreciable, AspectId, SiexCode, FunctionnalRightId, WaterOriginId, RenewableEnergyId, DirectSowing, IsPostTreatment)
VALUES (@OperationId,@ZNTKindId,@OperationKindId,@DomainId,@NationalId,@SPEKindId,@MotivationId,@BurryingModeId,@BurryingDelayId,@Name,@Order,@IsVisible,@DisplayTarget,@DisplayDrenchVolume,@DisplayPMG
,@IsHarvestVisible,@Code,@CodeEventKind,@IsFertilizerQuantityVisible,@PMGDensityUnitId,@DrenchVolume,@DisplayBatchNumber, @IsDepreciable, @AspectId, @SiexCode, @FunctionnalRightId, @WaterOriginId, @RenewableEnergyId, @DirectSowing, @IsPostTreatment);";


                        // Null entries are skipped, and each operation gets its own new command.
                        foreach (Operation operation in operations)
                        {
                            if (operation != null)
                            {
                                try
                                {
                                    using (SqlCommand operationCommand = connect.CreateSqlCommand(insertOperationQuery))
                                    {
                                        operationCommand.Parameters.Clear();
                                        operationCommand.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
                                        operationCommand.Parameters.Add(SqlQueryService.CreateGuidParameter("@OperationId", operation.Id));
                                        operationCommand.Parameters.Add(SqlQueryService.CreateNullableGuidParameter("@ZNTKindId", operation.ZNTKindId));
                                        operationCommand.Parameters.Add(SqlQueryService.CreateIntParameter("@OperationKindId", operation.OperationKindId));
                                        operationCommand.Parameters.Add(SqlQueryService.CreateNullableGuidParameter("@NationalId", operation.NationalId));
                                        operationCommand.Parameters.Add(SqlQueryService.CreateNullableGuidParameter("@SPEKindId", operation.SPEKindId));
                                        operationCommand.Parameters.Add(SqlQueryService.CreateNullableGuidParameter("@MotivationId", operation.MotivationId));
                                        operationCommand.Parameters.Add(SqlQueryService.CreateNullableGuidParameter("@BurryingModeId", operation.BurryingModeId));
                                        operationCommand.Parameters.Add(SqlQueryService.CreateNullableGuidParameter("@BurryingDelayId", operation.BurryingDelayId));
                                        operationCommand.Parameters.Add(SqlQueryService.CreateStringParameter("@Name", operation.Name, false));
                                        operationCommand.Parameters.Add(SqlQueryService.CreateIntParameter("@IsVisible", (int)operation.IsVisible));
                                        operationCommand.Parameters.Add(SqlQueryService.CreateIntParameter("@DisplayTarget", (int)operation.DisplayTarget));
                                        operationCommand.Parameters.Add(SqlQueryService.CreateIntParameter("@DisplayDrenchVolume", (int)operation.DisplayDrenchVolume));
                                        operationCommand.Parameters.Add(SqlQueryService.CreateIntParameter("@DisplayPMG", (int)operation.DisplayPMG));
                                        operationCommand.Parameters.Add(SqlQueryService.CreateIntParameter("@IsHarvestVisible", (int)operation.IsHarvestVisible));
                                        operationCommand.Parameters.Add(SqlQueryService.CreateStringParameter("@Code", operation.Code, false));
                                        operationCommand.Parameters.Add(SqlQueryService.CreateStringParameter("@CodeEventKind", operation.CodeEventKind, false));
                                        operationCommand.Parameters.Add(SqlQueryService.CreateIntParameter("@IsFertilizerQuantityVisible", (int)operation.IsFertilizerQuantityVisible));
                                        // PMGDensityUnitId is bound as a non-nullable Guid, unlike
                                        // the optional kind ids bound above it.
                                        operationCommand.Parameters.Add(SqlQueryService.CreateGuidParameter("@PMGDensityUnitId", operation.PMGandDensityUnitId));
                                        operationCommand.Parameters.Add(SqlQueryService.CreateGuidParameter("@AspectId", operation.Aspect.Id));
                                        operationCommand.Parameters.Add(SqlQueryService.CreateStringParameter("@SiexCode", operation.SiexCode, false));
                                        operationCommand.Parameters.Add(SqlQueryService.CreateNullableIntParameter("@FunctionnalRightId", operation.FunctionnalRightId));
                                        operationCommand.Parameters.Add(SqlQueryService.CreateNullableSmallIntParameter("@WaterOriginId", operation.WaterOriginId));
                                        operationCommand.Parameters.Add(SqlQueryService.CreateNullableSmallIntParameter("@RenewableEnergyId", operation.RenewableEnergyId));

                                        // Example: if ConvertToReferenceUnit turns the entered
                                        // volume into 300 and the parcel unit Conversion is 1.5,
                                        // then 200 is stored. LoadOperations multiplies by the
                                        // same factor when reading it back. Outside ReferenceOnly
                                        // mode the value is stored as given.
                                        if (operationFilter != null && operationFilter.UnitConversionMode == UnitConversionMode.ReferenceOnly)
                                        {
                                            operationCommand.Parameters.Add(SqlQueryService.CreateDecimalParameter("@DrenchVolume", CommonUnitRuleDalService.ConvertToReferenceUnit(drenchVolumeUnitId, operation.DrenchVolume, unitConversions) / fieldUnitConversion));
                                        }
                                        else
                                        {
                                            operationCommand.Parameters.Add(SqlQueryService.CreateDecimalParameter("@DrenchVolume", operation.DrenchVolume));
                                        }

                                        operationCommand.Parameters.Add(SqlQueryService.CreateSmallIntParameter("@DisplayBatchNumber", operation.DisplayBatchNumber));
                                        operationCommand.Parameters.Add(SqlQueryService.CreateBoolParameter("@IsDepreciable", operation.IsDepreciable));
                                        operationCommand.Parameters.Add(SqlQueryService.CreateBoolParameter("@DirectSowing", operation.DirectSowing));
                                        operationCommand.Parameters.Add(SqlQueryService.CreateBoolParameter("@IsPostTreatment", operation.IsPostTreatment));

                                        //MAJ de l'ordre par synchro d'operation
                                        if (operation.Order == 0 && operation.IsVisible == (int)BoolEnumYesNo.Yes)
                                        {
                                            // Visible operations sent with order zero get a
                                            // computed order. When the count taken before the
                                            // batch shows no visible operation, zero is kept;
                                            // otherwise each takes lastOrder plus one. With
                                            // lastOrder 7, three such operations get 8, 9 and 10.
                                            // The count is not refreshed inside the loop, so in a
                                            // domain with no visible operation every zero-order
                                            // visible operation of the batch keeps zero.
                                            if (visibleOperationsNumber < 1)
                                            {
                                                operationCommand.Parameters.Add(SqlQueryService.CreateIntParameter("@Order", operation.Order));
                                                lastOrder = operation.Order;
                                            }
                                            else
                                            {
                                                operationCommand.Parameters.Add(SqlQueryService.CreateIntParameter("@Order", lastOrder + 1));
                                                lastOrder++;
                                            }
                                        }
                                        else
                                        {
                                            // Explicit orders, and hidden operations whatever
                                            // their order, are stored as sent, and lastOrder jumps
                                            // to that value. When visible operations already
                                            // exist: after an explicit 20, the next zero-order
                                            // visible operation gets 21; after a hidden one sent
                                            // with order 0, it gets 1.
                                            operationCommand.Parameters.Add(SqlQueryService.CreateIntParameter("@Order", operation.Order));
                                            lastOrder = operation.Order;
                                        }


                                        SyncSqlQueryService.UseContextInQuery(SyncConcept, operationCommand);

                                        operationCommand.ExecuteNonQuery();
                                    }
                                }
                                catch (SqlException ex)
                                {
                                    // The SQL error is analysed against the failing operation and
                                    // the loop over operations ends. The violation check after the
                                    // loop then returns without committing.
                                    new SqlDataExceptionHandlerOperation().Analyze(ex, operation, businessResult);
                                    break;
                                }

                                // The whole batch stops as soon as the row insert left a
                                // violation, before any link of that operation is written, and
                                // nothing is committed.
                                if (businessResult.HasViolations())
                                {
                                    return;
                                }

                                // Equipment links with an empty id are skipped. A SqlException is
                                // analysed against that equipment and ends only the equipment
                                // loop; the check that follows then ends the method.
                                if (operation.OperationEquipments != null)
                                {
                                    string insertOperationEquipmentQuery = @"INSERT INTO PV.Operation_Equipment (OperationId,EquipmentId,DomainId)
                                               VALUES (@OperationId,@EquipmentId,@DomainId);";
                                    foreach (OperationEquipment operationEquipment in operation.OperationEquipments)
                                    {
                                        if (operationEquipment.Id != Guid.Empty)
                                        {
                                            try
                                            {
                                                using (SqlCommand operationEquipmentCommand = connect.CreateSqlCommand(insertOperationEquipmentQuery))
                                                {
                                                    operationEquipmentCommand.Parameters.Clear();
                                                    operationEquipmentCommand.Parameters.Add(SqlQueryService.CreateGuidParameter("@OperationId", operation.Id));
                                                    operationEquipmentCommand.Parameters.Add(SqlQueryService.CreateGuidParameter("@EquipmentId", operationEquipment.Id));
                                                    operationEquipmentCommand.Parameters.Add(SqlQueryService.CreateDomainIdParameter());

                                                    operationEquipmentCommand.ExecuteNonQuery();
                                                }
                                            }
                                            catch (SqlException ex)
                                            {
                                                new SqlDataExceptionHandlerOperationEquipment().Analyze(ex, operationEquipment, businessResult);
                                                break;
                                            }
                                        }
                                    }
                                }

                                if (businessResult.HasViolations())
                                {
                                    return;
                                }

                                // Third links follow the same rules as equipment links: empty ids
                                // are skipped, the first failing insert is analysed against the
                                // third, and the next violation check ends the method.
                                if (operation.OperationThirds != null)
                                {
                                    string insertOperationThirdQuery = @"INSERT INTO PV.Operation_Third (ThirdId,OperationId,DomainId)
                                               VALUES (@ThirdId,@OperationId,@DomainId);";
                                    foreach (OperationThird operationThird in operation.OperationThirds)
                                    {
                                        if (operationThird.Id != Guid.Empty)
                                        {
                                            try
                                            {
                                                using (SqlCommand operationThirdCommand = connect.CreateSqlCommand(insertOperationThirdQuery))
                                                {
                                                    operationThirdCommand.Parameters.Clear();
                                                    operationThirdCommand.Parameters.Add(SqlQueryService.CreateGuidParameter("@ThirdId", operationThird.Id));
                                                    operationThirdCommand.Parameters.Add(SqlQueryService.CreateGuidParameter("@OperationId", operation.Id));
                                                    operationThirdCommand.Parameters.Add(SqlQueryService.CreateDomainIdParameter());

                                                    operationThirdCommand.ExecuteNonQuery();
                                                }
                                            }
                                            catch (SqlException ex)
                                            {
                                                new SqlDataExceptionHandlerOperationThird().Analyze(ex, operationThird, businessResult);
                                                break;
                                            }
                                        }
                                    }
                                }

                                if (businessResult.HasViolations())
                                {
                                    return;
                                }

                                // Supply kinds are inserted only for positive ids. Unlike the
                                // other links, a SqlException here is analysed against the parent
                                // operation and then rethrown. It therefore leaves AddOperations,
                                // and the using blocks dispose the scope without committing.
                                if (operation.OperationSupplyKinds != null)
                                {
                                    string insertOperationSupplyKindQuery = @"INSERT INTO PV.Operation_SupplyKind (OperationId,SupplyKindId,DomainId)
                                                VALUES (@OperationId,@SupplyKindId,@DomainId);";
                                    foreach (Common.List.Operation.OperationSupplyKind operationSupplyKind in operation.OperationSupplyKinds)
                                    {
                                        if (operationSupplyKind.Id > 0)
                                        {
                                            try
                                            {
                                                using (SqlCommand operationSupplykindCommand = connect.CreateSqlCommand(insertOperationSupplyKindQuery))
                                                {
                                                    operationSupplykindCommand.Parameters.Clear();
                                                    operationSupplykindCommand.Parameters.Add(SqlQueryService.CreateGuidParameter("@OperationId", operation.Id));
                                                    operationSupplykindCommand.Parameters.Add(SqlQueryService.CreateIntParameter("@SupplyKindId", operationSupplyKind.Id));
                                                    operationSupplykindCommand.Parameters.Add(SqlQueryService.CreateDomainIdParameter());

                                                    operationSupplykindCommand.ExecuteNonQuery();
                                                }
                                            }
                                            catch (SqlException ex)
                                            {
                                                new SqlDataExceptionHandlerOperation().Analyze(ex, operation, businessResult);
                                                throw;
                                            }

                                        }
                                    }
                                }
                            }
                        }

                        // A violation from a row or link insert that ended the loop stops the
                        // method here, before any renumbering.
                        if (businessResult.HasViolations())
                        {
                            return;
                        }

                        // This runs on the same connection inside the open transaction, so hidden
                        // operations inserted by this batch are included in the result.
                        string getsStatusZero = @"SELECT 
                                                            Id
                                                        FROM
                                                            PV.Operation
                                                        WHERE
                                                            DomainId = @DomainId
                                                            AND
                                                            IsVisible = 0 ;";
                        try
                        {
                            using (SqlCommand getsStatusZeroCommand = connect.CreateSqlCommand(getsStatusZero))
                            {
                                getsStatusZeroCommand.Parameters.Clear();
                                getsStatusZeroCommand.Parameters.Add(SqlQueryService.CreateDomainIdParameter());

                                using (SqlDataReader reader = getsStatusZeroCommand.ExecuteReader())
                                {
                                    while (reader.Read())
                                    {
                                        operationIdsToUpdateOrder.Add(SqlQueryService.GetGuidFromDataReader(reader, "Id"));
                                    }
                                }
                            }
                        }
                        catch (SqlException ex)
                        {
                            // The error is analysed but not rethrown; the violation check just
                            // below turns it into an early return.
                            new SqlDataExceptionHandlerOperation().Analyze(ex, businessResult);
                        }

                        if (businessResult.HasViolations())
                        {
                            return;
                        }

                        string updateOperationOrderQuery = @"UPDATE
                                                                    PV.Operation
                                                                SET 
                                                                    OperationOrder = @Order
                                                                WHERE
                                                                    Id = @OperationId
                                                                    AND
                                                                    DomainId = @DomainId;";

                        // Each hidden operation is pushed past the last order reached. Example: if
                        // the loop ended with lastOrder 10 and two hidden operations exist, they
                        // get 11 and 12. The select has no ORDER BY, so which hidden operation
                        // gets which number follows the order in which the rows come back.
                        foreach (Guid operationId in operationIdsToUpdateOrder)
                        {

                            try
                            {
                                using (SqlCommand command = connect.CreateSqlCommand(updateOperationOrderQuery))
                                {
                                    command.Parameters.Clear();
                                    command.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
                                    command.Parameters.Add(SqlQueryService.CreateGuidParameter("@OperationId", operationId));
                                    command.Parameters.Add(SqlQueryService.CreateIntParameter("@Order", lastOrder + 1));
                                    lastOrder += 1;

                                    SyncSqlQueryService.UseContextInQuery(SyncConcept, command);

                                    // ExecuteUpdateQuery reports into businessResult itself; only
                                    // a SqlException escaping it breaks the loop.
                                    SqlQueryService.ExecuteUpdateQuery(command, businessResult);
                                }
                            }
                            catch (SqlException ex)
                            {
                                new SqlDataExceptionHandlerOperation().Analyze(ex, businessResult);
                                break;
                            }
                        }

                        // The commit happens only here; every other exit leaves the scope
                        // uncompleted.
                        if (!businessResult.HasViolations())
                        {
                            tscope.Complete();
                        }
                    }
                }
            }
        }
        
        public static string BuildGetSupportKindsQuery()
        {
            StringBuilder strBuilder = new StringBuilder();            
            strBuilder.AppendLine("SELECT Op.Id As OpId");
            strBuilder.AppendLine(", OpK.SupportKindId AS OpSupportKindId");

            strBuilder.AppendLine("FROM PV.Operation Op");
            strBuilder.AppendLine("    INNER JOIN PV_System.OperationKind OpK ON Op.OperationKindId = OpK.Id");

            strBuilder.AppendLine("WHERE Op.DomainId = @DomainId");
            strBuilder.AppendLine("    AND Op.Id IN (SELECT Id FROM @OperationIds)");

            strBuilder.Append(";");

            return strBuilder.ToString();
        }

        /// <summary>
        /// Retourne un dictionnaire associant un opId la ou les actions (SupportKind) que l'opération réalise
        /// </summary>
        /// <param name="operationIds"></param>
        /// <param name="connect"></param>
        /// <param name="br"></param>
        /// <returns></returns>
        /// <exception cref="ArgumentException"></exception>        
        public static Dictionary<Guid, SupportKinds> GetSupportKinds(IEnumerable<Guid> operationIds, ConnectBase connect,
            BusinessResult br)
        {
            // A null or empty id list and a null br are rejected before any database work.
            ParameterHelper.CheckNullParameter(operationIds, "operationIds");
            if (!operationIds.Any()) { throw new ArgumentException("operationIds should not be empty !"); }
            ParameterHelper.CheckNullParameter(br, "br");

            // Every requested id starts mapped to SupportKinds.None, so an id with no matching row
            // comes back as None rather than missing. ToDictionary throws if the same id is passed
            // twice.
            Dictionary<Guid, SupportKinds> supportActionsByOpId = operationIds.ToDictionary(opId => opId, opId => SupportKinds.None);
            // If the result has already failed, the all-None map is returned without querying.
            if (!br.IsSuccess)
            {
                return supportActionsByOpId;
            }

            // The session wraps the given connection, using SqlDataExceptionHandlerOperation as
            // its handler type, and is completed only while br is still successful.
            using (var session = new DataAccessSession<SqlDataExceptionHandlerOperation>(connect, br))
            {
                using (var comm = session.CreateSqlCommand(BuildGetSupportKindsQuery()))
                {
                    comm.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
                    // pour filtrer les lignes de OpK liées à l'opéaration
                    comm.Parameters.Add(SqlQueryService.CreateGuidTableParameter("@OperationIds", operationIds));

                    using (var reader = comm.ExecuteReader())
                    {
                        while (reader.Read())
                        {                            
                            Guid opId = SqlQueryService.GetGuidFromDataReader(reader, "OpId");
                            int supportKindValue = reader.GetValue<int>("OpSupportKindId");
                            // The stored integer is cast straight to the SupportKinds flags type.
                            // A second row for the same id would overwrite the first.
                            supportActionsByOpId[opId] = (SupportKinds)supportKindValue;
                        }
                    }
                }
                if (br.IsSuccess)
                {
                    session.Complete();
                }
            }
            return supportActionsByOpId;
        }

        /// <summary>
        /// Construit la requete de chargement des opérations (non synchro)
        /// </summary>
        /// <param name="operationFilter">filter des opérations</param>
        /// <returns>requete generer</returns>
        private static string BuildLoadQuery(OperationFilter operationFilter)
        {
            // The @SELECT, @FROM and @WHERE markers are kept as written instead of plain keywords;
            // LoadOperations passes the finished text through SqlQueryService.CompleteQuery before
            // running it. IsPostTreatment comes from the row itself for national operations. For
            // other operations it comes from the linked national operation, and is 0 when there is
            // none.
            string query = @"
@SELECT 
        OP.Id,
        OP.ZNTKindId,
        OP.OperationKindId,
        OP.NationalId,
        OP.SPEKindId,
        OP.MotivationId,
        OP.BurryingModeId,
        OP.BurryingDelayId,
        OP.Name,
        OP.OperationOrder,
        OP.IsVisible,
        OP.DisplayTarget,
        OP.DisplayDrenchVolume,
        OP.DisplayPMG,
        OP.IsHarvestVisible,
        OP.Code,
        OP.CodeEventKind,
        OP.IsFertilizerQuantityVisible,
        OP.PMGDensityUnitId,   
        OP.DrenchVolume,
        OP.DisplayBatchNumber,
        OP.IsDepreciable,
        OP.AspectId,
        OP.SiexCode,
        OP.FunctionnalRightId,
        OP.WaterOriginId,
        OP.RenewableEnergyId,
        OP.DirectSowing,
        CASE 
            WHEN OP.DomainId = @NationalDomainId 
            THEN OP.IsPostTreatment
            ELSE ISNULL(OPN.IsPostTreatment, 0)  
        END AS IsPostTreatment
@FROM PV.Operation OP ";

            // The OperationKind join exists only to reach SupportKindId for the exclusion filter
            // added further down. Both depend on the same test and must change together.
            if (operationFilter.ExcludedSupportKinds != SupportKinds.None)
            {
                query += " INNER JOIN PV_System.OperationKind OK ON OP.OperationKindId = OK.Id";
            }

            // OnlyLoadUsed keeps an operation if it appears in an action for the given harvest
            // years and farm groups. It also keeps one that has at least one filled price field
            // for @HarvestYearId in those farm groups. The LEFT JOINs can multiply rows, so the
            // same flag also adds a GROUP BY at the end.
            if (operationFilter.OnlyLoadUsed)
            {
                query += " LEFT JOIN PV.Action ON PV.Action.OperationId = OP.Id AND PV.Action.DomainId = OP.DomainId " +
                                                     "AND PV.Action.HarvestYearId IN (SELECT Id FROM @HarvestYearIds) " +
                                                     "AND PV.Action.FarmGroupId IN (SELECT Id FROM @FarmGroupIds) ";
                query += @" LEFT JOIN PV.OperationPrice ON OP.DomainId = PV.OperationPrice.DomainId  
                                                     AND OP.Id = PV.OperationPrice.OperationId 
                                                     AND PV.OperationPrice.HarvestYearId = @HarvestYearId
                                                     AND PV.OperationPrice.FarmGroupId IN(SELECT Id FROM @FarmGroupIds)
                                                     AND ( 
PV.OperationPrice.HourlyPrice IS NOT NULL 
OR PV.OperationPrice.SurfacePrice IS NOT NULL
OR PV.OperationPrice.PieceWorkPayement IS NOT NULL
OR PV.OperationPrice.PieceWorkUnit IS NOT NULL
OR PV.OperationPrice.PieceWorkPrice IS NOT NULL
) ";
            }

            //Normally national operation is in liste fo operation for domainId
            //But we have use an left outer join for prevent verification in critical filter
            query += " LEFT OUTER JOIN PV.Operation OPN ON OP.NationalId = OPN.Id AND OPN.DomainId = @NationalDomainId ";

            // Domain filter. @DomainId is bound to the current domain, or to the Lanlavik domain
            // for reference-data loads.
            query += "@WHERE OP.DomainId = @DomainId ";

            // Excludes operations whose kind has a SupportKindId in the @SupportKindIds table,
            // which LoadOperations builds from the excluded flags.
            if (operationFilter.ExcludedSupportKinds != SupportKinds.None)
            {
                query += " AND OK.SupportKindId NOT IN (SELECT Id FROM @SupportKindIds)";
            }

            // Restricts a sync load to the requested ids when IdsToLoad is non-empty.
            // LoadOperations binds @Ids under the same three tests, and the two must stay in step.
            if (operationFilter.FilterInfoLevels.HasFlag(FilterInfoLevels.SyncOnly)
                && operationFilter.SyncFilter.IdsToLoad != null
                && operationFilter.SyncFilter.IdsToLoad.Any())
            {
                query += " and OP.Id in (select Id from @Ids)";
            }

            // Visibility filtering applies only outside SyncOnly, so sync loads also return hidden
            // operations.
            if (operationFilter != null && operationFilter.DefaultFilterSettings != null
                && operationFilter.DefaultFilterSettings.DisplayOnlyVisibleInList
                && operationFilter.FilterInfoLevels != FilterInfoLevels.SyncOnly)
            {
                query += " AND OP.IsVisible = 1 ";
            }

            // Keeps the rows matched by an action or a price and collapses the duplicates. The
            // GROUP BY repeats every selected column, including the IsPostTreatment CASE, so a
            // column added to the select list must be added here too.
            if (operationFilter.OnlyLoadUsed)
            {
                query += @" AND (PV.Action.OperationId IS NOT NULL OR PV.OperationPrice.OperationId IS NOT NULL) 
									         GROUP BY   OP.Id,
                                                       OP.ZNTKindId,
                                                       OP.OperationKindId,
                                                       OP.NationalId,
                                                       OP.SPEKindId,
                                                       OP.MotivationId,
                                                       OP.BurryingModeId,
                                                       OP.BurryingDelayId,
                                                       OP.Name,
                                                       OP.OperationOrder,
                                                       OP.IsVisible,
                                                       OP.DisplayTarget,
                                                       OP.DisplayDrenchVolume,
                                                       OP.DisplayPMG,
                                                       OP.IsHarvestVisible,
                                                       OP.Code,
                                                       OP.CodeEventKind,
                                                       OP.IsFertilizerQuantityVisible,
                                                       OP.PMGDensityUnitId,   
                                                       OP.DrenchVolume,
                                                       OP.DisplayBatchNumber,
                                                       OP.IsDepreciable,
                                                       OP.AspectId,
                                                       OP.SiexCode,
                                                       OP.FunctionnalRightId,
                                                       OP.WaterOriginId,
                                                       OP.RenewableEnergyId,
                                                       OP.DirectSowing,
                                                       CASE 
                                                            WHEN OP.DomainId = @NationalDomainId 
                                                            THEN OP.IsPostTreatment
                                                            ELSE ISNULL(OPN.IsPostTreatment, 0)  
                                                       END";
            }

            query += " ; ";

            return query;
        }

        /// <summary>
        /// Load a list of operations using filter parameters & servicesInfo for post request
        /// </summary>
        /// <param name="operationFilter">OperationFilter containing parameters to build filter </param>
        /// <param name="connect">Connection to reuse</param>
        /// <param name="businessResult"> </param>
        /// <returns>OperationCollection</returns>
        public static OperationCollection LoadOperations(OperationFilter operationFilter, BusinessResult businessResult, Progiciel.Data.Connect connect = null)
        {
            // The filter is mandatory; businessResult and connect may be null.
            ParameterHelper.CheckNullParameter(operationFilter, "operationFilter");
            SyncSqlQueryService.CheckSyncNullParameter(operationFilter.FilterInfoLevels.HasFlag(FilterInfoLevels.SyncOnly));

            // When the current sync action is Delete, only the id of each row is read further
            // down.
            var syncAction = SyncSqlQueryService.GetSyncAction();
            // This is true only when this method opened the connection. In that case the finally
            // block disposes it; a connection passed in by the caller is left open.
            var isOpenConnect = false;
            OperationCollection operations = null;            
            decimal fieldUnitConversion = decimal.One;
            Unit fieldUnit = null;
            Dictionary<Guid, decimal> unitConversions = null;
            Guid drenchVolumeUnitId = Guid.Empty;
            if (businessResult == null)
            {
                businessResult = new BusinessResult();
            }
            try
            {
                // utilisation de la connexion existante
                if (connect == null)
                {
                    connect = new Progiciel.Data.Connect();
                    connect.Open();
                    isOpenConnect = true;
                }

                // Harvest years for OnlyLoadUsed: the default filter's year first, then the
                // previous one when it exists. Index 0 is also bound alone as @HarvestYearId for
                // the price join, so the order of this list matters.
                List<Guid> harvestYears = new List<Guid>();
                if (operationFilter.OnlyLoadUsed)
                {
                    harvestYears.Add(operationFilter.DefaultFilterSettings.HarvestYearId);
                    Guid? previousHarvestYearId = HarvestYearDalService.GetPreviousHarvestYearId(harvestYears[0], connect).Value;
                    if (previousHarvestYearId.HasValue)
                    {
                        harvestYears.Add(previousHarvestYearId.Value);
                    }
                }
                // Loads the parcel unit and the conversion table for ReferenceOnly reads. Any
                // violation returns null, because the collection has not been created yet.
                if (operationFilter != null && operationFilter.UnitConversionMode == UnitConversionMode.ReferenceOnly)
                {
                    BusinessResult childBusinessResult;
                    fieldUnit = LoadUnitService.LoadPlotKindSurfaceUnit(PlotKindSurfaceUnitType.ParcelUnit, connect, out childBusinessResult);
                    if (fieldUnit != null)
                    {
                        fieldUnitConversion = fieldUnit.Conversion;
                    }           
                    businessResult.Merge(childBusinessResult);
                    if (businessResult.HasViolations())
                    {
                        return operations;
                    }
                    unitConversions = CommonUnitRuleDalService.GetUnitConversions(UnitUsageKinds.OperationAndProduct, connect, businessResult);
                    drenchVolumeUnitId = UnitSettingsDalService.Load(connect, businessResult).SprayVolumeUnitId;
                    if (businessResult.HasViolations())
                    {
                        return operations;
                    }
                }
                string query = BuildLoadQuery(operationFilter);

                try
                {
                    using (SqlCommand selectCommand = connect.CreateSqlCommand(query))
                    {
                        // The threshold stays 0 unless the filter is SyncOnly or asks for the
                        // threshold to be respected. In those cases it is read for the operation
                        // concept, and a failed read returns null.
                        int threshold = 0;
                        if (operationFilter.FilterInfoLevels.HasFlag(FilterInfoLevels.SyncOnly) || operationFilter != null && operationFilter.RespectThreshold)
                        {
                            BusinessResult thresholdBr = new BusinessResult();
                            threshold = ThresholdService.GetThresholdValue(ThresholdConcept.Operation, connect, thresholdBr);
                            businessResult.Merge(thresholdBr);
                            if (!businessResult.IsSuccess)
                            {
                                return null;
                            }
                        }                        
                        
                        // ReferenceDataOnly loads the Lanlavik domain's own operations by binding
                        // @DomainId to that domain. @NationalDomainId always names the Lanlavik
                        // domain, for the national join and the IsPostTreatment case.
                        if (operationFilter.DataKinds == DataKinds.ReferenceDataOnly)
                        {
                            selectCommand.Parameters.Add(SqlQueryService.CreateLanlavikDomainIdParameter());
                        }
                        else
                        {
                            selectCommand.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
                        }
                        selectCommand.Parameters.Add(SqlQueryService.CreateLanlavikDomainIdParameter("@NationalDomainId"));

                        if (operationFilter.ExcludedSupportKinds != SupportKinds.None)
                        {
                            // The excluded flags are split into their numeric string values and
                            // parsed into an int table. For example, flags whose values are 2 and
                            // 8 give the table {2, 8}. Int32.Parse throws FormatException on a
                            // value that is not numeric.
                            var actionNameValues = Data.EnumHelper.GetFlagedDataValues<SupportKinds>(operationFilter.ExcludedSupportKinds);

                            // même si la requête est à priori mal conçue pour un paramètre de type table, au final on 
                            // la passe avec une liste d'entier et pas une chaine...
                            List<int> iValues = new List<int>();
                            foreach (string nameValue in actionNameValues)
                            {
                                // la valeur None on l'exclu juste avant pour pas constuire la liste
                                if (nameValue != "0")
                                {
                                    int iValue = Int32.Parse(nameValue);
                                    iValues.Add(iValue);
                                }
                            }
                            selectCommand.Parameters.Add(SqlQueryService.CreateIntTableParameter("@SupportKindIds", iValues));
                        }
                        // Farm groups come from the sync filter in sync mode and from the default
                        // settings otherwise. @HarvestYearIds and @HarvestYearId are bound from
                        // the list built above.
                        if (operationFilter.OnlyLoadUsed)
                        {
                            if (operationFilter.FilterInfoLevels.HasFlag(FilterInfoLevels.SyncOnly))
                            {
                                selectCommand.Parameters.Add(SqlQueryService.CreateGuidTableParameter("@FarmGroupIds", operationFilter.SyncFilter.FarmGroupIds));
                            }
                            else
                            {
                                selectCommand.Parameters.Add(SqlQueryService.CreateGuidTableParameter("@FarmGroupIds", operationFilter.DefaultFilterSettings.FarmGroupIds));
                            }
                            selectCommand.Parameters.Add(SqlQueryService.CreateGuidTableParameter("@HarvestYearIds", harvestYears));
                            selectCommand.Parameters.Add(SqlQueryService.CreateGuidParameter("@HarvestYearId", harvestYears[0]));
                        }
                        // filtre sur id à récupérer
                        if (operationFilter.FilterInfoLevels.HasFlag(FilterInfoLevels.SyncOnly)
                            && operationFilter.SyncFilter.IdsToLoad != null
                            && operationFilter.SyncFilter.IdsToLoad.Any())
                        {
                            selectCommand.Parameters.Add(SqlQueryService.CreateGuidTableParameter("@Ids", operationFilter.SyncFilter.IdsToLoad));
                        }

                        // CompleteQuery receives the table, alias, key column and threshold. It is
                        // called after every parameter is bound and before the reader opens.
                        SqlQueryService.CompleteQuery(selectCommand, "PV.Operation", "OP", "Id", threshold);

                        // The collection is created only here, so every earlier return gives null.
                        operations = new OperationCollection();
                        using (SqlDataReader reader = selectCommand.ExecuteReader())
                        {
                            while (reader.Read())
                            {
                                var operation = new Operation();

                                // Sync loads take every row. Other loads take every row unless
                                // RespectThreshold is set; then a row is taken while the
                                // collection holds at most threshold items. Example: with a
                                // threshold of 100, 101 rows are accepted. A 102nd row adds a
                                // HasTooManyItems information violation and makes the method
                                // return null.
                                if ((operationFilter.FilterInfoLevels != FilterInfoLevels.SyncOnly && (operationFilter != null && !operationFilter.RespectThreshold || operations.Count <= threshold)) || operationFilter.FilterInfoLevels.HasFlag(FilterInfoLevels.SyncOnly))
                                {
                                    // The id is read through the sync helper, for delete-only rows
                                    // as well as full rows.
                                    operation.Id = SyncSqlQueryService.GetEntityId<Guid>(reader, "Id");
                                    // ne pas tenir compte de la deuxième requette de synchro
                                    if (syncAction != SyncAction.Delete)
                                    {
                                        operation.Name = SqlQueryService.GetStringFromDataReader(reader, "Name");
                                        operation.OperationKindId = SqlQueryService.GetIntFromDataReader(reader, "OperationKindId");
                                        operation.NationalId = SqlQueryService.GetGuidFromDataReader(reader, "NationalId");
                                        operation.Order = SqlQueryService.GetIntFromDataReader(reader, "OperationOrder");
                                        operation.IsVisible = SqlQueryService.GetSmallIntFromDataReader(reader, "IsVisible");
                                        operation.ZNTKindId = SqlQueryService.GetNullableGuidFromDataReader(reader, "ZNTKindId");
                                        operation.SPEKindId = SqlQueryService.GetNullableGuidFromDataReader(reader, "SPEKindId");
                                        operation.MotivationId = SqlQueryService.GetNullableGuidFromDataReader(reader, "MotivationId");
                                        operation.BurryingModeId = SqlQueryService.GetNullableGuidFromDataReader(reader, "BurryingModeId");
                                        operation.BurryingDelayId = SqlQueryService.GetNullableGuidFromDataReader(reader, "BurryingDelayId");
                                        operation.DisplayTarget = SqlQueryService.GetSmallIntFromDataReader(reader, "DisplayTarget");
                                        operation.DisplayDrenchVolume = SqlQueryService.GetSmallIntFromDataReader(reader, "DisplayDrenchVolume");
                                        operation.DisplayPMG = SqlQueryService.GetSmallIntFromDataReader(reader, "DisplayPMG");
                                        operation.IsHarvestVisible = SqlQueryService.GetSmallIntFromDataReader(reader, "IsHarvestVisible");
                                        operation.Code = SqlQueryService.GetStringFromDataReader(reader, "Code");
                                        operation.CodeEventKind = SqlQueryService.GetStringFromDataReader(reader, "CodeEventKind");
                                        operation.IsFertilizerQuantityVisible = SqlQueryService.GetSmallIntFromDataReader(reader, "IsFertilizerQuantityVisible");
                                        operation.PMGandDensityUnitId = SqlQueryService.GetGuidFromDataReader(reader, "PMGDensityUnitId");
                                        operation.DisplayBatchNumber = SqlQueryService.GetSmallIntFromDataReader(reader, "DisplayBatchNumber");
                                        operation.IsDepreciable = SqlQueryService.GetBoolFromDataReader(reader, "IsDepreciable");
                                        operation.SiexCode = SqlQueryService.GetStringFromDataReader(reader, "SiexCode");
                                        operation.FunctionnalRightId = SqlQueryService.GetNullableIntFromDataReader(reader, "FunctionnalRightId");
                                        operation.WaterOriginId = SqlQueryService.GetNullableSmallIntFromDataReader(reader, "WaterOriginId");
                                        operation.RenewableEnergyId = SqlQueryService.GetNullableSmallIntFromDataReader(reader, "RenewableEnergyId");
                                        operation.DirectSowing = SqlQueryService.GetBoolFromDataReader(reader, "DirectSowing");
                                        operation.IsPostTreatment = SqlQueryService.GetBoolFromDataReader(reader, "IsPostTreatment");

                                        // Only the aspect id is filled here. Full aspects replace
                                        // this placeholder further down, and only in SyncOnly mode
                                        // with LoadAspect.
                                        operation.Aspect = new Common.Map.Representation.Aspect();
                                        operation.Aspect.Id = SqlQueryService.GetGuidFromDataReader(reader, "AspectId");

                                        // Mirror of the write conversion: the stored value is
                                        // converted from the reference unit and multiplied by the
                                        // parcel factor. Example: if ConvertFromReferenceUnit
                                        // gives 200 and the parcel Conversion is 1.5, 300 is
                                        // returned.
                                        decimal? drenchVolume = SqlQueryService.GetNullableDecimalFromDataReader(reader, "DrenchVolume");
                                        if (operationFilter != null && operationFilter.UnitConversionMode == UnitConversionMode.ReferenceOnly)
                                        {
                                            drenchVolume = CommonUnitRuleDalService.ConvertFromReferenceUnit(drenchVolumeUnitId, SqlQueryService.GetNullableDecimalFromDataReader(reader, "DrenchVolume"), unitConversions) * fieldUnitConversion;
                                        }
                                        operation.DrenchVolume = drenchVolume;
                                        // An empty Guid read from NationalId is exposed as null,
                                        // so an operation with no national link has no NationalId.
                                        if (operation.NationalId == Guid.Empty)
                                        {
                                            operation.NationalId = null;
                                        }
                                    }
                                    operations.Add(operation);
                                }
                                else if (operationFilter.FilterInfoLevels != FilterInfoLevels.SyncOnly) // mode sync on peut charger au delà du seuil
                                {
                                    // Reached only outside sync mode. The whole load is abandoned
                                    // with an information-level violation rather than returning a
                                    // truncated list.
                                    businessResult.Violations.Add(BusinessErrorKindsPV.Rule.HasTooManyItems, BusinessViolationLevel.Information);
                                    return null;
                                }
                            }
                            // For SyncOnly loads the collection records the last loaded id, given
                            // the same threshold as the query.
                            if (operationFilter.FilterInfoLevels == FilterInfoLevels.SyncOnly)
                            {
                                operations.SaveLastEntityId(item => item.Id, threshold);
                            }
                        }

                        // With ApplyRights, the loaded collection goes through
                        // RightRuleService.FilterEntities, keyed by FunctionnalRightId and using
                        // the functions computed on this connection. The link queries below use
                        // whatever collection remains.
                        if (operationFilter.ApplyRights == true)
                        {
                            RightRuleService.FilterEntities(operations, item => item.FunctionnalRightId,
                                ComputeRightDalService.GetFunctions(connect, businessResult));
                        }

                        if (operationFilter.FilterInfoLevels == FilterInfoLevels.SyncOnly && operationFilter != null && operationFilter.SyncFilter != null && operationFilter.SyncFilter.LoadAspect && syncAction != SyncAction.Delete)
                        {
                            // Aspects are fetched once for the distinct aspect ids. An operation
                            // whose aspect is not returned keeps its id-only placeholder.
                            Dictionary<Guid, Aspect> aspectByAspectId = new AspectDalService().LoadAspects(connect, operations.Select(item => item.Aspect.Id).Distinct().ToList(), businessResult).ToDictionary(item => item.Id);
                            foreach (Operation operation in operations)
                            {
                                Aspect aspect;
                                aspectByAspectId.TryGetValue(operation.Aspect.Id, out aspect);
                                if (aspect != null)
                                {
                                    operation.Aspect = aspect;
                                }
                            }
                        }
                    }
                }
                catch (SqlException ex)
                {
                    // Any SqlException in the main select returns null after analysis, and the
                    // finally block still disposes a connection this method opened.
                    new SqlDataExceptionHandlerOperation().Analyze(ex, businessResult);
                    return null;
                }

                // Link rows are grouped by operation id in these maps and attached in one pass at
                // the end.
                Dictionary<Guid, OperationSupplyKindCollection> operationSupplyKindsByOperationId = new Dictionary<Guid, OperationSupplyKindCollection>();
                Dictionary<Guid, OperationEquipmentCollection> operationEquipmentsByOperationId = new Dictionary<Guid, OperationEquipmentCollection>();
                Dictionary<Guid, OperationThirdCollection> operationThirdsByOperationId = new Dictionary<Guid, OperationThirdCollection>();
                // chargement des rélations
                if ((!operationFilter.FilterInfoLevels.HasFlag(FilterInfoLevels.SyncOnly)) || (operationFilter.FilterInfoLevels.HasFlag(FilterInfoLevels.SyncOnly) && operationFilter != null && operationFilter.SyncFilter != null && operationFilter.SyncFilter.LoadOperationEquipments))
                {
                    // Equipment links are loaded outside sync mode, and in sync mode only when the
                    // sync filter asks for them.
                    string operationEquipmentQuery = @"SELECT
                                                        OPE.OperationId as OperationId,
                                                        OPE.EquipmentId as EquipmentId,
                                                        E.Name as Name
                                                                        
                                                    FROM
                                                        PV.Operation_Equipment OPE 
                                                    INNER JOIN  PV.Equipment E ON ( E.Id = OPE.EquipmentId AND  E.DomainId=OPE.DomainId )
                                                    WHERE OPE.OperationId IN (SELECT Id FROM @OperationIds) AND OPE.DomainId = @DomainId";

                    // The farm-group restriction is added when either the sync filter or the
                    // default settings carry farm groups. The binding below picks the sync list
                    // first and the default list otherwise, which matches this test.
                    if (((operationFilter.FilterInfoLevels.HasFlag(FilterInfoLevels.SyncOnly) && operationFilter.SyncFilter.FarmGroupIds != null && operationFilter.SyncFilter.FarmGroupIds.Any()) || 
                        (operationFilter != null && operationFilter.DefaultFilterSettings != null && operationFilter.DefaultFilterSettings.FarmGroupIds != null && operationFilter.DefaultFilterSettings.FarmGroupIds.Any())))
                    {
                        operationEquipmentQuery += " AND E.FarmGroupId IN (SELECT Id FROM @FarmGroupIds)";
                    }
                    operationEquipmentQuery += " ORDER BY Name;";
                    
                    try
                    {
                        using (SqlCommand operationEquipmentCommand = connect.CreateSqlCommand(operationEquipmentQuery))
                        {
                            operationEquipmentCommand.Parameters.Clear();
                            // All loaded operation ids are sent as one table parameter, so each
                            // link table is read in a single round trip.
                            operationEquipmentCommand.Parameters.Add(SqlQueryService.CreateGuidTableParameter("@OperationIds", operations.Select(it => it.Id)));

                            if ((operationFilter.FilterInfoLevels.HasFlag(FilterInfoLevels.SyncOnly) && operationFilter.SyncFilter.FarmGroupIds != null && operationFilter.SyncFilter.FarmGroupIds.Any()))
                            {
                                operationEquipmentCommand.Parameters.Add(SqlQueryService.CreateGuidTableParameter("@FarmGroupIds", operationFilter.SyncFilter.FarmGroupIds));
                            }
                            else if (operationFilter != null && operationFilter.DefaultFilterSettings != null &&
                        operationFilter.DefaultFilterSettings.FarmGroupIds != null && operationFilter.DefaultFilterSettings.FarmGroupIds.Count > 0)
                            {
                                operationEquipmentCommand.Parameters.Add(SqlQueryService.CreateGuidTableParameter("@FarmGroupIds", operationFilter.DefaultFilterSettings.FarmGroupIds));
                            }
                            
                            operationEquipmentCommand.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
                            
                            using (var reader = operationEquipmentCommand.ExecuteReader())
                            {
                                // The first row of an operation creates its collection and later
                                // rows are appended to it. Because the query sorts by name, each
                                // operation's equipment list ends up in name order.
                                while (reader.Read())
                                {
                                    Guid operationId = SqlQueryService.GetGuidFromDataReader(reader, "OperationId");
                                    if (!operationEquipmentsByOperationId.ContainsKey(operationId))
                                    {
                                        operationEquipmentsByOperationId.Add(operationId, 
                                            new OperationEquipmentCollection
                                            { 
                                                new OperationEquipment() 
                                                {
                                                    Id = SqlQueryService.GetGuidFromDataReader(reader, "EquipmentId"),
                                                    Name = SqlQueryService.GetStringFromDataReader(reader, "Name")
                                                }
                                            });
                                    }
                                    else
                                    {
                                        operationEquipmentsByOperationId[operationId].Add(new OperationEquipment()
                                        {
                                            Id = SqlQueryService.GetGuidFromDataReader(reader, "EquipmentId"),
                                            Name = SqlQueryService.GetStringFromDataReader(reader, "Name")
                                        });
                                    }
                                }
                            }
                        }
                    }
                    catch (SqlException ex)
                    {
                        new SqlDataExceptionHandlerOperation().Analyze(ex, businessResult);
                        return null;
                    }
                }

                // Any violation present at this point, including one recorded before the call,
                // makes the method return null.
                if (businessResult.HasViolations())
                {
                    return null;
                }

                // Third links follow the same sync rule as equipment links, but keyed on
                // LoadOperationThirds.
                if ((!operationFilter.FilterInfoLevels.HasFlag(FilterInfoLevels.SyncOnly)) || (operationFilter.FilterInfoLevels.HasFlag(FilterInfoLevels.SyncOnly) && operationFilter != null && operationFilter.SyncFilter != null && operationFilter.SyncFilter.LoadOperationThirds))
                {   
                    string operationThirdsQuery = @"SELECT
                                                        OPT.OperationId as OperationId,
                                                        OPT.ThirdId as ThirdId,
                                                        T.Name
                                                    FROM
                                                        PV.Operation_Third OPT
                                                        INNER JOIN PV.Third T ON (T.Id = OPT.ThirdId AND T.DomainId = OPT.DomainId) ";
                    if (((operationFilter.FilterInfoLevels.HasFlag(FilterInfoLevels.SyncOnly) && operationFilter.SyncFilter.FarmGroupIds != null && operationFilter.SyncFilter.FarmGroupIds.Any()) ||
                        (operationFilter != null && operationFilter.DefaultFilterSettings != null && operationFilter.DefaultFilterSettings.FarmGroupIds != null && operationFilter.DefaultFilterSettings.FarmGroupIds.Any())))
                    {
                        // A third is tied to farm groups either as a farm labor or as an external
                        // third, so both tables are outer-joined. The filter below keeps a link
                        // when either record belongs to a listed group, and drops a third found in
                        // neither table.
                        operationThirdsQuery += " LEFT OUTER JOIN PV.FarmLabor FL ON (FL.FarmLaborId = T.Id AND FL.DomainId = T.DomainId)\r\n" +
                                                      "LEFT OUTER JOIN PV.ExternalThird ON (PV.ExternalThird.ExternalThirdId = T.Id AND PV.ExternalThird.DomainId = T.DomainId) ";
                    }
                    operationThirdsQuery += " WHERE OPT.OperationId IN (SELECT Id FROM @OperationIds) AND OPT.DomainId = @DomainId";

                    if (((operationFilter.FilterInfoLevels.HasFlag(FilterInfoLevels.SyncOnly) && operationFilter.SyncFilter.FarmGroupIds != null && operationFilter.SyncFilter.FarmGroupIds.Any()) ||
                        (operationFilter != null && operationFilter.DefaultFilterSettings != null && operationFilter.DefaultFilterSettings.FarmGroupIds != null && operationFilter.DefaultFilterSettings.FarmGroupIds.Any())))
                    {
                        operationThirdsQuery += " AND (FL.FarmGroupId IN (SELECT Id FROM @FarmGroupIds) OR PV.ExternalThird.FarmGroupId IN (SELECT Id FROM @FarmGroupIds)) ";
                    }
                    operationThirdsQuery += " ORDER BY T.Name;";

                    try
                    {
                        using (SqlCommand operationThirdCommand = connect.CreateSqlCommand(operationThirdsQuery))
                        {
                            operationThirdCommand.Parameters.Clear();
                            operationThirdCommand.Parameters.Add(SqlQueryService.CreateGuidTableParameter("@OperationIds", operations.Select(it => it.Id)));

                            if ((operationFilter.FilterInfoLevels.HasFlag(FilterInfoLevels.SyncOnly) && operationFilter.SyncFilter.FarmGroupIds != null && operationFilter.SyncFilter.FarmGroupIds.Any()))
                            {
                                operationThirdCommand.Parameters.Add(SqlQueryService.CreateGuidTableParameter("@FarmGroupIds", operationFilter.SyncFilter.FarmGroupIds));
                            }
                            else if (operationFilter != null && operationFilter.DefaultFilterSettings != null &&
                        operationFilter.DefaultFilterSettings.FarmGroupIds != null && operationFilter.DefaultFilterSettings.FarmGroupIds.Count > 0)
                            {
                                operationThirdCommand.Parameters.Add(SqlQueryService.CreateGuidTableParameter("@FarmGroupIds", operationFilter.DefaultFilterSettings.FarmGroupIds));
                            }
                            operationThirdCommand.Parameters.Add(SqlQueryService.CreateDomainIdParameter());

                            using (var reader = operationThirdCommand.ExecuteReader())
                            {
                                while (reader.Read())
                                {
                                    Guid operationId = SqlQueryService.GetGuidFromDataReader(reader, "OperationId");
                                    if (!operationThirdsByOperationId.ContainsKey(operationId))
                                    {
                                        operationThirdsByOperationId.Add(operationId,
                                            new OperationThirdCollection
                                            {
                                                new OperationThird() 
                                                {
                                                    Id = SqlQueryService.GetGuidFromDataReader(reader, "ThirdId"),
                                                    Name = SqlQueryService.GetStringFromDataReader(reader, "Name")
                                                }
                                            });
                                    }
                                    else
                                    {
                                        operationThirdsByOperationId[operationId].Add(new OperationThird()
                                        {
                                            Id = SqlQueryService.GetGuidFromDataReader(reader, "ThirdId"),
                                            Name = SqlQueryService.GetStringFromDataReader(reader, "Name")
                                        });
                                    }
                                }
                            }
                        }
                    }
                    catch (SqlException ex)
                    {
                        new SqlDataExceptionHandlerOperation().Analyze(ex, businessResult);
                        return null;
                    }
                }

                if (businessResult.HasViolations())
                {
                    return null;
                }

                // Supply kinds are loaded in every mode. Their display name comes from a resource
                // lookup on SK.NameResourceId built by SqlQueryService, and the list is sorted by
                // that name.
                string operationSupplKindsQuery = @"SELECT
                                                                        OPSK.OperationId as OperationId,
                                                                        OPSK.SupplyKindId,
                                                                    " + SqlQueryService.GetResourceStringFromTarget("SK.NameResourceId", "Name") + @"
                                                                    FROM
                                                                        PV.Operation_SupplyKind OPSK
                                                                    INNER JOIN PV_System.SupplyKind SK ON (SK.Id = OPSK.SupplyKindId)
                                                                    WHERE OPSK.OperationId IN (SELECT Id FROM @OperationIds) AND OPSK.DomainId = @DomainId                                                                            
                                                                    ORDER BY Name;";

                try
                {
                    using (SqlCommand command = connect.CreateSqlCommand(operationSupplKindsQuery))
                    {
                        command.Parameters.Clear();
                        command.Parameters.Add(SqlQueryService.CreateGuidTableParameter("@OperationIds", operations.Select(it => it.Id)));
                        command.Parameters.Add(SqlQueryService.CreateDomainIdParameter());

                        using (var reader = command.ExecuteReader())
                        {
                            while (reader.Read())
                            {
                                Guid operationId = SqlQueryService.GetGuidFromDataReader(reader, "OperationId");
                                if (!operationSupplyKindsByOperationId.ContainsKey(operationId))
                                {
                                    operationSupplyKindsByOperationId.Add(operationId,
                                        new OperationSupplyKindCollection
                                        {
                                            new OperationSupplyKind() 
                                            { 
                                                Id = SqlQueryService.GetIntFromDataReader(reader, "SupplyKindId"),
                                                Name = SqlQueryService.GetStringFromDataReader(reader, "Name")
                                            }
                                        });
                                }
                                else
                                {
                                    operationSupplyKindsByOperationId[operationId].Add(new OperationSupplyKind()
                                    {
                                        Id = SqlQueryService.GetIntFromDataReader(reader, "SupplyKindId"),
                                        Name = SqlQueryService.GetStringFromDataReader(reader, "Name")
                                    });
                                }
                            }
                        }
                    }
                }
                catch (SqlException ex)
                {
                    new SqlDataExceptionHandlerOperation().Analyze(ex, businessResult);
                    return null;
                }

                // Each operation first gets empty collections. After a successful load none of the
                // three link lists is null, even for an operation with no links.
                foreach (var operation in operations)
                {
                    operation.OperationThirds = new OperationThirdCollection();
                    operation.OperationSupplyKinds = new OperationSupplyKindCollection();
                    operation.OperationEquipments = new OperationEquipmentCollection();

                    if (operationSupplyKindsByOperationId.ContainsKey(operation.Id))
                    {
                        operation.OperationSupplyKinds = operationSupplyKindsByOperationId[operation.Id];
                    }
                    if (operationEquipmentsByOperationId.ContainsKey(operation.Id))
                    {
                        operation.OperationEquipments = operationEquipmentsByOperationId[operation.Id];
                    }
                    if (operationThirdsByOperationId.ContainsKey(operation.Id))
                    {
                        operation.OperationThirds = operationThirdsByOperationId[operation.Id];
                    }
                }
            }
            finally
            {
                // Disposes only a connection this method opened.
                if (isOpenConnect)
                {
                    connect.Dispose();
                }
            }

            return operations;
        }

        /// <summary>
        /// Updates each non-null operation, its aspect and its links in one RequiresNew
        /// transaction. Links are replaced by a delete followed by an insert. Equipment and third
        /// deletes are limited to the filter's farm groups when any are given. Sync updates with
        /// LoadAspect also write AspectId and, once the transaction has committed, delete the
        /// aspects that are no longer referenced. Example: aspects {A1, A2} before and {A1, A3}
        /// after deletes A2.
        /// </summary>
        public void UpdateOperations(OperationFilter operationFilter, OperationCollection operations, BusinessResult businessResult)
        {
            ParameterHelper.CheckNullParameter(operations, "operations");
            ParameterHelper.CheckNullParameter(operationFilter, "operationFilter");
            SyncSqlQueryService.CheckSyncNullParameter(operationFilter.FilterInfoLevels.HasFlag(FilterInfoLevels.SyncOnly));

            Dictionary<Guid, decimal> unitConversions = null;
            Guid drenchVolumeUnitId = Guid.Empty;
            Unit fieldUnit = null;
            HashSet<Guid> apectIdsBeforeUpdate = null;
            // isSynchro requires FilterInfoLevels equal to SyncOnly and a sync filter asking for
            // aspects. It switches both the query text and the parameter set, and turns on the
            // aspect cleanup.
            bool isSynchro = operationFilter.FilterInfoLevels == FilterInfoLevels.SyncOnly && operationFilter != null && operationFilter.SyncFilter != null && operationFilter.SyncFilter.LoadAspect;
            if (businessResult == null)
            {
                businessResult = new BusinessResult();
            }

            using (TransactionScope tscope = TransactionScopeHelper.GetNewTransactionScope(TransactionScopeOption.RequiresNew))
            {
                using (Progiciel.Data.Connect connect = new Progiciel.Data.Connect())
                {
                    connect.Open();
                    if (isSynchro)
                    {
                        // Snapshot of the aspect ids the stored rows point to, taken before any
                        // update so that the cleanup can compare old and new ids.
                        apectIdsBeforeUpdate = new HashSet<Guid>(OperationRuleService.GetOperationAspectIds(operations.Select(item => item.Id).ToHashSet(), SqlQueryService.GetCurrentDomainId(true), connect, businessResult).Select(item => item.Item2));
                    }
                    // Aspects are written for every operation through AspectDalService, in sync
                    // and non-sync updates alike, before the operation rows.
                    new AspectDalService(SyncConcept.Operation).UpdateAspects(false, new AspectCollection(operations.Select(item => item.Aspect)), connect, businessResult);
                    
                    if (operationFilter != null && operationFilter.UnitConversionMode == UnitConversionMode.ReferenceOnly)
                    {
                        BusinessResult childBusinessResult;
                        fieldUnit = LoadUnitService.LoadPlotKindSurfaceUnit(PlotKindSurfaceUnitType.ParcelUnit, connect, out childBusinessResult);
                        businessResult.Merge(childBusinessResult);
                        if (!businessResult.HasViolations())
                        {
                            unitConversions = CommonUnitRuleDalService.GetUnitConversions(UnitUsageKinds.OperationAndProduct, connect, businessResult);
                            drenchVolumeUnitId = UnitSettingsDalService.Load(connect, businessResult).SprayVolumeUnitId;
                        }
                    }
                    // Stops before any row update when the aspect write or the unit loads left a
                    // violation.
                    if (businessResult.HasViolations())
                    {
                        return;
                    }
                    // Built once for the batch. FixUpdateOperationCommandParameters must receive
                    // the same isSynchro, so that @AspectId is bound exactly when the query uses
                    // it.
                    string updateOperationQuery = BuildUpdateOperationQuery(isSynchro);
                    foreach (var operation in operations.Where(item => item != null))
                    {
                        try
                        {
                            using (SqlCommand command = connect.CreateSqlCommand(updateOperationQuery))
                            {
                                FixUpdateOperationCommandParameters(operationFilter, unitConversions, drenchVolumeUnitId, fieldUnit, isSynchro, operation, command);

                                SyncSqlQueryService.UseContextInQuery(SyncConcept, command);

                                SqlQueryService.ExecuteUpdateQuery(command, businessResult);

                                // Equipment and third links are rewritten only after a successful
                                // row update. A violation at any step returns, and the RequiresNew
                                // scope rolls back the whole batch.
                                if (businessResult.HasViolations())
                                {
                                    return;
                                }

                                // update des equipements de l'operation
                                UpdateOperationEquipments(operationFilter, connect, operation, businessResult);
                                if (businessResult.HasViolations())
                                {
                                    return;
                                }

                                // update des tiers de l'operation
                                UpdateOperationThirds(operationFilter, connect, operation, businessResult);
                                if (businessResult.HasViolations())
                                {
                                    return;
                                }
                                // update des types approvisoinnement de l'operation
                                string deleteQuery = "DELETE FROM PV.Operation_SupplyKind WHERE OperationId=@OperationId AND DomainId = @DomainId;";
                                // Supply-kind links are cleared for the operation in the domain
                                // with no farm-group restriction. They are rewritten only when the
                                // incoming list is non-empty, so an empty list removes them all.
                                using (SqlCommand deleteCommand = connect.CreateSqlCommand(deleteQuery))
                                {
                                    deleteCommand.Parameters.Add(SqlQueryService.CreateGuidParameter("@OperationId", operation.Id));
                                    deleteCommand.Parameters.Add(SqlQueryService.CreateDomainIdParameter());

                                    deleteCommand.ExecuteNonQuery();
                                }

                                if (operation.OperationSupplyKinds.IsNotNullOrEmpty())
                                {
                                    // Violations from this insert are not checked inside the loop.
                                    // The remaining operations are still processed, and the final
                                    // check then prevents the commit.
                                    AddOperationSupplyKinds(operation.Id, operation.OperationSupplyKinds, connect, businessResult);
                                }
                            }
                        }
                        catch (SqlException ex)
                        {
                            // A SqlException from any step of one operation is analysed against it
                            // and ends the loop; the violation it records prevents the commit.
                            new SqlDataExceptionHandlerOperation().Analyze(ex, operation, businessResult);
                            break;
                        }
                    }

                    if (!businessResult.HasViolations())
                    {
                        tscope.Complete();
                    }
                }
            }
            // This runs after the scope has been disposed, so the aspect deletion takes place
            // outside the update transaction. It runs only when no violation was recorded.
            if (!businessResult.HasViolations() && isSynchro)
            {
                AspectDalService.DeleteAspects(apectIdsBeforeUpdate.Except(operations.Select(item => item.Aspect.Id)).ToList(), null, businessResult);
            }
        }

        private static void FixUpdateOperationCommandParameters(OperationFilter operationFilter, Dictionary<Guid, decimal> unitConversions, Guid drenchVolumeUnitId, Unit fieldUnit, bool isSynchro, Operation operation, SqlCommand updateOperationsCommand)
        {
            updateOperationsCommand.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
            updateOperationsCommand.Parameters.Add(SqlQueryService.CreateGuidParameter("@OperationId", operation.Id));
            updateOperationsCommand.Parameters.Add(SqlQueryService.CreateNullableGuidParameter("@ZNTKindId", operation.ZNTKindId));
            updateOperationsCommand.Parameters.Add(SqlQueryService.CreateIntParameter("@OperationKindId", operation.OperationKindId));
            updateOperationsCommand.Parameters.Add(SqlQueryService.CreateNullableGuidParameter("@NationalId", operation.NationalId));
            updateOperationsCommand.Parameters.Add(SqlQueryService.CreateNullableGuidParameter("@SPEKindId", operation.SPEKindId));
            updateOperationsCommand.Parameters.Add(SqlQueryService.CreateNullableGuidParameter("@MotivationId", operation.MotivationId));
            updateOperationsCommand.Parameters.Add(SqlQueryService.CreateNullableGuidParameter("@BurryingModeId", operation.BurryingModeId));
            updateOperationsCommand.Parameters.Add(SqlQueryService.CreateNullableGuidParameter("@BurryingDelayId", operation.BurryingDelayId));
            updateOperationsCommand.Parameters.Add(SqlQueryService.CreateStringParameter("@Name", operation.Name, false));
            updateOperationsCommand.Parameters.Add(SqlQueryService.CreateIntParameter("@Order", operation.Order));
            updateOperationsCommand.Parameters.Add(SqlQueryService.CreateIntParameter("@IsVisible", (int)operation.IsVisible));
            updateOperationsCommand.Parameters.Add(SqlQueryService.CreateIntParameter("@DisplayTarget", (int)operation.DisplayTarget));
            updateOperationsCommand.Parameters.Add(SqlQueryService.CreateIntParameter("@DisplayDrenchVolume", (int)operation.DisplayDrenchVolume));
            updateOperationsCommand.Parameters.Add(SqlQueryService.CreateIntParameter("@DisplayPMG", (int)operation.DisplayPMG));
            updateOperationsCommand.Parameters.Add(SqlQueryService.CreateIntParameter("@IsHarvestVisible", (int)operation.IsHarvestVisible));
            updateOperationsCommand.Parameters.Add(SqlQueryService.CreateStringParameter("@Code", operation.Code, false));
            updateOperationsCommand.Parameters.Add(SqlQueryService.CreateStringParameter("@CodeEventKind", operation.CodeEventKind, false));
            updateOperationsCommand.Parameters.Add(SqlQueryService.CreateIntParameter("@IsFertilizerQuantityVisible", (int)operation.IsFertilizerQuantityVisible));
            updateOperationsCommand.Parameters.Add(SqlQueryService.CreateGuidParameter("@PMGDensityUnitId", operation.PMGandDensityUnitId));
            updateOperationsCommand.Parameters.Add(SqlQueryService.CreateStringParameter("@SiexCode", operation.SiexCode, false));
            updateOperationsCommand.Parameters.Add(SqlQueryService.CreateNullableIntParameter("@FunctionnalRightId", operation.FunctionnalRightId));
            updateOperationsCommand.Parameters.Add(SqlQueryService.CreateNullableSmallIntParameter("@WaterOriginId", operation.WaterOriginId));
            updateOperationsCommand.Parameters.Add(SqlQueryService.CreateNullableSmallIntParameter("@RenewableEnergyId", operation.RenewableEnergyId));
            if (operationFilter != null && operationFilter.UnitConversionMode == UnitConversionMode.ReferenceOnly)
            {
                // As in the insert path, a missing parcel unit falls back to a conversion of one.
                updateOperationsCommand.Parameters.Add(SqlQueryService.CreateDecimalParameter("@DrenchVolume", CommonUnitRuleDalService.ConvertToReferenceUnit(drenchVolumeUnitId, operation.DrenchVolume, unitConversions) / (fieldUnit != null ? fieldUnit.Conversion : decimal.One)));
            }
            else
            {
                updateOperationsCommand.Parameters.Add(SqlQueryService.CreateDecimalParameter("@DrenchVolume", operation.DrenchVolume));
            }
            updateOperationsCommand.Parameters.Add(SqlQueryService.CreateSmallIntParameter("@DisplayBatchNumber", operation.DisplayBatchNumber));
            updateOperationsCommand.Parameters.Add(SqlQueryService.CreateBoolParameter("@IsDepreciable", operation.IsDepreciable));
            updateOperationsCommand.Parameters.Add(SqlQueryService.CreateBoolParameter("@DirectSowing", operation.DirectSowing));
            updateOperationsCommand.Parameters.Add(SqlQueryService.CreateBoolParameter("@IsPostTreatment", operation.IsPostTreatment));
            if (isSynchro)
            {
                updateOperationsCommand.Parameters.Add(SqlQueryService.CreateGuidParameter("@AspectId", operation.Aspect.Id));
            }
        }

        private static string BuildUpdateOperationQuery(bool isSynchro)
        {
            // The SET list ends without a trailing comma, so that the optional AspectId assignment
            // can be appended with its own leading comma.
            string query = @"
UPDATE PV.Operation
SET 
    ZNTKindId = @ZNTKindId,
    OperationKindId = @OperationKindId,
    NationalId = @NationalId,
    SPEKindId = @SPEKindId,
    MotivationId = @MotivationId,
    BurryingModeId = @BurryingModeId,
    BurryingDelayId = @BurryingDelayId,
    Name = @Name,
    OperationOrder = @Order,
    IsVisible = @IsVisible,
    DisplayTarget = @DisplayTarget,
    DisplayDrenchVolume = @DisplayDrenchVolume,
    DisplayPMG = @DisplayPMG,
    IsHarvestVisible = @IsHarvestVisible,
    Code = @Code,
    CodeEventKind = @CodeEventKind,
    IsFertilizerQuantityVisible = @IsFertilizerQuantityVisible,
    PMGDensityUnitId = @PMGDensityUnitId,
    DrenchVolume = @DrenchVolume,
    DisplayBatchNumber = @DisplayBatchNumber,
    IsDepreciable = @IsDepreciable,
    SiexCode = @SiexCode,
    FunctionnalRightId = @FunctionnalRightId,
    WaterOriginId = @WaterOriginId,
    RenewableEnergyId = @RenewableEnergyId,
    DirectSowing = @DirectSowing,
    IsPostTreatment = @IsPostTreatment
";

            if (isSynchro)
            {
                query += ", AspectId = @AspectId ";
            }

            // Matches on both id and domain, so a row with the same id in another domain is not
            // touched.
            query += " WHERE Id = @OperationId AND DomainId = @DomainId;";

            return query;
        }

        /// <summary>
        /// Replaces the third links of one operation: deletes the existing ones, then inserts the
        /// incoming list through AddOperationThirds when it is non-empty. With farm groups in the
        /// filter, only links to thirds of those groups are deleted. Example: links to T1 of group
        /// G1 and T2 of group G2, with filter {G1}, lose only T1 before the insert. A SqlException
        /// from the delete reaches the caller's catch.
        /// </summary>
        private void UpdateOperationThirds(OperationFilter operationFilter, Progiciel.Data.Connect connect, Operation operation, BusinessResult businessResult)
        {
            if (businessResult == null)
            {
                businessResult = new BusinessResult();
            }
            // suppression de tous les tiers de l'opération
            string deleteQuery = @"DELETE PV.Operation_Third
                                        FROM PV.Operation_Third 
                                        INNER JOIN PV.Third ON (PV.Third.Id = PV.Operation_Third.ThirdId AND PV.Third.DomainId = PV.Operation_Third.DomainId)
                                        LEFT OUTER JOIN PV.FarmLabor ON (PV.Third.Id = PV.FarmLabor.FarmLaborId AND PV.FarmLabor.DomainId = PV.Third.DomainId)
                                        LEFT OUTER JOIN PV.ExternalThird ON (PV.Third.Id = PV.ExternalThird.ExternalThirdId AND PV.Third.DomainId = PV.ExternalThird.DomainId)
                                        WHERE PV.Operation_Third.OperationId=@OperationId AND PV.Operation_Third.DomainId = @DomainId ";
            if (((operationFilter.FilterInfoLevels.HasFlag(FilterInfoLevels.SyncOnly) && operationFilter.SyncFilter.FarmGroupIds != null && operationFilter.SyncFilter.FarmGroupIds.Any()) ||
                (operationFilter != null && operationFilter.DefaultFilterSettings != null && operationFilter.DefaultFilterSettings.FarmGroupIds != null && operationFilter.DefaultFilterSettings.FarmGroupIds.Any())))
            {
                deleteQuery += " AND (PV.FarmLabor.FarmGroupId IN (SELECT Id FROM @FarmGroupIds) OR PV.ExternalThird.FarmGroupId IN (SELECT Id FROM @FarmGroupIds)) ";
            }
            deleteQuery += ";";
            
            using (SqlCommand deleteCommand = connect.CreateSqlCommand(deleteQuery))
            {
                deleteCommand.Parameters.Clear();
                deleteCommand.Parameters.Add(SqlQueryService.CreateGuidParameter("@OperationId", operation.Id));
                if ((operationFilter.FilterInfoLevels.HasFlag(FilterInfoLevels.SyncOnly) && operationFilter.SyncFilter.FarmGroupIds != null && operationFilter.SyncFilter.FarmGroupIds.Any()))
                {
                    deleteCommand.Parameters.Add(SqlQueryService.CreateGuidTableParameter("@FarmGroupIds", operationFilter.SyncFilter.FarmGroupIds));
                }
                else if (operationFilter != null && operationFilter.DefaultFilterSettings != null &&
                        operationFilter.DefaultFilterSettings.FarmGroupIds != null && operationFilter.DefaultFilterSettings.FarmGroupIds.Count > 0)
                {
                    deleteCommand.Parameters.Add(SqlQueryService.CreateGuidTableParameter("@FarmGroupIds", operationFilter.DefaultFilterSettings.FarmGroupIds));
                }
                deleteCommand.Parameters.Add(SqlQueryService.CreateDomainIdParameter());

                deleteCommand.ExecuteNonQuery();
            }
            if (operation.OperationThirds != null && operation.OperationThirds.Count > 0)
            {
                AddOperationThirds(operation.Id, operation.OperationThirds, connect, businessResult);
            }
        }

        /// <summary>
        /// Same replacement scheme for equipment, but the farm group is read from the equipment row
        /// itself. Only links to equipment of the listed groups are deleted before
        /// AddOperationEquipments reinserts the incoming list.
        /// </summary>
        private void UpdateOperationEquipments(OperationFilter operationFilter, Progiciel.Data.Connect connect, Operation operation, BusinessResult businessResult)
        {
            if (businessResult == null)
            {
                businessResult = new BusinessResult();
            }
            // suppression de tous les équipements de l'opération
            string deleteQuery = @"DELETE PV.Operation_Equipment
                                            FROM PV.Operation_Equipment
                                            INNER JOIN  PV.Equipment ON ( PV.Equipment.Id = PV.Operation_Equipment.EquipmentId AND  PV.Equipment.DomainId=PV.Operation_Equipment.DomainId )
                                            WHERE PV.Operation_Equipment.OperationId=@OperationId 
                                            AND PV.Operation_Equipment.DomainId = @DomainId";
            if (((operationFilter.FilterInfoLevels.HasFlag(FilterInfoLevels.SyncOnly) && operationFilter.SyncFilter.FarmGroupIds != null && operationFilter.SyncFilter.FarmGroupIds.Any()) ||
                (operationFilter != null && operationFilter.DefaultFilterSettings != null && operationFilter.DefaultFilterSettings.FarmGroupIds != null && operationFilter.DefaultFilterSettings.FarmGroupIds.Any())))
            {
                deleteQuery += " AND PV.Equipment.FarmGroupId IN (SELECT Id FROM @FarmGroupIds);";
            }

            using (SqlCommand deleteCommand = connect.CreateSqlCommand(deleteQuery))
            {
                deleteCommand.Parameters.Clear();
                deleteCommand.Parameters.Add(SqlQueryService.CreateGuidParameter("@OperationId", operation.Id));
                if ((operationFilter.FilterInfoLevels.HasFlag(FilterInfoLevels.SyncOnly) && operationFilter.SyncFilter.FarmGroupIds != null && operationFilter.SyncFilter.FarmGroupIds.Any()))
                {
                    deleteCommand.Parameters.Add(SqlQueryService.CreateGuidTableParameter("@FarmGroupIds", operationFilter.SyncFilter.FarmGroupIds));
                }
                else if (operationFilter != null && operationFilter.DefaultFilterSettings != null && 
                        operationFilter.DefaultFilterSettings.FarmGroupIds != null && operationFilter.DefaultFilterSettings.FarmGroupIds.Count > 0)
                {
                    deleteCommand.Parameters.Add(SqlQueryService.CreateGuidTableParameter("@FarmGroupIds", operationFilter.DefaultFilterSettings.FarmGroupIds));
                }
                deleteCommand.Parameters.Add(SqlQueryService.CreateDomainIdParameter());

                deleteCommand.ExecuteNonQuery();
            }
            if (operation.OperationEquipments != null && operation.OperationEquipments.Count > 0)
            {
                // The reinsertion uses the same connection and joins the ambient transaction of
                // UpdateOperations.
                AddOperationEquipments(operation.Id, operation.OperationEquipments, connect, businessResult);
            }
        }

        /// <summary>
        /// Deletes or hides the given operations in one RequiresNew transaction. Ids found in the
        /// Lanlavik domain are removed from the caller's list, which is modified in place. They are
        /// deleted there only when no operation refers to them through NationalId. The remaining
        /// ids are hidden when an action or an equipment maintenance uses them. The unused ones
        /// lose their links, prices and printing references before the row itself is deleted.
        /// </summary>
        public void DeleteOperations(OperationFilter operationFilter, List<Guid> operationIds, BusinessResult businessResult)
        {
            ParameterHelper.CheckNullParameter(operationIds, "operationIds");
            ParameterHelper.CheckNullParameter(operationFilter, "operationFilter");
            SyncSqlQueryService.CheckSyncNullParameter(operationFilter.FilterInfoLevels.HasFlag(FilterInfoLevels.SyncOnly));

            // voir si les opérations suppr par synchro ne sont pas utilisées dans les travaux

            List<Guid> nationalOperationIds = null;
            List<Guid> usedOperationIds = null;

            if (businessResult == null)
            {
                businessResult = new BusinessResult();
            }
            // An empty list returns before any connection is opened, leaving businessResult
            // untouched.
            if (operationIds.IsEmpty())
            {
                return;
            }

            using (TransactionScope tscope = TransactionScopeHelper.GetNewTransactionScope(TransactionScopeOption.RequiresNew))
            {
                try
                {
                    using (Progiciel.Data.Connect connect = new Progiciel.Data.Connect())
                    {
                        connect.Open();

                        // récupèrer les id des opérations nationales à supprimer
                        //une opération, présente dans le domaine national ne peut être supprimée par une synchro 
                        string getNationalOperationIdsQuery = " SELECT Id, DomainId\r\n" +
                                                            "                                                            FROM PV.Operation\r\n" +
                                                            "                                                            WHERE (PV.Operation.DomainId = @DomainId OR PV.Operation.DomainId = @LanlavikDomainId)\r\n" +
                                                            "                                                            AND PV.Operation.Id IN (SELECT Id FROM @operationIds);";

                        // Reads which of the requested ids exist in the current or the Lanlavik
                        // domain. Rows of the Lanlavik domain are moved from operationIds into
                        // nationalOperationIds, ignoring duplicates.
                        using (SqlCommand getOperationIdsCommand = connect.CreateSqlCommand(getNationalOperationIdsQuery))
                        {
                            getOperationIdsCommand.Parameters.Clear();
                            getOperationIdsCommand.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
                            getOperationIdsCommand.Parameters.Add(SqlQueryService.CreateLanlavikDomainIdParameter("@LanlavikDomainId"));
                            getOperationIdsCommand.Parameters.Add(SqlQueryService.CreateGuidTableParameter("@operationIds", operationIds));

                            nationalOperationIds = new List<Guid>();

                            BusinessResult localBusinessResult;
                            using (SqlDataReader reader = getOperationIdsCommand.ExecuteReader())
                            {
                                while (reader.Read())
                                {
                                    int? domainId = SqlQueryService.GetIntFromDataReader(reader, "DomainId");
                                    Guid id = SqlQueryService.GetGuidFromDataReader(reader, "Id");
                                    // The Lanlavik domain is fetched again for each row and its
                                    // own result is discarded, so a failure there never reaches
                                    // businessResult.
                                    if (domainId == PVContextService.GetLanlavikDomain(out localBusinessResult))
                                    {
                                        if (!nationalOperationIds.Contains(id))
                                        {
                                            nationalOperationIds.Add(id);
                                        }
                                        if (operationIds.Contains(id))
                                        {
                                            operationIds.Remove(id);
                                        }
                                    }
                                }
                            }
                        }

                        List<Guid> nationalSupprOperationIdsWithLink = null;

                        // Only national ids that no operation points at through NationalId are
                        // deleted, and this check spans every domain because the query has no
                        // domain filter. Example: national N1 and N2, with a user operation linked
                        // to N2, deletes N1 and keeps N2.
                        if (nationalOperationIds.Any() != false)
                        {
                            //récupérer les operations du domaine national qui sont associèes à des operations HORS domain national
                            string getOperationIdAssocNatQuery = "SELECT NationalId\r\n" +
                                                                "                                                                FROM PV.Operation\r\n" +
                                                                "                                                                WHERE PV.Operation.NationalId IN (SELECT Id FROM @nationalOperationIds);";

                            using (SqlCommand getOperationIdAssocNatCommand = connect.CreateSqlCommand(getOperationIdAssocNatQuery))
                            {
                                getOperationIdAssocNatCommand.Parameters.Clear();
                                getOperationIdAssocNatCommand.Parameters.Add(SqlQueryService.CreateGuidTableParameter("@nationalOperationIds", nationalOperationIds));

                                nationalSupprOperationIdsWithLink = new List<Guid>();
                                using (SqlDataReader reader = getOperationIdAssocNatCommand.ExecuteReader())
                                {
                                    while (reader.Read())
                                    {
                                        Guid currentelem = SqlQueryService.GetGuidFromDataReader(reader, "NationalId");
                                        if (!nationalSupprOperationIdsWithLink.Contains(currentelem))
                                        {
                                            nationalSupprOperationIdsWithLink.Add(currentelem);
                                        }
                                    }
                                }
                            }

                            //lister les op nat sans  liaison avec op dépendants de HNat
                            List<Guid> operationIdsToDelete = nationalOperationIds.Except(nationalSupprOperationIdsWithLink).ToList();
                            if (operationIdsToDelete.Count > 0)
                            {
                                // National rows are deleted with the Lanlavik domain number passed
                                // explicitly.
                                DeleteOperationsInternal(operationIdsToDelete, SqlQueryService.GetLanlavikDomainId(connect), connect, businessResult);
                            }
                        }

                        // les opérations pour lesquels des liaisons existent (domaine national ET domaine propre à l'utilisateur)
                        if (operationIds.IsNotEmpty())
                        {
                            // recherche des opérations utilisées
                            string getUsedOperationsIdsQuery = @"
SELECT OperationId AS OperationId
FROM PV.Action
WHERE PV.Action.OperationId IN (SELECT Id FROM @operationIds)
AND PV.Action.DomainId = @DomainId

UNION

SELECT EM.OperationId AS OperationId
FROM PV.EquipmentMaintenance EM
INNER JOIN @OperationIds T ON EM.OperationId = T.Id AND EM.DomainId = @DomainId
WHERE EM.DomainId = @DomainId
;";
                            // Example: with remaining ids {L1, L2} and L1 referenced by an action,
                            // L1 is flagged and hidden while L2 loses its links and its row. UNION
                            // removes duplicates, so an id used by several actions or maintenance
                            // rows comes back once.
                            using (SqlCommand getOperationsIdCommand = connect.CreateSqlCommand(getUsedOperationsIdsQuery))
                            {
                                getOperationsIdCommand.Parameters.Clear();
                                getOperationsIdCommand.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
                                getOperationsIdCommand.Parameters.Add(SqlQueryService.CreateGuidTableParameter("@operationIds", operationIds));

                                usedOperationIds = new List<Guid>();
                                using (SqlDataReader reader = getOperationsIdCommand.ExecuteReader())
                                {
                                    while (reader.Read())
                                    {
                                        Operation operation = new Operation() { Id = SqlQueryService.GetGuidFromDataReader(reader, "OperationId") };
                                        // One UsingError is attached per returned id, to a
                                        // placeholder operation carrying only the id. This is the
                                        // violation kind the final commit test ignores.
                                        businessResult.EntitiesRef[operation].Violations.Add(BusinessErrorKindsPV.EntityRef.UsingError);
                                        if (!usedOperationIds.Contains(operation.Id))
                                        {
                                            usedOperationIds.Add(operation.Id);
                                        }
                                    }
                                }

                                // masquage des opérations utilisées
                                if (usedOperationIds.Count > 0)
                                {
                                    // Used operations stay in place but get IsVisible 0, tagged
                                    // with the sync concept like the other writes.
                                    string hideUsedOperationQuery = @"UPDATE PV.Operation
                                                                        SET PV.Operation.IsVisible = 0
                                                                        WHERE PV.Operation.Id IN (SELECT Id FROM @usedOperations)
                                                                        AND PV.Operation.DomainId = @DomainId;";

                                    using (SqlCommand hideUsedOperationCommand = connect.CreateSqlCommand(hideUsedOperationQuery))
                                    {
                                        hideUsedOperationCommand.Parameters.Clear();
                                        hideUsedOperationCommand.Parameters.Add(SqlQueryService.CreateGuidTableParameter("@usedOperations", usedOperationIds));
                                        hideUsedOperationCommand.Parameters.Add(SqlQueryService.CreateDomainIdParameter());

                                        SyncSqlQueryService.UseContextInQuery(SyncConcept, hideUsedOperationCommand);
                                        hideUsedOperationCommand.ExecuteNonQuery();
                                    }
                                }

                                //récupérer les ids des opérations non utilisées pour suppr les liaisons
                                List<Guid> unusedOperationIds = operationIds.Except(usedOperationIds).ToList();

                                // Unused ids are cleaned in this order: equipment, third and
                                // supply-kind links, then prices, then printing settings detached
                                // by setting their OperationId to NULL. The operation rows go
                                // last.
                                if (unusedOperationIds.Count > 0)
                                {
                                    //suppression des équipements
                                    using (SqlCommand operationEquipmentsCommand = connect.CreateSqlCommand("DELETE Operation_Equipment \r\n" +
                                                                                                                                             "                                                                                            FROM PV.Operation_Equipment \r\n" +
                                                                                                                                             "                                                                                            WHERE PV.Operation_Equipment.OperationId IN (SELECT Id FROM @unusedOperationsList)\r\n" +
                                                                                                                                             "                                                                                            AND PV.Operation_Equipment.DomainId = @DomainId;"))
                                    {
                                        operationEquipmentsCommand.Parameters.Clear();
                                        operationEquipmentsCommand.Parameters.Add(SqlQueryService.CreateGuidTableParameter("@unusedOperationsList", unusedOperationIds));
                                        operationEquipmentsCommand.Parameters.Add(SqlQueryService.CreateDomainIdParameter());

                                        operationEquipmentsCommand.ExecuteNonQuery();
                                    }

                                    //suppression des tiers
                                    using (SqlCommand operationThirdsCommand = connect.CreateSqlCommand("DELETE Operation_Third\r\n" +
                                                                                                                                    "                                                                                            FROM PV.Operation_Third\r\n" +
                                                                                                                                    "                                                                                            WHERE PV.Operation_Third.OperationId IN (SELECT Id FROM @unusedOperationsList)\r\n" +
                                                                                                                                    "                                                                                            AND PV.Operation_Third.DomainId = @DomainId;"))
                                    {
                                        operationThirdsCommand.Parameters.Clear();
                                        operationThirdsCommand.Parameters.Add(SqlQueryService.CreateGuidTableParameter("@unusedOperationsList", unusedOperationIds));
                                        operationThirdsCommand.Parameters.Add(SqlQueryService.CreateDomainIdParameter());

                                        operationThirdsCommand.ExecuteNonQuery();
                                    }

                                    //suppression des typesd'appro
                                    using (SqlCommand operationThirdsCommand = connect.CreateSqlCommand("DELETE Operation_SupplyKind \r\n" +
                                                                                                                                     "                                                                                            FROM PV.Operation_SupplyKind\r\n" +
                                                                                                                                     "                                                                                            WHERE PV.Operation_SupplyKind.OperationId IN (SELECT Id FROM @unusedOperationsList)\r\n" +
                                                                                                                                     "                                                                                            AND PV.Operation_SupplyKind.DomainId = @DomainId;"))
                                    {
                                        operationThirdsCommand.Parameters.Clear();
                                        operationThirdsCommand.Parameters.Add(SqlQueryService.CreateGuidTableParameter("@unusedOperationsList", unusedOperationIds));
                                        operationThirdsCommand.Parameters.Add(SqlQueryService.CreateDomainIdParameter());

                                        operationThirdsCommand.ExecuteNonQuery();
                                    }

                                    //suppression des prix
                                    using (SqlCommand operationThirdsCommand = connect.CreateSqlCommand("DELETE OperationPrice \r\n" +
                                                                                                                                     "                                                                                            FROM PV.OperationPrice\r\n" +
                                                                                                                                     "                                                                                            WHERE PV.OperationPrice.OperationId IN (SELECT Id FROM @unusedOperationsList)\r\n" +
                                                                                                                                     "                                                                                            AND PV.OperationPrice.DomainId = @DomainId;"))
                                    {
                                        operationThirdsCommand.Parameters.Clear();
                                        operationThirdsCommand.Parameters.Add(SqlQueryService.CreateGuidTableParameter("@unusedOperationsList", unusedOperationIds));
                                        operationThirdsCommand.Parameters.Add(SqlQueryService.CreateDomainIdParameter());

                                        operationThirdsCommand.ExecuteNonQuery();
                                    }

                                    //détachement des paramètres d'impression des travaux en cours
                                    using (SqlCommand operationThirdsCommand = connect.CreateSqlCommand("UPDATE PV.OngoingWorkPrintingSettings\r\n" +
                                                                                                                                     "                                                                                            SET OperationId = NULL\r\n" +
                                                                                                                                     "                                                                                            WHERE PV.OngoingWorkPrintingSettings.OperationId IN (SELECT Id FROM @unusedOperationsList)\r\n" +
                                                                                                                                     "                                                                                            AND PV.OngoingWorkPrintingSettings.DomainId = @DomainId;"))
                                    {
                                        operationThirdsCommand.Parameters.Clear();
                                        operationThirdsCommand.Parameters.Add(SqlQueryService.CreateGuidTableParameter("@unusedOperationsList", unusedOperationIds));
                                        operationThirdsCommand.Parameters.Add(SqlQueryService.CreateDomainIdParameter());

                                        operationThirdsCommand.ExecuteNonQuery();
                                    }

                                    // dans le cas par synchro les ids des opérations appartiennent au domaine national
                                    DeleteOperationsInternal(unusedOperationIds, SqlQueryService.GetCurrentDomainId(true), connect, businessResult);
                                }
                            }
                        }

                        // on ne complete que s'il n'y a aucune violation hors erreurs d'utilisation
                        if (businessResult.AllViolationsExcept(BusinessErrorKindsPV.EntityRef.UsingError).Count == 0)
                        {
                            // Commits when UsingError is the only violation kind recorded, so
                            // hiding used operations does not block the deletes that succeeded.
                            tscope.Complete();
                        }
                    }
                }
                catch (SqlException ex)
                {
                    // A SqlException anywhere is analysed and the scope is left without Complete,
                    // rolling back national deletes, hides and cleanups alike.
                    new SqlDataExceptionHandlerOperation().Analyze(ex, businessResult);
                    return;
                }
            }
        }

        /// <summary>
        /// Deletes the operation rows of an explicit domain together with their aspects. The aspect
        /// ids are read first, because they can no longer be found once the rows are gone. The
        /// aspects are then deleted through the session's connection, and the session is completed
        /// only while businessResult is successful.
        /// </summary>
        private static void DeleteOperationsInternal(IList<Guid> ids, int domainId, ConnectBase connect, BusinessResult businessResult)
        {
            using (DataAccessSession<SqlDataExceptionHandler<object>> session = new DataAccessSession<SqlDataExceptionHandler<object>>(connect, businessResult))
            {
                List<Guid> aspectIds = GetAspectIds(ids, domainId, session.Connection, businessResult);

                string deleteOperationQuery = @"DELETE Operation 
                                                        FROM PV.Operation 
                                                        WHERE PV.Operation.Id IN (SELECT Id FROM @OperationIds) AND PV.Operation.DomainId = @DomainId;";

                using (SqlCommand hideUsedOperationCommand = connect.CreateSqlCommand(deleteOperationQuery))
                {
                    hideUsedOperationCommand.Parameters.Clear();
                    hideUsedOperationCommand.Parameters.Add(SqlQueryService.CreateGuidTableParameter("@OperationIds", ids));
                    hideUsedOperationCommand.Parameters.Add(SqlQueryService.CreateIntParameter("@DomainId", domainId));

                    SyncSqlQueryService.UseContextInQuery(SyncConcept, hideUsedOperationCommand);
                    hideUsedOperationCommand.ExecuteNonQuery();
                    AspectDalService.DeleteAspects(aspectIds.ToList(), session.Connection as Progiciel.Data.Connect, businessResult);

                    if (businessResult.IsSuccess)
                    {
                        session.Complete();
                    }
                }
            }
        }

        /// <summary>
        /// Returns the AspectId of each given operation in the given domain, one entry per row, in
        /// reader order.
        /// </summary>
        private static List<Guid> GetAspectIds(IList<Guid> ids, int domainId, ConnectBase connect, BusinessResult businessResult)
        {
            List<Guid> result = new List<Guid>();
            // attention on s'appuie sur un domaine explicite dans ce cas (synchro des données nationales)
            using (DataAccessSession<SqlDataExceptionHandler<object>> session = new DataAccessSession<SqlDataExceptionHandler<object>>(connect, businessResult))
            {
                using (var command = session.CreateSqlCommand("SELECT AspectId FROM PV.Operation O WHERE O.Id IN (SELECT Id FROM @OperationIds) AND O.DomainId = @DomainId"))
                {
                    command.Parameters.Add(SqlQueryService.CreateGuidTableParameter("@operationIds", ids));
                    command.Parameters.Add(SqlQueryService.CreateIntParameter("@DomainId", domainId));

                    using (var reader = command.ExecuteReader())
                    {
                        while (reader.Read())
                        {
                            result.Add(SqlQueryService.GetGuidFromDataReader(reader, "AspectId"));
                        }
                    }
                }
                if (businessResult.IsSuccess)
                {
                    session.Complete();
                }
            }
            return result;
        }

        /// <summary>
        /// Add an operationEquipment 
        /// </summary>
        /// <param name="operationId">Id of operation</param>
        /// <param name="operationEquipments">list of operationEquipment to add</param>
        /// <param name="connect">Connection to reuse</param>
        /// <param name="businessResult"> </param>
        private void AddOperationEquipments(Guid operationId, OperationEquipmentCollection operationEquipments, Progiciel.Data.Connect connect, BusinessResult businessResult)
        {
            // Inserts one link row per non-null equipment. The Required scope joins the caller's
            // ambient transaction, and leaving it without Complete after a failure stops that
            // outer transaction from committing. Unlike the insert path of AddOperations, empty
            // equipment ids are not skipped. The first SqlException is analysed against the
            // equipment and ends the loop.
            ParameterHelper.CheckNullParameter(operationId, "operationId");
            ParameterHelper.CheckNullParameter(operationEquipments, "operationEquipments");
            ParameterHelper.CheckNullParameter(connect, "connect");
            if (businessResult == null)
            {
                businessResult = new BusinessResult();
            }
            
            using (TransactionScope tscope = TransactionScopeHelper.GetNewTransactionScope(TransactionScopeOption.Required))
            {
                string insertOperationEquipmentQuery = "INSERT INTO PV.Operation_Equipment(OperationId, EquipmentId,DomainId)\r\n" +
                                               "                                               VALUES (@OperationId, @EquipmentId, @DomainId);";

                foreach (OperationEquipment operationEquipment in operationEquipments)
                {
                    if (operationEquipment != null)
                    {
                        try
                        {
                            using (SqlCommand operationEquipmentCommand = connect.CreateSqlCommand(insertOperationEquipmentQuery))
                            {
                                operationEquipmentCommand.Parameters.Clear();
                                operationEquipmentCommand.Parameters.Add(SqlQueryService.CreateGuidParameter("@OperationId", operationId));
                                operationEquipmentCommand.Parameters.Add(SqlQueryService.CreateGuidParameter("@EquipmentId", operationEquipment.Id));
                                operationEquipmentCommand.Parameters.Add(SqlQueryService.CreateDomainIdParameter());

                                operationEquipmentCommand.ExecuteNonQuery();
                            }
                        }
                        catch (SqlException ex)
                        {
                            new SqlDataExceptionHandlerOperationEquipment().Analyze(ex, operationEquipment, businessResult);
                            break;
                        }
                    }
                }

                if (!businessResult.HasViolations())
                {
                    tscope.Complete();
                }
            }
        }

        /// <summary>
        /// Add an operationThird 
        /// </summary>
        /// <param name="operationId">Id of operation</param>
        /// <param name="operationThirds">list of operationThird to add</param>
        /// <param name="connect">Connection to reuse</param>
        /// <param name="businessResult"> </param>
        private void AddOperationThirds(Guid operationId, OperationThirdCollection operationThirds, Progiciel.Data.Connect connect, BusinessResult businessResult)
        {
            // Third links, with the same Required scope, null skipping and stop-at-first-error
            // rules as AddOperationEquipments.
            ParameterHelper.CheckNullParameter(operationId, "operationId");
            ParameterHelper.CheckNullParameter(operationThirds, "operationThirds");
            ParameterHelper.CheckNullParameter(connect, "connect");
            if (businessResult == null)
            {
                businessResult = new BusinessResult();
            }
            
            using (TransactionScope tscope = TransactionScopeHelper.GetNewTransactionScope(TransactionScopeOption.Required))
            {
                string insertOperationThirdQuery = @"INSERT INTO PV.Operation_Third (ThirdId, OperationId,DomainId)
                                                VALUES (@ThirdId, @OperationId, @DomainId);";

                foreach (OperationThird operationThird in operationThirds)
                {
                    if (operationThird != null)
                    {
                        try
                        {
                            using (SqlCommand operationThirdCommand = connect.CreateSqlCommand(insertOperationThirdQuery))
                            {
                                operationThirdCommand.Parameters.Clear();
                                operationThirdCommand.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
                                operationThirdCommand.Parameters.Add(SqlQueryService.CreateGuidParameter("@ThirdId", operationThird.Id));
                                operationThirdCommand.Parameters.Add(SqlQueryService.CreateGuidParameter("@OperationId", operationId));

                                operationThirdCommand.ExecuteNonQuery();
                            }
                        }
                        catch (SqlException ex)
                        {
                            new SqlDataExceptionHandlerOperationThird().Analyze(ex, operationThird, businessResult);
                            break;
                        }
                    }
                }

                if (!businessResult.HasViolations())
                {
                    tscope.Complete();
                }
            }

        }
        /// <summary>
        /// Add an operationSupplyKind 
        /// </summary>
        /// <param name="operationId">Id of operation</param>
        /// <param name="operationSupplyKinds">list of operationSupplyKind to add</param>
        /// <param name="connect">Connection to reuse</param>
        /// <param name="businessResult"> </param>
        public void AddOperationSupplyKinds(Guid operationId, OperationSupplyKindCollection operationSupplyKinds, Progiciel.Data.Connect connect, BusinessResult businessResult)
        {
            // Public variant for supply kinds with the same rules; errors are analysed by a
            // generic handler typed on OperationSupplyKind.
            ParameterHelper.CheckNullParameter(operationId, "operationId");
            ParameterHelper.CheckNullParameter(operationSupplyKinds, "operationSupplyKinds");
            ParameterHelper.CheckNullParameter(connect, "connect");
            if (businessResult == null)
            {
                businessResult = new BusinessResult();
            }
           
            using (TransactionScope tscope = TransactionScopeHelper.GetNewTransactionScope(TransactionScopeOption.Required))
            {
                string insertOperationSupplyKindQuery = @"INSERT INTO PV.Operation_SupplyKind(OperationId, SupplyKindId, DomainId)
                                                VALUES (@OperationId, @SupplyKindId, @DomainId);";

                foreach (Common.List.Operation.OperationSupplyKind operationSupplyKind in operationSupplyKinds)
                {
                    if (operationSupplyKind != null)
                    {
                        try
                        {
                            using (SqlCommand operationSupplykindCommand = connect.CreateSqlCommand(insertOperationSupplyKindQuery))
                            {
                                operationSupplykindCommand.Parameters.Clear();
                                operationSupplykindCommand.Parameters.Add(SqlQueryService.CreateGuidParameter("@OperationId", operationId));
                                operationSupplykindCommand.Parameters.Add(SqlQueryService.CreateIntParameter("@SupplyKindId", operationSupplyKind.Id));
                                operationSupplykindCommand.Parameters.Add(SqlQueryService.CreateDomainIdParameter());

                                operationSupplykindCommand.ExecuteNonQuery();
                            }
                        }
                        catch (SqlException ex)
                        {
                            new SqlDataExceptionHandler<Common.List.Operation.OperationSupplyKind>().Analyze(ex, operationSupplyKind, businessResult);
                            break;
                        }
                    }
                }

                if (!businessResult.HasViolations())
                {
                    tscope.Complete();
                }
            }
        }

        /// <summary>
        /// Return l'ordre de la dernière opération visible 
        /// </summary>
        /// <param name="isVisible">paramètre de visibilité</param>
        /// <param name="businessResult"></param>
        /// <returns>Renvoi l'ordre de la dernière opération visible</returns>
        private int? GetLastOperationOrder(int isVisible, BusinessResult businessResult)
        {
            // Highest OperationOrder among the domain's operations with the given visibility, read
            // on a connection of its own. MAX yields null when no row matches, and a SqlException
            // also returns null, so only businessResult tells the two apart.
            int? lastOperationOrder = null;
            ParameterHelper.CheckNullParameter(isVisible, "isVisible");
            if (businessResult == null)
            {
                businessResult = new BusinessResult();
            }

            using (Progiciel.Data.Connect connect = new Progiciel.Data.Connect())
            {
                connect.Open();
                string selectQuery = @"SELECT
                                                MAX(OperationOrder) AS LastOperationOrder
                                           FROM
                                                PV.Operation
                                           WHERE
                                                IsVisible = @IsVisible
                                                AND
                                                DomainId = @DomainId ;";

                try
                {
                    using (SqlCommand command = connect.CreateSqlCommand(selectQuery))
                    {
                        command.Parameters.Clear();
                        command.Parameters.Add(SqlQueryService.CreateIntParameter("@IsVisible", isVisible));
                        command.Parameters.Add(SqlQueryService.CreateDomainIdParameter());

                        using (SqlDataReader reader = command.ExecuteReader())
                        {
                            while (reader.Read())
                            {
                                lastOperationOrder = SqlQueryService.GetNullableIntFromDataReader(reader, "LastOperationOrder");
                            }
                        }
                    }
                }
                catch (SqlException ex)
                {
                    new SqlDataExceptionHandlerOperation().Analyze(ex, businessResult);
                    return null;
                }

            }
            return lastOperationOrder;
        }

        /// <summary>
        /// Récupère le nombre d'opérations visibles
        /// </summary>
        /// <param name="businessResult">Résultat métier</param>
        /// <returns>Renvoi le nombre d'opérations visibles</returns>
        private int? GetVisibleOperationsNumber(BusinessResult businessResult)
        {
            // Number of visible operations in the domain, read on a connection of its own. COUNT
            // returns 0 when there are none; null comes back only after a SqlException.
            int? visibleOperationsNumber = 0;

            if (businessResult == null)
            {
                businessResult = new BusinessResult();
            }
            using (Progiciel.Data.Connect connect = new Progiciel.Data.Connect())
            {
                connect.Open();
                string selectQuery = @"SELECT
                                                    COUNT(Id) AS VisibleOperationsNumber
                                               FROM
                                                    PV.Operation
                                               WHERE
                                                    IsVisible = 1
                                                    AND
                                                    DomainId = @DomainId ;";

                try
                {
                    using (SqlCommand command = connect.CreateSqlCommand(selectQuery))
                    {
                        command.Parameters.Clear();
                        command.Parameters.Add(SqlQueryService.CreateDomainIdParameter());

                        visibleOperationsNumber = 0;
                        using (SqlDataReader reader = command.ExecuteReader())
                        {
                            while (reader.Read())
                            {
                                visibleOperationsNumber = SqlQueryService.GetNullableIntFromDataReader(reader, "VisibleOperationsNumber");
                            }
                        }
                    }
                }
                catch (SqlException ex)
                {
                    new SqlDataExceptionHandlerOperation().Analyze(ex, businessResult);
                    return null;
                }

            }
            return visibleOperationsNumber;
        }

        /// <summary>
        /// Update operations order - hidden operations are placed after the last ordered operation
        /// </summary>
        public void UpdateOperationsOrder(BusinessResult businessResult)
        {
            // Takes the last visible order, or the last hidden one when no visible operation
            // exists, then gives each hidden operation the next number in turn. Example: a visible
            // maximum of 5 and hidden H1, H2 give 6 and 7. With no visible operation and hidden
            // orders 3 and 0, they become 4 and 5.
            List<Guid> operationIdsToUpdateOrder = new List<Guid>();
            if (businessResult == null)
            {
                businessResult = new BusinessResult();
            }
            int? lastOrder = GetLastOperationOrder((int)BoolEnumYesNo.Yes, businessResult);
            if (businessResult.HasViolations())
            {
                return;
            }
            if (lastOrder == null)
            {
                lastOrder = GetLastOperationOrder((int)BoolEnumYesNo.No, businessResult);
            }
            if (businessResult.HasViolations())
            {
                return;
            }

            // Renumbering runs in its own RequiresNew transaction. The starting order was read
            // earlier on separate connections, before the scope opened.
            using (TransactionScope tscope = TransactionScopeHelper.GetNewTransactionScope(TransactionScopeOption.RequiresNew))
            {
                using (Progiciel.Data.Connect connect = new Progiciel.Data.Connect())
                {
                    connect.Open();

                    string getsStatusZero = @"SELECT 
                                                            Id
                                                        FROM
                                                            PV.Operation
                                                        WHERE
                                                            DomainId = @DomainId
                                                            AND
                                                            IsVisible = 0 ;";
                    try
                    {
                        using (SqlCommand getsStatusZeroCommand = connect.CreateSqlCommand(getsStatusZero))
                        {
                            getsStatusZeroCommand.Parameters.Clear();
                            getsStatusZeroCommand.Parameters.Add(SqlQueryService.CreateDomainIdParameter());

                            using (SqlDataReader reader = getsStatusZeroCommand.ExecuteReader())
                            {
                                while (reader.Read())
                                {
                                    operationIdsToUpdateOrder.Add(SqlQueryService.GetGuidFromDataReader(reader, "Id"));
                                }
                            }
                        }
                    }
                    catch (SqlException ex)
                    {
                        new SqlDataExceptionHandlerOperation().Analyze(ex, businessResult);
                    }
                    if (businessResult.HasViolations())
                    {
                        return;
                    }

                    string updateOperationOrderQuery = @"UPDATE
                                                                    PV.Operation
                                                                SET 
                                                                    OperationOrder = @Order
                                                                WHERE
                                                                    Id = @OperationId
                                                                    AND
                                                                    DomainId = @DomainId;";

                    foreach (Guid operationId in operationIdsToUpdateOrder)
                    {
                        try
                        {
                            using (SqlCommand command = connect.CreateSqlCommand(updateOperationOrderQuery))
                            {
                                // A null lastOrder stays null here for every row, instead of being
                                // incremented.
                                lastOrder = lastOrder != null ? lastOrder + 1 : lastOrder;
                                command.Parameters.Clear();
                                command.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
                                command.Parameters.Add(SqlQueryService.CreateGuidParameter("@OperationId", operationId));
                                command.Parameters.Add(SqlQueryService.CreateIntParameter("@Order", lastOrder));

                                SyncSqlQueryService.UseContextInQuery(SyncConcept, command);

                                SqlQueryService.ExecuteUpdateQuery(command, businessResult);
                            }
                        }
                        catch (SqlException ex)
                        {
                            new SqlDataExceptionHandlerOperation().Analyze(ex, businessResult);
                            break;
                        }
                    }

                    if (!businessResult.HasViolations())
                    {
                        tscope.Complete();
                    }
                }
            }
        }

        /// <summary>
        /// Update operationKind & Surface kind for ContextSettings (PlotSettings) 
        /// </summary>
        /// <param name="plotSettings">Contains datas to perform update (kind)</param>
        /// <param name="level">The influenced level</param>
        /// <param name="isZNTManagedChanged">TRUE if value of zntManaged changed</param>
        /// <param name="isSPEManagedChanged">TRUE if value of speManaged changed</param>
        /// <param name="businessResult"> </param>
        public static void UpdateOperationsSurfaceKind(PlotSettings plotSettings, PVContextLevel level, bool isZNTManagedChanged, bool isSPEManagedChanged, BusinessResult businessResult)
        {
            // Sets ZNTKindId to NULL, and SPEKindId to the Lanlavik-domain SPE kind with the Other
            // code, on the matching operations of the current domain. A ZNT change selects every
            // treatment operation. An SPE change selects fertilisation operations whose SPE kind
            // code is one of the kinds now switched off. Both columns are set on every matched
            // row.
            ParameterHelper.CheckNullParameter(plotSettings, "plotSettings");
            ParameterHelper.CheckNullParameter(level, "level");
            ParameterHelper.CheckNullParameter(isZNTManagedChanged, "isZNTManagedChanged");
            ParameterHelper.CheckNullParameter(isSPEManagedChanged, "isSPEManagedChanged");
            List<string> speKinds = null;


            if (businessResult == null)
            {
                businessResult = new BusinessResult();
            }

            // Collects the codes of the SPE kinds whose managed flag is No. When the SPE setting
            // did not change, the list stays null and is never bound.
            if (isSPEManagedChanged)
            {
                speKinds = new List<string>();
                if (plotSettings.IsSPEManureManaged == (int)BoolEnumYesNo.No)
                {
                    speKinds.Add(EnumHelperPV.StringValuesOf(SPEKinds.Manure));
                }
                if (plotSettings.IsSPELiquidManureManaged == (int)BoolEnumYesNo.No)
                {
                    speKinds.Add(EnumHelperPV.StringValuesOf(SPEKinds.LiquidManure));
                }
                if (plotSettings.IsSPEOtherManaged == (int)BoolEnumYesNo.No)
                {
                    speKinds.Add(EnumHelperPV.StringValuesOf(SPEKinds.Other));
                }
            }

            // RequiresNew makes this single update commit independently of any caller transaction.
            using (TransactionScope tscope = TransactionScopeHelper.GetNewTransactionScope(TransactionScopeOption.RequiresNew))
            {
                using (Progiciel.Data.Connect connect = new Progiciel.Data.Connect())
                {
                    connect.Open();

                    string updateQuery = "UPDATE PV.Operation\r\n" +
                                                         "                                             SET \r\n" +
                                                         "                                                ZNTKindId = NULL,\r\n" +
                                                         "                                                SPEKindId = (   SELECT PV_System.SPEKind.Id\r\n" +
                                                         "                                                                FROM PV_System.SPEKind\r\n" +
                                                         "                                                                WHERE PV_System.SPEKind.DomainId = @LanlavikDomainId\r\n" +
                                                         "                                                                AND PV_System.SPEKind.Code = @Code)\r\n" +
                                                         "                                             WHERE ( ";
                    if (isZNTManagedChanged)
                    {
                        updateQuery += " OperationKindId = @OperationKindIdTreat ";
                        if (isSPEManagedChanged)
                        {
                            // With both changes the fertilisation condition is wrapped in
                            // parentheses and ORed with the treatment condition; the domain filter
                            // then binds to the whole condition.
                            updateQuery += " OR ( ";
                        }
                    }

                    if (isSPEManagedChanged)
                    {
                        updateQuery += " OperationKindId = @OperationKindIdFerti\r\n" +
                                                     "                                                  AND\r\n" +
                                                     "                                                  SPEKindId IN (SELECT PV_System.SPEKind.Id\r\n" +
                                                     "                                                                FROM PV_System.SPEKind\r\n" +
                                                     "                                                                WHERE PV_System.SPEKind.DomainId = @LanlavikDomainId \r\n" +
                                                     "                                                                AND PV_System.SPEKind.Code IN (@SPEKinds))";
                        if (isZNTManagedChanged)
                        {
                            updateQuery += " ) ";
                        }
                    }

                    // Example with both flags: WHERE ( OperationKindId = @OperationKindIdTreat OR
                    // ( fertilisation condition ) ) AND DomainId = @DomainId. With only one flag,
                    // that flag's condition alone sits inside the outer parentheses.
                    updateQuery += ") AND DomainId = @DomainId;";
                    // The Other code is inlined as a quoted literal by text replacement before the
                    // command is created, so @Code is never bound as a parameter.
                    updateQuery = updateQuery.Replace("@Code", "'" + EnumHelperPV.StringValueOf(SPEKindCode.Other).ToString(CultureInfo.InvariantCulture) + "'");

                    try
                    {
                        using (SqlCommand command = connect.CreateSqlCommand(updateQuery))
                        {
                            command.Parameters.Clear();
                            command.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
                            command.Parameters.Add(SqlQueryService.CreateLanlavikDomainIdParameter("@LanlavikDomainId"));
                            if (isZNTManagedChanged)
                            {
                                // Operation kind ids come from the string values of the
                                // OperationKinds members, parsed with the invariant culture.
                                command.Parameters.Add(SqlQueryService.CreateIntParameter("@OperationKindIdTreat", Convert.ToInt32(EnumHelperPV.StringValueOf(OperationKinds.Treatment), CultureInfo.InvariantCulture)));

                            }
                            if (isSPEManagedChanged)
                            {
                                command.Parameters.Add(SqlQueryService.CreateIntParameter("@OperationKindIdFerti", Convert.ToInt32(EnumHelperPV.StringValueOf(OperationKinds.Fertilisation), CultureInfo.InvariantCulture)));
                                // The command text is replaced by what CreateStringListParameter
                                // builds from the query and the SPE code list. This happens after
                                // the scalar parameters are added and before the sync context is
                                // applied.
                                command.CommandText = SqlQueryService.CreateStringListParameter(updateQuery, "@SPEKinds", speKinds);

                            }

                            SyncSqlQueryService.UseContextInQuery(SyncConcept, command);
                            command.ExecuteNonQuery();
                        }
                    }
                    catch (SqlException ex)
                    {
                        // The error is analysed without a rethrow; the violation it records keeps
                        // the scope from completing.
                        new SqlDataExceptionHandlerOperation().Analyze(ex, businessResult);
                    }

                    if (!businessResult.HasViolations())
                    {
                        tscope.Complete();
                    }
                }
            }
        }

        /// <summary>
        /// Returns true if there is at least one use of a "OperationKinds.grazing" operation in the domain.
        /// </summary>
        public static BusinessResult<bool> HaveAnyGrazingOperations()
        {
            // Counts the operations of the current domain whose national operation, in the
            // Lanlavik domain, has the fixed grazing name, and sets Value to true when at least
            // one exists. The match is on the national operation's Name text, so a renamed
            // national row no longer counts. The session is built from the result alone, with no
            // connection passed in.
            var businessResult = new BusinessResult<bool>();
            using (var session = new DataAccessSession<SqlDataExceptionHandlerOperation>(businessResult))
            {
                const string query = @"
SELECT CASE WHEN COUNT(O.Id) > 0 THEN 1 ELSE 0 END AS AnyGrazingOperations
FROM PV.Operation O
    INNER JOIN PV.Operation NatO ON NatO.Id = O.NationalId
WHERE O.DomainId = @DomainId
    AND NatO.DomainId = @LanlavikDomainId
    AND NatO.Name = @GrazingName;";

                using (var command = session.CreateSqlCommand(query))
                {
                    command.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
                    command.Parameters.Add(SqlQueryService.CreateLanlavikDomainIdParameter("@LanlavikDomainId"));

                    command.Parameters.Add(SqlQueryService.CreateStringParameter("@GrazingName", "Pâturage"));

                    using (var result = command.ExecuteScalar())
                    {
                        // The CASE in the query yields 1 or 0, so comparing with 1 gives the
                        // boolean.
                        businessResult.Value = result.CommandResultAsInt == 1;
                    }
                }
                if (!businessResult.HasViolations())
                {
                    session.Complete();
                }
            }
            return businessResult;
        }
    }
}
