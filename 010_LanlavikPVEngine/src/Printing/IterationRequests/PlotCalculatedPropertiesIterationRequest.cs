/*
 * Computes plot-level calculated values for a report iteration, for one plot at a time.
 * InitCycleWithParameters finds the plot id in the iteration tree: first from a plot ancestor,
 * then from a supply action ancestor, then from a harvest action iteration. InitCycleFromPlotId
 * then makes that id the single cycle entry. NeedIterationData builds a
 * PlotCalculatedPropertiesPrintingFilter from several sources: the template's field names, the
 * iteration parameters, the document's unit conversion, the itinerary settings of the reporting
 * request, and the TFI rule from CanComputeTfi. It then loads the rows through
 * DataAccessDalService and sets them as the data source.
 */
using Lanlavik.Data;
using Lanlavik.Data.FormatState;
using Lanlavik.PV.Common.DalTools;
using Lanlavik.PV.Common.Printing;
using Lanlavik.PV.Engine.DataAccess;
using Lanlavik.PV.Engine.Printing.DalFilters;
using Lanlavik.PV.Engine.Printing.IterationParameters;
using Lanlavik.PV.Engine.Printing.ReportingRequests.PlotSelection;
using Lanlavik.Reporting.Data;
using Lanlavik.Reporting.Data.Behaviors.Request;
using Lanlavik.Reporting.Data.ReportDescription;
using Microsoft.Data.SqlClient;
using System.Collections.Generic;
using Lanlavik.PV.Common;
using System;

namespace Lanlavik.PV.Engine.Printing.IterationRequests
{
    /// <summary>
    /// Classe permettant de rapatrier les calculs sur la parcelle nécessaires à certaines sorties Word
    /// </summary>
    public class PlotCalculatedPropertiesIterationRequest : IterationRequestBase
    {
        /// <summary>
        ///     Obtient le nom présent dans le schéma
        /// </summary>
        public override string Name => StaticName;

        /// <summary>
        ///     Obtient le nom présent dans le schéma
        /// </summary>
        public static string StaticName => "Parcelle_culturale_champs_calcules";

        /// <summary>
        ///     Liste des champs utilisés dans cette itérations
        /// </summary>
        public List<string> UsedFields { get; set; }

        /// <summary>
        ///     Méthode déclenchée sur l'évènement d'Isaprint indiquant que l'itération courante a besoin d'être resolue
        /// </summary>
        /// <param name="sender">L'objet qui a declenché l'evènement</param>
        /// <param name="e">Les propriétés de l'évènement</param>
        /// <returns>Vrai, si c'est lancé avec succès</returns>
        public override bool NeedIterationData(object sender, NeedIterationDataEventArgs e)
        {
            // Only a request for this iteration's name is served. Any other request goes to
            // NeedOtherIteration, since the try/catch is the whole if-body.
            if (e.Iteration.Name == this.Name)
                try
                {
                    // These defaults hold when the document is not one of the three itinerary
                    // kinds below: no status list, period kind 1 and no date bounds.
                    List<int> actionStatusIds = null;
                    int periodKindId = 1;
                    DateTime? startingDate = null;
                    DateTime? endingDate = null;
                    // IterationParameters must be a PlotCalculatedPropertiesIterationParameters.
                    // Any other type makes this cast throw, and the error ends in the catch below.
                    var harvestYearId = ((PlotCalculatedPropertiesIterationParameters)this.IterationParameters).HarvestYearId;
                    // This default factor is kept only when ReportingRequest is null. Otherwise it
                    // is replaced by the dictionary value for the current document kind, or by the
                    // one for the plot kind.
                    var surfaceUnitConversion = 10000m;
                    var isUndersownActionIncluded = false;

                    // UsedFields is rebuilt on every request from the iteration's template fields,
                    // so the loader is told exactly which calculated fields are printed.
                    UsedFields = new List<string>();

                    foreach (var field in e.Iteration.Fields)
                        UsedFields.Add(field.Name);

                    IterationParametersDic.TryGetValue(e.Iteration.ParentIteration.Name, out IterationParametersBase parentIterationParameters);

                    // Only the plot selection with action request can include undersown actions.
                    // The document parameter is an integer, and only the value 1 turns them on.
                    if (this.ReportingRequest is PlotSelectionWithActionReportingRequest)
                    {
                        isUndersownActionIncluded = ((PlotSelectionWithActionDocumentParameters)this.ReportingRequest.SpecificParameters).IsUndersownActionIncluded == 1;
                    }

                    //Ajoute la recherche sur les surfaces et les volumes d'arrosage non convertis pour la carte TTE impression à la demande #4484
                    if (ReportingRequest != null)
                    {
                        //Recherche la convertion de l'Unité de surface pour tout sauf la parcelle
                        if (ReportingRequest.DocumentParameters.UniqueFieldsParameters.DicUnitConversionFromDocumentKinds.ContainsKey(this.ReportingRequest.CurrentDocumentKind))
                            surfaceUnitConversion = ReportingRequest.DocumentParameters.UniqueFieldsParameters.DicUnitConversionFromDocumentKinds[this.ReportingRequest.CurrentDocumentKind];
                        else
                        {
                            // Par défaut Impression parcelle, unité valoriant 1.
                            surfaceUnitConversion = ReportingRequest.DocumentParameters.UniqueFieldsParameters.DicUnitConversionFromDocumentKinds[Lanlavik.PV.Common.Printing.DocumentKinds.Plot];
                        }
                    }

                    // The three itinerary parameter types carry the same four settings. The first
                    // type that matches supplies the action statuses, period kind and date range.
                    if (this.ReportingRequest.SpecificParameters is TechnicalItineraryDocumentParameters)
                    {
                        actionStatusIds = ((TechnicalItineraryDocumentParameters)this.ReportingRequest.SpecificParameters).ActionStatusIds;
                        periodKindId = ((TechnicalItineraryDocumentParameters)this.ReportingRequest.SpecificParameters).PeriodKindId;
                        startingDate = ((TechnicalItineraryDocumentParameters)this.ReportingRequest.SpecificParameters).StartingDate;
                        endingDate = ((TechnicalItineraryDocumentParameters)this.ReportingRequest.SpecificParameters).EndingDate;
                    }
                    else if (this.ReportingRequest.SpecificParameters is EconomicTechnicalItineraryDocumentParameters)
                    {
                        actionStatusIds = ((EconomicTechnicalItineraryDocumentParameters)this.ReportingRequest.SpecificParameters).ActionStatusIds;
                        periodKindId = ((EconomicTechnicalItineraryDocumentParameters)this.ReportingRequest.SpecificParameters).PeriodKindId;
                        startingDate = ((EconomicTechnicalItineraryDocumentParameters)this.ReportingRequest.SpecificParameters).StartingDate;
                        endingDate = ((EconomicTechnicalItineraryDocumentParameters)this.ReportingRequest.SpecificParameters).EndingDate;
                    }
                    else if (this.ReportingRequest.SpecificParameters is ExternalTechnicalItineraryDocumentParameters)
                    {
                        actionStatusIds = ((ExternalTechnicalItineraryDocumentParameters)this.ReportingRequest.SpecificParameters).ActionStatusIds;
                        periodKindId = ((ExternalTechnicalItineraryDocumentParameters)this.ReportingRequest.SpecificParameters).PeriodKindId;
                        startingDate = ((ExternalTechnicalItineraryDocumentParameters)this.ReportingRequest.SpecificParameters).StartingDate;
                        endingDate = ((ExternalTechnicalItineraryDocumentParameters)this.ReportingRequest.SpecificParameters).EndingDate;
                    }
                    
                    // PlotId is the first cycle id, or Guid.Empty when the cycle is empty.
                    // SelectedPlotIds carries the user's selection separately, so the loader
                    // receives both.
                    var INPlotCalculatedPropertiesIn = new PlotCalculatedPropertiesPrintingFilter 
                    {
                        PlotId = CycleIds.Count > 0 ? CycleIds[0] : Guid.Empty, 
                        UsedFields = UsedFields, 
                        HarvestYearId = (Guid)harvestYearId, 
                        SelectedPlotIds = IterationParameters.SelectedIds,
                        DrenchVolumeUnitConversion = ((PlotCalculatedPropertiesIterationParameters)this.IterationParameters).DrenchVolumeUnitConversion,
                        SurfaceUnitConversion = surfaceUnitConversion,
                        IsUndersownActionIncluded = isUndersownActionIncluded,
                        ActionStatusIds = actionStatusIds,
                        PeriodKindId = periodKindId,
                        StartingDate = startingDate,
                        EndingDate = endingDate,
                        CanComputeTfi = CanComputeTfi()
                    };

                    //Récupère les actions réalisées pour cette parcelle, quelque soit le millésime RG #10801
                    if (this.ReportingRequest.CurrentDocumentCode == EnumHelperPV.StringValueOf(DocumentCodes.PlotSelection) ||
                        this.ReportingRequest.CurrentDocumentCode == EnumHelperPV.StringValueOf(DocumentCodes.PlotSelectionWithAction) ||
                        this.ReportingRequest.CurrentDocumentCode == EnumHelperPV.StringValueOf(DocumentCodes.PlotSelectionPrinting))
                        INPlotCalculatedPropertiesIn.HarvestYearId = Guid.Empty;

                    var outBusinessResult = new BusinessResult();

                    // The loader gets the filter built above, the connection from Connect and a
                    // fresh BusinessResult. Its result becomes the iteration's data source.
                    e.DataSource = DataAccessDalService.LoadPlotCalculatedProperties(INPlotCalculatedPropertiesIn, Connect, outBusinessResult);
                }
                catch (Exception dbException)
                {
                    var iterationExceptionHandler = new IterationExceptionHandler();
                    iterationExceptionHandler.Analyze(dbException, this);
                }
            else
                NeedOtherIteration(Name, sender, e);

            return true;
        }

        /// <summary>
        /// The cycle always holds exactly the given id, so CycleIds is replaced every time and 1 is
        /// returned, even for Guid.Empty.
        /// </summary>
        public int InitCycleFromPlotId(Guid plotId)
        {
            SelectedIds = null;

            var cycleIds = new List<Guid> { plotId };

            if (cycleIds.Count > 0)
                CycleIds = cycleIds;

            return cycleIds.Count;
        }

        public override void InitCycleWithParameters(Iteration iteration, out Guid? idForDataContext)
        {
            // The plot id is looked for in three places, and the first one found wins: a plot
            // ancestor, then a supply action ancestor, then a harvest action iteration.
            idForDataContext = null;
            var parentIteration =
                GetParentIterationInTree(PlotIterationRequest.StaticName, iteration);
            if (parentIteration != null)
            {
                // This return keeps a plot found above from being replaced by the supply or
                // harvest lookups below.
                idForDataContext = (Guid?)parentIteration.CurrentDataRecord["PARC_IDT"];
                InitCycleFromPlotId(idForDataContext.Value);
                return;
            }
            parentIteration =
                GetParentIterationInTree(PlotActionSupportSupplyIterationRequest.StaticName, iteration);
            if (parentIteration != null)
            {
                idForDataContext = (Guid?)parentIteration.CurrentDataRecord["PINTERVAPPRO_IDT_PLOT"];
                InitCycleFromPlotId(idForDataContext.Value);
            }
            else
            {
                // Unlike the two lookups above, this one uses GetIterationInTree rather than
                // GetParentIterationInTree to reach the harvest iteration.
                var iteration2 =
                    GetIterationInTree(PlotActionSupportHarvestIterationRequest.StaticName, iteration);
                if (iteration2 != null)
                {
                    idForDataContext = (Guid?)iteration2.CurrentDataRecord["PINTERVPRODREC_PLOTID"];
                    InitCycleFromPlotId(idForDataContext.Value);
                }
            }
        }

        /// <summary>
        /// The decision is delegated to the supply action request, so both requests answer the same
        /// way for a given country, customer kind, user kind and mobility mode.
        /// </summary>
        public bool CanComputeTfi()
        {
            return PlotActionSupportSupplyIterationRequest.CanComputeTfi(
                ReportingRequest.DocumentParameters.UniqueFieldsParameters.ManagedCountry,
                ReportingRequest.DocumentParameters.UniqueFieldsParameters.CustomerKind,
                ReportingRequest.DocumentParameters.UniqueFieldsParameters.UserKind,
                ReportingRequest.DocumentParameters.UniqueFieldsParameters.CurrentOrganismMobilityMode);
        }
    }
}
