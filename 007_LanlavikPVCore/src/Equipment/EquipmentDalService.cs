/*
 * Reads and writes equipment records and the rows that hang off them in the PV schema: support,
 * guidance, maintenances, repartitions, purchase data and the economic invalidation of the related
 * farm groups. Inserts and updates can convert Capacity into a reference unit before storing it,
 * and loads convert it back, so in that mode the stored number and the returned number are in
 * different units. Each write runs inside a data access session or transaction scope that is
 * completed only while the shared BusinessResult is still successful. Commands that change
 * equipment rows are tagged with the Equipment sync concept. Loads build their SQL text step by
 * step from the filter's mode, sync settings and rights before binding the matching parameters.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;
using Lanlavik.Data;
using Lanlavik.Data.SqlClient;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.DalTools;
using Lanlavik.PV.Common.BusinessFilter;
using Lanlavik.PV.Common.Equipment;
using Lanlavik.PV.Common.List.Unit;
using Lanlavik.PV.Common.Sync;
using Lanlavik.PV.Common.Threshold;
using Lanlavik.PV.Core.Import;
using Lanlavik.PV.Engine.Economic;
using Lanlavik.PV.Common.Right;
using Lanlavik.PV.Common.Action.Support;
using Lanlavik.PV.Core.Economic.Equipment;
using Lanlavik.Progiciel;
using Lanlavik.Rights;
using System.Data;
using Microsoft.Data.SqlClient;
using System.Data.Common;
using Lanlavik.Progiciel.Data;
using System.Transactions;

namespace Lanlavik.PV.Core.Equipment
{
   /// <summary>
   /// The class has no fields, so instances carry no state. The instance methods AddEquipments,
   /// LoadEquipments and DeleteEquipments open their own session or connection: a null connection
   /// in the first two, a new Connect in the third. The static methods run on the connection the
   /// caller passes in, so they can join the caller's work.
   /// </summary>
   public class EquipmentDalService
   {
      #region Private Constants

      private const String UpdateEquipmentsQuery = @"
UPDATE PV.Equipment
SET EquipmentKindId = @EquipmentKindId
, Name = @Name
, Registration = @Registration
, Capacity = @Capacity
, CapacityUnitId = @CapacityUnitId
, HorsePower = @HorsePower
, Comment = @Comment
, IsVisible = @IsVisible
, FarmGroupId = @FarmGroupId  
, CompanyId = @CompanyId
, ImageId = @ImageId
, SupportId = @SupportId
, IsSelfPropelled = @IsSelfPropelled
, EquipmentOrder = @EquipmentOrder
, ROMANumber = @ROMANumber
, PurchaseDate = @PurchaseDate
, LastControlDate = @LastControlDate
, ControlReference = @ControlReference
, REGANINumber = @ReganipNumber
, Property = @Property
, ManualApplication = @ManualApplication
WHERE Id = @Id AND DomainId = @DomainId;";

      #endregion Private Constants

      #region static properties

      /// <summary>
      /// Fixed concept handed to UseContextInQuery and LockRecordWithSyncContext, so every tagged
      /// command and record lock in this class is attributed to equipment. It is static because the
      /// static update, visibility and locking methods need it as well.
      /// </summary>
      public static SyncConcept SyncConcept
      {
         get { return SyncConcept.Equipment; }
      }
      #endregion static properties
      #region Data Setter

      /// <summary>
      /// Inserts a support row and an equipment row for each non-null item, then its maintenances.
      /// After the loop it adds guidances, repartitions and purchase data, each step gated on the
      /// result still being successful, and then invalidates economics for the inserted ids. The
      /// session is completed only if nothing failed. The returned result holds any violation
      /// raised along the way.
      /// </summary>
      public BusinessResult AddEquipments(EquipmentFilter equipmentFilter, EquipmentCollection equipments)
      {
         // Both arguments are checked before a session is opened, so a null argument fails before
         // any database work starts.
         ParameterHelper.CheckNullParameter(equipments, nameof(equipments));
         ParameterHelper.CheckNullParameter(equipmentFilter, nameof(equipmentFilter));

         // Receives whether the filter requests synchronisation info. The same check opens
         // UpdateEquipments, LoadEquipments and DeleteEquipments.
         SyncSqlQueryService.CheckSyncNullParameter((equipmentFilter.FilterInfoLevels & FilterInfoLevels.SynchronisationInfo) == FilterInfoLevels.SynchronisationInfo);

         // Each equipment owns one support row keyed by its SupportId. The support row is inserted
         // before the equipment row that points at it.
         String storeEquipmentSupport =
   @" INSERT INTO PV.Support (Id, SupportKindId, DomainId)
                                                VALUES
                                               (@Id, @SupportKindId, @DomainId);";

         // The column list matches UpdateEquipmentsQuery apart from Id and DomainId. A column
         // added to one statement also has to be added to the other, and to
         // BuildLoadEquipmentsQuery and ReadEquipment.
         String storeEquipment =
   @" INSERT INTO PV.Equipment
                                               (Id, EquipmentKindId, Name, Registration
                                              , Capacity, CapacityUnitId, HorsePower, Comment, IsVisible
                                              , FarmGroupId, CompanyId, DomainId, ImageId, SupportId, IsSelfPropelled
                                              , EquipmentOrder, ROMANumber, PurchaseDate, LastControlDate, ControlReference
                                              , REGANINumber, Property, ManualApplication)
                                           VALUES
                                               (@Id, @EquipmentKindId, @Name, @Registration 
                                              , @Capacity, @CapacityUnitId, @HorsePower, @Comment, @IsVisible 
                                              , @FarmGroupId, @CompanyId, @DomainId, @ImageId, @SupportId, @IsSelfPropelled
                                              , @EquipmentOrder, @ROMANumber, @PurchaseDate, @LastControlDate, @ControlReference
                                              , @ReganipNumber, @Property, @ManualApplication);";

         var br = new BusinessResult();

         // Filled only in ConversionToReferenceUnitOnStore mode. In any other mode it stays null
         // and is never read, because every use sits behind the same mode check.
         Dictionary<Guid, decimal> unitConversions = null;

         // Declared outside the loop, but every branch of the conversion block assigns it for each
         // equipment. A value from the previous item is therefore never reused.
         Decimal? convertedCapacity = null;

         // A null connection is passed here, so this session supplies its own connection. Every
         // command, the maintenance DAL, the guidance insert, the repartition merge and the
         // purchase merge all run on dos.Connection.
         using (var dos = new DataAccessSession<SqlDataExceptionHandlerEquipment>(null, br))
         {
            #region Get unitConversions

            if (equipmentFilter.UnitConversionMode == UnitConversionMode.ConversionToReferenceUnitOnStore)
            {
               unitConversions = CommonUnitRuleDalService.GetUnitConversions(UnitUsageKinds.Commercial, dos.Connection, br);
            }

            // A failed conversion lookup returns before any insert, so the session is disposed
            // without being completed and br carries the violation.
            if (!br.IsSuccess)
            {
               return br;
            }

            #endregion

            // Null entries are skipped here. The later guidance, repartition and purchase steps
            // project over the full collection, not over this filtered sequence.
            foreach (var equipment in equipments.Where(item => item != null))
            {
               #region Store Support

               // A new command is created per equipment, so parameters never carry over from one
               // item to the next.
               using (var cmdStoreSupport = dos.CreateSqlCommand(storeEquipmentSupport))
               {
                  cmdStoreSupport.Parameters.Add(SqlQueryService.CreateGuidParameter("@Id", equipment.SupportId));
                  // The support kind id comes from the Equipment enum member's string value,
                  // parsed with the invariant culture. Convert.ToInt32 throws a FormatException if
                  // that string is not numeric.
                  cmdStoreSupport.Parameters.Add(
                     SqlQueryService.CreateIntParameter(
                     "@SupportKindId",
                     Convert.ToInt32(EnumHelperPV.StringValueOf(SupportKinds.Equipment), CultureInfo.InvariantCulture)));
                  cmdStoreSupport.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
                  cmdStoreSupport.ExecuteNonQuery();
               }

               #endregion

               #region Store Equipment

               using (var cmdStoreEquipment = dos.CreateSqlCommand(storeEquipment))
               {
                  cmdStoreEquipment.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
                  cmdStoreEquipment.Parameters.Add(SqlQueryService.CreateGuidParameter("@Id", equipment.Id));
                  cmdStoreEquipment.Parameters.Add(SqlQueryService.CreateIntParameter("@EquipmentKindId", equipment.EquipmentKindId));
                  cmdStoreEquipment.Parameters.Add(SqlQueryService.CreateStringParameter("@Name", equipment.Name, false));
                  cmdStoreEquipment.Parameters.Add(SqlQueryService.CreateGuidParameter("@ImageId", equipment.ImageId));
                  cmdStoreEquipment.Parameters.Add(SqlQueryService.CreateStringParameter("@Registration", equipment.Registration, false));
                  cmdStoreEquipment.Parameters.Add(SqlQueryService.CreateDecimalParameter("@HorsePower", equipment.HorsePower));
                  cmdStoreEquipment.Parameters.Add(SqlQueryService.CreateStringParameter("@Comment", equipment.Comment, false));
                  cmdStoreEquipment.Parameters.Add(SqlQueryService.CreateIntParameter("@IsVisible", (Int32)equipment.IsVisible));
                  cmdStoreEquipment.Parameters.Add(SqlQueryService.CreateNullableGuidParameter("@FarmGroupId", equipment.FarmGroupId));
                  cmdStoreEquipment.Parameters.Add(SqlQueryService.CreateNullableGuidParameter("@CompanyId", equipment.CompanyId));
                  cmdStoreEquipment.Parameters.Add(SqlQueryService.CreateGuidParameter("@SupportId", equipment.SupportId));
                  cmdStoreEquipment.Parameters.Add(SqlQueryService.CreateSmallIntParameter("@IsSelfPropelled", equipment.IsSelfPropelled));
                  cmdStoreEquipment.Parameters.Add(SqlQueryService.CreateNullableIntParameter("@EquipmentOrder", equipment.Order));
                  cmdStoreEquipment.Parameters.Add(SqlQueryService.CreateStringParameter("@ROMANumber", equipment.ROMANumber, false));
                  cmdStoreEquipment.Parameters.Add(SqlQueryService.CreateNullableDateParameter("@PurchaseDate", equipment.PurchaseDate));
                  cmdStoreEquipment.Parameters.Add(SqlQueryService.CreateNullableDateParameter("@LastControlDate", equipment.LastControlDate));
                  cmdStoreEquipment.Parameters.Add(SqlQueryService.CreateStringParameter("@ControlReference", equipment.ControlReference, false));
                  cmdStoreEquipment.Parameters.Add(SqlQueryService.CreateNullableGuidParameter("@CapacityUnitId", equipment.CapacityUnitId));
                  cmdStoreEquipment.Parameters.Add(SqlQueryService.CreateStringParameter("@ReganipNumber", equipment.ReganipNumber, false));
                  cmdStoreEquipment.Parameters.Add(SqlQueryService.CreateNullableBoolParameter("@Property", equipment.Property));
                  cmdStoreEquipment.Parameters.Add(SqlQueryService.CreateNullableBoolParameter("@ManualApplication", equipment.ManualApplication));

                  // In ConversionToReferenceUnitOnStore mode with a CapacityUnitId, Capacity is
                  // converted through the unit table loaded above. Without a unit, or in any other
                  // mode, it is stored as received. For example, Capacity 2000 with unit U stores
                  // ConvertToReferenceUnit(U, 2000, table), while 2000 with no unit stores 2000.
                  if (equipmentFilter.UnitConversionMode == UnitConversionMode.ConversionToReferenceUnitOnStore)
                  {
                     if (equipment.CapacityUnitId != null)
                     {
                        convertedCapacity = CommonUnitRuleDalService.ConvertToReferenceUnit(
                            (Guid)equipment.CapacityUnitId,
                            equipment.Capacity,
                            unitConversions);
                     }
                     else
                     {
                        convertedCapacity = equipment.Capacity;
                     }
                  }
                  else
                  {
                     convertedCapacity = equipment.Capacity;
                  }

                  // Bound last, after the conversion above. Parameters are matched by name, so
                  // their order in the collection does not matter.
                  cmdStoreEquipment.Parameters.Add(SqlQueryService.CreateDecimalParameter("@Capacity", convertedCapacity));

                  // The next line MUST ONLY HAPPEN at the time of insert operation into the server code not in client code!!! Client code must NOT
                  // be aware of the SyncId for actions on the equipment table and in particular the insert action!
                  // A new SyncId must be generated in the SpecificSqlQueryService.StoreModification in that case because
                  // no generated SyncId is sent with an 'insert' operation from the client to the server for the sake of simplicity on the client side!
                  SyncSqlQueryService.UseContextInQuery(SyncConcept, cmdStoreEquipment);

                  // A SqlException thrown here is not caught in this method. How it reaches br
                  // depends on the session's exception handler type,
                  // SqlDataExceptionHandlerEquipment.
                  cmdStoreEquipment.ExecuteNonQuery();
               }

               #endregion

               #region Store EquipmentMaintenances

               // Runs only when the list has entries. The DAL shares this session's connection and
               // br, so a maintenance violation makes the later IsSuccess checks skip the
               // remaining steps.
               if (equipment.EquipmentMaintenances != null && equipment.EquipmentMaintenances.Any())
               {
                  var equipmentMaintenanceDAL = new EquipmentMaintenanceDAL { Connect = dos.Connection, BR = br };
                  equipmentMaintenanceDAL.Add(equipment.EquipmentMaintenances);
               }

               #endregion
            }

            // Runs once after the loop, when all equipment rows are in place. One guidance entry
            // is projected per equipment, and AddEquipmentGuidances skips null entries. The
            // connection is cast through object so the compiler accepts the conversion to Connect.
            // That cast fails at run time if the session's connection is not a Connect.
            if (br.IsSuccess)
            {
               br.Merge(
                  AddEquipmentGuidances(
                     new EquipmentGuidanceCollection(equipments.Select(item => item.EquipmentGuidance)),
                     (Connect)(object)dos.Connection)
                     );
            }

            if (br.IsSuccess)
            {
               // Repartitions from all equipments are flattened into one sequence, and items with
               // a null list are dropped. The merge is called only when at least one repartition
               // exists, and it writes into the same br.
               var equipmentRepartitions = equipments.Where(item => item.EquipmentRepartitions != null)
                  .SelectMany(item => item.EquipmentRepartitions);

               if (equipmentRepartitions.Any())
               {
                  new EquipmentRepartitionDAL
                  {
                     BR = br,
                     Connect = dos.Connection,
                  }.Merge(equipmentRepartitions);
               }
            }

            if (br.IsSuccess)
            {
               // The purchase MERGE stores, updates or deletes one purchase row per equipment from
               // its PurchaseHarvestYearId, PurchaseAmount and DepreciationHarvestYearCount. It is
               // skipped when an earlier step failed.
               MergeEquipmentPurchases(equipments, dos.Connection, br);
            }
            // This call is not gated on IsSuccess, so it also runs after a failure. It reads the
            // farm groups of these ids from PV.Equipment through the same connection, and it
            // writes into the same br.
            InvalidateEconomic(equipments.Select(item => item.Id), dos.Connection, br);//ExAR 3601 Appel mthode EconomicDalService.InvalidateEconomic en interne

            // The session is completed only when every step kept br successful. Otherwise
            // disposing it at the end of the using block leaves all inserts uncompleted together.
            if (br.IsSuccess)
            {
               dos.Complete();
            }
         }

         return br;
      }

      /// <summary>
      /// Writes purchase data for a batch of equipments in a single MERGE statement instead of one
      /// statement per item. It is shared by AddEquipments and is internal, so other classes in the
      /// assembly can call it with their own connection and result.
      /// </summary>
      internal static void MergeEquipmentPurchases(IEnumerable<Common.Equipment.Equipment> equipments, ConnectBase connection, BusinessResult br)
      {
         // HOLDLOCK makes the MERGE hold its range lock until the statement ends, so two
         // concurrent merges cannot both see "not matched" and insert the same equipment. Rows are
         // matched on DomainId and EquipmentId only, which keeps one purchase row per equipment
         // and lets HarvestYearId change on update. NeedStore is 0 only when Amount and
         // HarvestYearId are null and DepreciationHarvestYearCount is null or 0. Amount 1200 with
         // count 5 inserts or updates. All-null values with count null delete an existing row and
         // insert nothing. All-null values with count 3 still store a row.
         const String query = @"
MERGE INTO PV.EquipmentPurchase WITH (HOLDLOCK) Dst
USING (
   SELECT 
      A.Value1 AS EquipmentId, @DomainId AS DomainId, A.Value2 AS HarvestYearId, B.Value1 AS Amount, C.Value1 AS DepreciationHarvestYearCount,
      CASE WHEN (B.Value1 IS NULL AND A.Value2 IS NULL AND ISNULL(C.Value1,0) = 0) THEN 0 ELSE 1 END AS NeedStore
   FROM @EquipmentHarvestYearPurchaseIds A
      INNER JOIN @Amounts B ON A.N = B.N
      INNER JOIN @DepreciationHarvestYearCounts C ON A.N = C.N) Src 
ON Dst.DomainId = Src.DomainId AND Dst.EquipmentId = Src.EquipmentId
WHEN NOT MATCHED AND Src.NeedStore = 1 THEN INSERT (DomainId, EquipmentId, HarvestYearId, Amount, DepreciationHarvestYearCount) VALUES (Src.DomainId, Src.EquipmentId, Src.HarvestYearId, Src.Amount, Src.DepreciationHarvestYearCount)
WHEN MATCHED AND Src.NeedStore = 1  THEN UPDATE SET Amount = Src.Amount, DepreciationHarvestYearCount = Src.DepreciationHarvestYearCount, HarvestYearId = Src.HarvestYearId
WHEN MATCHED AND Src.NeedStore = 0 THEN DELETE
;
";
         // The session wraps the caller's connection and br, so this merge takes part in the
         // caller's work and reports into the caller's result.
         using (var dos = new DataAccessSession<SqlDataExceptionHandlerEquipmentPurchase>(connection, br))
         {
            using (var cmd = dos.CreateSqlCommand(query))
            {
               cmd.Parameters.Add(SqlQueryService.CreateDomainIdParameter("@DomainId"));
               // The three lists are joined in SQL on their N column. They must be projected from
               // the same sequence in the same order, as done here, so that each Amount and
               // DepreciationHarvestYearCount lines up with its equipment id and harvest year.
               cmd.Parameters.Add(SqlQueryService.CreateNListParameter("@EquipmentHarvestYearPurchaseIds", equipments.Select(item => new Tuple<Guid, Guid?>(item.Id, item.PurchaseHarvestYearId)).ToList()));
               cmd.Parameters.Add(SqlQueryService.CreateNListParameter("@Amounts", equipments.Select(item => item.PurchaseAmount).ToList()));
               cmd.Parameters.Add(SqlQueryService.CreateNListParameter("@DepreciationHarvestYearCounts", equipments.Select(item => item.DepreciationHarvestYearCount).ToList()));
               // An empty equipments sequence gives empty lists, so the source has no rows and the
               // MERGE changes nothing.
               cmd.ExecuteNonQuery();
               // The session is completed only while br is successful. A failure raised earlier by
               // the caller also stops completion here, because br is shared.
               if (br.IsSuccess) { dos.Complete(); }
            }
         }
      }

      /// <summary>
      /// Inserts one guidance row per non-null entry on a connection derived from the given one. It
      /// stops at the first SqlException, which the guidance exception handler analyses into the
      /// local result. The returned result is separate from the caller's, so AddEquipments merges
      /// it explicitly.
      /// </summary>
      private BusinessResult AddEquipmentGuidances(EquipmentGuidanceCollection equipmentGuidances, Connect connect)
      {
         // A null collection is rejected. Null entries inside it are allowed and are skipped in
         // the loop below.
         ParameterHelper.CheckNullParameter(equipmentGuidances, nameof(equipmentGuidances));

         var br = new BusinessResult();

         StringBuilder query;
         // Starts as null so that the finally block can pass it to DisposeConnectLocal even if
         // GetConnectLocal itself throws.
         Connect connectLocal = null;
         // The statement text is built once and reused for every entry through ToString. Its
         // column list matches the UPDATE in UpdateEquipmentGuidances and the SELECT in
         // LoadEquipmentGuidances, so a new guidance column has to be added in all three places
         // and in ReadEquipmentGuidance.
         query = new StringBuilder(
@"INSERT INTO PV.EquipmentGuidance
                                                            (EquipmentId
                                                           ,AttachTypeId
                                                           ,OffsetSideId
                                                           ,PositionEquipmentId
                                                           ,PositionAntennaId
                                                           ,DomainId
                                                           ,SequencingModeId
                                                           ,DirectionalWheelsId
                                                           ,IsMotorized
                                                           ,Width
                                                           ,WidthCover
                                                           ,HelpSection
                                                           ,SectionCount
                                                           ,Section1
                                                           ,Section2
                                                           ,Section3
                                                           ,Section4
                                                           ,Section5
                                                           ,Section6
                                                           ,Section7
                                                           ,Section8
                                                           ,AttachPoint
                                                           ,OffsetValue
                                                           ,DistanceBetweenAxle
                                                           ,DistanceAntennaCenter
                                                           ,DistanceAntennaRearAxle
                                                           ,DistanceRearAxleRearCoupling
                                                           ,DistanceRearAxleFrontCoupling
                                                           ,HeightAntenna
                                                           ,DistanceEquipmentRearAxle
                                                           ,SequencingOneCount
                                                           ,SequencingToolTwoWidth
                                                           ,SequencingTwoCount
                                                           ,SequencingOffset
                                                           ,DistAttachToAxle
                                                           ,DistAxleToWork
                                                           ,NozzOpen
                                                           ,NozzClose
                                                           ,NozzCover
                                                           ,StateManual
                                                           ,StateAtStop
                                                           ,OpenCloseTime
                                                           ,NozzNum1
                                                           ,NozzNum2
                                                           ,NozzNum3
                                                           ,NozzNum4
                                                           ,NozzNum5
                                                           ,NozzNum6
                                                           ,NozzNum7
                                                           ,NozzNum8
                                                           ,NozzNum9
                                                           ,NozzNum10
                                                           ,NozzNum11
                                                           ,NozzNum12
                                                           ,NozzNum13
                                                           ,NozzNum14
                                                           ,NozzNum15
                                                           ,NozzNum16
                                                           ,AGAcqui
                                                           ,AGAgrAR
                                                           ,AGAgrAV
                                                           ,SequencingMarkeringWidth)
                                                            VALUES
                                                           (@EquipmentId
                                                           ,@AttachTypeId
                                                           ,@OffsetSideId
                                                           ,@PositionEquipmentId
                                                           ,@PositionAntennaId
                                                           ,@DomainId
                                                           ,@SequencingModeId
                                                           ,@DirectionalWheelsId
                                                           ,@IsMotorized
                                                           ,@Width
                                                           ,@WidthCover
                                                           ,@HelpSection
                                                           ,@SectionCount
                                                           ,@Section1
                                                           ,@Section2
                                                           ,@Section3
                                                           ,@Section4
                                                           ,@Section5
                                                           ,@Section6
                                                           ,@Section7
                                                           ,@Section8
                                                           ,@AttachPoint
                                                           ,@OffsetValue
                                                           ,@DistanceBetweenAxle
                                                           ,@DistanceAntennaCenter
                                                           ,@DistanceAntennaRearAxle
                                                           ,@DistanceRearAxleRearCoupling
                                                           ,@DistanceRearAxleFrontCoupling
                                                           ,@HeightAntenna
                                                           ,@DistanceEquipmentRearAxle
                                                           ,@SequencingOneCount
                                                           ,@SequencingToolTwoWidth
                                                           ,@SequencingTwoCount
                                                           ,@SequencingOffset
                                                           ,@DistAttachToAxle
                                                           ,@DistAxleToWork
                                                           ,@NozzOpen
                                                           ,@NozzClose
                                                           ,@NozzCover
                                                           ,@StateManual
                                                           ,@StateAtStop
                                                           ,@OpenCloseTime
                                                           ,@NozzNum1
                                                           ,@NozzNum2
                                                           ,@NozzNum3
                                                           ,@NozzNum4
                                                           ,@NozzNum5
                                                           ,@NozzNum6
                                                           ,@NozzNum7
                                                           ,@NozzNum8
                                                           ,@NozzNum9
                                                           ,@NozzNum10
                                                           ,@NozzNum11
                                                           ,@NozzNum12
                                                           ,@NozzNum13
                                                           ,@NozzNum14
                                                           ,@NozzNum15
                                                           ,@NozzNum16
                                                           ,@AGAcqui
                                                           ,@AGAgrAR
                                                           ,@AGAgrAV
                                                           ,@SequencingMarkeringWidth);");

         // The scope option is derived from the supplied connect by DalHelper, and the scope is
         // completed only when every insert succeeded. The same pattern is used in
         // LoadEquipmentGuidances, UpdateEquipmentGuidances and DeleteEquipmentGuidances.
         using (var ts = Lanlavik.Data.TransactionScopeHelper.GetNewTransactionScope(DalHelper.GetTransactionScopeOption(connect)))
         {
            try
            {
               // Obtained inside try, so the finally block releases it through DisposeConnectLocal
               // together with the original connect on every exit path, including a thrown
               // exception.
               connectLocal = DalHelper.GetConnectLocal(connect);

               foreach (var equipmentGuidance in equipmentGuidances)
               {
                  if (equipmentGuidance != null)
                  {
                     try
                     {
                        // A fresh command is created per entry and disposed after execution, so
                        // each insert binds its own complete parameter set.
                        using (SqlCommand cmd = connectLocal.CreateSqlCommand(query.ToString()))
                        {
                           // The command was just created, so clearing its parameters leaves the
                           // collection empty before the parameters are bound.
                           cmd.Parameters.Clear();
                           cmd.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
                           cmd.Parameters.Add(SqlQueryService.CreateGuidParameter("@EquipmentId", equipmentGuidance.EquipmentId));
                           cmd.Parameters.Add(SqlQueryService.CreateIntParameter("@AGAcqui", equipmentGuidance.AGAcqui));
                           cmd.Parameters.Add(SqlQueryService.CreateIntParameter("@AGAgrAR", equipmentGuidance.AGAgrAR));
                           cmd.Parameters.Add(SqlQueryService.CreateIntParameter("@AGAgrAV", equipmentGuidance.AGAgrAV));
                           cmd.Parameters.Add(SqlQueryService.CreateDecimalParameter("@AttachPoint", equipmentGuidance.AttachPoint));
                           // Enum properties are stored as their numeric values through
                           // EnumHelper.GetNumericValue and bound as decimal parameters.
                           // ReadEquipmentGuidance maps the numbers back with GetValueOfEnum, so
                           // the enum numbering has to stay in step with the stored ids.
                           cmd.Parameters.Add(SqlQueryService.CreateDecimalParameter("@AttachTypeId", (Decimal)EnumHelper.GetNumericValue<AttachType>(equipmentGuidance.AttachType)));
                           cmd.Parameters.Add(SqlQueryService.CreateDecimalParameter("@DirectionalWheelsId", (Decimal)EnumHelper.GetNumericValue<DirectionalWheels>(equipmentGuidance.DirectionalWheels)));
                           cmd.Parameters.Add(SqlQueryService.CreateDecimalParameter("@DistanceAntennaCenter", equipmentGuidance.DistanceAntennaCenter));
                           cmd.Parameters.Add(SqlQueryService.CreateDecimalParameter("@DistanceAntennaRearAxle", equipmentGuidance.DistanceAntennaRearAxle));
                           cmd.Parameters.Add(SqlQueryService.CreateDecimalParameter("@DistanceBetweenAxle", equipmentGuidance.DistanceBetweenAxle));
                           cmd.Parameters.Add(SqlQueryService.CreateDecimalParameter("@DistanceEquipmentRearAxle", equipmentGuidance.DistanceEquipmentRearAxle));
                           cmd.Parameters.Add(SqlQueryService.CreateDecimalParameter("@DistanceRearAxleFrontCoupling", equipmentGuidance.DistanceRearAxleFrontCoupling));
                           cmd.Parameters.Add(SqlQueryService.CreateDecimalParameter("@DistanceRearAxleRearCoupling", equipmentGuidance.DistanceRearAxleRearCoupling));
                           cmd.Parameters.Add(SqlQueryService.CreateDecimalParameter("@DistAttachToAxle", equipmentGuidance.DistAttachToAxle));
                           cmd.Parameters.Add(SqlQueryService.CreateDecimalParameter("@DistAxleToWork", equipmentGuidance.DistAxleToWork));
                           cmd.Parameters.Add(SqlQueryService.CreateDecimalParameter("@HeightAntenna", equipmentGuidance.HeightAntenna));
                           cmd.Parameters.Add(SqlQueryService.CreateSmallIntParameter("@HelpSection", equipmentGuidance.HelpSection));
                           cmd.Parameters.Add(SqlQueryService.CreateSmallIntParameter("@IsMotorized", equipmentGuidance.IsMotorized));
                           cmd.Parameters.Add(SqlQueryService.CreateIntParameter("@NozzClose", equipmentGuidance.NozzClose));
                           cmd.Parameters.Add(SqlQueryService.CreateIntParameter("@NozzCover", equipmentGuidance.NozzCover));
                           cmd.Parameters.Add(SqlQueryService.CreateIntParameter("@NozzNum1", equipmentGuidance.NozzNum1));
                           cmd.Parameters.Add(SqlQueryService.CreateIntParameter("@NozzNum2", equipmentGuidance.NozzNum2));
                           cmd.Parameters.Add(SqlQueryService.CreateIntParameter("@NozzNum3", equipmentGuidance.NozzNum3));
                           cmd.Parameters.Add(SqlQueryService.CreateIntParameter("@NozzNum4", equipmentGuidance.NozzNum4));
                           cmd.Parameters.Add(SqlQueryService.CreateIntParameter("@NozzNum5", equipmentGuidance.NozzNum5));
                           cmd.Parameters.Add(SqlQueryService.CreateIntParameter("@NozzNum6", equipmentGuidance.NozzNum6));
                           cmd.Parameters.Add(SqlQueryService.CreateIntParameter("@NozzNum7", equipmentGuidance.NozzNum7));
                           cmd.Parameters.Add(SqlQueryService.CreateIntParameter("@NozzNum8", equipmentGuidance.NozzNum8));
                           cmd.Parameters.Add(SqlQueryService.CreateIntParameter("@NozzNum9", equipmentGuidance.NozzNum9));
                           cmd.Parameters.Add(SqlQueryService.CreateIntParameter("@NozzNum10", equipmentGuidance.NozzNum10));
                           cmd.Parameters.Add(SqlQueryService.CreateIntParameter("@NozzNum11", equipmentGuidance.NozzNum11));
                           cmd.Parameters.Add(SqlQueryService.CreateIntParameter("@NozzNum12", equipmentGuidance.NozzNum12));
                           cmd.Parameters.Add(SqlQueryService.CreateIntParameter("@NozzNum13", equipmentGuidance.NozzNum13));
                           cmd.Parameters.Add(SqlQueryService.CreateIntParameter("@NozzNum14", equipmentGuidance.NozzNum14));
                           cmd.Parameters.Add(SqlQueryService.CreateIntParameter("@NozzNum15", equipmentGuidance.NozzNum15));
                           cmd.Parameters.Add(SqlQueryService.CreateIntParameter("@NozzNum16", equipmentGuidance.NozzNum16));
                           cmd.Parameters.Add(SqlQueryService.CreateIntParameter("@NozzOpen", equipmentGuidance.NozzOpen));
                           cmd.Parameters.Add(SqlQueryService.CreateDecimalParameter("@OffsetSideId", (Decimal)EnumHelper.GetNumericValue<OffsetSide>(equipmentGuidance.OffsetSide)));
                           cmd.Parameters.Add(SqlQueryService.CreateDecimalParameter("@OffsetValue", equipmentGuidance.OffsetValue));
                           cmd.Parameters.Add(SqlQueryService.CreateIntParameter("@OpenCloseTime", equipmentGuidance.OpenCloseTime));
                           cmd.Parameters.Add(SqlQueryService.CreateDecimalParameter("@PositionAntennaId", (Decimal)EnumHelper.GetNumericValue<PositionAntenna>(equipmentGuidance.PositionAntenna)));
                           cmd.Parameters.Add(SqlQueryService.CreateDecimalParameter("@PositionEquipmentId", (Decimal)EnumHelper.GetNumericValue<PositionEquipment>(equipmentGuidance.PositionEquipment)));
                           cmd.Parameters.Add(SqlQueryService.CreateDecimalParameter("@Section1", equipmentGuidance.Section1));
                           cmd.Parameters.Add(SqlQueryService.CreateDecimalParameter("@Section2", equipmentGuidance.Section2));
                           cmd.Parameters.Add(SqlQueryService.CreateDecimalParameter("@Section3", equipmentGuidance.Section3));
                           cmd.Parameters.Add(SqlQueryService.CreateDecimalParameter("@Section4", equipmentGuidance.Section4));
                           cmd.Parameters.Add(SqlQueryService.CreateDecimalParameter("@Section5", equipmentGuidance.Section5));
                           cmd.Parameters.Add(SqlQueryService.CreateDecimalParameter("@Section6", equipmentGuidance.Section6));
                           cmd.Parameters.Add(SqlQueryService.CreateDecimalParameter("@Section7", equipmentGuidance.Section7));
                           cmd.Parameters.Add(SqlQueryService.CreateDecimalParameter("@Section8", equipmentGuidance.Section8));
                           cmd.Parameters.Add(SqlQueryService.CreateIntParameter("@SectionCount", equipmentGuidance.SectionCount));
                           cmd.Parameters.Add(SqlQueryService.CreateDecimalParameter("@SequencingModeId", (Decimal)EnumHelper.GetNumericValue<SequencingMode>(equipmentGuidance.SequencingMode)));
                           cmd.Parameters.Add(SqlQueryService.CreateDecimalParameter("@SequencingOffset", equipmentGuidance.SequencingOffset));
                           cmd.Parameters.Add(SqlQueryService.CreateIntParameter("@SequencingOneCount", equipmentGuidance.SequencingOneCount));
                           cmd.Parameters.Add(SqlQueryService.CreateDecimalParameter("@SequencingToolTwoWidth", equipmentGuidance.SequencingToolTwoWidth));
                           cmd.Parameters.Add(SqlQueryService.CreateIntParameter("@SequencingTwoCount", equipmentGuidance.SequencingTwoCount));
                           cmd.Parameters.Add(SqlQueryService.CreateSmallIntParameter("@StateAtStop", equipmentGuidance.StateAtStop));
                           cmd.Parameters.Add(SqlQueryService.CreateSmallIntParameter("@StateManual", equipmentGuidance.StateManual));
                           cmd.Parameters.Add(SqlQueryService.CreateDecimalParameter("@Width", equipmentGuidance.Width));
                           cmd.Parameters.Add(SqlQueryService.CreateDecimalParameter("@WidthCover", equipmentGuidance.WidthCover));
                           cmd.Parameters.Add(SqlQueryService.CreateDecimalParameter("@SequencingMarkeringWidth", equipmentGuidance.SequencingMarkeringWidth));
                           // Only a SqlException is caught below. Any other exception leaves the
                           // method through the finally block, and the scope is disposed without
                           // Complete.
                           cmd.ExecuteNonQuery();
                        }
                     }
                     catch (SqlException sqlEx)
                     {
                        // The handler receives the failing entry as well as br, so the violation
                        // can refer to that guidance.
                        var queryManager = new SqlDataExceptionHandlerEquipmentGuidance();
                        queryManager.Analyze(sqlEx, equipmentGuidance, br);
                        // The break stops at the first failing entry. The entries after it are
                        // never attempted, and the scope is not completed because br now holds the
                        // violation.
                        break;
                     }
                  }
               }

               // Reaching this point with br still successful means every non-null entry was
               // inserted without a SqlException.
               if (br.IsSuccess)
               {
                  ts.Complete();
               }
            }
            finally
            {
               // Runs on success, on the break path and on any thrown exception, and releases the
               // local connection according to how it relates to the supplied connect.
               DalHelper.DisposeConnectLocal(connectLocal, connect);
            }
         }

         return br;
      }

      #endregion

      #region Data Getter

      /// <summary>
      /// Builds the query from the filter, optionally enforces a row threshold, reads each row into
      /// an Equipment, then adds guidances and repartitions when the info level asks for them. The
      /// result's Value holds the collection, or null after a too-many-items violation. The method
      /// returns null itself, not a result, when the unit conversion table or the threshold value
      /// cannot be loaded, so callers must handle a null return as well as a failed result.
      /// </summary>
      public BusinessResult<EquipmentCollection> LoadEquipments(EquipmentFilter equipmentFilter, EquipmentInfoLevels equipmentInfoLevel)
      {
         ParameterHelper.CheckNullParameter(equipmentFilter, nameof(equipmentFilter));

         // HasFlag is used here, while AddEquipments, UpdateEquipments and DeleteEquipments test
         // the same flag with a bitwise AND. Both tests give the same answer for a single flag.
         SyncSqlQueryService.CheckSyncNullParameter(equipmentFilter.FilterInfoLevels.HasFlag(FilterInfoLevels.SynchronisationInfo));

         var br = new BusinessResult<EquipmentCollection>();

         // The sync action is read once and passed to both the query builder and ReadEquipment, so
         // the SQL and the reader agree on whether this is a delete load.
         var syncAction = SyncSqlQueryService.GetSyncAction();

         using (var dos = new DataAccessSession<SqlDataExceptionHandlerEquipment>(null, br))
         {
            // The text is built before any parameter exists. SetLoadEquipmentParameters has to add
            // exactly the table parameters that this text refers to for the same filter.
            String loadEquipmentQuery = BuildLoadEquipmentsQuery(equipmentFilter, syncAction, br, dos.Connection);

            Dictionary<Guid, decimal> unitConversions = null;
            if (equipmentFilter.UnitConversionMode == UnitConversionMode.ConversionToReferenceUnitOnStore)
            {
               unitConversions = CommonUnitRuleDalService.GetUnitConversions(UnitUsageKinds.Commercial, dos.Connection, br);
            }
            // Returns null rather than br here, so the violation recorded in br is not seen by the
            // caller. The session is disposed without being completed.
            if (!br.IsSuccess) { return null; }

            var equipments = new EquipmentCollection();

            // Without the Equipment flag no rows are read. The collection then stays empty, and
            // the guidance and repartition steps below are skipped by their Count > 0 checks, so
            // the result is an empty collection.
            if (equipmentInfoLevel.HasFlag(EquipmentInfoLevels.Equipment))
            {
               using (var cmdLoadEquipments = dos.CreateSqlCommand(loadEquipmentQuery))
               {
                  // The threshold stays 0 when neither sync info nor RespectThreshold is set. In
                  // that case the row test below never compares against it, because it adds every
                  // row when RespectThreshold is false.
                  Int32 thresholdValue = 0;
                  if (equipmentFilter.FilterInfoLevels.HasFlag(FilterInfoLevels.SynchronisationInfo) || equipmentFilter.RespectThreshold)
                  {
                     thresholdValue = ThresholdService.GetThresholdValue(ThresholdConcept.Equipment, dos.Connection, br);
                  }

                  // Same early null return as above, now for a failed threshold lookup.
                  if (!br.IsSuccess) { return null; }

                  SetLoadEquipmentParameters(equipmentFilter, cmdLoadEquipments);

                  // The command text still contains the @SELECT, @FROM and @WHERE markers written
                  // by BuildLoadEquipmentsQuery. It goes to CompleteQuery together with the table,
                  // key column, threshold and filter before it is executed.
                  SqlQueryService.CompleteQuery(cmdLoadEquipments, "PV.Equipment", "Id", thresholdValue, equipmentFilter);

                  using (DataAccessReaderResult reader = cmdLoadEquipments.ExecuteReader())
                  {
                     while (reader.Read())
                     {
                        // A row is added when sync info is requested, or when RespectThreshold is
                        // false, or when the count so far is at most the threshold. With threshold
                        // 2 and RespectThreshold set, rows are added at counts 0, 1 and 2. The
                        // fourth row sees count 3, which is more than 2, so the violation branch
                        // runs. In sync mode every row is added whatever the count.
                        if ((!equipmentFilter.FilterInfoLevels.HasFlag(FilterInfoLevels.SynchronisationInfo) && (!equipmentFilter.RespectThreshold || (equipments.Count <= thresholdValue))) || equipmentFilter.FilterInfoLevels.HasFlag(FilterInfoLevels.SynchronisationInfo))
                        {
                           equipments.Add(ReadEquipment(equipmentFilter, syncAction, unitConversions, reader));
                        }
                        else
                        {
                           // This branch is reached only without sync info, so the helper always
                           // nulls the collection and records the violation. The break stops
                           // reading further rows.
                           equipments = SetLoadEquipmentsTooManyItemsViolation(equipmentFilter, br, equipments);
                           break;
                        }
                     }

                     if (equipmentFilter.FilterInfoLevels.HasFlag(FilterInfoLevels.SynchronisationInfo))
                     {
                        // In sync mode the ids of the loaded equipments are saved together with
                        // the threshold value, and this happens after the read loop has finished.
                        SyncSqlQueryService.SaveLastEntityId<Common.Equipment.Equipment, Guid>(equipments, item => item.Id, thresholdValue);
                     }
                  }
               }
            }


            // Each added step checks br, the flag and a non-empty, non-null collection, so a null
            // collection from the violation path skips both steps.
            if (equipmentInfoLevel.HasFlag(EquipmentInfoLevels.EquipmentGuidance) && br.IsSuccess && equipments != null && equipments.Count > 0)
            {
               LoadAndSetEquipmentGuidances(br, dos.Connection, equipments);
            }

            if (equipmentInfoLevel.HasFlag(EquipmentInfoLevels.EquipmentRepartitions) && br.IsSuccess && equipments != null && equipments.Count > 0)
            {
               // Repartitions are loaded only after guidances and only if guidance loading kept br
               // successful.
               LoadAndSetEquipmentRepartitions(equipments, dos.Connection, br);
            }

            // Value is assigned even when br failed, so a failed result may carry a partly filled
            // collection or null.
            br.Value = equipments;

            // The session is completed only on success. Loads do not change data, but the session
            // still follows the same completion pattern as the writes.
            if (br.IsSuccess)
            {
               dos.Complete();
            }
         }

         return br;
      }

      /// <summary>
      /// Called only from the threshold branch of LoadEquipments. The collection is nulled and the
      /// fatal violation is added only when sync info is not requested. Otherwise the collection is
      /// returned unchanged.
      /// </summary>
      private static EquipmentCollection SetLoadEquipmentsTooManyItemsViolation(EquipmentFilter equipmentFilter, BusinessResult<EquipmentCollection> br, EquipmentCollection equipments)
      {
         // Normally, we must only send violation to the customer in the case there is not any
         // synchronisation, because in this case, we must load all information and there must not
         // be any limitation!
         if (!equipmentFilter.FilterInfoLevels.HasFlag(FilterInfoLevels.SynchronisationInfo))
         {
            // Replacing the collection with null discards the rows read so far, so a caller gets
            // no partial list together with the fatal violation.
            equipments = null;
            br.Violations.Add(BusinessErrorKindsPV.Rule.HasTooManyItems, BusinessViolationLevel.Fatal);
         }

         return equipments;
      }

      private static void SetLoadEquipmentParameters(EquipmentFilter equipmentFilter, DataAccessCommand loadEquipmentCommand)
      {
         loadEquipmentCommand.Parameters.Add(SqlQueryService.CreateDomainIdParameter());

         // The bitwise test is true whenever the LoadedForFarmGroupDefaultFilter flag is set, even
         // if other mode flags are set too, which matches the HasFlag test in
         // BuildLoadEquipmentsQuery.
         if (equipmentFilter.DefaultFilterSettings != null && equipmentFilter.DefaultFilterSettings.FarmGroupIds != null && ((equipmentFilter.EquipmentMode & EquipmentMode.LoadedForFarmGroupDefaultFilter) == EquipmentMode.LoadedForFarmGroupDefaultFilter))
         {
            //DE-3023 cration d'une customisation pour ignorer le filtre des exploitation pour l'onglet lateral (nouvelle interface de gestion des quipements
            if (equipmentFilter.DefaultFilterSettings.FarmGroupIds.Any())
            {
               loadEquipmentCommand.Parameters.Add(SqlQueryService.CreateGuidTableParameter("@FarmGroupIds", equipmentFilter.DefaultFilterSettings.FarmGroupIds));
            }
            else
            {
               // An empty farm group list is replaced by a one-element list holding Guid.Empty, so
               // @FarmGroupIds is still bound for the farm group clause in the query text.
               loadEquipmentCommand.Parameters.Add(SqlQueryService.CreateGuidTableParameter("@FarmGroupIds", new List<Guid> { Guid.Empty }));
            }
         }

         // Here the mode must equal LoadedForSync exactly, and a SyncFilter must be present. Each
         // list is bound only when it has entries, which mirrors the sync branch of
         // BuildLoadEquipmentsQuery, where each clause is written only for a non-empty list.
         if (((equipmentFilter.FilterInfoLevels & FilterInfoLevels.SynchronisationInfo) == FilterInfoLevels.SynchronisationInfo) && (equipmentFilter.EquipmentMode == EquipmentMode.LoadedForSync) && (equipmentFilter.SyncFilter != null))
         {
            if (equipmentFilter.SyncFilter.FarmGroupIds != null && equipmentFilter.SyncFilter.FarmGroupIds.Any())
            {
               loadEquipmentCommand.Parameters.Add(SqlQueryService.CreateGuidTableParameter("@FarmGroupIds", equipmentFilter.SyncFilter.FarmGroupIds));
            }
            if (equipmentFilter.SyncFilter.CompanyIds != null && equipmentFilter.SyncFilter.CompanyIds.Any())
            {
               loadEquipmentCommand.Parameters.Add(SqlQueryService.CreateGuidTableParameter("@CompanyIds", equipmentFilter.SyncFilter.CompanyIds));
            }
            if (equipmentFilter.SyncFilter.IdsToLoad != null && equipmentFilter.SyncFilter.IdsToLoad.Any())
            {
               loadEquipmentCommand.Parameters.Add(SqlQueryService.CreateGuidTableParameter("@Ids", equipmentFilter.SyncFilter.IdsToLoad));
            }
         }
         // @CompanyIds from the default filter is bound whenever that list has entries,
         // independently of the mode. It feeds the company clause written by
         // BuildLoadEquipmentsQueryCompanyPart.
         if (equipmentFilter.DefaultFilterSettings != null && equipmentFilter.DefaultFilterSettings.CompanyIds != null && equipmentFilter.DefaultFilterSettings.CompanyIds.Count > 0)
         {
            loadEquipmentCommand.Parameters.Add(SqlQueryService.CreateGuidTableParameter("@CompanyIds", equipmentFilter.DefaultFilterSettings.CompanyIds));
         }
      }

      /// <summary>
      /// Maps one reader row to an Equipment. For a delete sync action only Id is read, which is
      /// enough to identify rows to remove. Otherwise all columns are read, purchase fields only in
      /// the modes whose query joins PV.EquipmentPurchase, and Capacity is converted back from the
      /// reference unit in conversion mode.
      /// </summary>
      private static Common.Equipment.Equipment ReadEquipment(EquipmentFilter equipmentFilter, SyncAction syncAction, Dictionary<Guid, decimal> unitConversions,
         DataAccessReaderResult reader)
      {
         var equipment = new Common.Equipment.Equipment();

         equipment.Id = reader.GetEntityId<Guid>("Id");
         // The delete check uses the same syncAction that BuildLoadEquipmentsQuery received, so
         // the columns read here match the query that produced the row.
         if (syncAction != SyncAction.Delete)
         {
            equipment.EquipmentKindId = SqlQueryService.GetInt32FromDataReader(reader, "EquipmentKindId");
            equipment.Name = SqlQueryService.GetStringFromDataReader(reader, "Name");
            equipment.Registration = SqlQueryService.GetStringFromDataReader(reader, "Registration");
            equipment.HorsePower = SqlQueryService.GetNullableDecimalFromDataReader(reader, "HorsePower");
            equipment.Comment = SqlQueryService.GetStringFromDataReader(reader, "Comment");
            equipment.IsVisible = SqlQueryService.GetSmallIntFromDataReader(reader, "IsVisible");
            equipment.FarmGroupId = SqlQueryService.GetNullableGuidFromDataReader(reader, "FarmGroupId");
            equipment.CompanyId = SqlQueryService.GetNullableGuidFromDataReader(reader, "CompanyId");
            equipment.ImageId = SqlQueryService.GetGuidFromDataReader(reader, "ImageId");
            equipment.SupportId = SqlQueryService.GetGuidFromDataReader(reader, "SupportId");
            equipment.IsSelfPropelled = SqlQueryService.GetSmallIntFromDataReader(reader, "IsSelfPropelled");
            equipment.Order = SqlQueryService.GetNullableIntFromDataReader(reader, "EquipmentOrder");
            equipment.ROMANumber = SqlQueryService.GetStringFromDataReader(reader, "ROMANumber");
            equipment.PurchaseDate = SqlQueryService.GetNullableDateFromDataReader(reader, "PurchaseDate");
            equipment.LastControlDate = SqlQueryService.GetNullableDateFromDataReader(reader, "LastControlDate");
            equipment.ControlReference = SqlQueryService.GetStringFromDataReader(reader, "ControlReference");
            equipment.ReganipNumber = SqlQueryService.GetStringFromDataReader(reader, "REGANINumber");
            equipment.Property = SqlQueryService.GetNullableBoolFromDataReader(reader, "Property");
            equipment.ManualApplication = SqlQueryService.GetNullableBoolFromDataReader(reader, "ManualApplication");
            equipment.CapacityUnitId = SqlQueryService.GetGuidFromDataReader(reader, "CapacityUnitId");
            equipment.Capacity = SqlQueryService.GetNullableDecimalFromDataReader(reader, "Capacity");

            // These columns exist only in the modes where BuildLoadEquipmentsQuery adds the
            // EquipmentPurchase join and its columns. The two conditions must stay identical, or
            // the reader would ask for columns the query did not select.
            if (equipmentFilter.EquipmentMode.HasFlag(EquipmentMode.LoadedForFarmGroupDefaultFilter) || equipmentFilter.EquipmentMode.HasFlag(EquipmentMode.LoadedForSync))
            {
               equipment.PurchaseAmount = SqlQueryService.GetNullableDecimalFromDataReader(reader, "Amount");
               equipment.DepreciationHarvestYearCount = SqlQueryService.GetNullableIntFromDataReader(reader, "DepreciationHarvestYearCount");
               equipment.PurchaseHarvestYearId = SqlQueryService.GetNullableGuidFromDataReader(reader, "HarvestYearId");
            }

            // This is the reverse of the store-side conversion in AddEquipments and
            // UpdateEquipments. A stored reference value for unit U comes back as
            // ConvertFromReferenceUnit(U, value, table). A null Capacity or a null unit is
            // returned as stored.
            if (equipmentFilter.UnitConversionMode == UnitConversionMode.ConversionToReferenceUnitOnStore)
            {
               if (equipment.Capacity != null)
               {
                  if (equipment.CapacityUnitId != null)
                  {
                     equipment.Capacity = CommonUnitRuleDalService.ConvertFromReferenceUnit(
                        (Guid)equipment.CapacityUnitId,
                        equipment.Capacity,
                        unitConversions);
                  }
               }
            }
         }

         return equipment;
      }

      private static String BuildLoadEquipmentsQuery(EquipmentFilter equipmentFilter, SyncAction syncAction, BusinessResult<EquipmentCollection> equipmentsBR, ConnectBase connect)
      {
         // DISTINCT is used because the optional joins can add rows per equipment. Column order
         // here does not matter to ReadEquipment, which reads by name.
         String query =
 @"@SELECT DISTINCT PV.Equipment.Id, PV.Equipment.EquipmentKindId, PV.Equipment.Name, PV.Equipment.Registration
                        , PV.Equipment.Capacity, PV.Equipment.CapacityUnitId, PV.Equipment.HorsePower, PV.Equipment.Comment
                        , PV.Equipment.ImageId, PV.Equipment.IsVisible, PV.Equipment.FarmGroupId, PV.Equipment.CompanyId
                        , PV.Equipment.DomainId, PV.Equipment.SupportId, PV.Equipment.IsSelfPropelled
                        , PV.Equipment.EquipmentOrder, PV.Equipment.ROMANumber, PV.Equipment.PurchaseDate, PV.Equipment.LastControlDate ,PV.Equipment.ControlReference
                        , PV.Equipment.REGANINumber
                        , PV.Equipment.Property
                        , PV.Equipment.ManualApplication";


         // The same two-flag condition appears in the join below and in ReadEquipment. The
         // selected purchase columns, the join and the reader must all use it.
         if (equipmentFilter.EquipmentMode.HasFlag(EquipmentMode.LoadedForFarmGroupDefaultFilter) || equipmentFilter.EquipmentMode.HasFlag(EquipmentMode.LoadedForSync))
         {
            query += ", P.HarvestYearId, P.Amount, P.DepreciationHarvestYearCount ";
         }

         // The query text is concatenated with explicit leading and trailing spaces, so each
         // appended fragment has to keep its own surrounding spaces.
         query += " @FROM PV.Equipment ";

         // A LEFT OUTER JOIN keeps equipments that have no purchase row. For those equipments the
         // purchase columns come back null.
         if (equipmentFilter.EquipmentMode.HasFlag(EquipmentMode.LoadedForFarmGroupDefaultFilter) || equipmentFilter.EquipmentMode.HasFlag(EquipmentMode.LoadedForSync))
         {
            query += "LEFT OUTER JOIN PV.EquipmentPurchase P ON P.EquipmentId = PV.Equipment.Id AND P.DomainId = PV.Equipment.DomainId ";
         }

         //Chargement l'onglet latral 'Exploitation' =>  FarmGroupId non null, CompanyId null
         if (equipmentFilter.EquipmentMode.HasFlag(EquipmentMode.LoadedForFarmGroupDefaultFilter))
         {
            // The farm group branch is tested first with HasFlag, so a mode that combines the farm
            // group flag with other flags always takes this branch, never the company or sync
            // branch.
            query = BuildLoadEquipmentsQueryFarmPart(equipmentFilter, syncAction, equipmentsBR, connect, query);
         }
         //Chargement de l'onglet latral 'Sites d'intervention' =>  CompanyId non null, FarmgroupId null
         else if (equipmentFilter.EquipmentMode == EquipmentMode.LoadedForCompanyDefaultFilter)
         {
            // The company branch needs the mode to equal LoadedForCompanyDefaultFilter exactly.
            query = BuildLoadEquipmentsQueryCompanyPart(equipmentFilter, syncAction, query);
         }
         //Chargement de la synchronisation.
         else if (equipmentFilter.EquipmentMode == EquipmentMode.LoadedForSync && equipmentFilter.FilterInfoLevels.HasFlag(FilterInfoLevels.SynchronisationInfo))
         {
            // Reached only when the mode equals LoadedForSync and sync info is requested, and it
            // reads SyncFilter unguarded, so SyncFilter must be set in that case.
            query += @" @WHERE PV.Equipment.DomainId = @DomainId  ";
            // With FarmGroupIds {F1} and CompanyIds {C1} the query keeps equipments of either
            // company C1 or farm group F1. With only F1 it keeps farm group F1. With only C1 it
            // keeps company C1. With neither list it keeps the whole domain. Each reference here
            // has its table parameter bound by SetLoadEquipmentParameters under the same non-empty
            // condition.
            if (equipmentFilter.SyncFilter.FarmGroupIds != null && equipmentFilter.SyncFilter.FarmGroupIds.Any())
            {
               if (equipmentFilter.SyncFilter.CompanyIds != null && equipmentFilter.SyncFilter.CompanyIds.Any())
               {
                  query += "and ((PV.Equipment.CompanyId IN (select id from @CompanyIds)) or (PV.Equipment.FarmGroupId in (select id from @FarmGroupIds)))";
               }
               else
               {
                  query += "and (PV.Equipment.FarmGroupId IN (select id from @FarmGroupIds))";
               }
            }
            else
            {
               if (equipmentFilter.SyncFilter.CompanyIds != null && equipmentFilter.SyncFilter.CompanyIds.Any())
               {
                  query += "and (PV.Equipment.CompanyId IN (select id from @CompanyIds))";
               }
            }

            // Narrows the sync load to the listed ids. The clause is added on top of any farm
            // group or company clause above.
            if (equipmentFilter.SyncFilter.IdsToLoad != null && equipmentFilter.SyncFilter.IdsToLoad.Any())
            {
               query += @"AND PV.Equipment.Id in (select id from @Ids) ";
            }
         }
         //Display only visible items in the application.
         if (equipmentFilter.DefaultFilterSettings != null && equipmentFilter.DefaultFilterSettings.DisplayOnlyVisibleInList && !equipmentFilter.FilterInfoLevels.HasFlag(FilterInfoLevels.SynchronisationInfo))
         {
            // Skipped in sync mode, so sync loads also return hidden equipments, including those
            // hidden by EquipmentVisibility during a delete.
            query += " AND PV.Equipment.IsVisible = 1 ";
         }

         query += " ; ";

         return query;
      }

      /// <summary>
      /// Writes the WHERE part for the company side tab. In C# &amp;&amp; binds tighter than ||, so
      /// this reads as two alternatives: a non-sync filter with default CompanyIds, or a sync
      /// filter with a non-delete action and sync CompanyIds. If neither holds, the text gets no
      /// WHERE part here.
      /// </summary>
      private static String BuildLoadEquipmentsQueryCompanyPart(EquipmentFilter equipmentFilter, SyncAction syncAction, String query)
      {
         // The first test compares FilterInfoLevels with SynchronisationInfo for exact equality,
         // unlike the HasFlag test in the second alternative. DefaultFilterSettings is read
         // unguarded in the first alternative and SyncFilter in the second, so each must be set
         // when its alternative is evaluated.
         if ((equipmentFilter.FilterInfoLevels != FilterInfoLevels.SynchronisationInfo) && (equipmentFilter.DefaultFilterSettings.CompanyIds != null) &&
            equipmentFilter.DefaultFilterSettings.CompanyIds.Any()
            || (equipmentFilter.FilterInfoLevels.HasFlag(FilterInfoLevels.SynchronisationInfo) && syncAction != SyncAction.Delete && equipmentFilter.SyncFilter.CompanyIds != null &&
                equipmentFilter.SyncFilter.CompanyIds.Any()))
         {
            // This clause relies on @CompanyIds. SetLoadEquipmentParameters binds it from
            // DefaultFilterSettings.CompanyIds, or from SyncFilter.CompanyIds only in
            // LoadedForSync mode.
            query += @" @WHERE PV.Equipment.DomainId = @DomainId 
                                         AND PV.Equipment.CompanyId IN (SELECT id FROM @CompanyIds) ";
         }

         return query;
      }

      /// <summary>
      /// Writes the WHERE part for the farm group side tab. It opens a parenthesised condition on
      /// the farm group ids, and in non-sync loads either closes it or extends it with an OR on
      /// companies depending on the customer kind and rights. It is reached only when the mode has
      /// the LoadedForFarmGroupDefaultFilter flag.
      /// </summary>
      private static String BuildLoadEquipmentsQueryFarmPart(EquipmentFilter equipmentFilter, SyncAction syncAction, BusinessResult<EquipmentCollection> equipmentsBR,
         ConnectBase connect, String query)
      {
         // The same two-alternative shape as the company part. In the first alternative only a
         // non-null FarmGroupIds list is required, because SetLoadEquipmentParameters binds a
         // one-element list when it is empty.
         if ((equipmentFilter.FilterInfoLevels != FilterInfoLevels.SynchronisationInfo && equipmentFilter.DefaultFilterSettings.FarmGroupIds != null) ||
             (equipmentFilter.FilterInfoLevels.HasFlag(FilterInfoLevels.SynchronisationInfo) && syncAction != SyncAction.Delete && equipmentFilter.SyncFilter.FarmGroupIds != null && equipmentFilter.SyncFilter.FarmGroupIds.Any()))
         {
            // The join to PV.FarmGroup is also scoped by DomainId. The opening "AND ( (" is closed
            // by one of the two appends below in the non-sync path.
            query += @"  LEFT OUTER JOIN PV.FarmGroup ON PV.FarmGroup.Id = PV.Equipment.FarmGroupId AND PV.FarmGroup.DomainId = PV.Equipment.DomainId                                  
                            @WHERE PV.Equipment.DomainId = @DomainId 
                            AND ( 
                                    (PV.FarmGroup.Id IN (SELECT id FROM @FarmGroupIds))  ";
         }

         // The rights lookup and customer kind are needed only outside sync, so sync loads do not
         // query function rights.
         if (!equipmentFilter.FilterInfoLevels.HasFlag(FilterInfoLevels.SynchronisationInfo))
         {
            // The connection is cast directly to Connect, which throws at run time for a
            // ConnectBase of another type. Failures of the lookup are written into equipmentsBR.
            FunctionManager functions = ComputeRightDalService.GetFunctions((Connect)connect, equipmentsBR, false);
            CustomerKind customerKind = FunctionManagerServerHelper.GetSolutionCustomerKind();

            // The OR clause needs all of these: the company-filter flag set alongside the farm
            // group flag, a Polyvalence or PrestaCover customer kind, and function "29" present
            // with a RightType other than None. When any of them fails, the condition is closed
            // with only the farm group test.
            if (((equipmentFilter.EquipmentMode & EquipmentMode.LoadedForCompanyDefaultFilter) == EquipmentMode.LoadedForCompanyDefaultFilter) && (customerKind == CustomerKind.Polyvalence ||
                customerKind == CustomerKind.PrestaCover) && functions.GetFunction("29") != null &&
                functions.GetFunction("29").RightType != RightType.None)
            {
               //Display all equipments belonging to farm groups in the search farm group list.
               query += @"      OR 
                                        (  PV.Equipment.CompanyId IN (  SELECT DISTINCT PV.FarmGroup.CompanyId as CompanyId
                                                                        FROM PV.FarmGroup
                                                                        WHERE PV.FarmGroup.DomainId = @DomainId
                                                                        AND PV.FarmGroup.Id IN (SELECT Id FROM @FarmGroupIds)
                                                                     )
                                        ) 
                                ) ";
            }
            else
            {
               query += " ) ";
            }
         }

         return query;
      }

      /// <summary>
      /// Loads repartitions for all given ids in one call and attaches a new list to each equipment
      /// that has entries. Equipments with no entry keep their current EquipmentRepartitions value.
      /// Failures are reported through the shared br.
      /// </summary>
      private static void LoadAndSetEquipmentRepartitions(
         IEnumerable<Common.Equipment.Equipment> equipments,
         ConnectBase connect,
         BusinessResult br)
      {
         // The DAL writes into the caller's br, so its failure is visible both to the check below
         // and to the caller.
         var equipmentRepartitionDAL = new EquipmentRepartitionDAL
         {
            Connect = connect,
            BR = br,
         };

         //On complte les quipements avec ses repartition
         var allEquipmentsRepartition = equipmentRepartitionDAL.Load(equipments.Select(item => item.Id));

         // Attaching is skipped when the load failed. Equipments then keep whatever repartitions
         // they had before.
         if (br.IsSuccess)
         {
            foreach (var equipment in equipments)
            {
               if (allEquipmentsRepartition.ContainsKey(equipment.Id))
               {
                  // Each equipment gets its own list copied from the loaded entries, so changes to
                  // one equipment's list do not affect the loaded dictionary.
                  equipment.EquipmentRepartitions = new List<EquipmentRepartition>(allEquipmentsRepartition[equipment.Id]);
               }
            }
         }
      }

      /// <summary>
      /// Loads guidances for all equipments in one query and assigns each one to the equipment with
      /// the same id. When an equipment has no guidance row, its EquipmentGuidance property is left
      /// untouched.
      /// </summary>
      private void LoadAndSetEquipmentGuidances(
         BusinessResult<EquipmentCollection> equipmentsBR, ConnectBase connect,
         EquipmentCollection equipments)
      {
         // The same through-object cast as in AddEquipments, so a connection that is not a Connect
         // fails at run time here.
         var result = LoadEquipmentGuidances(equipments.Select(item => item.Id).ToList(), (Connect)(object)connect);
         // Merging first means a failed guidance load stops attachment and marks the whole load as
         // failed. A failed result from LoadEquipmentGuidances carries its violation into Merge.
         equipmentsBR.Merge(result);

         if (equipmentsBR.IsSuccess && result.Value != null && result.Value.Any())
         {
            foreach (var equipmentGuidance in result.Value)
            {
               // First always finds a match, because the query selected only guidance rows whose
               // EquipmentId is in the list built from these same equipments. If several rows
               // share an EquipmentId, the last one read is kept.
               equipments.First(item => item.Id == equipmentGuidance.EquipmentId).EquipmentGuidance = equipmentGuidance;
            }
         }
      }

      /// <summary>
      /// Loads guidance rows for the given ids in the current domain. On a SqlException it analyses
      /// the error into the result and returns it, so the caller sees the failure.
      /// </summary>
      private BusinessResult<EquipmentGuidanceCollection> LoadEquipmentGuidances(List<Guid> equipmentIds, Connect connect)
      {
         // A null id list is rejected. An empty list is still sent to the query and returns an
         // empty collection.
         ParameterHelper.CheckNullParameter(equipmentIds, nameof(equipmentIds));

         var br = new BusinessResult<EquipmentGuidanceCollection>();

         Connect connectLocal = null;

         var query = new StringBuilder(@"  SELECT EquipmentId
                                                                ,AttachTypeId
                                                                ,OffsetSideId
                                                                ,PositionEquipmentId
                                                                ,PositionAntennaId
                                                                ,SequencingModeId
                                                                ,DirectionalWheelsId
                                                                ,IsMotorized
                                                                ,Width
                                                                ,WidthCover
                                                                ,HelpSection
                                                                ,SectionCount
                                                                ,Section1
                                                                ,Section2
                                                                ,Section3
                                                                ,Section4
                                                                ,Section5
                                                                ,Section6
                                                                ,Section7
                                                                ,Section8
                                                                ,AttachPoint
                                                                ,OffsetValue
                                                                ,DistanceBetweenAxle
                                                                ,DistanceAntennaCenter
                                                                ,DistanceAntennaRearAxle
                                                                ,DistanceRearAxleRearCoupling
                                                                ,DistanceRearAxleFrontCoupling
                                                                ,HeightAntenna
                                                                ,DistanceEquipmentRearAxle
                                                                ,SequencingOneCount
                                                                ,SequencingToolTwoWidth
                                                                ,SequencingTwoCount
                                                                ,SequencingOffset
                                                                ,DistAttachToAxle
                                                                ,DistAxleToWork
                                                                ,NozzOpen
                                                                ,NozzClose
                                                                ,NozzCover
                                                                ,StateManual
                                                                ,StateAtStop
                                                                ,OpenCloseTime
                                                                ,NozzNum1
                                                                ,NozzNum2
                                                                ,NozzNum3
                                                                ,NozzNum4
                                                                ,NozzNum5
                                                                ,NozzNum6
                                                                ,NozzNum7
                                                                ,NozzNum8
                                                                ,NozzNum9
                                                                ,NozzNum10
                                                                ,NozzNum11
                                                                ,NozzNum12
                                                                ,NozzNum13
                                                                ,NozzNum14
                                                                ,NozzNum15
                                                                ,NozzNum16
                                                                ,AGAcqui
                                                                ,AGAgrAR
                                                                ,AGAgrAV
                                                                ,SequencingMarkeringWidth
                                                                FROM PV.EquipmentGuidance
                                                                WHERE PV.EquipmentGuidance.DomainId = @DomainId
                                                                AND PV.EquipmentGuidance.EquipmentId IN (SELECT Id FROM @EquipmentIds)");

         // Same scope pattern as AddEquipmentGuidances. On the SqlException path the return skips
         // the Complete below, so the scope is disposed uncompleted.
         using (var ts = Lanlavik.Data.TransactionScopeHelper.GetNewTransactionScope(DalHelper.GetTransactionScopeOption(connect)))
         {
            try
            {
               // Acquired inside try, so the finally block releases it on both the normal path and
               // the exception path.
               connectLocal = DalHelper.GetConnectLocal(connect);

               // The domain filter plus the id table restrict the rows to guidances of the
               // requested equipments in the current domain.
               using (SqlCommand cmd = connectLocal.CreateSqlCommand(query.ToString()))
               {
                  cmd.Parameters.Clear();
                  cmd.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
                  cmd.Parameters.Add(SqlQueryService.CreateGuidTableParameter("@EquipmentIds", equipmentIds));

                  // The reader is disposed before Complete is called, which happens after the try,
                  // once the connection has been released.
                  using (SqlDataReader reader = cmd.ExecuteReader())
                  {
                     // The collection is created even when no rows match, so a successful call
                     // never leaves Value null.
                     var equipmentGuidances = new EquipmentGuidanceCollection();

                     while (reader.Read())
                     {
                        equipmentGuidances.Add(ReadEquipmentGuidance(reader));
                     }

                     br.Value = equipmentGuidances;
                  }
               }
            }
            catch (SqlException sqlEx)
            {
               var queryManager = new SqlDataExceptionHandlerEquipmentGuidance();
               // The analysed violation makes br unsuccessful. LoadAndSetEquipmentGuidances then
               // merges it and skips the attachment step.
               queryManager.Analyze(sqlEx, br);
               return br;
            }
            finally
            {
               DalHelper.DisposeConnectLocal(connectLocal, connect);
            }

            // At this point br is successful unless something other than the handled SqlException
            // set a violation, so the scope is normally completed.
            if (br.IsSuccess)
            {
               ts.Complete();
            }
         }

         return br;
      }

      /// <summary>
      /// Maps one guidance row by column name. Numeric id columns are turned back into enums with
      /// GetValueOfEnum, reversing the GetNumericValue conversion used on insert and update.
      /// </summary>
      private static EquipmentGuidance ReadEquipmentGuidance(SqlDataReader reader)
      {
         return new EquipmentGuidance
         {
            EquipmentId = SqlQueryService.GetGuidFromDataReader(reader, "EquipmentId"),
            AttachType = EnumHelper.GetValueOfEnum<AttachType>(SqlQueryService.GetIntFromDataReader(reader, "AttachTypeId")),
            OffsetSide = EnumHelper.GetValueOfEnum<OffsetSide>(SqlQueryService.GetIntFromDataReader(reader, "OffsetSideId")),
            PositionEquipment = EnumHelper.GetValueOfEnum<PositionEquipment>(SqlQueryService.GetIntFromDataReader(reader, "PositionEquipmentId")),
            PositionAntenna = EnumHelper.GetValueOfEnum<PositionAntenna>(SqlQueryService.GetIntFromDataReader(reader, "PositionAntennaId")),
            SequencingMode = EnumHelper.GetValueOfEnum<SequencingMode>(SqlQueryService.GetIntFromDataReader(reader, "SequencingModeId")),
            DirectionalWheels = EnumHelper.GetValueOfEnum<DirectionalWheels>(SqlQueryService.GetIntFromDataReader(reader, "DirectionalWheelsId")),
            IsMotorized = SqlQueryService.GetSmallIntFromDataReader(reader, "IsMotorized"),
            Width = SqlQueryService.GetDecimalFromDataReader(reader, "Width"),
            WidthCover = SqlQueryService.GetDecimalFromDataReader(reader, "WidthCover"),
            HelpSection = SqlQueryService.GetSmallIntFromDataReader(reader, "HelpSection"),
            SectionCount = SqlQueryService.GetIntFromDataReader(reader, "SectionCount"),
            Section1 = SqlQueryService.GetDecimalFromDataReader(reader, "Section1"),
            Section2 = SqlQueryService.GetDecimalFromDataReader(reader, "Section2"),
            Section3 = SqlQueryService.GetDecimalFromDataReader(reader, "Section3"),
            Section4 = SqlQueryService.GetDecimalFromDataReader(reader, "Section4"),
            Section5 = SqlQueryService.GetDecimalFromDataReader(reader, "Section5"),
            Section6 = SqlQueryService.GetDecimalFromDataReader(reader, "Section6"),
            Section7 = SqlQueryService.GetDecimalFromDataReader(reader, "Section7"),
            Section8 = SqlQueryService.GetDecimalFromDataReader(reader, "Section8"),
            AttachPoint = SqlQueryService.GetDecimalFromDataReader(reader, "AttachPoint"),
            OffsetValue = SqlQueryService.GetDecimalFromDataReader(reader, "OffsetValue"),
            DistanceBetweenAxle = SqlQueryService.GetDecimalFromDataReader(reader, "DistanceBetweenAxle"),
            DistanceAntennaCenter = SqlQueryService.GetDecimalFromDataReader(reader, "DistanceAntennaCenter"),
            DistanceAntennaRearAxle = SqlQueryService.GetDecimalFromDataReader(reader, "DistanceAntennaRearAxle"),
            DistanceRearAxleRearCoupling = SqlQueryService.GetDecimalFromDataReader(reader, "DistanceRearAxleRearCoupling"),
            DistanceRearAxleFrontCoupling = SqlQueryService.GetDecimalFromDataReader(reader, "DistanceRearAxleFrontCoupling"),
            HeightAntenna = SqlQueryService.GetDecimalFromDataReader(reader, "HeightAntenna"),
            DistanceEquipmentRearAxle = SqlQueryService.GetDecimalFromDataReader(reader, "DistanceEquipmentRearAxle"),
            SequencingOneCount = SqlQueryService.GetIntFromDataReader(reader, "SequencingOneCount"),
            SequencingToolTwoWidth = SqlQueryService.GetDecimalFromDataReader(reader, "SequencingToolTwoWidth"),
            SequencingTwoCount = SqlQueryService.GetIntFromDataReader(reader, "SequencingTwoCount"),
            SequencingOffset = SqlQueryService.GetDecimalFromDataReader(reader, "SequencingOffset"),
            DistAttachToAxle = SqlQueryService.GetDecimalFromDataReader(reader, "DistAttachToAxle"),
            DistAxleToWork = SqlQueryService.GetDecimalFromDataReader(reader, "DistAxleToWork"),
            NozzOpen = SqlQueryService.GetIntFromDataReader(reader, "NozzOpen"),
            NozzClose = SqlQueryService.GetIntFromDataReader(reader, "NozzClose"),
            NozzCover = SqlQueryService.GetIntFromDataReader(reader, "NozzCover"),
            StateManual = SqlQueryService.GetSmallIntFromDataReader(reader, "StateManual"),
            StateAtStop = SqlQueryService.GetSmallIntFromDataReader(reader, "StateAtStop"),
            OpenCloseTime = SqlQueryService.GetIntFromDataReader(reader, "OpenCloseTime"),
            NozzNum1 = SqlQueryService.GetIntFromDataReader(reader, "NozzNum1"),
            NozzNum2 = SqlQueryService.GetIntFromDataReader(reader, "NozzNum2"),
            NozzNum3 = SqlQueryService.GetIntFromDataReader(reader, "NozzNum3"),
            NozzNum4 = SqlQueryService.GetIntFromDataReader(reader, "NozzNum4"),
            NozzNum5 = SqlQueryService.GetIntFromDataReader(reader, "NozzNum5"),
            NozzNum6 = SqlQueryService.GetIntFromDataReader(reader, "NozzNum6"),
            NozzNum7 = SqlQueryService.GetIntFromDataReader(reader, "NozzNum7"),
            NozzNum8 = SqlQueryService.GetIntFromDataReader(reader, "NozzNum8"),
            NozzNum9 = SqlQueryService.GetIntFromDataReader(reader, "NozzNum9"),
            NozzNum10 = SqlQueryService.GetIntFromDataReader(reader, "NozzNum10"),
            NozzNum11 = SqlQueryService.GetIntFromDataReader(reader, "NozzNum11"),
            NozzNum12 = SqlQueryService.GetIntFromDataReader(reader, "NozzNum12"),
            NozzNum13 = SqlQueryService.GetIntFromDataReader(reader, "NozzNum13"),
            NozzNum14 = SqlQueryService.GetIntFromDataReader(reader, "NozzNum14"),
            NozzNum15 = SqlQueryService.GetIntFromDataReader(reader, "NozzNum15"),
            NozzNum16 = SqlQueryService.GetIntFromDataReader(reader, "NozzNum16"),
            AGAcqui = SqlQueryService.GetIntFromDataReader(reader, "AGAcqui"),
            AGAgrAR = SqlQueryService.GetIntFromDataReader(reader, "AGAgrAR"),
            AGAgrAV = SqlQueryService.GetIntFromDataReader(reader, "AGAgrAV"),
            SequencingMarkeringWidth = SqlQueryService.GetDecimalFromDataReader(reader, "SequencingMarkeringWidth"),
         };
      }

      #endregion

      #region Data Updater

      #region Equipments
      /// <summary>
      /// Updates the equipment rows of the given items on the caller's connection, with the same
      /// capacity conversion as AddEquipments. Only the PV.Equipment row is changed: supports,
      /// guidances, maintenances, repartitions and purchases are not touched here. Economics are
      /// not invalidated either.
      /// </summary>
      public static BusinessResult UpdateEquipments(
         EquipmentFilter filter,
         IEnumerable<Common.Equipment.Equipment> equipments,
         ConnectBase connect)
      {
         ParameterHelper.CheckNullParameter(equipments, nameof(equipments));
         ParameterHelper.CheckNullParameter(filter, "equipmentFilter");

         // Same flag check as the other public entry points, done before the session is opened.
         SyncSqlQueryService.CheckSyncNullParameter((filter.FilterInfoLevels & FilterInfoLevels.SynchronisationInfo) == FilterInfoLevels.SynchronisationInfo);

         var br = new BusinessResult();

         // The session wraps the caller's connect, so these updates join the caller's work and
         // report into a new result that is returned to the caller.
         using (var dos = new DataAccessSession<SqlDataExceptionHandlerEquipment>(connect, br))
         {
            Dictionary<Guid, decimal> unitConversions = null;
            if (filter.UnitConversionMode == UnitConversionMode.ConversionToReferenceUnitOnStore)
            {
               unitConversions = CommonUnitRuleDalService.GetUnitConversions(UnitUsageKinds.Commercial, dos.Connection, br);
            }
            // An early return here skips every update and leaves the session uncompleted.
            if (!br.IsSuccess) { return br; }

            Decimal? convertedCapacity = null;

            // Nulls are skipped. Each item gets a new command built from the shared
            // UpdateEquipmentsQuery text.
            foreach (var equipment in equipments.Where(item => item != null))
            {
               using (var cmdUpdateEquipment = dos.CreateSqlCommand(UpdateEquipmentsQuery))
               {
                  cmdUpdateEquipment.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
                  cmdUpdateEquipment.Parameters.Add(SqlQueryService.CreateGuidParameter("@Id", equipment.Id));
                  cmdUpdateEquipment.Parameters.Add(SqlQueryService.CreateIntParameter("@EquipmentKindId", equipment.EquipmentKindId));
                  cmdUpdateEquipment.Parameters.Add(SqlQueryService.CreateStringParameter("@Name", equipment.Name, false));
                  cmdUpdateEquipment.Parameters.Add(SqlQueryService.CreateGuidParameter("@ImageId", equipment.ImageId));
                  cmdUpdateEquipment.Parameters.Add(SqlQueryService.CreateStringParameter("@Registration", equipment.Registration, false));
                  cmdUpdateEquipment.Parameters.Add(SqlQueryService.CreateDecimalParameter("@HorsePower", equipment.HorsePower));
                  cmdUpdateEquipment.Parameters.Add(SqlQueryService.CreateStringParameter("@Comment", equipment.Comment, false));
                  cmdUpdateEquipment.Parameters.Add(SqlQueryService.CreateIntParameter("@IsVisible", (Int32)equipment.IsVisible));
                  cmdUpdateEquipment.Parameters.Add(SqlQueryService.CreateNullableGuidParameter("@FarmGroupId", equipment.FarmGroupId));
                  cmdUpdateEquipment.Parameters.Add(SqlQueryService.CreateNullableGuidParameter("@CompanyId", equipment.CompanyId));
                  cmdUpdateEquipment.Parameters.Add(SqlQueryService.CreateGuidParameter("@SupportId", equipment.SupportId));
                  cmdUpdateEquipment.Parameters.Add(SqlQueryService.CreateSmallIntParameter("@IsSelfPropelled", equipment.IsSelfPropelled));
                  cmdUpdateEquipment.Parameters.Add(SqlQueryService.CreateNullableIntParameter("@EquipmentOrder", equipment.Order));
                  cmdUpdateEquipment.Parameters.Add(SqlQueryService.CreateStringParameter("@ROMANumber", equipment.ROMANumber, false));
                  cmdUpdateEquipment.Parameters.Add(SqlQueryService.CreateNullableDateParameter("@PurchaseDate", equipment.PurchaseDate));
                  cmdUpdateEquipment.Parameters.Add(SqlQueryService.CreateNullableDateParameter("@LastControlDate", equipment.LastControlDate));
                  cmdUpdateEquipment.Parameters.Add(SqlQueryService.CreateStringParameter("@ControlReference", equipment.ControlReference, false));
                  cmdUpdateEquipment.Parameters.Add(SqlQueryService.CreateNullableGuidParameter("@CapacityUnitId", equipment.CapacityUnitId));
                  cmdUpdateEquipment.Parameters.Add(SqlQueryService.CreateStringParameter("@ReganipNumber", equipment.ReganipNumber, false));
                  cmdUpdateEquipment.Parameters.Add(SqlQueryService.CreateNullableBoolParameter("@Property", equipment.Property));
                  cmdUpdateEquipment.Parameters.Add(SqlQueryService.CreateNullableBoolParameter("@ManualApplication", equipment.ManualApplication));

                  // The same three-way conversion choice as in AddEquipments. Both copies must
                  // stay identical so that inserted and updated rows store Capacity in the same
                  // unit.
                  if (filter.UnitConversionMode == UnitConversionMode.ConversionToReferenceUnitOnStore)
                  {
                     if (equipment.CapacityUnitId != null)
                     {
                        convertedCapacity = CommonUnitRuleDalService.ConvertToReferenceUnit(
                           (Guid)equipment.CapacityUnitId,
                           equipment.Capacity,
                           unitConversions);
                     }
                     else
                     {
                        convertedCapacity = equipment.Capacity;
                     }
                  }
                  else
                  {
                     convertedCapacity = equipment.Capacity;
                  }

                  cmdUpdateEquipment.Parameters.Add(SqlQueryService.CreateDecimalParameter("@Capacity", convertedCapacity));

                  // The next line MUST ONLY HAPPEN at the time of insert operation into the server code not in client code!!! Client code must NOT
                  // be aware of the SyncId for actions on the equipment table and in particular the insert action!
                  // A new SyncId must be generated in the SpecificSqlQueryService.StoreModification in that case because
                  // no generated SyncId is sent with an 'insert' operation from the client to the server for the sake of simplicity on the client side!
                  SyncSqlQueryService.UseContextInQuery(SyncConcept, cmdUpdateEquipment);

                  // The number of affected rows is not checked, so an item whose Id or DomainId
                  // does not match updates nothing and is not reported.
                  cmdUpdateEquipment.ExecuteNonQuery();
               }
            }

            // The session is completed only if every update and the conversion lookup left br
            // successful.
            if (br.IsSuccess)
            {
               dos.Complete();
            }
         }

         return br;
      }
      #endregion Equipments

      #region Equipments Management

      /// <summary>
      /// For each id, calls LockRecordWithSyncContext on PV.Equipment with the Id key column and
      /// the Equipment sync concept, without changing any column here. It stops at the first
      /// failure. An empty id list returns a successful result.
      /// </summary>
      public static BusinessResult SimulateEquipmentUpdates(
         IEnumerable<Guid> equipmentIds,
         ConnectBase connect)
      {
         var br = new BusinessResult();
         foreach (var equipmentId in equipmentIds)
         {
            // The key value is passed as the id's string form under the column name "Id", which is
            // the primary key used by every equipment query in this class.
            br.Merge(SyncSqlQueryService.LockRecordWithSyncContext(SyncConcept, "PV.Equipment",
               new List<TableKeyColumn> { new TableKeyColumn { Name = "Id", Value = equipmentId.ToString() } }, connect));
            // Returning on the first failure leaves later ids unlocked. Locks already taken are
            // not undone here.
            if (!br.IsSuccess) { return br; }
         }
         return br;
      }
      #endregion Equipments Management

      #region Equipment Guidance

      /// <summary>
      /// Updates the guidance row of each non-null entry, matched on DomainId and EquipmentId,
      /// inside a scope derived from the given connect. It stops at the first SqlException. An
      /// equipment that has no guidance row gets none from this method, because UPDATE affects zero
      /// rows and no insert follows.
      /// </summary>
      public static BusinessResult UpdateEquipmentGuidances(EquipmentGuidanceCollection equipmentGuidances, Connect connect)
      {
         ParameterHelper.CheckNullParameter(equipmentGuidances, nameof(equipmentGuidances));

         var br = new BusinessResult();

         StringBuilder query;

         Connect connectLocal = null;

         // Every guidance column is overwritten, so the entry has to be complete. The SET list
         // must stay in step with the INSERT in AddEquipmentGuidances.
         query = new StringBuilder(@" UPDATE PV.EquipmentGuidance
                                                                SET AttachTypeId = @AttachTypeId
                                                                ,OffsetSideId = @OffsetSideId
                                                                ,PositionEquipmentId = @PositionEquipmentId
                                                                ,PositionAntennaId = @PositionAntennaId
                                                                ,SequencingModeId = @SequencingModeId
                                                                ,DirectionalWheelsId = @DirectionalWheelsId
                                                                ,IsMotorized = @IsMotorized
                                                                ,Width = @Width
                                                                ,WidthCover = @WidthCover
                                                                ,HelpSection = @HelpSection
                                                                ,SectionCount = @SectionCount
                                                                ,Section1 = @Section1
                                                                ,Section2 = @Section2
                                                                ,Section3 = @Section3
                                                                ,Section4 = @Section4
                                                                ,Section5 = @Section5
                                                                ,Section6 = @Section6
                                                                ,Section7 = @Section7
                                                                ,Section8 = @Section8
                                                                ,AttachPoint = @AttachPoint
                                                                ,OffsetValue = @OffsetValue
                                                                ,DistanceBetweenAxle = @DistanceBetweenAxle
                                                                ,DistanceAntennaCenter = @DistanceAntennaCenter
                                                                ,DistanceAntennaRearAxle = @DistanceAntennaRearAxle
                                                                ,DistanceRearAxleRearCoupling = @DistanceRearAxleRearCoupling
                                                                ,DistanceRearAxleFrontCoupling = @DistanceRearAxleFrontCoupling
                                                                ,HeightAntenna = @HeightAntenna
                                                                ,DistanceEquipmentRearAxle = @DistanceEquipmentRearAxle
                                                                ,SequencingOneCount = @SequencingOneCount
                                                                ,SequencingToolTwoWidth = @SequencingToolTwoWidth
                                                                ,SequencingTwoCount = @SequencingTwoCount
                                                                ,SequencingOffset = @SequencingOffset
                                                                ,DistAttachToAxle = @DistAttachToAxle
                                                                ,DistAxleToWork = @DistAxleToWork
                                                                ,NozzOpen = @NozzOpen
                                                                ,NozzClose = @NozzClose
                                                                ,NozzCover = @NozzCover
                                                                ,StateManual = @StateManual
                                                                ,StateAtStop = @StateAtStop
                                                                ,OpenCloseTime = @OpenCloseTime
                                                                ,NozzNum1 = @NozzNum1
                                                                ,NozzNum2 = @NozzNum2
                                                                ,NozzNum3 = @NozzNum3
                                                                ,NozzNum4 = @NozzNum4
                                                                ,NozzNum5 = @NozzNum5
                                                                ,NozzNum6 = @NozzNum6
                                                                ,NozzNum7 = @NozzNum7
                                                                ,NozzNum8 = @NozzNum8
                                                                ,NozzNum9 = @NozzNum9
                                                                ,NozzNum10 = @NozzNum10
                                                                ,NozzNum11 = @NozzNum11
                                                                ,NozzNum12 = @NozzNum12
                                                                ,NozzNum13 = @NozzNum13
                                                                ,NozzNum14 = @NozzNum14
                                                                ,NozzNum15 = @NozzNum15
                                                                ,NozzNum16 = @NozzNum16
                                                                ,AGAcqui = @AGAcqui
                                                                ,AGAgrAR = @AGAgrAR
                                                                ,AGAgrAV = @AGAgrAV
                                                                ,SequencingMarkeringWidth = @SequencingMarkeringWidth
                                                                WHERE PV.EquipmentGuidance.DomainId = @DomainId
                                                                AND PV.EquipmentGuidance.EquipmentId = @EquipmentId;");

         // Same scope and local connection pattern as AddEquipmentGuidances, with Complete gated
         // on a successful result.
         using (var ts = Lanlavik.Data.TransactionScopeHelper.GetNewTransactionScope(DalHelper.GetTransactionScopeOption(connect)))
         {
            try
            {
               connectLocal = DalHelper.GetConnectLocal(connect);
               // Null entries are skipped without any record in br.
               foreach (var equipmentGuidance in equipmentGuidances)
               {
                  if (equipmentGuidance != null)
                  {
                     try
                     {
                        using (SqlCommand cmd = connectLocal.CreateSqlCommand(query.ToString()))
                        {
                           cmd.Parameters.Clear();
                           cmd.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
                           cmd.Parameters.Add(SqlQueryService.CreateGuidParameter("@EquipmentId", equipmentGuidance.EquipmentId));
                           cmd.Parameters.Add(SqlQueryService.CreateIntParameter("@AGAcqui", equipmentGuidance.AGAcqui));
                           cmd.Parameters.Add(SqlQueryService.CreateIntParameter("@AGAgrAR", equipmentGuidance.AGAgrAR));
                           cmd.Parameters.Add(SqlQueryService.CreateIntParameter("@AGAgrAV", equipmentGuidance.AGAgrAV));
                           cmd.Parameters.Add(SqlQueryService.CreateDecimalParameter("@AttachPoint", equipmentGuidance.AttachPoint));
                           cmd.Parameters.Add(SqlQueryService.CreateDecimalParameter("@AttachTypeId", (Decimal)EnumHelper.GetNumericValue<AttachType>(equipmentGuidance.AttachType)));
                           cmd.Parameters.Add(SqlQueryService.CreateDecimalParameter("@DirectionalWheelsId", (Decimal)EnumHelper.GetNumericValue<DirectionalWheels>(equipmentGuidance.DirectionalWheels)));
                           cmd.Parameters.Add(SqlQueryService.CreateDecimalParameter("@DistanceAntennaCenter", equipmentGuidance.DistanceAntennaCenter));
                           cmd.Parameters.Add(SqlQueryService.CreateDecimalParameter("@DistanceAntennaRearAxle", equipmentGuidance.DistanceAntennaRearAxle));
                           cmd.Parameters.Add(SqlQueryService.CreateDecimalParameter("@DistanceBetweenAxle", equipmentGuidance.DistanceBetweenAxle));
                           cmd.Parameters.Add(SqlQueryService.CreateDecimalParameter("@DistanceEquipmentRearAxle", equipmentGuidance.DistanceEquipmentRearAxle));
                           cmd.Parameters.Add(SqlQueryService.CreateDecimalParameter("@DistanceRearAxleFrontCoupling", equipmentGuidance.DistanceRearAxleFrontCoupling));
                           cmd.Parameters.Add(SqlQueryService.CreateDecimalParameter("@DistanceRearAxleRearCoupling", equipmentGuidance.DistanceRearAxleRearCoupling));
                           cmd.Parameters.Add(SqlQueryService.CreateDecimalParameter("@DistAttachToAxle", equipmentGuidance.DistAttachToAxle));
                           cmd.Parameters.Add(SqlQueryService.CreateDecimalParameter("@DistAxleToWork", equipmentGuidance.DistAxleToWork));
                           cmd.Parameters.Add(SqlQueryService.CreateDecimalParameter("@HeightAntenna", equipmentGuidance.HeightAntenna));
                           cmd.Parameters.Add(SqlQueryService.CreateSmallIntParameter("@HelpSection", equipmentGuidance.HelpSection));
                           cmd.Parameters.Add(SqlQueryService.CreateSmallIntParameter("@IsMotorized", equipmentGuidance.IsMotorized));
                           cmd.Parameters.Add(SqlQueryService.CreateIntParameter("@NozzClose", equipmentGuidance.NozzClose));
                           cmd.Parameters.Add(SqlQueryService.CreateIntParameter("@NozzCover", equipmentGuidance.NozzCover));
                           cmd.Parameters.Add(SqlQueryService.CreateIntParameter("@NozzNum1", equipmentGuidance.NozzNum1));
                           cmd.Parameters.Add(SqlQueryService.CreateIntParameter("@NozzNum2", equipmentGuidance.NozzNum2));
                           cmd.Parameters.Add(SqlQueryService.CreateIntParameter("@NozzNum3", equipmentGuidance.NozzNum3));
                           cmd.Parameters.Add(SqlQueryService.CreateIntParameter("@NozzNum4", equipmentGuidance.NozzNum4));
                           cmd.Parameters.Add(SqlQueryService.CreateIntParameter("@NozzNum5", equipmentGuidance.NozzNum5));
                           cmd.Parameters.Add(SqlQueryService.CreateIntParameter("@NozzNum6", equipmentGuidance.NozzNum6));
                           cmd.Parameters.Add(SqlQueryService.CreateIntParameter("@NozzNum7", equipmentGuidance.NozzNum7));
                           cmd.Parameters.Add(SqlQueryService.CreateIntParameter("@NozzNum8", equipmentGuidance.NozzNum8));
                           cmd.Parameters.Add(SqlQueryService.CreateIntParameter("@NozzNum9", equipmentGuidance.NozzNum9));
                           cmd.Parameters.Add(SqlQueryService.CreateIntParameter("@NozzNum10", equipmentGuidance.NozzNum10));
                           cmd.Parameters.Add(SqlQueryService.CreateIntParameter("@NozzNum11", equipmentGuidance.NozzNum11));
                           cmd.Parameters.Add(SqlQueryService.CreateIntParameter("@NozzNum12", equipmentGuidance.NozzNum12));
                           cmd.Parameters.Add(SqlQueryService.CreateIntParameter("@NozzNum13", equipmentGuidance.NozzNum13));
                           cmd.Parameters.Add(SqlQueryService.CreateIntParameter("@NozzNum14", equipmentGuidance.NozzNum14));
                           cmd.Parameters.Add(SqlQueryService.CreateIntParameter("@NozzNum15", equipmentGuidance.NozzNum15));
                           cmd.Parameters.Add(SqlQueryService.CreateIntParameter("@NozzNum16", equipmentGuidance.NozzNum16));
                           cmd.Parameters.Add(SqlQueryService.CreateIntParameter("@NozzOpen", equipmentGuidance.NozzOpen));
                           cmd.Parameters.Add(SqlQueryService.CreateDecimalParameter("@OffsetSideId", (Decimal)EnumHelper.GetNumericValue<OffsetSide>(equipmentGuidance.OffsetSide)));
                           cmd.Parameters.Add(SqlQueryService.CreateDecimalParameter("@OffsetValue", equipmentGuidance.OffsetValue));
                           cmd.Parameters.Add(SqlQueryService.CreateIntParameter("@OpenCloseTime", equipmentGuidance.OpenCloseTime));
                           cmd.Parameters.Add(SqlQueryService.CreateDecimalParameter("@PositionAntennaId", (Decimal)EnumHelper.GetNumericValue<PositionAntenna>(equipmentGuidance.PositionAntenna)));
                           cmd.Parameters.Add(SqlQueryService.CreateDecimalParameter("@PositionEquipmentId", (Decimal)EnumHelper.GetNumericValue<PositionEquipment>(equipmentGuidance.PositionEquipment)));
                           cmd.Parameters.Add(SqlQueryService.CreateDecimalParameter("@Section1", equipmentGuidance.Section1));
                           cmd.Parameters.Add(SqlQueryService.CreateDecimalParameter("@Section2", equipmentGuidance.Section2));
                           cmd.Parameters.Add(SqlQueryService.CreateDecimalParameter("@Section3", equipmentGuidance.Section3));
                           cmd.Parameters.Add(SqlQueryService.CreateDecimalParameter("@Section4", equipmentGuidance.Section4));
                           cmd.Parameters.Add(SqlQueryService.CreateDecimalParameter("@Section5", equipmentGuidance.Section5));
                           cmd.Parameters.Add(SqlQueryService.CreateDecimalParameter("@Section6", equipmentGuidance.Section6));
                           cmd.Parameters.Add(SqlQueryService.CreateDecimalParameter("@Section7", equipmentGuidance.Section7));
                           cmd.Parameters.Add(SqlQueryService.CreateDecimalParameter("@Section8", equipmentGuidance.Section8));
                           cmd.Parameters.Add(SqlQueryService.CreateIntParameter("@SectionCount", equipmentGuidance.SectionCount));
                           cmd.Parameters.Add(SqlQueryService.CreateDecimalParameter("@SequencingModeId", (Decimal)EnumHelper.GetNumericValue<SequencingMode>(equipmentGuidance.SequencingMode)));
                           cmd.Parameters.Add(SqlQueryService.CreateDecimalParameter("@SequencingOffset", equipmentGuidance.SequencingOffset));
                           cmd.Parameters.Add(SqlQueryService.CreateIntParameter("@SequencingOneCount", equipmentGuidance.SequencingOneCount));
                           cmd.Parameters.Add(SqlQueryService.CreateDecimalParameter("@SequencingToolTwoWidth", equipmentGuidance.SequencingToolTwoWidth));
                           cmd.Parameters.Add(SqlQueryService.CreateIntParameter("@SequencingTwoCount", equipmentGuidance.SequencingTwoCount));
                           cmd.Parameters.Add(SqlQueryService.CreateSmallIntParameter("@StateAtStop", equipmentGuidance.StateAtStop));
                           cmd.Parameters.Add(SqlQueryService.CreateSmallIntParameter("@StateManual", equipmentGuidance.StateManual));
                           cmd.Parameters.Add(SqlQueryService.CreateDecimalParameter("@Width", equipmentGuidance.Width));
                           cmd.Parameters.Add(SqlQueryService.CreateDecimalParameter("@WidthCover", equipmentGuidance.WidthCover));
                           cmd.Parameters.Add(SqlQueryService.CreateDecimalParameter("@SequencingMarkeringWidth", equipmentGuidance.SequencingMarkeringWidth));
                           cmd.ExecuteNonQuery();
                        }
                     }
                     catch (SqlException sqlEx)
                     {
                        var queryManager = new SqlDataExceptionHandlerEquipmentGuidance();
                        // The handler records a violation tied to the failing entry, and the break
                        // leaves the remaining entries unprocessed.
                        queryManager.Analyze(sqlEx, equipmentGuidance, br);
                        break;
                     }
                  }
               }

               // Completes the scope only if no entry failed. Otherwise disposing it discards the
               // updates already executed in this scope.
               if (br.IsSuccess)
               {
                  ts.Complete();
               }
            }
            finally
            {
               // The local connection is released on every exit path.
               DalHelper.DisposeConnectLocal(connectLocal, connect);
            }
         }

         return br;
      }

      #endregion Equipment Guidance

      #endregion

      #region Data Deleting

      /// <summary>
      /// Deletes equipments that are not in use and hides those that are, in one RequiresNew
      /// transaction on its own connection. Before deleting the equipment rows it collects their
      /// support ids, invalidates economics and removes guidances, prices, maintenances,
      /// repartitions and purchases. Afterwards it removes the supports and the import/export
      /// associations. A SqlException is analysed into the result and the transaction is rolled
      /// back.
      /// </summary>
      public BusinessResult DeleteEquipments(EquipmentFilter equipmentFilter, List<Guid> equipmentIds)
      {
         ParameterHelper.CheckNullParameter(equipmentIds, nameof(equipmentIds));
         ParameterHelper.CheckNullParameter(equipmentFilter, nameof(equipmentFilter));

         SyncSqlQueryService.CheckSyncNullParameter((equipmentFilter.FilterInfoLevels & FilterInfoLevels.SynchronisationInfo) == FilterInfoLevels.SynchronisationInfo);

         var br = new BusinessResult();

         List<Guid> supportIds = null;

         // An empty id list returns a successful result without opening a transaction or a
         // connection.
         if (equipmentIds.Any())
         {
            // RequiresNew starts a transaction independent of any ambient one, so this deletion
            // commits or rolls back on its own, regardless of the caller's transaction.
            using (TransactionScope ts = Lanlavik.Data.TransactionScopeHelper.GetNewTransactionScope(TransactionScopeOption.RequiresNew))
            {
               try
               {
                  // A new Connect is opened here, so all steps below share this connection inside
                  // the RequiresNew transaction.
                  using (var connect = new Connect())
                  {
                     connect.Open();

                     //Retrieve used equipments!
                     var result =
                         new EquipmentRuleService().CheckEquipmentUsed(equipmentIds);

                     // The check result is merged, but the method continues even if it failed. The
                     // used list is read from result.Value in either case.
                     br.Merge(result);
                     List<Guid> usedEquipments = result.Value;
                     //Put equipments used to invisible!
                     var unusedEquipmentsList = EquipmentVisibility(equipmentIds, usedEquipments, connect);

                     // When every id is in use, the list is empty and only the visibility update
                     // and the association deletion run.
                     if (unusedEquipmentsList.Count > 0)
                     {
                        //--- Supports

                        StringBuilder query = new StringBuilder(
                        @" SELECT PV.Equipment.SupportId
                                              FROM PV.Equipment
                                              WHERE PV.Equipment.Id IN (SELECT Id FROM @unusedEquipmentsList)
                                              AND PV.Equipment.DomainId = @DomainId;");

                        // Support ids have to be read now, while the equipment rows still exist,
                        // because the equipment DELETE below removes the only link to them.
                        using (SqlCommand cmd = connect.CreateSqlCommand(query.ToString()))
                        {
                           cmd.Parameters.Clear();
                           cmd.Parameters.Add(SqlQueryService.CreateGuidTableParameter("@unusedEquipmentsList", unusedEquipmentsList));
                           cmd.Parameters.Add(SqlQueryService.CreateDomainIdParameter());

                           using (SqlDataReader reader = cmd.ExecuteReader())
                           {
                              // The list is created only inside this block. The support deletion
                              // below is inside the same block, so it never sees a null list.
                              supportIds = new List<Guid>();

                              while (reader.Read())
                              {
                                 supportIds.Add(SqlQueryService.GetGuidFromDataReader(reader, "SupportId"));
                              }
                           }
                        }

                        // Runs before the equipment rows are deleted, because it selects their
                        // farm groups from PV.Equipment. Run after the delete, it would find no
                        // rows.
                        InvalidateEconomic(unusedEquipmentsList, connect, br);//ExAR 3601 Appel mthode EconomicDalService.InvalidateEconomic en interne

                        //--- Guidance

                        var guidanceResult = DeleteEquipmentGuidances(unusedEquipmentsList, connect);
                        // Returning here skips ts.Complete, so the transaction rolls back,
                        // including the visibility update already done.
                        br.Merge(guidanceResult);
                        if (!br.IsSuccess) { return br; }

                        //--- Equipment Prices
                        // De-3273 : Delete Investment item also and the recoverable costs at a farm group level.
                        EquipmentPriceDalService.DeleteEquipmentPricesFromEquipment(unusedEquipmentsList, connect, br);
                        // Same early return for a failed price deletion.
                        if (!br.IsSuccess) { return br; }

                        //--- Maintenances
                        var equipmentMaintenanceDAL = new EquipmentMaintenanceDAL { BR = new BusinessResult(), Connect = connect };
                        // The maintenance DAL writes into its own result, which is merged into br
                        // afterwards. Unlike the guidance and price steps, the flow does not stop
                        // here on failure.
                        equipmentMaintenanceDAL.DeleteFromEquipmentIds(unusedEquipmentsList);
                        br.Merge(equipmentMaintenanceDAL.BR);

                        //--- Repartitions
                        new EquipmentRepartitionDAL
                        {
                           BR = br,
                           Connect = connect,
                        }
                        .DeleteFromEquipmentIds(unusedEquipmentsList, Guid.Empty);

                        // Purchases are deleted in their own session on this connection and report
                        // into br.
                        DeleteEquipmentPurchases(unusedEquipmentsList, connect, br);

                        //--- Equipments
                        query = new StringBuilder(
   @"DELETE PV.Equipment 
													FROM PV.Equipment 
													WHERE PV.Equipment.Id IN (SELECT Id FROM @equipmentIds) 
													AND DomainId = @DomainId;");

                        // Deletes only the unused ids, scoped to the current domain. The used ids
                        // stay in place, hidden by EquipmentVisibility.
                        using (SqlCommand cmd = connect.CreateSqlCommand(query.ToString()))
                        {
                           cmd.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
                           cmd.Parameters.Add(SqlQueryService.CreateGuidTableParameter("@equipmentIds", unusedEquipmentsList));

                           // The next line MUST ONLY HAPPEN at the time of delete operation into the server code not in client code!!! Client code must NOT
                           // be aware of the SyncId for actions on the equipment table and in particular the delete action!
                           // A new SyncId must be generated in the SpecificSqlQueryService.StoreModification in that case because
                           // no generated SyncId is sent with an 'delete' operation from the client to the server for the sake of simplicity on the client side!
                           SyncSqlQueryService.UseContextInQuery(SyncConcept, cmd);
                           cmd.ExecuteNonQuery();
                        }

                        // Skipped when none of the unused ids had an equipment row in this domain.
                        if (supportIds.Count > 0)
                        {
                           SqlCommand cmdSupports = null;

                           // The command is created outside a using and then wrapped by one below,
                           // so it is disposed after execution.
                           cmdSupports = connect.CreateSqlCommand(
  @"DELETE Support 
                                                                                            FROM PV.Support 
                                                                                            WHERE Support.Id IN (SELECT Id FROM @supportIds)
                                                                                            AND Support.DomainId = @DomainId;");

                           cmdSupports.Parameters.Clear();
                           cmdSupports.Parameters.Add(SqlQueryService.CreateGuidTableParameter("@supportIds", supportIds));
                           cmdSupports.Parameters.Add(SqlQueryService.CreateDomainIdParameter());

                           // The next line MUST ONLY HAPPEN at the time of delete operation into the server code not in client code!!! Client code must NOT
                           // be aware of the SyncId for actions on the support table and in particular the delete action!
                           // A new SyncId must be generated in the SpecificSqlQueryService.StoreModification in that case because
                           // no generated SyncId is sent with an 'delete' operation from the client to the server for the sake of simplicity on the client side!
                           SyncSqlQueryService.UseContextInQuery(SyncConcept, cmdSupports);

                           using (cmdSupports)
                           {
                              cmdSupports.ExecuteNonQuery();
                           }
                        }
                     }

                     // Runs whether or not any equipment was unused. When every id was in use, it
                     // receives an empty list.
                     var exportationImportResult = new BusinessResult();
                     IEDalService.DeleteAssociations(DeleteMode.FromBusinessIds, unusedEquipmentsList, Concept.Equipment, connect, exportationImportResult);
                     br.Merge(exportationImportResult);

                     // The transaction commits only if every merged step left br successful.
                     // Otherwise disposing the scope rolls back all deletions and the visibility
                     // update.
                     if (br.IsSuccess)
                     {
                        ts.Complete();
                     }
                  }
               }
               catch (SqlException sqlEx)
               {
                  // Analysing the exception makes br unsuccessful. The scope is disposed without
                  // Complete, so everything done in it is rolled back.
                  var queryManager = new SqlDataExceptionHandlerEquipment();
                  queryManager.Analyze(sqlEx, br);
               }
            }
         }
         return br;
      }

      /// <summary>
      /// Deletes the purchase rows of the given equipments in the current domain on the caller's
      /// connection. An empty id sequence returns without touching the database.
      /// </summary>
      private static void DeleteEquipmentPurchases(
         IEnumerable<Guid> equipmentIds,
         Connect connect,
         BusinessResult businessResult)
      {
         if (!equipmentIds.Any())
         {
            return;
         }

         const string deleteEquipmentPurchaseQuery = "DELETE EP FROM PV.EquipmentPurchase EP WHERE EP.EquipmentId IN (SELECT Id FROM @EquipmentIds) AND EP.DomainId = @DomainId";

         // The session reports into the caller's businessResult and is completed only while that
         // result is successful.
         using (var dos = new DataAccessSession<SqlDataExceptionHandlerEquipmentRepartition>(connect, businessResult))
         {

            using (var cmdDeleteEquipmentPurchase = dos.CreateSqlCommand(deleteEquipmentPurchaseQuery))
            {
               cmdDeleteEquipmentPurchase.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
               cmdDeleteEquipmentPurchase.Parameters.Add(SqlQueryService.CreateGuidTableParameter("@EquipmentIds", equipmentIds));
               cmdDeleteEquipmentPurchase.ExecuteNonQuery();
            }

            if (businessResult.IsSuccess)
            {
               dos.Complete();
            }
         }
      }

      /// <summary>
      /// Hides the equipments that are still in use by setting IsVisible to 0, and returns the ids
      /// that can be deleted. With ids {A, B, C} and used {B}, B is hidden and {A, C} is returned.
      /// </summary>
      private static List<Guid> EquipmentVisibility(List<Guid> equipmentIds, List<Guid> usedEquipmentIds, Connect connect)
      {
         List<Guid> unusedEquipmentsList = new List<Guid>();

         if (usedEquipmentIds.Count > 0)
         {
            // The command is created outside a using and disposed by the using below after
            // execution. The UPDATE is tagged with the Equipment sync context.
            SqlCommand cmdEquipmentVisibility = connect.CreateSqlCommand(
     @"UPDATE PV.Equipment
                                                         SET PV.Equipment.IsVisible = 0
                                                         WHERE PV.Equipment.Id IN (SELECT Id FROM @usedEquipmentIds)
                                                         AND PV.Equipment.DomainId = @DomainId;");
            cmdEquipmentVisibility.Parameters.Clear();
            cmdEquipmentVisibility.Parameters.Add(SqlQueryService.CreateGuidTableParameter("@usedEquipmentIds", usedEquipmentIds));
            cmdEquipmentVisibility.Parameters.Add(SqlQueryService.CreateDomainIdParameter());

            using (cmdEquipmentVisibility)
            {
               // The next line MUST ONLY HAPPEN at the time of update operation into the server code not in client code!!! Client code must NOT
               // be aware of the SyncId for actions on the equipment table and in particular the update action!
               // A new SyncId must be generated in the SpecificSqlQueryService.StoreModification in that case because
               // no generated SyncId is sent with an 'update' operation from the client to the server for the sake of simplicity on the client side!
               SyncSqlQueryService.UseContextInQuery(SyncConcept, cmdEquipmentVisibility);
               cmdEquipmentVisibility.ExecuteNonQuery();
            }

            // Except returns distinct ids, so duplicates in equipmentIds appear once in the
            // returned list.
            unusedEquipmentsList = equipmentIds.Except(usedEquipmentIds).ToList();
         }
         else
         {
            // With nothing in use, the caller's list instance itself is returned, not a copy, and
            // duplicates are kept.
            unusedEquipmentsList = equipmentIds;
         }

         return unusedEquipmentsList;
      }

      /// <summary>
      /// Deletes every guidance row of the given equipments in the current domain within a scope
      /// derived from the given connect. An empty list runs the DELETE and removes nothing. A
      /// SqlException is analysed into the returned result, and the scope is left uncompleted.
      /// </summary>
      private BusinessResult DeleteEquipmentGuidances(List<Guid> equipmentIds, Connect connect)
      {
         ParameterHelper.CheckNullParameter(equipmentIds, nameof(equipmentIds));

         var br = new BusinessResult();

         StringBuilder query;

         Connect connectLocal = null;

         query = new StringBuilder(@"DELETE PV.EquipmentGuidance
                                                                FROM PV.EquipmentGuidance
                                                                WHERE PV.EquipmentGuidance.EquipmentId IN (SELECT Id FROM @EquipmentIds) 
                                                                AND PV.EquipmentGuidance.DomainId = @DomainId;");

         // Same scope and local connection pattern as the other guidance methods.
         using (var ts = Lanlavik.Data.TransactionScopeHelper.GetNewTransactionScope(DalHelper.GetTransactionScopeOption(connect)))
         {
            try
            {
               connectLocal = DalHelper.GetConnectLocal(connect);

               using (SqlCommand cmd = connectLocal.CreateSqlCommand(query.ToString()))
               {
                  cmd.Parameters.Clear();
                  cmd.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
                  cmd.Parameters.Add(SqlQueryService.CreateGuidTableParameter("@EquipmentIds", equipmentIds));
                  cmd.ExecuteNonQuery();
               }

               // br can only fail through the catch below, so on this path the scope is always
               // completed.
               if (br.IsSuccess)
               {
                  ts.Complete();
               }
            }
            catch (SqlException sqlEx)
            {
               var queryManager = new SqlDataExceptionHandlerEquipmentGuidance();
               queryManager.Analyze(sqlEx, br);
            }
            finally
            {
               // Released on both the normal path and the exception path.
               DalHelper.DisposeConnectLocal(connectLocal, connect);
            }
         }

         return br;
      }

      #endregion

      #region Boolean Getter

      /// <summary>
      /// Returns the FarmGroupId of one equipment in the current domain. It returns null both when
      /// the equipment does not exist and when its FarmGroupId is null, so callers cannot tell
      /// these cases apart from the return value. Failures are reported through businessResult.
      /// </summary>
      public static Guid? GetFarmGoupId(
          Guid equipmentId,
          ConnectBase connect,
          BusinessResult businessResult)
      {
         Guid? farmGroupId = null;


         using (var dos = new DataAccessSession<SqlDataExceptionHandler<object>>(connect, businessResult))
         {
            const string query =
@"SELECT E.FarmGroupId
FROM PV.Equipment E
WHERE E.DomainId = @DomainId
AND E.Id = @EquipmentId;";

            using (var cmd = dos.CreateSqlCommand(query))
            {
               // Parameters are set by name with SetParam here, and the domain id is passed
               // explicitly instead of through CreateDomainIdParameter.
               cmd.SetParam("@DomainId", SqlQueryService.GetCurrentDomainId());
               cmd.SetParam("@EquipmentId", equipmentId);

               using (var reader = cmd.ExecuteReader())
               {
                  // Only the first row is read. Id is the equipment key, so at most one row
                  // matches in a domain.
                  if (reader.Read())
                  {
                     farmGroupId = reader.GetNullableValue<Guid>("FarmGroupId");
                  }
               }
            }

            if (businessResult.IsSuccess)
            {
               dos.Complete();
            }
         }
         return farmGroupId;
      }

      #endregion Boolean Getter

      #region Common Methods

      public static void InvalidateEconomic(IEnumerable<Guid> ids, ConnectBase conn, BusinessResult br)
      {
         const string sql =
            @"
SELECT DISTINCT PV.Equipment.FarmGroupId
FROM PV.Equipment
WHERE PV.Equipment.DomainId = @DomainId AND PV.Equipment.Id IN (SELECT Id FROM @Ids)
";
         var parameters = new List<SqlParameter>();
         parameters.Add(SqlQueryService.CreateGuidTableParameter("@Ids", ids));
         // AddEquipments and DeleteEquipments call this overload with their shared connection and
         // result, before the equipment rows are removed in the delete case.
         EconomicDalService.InvalidateEconomicFarmGroups(sql, false, parameters, conn, br);
      }

      public static void InvalidateEconomic(IEnumerable<Guid> ids, Guid harvestYearId, ConnectBase conn, BusinessResult br)
      {
         const string sql =
            @"
SELECT DISTINCT PV.Equipment.FarmGroupId, @HarvestYearId AS HarvestYearId
FROM PV.Equipment
WHERE PV.Equipment.DomainId = @DomainId AND PV.Equipment.Id IN (SELECT Id FROM @Ids)
";
         var parameters = new List<SqlParameter>();
         parameters.Add(SqlQueryService.CreateGuidTableParameter("@Ids", ids));
         parameters.Add(SqlQueryService.CreateGuidParameter("@HarvestYearId", harvestYearId));
         // Same delegation as the overload above. The two overloads differ only in the extra
         // column, the extra parameter and the flag value.
         EconomicDalService.InvalidateEconomicFarmGroups(sql, true, parameters, conn, br);
      }

      #endregion
   }
}
