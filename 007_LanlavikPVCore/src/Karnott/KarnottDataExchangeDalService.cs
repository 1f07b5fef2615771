/*
 * Reads from SQL the data that the Karnott exchange needs: the plots to export, equipment with a
 * working width, the operation record with code 'Kar', the connection settings, whether the user
 * has access, and the user's spatial reference system id. Every method follows one pattern: create
 * a BusinessResult, open a DataAccessSession bound to it, build a command and add its parameters,
 * read rows into the result's Value, and call session.Complete only when the result has no
 * violations. Callers get the result back in every case and must check its status before using
 * Value. The settings and SRS queries prefer a row tied to the user's third party over a
 * domain-wide row whose ThirdId is null, and GetKarnottOperation copies a missing operation into
 * the current domain before reading it.
 */
namespace Lanlavik.PV.Core.Karnott;

using System;
using System.Collections.Generic;
using Lanlavik.PV.Common.DalTools;
using Lanlavik.Data;
using Lanlavik.Data.SqlClient;
using Lanlavik.PV.Common.Equipment;
using Lanlavik.PV.Common.Parcels;
using Lanlavik.PV.Common.Parcels.Plot;
using Lanlavik.PV.Common.Karnott;
using Lanlavik.PV.Common.List.Operation;
using Lanlavik.PV.Common.List.Unit;
using Lanlavik.PV.Core.Settings;

/// <summary>
/// Service d'accès aux données de la fonctionnalité d'échange de données avec la plateforme Karnott.
/// </summary>
public static class KarnottDataExchangeDalService
{
   #region Public Methods

   /// <summary>
   /// Chargement des parcelles pour l'export vers Karnott.
   /// </summary>
   /// <param name="harvestIds">Liste des ids cultures à charger.</param>
   /// <param name="farmGroupIds">Liste des ids troupeaux à charger.</param>
   /// <remarks>
   /// On charge les parcelles terrain (PVPlotKindId = 1) ainsi que les parcelles filles ayant une géométrie.
   /// Normalement, les parcelles filles des parcelles terrain ont la même culture que la parcelle terrain, donc charger les parcelles filles en même temps que
   /// les parcelles terrains permet de s'assurer que les parcelles filles sont bien exportées.
   /// </remarks>
   /// <returns><see cref="BusinessResult{KarnottPlot}"/></returns>
   public static BusinessResult<List<KarnottPlot>> LoadPlots(List<Guid> harvestIds, List<Guid> farmGroupIds)
   {
      // The builder filters plots by harvest year ids and farm group ids, with both lists passed
      // straight from the caller.
      PlotQueryBuilder queryBuilder = new PlotQueryBuilder();
      queryBuilder.HarvestYearIds = harvestIds;
      queryBuilder.FarmGroupIds = farmGroupIds;
      // Unlike the plot-id overload, the reader loop below converts BellatroWKB to base64 without
      // a DBNull check, so it depends on this geometry filter to avoid a failing cast.
      queryBuilder.OnlyWithGeometry = true;
      // Kinds is a flag combination, so land plots and their daughter plots come back in one
      // query. IsMain later tells them apart by PVPlotKindId.
      queryBuilder.Kinds = PVPlotKinds.LandPlot | PVPlotKinds.DaughterPlot;
      // ISNULL takes the actual date when present and the estimated date otherwise, under the
      // aliases SowingDate and HarvestingDate that the reader reads. Columns here are read by
      // name, so their order does not matter, unlike in the other overload.
      queryBuilder.Fields.Set("PV.Plot.Id", "PV.Plot.SupportId","PV.Plot.Name", "PV.Plot.HarvestYearId", "ISNULL(PV.Plot.SowingDate,PV.Plot.EstimatedSowingDate) AS SowingDate",
             "ISNULL(PV.Plot.HarvestingDate, PV.Plot.EstimatedHarvestDate) AS HarvestingDate "
            , "PV.Farm.FarmGroupId", "PV.MapObject.BellatroWkb", "PV.Harvest.BotanicalSpeciesId",
             "PV.Plot.PVPlotKindId", "PV.HarvestYear.YearId", "PV.Plot.MainPlotId","PV.Plot.PreviousPlotId");
      // Build runs after every filter and field is set, and before Query and CopyParams are read
      // below.
      queryBuilder.Build();
      // Value starts as an empty list, so a query that matches no plot returns an empty list
      // rather than null.
      BusinessResult<List<KarnottPlot>> businessResult = new BusinessResult<List<KarnottPlot>>();
      businessResult.Value = new List<KarnottPlot>();

      using (var session = new DataAccessSession<SqlDataExceptionHandler<KarnottPlot>>(businessResult))
      {
         using (DataAccessCommand sqlDataAccessCommand = session.CreateSqlCommand(queryBuilder.Query))
         {
            // Copies the filter values held by the builder into the command's parameters, so the
            // placeholders in the built query get bound.
            queryBuilder.CopyParams(sqlDataAccessCommand.Parameters);

            using (DataAccessReaderResult dataAccessResult = sqlDataAccessCommand.ExecuteReader())
            {
               while (dataAccessResult.Read())
               {
                  // YearId is read first because both date fallbacks below are derived from it.
                  var year = dataAccessResult.GetValue<int>("YearId");
                  // When both dates are null, a YearId of 2024 gives a sowing date of 1 August
                  // 2023 and a harvesting date of 31 July 2024. Each date falls back on its own,
                  // so one real date can be paired with one default.
                  var sowingDate = dataAccessResult.GetNullableValue<DateTime>("SowingDate");
                  var harvestingDate = dataAccessResult.GetNullableValue<DateTime>("HarvestingDate");

                  // IsMain is true only for PVPlotKindId 1, so daughter plots get false.
                  // MainPlotId is read as non-nullable, while PreviousPlotId may be null. Wkb
                  // holds the raw geometry bytes encoded as base64 text.
                  businessResult.Value.Add(new KarnottPlot
                  {
                     PlotId = dataAccessResult.GetValue<Guid>("Id"),
                     SupportId = dataAccessResult.GetValue<Guid>(nameof(KarnottPlot.SupportId)),
                     Name = dataAccessResult.GetStringValue(nameof(KarnottPlot.Name)),
                     InternalSowingDate = sowingDate.HasValue ? sowingDate.Value : new DateTime(year - 1, 8, 1),
                     InternalHarvestingDate = harvestingDate.HasValue ? harvestingDate.Value : new DateTime(year, 7, 31),
                     HarvestYearId = dataAccessResult.GetValue<Guid>(nameof(KarnottPlot.HarvestYearId)),
                     FarmGroupId = dataAccessResult.GetValue<Guid>(nameof(KarnottPlot.FarmGroupId)),
                     BotanicalSpeciesId = dataAccessResult.GetNullableValue<int>(nameof(KarnottPlot.BotanicalSpeciesId)),
                     Wkb = Convert.ToBase64String((byte[])dataAccessResult["BellatroWKB"]),
                     IsMain = dataAccessResult.GetValue<int>("PVPlotKindId") == 1,
                     Year = year,
                     MainPlotId = dataAccessResult.GetValue<Guid>("MainPlotId"),
                     PreviousPlotId = dataAccessResult.GetNullableValue<Guid>("PreviousPlotId")
                  });
               }
            }

            // The session is completed only when the result reports success. Otherwise it is
            // disposed without Complete.
            if (businessResult.IsSuccess)
            {
               session.Complete();
            }
         }
      }

      // The result is returned whether the read succeeded or failed.
      return businessResult;
   }

   /// <summary>
   /// Chargement des parcelles pour l'export vers Karnott pour une campagne.
   /// </summary>
   /// <param name="plotIds">Liste des ids parcelles à charger.</param>
   /// <remarks>
   /// Cette méthode est utilisée quand on lance un export pour une campagne spécifique. Dans ce cas, on ne filtre pas les parcelles sur leur culture.
   /// </remarks>
   /// <returns><see cref="BusinessResult{KarnottPlot}"/></returns>
   public static BusinessResult<List<KarnottPlot>> LoadPlots(List<Guid> plotIds)
   {
      // This overload filters on plot ids and land plots only, with no harvest or farm group
      // filter and no geometry requirement. It does not set the dates, Year, IsMain, MainPlotId or
      // PreviousPlotId on the plots it builds.
      PlotQueryBuilder queryBuilder = new PlotQueryBuilder();
      queryBuilder.Ids = plotIds;
      queryBuilder.Kinds = PVPlotKinds.LandPlot;
      // The column order matters: IsDBNull(5) below relies on BellatroWkb being the sixth field (0 Id,
      // 1 SupportId, 2 Name, 3 HarvestYearId, 4 FarmGroupId, 5 BellatroWkb). Inserting or reordering a
      // field here shifts that ordinal.
      queryBuilder.Fields.Set("PV.Plot.Id", "PV.Plot.SupportId", "PV.Plot.Name", "PV.Plot.HarvestYearId", "PV.Farm.FarmGroupId", "PV.MapObject.BellatroWkb", "PV.Harvest.BotanicalSpeciesId");
      queryBuilder.Build();

      // Value starts as an empty list, so an empty id list or an empty match still returns a list.
      BusinessResult<List<KarnottPlot>> businessResult = new BusinessResult<List<KarnottPlot>>();
      businessResult.Value = new List<KarnottPlot>();

      using (var session = new DataAccessSession<SqlDataExceptionHandler<KarnottPlot>>(businessResult))
      {
         using (DataAccessCommand sqlDataAccessCommand = session.CreateSqlCommand(queryBuilder.Query))
         {
            // Binds the plot-id filter values from the builder to the command.
            queryBuilder.CopyParams(sqlDataAccessCommand.Parameters);

            using (DataAccessReaderResult dataAccessResult = sqlDataAccessCommand.ExecuteReader())
            {
               while (dataAccessResult.Read())
               {
                  // Because no geometry filter is applied here, a plot without a map object gets
                  // an empty Wkb string instead of a failing cast.
                  businessResult.Value.Add(new KarnottPlot
                  {
                     PlotId = dataAccessResult.GetValue<Guid>("Id"),
                     SupportId = dataAccessResult.GetValue<Guid>(nameof(KarnottPlot.SupportId)),
                     Name = dataAccessResult.GetStringValue(nameof(KarnottPlot.Name)),
                     HarvestYearId = dataAccessResult.GetValue<Guid>(nameof(KarnottPlot.HarvestYearId)),
                     FarmGroupId = dataAccessResult.GetValue<Guid>(nameof(KarnottPlot.FarmGroupId)),
                     BotanicalSpeciesId = dataAccessResult.GetNullableValue<int>(nameof(KarnottPlot.BotanicalSpeciesId)),
                     Wkb = dataAccessResult.IsDBNull(5) ? string.Empty : Convert.ToBase64String((byte[])dataAccessResult["BellatroWKB"])
                  });
               }
            }

            // The session is completed only on success, matching the other overload.
            if (businessResult.IsSuccess)
            {
               session.Complete();
            }
         }
      }

      return businessResult;
   }

   /// <summary>
   /// Chargement des matériels pour l'export vers Karnott.
   /// </summary>
   /// <param name="farmGroupId">id troupeau des matériels à charger.</param>
   /// <param name="companyId">id tiers de l'utilisateur des matériels à charger.</param>
   /// <returns><see cref="BusinessResult{EquipmentCollection}"/></returns>
   public static BusinessResult<EquipmentCollection> LoadEquipments(Guid farmGroupId, Guid? companyId)
   {
      // Value stays unset until the command is created below, so a failure before that point
      // returns a result with a null Value.
      BusinessResult<EquipmentCollection> businessResult = new BusinessResult<EquipmentCollection>();

      using (var session = new DataAccessSession<SqlDataExceptionHandler<object>>(businessResult))
      {
         // Selects visible equipment of the current domain. The inner join drops equipment without
         // an EquipmentGuidance row, so only equipment with a working width is returned. The first
         // ownership case keeps equipment owned by the farm group with no company.
         string query =
            @"SELECT PV.Equipment.Id,
                     PV.Equipment.Name,
                     PV.EquipmentGuidance.Width,
                     PV.Equipment.EquipmentKindId
              FROM PV.Equipment
              INNER JOIN PV.EquipmentGuidance ON PV.Equipment.Id = PV.EquipmentGuidance.EquipmentId
              WHERE PV.Equipment.DomainId = @DomainId AND PV.Equipment.IsVisible = 1
                     AND
                     (
                        (PV.Equipment.CompanyId is null AND PV.Equipment.FarmGroupId = @FarmGroupId)";
         // With a company id, the query also takes equipment owned by that company with no farm
         // group. Without one, only farm-group equipment is returned.
         if (companyId.HasValue)
         {
            query +=
               @"OR (PV.Equipment.CompanyId = @CompanyId AND PV.Equipment.FarmGroupId is null)";
         }
         // Closes the parenthesis that groups the ownership conditions. It is needed in both
         // branches so the OR stays inside the domain and visibility filter.
         query += @" )";

         using (DataAccessCommand command = session.CreateSqlCommand(query))
         {
            businessResult.Value = new EquipmentCollection();

            command.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
            // @CompanyId is added only when the query text refers to it. @DomainId and
            // @FarmGroupId are always referenced and always added.
            if (companyId.HasValue)
            {
               command.Parameters.Add(SqlQueryService.CreateGuidParameter("@CompanyId", companyId.Value));
            }
            command.Parameters.Add(SqlQueryService.CreateGuidParameter("@FarmGroupId", farmGroupId));

            using (DataAccessReaderResult dataAccessReaderResult = command.ExecuteReader())
            {
               while (dataAccessReaderResult.Read())
               {
                  // Each row becomes an Equipment whose EquipmentGuidance carries only the width.
                  // Columns are read by the property names, which match the selected column names.
                  var equipment = new Equipment
                  {
                     Id = dataAccessReaderResult.GetValue<Guid>(nameof(Equipment.Id)),
                     Name = dataAccessReaderResult.GetStringValue(nameof(Equipment.Name)),
                     EquipmentGuidance = new EquipmentGuidance
                     {
                        Width = dataAccessReaderResult.GetValue<decimal>(nameof(EquipmentGuidance.Width))
                     },
                     EquipmentKindId = dataAccessReaderResult.GetValue<int>(nameof(Equipment.EquipmentKindId))
                  };
                  businessResult.Value.Add(equipment);
               }
            }
         }

         // The transaction is completed only when reading raised no violation.
         if (!businessResult.HasViolations())
         {
            session.Complete();
         }
      }
      return businessResult;
   }

   /// <summary>
   /// Obtention des informations de l'opération Karnott.
   /// </summary>
   /// <param name="connection">Connexion incluant session, domain, etc...</param>
   /// <returns>Les informations de l'opération Karnott.</returns>
   public static BusinessResult<LookupOperation> GetKarnottOperation(Progiciel.Data.Connect connection)
   {
      BusinessResult<LookupOperation> businessResult = new BusinessResult<LookupOperation>();

      // The conversion defaults to 1, so when no plot surface unit is configured the drench volume
      // is not divided.
      decimal surfaceUnitConversion = 1;
      BusinessResult surfaceSettingsResult;
      // The surface unit lookup reports its problems through the out result rather than through
      // businessResult.
      var surfaceUnit = LoadUnitService.LoadPlotKindSurfaceUnit(PlotKindSurfaceUnitType.Plot, connection, out surfaceSettingsResult);
      if (surfaceUnit != null)
      {
         surfaceUnitConversion = surfaceUnit.Conversion;
      }

      // The lookup result is merged before the check, so its violations reach the caller. On a
      // violation the method returns early with a null Value.
      businessResult.Merge(surfaceSettingsResult);
      if (surfaceSettingsResult.HasViolations())
      {
         return businessResult;
      }

      BusinessResult drenchSettingsResult = new BusinessResult();
      // Loads the unit conversions for the operation usage. They are used below to turn the stored
      // drench volume into the user's unit.
      var conversions = CommonUnitRuleDalService.GetUnitConversions(UnitUsageKinds.Operation, connection, drenchSettingsResult);
      businessResult.Merge(drenchSettingsResult);
      if (drenchSettingsResult.HasViolations())
      {
         return businessResult;
      }
      // Load writes its violations directly into businessResult, which is why the check that
      // follows tests businessResult itself.
      var drenchUnitId = UnitSettingsDalService.Load(connection, businessResult).SprayVolumeUnitId;
      if (businessResult.HasViolations())
      {
         return businessResult;
      }

      // This session is opened on the supplied connection, unlike the other methods, which take
      // only the result.
      using (var session = new DataAccessSession<SqlDataExceptionHandler<object>>(connection, businessResult))
      {
         // The batch first copies the 'Kar' operation from the domain given by @LanlavikDomainId
         // into the current domain when the current domain lacks it. The copy gets a new Id and
         // keeps the source Id in NationalId. The final SELECT then reads the domain's 'Kar'
         // operation. If neither domain has one, nothing is inserted and no row is read.
         string query =
            @"IF NOT EXISTS
                                    (
	                                    SELECT 1
	                                    FROM PV.Operation
	                                    WHERE Code = 'Kar' AND DomainId = @DomainId
                                    )
                                    INSERT INTO PV.Operation (Id, ZNTKindId, OperationKindId, DomainId, NationalId, SPEKindId, MotivationId, BurryingModeId, BurryingDelayId, Name,
                                        OperationOrder, IsVisible, DisplayTarget,DisplayDrenchVolume, DisplayPMG, IsHarvestVisible, Code, CodeEventKind, 
                                        IsFertilizerQuantityVisible, PMGDensityUnitId, DrenchVolume, DisplayBatchNumber, IsPostTreatment)
                                    SELECT NEWID(), ZNTKindId, OperationKindId, @DomainId, Id, SPEKindId, MotivationId, BurryingModeId, BurryingDelayId, Name,
	                                    OperationOrder, IsVisible, DisplayTarget, DisplayDrenchVolume, DisplayPMG, IsHarvestVisible, Code, CodeEventKind,
	                                    IsFertilizerQuantityVisible, PMGDensityUnitId, DrenchVolume, DisplayBatchNumber, IsPostTreatment
                                    FROM PV.Operation
                                    WHERE Code = 'Kar' AND DomainId = @LanlavikDomainId
                                    ;
                                    SELECT PV.Operation.Id, PV_System.OperationKind.SupportKindId, PV.Operation.MotivationId, PV.Operation.DrenchVolume
                                    FROM PV.Operation
                                    INNER JOIN PV_System.OperationKind ON PV.Operation.OperationKindId = PV_System.OperationKind.Id
                                    WHERE PV.Operation.Code = 'Kar' AND PV.Operation.DomainId = @DomainId ;";

         using (DataAccessCommand command = session.CreateSqlCommand(query))
         {

            command.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
            // @LanlavikDomainId names the domain the operation is copied from, and @DomainId is
            // the domain that receives it and is read.
            command.Parameters.Add(SqlQueryService.CreateLanlavikDomainIdParameter("@LanlavikDomainId"));

            using (DataAccessReaderResult dataAccessReaderResult = command.ExecuteReader())
            {
               // Only the first returned row is used, so if the domain held several 'Kar'
               // operations the rest would be ignored. With no row, Value stays null.
               if (dataAccessReaderResult.Read())
               {
                  businessResult.Value = new LookupOperation();
                  businessResult.Value.Id = dataAccessReaderResult.GetValue<Guid>("Id");
                  businessResult.Value.SupportKindId = dataAccessReaderResult.GetValue<int>("SupportKindId");
                  businessResult.Value.MotivationId = dataAccessReaderResult.GetNullableValue<Guid>("MotivationId");
                  // The stored volume is converted from the reference unit into the user's spray
                  // volume unit, then divided by the surface conversion. For example, a converted
                  // 200 with a surface conversion of 1 stays 200, and with a conversion of 2 it
                  // becomes 100.
                  var drenchVolume = CommonUnitRuleDalService.ConvertFromReferenceUnit(drenchUnitId, dataAccessReaderResult.GetNullableValue<decimal>("DrenchVolume"), conversions);
                  businessResult.Value.DrenchVolume = drenchVolume / surfaceUnitConversion;
               }
            }
         }
         // The session, including any row inserted by the batch, is completed only when no
         // violation was recorded.
         if (!businessResult.HasViolations())
         {
            session.Complete();
         }
      }
      return businessResult;
   }

   /// <summary>
   /// Retourne les réglages Karnott.
   /// </summary>
   /// <param name="thirdId">Id du tiers de l'utilisateur.</param>    
   /// <returns>Les réglages Karnott.</returns>
   public static BusinessResult<KarnottSettings> GetSettings(Guid thirdId)
   {
      BusinessResult<KarnottSettings> businessResult = new BusinessResult<KarnottSettings>();

      using (var session = new DataAccessSession<SqlDataExceptionHandler<object>>(businessResult))
      {
         // TOP 1 with ORDER BY ISTHIRD DESC picks the user's own settings row when there is one,
         // and otherwise the domain-wide row whose ThirdId is null. When both exist, the user's
         // row sorts first because its ISTHIRD is 1.
         string query =
            @"SELECT TOP 1
                                            PV.KarnottSettings.Id,
                                            PV.KarnottSettings.AuthenticateAddress,
                                            PV.KarnottSettings.AuthenticateLogin,
                                            PV.KarnottSettings.AuthenticatePassword,
                                            PV.KarnottSettings.FTPAddress,
                                            PV.KarnottSettings.FTPLogin,
                                            PV.KarnottSettings.FTPPassword,
                                            PV.KarnottSettings.OutputDirectoryName,
                                            PV.KarnottSettings.InputDirectoryName,
                                            PV.KarnottSettings.ErrorDirectoryName,
                                            CASE WHEN (ThirdId = @ThirdId) THEN 1 ELSE 0 END AS ISTHIRD
                                     FROM PV.KarnottSettings
                                     WHERE PV.KarnottSettings.DomainId = @DomainId AND (PV.KarnottSettings.ThirdId = @ThirdId OR PV.KarnottSettings.ThirdId IS NULL)
                                     ORDER BY ISTHIRD DESC";

         using (DataAccessCommand command = session.CreateSqlCommand(query))
         {
            // The default value is returned when no settings row matches. It has a fresh Id,
            // HasRights set to false and an empty description, so callers always get a non-null
            // Value on success.
            businessResult.Value = new KarnottSettings
            {
               Id = Guid.NewGuid(),
               HasRights = false,
               Description = new KarnottSettingsDescription()
            };
            command.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
            command.Parameters.Add(SqlQueryService.CreateGuidParameter("@ThirdId", thirdId));

            using (DataAccessReaderResult dataAccessReaderResult = command.ExecuteReader())
            {
               if (dataAccessReaderResult.Read())
               {
                  // A matching row replaces the generated Id and sets HasRights to true. The
                  // rights flag therefore means that a settings row exists for this user or for
                  // the domain.
                  businessResult.Value.Id = dataAccessReaderResult.GetValue<Guid>("Id");
                  businessResult.Value.HasRights = true;
                  businessResult.Value.Description.AuthenticateAddress = dataAccessReaderResult.GetStringValue("AuthenticateAddress");
                  businessResult.Value.Description.AuthenticateLogin = dataAccessReaderResult.GetStringValue("AuthenticateLogin");
                  businessResult.Value.Description.AuthenticatePassword = dataAccessReaderResult.GetStringValue("AuthenticatePassword");
                  businessResult.Value.Description.FTPAddress = dataAccessReaderResult.GetStringValue("FTPAddress");
                  businessResult.Value.Description.FTPLogin = dataAccessReaderResult.GetStringValue("FTPLogin");
                  businessResult.Value.Description.FTPPassword = dataAccessReaderResult.GetStringValue("FTPPassword");
                  businessResult.Value.Description.OutputDirectoryName = dataAccessReaderResult.GetStringValue("OutputDirectoryName");
                  businessResult.Value.Description.InputDirectoryName = dataAccessReaderResult.GetStringValue("InputDirectoryName");
                  businessResult.Value.Description.ErrorDirectoryName = dataAccessReaderResult.GetStringValue("ErrorDirectoryName");
               }
            }
         }
         if (!businessResult.HasViolations())
         {
            session.Complete();
         }
      }
      return businessResult;
   }

   /// <summary>
   /// Retourne si l'utilisateur a les droits pour accéder à l'exchange avec Karnott.
   /// </summary>
   /// <param name="thirdId">Id du tiers de l'utilisateur.</param> 
   /// <returns>Les droits.</returns>
   public static BusinessResult<bool> HasRights(Guid thirdId)
   {
      BusinessResult<bool> businessResult = new BusinessResult<bool>();

      using (var session = new DataAccessSession<SqlDataExceptionHandler<object>>(businessResult))
      {
         // Uses the same domain and third-party filter as GetSettings, so the answer is true
         // exactly when GetSettings would find a row. The batch always returns a single value, 1
         // or 0.
         string query = @"IF EXISTS ( SELECT 1
                                                 FROM PV.KarnottSettings
                                                 WHERE PV.KarnottSettings.DomainId = @DomainId
                                                    AND (PV.KarnottSettings.ThirdId = @ThirdId OR PV.KarnottSettings.ThirdId IS NULL)
                                               )
                                     SELECT 1
                                     ELSE
                                     SELECT 0";

         using (DataAccessCommand command = session.CreateSqlCommand(query))
         {
            command.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
            command.Parameters.Add(SqlQueryService.CreateGuidParameter("@ThirdId", thirdId));

            using (DataAccessScalarResult dataAccessScalarResult = command.ExecuteScalar())
            {
               // The scalar 1 maps to true and 0 to false.
               businessResult.Value = dataAccessScalarResult.CommandResultAsInt.Value == 1;
            }
         }
         // This is a read-only query, and it is completed only when no violation was recorded,
         // like the other methods.
         if (!businessResult.HasViolations())
         {
            session.Complete();
         }
      }
      return businessResult;
   }

   /// <summary>
   /// Retourne l'identifiant SRS du système de référence spatial de l'utilisateur.
   /// </summary>
   /// <param name="thirdId">Id du tiers de l'utilisateur.</param> 
   /// <returns>L'identifiant SRS.</returns>
   public static BusinessResult<string> GetSpacialReferenceSystemSrsId(Guid thirdId)
   {
      BusinessResult<string> businessResult = new BusinessResult<string>();

      using (var session = new DataAccessSession<SqlDataExceptionHandler<object>>(businessResult))
      {
         // Uses the same preference as GetSettings: a map settings row tied to the user comes
         // before a domain-wide row with a null ThirdId. The join turns the chosen row's reference
         // system id into its SrsId.
         string query =
            @"SELECT TOP 1
                                        PV_System.SpatialReferenceSystem.SrsId,
                                        CASE WHEN (PV.MapDomainSettings.ThirdId = @ThirdId) THEN 1 ELSE 0 END AS ISTHIRD
                                     FROM PV.MapDomainSettings
                                     INNER JOIN PV_System.SpatialReferenceSystem ON PV.MapDomainSettings.SpatialReferenceSystemId = PV_System.SpatialReferenceSystem.Id
                                     WHERE PV.MapDomainSettings.DomainId = @DomainId AND (PV.MapDomainSettings.ThirdId = @ThirdId OR PV.MapDomainSettings.ThirdId IS NULL)
                                     ORDER BY ISTHIRD DESC";

         using (DataAccessCommand command = session.CreateSqlCommand(query))
         {
            command.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
            command.Parameters.Add(SqlQueryService.CreateGuidParameter("@ThirdId", thirdId));

            using (DataAccessReaderResult dataAccessReaderResult = command.ExecuteReader())
            {
               // When no map settings row matches, Value stays null, so callers must handle a
               // missing SRS id.
               if (dataAccessReaderResult.Read())
               {
                  businessResult.Value = dataAccessReaderResult.GetStringValue("SrsId");
               }
            }
         }
         // The session is completed only when no violation was recorded.
         if (!businessResult.HasViolations())
         {
            session.Complete();
         }
      }
      return businessResult;
   }
   #endregion

}
