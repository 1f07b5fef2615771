using System;
using System.Collections.Generic;
using System.Data.SqlTypes;
using System.Globalization;
using System.Linq;
using Lanlavik.Data;
using Lanlavik.Data.SqlClient;
using Lanlavik.IC.Common;
using Lanlavik.IC.Common.Linq;
using Lanlavik.IC.Projections;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.DalTools;
using Lanlavik.PV.Common.List;
using Lanlavik.PV.Common.List.HarvestYear;
using Lanlavik.PV.Common.Parcels.Plot;
using Lanlavik.PV.Core.List;
using Lanlavik.PV.Core.Rules;
using Lanlavik.Progiciel.Data;
using Microsoft.Data.SqlClient;
using SqlClientDataAccessExceptionHandler = Lanlavik.Progiciel.Data.SqlClient.DataAccessExceptionHandler;

namespace Lanlavik.PV.Core.Parcels.Plot
{
    /// <summary>
    /// Couche d'accès aux données V6 des parcelles.
    /// </summary>
    public partial class PlotDalService
    {
        /// <summary>Construit un objet Rectangle à partir des lignes du data reader.</summary>
        /// <param name="plotIds">Ids des parcelles.</param>
        /// <param name="conn">Connexion de l'application v6.</param>
        /// <param name="br">Objet businessResult a feeder en cas les erreurs.</param>
        /// <returns>Liste de Rectangle par parcelle.</returns>
        private static List<Tuple<Guid, Rectangle2d>> GetCityBounding(IList<Guid> plotIds, ConnectBase conn, BusinessResult br)
        {
            var result = new List<Tuple<Guid, Rectangle2d>>();

            // An empty table-valued parameter would return nothing anyway; returning early avoids
            // the round trip.
            if (plotIds.Count == 0) return result;

            string sql = @"
SELECT
    PV.Plot.Id,
    PV.MapObject.Xmin, PV.MapObject.Ymin, PV.MapObject.Xmax, PV.MapObject.Ymax
FROM @PlotIds Ids
    INNER JOIN PV.Plot ON Ids.Id = PV.Plot.Id
        INNER JOIN PV.City ON PV.City.Id = PV.Plot.CityId AND PV.City.DomainId = PV.Plot.DomainId
            INNER JOIN PV.City RefCity ON RefCity.Id = PV.City.NationalCityId AND RefCity.DomainId = @LanlavikDomainId
                INNER JOIN PV.MapObject ON RefCity.DomainId = PV.MapObject.DomainId AND RefCity.MapObjectId = PV.MapObject.Id
WHERE PV.Plot.DomainId = @DomainId;
";

            using (DataAccessSession<SqlClientDataAccessExceptionHandler> session = new DataAccessSession<SqlClientDataAccessExceptionHandler>(conn, br))
            {
                using (DataAccessCommand command = session.CreateSqlCommand(sql))
                {
                    command.SetParam("@DomainId", SqlQueryService.GetCurrentDomainId());
                    command.SetParam("@LanlavikDomainId", SqlQueryService.GetLanlavikDomainId());
                    command.Parameters.Add(SqlQueryService.CreateTableParameter("@PlotIds", plotIds));
                    using (DataAccessReaderResult reader = command.ExecuteReader())
                    {
                        while (reader.Read())
                        {
                            Guid plotId = reader.GetGuidValue("Id");
                            Rectangle2d rect = new Rectangle2d
                                    {
                                        Left = reader.GetValue<double>("Xmin"),
                                        Bottom = reader.GetValue<double>("Ymin"),
                                        Right = reader.GetValue<double>("Xmax"),
                                        Top = reader.GetValue<double>("Ymax")
                                    };
                            result.Add(Tuple.Create(plotId, rect));
                        }
                    }

                    // The session completes only when no error has been recorded in br, so a
                    // failure while reading is not committed.
                    if (br.IsSuccess) session.Complete();
                }
            }

            return result;
        }

        /// <summary>
        /// Retourne un dictionnaire de centre de bounding par parcelle.
        /// </summary>
        /// <param name="plotIds">Liste des ids des parcelles.</param>
        /// <param name="connect">La connexion à la base de donnée.</param>
        /// <param name="businessResult">Le résultat du service.</param>
        /// <returns>Un dictionnaire contenant le centre de bounding pour chaque parcelle demandée.
        /// Si une parcelle est introuvable ou qu’elle a des valeurs null on considère qu’elle n’a pas de bounding, la méthode continue sans lever d’erreur pour cette parcelle.
        /// La méthode retourne le centre de bounding des parcelles, pas du bounding du shape.</returns>
        public static Dictionary<Guid, Point2d> GetBoundingCenter(List<Guid> plotIds, ConnectBase connect, BusinessResult businessResult)
        {
            businessResult ??= new BusinessResult();

            // Plot bounds are used first; only plots with no usable bounds fall back to the bounds
            // of their town's national reference entry, so each id appears at most once in the
            // list.
            var centerBoundingList = GetPlotBounding(plotIds, connect, businessResult);
            HashSet<Guid> idsDone = new HashSet<Guid>(centerBoundingList.Select(item => item.Item1));
            // GetCityBounding returns nothing for an empty list, so when every plot already has
            // bounds no query is sent.
            centerBoundingList.AddRange(GetCityBounding(plotIds.Where(id => !idsDone.Contains(id)).ToList(), connect, businessResult));

            using (TransformationCache transformCache = new TransformationCache())
            {
                Transformation forwardTransform = transformCache.Get("EPSG:3857", true, "EPSG:4326", true);

                // Despite the name, these are the centres of the rectangles, not their top-right
                // corners.
                var topRights = centerBoundingList.Select(item => item.Item2.Center()).ToPoints();

                // The centres are converted from EPSG:3857 to EPSG:4326. The result is read by
                // index in the loop below, so the transform must keep the order and count of the
                // points.
                topRights = forwardTransform.Forward(topRights);

                Dictionary<Guid, Point2d> plotCenterTopRightDic = new Dictionary<Guid, Point2d>();

                for (int i = 0; i < topRights.Count; i++)
                {
                    // Add throws if an id occurs twice, so a plot found by both lookups, or
                    // repeated in plotIds, would fail here.
                    plotCenterTopRightDic.Add(centerBoundingList[i].Item1, topRights[i]);
                }

                return plotCenterTopRightDic;
            }
        }

       /// <summary>
       /// Renvoi l'Id de la parcelle "mère" de la parcelle donnée en paramètre.
       /// Permet d'obtenir l'Id de la parcelle "Mère" des intercultures.
       /// </summary>
       /// <param name="plotId">Id de la plot</param>
       /// <param name="connect">La connexion à la base de donnée.</param>
       /// <param name="businessResult">Le résultat du service.</param>
       /// <returns>Id de la parcelle mère, ou Guid.Empty si elle est introuvable ou en cas d'erreur.</returns>
        public static Guid GetMainPlotId(Guid plotId, Connect connect, BusinessResult businessResult)
        {
            Guid plotMainId = Guid.Empty;
            // A local connection is taken when the caller gives none; the finally block releases
            // it only in that case, whichever way the method leaves.
            Connect localConnect = DalHelper.GetConnectLocal(connect);

            try
            {
                const string sql = @"
SELECT PV.Plot.MainPlotId
FROM PV.Plot
WHERE PV.Plot.Id = @PlotId
AND PV.Plot.DomainId = @DomainId";

                var command = localConnect.CreateSqlCommand(sql);
                command.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
                command.Parameters.Add(SqlQueryService.CreateGuidParameter("@PlotId", plotId));

                using (var sqlDataReader = command.ExecuteReader())
                {
                    if (sqlDataReader.Read())
                    { 
                        // A plot with no main plot, or one that is not found, leaves Guid.Empty.
                        plotMainId = SqlQueryService.GetGuidFromDataReader(sqlDataReader, "MainPlotId");
                    }
                }
            }
            catch (SqlException ex)
            {
                var sqlDataExceptionHandler = new SqlDataExceptionHandlerPlot();
                sqlDataExceptionHandler.Analyze(ex, businessResult);

                // On a SQL error the error is recorded in businessResult and Guid.Empty is
                // returned, the same value as for a plot that is not found.
                return Guid.Empty;
            }
            finally
            {
                // Nous effectuons la libération de la connexion locale
                DalHelper.DisposeConnectLocal(localConnect, connect);
            }

            return plotMainId;
        }

        /// <summary>
        /// Returns (main plot id, linked plot id) pairs for linked plots of the given kind only,
        /// sorted by main plot id. A main plot with no linked plot gives no pair.
        /// </summary>
        public static List<Tuple<Guid, Guid>> GetLinkedPlots(IReadOnlyCollection<Guid> plotIds, PVPlotKinds pvPlotKind, BusinessResult businessResult, ConnectBase connect)
        {
            List<Tuple<Guid, Guid>> ids = new List<Tuple<Guid, Guid>>();
            if (plotIds.Count == 0)
            {
                return ids;
            }

            const string sql = @"
SELECT MainPlotIds.Id AS MainPlotId, Linked.Id AS LinkedPlotId
FROM @PlotIds MainPlotIds
    INNER JOIN PV.Plot Linked ON Linked.MainPlotId = MainPlotIds.Id
    AND Linked.PVPlotKindId = @PVPlotKindId 
    AND Linked.DomainId = @DomainId
ORDER BY MainPlotIds.Id;";

            return SqlQueryService.ExecuteReader(sql, r => Tuple.Create(r.GetValue<Guid>("MainPlotId"), r.GetValue<Guid>("LinkedPlotId")), connect, businessResult, SqlQueryService.CreateDomainIdParameter(), SqlQueryService.CreateGuidTableParameter("@PlotIds", plotIds), SqlQueryService.CreateIntParameter("@PVPlotKindId", (int)pvPlotKind));
        }

        /// <summary>
        /// Renvoi la liste des parcelles qui sont sur une même interculture, 
        /// c'est à dire les parcelles qui ont le même MainPlotId.
        /// </summary>
        /// <param name="plotIds">Liste des plotIds</param>
        /// <param name="connect">La connexion à la base de donnée.</param>
        /// <returns>Les Ids de parcelles attachées, regroupés par parcelle mère</returns>
        public static BusinessResult<Dictionary<Guid, HashSet<Guid>>> GetAttachedPlots(HashSet<Guid> plotIds, ConnectBase connect)
        {
            ParameterHelper.CheckNullParameter(plotIds, nameof(plotIds));

            const string sql = @"
SELECT P.Id, P.MainPlotId
FROM PV.Plot P
WHERE P.DomainId = @DomainId AND P.MainPlotId IN (SELECT Id FROM @PlotIds);";
            BusinessResult<Dictionary<Guid, HashSet<Guid>>> businessResult = new BusinessResult<Dictionary<Guid, HashSet<Guid>>>();
            businessResult.Value = new Dictionary<Guid, HashSet<Guid>>();
            using (DataAccessSession<SqlDataExceptionHandlerPlot> session = new DataAccessSession<SqlDataExceptionHandlerPlot>(connect, businessResult))
            {
                using (var command = session.CreateSqlCommand(sql))
                {
                    command.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
                    command.Parameters.Add(SqlQueryService.CreateGuidTableParameter("@PlotIds", plotIds));
                    using (var result = command.ExecuteReader())
                    {
                        while (result.Read())
                        {
                            // Rows are grouped by main plot: the first row for a main plot creates
                            // its set, later rows add to it.
                            Guid mainPlotId = result.GetGuidFromDataReader("MainPlotId");
                            if (!businessResult.Value.ContainsKey(mainPlotId))
                            {
                                businessResult.Value.Add(mainPlotId, new HashSet<Guid>());
                            }
                            businessResult.Value[mainPlotId].Add(result.GetGuidFromDataReader("Id"));
                        }
                    }
                    session.Complete();
                }
            }

            return businessResult;
        }

        /// <summary>
        /// Renvoi la liste des parcelles qui sont sur une même interculture, 
        /// c'est à dire les parcelles qui ont le même MainPlotId,
        /// mais dont le plotId ne fait pas partie de la liste.
        /// </summary>
        /// <param name="plotIds">Liste des plotIds</param>
        /// <param name="connect">Connexion à la base de donnée</param>
        /// <param name="businessResult">Résultat de la transaction</param>
        /// <returns>Les Ids de parcelles attachées aux parcelles d'un groupe</returns>
        private static HashSet<Guid> GetDependencyPlotIds(HashSet<Guid> plotIds, ConnectBase connect, BusinessResult businessResult)
        {
            // Lists plots attached to the given main plots but not in the set itself. Returns null
            // on a SQL error, after recording it in businessResult, and an empty set when nothing
            // is found.
            ParameterHelper.CheckNullParameter(plotIds, nameof(plotIds));

            HashSet<Guid> idsPlotDependencies = null;

            const string sql = @"
SELECT PV.Plot.Id
FROM PV.Plot 
WHERE PV.Plot.MainPlotId IN (SELECT Id FROM @PlotIds) 
AND PV.Plot.Id NOT IN (SELECT Id FROM @PlotIds) 
AND PV.Plot.DomainId = @DomainId;";

            try
            {
                using (var sqlCommand = connect.CreateSqlCommand(sql))
                {
                    // Clearing the parameters first makes sure only the two below are bound to the
                    // command.
                    sqlCommand.Parameters.Clear();
                    sqlCommand.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
                    sqlCommand.Parameters.Add(SqlQueryService.CreateGuidTableParameter("@PlotIds", plotIds));
                    idsPlotDependencies = new HashSet<Guid>();

                    using (var sqlDataReader = sqlCommand.ExecuteReader())
                    {
                        while (sqlDataReader.Read())
                        {
                            idsPlotDependencies.Add(SqlQueryService.GetGuidFromDataReader(sqlDataReader, "Id"));
                        }
                    }
                    
                }
            }
            catch (SqlException ex)
            {
                var sqlDataExceptionHandler = new SqlDataExceptionHandlerPlot();
                sqlDataExceptionHandler.Analyze(ex, businessResult);

                return null;
            }

            return idsPlotDependencies;
        }

        /// <summary>Retourne un code sur la base du nouveau 
        /// système pour les cultures non articulaires (Id Edi)</summary>
        /// <param name="plotId">Id de la parcelle</param>
        /// <param name="farmId">Id de l'exploitation</param>
        /// <param name="harvestYearId">Campagne de la parcelle</param>
        /// <param name="kind">Le kind.</param>
        /// <returns>Code de la parcelle</returns>
        private static string GetNewEdiCodeNonUndersown(Guid plotId, Guid farmId, Guid harvestYearId, PVPlotKinds kind, ConnectBase conn, BusinessResult br)
        {
            // Only purely numeric codes count: NOT LIKE '%[^0-9]%' keeps out codes with any
            // non-digit before the bigint cast. The new code is the highest such code plus one,
            // for example codes 3, 7 and "A1" give 8; with no numeric code at all ISNULL makes it
            // 1.
            const string sql = @"
SELECT ISNULL(MAX(CAST(PV.Plot.Code as bigint)), 0) + 1 AS Code
FROM PV.Plot
WHERE 
    PV.Plot.DomainId = @DomainId
    AND PV.Plot.Code NOT LIKE '%[^0-9]%'
    AND PV.Plot.Id <> @Id
    AND PV.Plot.FarmId = @FarmId
    AND PV.Plot.HarvestYearId = @HarvestYearId
    AND PV.Plot.PVPlotKindId & @PVPlotKindIds != 0
";

            using (DataAccessSession<SqlDataExceptionHandlerPlot> session = new DataAccessSession<SqlDataExceptionHandlerPlot>(conn, br))
            {
                using (DataAccessCommand command = session.CreateSqlCommand(sql))
                {
                    command.SetParam("@DomainId", SqlQueryService.GetCurrentDomainId());
                    // The plot itself is left out so that re-coding an existing plot does not
                    // count its own current code.
                    command.SetParam("@Id", plotId);
                    command.SetParam("@FarmId", farmId);
                    command.SetParam("@HarvestYearId", harvestYearId);
                    // The kind filter is a bit mask tested with & in SQL: LongGrazing plots are
                    // numbered among kind 16 only, every other kind here shares one sequence
                    // across kinds 1 and 2 (mask 3).
                    command.SetParam("@PVPlotKindIds", kind == PVPlotKinds.LongGrazing ? 16 : 3);

                    using (DataAccessReaderResult r = command.ExecuteReader())
                    {
                        // An aggregate without GROUP BY always returns exactly one row, so Read is
                        // not checked here.
                        r.Read();
                        string result = string.Format(CultureInfo.InvariantCulture, "{0}", r.GetInt64(0));

                        session.Complete();

                        return result;
                    }
                }
            }

        }

        /// <summary>Retourne un code sur la base du nouveau 
        /// système pour les cultures articulaires (Id Edi)</summary>
        /// <param name="mainPlotId">Id de la parcelle mère</param>
        /// <param name="kind">Type de parcelle demandé</param>
        /// <returns>Code de la parcelle</returns>
        private static string GetNewEdiCodeUndersown(Guid mainPlotId, PVPlotKinds kind, ConnectBase conn, BusinessResult br)
        {
            const string sql = @"
SELECT PV.Plot.Code AS Code
FROM PV.Plot
WHERE PV.Plot.DomainId = @DomainId
AND PV.Plot.Id = @MainPlotId
";

            using (DataAccessSession<SqlDataExceptionHandlerPlot> session = new DataAccessSession<SqlDataExceptionHandlerPlot>(conn, br))
            {
                using (DataAccessCommand command = session.CreateSqlCommand(sql))
                {
                    command.SetParam("@DomainId", SqlQueryService.GetCurrentDomainId());
                    command.SetParam("@MainPlotId", mainPlotId);

                    using (DataAccessReaderResult r = command.ExecuteReader())
                    { 
                        // When the main plot is not found the code is an empty string; otherwise
                        // the code is derived from the main plot's code and the requested kind.
                        string result = r.Read() ? PlotRule.GetUndersownCode(r.GetString(0), (int)kind) : string.Empty;
                        session.Complete();

                        return result;
                    }
                }
            }
        }

        /// <summary>
        /// Retourne un nouveau code de parcelle conforme au système
        /// afin de faire son shéma de CRUD
        /// </summary>
        /// <param name="plot">La parcelle en cours</param>
        /// <returns>Un code en chaine de caractères</returns>
        public static string GetNewPlotCode(Lanlavik.PV.Common.Parcels.Plot.Plot plot, ConnectBase conn, BusinessResult br)
        {
            if (br == null) br = new BusinessResult();

            PVPlotKinds plotKind = (PVPlotKinds)plot.PlotCrop.PVPlotKindId;

            // Ici nous vérifions que la parcelle n'est pas une parcelle articulaire d'interculture
            if (plotKind == PVPlotKinds.Normal || plotKind == PVPlotKinds.MainMaster || plotKind == PVPlotKinds.LongGrazing)
            {
                return GetNewEdiCodeNonUndersown(plot.Id, plot.PlotDescription.FarmId, plot.PlotDescription.HarvestYearId, plotKind, conn, br);
            }
            else
            {
                return GetNewEdiCodeUndersown(plot.PlotCrop.MainPlotId, plotKind, conn, br);
            }
        }

		public static int CountFarmPlots(List<Guid> farmIds, Guid? harvestYearId, Guid? harvestYearDestination, PVPlotKinds pvPlotKinds, bool onlyPerennialAndMainPlots, BusinessResult businessResult)
        {
			ParameterHelper.CheckNullParameter(farmIds, nameof(farmIds));
			businessResult ??= new BusinessResult();

			int plotCount = 0;

			using (Connect connect = new Connect())
            {
                connect.Open();

				string sql = @"
SELECT COUNT(PV.Plot.Id)
FROM PV.Plot
LEFT OUTER JOIN PV.Crop ON (PV.Plot.CropId = PV.Crop.CropId AND PV.Crop.DomainId = PV.Plot.DomainId)
WHERE PV.Plot.DomainId = @DomainId 
AND PV.Plot.PVPlotKindId <> @Trace ";

				// With onlyPerennialAndMainPlots, perennial crops are counted whatever their kind,
				// as long as they are not destroyed before the destination season's first of
				// January; the left join keeps plots with no crop, which then only match by kind.
				if (onlyPerennialAndMainPlots)
				{
					sql += @"
AND (PV.Plot.PVPlotKindId IN (SELECT Id FROM @PVPlotKindIds)
    OR (PV.Crop.IsPerennial = 1 
        AND (PV.Plot.DestructionDate IS NULL 
            OR PV.Plot.DestructionDate >= @DestructionDate)))";
				}
				else
				{
                    sql += @"
AND PV.Plot.PVPlotKindId IN (SELECT Id FROM @PVPlotKindIds)";
				}


				// An empty farm list counts only plots with no farm, rather than every farm.
				if (farmIds.Count > 0)
                {
                    sql += "\r\nAND PV.Plot.FarmId IN (SELECT id FROM @Ids)";
                }
                else
                {
                    sql += "\r\nAND PV.Plot.FarmId IS NULL";
                }

                // Without a season every season is counted.
                if (harvestYearId.HasValue)
                {
                    sql += "\r\nAND PV.Plot.HarvestYearId = @HarvestYearId";
                }

                sql += ";";

                try
                {
                    using (var sqlCommand = connect.CreateSqlCommand(sql))
                    {
                        sqlCommand.Parameters.Clear();
                        sqlCommand.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
                        if (farmIds.Count > 0)
                        {
                            sqlCommand.Parameters.Add(SqlQueryService.CreateGuidTableParameter("@Ids", farmIds));
                        }

                        if (harvestYearId.HasValue)
                        {
                            sqlCommand.Parameters.Add(SqlQueryService.CreateGuidParameter("@HarvestYearId", harvestYearId.Value));
                        }

						if (onlyPerennialAndMainPlots)
						{
							SqlParameter param = null;
							// The destruction cut-off is the first of January of the destination
							// season's year; when that season is not given or not found the
							// parameter is null.
							if (!GuidHelper.IsNullOrEmpty(harvestYearDestination))
							{
								LookupHarvestYearFilter filter = new LookupHarvestYearFilter
								{
									LoadingLevel = LoadingLevel.Minimal,
									IdsToLoad = new HashSet<Guid>
									{
										harvestYearDestination.Value
									},
								};
								// The load result is kept apart so that businessResult stays the
								// caller's object.
								var listYear = LoadListService.LoadHarvestYears(filter, connect, out _);
								if (listYear != null && listYear.Count > 0 && listYear.First() != null)
                                {
									param = SqlQueryService.CreateDateParameter("@DestructionDate", new DateTime(listYear.First().YearId, 1, 1));
                                }

							}
							// The parameter is added even when null because the SQL text always
							// refers to it in this branch.
							if (param == null)
							{
                                param = SqlQueryService.CreateDateParameter("@DestructionDate", null);
							}

							sqlCommand.Parameters.Add(param);
						}

						// Each requested kind flag is turned into its id; MainMaster is left out
						// when only perennial and main plots are wanted.
						List<int> kinds = new List<int>();
                        if ((pvPlotKinds & PVPlotKinds.Normal) == PVPlotKinds.Normal)
                        {
                            kinds.Add(1);
                        }

                        if ((pvPlotKinds & PVPlotKinds.LongGrazing) == PVPlotKinds.LongGrazing)
                        {
							kinds.Add(16);
                        }

                        if ((pvPlotKinds & PVPlotKinds.MainMaster) == PVPlotKinds.MainMaster  && !onlyPerennialAndMainPlots)
                        {
                            kinds.Add(2);
                        }

						if ((pvPlotKinds & PVPlotKinds.FieldPreparation) == PVPlotKinds.FieldPreparation)
						{
							kinds.Add(4);
						}

						if ((pvPlotKinds & PVPlotKinds.MainOfPreparation) == PVPlotKinds.MainOfPreparation)
						{
							kinds.Add(8);
						}

						sqlCommand.Parameters.Add(SqlQueryService.CreateIntTableParameter("@PVPlotKindIds", kinds));

						// Type de parcelle a ignorer
						sqlCommand.Parameters.Add(SqlQueryService.CreateIntParameter("@Trace", (int)PVPlotKinds.LongGrazing));

                        // ExecuteScalar returns the COUNT as a boxed int; with no matching rows
                        // COUNT yields 0, never null, so the cast holds.
                        plotCount = (int)sqlCommand.ExecuteScalar();
                    }
                }
                catch (SqlException ex)
                {
                    var sqlDataExceptionHandler = new SqlDataExceptionHandlerPlot();
                    sqlDataExceptionHandler.Analyze(ex, businessResult);

                    // On a SQL error the error is recorded and 0 is returned, the same value as a
                    // farm with no plots.
                    return 0;
                }
            }

            return plotCount;
        }
    }
}
