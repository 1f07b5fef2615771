/*
 * Loads the specifications attached to one plot for a report iteration. When a plot iteration is
 * an ancestor, InitCycleWithParameters resets PlotId and passes that parent's PARC_IDT value to
 * InitCycleFromPlotId. That method records the plot and queries PV.Specification_Plot for its
 * specification ids. NeedIterationData then sends either the user's selected ids or those cycle
 * ids, together with PlotId, in a SpecificationPrintingFilter, and sets the loaded rows as the
 * data source. Requests for other iteration names are passed to NeedOtherIteration.
 */
using Lanlavik.Data;
using Lanlavik.Data.FormatState;
using Lanlavik.PV.Common.DalTools;
using Lanlavik.PV.Common.Printing;
using Lanlavik.PV.Engine.DataAccess;
using Lanlavik.PV.Engine.Printing.DalFilters;
using Lanlavik.PV.Engine.Printing.IterationParameters;
using Lanlavik.Reporting.Data;
using Lanlavik.Reporting.Data.Behaviors.Request;
using Lanlavik.Reporting.Data.ReportDescription;
using Microsoft.Data.SqlClient;
using System;
using System.Collections.Generic;
using System.Data;

namespace Lanlavik.PV.Engine.Printing.IterationRequests
{
    /// <summary>
    ///     Classe permettant de rapatrier les cahiers des charges d'une parcelle culturale
    /// </summary>
    public class SpecificationIterationRequest : IterationRequestBase
    {
        /// <summary>
        ///     Obtient le nom présent dans le schéma
        /// </summary>
        public static string StaticName => "Parcelle_culturale_cahiers_des_charges";

        /// <summary>
        ///     Obtient le nom présent dans le schéma
        /// </summary>
        public override string Name => StaticName;

        /// <summary>
        /// This is the plot whose specifications are listed. NeedIterationData passes it to the
        /// filter as SelectedPlotId.
        /// </summary>
        public Guid? PlotId { get; set; }

        /// <summary>
        ///     Mise à jour du cycle à partir du bloc parent
        /// </summary>
        /// <param name="iteration">L'iteration de référence</param>
        /// <param name="idForDataContext">Identifiant de l'iteration parente</param>
        public override void InitCycleWithParameters(Iteration iteration, out Guid? idForDataContext)
        {
            idForDataContext = null;
            // PlotId is reset before the parent lookup, so without a plot ancestor the filter gets
            // no plot rather than one from an earlier cycle.
            PlotId = null;
            var parentIteration = GetParentIterationInTree(PlotIterationRequest.StaticName, iteration);
            if (parentIteration != null)
            {
                idForDataContext = (Guid?)parentIteration.CurrentDataRecord["PARC_IDT"];
                // The parent's PARC_IDT serves both as the returned data context and as the plot
                // whose specification ids fill the cycle.
                InitCycleFromPlotId((Guid)idForDataContext);
            }
        }

        public int InitCycleFromPlotId(Guid plotId)
        {
            SelectedIds = null;
            var cycleIds = new List<Guid>();
            // PlotId is set before the query runs, so it holds the plot even when the query fails
            // or returns no row.
            this.PlotId = plotId;
            try
            {
                var dbManager = Connect;
                var selectStatement = @"SELECT
                                            PV.Specification_Plot.SpecificationId                                                                        
                                        FROM
                                            PV.Specification_Plot 
                                        WHERE
                                            PV.Specification_Plot.PlotId = @PlotId
                                            AND
                                            PV.Specification_Plot.DomainId = @DomainId ";

                var command = dbManager.CreateSqlCommand(selectStatement);
                command.Parameters.Clear();
                command.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
                // A non-nullable Guid parameter is used here, since plotId is a plain Guid in this
                // method.
                command.Parameters.Add(SqlQueryService.CreateGuidParameter("@PlotId", plotId));

                using (var dataReader = command.ExecuteReader(CommandBehavior.Default))
                {
                    // Each row adds one specification id linked to the plot within the domain
                    // given by the domain parameter.
                    while (dataReader.Read())
                        cycleIds.Add(SqlQueryService.GetGuidFromDataReader(dataReader, "SpecificationId"));
                }
            }
            catch (Exception dbException)
            {
                // A failed query goes to the iteration exception handler instead of propagating.
                // CycleIds is then set only if some ids were read before the failure.
                var iterationExceptionHandler = new IterationExceptionHandler();
                iterationExceptionHandler.Analyze(dbException, this);
            }

            if (cycleIds.Count > 0)
                CycleIds = cycleIds;

            return cycleIds.Count;
        }

        /// <summary>
        ///     Méthode déclenchée sur l'évènement d'Isaprint indiquant que l'itération courante a besoin d'être resolue
        /// </summary>
        /// <param name="sender">L'objet qui a declenché l'evènement</param>
        /// <param name="e">Les propriétés de l'évènement</param>
        /// <returns>Vrai, si c'est lancé avec succès</returns>
        public override bool NeedIterationData(object sender, NeedIterationDataEventArgs e)
        {
            if (e.Iteration.Name == this.Name)
                //Lancement des traitements
                try
                {
                    var outBusinessResult = new BusinessResult();
                    List<SortedColumn> sortedColumns = null;

                    var cycleIds = new List<Guid>();

                    // SelectedIds wins over the plot's cycle. With neither one set, an empty id
                    // list reaches the filter together with the plot.
                    if (SelectedIds != null && SelectedIds.Count > 0)
                        cycleIds = SelectedIds;
                    else if (CycleIds != null && CycleIds.Count > 0)
                        cycleIds = CycleIds;

                    var inFilter = new SpecificationPrintingFilter
                    {
                        SpecificationIds = cycleIds,
                        SelectedPlotId = this.PlotId
                    };

                    // No extra sorted columns are given, so the order comes from the iteration's
                    // sort descriptions through GetOrderBy.
                    e.DataSource = DataAccessDalService.LoadSpecification(inFilter, GetOrderBy(e.Iteration.SortDescriptions, sortedColumns, this), null, outBusinessResult);
                }
                catch (Exception dbException)
                {
                    var iterationExceptionHandler = new IterationExceptionHandler();
                    iterationExceptionHandler.Analyze(dbException, this);
                }
            else
                NeedOtherIteration(Name, sender, e);

            // True is returned whether the data was loaded, an error was handled or the request
            // was passed on.
            return true;
        }
    }
}
