/*
 * Builds and runs read-only SQL for map and printing data, returning an open data reader whose
 * connection closes when the reader is closed. For a sheet's secondary objects,
 * GetSecondaryObjectNumberQuery picks the SQL by the sheet's right link level,
 * SetCommandParameters binds the values that SQL reads, and LoadSecondaryObjectsByGeometryType
 * runs it. LoadActionSupply assembles its SQL in place, adding an action condition and a
 * caller-supplied ordering. In both loaders a SqlException is first recorded into the business
 * result and then rethrown, so callers see both.
 */
using Lanlavik.Data;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.BusinessFilter;
using Lanlavik.PV.Common.DalTools;
using Lanlavik.PV.Common.Map;
using Lanlavik.PV.Common.Map.Secondary;
using Lanlavik.PV.Common.Right;
using Lanlavik.Progiciel.Data;
using Microsoft.Data.SqlClient;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;

namespace Lanlavik.PV.Engine.DataAccess
{
    public partial class DataAccessDalService
    {
        #region Methods

        #region 4450 : Map Service

        /// <summary>
        /// Loads the secondary objects of a sheet, by geometry type.
        /// </summary>
        /// <param name="filter"></param>
        /// <param name="businessResult">The business result.</param>
        public static IDataReader LoadSecondaryObjectsByGeometryType(SecondaryObjectFilter filter, BusinessResult businessResult)
        {
            // Stays null when no filter is given, so a null filter yields a null reader rather
            // than an exception.
            IDataReader result = null;

            if (filter == null)
            {
                return result;
            }

            try
            {
                var connectLocal = DalHelper.GetConnectLocal(null);

                // The query is built before the command because its text depends on the filter's
                // link level, while the parameters are the same for both levels.
                string query = GetSecondaryObjectNumberQuery(filter);

                var sqlCommand = connectLocal.CreateSqlCommand(query);

                SetCommandParameters(filter, sqlCommand);

                // CloseConnection ties the connection's lifetime to the reader, so whoever
                // receives the reader must dispose it to release the connection.
                result = sqlCommand.ExecuteReader(CommandBehavior.CloseConnection);
            }
            catch (SqlException exc)
            {
                // Only SqlException is analyzed; any other exception passes through without
                // touching businessResult.
                new SqlDataExceptionHandler<object>().Analyze(exc, businessResult);
                throw;
            }

            return result;
        }

        /// <summary>
        /// Initializes the command parameters.
        /// </summary>
        /// <param name="filter">The filter.</param>
        /// <param name="command">The command.</param>
        private static void SetCommandParameters(SecondaryObjectFilter filter, SqlCommand command)
        {
            // Clearing first means the command holds exactly the parameters bound here, even if it
            // already had some.
            command.Parameters.Clear();
            command.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
            // These kind ids become the @ObjectKindIds table that the WHERE clause of either query
            // filters on.
            var objectKindIds = new List<int>() { 1, 0, 2, 9, 12, 13 };
            command.Parameters.Add(SqlQueryService.CreateTableParameter<int>("@ObjectKindIds", objectKindIds));
            command.Parameters.Add(SqlQueryService.CreateGuidParameter("@SheetId", filter.SheetId));
            // The filter's ids become the @SecondaryObjectIds table, so only objects listed in the
            // filter can be returned.
            command.Parameters.Add(SqlQueryService.CreateGuidTableParameter("@SecondaryObjectIds", filter.Ids));
        }

        /// <summary>
        /// Get query which returns the secondary objects of the sheet
        /// </summary>
        /// <returns>returns the appropriate query</returns>
        private static string GetSecondaryObjectNumberQuery(SecondaryObjectFilter filter)
        {
            // Any link level other than Farm or Domain leaves this empty string as the returned
            // query.
            string query = string.Empty;

            switch (filter.SheetRightLinkLevel)
            {
                case RightLinkLevel.Farm:
                    // EXPLOIT_SIRET is filled only when the object's farm group holds exactly one
                    // farm; with zero or several farms it is NULL. Rows are ordered by OBK.Id, so
                    // objects of the same geometry type come out together.
                    query = @"SELECT OBK.Id as GEOMETRY_TYPE_ID,  
                              OBK.MapObjectKindId as GEOMETRY_TYPE_OBJ_SECONDAIRE, 
                              MO.BellatroWKB as WKB_OBJ_SECONDAIRE, 
                              SO.Name as NOM_OBJ_SECONDAIRE,  
                              SO.Comment as COMMENT_OBJ_SECONDAIRE, 
                              FG.Name as NOM_GROUPE_EXPLOITATION, 
                              (CASE 
                              	    WHEN (SELECT COUNT(FarmId) FROM PV.Farm WHERE FarmGroupId = SO.FarmGroupId) = 1 
                              	    THEN (SELECT TOP 1 NationalIdentification 
                              	    	  FROM PV.Farm F
                              	    	  INNER JOIN PV.Third T ON T.Id = F.FarmId
                              	    	  WHERE FarmGroupId = SO.FarmGroupId)
                              	    ELSE NULL END) AS EXPLOIT_SIRET
                              FROM PV.SecondaryObject SO
                                   INNER JOIN PV.MapObject MO ON MO.Id = SO.MapObjectId
                                   INNER JOIN PV.ObjectBusinessKind OBK ON OBK.Id = MO.ObjectBusinessKindId
                                   INNER JOIN PV.FarmGroup FG ON FG.Id = SO.FarmGroupId
                              WHERE OBK.MapObjectKindId IN (SELECT Id FROM @ObjectKindIds)
                              	   AND SO.Id IN (SELECT Id FROM @SecondaryObjectIds)
                              	   AND MO.SheetId = @SheetId
                              ORDER BY OBK.Id;";
                    break;

                case RightLinkLevel.Domain:
                    // Domain-level objects have no farm group, so the two group columns are NULL,
                    // keeping the same column names and order as the Farm query for the reader's
                    // consumers.
                    query = @"SELECT OBK.Id as GEOMETRY_TYPE_ID, 
                                     OBK.MapObjectKindId as GEOMETRY_TYPE_OBJ_SECONDAIRE,
                                     MO.BellatroWKB as WKB_OBJ_SECONDAIRE, 
                                     SO.Name as NOM_OBJ_SECONDAIRE,  
                                     SO.Comment as COMMENT_OBJ_SECONDAIRE, 
                                     NULL as NOM_GROUPE_EXPLOITATION, 
                                     NULL as EXPLOIT_SIRET
                             FROM PV.SecondaryObjectDomain SO
                                   	 INNER JOIN PV.MapObjectSecondaryDomain MO ON MO.Id = SO.MapObjectId
                                   	 INNER JOIN PV.ObjectBusinessKind OBK ON OBK.Id = MO.ObjectBusinessKindId
                             WHERE OBK.MapObjectKindId IN (SELECT Id FROM @ObjectKindIds)
                                   	 AND SO.Id IN (SELECT Id FROM @SecondaryObjectIds)
                                   	 AND MO.SheetId = @SheetId
                             ORDER BY OBK.Id;";
                    break;
            }

            return query;
        }

        #endregion 4450 : Map Service

        #region CF.ExportSupply

        public IDataReader LoadActionSupply(Lanlavik.PV.Engine.Printing.DalFilters.ActionSupplyPrintingFilter filter, string orderBy, Connect connect, BusinessResult businessResult)
        {
            // A null filter is rejected here, before any connection is opened.
            ParameterHelper.CheckNullParameter(filter, "filter");

            Connect connectLocal;
            string selectStatementActionSupport;
            SqlCommand command;
            SqlDataReader result;
            Guid actionId = Guid.Empty;

            if (businessResult == null)
            {
                // A fresh result is supplied so the exception handler always has a target, though
                // what it records is then not visible to the caller.
                businessResult = new BusinessResult();
            }

            if (filter.ActionId.HasValue)
            {
                // Without an ActionId, actionId stays Guid.Empty, and the action condition below
                // is skipped, returning every supply row of the domain.
                actionId = filter.ActionId.Value;
            }

            // Only the ordering text is screened, and only for these three sequences; anything
            // else in it reaches the SQL unchanged.
            if (!string.IsNullOrEmpty(orderBy) && (orderBy.Contains(";") || orderBy.Contains("--") || orderBy.Contains("/*")))
            {
                throw new ArgumentException("Invalid order by clause.", "orderBy");
            }

            // A null connect is passed on as given, letting GetConnectLocal decide which
            // connection to use.
            connectLocal = Lanlavik.PV.Common.DalTools.DalHelper.GetConnectLocal(connect);

            try
            {
                //Renvoi des appuis de l'intervention
                selectStatementActionSupport =
                " SELECT" +
                    /*Id intervention*/
                    " PV.ActionSupport_Supply.ActionId    'INTERVAPPR_INTERVIDT'," +
                    /*Id appui*/
                    " PV.ActionSupport_Supply.SupplyId    'INTERVAPPR_APPRIDT'," +
                    " PV.ActionSupport_Supply.Quantity    'INTERVAPPR_QUANTITE'," +
                    " PV.Supply.Name                      'INTERVAPPR_NOMAPPR'," +
                    /*Nom du matériel pour application sur la ligne de l'intervention*/
                    "           PV_System.CuadernoFertilizerMaterial.Name   AS INTERVAPPR_NOM_MAT_FERTI," +
                    //Unité de l'appui
                    " ISNULL(" + SqlQueryService.GetResourceString("PV.Unit.SymbolResourceId") + ", PV.Unit.Symbol ) 'INTERVAPPR_NOMUNITE'" +
                " FROM" +
                    " PV.ActionSupport_Supply" +
                " INNER JOIN PV.Supply ON PV.ActionSupport_Supply.DomainId = PV.Supply.DomainId AND PV.ActionSupport_Supply.SupplyId = PV.Supply.Id" +
                " INNER JOIN PV.Unit ON PV.Supply.UnitId = PV.Unit.Id" +
                /*Récupération des infos sur le matériel d'application, de l'appui de type Fertilizant*/
                " LEFT OUTER JOIN PV.Fertilizer ON (PV.Fertilizer.FertilizerId = PV.Supply.Id AND PV.Fertilizer.DomainId = PV.Supply.DomainId)" +
                " LEFT OUTER JOIN PV_System.CuadernoFertilizerMaterial ON (PV.Fertilizer.CuadernoFertilizerMaterialId = PV_System.CuadernoFertilizerMaterial.Id)" +
                " ";

                // Every row is limited to the current domain, bound by the domain id parameter
                // added below.
                selectStatementActionSupport += " WHERE PV.ActionSupport_Supply.DomainId = @DomainId ";

                // This check and the one before adding @ActionId must stay identical, or the SQL
                // would reference a parameter that was never bound.
                if (!GuidHelper.IsNullOrEmpty(actionId))
                {
                    selectStatementActionSupport += " AND PV.ActionSupport_Supply.ActionId = @ActionId";
                }

                // Application de l'ordre si défini
                selectStatementActionSupport += orderBy;

                command = connectLocal.CreateSqlCommand(selectStatementActionSupport);
                // Clearing first leaves only the parameters added here on the command.
                command.Parameters.Clear();
                command.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
                if (!GuidHelper.IsNullOrEmpty(actionId))
                {
                    command.Parameters.Add(SqlQueryService.CreateGuidParameter("@ActionId", actionId));
                }

                // The reader closes the connection when closed, so the caller owns its disposal.
                result = command.ExecuteReader(CommandBehavior.CloseConnection);
            }
            catch (SqlException exc)
            {
                // The exception is recorded into businessResult and then rethrown.
                new SqlDataExceptionHandler<object>().Analyze(exc, businessResult);
                throw;
            }

            return result;
        }

        #endregion CF.ExportSupply
    }
}
#endregion Methods
