/*
 * Builds one row of crop statistics for the selected plots. It covers harvested quantity, farm
 * count and surface, farm names, yield-unit facts, the names of the current and six previous
 * harvest years, the realized yields for those years, and a trimmed average.
 * LoadCropCalculatedProperties runs a sequence of independent SQL sections, each guarded by
 * whether the filter's UsedFields asks for one of its columns. Each section writes into locals
 * that start with defaults, so skipped or empty sections still leave a value for every column. The
 * yield section first loads the year ids, then walks the plot ids back one year at a time with
 * GetPlotIdsFromPreviousYear and asks GetRealizedYield for each year. At the end the locals are
 * copied into a single-row DataTable whose reader is returned.
 */
namespace Lanlavik.PV.Engine.DataAccess
{
    using System;
    using System.Collections.Generic;
    using System.Data;
    using System.Data.Common;
    using System.Globalization;
    using System.Linq;
    using System.Transactions;
    using Lanlavik.Data;
    using Lanlavik.PV.Common;
    using Lanlavik.PV.Common.DalTools;
    using Lanlavik.Progiciel.Data;
    using Microsoft.Data.SqlClient;
    using Lanlavik.PV.Engine.Printing.DalFilters;
    using Lanlavik.PV.Engine.Printing;

    public partial class DataAccessDalService
    {
        /// <summary>
        /// Returns a reader over exactly one row with 25 columns, built in memory after every query
        /// has finished, so the caller gets no live database reader. When filter.UsedFields is null
        /// every section runs; otherwise only the sections whose column names appear in it run, and
        /// the remaining columns keep their initial values. A null businessResult is replaced
        /// locally, so SQL errors are still analyzed before being rethrown. The connect argument is
        /// used both for the transaction option and to obtain the working connection.
        /// </summary>
        public IDataReader LoadCropCalculatedProperties(CropCalculatedPropertiesFilter filter, Connect connect, BusinessResult businessResult)
        {
            // The filter is dereferenced throughout, so a null filter is rejected before any
            // database work starts.
            ParameterHelper.CheckNullParameter(filter, "filter");

            Connect connectLocal;
            string sqlStatement;
            SqlCommand command;
            SqlDataReader reader;
            // Guid.Empty stands for "no crop". Later sections test it with
            // GuidHelper.IsNullOrEmpty and switch to CropId IS NULL queries or drop the @CropId
            // parameter.
            Guid cropIdTemp = Guid.Empty;
            DataTable dataTable;
            // Starts at 0 rather than null, so the .Value read when the row is built is valid even
            // when the harvest section is skipped.
            decimal? sumHarvestQty = 0M;
            decimal farmQty = 0;
            // Defaults to 1, not 0. If the farm query is skipped or returns no row, the output
            // reports one farm.
            int farmCount = 1;
            string farmNames = string.Empty;
            // Becomes 1 only when the selected plots' crops share exactly one unit kind code;
            // otherwise it stays 0.
            int unitCulturesNbr = 0;
            string unitCultureLargeConvert = string.Empty;
            // Conversion factor of the winning unit. It stays 1, with an empty symbol, when the
            // unit section is skipped or finds no rows.
            decimal largeUnitConvert = 1;
            // Display names of harvest years N through N-6, in that order, filled from the
            // CAMPAGNE_N... columns of the harvest-year query.
            string currentYearName = string.Empty;
            string smallerYearName = string.Empty;
            string moreYearName = string.Empty;
            string evenMoreYearName = string.Empty;
            string thisIsMadnessBuyWhatever = string.Empty;
            string canYouLetMeFinishItPleasehuh = string.Empty;
            string sixYearsAgoName = string.Empty;
            // Ids of harvest years N-1 through N-6. They stay null when the matching year does not
            // exist in the domain, and the yield for that year is then left at 0.
            Guid? smallerYearId = null;
            Guid? moreYearId = null;
            Guid? evenMoreYearId = null;
            Guid? thisIsMadnessBuyWhateverId = null;
            Guid? canYouLetMeFinishIt = null;
            Guid? sixYearsAgoId = null;
            // Realized yields: 1 is year N, 2 to 6 are N-1 to N-5, and 7 is N-6. Only yields 2 to
            // 6 count toward yearsNbrWithYields.
            decimal plotRealizedYield1 = 0;
            decimal plotRealizedYield2 = 0;
            decimal plotRealizedYield3 = 0;
            decimal plotRealizedYield4 = 0;
            decimal plotRealizedYield5 = 0;
            decimal plotRealizedYield6 = 0;
            decimal plotRealizedYield7 = 0;
            // Minimum, maximum and trimmed average of the past yields. They are only computed in
            // the yield section; min and max stay 0 unless four or five past years have yields.
            decimal plotMinMaxYield1 = 0;
            // Number of years among N-1 to N-5 whose realized yield is above 0, so it ranges from
            // 0 to 5.
            int yearsNbrWithYields = 0;
            // Divisor for the average once year N-6 is counted in as an extra year.
            int yearsNbrWithYieldsRounded = 0;
            decimal plotMaxYield = 0;
            decimal plotMoyYield = 0;
            Guid farmId = Guid.Empty;

            if (filter.CropId != null)
            {
                cropIdTemp = filter.CropId.Value;
            }

            // farmId stays Guid.Empty when the filter has no farm, and every farm clause and
            // @FarmId parameter is then omitted.
            if (!GuidHelper.IsNullOrEmpty(filter.FarmId))
            {
                farmId = filter.FarmId.Value;
            }

            if (businessResult == null)
            {
                businessResult = new BusinessResult();
            }

            // The scope option comes from the caller's connect. The local connection is opened
            // inside the scope so every query runs under it.
            using (var scope = TransactionScopeHelper.GetNewTransactionScope(Lanlavik.PV.Common.DalTools.DalHelper.GetTransactionScopeOption(connect)))
            {
                // Either reuses the caller's connection or creates one. The finally block hands it
                // back through DisposeConnectLocal whether or not a query fails.
                connectLocal = Lanlavik.PV.Common.DalTools.DalHelper.GetConnectLocal(connect);
                try
                {
                    // Get harvested quantity
                    if ((filter.UsedFields == null) || filter.UsedFields.Contains("QTE_RECOLTEE"))
                    {
                        // Sums harvest movement quantities on the selected plots for the crop.
                        // Only plot-kind harvests and actions whose status is Valid are counted.
                        // Because the Action and Harvest joins are inner joins on movement
                        // columns, plots without a matching movement contribute no rows.
                        sqlStatement = @" SELECT 
									    PV.Plot.CropId,
									    SUM(PV.ActionSupport_HarvestMovement.Quantity) AS QTITE
						        FROM
									    PV.Plot 
									    LEFT OUTER JOIN PV.ActionSupport_HarvestMovement ON (PV.ActionSupport_HarvestMovement.DomainId = PV.Plot.DomainId AND PV.ActionSupport_HarvestMovement.SupportId = PV.Plot.SupportId)
									    INNER JOIN PV.Action  ON (PV.Action.DomainId = PV.Plot.DomainId AND PV.Action.Id = PV.ActionSupport_HarvestMovement.ActionId)
									    INNER JOIN PV.Harvest  ON (PV.Harvest.DomainId = PV.Plot.DomainId AND PV.Harvest.Id = PV.ActionSupport_HarvestMovement.HarvestId)
									    INNER JOIN PV_System.HarvestKind  ON PV.Harvest.HarvestKindId = PV_System.HarvestKind.Id
						        WHERE PV.Plot.DomainId = @DomainId
                                    AND PV.Plot.CropId = @CropId
                                    AND PV.Plot.Id IN (SELECT Id FROM @PlotIds)
									AND PV.Plot.PVPlotKindId IN (SELECT Id FROM @PVPlotKindIds)
                                    AND PV.Harvest.HarvestKindId = @HarvestKindId
									AND PV.Action.ActionStatusId = @ActionStatusId";
                        // The year filter is applied to both the plot and the action, so a
                        // movement is only summed when both belong to the requested harvest year.
                        if (!GuidHelper.IsNullOrEmpty(filter.HarvestYearId))
                        {
                            sqlStatement = sqlStatement + " AND PV.Plot.HarvestYearId = @HarvestYearId" +
                                                          @"
                                        AND PV.Action.HarvestYearId = @HarvestYearId";
                        }

                        if (!GuidHelper.IsNullOrEmpty(farmId))
                        {
                            sqlStatement = sqlStatement + " AND PV.Plot.FarmId = @FarmId ";
                        }

                        // Grouping by CropId while CropId is fixed by the WHERE clause yields at
                        // most one row.
                        sqlStatement = sqlStatement + " GROUP BY PV.Plot.CropId;";

                        // A fresh command is created per section, and its parameters are rebuilt
                        // from scratch. The parameter names therefore never clash between
                        // sections.
                        command = connectLocal.CreateSqlCommand(sqlStatement);
                        command.Parameters.Clear();
                        command.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
                        command.Parameters.Add(SqlQueryService.CreateGuidParameter("@CropId", cropIdTemp));
                        command.Parameters.Add(SqlQueryService.CreateGuidTableParameter("@PlotIds", filter.SelectedPlotIds));
                        // @HarvestYearId is always supplied here, even when the year clause above
                        // was not appended.
                        command.Parameters.Add(SqlQueryService.CreateGuidParameter("@HarvestYearId", filter.HarvestYearId));
                        // The Plot harvest kind is stored as a string value and converted to the
                        // integer id with the invariant culture.
                        command.Parameters.Add(SqlQueryService.CreateIntParameter("@HarvestKindId", Convert.ToInt32(EnumHelperPV.StringValueOf(Common.Harvest.HarvestKinds.Plot), CultureInfo.InvariantCulture)));
                        command.Parameters.Add(SqlQueryService.CreateIntParameter("@ActionStatusId", GetActionStatusesId(Common.Action.ActionStatuses.Valid)));
                        // Restricts plots to kinds 1 and 2. The same set is passed to the harvest,
                        // farm and farm-name queries.
                        command.Parameters.Add(SqlQueryService.CreateIntTableParameter("@PVPlotKindIds", new HashSet<int>() { 1, 2 }));
                        if (!GuidHelper.IsNullOrEmpty(farmId))
                        {
                            // filter.FarmId.Value is safe here because farmId is only non-empty
                            // when filter.FarmId held a value.
                            command.Parameters.Add(SqlQueryService.CreateGuidParameter("@FarmId", filter.FarmId.Value));
                        }

                        try
                        {
                            reader = command.ExecuteReader();
                            // No row means no matching plot. sumHarvestQty then keeps its initial
                            // 0.
                            if (reader.Read())
                            {
                                sumHarvestQty = SqlQueryService.GetNullableDecimalFromDataReader(reader, "QTITE");
                            }

                            // SUM returns NULL when no quantities match, so null is turned into 0
                            // before the value is placed in a decimal column.
                            if (sumHarvestQty == null)
                            {
                                sumHarvestQty = 0;
                            }

                            reader.Close();
                        }
                        catch (SqlException sqlExc)
                        {
                            // The SQL error is recorded into businessResult and then rethrown
                            // unchanged, so the caller still sees the exception.
                            new SqlDataExceptionHandler<object>().Analyze(sqlExc, businessResult);
                            throw;
                        }
                    }

                    // Get number of farms which use this crop and their surface
                    if ((filter.UsedFields == null) || filter.UsedFields.Contains("NBRE_EXPLOITATION_PAR_CULTURE") || filter.UsedFields.Contains("SURFACE"))
                    {
                        // Without a crop, the query targets plots with no crop at all (CropId IS
                        // NULL) instead of comparing against Guid.Empty.
                        if (GuidHelper.IsNullOrEmpty(cropIdTemp))
                        {
                            // Counts distinct farms and sums surface over the selected plots for
                            // the crop. Both branches share the same shape and differ only in the
                            // crop condition.
                            sqlStatement = @" SELECT 
													    PV.Plot.CropId,
													    COUNT(DISTINCT PV.Plot.FarmId) AS COMPT_EXPL,
                                                        SUM(PV.Plot.Surface) AS SURF
										        FROM
													    PV.Plot 
										        WHERE
													    PV.Plot.DomainId = @DomainId
                                                        AND
                                                        PV.Plot.CropId IS NULL
                                                        AND
                                                        PV.Plot.Id IN (SELECT Id FROM @PlotIds)
													    AND
                                                        PV.Plot.PVPlotKindId IN (SELECT Id FROM @PVPlotKindIds) ";
                            // The harvest-year restriction applies only when the filter has no
                            // EndDate and does have a year. With an EndDate, plots from any year
                            // in the selection are counted.
                            if (!filter.EndDate.HasValue && !GuidHelper.IsNullOrEmpty(filter.HarvestYearId))
                            {
                                sqlStatement = sqlStatement +
                                               @" 
                                            AND
                                            PV.Plot.HarvestYearId = @HarvestYearId ";
                            }

                            if (!GuidHelper.IsNullOrEmpty(farmId))
                            {
                                sqlStatement = sqlStatement + " AND\r\n" +
                                                              @"                                          PV.Plot.FarmId = @FarmId ";
                            }

                            sqlStatement = sqlStatement + " GROUP BY PV.Plot.CropId ";
                        }
                        else
                        {
                            // Same aggregation as the crop-less branch, but keyed on the given
                            // crop.
                            sqlStatement = @" SELECT 
													    PV.Plot.CropId,
													    COUNT(DISTINCT PV.Plot.FarmId) AS COMPT_EXPL,
                                                        SUM(PV.Plot.Surface) AS SURF
										        FROM
													    PV.Plot 
										        WHERE
													    PV.Plot.DomainId = @DomainId
                                                        AND
                                                        PV.Plot.CropId = @CropId
                                                        AND
                                                        PV.Plot.Id IN (SELECT Id FROM @PlotIds)
													    AND
                                                        PV.Plot.PVPlotKindId IN (SELECT Id FROM @PVPlotKindIds) ";
                            if (!filter.EndDate.HasValue && !GuidHelper.IsNullOrEmpty(filter.HarvestYearId))
                            {
                                sqlStatement = sqlStatement +
                                               @" 
                                                AND
                                                PV.Plot.HarvestYearId = @HarvestYearId ";
                            }

                            if (!GuidHelper.IsNullOrEmpty(farmId))
                            {
                                sqlStatement = sqlStatement + " AND\r\n" +
                                               @"                                          PV.Plot.FarmId = @FarmId ";
                            }

                            sqlStatement = sqlStatement + " GROUP BY PV.Plot.CropId ";
                        }

                        command = connectLocal.CreateSqlCommand(sqlStatement);
                        command.Parameters.Clear();
                        command.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
                        // @CropId is only added when the crop branch was chosen, matching the
                        // parameters actually referenced by the SQL.
                        if (!GuidHelper.IsNullOrEmpty(cropIdTemp))
                        {
                            command.Parameters.Add(SqlQueryService.CreateGuidParameter("@CropId", cropIdTemp));
                        }

                        command.Parameters.Add(SqlQueryService.CreateGuidTableParameter("@PlotIds", filter.SelectedPlotIds));
                        // The year parameter is added whenever a year exists, even if the EndDate
                        // rule kept the clause out of the SQL.
                        if (!GuidHelper.IsNullOrEmpty(filter.HarvestYearId))
                        {
                            command.Parameters.Add(SqlQueryService.CreateGuidParameter("@HarvestYearId", filter.HarvestYearId));
                        }

                        command.Parameters.Add(SqlQueryService.CreateIntTableParameter("@PVPlotKindIds", new HashSet<int>() { 1, 2 }));
                        if (!GuidHelper.IsNullOrEmpty(farmId))
                        {
                            command.Parameters.Add(SqlQueryService.CreateGuidParameter("@FarmId", filter.FarmId.Value));
                        }

                        try
                        {
                            reader = command.ExecuteReader();
                            // With no row, farmCount keeps its default of 1 and farmQty keeps 0.
                            if (reader.Read())
                            {
                                farmCount = SqlQueryService.GetIntFromDataReader(reader, "COMPT_EXPL");
                                farmQty = SqlQueryService.GetDecimalFromDataReader(reader, "SURF");
                            }

                            reader.Close();
                        }
                        catch (SqlException sqlExc)
                        {
                            new SqlDataExceptionHandler<object>().Analyze(sqlExc, businessResult);
                            throw;
                        }
                    }

                    // Get farmNames
                    if ((filter.UsedFields == null) || filter.UsedFields.Contains("NOM_DES_EXPLOITATIONS"))
                    {
                        // Lists distinct farm names, taken from the Third record whose Id equals
                        // the farm id, for the selected plots in the given harvest year. Unlike
                        // the farm-count query, this one always filters on the year, whatever the
                        // EndDate.
                        sqlStatement = @" SELECT DISTINCT
                                        PV.Third.Name
						        FROM
									    PV.Plot 
                                        INNER JOIN PV.Farm ON (PV.Farm.FarmId = PV.Plot.FarmId AND PV.Farm.DomainId = PV.Plot.DomainId)
                                        INNER JOIN PV.Third ON (PV.Third.Id = PV.Farm.FarmId AND PV.Third.DomainId = PV.Farm.DomainId)
						        WHERE
									    PV.Plot.DomainId = @DomainId
                                        AND
                                        PV.Plot.Id IN (SELECT Id FROM @PlotIds)
									    AND
                                        PV.Plot.PVPlotKindId IN (SELECT Id FROM @PVPlotKindIds)
                                        AND
                                        PV.Plot.HarvestYearId = @HarvestYearId ";
                        // Chooses the crop condition the same way as the farm-count section:
                        // equality when a crop is given, IS NULL otherwise.
                        if (!GuidHelper.IsNullOrEmpty(cropIdTemp))
                        {
                            sqlStatement = sqlStatement + @"AND
                                            PV.Plot.CropId = @CropId ";
                        }
                        else
                        {
                            sqlStatement = sqlStatement + @"AND
                                            PV.Plot.CropId IS NULL ";
                        }

                        command = connectLocal.CreateSqlCommand(sqlStatement);
                        command.Parameters.Clear();
                        command.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
                        if (!GuidHelper.IsNullOrEmpty(cropIdTemp))
                        {
                            command.Parameters.Add(SqlQueryService.CreateGuidParameter("@CropId", cropIdTemp));
                        }

                        command.Parameters.Add(SqlQueryService.CreateGuidTableParameter("@PlotIds", filter.SelectedPlotIds));
                        command.Parameters.Add(SqlQueryService.CreateGuidParameter("@HarvestYearId", filter.HarvestYearId));
                        command.Parameters.Add(SqlQueryService.CreateIntTableParameter("@PVPlotKindIds", new HashSet<int>() { 1, 2 }));

                        // This section has no inner catch, so a SqlException here is handled only
                        // by the outer catch.
                        reader = command.ExecuteReader();
                        // Joins names with ", " in reader order. For example, rows A, B, C give
                        // "A, B, C", and no rows leave an empty string.
                        while (reader.Read())
                        {
                            if (!string.IsNullOrEmpty(farmNames))
                            {
                                farmNames += ", ";
                            }

                            farmNames += SqlQueryService.GetStringFromDataReader(reader, "Name");
                        }

                        reader.Close();
                    }

                    // Get number of crop units to know if all selected plots have the same unit kind
                    if ((filter.UsedFields == null) || filter.UsedFields.Contains("CULTURES_MEME_FAMILLE_UNITE_RDT"))
                    {
                        // Counts distinct unit kind codes across the crops of the selected plots.
                        // Units may belong to the crop's domain or to the Lanlavik domain, and
                        // COUNT DISTINCT ignores plots whose crop or unit is missing.
                        sqlStatement = 
                            @"SELECT
                                            COUNT(DISTINCT PV.Unit.UnitKindCode) as UNIT_KIND_CODE_NUMBER
								    FROM
										    PV.Plot
                                            LEFT OUTER JOIN PV.Crop ON (PV.Plot.CropId = PV.Crop.CropId AND PV.Plot.DomainId = PV.Crop.DomainId)
                                            LEFT OUTER JOIN PV.Unit ON (PV.Unit.Id = PV.Crop.UnitId AND (PV.Unit.DomainId = PV.Crop.DomainId OR PV.Unit.DomainId = @LanlavikDomainId))
								    WHERE
										    PV.Plot.Id IN (SELECT Id FROM @SelectedPlotIds)
                                            AND
                                            PV.Plot.DomainId = @DomainId ";

                        command = connectLocal.CreateSqlCommand(sqlStatement);
                        command.Parameters.Clear();
                        command.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
                        // This parameter lets units defined in the Lanlavik domain match alongside
                        // the current domain's units.
                        command.Parameters.Add(SqlQueryService.CreateLanlavikDomainIdParameter("@LanlavikDomainId"));
                        command.Parameters.Add(SqlQueryService.CreateGuidTableParameter("@SelectedPlotIds", filter.SelectedPlotIds));

                        try
                        {
                            reader = command.ExecuteReader();
                            var unitNbr = 0;
                            if (reader.Read())
                            {
                                unitNbr = SqlQueryService.GetIntFromDataReader(reader, "UNIT_KIND_CODE_NUMBER");
                            }

                            // The result is reduced to a flag: exactly one unit kind gives 1, and
                            // zero or several leave 0.
                            if (unitNbr == 1)
                            {
                                unitCulturesNbr = 1;
                            }

                            reader.Close();
                        }
                        catch (SqlException sqlExc)
                        {
                            new SqlDataExceptionHandler<object>().Analyze(sqlExc, businessResult);
                            throw;
                        }
                    }

                    // Get the unit with the largest conversion among the plots' crops
                    if ((filter.UsedFields == null) || filter.UsedFields.Contains("CULTURES_UNITE_PLUS_IMPORTANTE") || filter.UsedFields.Contains("CULTURES_CONV_UNITE_PLUS_IMPORTANTE"))
                    {
                        // Reads each selected plot's yield unit symbol and conversion factor. The
                        // symbol is the localized resource text when one exists, with the raw
                        // Symbol as fallback through ISNULL.
                        sqlStatement =
                            @"SELECT
                                            ISNULL(" + SqlQueryService.GetResourceString("PV.Unit.SymbolResourceId")
                                                    + @", PV.Unit.Symbol ) AS PARC_UNITE_RDT_CULTURE,
                                            PV.Unit.Conversion
								    FROM
										    PV.Plot
                                            LEFT OUTER JOIN PV.Crop ON (PV.Plot.CropId = PV.Crop.CropId AND PV.Plot.DomainId = PV.Crop.DomainId)
                                            LEFT OUTER JOIN PV.Unit ON (PV.Unit.Id = PV.Crop.UnitId AND (PV.Unit.DomainId = PV.Crop.DomainId OR PV.Unit.DomainId = @LanlavikDomainId))
								    WHERE
										    PV.Plot.Id IN (SELECT Id FROM @SelectedPlotIds)
                                            AND
                                            PV.Plot.DomainId = @DomainId ";

                        command = connectLocal.CreateSqlCommand(sqlStatement);
                        command.Parameters.Clear();
                        command.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
                        command.Parameters.Add(SqlQueryService.CreateLanlavikDomainIdParameter("@LanlavikDomainId"));
                        command.Parameters.Add(SqlQueryService.CreateGuidTableParameter("@SelectedPlotIds", filter.SelectedPlotIds));

                        try
                        {
                            reader = command.ExecuteReader();
                            var unitTemp = string.Empty;
                            var convTemp = decimal.One;
                            var i = 1;
                            // Keeps the row with the largest conversion factor. The first row is
                            // always taken, and a later row replaces it only when its factor is
                            // strictly greater. For example, factors 1, 100, 100 select the second
                            // row's symbol.
                            while (reader.Read())
                            {
                                unitTemp = SqlQueryService.GetStringFromDataReader(reader, "PARC_UNITE_RDT_CULTURE");
                                convTemp = SqlQueryService.GetDecimalFromDataReader(reader, "Conversion");
                                // The i == 1 test makes the first row win even if its factor is
                                // below the initial 1 held in largeUnitConvert.
                                if ((i == 1) || (convTemp > largeUnitConvert))
                                {
                                    unitCultureLargeConvert = unitTemp;
                                    largeUnitConvert = convTemp;
                                }

                                i++;
                            }

                            reader.Close();
                        }
                        catch (SqlException sqlExc)
                        {
                            new SqlDataExceptionHandler<object>().Analyze(sqlExc, businessResult);
                            throw;
                        }
                    }

                    // Get harvest years and their realized yields
                    if ((filter.UsedFields == null) || filter.UsedFields.Contains("CAMPAGNE_N") || filter.UsedFields.Contains("CAMPAGNE_N_MOINS_1")
                        || filter.UsedFields.Contains("CAMPAGNE_N_MOINS_2") || filter.UsedFields.Contains("CAMPAGNE_N_MOINS_3")
                        || filter.UsedFields.Contains("CAMPAGNE_N_MOINS_4") || filter.UsedFields.Contains("CAMPAGNE_N_MOINS_5")
                        || filter.UsedFields.Contains("CAMPAGNE_N_MOINS_6") || filter.UsedFields.Contains("RDT_REALISE_N")
                        || filter.UsedFields.Contains("RDT_REALISE_N_MOINS_1") || filter.UsedFields.Contains("RDT_REALISE_N_MOINS_2")
                        || filter.UsedFields.Contains("RDT_REALISE_N_MOINS_3") || filter.UsedFields.Contains("RDT_REALISE_N_MOINS_4")
                        || filter.UsedFields.Contains("RDT_REALISE_N_MOINS_5") || filter.UsedFields.Contains("RDT_REALISE_N_MOINS_6")
                        || filter.UsedFields.Contains("NBRE_RDT_REALISES_SUR_5_ANNEES") || filter.UsedFields.Contains("RDT_REALISE_MIN")
                        || filter.UsedFields.Contains("RDT_REALISE_MAX") || filter.UsedFields.Contains("MOYENNE_RDT_6_ANS"))
                    {
                        // Reads harvest year N by id, then self-joins on YearId minus 1 to 6
                        // within the same domain. This gives the name and id of each earlier year,
                        // with NULL ids where a year is absent.
                        sqlStatement =
                            @"    SELECT
	                                        CONVERT(nvarchar(200), H.YearId) AS CAMPAGNE_N,
                                            H.Id AS IDT_CAMPAGNE_N,
		                                    CONVERT(nvarchar(200), H1.YearId) AS CAMPAGNE_N_MOINS_1,
                                            H1.Id AS IDT_CAMPAGNE_N_MOINS_1,
	                                        CONVERT(nvarchar(200), H2.YearId) AS CAMPAGNE_N_MOINS_2,
                                            H2.Id AS IDT_CAMPAGNE_N_MOINS_2,
                                            CONVERT(nvarchar(200), H3.YearId) AS CAMPAGNE_N_MOINS_3,
                                            H3.Id AS IDT_CAMPAGNE_N_MOINS_3,
                                            CONVERT(nvarchar(200), H4.YearId) AS CAMPAGNE_N_MOINS_4,
                                            H4.Id AS IDT_CAMPAGNE_N_MOINS_4,
                                            CONVERT(nvarchar(200), H5.YearId) AS CAMPAGNE_N_MOINS_5,
                                            H5.Id AS IDT_CAMPAGNE_N_MOINS_5,
                                            CONVERT(nvarchar(200), H6.YearId) AS CAMPAGNE_N_MOINS_6,
                                            H6.Id AS IDT_CAMPAGNE_N_MOINS_6
                                        FROM
	                                        PV.HarvestYear H 
	                                        LEFT OUTER JOIN PV.HarvestYear H1 on H1.YearId = (H.YearId - 1) and H1.DomainId = H.DomainId
	                                        LEFT OUTER JOIN PV.HarvestYear H2 on H2.YearId = (H.YearId - 2) and H2.DomainId = H.DomainId
                                            LEFT OUTER JOIN PV.HarvestYear H3 on H3.YearId = (H.YearId - 3) and H3.DomainId = H.DomainId
                                            LEFT OUTER JOIN PV.HarvestYear H4 on H4.YearId = (H.YearId - 4) and H4.DomainId = H.DomainId
                                            LEFT OUTER JOIN PV.HarvestYear H5 on H5.YearId = (H.YearId - 5) and H5.DomainId = H.DomainId
                                            LEFT OUTER JOIN PV.HarvestYear H6 on H6.YearId = (H.YearId - 6) and H6.DomainId = H.DomainId
                                        WHERE
	                                        H.DomainId = @DomainId
	                                        and
	                                        H.Id = @HarvestYearId ";

                        command = connectLocal.CreateSqlCommand(sqlStatement);
                        command.Parameters.Clear();
                        command.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
                        // Only the year id filters this query. If the id is missing or unknown, no
                        // row is read and all names and earlier ids keep their defaults.
                        command.Parameters.Add(SqlQueryService.CreateGuidParameter("@HarvestYearId", filter.HarvestYearId));

                        try
                        {
                            reader = command.ExecuteReader();
                            if (reader.Read())
                            {
                                currentYearName = SqlQueryService.GetStringFromDataReader(reader, "CAMPAGNE_N");
                                smallerYearName = SqlQueryService.GetStringFromDataReader(reader, "CAMPAGNE_N_MOINS_1");
                                moreYearName = SqlQueryService.GetStringFromDataReader(reader, "CAMPAGNE_N_MOINS_2");
                                evenMoreYearName = SqlQueryService.GetStringFromDataReader(reader, "CAMPAGNE_N_MOINS_3");
                                thisIsMadnessBuyWhatever = SqlQueryService.GetStringFromDataReader(reader, "CAMPAGNE_N_MOINS_4");
                                canYouLetMeFinishItPleasehuh = SqlQueryService.GetStringFromDataReader(reader, "CAMPAGNE_N_MOINS_5");
                                sixYearsAgoName = SqlQueryService.GetStringFromDataReader(reader, "CAMPAGNE_N_MOINS_6");

                                // The year N id is not read back because filter.HarvestYearId
                                // already holds it.
                                smallerYearId = SqlQueryService.GetNullableGuidFromDataReader(reader, "IDT_CAMPAGNE_N_MOINS_1");
                                moreYearId = SqlQueryService.GetNullableGuidFromDataReader(reader, "IDT_CAMPAGNE_N_MOINS_2");
                                evenMoreYearId = SqlQueryService.GetNullableGuidFromDataReader(reader, "IDT_CAMPAGNE_N_MOINS_3");
                                thisIsMadnessBuyWhateverId = SqlQueryService.GetNullableGuidFromDataReader(reader, "IDT_CAMPAGNE_N_MOINS_4");
                                canYouLetMeFinishIt = SqlQueryService.GetNullableGuidFromDataReader(reader, "IDT_CAMPAGNE_N_MOINS_5");
                                sixYearsAgoId = SqlQueryService.GetNullableGuidFromDataReader(reader, "IDT_CAMPAGNE_N_MOINS_6");
                            }

                            reader.Close();
                        }
                        catch (SqlException sqlExc)
                        {
                            new SqlDataExceptionHandler<object>().Analyze(sqlExc, businessResult);
                            throw;
                        }

                        // Each call maps the previous step's plot ids to the plots one year
                        // earlier, so the k-th list traces the selected plots back k years. The
                        // lists are built even for years whose id turned out to be null.
                        var smallerYearIdListOfPlotId = GetPlotIdsFromPreviousYear(filter.SelectedPlotIds, farmId, connect);
                        var moreYearIdListOfPlotId = GetPlotIdsFromPreviousYear(smallerYearIdListOfPlotId, farmId, connect);
                        var evenMoreYearIdListOfPlotId = GetPlotIdsFromPreviousYear(moreYearIdListOfPlotId, farmId, connect);
                        var thisIsMadnessBuyWhateverIdListOfPlotId = GetPlotIdsFromPreviousYear(evenMoreYearIdListOfPlotId, farmId, connect);
                        var canYouLetMeFinishItPleasehuhIdListOfPlotId = GetPlotIdsFromPreviousYear(thisIsMadnessBuyWhateverIdListOfPlotId, farmId, connect);
                        var sixYearsAgoIdListOfPlotId = GetPlotIdsFromPreviousYear(canYouLetMeFinishItPleasehuhIdListOfPlotId, farmId, connect);
                        // The year N yield is always requested and reported, but it is never part
                        // of the count, min, max or average.
                        plotRealizedYield1 = GetRealizedYield(filter.SelectedPlotIds, cropIdTemp, filter.HarvestYearId, connect);
                        // Each past year is only queried when its harvest year exists, and it only
                        // counts as a year with yields when the result is above 0.
                        if (!GuidHelper.IsNullOrEmpty(smallerYearId))
                        {
                            plotRealizedYield2 = GetRealizedYield(smallerYearIdListOfPlotId, cropIdTemp, smallerYearId.Value, connect);
                            if (plotRealizedYield2 > 0)
                            {
                                yearsNbrWithYields++;
                            }
                        }

                        if (!GuidHelper.IsNullOrEmpty(moreYearId))
                        {
                            plotRealizedYield3 = GetRealizedYield(moreYearIdListOfPlotId, cropIdTemp, moreYearId.Value, connect);
                            if (plotRealizedYield3 > 0)
                            {
                                yearsNbrWithYields++;
                            }
                        }

                        if (!GuidHelper.IsNullOrEmpty(evenMoreYearId))
                        {
                            plotRealizedYield4 = GetRealizedYield(evenMoreYearIdListOfPlotId, cropIdTemp, evenMoreYearId.Value, connect);
                            if (plotRealizedYield4 > 0)
                            {
                                yearsNbrWithYields++;
                            }
                        }

                        if (!GuidHelper.IsNullOrEmpty(thisIsMadnessBuyWhateverId))
                        {
                            plotRealizedYield5 = GetRealizedYield(thisIsMadnessBuyWhateverIdListOfPlotId, cropIdTemp, thisIsMadnessBuyWhateverId.Value, connect);
                            if (plotRealizedYield5 > 0)
                            {
                                yearsNbrWithYields++;
                            }
                        }

                        if (!GuidHelper.IsNullOrEmpty(canYouLetMeFinishIt))
                        {
                            plotRealizedYield6 = GetRealizedYield(canYouLetMeFinishItPleasehuhIdListOfPlotId, cropIdTemp, canYouLetMeFinishIt.Value, connect);
                            if (plotRealizedYield6 > 0)
                            {
                                yearsNbrWithYields++;
                            }
                        }

                        // Year N-6 is fetched but never counted in yearsNbrWithYields. It only
                        // enters the average through the branches below.
                        if (!GuidHelper.IsNullOrEmpty(sixYearsAgoId))
                        {
                            plotRealizedYield7 = GetRealizedYield(sixYearsAgoIdListOfPlotId, cropIdTemp, sixYearsAgoId.Value, connect);
                        }

                        // With no yield in N-1 to N-5, the average is the N-6 yield alone if
                        // positive, otherwise 0. Skipping division here also keeps the later
                        // branches from dividing by zero.
                        if (yearsNbrWithYields == 0)
                        {
                            if (plotRealizedYield7 > 0)
                            {
                                plotMoyYield = plotRealizedYield7;
                            }
                        }
                        else if (yearsNbrWithYields == 5)
                        {
                            // All five past years have yields, so the highest and lowest are
                            // dropped and the other three are averaged. For example, 10, 12, 8,
                            // 14, 11 give min 8 and max 14, and (55 - 22) / 3 = 11.
                            var decimals = new decimal[] { plotRealizedYield2, plotRealizedYield3, plotRealizedYield4, plotRealizedYield5, plotRealizedYield6 };
                            // Zero entries are removed before Min and Max so that a missing year
                            // cannot become the minimum.
                            decimals = decimals.Where(i => i != 0).ToArray();
                            plotMinMaxYield1 = decimals.Min();
                            plotMaxYield = decimals.Max();
                            plotMoyYield = (plotRealizedYield2 + plotRealizedYield3 + plotRealizedYield4 + plotRealizedYield5 + plotRealizedYield6 - plotMaxYield - plotMinMaxYield1) / (yearsNbrWithYields - 2);
                        }
                        else if (yearsNbrWithYields == 4)
                        {
                            // Four of N-1 to N-5 have yields, so N-6 is added to the candidates.
                            // The array then holds four or five non-zero values, which keeps Min
                            // and Max defined.
                            var decimals = new decimal[] { plotRealizedYield2, plotRealizedYield3, plotRealizedYield4, plotRealizedYield5, plotRealizedYield6, plotRealizedYield7 };
                            decimals = decimals.Where(i => i != 0).ToArray();

                            plotMinMaxYield1 = decimals.Min();
                            plotMaxYield = decimals.Max();

                            // With N-6 present there are five yields: drop min and max, average
                            // three. For example, 10, 12, 0, 14, 11 and N-6 of 9 give min 9 and
                            // max 14, and (56 - 23) / 3 = 11.
                            if (plotRealizedYield7 > 0)
                            {
                                yearsNbrWithYieldsRounded = yearsNbrWithYields + 1;
                                plotMoyYield = (plotRealizedYield2 + plotRealizedYield3 + plotRealizedYield4 + plotRealizedYield5 + plotRealizedYield6 + plotRealizedYield7 - plotMaxYield - plotMinMaxYield1) / (yearsNbrWithYieldsRounded - 2);
                            }
                            else
                            {
                                // Without N-6 there are only four yields, which are averaged
                                // without trimming. For example, 10, 12, 14, 11 give 47 / 4 =
                                // 11.75, while min and max are still reported.
                                yearsNbrWithYieldsRounded = yearsNbrWithYields;
                                plotMoyYield = (plotRealizedYield2 + plotRealizedYield3 + plotRealizedYield4 + plotRealizedYield5 + plotRealizedYield6 + plotRealizedYield7) / yearsNbrWithYieldsRounded;
                            }
                        }
                        else
                        {
                            // One to three past years have yields: a positive N-6 yield adds one
                            // to the divisor. For example, 10 and 12 with N-6 of 8 give 30 / 3 =
                            // 10.
                            if (plotRealizedYield7 > 0)
                            {
                                yearsNbrWithYieldsRounded = yearsNbrWithYields + 1;
                            }
                            else
                            {
                                yearsNbrWithYieldsRounded = yearsNbrWithYields;
                            }

                            // Zero-yield years add nothing to the sum, so the plain sum divided by
                            // the number of positive years gives their mean. Min and max remain 0
                            // in this branch.
                            plotMoyYield = (plotRealizedYield2 + plotRealizedYield3 + plotRealizedYield4 + plotRealizedYield5 + plotRealizedYield6 + plotRealizedYield7) / yearsNbrWithYieldsRounded;
                        }
                    }
                }
                catch (SqlException sqlExc)
                {
                    // Catches SQL errors from the sections without their own handler, such as the
                    // farm-name query, records them and rethrows.
                    new SqlDataExceptionHandler<object>().Analyze(sqlExc, businessResult);
                    throw;
                }
                finally
                {
                    // Runs on both success and failure, so the connection is given back even when
                    // a query throws.
                    Lanlavik.PV.Common.DalTools.DalHelper.DisposeConnectLocal(connectLocal, connect);
                }
            }

            // The table is only built after every query has finished. Its column order must match
            // the argument order of Rows.Add below.
            dataTable = new DataTable { Locale = CultureInfo.CurrentCulture };
            dataTable.Columns.Add("QTE_RECOLTEE", typeof(decimal));
            dataTable.Columns.Add("SURFACE", typeof(decimal));
            dataTable.Columns.Add("NBRE_EXPLOITATION_PAR_CULTURE", typeof(int));
            dataTable.Columns.Add("NOM_DES_EXPLOITATIONS", typeof(string));
            dataTable.Columns.Add("CULTURES_MEME_FAMILLE_UNITE_RDT", typeof(int));
            dataTable.Columns.Add("CULTURES_UNITE_PLUS_IMPORTANTE", typeof(string));
            dataTable.Columns.Add("CULTURES_CONV_UNITE_PLUS_IMPORTANTE", typeof(decimal));
            dataTable.Columns.Add("CAMPAGNE_N", typeof(string));
            dataTable.Columns.Add("CAMPAGNE_N_MOINS_1", typeof(string));
            dataTable.Columns.Add("CAMPAGNE_N_MOINS_2", typeof(string));
            dataTable.Columns.Add("CAMPAGNE_N_MOINS_3", typeof(string));
            dataTable.Columns.Add("CAMPAGNE_N_MOINS_4", typeof(string));
            dataTable.Columns.Add("CAMPAGNE_N_MOINS_5", typeof(string));
            dataTable.Columns.Add("CAMPAGNE_N_MOINS_6", typeof(string));
            dataTable.Columns.Add("RDT_REALISE_N", typeof(decimal));
            dataTable.Columns.Add("RDT_REALISE_N_MOINS_1", typeof(decimal));
            dataTable.Columns.Add("RDT_REALISE_N_MOINS_2", typeof(decimal));
            dataTable.Columns.Add("RDT_REALISE_N_MOINS_3", typeof(decimal));
            dataTable.Columns.Add("RDT_REALISE_N_MOINS_4", typeof(decimal));
            dataTable.Columns.Add("RDT_REALISE_N_MOINS_5", typeof(decimal));
            dataTable.Columns.Add("RDT_REALISE_N_MOINS_6", typeof(decimal));
            // This column receives yearsNbrWithYields, the count of positive yields among N-1 to
            // N-5.
            dataTable.Columns.Add("NBRE_RDT_REALISES_SUR_5_ANNEES", typeof(int));
            dataTable.Columns.Add("RDT_REALISE_MIN", typeof(decimal));
            dataTable.Columns.Add("RDT_REALISE_MAX", typeof(decimal));
            dataTable.Columns.Add("MOYENNE_RDT_6_ANS", typeof(decimal));

            // Values are positional: each argument lands in the column added at the same index.
            // Inserting or reordering a column requires the same change here.
            dataTable.Rows.Add(
                sumHarvestQty.Value, farmQty, farmCount, farmNames, unitCulturesNbr, unitCultureLargeConvert, largeUnitConvert,
                currentYearName, smallerYearName, moreYearName, evenMoreYearName, thisIsMadnessBuyWhatever, canYouLetMeFinishItPleasehuh, sixYearsAgoName,
                plotRealizedYield1, plotRealizedYield2, plotRealizedYield3, plotRealizedYield4, plotRealizedYield5, plotRealizedYield6, plotRealizedYield7,
                yearsNbrWithYields, plotMinMaxYield1, plotMaxYield, plotMoyYield);

            // The returned reader reads from this in-memory table, so it needs no open database
            // connection.
            return dataTable.CreateDataReader();
        }
    }
}
