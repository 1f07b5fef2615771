/*
 * Loads calculated printing properties from SQL Server and returns each set as a one-row in-memory
 * reader whose columns are named by PrintingField constants. Each public loader first checks the
 * filter's UsedFields list to see which queries are needed. It then runs those queries inside a
 * TransactionScope on a connection obtained from DalHelper, which a finally block releases. The
 * results are folded into a few scalar values before the table is built. SqlExceptions go to
 * SqlDataExceptionHandler together with the BusinessResult and are then rethrown. The private
 * helpers compute a surface-weighted average realized yield for a set of plots and collect
 * previous-year plot ids, first through PreviousPlotId links and then through the islets of those
 * plots.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Globalization;
using System.Data;
using System.Transactions;
using Microsoft.Data.SqlClient;

using Lanlavik.Data;
using Lanlavik.Progiciel.Data;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.DalTools;
using Lanlavik.PV.Engine.Printing.DalFilters;
using Lanlavik.PV.Engine.DataAccess.Stock;
using LanlavikServiceModel = Lanlavik.ServiceModel;
using DataAccess = Lanlavik.PV.Engine.DataAccess;

namespace Lanlavik.PV.Engine.DataAccess
{
    /// <summary>
    /// Services DAL principaux du PV
    /// </summary>
    public partial class DataAccessDalService
    {
        #region Public Methods

        /// *********************************************************************
        /// <summary>
        /// Chargement des informations pour la propriété calculée "Norme cultures" 
        /// </summary>
        /// <param name="filter">Filtre</param>
        /// <param name="connect">Connection</param>
        /// <param name="businessResult">Business result</param>
        /// <returns>Un DataReader</returns>
        /// <remarks></remarks>
        /// *********************************************************************
        public IDataReader LoadNormCropCalculatedProperties(NormCropCalculatedPropertiesFilter filter,
                                                            Connect connect,
                                                            BusinessResult businessResult)
        {
            // The filter is checked first because its ids and field list are read below without
            // any further null test on the filter itself.
            ParameterHelper.CheckNullParameter(filter, "filter");

            // This stays null when no norm-crop field is requested, because the query text is only
            // assigned inside the load branch.
            string sqlQuery = null;

            // These ids keep Guid.Empty when the filter leaves them unset and are still passed to
            // the query as they are; nothing here skips the query for a missing id.
            Guid normCropId = Guid.Empty;
            Guid farmId = Guid.Empty;
            Guid harvestYearId = Guid.Empty;

            // Sum of the surfaces of the matching plots, e.g. 2.5 + 4 = 6.5; reset to 0 as soon as
            // two plots differ.
            decimal sumSurface = 0;
            // Reference values are taken from the first row read and printed as the norm-crop
            // yields and P need; they stay null when the query returns no row or is skipped.
            int? sameStandardYield = null;
            decimal? besP = null;
            decimal? sameCustomYield = null;
            // PER N and P start at 0 rather than null, so with no matching plots the report shows
            // 0 for them, while the yields stay null.
            decimal? perN = 0;
            decimal? perP = 0;
            // Flag printed as CULT_NORME_MEME_VAL: 1 while every plot read so far shares the same
            // values, 0 once one differs. With no rows it stays 1, so an empty result still reads
            // as matching.
            short i = 1;

            // A caller may pass no result object, so a local one is created to give the exception
            // handlers below a target; what it records does not reach that caller.
            if (businessResult == null)
            {
                businessResult = new BusinessResult();
            }

            // Récupération des identifiants
            if (filter.NormCropId.HasValue)
            {
                // NormCropId is tested only with HasValue, unlike the two ids below, which go
                // through GuidHelper.IsNullOrEmpty.
                normCropId = filter.NormCropId.Value;
            }

            if (!GuidHelper.IsNullOrEmpty(filter.FarmId))
            {
                farmId = filter.FarmId.Value;
            }

            if (!GuidHelper.IsNullOrEmpty(filter.HarvestYearId))
            {
                // HarvestYearId is read without .Value, so on the filter it is a plain Guid rather
                // than a nullable one.
                harvestYearId = filter.HarvestYearId;
            }

            // DalHelper derives the scope option from the caller's Connect, and every read in this
            // method runs inside this scope.
            using (TransactionScope sc = TransactionScopeHelper.GetNewTransactionScope(DalHelper.GetTransactionScopeOption(connect)))
            {
                // The connection used for all commands here must be handed back through
                // DisposeConnectLocal, which the finally block does on every path.
                Connect connectLocal = DalHelper.GetConnectLocal(connect);

                try
                {
                    #region Propriétés calcluées

                    // A null field list means the caller wants every field, so the query always
                    // runs; otherwise it runs only when one of the norm-crop fields is printed.
                    bool loadNormCropProperties = filter.UsedFields == null;

                    if (!loadNormCropProperties)
                    {
                        // Only fields filled from the query trigger it; CULT_NORME_RDT_OBJ_PPF and
                        // CULT_NORME_BES_PPF_N are not listed because the returned row always
                        // holds null for them.
                        loadNormCropProperties = filter.UsedFields.Contains(PrintingField.CULT_NORME_SURF) ||
                                                    filter.UsedFields.Contains(PrintingField.CULT_NORME_RDT_STD) ||
                                                    filter.UsedFields.Contains(PrintingField.CULT_NORME_BES_P) ||
                                                    filter.UsedFields.Contains(PrintingField.CULT_NORME_MEME_VAL) ||
                                                    filter.UsedFields.Contains(PrintingField.CULT_NORME_RDT_PERSO) ||
                                                    filter.UsedFields.Contains(PrintingField.CULT_NORME_BES_PLOT_PER_N) ||
                                                    filter.UsedFields.Contains(PrintingField.CULT_NORME_BES_PLOT_PER_P);
                    }

                    if (loadNormCropProperties)
                    {
                        // Returns one row per plot of the norm crop for this domain, harvest year,
                        // farm and allowed plot kinds. PlotPER rows are matched on PlotPERId equal
                        // to the plot id within the same domain, and the NormCrop P need is
                        // repeated on every row.
                        sqlQuery = @"
									SELECT 
										PV.Plot.Surface AS SURF,
                                        PV.PlotPER.StandardYield AS RDT_STD,
                                        PV.PlotPER.CustomYield AS RDT_PERSO,
                                        PV.PlotPER.N AS BESOIN_PER_N,
                                        PV.PlotPER.P AS BESOIN_PER_P,
                                        PV.NormCrop.P AS BESOIN_P
									FROM
										PV.Plot
                                        INNER JOIN PV.PlotPER ON (PV.PlotPER.PlotPERId = PV.Plot.Id AND PV.PlotPER.DomainId = PV.Plot.DomainId)
                                        INNER JOIN PV.NormCrop ON PV.NormCrop.Id = PV.PlotPER.NormCropId
									WHERE
                                        PV.NormCrop.Id = @NormCropId
                                        AND
										PV.Plot.DomainId = @DomainId
										AND
										PV.Plot.HarvestYearId = @HarvestYearId
										AND
										PV.Plot.FarmId = @FarmId
                                        AND
                                        PV.Plot.PVPlotKindId IN (Select Id From @PVPlotKindIds) ";

                        // Parameters are cleared so the command carries only the five added below.
                        SqlCommand cmd = connectLocal.CreateSqlCommand(sqlQuery);
                        cmd.Parameters.Clear();

                        // The domain id value is supplied by SqlQueryService itself; this method
                        // never passes a domain.
                        cmd.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
                        cmd.Parameters.Add(SqlQueryService.CreateGuidParameter("@NormCropId", normCropId));
                        cmd.Parameters.Add(SqlQueryService.CreateGuidParameter("@FarmId", farmId));
                        cmd.Parameters.Add(SqlQueryService.CreateGuidParameter("@HarvestYearId", harvestYearId));

                        // Only these plot kinds are counted toward the norm-crop totals.
                        HashSet<int> pvPlotKindIds = new HashSet<int>
                        {
                            (int)PVPlotKind.PGI,
                            (int)PVPlotKind.PGS,
                            (int)PVPlotKind.PGIEtALRARIX
                        };

                        // The kind set is sent as an integer table-valued parameter, which the IN
                        // (Select Id From @PVPlotKindIds) clause reads.
                        cmd.Parameters.Add(SqlQueryService.CreateIntTableParameter("@PVPlotKindIds", pvPlotKindIds));

                        try
                        {
                            // The query has no ORDER BY, so which plot seeds the reference values
                            // depends on the order the server returns. When all rows agree this
                            // changes nothing, but after a mismatch the printed yields come from
                            // whichever row came first.
                            SqlDataReader reader = cmd.ExecuteReader();

                            // This counts the rows read; it is used only to recognise the first
                            // row.
                            int j = 0;

                            while (reader.Read())
                            {
                                // The surface is added before the row is compared, so a matching
                                // row's surface is already in the total. For example, plots of 2.5
                                // and 4 that agree give 6.5, and a third plot that differs sets
                                // the total to 0.
                                sumSurface += SqlQueryService.GetDecimalFromDataReader(reader, "SURF");
                                // Each row overwrites this, so the printed P need comes from the
                                // last row read; it is the same for every row only because all
                                // rows join the one NormCrop.
                                besP = SqlQueryService.GetNullableDecimalFromDataReader(reader, "BESOIN_P");
                                // Nullable comparisons below use lifted equality: two nulls
                                // compare equal, while a null against any value compares unequal.
                                // A null standard yield on every plot therefore still counts as a
                                // match.
                                int? tmpStandardYield = SqlQueryService.GetNullableIntFromDataReader(reader, "RDT_STD");
                                // A null custom yield counts as 0, so a null on one plot and a 0
                                // on another are treated as the same value.
                                decimal? tmpCustomYield = SqlQueryService.GetNullableDecimalFromDataReader(reader, "RDT_PERSO") ?? 0;
                                // A null PER N or P also counts as 0 for the comparison and for
                                // the printed value.
                                decimal? plotPERN = SqlQueryService.GetNullableDecimalFromDataReader(reader, "BESOIN_PER_N") ?? 0;
                                decimal? plotPERP = SqlQueryService.GetNullableDecimalFromDataReader(reader, "BESOIN_PER_P") ?? 0;

                                // The first row seeds the reference values; every later row must
                                // match yield, PER N/P and custom yield or the loop stops.
                                if (j == 0)
                                {
                                    sameStandardYield = tmpStandardYield;
                                    sameCustomYield = tmpCustomYield;
                                    perN = plotPERN;
                                    perP = plotPERP;

                                    // The first row always leaves the flag at 1, since there is
                                    // nothing yet to differ from.
                                    i = 1;
                                }
                                else
                                {
                                    // The checks run in the order standard yield, then PER N and
                                    // P, then custom yield. Every failing branch does the same
                                    // thing, so the order only decides which test ends the loop.
                                    if (sameStandardYield == tmpStandardYield)
                                    {
                                        if (perN == plotPERN && perP == plotPERP)
                                        {
                                            if (sameCustomYield == tmpCustomYield)
                                            {
                                                // The flag is reasserted on each matching row, so it
                                                // stays 1 until a mismatch occurs.
                                                i = 1;
                                            }
                                            else
                                            {
                                                i = 0;
                                                // Any mismatch zeroes the surface total and sets the
                                                // flag to 0, so a partial sum is never printed as if
                                                // the plots agreed.
                                                sumSurface = 0;

                                                // After the break, the first row's yields and PER
                                                // values, and besP from the row just read, are still
                                                // printed; only the surface and the flag are
                                                // changed.
                                                break;
                                            }
                                        }
                                        else
                                        {
                                            i = 0;
                                            sumSurface = 0;

                                            // The PER N/P mismatch path ends the loop the same way
                                            // as the custom-yield one: flag 0, surface 0.
                                            break;
                                        }
                                    }
                                    else
                                    {
                                        i = 0;
                                        sumSurface = 0;

                                        // A standard-yield mismatch ends the loop the same way,
                                        // with the flag at 0 and the surface at 0.
                                        break;
                                    }
                                }

                                // The counter is only advanced on rows that matched or seeded, so
                                // after a break j is not used again.
                                j++;
                            }

                            // The reader is closed here on the normal path, before the connection
                            // is released in the outer finally.
                            reader.Close();
                        }
                        catch (SqlException sqlException)
                        {
                            // Analyze records the SQL error in businessResult, and the bare throw
                            // keeps the original exception and stack for the caller.
                            new SqlDataExceptionHandler<object>().Analyze(sqlException, businessResult);

                            throw;
                        }
                    }

                    #endregion
                }
                catch (SqlException sqlException)
                {
                    // This handles SQL errors raised outside the reader block, such as when the
                    // command is created, and records them before rethrowing.
                    new SqlDataExceptionHandler<object>().Analyze(sqlException, businessResult);

                    throw;
                }
                finally
                {
                    // This runs on both success and failure, and always before sc.Complete, so the
                    // connection is released whether or not the scope commits.
                    DalHelper.DisposeConnectLocal(connectLocal, connect);
                }

                // Completed only after the connection is released; an exception skips this and the
                // scope rolls back.
                sc.Complete();
            }

            // One row is always returned, even when the query was skipped, so the report gets
            // default values rather than no row.
            DataTable dataTable = new DataTable { Locale = CultureInfo.CurrentCulture };
            // Column names are PrintingField constants, so the reader exposes the same names that
            // callers list in UsedFields.
            dataTable.Columns.Add(PrintingField.CULT_NORME_SURF, typeof(decimal));
            dataTable.Columns.Add(PrintingField.CULT_NORME_RDT_STD, typeof(int));
            dataTable.Columns.Add(PrintingField.CULT_NORME_RDT_OBJ_PPF, typeof(decimal));
            // The objective-yield and PPF N columns are always null in the row below.
            dataTable.Columns.Add(PrintingField.CULT_NORME_BES_PPF_N, typeof(decimal));
            dataTable.Columns.Add(PrintingField.CULT_NORME_BES_P, typeof(decimal));
            dataTable.Columns.Add(PrintingField.CULT_NORME_MEME_VAL, typeof(short));
            dataTable.Columns.Add(PrintingField.CULT_NORME_RDT_PERSO, typeof(decimal));
            dataTable.Columns.Add(PrintingField.CULT_NORME_BES_PLOT_PER_N, typeof(decimal));
            dataTable.Columns.Add(PrintingField.CULT_NORME_BES_PLOT_PER_P, typeof(decimal));

            // Values are positional and must follow the column order above: surface, standard
            // yield, objective yield, PPF N, P need, flag, custom yield, PER N, PER P.
            dataTable.Rows.Add(sumSurface, sameStandardYield, null, null, besP, i, sameCustomYield, perN, perP);

            // The reader reads the in-memory table, so the caller needs no database connection
            // once this returns.
            return dataTable.CreateDataReader();
        }

        /// *********************************************************************
        /// <summary>
        /// Chargement des informations pour les propriétés calculée lièes à l'état de luraision
        /// </summary>
        /// <param name="filter">Filtre</param>
        /// <param name="connect">Connection</param>
        /// <param name="businessResult">Business result</param>
        /// <returns>Un DataReader</returns>
        /// <remarks></remarks>
        /// *********************************************************************
        public IDataReader LoadHarvestCalculatedProperties(HarvestCalculatedPropertiesFilter filter,
                                                            Connect connect,
                                                            BusinessResult businessResult)
        {
            // As in the norm-crop loader, the filter must not be null because its fields are read
            // directly.
            ParameterHelper.CheckNullParameter(filter, "filter");

            string sqlQuery = null;

            // harvestId keeps Guid.Empty when the filter has none, and the harvest clause is then
            // added only if GuidHelper.IsNullOrEmpty(harvestId) is false.
            Guid harvestId = Guid.Empty;
            DataTable dataTable;
            string unit = string.Empty;
            // With no invoice rows the unit stays empty and the conversion stays 1.
            decimal conversion = 1;

            // The invoice count stays 0 when its query is skipped or when no invoice matches.
            int nbrInvoice = 0;

            // A local result is created when none is passed, so Analyze below always has a target.
            if (businessResult == null)
            {
                businessResult = new BusinessResult();
            }

            // Récupération des identifiants
            if (filter.HarvestId.HasValue)
            {
                harvestId = filter.HarvestId.Value;
            }

            // The same transaction and connection pattern as the norm-crop loader applies: the
            // scope option comes from the caller's Connect and the local connection is released in
            // finally.
            using (TransactionScope sc = TransactionScopeHelper.GetNewTransactionScope(DalHelper.GetTransactionScopeOption(connect)))
            {
                Connect connectLocal = DalHelper.GetConnectLocal(connect);

                try
                {
                    #region Gestion de l'unité et de la conversion à afficher pour le CA de la récolte

                    // A null field list loads the unit; otherwise only when one of the two
                    // largest-unit fields is printed.
                    bool loadUnitInformation = filter.UsedFields == null;

                    if (!loadUnitInformation)
                    {
                        // Only the two largest-unit fields come from this query; the invoice count
                        // has its own test further down.
                        loadUnitInformation = filter.UsedFields.Contains(PrintingField.PR_FACTURE_VENTE_UNITE_PLUS_IMPORTANTE) ||
                                               filter.UsedFields.Contains(PrintingField.PR_FACTURE_VENTE_CONV_UNITE_PLUS_IMPORTANTE);
                    }

                    if (loadUnitInformation)
                    {
                        // The unit label is the localized text from GetResourceString when
                        // present, otherwise U.Symbol. Rows come from invoice lines through their
                        // harvest movement to the ActionSupport_Harvest row matched on action,
                        // support, harvest and domain, so one unit can appear many times.
                        sqlQuery = @"SELECT
                                            ISNULL(" + SqlQueryService.GetResourceString("U.SymbolResourceId") + @", U.Symbol ) AS UNITE_PR,
                                            U.Conversion
                                    FROM
                                        PV.HarvestInvoice AS HI               
                                        INNER JOIN PV.HarvestInvoiceLine HIL ON (HI.Id = HIL.HarvestInvoiceId AND HI.DomainId = HIL.DomainId)
                                        INNER JOIN PV.ActionSupport_HarvestMovement ASHM ON (HIL.DomainId = ASHM.DomainId AND HIL.HarvestMovementId = ASHM.Id)
                                        INNER JOIN PV.ActionSupport_Harvest ASH ON (ASHM.ActionId = ASH.ActionId AND ASHM.SupportId = ASH.SupportId AND ASHM.HarvestId = ASH.HarvestId AND ASHM.DomainId = ASH.DomainId)                                        
                                        INNER JOIN PV.Unit U ON (ASH.UnitId = U.Id)
                                     WHERE
                                        HI.DomainId = @DomainId ";

                        // Each optional clause is appended as an AND after the domain condition
                        // and starts with a space, so the concatenated text stays valid whichever
                        // clauses are added.
                        if (GuidHelper.IsNullOrEmpty(harvestId) == false)
                        {
                            sqlQuery += @" AND ASHM.HarvestId = @HarvestId ";
                        }

                        if (GuidHelper.IsNullOrEmpty(filter.FarmId) == false)
                        {
                            sqlQuery += @" AND HI.FarmId = @FarmId ";
                        }
                        // A harvest-year period filters on the year id; any other period kind uses
                        // the optional start and end dates, and with neither date there is no date
                        // filter.
                        if (filter.PeriodKindId == (int)PVPeriodKind.HarvestYear)
                        {
                            // For a harvest-year period the start and end dates are ignored even
                            // if they are set.
                            sqlQuery += @" AND HI.HarvestYearId = @HarvestYearId ";
                        }
                        else
                        {
                            if (filter.StartingDate != null)
                            {
                                sqlQuery += @" AND HI.Date >= @StartingDate ";
                            }

                            if (filter.EndingDate != null)
                            {
                                sqlQuery += @" AND HI.Date <= @EndingDate ";
                            }
                        }

                        // A fresh command is built from the assembled text, and its parameters
                        // must exactly match the placeholders that text contains.
                        SqlCommand cmd = connectLocal.CreateSqlCommand(sqlQuery);
                        cmd.Parameters.Clear();

                        // The domain parameter is always present, because the domain condition is
                        // the one clause that is never optional.
                        cmd.Parameters.Add(SqlQueryService.CreateDomainIdParameter());

                        // Parameters are added under exactly the same conditions as the clauses
                        // above; the two blocks must be kept in step.
                        if (GuidHelper.IsNullOrEmpty(harvestId) == false)
                        {
                            cmd.Parameters.Add(SqlQueryService.CreateGuidParameter("@HarvestId", harvestId));
                        }

                        if (GuidHelper.IsNullOrEmpty(filter.FarmId) == false)
                        {
                            cmd.Parameters.Add(SqlQueryService.CreateGuidParameter("@FarmId", filter.FarmId.Value));
                        }

                        if (filter.PeriodKindId == (int)PVPeriodKind.HarvestYear)
                        {
                            // The year parameter is added with filter.HarvestYearId whatever its
                            // value, unlike the harvest and farm parameters, which depend on an
                            // emptiness test.
                            cmd.Parameters.Add(SqlQueryService.CreateGuidParameter("@HarvestYearId", filter.HarvestYearId));
                        }
                        else
                        {
                            if (filter.StartingDate != null)
                            {
                                cmd.Parameters.Add(SqlQueryService.CreateDateParameter("@StartingDate", filter.StartingDate));
                            }

                            if (filter.EndingDate != null)
                            {
                                cmd.Parameters.Add(SqlQueryService.CreateDateParameter("@EndingDate", filter.EndingDate));
                            }
                        }

                        try
                        {
                            // There is no ORDER BY; only the largest conversion matters, and on a
                            // tie the first row read keeps its place because the comparison is
                            // strictly greater.
                            SqlDataReader reader = cmd.ExecuteReader();

                            // These hold the current row's values before the comparison decides
                            // whether they replace the kept unit.
                            string tmpUnit = string.Empty;
                            decimal tmpConversion = 1;

                            // This is a 1-based counter used only to force the first row to be
                            // taken.
                            int i = 1;

                            while (reader.Read())
                            {
                                tmpUnit = SqlQueryService.GetStringFromDataReader(reader, "UNITE_PR");
                                // The conversion factor is read as a non-nullable decimal, and it
                                // decides which unit label is kept.
                                tmpConversion = SqlQueryService.GetDecimalFromDataReader(reader, "Conversion");

                                // Keeps the unit with the largest conversion factor; the first row
                                // is always taken so that a factor below the initial 1 can still
                                // win. E.g. factors 1, 1000, 100 keep the one with 1000.
                                if (i == 1 || tmpConversion > conversion)
                                {
                                    unit = tmpUnit;
                                    conversion = tmpConversion;
                                }

                                // The counter only matters on the first pass; after that, rows
                                // compete on their conversion factor alone.
                                i++;
                            }

                            // The reader is closed before the count query opens another reader on
                            // the same connection.
                            reader.Close();
                        }
                        catch (SqlException sqlException)
                        {
                            new SqlDataExceptionHandler<object>().Analyze(sqlException, businessResult);

                            throw;
                        }
                    }

                    #endregion

                    #region Gestion du nombre de factures

                    // The count is loaded when there is no field list or when
                    // PR_NBRE_FACTURE_VENTE is requested, independently of the unit block above.
                    bool loadInvoiceInformation = filter.UsedFields == null;

                    if (!loadInvoiceInformation)
                    {
                        loadInvoiceInformation = filter.UsedFields.Contains(PrintingField.PR_NBRE_FACTURE_VENTE);
                    }

                    if (loadInvoiceInformation)
                    {
                        // Counts distinct invoices because an invoice with several lines or
                        // movements for the harvest would otherwise be counted once per join row.
                        sqlQuery = @"SELECT
                                        COUNT (DISTINCT HI.Id) AS TOT
                                    FROM
	                                    PV.HarvestInvoice AS HI               
	                                    INNER JOIN PV.HarvestInvoiceLine HIL ON (HI.Id = HIL.HarvestInvoiceId AND HI.DomainId = HIL.DomainId)                                       
	                                    INNER JOIN PV.ActionSupport_HarvestMovement ASHM ON (HIL.DomainId = ASHM.DomainId AND HIL.HarvestMovementId = ASHM.Id) 
                                     WHERE
                                        HI.DomainId = @DomainId ";

                        // The filters are the same as in the unit query. This query does not join
                        // ActionSupport_Harvest or Unit, however, so it can count invoices for
                        // which the unit query returns no row.
                        if (GuidHelper.IsNullOrEmpty(harvestId) == false)
                        {
                            sqlQuery += @" AND ASHM.HarvestId = @HarvestId ";
                        }

                        if (GuidHelper.IsNullOrEmpty(filter.FarmId) == false)
                        {
                            sqlQuery += @" AND HI.FarmId = @FarmId ";
                        }
                        // The period logic matches the unit query: a harvest-year period uses the
                        // year id, and any other period uses whichever dates are set.
                        if (filter.PeriodKindId == (int)PVPeriodKind.HarvestYear)
                        {
                            sqlQuery += @" AND HI.HarvestYearId = @HarvestYearId ";
                        }
                        else
                        {
                            if (filter.StartingDate != null)
                            {
                                sqlQuery += @" AND HI.Date >= @StartingDate ";
                            }

                            if (filter.EndingDate != null)
                            {
                                sqlQuery += @" AND HI.Date <= @EndingDate ";
                            }
                        }

                        // The command is rebuilt from the count query text, replacing the unit
                        // query's command.
                        SqlCommand cmd = connectLocal.CreateSqlCommand(sqlQuery);
                        cmd.Parameters.Clear();

                        // The parameters below repeat the same conditions as the clauses above and
                        // must be kept in step with them.
                        cmd.Parameters.Add(SqlQueryService.CreateDomainIdParameter());

                        if (GuidHelper.IsNullOrEmpty(harvestId) == false)
                        {
                            cmd.Parameters.Add(SqlQueryService.CreateGuidParameter("@HarvestId", harvestId));
                        }

                        if (GuidHelper.IsNullOrEmpty(filter.FarmId) == false)
                        {
                            cmd.Parameters.Add(SqlQueryService.CreateGuidParameter("@FarmId", filter.FarmId.Value));
                        }

                        if (filter.PeriodKindId == (int)PVPeriodKind.HarvestYear)
                        {
                            cmd.Parameters.Add(SqlQueryService.CreateGuidParameter("@HarvestYearId", filter.HarvestYearId));
                        }
                        else
                        {
                            if (filter.StartingDate != null)
                            {
                                cmd.Parameters.Add(SqlQueryService.CreateDateParameter("@StartingDate", filter.StartingDate));
                            }

                            if (filter.EndingDate != null)
                            {
                                cmd.Parameters.Add(SqlQueryService.CreateDateParameter("@EndingDate", filter.EndingDate));
                            }
                        }

                        try
                        {
                            SqlDataReader reader = cmd.ExecuteReader();

                            // The aggregate returns a single row, so this loop assigns the count
                            // once.
                            while (reader.Read())
                            {
                                // COUNT always yields a row, even when zero invoices match, so
                                // nbrInvoice is set whenever this query runs.
                                nbrInvoice = SqlQueryService.GetIntFromDataReader(reader, "TOT");
                            }

                            reader.Close();
                        }
                        catch (SqlException sqlException)
                        {
                            // SQL errors from the count query are recorded in businessResult and
                            // rethrown.
                            new SqlDataExceptionHandler<object>().Analyze(sqlException, businessResult);

                            throw;
                        }
                    }

                    #endregion
                }
                catch (SqlException sqlException)
                {
                    // This catches SQL errors raised while building either command, outside the
                    // inner reader blocks.
                    new SqlDataExceptionHandler<object>().Analyze(sqlException, businessResult);

                    throw;
                }
                finally
                {
                    // The connection is released on every path, before the scope is completed.
                    DalHelper.DisposeConnectLocal(connectLocal, connect);
                }

                // The scope completes only when both optional queries ran without throwing.
                sc.Complete();
            }

            // The row is built after the scope closes, so it only ever holds values that were read
            // successfully.
            dataTable = new DataTable { Locale = CultureInfo.CurrentCulture };
            dataTable.Columns.Add(PrintingField.PR_FACTURE_VENTE_UNITE_PLUS_IMPORTANTE, typeof(string));
            dataTable.Columns.Add(PrintingField.PR_FACTURE_VENTE_CONV_UNITE_PLUS_IMPORTANTE, typeof(decimal));
            dataTable.Columns.Add(PrintingField.PR_NBRE_FACTURE_VENTE, typeof(int));

            // Values go in column order: unit label, conversion factor, invoice count. Without
            // unit rows this gives an empty label and a factor of 1.
            dataTable.Rows.Add(unit, conversion, nbrInvoice);

            // The returned reader is over the in-memory table, just like the norm-crop loader's.
            return dataTable.CreateDataReader();
        }

        /// <summary>
        /// Chargement des informations sur les rendements
        /// </summary>
        /// <param name="plotIds">Identifiant des parcelles</param>
        /// <param name="cropId">Identifiant de la céréale</param>
        /// <param name="connect">connect</param>
        /// <returns>rendement réalisé moyen</returns>
        private static decimal GetRealizedYield(IEnumerable<Guid> plotIds, Guid cropId, Guid harvestYearId, Connect connect)
        {
            // The total first accumulates yield × surface and is then divided by the total
            // surface, giving the surface-weighted average yield.
            decimal totalQNT = 0;

            // This result object exists only to give the exception handler a target; nothing
            // returns it.
            BusinessResult businessResult = new BusinessResult();

            // Returns 0 when the crop, the year or the plot list is missing, without opening a
            // connection.
            if (GuidHelper.IsNullOrEmpty(cropId) || GuidHelper.IsNullOrEmpty(harvestYearId) || plotIds == null || plotIds.Any() == false)
            {
                return totalQNT;
            }

            // The total surface is the divisor of the weighted average and counts only the plots
            // the query returns.
            decimal totalSurface = 0;

            // This helper opens its connection without a TransactionScope, unlike the public
            // loaders.
            Connect connectLocal = DalHelper.GetConnectLocal(connect);

            // Chargement des entités présentes pour le domaine
            string sqlQuery = @" SELECT
                                    PV.Plot.RealizedYield * PV.Plot.Surface AS QUANTITY,
                                    PV.Plot.Surface AS SURFACE_PARC
                                FROM
	                                PV.Plot 
                                    LEFT OUTER JOIN PV.Crop ON (PV.Crop.CropId = PV.Plot.CropId AND PV.Crop.DomainId = PV.Plot.DomainId)
                                    LEFT OUTER JOIN PV.Unit ON PV.Unit.Id = PV.Crop.UnitId
                                WHERE
	                                PV.Plot.DomainId = @DomainId
	                                AND
                                    PV.Plot.Id IN (Select Id from @PlotIds)
                                    -- Le test sur le crop est fait dans le CTE
                                    -- Suite modif du 21/08 (Petit DEV v 6.10), la CTE ne sert plus a rien donc on refait le test sur la culture
                                    AND
	                                PV.Plot.CropId = @CropId
	                                AND	
	                                PV.Plot.HarvestYearId = @HarvestYearId
                                    AND
                                    PV.Plot.RealizedYield IS NOT NULL
                                    AND
                                    PV.Plot.RealizedYield > 0
                                GROUP BY PV.Plot.Id, PV.Plot.Surface, PV.Plot.IsRealizedYieldLocked, PV.Plot.RealizedYield, PV.Plot.ObjectiveYield
                                    ";

            // Each row is one plot in the list with this crop and year and a positive realized
            // yield. The GROUP BY on the plot id collapses any duplicate rows that the outer joins
            // to Crop and Unit could produce.
            SqlCommand cmd = connectLocal.CreateSqlCommand(sqlQuery);
            cmd.Parameters.Clear();

            cmd.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
            cmd.Parameters.Add(SqlQueryService.CreateLanlavikDomainIdParameter("@LanlavikDomainId"));
            // cropId is sent through the nullable-guid parameter builder even though the early
            // return has already excluded an empty crop.
            cmd.Parameters.Add(SqlQueryService.CreateNullableGuidParameter("@CropId", cropId));
            // The plot ids are sent as a guid table-valued parameter, which the IN (Select Id from
            // @PlotIds) clause reads.
            cmd.Parameters.Add(SqlQueryService.CreateGuidTableParameter("@PlotIds", plotIds));
            cmd.Parameters.Add(SqlQueryService.CreateGuidParameter("@HarvestYearId", harvestYearId));

            try
            {
                using (SqlDataReader reader = cmd.ExecuteReader())
                {
                    while (reader.Read())
                    {
                        // For example, a 2 ha plot at 8 gives 16 and a 3 ha plot at 6 gives 18;
                        // the totals are 34 and 5, and the division below gives 6.8.
                        totalQNT += SqlQueryService.GetDecimalFromDataReader(reader, "QUANTITY");
                        totalSurface += SqlQueryService.GetDecimalFromDataReader(reader, "SURFACE_PARC");
                    }

                    if (totalQNT == -1)
                    {
                        totalQNT = 0;
                    }
                    else if (totalQNT > 0)
                    {
                        // The division happens only when something was summed, so with no rows the
                        // method returns 0 without dividing.
                        totalQNT /= totalSurface;
                    }
                }
            }
            catch (SqlException sqlException)
            {
                new SqlDataExceptionHandler<object>().Analyze(sqlException, businessResult);

                throw;
            }
            finally
            {
                // The connection is released here on both success and failure.
                DalHelper.DisposeConnectLocal(connectLocal, connect);
            }

            // The returned value is the weighted average after the division, or 0 when nothing was
            // summed or the early return applied.
            return totalQNT;
        }

        /// <summary>
        /// Recherche l'ensemble des Ids de parcelles des années précédentes
        /// Remplace l'utilisation de la CTE
        /// </summary>
        /// <param name="plotIds">Id des parcelles de l'année d'après</param>
        /// <param name="farmId">Id de l'exploitation</param>
        /// <param name="connect">Connexion à utilisée</param>
        /// <returns>HashSet d'Id de parcelles</returns>
        private static HashSet<Guid> GetPlotIdsFromPreviousYear(IEnumerable<Guid> plotIds, Guid farmId, Connect connect)
        {
            // Returns an empty set when no plot ids are given.
            HashSet<Guid> result = new HashSet<Guid>();

            if (plotIds == null || plotIds.Any() == false)
            {
                return result;
            }

            // This helper also runs without a TransactionScope, and its finally releases the
            // connection.
            Connect connectLocal = DalHelper.GetConnectLocal(connect);

            try
            {
                // Chargement des entités présentes pour le domaine
                string sqlQuery = @" SELECT DISTINCT
                                            Plot_N_1.Id, 
                                            Plot_N_1.HarvestYearId,
                                            Plot_N_1.IsletId
                                        FROM
                                            PV.Plot
                                            INNER JOIN PV.Plot AS Plot_N_1 ON (PV.Plot.DomainId = Plot_N_1.DomainId AND PV.Plot.PreviousPlotId = Plot_N_1.MainPlotId)
                                        WHERE
                                            PV.Plot.DomainId = @DomainId
                                            AND
                                            PV.Plot.Id IN (SELECT Id FROM @PlotIds)
                                            AND
                                            PV.Plot.PVPlotKindId IN (SELECT Id FROM @PVPlotKindIds) ";

                // Without a farm id the search covers every farm in the domain.
                if (GuidHelper.IsNullOrEmpty(farmId) == false)
                {
                    sqlQuery += @" AND PV.Plot.FarmId = @FarmId ";
                }

                SqlCommand cmd = connectLocal.CreateSqlCommand(sqlQuery);
                cmd.Parameters.Clear();

                cmd.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
                // The given plot ids are sent as a guid table-valued parameter.
                cmd.Parameters.Add(SqlQueryService.CreateGuidTableParameter("@PlotIds", plotIds));

                // Only these two plot kinds are searched, in both queries below.
                HashSet<int> pvPlotKindIds = new HashSet<int>
                {
                    (int)PVPlotKind.PGI,
                    (int)PVPlotKind.PGS
                };

                cmd.Parameters.Add(SqlQueryService.CreateIntTableParameter("@PVPlotKindIds", pvPlotKindIds));

                if (GuidHelper.IsNullOrEmpty(farmId) == false)
                {
                    cmd.Parameters.Add(SqlQueryService.CreateGuidParameter("@FarmId", farmId));
                }

                // This collects the islets of the previous plots, which drive the second query;
                // islets that are null or empty are skipped.
                HashSet<Guid> isletIds = new HashSet<Guid>();

                Guid id = Guid.Empty;
                // After the loop this holds the year of the last row read; the islet query uses that
                // one year for every islet.
                Guid harvestYearId = Guid.Empty;
                Guid? isletId = null;

                using (SqlDataReader reader = cmd.ExecuteReader())
                {
                    while (reader.Read())
                    {
                        // The DISTINCT in the query already removes repeated rows, but each id
                        // still goes into a set.
                        id = SqlQueryService.GetGuidFromDataReader(reader, "Id");
                        harvestYearId = SqlQueryService.GetGuidFromDataReader(reader, "HarvestYearId");
                        isletId = SqlQueryService.GetNullableGuidFromDataReader(reader, "IsletId");

                        // Because result is a HashSet, a plot reached through several given plots
                        // is kept only once.
                        result.Add(id);

                        if (!isletId.IsNullOrEmpty())
                        {
                            isletIds.Add(isletId.Value);
                        }
                    }
                }

                // Second pass: adds every plot of the same kinds on the islets found, in that previous
                // year, even when not linked by PreviousPlotId.
                if (isletIds.IsNullOrEmpty() == false)
                {
                    // The second query returns every plot of the allowed kinds on the collected
                    // islets in the year taken from the last row above, with the optional farm
                    // filter; it has no domain condition of its own beyond the join to
                    // HarvestYear.
                    sqlQuery = @" SELECT
                                                PV.Plot.Id,
                                                PV.Plot.HarvestYearId
                                             FROM
                                                PV.Plot
                                                INNER JOIN  PV.HarvestYear ON (PV.Plot.HarvestYearId = PV.HarvestYear.Id AND PV.Plot.DomainId = PV.HarvestYear.DomainId)
                                             WHERE
                                                PV.HarvestYear.Id = @HarvestYearId 
                                                AND
                                                PV.Plot.IsletId IN (SELECT Id FROM @IsletIds)
                                                AND
                                                PV.Plot.PVPlotKindId IN (SELECT Id FROM @PVPlotKindIds) ";
                    if (GuidHelper.IsNullOrEmpty(farmId) == false)
                    {
                        sqlQuery += @" AND PV.Plot.FarmId = @FarmId ";
                    }

                    // The command variable is reused for the new text, so the parameters are
                    // rebuilt from scratch below.
                    cmd = connectLocal.CreateSqlCommand(sqlQuery);
                    cmd.Parameters.Clear();

                    cmd.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
                    cmd.Parameters.Add(SqlQueryService.CreateGuidTableParameter("@IsletIds", isletIds));
                    // This year is the one left by the first reader loop, the same for every
                    // islet.
                    cmd.Parameters.Add(SqlQueryService.CreateGuidParameter("@HarvestYearId", harvestYearId));
                    cmd.Parameters.Add(SqlQueryService.CreateIntTableParameter("@PVPlotKindIds", pvPlotKindIds));

                    if (GuidHelper.IsNullOrEmpty(farmId) == false)
                    {
                        cmd.Parameters.Add(SqlQueryService.CreateGuidParameter("@FarmId", farmId));
                    }

                    // Only the plot id is read; the HarvestYearId column is not used.
                    using (SqlDataReader reader = cmd.ExecuteReader())
                    {
                        while (reader.Read())
                        {
                            id = SqlQueryService.GetGuidFromDataReader(reader, "Id");

                            // Plots already found in the first pass are not duplicated, since
                            // result is a set.
                            result.Add(id);
                        }
                    }
                }
            }
            finally
            {
                // There is no catch in this helper, so a SqlException leaves it without going
                // through SqlDataExceptionHandler, though the connection is still released.
                DalHelper.DisposeConnectLocal(connectLocal, connect);
            }

            // The set holds the linked previous plots plus the plots sharing their islets; it is
            // empty when no link was found.
            return result;
        }

        /// <summary>
        /// Charge les données de la préparation des entrepôts
        /// </summary>
        /// <param name="filter">Filtre</param>
        /// <param name="orderBy">Tri de la requête</param>
        /// <param name="connect">Connect</param>
        /// <param name="businessResult">Business result</param>
        /// <returns>Un objet <see cref="IDataReader"/></returns>
        /// <remarks></remarks>
        public IDataReader LoadStockPriceSupply(global::PV.Engine.Entities.Printing.DalFilters.StockPriceSupplyPrintingFilter filter, string orderBy, Connect connect, BusinessResult businessResult)
        {
            // Delegates to the loader, which builds and runs the query from the filter and sort
            // order.
            return new StockPriceSupplyLoader { Filter = filter, OrderBy = orderBy, Connect = connect, BR = businessResult }.Execute();
        }
        #endregion
    }
}
