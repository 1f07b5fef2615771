/*
 * Computes surface and plot-count figures for a farm, harvest year and crop, plus two helpers: one
 * sums plot surface for a production kind, the other decides whether a set of fertilized plots is
 * labeled. LoadPACCropCalculatedProperties takes a local connection inside a transaction scope and
 * runs up to four aggregate queries, chosen by filter.UsedFields. It then copies the results into
 * a one-row in-memory table and returns a reader over it. IsLabeledPrevNComifer can first count
 * the candidate FertiPlot rows, then counts the rows that break the label rules, using parameters
 * from GetNotLabeledPrevNComiferParameters. It compares the two counts. The helpers work on a
 * Connect the caller already holds.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Transactions;
using Microsoft.Data.SqlClient;
using Lanlavik.Data;
using Lanlavik.PV.Common.DalTools;
using Lanlavik.PV.Common.Parcels.Plot;
using Lanlavik.PV.Common;
using Lanlavik.Progiciel.Data;
using Lanlavik.PV.Engine.Printing.DalFilters;
using Lanlavik.PV.Common.Fertilizing;
using AgriculturalSurfaceCategory = Lanlavik.PV.Engine.Enums.AgriculturalSurfaceCategory;

namespace Lanlavik.PV.Engine.DataAccess
{
    public partial class DataAccessDalService
    {
        #region Private methods

        /// <summary>
        /// surface associée a un type de production donnée, pour une liste de parcelles donné
        /// </summary>
        private static decimal GetSurfaceFromProductionKind(ProductionKind productionKind, List<Guid> plotIds, Guid farmId, Connect connectLocal)
        {
            // Stays 0 when no plot matches, because the grouped query then returns no row at all.
            decimal surface = 0.0M;

            #region Query
            // The query filters on one FarmId and groups by FarmId, so it returns at most one row.
            // The plot ids are sent as a table-valued parameter and read through SELECT Id FROM
            // @PlotIds.
            string queryText = @"
									SELECT 
											PV.Plot.FarmId,
											SUM(PV.Plot.Surface) AS SURFACE
									FROM
											PV.Plot
									WHERE
											PV.Plot.DomainId = @DomainId
											AND
											PV.Plot.Id IN (SELECT Id FROM @PlotIds)
											AND
											PV.Plot.FarmId = @FarmId
                                            AND
                                            PV.Plot.ProductionKindId = @ProductionKindId
									GROUP BY
											PV.Plot.FarmId ";
            #endregion Query

            SqlCommand command = connectLocal.CreateSqlCommand(queryText);
            // Clearing first leaves exactly the four parameters below on the command.
            command.Parameters.Clear();

            command.Parameters.Add(SqlQueryService.CreateDomainIdParameter());

            command.Parameters.Add(SqlQueryService.CreateGuidParameter("@FarmId", farmId));
            command.Parameters.Add(SqlQueryService.CreateGuidTableParameter("@PlotIds", plotIds));
            // The enum is sent as its integer value to match the integer ProductionKindId column.
            command.Parameters.Add(SqlQueryService.CreateIntParameter("@ProductionKindId", Convert.ToInt32(productionKind, System.Globalization.CultureInfo.InvariantCulture)));

            // With at most one row, the loop reads the sum once. The reader is closed before
            // returning so the caller's connection is not left holding it.
            SqlDataReader reader = command.ExecuteReader();
            while (reader.Read())
            {
                surface = SqlQueryService.GetDecimalFromDataReader(reader, "SURFACE");
            }
            reader.Close();

            return surface;
        }

        /// <summary>
        /// Récupération du nombre de parcelles labélisées vs non labélisées pour les filtres bactéries prévisionnel N et 
        ///  résineux.
        /// </summary>
        /// <param name="connectLocal">Connection</param>
        /// <param name="farmId">RevisionpaparcellesId</param>
        /// <param name="selectedPlotIds">Ids des parcelles sélectionnées</param>  
        /// <param name="fertiPlotId">L'id de la parcelle d'épandage</param>     
        /// <returns>Retourne 0 si toutes les parcelles sont non labellisées, sinon 1</returns>
        private static int IsLabeledPrevNComifer(
            Connect connectLocal, Guid? farmId,
            List<Guid> selectedPlotIds,
            Guid? fertiPlotId)
        {
            // Defaults to 1 (labeled). If the NotLabeled query returns no row, the method reports
            // labeled.
            var rep = 1;
            // A null or empty fertiPlotId selects multi-plot mode, which uses selectedPlotIds and
            // farmId. Otherwise only that one FertiPlot is checked. In multi-plot mode
            // farmId.Value is read, so farmId must have a value there.
            bool fertiPlotIdIsNullOrEmpty = fertiPlotId.IsNullOrEmpty();
            var totalPlots = 1;   // 1 par defaut, sera mis à jour avec le bon nombre si l'épandage concerne plusieurs parcelles

            // Si le filtre est pour toutes les parcelles, ce premier bloc va calculer le bon nombre de plots disponibles de l'exploitation. Cela permet de filter les compte de parcelles qui ne sont pas sur le bon exploitation (c.a.d si pas la meme parcelle)

            if (fertiPlotIdIsNullOrEmpty)
            {
                // The INNER JOIN counts one row per FertiPlot of the selected plots on this farm.
                // This matches the unit counted by the NotLabeled query, so the two counts can be
                // compared directly.
                string queryPlotsCountText = @"SELECT COUNT(PV.Plot.Id) AS CountPlots
FROM PV.Plot
INNER JOIN PV.FertiPlot FP ON FP.PlotId = PV.Plot.Id AND FP.DomainId = PV.Plot.DomainId
WHERE PV.Plot.Id IN (SELECT Id FROM @PlotIds)
    AND PV.Plot.FarmId = @FarmId
    AND PV.Plot.domainId = @DomainId";


                using (SqlCommand commandPlots = connectLocal.CreateSqlCommand(queryPlotsCountText))
                {
                    commandPlots.Parameters.Add(SqlQueryService.CreateGuidTableParameter("@PlotIds", selectedPlotIds));
                    commandPlots.Parameters.Add(SqlQueryService.CreateGuidParameter("@FarmId", farmId.Value));
                    commandPlots.Parameters.Add(SqlQueryService.CreateDomainIdParameter());

                    using (var readerPlotsNumber = commandPlots.ExecuteReader())
                    {
                        // COUNT always yields a row, so totalPlots becomes the real count, even 0,
                        // in multi-plot mode.
                        if (readerPlotsNumber.Read())
                        {
                            totalPlots = SqlQueryService.GetIntFromDataReader(readerPlotsNumber, "CountPlots");
                        }
                    }
                }
            }


            // The query is assembled in three parts: the select expression for the mode, the joins
            // and label rules shared by both modes, then the mode-specific filter.
            string querytext = "SELECT ";

            if (fertiPlotIdIsNullOrEmpty)
            {
                querytext += "COUNT(1)";  // Plusieurs parcelles, on ne compte pas du tout les parcelles qui ne respectent pas le filtre
            }
            else
            {
                querytext += "1";  // Une parcelle, un resultat suffit, car on verifie des propriétés seules a la parcelle
            }

            // A FertiPlot row is counted as not labeled if any rule holds. Its nitrogen method has
            // one of the listed main formula codes, or its botanical species' attachment kind
            // differs from Association, or its RegionLevel2 code is listed, or it has no crop. The
            // FertiMethod join only keeps methods whose element is @FertiElementNId, so methods
            // for other elements never match. A NULL attachment kind makes the <> test unknown, so
            // a missing species does not trigger that rule on its own.
            querytext += @" AS NotLabeled
FROM 
    PV.FertiPlot
    INNER JOIN PV.City ON 
        PV.City.Id = PV.FertiPlot.CityId 
        AND PV.City.DomainId = PV.FertiPlot.DomainId
    INNER JOIN PV.RegionLevel2 ON 
        PV.RegionLevel2.LocationId = PV.City.RegionLevel2LocationId
    LEFT JOIN PV.FertiPlot_FertiMethod ON 
        PV.FertiPlot_FertiMethod.FertiPlotId = PV.FertiPlot.Id 
        AND PV.FertiPlot_FertiMethod.DomainId = PV.FertiPlot.DomainId 
        AND PV.FertiPlot_FertiMethod.FertiMethodId IN (SELECT PV.FertiMethod.Id FROM PV.FertiMethod WHERE PV.FertiMethod.FertiElementId = @FertiElementNId)
    LEFT JOIN PV.FertiMethod ON 
        PV.FertiMethod.Id = PV.FertiPlot_FertiMethod.FertiMethodId
    LEFT JOIN PV.Crop ON 
        PV.Crop.CropId = PV.FertiPlot.CropId
        AND PV.Crop.DomainId = PV.FertiPlot.DomainId
    LEFT JOIN PV.Harvest ON 
        PV.Harvest.Id = PV.Crop.CropId 
        AND PV.Harvest.DomainId = PV.Crop.DomainId
    LEFT JOIN PV_System.BotanicalSpecies ON 
        PV_System.BotanicalSpecies.Id = PV.Harvest.BotanicalSpeciesId
WHERE
    PV.FertiPlot.DomainId = @DomainId
    AND
    (
        PV.FertiMethod.MainFormulaCode IN (SELECT Code FROM @MainFormulaCodes)
        OR PV_System.BotanicalSpecies.AttachmentKindId <> @AttachmentKindId
        OR PV.RegionLevel2.Code IN (SELECT Code FROM @RegionLevel2Codes)
        OR PV.Crop.CropId IS NULL /* pas de culture = parcelle non labellisée */
    )";
            // Multi-plot mode restricts to the selected plots of the farm. Single mode restricts
            // to the one FertiPlot id.
            if (fertiPlotIdIsNullOrEmpty)
            {
                querytext += @" 
    AND PV.FertiPlot.PlotId IN(SELECT Id FROM @PlotIds)
    AND PV.FertiPlot.FarmId = @FarmId
";
            }
            else
            {
                querytext += @"
    AND PV.FertiPlot.Id = @FertiPlotId";
            }

            // Unlike the surface helper, the command and readers here are disposed by using
            // blocks.
            using (var command = connectLocal.CreateSqlCommand(querytext))
            {
                if (fertiPlotIdIsNullOrEmpty)
                {
                    command.Parameters.Add(SqlQueryService.CreateGuidTableParameter("@PlotIds", selectedPlotIds));
                    command.Parameters.Add(SqlQueryService.CreateGuidParameter("@FarmId", farmId.Value));
                }
                else
                {
                    command.Parameters.Add(SqlQueryService.CreateGuidParameter("@FertiPlotId", fertiPlotId.Value));
                }

                // Adds the parameters both modes share: domain id, nitrogen element id, attachment
                // kind and the two code lists.
                command.Parameters.AddRange(GetNotLabeledPrevNComiferParameters());

                using (var reader = command.ExecuteReader())
                {
                    if (reader.Read())
                    {
                        // 0 is returned only when every candidate row breaks a rule. Multi-plot
                        // mode with 3 FertiPlot rows: NotLabeled 3 gives 0, NotLabeled 2 gives 1.
                        // With no FertiPlot rows, both counts are 0 and the result is 0. Single
                        // mode keeps totalPlots at 1 and selects the literal 1, so any matching
                        // row gives 0. When no row comes back, rep stays 1.
                        rep = SqlQueryService.GetIntFromDataReader(reader, "NotLabeled") == totalPlots ? 0 : 1;
                    }
                }
            }

            return rep;
        }

        /// <summary>
        /// Builds a new set of SqlParameter objects on each call. A SqlParameter can belong to only
        /// one command's parameter collection, so the instances cannot be shared between commands.
        /// </summary>
        private static SqlParameter[] GetNotLabeledPrevNComiferParameters()
        {
            List<SqlParameter> parameterList = new List<SqlParameter>{
                SqlQueryService.CreateDomainIdParameter(),
                SqlQueryService.CreateIntParameter("@FertiElementNId", GetFertiElementId(FertiElements.N)),
                SqlQueryService.CreateIntParameter("@AttachmentKindId", (int)AttachmentKind.Association),
            };

            // Compared as strings with PV.RegionLevel2.Code. They must stay strings, since some
            // have leading zeros or letters.
            List<string> regionLevel2Codes = new List<string>{
                "29", "22", "56", "35", "23", "87", "19", "05", "04", "84", "13", "83", "06", "2A", "2B",
            };

            // Matched exactly against PV.FertiMethod.MainFormulaCode, so case and spelling must
            // match the stored codes.
            List<string> mainFormulaCodes = new List<string>{
                "F_X_GBRET_PRAIRIE", "F_X_GBRET_GC", "F_X_GBRET_LEGINDUST", "F_X_GBRET_FORFAITAIRE",
                "F_X_GBRET_DEROBEE", "F_X_Autre_F", "F_X_Autre_F_Inter_N", "F_X_Forfaitaire"
            };

            // Both lists go as table-valued string parameters, read in the query through SELECT
            // Code FROM.
            parameterList.Add(SqlQueryService.CreateStringTableParameter("@RegionLevel2Codes", regionLevel2Codes));
            parameterList.Add(SqlQueryService.CreateStringTableParameter("@MainFormulaCodes", mainFormulaCodes));

            return parameterList.ToArray();
        }

        #endregion private methods

        /// <summary>
        /// Returns one row with the columns SURFACE_STA, SURFACE_TOTALE, SURFACE_PLAN_TOTALE and
        /// NBRE_PARCELLE for the farm, harvest year and PAC crop given by the filter.
        /// </summary>
        public IDataReader LoadPACCropCalculatedProperties(PACCropCalculatedPropertiesFilter filter, Connect connect, BusinessResult businessResult)
        {
            // The filter is checked before any connection or transaction is created.
            ParameterHelper.CheckNullParameter(filter, "filter");
            Connect connectLocal = null;
            string queryText;
            SqlDataReader reader;

            // An id missing from the filter is sent as Guid.Empty; the query still runs.
            Guid farmId = Guid.Empty;
            Guid harvestYearId = Guid.Empty;
            Guid paccropId = Guid.Empty;
            // These totals start at 0, so any column whose query is skipped is returned as 0.
            decimal surfaceSTANoInt = 0;
            decimal surface = 0;
            int? paccropcategory;
            int? assoPaccropcategory;
            // An interplanting slot only adds to the coefficient when its crop's category is Main.
            int intercategory = (int)AgriculturalSurfaceCategory.Main;
            int i = 0;
            decimal? surfaceTotale = 0;
            decimal? surfacePlanTotale = 0;
            int nombreParcelle = 0;
            string cultureCode = string.Empty;

            // A result object is created if none was passed, so the SqlException handler below
            // always has one to fill.
            if (businessResult == null) businessResult = new BusinessResult();
            if (filter.FarmId.HasValue) farmId = filter.FarmId.Value;
            if (filter.HarvestYearId.HasValue) harvestYearId = filter.HarvestYearId.Value;
            if (filter.PACCropId.HasValue) paccropId = filter.PACCropId.Value;

            #region Processing
            // All the queries run inside one transaction scope, whose option comes from the
            // caller's connect. The local connection is taken inside the scope and handed back in
            // finally.
            using (TransactionScope transactionScope = TransactionScopeHelper.GetNewTransactionScope(DalHelper.GetTransactionScopeOption(connect)))
            {
                connectLocal = DalHelper.GetConnectLocal(connect);
                try
                {
                    #region Récupération de la surface agricole STA
                    // A null UsedFields computes every figure. Otherwise only the listed column
                    // names are computed, and the others keep their defaults.
                    if (filter.UsedFields == null || filter.UsedFields.Contains("SURFACE_STA"))
                    {
                        #region Query
                        // Returns one row per plot of the farm, year and PAC crop that has an
                        // islet and is of kind Plot. Each row carries the plot's category, the
                        // categories of up to three interplanted crops, and the category of the
                        // crop on the associated specification plot.
                        queryText = @"
									SELECT 
                                            PV.Plot.Surface                                     AS SURFACE,
                                            PV.PACCrop.AgriculturalSurfaceCategoryId            AS PACCROP_CAT,
                                            InterplantingPACCrop1.AgriculturalSurfaceCategoryId AS INTER1_CAT,
                                            InterplantingPACCrop2.AgriculturalSurfaceCategoryId AS INTER2_CAT,
                                            InterplantingPACCrop3.AgriculturalSurfaceCategoryId AS INTER3_CAT, 
                                            PlotAssociatedPlotPAC.Surface                       AS PARC_ASSO_SURFACE,
                                            PACCropAssociatedPlotPAC.AgriculturalSurfaceCategoryId  AS PACCROP_ASSO_CAT,
                                            PV.PACCrop.Code AS CULT_PAC_CODE                                             
									FROM
											PV.Plot
                                            INNER JOIN PV.PlotPAC ON (PV.PlotPAC.PlotPACId = PV.Plot.Id AND PV.PlotPAC.DomainId = PV.Plot.DomainId)
                                            INNER JOIN PV.PACCrop ON PV.PACCrop.Id = PV.PlotPAC.PACCropId 
                                            LEFT OUTER JOIN PV.PACCrop as InterplantingPACCrop1 ON (InterplantingPACCrop1.Id = PV.PlotPAC.InterplantingPACCrop1Id)                                            
                                            LEFT OUTER JOIN PV.PACCrop as InterplantingPACCrop2 ON (InterplantingPACCrop2.Id = PV.PlotPAC.InterplantingPACCrop2Id)
                                            LEFT OUTER JOIN PV.PACCrop as InterplantingPACCrop3 ON (InterplantingPACCrop3.Id = PV.PlotPAC.InterplantingPACCrop3Id)
                                            LEFT OUTER JOIN PV.PlotPAC as AssociatedPlotPAC ON (AssociatedPlotPAC.PlotPACId = PV.PlotPAC.AssociatedSpecificationPlotPACId AND AssociatedPlotPAC.DomainId = PV.PlotPAC.DomainId)
                                            LEFT OUTER JOIN PV.PACCrop as PACCropAssociatedPlotPAC ON PACCropAssociatedPlotPAC.Id = AssociatedPlotPAC.PACCropId 
                                            LEFT OUTER JOIN PV.Plot as PlotAssociatedPlotPAC ON (PlotAssociatedPlotPAC.Id = AssociatedPlotPAC.PlotPACId AND PlotAssociatedPlotPAC.DomainId = AssociatedPlotPAC.DomainId)
									WHERE
											PV.Plot.DomainId = @DomainId
											AND
											PV.Plot.HarvestYearId = @HarvestYearId
											AND
											PV.Plot.FarmId = @FarmId
                                            AND                                                
                                            PV.Plot.IsletId IS NOT NULL
                                            AND                                                
                                            PV.PACCrop.Id = @PACCropId 
											AND
											PV.Plot.PVPlotKindId = @PVPlotKindId";

                        #endregion Query

                        SqlCommand command = connectLocal.CreateSqlCommand(queryText);
                        command.Parameters.Clear();

                        command.Parameters.Add(SqlQueryService.CreateDomainIdParameter());

                        command.Parameters.Add(SqlQueryService.CreateGuidParameter("@FarmId", farmId));
                        command.Parameters.Add(SqlQueryService.CreateGuidParameter("@HarvestYearId", harvestYearId));
                        command.Parameters.Add(SqlQueryService.CreateGuidParameter("@PACCropId", paccropId));
                        command.Parameters.Add(SqlQueryService.CreateIntParameter("@PVPlotKindId", (int)PVPlotKind.Plot));

                        reader = command.ExecuteReader();

                        while (reader.Read())
                        {
                            // Every row is read column by column through the helper reader
                            // functions.
                            paccropcategory = SqlQueryService.GetNullableIntFromDataReader(reader, "PACCROP_CAT");
                            surface = SqlQueryService.GetDecimalFromDataReader(reader, "SURFACE");
                            assoPaccropcategory = SqlQueryService.GetNullableIntFromDataReader(reader, "PACCROP_ASSO_CAT");
                            SqlQueryService.GetDecimalFromDataReader(reader, "PARC_ASSO_SURFACE");
                            cultureCode = SqlQueryService.GetStringFromDataReader(reader, "CULT_PAC_CODE");
                            // The counter is reset for each plot. It counts that plot's
                            // interplanting slots whose category is Main.
                            i = 0;

                            // A MainInterplanting plot adds a fraction of its surface. For code
                            // CID the fraction is Main slots out of 2: a 10 ha plot with only
                            // INTER1 Main adds 10 × 1/2 = 5. For code CIT it is Main slots out of
                            // 3: a 9 ha plot with two Main slots adds 9 × 2/3 = 6. Other codes in
                            // this category add nothing.
                            if (paccropcategory == (int)AgriculturalSurfaceCategory.MainInterplanting)
                            {
                                
                                if (cultureCode == "CID")
                                {                                        
                                    //calcul du coefficient en fonction des interplantations récupérées en base
                                    if (SqlQueryService.GetNullableIntFromDataReader(reader, "INTER1_CAT") == intercategory) i++;
                                    if (SqlQueryService.GetNullableIntFromDataReader(reader, "INTER2_CAT") == intercategory) i++;
                                    
                                    // decimal.Divide keeps the fraction exact; integer division
                                    // would make 1/2 zero.
                                    surfaceSTANoInt += surface * decimal.Divide(i, 2);
                                }
                                else if (cultureCode == "CIT")
                                {
                                    //calcul du coefficient en fonction des interplantations récupérées en base
                                    if (SqlQueryService.GetNullableIntFromDataReader(reader, "INTER1_CAT") == intercategory) i++;
                                    if (SqlQueryService.GetNullableIntFromDataReader(reader, "INTER2_CAT") == intercategory) i++;
                                    if (SqlQueryService.GetNullableIntFromDataReader(reader, "INTER3_CAT") == intercategory) i++;
                                    
                                    surfaceSTANoInt += surface * decimal.Divide(i, 3);
                                }
                            }
                            else if (paccropcategory == (int)AgriculturalSurfaceCategory.Main ||
                                (paccropcategory == (int)AgriculturalSurfaceCategory.Associating && assoPaccropcategory == (int)AgriculturalSurfaceCategory.Main))
                            {
                                surfaceSTANoInt += surface;
                            }
                        }
                        reader.Close();
                    }
                    #endregion

                    #region Récupération de la surface totale
                    // Sums the same set of plots as the SURFACE_STA query, with no weighting by
                    // category.
                    if (filter.UsedFields == null || filter.UsedFields.Contains("SURFACE_TOTALE"))
                    {

                        #region Query

                        queryText = @"
									SELECT 
                                            SUM(PV.Plot.Surface) AS SURFACE                                           
									FROM
											PV.Plot
                                            INNER JOIN PV.PlotPAC ON (PV.PlotPAC.PlotPACId = PV.Plot.Id AND PV.PlotPAC.DomainId = PV.Plot.DomainId)
                                            INNER JOIN PV.PACCrop ON PV.PACCrop.Id = PV.PlotPAC.PACCropId  
									WHERE
											PV.Plot.DomainId = @DomainId
											AND
											PV.Plot.HarvestYearId = @HarvestYearId
											AND
											PV.Plot.FarmId = @FarmId
                                            AND                                                
                                            PV.Plot.IsletId IS NOT NULL
                                            AND                                                
                                            PV.PACCrop.Id = @PACCropId							
                                            AND
											PV.Plot.PVPlotKindId = @PVPlotKindId";

                        #endregion Query

                        SqlCommand command = connectLocal.CreateSqlCommand(queryText);
                        command.Parameters.Clear();

                        command.Parameters.Add(SqlQueryService.CreateDomainIdParameter());

                        command.Parameters.Add(SqlQueryService.CreateGuidParameter("@FarmId", farmId));
                        command.Parameters.Add(SqlQueryService.CreateGuidParameter("@HarvestYearId", harvestYearId));
                        command.Parameters.Add(SqlQueryService.CreateGuidParameter("@PACCropId", paccropId));
                        command.Parameters.Add(SqlQueryService.CreateIntParameter("@PVPlotKindId", (int)PVPlotKind.Plot));

                        reader = command.ExecuteReader();

                        if (reader.Read())
                        {
                            // SUM over no rows is NULL, so the nullable reader is used for this
                            // value.
                            surfaceTotale = SqlQueryService.GetNullableDecimalFromDataReader(reader, "SURFACE");
                        }
                        reader.Close();
                    }
                    #endregion

                    #region Récupération de la surface totale du plan d'assolement
                    if (filter.UsedFields == null || filter.UsedFields.Contains("SURFACE_PLAN_TOTALE"))
                    {

                        #region Query

                        // Sums the mapped surface of the same plots. The INNER JOIN on MapObject
                        // leaves out plots without a map object.
                        queryText = @"
									SELECT 
                                            SUM(PV.MapObject.MapSurface) AS SURFACE                                           
									FROM
											PV.Plot
                                            INNER JOIN PV.PlotPAC ON (PV.PlotPAC.PlotPACId = PV.Plot.Id AND PV.PlotPAC.DomainId = PV.Plot.DomainId)
                                            INNER JOIN PV.PACCrop ON PV.PACCrop.Id = PV.PlotPAC.PACCropId  
                                            INNER JOIN PV.MapObject ON (PV.MapObject.Id = PV.Plot.MapObjectId AND PV.MapObject.DomainId = PV.Plot.DomainId)
									WHERE
											PV.Plot.DomainId = @DomainId
											AND
											PV.Plot.HarvestYearId = @HarvestYearId
											AND
											PV.Plot.FarmId = @FarmId
                                            AND                                                
                                            PV.Plot.IsletId IS NOT NULL
                                            AND                                                
                                            PV.PACCrop.Id = @PACCropId
                                            AND
											PV.Plot.PVPlotKindId = @PVPlotKindId";

                        #endregion Query

                        SqlCommand command = connectLocal.CreateSqlCommand(queryText);
                        command.Parameters.Clear();

                        command.Parameters.Add(SqlQueryService.CreateDomainIdParameter());

                        command.Parameters.Add(SqlQueryService.CreateGuidParameter("@FarmId", farmId));
                        command.Parameters.Add(SqlQueryService.CreateGuidParameter("@HarvestYearId", harvestYearId));
                        command.Parameters.Add(SqlQueryService.CreateGuidParameter("@PACCropId", paccropId));
                        command.Parameters.Add(SqlQueryService.CreateIntParameter("@PVPlotKindId", (int)PVPlotKind.Plot));

                        reader = command.ExecuteReader();

                        if (reader.Read())
                        {
                            // The sum is read as a double and cast to decimal to fit the
                            // SURFACE_PLAN_TOTALE column.
                            surfacePlanTotale = (decimal)SqlQueryService.GetDoubleFromDataReader(reader, "SURFACE", -1);
                        }
                        reader.Close();
                    }
                    #endregion

                    #region Récupération du nombre de parcelles
                    if (filter.UsedFields == null || filter.UsedFields.Contains("NBRE_PARCELLE"))
                    {
                        #region Query
                        // Counts the same set of plots used by the surface totals.
                        queryText = @"
									SELECT 
                                            COUNT(PV.Plot.Id) AS PLOT_NUMBER
									FROM
											PV.Plot
                                            INNER JOIN PV.PlotPAC ON (PV.PlotPAC.PlotPACId = PV.Plot.Id AND PV.PlotPAC.DomainId = PV.Plot.DomainId)
                                            INNER JOIN PV.PACCrop ON PV.PACCrop.Id = PV.PlotPAC.PACCropId   
									WHERE
											PV.Plot.DomainId = @DomainId
											AND
											PV.Plot.HarvestYearId = @HarvestYearId
											AND
											PV.Plot.FarmId = @FarmId
                                            AND                                                
                                            PV.Plot.IsletId IS NOT NULL
                                            AND                                                
                                            PV.PACCrop.Id = @PACCropId
                                            AND
											PV.Plot.PVPlotKindId = @PVPlotKindId";
                        #endregion Query

                        SqlCommand command = connectLocal.CreateSqlCommand(queryText);
                        command.Parameters.Clear();

                        command.Parameters.Add(SqlQueryService.CreateDomainIdParameter());

                        command.Parameters.Add(SqlQueryService.CreateGuidParameter("@FarmId", farmId));
                        command.Parameters.Add(SqlQueryService.CreateGuidParameter("@HarvestYearId", harvestYearId));
                        command.Parameters.Add(SqlQueryService.CreateGuidParameter("@PACCropId", paccropId));
                        command.Parameters.Add(SqlQueryService.CreateIntParameter("@PVPlotKindId", (int)PVPlotKind.Plot));

                        reader = command.ExecuteReader();

                        // COUNT returns one row, so this loop runs once.
                        while (reader.Read())
                        {
                            nombreParcelle = SqlQueryService.GetIntFromDataReader(reader, "PLOT_NUMBER");
                        }
                        reader.Close();
                    }
                    #endregion
                }
                catch (SqlException ex)
                {
                    // The SQL error is recorded in businessResult and then rethrown. The caller
                    // gets both the exception and the analysed result.
                    new SqlDataExceptionHandler<object>().Analyze(ex, businessResult);
                    throw;
                }
                finally
                {
                    // Runs on success and on failure, so the local connection is handed back
                    // before the transaction scope is disposed.
                    DalHelper.DisposeConnectLocal(connectLocal, connect);
                }
            }
            #endregion Processing 
            #region data table with result
            // The results go into an in-memory table built after the connection is released. The
            // returned reader therefore needs no open database connection.
            var data = new DataTable
            {
                Locale = System.Globalization.CultureInfo.CurrentCulture
            };
            data.Columns.Add("SURFACE_STA", typeof(decimal));
            data.Columns.Add("SURFACE_TOTALE", typeof(decimal));
            data.Columns.Add("SURFACE_PLAN_TOTALE", typeof(decimal));
            data.Columns.Add("NBRE_PARCELLE", typeof(int));
            // The value order must follow the column order declared just above.
            data.Rows.Add(new object[] { surfaceSTANoInt, surfaceTotale, surfacePlanTotale, nombreParcelle });

            // The reader is over a single row holding the four computed figures.
            return data.CreateDataReader();
            #endregion
        }
    }
}
