/*
 * Supplies a report iteration with the calculated properties of one crop. InitCycleWithParameters
 * must run first: it reads the crop id from the enclosing crop iteration and stores it as the
 * single entry of CycleIds. NeedIterationData then gathers several inputs and passes them to the
 * data access layer, together with the names of the fields the iteration uses. Those inputs are
 * the farm from the enclosing farm iteration, the harvest year from the crop iteration or the
 * iteration parameters, the selected plots and, for economic margin parameters, an end date.
 * Requests for other iterations are handed to NeedOtherIteration.
 */
using System;
using System.Collections.Generic;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.Printing;
using Lanlavik.PV.Engine.DataAccess;
using Lanlavik.PV.Engine.Printing.DalFilters;
using Lanlavik.PV.Engine.Printing.IterationParameters;
using Lanlavik.Reporting.Data.Behaviors.Request;
using Lanlavik.Reporting.Data.ReportDescription;

namespace Lanlavik.PV.Engine.Printing.IterationRequests
{
    public class CropCalculatedPropertiesIterationRequest : IterationRequestBase
    {
        public override string Name
        {
            get
            {
                return StaticName;
            }
        }

        public static string StaticName
        {
            get { return "Culture_champs_calcules"; }
        }

        public List<string> UsedFields { get; set; }

        /// <summary>
        /// Loads data only for its own iteration name. It returns true on every path, including
        /// when loading throws, because exceptions go to IterationExceptionHandler.Analyze.
        /// </summary>
        public override bool NeedIterationData(object sender, NeedIterationDataEventArgs e)
        {
            if (e.Iteration.Name == Name)
            {
                try
                {
                    CropCalculatedPropertiesFilter filter;
                    Guid harvestYearId = Guid.Empty;
                    List<Guid> plotIds = new List<Guid>();
                    Guid? farmId = null;
                    DateTime? endDate = null;

                    // The end date is filled only for EconomicMarginDocumentParameters; with any
                    // other parameters type it stays null.
                    if (ReportingRequest.SpecificParameters is EconomicMarginDocumentParameters)
                    {
                        var specificParameters = ReportingRequest.SpecificParameters as EconomicMarginDocumentParameters;

                        if (specificParameters != null)
                        {
                            endDate = specificParameters.EndDate;
                        }
                    }

                    var farmTreeParent = GetIterationInTree(FarmIterationRequest.StaticName, e.Iteration);

                    if (farmTreeParent != null)
                    {
                        farmId = (Guid)farmTreeParent.CurrentDataRecord["EXPLOIT_IDT"];
                    }

                    var cropTreeParent = GetIterationInTree(CropIterationRequest.StaticName, e.Iteration);

                    if (cropTreeParent != null)
                    {
                        harvestYearId = (Guid)cropTreeParent.CurrentDataRecord["CAMPAGNE_IDT"];
                    }

                    // A harvest year read from the crop iteration wins, and the parameters fill it
                    // only while it is still Guid.Empty. The plot list from the parameters
                    // replaces the empty default whenever parameters are present, even when the
                    // crop supplied the year.
                    if (IterationParameters != null)
                    {
                        if (harvestYearId == Guid.Empty)
                        {
                            harvestYearId = ((CropCalculatedPropertiesIterationParameters)IterationParameters).HarvestYearId;
                        }

                        plotIds = ((CropCalculatedPropertiesIterationParameters)IterationParameters).SelectedPlotIds;
                    }

                    // Rebuilt on each call, so UsedFields lists only the fields of the iteration
                    // being served now.
                    UsedFields = new List<string>();

                    // Check Used fields
                    foreach (Field field in e.Iteration.Fields)
                    {
                        UsedFields.Add(field.Name);
                    }

                    // CycleIds[0] is the crop id stored by InitCycleFromCropId. Without that cycle
                    // setup this index fails and the error ends in the catch block.
                    filter = new CropCalculatedPropertiesFilter
                    {
                        CropId = CycleIds[0],
                        UsedFields = UsedFields,
                        HarvestYearId = harvestYearId,
                        SelectedPlotIds = plotIds,
                        FarmId = farmId,
                        EndDate = endDate
                    };

                    // For these two document codes the harvest year filter is cleared after the
                    // filter is built, whichever source supplied the year.
                    if (ReportingRequest.CurrentDocumentCode == EnumHelperPV.StringValueOf(DocumentCodes.GestionCultureETR) || ReportingRequest.CurrentDocumentCode == EnumHelperPV.StringValueOf(DocumentCodes.MargeEconomique))
                    {
                        filter.HarvestYearId = Guid.Empty;
                    }

                    var br = new Data.BusinessResult();

                    e.DataSource = new DataAccessDalService().LoadCropCalculatedProperties(filter, Connect, br);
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

        public override void InitCycleWithParameters(Iteration iteration, out Guid? idForDataContext)
        {
            idForDataContext = null;

            // The IDT of the enclosing crop record serves both as the data-context id and as the
            // cycle's crop id. With no crop iteration above, both stay unset.
            var tree = GetParentIterationInTree(CropIterationRequest.StaticName, iteration);

            if (tree != null)
            {
                idForDataContext = (Guid)tree.CurrentDataRecord["IDT"];
                InitCycleFromCropId(idForDataContext.Value);
            }
        }

        #region Cycle initialization

        /// <summary>
        /// Clears SelectedIds and builds a one-entry cycle holding cropId, so CycleIds is always
        /// replaced and the result is 1.
        /// </summary>
        public int InitCycleFromCropId(Guid cropId)
        {
            SelectedIds = null;
            var reportDataCycleIds = new List<Guid>();

            reportDataCycleIds.Add(cropId);

            if (reportDataCycleIds.Count > 0)
            {
                CycleIds = reportDataCycleIds;
            }

            return reportDataCycleIds.Count;
        }

        #endregion
    }  
}
