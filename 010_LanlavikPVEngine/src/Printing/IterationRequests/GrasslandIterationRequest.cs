/*
 * Lists the advice ids of a farm and harvest year that have grassland data, and feeds them to the
 * report iteration named by StaticName. InitCycleWithParameters runs first. It takes the farm id
 * from the enclosing farm iteration's current record and calls InitCycleIds. InitCycleIds queries
 * PV.Advice joined to PV.GrasslandData and stores the ids in CycleIds. NeedIterationData later
 * answers the report's data request for this iteration by loading grassland rows for those
 * CycleIds, and hands requests for other iteration names to NeedOtherIteration.
 */
using System;
using System.Collections.Generic;
using Lanlavik.Reporting.Data.Behaviors.Request;
using Lanlavik.PV.Engine.DataAccess;
using Lanlavik.PV.Common.DalTools;
using Lanlavik.Data;
using Lanlavik.PV.Engine.Printing.DalFilters;
using Lanlavik.PV.Engine.Printing.IterationParameters;
using Lanlavik.Reporting.Data.ReportDescription;
using Lanlavik.Data.FormatState;
using Microsoft.Data.SqlClient;

namespace Lanlavik.PV.Engine.Printing.IterationRequests
{
    /// <summary>
    /// GrasslandIterationRequest class.
    /// </summary>
    public class GrasslandIterationRequest : IterationRequestBase
    {
        public override string Name => StaticName;

        /// <summary>
        /// Parametres statiques
        /// </summary>
        public static string StaticName { get { return "Donnees_prairie"; } }

        /// <summary>
        /// Inits the cycle with parameters.
        /// </summary>
        /// <param name="iteration">The iteration.</param>
        /// <returns></returns>
        public override void InitCycleWithParameters(Iteration iteration, out Guid? idForDataContext)
        {
            idForDataContext = null;
            // Without an enclosing farm iteration nothing is set: idForDataContext stays null and
            // CycleIds keeps its earlier value.
            Iteration parentIteration = GetParentIterationInTree(FarmIterationRequest.StaticName, iteration);
            if (parentIteration != null)
            {
                // The unboxing cast requires a non-null Guid in EXPLOIT_IDT, and that farm id also
                // becomes the data context id. IterationParameters must be
                // GrasslandIterationParameters for the harvest year cast below.
                idForDataContext = (Guid)parentIteration.CurrentDataRecord["EXPLOIT_IDT"];
                InitCycleIds(idForDataContext, ((GrasslandIterationParameters)IterationParameters).HarvestYearId);
            }
        }

        public int InitCycleIds(Guid? farmId, Guid? harvestYearId)
        {
            List<Guid> adviceIds = new List<Guid>(); // uniquement pour le compte de ce qui a ete trouve 
            try
            {
                //Requête
                #region SQL

                string sql = @"
                    SELECT
                        PV.Advice.Id AS AdviceId
                    FROM
                        PV.Advice
                    INNER JOIN PV.GrasslandData ON (
                        PV.Advice.DomainId = PV.GrasslandData.DomainId AND
                        PV.Advice.Id = PV.GrasslandData.AdviceId)
                    WHERE
                        PV.Advice.FarmId = @FarmId AND
                        PV.Advice.HarvestYearId = @HarvestYearId AND
                        PV.Advice.DomainId = @DomainId ; ";

                #endregion

                // The inner join keeps only advices with a GrasslandData row in the same domain.
                // An advice with several such rows is read once per row, so its id is added more
                // than once.
                SqlCommand command = Connect.CreateSqlCommand(sql);
                command.Parameters.Add(SqlQueryService.CreateNullableGuidParameter("@FarmId", farmId));
                command.Parameters.Add(SqlQueryService.CreateNullableGuidParameter("@HarvestYearId", harvestYearId));
                command.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
                using (var reader = command.ExecuteReader())
                {
                    while (reader.Read())
                    {
                        adviceIds.Add(SqlQueryService.GetGuidFromDataReader(reader, "AdviceId"));
                    }
                }

            }
            catch (Microsoft.Data.SqlClient.SqlException sqlException)
            {
                // After a SQL error is passed to the handler, execution continues with whatever
                // ids were read before the failure.
                new IterationExceptionHandler().Analyze(sqlException, this);
            }

            // An empty result leaves CycleIds as it was, and the method returns 0.
            if (adviceIds.Count > 0)
            {
                CycleIds = adviceIds;
            }

            return adviceIds.Count;
        }

        public override bool NeedIterationData(object sender, NeedIterationDataEventArgs e)
        {
            if (e.Iteration.Name == this.Name)
            {
                try
                {
                    // Only CycleIds is used here; SelectedIds is not consulted.
                    e.DataSource = DataAccessDalService.LoadGrassland(CycleIds);
                }
                catch (SqlException ex)
                {
                    new IterationExceptionHandler().Analyze(ex, this);
                    return true;
                }
            }
            else
            {
                NeedOtherIteration(this.Name, sender, e);
            }
            // Every path that completes, including a handled SQL error, returns true.
            return true;
        }
    }
}
