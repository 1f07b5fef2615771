/*
 * Looks up farm, plot and islet identifiers for an IE (csv) import, and writes farm SIRET values
 * back to PV.Third. Each method opens its own transaction scope and connection, runs one
 * parameterised SQL statement (or one per item for the update), and returns a BusinessResult
 * instead of throwing on SQL errors. The outputs chain naturally: farm ids from GetFarmIds can
 * feed GetPlotIds or the farm-based GetIsletIds, and plot ids can feed the plot-based GetIsletIds.
 * The harvest year these queries need can come from GetCurrentHarvestYearId, which reads it from
 * the user's stored default filter settings. Most queries are also restricted to the current
 * domain id, supplied through a shared parameter helper.
 */
using System;
using System.Collections.Generic;
using System.Linq.Expressions;
using System.Transactions;
using Lanlavik;
using Lanlavik.Data;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.DalTools;
using Lanlavik.PV.Common.Export;
using Lanlavik.PV.Common.Settings;
using Lanlavik.PV.Core.Settings;

namespace Lanlavik.PV.Core.Import
{
    /// <summary>
    /// Service d'accès aux données du contexte de l'importation d'un fichier IE (format csv)
    /// </summary>
    public partial class IEDalService
    {
        /// <summary>
        /// Récupérèr les Ids des exploitations associées aux champs passés en paramètre
        /// </summary>
        /// <param name="fieldIds">Ids des champs</param>
        /// <param name="farmCount">[out] Nombre d'exploitations</param>
        /// <returns>Ids des exploitations</returns>
        public static BusinessResult<List<Guid>> GetFarmIds(List<Guid> fieldIds, out int farmCount)
        {
            // A null list is rejected here before any connection is opened. An empty list is
            // valid: the table parameter has no rows, so Value becomes an empty list and farmCount
            // stays 0.
            ParameterHelper.CheckNullParameter(fieldIds, "fieldIds");

            BusinessResult<List<Guid>> result = new BusinessResult<List<Guid>>();

            // An out parameter must be assigned on every path, including the SqlException path, so
            // it starts at zero before any work.
            farmCount = 0;

            using (TransactionScope ts = TransactionScopeHelper.GetNewTransactionScope())
            {
                using (Lanlavik.Progiciel.Data.Connect connect = new Lanlavik.Progiciel.Data.Connect())
                {
                    try
                    {
                        connect.Open();

                        // GROUP BY returns each farm once. For example, plots A and B on farm F1
                        // plus plot C on farm F2 give two rows, F1 and F2.
                        string sqlSelect = @"SELECT      PV.Plot.FarmId 
                                            FROM        PV.Plot 
                                            WHERE       PV.Plot.Id IN (SELECT Id FROM @PlotIds) 
                                            GROUP BY    PV.Plot.FarmId 
                                           ";

                        using (Microsoft.Data.SqlClient.SqlCommand cmd = connect.CreateSqlCommand(sqlSelect))
                        {
                            cmd.Parameters.Clear();
                            cmd.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
                            // The field ids travel as a table-valued parameter read by the IN
                            // subquery, so the SQL text is the same whatever the list size.
                            cmd.Parameters.Add(SqlQueryService.CreateGuidTableParameter("@PlotIds", fieldIds));

                            using (Microsoft.Data.SqlClient.SqlDataReader rdr = cmd.ExecuteReader())
                            {
                                List<Guid> allreadyAddedFarmIds = new List<Guid>();

                                while (rdr.Read())
                                {
                                    allreadyAddedFarmIds.Add(SqlQueryService.GetGuidFromDataReader(rdr, "FarmId"));

                                    // farmCount always ends equal to the number of ids added to
                                    // the list; with the example above it is 2.
                                    farmCount ++;
                                }

                                result.Value = allreadyAddedFarmIds;
                            }
                        }
                    }
                    catch (Microsoft.Data.SqlClient.SqlException sqlException)
                    {
                        // The SqlException is not rethrown. The handler records it on result,
                        // Value is left unset, and farmCount keeps the number of rows read before
                        // the failure.
                        new SqlDataExceptionHandler<List<Guid>>().Analyze(sqlException, result);
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// Récupère l'identifiant de la campagne courante selon les settings filter
        /// </summary>
        /// <returns>Id de la campagne courante</returns>
        public static BusinessResult<Guid> GetCurrentHarvestYearId()
        {
            BusinessResult<Guid> result = new BusinessResult<Guid>();
            
            // GetCurrentThird reports problems into a separate result. Merging it into result
            // means the caller sees those errors alongside the harvest year value.
            BusinessResult factory = new BusinessResult();   
            Guid thirdId = PVContextService.GetCurrentThird(null, factory);
            result.Merge(factory);
            int domainId = Progiciel.ServiceModel.ServiceContext.Current.DomainId;
            // Settings are loaded at user level for the current third and domain. factory is
            // reused as the out result and merged again. The loaded object is cast with as, and
            // its HarvestYearId becomes the returned value.
            DefaultFilterSettings filter = new DefaultFilterSettingsDalService().LoadDataBaseSettings(PVContextLevel.user, thirdId, domainId, null, out factory) as DefaultFilterSettings;
            result.Merge(factory);
            result.Value = filter.HarvestYearId;
              
            return result;
        }

        /// <summary>
        /// Retourner les ids des parcelles
        /// </summary>
        /// <param name="farmIds">Ids des exploitations</param>
        /// <param name="harvestYearId">Id de l'année de récolte</param>
        /// <param name="oADFertilizingId">Id du fertilisant courant</param>
        /// <returns>Ids des parcelles</returns>
        public static BusinessResult<List<Guid>> GetPlotIds(List<Guid> farmIds, Guid harvestYearId, Guid oADFertilizingId)
        {
            ParameterHelper.CheckNullParameter(farmIds, "farmIds");
            ParameterHelper.CheckNullParameter(harvestYearId, "harvestYearId");

            BusinessResult<List<Guid>> result = new BusinessResult<List<Guid>>();

            using (TransactionScope ts = TransactionScopeHelper.GetNewTransactionScope())
            {
                using (Lanlavik.Progiciel.Data.Connect connect = new Lanlavik.Progiciel.Data.Connect())
                {
                    try
                    {
                        connect.Open();

                        // The PV.Third join supplies the farm name used for ordering. It keeps
                        // only plots whose farm has a Third row with the same id and domain. The
                        // left joins keep plots that have no fertilizing rows, unless the OAD
                        // filter below is added.
                        string sqlSelect = @"SELECT     PV.Plot.Id 
                                             FROM       PV.Plot 
                                             INNER JOIN @FarmIds F ON (PV.Plot.FarmId = F.Id) 
                                             INNER JOIN PV.Third ON (PV.Third.Id = PV.Plot.FarmId AND PV.Third.DomainId = PV.Plot.DomainId)
                                             LEFT OUTER JOIN PV.FertiPlot On PV.FertiPlot.PlotId = PV.Plot.Id
                                             LEFT OUTER JOIN PV.FertiPlotOAD On PV.FertiPlot.FertiPlotOADId = PV.FertiPlotOAD.Id 
                                             WHERE      PV.Plot.DomainId = @DomainId 
                                               AND      PV.Plot.HarvestYearId = @HarvestYearId 
                                            ";

                        // An empty or null fertilizing id means no filter. When an id is given,
                        // the condition on PV.FertiPlotOAD excludes the null rows produced by the
                        // left joins. Only plots linked through FertiPlot to a FertiPlotOAD with
                        // that OADFertilizingId remain.
                        if (!GuidHelper.IsNullOrEmpty(oADFertilizingId))
                        {
                            sqlSelect = sqlSelect + " AND PV.FertiPlotOAD.OADFertilizingId = @OADFertilizingId";
                        }

                        // ORDER BY is appended after the optional condition so it stays the last
                        // clause. Rows are sorted by farm name, then plot name, main plot and plot
                        // kind.
                        sqlSelect = sqlSelect + " ORDER BY PV.Third.Name, PV.Plot.Name, PV.Plot.MainPlotId, PV.Plot.PVPlotKindId";

                        using (Microsoft.Data.SqlClient.SqlCommand cmd = connect.CreateSqlCommand(sqlSelect))
                        {
                            cmd.Parameters.Clear();
                            cmd.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
                            cmd.Parameters.Add(SqlQueryService.CreateGuidTableParameter("@FarmIds", farmIds));
                            cmd.Parameters.Add(SqlQueryService.CreateGuidParameter("@HarvestYearId", harvestYearId));

                            // This test must stay identical to the one that appended the condition
                            // above. Otherwise the command would either reference an undeclared
                            // @OADFertilizingId or carry an unused parameter.
                            if (!GuidHelper.IsNullOrEmpty(oADFertilizingId))
                            {
                                cmd.Parameters.Add(SqlQueryService.CreateGuidParameter("@OADFertilizingId", oADFertilizingId));
                            }

                            using (Microsoft.Data.SqlClient.SqlDataReader rdr = cmd.ExecuteReader())
                            {
                                // Ids are copied in query order, one per result row, with no
                                // de-duplication here. A plot joined to several FertiPlot or
                                // FertiPlotOAD rows yields one entry per matching row.
                                List<Guid> plotIds = new List<Guid>();

                                while (rdr.Read())
                                {
                                    plotIds.Add(SqlQueryService.GetGuidFromDataReader(rdr, "Id"));
                                }

                                result.Value = plotIds;
                            }
                        }
                    }
                    catch (Microsoft.Data.SqlClient.SqlException sqlException)
                    {
                        // As in the other readers, a SQL error is recorded on result and Value
                        // stays unset.
                        new SqlDataExceptionHandler<List<Guid>>().Analyze(sqlException, result);
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// Récupérer les ids des ilots associés aux plots passés en paramètres
        /// </summary>
        /// <param name="plotIds">Ids des plots desquels on va chercher les ilots associés</param>
        /// <param name="isletCount">[out] Nombre d'ilots</param>
        /// <returns>Ids des ilots</returns>
        public static BusinessResult<List<Guid>> GetIsletIds(List<Guid> plotIds, out int isletCount)
        {
            // A null list is rejected before the connection opens. An empty list produces no rows,
            // an empty Value and isletCount 0.
            ParameterHelper.CheckNullParameter(plotIds, "plotIds");

            BusinessResult<List<Guid>> result = new BusinessResult<List<Guid>>();

            isletCount = 0;

            using (TransactionScope ts = TransactionScopeHelper.GetNewTransactionScope())
            {
                using (Lanlavik.Progiciel.Data.Connect connect = new Lanlavik.Progiciel.Data.Connect())
                {
                    try
                    {
                        connect.Open();

                        // GROUP BY returns each islet once, even when several of the given plots
                        // belong to the same islet. isletCount counts distinct islets.
                        string sqlSelect = @"SELECT         PV.Plot.IsletId 
                                             FROM           PV.Plot 
                                             INNER JOIN     @PlotIds P ON (P.Id = PV.Plot.Id)
                                             WHERE          PV.Plot.DomainId = @DomainId
                                             GROUP BY       PV.Plot.IsletId
                                            ";

                        using (Microsoft.Data.SqlClient.SqlCommand cmd = connect.CreateSqlCommand(sqlSelect))
                        {
                            cmd.Parameters.Clear();
                            cmd.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
                            // Plot ids are matched by joining the table parameter, and only plots
                            // in the current domain count. Ids not found in PV.Plot contribute
                            // nothing to the list or the count.
                            cmd.Parameters.Add(SqlQueryService.CreateGuidTableParameter("@PlotIds", plotIds));
                            using (Microsoft.Data.SqlClient.SqlDataReader rdr = cmd.ExecuteReader())
                            {
                                List<Guid> allreadyAddedIsletIds = new List<Guid>();

                                while (rdr.Read())
                                {
                                    allreadyAddedIsletIds.Add(SqlQueryService.GetGuidFromDataReader(rdr, "IsletId"));

                                    // Equals the number of entries in the list.
                                    isletCount ++;
                                }

                                result.Value = allreadyAddedIsletIds;
                            }
                        }
                    }
                    catch (Microsoft.Data.SqlClient.SqlException sqlException)
                    {
                        // The SQL error is recorded on result; isletCount keeps the number of rows
                        // read before the failure.
                        new SqlDataExceptionHandler<List<Guid>>().Analyze(sqlException, result);
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// Récupérer les ids des ilots associés aux exploitations passées en paramètres
        /// </summary>
        /// <param name="farmIds">Ids des exploitations desquelles on veut les ilots associés</param>
        /// <param name="harvestYearId">Id de l'année de récolte des ilots</param>
        /// <param name="isletCount">[out] Nombre d'ilots</param>
        /// <returns>Ids des ilots</returns>
        public static BusinessResult<List<Guid>> GetIsletIds(List<Guid> farmIds, Guid harvestYearId, out int isletCount)
        {
            ParameterHelper.CheckNullParameter(farmIds, "farmIds");
            ParameterHelper.CheckNullParameter(harvestYearId, "harvestYearId");

            BusinessResult<List<Guid>> result = new BusinessResult<List<Guid>>();

            isletCount = 0;

            using (TransactionScope ts = TransactionScopeHelper.GetNewTransactionScope())
            {
                using (Lanlavik.Progiciel.Data.Connect connect = new Lanlavik.Progiciel.Data.Connect())
                {
                    try
                    {
                        connect.Open();

                        // Unlike the plot-based overload, this reads PV.Islet directly, filtered
                        // by farm, harvest year and domain. It therefore returns a farm's islets
                        // for that year whether or not any plot refers to them.
                        string sqlSelect = @"SELECT     PV.Islet.Id 
                                             FROM       PV.Islet 
                                             WHERE      PV.Islet.FarmId IN (SELECT Id FROM @FarmIds) 
                                               AND      PV.Islet.HarvestYearId = @HarvestYearId 
                                               AND      PV.Islet.DomainId = @DomainId 
                                            ";

                        using (Microsoft.Data.SqlClient.SqlCommand cmd = connect.CreateSqlCommand(sqlSelect))
                        {
                            cmd.Parameters.Clear();
                            cmd.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
                            cmd.Parameters.Add(SqlQueryService.CreateGuidTableParameter("@FarmIds", farmIds));
                            cmd.Parameters.Add(SqlQueryService.CreateGuidParameter("@HarvestYearId", harvestYearId));

                            using (Microsoft.Data.SqlClient.SqlDataReader rdr = cmd.ExecuteReader())
                            {
                                List<Guid> isletIds = new List<Guid>();

                                while (rdr.Read())
                                {
                                    isletIds.Add(SqlQueryService.GetGuidFromDataReader(rdr, "Id"));

                                    // isletCount ends equal to the number of ids in isletIds.
                                    isletCount ++;
                                }

                                result.Value = isletIds;
                            }
                        }
                    }
                    catch (Microsoft.Data.SqlClient.SqlException sqlException)
                    {
                        // The SQL error is recorded on result and Value stays unset.
                        new SqlDataExceptionHandler<List<Guid>>().Analyze(sqlException, result);
                    }
                }
            }

            return result;
        }  

        /// <summary>
        /// Mettre à jour le siret des exploitations
        /// </summary>
        /// <param name="farmInfos">la liste des informations des exploitations</param>
        /// <returns>Le résultat</returns>
        public static BusinessResult UpdateFarmSiret(List<FarmInfoExport> farmInfos)
        {            
            BusinessResult result = new BusinessResult();

            // Unlike the reading methods, this one calls ts.Complete below, so its updates are
            // committed when the scope is disposed.
            using (TransactionScope ts = TransactionScopeHelper.GetNewTransactionScope())
            {
                using (Lanlavik.Progiciel.Data.Connect connect = new Lanlavik.Progiciel.Data.Connect())
                {
                    connect.Open();
                    
                    foreach (FarmInfoExport farmInfoExport in farmInfos)
                    {
                        // Null entries and entries with an empty Id are skipped silently, with no
                        // error added to the result.
                        if (farmInfoExport != null && !(GuidHelper.IsNullOrEmpty(farmInfoExport.Id)))
                        {
                            // The statement text is identical for every farm; a new command is
                            // created for each one with its own parameters.
                            string sqlSelect = @"UPDATE PV.Third
                                                     SET PV.Third.NationalIdentification = @Siret
                                                     WHERE PV.Third.Id = @ThirdId
                                                       AND PV.Third.DomainId = @DomainId
                                                    ";

                            try
                            {
                                using (Microsoft.Data.SqlClient.SqlCommand cmd = connect.CreateSqlCommand(sqlSelect))
                                {
                                    cmd.Parameters.Clear();
                                    cmd.Parameters.Add(SqlQueryService.CreateStringParameter("@Siret", farmInfoExport.Siret, false));
                                    cmd.Parameters.Add(SqlQueryService.CreateGuidParameter("@ThirdId", farmInfoExport.Id));
                                    cmd.Parameters.Add(SqlQueryService.CreateDomainIdParameter());

                                    // Zero affected rows means there is no PV.Third row with this
                                    // id in the current domain. An error is recorded against Siret
                                    // and the loop moves on to the next farm.
                                    if (cmd.ExecuteNonQuery() == 0)
                                    {
                                        result.AddError(() => farmInfoExport.Siret, Data.BusinessErrorKindsPV.EntityRef.NotExistError, "Common.Message.ErrorEntityNotExist");
                                    }
                                }
                            }
                            catch (Microsoft.Data.SqlClient.SqlException sqlException)
                            {
                                // After a SQL error the handler records it, and break stops the
                                // loop. Farms later in the list are not attempted.
                                new SqlDataExceptionHandler<FarmInfoExport>().Analyze(sqlException, result);
                                break;
                            }
                        }
                    }

                    // This runs after a break and after not-found errors too, so every update that
                    // succeeded is committed. For example, with three farms where the second
                    // throws, the first farm's update is committed and the third is never tried.
                    ts.Complete();
                }
            }

            return result;
        }
        #region méthodes temporaires

        /// <summary>
        /// Reads the CompanyId from the PV.CompanyLabor row whose CompanyLaborId equals the given
        /// third id, within the current domain.
        /// </summary>
        public static BusinessResult<Guid> GetCompanyId(Guid thirdId)
        {
            BusinessResult<Guid> result = new BusinessResult<Guid>();
            using (TransactionScope ts = TransactionScopeHelper.GetNewTransactionScope())
            {
                using (Progiciel.Data.Connect connect = new Progiciel.Data.Connect())
                {
                    try
                    {
                        connect.Open();

                        string sqlSelect = @" SELECT CompanyId as Id
                                                      FROM PV.CompanyLabor
                                                      WHERE PV.CompanyLabor.CompanyLaborId = @Id
                                                        AND PV.CompanyLabor.DomainId = @DomainId";

                        using (Microsoft.Data.SqlClient.SqlCommand cmd = connect.CreateSqlCommand(sqlSelect))
                        {
                            cmd.Parameters.Clear();
                            cmd.Parameters.Add(SqlQueryService.CreateGuidParameter("@Id", thirdId));
                            cmd.Parameters.Add(SqlQueryService.CreateDomainIdParameter());

                            using (Microsoft.Data.SqlClient.SqlDataReader rdr = cmd.ExecuteReader())
                            {
                                while (rdr.Read())
                                {
                                    // Only the first row is used. Returning here leaves the using
                                    // blocks, which dispose the reader, command, connection and
                                    // scope. If no row matches, Value keeps its default,
                                    // Guid.Empty.
                                    result.Value = SqlQueryService.GetGuidFromDataReader(rdr, "Id");
                                    return result;
                                }
                            }
                        }
                    }
                    catch (Microsoft.Data.SqlClient.SqlException sqlException)
                    {
                        // The SQL error is recorded on result, and Value stays Guid.Empty.
                        new SqlDataExceptionHandler<object>().Analyze(sqlException, result);
                    }
                }
            }
            return result;
        }

        /// <summary>
        /// Maps each requested action id to its FarmGroupId. Requested ids with no PV.Action row in
        /// the current domain are simply absent from the map.
        /// </summary>
        public static BusinessResult<Dictionary<Guid, Guid>> GetBDDIdForAction(List<Guid> actionIds)
        {
            BusinessResult<Dictionary<Guid, Guid>> factory = new BusinessResult<Dictionary<Guid, Guid>>();
            
            string sqlSelect = @" SELECT Action.FarmGroupId as FarmGroupId, Action.Id as ActionId
                                FROM PV.Action
                                WHERE PV.Action.Id  IN (SELECT Id FROM @Ids)
                                    AND PV.Action.DomainId = @DomainId";

            // The session is built around factory. Whether the session is completed is decided
            // from factory.IsSuccess after the read.
            using (var session = new DataAccessSession<SqlDataExceptionHandler<object>>(factory))
            {
                using (Data.SqlClient.DataAccessCommand cmd = session.CreateSqlCommand(sqlSelect))
                {
                    cmd.Parameters.Clear();
                    // Here the domain id is set explicitly through SetParam, rather than through
                    // the parameter helper used by the Connect-based methods.
                    cmd.SetParam("@DomainId", PV.Common.DalTools.SqlQueryService.GetCurrentDomainId());
                    cmd.Parameters.Add(Common.DalTools.SqlQueryService.CreateGuidTableParameter("@Ids", actionIds));
                            
                    using (Data.SqlClient.DataAccessReaderResult dr = cmd.ExecuteReader())
                    {
                        // The dictionary is created before reading, so when nothing matches the
                        // caller gets an empty map rather than a null Value.
                        factory.Value = new Dictionary<Guid, Guid>();
                        while (dr.Read())
                        {
                            // The key is ActionId and the value is FarmGroupId. Dictionary.Add
                            // throws if the same key is added twice.
                            factory.Value.Add(dr.GetValue<Guid>("ActionId"), dr.GetValue<Guid>("FarmGroupId"));
                        }
                    }
                    // The session is completed only when factory holds no errors.
                    if (factory.IsSuccess)
                    {
                        session.Complete();
                    }
                }
            }
            return factory;
        }
            
        /// <summary>
        /// Returns the CompanyId of the given farm group in the current domain. When no row
        /// matches, Value stays Guid.Empty.
        /// </summary>
        public static BusinessResult<Guid> GetCompanyIdForFarmGroup(Guid farmGroupId)
        {
            BusinessResult<Guid> factory = new BusinessResult<Guid>();
            
            string sqlSelect = @" SELECT CompanyId as Id
                                FROM PV.FarmGroup
                                WHERE PV.FarmGroup.Id = @Id
                                    AND PV.FarmGroup.DomainId = @DomainId";

            using (var session = new DataAccessSession<SqlDataExceptionHandler<object>>(factory))
            {
                using (Data.SqlClient.DataAccessCommand cmd = session.CreateSqlCommand(sqlSelect))
                {
                    cmd.Parameters.Clear();
                    cmd.SetParam("@DomainId", PV.Common.DalTools.SqlQueryService.GetCurrentDomainId());
                    cmd.SetParam("@Id", farmGroupId);
                    using (Data.SqlClient.DataAccessReaderResult dr = cmd.ExecuteReader())
                    {
                        // Only the first row is read; any further rows are ignored.
                        if (dr.Read())
                        {
                            factory.Value = dr.GetValue<Guid>("Id");
                        }
                    }
                    // As in GetBDDIdForAction, the session is completed only when the result has
                    // no errors.
                    if (factory.IsSuccess)
                    {
                        session.Complete();
                    }
                }
            }

            return factory;
        }

        #endregion
    }
}
