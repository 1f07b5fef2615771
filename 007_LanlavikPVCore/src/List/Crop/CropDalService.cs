/*
 * Writes a crop's harvest and its export data (residues and meadow exports) to SQL Server, and
 * reads the export data back. AddOrUpdateHarvest builds a harvest from the crop and then does one
 * of three things: it reuses an existing harvest when the business keys clash, updates the harvest
 * when its Id already exists, or inserts it. AddCropExport stores residue and meadow values after
 * dividing them by unit conversion factors. LoadCropExport reads the residue values back inside a
 * transaction scope, multiplying them by the factors for the same units, and falls back to the
 * system residue list when the crop has no rows. A shared BusinessResult collects errors, and each
 * step checks it before going on.
 */
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.DalTools;
using Lanlavik.PV.Common.Fertilizing;
using Lanlavik.PV.Common.List.Crop;
using Lanlavik.PV.Common.List.Unit;
using Lanlavik.PV.Common.Sync;
using Lanlavik.PV.Core.List.Unit;
using Lanlavik.PV.Core.Fertilizing;
using Lanlavik.PV.Core.Harvest;
using Lanlavik.Progiciel.Data;
using Microsoft.Data.SqlClient;
using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.Transactions;
using BusinessResult = Lanlavik.Data.BusinessResult;
using CommonUnitRuleDalService = Lanlavik.PV.Common.List.Unit.CommonUnitRuleDalService;
using ConnectBase = Lanlavik.Data.ConnectBase;
using Connect = Lanlavik.Progiciel.Data.Connect;
using DalHelper = Lanlavik.PV.Common.DalTools.DalHelper;
using EnumHelper = Lanlavik.Data.EnumHelper;
using EnumHelperPV = Lanlavik.PV.Common.EnumHelperPV;
using EnumerableHelper = Lanlavik.Data.EnumerableHelper;
using FertilizingHelper = Lanlavik.PV.Core.Fertilizing.FertilizingHelper;
using HarvestFilter = Lanlavik.PV.Common.Harvest.HarvestFilter;
using ParameterHelper = Lanlavik.PV.Common.ParameterHelper;
using SqlQueryService = Lanlavik.PV.Common.DalTools.SqlQueryService;

namespace Lanlavik.PV.Core.List.Crop
{
    public partial class CropDalService
    {
        /// <summary>
        /// Returns a map from the existing harvest Id to the crop's previous Id, filled only when
        /// the unicity check finds a conflict; in every other case the map comes back empty. May
        /// change crop.Id, so callers should read it after this call.
        /// </summary>
        private static Dictionary<Guid, Guid> AddOrUpdateHarvest(Common.List.Crop.Crop crop, CropFilter cropFilter, Connect connect, BusinessResult businessResult)
        {
            Dictionary<Guid, Guid> dictionary = new Dictionary<Guid, Guid>();
            // GetBotanicalSpecies reports failures through businessResult rather than by throwing,
            // so success is checked straight after.
            var botanicalSpecies = GetBotanicalSpecies(crop.CropDescription.BotanicalSpecies.Id, cropFilter.FilterInfoLevels, connect, businessResult);

            if (!businessResult.IsSuccess)
            {
                return dictionary;
            }

            Common.Harvest.Harvest harvest = CreateHarvestFromCrop(crop, botanicalSpecies);

            if (!businessResult.IsSuccess)
            {
                return dictionary;
            }

            var harvestRuleService = new Core.Harvest.HarvestRuleService();

            // Violations found by this check are recorded in businessResult, together with entity
            // references to the clashing harvest, which the branch below reads.
            harvestRuleService.CheckHarvestUnicity(harvest, true, connect, businessResult);

            // Si conflit sur les clés métier de la récolte
            if (businessResult.AllViolations(Lanlavik.Data.BusinessErrorKindsPV.EntityRef.Unicity) is { } && businessResult.AllViolations(Lanlavik.Data.BusinessErrorKindsPV.EntityRef.Unicity).Count > 0)
            {
                // Takes the first entity reference as the conflicting harvest. The key is that
                // harvest's Id and the value is the crop's Id before it is replaced, so the caller
                // can remap the rows that used the old Id.
                dictionary.Add((Guid)businessResult.EntitiesRef[0].IdEntity["Id"], crop.Id!.Value);

                // From here on the crop points at the existing harvest row, so the UPDATE below
                // and any later writes using crop.Id target that row.
                crop.Id = (Guid)businessResult.EntitiesRef[0].IdEntity["Id"];

                try
                {
                    // Marks the matched harvest as not custom. The DomainId filter keeps the
                    // update inside the current domain.
                    string query =

                        "UPDATE PV.Harvest SET IsCustom = 0\r\n" +
                        "WHERE PV.Harvest.Id = @Id\r\n" +
                        "AND DomainId = @DomainId;";

                    using (SqlCommand sqlCommand = connect.CreateSqlCommand(query))
                    {
                        sqlCommand.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
                        sqlCommand.Parameters.Add(SqlQueryService.CreateGuidParameter("@Id", (Guid)crop.Id!));

                        // Attaches the crop sync context to the command before it runs.
                        SyncSqlQueryService.UseContextInQuery(CropSyncConcept, sqlCommand);
                        sqlCommand.ExecuteNonQuery();
                    }
                }
                catch (SqlException sqlException)
                {
                    // The SQL error is turned into business violations on the crop. The map
                    // returned still holds the Id mapping added above.
                    var handler = new SqlDataExceptionHandlerCrop();
                    handler.Analyze(sqlException, crop, businessResult);
                    return dictionary;
                }

                // Clears the entity references that the unicity check collected once the conflict
                // has been handled.
                businessResult.EntitiesRef.Clear();
            }
            else
            {
                // The Value of the result tells whether a harvest with this Id already exists.
                var checkHarvestIdResult = HarvestDalService.CheckHarvestId(harvest.Id, connect);

                businessResult.Merge(checkHarvestIdResult);

                // If the existence check itself fails, its errors are merged and the code still
                // takes the insert branch, because both conditions must be true to update.
                if (checkHarvestIdResult.IsSuccess && checkHarvestIdResult.Value)
                {
                    businessResult.Merge(HarvestDalService.UpdateHarvests(new Common.Harvest.HarvestCollection { harvest }, new HarvestFilter { FilterInfoLevels = cropFilter.FilterInfoLevels }, connect));
                }
                else
                {
                    HarvestDalService.AddHarvests(new Common.Harvest.HarvestCollection { harvest }, new HarvestFilter { FilterInfoLevels = cropFilter.FilterInfoLevels }, connect, businessResult);
                }
            }

            return dictionary;
        }

        /// <summary>
        /// Stored values are the in-memory values divided by a conversion factor. Non-Void residues
        /// and all meadow exports use conversion, and Void residues use residuesConversion.
        /// GetConvertedResidue applies the inverse multiplication when loading. A factor of zero
        /// makes the decimal division throw DivideByZeroException.
        /// </summary>
        private static void AddCropExport(Common.List.Crop.Crop crop, decimal conversion, decimal residuesConversion, Connect connect)
        {
            if (crop.CropExport is null)
            {
                return;
            }

            // Returning here also skips the meadow export inserts, so a crop that has meadow
            // exports but no residues writes no rows to either table.
            if (EnumerableHelper.IsNullOrEmpty(crop.CropExport.Residues))
            {
                return;
            }

            // The rows to insert come from GetResiduesToSave, one per CropResidueId and
            // FertiElementId pair.
            var residues = GetResiduesToSave(crop.CropExport.Residues);

            string queryCropResidue =
                "\r\nINSERT INTO PV.Crop_CropResidue (CropId, FertiElementId, CropResidueId, DomainId, Residue)\r\n" +
                "VALUES (@CropId, @FertiElementId, @CropResidueId, @DomainId, @Residue);";

            using (SqlCommand sqlCommand = connect.CreateSqlCommand(queryCropResidue))
            {
                foreach (ResidusToSave residue in residues)
                {
                    // One command is reused for every row, so its parameters are cleared and added
                    // again on each pass.
                    sqlCommand.Parameters.Clear();
                    sqlCommand.Parameters.Add(SqlQueryService.CreateGuidParameter("@CropId", crop.Id!.Value));
                    sqlCommand.Parameters.Add(SqlQueryService.CreateIntParameter("@CropResidueId", residue.CropResidueId));
                    sqlCommand.Parameters.Add(SqlQueryService.CreateIntParameter("@FertiElementId", residue.FertiElementId));
                    sqlCommand.Parameters.Add(SqlQueryService.CreateDomainIdParameter());

                    if (residue.ResiduesValue.HasValue)
                    {
                        // Example: a non-Void value of 12 with a conversion of 0.1 is stored as
                        // 120. A Void value is divided by residuesConversion instead. A null value
                        // skips the division and is passed through as it is.
                        if (residue.CropResidueId != EnumHelper.GetNumericValue(CropResidues.Void))
                        {
                            residue.ResiduesValue = residue.ResiduesValue / conversion;
                        }
                        else
                        {
                            residue.ResiduesValue /= residuesConversion;
                        }
                    }

                    sqlCommand.Parameters.Add(SqlQueryService.CreateDecimalParameter("@Residue", residue.ResiduesValue));
                    sqlCommand.ExecuteNonQuery();
                }
            }

            // Only reached when residues were present, so meadow exports are written after the
            // residue rows on the same connection.
            if (EnumerableHelper.IsNullOrEmpty(crop.CropExport.MeadowExports))
            {
                return;
            }

            string queryCropDestination =
                "\r\nINSERT INTO PV.Crop_CropDestination (CropId, FertiElementId, CropDestinationId, DomainId, MeadowExport)\r\n" +
                "VALUES (@CropId, @FertiElementId, @CropDestinationId, @DomainId, @MeadowExport);";

            using (SqlCommand sqlCommand = connect.CreateSqlCommand(queryCropDestination))
            {
                foreach (MeadowExport meadowExport in crop.CropExport.MeadowExports)
                {
                    // Each meadow export becomes three rows, one each for N, P and K.
                    List<FertiElements> listFertiElements = new List<FertiElements> { FertiElements.N, FertiElements.P, FertiElements.K };

                    foreach (FertiElements fertiElement in listFertiElements)
                    {
                        sqlCommand.Parameters.Clear();
                        sqlCommand.Parameters.Add(SqlQueryService.CreateGuidParameter("@CropId", crop.Id!.Value));
                        sqlCommand.Parameters.Add(SqlQueryService.CreateIntParameter("@CropDestinationId", meadowExport.CropDestinationId));
                        sqlCommand.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
                        // The FertiElementId is the enum's string value, parsed as an
                        // invariant-culture integer.
                        sqlCommand.Parameters.Add(SqlQueryService.CreateIntParameter("@FertiElementId", int.Parse(fertiElement.StringValueOf(), CultureInfo.InvariantCulture)));

                        decimal? meadowExportValue = null;

                        switch (fertiElement)
                        {
                            case FertiElements.N:
                                meadowExportValue = meadowExport.MeadowExportNValue;
                                break;

                            case FertiElements.P:
                                meadowExportValue = meadowExport.MeadowExportPValue;
                                break;

                            case FertiElements.K:
                                meadowExportValue = meadowExport.MeadowExportKValue;
                                break;
                        }

                        if (meadowExportValue.HasValue)
                        {
                            // Meadow values are always divided by conversion, never by
                            // residuesConversion.
                            meadowExportValue = meadowExportValue / conversion;
                        }

                        sqlCommand.Parameters.Add(SqlQueryService.CreateDecimalParameter("@MeadowExport", meadowExportValue));
                        sqlCommand.ExecuteNonQuery();
                    }
                }
            }
        }

        #region // C_Crop_LoadForTools

        /// <summary>
        /// CropLoader needs its Connect and BR set before Execute. Errors go to businessResult, and
        /// the loaded crops are read from LoadedCrops afterwards.
        /// </summary>
        public static CropCollection LoadCrops(Common.List.Crop.CropFilter cropFilter,
                                               ConnectBase connect, BusinessResult businessResult)
        {
            CropLoader loader = new CropLoader();
            loader.Connect = connect;
            loader.BR = businessResult;
            loader.Execute(cropFilter);
            return loader.LoadedCrops;
        }

        #endregion

        #region // CropExport

        /// <summary>
        /// Returns a result whose Value is the crop's residues and meadow exports, converted into
        /// the given yield units. When unitConversions is null, field-usage conversions are loaded
        /// instead. If an SqlException is raised, the result is returned without a Value.
        /// </summary>
        public Lanlavik.Data.BusinessResult<CropExport> LoadCropExport(Guid cropId, Guid yieldUnitId, Guid residuesYieldUnitId,
                                                   int botanicalSpeciesId, Dictionary<Guid, decimal> unitConversions,
                                                   Connect connect)
        {
            ParameterHelper.CheckNullParameter(cropId, "cropId");
            ParameterHelper.CheckNullParameter(botanicalSpeciesId, "botanicalSpeciesId");

            CropExport cropExport = new CropExport();
            var businessResult = new Lanlavik.Data.BusinessResult<CropExport>();
            Dictionary<Guid, decimal> internalUnitConversions = unitConversions;

            if (internalUnitConversions is null)
            {
                // Failures while loading the conversions are written to businessResult. That is
                // the only shown source of failure that stops the transaction from completing
                // below.
                internalUnitConversions = CommonUnitRuleDalService.GetUnitConversions(UnitUsageKinds.Field, connect, businessResult);
            }

            // The scope option comes from the caller's connection, and GetConnectLocal supplies
            // the connection that both loads run on.
            using (TransactionScope transaction = Lanlavik.Data.TransactionScopeHelper.GetNewTransactionScope(DalHelper.GetTransactionScopeOption(connect)))
            {
                Connect connectLocal = null;

                try
                {
                    connectLocal = DalHelper.GetConnectLocal(connect);
                    cropExport.Residues = LoadCropResiduesExport(cropId, yieldUnitId, residuesYieldUnitId, internalUnitConversions, connectLocal);
                    cropExport.MeadowExports = LoadCropMeadowExport(cropId, botanicalSpeciesId, yieldUnitId, internalUnitConversions, connectLocal);

                    // The two load calls take no BusinessResult, so this check reflects only the
                    // unit conversion lookup above.
                    if (businessResult.IsSuccess)
                    {
                        transaction.Complete();
                    }
                }
                catch (SqlException ex)
                {
                    var handler = new SqlDataExceptionHandlerCrop();
                    handler.Analyze(ex, businessResult);
                    return businessResult;
                }
                finally
                {
                    // Runs on success and on the SqlException path alike. The helper receives both
                    // connections so it can dispose only one that was created locally.
                    DalHelper.DisposeConnectLocal(connectLocal, connect);
                }
            }

            // Set only after the scope has been disposed, and skipped entirely when an
            // SqlException was caught.
            businessResult.Value = cropExport;
            return businessResult;
        }

        /// <summary>
        /// Folds the crop's residue rows into two aggregated entries, Exported and Ingested, in
        /// that order. If the crop has no rows, it returns the system residue list, which has names
        /// and codes but no values.
        /// </summary>
        private static ResiduesCollection LoadCropResiduesExport(Guid cropId,
                                                                 Guid yieldUnitId,
                                                                 Guid residuesYieldUnitId,
                                                                 IDictionary<Guid, decimal> internalUnitConversions,
                                                                 Connect connectLocal)
        {
            // Supplies the Name and Code for the two aggregated entries. If an enum value is
            // missing from the lookup, its entry keeps a null Name and Code.
            IDictionary<CropResidues, (string Name, string Code)> cropResidues = GetCropResiduesNameAndCode(connectLocal);

            var residuesCollection = new ResiduesCollection();

            string query =
                "\r\nSELECT \r\n" +
                "    CropResidueId,\r\n" +
                "    FertiElementId,\r\n" +
                "    Residue\r\n" +
                "FROM PV.Crop_CropResidue\r\n" +
                "WHERE DomainId = @DomainId AND PV.Crop_CropResidue.CropId = @CropId;";

            using (SqlCommand sqlCommand = connectLocal.CreateSqlCommand(query))
            {
                sqlCommand.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
                sqlCommand.Parameters.Add(SqlQueryService.CreateLanlavikDomainIdParameter("@LanlavikDomainId"));
                sqlCommand.Parameters.Add(SqlQueryService.CreateGuidParameter("@CropId", cropId));

                using (SqlDataReader dataReader = sqlCommand.ExecuteReader())
                {
                    bool existResiduesRecords = false;
                    // Each row read below fills one property of these two objects according to its
                    // residue kind and fertilizing element, so a crop normally spans several rows.
                    var exportedResidue = new Residues { CropResidueId = EnumHelper.GetNumericValue(CropResidues.Exported) };

                    if (cropResidues.ContainsKey(CropResidues.Exported))
                    {
                        exportedResidue.Name = cropResidues[CropResidues.Exported].Name;
                        exportedResidue.Code = cropResidues[CropResidues.Exported].Code;
                    }

                    var buriedResidue = new Residues { CropResidueId = EnumHelper.GetNumericValue(CropResidues.Ingested) };

                    if (cropResidues.ContainsKey(CropResidues.Ingested))
                    {
                        buriedResidue.Name = cropResidues[CropResidues.Ingested].Name;
                        buriedResidue.Code = cropResidues[CropResidues.Ingested].Code;
                    }

                    while (dataReader.Read())
                    {
                        existResiduesRecords = true;

                        CropResidues cropResidue = EnumHelper.GetValueOfEnum<CropResidues>(dataReader.GetIntFromDataReader("CropResidueId"));
                        FertiElements fertiElement = FertilizingHelper.GetFertiElements(dataReader.GetIntFromDataReader("FertiElementId"));
                        // The factor depends on the residue kind: Void uses residuesYieldUnitId
                        // and the other kinds use yieldUnitId.
                        decimal? residue = GetConvertedResidue(cropResidue, dataReader, internalUnitConversions, yieldUnitId, residuesYieldUnitId);

                        // If two rows map to the same property, the row read last wins.
                        FixResidueValue(exportedResidue, buriedResidue, cropResidue, fertiElement, residue);
                    }

                    // Both entries are added together, even when the rows only filled values on
                    // one of them.
                    if (existResiduesRecords)
                    {
                        residuesCollection.Add(exportedResidue);
                        residuesCollection.Add(buriedResidue);
                    }
                }
            }

            // Reached only when the crop has no residue rows at all.
            if (EnumerableHelper.IsNullOrEmpty(residuesCollection))
            {
                residuesCollection = LoadNationalCropResiduesExport(connectLocal);
            }

            return residuesCollection;
        }

        private static IDictionary<CropResidues, (string Name, string Code)> GetCropResiduesNameAndCode(Connect connectLocal)
        {
            var result = new Dictionary<CropResidues, (string Name, string Code)>();
            // The clause returned for NameResourceId is read back under the column name Name.
            string nameResourceColumnClause = SqlQueryService.GetResourceString("NameResourceId", "Name");

            string query =

                "\r\n" +
                "SELECT\r\n" +
                "    Id,\r\n" +
                "    Code,\r\n" +
                "    " + nameResourceColumnClause + "\r\n" +
                "FROM PV_System.CropResidue\r\n" +
                "WHERE DomainId = @LanlavikDomainId ;";

            using (SqlCommand sqlCommand = connectLocal.CreateSqlCommand(query))
            {
                sqlCommand.Parameters.Add(SqlQueryService.CreateLanlavikDomainIdParameter("@LanlavikDomainId"));

                using (SqlDataReader dataReader = sqlCommand.ExecuteReader())
                {
                    while (dataReader.Read())
                    {
                        // Dictionary.Add throws if the system table returns the same Id twice.
                        result.Add(EnumHelper.GetValueOfEnum<CropResidues>(dataReader.GetIntFromDataReader("Id")),
                            (dataReader.GetStringFromDataReader("Name"),
                            dataReader.GetStringFromDataReader("Code")));
                    }

                    return result;
                }
            }
        }

        /// <summary>
        /// Returns null when the stored Residue is NULL. Otherwise it multiplies by the unit's
        /// factor, for example 120 × 0.1 = 12, which undoes the division in AddCropExport. A unit
        /// Id missing from the dictionary throws KeyNotFoundException.
        /// </summary>
        private static decimal? GetConvertedResidue(CropResidues cropResidue, SqlDataReader dataReader, IDictionary<Guid, decimal> internalUnitConversions, Guid yieldUnitId, Guid residuesYieldUnitId)
        {
            decimal? residue = dataReader.GetNullableDecimalFromDataReader("Residue");

            if (!residue.HasValue)
            {
                return residue;
            }

            if (cropResidue == CropResidues.Void)
            {
                residue *= internalUnitConversions[residuesYieldUnitId];
            }
            else
            {
                residue *= internalUnitConversions[yieldUnitId];
            }

            return residue;
        }

        /// <summary>
        /// Routes one loaded value to a property. For N, Exported sets
        /// exportedResidue.ResiduesValue, Ingested sets the main-product N value on both entries
        /// plus buriedResidue.ResiduesValue, and Void sets the N residue export. For P and K,
        /// Ingested sets the main-product value on both entries and Void sets the residue export on
        /// exportedResidue only. Any other pair is ignored, including P or K with Exported.
        /// </summary>
        private static void FixResidueValue(Residues exportedResidue, Residues buriedResidue, CropResidues cropResidue, FertiElements fertiElement, decimal? residue)
        {
            switch (fertiElement)
            {
                case FertiElements.N:
                    {
                        switch (cropResidue)
                        {
                            case CropResidues.Exported:
                                exportedResidue.ResiduesValue = residue;
                                break;

                            case CropResidues.Ingested:
                                exportedResidue.MainProductNExportValue = residue;
                                buriedResidue.MainProductNExportValue = residue;
                                buriedResidue.ResiduesValue = residue;
                                break;

                            case CropResidues.Void:
                                exportedResidue.ResiduesNExportValue = residue;
                                break;
                        }

                        break;
                    }

                case FertiElements.P:
                    {
                        switch (cropResidue)
                        {
                            case CropResidues.Ingested:
                                exportedResidue.MainProductPExportValue = residue;
                                buriedResidue.MainProductPExportValue = residue;
                                break;

                            case CropResidues.Void:
                                exportedResidue.ResiduesPExportValue = residue;
                                break;
                        }

                        break;
                    }

                case FertiElements.K:
                    {
                        switch (cropResidue)
                        {
                            case CropResidues.Ingested:
                                exportedResidue.MainProductKExportValue = residue;
                                buriedResidue.MainProductKExportValue = residue;
                                break;

                            case CropResidues.Void:
                                exportedResidue.ResiduesKExportValue = residue;
                                break;
                        }

                        break;
                    }
            }
        }

        /// <summary>
        /// Builds one entry per system residue kind with only Id, Name and Code set, so every value
        /// stays null. LoadCropResiduesExport falls back to this list when a crop has no residue
        /// rows.
        /// </summary>
        public static ResiduesCollection LoadNationalCropResiduesExport(Connect connect)
        {
            ResiduesCollection residuesCollection = new ResiduesCollection();

            string query =
                "\r\n" +
                "SELECT DISTINCT \r\n" +
                "    PV_System.CropResidue.Id,\r\n" +
                "    PV_System.CropResidue.Code, " + SqlQueryService.GetResourceString("PV_System.CropResidue.NameResourceId", "Name") + "\r\n" +
                "FROM PV_System.CropResidue\r\n" +
                "WHERE PV_System.CropResidue.DomainId = @LanlavikDomainId;";

            using (SqlCommand sqlCommand = connect.CreateSqlCommand(query))
            {
                sqlCommand.Parameters.Clear();
                sqlCommand.Parameters.Add(SqlQueryService.CreateLanlavikDomainIdParameter("@LanlavikDomainId"));

                using (SqlDataReader dataReader = sqlCommand.ExecuteReader())
                {
                    while (dataReader.Read())
                    {
                        Residues residues = new Residues();
                        residues.CropResidueId = dataReader.GetIntFromDataReader("Id");
                        residues.Name = dataReader.GetStringFromDataReader("Name");
                        residues.Code = dataReader.GetStringFromDataReader("Code");

                        // Void rows are left out, so the list holds only the other residue kinds.
                        if (residues.CropResidueId != EnumHelper.GetNumericValue(CropResidues.Void))
                        {
                            residuesCollection.Add(residues);
                        }
                    }
                }
            }

            return residuesCollection;
        }

        #endregion
    }
}
