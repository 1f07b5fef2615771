/*
 * Validates a batch of other-credit-cost records against the database and collects failures in a
 * BusinessResult rather than throwing on them. CheckOtherCreditCost runs the farm-change check
 * first, then the plot-to-farm check, and merges both into one result. Each check opens its own
 * connection and session, prepares one parameterised SQL command and reruns it for each record or
 * support, clearing the parameters between runs. A scalar result of 1 means an inconsistency and
 * adds a Consistency error on FarmId with a localisation key.
 */
using Lanlavik.Data;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.DalTools;
using Lanlavik.PV.Common.Economic.OtherCreditCost;
using Lanlavik.Data.SqlClient;

namespace Lanlavik.PV.Core.Economic.OtherCreditCost
{
    public class OtherCreditCostRuleService
    {
        /// <summary>
        /// A null collection goes to ParameterHelper.CheckNullParameter before any database work.
        /// An empty collection runs no queries and returns a result with no errors.
        /// </summary>
        public BusinessResult CheckOtherCreditCost(OtherCreditCostCollection otherCreditCosts)
        {
            ParameterHelper.CheckNullParameter(otherCreditCosts, "otherCreditCosts");

            BusinessResult bResult = CheckFarmIdChanged(otherCreditCosts);
            // Merge folds the plot errors into the farm-check result, so the second check still
            // runs when the first finds errors.
            bResult.Merge(CheckFarmPlot(otherCreditCosts));

            return bResult;
        }

        /// <summary>
        /// Flags a record that already has support rows stored and whose saved FarmId differs from
        /// the FarmId being submitted.
        /// </summary>
        private BusinessResult CheckFarmIdChanged(OtherCreditCostCollection otherCreditCosts)
        {
            ParameterHelper.CheckNullParameter(otherCreditCosts, "otherCreditCosts");

            var bResult = new BusinessResult();
            var myDatabase = new Progiciel.Data.Connect();

            // When the farm exists, the subquery returns @FarmId itself. When no such farm exists,
            // it yields NULL, the comparison is never true and the query returns 0. A record with
            // no stored support rows also returns 0.
            const string sql = @"IF EXISTS (SELECT PV.OtherCreditCostSupport.OtherCreditCostId
                                                            FROM PV.OtherCreditCostSupport INNER JOIN PV.OtherCreditCost ON (PV.OtherCreditCostSupport.OtherCreditCostId = PV.OtherCreditCost.Id
                                                                    AND PV.OtherCreditCostSupport.DomainId = PV.OtherCreditCost.DomainId)
                                                            WHERE PV.OtherCreditCostSupport.DomainId = @DomainId
                                                            AND PV.OtherCreditCostSupport.OtherCreditCostId = @Id
                                                            AND PV.OtherCreditCost.FarmId <> (SELECT PV.Farm.FarmId
                                                                                              FROM PV.Farm
                                                                                            WHERE PV.Farm.FarmId = @FarmId))
                                                    SELECT 1
                                                ELSE
                                                    SELECT 0;";

            // The session is given bResult along with the OtherCreditCost exception handler type,
            // whose foreign-key mapping is defined alongside this class.
            using (var session = new DataAccessSession<SqlDataExceptionHandlerOtherCreditCost>(myDatabase, bResult))
            {
                using (DataAccessCommand cmd = session.CreateSqlCommand(sql))
                {
                    foreach (Common.Economic.OtherCreditCost.OtherCreditCost item in otherCreditCosts)
                    {
                        // The single command object is reused for every record, so its parameters
                        // must be cleared first. Otherwise the second record would add duplicate
                        // @Id and @FarmId parameters.
                        cmd.Parameters.Clear();
                        cmd.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
                        cmd.Parameters.Add(SqlQueryService.CreateGuidParameter("@Id", item.Id));
                        cmd.Parameters.Add(SqlQueryService.CreateGuidParameter("@FarmId", item.FarmId));
                        // Gives 1 when, for example, the record was saved on farm A with supports
                        // and is now submitted with farm B; otherwise it gives 0.
                        var result = cmd.ExecuteScalar().CommandResultAsInt;
                        if (result > 0)
                        {
                            bResult.AddError(() => item.FarmId, BusinessErrorKindsPV.FieldRef.Consistency, "Core.Economic.OtherCreditCost.Message.OtherCreditCostFarmConsistencyError");
                        }
                    }
                }
            }
            return bResult;
        }

        /// <summary>
        /// Flags a record when any of its supports points to a plot, within the current domain,
        /// whose FarmId differs from the record's FarmId. A plot id that is not found returns 0.
        /// </summary>
        private BusinessResult CheckFarmPlot(OtherCreditCostCollection otherCreditCosts)
        {
            ParameterHelper.CheckNullParameter(otherCreditCosts, "otherCreditCosts");

            var bResult = new BusinessResult();
            var myDatabase = new Progiciel.Data.Connect();

            const string sql = @"IF EXISTS (SELECT PV.Plot.Id
                                                    FROM PV.Plot
                                                    WHERE PV.Plot.DomainId = @DomainId
                                                    AND PV.Plot.Id = @PlotId
                                                    AND PV.Plot.FarmId <> (SELECT PV.Farm.FarmId
                                                                                      FROM PV.Farm
                                                                                      WHERE PV.Farm.DomainId = @DomainId AND PV.Farm.FarmId = @FarmId))
                                                    SELECT 1
                                                ELSE
                                                    SELECT 0;";

            using (var session = new DataAccessSession<SqlDataExceptionHandlerOtherCreditCost>(myDatabase, bResult))
            {
                using (DataAccessCommand cmd = session.CreateSqlCommand(sql))
                {
                    foreach (Common.Economic.OtherCreditCost.OtherCreditCost item in otherCreditCosts)
                    {
                        // Each support is checked separately, so one query runs per support, and a
                        // record with no supports issues no query.
                        foreach (OtherCreditCostSupport support in item.OtherCreditCostSupports)
                        {
                            cmd.Parameters.Clear();
                            cmd.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
                            cmd.Parameters.Add(SqlQueryService.CreateGuidParameter("@FarmId", item.FarmId));
                            cmd.Parameters.Add(SqlQueryService.CreateGuidParameter("@PlotId", support.PlotId));
                            var result = cmd.ExecuteScalar().CommandResultAsInt;

                            if (result > 0)
                            {
                                bResult.AddError(() => item.FarmId, BusinessErrorKindsPV.FieldRef.Consistency, "Core.Economic.OtherCreditCost.Message.OtherCreditCostFarmPlotConsistencyError");
                                // After the first mismatch, the break stops checking this record's
                                // remaining supports, so each record adds at most one error; the
                                // outer loop still moves on to the next record.
                                break;
                            }
                        }
                    }
                }
            }

            return bResult;
        }
    }
}
