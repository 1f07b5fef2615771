/*
 * Loads the print data of OFAG crops, PAC crops, a plot's history, harvest years and islets, each
 * through one parameterised query confined to the current domain. Every method checks the filter,
 * replaces a null businessResult, copies the filter values and takes a connection from
 * DalHelper.GetConnectLocal. It then builds the SQL, appends the caller's ORDER BY clause, adds
 * only the parameters the text uses and runs it with CloseConnection. A SqlException is recorded
 * into businessResult by SqlDataExceptionHandler and rethrown. LoadOFAGCrop alone reads its rows
 * to the end, merges crops sharing a grouping name and returns a reader over an in-memory table.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.Linq;
using Lanlavik.Data;
using Lanlavik.PV.Common.DalTools;
using Lanlavik.PV.Common.Entities;
using Lanlavik.PV.Engine.Printing.DalFilters;
using Lanlavik.PV.Common;
using Lanlavik.Progiciel.Data;
using Microsoft.Data.SqlClient;
using PV.Engine.Entities.Printing.DalFilters;

namespace Lanlavik.PV.Engine.DataAccess
{
	public partial class DataAccessDalService
	{
        /// <summary>
        /// Returns one row per OFAG crop of the filter that has linked plots in the harvest year,
        /// except that crops sharing a grouping name are folded into one row. The rows come from a
        /// DataTable, so no connection stays open once this returns.
        /// </summary>
        public IDataReader LoadOFAGCrop(OFAGCropFilter filter, string orderBy, Progiciel.Data.Connect connect, BusinessResult businessResult)
        {
			// Parameters verification
			ParameterHelper.CheckNullParameter(filter, "filter");

            // Local variables declaration
            Connect myConnect = null;
            string query = string.Empty;
            SqlCommand command = null;
            SqlDataReader sqlReader = null;
            List<Guid> OFAGCropIds = null;
            Guid harvestYearId = Guid.Empty;
            Guid farmId = Guid.Empty;
            // Holds the crops that have a grouping name, keyed by that name, until the reader is
            // done, so they can then be merged.
            Dictionary<string, List<OFAGCrop>> hashTableOFAGCrop = new Dictionary<string, List<OFAGCrop>>();
            // The column order here is the argument order of every Rows.Add call below.
            DataTable dataTable = new DataTable();
            dataTable.Locale = CultureInfo.CurrentCulture;
            dataTable.Columns.Add("LIBELLE", typeof(string));
            dataTable.Columns.Add("CODE", typeof(string));
            dataTable.Columns.Add("CATEGORIE_UTILISATION", typeof(Int32));
            dataTable.Columns.Add("POSTE_REGROUPEMENT", typeof(string));
            dataTable.Columns.Add("SPECIALE", typeof(Int32));
            dataTable.Columns.Add("ETOILE", typeof(Int32));
            dataTable.Columns.Add("SURFACE_TOTALE", typeof(decimal));

			// Initialize BusinessResult
			if (businessResult == null)
            {
                businessResult = new BusinessResult();
            }

			// Take parameters from filter
			if (filter.OFAGCropIds != null)
            {
                OFAGCropIds = filter.OFAGCropIds;
            }
            // When the filter has no harvest year, Guid.Empty is still bound to @HarvestYearId, so
            // only plots whose HarvestYearId equals Guid.Empty are summed.
            if (!GuidHelper.IsNullOrEmpty(filter.HarvestYearId))
            {
                harvestYearId = filter.HarvestYearId.Value;
            }
            if (!GuidHelper.IsNullOrEmpty(filter.FarmId))
            {
                farmId = filter.FarmId.Value;
            }

            myConnect = DalHelper.GetConnectLocal(connect);
            // The CTE yields one row per plot linked through PlotPER to an OFAG crop, with its
            // surface and its SPE, the least of its three SPE surfaces. MIN over the VALUES row
            // ignores NULLs, so SPE is NULL only when all three are.
            try
            {
				// Query building
				query =
					@"
            DECLARE @TableOFAGCropSurfaceSPE TABLE (OFAGCropId uniqueidentifier, Surface decimal(18,7), SPE decimal(18,7))

            ; WITH CTE_GetOFAGCropIdSurfaceAndSPE(OFAGCropId, Surface, SPE) AS(
	            SELECT	OFAG.Id OFAGCropId, 
			            P.Surface Surface, 
			            (SELECT min(x) FROM (VALUES (SPELiquidManureSurface), (SPEManureSurface), (SPEOtherSurface)) VALUE(x)) SPE
                FROM PV.Plot P
                    INNER JOIN PV.PlotPER PER ON P.Id = PER.PlotPERId AND P.DomainId = PER.DomainId
		            INNER JOIN PV.OFAGCrop OFAG on PER.OFAGCropId = OFAG.Id
	            WHERE P.DomainId = @DomainId
		            AND P.HarvestYearId = @HarvestYearId
";
                // The farm condition must go in before the next string closes the CTE, so that it
                // narrows the plots rather than the final SELECT.
                if (!GuidHelper.IsNullOrEmpty(farmId))
                {
                    query +=
    @" AND P.FarmId = @FarmId
";
                }
                // Closes the CTE and sums each crop's plots into the table variable: two plots of
                // 1.5 and 2.0 with SPE 0.5 and 1.0 give Surface 3.5 and SPE 1.5.
                query +=
@")

            INSERT INTO @TableOFAGCropSurfaceSPE
            SELECT	OFAGCropId,
		            SUM(Surface) Surface,
		            SUM(SPE) SPE
            FROM CTE_GetOFAGCropIdSurfaceAndSPE
            GROUP BY OFAGCropId ";
                // SURFACE_TOTALE depends on the grouping name. The @GetSPEGroupingName grouping
                // takes SPE, the @GetSNEGroupingName grouping takes Surface minus SPE, and any
                // other takes Surface; with 3.5 and 1.5 these give 1.5, 2.0 and 3.5. The INNER
                // JOIN to the table variable keeps only crops with at least one matching plot.
                query +=
@"
            SELECT	OFAG.Name				LIBELLE,
            		OFAG.Code				CODE, 
                    OFAG.UseCategoryId      CATEGORIE_UTILISATION,
                    Grouping.Name	POSTE_REGROUPEMENT,
            		OFAG.IsSpecial			SPECIALE,
            		OFAG.IsSpreadingProhibited	ETOILE,
            		(CASE
            			WHEN Grouping.Name = @GetSPEGroupingName THEN T.SPE
            			WHEN Grouping.Name = @GetSNEGroupingName THEN T.Surface - T.SPE
            			ELSE T.Surface
            		END) SURFACE_TOTALE
            FROM PV.OFAGCrop OFAG
            	INNER JOIN PV_System.UseCategory UC ON OFAG.UseCategoryId = UC.Id AND OFAG.DomainId = UC.DomainId
            	INNER JOIN @TableOFAGCropSurfaceSPE T ON OFAG.Id = T.OFAGCropId
                LEFT OUTER JOIN PV_System.OFAGGrouping Grouping ON OFAG.OFAGGroupingId = Grouping.Id
            WHERE OFAG.Id IN (SELECT Id FROM @OFAGCropIds) ";
				// The caller's ORDER BY sets the reading order, which matches the table order only
				// for crops without a grouping name; grouped rows are added after them.
				query += orderBy;

	            command = myConnect.CreateSqlCommand(query);
                command.Parameters.Clear();
				command.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
                command.Parameters.Add(SqlQueryService.CreateGuidParameter("@HarvestYearId", harvestYearId));
                if (!GuidHelper.IsNullOrEmpty(farmId))
                {
                    command.Parameters.Add(SqlQueryService.CreateGuidParameter("@FarmId", farmId));
                }
                // OFAGCropIds is bound even when the filter had none, since the final WHERE always
                // reads @OFAGCropIds.
                command.Parameters.Add(SqlQueryService.CreateGuidTableParameter("@OFAGCropIds", OFAGCropIds));
                // These two names are matched exactly against PV_System.OFAGGrouping.Name in the
                // CASE above.
                command.Parameters.Add(SqlQueryService.CreateStringParameter("@GetSPEGroupingName", "prairie permanente / autres herbages permanents sans interdiction de fumure", false));
                command.Parameters.Add(SqlQueryService.CreateStringParameter("@GetSNEGroupingName", "prairie permanente / autres herbages permanents avec interdiction de fumure", false));
                // CloseConnection ties the connection to this reader, so closing the reader after
                // the loop releases the connection before the merge runs.
                sqlReader = command.ExecuteReader(CommandBehavior.CloseConnection);

                while (sqlReader.Read())
                {
                    string libelle = string.Empty;
                    string code = string.Empty;
                    string posteRGPT = string.Empty;
                    int? categorie = 0;
                    int? speciale = 0;
                    int? etoile = 0;
                    decimal surface = 0;
                    libelle = SqlQueryService.GetStringFromDataReader(sqlReader, "LIBELLE");
                    code = SqlQueryService.GetStringFromDataReader(sqlReader, "CODE");
                    categorie = SqlQueryService.GetNullableIntFromDataReader(sqlReader, "CATEGORIE_UTILISATION");
                    posteRGPT = SqlQueryService.GetStringFromDataReader(sqlReader, "POSTE_REGROUPEMENT");
                    speciale = SqlQueryService.GetNullableSmallIntFromDataReader(sqlReader, "SPECIALE");
                    etoile = SqlQueryService.GetNullableSmallIntFromDataReader(sqlReader, "ETOILE");
                    surface = SqlQueryService.GetDecimalFromDataReader(sqlReader, "SURFACE_TOTALE");

                    // A crop with a grouping name is held in the dictionary under that name. A
                    // crop whose name EnumerableHelper.IsEmpty reports as empty is added to the
                    // table at once, in reading order.
                    if (!EnumerableHelper.IsEmpty(posteRGPT))
                    {
                        OFAGCrop newOFAGCrop = new OFAGCrop
                        {
                            Libelle = libelle,
                            Code = code,
                            Categorie = (int)categorie,
                            PosteRgpt = posteRGPT,
                            Speciale = (int)speciale,
                            Etoile = (int)etoile,
                            Surface = surface
                        };
                        // The first crop of a grouping starts its list and later ones are
                        // appended, so each list keeps reading order.
                        if (!hashTableOFAGCrop.ContainsKey(posteRGPT))
                        {
                            hashTableOFAGCrop.Add(posteRGPT, new List<OFAGCrop> { newOFAGCrop });
                        }
                        else
                        {
                            hashTableOFAGCrop[posteRGPT].Add(newOFAGCrop);
                        }
                    }
                    else
                    {
                        dataTable.Rows.Add(libelle, code, categorie, posteRGPT, speciale, etoile, surface);
                    }
                }
                sqlReader.Close();

                #region Fill data table with OFAGCrop by RGPT

                // Each grouping adds one row after all ungrouped crops: a lone crop keeps its own
                // name and values, while several crops are merged into one row.
                foreach (string keyRgpt in hashTableOFAGCrop.Keys)
                {
                    if (hashTableOFAGCrop[keyRgpt].Count == 1)
                    {
                        dataTable.Rows.Add(hashTableOFAGCrop[keyRgpt].First().Libelle, hashTableOFAGCrop[keyRgpt].First().Code,
                            hashTableOFAGCrop[keyRgpt].First().Categorie, hashTableOFAGCrop[keyRgpt].First().PosteRgpt,
                            hashTableOFAGCrop[keyRgpt].First().Speciale, hashTableOFAGCrop[keyRgpt].First().Etoile, hashTableOFAGCrop[keyRgpt].First().Surface);
                    }
                    else
                    {
                        // The merged row is named after the grouping, joins the crop codes with ",
                        // " and sums the surfaces. Categorie, Speciale and Etoile come from the
                        // last crop, since each pass overwrites them. Crops A and B with 1.2 and
                        // 0.8 give Code "A, B" and Surface 2.0.
                        OFAGCrop ofagCropMultiple = new OFAGCrop();
                        foreach (OFAGCrop ofagCrop in hashTableOFAGCrop[keyRgpt])
                        {
                            ofagCropMultiple.Libelle = ofagCrop.PosteRgpt;
                            // The first code starts the list so that no leading separator appears.
                            if (EnumerableHelper.IsNullOrEmpty(ofagCropMultiple.Code))
                            {
                                ofagCropMultiple.Code = ofagCrop.Code;
                            }
                            else
                            {
                                ofagCropMultiple.Code += ", " + ofagCrop.Code;
                            }
                            ofagCropMultiple.Categorie = ofagCrop.Categorie;
                            ofagCropMultiple.PosteRgpt = ofagCrop.PosteRgpt;
                            ofagCropMultiple.Speciale = ofagCrop.Speciale;
                            ofagCropMultiple.Etoile = ofagCrop.Etoile;
                            ofagCropMultiple.Surface += ofagCrop.Surface;
                        }
                        dataTable.Rows.Add(ofagCropMultiple.Libelle, ofagCropMultiple.Code,
                            ofagCropMultiple.Categorie, ofagCropMultiple.PosteRgpt,
                            ofagCropMultiple.Speciale, ofagCropMultiple.Etoile, ofagCropMultiple.Surface);
                    }
                }
                #endregion

            }
            catch (SqlException sqlE)
			{
				SqlDataExceptionHandler<object> sqlExceptionHandler = new SqlDataExceptionHandler<object>();
				sqlExceptionHandler.Analyze(sqlE, businessResult);
				// The analysis fills businessResult and the same exception is then rethrown, so
				// the caller gets both.
				throw;
			}

			// Only reached when no exception was thrown; the returned reader reads the DataTable,
			// not the database.
			return dataTable.CreateDataReader();
        }

        /// <summary>
        /// Returns a live reader of the filter's PAC crops. Each crop carries the total surface of
        /// the plots of kind PlotPAC linked to it in the harvest year, optionally for one farm. The
        /// caller must dispose the reader to close the connection.
        /// </summary>
        public IDataReader LoadPACCrop(PACCropFilter filter, string orderBy, Progiciel.Data.Connect connect, BusinessResult businessResult)
        {
			// Parameters verification
			ParameterHelper.CheckNullParameter(filter, "filter");

            // Local variables declaration
            Connect myConnect;
            string query;
            SqlCommand command;
            SqlDataReader sqlReader;
            List<Guid> PACCropIds = null;
            Guid harvestYearId = Guid.Empty;
            Guid farmId = Guid.Empty;

			// Initialize BusinessResult
			if (businessResult == null)
            {
                businessResult = new BusinessResult();
            }

			// Take parameters from filter
			if (filter.PACCropIds != null)
			{
			    PACCropIds = filter.PACCropIds;
			}
			// Without a harvest year, Guid.Empty is bound, so only plots with that HarvestYearId
			// are summed.
			if (!GuidHelper.IsNullOrEmpty(filter.HarvestYearId))
			{
			    harvestYearId = (Guid)filter.HarvestYearId;
			}
            if (!GuidHelper.IsNullOrEmpty(filter.FarmId))
            {
                farmId = (Guid)filter.FarmId;
            }

			// Connection
			myConnect = DalHelper.GetConnectLocal(connect);
            // The table variable sums, per PAC crop, the surfaces of the plots linked through
            // PlotPAC, limited to the domain, the harvest year and PAC plots. The farm condition
            // must be added before the GROUP BY that follows.
            try
            {
                // Query building
                query = @"DECLARE @TableCropSurface TABLE 
								(PACCropId uniqueidentifier, Surface decimal(18,7)) 
							    INSERT INTO @TableCropSurface (PACCropId, Surface) 
								(
									SELECT 
                                            PV.PACCrop.Id,
                                            SUM(PV.Plot.Surface)
                                                                                       
									FROM
											PV.Plot
                                            INNER JOIN PV.PlotPAC ON (PV.PlotPAC.PlotPACId = PV.Plot.Id AND PV.PlotPAC.DomainId = PV.Plot.DomainId)
                                            INNER JOIN PV.PACCrop ON PV.PACCrop.Id = PV.PlotPAC.PACCropId  
									WHERE
											PV.Plot.DomainId = @DomainId
											AND
											PV.Plot.HarvestYearId = @HarvestYearId
											AND
											PV.Plot.PVPlotKindId = @PVPlotKindId";
                if (!GuidHelper.IsNullOrEmpty(farmId))
                {
                    query += " AND PV.Plot.FarmId = @FarmId ";
                }
                query += " GROUP BY PV.PACCrop.Id ) ";

                // GetResourceString supplies the localised category name column aliased
                // CATEGORIE_SURF_AGRICOLE. The LEFT JOIN to the table variable keeps crops with no
                // matching plot, whose SURFACE_TOTALE is then NULL rather than 0.
                query += @"SELECT
                                    PV.PACCrop.Id      as IDT,
									PV.PACCrop.Name    as NOM,
                                    PV.PACCrop.Code    as CODE," + SqlQueryService.GetResourceString("PV_System.AgriculturalSurfaceCategory.NameResourceId", "CATEGORIE_SURF_AGRICOLE") + @",
                                    PV_System.AgriculturalSurfaceCategory.Code as CODE_CATEGORIE_SURF_AGRICOLE,
                                    PV.DiversityGroupingCrop.Name   as CULTURE_REGROUPEMENT,
                                    TableCropSurface.Surface    as SURFACE_TOTALE
                             FROM
									PV.PACCrop
                                    LEFT OUTER JOIN PV.DiversityGroupingCrop ON PV.DiversityGroupingCrop.Id = PV.PACCrop.DiversityGroupingCropId
                                    LEFT OUTER JOIN PV_System.AgriculturalSurfaceCategory ON PV_System.AgriculturalSurfaceCategory.Id = PV.PACCrop.AgriculturalSurfaceCategoryId
                                    LEFT OUTER JOIN @TableCropSurface TableCropSurface ON (TableCropSurface.PACCropId = PV.PACCrop.Id)
                             WHERE
                                    ";
                    // With no ids the condition becomes Id IS NULL rather than being dropped, so
                    // the result is narrowed to crops with a NULL Id instead of listing every
                    // crop. The @PACCropIds parameter is then neither written nor added.
                    if (PACCropIds != null && PACCropIds.Any())
                    {
                        query += " PV.PACCrop.Id IN (SELECT Id FROM @PACCropIds) ";
                    }
                    else
                    {
                        query += " PV.PACCrop.Id IS NULL ";
                    }
                    query += orderBy;

				command = myConnect.CreateSqlCommand(query);
				command.Parameters.Clear();
				command.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
                command.Parameters.Add(SqlQueryService.CreateGuidParameter("@HarvestYearId", harvestYearId));
                // Only plots of kind PlotPAC enter the surface sums.
                command.Parameters.Add(SqlQueryService.CreateIntParameter("@PVPlotKindId", (int)Lanlavik.PV.Common.Entities.PlotKind.PlotPAC));
                if (!GuidHelper.IsNullOrEmpty(farmId))
                {
                    command.Parameters.Add(SqlQueryService.CreateGuidParameter("@FarmId", farmId));
                }
                // Mirrors the test above, so the table parameter exists exactly when the SQL reads
                // it.
                if (PACCropIds != null && PACCropIds.Any())
                {
                    command.Parameters.Add(SqlQueryService.CreateGuidTableParameter("@PACCropIds", PACCropIds));
                }
                sqlReader = command.ExecuteReader(CommandBehavior.CloseConnection);
            }
            catch (SqlException sqlE)
            {
                SqlDataExceptionHandler<object> sqlExceptionHandler = new SqlDataExceptionHandler<object>();
                sqlExceptionHandler.Analyze(sqlE, businessResult);
                throw;
            }

            return sqlReader;
		}

        /// <summary>
        /// Returns the plots that share a main plot with the given plot or with any plot before it
        /// in its PreviousPlotId chain. The given plot's own harvest year and plots of kind
        /// NextUndersown are left out.
        /// </summary>
        public IDataReader LoadPlotHistory(PlotHistoryFilter filter, string orderBy, Progiciel.Data.Connect connect, BusinessResult businessResult)
		{
			// Parameters verification
			ParameterHelper.CheckNullParameter(filter, "filter");
			ParameterHelper.CheckNullParameter(filter.PlotId, "filter.PlotId");

			// Initialize BusinessResult
			if (businessResult == null)
			{
				businessResult = new BusinessResult();
			}

            // Local variables declaration
            Connect myConnect;
            string query;
            SqlCommand command;
            SqlDataReader sqlReader;
            Guid plotId = filter.PlotId;

			// Connection
			myConnect = DalHelper.GetConnectLocal(connect);
            // The recursive CTE starts at the given plot, bound as @PreviousPlotId, and steps to
            // each PreviousPlotId in turn, collecting each MainPlotId. It stops when a plot has no
            // predecessor row in the domain. For C whose predecessor is B, whose predecessor is A,
            // it collects the main plots of C, B and A. PHISTO_SEQCULT numbers rows by year
            // descending, then kind, then id, whatever order the caller asks for.
            try
            {
                // Query building
                query = @"WITH CTE_MainPlots(PreviousPlotId, MainPlotId, DomainId) 
                                        AS (
                                            SELECT 
                                                PV.Plot.PreviousPlotId,
                                                PV.Plot.MainPlotId,
                                                PV.Plot.DomainId
                                            FROM PV.Plot 
                                            WHERE PV.Plot.DomainId = @DomainId
                                            AND PV.Plot.Id = @PreviousPlotId
                                            
                                            UNION ALL

                                            SELECT
                                                Plot_1.PreviousPlotId, 
                                                Plot_1.MainPlotId,
                                                Plot_1.DomainId
                                            FROM PV.Plot AS Plot_1 
                                            INNER JOIN  CTE_MainPlots ON (CTE_MainPlots.PreviousPlotId = Plot_1.Id AND Plot_1.DomainId = CTE_MainPlots.DomainId)
                                            WHERE   Plot_1.DomainId = @DomainId
                                            )

                                        SELECT  PV.Plot.Id as PHISTO_IDT, 
                                                PV.Plot.Name as PHISTO_NOM, 
                                                PV.Plot.Code as PHISTO_CODE,
                                                PV.HarvestYear.YearId as PHISTO_CAMP,
                                                PV.Harvest.Name AS PHISTO_NOMCULT,
                                                PV.Plot.PVPlotKindId AS PHISTO_TYPE,
                                                PV.Plot.Surface PHISTO_SURF,
                                                (ROW_NUMBER() OVER(ORDER BY YearId DESC , PV.Plot.PVPlotKindId ASC , PV.Plot.Id ASC)) as PHISTO_SEQCULT,
                                                ISNULL(PV.Islet.ANCode, PV.Plot.BlockNumber) AS PHISTO_ILOT_ALPHA_CODE,
                                                PV.Plot.BloomingDate as PHISTO_DATEFLORAISON,
                                                PV.Plot.ExternalId as PHISTO_IDTEXTERNE
                                        FROM    PV.Plot  
                                            INNER JOIN  PV.HarvestYear ON (PV.Plot.HarvestYearId = PV.HarvestYear.Id AND PV.Plot.DomainId = PV.HarvestYear.DomainId)                                        
                                            LEFT OUTER JOIN  PV.Harvest ON (PV.Plot.CropId = PV.Harvest.Id AND PV.Plot.DomainId = PV.Harvest.DomainId) 
                                            LEFT OUTER JOIN PV.Islet ON (PV.Plot.DomainId = PV.Islet.DomainId AND PV.Plot.IsletId = PV.Islet.Id)
                                        WHERE   PV.Plot.MainPlotId IN (SELECT MainPlotId FROM CTE_MainPlots) 
                                                AND PV.HarvestYear.Id <> (SELECT Plot2.HarvestYearId FROM PV.Plot as Plot2 WHERE Plot2.Id = @PreviousPlotId)
                                                AND PV.Plot.PVPlotKindId <> @NextUndersown  
                                                AND PV.Plot.DomainId = @DomainId
                                        ";
                // An empty or bare-semicolon orderBy is replaced by year descending, then kind,
                // then estimated sowing date.
                if (string.IsNullOrWhiteSpace(orderBy) || orderBy == ";")
                {
                    orderBy = " ORDER BY PV.HarvestYear.YearId DESC, PV.Plot.PVPlotKindId, PV.Plot.EstimatedSowingDate;";
                }
                
                query += orderBy;

				command = myConnect.CreateSqlCommand(query);
                command.Parameters.Clear();
				command.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
				// The filter's own plot is bound as @PreviousPlotId: it is both where the
				// recursion starts and the plot whose harvest year is left out.
				command.Parameters.Add(SqlQueryService.CreateGuidParameter("@PreviousPlotId", plotId));
                command.Parameters.Add(SqlQueryService.CreateIntParameter("@NextUndersown", (int)Lanlavik.PV.Common.Entities.PlotKind.NextUndersown));
                sqlReader = command.ExecuteReader(CommandBehavior.CloseConnection);
            }
            catch (SqlException sqlE)
            {
                SqlDataExceptionHandler<object> sqlExceptionHandler = new SqlDataExceptionHandler<object>();
                sqlExceptionHandler.Analyze(sqlE, businessResult);
                throw;
            }

            return sqlReader;
        }

        /// <summary>
        /// Returns the Id and YearId of the filter's harvest years as IDT and LIBELLE.
        /// </summary>
        public IDataReader LoadHarvestYear(HarvestYearPrintingFilter filter, string orderBy, Progiciel.Data.Connect connect, BusinessResult businessResult)
		{
			// Parameters verification
			ParameterHelper.CheckNullParameter(filter, "filter");

            // Local variables declaration
            Connect myConnect;
            string query;
            SqlCommand command;
            SqlDataReader sqlReader;
            List<Guid> HarvestYearIds = null;

			// Initialize BusinessResult
			if (businessResult == null)
            {
                businessResult = new BusinessResult();
            }

			// Take parameters from filter
			if (filter.HarvestYearIds != null)
            {
                HarvestYearIds = filter.HarvestYearIds;
            }

			// Connection
			myConnect = DalHelper.GetConnectLocal(connect);
			try
			{
				// Query building
				query = @"SELECT
								PV.HarvestYear.Id                 AS IDT,
								PV.HarvestYear.YearId             AS LIBELLE
							FROM
								PV.HarvestYear 
							WHERE
								PV.HarvestYear.DomainId = @DomainId ";
				// A null or empty id list yields Id IS NULL instead of dropping the condition. The
				// table parameter is added only when the SQL reads it.
				if (HarvestYearIds != null && HarvestYearIds.Count > 0)
                {
                    query += " AND PV.HarvestYear.Id IN (SELECT Id FROM @HarvestYearIds) ";
                }
                else
                {
                    query += " AND PV.HarvestYear.Id IS NULL ";
                }
                query += orderBy;

				command = myConnect.CreateSqlCommand(query);
				command.Parameters.Clear();
				command.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
				if (HarvestYearIds != null && HarvestYearIds.Count > 0)
				{
					command.Parameters.Add(SqlQueryService.CreateGuidTableParameter("@HarvestYearIds", HarvestYearIds));
				}
				sqlReader = command.ExecuteReader(CommandBehavior.CloseConnection);
			}
			catch (SqlException sqlE)
			{
				SqlDataExceptionHandler<object> sqlExceptionHandler = new SqlDataExceptionHandler<object>();
				sqlExceptionHandler.Analyze(sqlE, businessResult);
				throw;
			}

			return sqlReader;
        }

        /// <summary>
        /// Returns the islets of the domain with their farm, city, department, map object and PAC
        /// fields. The INNER JOINs to Third and Farm leave out islets whose FarmId has no row in
        /// either table.
        /// </summary>
        public IDataReader LoadIslet(IsletPrintingFilter filter, string orderBy, Progiciel.Data.Connect connect, BusinessResult businessResult)
        {
			// Parameters verification
			ParameterHelper.CheckNullParameter(filter, "filter");

            // Local variables declaration
            Connect myConnect;
            string query;
            SqlCommand command;
            SqlDataReader sqlReader;
            List<Guid> IsletIds = null;

			// Initialize BusinessResult
			if (businessResult == null)
            {
                businessResult = new BusinessResult();
            }

			// Take parameters from filter
			if (filter.IsletIds != null)
            {
                IsletIds = filter.IsletIds;
            }

			// Connection
			myConnect = DalHelper.GetConnectLocal(connect);
            try
            {
                // Query building
                query = @"SELECT
								PV.Islet.Id                 AS ILOT_IDT,
								PV.Islet.Code               AS ILOT_NUM,
								PV.Islet.PlanSurface        AS ILOT_SURFACE_PLAN_M2,
								PV.City.Name                AS ILOT_COMMUNE,
								PV.Islet.FarmId             AS ILOT_EXPLOIT_IDT,
                                PV.Third.Name               AS EXPLOIT_RAISONSOCIALE,
                                PV.Farm.PACIdentification   AS EXPLOIT_NUMPACAGE,
								PV.City.Code                AS ILOT_COMMUNE_INSEE,
								PV.MapObject.Id             AS ILOT_IDT_GEOMETRIE,
                                PV.RegionLevel2.Code        AS ILOT_DPT_NUM,
                                PV.Islet.PVIsletKindId AS ILOT_TYPE,
								PV.Islet.PACReferenceIsletNumber AS PAC_REF,
                                PV.Islet.IsModifiedToExportOnTelepac        AS ILOT_AEXPORTERTELEPAC,                                
                                PV.Islet.PACMotivationJustification         AS ILOT_PAC_JUSTIFICATION_OPERATION,
                                PV_System.IsletPACMotivation.TelePACCode    AS ILOT_PAC_CODETELEPAC
							FROM
								PV.Islet 
                                INNER JOIN PV.Third ON PV.Third.Id = PV.Islet.FarmId AND PV.Third.DomainId = PV.Islet.DomainId
                                INNER JOIN PV.Farm ON PV.Farm.FarmId = PV.Islet.FarmId AND PV.Farm.DomainId = PV.Islet.DomainId
                                LEFT OUTER JOIN PV_System.IsletPACMotivation ON PV_System.IsletPACMotivation.Id = PV.Islet.IsletPACMotivationId
								LEFT OUTER JOIN PV.City ON PV.City.Id = PV.Islet.CityId
                                LEFT OUTER JOIN PV.RegionLevel2 ON PV.City.RegionLevel2LocationId = PV.RegionLevel2.LocationId 
								LEFT OUTER JOIN PV.MapObject ON (PV.MapObject.Id = PV.Islet.MapObjectId AND PV.MapObject.DomainId = PV.Islet.DomainId) 
							WHERE
								PV.Islet.DomainId = @DomainId ";
				// Unlike LoadPACCrop and LoadHarvestYear, a null or empty id list here drops the
				// id condition, so every islet of the domain is returned.
				if (IsletIds != null && IsletIds.Count > 0)
				{
					query += " AND PV.Islet.Id IN (SELECT Id FROM @IsletIds) ";
				}
                // When IsTraceExcluded is set, islets whose PVIsletKindId is 2 are left out;
                // otherwise every kind is kept.
                if (filter.IsTraceExcluded)
                {
                    query += " AND PV.Islet.PVIsletKindId <> 2 ";
                }
				query += orderBy;

				command = myConnect.CreateSqlCommand(query);
				command.Parameters.Clear();
				command.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
				if (IsletIds != null && IsletIds.Count > 0)
				{
					command.Parameters.Add(SqlQueryService.CreateGuidTableParameter("@IsletIds", IsletIds));
				}
				// With CloseConnection, the caller must dispose the reader to release the
				// connection.
				sqlReader = command.ExecuteReader(CommandBehavior.CloseConnection);
            }
            catch (SqlException sqlE)
            {
                SqlDataExceptionHandler<object> sqlExceptionHandler = new SqlDataExceptionHandler<object>();
                sqlExceptionHandler.Analyze(sqlE, businessResult);
                throw;
            }

			return sqlReader;
		}
    }
}
