namespace Lanlavik.PV.Core.Parcels.Plot;

using System.Collections.Generic;
using System;

using Lanlavik.Data;
using Lanlavik.Data.SqlClient;

using Lanlavik.PV.Common;
using Lanlavik.PV.Common.DalTools;
using Lanlavik.PV.Common.Parcels.Plot;

/// <summary>
/// Service pour la validation d'une liste de PlotCadastralPlot.
/// </summary>
public class PlotCadastralPlotRuleService
{
    #region propriétés
    /// <summary>
    /// Résultat d'execution des opérations.
    /// </summary>
    public BusinessResult BusinessResult
    {
        get;
        set;
    }

    /// <summary>
    /// Connexion à la base de données.
    /// </summary>
    public Lanlavik.Progiciel.Data.Connect Connection 
    {
        get;
        set;
    }
    #endregion

    #region Méthodes
    /// <summary>
    /// Vérifie que les PlotCadastralPlot d'un Plot sont correctes.
    /// </summary>
    /// <param name="plotCadastralPlots"> liste des PlotCadastralPlot d'un Plot</param>
    /// <param name="plot"> parcelle auquel les PlotCadastralPlot sont associés</param>       
    public void CheckPlotCadastralPlots(IEnumerable<PlotCadastralPlot> plotCadastralPlots, Plot plot)
    {
        foreach (PlotCadastralPlot plotCadastralPlot in plotCadastralPlots)
        {
            // Checks stop at the first failing link: once BusinessResult holds an error, the
            // remaining links are skipped, so at most one error is reported per call.
            if (BusinessResult.IsSuccess)
            {
                CheckPlotCadastralPlot(plotCadastralPlot,plot);
            }
        }
    }
    
    /// <summary>
    /// Vérifie que le PlotCadastralPlot est correct.
    /// </summary>
    /// <param name="plotCadastralPlot"> PlotCadastralPlot à vérifier</param>
    /// <param name="plot"> parcelle auquel le PlotCadastralPlots est associé</param>       
    private void CheckPlotCadastralPlot(PlotCadastralPlot plotCadastralPlot, Plot plot)
    {
        // The farm group comparison runs only for an existing cadastral plot, since a missing one
        // would yield a null group and a misleading mismatch error.
        CheckCadastralPlotExistence(plotCadastralPlot, plot);

        if (BusinessResult.IsSuccess)
        {
            CheckCadastralPlotFarmGroup(plotCadastralPlot, plot);
        }
    }
    
    
    /// <summary>
    /// Vérifie si le PlotCadastralPlot passé en paramètre existe en base.
    /// </summary>
    /// <param name="plotCadastralPlot"> PlotCadastralPlot association entre une parcelle et une parcelle cadastrale afin de vérifier si il existe en base</param>
    /// <param name="plot"> parcelle auquel les PlotCadastralPlots appartient</param>       
    private void CheckCadastralPlotExistence(PlotCadastralPlot plotCadastralPlot, Plot plot)
    {
        using(DataAccessSession<SqlDataExceptionHandler<object>> session = new DataAccessSession<SqlDataExceptionHandler<object>>(Connection, BusinessResult))
        {
            // The query always returns exactly one row, 1 or 0, so the scalar result is never
            // empty.
            string sqlString = 
            @"IF EXISTS (SELECT PV.CadastralPlot.Id
                                  FROM PV.CadastralPlot
                                  WHERE PV.CadastralPlot.Id = @CadastralPlotId
                                AND PV.CadastralPlot.DomainId = @DomainId
                              )
                                                    SELECT 1
                                                ELSE
                                                    SELECT 0;";

            using (var cmd = session.CreateSqlCommand(sqlString))
            {
                cmd.SetParam("@DomainId", SqlQueryService.GetCurrentDomainId());
                cmd.SetParam("@CadastralPlotId", plotCadastralPlot.CadastralPlot.Id);

                using (var rslt = cmd.ExecuteScalar())
                {
                    if (rslt.CommandResultAsInt.Value == 0)
                    {
                        // The error is attached to the plot's PlotCadastralPlots collection, not
                        // to the individual link.
                        BusinessResult.AddError(() => plot.PlotCadastralPlots,
                            BusinessErrorKindsPV.EntityRef.NotExistError,
                            Message.PlotDalFKCadastralPlot);
                    }
                }
            }

            // The session is completed even after a not-found error, since that error is a rule
            // violation and not a data access failure.
            session.Complete();
        }
    }
    

    
    /// <summary>
    /// Vérifie s'il y'a une incohérence entre la parcelle cadastrale et la parcelle
    /// pour ce qui concerne la FarmGroup associé à la parcelle cadastrale et la FarmGroup associé à la Parcelle.
    /// </summary>
    /// <param name="plotCadastralPlot"> PlotCadastralPlot association entre une parcelle et une parcelle cadastrale.</param>
    /// <param name="plot"> parcelle auquel les PlotCadastralPlots appartient</param>       
    private void CheckCadastralPlotFarmGroup(PlotCadastralPlot plotCadastralPlot, Plot plot)
    {
        Guid? cadastralPlotFarmGroupId= GetCadastralPlotFarmGroupId(plotCadastralPlot.CadastralPlot.Id);
        Guid? plotFarmGroupId=GetPlotFarmGroupId(plot.Id);

        // Nullable comparison: two nulls compare equal, so a cadastral plot and a plot that both
        // lack a row in PV.Farm pass this check; one null and one value fail it.
        if (cadastralPlotFarmGroupId!=plotFarmGroupId)
        {
            BusinessResult.AddError(() => plot.PlotCadastralPlots,
                BusinessErrorKindsPV.EntityRef.MultiUserPotentialError,
                Lanlavik.PV.Core.Parcels.CadastralPlot.Message.FarmGroupIncoherence);
        }
    }
    
    /// <summary>
    /// Récupère la FarmGroupId de la parcelle cadastrale.
    /// </summary>
    /// <param name="cadastralPlotId"> Identifiant de la parcelle cadastrale.</param>      
    /// <returns>FarmGroupId de la parcelle cadastrale passée en paramètre.</returns>
    private Guid? GetCadastralPlotFarmGroupId(Guid cadastralPlotId)
    {
        using(DataAccessSession<SqlDataExceptionHandler<object>> session = new DataAccessSession<SqlDataExceptionHandler<object>>(Connection, BusinessResult))
        {
            Guid? farmGroupId;

            // Both tables are filtered on the current domain, so a farm in another domain gives no
            // row and a null group id.
            string sqlString = 
            @"SELECT FarmGroupId
                                  FROM PV.CadastralPlot
                                  INNER JOIN PV.Farm 
                                  ON PV.Farm.FarmId = PV.CadastralPlot.FarmId
                                  WHERE PV.CadastralPlot.Id = @CadastralPlotId
                                AND PV.CadastralPlot.DomainId = @DomainId
                                AND PV.Farm.DomainId = @DomainId;";

            using (var cmd = session.CreateSqlCommand(sqlString))
            {
                cmd.SetParam("@DomainId", SqlQueryService.GetCurrentDomainId());
                cmd.SetParam("@CadastralPlotId", cadastralPlotId);

                using (var result = cmd.ExecuteScalar())
                {
                    // CommandResultAsGuid holds null when the query returns no row.
                    farmGroupId = result.CommandResultAsGuid;
                }
            }

            // The id is returned even when the session is not completed; callers compare it
            // regardless of BusinessResult.
            if (BusinessResult.IsSuccess)
            {
                session.Complete();
            }

            return farmGroupId;
        }
    }
    
    /// <summary>
    /// Récupère la FarmGroupId de la parcelle.
    /// </summary>
    /// <param name="plotId"> Identifiant de la parcelle.</param>      
    /// <returns>FarmGroupId de la parcelle passée en paramètre.</returns>
    private Guid? GetPlotFarmGroupId(Guid plotId)
    {
        using(DataAccessSession<SqlDataExceptionHandler<object>> session = new DataAccessSession<SqlDataExceptionHandler<object>>(Connection, BusinessResult))
        {
            Guid? farmGroupId;

            // Same lookup as for the cadastral plot, through the plot's FarmId, so both sides are
            // resolved the same way before comparison.
            string sqlString = 
            @"SELECT FarmGroupId
                                  FROM PV.Plot
                                  INNER JOIN PV.Farm 
                                  ON PV.Farm.FarmId = PV.Plot.FarmId
                                  WHERE PV.Plot.Id = @PlotId
                                AND PV.Plot.DomainId = @DomainId
                                AND PV.Farm.DomainId = @DomainId;";

            using (var cmd = session.CreateSqlCommand(sqlString))
            {
                cmd.SetParam("@DomainId", SqlQueryService.GetCurrentDomainId());
                cmd.SetParam("@PlotId", plotId);

                using (var result = cmd.ExecuteScalar())
                {
                    farmGroupId = result.CommandResultAsGuid;
                }
            }

            if (BusinessResult.IsSuccess)
            {
                session.Complete();
            }
            
            return farmGroupId;
        }
    }
    #endregion
}
