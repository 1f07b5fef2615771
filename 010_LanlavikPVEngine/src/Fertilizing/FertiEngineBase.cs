/*
 * Abstract base for the fertilization engines. Derived classes implement initialization, variable
 * loading, reference-value lookup, method selection and the calculation itself, all working on the
 * shared FertiEngineData and FertiElement. The only concrete behaviour is trace persistence: when
 * debug tracing is on, the text a trace listener captured in an in-memory stream is written as one
 * row of PV.FertiTraceData in a transaction of its own, and the listener can then be torn down.
 */
using Lanlavik.Data;
using Lanlavik.PV.Common.Fertilizing;
using Lanlavik.Progiciel.Data;
using System;
using System.Collections.Generic;
using System.Diagnostics;

namespace Lanlavik.PV.Engine.Fertilizing;

public abstract class FertiEngineBase
{
    /// <summary>
    /// Listener that writes into fertiTraceStream; nothing in this class assigns either field, so
    /// both must be set before SaveFertiTrace runs with FertiDebug true.
    /// </summary>
    protected TextWriterTraceListener fertiEngineListener;
    protected System.IO.MemoryStream fertiTraceStream;
    protected static readonly string outputDebugStringCategory = "#Fumure";

    protected bool FertiDebug { get; set; }

    public FertiEngineData FertiEngineData { get; set; }

    public FertiElements FertiElement { get; set; }

    /// <summary>
    /// Méthode de calcul de la fumure
    /// </summary>
    public abstract void Calc(Guid fertiPlotId, FertiElements fertiElement, FertiEngineData fertiEngineData,
        List<string> fertiVariables = null);

    public abstract FertiMethod GetFertiMethod(FertiMainFormulaParameters fertiMainFormulaParameters, Connect connect = null);

    /// <summary>
    /// Get Method
    /// </summary>
    public abstract void GetReferenceValue(string fertiVariableCode, FertiEngineData fertiEngineData);

    public abstract void Initialize(FertiEngineData fertiEngineData, FertiElements fertiElement);

    /// <summary>
    /// Méthode de mise à jour des variables pour les Cultures Récoltés et les objectifs ( Rendements et Protéines)
    /// </summary>
    public abstract void GetFertiVariable(FertiEngineData fertiEngineData, FertiElements fertiElement,
        List<string> fertiVariables);

    /// <summary>
    /// Save précédent Trace dans FertiTraceData
    /// </summary>
    public void SaveFertiTrace(bool disposeFertiTrace)
    {
        string requeteSQL = string.Empty;

        // With debug off the method does nothing, not even the requested disposal.
        if (FertiDebug)
        {
            // A closed stream reports CanRead false, which skips the insert; the disposal branch
            // below is still reached.
            if (fertiTraceStream.CanRead)
            {
                // Flush pushes any text still buffered by the listener into the stream, so ToArray
                // below sees the whole trace.
                fertiEngineListener.Flush();
                fertiTraceStream.Position = 0;

                // Pour sauvegarder les traces indépendamment de la transaction encours
                using (var scope = Lanlavik.Data.TransactionScopeHelper.GetNewTransactionScope(
                           System.Transactions.TransactionScopeOption.RequiresNew))
                {
                    // Collects violations raised while resolving the current third; any violation
                    // leaves the scope uncompleted, so the insert is rolled back.
                    var businessResult = new BusinessResult();
                    using (var connect = new Connect())
                    {
                        connect.Open();
                        requeteSQL =
                        @"INSERT INTO PV.FertiTraceData
                                                 (  Id
                                                    ,DomainId
                                                    ,ThirdId
                                                    ,TraceData)
                                                VALUES
                                                   (@Id
                                                    ,@DomainId
                                                    ,@ThirdId
                                                    ,@TraceData)
                                                ";
                        using (var dCommand = connect.CreateSqlCommand(requeteSQL))
                        {
                            dCommand.Parameters.Clear();
                            // Each save gets a fresh Id, so repeated saves add rows instead of
                            // replacing one.
                            dCommand.Parameters.Add(Lanlavik.PV.Common.DalTools.SqlQueryService.CreateGuidParameter("@Id", Guid.NewGuid()));
                            dCommand.Parameters.Add(Lanlavik.PV.Common.DalTools.SqlQueryService.CreateDomainIdParameter());
                            dCommand.Parameters.Add(Lanlavik.PV.Common.DalTools.SqlQueryService.CreateGuidParameter("@ThirdId", Lanlavik.PV.Common.PVContextService.GetCurrentThird(connect, businessResult)));
                            // ToArray copies the whole stream contents whatever the current
                            // Position.
                            dCommand.Parameters.Add(Lanlavik.PV.Common.DalTools.SqlQueryService.CreateByteArrayParameter("@TraceData", fertiTraceStream.ToArray()));
                            dCommand.ExecuteNonQuery();
                        }
                    }
                    if (!businessResult.HasViolations())
                        scope.Complete();
                }
            }

            if (disposeFertiTrace)
            {
                DisposeFertiTrace();
            }
        }
    }

    /// <summary>
    /// Releases the stream and removes the listener from the global Trace.Listeners, so later Trace
    /// output no longer reaches it.
    /// </summary>
    private void DisposeFertiTrace()
    {
        fertiTraceStream.Dispose();
        fertiTraceStream.Close();
        fertiEngineListener.Dispose();
        System.Diagnostics.Trace.Listeners.Remove(fertiEngineListener);
        fertiEngineListener.Close();
    }
}
