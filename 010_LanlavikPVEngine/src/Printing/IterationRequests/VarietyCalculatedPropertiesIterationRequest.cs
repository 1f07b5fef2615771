/*
 * Supplies a report iteration with the calculated properties of a single variety.
 * InitCycleWithParameters copies VARIETE_IDT from the parent variety iteration into CycleIds.
 * NeedIterationData reads CycleIds[0] back and builds a VarietyCalculatedPropertiesFilter from it,
 * along with farm, crop, harvest year, plot and field information, then loads the data through
 * DataAccessDalService with this request's connection.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using Lanlavik.Data;
using Lanlavik.PV.Common.Printing;
using Lanlavik.PV.Engine.Printing.IterationParameters;
using Lanlavik.PV.Engine.Printing.DalFilters;
using Lanlavik.PV.Engine.DataAccess;
using Lanlavik.Reporting.Data.Behaviors;
using Lanlavik.Reporting.Data.Behaviors.Request;
using System.Collections.Generic;
using Lanlavik.Reporting.Data.ReportDescription;
using Lanlavik.PV.Common;
using Lanlavik.Progiciel.Data;
using Lanlavik.Data.FormatState;
using Lanlavik.PV.Engine.Printing;

namespace Lanlavik.PV.Engine.Printing.IterationRequests
{
    public class VarietyCalculatedPropertiesIterationRequest : IterationRequestBase
    {
        public override string Name => StaticName;

        public static string StaticName => "Variete_champs_calcules";

        /// <summary>
        /// Rebuilt from the iteration's fields on each NeedIterationData call for this iteration,
        /// replacing the previous list.
        /// </summary>
        public List<string> UsedFields { set; get; }

        public override void InitCycleWithParameters(Iteration iteration, out Guid? idForDataContext)
        {
            idForDataContext = null;
            var varietyIteration = GetParentIterationInTree(VarietyIterationRequest.StaticName, iteration);

            // Without a parent variety iteration, the cycle ids are not set.
            if(varietyIteration != null)
            {
                idForDataContext = (Guid)varietyIteration.CurrentDataRecord["VARIETE_IDT"];
                InitCycleFromVarietyId(idForDataContext.Value);
            }
        }

        /// <summary>
        /// this method set all VARIETE Id from the VARIETE parameter
        /// </summary>
        /// <param name="varietyId"></param>
        public int InitCycleFromVarietyId(Guid varietyId)
        {
            // Clear selected ids
            SelectedIds = null;
            var newCycleIds = new List<Guid>();

            // The id is added unconditionally, so the count is always 1 and CycleIds is always
            // replaced, even with an empty Guid.
            newCycleIds.Add(varietyId);

            if (newCycleIds.Count > 0)
            {
                CycleIds = newCycleIds;
            }

            return newCycleIds.Count;
        }

        public override bool NeedIterationData(object sender, NeedIterationDataEventArgs e)
        {
            if (e.Iteration.Name == Name)
            {
                try
                {
                    VarietyCalculatedPropertiesFilter filter;
                    var dalService = new DataAccessDalService();
                    var result = new BusinessResult();

                    var harvestYearId = Guid.Empty;
                    var plotIds = new List<Guid>();
                    Guid? farmId = null;
                    Guid? cropId = null;

                    // try to get id with iteration data
                    var farmIteration = GetIterationInTree(FarmIterationRequest.StaticName, e.Iteration);
                    // The farm iteration is searched with GetIterationInTree; farmId stays null
                    // when none is found.
                    if (farmIteration != null){
                        farmId = (Guid)farmIteration.CurrentDataRecord["EXPLOIT_IDT"];
                    }

                    var variety = GetParentIterationInTree(VarietyIterationRequest.StaticName, e.Iteration);

                    if (variety != null)
                    {
                        cropId = (Guid)variety.CurrentDataRecord["VARIETE_CULTURE_IDT"];

                        // Only the NFlux declaration table takes the harvest year from the variety
                        // record. Other documents fall back to the parameters below.
                        if (ReportingRequest.CurrentDocumentCode == DocumentCodes.DeclarationNFluxTable.GetDataValue()){
                            harvestYearId = (Guid)variety.CurrentDataRecord["IDT_CAMPAGNE"];
                        }
                    }

                    // use paramaters to build filter
                    if (IterationParameters != null){
                        // A harvest year already read from the variety record wins over the
                        // parameter value. Plot ids, by contrast, are always taken from the
                        // parameters when they exist.
                        if (harvestYearId.IsNullOrEmpty()){
                            harvestYearId = ((VarietyCalculatedPropertiesIterationParameters)IterationParameters).HarvestYearId;
                        }

                        plotIds = ((VarietyCalculatedPropertiesIterationParameters)IterationParameters).SelectedPlotIds;
                    }

                    UsedFields = new List<string>();

                    foreach (var field in e.Iteration.Fields)
                    {
                        UsedFields.Add(field.Name);
                    }

                    // CycleIds[0] exists only after InitCycleWithParameters or
                    // InitCycleFromVarietyId has set the cycle. A null or empty list makes this
                    // throw, and the exception is passed to IterationExceptionHandler.
                    filter = new VarietyCalculatedPropertiesFilter
                    {
                        VarietyId = CycleIds[0], 
                        UsedFields = UsedFields,
                        HarvestYearId = harvestYearId,
                        SelectedPlotIds = plotIds,
                        FarmId = farmId,
                        CropId = cropId
                    };

                    if (ReportingRequest.CurrentDocumentCode  == EnumHelperPV.StringValueOf(DocumentCodes.PerformancesPerAreaUnit) ||
                        ReportingRequest.CurrentDocumentCode == EnumHelperPV.StringValueOf(DocumentCodes.PerformancesPerplotUnit))
                    {
                        // harvest year is empty when document is PerformancesPerAreaUnit; we compute over all the harvest years 8547
                        filter.HarvestYearId = Guid.Empty;
                    }

                    // Unlike the other loaders shown, this call also receives the request's
                    // Connect.
                    e.DataSource = dalService.LoadVarietyCalculatedProperties(filter, Connect, result);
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
    }
}
