/*
 * Loads the harvest years printed by the report iteration with this request's name. It has no
 * query of its own: NeedIterationData loads the harvest years whose ids are in SelectedIds, or
 * else in CycleIds, and InitCycleWithParameters only reports no data-context id. Its StaticName is
 * how the harvest-without-delivery-third request finds its parent iteration.
 */
using System;
using System.Collections.Generic;
using IC.Core.Annotations;
using Lanlavik.Data;
using Lanlavik.Data.FormatState;
using Lanlavik.PV.Engine.DataAccess;
using Lanlavik.Reporting.Data;
using Lanlavik.Reporting.Data.Behaviors.Request;
using Lanlavik.Reporting.Data.ReportDescription;

namespace Lanlavik.PV.Engine.Printing.IterationRequests
{
    [UsedImplicitly]
    /// <summary>
    /// Request which loads the Harvest Year in order to print it
    /// </summary>
    public class HarvestYearIterationRequest : IterationRequestBase
    {

        #region Properties

        [UsedImplicitly]
        new public static string StaticName
        {
            get { return "Campagne"; }
        }

        [UsedImplicitly]
        public override string Name
        {
            get { return StaticName; }
        }

        #endregion

        #region Methods

        /// <summary>
        /// Methode qui charge les données pour le report Harvest Year
        /// </summary>
        public override bool NeedIterationData(object sender, NeedIterationDataEventArgs e)
        {
            if (e.Iteration.Name == Name)
            {
                try
                {
                    global::PV.Engine.Entities.Printing.DalFilters.HarvestYearPrintingFilter filter;
                    BusinessResult rules = new BusinessResult();
                    // currentSortedColumn stays null here, so GetOrderBy receives only the
                    // iteration's sort descriptions.
                    List<SortedColumn> currentSortedColumn = null;
                    List<Guid> harvestYearIds = new List<Guid>();

                    // SelectedIds take precedence over CycleIds; with neither, an empty id list
                    // goes to the filter.
                    if (SelectedIds != null && SelectedIds.Count > 0)
                    {
                        harvestYearIds = SelectedIds;
                    }
                    else if (CycleIds != null && CycleIds.Count > 0)
                    {
                        harvestYearIds = CycleIds;
                    }

                    filter = new global::PV.Engine.Entities.Printing.DalFilters.HarvestYearPrintingFilter()
                    {
                        HarvestYearIds = harvestYearIds
                    };

                    e.DataSource = new DataAccessDalService().LoadHarvestYear(filter, GetOrderBy(e.Iteration.SortDescriptions, currentSortedColumn, this), null, rules);
                }
                catch (Exception exception)
                {
                    new IterationExceptionHandler().Analyze(exception, this);
                }
            }
            else
            {
                NeedOtherIteration(Name, sender, e);
            }

            return true;
        }

        /// <summary>
        /// Only clears the data-context id and leaves SelectedIds and CycleIds untouched.
        /// </summary>
        public override void InitCycleWithParameters(Reporting.Data.ReportDescription.Iteration iteration, out Guid? idForDataContext)
        {
            idForDataContext = null;
        }



        #endregion

    }
}
