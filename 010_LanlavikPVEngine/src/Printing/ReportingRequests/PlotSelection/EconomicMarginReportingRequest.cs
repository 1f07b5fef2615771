/*
 * Prepares the economic margin report. InitParameters chooses the amount kind, supply cost kind,
 * harvest price kind and decimal format from saved context settings and user settings.
 * InitIterationParametersDic then rebuilds the support economic data entry from those choices.
 * InitParameters must run first, because InitIterationParametersDic casts SpecificParameters to
 * EconomicMarginDocumentParameters. InitMainIterationConcept keeps the parent's setup and only
 * clears the data context iteration name afterwards.
 */
using System.Linq;
using Lanlavik.Data;
using Lanlavik.PV.Engine.Printing.IterationRequests;
using Lanlavik.PV.Engine.Printing.PrintingSettingsService;
using Lanlavik.PV.Common.Economic;
using Lanlavik.PV.Engine.Printing.IterationParameters;
using Lanlavik.PV.Common.Settings;
using Lanlavik.PV.Common.Right;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.Printing;
using PV.Engine.Entities.Printing.IterationParameters;
using IterationParametersBase = Lanlavik.PV.Engine.Printing.IterationParameters.IterationParametersBase;

namespace Lanlavik.PV.Engine.Printing.ReportingRequests.PlotSelection
{
    /// <summary>
    /// Classe du marge économiques
    /// </summary>
    public class EconomicMarginReportingRequest : PlotSelectionReportingRequest
    {
        #region Méthodes

        /// <summary>
        /// Initialise les paramètres des iterations
        /// </summary>
        public override void InitIterationParametersDic()
        {
            base.InitIterationParametersDic();
            IterationParametersBase param;
            var specParam = (EconomicMarginDocumentParameters)SpecificParameters;
            // The entry is replaced only when the parent registered this key; otherwise nothing is
            // added. The new entry keeps the old SelectedIds and SortedColumns, takes the current
            // selection as SelectedSupportIds, and adds the economic options.
            if (IterationParametersDic.TryGetValue(SupportEconomicDataIterationRequest.StaticName, out param))
            {
                var suppEconomicDataIterationParameters = new SupportEconomicDataIterationParameters
                {
                    AmountKindId = specParam.AmountKindId,
                    SupplyCostKindId = specParam.SupplyCostKindId,
                    HarvestPriceKindId = specParam.HarvestPriceKindId,
                    HarvestYearId = DocumentParameters.DefaultFilterSettings.HarvestYearId,
                    SelectedSupportIds = CurrentSelectedIds,
                    DecimalFormatId = specParam.DecimalFormatId,
                    SelectedIds = param.SelectedIds,
                    SortedColumns = param.SortedColumns
                };
                // Remove comes before Add because Dictionary.Add throws on a key that already
                // exists.
                IterationParametersDic.Remove(SupportEconomicDataIterationRequest.StaticName);
                IterationParametersDic.Add(SupportEconomicDataIterationRequest.StaticName,
                suppEconomicDataIterationParameters);
            }
            
           
        }

        /// <summary>
        /// Initialise les paramètres du reporting
        /// </summary>
        public override void InitParameters(DocumentParametersBase documentParameters)
        {
            // Defaults: amounts in Ht, supply cost AchatHT and decimal format 0. They are kept
            // wherever nothing below overrides them.
            int amountKindId = (int)AmountKinds.Ht;
            int supplyCostKindId = (int)SupplyCostKinds.AchatHT;
            DecimalFormatEconomicPrinting decimalFormatId = (DecimalFormatEconomicPrinting)0;

            base.InitParameters(documentParameters);

            BusinessResult<EconomicMarginPrintingSettings> contextSettingsResult = new PrintingSettingsService.PrintingSettingsService().LoadEconomicMarginPrintingSettings(CurrentDocumentId, documentParameters.PrintingSettingContextLevel);
            PrintingEconomicUserSettings userPrintingSettings = (PrintingEconomicUserSettings)new PrintingEconomicUserSettingsDalService().LoadSettings(PVContextLevel.Current, out BusinessResult result);

            // A result with violations skips both branches, so the amount kind and the decimal
            // format keep their defaults.
            if (!contextSettingsResult.HasViolations())
            {
                // Saved settings supply only the amount kind and the decimal format; the supply
                // cost kind never comes from here.
                if (contextSettingsResult.Value != null)
                {
                    amountKindId = contextSettingsResult.Value.AmountKindId;
                    decimalFormatId = contextSettingsResult.Value.DecimalFormatId;
                }
                else if
                    (FunctionManagerServerHelper.GetSolutionActivityKinds(true).Any(
                        item =>
                            item.Code != EnumHelperPV.StringValueOf(ActivityKinds.Launch) &&
                            item.Code != EnumHelperPV.StringValueOf(ActivityKinds.Wine)))
                {
                    // Reached only when no settings are saved. Two decimals are used if any
                    // activity kind of the solution is neither Launch nor Wine. For example, a
                    // solution with only Wine keeps format 0, while Wine plus one other kind
                    // switches to DeuxDecimal.
                    decimalFormatId = DecimalFormatEconomicPrinting.DeuxDecimal;
                }
            }

            // User economic settings override the supply cost kind, and further down the harvest
            // price kind, which otherwise falls back to Actif.
            if (userPrintingSettings != null)
            {
                supplyCostKindId = userPrintingSettings.SupplyCostKindId;
            }
            this.SpecificParameters = new EconomicMarginDocumentParameters
            {
                AmountKindId = amountKindId,
                SupplyCostKindId = supplyCostKindId,
                HarvestPriceKindId = userPrintingSettings != null ? userPrintingSettings.HarvestPriceKindId : (short)HarvestPriceKinds.Actif,
                DecimalFormatId = decimalFormatId
            };
        }

        /// <summary>
        /// Initialise le concept principal de l'itération en fonction des paramètres
        /// </summary>
        public override void InitMainIterationConcept(Reporting.Data.ReportDescription.Iteration iteration)
        {
            // The parent's setup runs first, and only DataContextIterationName is reset after it.
            base.InitMainIterationConcept(iteration);
            //Attention on surcharge ici pour le rapport Marges économiques car le contexte lié au support du contrat n'a pas d'inverse
            this.DataContextIterationName = null;
        }
        #endregion Méthodes
    }
}
