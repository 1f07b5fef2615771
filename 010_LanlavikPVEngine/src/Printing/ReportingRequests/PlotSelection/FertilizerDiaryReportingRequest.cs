/*
 * Builds the fertilizer diary report request on a plot selection. After the base class fills the
 * iteration parameter dictionary, the support-supply entry, if present, is replaced by a copy
 * limited to realized actions that keeps the selection, sort columns, undersown flag and harvest
 * year. InitParameters then sets fresh document-specific parameters with the undersown flag at 0.
 */
using System.Collections.Generic;
using System.Xml.Serialization;
using Lanlavik.PV.Common.Action;
using Newtonsoft.Json;
using Lanlavik.PV.Engine.Printing.IterationParameters;

namespace Lanlavik.PV.Engine.Printing.ReportingRequests.PlotSelection
{
    /// <summary>
    /// Requête du document rapport d'épandages des amendements et des engrais (NI, NO, NA)/ produits et matériels phytosanitaires
    /// </summary>
    public class FertilizerDiaryReportingRequest : PlotSelectionWithActionReportingRequest
    {
        /// <inheritdoc />
        public override void InitIterationParametersDic()
        {
            //L'existance de l'itération action doit être nécessaire et suffisante pour exécuter la méthode de base
            base.InitIterationParametersDic();

            //sélection+actions réalisées+support supply
            IterationParametersBase iterationParametersBase;
            // If the base method added no support-supply entry, the dictionary is left unchanged.
            if (IterationParametersDic.TryGetValue(PlotActionSupportSupplyIterationRequest.StaticName, out iterationParametersBase))
            {
                // The cast throws if the stored entry is another parameter type.
                var specificParams = (PlotActionSupportSupplyIterationParameters)iterationParametersBase;
                var parametersDic = new PlotActionSupportSupplyIterationParameters
                {
                    SelectedIds = iterationParametersBase.SelectedIds,
                    SortedColumns = iterationParametersBase.SortedColumns,
                    IsUndersownActionIncluded = specificParams.IsUndersownActionIncluded,
                    ActionStatus = ActionStatuses.Realized,
                    HarvestYearId = specificParams.HarvestYearId
                };
                // Remove before Add replaces the entry under the same key, since Add alone would
                // throw on the existing key.
                IterationParametersDic.Remove(PlotActionSupportSupplyIterationRequest.StaticName);
                IterationParametersDic.Add(PlotActionSupportSupplyIterationRequest.StaticName, parametersDic);
            }
        }

        /// <inheritdoc />
        public override void InitParameters(DocumentParametersBase documentParameters)
        {
            // The base call runs first, so the SpecificParameters assigned below are the ones
            // kept.
            base.InitParameters(documentParameters);
            SpecificParameters = new FertilizerDiaryDocumentParameters
            {
                IsUndersownActionIncluded = 0
            };
        }

    }
}
