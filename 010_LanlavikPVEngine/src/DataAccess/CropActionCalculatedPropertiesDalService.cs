/*
 * Static data-access queries that each fetch one calculated property of a crop action and return
 * the rows as a DataTable. Every method follows the same path: it opens a transaction scope whose
 * option is derived from the caller's Connect, gets a local connection, builds the SQL text, adds
 * the matching parameters, and loads the reader into a new table. The local connection is released
 * in a finally block through DalHelper.DisposeConnectLocal. Any SqlException is handed to
 * SqlDataExceptionHandler together with the BusinessResult and then rethrown. The DAR query first
 * asks the phyto diagnosis service for approved phyto use ids, and it returns null when there are
 * none.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Transactions;
using Lanlavik.Data;
using Lanlavik.Progiciel.Data;
using Lanlavik.PV.Common.DalTools;
using Lanlavik.PV.Engine.Printing.DalFilters;
using Microsoft.Data.SqlClient;

namespace Lanlavik.PV.Engine.DataAccess
{
  /// <summary>
  /// Holds no state, so each call is self-contained and depends only on the filter, the Connect and
  /// the domain id that SqlQueryService supplies.
  /// </summary>
  public static class CropActionCalculatedPropertiesDalService
  {
    /// <summary>
    /// Returns one row per matching action with its DrenchVolume and the sum of its supports'
    /// WorkedSurface, each divided by the conversion of the plot's surface unit. For example,
    /// supports worked 5000 and 3000 with a conversion of 10000 give 0.5 + 0.3 = 0.8. Because every
    /// join is inner, an action with no supports or plots yields an empty table.
    /// </summary>
    public static DataTable LoadDrenchVolumeCropActionCalculatedProperty(CropActionCalculatedPropertiesFilter filter, Connect connect, BusinessResult businessResult)
    {
      // The scope option depends on the Connect passed in, so the query can join the caller's
      // ambient transaction or run on its own.
      using (TransactionScope newTransactionScope = TransactionScopeHelper.GetNewTransactionScope(DalHelper.GetTransactionScopeOption(connect)))
      {
        // Must be paired with DisposeConnectLocal in the finally block, which receives both
        // objects and decides what to release.
        Connect connectLocal = DalHelper.GetConnectLocal(connect);
        try
        {
          string commandText = @"SELECT PV.Action.DrenchVolume as DrenchVolume,
		                                SUM(PV.ActionSupport.WorkedSurface/ PV.Unit.Conversion) AS WorkedSurface,
		                                PV.Action.Id as ACTION_ID
                                FROM PV.Action
                                INNER JOIN PV.ActionSupport ON PV.ActionSupport.ActionId = PV.Action.Id AND PV.ActionSupport.DomainId = PV.Action.DomainId
                                INNER JOIN PV.Plot ON PV.Plot.SupportId = PV.ActionSupport.SupportId AND PV.Plot.DomainId = PV.ActionSupport.DomainId
                                INNER JOIN PV.Unit ON PV.Unit.Id = PV.Plot.SurfaceUnitId
                                WHERE PV.Action.Id = @ActionId

                                GROUP BY PV.Action.Id, PV.Action.DrenchVolume";
          SqlCommand sqlCommand = connectLocal.CreateSqlCommand(commandText);
          // Clearing ensures that only the parameters added below are sent with this command text.
          sqlCommand.Parameters.Clear();
          sqlCommand.Parameters.Add(SqlQueryService.CreateGuidParameter("@ActionId", filter.ActionId));
          try
          {
            SqlDataReader reader = sqlCommand.ExecuteReader(CommandBehavior.Default);
            DataTable data = new DataTable();
            // The table's culture governs how the loaded data is compared and sorted in DataTable
            // operations.
            data.Locale = System.Globalization.CultureInfo.CurrentCulture;
            // Load reads the whole result set into the table before the reader is closed, so the
            // returned table does not depend on the connection.
            data.Load(reader);
            reader.Close();
            return data;
          }
          catch (Microsoft.Data.SqlClient.SqlException ex)
          {
            // This inner handler covers execution and reading. The rethrown exception also reaches
            // the outer catch, so Analyze receives it there as well.
            SqlDataExceptionHandler<object> dataExceptionHandler = new SqlDataExceptionHandler<object>();
            dataExceptionHandler.Analyze(ex, businessResult);
            throw;
          }
        }
        catch (Microsoft.Data.SqlClient.SqlException ex)
        {
          // Catches SqlExceptions raised while the command is created or its parameters are built,
          // and also the rethrow from the inner catch.
          SqlDataExceptionHandler<object> dataExceptionHandler = new SqlDataExceptionHandler<object>();
          dataExceptionHandler.Analyze(ex, businessResult);
          throw;
        }
        finally
        {
          DalHelper.DisposeConnectLocal(connectLocal, connect);
        }
      }
    }

    /// <summary>
    /// Looks up the largest DAR among the approved phyto uses that apply to the action's plots for
    /// the filter's crop. Returns null, not an empty table, when the action has no approved uses.
    /// </summary>
    public static DataTable LoadDARMaxCropActionCalculatedProperty(CropActionCalculatedPropertiesFilter filter, Connect connect, BusinessResult businessResult)
    {
      using (TransactionScope newTransactionScope = TransactionScopeHelper.GetNewTransactionScope(DalHelper.GetTransactionScopeOption(connect)))
      {
        Connect connectLocal = DalHelper.GetConnectLocal(connect);
        try
        {
          Dictionary<Guid, List<Guid>> phytoUseIdsByAction = new Dictionary<Guid, List<Guid>>();
          List<Guid> outPhytoUsesWithNoApprovationDate = new List<Guid>();
          // Runs on connectLocal. It fills phytoUseIdsByAction keyed by action id and collects
          // uses that lack an approval date in the second list, which this method does not read.
          Diagnosis.Phyto.PhytoDiagnosisManagerService.GetApprovedPhytoUseIds(new List<Guid>{filter.ActionId}, phytoUseIdsByAction, outPhytoUsesWithNoApprovationDate, connectLocal);
          // Both this key check and the Count check below must pass before the query runs. Either
          // failure falls through to the null return.
          if (phytoUseIdsByAction.ContainsKey(filter.ActionId))
          {
            List<Guid> phytoUseIds;
            phytoUseIdsByAction.TryGetValue(filter.ActionId, out phytoUseIds);
            if (phytoUseIds.Count > 0)
            {
              // A phyto use matches a plot either through the plot's crop or through a support
              // coded ALLCROPS. Rows are grouped per phyto use support and action support, and TOP
              // 1 with ORDER BY MAX_DAR DESC keeps only the group with the highest DAR. For
              // example, groups with maxima of 14 and 21 return the single row with 21.
              string commandText = @"SELECT TOP 1
										MAX(PV.PhytoUse.DAR)        AS MAX_DAR, 
										PV.ActionSupport.SupportId  AS SUPPORT_ID,
										PV.ActionSupport.ActionId   AS ACTION_ID
									FROM            PV.PhytoUse
										LEFT OUTER JOIN  PV_System.PhytoUseSupport ON PV.PhytoUse.PhytoUseSupportId = PV_System.PhytoUseSupport.Id  
										INNER JOIN  PV.ActionSupport 
										INNER JOIN  PV.Plot ON PV.Plot.SupportId = PV.ActionSupport.SupportId AND PV.Plot.DomainId = PV.ActionSupport.DomainId
													ON PV.PhytoUse.CropCropId = PV.Plot.CropId OR PV_System.PhytoUseSupport.Code = 'ALLCROPS' 

									WHERE
										PV.PhytoUse.DomainId = @DomainId
										AND
										PV.PhytoUse.Id IN (Select Id FROM @PhytoUseIds)
										AND 
										PV.ActionSupport.ActionId = @ActionId
                                        AND 
										PV.Plot.CropId = @CropId
									GROUP BY
										PV.PhytoUse.PhytoUseSupportId, PV.ActionSupport.SupportId, PV.ActionSupport.ActionId
                                    ORDER BY MAX_DAR DESC;";
              SqlCommand sqlCommand = connectLocal.CreateSqlCommand(commandText);
              sqlCommand.Parameters.Clear();
              sqlCommand.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
              // Passes the approved ids as a table-valued parameter, which the query reads through
              // the IN (Select Id FROM @PhytoUseIds) subquery.
              sqlCommand.Parameters.Add(SqlQueryService.CreateGuidTableParameter("@PhytoUseIds", phytoUseIds));
              sqlCommand.Parameters.Add(SqlQueryService.CreateGuidParameter("@ActionId", filter.ActionId));
              // The CropId parameter is always added. If filter.CropId is Guid.Empty, the
              // Plot.CropId condition is unlikely to match any plot, so the table would be empty.
              sqlCommand.Parameters.Add(SqlQueryService.CreateGuidParameter("@CropId", filter.CropId));
              try
              {
                SqlDataReader reader = sqlCommand.ExecuteReader(CommandBehavior.Default);
                DataTable data = new DataTable();
                data.Locale = System.Globalization.CultureInfo.CurrentCulture;
                data.Load(reader);
                reader.Close();
                return data;
              }
              catch (Microsoft.Data.SqlClient.SqlException ex)
              {
                SqlDataExceptionHandler<object> dataExceptionHandler = new SqlDataExceptionHandler<object>();
                dataExceptionHandler.Analyze(ex, businessResult);
                throw;
              }
            }
          }
          // Reached when the action is missing from the dictionary or its id list is empty.
          // Callers must therefore handle a null result.
          return null;
        }
        catch (Microsoft.Data.SqlClient.SqlException ex)
        {
          SqlDataExceptionHandler<object> dataExceptionHandler = new SqlDataExceptionHandler<object>();
          dataExceptionHandler.Analyze(ex, businessResult);
          throw;
        }
        finally
        {
          DalHelper.DisposeConnectLocal(connectLocal, connect);
        }
      }
    }
    
    /// <summary>
    /// Returns the distinct farm labor orders of the thirds linked to action supports, together
    /// with their action id, limited to the current domain. When filter.ActionId is Guid.Empty, no
    /// action condition is added, so the rows for every action in the domain come back.
    /// </summary>
    public static DataTable LoadFarmLaborOrderActionCalculatedProperty(CropActionCalculatedPropertiesFilter filter, Connect connect, BusinessResult businessResult)
    {
      using (TransactionScope newTransactionScope = TransactionScopeHelper.GetNewTransactionScope(DalHelper.GetTransactionScopeOption(connect)))
      {
        Connect connectLocal = DalHelper.GetConnectLocal(connect);
        try
        {
          string commandText = @"
								SELECT DISTINCT 
                                    PV.FarmLabor.FarmLaborOrder AS FarmLaborOrder,
                                    PV.ActionSupport_Third.ActionId  AS ACTION_ID
								FROM
									PV.Third
                                    INNER JOIN PV.FarmLabor ON PV.FarmLabor.DomainId = PV.Third.DomainId AND PV.FarmLabor.FarmLaborId = PV.Third.Id
									INNER JOIN PV.ActionSupport_Third ON PV.Third.DomainId = PV.ActionSupport_Third.DomainId AND PV.Third.Id = PV.ActionSupport_Third.ThirdId
								WHERE
									PV.Third.DomainId = @DomainId ";
                                    // This condition has to stay identical to the one guarding the
                                    // parameter below. If the clause were added without the
                                    // parameter, SQL Server would reject the undeclared @ActionId.
                                    if (filter.ActionId != Guid.Empty)
                                    {
                                      commandText += @" AND PV.ActionSupport_Third.ActionId = @ActionId ";
                                    }
                                    // Appended last so that it follows the optional action clause.
                                    // Rows are ordered by FarmLaborOrder, not by action.
                                    commandText += @" ORDER BY FarmLaborOrder;";
          SqlCommand sqlCommand = connectLocal.CreateSqlCommand(commandText);
          sqlCommand.Parameters.Clear();
          // The domain parameter is always present because the base WHERE clause always references
          // @DomainId.
          sqlCommand.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
          if (filter.ActionId != Guid.Empty){
            sqlCommand.Parameters.Add(SqlQueryService.CreateGuidParameter("@ActionId", filter.ActionId));
          }
          try
          {
            SqlDataReader reader = sqlCommand.ExecuteReader(CommandBehavior.Default);
            DataTable data = new DataTable();
            data.Locale = System.Globalization.CultureInfo.CurrentCulture;
            data.Load(reader);
            reader.Close();
            return data;
          }
          catch (Microsoft.Data.SqlClient.SqlException ex)
          {
            SqlDataExceptionHandler<object> dataExceptionHandler = new SqlDataExceptionHandler<object>();
            dataExceptionHandler.Analyze(ex, businessResult);
            throw;
          }
        }
        catch (Microsoft.Data.SqlClient.SqlException ex)
        {
          SqlDataExceptionHandler<object> dataExceptionHandler = new SqlDataExceptionHandler<object>();
          dataExceptionHandler.Analyze(ex, businessResult);
          throw;
        }
        finally
        {
          DalHelper.DisposeConnectLocal(connectLocal, connect);
        }
      }
    }

    /// <summary>
    /// Works like the farm labor query, but reads equipment linked through ActionSupport_Equipment.
    /// It returns the distinct EquipmentOrder and action id pairs for the current domain,
    /// optionally narrowed to one action.
    /// </summary>
    public static DataTable LoadEquipmentOrderCropActionCalculatedProperty(CropActionCalculatedPropertiesFilter filter, Connect connect, BusinessResult businessResult)
    {
      using (TransactionScope newTransactionScope = TransactionScopeHelper.GetNewTransactionScope(DalHelper.GetTransactionScopeOption(connect)))
      {
        Connect connectLocal = DalHelper.GetConnectLocal(connect);
        try
        {
          string commandText = @"
							SELECT DISTINCT
                                    PV.Equipment.EquipmentOrder             AS EquipmentOrder,
                                    PV.ActionSupport_Equipment.ActionId          AS ACTION_ID
							FROM
								PV.Equipment
								INNER JOIN PV.ActionSupport_Equipment ON PV.Equipment.DomainId = PV.ActionSupport_Equipment.DomainId AND PV.Equipment.Id = PV.ActionSupport_Equipment.EquipmentId
							WHERE
								PV.Equipment.DomainId = @DomainId ";
                                // Must mirror the parameter guard further down. Both tests compare
                                // against Guid.Empty.
                                if (filter.ActionId != Guid.Empty)
                                {
                                  commandText += @" AND PV.ActionSupport_Equipment.ActionId = @ActionId ";
                                }
                                commandText += @" ORDER BY EquipmentOrder;";
          SqlCommand sqlCommand = connectLocal.CreateSqlCommand(commandText);
          sqlCommand.Parameters.Clear();
          sqlCommand.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
          if (filter.ActionId != Guid.Empty){
            sqlCommand.Parameters.Add(SqlQueryService.CreateGuidParameter("@ActionId", filter.ActionId));
          }
          try
          {
            SqlDataReader reader = sqlCommand.ExecuteReader(CommandBehavior.Default);
            DataTable data = new DataTable();
            data.Locale = System.Globalization.CultureInfo.CurrentCulture;
            data.Load(reader);
            reader.Close();
            return data;
          }
          catch (Microsoft.Data.SqlClient.SqlException ex)
          {
            SqlDataExceptionHandler<object> dataExceptionHandler = new SqlDataExceptionHandler<object>();
            dataExceptionHandler.Analyze(ex, businessResult);
            throw;
          }
        }
        catch (Microsoft.Data.SqlClient.SqlException ex)
        {
          SqlDataExceptionHandler<object> dataExceptionHandler = new SqlDataExceptionHandler<object>();
          dataExceptionHandler.Analyze(ex, businessResult);
          throw;
        }
        finally
        {
          DalHelper.DisposeConnectLocal(connectLocal, connect);
        }
      }
    }
    
    /// <summary>
    /// Returns one row per plot of each action support, with the order of each linked cadastral
    /// plot. Because the cadastral joins are left outer joins, a plot with no cadastral link still
    /// appears, with a null CADASTRAL_ORDER. In SQL Server's ascending sort, those null rows come
    /// first.
    /// </summary>
    public static DataTable LoadCadastralPlotOrderCropActionCalculatedProperty(CropActionCalculatedPropertiesFilter filter, Connect connect, BusinessResult businessResult)
    {
      using (TransactionScope newTransactionScope = TransactionScopeHelper.GetNewTransactionScope(DalHelper.GetTransactionScopeOption(connect)))
      {
        Connect connectLocal = DalHelper.GetConnectLocal(connect);
        try
        {
          string commandText = @"SELECT
                                        PV.CadastralPlot.CadastralOrder AS CADASTRAL_ORDER,
                                        PV.Action.Id                    AS ACTION_ID
                                FROM
                                        PV.Action
                                        INNER JOIN PV.ActionSupport ON (PV.ActionSupport.ActionId = PV.Action.Id AND PV.ActionSupport.DomainId = PV.Action.DomainId)
                                        INNER JOIN PV.Plot ON (PV.Plot.SupportId = PV.ActionSupport.SupportId AND PV.Plot.DomainId = PV.ActionSupport.DomainId)
                                        LEFT OUTER JOIN PV.Plot_CadastralPlot ON (PV.Plot_CadastralPlot.PlotId = PV.Plot.Id AND PV.Plot_CadastralPlot.DomainId = PV.Plot.DomainId)
                                        LEFT OUTER JOIN PV.CadastralPlot ON (PV.CadastralPlot.Id = PV.Plot_CadastralPlot.CadastralPlotId AND PV.CadastralPlot.DomainId = PV.Plot_CadastralPlot.DomainId)
                                WHERE ";
                                // Each optional condition ends with AND, and the domain condition
                                // is always appended last to close it. With both ids empty, the
                                // clause reduces to WHERE PV.Action.DomainId = @DomainId. With
                                // both set, it reads ActionId AND CropId AND DomainId.
                                if(filter.ActionId != Guid.Empty)
                                {
                                  commandText += @" PV.Action.Id = @ActionId
                                        AND ";
                                }
                                if(filter.CropId != Guid.Empty)
                                {
                                  commandText += @" PV.Plot.CropId = @CropId
                                        AND ";
                                }
                                // Keeping this condition unconditional and last is what makes the
                                // trailing AND of the optional clauses valid.
                                commandText += @"    PV.Action.DomainId = @DomainId
                                ORDER BY
                                        PV.CadastralPlot.CadastralOrder ";
          SqlCommand sqlCommand = connectLocal.CreateSqlCommand(commandText);
          sqlCommand.Parameters.Clear();
          sqlCommand.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
          // These parameter guards repeat the text guards above. A parameter must be added exactly
          // when its clause was appended.
          if(filter.ActionId != Guid.Empty)
          {
            sqlCommand.Parameters.Add(SqlQueryService.CreateGuidParameter("@ActionId", filter.ActionId));
          }
          if(filter.CropId != Guid.Empty)
          {
            sqlCommand.Parameters.Add(SqlQueryService.CreateGuidParameter("@CropId", filter.CropId));
          }
         try
          {
            SqlDataReader reader = sqlCommand.ExecuteReader(CommandBehavior.Default);
            DataTable data = new DataTable();
            data.Locale = System.Globalization.CultureInfo.CurrentCulture;
            data.Load(reader);
            reader.Close();
            return data;
          }
          catch (Microsoft.Data.SqlClient.SqlException ex)
          {
            SqlDataExceptionHandler<object> dataExceptionHandler = new SqlDataExceptionHandler<object>();
            dataExceptionHandler.Analyze(ex, businessResult);
            throw;
          }
        }
        catch (Microsoft.Data.SqlClient.SqlException ex)
        {
          SqlDataExceptionHandler<object> dataExceptionHandler = new SqlDataExceptionHandler<object>();
          dataExceptionHandler.Analyze(ex, businessResult);
          throw;
        }
        finally
        {
          DalHelper.DisposeConnectLocal(connectLocal, connect);
        }
      }
    }
  }
}
