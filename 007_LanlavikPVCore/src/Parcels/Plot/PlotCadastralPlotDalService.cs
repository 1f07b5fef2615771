/*
 * Reads, creates and deletes rows of PV.Plot_CadastralPlot, the table linking plots to cadastral
 * plots, always restricted to the current domain id. Load joins each link with its cadastral plot
 * and returns one pair per link, keyed by plot id. It can convert surfaces from the reference unit
 * into the unit configured for worked surfaces. Creation is handed to PlotCadastralPlotAdder. Both
 * deletes run a single set-based DELETE inside a new transaction scope and turn SQL exceptions
 * into violations on a business result rather than rethrowing them.
 */
namespace Lanlavik.PV.Core.Parcels.Plot;

using System;
using System.Collections.Generic;

using Lanlavik.PV.Core.List.Unit;
using Lanlavik.PV.Core.Parcels.CadastralPlot;
using Lanlavik.PV.Common.DalTools;
using Lanlavik.PV.Common.List.Unit;
using Lanlavik.PV.Common.Parcels;
using Lanlavik.PV.Common.Parcels.CadastralPlot;
using Lanlavik.Data;
using Lanlavik.Data.SqlClient;

using Lanlavik.PV.Common;
using Lanlavik.PV.Common.Parcels.Plot;


/// <summary>
/// DataAccess sur la table asscoiative PV.Plot_CadastralPlot.
/// </summary>
public static class PlotCadastralPlotDalService
{
    /// <summary>
    /// Charge les plots cadastraux liés à une liste de parcelles.
    /// </summary>
    /// <param name="connect">Connexion base de données</param>
    /// <param name="br">résultat d'exécution de l'opération</param>
    /// <param name="plotIds">liste des identifiants de parcelles pour lesquelles on souhaite charger 
    /// les plots cadastraux</param>  
    /// <param name="conversionMode">Definit si on doit (ou non) convertir les surfaces dans l'unité courante de l'exploitant.</param>      
    /// <returns>
    /// La liste KeyValuePair composé
    ///     de l'identifiant de la parcelle et du PlotCadastralPlot lié à cette parcelle
    /// </returns>
    public static List<KeyValuePair<Guid, PlotCadastralPlot>> Load(
            ConnectBase connect,
            BusinessResult br,
            IEnumerable<Guid> plotIds,
            UnitConversionMode conversionMode)
    {
        using (DataAccessSession<SqlDataExceptionHandlerPlot> session = new DataAccessSession<SqlDataExceptionHandlerPlot>(connect, br))
        {
            List<KeyValuePair<Guid, PlotCadastralPlot>> result = new List<KeyValuePair<Guid, PlotCadastralPlot>>();
            Unit unit = null;
            // The unit is fetched once, before the query, not once per row. The same mode check
            // guards the conversion in the loop, so unit is never null there.
            if (conversionMode == UnitConversionMode.ConvertAccordingToUnit)
            {
                BusinessResult<Unit> getUnitRes = CadastralPlotDalService.GetUnit(session.Connection as Lanlavik.Progiciel.Data.Connect, PlotKindSurfaceUnitType.PlotCadastralPlotWorkedSurface);
                br.Merge(getUnitRes);

                if (getUnitRes.HasViolations())
                {
                    // If the unit cannot be obtained, the SELECT never runs. The caller gets an
                    // empty list, the violations are merged into br, and the session is disposed
                    // without Complete.
                    return result;
                }

                unit = getUnitRes.Value;
            }
            
            // The join also matches DomainId on both tables. The ORDER BY groups rows by plot id,
            // then by locality, section and plan number, so the returned list keeps that grouping
            // and order.
            using (DataAccessCommand sqlCmd = session.CreateSqlCommand(
                @"
SELECT 
    PV.Plot_CadastralPlot.PlotId,
    PV.Plot_CadastralPlot.WorkedArea,
    PV.Plot_CadastralPlot.DGCCropBeginDate,
    PV.Plot_CadastralPlot.IdentificadorCultivo,
    PV.CadastralPlot.Id,
    PV.CadastralPlot.CityId,
    PV.CadastralPlot.Locality,
    PV.CadastralPlot.Section,
    PV.CadastralPlot.PlanNumber,
    PV.CadastralPlot.Enclosure,
    PV.CadastralPlot.Surface,
    PV.CadastralPlot.CadastralOrder
FROM PV.CadastralPlot
    INNER JOIN PV.Plot_CadastralPlot ON PV.Plot_CadastralPlot.CadastralPlotId = PV.CadastralPlot.Id AND PV.Plot_CadastralPlot.DomainId = PV.CadastralPlot.DomainId
WHERE 
    PV.CadastralPlot.DomainId = @DomainId
    AND PV.Plot_CadastralPlot.PlotId IN (SELECT Id FROM @PlotIds)
ORDER BY 
    PV.Plot_CadastralPlot.PlotId, PV.CadastralPlot.Locality, PV.CadastralPlot.Section, PV.CadastralPlot.PlanNumber
"))
            {
                sqlCmd.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
                // Plot ids travel as a table-valued parameter. An empty sequence matches no rows
                // and yields an empty list.
                sqlCmd.Parameters.Add(SqlQueryService.CreateTableParameter<Guid>("@PlotIds", plotIds));

                using (DataAccessReaderResult sqlRdr = sqlCmd.ExecuteReader())
                {
                    while (sqlRdr.Read())
                    {      
                        // One row is produced per link. A plot linked to three cadastral plots
                        // gives three pairs with the same key, so callers must not treat the
                        // result as a dictionary.
                        Guid plotId = sqlRdr.GetValue<Guid>("PlotId");
                        PlotCadastralPlot plotCadastralPlot = new PlotCadastralPlot();

                        // CadastralPlot
                        plotCadastralPlot.CadastralPlot = new Lanlavik.PV.Common.Parcels.CadastralPlot.CadastralPlot();
                        plotCadastralPlot.CadastralPlot.Id = sqlRdr.GetValue<Guid>("Id");
                        // CityId is read as a Guid and stored in its string form.
                        plotCadastralPlot.CadastralPlot.CityId = sqlRdr.GetValue<Guid>("CityId").ToString();
                        plotCadastralPlot.CadastralPlot.Section = sqlRdr.GetValue<string>("Section");
                        plotCadastralPlot.CadastralPlot.PlanNumber = sqlRdr.GetValue<string>("PlanNumber");
                        // Enclosure and order are nullable. Surface and WorkedArea are read as
                        // plain decimals.
                        plotCadastralPlot.CadastralPlot.Enclosure = sqlRdr.GetValue<int?>("Enclosure");
                        plotCadastralPlot.CadastralPlot.Order = sqlRdr.GetValue<int?>("CadastralOrder");
                        plotCadastralPlot.CadastralPlot.Surface = sqlRdr.GetValue<decimal>("Surface");
                        plotCadastralPlot.CadastralPlot.Locality = sqlRdr.GetValue<string>("Locality");
                        
                        plotCadastralPlot.WorkedArea = sqlRdr.GetValue<decimal>("WorkedArea");

                        // Conversion runs only after both raw values are read, and it overwrites
                        // them. For example, with the stored values 2 and 1.5 both pass through
                        // the same unit, so the ratio between surface and worked area is
                        // preserved.
                        if (conversionMode == UnitConversionMode.ConvertAccordingToUnit)
                        {
                            plotCadastralPlot.CadastralPlot.Surface = UnitHelper.ConvertFromReferenceUnit(unit, plotCadastralPlot.CadastralPlot.Surface).Value;
                            plotCadastralPlot.WorkedArea = UnitHelper.ConvertFromReferenceUnit(unit, plotCadastralPlot.WorkedArea).Value;
                        }

                        // A NULL crop begin date stays null instead of being defaulted.
                        plotCadastralPlot.DGCCropBeginDate = sqlRdr.GetNullableValue<DateTime>("DGCCropBeginDate");
                        plotCadastralPlot.IdentificadorCultivo = sqlRdr.GetValue<string>("IdentificadorCultivo");

                        result.Add(new KeyValuePair<Guid, PlotCadastralPlot>(plotId, plotCadastralPlot));
                    }
                }
                // The list is returned even when br has failed. In that case the session is simply
                // not completed.
                if (br.IsSuccess)
                {
                    session.Complete();
                }
            }
            return result;
        }
    }

    /// <summary>
    /// Créer les PlotCadastralPlots d'un Plot.
    /// </summary>
    /// <param name="plotCadastralPlots"> liste des PlotCadastralPlot avec les informations à ajouter.</param>
    /// <param name="plot"> parcelle avec les informations à ajouter</param>
    /// <param name="convMode">ConvertAccordingToUnit if the surfaces needs to be converted to the current exploitant's unit.</param>
    /// <returns>
    /// L'état des résultats de l'exécution
    /// </returns>
    public static BusinessResult AddPlotCadastralPlots(PlotCadastralPlotCollection plotCadastralPlots, Lanlavik.PV.Common.Parcels.Plot.Plot plot,
        UnitConversionMode convMode, Lanlavik.Progiciel.Data.Connect connect)
    {
        // A fresh result is created here, so violations already held by the caller neither block
        // the insert nor appear in the returned result.
        BusinessResult br = new BusinessResult();

        using (PlotCadastralPlotAdder adder = new PlotCadastralPlotAdder(connect, br))
        {

            adder.Insert(plotCadastralPlots, plot, convMode);
            // The returned result is read only after Flush, so it covers the flush as well as the
            // insert.
            adder.Flush();

            return adder.BusinessResult;
        }
    }

    /// <summary>
    /// Deletes every cadastral link of the given plots in the current domain. It reports problems
    /// into the caller's businessResult instead of returning a new one.
    /// </summary>
    public static void DeletePlotCadastralPlots(HashSet<Guid> plotIds, ConnectBase connect, BusinessResult businessResult)
    {
        // This check runs before the null checks, so a call made after an earlier failure does
        // nothing, even with null arguments.
        if (!businessResult.IsSuccess)
            return;
        
        ParameterHelper.CheckNullParameter(plotIds, nameof(plotIds));
        ParameterHelper.CheckNullParameter(connect, nameof(connect));

        using (var scope = TransactionScopeHelper.GetNewTransactionScope())
        {
            try
            {
                // Only the association rows are removed. The cadastral plots themselves are not
                // touched by this statement.
                var sqlDelete=@"DELETE PV.Plot_CadastralPlot 
                                                            FROM PV.Plot_CadastralPlot 
        								WHERE PV.Plot_CadastralPlot.PlotId IN (SELECT Id FROM @plotIds)
		        							AND DomainId = @DomainId;";

                using (var cmd = connect.CreateSqlCommand(sqlDelete))
                {
                    cmd.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
                    cmd.Parameters.Add(SqlQueryService.CreateGuidTableParameter("@plotIds", plotIds));

                    cmd.ExecuteNonQuery();
                }

                // When the scope is disposed without Complete, the transaction rolls back. This
                // happens on violations and whenever the catch below is taken.
                if (!businessResult.HasViolations())
                {
                    scope.Complete();
                }
            }
            catch (Microsoft.Data.SqlClient.SqlException ex)
            {
                // The SQL exception is recorded as violations in businessResult rather than
                // propagated. The caller must inspect the result to learn that nothing was
                // deleted.
                new SqlDataExceptionHandlerPlot().Analyze(ex, businessResult);
            }
        }
    }
    
    /// <summary>
    /// Delete les PlotCadastralPlots d'un Plot du CadastralPlotId
    /// </summary>
    /// <param name="cadastralPlotIds">liste des identifiants Parcelle cadastrale auquel on souhaite supprimé le lien associé avec une parcelle</param>
    /// <param name="connect">Connexion base de données</param>
    public static BusinessResult DeletePlotCadastralPlotsFromCadastralPlotId(List<Guid> cadastralPlotIds, ConnectBase connect)
    {
        // These checks run before any transaction is opened. Unlike DeletePlotCadastralPlots, this
        // method has no early exit on a prior failure.
        ParameterHelper.CheckNullParameter(cadastralPlotIds, nameof(cadastralPlotIds));
        ParameterHelper.CheckNullParameter(connect, nameof(connect));
        
        BusinessResult br=new BusinessResult();

        using (var scope = TransactionScopeHelper.GetNewTransactionScope())
        {
            try
            {
                // This mirrors the plot-based delete but filters on CadastralPlotId. It removes a
                // cadastral plot's links to every plot in the domain.
                var sqlDelete=@"DELETE PV.Plot_CadastralPlot 
                                                            FROM PV.Plot_CadastralPlot 
        								WHERE PV.Plot_CadastralPlot.CadastralPlotId IN (SELECT Id FROM @cadastralPlotIds)
		        							AND DomainId = @DomainId;";

                using (var cmd = connect.CreateSqlCommand(sqlDelete))
                {
                    cmd.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
                    cmd.Parameters.Add(SqlQueryService.CreateGuidTableParameter("@cadastralPlotIds", cadastralPlotIds));

                    cmd.ExecuteNonQuery();
                }

                if (!br.HasViolations())
                {
                    scope.Complete();
                }
            }
            catch (Microsoft.Data.SqlClient.SqlException ex)
            {
                // Because the scope is left uncompleted, any partial delete is rolled back.
                new SqlDataExceptionHandlerPlot().Analyze(ex, br);
            }
        }
        
        // The result is returned in both cases. After a SQL exception it holds the violations
        // added by the handler.
        return br;
    }
}
