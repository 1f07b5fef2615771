/*
 * Builds report data about actions on plots by assembling SQL text from filter flags and binding
 * only the parameters that text refers to. GetCadastralPlotOrder runs its query through
 * ReadCadastralPlotOrderDetail, which folds the sorted cadastral orders into a compact range
 * string. LoadGrassland, LoadActionPlot and LoadBlockNumberActions instead return open readers
 * created with CommandBehavior.CloseConnection, so the caller must read and dispose them to
 * release the connection. Every query is limited to the current domain through @DomainId. SQL
 * errors are recorded in the BusinessResult by SqlDataExceptionHandler and then rethrown.
 */
#region Namespaces

using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.Text;
using Lanlavik.Data;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.DalTools;
using Lanlavik.PV.Engine.Printing.DalFilters;
using Microsoft.Data.SqlClient;
using Connect = Lanlavik.Progiciel.Data.Connect;
using SqlException = Microsoft.Data.SqlClient.SqlException;

#endregion

namespace Lanlavik.PV.Engine.DataAccess
{
    public partial class DataAccessDalService
    {
        #region Static Methods

        /// <summary>
        /// Recuperation de l'ordre cadastrale pour la parcelle cadastrale ou pour l'intervention-parcelle courante
        /// </summary>
        /// <param name="filter">Filtre pour la requete</param>
        /// <param name="connectLocal">Connexion à la base</param>
        /// <returns>L'ordre cadastrale</returns>
        private static BusinessResult<CadastralPlotOrderDetail> GetCadastralPlotOrder(CadastralPlotOrderFilter filter, Connect connectLocal)
        {
            BusinessResult<CadastralPlotOrderDetail> businessResult = new BusinessResult<CadastralPlotOrderDetail>();
            // Value starts as an empty detail and is replaced by the read result once the query
            // succeeds.
            businessResult.Value = new CadastralPlotOrderDetail();
            // Both join conditions match on DomainId as well as on the id, so link rows from
            // another domain can never be paired with a cadastral plot.
            string query = @"
SELECT
	PV.CadastralPlot.CadastralOrder
FROM PV.CadastralPlot
    INNER JOIN PV.Plot_CadastralPlot ON (PV.Plot_CadastralPlot.CadastralPlotId = PV.CadastralPlot.Id AND Plot_CadastralPlot.DomainId = PV.CadastralPlot.DomainId)";
            // The action filter needs a path from cadastral plot to action: Plot, then
            // ActionSupport through SupportId, then Action. The later @ActionId, @FarmId and
            // @CropId conditions refer to these joined tables, so those conditions must stay
            // inside the same ByAction checks.
            if (filter.ByAction)
            {
                query += @" 
    INNER JOIN PV.Plot ON (PV.Plot.Id = PV.Plot_CadastralPlot.PlotId AND PV.Plot.DomainId = PV.Plot_CadastralPlot.DomainId)
    INNER JOIN PV.ActionSupport ON (PV.ActionSupport.SupportId = PV.Plot.SupportId AND PV.ActionSupport.DomainId = PV.Plot.DomainId)
	INNER JOIN PV.Action ON (PV.Action.Id = PV.ActionSupport.ActionId AND PV.Action.DomainId = PV.ActionSupport.DomainId)";
            }
            query += @" 
WHERE
	PV.CadastralPlot.DomainId = @DomainId";
            // ByPlot and ByAction are independent flags. When both are set, their conditions are
            // combined with AND.
            if (filter.ByPlot)
            {
                query += @" AND PV.Plot_CadastralPlot.PlotId = @PlotId ";
            }
            if (filter.ByAction)
            {
                query += @" AND PV.Action.Id = @ActionId ";
                // The farm condition is added only for a non-empty FarmId; an empty or null one
                // leaves farms unrestricted.
                if (!GuidHelper.IsNullOrEmpty(filter.FarmId))
                {
                    query += @" AND PV.Plot.FarmId = @FarmId ";
                }
                if (filter.ByCrop)
                {
                    // With ByCrop, an empty CropId selects plots that have no crop at all rather
                    // than any crop. IS NULL is used because a comparison with NULL never matches.
                    if (GuidHelper.IsNullOrEmpty(filter.CropId))
                    {
                        query += @" AND PV.Plot.CropId IS NULL ";
                    }
                    else
                    {
                        query += @" AND PV.Plot.CropId = @CropId ";
                    }
                }
            }
            // ReadCadastralPlotOrderDetail finds runs by comparing each value with the one before
            // it, so ascending order is required for correct ranges and for the first value to be
            // the smallest.
            query += @" ORDER BY PV.CadastralPlot.CadastralOrder ";
            SqlCommand command = (SqlCommand)connectLocal.CreateSqlCommand(query);
            command.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
            // These checks repeat the ones that built the text, so every placeholder in the query
            // gets a value. If the two sets of conditions drift apart, SQL Server will report an
            // undeclared parameter.
            if (filter.ByAction)
            {
                command.Parameters.Add(SqlQueryService.CreateGuidParameter("@ActionId", filter.ActionId));
                if (!GuidHelper.IsNullOrEmpty(filter.FarmId))
                {
                    command.Parameters.Add(SqlQueryService.CreateGuidParameter("@FarmId", filter.FarmId.Value));
                }
                if (filter.ByCrop)
                {
                    // No @CropId is bound for an empty crop, because that branch wrote IS NULL
                    // instead of a placeholder.
                    if (!GuidHelper.IsNullOrEmpty(filter.CropId))
                    {
                        command.Parameters.Add(SqlQueryService.CreateGuidParameter("@CropId", filter.CropId.Value));
                    }
                }
            }
            if (filter.ByPlot)
            {
                command.Parameters.Add(SqlQueryService.CreateGuidParameter("@PlotId", filter.PlotId));
            }
            try
            {
                businessResult.Value = ReadCadastralPlotOrderDetail(command);
            }
            catch (SqlException ex)
            {
                // The handler records the SQL failure in businessResult. The rethrow below still
                // passes the exception to the caller, so the returned result is never seen in that
                // case.
                SqlDataExceptionHandler<object> handler = new SqlDataExceptionHandler<object>();
                handler.Analyze(ex, businessResult);
                throw;
            }
            return businessResult;
        }

        /// <summary>
        /// Génère le détail des ordres cadastraux en fonction du DataReader
        /// </summary>
        /// <returns>Le détail des ordres cadastraux</returns>
        private static CadastralPlotOrderDetail ReadCadastralPlotOrderDetail(SqlCommand command)
        {
            // Defaults remain when no row is read: the order string is empty and HasCadastralPlot
            // and SmallestCadastralPlotOrder keep their initial values.
            CadastralPlotOrderDetail cadastralPlotOrderDetail = new CadastralPlotOrderDetail();
            SqlDataReader dataReader = command.ExecuteReader();
            int cadastralPlotOrder;
            // previousOrder holds the last kept value. isPartOfARange is true while a run of
            // consecutive values is open and its last value has not yet been written.
            int previousOrder = 0;
            bool isPartOfARange = false;
            StringBuilder sb = new StringBuilder();
            while (dataReader.Read())
            {
                cadastralPlotOrder = SqlQueryService.GetIntFromDataReader(dataReader, "CadastralOrder");
                // The flag is set for every row, including rows whose order is -1. A plot can
                // therefore report cadastral plots while its order string stays empty.
                cadastralPlotOrderDetail.HasCadastralPlot = 1;
                // Rows with an order of -1 are left out of the string and of the smallest value.
                if (cadastralPlotOrder != -1)
                {
                    // The first kept value starts the string. Because rows arrive sorted, it is
                    // also the smallest order.
                    if (sb.Length == 0)
                    {
                        sb.Append(cadastralPlotOrder.ToString(CultureInfo.InvariantCulture));
                        previousOrder = cadastralPlotOrder;
                        cadastralPlotOrderDetail.SmallestCadastralPlotOrder = cadastralPlotOrder;
                    }
                    else
                    {
                        // A repeated value is ignored, so duplicates neither break nor extend a
                        // run.
                        if (cadastralPlotOrder != previousOrder)
                        {
                            // A value one above the previous one only extends the run. Nothing is
                            // written until the run closes, so only its first and last values
                            // appear.
                            if (cadastralPlotOrder == previousOrder + 1)
                            {
                                isPartOfARange = true;
                            }
                            else
                            {
                                // On a gap, an open run is closed by writing its last value, and
                                // then the new value starts the next item. For example, orders 1,
                                // 2, 3, 5, 7, 8 give "1", then "-3, 5", then ", 7", and the final
                                // "-8", making "1-3, 5, 7-8".
                                if (isPartOfARange)
                                {
                                    sb.Append("-" + previousOrder.ToString(CultureInfo.InvariantCulture));
                                }
                                sb.Append(", " + cadastralPlotOrder.ToString(CultureInfo.InvariantCulture));
                                isPartOfARange = false;
                            }
                        }
                        previousOrder = cadastralPlotOrder;
                    }
                }
            }
            // A run still open after the last row is closed here; without this step, "7-8" would
            // end as just "7".
            if (isPartOfARange)
            {
                sb.Append("-" + previousOrder.ToString(CultureInfo.InvariantCulture));
            }
            cadastralPlotOrderDetail.CadastralPlotOrder = sb.ToString();
            // Only the reader is closed. It was opened without CloseConnection, so the connection
            // stays with the caller that passed connectLocal.
            dataReader.Close();
            return cadastralPlotOrderDetail;
        }
		
		/// <summary>
        /// Recupere l'herbe pature pour une liste de conseils
        /// </summary>
        /// <param name="adviceIds">La liste des ids de conseil</param>
        /// <returns>DataReader contenant l'herbe paturee</returns>
        internal static IDataReader LoadGrassland(List<Guid> adviceIds)
        {
            // A null or empty id list returns null without touching the database, so callers must
            // check for null before reading.
            if (adviceIds == null || adviceIds.Count == 0)
            {
                return null;
            }

            Connect connectLocal = DalHelper.GetConnectLocal(null);
            // The yield columns are divided by 0.1, which multiplies them by ten; a stored 7.5 is
            // returned as 75. The column aliases are the names the reader's consumer looks up.
            const string queryPattern = @"
                SELECT
					PV.GrasslandData.UGBAmount AS NBRE_TOTAL_UGB,
                    PV.GrasslandData.FeedCornSurface AS SURF_MAIS_FOURRAGE,
                    PV.GrasslandData.AverageYieldCorn / 0.1 AS RDT_MOYEN_MAIS,
                    PV.GrasslandData.OtherFeed AS AUTRES_FOURRAGES,
                    PV.GrasslandData.GrasslandSurface AS SURFACE_PRAIRIE,
                    PV.GrasslandData.OtherFeedsSurface AS SURF_AUTRES_FOURRAGES,
                    PV.GrasslandData.AverageYieldOtherFeeds / 0.1 AS RDT_MOYEN_AUTRES_FOURRAGES
                FROM
                    PV.GrasslandData
                WHERE
                    (PV.GrasslandData.DomainId = @DomainId AND PV.GrasslandData.AdviceId IN (SELECT Id FROM @AdviceIds))";
            SqlCommand command = (SqlCommand)connectLocal.CreateSqlCommand(queryPattern);
            command.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
            // The advice ids go in as one table-valued parameter matched by IN (SELECT Id FROM
            // @AdviceIds), so the query text stays the same whatever the number of ids.
            command.Parameters.Add(SqlQueryService.CreateGuidTableParameter("@AdviceIds", adviceIds));
            // With CloseConnection, disposing the returned reader also closes the connection
            // opened above.
            return command.ExecuteReader(CommandBehavior.CloseConnection);
        }
        
        /// <summary>
        /// Chargement des infos des interventions de parcelle du support (reporting chez le client)
        /// </summary>
        /// <param name="filter">Le filtre à utiliser</param>
        /// <param name="orderBy">clause de réorganisation des résultats</param>
        /// <param name="connect">la connexion par défaut</param>
        /// <param name="businessResult">Le resultat de la methode</param>
        ///<returns>Le datareader contenant les interventions de parcelle</returns>
        public static IDataReader LoadActionPlot(ActionPlotPrintingFilter filter, string orderBy, Connect connect, BusinessResult businessResult)
        {
            // A null filter is rejected before any SQL is built.
            ParameterHelper.CheckNullParameter(filter, "filter");
            Guid actionId = Guid.Empty;
            List<Guid> plotIds = null;
            // A replacement result created here is only used by the exception handler; the
            // caller's argument stays null.
            if (businessResult == null)
            {
                businessResult = new BusinessResult();
            }
            // A null ActionId leaves Guid.Empty, which later means no action restriction.
            if (filter.ActionId != null)
            {
                actionId = filter.ActionId.Value;
            }
            if (filter.PlotIds != null)
            {
                plotIds = filter.PlotIds;
            }
            Connect connectlocal = DalHelper.GetConnectLocal(connect);
            try
            {
                // The two GetResourceString fragments are spliced into the select list with the
                // alias given, so the surrounding commas must stay in place. Inner joins to Plot
                // and Third keep only supports that have a plot with a matching farm third. The
                // left joins keep rows whose islet, crop, variety, city, stage, production kind or
                // status is missing, returning NULL for those columns.
                string queryPattern = @"SELECT
												PV.ActionSupport.ActionId   'INTERVPARC_INTERVIDT',
												PV.Plot.Id                  'INTERVPARC_PARCIDT',
												PV.Plot.SupportId           'INTERVPARC_SUPPORTID',
												PV.Plot.FarmId              'INTERVPARC_EXPLOITIDT',
												PV.Plot.Name                'INTERVPARC_NOMPARC',
												PV.Islet.Code               'INTERVPARC_ILOT',
                                                ISNULL(PV.Islet.ANCode, PV.Plot.BlockNumber) AS INTERVPARC_ILOT_ALPHA_CODE,
												PV.Harvest.Name             'INTERVPARC_NOMCULT',
												PV.Plot.Surface             'INTERVPARC_SURF', 
												PV.ActionSupport.WorkedSurface 'INTERVPARC_SURFTRAV',
												PV.ActionSupport.SupportOrder  'INTERVPARC_ORDRESAISIE',
												PV.City.Name                'INTERVPARC_COMMUNE',
                                                Harvest_2.Name              'INTERVPARC_NOM_VARIETE',
                                                PV.GrowthStage.Name         'INTERVPARC_NOM_STADE',
                                                PV.GrowthStage.Code         'INTERVPARC_CODE_STADE',
                                                PV.ActionSupport.Comment    'INTERVPARC_COMMENT_PARC'," + SqlQueryService.GetResourceString("PV_System.ProductionKind.NameResourceId", "INTERVPARC_TYPE_PRODUCTION") + @",
                                               
                                                PV.Plot.PlannedRotation                 AS INTERVPARC_ROTATION_PREVUE,
                                                PV.Plot.NCropNeed                       AS INTERVPARC_CACH_BESOIN_CULTURE_N,
                                                PV.Plot.NFarmLaborMineralisation        AS INTERVPARC_CACH_N_MINERALISATION_MO_SOL,
                                                PV.Plot.NGreenFertilizer                AS INTERVPARC_CACH_N_ENGRAIS_VERTS,
                                                PV.Plot.NIrrigation                     AS INTERVPARC_CACH_N_IRRIGATION,
                                                PV.Plot.SoilConservation                AS INTERVPARC_CONSERVATION_SOL,
                                                PV.Plot.PhytoPreventiveMeasure          AS INTERVPARC_MESURES_PREVENTIVES_PHYTO,
                                                PV.Plot.BloomingDate                    AS INTERVPARC_DATEFLORAISON,
                                                PV.Plot.HarvestingDate                  AS INTERVPARC_DATE_RECOLTE,
                                                PV_System.PhenologicalStage.Name        AS INTERVPARC_NOM_STADE_PHENOLOGIQUE,
                                                PV.Plot.ExternalId           'INTERVPARC_IDTEXTERNE'," + SqlQueryService.GetResourceString("PV_System.ActionStatus.NameResourceId", "INTERVPARC_LIB_STATUT") + @",
                                                PV.Third.Name                           AS INTERVPARC_NOM_EXPLOITATION
                           
							FROM
								    PV.ActionSupport
								    INNER JOIN PV.Plot  ON (PV.Plot.DomainId = PV.ActionSupport.DomainId AND PV.Plot.SupportId = PV.ActionSupport.SupportId)
                                    INNER JOIN PV.Third ON (PV.Plot.DomainId = PV.Third.DomainId AND PV.Plot.FarmId = PV.Third.Id)
                                    LEFT OUTER JOIN PV_System.PhenologicalStage ON (PV.ActionSupport.PhenologicalStageId = PV_System.PhenologicalStage.Id)
                                    LEFT OUTER JOIN PV.Islet  ON (PV.Islet.DomainId = PV.ActionSupport.DomainId AND PV.Islet.Id = PV.Plot.IsletId)
								    LEFT OUTER JOIN PV.Harvest  ON ( PV.Harvest.DomainId = PV.ActionSupport.DomainId AND PV.Harvest.Id = PV.Plot.CropId)
                                    LEFT OUTER JOIN PV.Harvest AS Harvest_2  ON (Harvest_2.DomainId = PV.Plot.DomainId AND Harvest_2.Id = PV.Plot.VarietyId)
								    LEFT OUTER JOIN PV.City  ON (PV.City.DomainId = PV.ActionSupport.DomainId AND PV.City.Id = PV.Plot.CityId)
                                    LEFT OUTER JOIN PV.GrowthStage  ON (PV.GrowthStage.DomainId = PV.ActionSupport.DomainId AND PV.GrowthStage.Id = PV.ActionSupport.GrowthStageId)
                                    LEFT OUTER JOIN PV_System.ProductionKind ON PV_System.ProductionKind.Id = PV.Plot.ProductionKindId
                                    LEFT OUTER JOIN PV.Action ON (PV.Action.DomainId = PV.ActionSupport.DomainId AND PV.Action.Id = PV.ActionSupport.ActionId)
                                    LEFT OUTER JOIN PV_System.ActionStatus ON PV_System.ActionStatus.Id = PV.Action.ActionStatusId ";
                // The domain condition is always present, so later clauses can all start with AND.
                queryPattern += " WHERE PV.ActionSupport.DomainId = @DomainId ";
                // An empty action id returns the supports of every action in the domain.
                if (!GuidHelper.IsNullOrEmpty(actionId))
                {
                    queryPattern += " AND PV.ActionSupport.ActionId = @ActionId ";
                }
                // A null or empty plot list applies no plot restriction, instead of matching
                // nothing.
                if ((plotIds != null) && (plotIds.Count > 0))
                {
                    queryPattern += " AND PV.Plot.Id IN (SELECT Id FROM @PlotIds) ";
                }
                // orderBy is appended as raw SQL after the WHERE clause. It must be empty or begin
                // with a space and a full ORDER BY clause, because any text it holds becomes part
                // of the query.
                queryPattern += orderBy;
                SqlCommand command = (SqlCommand)connectlocal.CreateSqlCommand(queryPattern);
                // Clearing leaves exactly the parameters added below, each one matching a
                // placeholder written above.
                command.Parameters.Clear();
                command.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
                if ((plotIds != null) && (plotIds.Count > 0))
                {
                    command.Parameters.Add(SqlQueryService.CreateGuidTableParameter("@PlotIds", plotIds));
                }
                if (!GuidHelper.IsNullOrEmpty(actionId))
                {
                    command.Parameters.Add(SqlQueryService.CreateGuidParameter("@ActionId", actionId));
                }

                // The connection is released when the caller closes the reader. Errors raised
                // while reading rows happen after this method has returned, outside its catch.
                return command.ExecuteReader(CommandBehavior.CloseConnection);
            }
            catch (SqlException ex)
            {
                // As in the other loaders, the error is recorded in businessResult and then
                // rethrown.
                SqlDataExceptionHandler<object> handler = new SqlDataExceptionHandler<object>();
                handler.Analyze(ex, businessResult);
                throw;
            }
        }

        /// <summary>
        /// Chargement des éléments pour l'édition d'une action de type Bloc parcellaire
        /// </summary>
        /// <param name="filter">Les critères de recherche</param>
        /// <param name="connect">OBSOLETE : Connexion chez le client</param>
        /// <param name="businessResult">Retour de méthode</param>
        /// <returns>Le datareader contenant les informations</returns>
        public IDataReader LoadBlockNumberActions(BlockNumberActionFilter filter, Connect connect, BusinessResult businessResult)
        {
            ParameterHelper.CheckNullParameter(filter, "filter");
            Guid farmerId = Guid.Empty;
            Guid harvestYearId = Guid.Empty;
            List<Guid> selectedPlotIds = null;
            if (businessResult == null)
            {
                businessResult = new BusinessResult();
            }
            // An empty selection is treated like no selection, so it never produces an empty table
            // parameter or an IN that matches nothing.
            if ((filter.SelectedPlotIds != null) && (filter.SelectedPlotIds.Count > 0))
            {
                selectedPlotIds = filter.SelectedPlotIds;
            }
            // Null or empty harvest year and farm ids stay Guid.Empty, and the matching conditions
            // below are skipped.
            if (!GuidHelper.IsNullOrEmpty(filter.HarvestYearId))
            {
                harvestYearId = filter.HarvestYearId.Value;
            }
            if (!GuidHelper.IsNullOrEmpty(filter.FarmId))
            {
                farmerId = filter.FarmId.Value;
            }
            Connect connectLocal = DalHelper.GetConnectLocal(connect);
            try
            {
                // Rows are aggregated per block number and action, so each action appears once per
                // block. For example, two plots of block 12 with surfaces 3 and 2, both worked by
                // the same action, give one row with TOT_SURF_PARCELLE 5. Only actions with an
                // operation and a status are kept, because those joins are inner, while a missing
                // motivation just leaves MOTIVATION NULL.
                string queryPattern = @"SELECT
                                PV.Plot.BlockNumber                     AS CODE_ILOT,
                                PV.Action.Id                            AS IDT_INTERV,
                                PV.Action.StartingDate                  AS DATE_DEBUT,
                                PV.Action.EndingDate                    AS DATE_FIN,
                                PV.Operation.Name                       AS NOM_OPERATION,
                                 " + SqlQueryService.GetResourceString("PV_System.ActionStatus.NameResourceId", "STATUT") + @",
                                SUM(PV.Plot.Surface)                    AS TOT_SURF_PARCELLE,
                                SUM(PV.ActionSupport.WorkedSurface)     AS TOT_SURF_TRAV,
                                PV.Motivation.Name                      AS MOTIVATION,
                                PV.Action.ActionOrder                   AS ORDRE_SAISIE,
                                PV.Action.Comment                       AS COMMENTAIRE,
                                PV.Action.MotivationComment             AS COMMENTAIRE_MOTIVATION,
                                PV.Action.StartTime                     AS HEURE_DEBUT,
                                PV.Action.FinishTime                    AS HEURE_FIN
                            FROM
                                PV.Plot
                                INNER JOIN PV.ActionSupport ON (PV.ActionSupport.SupportId = PV.Plot.SupportId AND PV.ActionSupport.DomainId = PV.Plot.DomainId)
                                INNER JOIN PV.Action ON (PV.Action.Id = PV.ActionSupport.ActionId AND PV.Action.DomainId = PV.ActionSupport.DomainId)
                                INNER JOIN PV.Operation ON (PV.Operation.DomainId = PV.Action.DomainId AND PV.Operation.Id = PV.Action.OperationId)
                                INNER JOIN PV_System.ActionStatus ON PV_System.ActionStatus.Id = PV.Action.ActionStatusId
                                LEFT OUTER JOIN PV.Motivation ON (PV.Motivation.Id = PV.Action.MotivationId AND PV.Motivation.DomainId = PV.Action.DomainId)
                            WHERE
                                PV.Plot.DomainId = @DomainId ";
                // Each optional condition here has a matching parameter block below, using the
                // same test.
                if (!GuidHelper.IsNullOrEmpty(farmerId))
                {
                    queryPattern += " AND PV.Plot.FarmId = @FarmId ";
                }
                if (!GuidHelper.IsNullOrEmpty(harvestYearId))
                {
                    queryPattern += " AND PV.Plot.HarvestYearId = @HarvestYearId ";
                }
                if (selectedPlotIds != null && selectedPlotIds.Count > 0)
                {
                    queryPattern += " AND PV.Plot.Id IN (Select Id From @PlotIds) ";
                }
                // The GROUP BY must list every non-aggregated select column. The localized status
                // is grouped through PV_System.ActionStatus.NameResourceId, the column its
                // expression is built from, so new select columns need a matching entry here.
                // Without an ORDER BY, row order is not guaranteed.
                queryPattern += " GROUP BY PV.Plot.BlockNumber, PV.Action.Id, PV.Action.StartingDate, PV.Action.EndingDate, PV.Operation.Name, PV_System.ActionStatus.NameResourceId,\r\n                                PV.Motivation.Name, PV.Action.ActionOrder, PV.Action.Comment, PV.Action.MotivationComment, PV.Action.StartTime, PV.Action.FinishTime ";
                SqlCommand command = (SqlCommand)connectLocal.CreateSqlCommand(queryPattern);
                command.Parameters.Clear();
                command.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
                if (selectedPlotIds != null && selectedPlotIds.Count > 0)
                {
                    // The plot ids are bound as a table-valued parameter, mirroring the IN (Select
                    // Id From @PlotIds) condition.
                    command.Parameters.Add(SqlQueryService.CreateGuidTableParameter("@PlotIds", selectedPlotIds));
                }
                if (!GuidHelper.IsNullOrEmpty(farmerId))
                {
                    command.Parameters.Add(SqlQueryService.CreateNullableGuidParameter("@FarmId", farmerId));
                }
                if (!GuidHelper.IsNullOrEmpty(harvestYearId))
                {
                    command.Parameters.Add(SqlQueryService.CreateGuidParameter("@HarvestYearId", harvestYearId));
                }

                // The reader owns the connection through CloseConnection, so the caller must close
                // the reader once the rows are consumed.
                return command.ExecuteReader(CommandBehavior.CloseConnection);
            }
            catch (SqlException ex)
            {
                SqlDataExceptionHandler<object> handler = new SqlDataExceptionHandler<object>();
                handler.Analyze(ex, businessResult);
                throw;
            }
        }
        #endregion
    }
}
