/*
 * Runs read and update queries for plots against SQL Server, always restricted to the current
 * domain through an @DomainId parameter. Most methods pass a collection of Guids as a table
 * parameter, read the returned Guid columns into a list or dictionary, and release a
 * caller-supplied or local connection through DalHelper. SQL errors are either analysed into the
 * BusinessResult or left to propagate. A data session or transaction scope is completed only when
 * that result reports success or no violations. The rest converts islet surfaces into the plot
 * unit, builds a six-year yield history, and invalidates stock, supply prices and economic data.
 */
using Lanlavik.Data;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.DalTools;
using Lanlavik.PV.Common.Parcels;
using Lanlavik.PV.Common.Parcels.Plot;
using Lanlavik.PV.Core.List.Crop;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Transactions;

namespace Lanlavik.PV.Core.Parcels.Plot
{
    /// <summary>
    /// Permet de gérer les changements de cultures
    /// </summary>
    public partial class PlotDalService
    {
        #region Methods
        /// <summary>
        /// Charge les identifiants des parcelles présentes en base en fonction de critères donnés
        /// </summary>
        public static List<Guid> LoadPlotIds(PlotFilter filter, PVPlotKinds? kinds, Progiciel.Data.Connect conn, BusinessResult businessResult)
        {
            List<Guid> result = new List<Guid>();

            // The builder selects only the plot Id column, so the reader below reads nothing but
            // "Id".
            PlotQueryBuilder builder = new PlotQueryBuilder();
            builder.Fields.Add("PV.Plot.Id");
            builder.SetFilterNoSync(filter);

            if (kinds != null)
            {
                // Kinds is set only when the caller gives one; otherwise the builder keeps
                // whatever Kinds it already holds.
                builder.Kinds = (PVPlotKinds)kinds;
            }

            // Build must run before Query is read and before CopyParams, because both come from
            // the built query.
            builder.Build();

            using (DataAccessSession<SqlDataExceptionHandlerPlot> sess = new DataAccessSession<SqlDataExceptionHandlerPlot>(conn, businessResult))
            {
                using (var cmd = sess.CreateSqlCommand(builder.Query))
                {
                    builder.CopyParams(cmd.Parameters);

                    using (var reader = cmd.ExecuteReader())
                    {
                        while (reader.Read())
                        {
                            result.Add(SqlQueryService.GetGuidFromDataReader(reader, "Id"));
                        }
                    }
                    // The session is completed only when businessResult reports success; on
                    // failure it is disposed without Complete, even though the ids read so far are
                    // still returned.
                    if (businessResult.IsSuccess)
                    {
                        sess.Complete();
                    }
                }
            }
            return result;
        }
        
        /// <summary>
        /// Cast la surface ilot en surface parcelle
        /// </summary>
        /// <param name="isletSurface">Surface de l'ilot</param>
        /// <param name="plotFilter">Filtre de surface de parcelles</param>
        /// <param name="businessResult">resultat des erreurs</param>
        public static decimal? ConvertIsletSurfaceToPlotSurface(decimal? isletSurface, PlotFilter plotFilter, BusinessResult businessResult)
        {
            decimal? surface = null;
            // A null businessResult is replaced with a local one so the checks below still work,
            // but the caller never sees the errors collected in it.
            if (businessResult == null)
                businessResult = new BusinessResult<List<System.Guid>>();
            // A null filter or Displayed mode converts through the unit tables, Asked mode returns
            // the surface unchanged, and any other mode falls through and returns null.
            if (plotFilter == null || plotFilter.UnitConversionMode == Common.List.Unit.UnitConversionMode.Displayed)
            {
                // Opens its own connection rather than taking one from the caller.
                using (var connect = new Progiciel.Data.Connect())
                {
                    connect.Open();
                    BusinessResult br;
                    var islet = Common.List.Unit.LoadUnitService.LoadPlotKindSurfaceUnit(PlotKindSurfaceUnitType.Islet, connect, out br);//on récupere l'unité de l'ilot
                    businessResult.Merge(br);
                    // Stays 0 when no islet unit is found, which turns any non-null surface into 0
                    // at the multiplication below.
                    decimal conversionTableIsletUnitValue = 0;
                    if (islet != null)
                    {
                        conversionTableIsletUnitValue = Core.List.Unit.UnitHelperService.GetConvertionValue(islet.Id, connect, businessResult);
                    }

                    if (businessResult.IsSuccess)
                    {
                        var plot = Common.List.Unit.LoadUnitService.LoadPlotKindSurfaceUnit(PlotKindSurfaceUnitType.Plot, connect, out br);//on récupere l'unité de la parcelle
                        businessResult.Merge(br);

                        decimal conversionTablePlotUnitValue = 0;
                        if (plot != null)
                        {
                            conversionTablePlotUnitValue = Core.List.Unit.UnitHelperService.GetConvertionValue(plot.Id, connect, businessResult);
                        }

                        // Example: surface 2 with islet factor 10000 and plot factor 100 gives 2 *
                        // 10000 = 20000, then 20000 / 100 = 200. A null isletSurface stays null
                        // through the nullable arithmetic.
                        if (businessResult.HasViolations() == false)
                        {
                            surface = isletSurface * conversionTableIsletUnitValue;  //Conversion dans l'unité de reférence (celle du service)
                            // A plot factor of 0, which is the value when no plot unit was found,
                            // gives null instead of dividing by zero.
                            if (businessResult.HasViolations() == false && conversionTablePlotUnitValue > 0)
                            {
                                surface = surface / conversionTablePlotUnitValue;//on reconvertie dans l'unité de la parcelle
                            }
                            else
                            {
                                surface = null;
                            }
                        }
                        
                    }
                }
            }
            else if (plotFilter.UnitConversionMode == Common.List.Unit.UnitConversionMode.Asked)
            {
                surface = isletSurface;
            }
            return surface;
        }
        /// <summary>
        /// Renvoi la liste des Identifiants des parcelles dont la culture enregistrée diffère de celle des parcelles données
        /// </summary>
        /// <param name="plots">Parcelles</param>
        /// <returns>la liste des Identifiants des parcelles</returns>
        /// UC (Parcelle.PlotCropService GetChangingCropPlotIds()
        public List<Guid> GetChangingCropPlotIds(PlotCollection plots, BusinessResult businessResult)
        {
            // plots must not be null; each plot is later read through its PlotCrop.
            ParameterHelper.CheckNullParameter(plots, "plots");
            if (businessResult == null)
                businessResult = new BusinessResult<List<Guid>>();

            List<Guid> result;
            using (var connect = new Progiciel.Data.Connect())
            {
                connect.Open();

                // Reads the crop id stored in the database for each requested plot. Plots that are
                // absent from the table or belong to another domain return no row and are never
                // reported.
                var getQuery = @"
SELECT 
    PV.Plot.Id,
    PV.Plot.CropId
FROM 
    PV.Plot
WHERE PV.Plot.Id IN (SELECT Id FROM @PlotIds)
AND PV.Plot.DomainId = @DomainId";

                try
                {
                    using (var cmd = connect.CreateSqlCommand(getQuery))
                    {
                        cmd.Parameters.Clear();
                        cmd.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
                        cmd.Parameters.Add(SqlQueryService.CreateGuidTableParameter(parameterName: "@PlotIds", ids: plots.Select(item => item.Id).ToList()));
                        using (var reader = cmd.ExecuteReader())
                        {
                            result = new();
                            while (reader.Read())
                            {
                                Guid plotId = SqlQueryService.GetGuidFromDataReader(reader, "Id");
                                Guid? cropIdNew = SqlQueryService.GetNullableGuidFromDataReader(reader, "CropId");

                                // Get crop id for new plot
                                Guid? cropIdOld = plots.First(item => item.Id == plotId).PlotCrop.CropId;

                                // Nullable comparison: two nulls count as unchanged, and null
                                // against a value counts as changed.
                                if (cropIdNew != cropIdOld)
                                {
                                    result.Add(plotId);
                                }
                            }
                        }
                    }
                }
                catch (Microsoft.Data.SqlClient.SqlException sqlEx)
                {
                    new SqlDataExceptionHandlerPlot().Analyze(sqlEx, businessResult);
                    // On a SQL error the caller gets null rather than an empty list, with the
                    // error analysed into businessResult.
                    return null;
                }
            }

            return result;
        }

        /// <summary>
        /// Récupère les reference lines associées aux parcelles
        /// </summary>
        private static List<Guid> GetPlotReferenceLines(HashSet<Guid> plotIds, Data.ConnectBase connect)
        {
            // Any SQL exception is not caught here and reaches the caller. DisposeConnectLocal
            // still runs in finally.
            ParameterHelper.CheckNullParameter(plotIds, "plotIds");
            List<Guid> lstReferenceLines = null;
            // connectLocal is always handed back together with the original connect to
            // DisposeConnectLocal, so the helper receives both to decide what to release.
            Data.ConnectBase connectLocal = DalHelper.GetConnectLocal(connect);
            try
            {
                const string GETQUERY =
@"
SELECT PV.ReferenceLine.Id 
FROM PV.ReferenceLine
WHERE PV.ReferenceLine.PlotId IN (SELECT Id FROM @plotIds) 
AND PV.ReferenceLine.DomainId = @DomainId";

                using (var cmd = connectLocal.CreateSqlCommand(GETQUERY))
                {
                    cmd.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
                    cmd.Parameters.Add(SqlQueryService.CreateGuidTableParameter(parameterName: "@plotIds", ids: plotIds));
                    using (var reader = cmd.ExecuteReader())
                    {
                        // The list is created only once the reader is open, so an empty plotIds
                        // set yields an empty list.
                        lstReferenceLines = new List<Guid>();
                        while (reader.Read())
                        {
                            lstReferenceLines.Add(SqlQueryService.GetGuidFromDataReader(reader, "Id"));
                        }
                    }
                }
            }
            finally
            {
                DalHelper.DisposeConnectLocal(connectLocal, connect);
            }
            return lstReferenceLines;
        }

        /// <summary>
        /// Récupère les Ids des FreeGuidances associées aux parcelles
        /// </summary>
        private static List<Guid> GetPlotFreeGuidanceIds(HashSet<Guid> plotIds, Data.ConnectBase connect)
        {
            ParameterHelper.CheckNullParameter(plotIds, "plotIds");
            List<Guid> guidancesIds = null;
            Data.ConnectBase connectLocal = DalHelper.GetConnectLocal(connect);
            try
            {
                // The inner join keeps only guidances that have a FreeGuidance row, matched on the
                // same domain. The returned ids are Guidance ids, filtered by their IdPlot.
                const string GETQUERY = @"
SELECT PV.Guidance.Id
FROM PV.FreeGuidance
INNER JOIN PV.Guidance ON (PV.Guidance.Id = PV.FreeGuidance.FreeGuideId AND PV.Guidance.DomainId = PV.FreeGuidance.DomainId)
WHERE PV.Guidance.IdPlot IN (SELECT Id FROM @plotIds)
AND PV.Guidance.DomainId = @DomainId";

                using (var cmd = connectLocal.CreateSqlCommand(GETQUERY))
                {
                    cmd.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
                    cmd.Parameters.Add(SqlQueryService.CreateGuidTableParameter(parameterName: "@plotIds", ids: plotIds));
                    using (var reader = cmd.ExecuteReader())
                    {
                        // Created once the reader is open; plots without free guidances simply add
                        // nothing.
                        guidancesIds = new List<Guid>();
                        while (reader.Read())
                        {
                            guidancesIds.Add(SqlQueryService.GetGuidFromDataReader(reader, "Id"));
                        }
                    }
                }
            }
            finally
            {
                DalHelper.DisposeConnectLocal(connectLocal, connect);
            }
            return guidancesIds;
        }
        /// <summary>
        /// Renvoi un dictionnaire avec l'Id du support comme clé et la valeur l'Id de la parcelle
        /// </summary>
        /// <param name="supportIds">Liste des Id des supports </param>
        /// <returns>liste des Ids des plots avec l'Id du support comme clé</returns>
        /// UC (Parcelle.PlotDalService GetSupportPlotIds() 
        public static Dictionary<Guid, Guid> GetSupportPlotIds(List<Guid> supportIds, Progiciel.Data.Connect connect, BusinessResult businessResult)
        {
            // Keyed by support id, with the plot id as value.
            Dictionary<Guid, Guid> result = new Dictionary<Guid, Guid>();

            // A null businessResult is replaced locally, so errors still decide whether the scope
            // completes.
            if (businessResult == null)
                businessResult = new BusinessResult<List<Guid>>();

            // The scope option comes from the given connect, so a caller's transaction can be
            // joined or a new one started.
            using (TransactionScope scope = TransactionScopeHelper.GetNewTransactionScope(DalHelper.GetTransactionScopeOption(connect)))
            {
                Progiciel.Data.Connect localConnect = DalHelper.GetConnectLocal(connect);
                const string GETQUERY =
     @"
SELECT
    PV.Plot.Id, 
    PV.Plot.SupportId 
FROM PV.Plot 
WHERE PV.Plot.SupportId IN (SELECT Id FROM @SupportIds)
AND PV.Plot.DomainId = @DomainId";
                try
                {
                    using (var cmd = localConnect.CreateSqlCommand(GETQUERY))
                    {
                        cmd.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
                        cmd.Parameters.Add(SqlQueryService.CreateGuidTableParameter(parameterName: "@SupportIds", ids: supportIds));

                        using (var reader = cmd.ExecuteReader())
                        {
                            while (reader.Read())
                            {
                                // Dictionary.Add throws if two plots in the domain share one
                                // support id, and that exception is not the SqlException caught
                                // below.
                                result.Add(SqlQueryService.GetGuidFromDataReader(reader, "SupportId"), SqlQueryService.GetGuidFromDataReader(reader, "Id"));
                            }
                        }
                    }
                }
                catch (Microsoft.Data.SqlClient.SqlException sqlEx)
                {
                    // After a SQL error the method still returns the dictionary, holding whatever
                    // rows were read before the error, and the scope is left uncompleted.
                    new SqlDataExceptionHandlerPlot().Analyze(sqlEx, businessResult);
                }
                finally
                {
                    DalHelper.DisposeConnectLocal(localConnect, connect);
                }
                //Si il n'y a pas d'erreur
                if (businessResult.HasViolations() == false)
                {
                    scope.Complete();
                }

            }
            return result;
        }

        /// <summary>
        /// Renvoi la liste des Id des parcelles pour les Ids d'ilots donnés
        /// </summary>
        /// <param name="isletIds">Ids des ilots recherchés</param>
        /// <returns>la liste des Id des parcelles correspondantes</returns>
        /// UC (Parcelle.IsletHarvestYear Recalculate()
        public static List<Guid> GetPlotIds(HashSet<Guid> isletIds, Progiciel.Data.Connect connect, BusinessResult businessResult)
        {
            ParameterHelper.CheckNullParameter(isletIds, "isletIds");
            if (businessResult == null)
                businessResult = new BusinessResult<List<Guid>>();
            // Stays null if the SQL error occurs before the reader opens; an error during reading
            // leaves a partial list. Both cases are analysed into businessResult.
            List<Guid> plotIds = null;
            Progiciel.Data.Connect connectLocal = DalHelper.GetConnectLocal(connect);
            try
            {
                const string GETQUERY = @"
SELECT PV.Plot.Id as Id 
FROM PV.Plot
WHERE IsletId IN (SELECT Id FROM @isletIds)
AND DomainId = @DomainId;";

                var cmd = connectLocal.CreateSqlCommand(GETQUERY);
                cmd.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
                cmd.Parameters.Add(SqlQueryService.CreateGuidTableParameter(parameterName: "@isletIds", ids: isletIds));
                using (var reader = cmd.ExecuteReader())
                {
                    // Plots are matched only by IsletId within the current domain.
                    plotIds = new List<Guid>();
                    while (reader.Read())
                    {
                        plotIds.Add(SqlQueryService.GetGuidFromDataReader(reader, "Id"));
                    }
                }
            }
            catch (Microsoft.Data.SqlClient.SqlException sqlEx)
            {
                new SqlDataExceptionHandlerPlot().Analyze(sqlEx, businessResult);
            }
            finally
            {
                DalHelper.DisposeConnectLocal(connectLocal, connect);
            }
            return plotIds;
        }

        /// <summary>
        /// Remplace l'Id de l'ilot pour les parcelles donnés en paramètre.
        /// </summary>
        /// <param name="plotIds">Ids des parcelles pour lesquelles il faut changer l'Id de l'ilot</param>
        /// <param name="newIsletId">Nouvel Id d'ilot</param>
        /// UC (Parcelle.PlotDalService ReplaceIsletId() 
        public static void ReplaceIsletId(List<Guid> plotIds, Guid newIsletId, Progiciel.Data.Connect connect, BusinessResult businessResult)
        {
            if (businessResult == null)
            {
                businessResult = new BusinessResult();
            }
            // An empty list returns before any transaction or connection is opened. A null list is
            // not checked here.
            if (plotIds.Count == 0)
            {
                return;
            }
            using (TransactionScope scope = TransactionScopeHelper.GetNewTransactionScope(DalHelper.GetTransactionScopeOption(connect)))
            {
                Progiciel.Data.Connect connectLocal = DalHelper.GetConnectLocal(connect);
                try
                {
                    // One batch moves the plots to the new islet and then sets the PAC number to
                    // NULL on PlotPAC rows whose PlotPACId is one of the same plot ids. Both
                    // statements share the transaction scope below.
                    const string GETQUERY = @"
                            UPDATE PV.Plot SET 
                                PV.Plot.IsletId = @newIsletId
                            WHERE PV.Plot.Id IN  (SELECT Id FROM @plotIds)
                            AND DomainId = @DomainId;
                            UPDATE PV.PlotPAC SET PV.PlotPAC.PACNumber = NULL
                            WHERE PV.PlotPAC.PlotPACId IN (SELECT Id FROM @plotIds) AND DomainId = @DomainId;";

                    using (var cmd = connectLocal.CreateSqlCommand(GETQUERY))
                    {
                        cmd.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
                        cmd.Parameters.Add(SqlQueryService.CreateGuidTableParameter(parameterName: "@plotIds", ids: plotIds));
                        // newIsletId is written as given and is not checked against existing
                        // islets here.
                        cmd.Parameters.Add(SqlQueryService.CreateGuidParameter("@newIsletId", newIsletId));
                        cmd.ExecuteNonQuery();
                    }
                }
                catch (Microsoft.Data.SqlClient.SqlException sqlEx)
                {
                    new SqlDataExceptionHandlerPlot().Analyze(sqlEx, businessResult);
                }
                finally
                {
                    DalHelper.DisposeConnectLocal(connectLocal, connect);
                }
                //Si il n'y a pas d'erreur
                if (businessResult.HasViolations() == false)
                {
                    scope.Complete();
                }
            }
        }

        /// <summary>
        /// Invalide le stock pour les supply utilisables sur la parcelle identifié par son supportId.
        /// </summary>
        /// UC (Parcelle.PlotCreateService InvalidateStockForSuppliesUsedOnPlot()
        private static void InvalidateStockForSuppliesUsedOnPlot(Guid supportId, Guid harvestYearId, Guid oldFarmId, Guid newFarmId, Data.ConnectBase connect, BusinessResult businessResult)
        {
            if (businessResult == null)
                businessResult = new BusinessResult();
            // Looks up, through the caller's connection, the supplies used on the plot's support.
            var suppliesUsedOnPlotResult = Core.Supply.SupplyDalService.GetSupplyIdsUsedOnPlot(supportId, connect);
            businessResult.Merge(suppliesUsedOnPlotResult);
            // Stock and prices are invalidated only when the lookup succeeded, including any
            // earlier state already in businessResult.
            if (businessResult.IsSuccess)
            {
                var supplyIds = suppliesUsedOnPlotResult.Value;
                // With no supplies there is nothing to invalidate.
                if (supplyIds.Count > 0)
                {
                    // Stock is invalidated for the harvest year on both the old and the new farm,
                    // so each side of a farm change is recalculated.
                    Engine.Economic.Stock.StockEngine.InvalidateStock(harvestYearId, new[] { oldFarmId, newFarmId }, supplyIds, null, connect, businessResult);
                    // The two price invalidations are given no connection, unlike the stock call
                    // above, and run once for each farm.
                    Engine.Economic.EconomicDalService.InvalidateSuppliesPrice(supplyIds, newFarmId, connect: null, businessResult);
                    Engine.Economic.EconomicDalService.InvalidateSuppliesPrice(supplyIds, oldFarmId, connect: null, businessResult);
                }
            }
        }

        /// <summary>
        /// Invalide l'economique selon les unités de production de Id donnés
        /// </summary>
        /// <param name="ids">Ids des unités de production impactées</param>
        /// UC  (technique:ParcelleDALService.InvalidateEconomic)(apiparcelle put sur une parcelle)
        /// UC (Parcelle.PlotService InvalidateEconomic()
        public static void InvalidateEconomic(IEnumerable<Guid> ids, Data.ConnectBase conn, BusinessResult br)
        {
            // The query yields each distinct pair of harvest year and farm group reached by the
            // given plots, joining each plot's FarmId to a farm in the same domain.
            const string SELECTSQL =
@"
SELECT DISTINCT PV.Plot.HarvestYearId, PV.Farm.FarmGroupId
FROM PV.Plot
    INNER JOIN PV.Farm ON PV.Plot.DomainId = PV.Farm.DomainId AND PV.Plot.FarmId = PV.Farm.FarmId
WHERE PV.Plot.DomainId = @DomainId AND PV.Plot.Id IN (SELECT Id FROM @Ids)
";
            List<Microsoft.Data.SqlClient.SqlParameter> idsParameter = new();
            // The ids go in as a table parameter; the query text and parameter list are both
            // handed to InvalidateEconomicFarmGroups, which receives the query rather than a
            // result.
            idsParameter.Add(SqlQueryService.CreateGuidTableParameter("@Ids", ids));

            // The selected gf and hy
            Engine.Economic.EconomicDalService.InvalidateEconomicFarmGroups(SELECTSQL, true, idsParameter, conn, br);
        }

        /// <inheritdoc />
        public PlotYieldHistory InitializeYieldHistory(Guid? cropId, Guid harvestYearId, Guid farmId, Guid yieldUnitId, BusinessResult businessResult)
        {
            // cropId must have a value; cropId.Value is read for the @CropId parameter.
            ParameterHelper.CheckNullParameter(cropId, "cropId");
            if (businessResult == null)
            {
                businessResult = new BusinessResult();
            }

            // Called before the loop that passes _unitConversions to ConvertFromReferenceUnit.
            InitUnitConversion(null, businessResult);

            PlotYieldHistory yieldHistory = new PlotYieldHistory();
            using (DataAccessSession<SqlDataExceptionHandler<object>> session = new DataAccessSession<SqlDataExceptionHandler<object>>(businessResult))
            {
                #region SQL
                // The first statement collects the harvest years whose YearId is 1 to 6 below the
                // given year. The second returns a surface-weighted mean of realized yield per
                // year for that farm and crop, skipping null or non-positive yields. Example: 10
                // at yield 8 and 30 at yield 6 give (80 + 180) / 40 = 6.5.
                const string SQL =
@"
DECLARE @PreviousSixHarvestYear Table (Id UniqueIdentifier)
                    
INSERT INTO @PreviousSixHarvestYear
SELECT H2.Id
FROM PV.HarvestYear H
        INNER JOIN PV.HarvestYear H2 ON H2.YearId = (H.YearId - 1) OR H2.YearId = (H.YearId - 2) OR H2.YearId = (H.YearId - 3)
        OR H2.YearId = (H.YearId - 4) OR H2.YearId = (H.YearId - 5) OR H2.YearId = (H.YearId - 6) AND H.DomainId = H2.DomainId
WHERE 
    H.DomainId = @DomainId AND
    H.Id = @HarvestYearId;
                    


SELECT	SUM(PV.Plot.RealizedYield * PV.Plot.Surface) / SUM(PV.Plot.Surface) RealizedYield,
        PV.HarvestYear.YearId HarvestYear
FROM	PV.Plot
        INNER JOIN PV.HarvestYear ON PV.Plot.HarvestYearId = PV.HarvestYear.Id
                                    AND PV.Plot.DomainId = PV.HarvestYear.DomainId
        INNER JOIN @PreviousSixHarvestYear PSHY ON PV.Plot.HarvestYearId = PSHY.Id
WHERE	PV.Plot.DomainId = @DomainId 
    AND PV.Plot.FarmId = @FarmId
    AND PV.Plot.CropId = @CropId
    AND PV.Plot.RealizedYield IS NOT NULL
    AND PV.Plot.RealizedYield > 0
GROUP BY PV.Plot.CropId, PV.Plot.HarvestYearId, PV.HarvestYear.YearId";
                #endregion

                using (Data.SqlClient.DataAccessCommand cmd = session.CreateSqlCommand(SQL))
                {
                    cmd.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
                    cmd.Parameters.Add(SqlQueryService.CreateGuidParameter("@FarmId", farmId));
                    cmd.Parameters.Add(SqlQueryService.CreateGuidParameter("@CropId", cropId.Value));
                    cmd.Parameters.Add(SqlQueryService.CreateGuidParameter("@HarvestYearId", harvestYearId));

                    using (Data.SqlClient.DataAccessReaderResult result = cmd.ExecuteReader())
                    {
                        // A failure recorded by the session while running the query returns null
                        // instead of a partial history.
                        if (!businessResult.IsSuccess)
                        {
                            return null;
                        }

                        // The year number of the target harvest year is needed to turn each row's
                        // year into an offset.
                        BusinessResult<Common.List.HarvestYear.HarvestYear> hyResult = Core.List.HarvestYear.HarvestYearDalService.GetHarvestYear(harvestYearId);
                        businessResult.Merge(hyResult);
                        if (!businessResult.IsSuccess)
                        {
                            return null;
                        }


                        int harvestYear = hyResult.Value.YearId;
                        int diff;
                        decimal convertedYield;
                        while (result.Read())
                        {
                            // Offset in years. Example: target YearId 10 and a row with
                            // HarvestYear 7 give 3, which fills YieldMinusThree.
                            diff = harvestYear - result.GetValue<int>("HarvestYear");
                            // With a non-empty yieldUnitId the reference-unit yield is converted
                            // into that unit; otherwise the reference value is kept.
                            if (!GuidHelper.IsNullOrEmpty(yieldUnitId))
                                convertedYield = Common.List.Unit.CommonUnitRuleDalService.ConvertFromReferenceUnit(yieldUnitId, (decimal?)result.GetValue<decimal>("RealizedYield"), _unitConversions).Value;
                            else
                                convertedYield = result.GetValue<decimal>("RealizedYield");
                            // Offsets outside 1 to 6 are ignored, and years without a row keep the
                            // default value of PlotYieldHistory.
                            switch (diff)
                            {
                                case 1:
                                    yieldHistory.YieldMinusOne = convertedYield;
                                    break;
                                case 2:
                                    yieldHistory.YieldMinusTwo = convertedYield;
                                    break;
                                case 3:
                                    yieldHistory.YieldMinusThree = convertedYield;
                                    break;
                                case 4:
                                    yieldHistory.YieldMinusFour = convertedYield;
                                    break;
                                case 5:
                                    yieldHistory.YieldMinusFive = convertedYield;
                                    break;
                                case 6:
                                    yieldHistory.YieldMinusSix = convertedYield;
                                    break;
                            }
                        }
                    }

                    // The session is completed only when every step succeeded.
                    if (businessResult.IsSuccess)
                    {
                        session.Complete();
                    }
                }
            }

            return yieldHistory;
        }

        /// <summary>
        /// Retourne les box support des ids de parcelles données en entrée
        /// </summary>
        private static List<Tuple<Guid, IC.Common.Rectangle2d>> GetPlotBounding(IList<Guid> plotIds, Data.ConnectBase conn, BusinessResult br)
        {
            // Starts from the table parameter, so only requested plots are read. A plot without a
            // matching MapObject in the same domain is left out, and a repeated id yields repeated
            // entries.
            const string SELECTSQL =
@"
SELECT
    PV.Plot.Id,
    PV.MapObject.Xmin, PV.MapObject.Ymin, PV.MapObject.Xmax, PV.MapObject.Ymax
FROM @PlotIds Ids
    INNER JOIN PV.Plot ON Ids.Id = PV.Plot.Id
        INNER JOIN PV.MapObject ON PV.Plot.DomainId = PV.MapObject.DomainId AND PV.Plot.MapObjectId = PV.MapObject.Id
WHERE PV.Plot.DomainId = @DomainId;
";
            List<Tuple<Guid, IC.Common.Rectangle2d>> results = new();
            // An empty id list returns at once without opening a session.
            if (plotIds.Count == 0) return results;

            using (DataAccessSession<Progiciel.Data.SqlClient.DataAccessExceptionHandler> session = new(conn, br))
            using (Data.SqlClient.DataAccessCommand command = session.CreateSqlCommand(SELECTSQL))
            {
                // The domain id is set directly from the current domain, whereas the other methods
                // create it through CreateDomainIdParameter.
                command.SetParam("@DomainId", SqlQueryService.GetCurrentDomainId());
                command.Parameters.Add(SqlQueryService.CreateTableParameter<Guid>("@PlotIds", plotIds));
                using (Data.SqlClient.DataAccessReaderResult reader = command.ExecuteReader())
                {
                    while (reader.Read())
                    {
                        Guid plotId = reader.GetValue<Guid>("Id");
                        // Xmin/Ymin map to Left/Bottom and Xmax/Ymax to Right/Top, so Top holds
                        // the larger y value.
                        IC.Common.Rectangle2d bounding = new()
                        {
                            Left = reader.GetValue<double>("Xmin"),
                            Bottom = reader.GetValue<double>("Ymin"),
                            Right = reader.GetValue<double>("Xmax"),
                            Top = reader.GetValue<double>("Ymax")
                        };
                        results.Add(Tuple.Create(plotId, bounding));
                    }
                }

                // The session is completed only on success; the rectangles already read are
                // returned either way.
                if (br.IsSuccess)
                {
                    session.Complete();
                }
            }
            return results;
        }
        #endregion
    }
}
