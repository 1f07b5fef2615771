/*
 * Prepares the N flux declaration print job on top of the farm selection. InitParameters loads the
 * document's saved period settings into NFluxDeclarationDocumentParameters, and
 * InitIterationParametersDic then copies that period kind and date range into four supply and
 * delivery iterations. InitParameters must run before InitIterationParametersDic, because the
 * latter casts SpecificParameters to that type. Entries already in the dictionary are changed in
 * place; missing ones are added with the period and harvest year taken from the specific
 * parameters.
 */
namespace Lanlavik.PV.Engine.Printing.ReportingRequests.FarmSelection
{
    using Common.Printing;
    using global::PV.Engine.Entities.Printing;
    using global::PV.Engine.Entities.Printing.IterationParameters;
    using IterationParameters;
    using IterationRequests;
    using PrintingSettingsService;
    using System;
    using BellatroData = Lanlavik.Data;

    public class NFluxDeclarationReportingRequest : FarmSelectionReportingRequest
    {
        /// <summary>
        /// Initialise  la liste des itérations pour l'envoie reporting.
        /// On ajoute l'itération engrais courant pour tous les composants sélectionnés (normes spécifiques à l'exploitation)
        /// </summary>
        public override void InitIterationParametersDic()
        {
            // Receives each existing entry in turn; because the entries are class instances,
            // setting fields through the casts below changes the objects held in the dictionary
            // without storing them again.
            IterationParametersBase baseIterationPar;
            // The base call fills the dictionary only while it is null; when it has just built it,
            // all four keys handled below are present, so the update branches are the ones taken.
            base.InitIterationParametersDic();

            // Requires this class's InitParameters to have run so that SpecificParameters holds an
            // NFluxDeclarationDocumentParameters; any other type makes the cast throw. In the
            // update branches, the plot action support supply and stock price entries are also
            // flagged with IsNFluxDeclarationReport, and other fields set by the base, such as
            // harvest year value and next harvest year id, are kept.
            NFluxDeclarationDocumentParameters specificParameter = (NFluxDeclarationDocumentParameters)this.SpecificParameters;

            // Si paramètres sur période Modifie sinon ajoute
            if (this.IterationParametersDic.TryGetValue(PlotActionSupportSupplyIterationRequest.StaticName, out baseIterationPar))
            {
                ((PlotActionSupportSupplyIterationParameters)baseIterationPar).PeriodKindId = specificParameter.PeriodKindId;
                ((PlotActionSupportSupplyIterationParameters)baseIterationPar).StartingDate = specificParameter.StartingDate;
                ((PlotActionSupportSupplyIterationParameters)baseIterationPar).EndingDate = specificParameter.EndingDate;
                ((PlotActionSupportSupplyIterationParameters)baseIterationPar).IsNFluxDeclarationReport = true;
            }
            else
            {
                // Reached only when the dictionary was already filled without this key; the new
                // entry takes its harvest year from the specific parameters rather than from the
                // default filter settings.
                this.IterationParametersDic.Add(PlotActionSupportSupplyIterationRequest.StaticName,
                                                           new PlotActionSupportSupplyIterationParameters()
                                                           {
                                                               PeriodKindId = specificParameter.PeriodKindId,
                                                               HarvestYearId = specificParameter.HarvestYearId,
                                                               StartingDate = specificParameter.StartingDate,
                                                               EndingDate = specificParameter.EndingDate,
                                                           });
            }

            // Si paramètres sur période Modifie sinon ajoute
            if (this.IterationParametersDic.TryGetValue(FertilizerDeliveryNoteIterationRequest.StaticName, out baseIterationPar))
            {
                ((FertilizerDeliveryNoteIterationParameters)baseIterationPar).PeriodKindId = specificParameter.PeriodKindId;
                ((FertilizerDeliveryNoteIterationParameters)baseIterationPar).StartingDate = specificParameter.StartingDate;
                ((FertilizerDeliveryNoteIterationParameters)baseIterationPar).EndingDate = specificParameter.EndingDate;
            }
            else
            {
                // Same fallback for fertilizer delivery notes: period kind, dates and harvest year
                // all come from the specific parameters.
                this.IterationParametersDic.Add(FertilizerDeliveryNoteIterationRequest.StaticName,
                                                          new FertilizerDeliveryNoteIterationParameters()
                                                          {
                                                              PeriodKindId = specificParameter.PeriodKindId,
                                                              HarvestYearId = specificParameter.HarvestYearId,
                                                              StartingDate = specificParameter.StartingDate,
                                                              EndingDate = specificParameter.EndingDate,
                                                          });
            }

            // Si paramètres sur période Modifie sinon ajoute
            if (this.IterationParametersDic.TryGetValue(SupplyPlotActionIterationRequest.StaticName, out baseIterationPar))
            {
                ((SupplyPlotActionIterationParameters)baseIterationPar).PeriodKindId = specificParameter.PeriodKindId;
                ((SupplyPlotActionIterationParameters)baseIterationPar).StartingDate = specificParameter.StartingDate;
                ((SupplyPlotActionIterationParameters)baseIterationPar).EndingDate = specificParameter.EndingDate;
            }
            else
            {
                // Same fallback for supply plot actions; a new entry here lacks the harvest year
                // value and next harvest year id that the base version sets.
                this.IterationParametersDic.Add(SupplyPlotActionIterationRequest.StaticName,
                                                           new SupplyPlotActionIterationParameters()
                                                           {
                                                               PeriodKindId = specificParameter.PeriodKindId,
                                                               HarvestYearId = specificParameter.HarvestYearId,
                                                               StartingDate = specificParameter.StartingDate,
                                                               EndingDate = specificParameter.EndingDate,
                                                           });
            }

            // Si paramètres sur période Modifie sinon ajoute
            if (this.IterationParametersDic.TryGetValue(StockPriceSupplyIterationRequest.StaticName, out baseIterationPar))
            {
                ((StockPriceSupplyIterationParameters)baseIterationPar).PeriodKindId = specificParameter.PeriodKindId;
                ((StockPriceSupplyIterationParameters)baseIterationPar).StartingDate = specificParameter.StartingDate;
                ((StockPriceSupplyIterationParameters)baseIterationPar).EndingDate = specificParameter.EndingDate;
                ((StockPriceSupplyIterationParameters)baseIterationPar).IsNFluxDeclarationReport = true;
            }
            else
            {
                // Same fallback for stock price supply; in the update branch the base's
                // PeriodKindId of 2 is replaced by the declaration's period kind.
                this.IterationParametersDic.Add(StockPriceSupplyIterationRequest.StaticName,
                                                           new StockPriceSupplyIterationParameters()
                                                           {
                                                               PeriodKindId = specificParameter.PeriodKindId,
                                                               HarvestYearId = specificParameter.HarvestYearId,
                                                               StartingDate = specificParameter.StartingDate,
                                                               EndingDate = specificParameter.EndingDate,
                                                           });
            }
        }

        /// <summary>
        /// Initialise les parametres spécifique du document
        /// </summary>
        /// <param name="documentParameters">Paramètres du document</param>
        public override void InitParameters(DocumentParametersBase documentParameters)
        {
            base.InitParameters(documentParameters);

            // Defaults kept when no saved settings are found: period kind 1 and an open date
            // range.
            int periodKindId = 1;
            DateTime? startingDate = null;
            DateTime? endingDate = null;

            // Settings are looked up by this document's id and the context level chosen in the
            // document parameters; the null-conditional check keeps the defaults when either the
            // result or its Value is null.
            BellatroData.BusinessResult<NFluxDeclarationPrintingSettings> nFluxDeclarationBusinessResultPrintingSettings = new PrintingSettingsService().LoadNFluxDeclarationPrintingSettings(this.CurrentDocumentId, documentParameters.PrintingSettingContextLevel);
            if (nFluxDeclarationBusinessResultPrintingSettings?.Value != null)
            {
                periodKindId = nFluxDeclarationBusinessResultPrintingSettings.Value.PeriodKindId;
                startingDate = nFluxDeclarationBusinessResultPrintingSettings.Value.StartingDate;
                endingDate = nFluxDeclarationBusinessResultPrintingSettings.Value.EndingDate;
            }

            // Only the period kind and dates are set; HarvestYearId is left as the type
            // initialises it, and that value is what the add branches of
            // InitIterationParametersDic read.
            this.SpecificParameters = new NFluxDeclarationDocumentParameters()
            {
                PeriodKindId = periodKindId,
                StartingDate = startingDate,
                EndingDate = endingDate,
            };
        }
    }
}
