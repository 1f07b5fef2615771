/*
 * Supplies main and secondary crop data for the plots of one farm, for the iteration named
 * Culture_parcelles_culturales_princ_second. InitCycleWithParameters pulls the farm id from the
 * enclosing farm iteration and calls InitCycleFromFarmId. That method reads the harvest year and
 * an optional plot selection from CropPlotsMainAndSecondaryIterationParameters and fills CycleIds
 * with the farm's plot ids. NeedIterationData then sends SelectedIds or CycleIds and the stored
 * harvest year to DataAccessDalService.LoadCropMainAndSecondaryFromPlot. The cycle query reads
 * PV.Plot alone, so every plot of the farm in the domain qualifies unless a selection narrows it.
 */
using System;
using Lanlavik.PV.Common.DalTools;
using Lanlavik.PV.Engine.DataAccess;
using Lanlavik.Data;
using Lanlavik.Reporting.Data;
using System.Collections.Generic;
using Lanlavik.Reporting.Data.Behaviors.Request;
using Lanlavik.Reporting.Data.ReportDescription;
using Lanlavik.Data.FormatState;
using Lanlavik.PV.Engine.Printing.IterationParameters;
using Microsoft.Data.SqlClient;
using System.Data;
using Lanlavik.PV.Engine.Printing.DalFilters;
using System.Linq;

namespace Lanlavik.PV.Engine.Printing.IterationRequests
{
    #region Request for Iteration.
    /// <summary>
    /// Request for Iteration "Culture_parcelles_culturales_princ_second"
    /// </summary>
    public class CropPlotsMainSecondaryIterationRequest : IterationRequestBase
    {
        #region Private Fields
        /// <summary>
        /// Set from the iteration parameters during cycle set-up and read when the filter is built;
        /// it is Guid.Empty if set-up found no parameters or never ran.
        /// </summary>
        private Guid _harvestYearId;
        #endregion

        #region Override of the Mother's class
        /// <summary>
        /// Name of the current iteration that will be named.
        /// </summary>
        public override string Name
        {
            get
            {
                return StaticName;
            }
        }
        #endregion

        #region Static Name of the Iteration.
        /// <summary>
        /// Name of the current iteration that will be named.
        /// </summary>
        public static string StaticName
        {
            get
            {
                return "Culture_parcelles_culturales_princ_second";
            }
        }
        #endregion

        #region Override of the Mother's function
        /// <summary>
        /// Define what to do according to events selected.
        /// </summary>
        /// <param name="sender">Trigger Object</param>
        /// <param name="e">Event arguments</param>
        /// <returns>Boolean indicating true or false</returns>
        public override bool NeedIterationData(object sender, NeedIterationDataEventArgs e)
        {
            // Only the iteration named by StaticName is served; other names go to
            // NeedOtherIteration.
            if (e.Iteration.Name == Name)
            {
                try
                {
                    CropPlotsMainAndSecondaryPrintingFilter filter;

                    var bizRes = new BusinessResult();

                    // Receives SelectedIds when non-empty, otherwise CycleIds when non-empty,
                    // otherwise stays empty.
                    var listPlotIds = new List<Guid>();
                    // Never assigned afterwards, so ordering depends only on the iteration's
                    // SortDescriptions passed to GetOrderBy.
                    List<SortedColumn> sortedColumns = null;

                    var usedFields = new List<string>();

                    foreach (Field field in ((ContainerBase)e.Iteration).Fields)
                    {
                        usedFields.Add(field.Name);
                    }
                    //On charge les ids sélectionnées seulement ou toutes celles du cycle
                    if (SelectedIds != null && SelectedIds.Count > 0)
                    {
                        listPlotIds = SelectedIds;
                    }
                    else if (CycleIds != null && CycleIds.Count > 0)
                    {
                        listPlotIds = CycleIds;
                    }

                    // Create filter
                    filter = new CropPlotsMainAndSecondaryPrintingFilter()
                    {
                        PlotIds = listPlotIds,
                        HarvestYearId = _harvestYearId
                    };

                    // Failures in the loader land in the catch below, and e.DataSource is then not
                    // assigned by this call.
                    e.DataSource = DataAccessDalService.LoadCropMainAndSecondaryFromPlot(filter, GetOrderBy(e.Iteration.SortDescriptions, sortedColumns, this), null, bizRes);
                }
                catch (Exception exception)
                {
                    // Managing Exceptions
                    new IterationExceptionHandler().Analyze(exception, this, null);
                }
            }
            else
            {
                NeedOtherIteration(Name, sender, e);
            }

            // Returns true in every path.
            return true;
        }

        /// <summary>
        /// Initialise the cycle with parameters
        /// </summary>
        /// <param name="iteration">Iteration</param>
        /// <param name="idForDataContext">Current id for the iteration if needed</param>
        public override void InitCycleWithParameters(Lanlavik.Reporting.Data.ReportDescription.Iteration iteration, out Guid? idForDataContext)
        {
            idForDataContext = null;
            // Only a farm ancestor triggers set-up; otherwise idForDataContext stays null and
            // CycleIds keeps its value.
            Iteration parentIterationInFarm = GetParentIterationInTree(FarmIterationRequest.StaticName, iteration);
            if (parentIterationInFarm != null)
            {
                // EXPLOIT_IDT must hold a Guid; the unboxing cast throws on anything else and
                // nothing here catches it.
                idForDataContext = (Guid)parentIterationInFarm.CurrentDataRecord["EXPLOIT_IDT"];

                InitCycleFromFarmId(idForDataContext);
            }
        }

        /// <summary>
        /// Initialize the main cycle from farm.
        /// </summary>
        /// <param name="farmId">FarmId</param>
        /// <returns>The cycle.</returns>
        public int InitCycleFromFarmId(Guid? farmId)
        {
            // Cleared so NeedIterationData uses the CycleIds built here.
            this.SelectedIds = null;
            var list = new List<Guid>();
            SqlCommand command;

            List<Guid> listPlotIds = null;
            if (this.IterationParameters != null)
            {
                // A null or empty SelectedPlotIds leaves every plot of the farm in the cycle.
                listPlotIds = (this.IterationParameters as CropPlotsMainAndSecondaryIterationParameters)?.SelectedPlotIds;
                // Stored in the field because NeedIterationData reads the harvest year from there.
                _harvestYearId = (this.IterationParameters as CropPlotsMainAndSecondaryIterationParameters).HarvestYearId;
            }
            
            var connect = this.Connect;
            try
            {
                // Selects the farm's plots in the current domain; each plot appears once, since no
                // join is made.
                var commandText = @"SELECT 
                                            PV.Plot.Id 
                                        FROM
                                            PV.Plot
                                        WHERE
                                            PV.Plot.FarmId = @FarmId
                                            AND
                                            PV.Plot.DomainId = @DomainId ";

                // The IN clause and the @PlotIds parameter added further down depend on the same
                // test, which keeps the SQL and its parameters in step.
                if (listPlotIds != null && listPlotIds.Any())
                {
                    commandText += @" AND
                                      PV.Plot.Id IN (Select Id From @PlotIds) ";
                }

                commandText += @" ; ";

                command = connect.CreateSqlCommand(commandText);
                command.Parameters.Clear();
                command.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
                command.Parameters.Add(SqlQueryService.CreateNullableGuidParameter("@FarmId", farmId));

                if (listPlotIds != null && listPlotIds.Any())
                {
                    command.Parameters.Add(SqlQueryService.CreateGuidTableParameter("@PlotIds", listPlotIds));
                }

                // The reader is disposed by the using block even if reading throws.
                using (SqlDataReader dataReader = command.ExecuteReader(CommandBehavior.Default))
                {
                    while (dataReader.Read())
                    {
                        list.Add(SqlQueryService.GetGuidFromDataReader(dataReader, "Id"));
                    }

                    dataReader.Close();
                }
            }
            catch (Exception e)
            {
                new IterationExceptionHandler().Analyze(e, this, null);
            }

            // Zero rows or a caught exception keep the previous CycleIds. A farm with four plots
            // and a selection of two of them gives CycleIds of those two and a return of 2.
            if (list.Count > 0)
            {
                this.CycleIds = list;
            }

            return list.Count;
        }
        #endregion
    }
    #endregion
}
