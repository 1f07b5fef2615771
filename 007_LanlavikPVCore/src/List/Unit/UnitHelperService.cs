using System;
using System.Collections.Generic;
using System.Data.Common;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.DalTools;
using Lanlavik.PV.Common.List.Unit;
using Lanlavik.PV.Common.Parcels;
using Lanlavik.PV.Core.List;
using System.Transactions;
using Lanlavik.Progiciel.Data;
using Microsoft.Data.SqlClient;
using Lanlavik.Data;

namespace Lanlavik.PV.Core.List.Unit
{
    /// <summary>
    /// Service pour la gestion des codes et noms des unités
    /// </summary>
    public static class UnitHelperService
    {
        #region Méthodes publiques

        /// <summary>
        /// Retourne la valeur de conversion d'une unité
        /// </summary>
        public static decimal GetConvertionValue(Guid unitId, Connect connect, BusinessResult businessResult)
        {
            // unitId is a value type; this check covers only what the helper does with such a
            // value.
            Lanlavik.PV.Common.ParameterHelper.CheckNullParameter(unitId, "unitId");

            // An unknown unit, or one outside the current or Lanlavik domain, returns zero instead
            // of failing.
            decimal convertionValue = decimal.Zero;

            // Si on ne donne pas de résultat car inutile au run time (utilisé dans SynchroSimpleClient_WinCE)
            if (businessResult == null)
            {
                // A local result lets the method run the same way when the caller does not need
                // error details.
                businessResult = new BusinessResult();
            }

            // The scope option follows the connection passed in, so the read can join the caller's
            // transaction or start its own.
            using (TransactionScope scope = Lanlavik.Data.TransactionScopeHelper.GetNewTransactionScope(DalHelper.GetTransactionScopeOption(connect)))
            {
                // Connexion en local pour contourner le problème du rollback des transactions enchâssées dû à la perte des connexions
                // en cas d'erreur. On considère que les données récupérées ici sont indépendantes du reste du traitement et n'en sont
                // donc pas impactées
                Connect connectLocal = DalHelper.GetConnectLocal(connect);

                try
                {
                    // on charge les unites selectionnees
                    using (SqlCommand commandLoad = connectLocal.CreateSqlCommand(
                        @"  SELECT Conversion
                                                                    FROM PV.Unit
                                                                    WHERE Id = @UnitId
                                                                    AND (DomainId = @DomainId OR DomainId = @LanlavikDomainId);"
                        ))
                    {
                        commandLoad.Parameters.Add(Lanlavik.PV.Common.DalTools.SqlQueryService.CreateGuidParameter("@UnitId", unitId));
                        commandLoad.Parameters.Add(Lanlavik.PV.Common.DalTools.SqlQueryService.CreateLanlavikDomainIdParameter("@LanlavikDomainId"));
                        commandLoad.Parameters.Add(Lanlavik.PV.Common.DalTools.SqlQueryService.CreateDomainIdParameter());

                        using (SqlDataReader unitsReader = commandLoad.ExecuteReader())
                        {
                            // Only the first matching row is read; if the unit exists in both
                            // domains, which one is returned depends on row order.
                            if (unitsReader.Read())
                            {
                                convertionValue = SqlQueryService.GetDecimalFromDataReader(unitsReader, "Conversion");
                            }
                        }
                    }
                }
                catch (SqlException ex)
                {
                    SqlDataExceptionHandler<Lanlavik.PV.Common.List.Unit.Unit> sqlExceptionHandleServices = new SqlDataExceptionHandler<Lanlavik.PV.Common.List.Unit.Unit>();
                    sqlExceptionHandleServices.Analyze(ex, businessResult);
                    // On a SQL error zero is returned, the same value as for a missing unit, so
                    // callers must check businessResult to tell the two apart.
                    return System.Decimal.Zero;
                }
                finally
                {
                    // Disposal goes through the helper so a connection supplied by the caller is
                    // not closed here.
                    DalHelper.DisposeConnectLocal(connectLocal, connect);
                }

                if (businessResult.IsSuccess)
                {
                    scope.Complete();
                }
            }

            // on retourne le résultat
            return convertionValue;
        }


        /// <summary>
        /// Fonction qui retourne l'unité à partir du code.
        /// </summary>
        public static Lanlavik.PV.Common.List.Unit.LookupUnit GetUnitByCode(string code, BusinessResult businessResult)
        {

            // Returns null when no unit has this code; when several match, the first one loaded
            // wins.
            LookupUnit returnedUnit = null;

            // on charge les unites
            LookupUnitFilter filter = new LookupUnitFilter();
            filter.LoadingLevel = LoadingLevel.Designation;
            filter.IdsToLoad = null;
            filter.CodeToLoad = code;
            LoadListService loadListService = new LoadListService();

            // Load errors come back through a local out value and are merged into the caller's
            // object.
            BusinessResult loadResult;
            LookupUnitCollection returnedUnitCollection = loadListService.LoadUnits(filter, out loadResult);
            if (businessResult != null && loadResult != null)
            {
                businessResult.Merge(loadResult);
            }
            if (returnedUnitCollection != null && returnedUnitCollection.Count > 0)
            {
                returnedUnit = returnedUnitCollection[0];
            }

            return returnedUnit;
        }


        /// <summary>
        /// Retourne les symboles des unités à partir des identifiants
        /// </summary>
        public static Dictionary<Guid, string> GetUnitSymbols(List<Guid> unitIds, Connect connect, BusinessResult businessResult)
        {
            Lanlavik.PV.Common.ParameterHelper.CheckNullParameter(unitIds, "unitIds");

            Dictionary<Guid, string> unitSymbolSet = new Dictionary<Guid, string>();

            string queryCommandLoad =
                    @"  SELECT PV.Unit.Id AS UnitId
                        , PV.Unit.Symbol AS UnitSymbol
                        FROM PV.Unit
                        WHERE PV.Unit.Id IN (SELECT Id FROM @UnitIds)
                        AND PV.Unit.DomainId IN (@LanlavikDomainId, @DomainId);";

            // Declared outside the try so the finally block can release it even when opening the
            // connection fails.
            Connect connectLocal = null;

            // Il faut réutiliser le mecanisme des transactions 'transparentes' 
            TransactionScopeOption transactionScopeOption = DalHelper.GetTransactionScopeOption(connect);
            using (TransactionScope scope = TransactionScopeHelper.GetNewTransactionScope(transactionScopeOption))
            {
                // Connexion en local pour contourner le problème du rollback des transactions enchâssées dû à la perte des connexions
                // en cas d'erreur. On considère que les données récupérées ici sont indépendantes du reste du traitement et n'en sont
                // donc pas impactées
                try
                {
                    connectLocal = DalHelper.GetConnectLocal(connect);
                    using (SqlCommand commandLoad = connectLocal.CreateSqlCommand(queryCommandLoad))
                    {
                        commandLoad.Parameters.Clear();
                        commandLoad.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
                        commandLoad.Parameters.Add(SqlQueryService.CreateLanlavikDomainIdParameter("@LanlavikDomainId"));
                        commandLoad.Parameters.Add(SqlQueryService.CreateGuidTableParameter("@UnitIds", unitIds));
                        using (SqlDataReader reader = commandLoad.ExecuteReader())
                        {
                            while (reader.Read())
                            {
                                // Dictionary.Add throws ArgumentException if the same Id is
                                // returned twice, which can happen when a unit matches both
                                // domains.
                                unitSymbolSet.Add(SqlQueryService.GetGuidFromDataReader(reader, "UnitId"), SqlQueryService.GetStringFromDataReader(reader, "UnitSymbol"));
                            }
                        }
                    }
                }
                catch (SqlException ex)
                {
                    SqlDataExceptionHandler<Common.List.Unit.Unit> sqlExceptionHandleServices = new SqlDataExceptionHandler<Common.List.Unit.Unit>();
                    sqlExceptionHandleServices.Analyze(ex, businessResult);
                    // On a SQL error the caller gets null instead of a partial dictionary and must
                    // read businessResult.
                    return null;
                }
                finally
                {
                    DalHelper.DisposeConnectLocal(connectLocal, connect);
                }

                scope.Complete();
            }

            // The scope is completed only after a successful read; this method only reads.
            return unitSymbolSet;
        }


        /// <summary>
        /// Retourne une unité à partir de son type
        /// </summary>
        public static Lanlavik.Data.BusinessResult<Lanlavik.PV.Common.List.Unit.Unit> GetUnit(Common.Parcels.PlotKindSurfaceUnitType unitType, ConnectBase connect)
        {
            Lanlavik.Data.BusinessResult<Lanlavik.PV.Common.List.Unit.Unit> result = new Data.BusinessResult<Common.List.Unit.Unit>();

            Data.BusinessResult businessResult;
            // The loader reports errors through its out result, which is merged so the caller gets
            // both the unit and any errors.
            Lanlavik.PV.Common.List.Unit.Unit unit = Lanlavik.PV.Common.List.Unit.LoadUnitService.LoadPlotKindSurfaceUnit(unitType, connect, out businessResult);

            result.Merge(businessResult);
            result.Value = unit;
            return result;
        }


        /// <summary>
        /// Retourne les codes des unités à partir des identifiants
        /// </summary>
        public static Lanlavik.Data.BusinessResult<Dictionary<Guid, string>> GetUnitCodes(List<Guid> unitIds, ConnectBase connect)
        {
            Lanlavik.Data.BusinessResult<Dictionary<Guid, string>> result = new Data.BusinessResult<Dictionary<Guid, string>>();


            using (DataAccessSession<Core.Action.SqlDataExceptionHandlerAction> session = new DataAccessSession<Core.Action.SqlDataExceptionHandlerAction>(connect, result))
            {
                // The unit kind must belong to the Lanlavik domain, while the unit itself may
                // belong to either domain.
                string queryCode =
                    @"SELECT Unit.Id, Unit.Code
                                FROM PV.Unit Unit
                                INNER JOIN PV_System.UnitKind UnitKind ON (Unit.UnitKindCode = UnitKind.Code)
                                WHERE Unit.Id IN (SELECT Id FROM @UnitIds)
                                AND UnitKind.DomainId = @LanlavikDomainId
                                AND Unit.DomainId IN (@LanlavikDomainId, @DomainId)";

                using (Lanlavik.Data.SqlClient.DataAccessCommand command = session.CreateSqlCommand(queryCode))
                {
                    command.Parameters.Add(SqlQueryService.CreateLanlavikDomainIdParameter("@LanlavikDomainId"));
                    command.Parameters.Add(SqlQueryService.CreateDomainIdParameter("@DomainId"));
                    command.Parameters.Add(SqlQueryService.CreateGuidTableParameter("@UnitIds", unitIds));

                    using (Lanlavik.Data.SqlClient.DataAccessReaderResult reader = command.ExecuteReader())
                    {
                        // The dictionary is created only after the query runs; if the query fails
                        // before this line, Value stays null.
                        result.Value = new Dictionary<Guid, string>();
                        while (reader.Read())
                        {
                            // A duplicate Id in the result set makes Add throw, so each unit must
                            // match only once.
                            result.Value.Add(reader.GetGuidValue("Id"), reader.GetStringValue("Code"));
                        }
                    }
                }

                // The session commits only if the read produced no error recorded in result.
                if (result.IsSuccess)
                {
                    session.Complete();
                }
            }

            return result;
        }

        #endregion
    }
}
