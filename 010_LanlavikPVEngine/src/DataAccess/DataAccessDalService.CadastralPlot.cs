/*
 * Builds the data readers that printing uses for supply entries, item stock prices, batch number
 * lists and cadastral plots. Two methods hand the work to loader objects; the others run
 * parameterized SQL limited to the current domain. That SQL either fills an in-memory DataTable
 * returned as a reader, or is returned as a live SQL reader. Connections come from DalHelper or a
 * DataAccessSession, and the SqlException handlers pass the error to SqlDataExceptionHandler,
 * which records it in the BusinessResult before rethrowing.
 */
namespace Lanlavik.PV.Engine.DataAccess
{
    using System;
    using System.Collections.Generic;
    using System.Data;
    using Microsoft.Data.SqlClient;
    using Lanlavik.Data;
    using Lanlavik.Data.SqlClient;
    using Lanlavik.PV.Common;
    using Lanlavik.PV.Common.BusinessFilter;
    using Lanlavik.PV.Common.DalTools;
    using Lanlavik.PV.Engine.DataAccess.Invoice;
    using Lanlavik.Progiciel.Data;
    using Lanlavik.PV.Engine.Printing.DalFilters;
    using Lanlavik.Reporting.Data.ReportDescription;
    using System.Globalization;
    using System.Linq;

    /// <summary>
    /// Provides data layer access for querying and loading various entities.
    /// </summary>
    public partial class DataAccessDalService 
    {
        /// <summary>
        /// Gets the batch number list item supply entry.
        /// </summary>
        /// <value>
        /// The batch number list item supply entry.
        /// </value>
        public static string BatchNumberListItemSupplyEntry => "BatchNumberListItemSupplyEntry";

        /// <summary>
        /// Loads the item stock price supply.
        /// </summary>
        /// <param name="filter">The Item Stock Price Supply printing filter.</param>
        /// <param name="orderBy">The sorting order for Item Stock Price Supply information returned by the database.</param>
        /// <param name="connect">The connector.</param>
        /// <param name="businessResult">The result of this access to the database.</param>
        /// <returns>
        /// A reader for accessing Item Stock Price Supply information.
        /// </returns>
        public static IDataReader LoadItemStockPriceSupply(global::PV.Engine.Entities.Printing.DalFilters.ItemStockPriceSupplyPrintingFilter filter, SortDescriptionCollection orderBy, Connect connect, BusinessResult businessResult)
        {
            // The loader's Load output is wrapped in a DictionaryDataReader so that callers get an
            // IDataReader like the other methods return; this method does not check the filter
            // itself.
            StockIterationLoader itemStockPriceSupplyLoader = new StockIterationLoader(connect, businessResult);
            return new Lanlavik.PV.Common.DictionaryDataReader(itemStockPriceSupplyLoader.Load(filter, orderBy));
        }

        /// <summary>
        /// Loads the supply entries.
        /// </summary>
        /// <param name="filter">The supply entries printing filter.</param>
        /// <param name="orderBy">The order by.</param>
        /// <param name="connect">The connect.</param>
        /// <param name="businessResult">The business result.</param>
        /// <returns>A data reader</returns>
        public IDataReader LoadSupplyEntries(SupplyEntriesPrintingFilter filter, string orderBy, Connect connect, BusinessResult businessResult)
        {
            // Validates the filter before any loader is built, so the loader always receives the
            // caller's filter object.
            ParameterHelper.CheckNullParameter(filter, "filter");

            // InvoiceLoader gets the connection, result, filter and the orderBy string as they are
            // given, and its Execute call produces the reader that is returned directly.
            return new InvoiceLoader
            {
                Connect = connect,
                BR = businessResult,
                Filter = filter,
                OrderBy = orderBy
            }.Execute();
        }

        /// <summary>
        /// Loads the item supply entries.
        /// </summary>
        /// <param name="filter">The item supply entries printing filter.</param>
        /// <param name="orderBy">The order by.</param>
        /// <param name="connect">The connect.</param>
        /// <param name="businessResult">The business result.</param>
        /// <returns>A data reader</returns>
        public IDataReader LoadItemSupplyEntries(ItemSupplyEntriesPrintingFilter filter, string orderBy, Connect connect, BusinessResult businessResult)
        {
            ParameterHelper.CheckNullParameter(filter, "filter");

            // Follows the same pattern as LoadSupplyEntries, but uses InvoiceDetailLoader with the
            // item-level filter.
            return new InvoiceDetailLoader
            {
                Connect = connect,
                BR = businessResult,
                Filter = filter,
                OrderBy = orderBy
            }.Execute();
        }

        /// <summary>
        /// Loads the item supply entries calculated properties
        /// </summary>
        /// <param name="filter">The item supply entries calculated properties printing filter</param>
        /// <param name="connect">The connect</param>
        /// <param name="businessResult">The business result</param>
        /// <returns>a data reader</returns>
        public static IDataReader LoadItemSupplyEntriesCalculatedProperties(ItemSupplyEntriesCalculatedPropertiesFilter filter, Connect connect, BusinessResult businessResult)
        {
            ParameterHelper.CheckNullParameter(filter, "filter");
            // Stays empty unless the query below runs, so the returned table still has one row,
            // holding an empty string, when the field is not requested or an id is missing.
            string batchNumberCode = string.Empty;
            // A null result is replaced with a fresh one so that Analyze in the catch blocks
            // always has a target; the caller does not see this local instance.
            if (businessResult == null)
            {
                businessResult = new BusinessResult();
            }

            // The scope option is derived from the caller's connect, and the scope wraps the local
            // connection's work until the finally block has released it.
            using (TransactionScopeHelper.GetNewTransactionScope(DalHelper.GetTransactionScopeOption(connect)))
            {
                // The connection obtained here is handed back in the finally block through
                // DisposeConnectLocal together with the original connect, so it is released on
                // success and on failure.
                Connect connectLocal = DalHelper.GetConnectLocal(connect);
                try
                {
                    // A null UsedFields list is treated as "all fields wanted"; otherwise the
                    // query runs only when the batch number column is listed.
                    if (filter.UsedFields == null || filter.UsedFields.Contains(BatchNumberListItemSupplyEntry))
                    {
                        // Both SupplyId and SupplyEntryId must be set, because the query matches
                        // on both.
                        if (!filter.SupplyEntryId.IsNullOrEmpty() && !filter.SupplyId.IsNullOrEmpty())
                        {
                            List<string> listValue = new List<string>();
                            // The first branch collects the batch codes linked to the item supply
                            // entry of that supply; the second yields a NULL code when the id
                            // belongs to a transfer invoice item instead. UNION removes duplicate
                            // codes, and ORDER BY sorts them, so an entry linked to B2 and A1
                            // gives rows A1, B2.
                            string SQLText = @"
							SELECT  SBN.Code AS Code 
							FROM PV.ItemSupplyEntry_SupplyBatchNumber ISBN
                            INNER JOIN PV.SupplyBatchNumber SBN ON ISBN.SupplyBatchNumberId = SBN.Id  AND ISBN.DomainId = SBN.DomainId 
                            INNER JOIN PV.ItemSupplyEntry ISE ON ISE.DomainId = SBN.DomainId AND ISE.Id = ISBN.ItemSupplyEntryId
							WHERE ISBN.DomainId = @DomainId AND ISE.SupplyId = @SupplyId AND ISE.Id = @SupplyEntryId
                            UNION
                            SELECT  NULL AS Code 
							FROM PV.TransferInvoiceItem TII
							WHERE TII.DomainId = @DomainId AND TII.SupplyId = @SupplyId AND TII.Id = @SupplyEntryId
                            ORDER BY Code ;";
                            SqlCommand command = connectLocal.CreateSqlCommand(SQLText);
                            // Clears any parameters on the command before the three used by the
                            // query are added.
                            command.Parameters.Clear();
                            command.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
                            command.Parameters.Add(SqlQueryService.CreateGuidParameter("@SupplyId", filter.SupplyId));
                            command.Parameters.Add(SqlQueryService.CreateGuidParameter("@SupplyEntryId", filter.SupplyEntryId));
                            try
                            {
                                SqlDataReader reader = command.ExecuteReader();
                                while (reader.Read())
                                {
                                    // Collects the codes in the sorted order produced by the
                                    // query.
                                    listValue.Add(SqlQueryService.GetStringFromDataReader(reader, "Code"));
                                }
                                // The reader is closed before the join, so the connection is free
                                // again before the finally block releases it.
                                reader.Close();
                                // With codes A1 and B2 this gives "A1;B2"; with no rows it gives
                                // an empty string.
                                batchNumberCode = string.Join(";", listValue);
                            }
                            catch (SqlException ex)
                            {
                                // Records the SQL error in businessResult and rethrows it, so the
                                // caller gets both the recorded result and the original exception.
                                new SqlDataExceptionHandler<object>().Analyze(ex, businessResult);
                                throw;
                            }
                        }
                    }
                }
                catch (SqlException ex)
                {
                    new SqlDataExceptionHandler<object>().Analyze(ex, businessResult);
                    throw;
                }
                finally
                {
                    DalHelper.DisposeConnectLocal(connectLocal, connect);
                }
            }

            // The table is built after the scope has ended and holds exactly one row in a single
            // column named by BatchNumberListItemSupplyEntry.
            DataTable dataTable = new DataTable { Locale = CultureInfo.CurrentCulture };
            dataTable.Columns.Add(BatchNumberListItemSupplyEntry, typeof(string));
            dataTable.Rows.Add(batchNumberCode);

            return dataTable.CreateDataReader();
        }

        /// <summary>
        /// Loads CadastralPlot.
        /// </summary>
        /// <param name="filter"> Printing filter <see cref="FilterBase" />.</param>
        /// <param name="connect">The data technical object.</param>
        /// <param name="businessResult">The result of this access to the database.</param>
        /// <returns>
        /// A reader for accessing cadastral plot information.
        /// </returns>
        public static IDataReader LoadCadastralPlotFromPlotIds(FilterBase filter, ConnectBase connect, BusinessResult businessResult)
        {
            // A separate result collects this session's outcome, so the success check below is not
            // affected by errors already present in the caller's businessResult; it is merged into
            // that result afterwards.
            BusinessResult transactionResult = new BusinessResult();

            // The table is declared before the query runs, so the reader returned at the end reads
            // the rows copied into it rather than a live SQL connection.
            using (DataTable cadastralPlotTable = GetCadastralDataTableDescription())
            {
                // Links cadastral plots to the requested plots through PV.Plot_CadastralPlot and
                // to their city, within the current domain. Rows are sorted by city code,
                // locality, section, plan number and then surface. A cadastral plot linked to two
                // of the given plot ids appears twice, because no DISTINCT is used.
                string sqlText = @"Select     
                                        CP.Locality             AS CADASTRALPLOT_LOCALITY,
                                        CP.Section              AS CADASTRALPLOT_SECTION,
                                        CP.PlanNumber           AS CADASTRALPLOT_PLANNUMBER,
                                        C.Code        AS CADASTRALPLOT_CITY_INSEENUMBER
										FROM PV.CadastralPlot CP
										JOIN PV.Plot_CadastralPlot PCP ON PCP.CadastralPlotId = CP.Id AND PCP.DomainId = CP.DomainId
                                        JOIN PV.City C on C.Id = CP.CityId AND C.DomainId = CP.DomainId
										WHERE CP.DomainId = @DomainId AND PCP.PlotId IN (SELECT Id FROM @plotIds) 
                                        ORDER BY CADASTRALPLOT_CITY_INSEENUMBER Asc, CADASTRALPLOT_LOCALITY ASC, CADASTRALPLOT_SECTION ASC,CADASTRALPLOT_PLANNUMBER ASC ,CP.Surface ASC; ";

                // The session takes its errors through SqlDataExceptionHandler and records them in
                // transactionResult instead of the caller's result.
                using (DataAccessSession<SqlDataExceptionHandler<object>> session = new DataAccessSession<SqlDataExceptionHandler<object>>(connect, transactionResult))
                {
                    using (DataAccessCommand cadastralPlotCommand = session.CreateSqlCommand(sqlText))
                    {
                        cadastralPlotCommand.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
                        // The filter's Ids are sent as a table-valued parameter, which the query
                        // reads with SELECT Id FROM @plotIds.
                        cadastralPlotCommand.Parameters.Add(SqlQueryService.CreateGuidTableParameter("@plotIds", filter.Ids));

                        using (DataAccessReaderResult cadastralReader = cadastralPlotCommand.ExecuteReader())
                        {
                            while (cadastralReader.Read())
                            {
                                // Rows are copied one by one, so the table keeps the order given
                                // by the query's ORDER BY.
                                FillCadastralPlotDataTable(cadastralPlotTable, cadastralReader);
                            }
                        }
                    }

                    // The session is completed only when nothing went wrong during the read;
                    // otherwise it is disposed without Complete.
                    if (transactionResult.IsSuccess)
                    {
                        session.Complete();
                    }
                }

                // Merges the session outcome into the caller's result before the reader over the
                // filled table is returned.
                businessResult.Merge(transactionResult);
                return cadastralPlotTable.CreateDataReader();
            }
        }

        /// <summary>
        /// Defines four string columns whose names match the query aliases used by
        /// FillCadastralPlotDataTable; surface is used only for sorting and is not kept.
        /// </summary>
        private static DataTable GetCadastralDataTableDescription()
        {
            return new DataTable
            {
                Locale = CultureInfo.CurrentCulture,
                Columns =
                {
                    { "CADASTRALPLOT_LOCALITY", typeof(string) },
                    { "CADASTRALPLOT_CITY_INSEENUMBER", typeof(string) },
                    { "CADASTRALPLOT_PLANNUMBER", typeof(string) } ,
                    { "CADASTRALPLOT_SECTION", typeof(string) }
                }
            };
        }

        private static void FillCadastralPlotDataTable(DataTable cadastralPlotDataTable, DataAccessReaderResult reader)
        {
            // Creates a row from the table's own schema, so only the four columns defined in
            // GetCadastralDataTableDescription can be set.
            DataRow newRow = cadastralPlotDataTable.NewRow();
            // Each value is read by alias through GetStringValue, so the row does not depend on
            // the column order in the SELECT.
            newRow["CADASTRALPLOT_LOCALITY"] = reader.GetStringValue("CADASTRALPLOT_LOCALITY");
            newRow["CADASTRALPLOT_CITY_INSEENUMBER"] = reader.GetStringValue("CADASTRALPLOT_CITY_INSEENUMBER");
            newRow["CADASTRALPLOT_PLANNUMBER"] = reader.GetStringValue("CADASTRALPLOT_PLANNUMBER");
            newRow["CADASTRALPLOT_SECTION"] = reader.GetStringValue("CADASTRALPLOT_SECTION");
            cadastralPlotDataTable.Rows.Add(newRow);
        }

        /// <summary>
        /// Loads the cadastral plot.
        /// </summary>
        /// <param name="filter">The filter.</param>
        /// <param name="orderBy">The order by.</param>
        /// <param name="connect">The connection</param>
        /// <param name="businessResult">The business result</param>
        /// <returns>
        /// A data reader.
        /// </returns>
        public IDataReader LoadCadastralPlot(CadastralPlotPrintingFilter filter, string orderBy, Connect connect, BusinessResult businessResult)
        {
            // The filter is checked first, because its CadastralPlotIds list decides both the
            // WHERE clause and the parameters.
            ParameterHelper.CheckNullParameter(filter, "filter");

            Connect connectLocal;
            string sqlText;
            SqlCommand command;
            // Stays null when the filter has no id list, and that leads to the Id IS NULL branch
            // below.
            List<Guid> cadastralPlotIds = null;

            // A null result is replaced so Analyze in the catch block has a target.
            if (businessResult == null)
            {
                businessResult = new BusinessResult();
            }

            if (filter.CadastralPlotIds != null)
            {
                cadastralPlotIds = filter.CadastralPlotIds;
            }

            // The local connection is not released in this method; the reader opened with
            // CloseConnection at the end closes it when the caller closes the reader.
            connectLocal = DalHelper.GetConnectLocal(connect);

            try
            {
                // Builds one row per cadastral plot, joining owner, farm, harvest years, city,
                // location, map object and contract data. Three column expressions come from
                // SqlQueryService.GetResourceString with the aliases FAIRE_VALOIR, DEPARTEMENT and
                // PROPRIETAIRE_STATUT. Farm is an inner join, so only plots whose farm third
                // exists in the same domain are returned. The owner joins are outer joins, and
                // ISNULL turns a missing owner name into an empty string.
                sqlText = @"SELECT 
								PV.CadastralPlot.Id             as IDT,
								PV.CadastralPlot.Locality       as LIEU_DIT,
								PV.CadastralPlot.Section        as SECTION,
								PV.CadastralPlot.PlanNumber     as NUM_PLAN,
								PV.CadastralPlot.Surface        as SURFACE,
								PV.CadastralPlot.LeaseDuration  as DUREE_BAIL,
								PV.CadastralPlot.EndLeaseDate   as DATE_FIN_BAIL,
								PV.CadastralPlot.Enclosure      as RECINTO,
                                PV.CadastralPlot.CadastralOrder as NUM_ORDRE,
                                PV.CadastralPlot.TaxSubsystem   as SUBDIV_FISCALE,
								PV.City.Name                    as COMMUNE,
								ISNULL(Owner.Name, '')          as NOM_PROPRIETAIRE,
								ISNULL(Owner.FirstName,'')      as PRENOM_PROPRIETAIRE,
								Farm.Name                       as NOM_EXPLOITATION,
								Farm.FirstName                  as PRENOM_EXPLOITATION,
                                Farm.NationalIdentification     as NUM_SIRET_EXPLOITATION,
								StartingHarvestYear.YearId      as CAMPAGNE_DEBUT,
								EndingHarvestYear.YearId		as CAMPAGNE_FIN," + SqlQueryService.GetResourceString("PV_System.FarmingKind.NameResourceId", "FAIRE_VALOIR") + @",
                                PV.CadastralPlot.CDGCode        as CODE_DGC,
								PV.CadastralPlot.Annex          as AGREGADO,
								PV.CadastralPlot.Zone           as ZONA,
								PV.CadastralPlot.Eligible       as ELIGIBLE,
								PV.CadastralPlot.Usage          as USAGE," + SqlQueryService.GetResourceString("PV.Location.NameResourceId", "DEPARTEMENT") + @",
								PV.City.PostalCode              as CODE_POSTAL,
                                PV.City.Code                    as NUM_INSEE,
                                Owner.NationalIdentification        AS PROPRIETAIRE_NUM_SIRET,
                                PV.ExternalThird.ApprovalNumber     AS PROPRIETAIRE_NUM_AGREMENT," + SqlQueryService.GetResourceString("PV_System.JuridicalStatus.NameResourceId", "PROPRIETAIRE_STATUT") + @",
                                Owner.Comment                       AS PROPRIETAIRE_COMMENTAIRE,
                                Owner.Address                       AS PROPRIETAIRE_ADRESSE,
                                Owner.AddressComplement             AS PROPRIETAIRE_COMPLEMENT_ADRESSE,
                                Owner.PostalCode                    AS PROPRIETAIRE_COMMUNE_CODE_POSTAL,
                                Owner.Telephone                     AS PROPRIETAIRE_NUM_TELEPHONE,
                                Owner.MobilePhone                   AS PROPRIETAIRE_NUM_MOBILE,
                                Owner.Fax                           AS PROPRIETAIRE_NUM_FAX,
                                Owner.EmailAddress                  AS PROPRIETAIRE_EMAIL,
                                Owner.UrlAddress                    AS PROPRIETAIRE_SITE_WEB,
                                Owner_City.Code                     AS PROPRIETAIRE_INSEE,
                                Owner_City.Name                     AS PROPRIETAIRE_COMMUNE,
                                PV.MapObject.MapSurface             AS SURFACE_PLAN,
                                PV.CadastralPlot.Comment            AS COMMENT,
                                ACD.ContractNumber                  AS NUM_CONTRAT_ARENDAS,
                                ACD.ContractUrl                     AS LIEN_CONTRAT_ARENDAS
						FROM
								PV.CadastralPlot
								LEFT OUTER JOIN PV.HarvestYear AS StartingHarvestYear ON StartingHarvestYear.Id = PV.CadastralPlot.StartingHarvestYearId
								LEFT OUTER JOIN PV.HarvestYear AS EndingHarvestYear ON EndingHarvestYear.Id = PV.CadastralPlot.EndingHarvestYearId
								LEFT OUTER JOIN PV.Third AS Owner ON Owner.Id = PV.CadastralPlot.OwnerId AND Owner.DomainId = PV.CadastralPlot.DomainId
                                LEFT OUTER JOIN PV.ExternalThird ON (PV.ExternalThird.ExternalThirdId = Owner.Id AND PV.ExternalThird.DomainId = Owner.DomainId)
                                LEFT OUTER JOIN PV_System.JuridicalStatus ON (PV_System.JuridicalStatus.Id = PV.ExternalThird.JuridicalStatusId)
								INNER JOIN PV.Third AS Farm ON Farm.Id = PV.CadastralPlot.FarmId AND Farm.DomainId = PV.CadastralPlot.DomainId
								LEFT OUTER JOIN PV_System.FarmingKind ON PV_System.FarmingKind.Id = PV.CadastralPlot.FarmingKindId
								LEFT OUTER JOIN PV.City ON (PV.City.DomainId = PV.CadastralPlot.DomainId AND PV.City.Id = PV.CadastralPlot.CityId)
                                LEFT OUTER JOIN PV.City AS Owner_City ON (Owner_City.DomainId = Owner.DomainId AND Owner_City.Id = Owner.CityId)
                                LEFT OUTER JOIN PV.Location ON PV.Location.Id = PV.City.RegionLevel2LocationId
                                LEFT OUTER JOIN PV.MapObject ON (PV.MapObject.Id = PV.CadastralPlot.MapObjectId AND PV.MapObject.DomainId = PV.CadastralPlot.DomainId)
                                LEFT OUTER JOIN PV.ArendasContractData ACD ON PV.CadastralPlot.Id = ACD.CadastralPlotId AND PV.CadastralPlot.DomainId = ACD.DomainId
                WHERE
								PV.CadastralPlot.DomainId = @DomainId
								AND
								PV.CadastralPlot.PVCadastralPlotKindId = @PVCadastralPlotKindId ";
                // A non-empty id list limits the rows to those ids through a table-valued
                // parameter.
                if (cadastralPlotIds != null && cadastralPlotIds.Count > 0)
                {
                    sqlText += @" AND PV.CadastralPlot.Id IN (SELECT Id FROM @CadastralPlotIds) ";
                }
                else
                {
                    // A null or empty id list adds Id IS NULL, so the query keeps only rows with a
                    // null Id instead of every plot in the domain.
                    sqlText += @" AND PV.CadastralPlot.Id IS NULL ";
                }

                // orderBy must not be null, since Replace is called on it. Spaces are removed
                // before an exact, case-sensitive comparison, so "ORDER BY NOM_PROPRIETAIRE,
                // PRENOM_PROPRIETAIRE, COMMUNE;" becomes the same clause with SECTION and NUM_PLAN
                // added as further sort keys.
                if (orderBy.Replace(" ", "") == "ORDERBYNOM_PROPRIETAIRE,PRENOM_PROPRIETAIRE,COMMUNE;")
                {
                    orderBy = "ORDER BY NOM_PROPRIETAIRE, PRENOM_PROPRIETAIRE, COMMUNE, SECTION, NUM_PLAN;";
                }

                // The order clause is added to the end of the SQL text as given, so it must be a
                // complete clause and may include the closing semicolon.
                sqlText += orderBy;

                command = connectLocal.CreateSqlCommand(sqlText);
                command.Parameters.Clear();
                command.Parameters.Add(SqlQueryService.CreateDomainIdParameter());

                if (cadastralPlotIds != null && cadastralPlotIds.Count > 0)
                {
                    // The table parameter is added under the same condition that put
                    // @CadastralPlotIds into the SQL, so the parameters and the query text always
                    // agree.
                    command.Parameters.Add(SqlQueryService.CreateGuidTableParameter("@CadastralPlotIds", cadastralPlotIds));
                }

                // The plot kind is fixed at 1 for every call and is matched against
                // PVCadastralPlotKindId in the WHERE clause.
                command.Parameters.Add(SqlQueryService.CreateIntParameter("@PVCadastralPlotKindId", 1));

                // CommandBehavior.CloseConnection makes closing the returned reader also close the
                // connection that was opened for it.
                return command.ExecuteReader(CommandBehavior.CloseConnection);
            }
            catch (SqlException ex)
            {
                // Records the SQL error in businessResult and rethrows it; the reader has not been
                // returned at this point.
                new SqlDataExceptionHandler<object>().Analyze(ex, businessResult);
                throw;
            }
        }
    }
}
