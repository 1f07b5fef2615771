/*
 * Supplies the print engine with main and secondary crop data for plots of one farm that have
 * FertiPlot rows, for the iteration named Culture_parcelles_fumures_princ_second.
 * InitCycleWithParameters takes the farm id from the enclosing farm iteration and calls
 * InitCycleFromFarmId. That method reads the harvest year and an optional plot selection from
 * CropFertiPlotsMainAndSecondaryIterationParameters and fills CycleIds by SQL. NeedIterationData
 * then passes SelectedIds or CycleIds, together with the stored harvest year, to
 * DataAccessDalService.LoadCropMainAndSecondaryForFertiPlot. The harvest year is written only
 * during cycle set-up, so that step has to come before the data request.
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
using System.Linq;
using Lanlavik.PV.Engine.Printing.DalFilters;

namespace Lanlavik.PV.Engine.Printing.IterationRequests
{
    #region Request for Iteration.
    /// <summary>
    /// Request for Iteration "Culture_parcelles_fumures_princ_second"
    /// </summary>
    public class CropFertiPlotsMainSecondaryIterationRequest : IterationRequestBase
    {
        #region Private Fields
        /// <summary>
        /// Written in InitCycleFromFarmId when iteration parameters exist and read in
        /// NeedIterationData; it stays Guid.Empty otherwise.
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
                return "Culture_parcelles_fumures_princ_second";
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
            if (e.Iteration.Name == Name)
            {
                try
                {
                    CropFertiPlotsMainAndSecondaryPrintingFilter filter;

                    var bizRes = new BusinessResult();

                    // Ends up as SelectedIds when non-empty, else CycleIds when non-empty, else
                    // this empty list.
                    var listPlotIds = new List<Guid>();
                    // Left null, so GetOrderBy receives only the iteration's SortDescriptions to
                    // build the ordering.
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
                    filter = new CropFertiPlotsMainAndSecondaryPrintingFilter()
                    {
                        PlotIds = listPlotIds,
                        HarvestYearId = _harvestYearId
                    };

                    // Exceptions from the loader are handled in the catch below, and e.DataSource
                    // is then not assigned by this call.
                    e.DataSource = DataAccessDalService.LoadCropMainAndSecondaryForFertiPlot(filter, GetOrderBy(e.Iteration.SortDescriptions, sortedColumns, this), null, bizRes);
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
            // Without a farm ancestor idForDataContext stays null and CycleIds is not touched.
            Iteration parentIterationInFarm = GetParentIterationInTree(FarmIterationRequest.StaticName, iteration);
            if (parentIterationInFarm != null)
            {
                // EXPLOIT_IDT must hold a Guid for the unboxing cast; anything else throws, and
                // this method has no catch.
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
            // Cleared so the data request falls back to the CycleIds built below.
            this.SelectedIds = null;
            var list = new List<Guid>();
            SqlCommand command;
            List<Guid> listPlotIds = null;
            if (this.IterationParameters != null)
            {
                // A null or empty SelectedPlotIds means no plot restriction; a non-empty one
                // narrows the farm's plots to that set.
                listPlotIds = (this.IterationParameters as CropFertiPlotsMainAndSecondaryIterationParameters)?.SelectedPlotIds;
                // The harvest year is kept in the field for NeedIterationData, which has no other
                // source for it.
                _harvestYearId = (this.IterationParameters as CropFertiPlotsMainAndSecondaryIterationParameters).HarvestYearId;
            }


            var connect = this.Connect;
            try
            {
                // The inner join keeps only plots with FertiPlot rows in the same domain. Each
                // matching FertiPlot row yields a row, so a plot with two FertiPlot rows
                // contributes its id twice.
                var commandText = @"SELECT 
                                            PV.Plot.Id 
                                        FROM
                                            PV.Plot
                                            INNER JOIN PV.FertiPlot ON (PV.FertiPlot.DomainId = PV.Plot.DomainId AND PV.FertiPlot.PlotId = PV.Plot.Id)
                                        WHERE
                                            PV.Plot.FarmId = @FarmId
                                            AND
                                            PV.Plot.DomainId = @DomainId ";

                // The IN clause and the @PlotIds table parameter are added under the same
                // condition, so the SQL refers to @PlotIds only when it is supplied.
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

            // An empty result or a caught exception keeps the previous CycleIds. With no selection
            // and plots A and B having one FertiPlot row each, CycleIds becomes A and B and 2 is
            // returned.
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
