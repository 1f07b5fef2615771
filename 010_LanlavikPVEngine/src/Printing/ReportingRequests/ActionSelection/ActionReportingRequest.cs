/*
 * Prepares action reports for printing. InitParameters builds an ActionDocumentParameters from
 * built-in defaults, the saved action printing settings and the economic user settings.
 * InitIterationParametersDic then pushes its cost display, amount kind and supply cost kind into
 * the matching iteration entries. FilterReportIdsFromSettings uses DisplayCost to keep either the
 * reports that carry a given field or those that do not. InitParameters must run before the other
 * two, since both cast SpecificParameters to ActionDocumentParameters.
 */
namespace Lanlavik.PV.Engine.Printing.ReportingRequests.ActionSelection
{
    using System;
    using System.Collections.Generic;
    using Lanlavik.Data;
    using Lanlavik.PV.Common.Action;
    using Lanlavik.PV.Common.Economic;
    using Lanlavik.PV.Common.Settings;
    using Lanlavik.PV.Engine.Printing;
    using Lanlavik.PV.Engine.Printing.IterationParameters;
    using Lanlavik.PV.Engine.Printing.IterationRequests;
    using Lanlavik.PV.Engine.Printing.PrintingSettingsService;

    /// <summary>
    /// Demande spécifique pour l'impression des rapports d'actions
    /// </summary>
    public class ActionReportingRequest : ActionSelectionReportingRequest
    {
        /// <summary>
        /// Base initialisation runs first and SpecificParameters is replaced at the end, so any
        /// value the base put there is overwritten.
        /// </summary>
        public override void InitParameters(DocumentParametersBase documentParameters)
        {
            base.InitParameters(documentParameters);

            //Initialisation des paramètres
            short displayCost = 0;
            int amountKindId = 2;
            int supplyCostKindId = 1;
            DecimalFormatEconomicPrinting decimalFormatEconomicPrinting = DecimalFormatEconomicPrinting.FormatProduit;

            //Chargement des paramètres de type impression action si existants
            BusinessResult<ActionPrintingSettings> result = new PrintingSettingsService().LoadActionPrintingSettings(CurrentDocumentId, documentParameters.PrintingSettingContextLevel);
            // Without saved action settings the defaults stay: DisplayCost 0, amount kind 2 and
            // FormatProduit. The supply cost kind never comes from this source.
            if (result?.Value != null)
            {
                displayCost = result.Value.DisplayCost;
                amountKindId = result.Value.AmountKindId;
                decimalFormatEconomicPrinting = result.Value.DecimalFormatId;
            }

            //Chargement des paramètres de type impression de l'économique si existants
            PrintingEconomicUserSettings printingSetings = (PrintingEconomicUserSettings)new PrintingEconomicUserSettingsDalService().LoadSettings(documentParameters.PrintingSettingContextLevel, out BusinessResult businessResult);
            // The supply cost kind is the only value taken from the economic settings; with none
            // saved it stays 1.
            if (printingSetings != null)
            {
                supplyCostKindId = printingSetings.SupplyCostKindId;
            }

            SpecificParameters = new ActionDocumentParameters()
            {
                DisplayCost = displayCost,
                AmountKindId = amountKindId,
                SupplyCostKindId = supplyCostKindId,
                DecimalFormatId = decimalFormatEconomicPrinting,
            };
        }

        public override void InitIterationParametersDic()
        {
            base.InitIterationParametersDic();


            //Initialisation des paramètres
            IterationParametersBase iterationParameters;

            // Reads the object built by InitParameters. The base call must already have filled
            // IterationParametersDic, since every lookup below uses it.
            ActionDocumentParameters? actionParameters = (ActionDocumentParameters?)SpecificParameters;

            // The action entry is updated only when present; it is never added here.
            if (IterationParametersDic.TryGetValue(ActionIterationRequest.StaticName, out iterationParameters))
            {
                ((ActionIterationParameters)iterationParameters).DisplayCost = actionParameters.DisplayCost;
                ((ActionIterationParameters)iterationParameters).AmountKindId = actionParameters.AmountKindId;
                ((ActionIterationParameters)iterationParameters).SupplyCostKindId = actionParameters.SupplyCostKindId;
            }

            // The calculated-properties entry is the only one created when missing, so after this
            // method it always holds the current amount kind.
            if (IterationParametersDic.TryGetValue(ActionCalculatedPropertiesIterationRequest.StaticName, out iterationParameters))
            {
                ((ActionCalculatedPropertiesIterationParameters)iterationParameters).AmountKindId = actionParameters.AmountKindId;
            }
            else
            {
                this.IterationParametersDic.Add(ActionCalculatedPropertiesIterationRequest.StaticName, new ActionCalculatedPropertiesIterationParameters
                {
                    AmountKindId = actionParameters.AmountKindId,
                });
            }

            // Only the supply cost kind is copied into an existing plot support supply entry.
            if (IterationParametersDic.TryGetValue(PlotActionSupportSupplyIterationRequest.StaticName, out iterationParameters))
            {
                ((PlotActionSupportSupplyIterationParameters)iterationParameters).SupplyCostKindId = actionParameters.SupplyCostKindId;
            }
        }

        // pour filtrer les rapports  a n'imprimer que pour certains choix possibles utilisateur
        public override List<Guid> FilterReportIdsFromSettings(List<Guid> allReportIds, Guid groupingConceptId)
        {
            List<Guid> filteredReportIds = new List<Guid>();
            foreach (Guid reportId in allReportIds)
            {
                // Reports with the field are kept only when DisplayCost is 1, and the others only
                // when it is 0. For example, DisplayCost 1 on [R1 with the field, R2 without]
                // returns [R1], and any other DisplayCost value returns an empty list.
                if (ReportingRequestBase.ReportContainsField(reportId, "NE_PAS_TRADUIRE_IFM_ECONOMIQUE"))
                {
                    if (((ActionDocumentParameters)SpecificParameters).DisplayCost == 1)
                    {
                        filteredReportIds.Add(reportId);
                    }
                }
                else
                {
                    if (((ActionDocumentParameters)SpecificParameters).DisplayCost == 0)
                    {
                        filteredReportIds.Add(reportId);
                    }
                }
            }
            // Input order is preserved in the result.
            return filteredReportIds;
        }
    }

}
