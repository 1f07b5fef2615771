/*
 * Provides the calculated-field values of one ferti plot to its report iteration.
 * InitCycleWithParameters takes the ferti plot id from the current record of the enclosing
 * FertiPlotIterationRequest iteration and makes it the only cycle id. NeedIterationData passes
 * that id, the names of the iteration's fields and the harvest year from the iteration parameters
 * to LoadFertiPlotCalculatedProperties, which runs on the request's Connect connection.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Lanlavik.Reporting.Data;
using Lanlavik.Reporting.Data.Behaviors.Request;
using Lanlavik.Reporting.Data.ReportDescription;

using Lanlavik.PV.Common.DalTools;
using Lanlavik.PV.Engine.DataAccess;


namespace Lanlavik.PV.Engine.Printing.IterationRequests
{
    public class FertiPlotCalculatedPropertiesIterationRequest : IterationRequestBase
    {
        /// <summary>
        /// Nom de l'itération
        /// </summary>
        public override string Name
        {
            get { return StaticName; }
        }

        public static string StaticName
        {
            get { return "Parcelle_fumure_champs_calcules"; }
        }

        /// <summary>
        /// Rebuilt on each matching NeedIterationData call from the iteration's field names, then
        /// handed to the filter.
        /// </summary>
        public List<string> UsedFields { get; set; }

        public override bool NeedIterationData(object sender, NeedIterationDataEventArgs e)
        {
            if (e.Iteration.Name == Name)
            {
                try
                {
                    global::Lanlavik.PV.Engine.Printing.DalFilters.FertiPlotCalculatedPropertiesPrintingFilter filter;
                    Data.BusinessResult result;

                    Guid? harvestYearId = ((global::PV.Engine.Entities.Printing.IterationParameters.FertiPlotCalculatedPropertiesIterationParameters)IterationParameters).HarvestYearId;
                    UsedFields = new List<string>();
                    // The filter receives the name of every field declared on the iteration, in
                    // declaration order.
                    UsedFields.AddRange(e.Iteration.Fields.Select(item => { return item.Name; }));

                    filter = new global::Lanlavik.PV.Engine.Printing.DalFilters.FertiPlotCalculatedPropertiesPrintingFilter
                    {
                        // Only the first cycle id is used. If CycleIds is null or empty, the
                        // resulting exception goes to IterationExceptionHandler and no data source
                        // is set.
                        FertiPlotId = CycleIds[0],
                        UsedFields = UsedFields,
                        HarvestYearId = harvestYearId
                    };

                    result = new Data.BusinessResult();
                    e.DataSource = new DataAccessDalService().LoadFertiPlotCalculatedProperties(filter, Connect, result);
                }
                catch (Exception ex)
                {
                    new IterationExceptionHandler().Analyze(ex, this, null);
                }
            }
            else
            {
                NeedOtherIteration(Name, sender, e);
            }
            return true;
        }
        public override void InitCycleWithParameters(Lanlavik.Reporting.Data.ReportDescription.Iteration iteration, out Guid? idForDataContext)
        {
            idForDataContext = null;
            
                Lanlavik.Reporting.Data.ReportDescription.Iteration parentIteration;

                parentIteration = GetParentIterationInTree(FertiPlotIterationRequest.StaticName, iteration);

                if (parentIteration != null)
                {
                    // The casts need non-null Guids in PARC_FUM_PARC_CULT_IDT and PARC_FUM_IDT.
                    idForDataContext = (Guid)parentIteration.CurrentDataRecord["PARC_FUM_PARC_CULT_IDT"];
                    Guid? fertiPlotId = null;

                    fertiPlotId = (Guid)parentIteration.CurrentDataRecord["PARC_FUM_IDT"];
                    
                    InitCycleFromFertiPlotId(fertiPlotId.Value);
                }
        }
        

        /// <summary>
        /// Sets CycleIds to a one-element list and returns 1 for any id, including Guid.Empty, and
        /// clears SelectedIds.
        /// </summary>
        public int InitCycleFromFertiPlotId(Guid fertiPlotId)
        {
            SelectedIds = null;
            var idList = new List<Guid>();
            idList.Add(fertiPlotId);
            CycleIds = idList;

            return idList.Count;
        }
    }
}
