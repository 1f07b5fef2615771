/*
 * Prepares a worksheet reporting request from stored printing settings. InitParameters loads the
 * worksheet settings for the current document and context level and copies them into a
 * WorkSheetDocumentParameters held in SpecificParameters, falling back to defaults when no
 * settings come back. InitIterationParametersDic then replaces the action iteration entry with an
 * ActionIterationParameters that keeps the earlier selection and sorting but adds those worksheet
 * settings. InitIterationParametersDic casts SpecificParameters, so it depends on InitParameters
 * having stored a WorkSheetDocumentParameters first.
 */
using Lanlavik.PV.Common.Printing;
using Lanlavik.PV.Engine.Printing.IterationParameters;

namespace Lanlavik.PV.Engine.Printing
{
  /// <summary>
  /// Worksheet reporting request
  /// </summary>
  public class WorkSheetReportingRequest : ActionSelectionReportingRequest
  {
    /// <inheritdoc/>
    public override void InitIterationParametersDic()
    {
      // The base call runs first so the dictionary already holds the base entries, including the
      // action entry that is rebuilt below.
      base.InitIterationParametersDic();
      IterationParametersBase oActionIterationParameters;
      // Throws InvalidCastException if SpecificParameters holds another type; if it is null,
      // reading its properties below throws NullReferenceException.
      WorkSheetDocumentParameters oWorkSheetDocumentParameters = (WorkSheetDocumentParameters)this.SpecificParameters;
      // Nothing changes when there is no action entry; the rebuilt entry keeps only SelectedIds
      // and SortedColumns from the old one.
      if (this.IterationParametersDic.TryGetValue(ActionIterationRequest.StaticName, out oActionIterationParameters))
      {
        // HarvestYearId comes from the default filter settings rather than the worksheet
        // parameters, and IsAnnexPrinted is not passed on.
        var oNewActionIterationParameters = new ActionIterationParameters
        {
          ETAId = oWorkSheetDocumentParameters.ETAId,
          HarvestYearId = DocumentParameters.DefaultFilterSettings.HarvestYearId,
          SelectedIds = oActionIterationParameters.SelectedIds,
          SortedColumns = oActionIterationParameters.SortedColumns,
          SupplyProvider = oWorkSheetDocumentParameters.SupplyProvider,
          SupplyTakePlace = oWorkSheetDocumentParameters.SupplyTakePlace,
          FillingPlace = oWorkSheetDocumentParameters.FillingPlace,
          UsingAntiDriftNozzles = oWorkSheetDocumentParameters.UsingAntiDriftNozzles,
          PulveRinsingPlace = oWorkSheetDocumentParameters.PulveRinsingPlace,
          EVPPDestination = oWorkSheetDocumentParameters.EVPPDestination,
          GoodProgressWork = oWorkSheetDocumentParameters.GoodProgressWork,
          DecisionMakerId = oWorkSheetDocumentParameters.DecisionMakerId
        };
        // Removing before adding swaps in the new object under the same key instead of adding a
        // second entry.
        this.IterationParametersDic.Remove(ActionIterationRequest.StaticName);
        this.IterationParametersDic.Add(ActionIterationRequest.StaticName, oNewActionIterationParameters);
      }
    }

    /// <inheritdoc/>
    public override void InitParameters(DocumentParametersBase documentParameters)
    {
      // Base initialisation runs first; SpecificParameters is overwritten below, replacing
      // whatever the base set.
      base.InitParameters(documentParameters);

      //Get setting values for this document type : current or default value in this order
      var printingSettingsServiceResult = new Lanlavik.PV.Engine.Printing.PrintingSettingsService.PrintingSettingsService().LoadWorkSheetPrintingSettings(CurrentDocumentId, documentParameters.PrintingSettingContextLevel);
      // These fallbacks are used when the result or its Value is null: the annex is printed (1),
      // the enum settings take their default values and both Guids are null.
      System.Guid? oEtaId = null;
      short isAnnexPrinted = 1;
      SupplyProvider supplyProvider = default;
      SupplyTakePlace supplyTakePlace = default;
      FillingPlace fillingPlace = default;
      UsingAntiDriftNozzles usingAntiDriftNozzles = default;
      PulveRinsingPlace pulveRinsingPlace = default;
      EVPPDestination eVPPDestination = default;
      GoodProgressWork goodProgressWork = default;
      System.Guid? decisionMakerId = default;

      // The null-conditional covers both a null service result and a result with no Value.
      if (printingSettingsServiceResult?.Value != null)
      {
        oEtaId = printingSettingsServiceResult.Value.ETAId;
        isAnnexPrinted = printingSettingsServiceResult.Value.IsAnnexPrinted;
        supplyProvider = printingSettingsServiceResult.Value.SupplyProvider;
        supplyTakePlace = printingSettingsServiceResult.Value.SupplyTakePlace;
        fillingPlace = printingSettingsServiceResult.Value.FillingPlace;
        usingAntiDriftNozzles = printingSettingsServiceResult.Value.UsingAntiDriftNozzles;
        pulveRinsingPlace = printingSettingsServiceResult.Value.PulveRinsingPlace;
        eVPPDestination = printingSettingsServiceResult.Value.EVPPDestination;
        goodProgressWork = printingSettingsServiceResult.Value.GoodProgressWork;
        decisionMakerId = printingSettingsServiceResult.Value.DecisionMakerId;
      }

      this.SpecificParameters = new WorkSheetDocumentParameters
      {
        ETAId = oEtaId,
        IsAnnexPrinted = isAnnexPrinted,
        SupplyProvider = supplyProvider,
        SupplyTakePlace = supplyTakePlace,
        FillingPlace = fillingPlace,
        UsingAntiDriftNozzles = usingAntiDriftNozzles,
        PulveRinsingPlace = pulveRinsingPlace,
        EVPPDestination = eVPPDestination,
        GoodProgressWork = goodProgressWork,
        DecisionMakerId = decisionMakerId
      };
    }
  }
}
