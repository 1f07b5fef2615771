/*
 * Reads fertilisation reference data and plot data from SQL Server for the fertilisation module.
 * The lookups for group ids, list ids, default values and botanical species codes each run one
 * parameterised query. Each of them catches SqlException and records it through
 * SqlDataExceptionHandlerFertiPlot in the supplied BusinessResult, so the exception does not reach
 * the caller. The queries mix the current domain with the Lanlavik reference domain, so each
 * method decides which domain id fills which parameter. Plot loading goes through FertiPlotLoader
 * on one shared connection and picks either a full load or a sync delta from the ambient sync
 * context.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text;
using Lanlavik.Data;
using Lanlavik.Data.SqlClient;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.DalTools;
using Lanlavik.PV.Common.Fertilizing;
using Lanlavik.PV.Common.Sync;
using Lanlavik.PV.Core.Fertilizing.Loader;
using Lanlavik.PV.Engine.Fertilizing;
using Lanlavik.Progiciel.Data;
using Microsoft.Data.SqlClient;
using System.Linq;

namespace Lanlavik.PV.Core.Fertilizing
{
    /// <summary>
    /// Class d'accès a la base de données pour le module de fertilisation
    /// </summary>
    public partial class FertiDalService
    {
        /// <summary>
        /// Names fertilisation plots as the sync concept of this service; the getter returns the
        /// same constant on every call.
        /// </summary>
        public static SyncConcept SyncConcept
        {
            get { return SyncConcept.FertiPlot; }
        }

        #region GetSystemTable
             #region FertiGroup

         /// <summary>
        /// Renvoi l'id du FertiGroup Infini/Quelconque/Nulle du domaine de référence ou du domaine de l'exploitation
        /// </summary>
        /// <param name="fertiGroupKind">FertiGroupKind (Infini ou Quelconque ou Nulle)</param>
        /// <param name="minValue">valeur minimale du groupe</param>
        /// <param name="businessResult">message d'erreur</param>
        public static Guid GetFertiGroupDataId(FertiGroupKind fertiGroupKind, string minValue, BusinessResult businessResult)
        {
            // Guid.Empty is returned for FertiNeutral, when no row matches and after a SQL error,
            // so the value alone does not tell these cases apart.
            Guid result = Guid.Empty;
            ParameterHelper.CheckNullParameter(fertiGroupKind, "fertiGroupKind");
            // When the caller passes no businessResult, a local one is created, so SQL errors are
            // still analysed but the caller never sees them and only gets Guid.Empty.
            if (businessResult == null) businessResult = new BusinessResult();

            // FertiNeutral skips the database entirely and leaves result at Guid.Empty.
            if (fertiGroupKind != FertiGroupKind.FertiNeutral)
            {
                var sbSQLQuery = new StringBuilder();
                sbSQLQuery.Append(@"  SELECT PV.FertiValueDataGroup.Id, PV.FertiValueDataGroup.DomainId 
                                            FROM PV.FertiValueDataGroup
                                            WHERE PV.FertiValueDataGroup.FertiDataCriteriaId = @FertiDataCriteriaId
                                            AND PV.FertiValueDataGroup.DomainId IN (@DomainId, @LanlavikDomainId)");

                // SQL never matches NULL with '=', so a null or empty minValue switches to an IS
                // NULL test; for minValue "10" the clause is MinValue = @MinValue instead.
                if (string.IsNullOrEmpty(minValue))
                    sbSQLQuery.Append(@" AND PV.FertiValueDataGroup.MinValue IS NULL");
                else
                    sbSQLQuery.Append(@" AND PV.FertiValueDataGroup.MinValue = @MinValue");

                // Open is called before the try block, so an error while opening is not handled by
                // the SqlException catch below and goes straight to the caller.
                using (Connect connect = new Connect())
                {
                    connect.Open();
                    try
                    {
                        using (SqlCommand sqlCommand = connect.CreateSqlCommand(sbSQLQuery.ToString()))
                        {
                            sqlCommand.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
                            sqlCommand.Parameters.Add(SqlQueryService.CreateLanlavikDomainIdParameter("@LanlavikDomainId"));
                            // The criteria id is the string that EnumHelperPV.StringValueOf
                            // returns for the kind, parsed as an int with the invariant culture; a
                            // non-numeric string throws FormatException, which is not a
                            // SqlException and so leaves the method.
                            sqlCommand.Parameters.Add(SqlQueryService.CreateIntParameter("@FertiDataCriteriaId", Convert.ToInt32(EnumHelperPV.StringValueOf(fertiGroupKind), CultureInfo.InvariantCulture)));
                            // @MinValue is added under the same test that chose the clause above,
                            // which keeps the parameter list in step with the query text.
                            if (!string.IsNullOrEmpty(minValue))
                                sqlCommand.Parameters.Add(SqlQueryService.CreateStringParameter("@MinValue", minValue, false));

                            using (SqlDataReader rsRecordSet = sqlCommand.ExecuteReader())
                            {
                                // Both the current domain and the Lanlavik domain can match; only
                                // the first row read is returned, and with no ORDER BY either
                                // domain's group may come first.
                                if (rsRecordSet.Read())
                                    result = SqlQueryService.GetGuidFromDataReader(rsRecordSet, "Id");
                            }
                        }
                    }
                    catch (SqlException SQLExc)
                    {
                        // On a database error the fault is written to businessResult and
                        // Guid.Empty is returned, the same value as for no match.
                        new SqlDataExceptionHandlerFertiPlot().Analyze(SQLExc, businessResult);
                        return Guid.Empty;
                    }
                    finally
                    {
                        connect.Dispose();
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// Récupération d'un FertiValueDataGroup par son nom
        /// </summary>
        public static BusinessResult<Guid> GetFertiValueDataGroupByName(FertiGroupKind fertiGroupKind, string name)
        {
            ParameterHelper.CheckNullParameter(fertiGroupKind, "fertiGroupKind");
            ParameterHelper.CheckNullParameter(name, "name");

            // Here the group is found by its name instead of its minimum value, and both the
            // current domain and the Lanlavik reference domain are searched.
            var textCommand = @"  SELECT PV.FertiValueDataGroup.Id
                        FROM PV.FertiValueDataGroup
                        WHERE PV.FertiValueDataGroup.Name = @Name
                        AND PV.FertiValueDataGroup.FertiDataCriteriaId = @FertiDataCriteriaId
                        AND PV.FertiValueDataGroup.DomainId IN (@DomainId, @LanlavikDomainId);";

            var result = new BusinessResult<Guid>();
            // The session is given result, and result is the object whose IsSuccess is checked
            // further down; when no row matches, result.Value keeps its default of Guid.Empty.
            using (var session = new DataAccessSession<SqlDataExceptionHandler<dynamic>>(result))
            {
                using (var command = session.CreateSqlCommand(textCommand))
                {
                    // The domain ids are set directly here, while the Connect-based methods get
                    // them as ready-made parameters from SqlQueryService.
                    command.SetParam("@DomainId", SqlQueryService.GetCurrentDomainId());
                    command.SetParam("@LanlavikDomainId", SqlQueryService.GetLanlavikDomainId());
                    command.SetParam("@Name", name);
                    // Same criteria id conversion as in GetFertiGroupDataId, with the same
                    // FormatException if the enum string is not numeric.
                    command.SetParam("@FertiDataCriteriaId", Convert.ToInt32(EnumHelperPV.StringValueOf(fertiGroupKind), CultureInfo.InvariantCulture));

                    using (DataAccessReaderResult reader = command.ExecuteReader())
                    {
                        // A name present in both domains gives two rows; only the first one is
                        // read, and without ORDER BY their order is not fixed.
                        if (reader.Read())
                            result.Value = reader.GetGuidValue("Id");
                    }
                }
                // Complete is called only when result reports success, so a failed lookup leaves
                // the session without that call.
                if (result.IsSuccess)
                    session.Complete();
            }
            return result;
        }

        #endregion


        #region FertiListData

        /// <summary>
        /// Renvoi l'id du FertiListData ayant un code Default
        /// </summary>
        /// <param name="fertiListDataKind">FertiListDataKind</param>
        /// <param name="defaultDataCode">defaultDataCode</param>
        /// <param name="businessResult">businessResult</param>
        public static Guid GetFertiListDataId(FertiListDataKind fertiListDataKind, string defaultDataCode, BusinessResult businessResult)
        {
            // Guid.Empty covers FertiNeutral, an empty code, no matching row and a SQL error
            // alike.
            Guid result = Guid.Empty;
            ParameterHelper.CheckNullParameter(fertiListDataKind, "fertiListDataKind");
            if (businessResult == null) businessResult = new BusinessResult();

            // A neutral kind or an empty code skips the query, because no list entry can be looked
            // up without a code.
            if (fertiListDataKind != FertiListDataKind.FertiNeutral && !StringHelper.IsNullOrEmpty(defaultDataCode))
            {
                // Only one domain is filtered here, and the alias fertiListDataId is the column
                // name read back below.
                string SQLQuery = @"SELECT Id as fertiListDataId     
                                       FROM PV.FertiListData
                                       WHERE 
                                          DomainId = @DomainId AND 
                                          Code = @Code AND
                                          FertiListDataKindId = @FertiListDataKindId;";

                using (Connect connect = new Connect())
                {
                    connect.Open();
                    try
                    {
                        using (SqlCommand sqlCommand = connect.CreateSqlCommand(SQLQuery))
                        {
                            // The @DomainId parameter is filled with the Lanlavik domain id, so
                            // list data is looked up in the reference domain and not the current
                            // farm's domain.
                            sqlCommand.Parameters.Add(SqlQueryService.CreateLanlavikDomainIdParameter());
                            sqlCommand.Parameters.Add(SqlQueryService.CreateIntParameter("@FertiListDataKindId", Convert.ToInt32(EnumHelperPV.StringValueOf(fertiListDataKind), CultureInfo.InvariantCulture)));
                            sqlCommand.Parameters.Add(SqlQueryService.CreateStringParameter("@Code", defaultDataCode, false));
                            using (SqlDataReader rsRecordSet = sqlCommand.ExecuteReader())
                            {
                                if (rsRecordSet.Read())
                                    result = SqlQueryService.GetGuidFromDataReader(rsRecordSet, "fertiListDataId");
                            }
                        }
                    }
                    catch (SqlException SQLExc)
                    {
                        // The error goes to businessResult, which is a local throwaway object if
                        // the caller passed null.
                        new SqlDataExceptionHandlerFertiPlot().Analyze(SQLExc, businessResult);
                        return Guid.Empty;
                    }
                }
            }

            return result;
        }
        #endregion


        #region FertiDefaultData
        /// <summary>
        /// Loads one default value per key for the variable named by variableCode, using three
        /// matching switches to pick a query, its parameters and a typed reader. What ids holds
        /// depends on the code: main plot ids for the undersown codes, crop ids for NonAbsorbDelay,
        /// DefaultRemainsAfterWinter and CropYieldResidues, and plot ids for every other code. T
        /// must accept the value read for the code, for example an int for HarvestYear, or the
        /// final cast fails.
        /// </summary>
        public static Dictionary<Guid, T> GetDefaultData<T>(string variableCode, List<Guid> ids, BusinessResult businessResult)
        {
            Dictionary<Guid, T> result = new Dictionary<Guid, T>(1);
            ParameterHelper.CheckNullParameter(ids, "ids");
            ParameterHelper.CheckNullParameter(variableCode, "variableCode");
            if (businessResult == null) businessResult = new BusinessResult();


            #region query

            string SQLQuery;
            // A new code needs a query here, its parameters in the second switch and its reader in
            // the third; a code with no query falls to the default case.
            switch (variableCode)
            {
                // Keyed by main plot, this returns the id of that plot's previous undersown plot;
                // the inner crop join drops undersown plots that have no matching crop row.
                case "UndersownPlotId":
                    SQLQuery = @"SELECT PV.Plot.MainPlotId AS [Key], PV.Plot.Id as DefaultData
                                            FROM PV.Plot
                                                INNER JOIN PV.Crop ON (PV.Crop.CropId = PV.Plot.CropId AND PV.Crop.DomainId = PV.Plot.DomainId)
                                            WHERE
                                                PV.Plot.PVPlotKindId = @PreviousUndersownFieldKindId AND
                                                PV.Plot.MainPlotId IN (SELECT Id FROM @MainPlotIds) AND
                                                PV.Plot.DomainId = @DomainId;";
                    break;
                // Same shape as UndersownPlotId, but it filters on the next undersown plot kind
                // and gets its own kind parameter below.
                case "NextUndersownPlotId":
                    SQLQuery = @"SELECT PV.Plot.MainPlotId AS [Key], PV.Plot.Id as DefaultData
                                    FROM PV.Plot
                                        INNER JOIN PV.Crop ON (PV.Crop.CropId = PV.Plot.CropId AND PV.Crop.DomainId = PV.Plot.DomainId)
                                    WHERE
                                        PV.Plot.PVPlotKindId = @NextUndersownFieldKindId AND
                                        PV.Plot.MainPlotId IN (SELECT Id FROM @MainPlotIds) AND
                                        PV.Plot.DomainId = @DomainId;";
                    break;
                // The undersown crop's estimated harvest date is used as its destruction date,
                // keyed by main plot.
                case "UndersownCropDestructionDate":
                    SQLQuery = @"SELECT PV.Plot.MainPlotId AS [Key], PV.Crop.EstimatedHarvestDate as DefaultData
                                                FROM PV.Crop
                                                    INNER JOIN PV.Plot ON (PV.Crop.CropId = PV.Plot.CropId AND PV.Crop.DomainId = PV.Plot.DomainId)
                                                WHERE
                                                    PV.Plot.PVPlotKindId = @PreviousUndersownFieldKindId AND
                                                    PV.Plot.MainPlotId IN (SELECT Id FROM @MainPlotIds) AND
                                                    PV.Crop.DomainId = @DomainId;";
                    break;
                // The sowing date comes from the same previous undersown crop, also keyed by main
                // plot.
                case "UndersownCropSowingDate":
                    SQLQuery = @"SELECT PV.Plot.MainPlotId AS [Key], PV.Crop.EstimatedSowingDate as DefaultData
                                                FROM PV.Crop
                                                    INNER JOIN PV.Plot ON (PV.Crop.CropId = PV.Plot.CropId AND PV.Crop.DomainId = PV.Plot.DomainId)
                                                WHERE
                                                    PV.Plot.PVPlotKindId = @PreviousUndersownFieldKindId AND
                                                    PV.Plot.MainPlotId IN (SELECT Id FROM @MainPlotIds) AND
                                                    PV.Crop.DomainId = @DomainId;";
                    break;
                // Previous and penultimate yields run the same query; which season is read depends
                // only on the plot ids the caller passes.
                case "PreviousYield":
                case "PenultimateYield":
                    // ISNULL prefers the realized yield and falls back to the objective: realized
                    // NULL with objective 8.5 gives 8.5, while realized 7.2 gives 7.2 whatever the
                    // objective is.
                    SQLQuery = @"   SELECT 
                                                    PV.Plot.Id AS [Key],
                                                    ISNULL(PV.Plot.RealizedYield,PV.Plot.ObjectiveYield)  as DefaultData
                                                FROM PV.Plot 
                                                WHERE 
                                                    PV.Plot.DomainId = @DomainId AND 
                                                    PV.Plot.Id IN (SELECT Id FROM @PlotIds);";
                    break;
                // Residue yields read the plot's ResidueYield with no fallback, so a missing value
                // stays NULL.
                case "PreviousYieldResidues":
                case "PenultimateYieldResidues":
                    SQLQuery = @"   SELECT 
                                                    PV.Plot.Id AS [Key],
                                                    PV.Plot.ResidueYield as DefaultData
                                                FROM PV.Plot 
                                                WHERE 
                                                    PV.Plot.DomainId = @DomainId AND 
                                                    PV.Plot.Id IN (SELECT Id FROM @PlotIds);";
                    break;

                case "NonAbsorbDelay":
                    // The reference row's CriteriaValue1 holds a ferti crop id as text, hence the
                    // CAST of FC.Id to NVARCHAR(50) in the join; the value comes from the Lanlavik
                    // domain while the crops come from the current one.
                    SQLQuery = @"   SELECT C.CropId AS [Key], FRD.ReferenceValue AS DefaultData
                                                FROM PV.FertiReferenceData FRD
                                                INNER JOIN PV.FertiCrop FC ON (FRD.CriteriaValue1 = CAST(FC.Id AS NVARCHAR(50)) AND FRD.DomainId = FC.DomainId)
                                                INNER JOIN PV.Crop C ON (FC.Id = C.FertiCropId)
                                                INNER JOIN PV_System.FertiVariableDescription FVD ON (FRD.FertiVariableDescriptionId = FVD.Id AND FRD.DomainId = FVD.DomainId)
                                                INNER JOIN PV_System.FertiVariable FV ON (FVD.FertiVariableId = FV.Id AND FVD.DomainId = FV.DomainId)
                                                WHERE FRD.DomainId = @LanlavikDomainId
                                                AND FV.Code = 'NonAbsorbDelay'
                                                AND C.DomainId = @DomainId
                                                AND C.CropId IN (SELECT Id FROM @CropIds);";

                    break;

                case "HarvestYear":
                    // Rows are keyed by the harvest year's Id and not by the plot id passed in, so
                    // two plots of the same harvest year give a single entry.
                    SQLQuery = @"   SELECT PV.HarvestYear.Id AS [Key], PV.HarvestYear.YearId as DefaultData
                                                FROM PV.Plot
                                                INNER JOIN PV.HarvestYear ON PV.HarvestYear.Id = PV.Plot.HarvestYearId AND PV.HarvestYear.DomainId = PV.Plot.DomainId
                                                WHERE PV.Plot.DomainId = @DomainId
                                                AND PV.Plot.Id IN (SELECT Id FROM @PlotIds);";
                    break;
                // The crop's own ResidueYield, keyed by crop id, as opposed to the per-plot
                // residue codes above.
                case "CropYieldResidues":
                    SQLQuery = @"SELECT C.CropId AS [Key], C.ResidueYield AS DefaultData
                                             FROM PV.Crop C
                                             WHERE C.DomainId = @DomainId AND C.CropId IN (SELECT Id FROM @CropIds);";
                    break;
                case "PlotOADFertilizingId":
                    SQLQuery = @"SELECT PV.Plot.Id AS [Key], PV.Plot.OADFertilizingId as DefaultData
                                             FROM PV.Plot
                                             WHERE PV.Plot.DomainId = @DomainId AND PV.Plot.Id IN (SELECT Id FROM @PlotIds);";
                    break;
                // The outer joins keep plots that have no crop or harvest, and those plots appear
                // with a null value.
                case "PlotCropBotanicalSpeciesId":
                    SQLQuery = @"SELECT PV.Plot.Id AS [Key], PV.Harvest.BotanicalSpeciesId as DefaultData
                                             FROM PV.Plot
                                             LEFT OUTER JOIN PV.Crop ON (PV.Crop.CropId = PV.Plot.CropId AND PV.Crop.DomainId = PV.Plot.DomainId) 
                                             LEFT OUTER JOIN PV.Harvest ON (PV.Crop.CropId = PV.Harvest.Id AND PV.Harvest.DomainId = PV.Crop.DomainId)
                                             WHERE PV.Plot.DomainId = @DomainId AND PV.Plot.Id IN (SELECT Id FROM @PlotIds);";
                    break;
                case "FertiPlotCropCode":
                    // The WHERE test on PV.FertiCrop.DomainId drops plots with no ferti crop
                    // despite the outer joins, so those plots are missing from the result instead
                    // of mapped to null.
                    SQLQuery = @"SELECT PV.Plot.Id AS [Key], PV.FertiCrop.Code as DefaultData
                                             FROM PV.Plot
                                             LEFT OUTER JOIN PV.Crop ON (PV.Crop.CropId = PV.Plot.CropId AND PV.Crop.DomainId = PV.Plot.DomainId) 
                                             LEFT OUTER JOIN PV.FertiCrop ON (PV.Crop.FertiCropId = PV.FertiCrop.Id)
                                             WHERE PV.Plot.DomainId = @DomainId AND PV.FertiCrop.DomainId = @LanlavikDomainId AND PV.Plot.Id IN (SELECT Id FROM @PlotIds);";
                    break;
                // IsPlowing is read further down as a nullable small int, so T has to match that.
                case "PlotIsPlowing":
                    SQLQuery = @"SELECT PV.Plot.Id AS [Key], PV.Plot.IsPlowing as DefaultData
                                             FROM PV.Plot
                                             WHERE PV.Plot.DomainId = @DomainId AND PV.Plot.Id IN (SELECT Id FROM @PlotIds);";
                    break;

                // A plot without a variety still appears in the result, with a null national
                // variety id.
                case "PlotNationalVarietyId":
                    SQLQuery = @"SELECT PV.Plot.Id AS [Key], PV.Variety.NationalVarietyId as DefaultData
                                          FROM PV.Plot
                                          LEFT OUTER JOIN PV.Variety ON (PV.Plot.VarietyId = PV.Variety.VarietyId AND PV.Plot.DomainId = PV.Variety.DomainId)
                                          WHERE PV.Plot.DomainId = @DomainId AND PV.Plot.Id IN (SELECT Id FROM @PlotIds);";
                    break;
                // Same reference lookup as NonAbsorbDelay, filtered on the
                // DefaultRemainsAfterWinter variable code.
                case "DefaultRemainsAfterWinter":
                    SQLQuery = @"SELECT C.CropId AS [Key], FRD.ReferenceValue AS DefaultData
                                        FROM PV.FertiReferenceData FRD
                                        INNER JOIN PV.FertiCrop FC ON (FRD.CriteriaValue1 = CAST(FC.Id AS NVARCHAR(50)) AND FRD.DomainId = FC.DomainId)
                                        INNER JOIN PV.Crop C ON (FC.Id = C.FertiCropId)
                                        INNER JOIN PV_System.FertiVariableDescription FVD ON (FRD.FertiVariableDescriptionId = FVD.Id AND FRD.DomainId = FVD.DomainId)
                                        INNER JOIN PV_System.FertiVariable FV ON (FVD.FertiVariableId = FV.Id AND FVD.DomainId = FV.DomainId)
                                        WHERE FRD.DomainId = @LanlavikDomainId
                                        AND FV.Code = 'DefaultRemainsAfterWinter'
                                        AND C.DomainId = @DomainId
                                        AND C.CropId IN (SELECT Id FROM @CropIds);";
                    break;
                default:
                    SQLQuery = string.Empty;
                    break;
            }
            #endregion

            // An unknown code returns the empty dictionary without touching the database, which
            // looks the same to the caller as a known code that found no rows.
            if (SQLQuery.Equals(string.Empty)) return result;

            using (Connect connect = new Connect())
            {
                connect.Open();
                try
                {
                    using (SqlCommand sqlCommand = connect.CreateSqlCommand(SQLQuery))
                    {
                        // Every query filters on the current domain, so @DomainId is always added;
                        // the switch then adds only the parameters its own query names.
                        sqlCommand.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
                        switch (variableCode)
                        {
                            // Cases add parameters in different orders, but SqlCommand binds them
                            // by name, so the order has no effect.
                            case "NextUndersownPlotId":
                                sqlCommand.Parameters.Add(SqlQueryService.CreateGuidTableParameter("@MainPlotIds", ids));
                                sqlCommand.Parameters.Add(SqlQueryService.CreateIntParameter("@NextUndersownFieldKindId", (int)PVPlotKind.NextUndersownPlot));
                                break;
                            case "UndersownPlotId":
                            case "UndersownCropDestructionDate":
                            case "UndersownCropSowingDate":
                                sqlCommand.Parameters.Add(SqlQueryService.CreateIntParameter("@PreviousUndersownFieldKindId", (int)PVPlotKind.PreviousUndersownPlot));
                                sqlCommand.Parameters.Add(SqlQueryService.CreateGuidTableParameter("@MainPlotIds", ids));
                                break;
                            case "NonAbsorbDelay":
                            case "DefaultRemainsAfterWinter":
                                // These two queries join against reference rows held in the
                                // Lanlavik domain, hence the extra domain parameter besides the
                                // current one.
                                sqlCommand.Parameters.Add(SqlQueryService.CreateGuidTableParameter("@CropIds", ids));
                                sqlCommand.Parameters.Add(SqlQueryService.CreateLanlavikDomainIdParameter("@LanlavikDomainId"));
                                break;
                            case "FertiPlotCropCode":
                                sqlCommand.Parameters.Add(SqlQueryService.CreateGuidTableParameter("@PlotIds", ids));
                                sqlCommand.Parameters.Add(SqlQueryService.CreateLanlavikDomainIdParameter("@LanlavikDomainId"));
                                break;
                            case "PreviousYield":
                            case "PlotIsPlowing":
                            case "PenultimateYield":
                            case "PreviousYieldResidues":
                            case "PlotNationalVarietyId":
                            case "PenultimateYieldResidues":
                            case "HarvestYear":
                            case "PlotOADFertilizingId":
                            case "PlotCropBotanicalSpeciesId":
                                // These codes all filter on @PlotIds alone and need nothing beyond
                                // the domain.
                                sqlCommand.Parameters.Add(SqlQueryService.CreateGuidTableParameter("@PlotIds", ids));
                                break;
                            case "CropYieldResidues":
                                sqlCommand.Parameters.Add(SqlQueryService.CreateGuidTableParameter("@CropIds", ids));
                                break;
                            default:
                                break;
                        }

                        using (SqlDataReader rsRecordSet = sqlCommand.ExecuteReader())
                        {
                            // Each row gives one key and one value, and the reader used for the
                            // value depends on the code.
                            while (rsRecordSet.Read())
                            {
                                // Key is read as a Guid for every code, so each key column,
                                // whether a plot, crop or harvest year id, is treated as a
                                // uniqueidentifier.
                                Guid fertiGuid = SqlQueryService.GetGuidFromDataReader(rsRecordSet, "Key");

                                // value starts as default(T) boxed, and every code that reaches
                                // this point has a case below that overwrites it.
                                object value = default(T);
                                switch (variableCode)
                                {
                                    case "UndersownPlotId":
                                    case "NextUndersownPlotId":
                                    case "PlotOADFertilizingId":
                                        value = SqlQueryService.GetNullableGuidFromDataReader(rsRecordSet, "DefaultData");
                                        break;
                                    case "UndersownCropDestructionDate":
                                    case "UndersownCropSowingDate":
                                        value = SqlQueryService.GetNullableDateFromDataReader(rsRecordSet, "DefaultData");
                                        break;
                                    case "PlotCropBotanicalSpeciesId":
                                        value = SqlQueryService.GetNullableIntFromDataReader(rsRecordSet, "DefaultData");
                                        break;
                                    case "PreviousYield":
                                    case "PenultimateYield":
                                    case "PreviousYieldResidues":
                                    case "PenultimateYieldResidues":
                                    case "CropYieldResidues":
                                        value = SqlQueryService.GetNullableDecimalFromDataReader(rsRecordSet, "DefaultData");
                                        break;
                                    case "NonAbsorbDelay":
                                    case "DefaultRemainsAfterWinter":
                                        value = SqlQueryService.GetStringFromDataReader(rsRecordSet, "DefaultData");
                                        // The reference value is stored as text and parsed with
                                        // the invariant culture, so the result does not depend on
                                        // the machine's regional settings; a text that is not a
                                        // number throws FormatException, which the SqlException
                                        // handler does not catch.
                                        value = Convert.ToDecimal(value, CultureInfo.InvariantCulture);
                                        break;
                                    case "HarvestYear":
                                        value = SqlQueryService.GetIntFromDataReader(rsRecordSet, "DefaultData");
                                        break;
                                    case "FertiPlotCropCode":
                                        value = SqlQueryService.GetStringFromDataReader(rsRecordSet, "DefaultData");
                                        break;
                                    case "PlotIsPlowing":
                                        value = SqlQueryService.GetNullableSmallIntFromDataReader(rsRecordSet, "DefaultData");
                                        break;
                                    case "PlotNationalVarietyId":
                                        value = SqlQueryService.GetNullableGuidFromDataReader(rsRecordSet, "DefaultData");
                                        break;
                                }

                                // Only the first row per key is kept: if a main plot has two
                                // previous undersown plots, the one read first wins, and without
                                // ORDER BY SQL Server decides which that is.
                                if (!result.ContainsKey(fertiGuid))
                                    result.Add(fertiGuid, (T)value);
                            }
                        }
                    }
                }
                catch (SqlException SQLExc)
                {
                    // A SQL error returns null and not an empty dictionary, so callers must check
                    // for null before using the result.
                    new SqlDataExceptionHandlerFertiPlot().Analyze(SQLExc, businessResult);
                    return null;
                }
                finally
                {
                    connect.Dispose();
                }
            }

            return result;
        }
        #endregion


        #region BotanicalSpecies
        /// <summary>
        /// Renvoi les codes des espèces botaniques selon une liste d'ids
        /// </summary>
        /// <param name="ids">Liste d'ids des espèces botanique</param>
        /// <param name="businessResult">businessResult</param>
        public static Dictionary<int, string> GetBotanicalSpeciesCodes(List<int> ids, BusinessResult businessResult)
        {
            // Maps each requested botanical species id to its code; ids with no row are simply
            // absent from the dictionary.
            Dictionary<int, string> result = new Dictionary<int, string>();
            ParameterHelper.CheckNullParameter(ids, "ids");
            if (businessResult == null) businessResult = new BusinessResult();

            // The id list is sent as a table-valued parameter that the IN subquery reads, so the
            // query text stays the same whatever the list length.
            string SQLQuery = @"SELECT
                                                Id as [Key],             
                                                Code
                                                FROM PV_System.BotanicalSpecies
                                                WHERE Id in (SELECT Id FROM @BotanicalSpeciesIds) AND
                                                      DomainId = @DomainId;";

            using (Connect connect = new Connect())
            {
                connect.Open();
                try
                {
                    using (SqlCommand sqlCommand = connect.CreateSqlCommand(SQLQuery))
                    {
                        // The botanical species table is read in the Lanlavik domain, passed here
                        // under the name @DomainId.
                        sqlCommand.Parameters.Add(SqlQueryService.CreateLanlavikDomainIdParameter());
                        // ids goes in as an int table, unlike the Guid tables used by
                        // GetDefaultData.
                        sqlCommand.Parameters.Add(SqlQueryService.CreateIntTableParameter("@BotanicalSpeciesIds", ids));

                        using (SqlDataReader rsRecordSet = sqlCommand.ExecuteReader())
                        {
                            while (rsRecordSet.Read())
                            {
                                int botanicalSpeciesId = SqlQueryService.GetIntFromDataReader(rsRecordSet, "Key");
                                string botanicalSpeciesCode = SqlQueryService.GetStringFromDataReader(rsRecordSet, "Code");

                                // A repeated id keeps the first code read for it.
                                if (!result.ContainsKey(botanicalSpeciesId))
                                    result.Add(botanicalSpeciesId, botanicalSpeciesCode);
                            }
                        }
                    }
                }
                catch (SqlException SQLExc)
                {
                    // As in GetDefaultData, a SQL error gives null, not an empty dictionary.
                    new SqlDataExceptionHandlerFertiPlot().Analyze(SQLExc, businessResult);
                    return null;
                }

            }

            return result;
        }

        #endregion
        #endregion


        #region FertiPlot
        /// <summary>
        /// Reads existing plots: the filter is marked as not creating and GetFertiPlots gets no
        /// uninitialized plot ids.
        /// </summary>
        public static FertiPlotCollection LoadFertiPlots(FertiPlotFilter fertiPlotFilter, BusinessResult businessResult)
        {
            List<Guid> uninitializedPlotIds = null;
            // This changes the caller's filter object itself, so the flag is still false after the
            // call.
            fertiPlotFilter.IsFertiPlotCreating = false;
            return GetFertiPlots(fertiPlotFilter, uninitializedPlotIds, businessResult);
        }

      /// <summary>
      /// Picks a full load or a sync delta from the ambient sync context, then wraps the loader's
      /// content in a new FertiPlotCollection.
      /// </summary>
      public static FertiPlotCollection GetFertiPlots(FertiPlotFilter fertiPlotFilter, List<Guid> uninitializedPlotIds, BusinessResult businessResult)
        {
            using (Connect connect = new Connect())
            {
                connect.Open();
                // The loader reads through this one connection, so all of its work must finish
                // before the using block disposes the connection.
                FertiPlotLoader loader = new FertiPlotLoader(businessResult, connect);
                FertiPlots fertiPlots;
                // A full load runs when there is no sync context or the context asks for all rows;
                // only in that case is uninitializedPlotIds used.
                if (SyncSqlQueryService.CurrentSyncContext == null || SyncSqlQueryService.CurrentSyncContext.LoadingMode == LoadingMode.All)
                    fertiPlots = loader.Load(fertiPlotFilter, uninitializedPlotIds);
                else
                    switch (SyncSqlQueryService.CurrentSyncContext.SyncAction)
                    {
                        // Created and updated registers share one delta query that uses the whole
                        // filter.
                        case SyncAction.CreateRegister:
                        case SyncAction.UpdateRegister:
                            fertiPlots = loader.GetAddedUpdatedSync(fertiPlotFilter);
                            break;
                        // Deleted registers need only the filter's SyncFilter.
                        case SyncAction.DeleteRegister:
                            fertiPlots = loader.GetDeletedSync(fertiPlotFilter.SyncFilter);
                            break;
                        // Any other sync action throws NotSupportedException, and the connection
                        // is still disposed as the using block unwinds.
                        default:
                            throw new NotSupportedException();
                    }
                // Only the loaded Content is passed to the returned collection.
                return new FertiPlotCollection(fertiPlots.Content);
            }
        }
        #endregion
    }

}
