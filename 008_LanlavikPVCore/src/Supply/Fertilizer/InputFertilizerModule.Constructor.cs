/*
 * Builds the fertilizer entry module by passing its item-save and stable-validation options to the
 * base module, then wiring it into the shared view descriptors, lookups, command manager and
 * footer notifier. An access right check can first relax the farm group property. Event
 * subscriptions fall into four groups: the view instance life cycle (initialize, default values,
 * validation), the manager's command and save events, lookup initialization per property, and
 * change notifications on supply, fertilizer, nutrient-component and Cuaderno content properties.
 * Subscription comes first; the stock/price button refresh and the business filter setup run last.
 */
using Lanlavik.ComponentModel;
using Lanlavik.PV.Common.Supply;
using Lanlavik.PV.Common.Supply.Fertilizer;
using Lanlavik.PV.Common.Third.Farm;
using Lanlavik.PV.Core.List;
using Lanlavik.PV.Core.List.Unit;
using Lanlavik.PV.Core.Supply.Fertilizer.InputFertilizer;
using Lanlavik.PV.Core.Third.Farm;
using Lanlavik.PV.Core.UIEntityForm;
using Lanlavik.Rights;
using Lanlavik.Windows.Data;
using Lanlavik.Windows.Data.PropertyDescription;
using Lanlavik.Windows.Lookups;
using Lanlavik.Windows.Lookups.Internal;
using Lanlavik.Windows.Rights;
using System;
using System.Collections.Generic;

namespace Lanlavik.PV.Core.Supply.Fertilizer
{
  /// <summary>
  /// Module de saisie des engrais. Contient la liste et la saisie.
  /// </summary>
  public partial class InputFertilizerModule : PVModule<PV.Common.Supply.Fertilizer.Fertilizer, InputFertilizer.FertilizerView>
  {
    /// <summary>
    /// Liste des id des engrais parmi les nouveaux engrais, ayant une chimie nutritionnelle différentes de la fréquence d'engrais 
    /// </summary>
    public HashSet<Guid> FertilizerIdsWithFertiChange { get; } = new HashSet<Guid>();

    /// <summary>
    /// is first input
    /// </summary>
    private bool _isFirstInput = true;

    #region Constructors

    /// <summary>
    /// Initialise une nouvelle instance de la classe <see cref="InputFertilizerModule"/>.
    /// </summary>
    public InputFertilizerModule()
      : base(UIListModuleOptions.ItemSaveMode, UIModuleBaseOptions.ValidationScopeStable)
    {
      // The function is fetched twice, and the && short-circuit means RightType is read only when
      // the first lookup returned a function; a missing function or a right type of None leaves
      // the property unchanged.
      if (FunctionManager.Instance.GetFunction("42") != null &&
          FunctionManager.Instance.GetFunction("42").RightType != RightType.None)
      {
        // Lets the farm group property hold no value, but only when the right check above passes;
        // otherwise it keeps whatever nullability it already had.
        FertilizerDescriptionView.FarmGroupIdProperty.IsNullable = true;
      }
      // Typed handler for the Initialized event of the fertilizer view instance, so the module can
      // act whenever an instance of that view is initialized.
      FertilizerView.FertilizerViewInstance.Initialized += new EventHandler<EntityInstancePropertyInitializedEventArgs<PV.Common.Supply.Fertilizer.Fertilizer, FertilizerView>>(FertilizerViewInstance_Initialized);
      // Gives the module a say in whether a manager command may run, before the command's own
      // can-execute result is used.
      Manager.PreviewCommandCanExecute += Manager_PreviewCommandCanExecute;
      CurrentItemsProperty.DeleteRequestMessage += CurrentItemsProperty_DeleteRequestMessage;
      // Lets the module react after the manager has completed a save.
      Manager.SaveExecuted += Manager_SaveExecuted;
      // InstanceFor gives this module's own instance of the unit footer notifier, so the handler
      // sees only this module's footer notifications.
      this.InstanceFor(ListFooterNotifierDescriptions.UnitFooterNotifierDescription).Notified += new EventHandler<UnitFooterNotifierEventArgs>(InputFertilizerModule_Notified);

      // Each lookup event is keyed by the property the lookup serves, and its Initialize handler
      // receives that lookup's filter type, here the supply kind filter.
      LookupSupplyKindModule.LookupEvents[SupplyDescriptionView.SupplyKindIdProperty].Initialize += new EventHandler<InitializeLookupModuleEventArgs<LookupSupplyKindFilter>>(LookupSupplyKind_Initialize);
      LookupSupplyModule.LookupEvents[SupplyDescriptionView.ReferentialSupplyIdProperty].Initialize += new EventHandler<InitializeLookupModuleEventArgs<LookupSupplyFilter>>(LookupSupply_Initialize);
      LookupFarmGroupModule.LookupEvents[FertilizerDescriptionView.FarmGroupIdProperty].Initialize += new EventHandler<InitializeLookupModuleEventArgs<LookupFarmGroupFilter>>(LookupFarmGroup_Initialize);
      // The name lookup uses the supply filter type, like the referential supply lookup above, but
      // with its own handler.
      LookupSupplyReferentialModule.LookupEvents[SupplyDescriptionView.NameProperty].Initialize += new EventHandler<InitializeLookupModuleEventArgs<LookupSupplyFilter>>(LookupSupplyReferential_Initialize);
      LookupFertiFertilizerModule.LookupEvents[FertilizerDescriptionView.FertiFertilizerIdProperty].Initialize += new EventHandler<InitializeLookupModuleEventArgs<LookupFertiFertilizerFilter>>(LookupFertiFertilizer_Initialize);
      // The unit and purchase unit lookups share one handler, so both unit pickers get the same
      // filter setup.
      LookupUnitModule.LookupEvents[SupplyDescriptionView.UnitIdProperty].Initialize += new EventHandler<InitializeLookupModuleEventArgs<PV.Common.List.Unit.LookupUnitFilter>>(InputFertilizerModule_Initialize);
      LookupUnitModule.LookupEvents[SupplyDescriptionView.PurchaseUnitIdProperty].Initialize += new EventHandler<InitializeLookupModuleEventArgs<PV.Common.List.Unit.LookupUnitFilter>>(InputFertilizerModule_Initialize);
      // Same handler name as the unit lookups, but the event carries a nitrogen fertilizer kind
      // filter, so it binds to a different overload.
      LookupNitrogenFertilizerKindModule.LookupEvents[FertilizerDescriptionView.NitrogenFertilizerKindIdProperty].Initialize += new EventHandler<InitializeLookupModuleEventArgs<LookupNitrogenFertilizerKindFilter>>(InputFertilizerModule_Initialize);
      // Risk and safety phrase lookups are keyed on the phrase view's Id property rather than on
      // the description views.
      LookupRiskPhraseModule.LookupEvents[RiskPhraseView.IdProperty].Initialize += new EventHandler<InitializeLookupModuleEventArgs<LookupRiskPhraseFilter>>(LookupRiskPhrase_Initialize);
      LookupSafetyPhraseModule.LookupEvents[SafetyPhraseView.IdProperty].Initialize += new EventHandler<InitializeLookupModuleEventArgs<LookupSafetyPhraseFilter>>(LookupSafetyPhrase_Initialize);

      // From here on, handlers follow edits to individual supply and fertilizer fields.
      SupplyDescriptionView.SupplyKindIdProperty.Changed += SupplyKindIdProperty_Changed;
      SupplyDescriptionView.NameProperty.Changed += NameProperty_Changed;
      // Unit is watched through Changing rather than Changed, unlike the neighbouring supply
      // properties.
      SupplyDescriptionView.UnitIdProperty.Changing += UnitIdProperty_Changing;
      SupplyDescriptionView.ReferentialSupplyIdProperty.Changed += ReferentialSupplyIdProperty_Changed;
      // Default values for a new fertilizer instance come from this handler.
      FertilizerView.FertilizerViewInstance.SetDefaultValues += new EventHandler<EntityInstancePropertySetDefaultValuesEventArgs<PV.Common.Supply.Fertilizer.Fertilizer, FertilizerView>>(FertilizerViewInstance_SetDefaultValues);
      // Validation of the whole fertilizer instance goes through this handler, separate from the
      // component data set validation below.
      FertilizerView.FertilizerViewInstance.Validating += new EventHandler<EntityInstancePropertyValidatingEventArgs<PV.Common.Supply.Fertilizer.Fertilizer, FertilizerView>>(FertilizerViewInstance_Validating);
      // Both the current and the preview harvest year changes are followed, each through its own
      // handler.
      FertilizerView.CurrentHarvestYearIdProperty.Changed += CurrentHarvestYearIdProperty_Changed;
      FertilizerView.PreviewHarvestYearIdProperty.Changed += PreviewHarvestYearIdProperty_Changed;
      // The Ferti fertilizer link also uses Changing instead of Changed.
      FertilizerDescriptionView.FertiFertilizerIdProperty.Changing += FertiFertilizerIdProperty_Changing;
      FertilizerDescriptionView.NitrogenFertilizerKindIdProperty.Changed += NitrogenFertilizerKindIdProperty_Changed;
      FertilizerDescriptionView.FertilizerTypeIdProperty.Changed += FertilizerTypeIdProperty_Changed;
      // The nutrient component data set has its own validation event, distinct from the fertilizer
      // one.
      FertilizerComponentDataSetView.FertilizerComponentDataSetViewInstance.Validating += new EventHandler<EntityInstancePropertyValidatingEventArgs<FertilizerComponentDataSet, FertilizerComponentDataSetView>>(FertilizerComponentDataSetViewInstance_Validating);
      // Each nutrient field of the component data set has its own Changed handler, from N through
      // C/N and livestock origin.
      FertilizerComponentDataSetDescriptionView.NProperty.Changed += NProperty_Changed;
      FertilizerComponentDataSetDescriptionView.P2O5Property.Changed += P2O5Property_Changed;
      FertilizerComponentDataSetDescriptionView.K2OProperty.Changed += K2OProperty_Changed;
      FertilizerComponentDataSetDescriptionView.CaOProperty.Changed += CaOProperty_Changed;
      FertilizerComponentDataSetDescriptionView.MgOProperty.Changed += MgOProperty_Changed;
      FertilizerComponentDataSetDescriptionView.SO3Property.Changed += SO3Property_Changed;
      FertilizerComponentDataSetDescriptionView.Na2OProperty.Changed += Na2OProperty_Changed;
      FertilizerComponentDataSetDescriptionView.NH4Property.Changed += NH4Property_Changed;
      FertilizerComponentDataSetDescriptionView.BProperty.Changed += BProperty_Changed;
      FertilizerComponentDataSetDescriptionView.CuProperty.Changed += CuProperty_Changed; 
      FertilizerComponentDataSetDescriptionView.ZnProperty.Changed += ZnProperty_Changed;
      FertilizerComponentDataSetDescriptionView.MnProperty.Changed += MnProperty_Changed;
      FertilizerComponentDataSetDescriptionView.FeProperty.Changed += FeProperty_Changed;
      FertilizerComponentDataSetDescriptionView.MoProperty.Changed += MoProperty_Changed;
      FertilizerComponentDataSetDescriptionView.CoProperty.Changed += CoProperty_Changed;
      FertilizerComponentDataSetDescriptionView.OrganicMatterProperty.Changed += OrganicMatterProperty_Changed;
      FertilizerComponentDataSetDescriptionView.DryMatterProperty.Changed += DryMatterProperty_Changed;
      // C/N ratio and livestock origin are tracked like the nutrient amounts.
      FertilizerComponentDataSetDescriptionView.C_NProperty.Changed += C_NProperty_Changed;
      FertilizerComponentDataSetDescriptionView.LivestockOriginProperty.Changed += LivestockOriginProperty_Changed;

      // The Cuaderno content set fields follow the same one-handler-per-property pattern as the
      // nutrients above.
      CuadernoContentSetDescriptionView.OrganicNProperty.Changed += OrganicNProperty_Changed;
      CuadernoContentSetDescriptionView.NitricNProperty.Changed += NitricNProperty_Changed;
      CuadernoContentSetDescriptionView.UreaNProperty.Changed += UreaNProperty_Changed;
      CuadernoContentSetDescriptionView.COTProperty.Changed += COTProperty_Changed;
      CuadernoContentSetDescriptionView.SolubleP2O5Property.Changed += SolubleP2O5Property_Changed;
      // The heavy metal fields (Cd, Pb, Ni, Hg, Cr) each get their own handler too.
      CuadernoContentSetDescriptionView.CdProperty.Changed += CdProperty_Changed;
      CuadernoContentSetDescriptionView.PbProperty.Changed += PbProperty_Changed;
      CuadernoContentSetDescriptionView.NiProperty.Changed += NiProperty_Changed;
      CuadernoContentSetDescriptionView.HgProperty.Changed += HgProperty_Changed;
      CuadernoContentSetDescriptionView.CrProperty.Changed += CrProperty_Changed;
      // Changes to the chosen risk and safety phrase ids are followed as well.
      RiskPhraseView.IdProperty.Changed += RiskPhraseIdProperty_Changed;
      SafetyPhraseView.IdProperty.Changed += SafetyPhraseIdProperty_Changed;
      // Runs once all subscriptions are in place, setting the stock/price supply button's state at
      // construction time.
      UpdateButtonStockPriceSupply();

      //#9234: module et filtre métier (sans filtres génériques associés)
      BusinessFilterModule = new FertilizerBusinessFilterModule();
      // Links the business filter module back to this module; it is set right after the filter
      // module is created, since the filter module has no host before this line.
      BusinessFilterModule.HostModule = this;
    }

    #endregion
  }
}
