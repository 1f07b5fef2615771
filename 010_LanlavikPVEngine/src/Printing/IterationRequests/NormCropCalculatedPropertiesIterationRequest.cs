/*
 * Supplies calculated properties for one norm crop at a time to the
 * "Culture_norme_champs_calcules" iteration. InitCycleWithParameters takes ID_UNIQUE from the
 * current record of the enclosing norm crop iteration and makes it the single entry of CycleIds.
 * NeedIterationData then builds a NormCropCalculatedPropertiesFilter from that id, the farm id
 * found in the tree, the harvest year from the parameters and the names of the fields the
 * iteration uses, and loads the result through DataAccessDalService with this request's Connect.
 */
using System;
using System.Collections.Generic;
using Lanlavik.Data;
using Lanlavik.PV.Engine.Printing.DalFilters;
using Lanlavik.PV.Engine.Printing.IterationParameters;
using Lanlavik.Reporting.Data.Behaviors.Request;
using Lanlavik.PV.Engine.DataAccess;
using Lanlavik.Reporting.Data.ReportDescription;
using Lanlavik.Data.FormatState;
using DALFilters = PV.Engine.Entities.Printing.DalFilters;
using PV.Engine.Entities.Printing.IterationParameters;
using Lanlavik.PV.Common.DalTools;
using Microsoft.Data.SqlClient;
using Lanlavik.Progiciel.Data;

namespace Lanlavik.PV.Engine.Printing.IterationRequests
{
    public class NormCropCalculatedPropertiesIterationRequest : IterationRequestBase
    {
        public override string Name => StaticName;

        public static string StaticName => "Culture_norme_champs_calcules";

        /// <summary>
        /// Rebuilt on every data request from the requested iteration's field list.
        /// </summary>
        public List<string> UsedFields { get; set; }

        public override bool NeedIterationData(object sender, NeedIterationDataEventArgs e)
        {
            if (e.Iteration.Name == Name)
            {
                try
                {
                    // Stays Guid.Empty when there are no iteration parameters.
                    var harvestYearId = Guid.Empty;
                    Iteration farmIteration = GetIterationInTree(FarmIterationRequest.StaticName, e.Iteration);
                    Guid? farmId = null;
                    if (farmIteration != null)
                    {
                        // farmId stays null when no farm iteration is found in the tree.
                        farmId = (Guid?)farmIteration.CurrentDataRecord["EXPLOIT_IDT"];
                    }

                    if (IterationParameters != null)
                    {
                        harvestYearId = (this.IterationParameters as NormCropCalculatedPropertiesIterationParameters).HarvestYearId;
                    }
                    UsedFields = new List<string>();
                    foreach (Field field in e.Iteration.Fields)
                    {
                        UsedFields.Add(field.Name);
                    }
                    var filter = new NormCropCalculatedPropertiesFilter()
                        {
                            NormCropId = CycleIds[0],
                            UsedFields = UsedFields,
                            HarvestYearId = harvestYearId,
                            FarmId = farmId
                        };
                    var result = new BusinessResult();
                    e.DataSource = new DataAccessDalService().LoadNormCropCalculatedProperties(filter, Connect, result);
                }
                catch (Exception ex)
                {
                    new IterationExceptionHandler().Analyze(ex, this);
                }
            }
            else
            {
                NeedOtherIteration(Name, sender, e);
            }
            return true;
        }

        public override void InitCycleWithParameters(Iteration iteration, out Guid? idForDataContext)
        {
            idForDataContext = null;
            // Without a parent norm crop iteration, idForDataContext stays null and CycleIds is
            // not set.
            var parentIteration = GetParentIterationInTree(NormCropIterationRequest.StaticName, iteration);
            if (parentIteration != null)
            {
                idForDataContext = (Guid)parentIteration.CurrentDataRecord["ID_UNIQUE"];
                InitCycleFromNormCropId((Guid)parentIteration.CurrentDataRecord["ID_UNIQUE"]);
            }
        }

        /// <summary>
        /// Always stores a one-element list, so CycleIds becomes [normCropId] and the return value
        /// is 1.
        /// </summary>
        public int InitCycleFromNormCropId(Guid normCropId)
        {
            SelectedIds = null;

            var normCropIds = new List<Guid>();

            normCropIds.Add(normCropId);

            if (normCropIds.Count > 0)
            {
                CycleIds = normCropIds;
            }
            return normCropIds.Count;
        }
    }

}
