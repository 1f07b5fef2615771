/*
 * Supplies PAC crop rows for a farm to the "Culture_PAC" report iteration. InitCycleWithParameters
 * takes EXPLOIT_IDT from the parent farm iteration's current record and passes it to
 * InitCycleFromFarmId. That method queries the distinct PAC crop ids of the farm's plots and
 * stores them as CycleIds. It only counts plots in the current domain with plot kind id 1, a
 * non-null islet, and the parameter's harvest year when one is set. NeedIterationData passes
 * SelectedIds, or else CycleIds, to LoadPACCrop along with the farm id and harvest year.
 */
using System;
using System.Collections.Generic;
using System.Data;
using Microsoft.Data.SqlClient;
using Lanlavik.Progiciel.Data;
using Lanlavik.Data;
using Lanlavik.Reporting.Data.Behaviors.Request;
using Lanlavik.Reporting.Data.ReportDescription;
using Lanlavik.Data.FormatState;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.DalTools;
using Lanlavik.PV.Engine.Printing.IterationParameters;
using Lanlavik.PV.Engine.Printing.DalFilters;
using Lanlavik.PV.Engine.DataAccess;

namespace Lanlavik.PV.Engine.Printing.IterationRequests
{
    /// <summary>
    /// PACCropIterationRequest
    /// <summary>
    public class PACCropIterationRequest : IterationRequestBase
    {

        #region Public methods

        #region IIterationRequest Members

        /// <summary>
        /// Name
        /// </summary>
        public override string Name
        {
            get
            {
                return StaticName;
            }
        }

        /// <summary>
        /// Name static
        /// </summary>
        public static string StaticName
        {
            get
            {
                return "Culture_PAC";
            }
        }

        /// <summary>
        /// InitCycleWithParameters
        /// </summary>
        public override void InitCycleWithParameters(Reporting.Data.ReportDescription.Iteration iteration, out Guid? idForDataContext)
        {
            idForDataContext = null;
            // If there is no parent farm iteration, no query runs and the context id stays null.
            Reporting.Data.ReportDescription.Iteration farmIterationRequest = GetParentIterationInTree(FarmIterationRequest.StaticName, iteration);
            if (farmIterationRequest != null)
            {
                idForDataContext = (System.Guid)farmIterationRequest.CurrentDataRecord["EXPLOIT_IDT"];
                InitCycleFromFarmId(idForDataContext);
            }
        }

        /// <summary>
        /// InitCycleFromFarmId
        /// </summary>
        /// <returns>int</returns>
        public int InitCycleFromFarmId(Guid? farmId)
        {
            // The list is named SuppliesToPrint but collects PAC crop ids. Clearing SelectedIds
            // here lets NeedIterationData fall back to the ids this query finds.
            SelectedIds = null;
            List<Guid> SuppliesToPrint = new List<Guid>();

            SqlCommand selectCommand;

            // With no parameters, or with a null or empty harvest year, the query covers every
            // harvest year of the farm.
            Guid? harvestYearId = null;
            if (IterationParameters != null)
            {
                harvestYearId = ((PACCropIterationParameters)this.IterationParameters).HarvestYearId;
            }

            // Uses the base class connection without disposing it.
            Connect connect = this.Connect;
            try
            {
                // PlotPAC is joined to Plot on PlotPACId and domain, and PACCrop is joined on its
                // id only. DISTINCT makes a crop linked to several plots appear once.
                string query =
                    @"
					    SELECT DISTINCT
						    PV.PACCrop.Id
					    FROM
						    PV.Plot
                        INNER JOIN PV.PlotPAC ON (PV.PlotPAC.PlotPACId = PV.Plot.Id AND PV.PlotPAC.DomainId = PV.Plot.DomainId)
                        INNER JOIN PV.PACCrop ON PV.PACCrop.Id = PV.PlotPAC.PACCropId
					    WHERE
						    PV.Plot.DomainId = @DomainId
						    AND
						    PV.Plot.FarmId = @FarmId
                        AND
                        PV.Plot.IsletId IS NOT NULL 
                        AND
						    PV.Plot.PVPlotKindId = @PVPlotKindId";

                // The harvest year clause and its parameter are added under the same condition, so
                // the SQL and the parameter list stay consistent.
                if (!(GuidHelper.IsNullOrEmpty(harvestYearId)))
                {
                    query +=
                        @" AND
                                    PV.Plot.HarvestYearId = @HarvestYearId ";
                }

                selectCommand = connect.CreateSqlCommand(query);

                selectCommand.Parameters.Clear();
                selectCommand.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
                selectCommand.Parameters.Add(SqlQueryService.CreateNullableGuidParameter("@FarmId", farmId));
                // The plot kind filter is fixed at 1 for every call.
                selectCommand.Parameters.Add(SqlQueryService.CreateIntParameter("@PVPlotKindId", 1));
                if (!(GuidHelper.IsNullOrEmpty(harvestYearId)))
                {
                    selectCommand.Parameters.Add(SqlQueryService.CreateNullableGuidParameter("@HarvestYearId", harvestYearId));
                }

                using (SqlDataReader reader = selectCommand.ExecuteReader(CommandBehavior.Default))
                {
                    while (reader.Read())
                    {

                        // Each row adds the Id column, which is the PAC crop id.
                        SuppliesToPrint.Add(SqlQueryService.GetGuidFromDataReader(reader, "Id"));
                    }
                    reader.Close();
                }


            }
            catch (Exception ex)
            {
                // A failure is passed to the handler, and the method continues with the ids read
                // so far.
                IterationExceptionHandler iteh = new IterationExceptionHandler();
                iteh.Analyze(ex, this);
            }

            // CycleIds is replaced only when at least one crop was found. With zero results the
            // earlier CycleIds is kept and 0 is returned.
            if (SuppliesToPrint.Count > 0)
            {
                CycleIds = SuppliesToPrint;
            }
            return SuppliesToPrint.Count;
        }

        /// <summary>
        /// NeedIterationData
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        /// <returns></returns>
        public override bool NeedIterationData(object sender, NeedIterationDataEventArgs e)
        {
            // Only the "Culture_PAC" iteration is served; other names go to NeedOtherIteration.
            // Exceptions are passed to the handler, and true is always returned.
            if (e.Iteration.Name == this.Name)
            {
                try
                {
                    PACCropFilter oFilter;
                    BusinessResult oBusinessResult = new BusinessResult();
                    List<SortedColumn> oSortedColumns = null;

                    Guid? oHarvestYearId = null;
                    List<Guid> oPACCropIds = new List<Guid>();
                    Guid oFarmId = Guid.Empty;
                    // The farm id is read from the parent farm iteration. It stays Guid.Empty when
                    // there is no such parent.
                    Reporting.Data.ReportDescription.Iteration farmIterationRequest = GetParentIterationInTree(FarmIterationRequest.StaticName, e.Iteration);
                    if (farmIterationRequest != null)
                    {
                        oFarmId = (System.Guid)farmIterationRequest.CurrentDataRecord["EXPLOIT_IDT"];
                    }
                    if (IterationParameters != null)
                    {
                        oHarvestYearId = ((PACCropIterationParameters)this.IterationParameters).HarvestYearId;
                    }
                    // A non-empty SelectedIds takes precedence over CycleIds. When both are empty,
                    // the filter gets an empty list rather than null.
                    if (SelectedIds != null && SelectedIds.Count > 0)
                    {
                        oPACCropIds = SelectedIds;
                    }
                    else if (CycleIds != null && CycleIds.Count > 0)
                    {
                        oPACCropIds = CycleIds;
                    }


                    oFilter = new PACCropFilter();
                    oFilter.PACCropIds = oPACCropIds;
                    oFilter.HarvestYearId = oHarvestYearId;
                    oFilter.FarmId = oFarmId;
                    // The iteration's sort descriptions become the ordering through GetOrderBy,
                    // with no predefined sorted columns supplied.
                    e.DataSource = new DataAccessDalService().LoadPACCrop(oFilter, GetOrderBy(e.Iteration.SortDescriptions, oSortedColumns, this), null, oBusinessResult);
                }
                catch (Exception ex)
                {
                    IterationExceptionHandler iteh = new IterationExceptionHandler();
                    iteh.Analyze(ex, this);
                }

            }
            else
            {
                this.NeedOtherIteration(this.Name, sender, e);
            }

            return true;
        }

        #endregion

        #endregion
    }
}
