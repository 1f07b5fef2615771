/*
 * Reads the seed weight (Pmg) and a derived sowing density for a single plot, taken from the
 * earliest carried-out sowing action whose seed variety matches the plot's variety. The method
 * builds one SQL query, binds parameters from the filter and from lookup helpers, and returns the
 * open reader. The caller owns the reader and must close it. SQL errors are first recorded in the
 * business result and then rethrown.
 */
using Microsoft.Data.SqlClient;
using System;
using System.Collections.Generic;
using System.Data;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.Action;
using Lanlavik.PV.Common.List;
using Lanlavik.Progiciel.Data;
using PV.Engine.Entities;
using Lanlavik.Data;
using Lanlavik.PV.Common.DalTools;
using Lanlavik.PV.Engine.Printing.DalFilters;

namespace Lanlavik.PV.Engine.DataAccess
{
    public partial class DataAccessDalService
    {
        public static IDataReader LoadPlotFirstActionWithPmg(PlotPrintingFilter filter, Lanlavik.Progiciel.Data.Connect connect, BusinessResult businessResult)
        {
            // A null result is replaced with a local one so the error analysis below still has a
            // target, but the caller never sees that instance.
            if (businessResult == null)
            {
                businessResult = new BusinessResult();
            }
            Connect connectLocal = Lanlavik.PV.Common.DalTools.DalHelper.GetConnectLocal(connect);

            SqlDataReader drResult;
            

            try
            {         
                    // Density is 1000 × (Quantity / WorkedSurface) × (Conversion × 1000 / Pmg).
                    // For example, Quantity 150, WorkedSurface 2, Conversion 1 and Pmg 50 give
                    // 1000 × 75 × 20 = 1,500,000. The WHERE clause drops null or zero Pmg and
                    // WorkedSurface so neither divisor is zero. TOP 1 with ascending EndingDate
                    // keeps only the earliest matching action.
                    string query = @"SELECT TOP 1
	                                PV.ActionSupply.Pmg AS PARC_OADPHYTO_PMG,
	                                (1000.0 * (PV.ActionSupport_Supply.Quantity / PV.ActionSupport.WorkedSurface ) * ((DensityUnit.Conversion * 1000) / PV.ActionSupply.Pmg ) ) as PARC_OADPHYTO_DENSITE
                                FROM  PV.Action  
	                                INNER JOIN PV.Operation ON (PV.Action.DomainId = PV.Operation.DomainId AND PV.Action.OperationId = PV.Operation.Id)
	                                INNER JOIN PV.Unit AS DensityUnit ON (Operation.PMGDensityUnitId = DensityUnit.Id AND DensityUnit.DomainId = @LanlavikDomainId)							
                                     INNER JOIN PV.ActionSupport_Supply  ON (ActionSupport_Supply.DomainId = PV.Action.DomainId AND PV.ActionSupport_Supply.ActionId = PV.Action.Id )
                                     INNER JOIN PV.ActionSupply  ON (ActionSupply.DomainId = PV.ActionSupply.DomainId AND PV.ActionSupply.ActionId = PV.Action.Id )
                                     INNER JOIN PV.ActionSupport  ON (PV.ActionSupport.DomainId = PV.ActionSupport_Supply.DomainId AND PV.ActionSupport.ActionId = PV.Action.Id AND PV.ActionSupport.SupportId = PV.ActionSupport_Supply.SupportId)
                                     INNER JOIN PV.Supply  ON (PV.ActionSupport_Supply.DomainId = PV.ActionSupport_Supply.DomainId AND PV.Supply.Id = PV.ActionSupport_Supply.SupplyId)
                                     INNER JOIN PV.Plot ON PV.Plot.SupportId = PV.ActionSupport_Supply.SupportId AND PV.Plot.DomainId = PV.ActionSupport_Supply.DomainId
                                     INNER JOIN PV.Seed ON PV.Seed.SeedId = PV.ActionSupport_Supply.SupplyId AND PV.Seed.DomainId = PV.Plot.DomainId 
		                              WHERE PV.Action.DomainId = @DomainId     
                                          AND (PV.ActionSupply.Pmg IS NOT NULL AND PV.ActionSupply.Pmg <> 0)
		                                AND (PV.ActionSupport.WorkedSurface IS NOT NULL AND PV.ActionSupport.WorkedSurface  <> 0)
		                                AND PV.Plot.Id = @PlotId
                                          AND PV.Plot.VarietyId = PV.Seed.VarietyId
                                          AND PV.Action.ActionStatusId = @ActionStatusId
                                          AND PV.Operation.OperationKindId = @OperationKindId
		                                ORDER BY PV.Action.EndingDate ASC;";

                    SqlCommand cmd = connectLocal.CreateSqlCommand(query);
                    cmd.Parameters.Clear();
                    cmd.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
                    // Only the first plot id is used, so PlotIds must hold at least one element or
                    // indexing throws before any query runs.
                    cmd.Parameters.Add(SqlQueryService.CreateGuidParameter("@PlotId", filter.PlotIds[0]));

                    // The density unit is read from the Lanlavik domain, not from the caller's
                    // domain.
                    cmd.Parameters.Add(SqlQueryService.CreateIntParameter("@LanlavikDomainId", SqlQueryService.GetLanlavikDomainId()));
                    // Only actions whose status is carried out are counted.
                    cmd.Parameters.Add(SqlQueryService.CreateIntParameter("@ActionStatusId", (int)GetActionStatusesId(ActionStatuses.Carried_Out)));
                    // The sowing kind's string value is parsed as an integer with invariant
                    // culture. A non-numeric value would throw a FormatException, which the
                    // SqlException handler below does not catch.
                    cmd.Parameters.Add(SqlQueryService.CreateIntParameter("@OperationKindId", Convert.ToInt32((EnumHelperPV.StringValueOf(Lanlavik.PV.Common.List.Operation.OperationKinds.Sowing)), System.Globalization.CultureInfo.InvariantCulture)));
                    
                    // CloseConnection ties the connection's lifetime to the reader, so closing the
                    // returned reader also closes the connection.
                    drResult = cmd.ExecuteReader(CommandBehavior.CloseConnection);
                }
                catch (SqlException exception)
            {
                new SqlDataExceptionHandler<object>().Analyze(exception, businessResult);
                // A bare throw rethrows the original exception with its stack trace after the
                // analysis has filled the business result.
                throw;
            }
            
            // When no action matches, the reader is returned with no rows, not null.
            return drResult;
        }
    }
}
