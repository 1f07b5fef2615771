/*
 * Sets up the soil analysis input module by subscribing its handlers to property descriptors,
 * lookup modules, the module manager, the item list and the soil analysis view instance. Value and
 * unit edits on the granulometry, element and micronutrient sub-views go to one pair of measure
 * handlers per group. Every unit, method, content-class, laboratory and farm-group lookup goes to
 * a single overloaded Initialize handler, and the overload is chosen by the lookup's filter type.
 * Three string-keyed dictionaries per instance hold memorized units, analysis methods and content
 * classes. Sub-views load only when they become visible, save, delete, default values, validation
 * and selection each reach their own handler, and the notifier is added through the
 * synchronization context after construction.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.ComponentModel;
using Lanlavik.PV.Common.Analysis;
using Lanlavik.PV.Common.Analysis.SoilAnalysis;
using Lanlavik.PV.Common.List.Unit;
using Lanlavik.PV.Common.Third.ExternalThird;
using Lanlavik.PV.Common.Third.Farm;
using Lanlavik.PV.Core.Analysis.SoilAnalysis.InputSoilAnalysis;
using Lanlavik.PV.Core.List.Unit;
using Lanlavik.PV.Core.Third.ExternalThird;
using Lanlavik.PV.Core.Third.Farm;
using Lanlavik.PV.Core.UIEntityForm;
using Lanlavik.Windows.Data;
using Lanlavik.Windows.Data.PropertyDescription;
using Lanlavik.Windows.Lookups;

namespace Lanlavik.PV.Core.Analysis.SoilAnalysis
{
	/// <summary>
	/// Module analyse du sol
	/// </summary>
	public partial class InputSoilAnalysisModule : PVModule<Lanlavik.PV.Common.Analysis.SoilAnalysis.SoilAnalysis, InputSoilAnalysis.SoilAnalysisView>
	{
		#region private member

		/// <summary>
		/// ID du dernier groupe-ferme utilisé.
		/// </summary>
		private Guid _lastFarmGroupId = Guid.Empty;

		#endregion

		#region constructor & destructor
		/// <remarks/>
		public InputSoilAnalysisModule()
			: base(UIListModuleOptions.ItemSaveMode, UIModuleBaseOptions.ValidationScopeStable)
		{
			// AddNotifier is queued through the synchronization context held by
			// AsyncOperationManager instead of being called inline, so it does not run while the
			// constructor is still subscribing handlers. When it runs, and on which thread,
			// depends on that context: a UI context runs it once its message loop processes the
			// post. The lambda ignores its argument, which is why null is passed as the state.
			AsyncOperationManager.SynchronizationContext.Post(o => AddNotifier(), null);

			#region Evènements liés aux controles

			#region commun granulo et élém

			((UpdatablePropertyDescriptor<SoilAnalysisGranulometry, SoilAnalysisGranulometryView, decimal?>)SoilAnalysisGranulometryView.ClayProperty).Changed += GranulometryMeasureValueProperty_Changed;
			((UpdatablePropertyDescriptor<SoilAnalysisGranulometry, SoilAnalysisGranulometryView, Guid>)SoilAnalysisGranulometryView.ClayUnitIdProperty).Changed += GranulometryMeasureUnitIdProperty_Changed;
			((UpdatablePropertyDescriptor<SoilAnalysisGranulometry, SoilAnalysisGranulometryView, decimal?>)SoilAnalysisGranulometryView.CoarseSandProperty).Changed += GranulometryMeasureValueProperty_Changed;
			((UpdatablePropertyDescriptor<SoilAnalysisGranulometry, SoilAnalysisGranulometryView, Guid>)SoilAnalysisGranulometryView.CoarseSandUnitIdProperty).Changed += GranulometryMeasureUnitIdProperty_Changed;
			((UpdatablePropertyDescriptor<SoilAnalysisGranulometry, SoilAnalysisGranulometryView, decimal?>)SoilAnalysisGranulometryView.CoarseSiltProperty).Changed += GranulometryMeasureValueProperty_Changed;
			((UpdatablePropertyDescriptor<SoilAnalysisGranulometry, SoilAnalysisGranulometryView, Guid>)SoilAnalysisGranulometryView.CoarseSiltUnitIdProperty).Changed += GranulometryMeasureUnitIdProperty_Changed;
			((UpdatablePropertyDescriptor<SoilAnalysisGranulometry, SoilAnalysisGranulometryView, decimal?>)SoilAnalysisGranulometryView.FineSandProperty).Changed += GranulometryMeasureValueProperty_Changed;
			((UpdatablePropertyDescriptor<SoilAnalysisGranulometry, SoilAnalysisGranulometryView, Guid>)SoilAnalysisGranulometryView.FineSandUnitIdProperty).Changed += GranulometryMeasureUnitIdProperty_Changed;
			((UpdatablePropertyDescriptor<SoilAnalysisGranulometry, SoilAnalysisGranulometryView, decimal?>)SoilAnalysisGranulometryView.FineSiltProperty).Changed += GranulometryMeasureValueProperty_Changed;
			((UpdatablePropertyDescriptor<SoilAnalysisGranulometry, SoilAnalysisGranulometryView, Guid>)SoilAnalysisGranulometryView.FineSiltUnitIdProperty).Changed += GranulometryMeasureUnitIdProperty_Changed;

			((UpdatablePropertyDescriptor<SoilAnalysisElements, SoilAnalysisElementsView, decimal?>)SoilAnalysisElementsView.CalciumProperty).Changed += ElementMeasureValueProperty_Changed;
			((UpdatablePropertyDescriptor<SoilAnalysisElements, SoilAnalysisElementsView, Guid>)SoilAnalysisElementsView.CalciumUnitIdProperty).Changed += ElementMeasureUnitIdProperty_Changed;
			((UpdatablePropertyDescriptor<SoilAnalysisElements, SoilAnalysisElementsView, decimal?>)SoilAnalysisElementsView.CECProperty).Changed += ElementMeasureValueProperty_Changed;
			((UpdatablePropertyDescriptor<SoilAnalysisElements, SoilAnalysisElementsView, Guid>)SoilAnalysisElementsView.CECUnitIdProperty).Changed += ElementMeasureUnitIdProperty_Changed;
			((UpdatablePropertyDescriptor<SoilAnalysisElements, SoilAnalysisElementsView, decimal?>)SoilAnalysisElementsView.FreeCaCO3Property).Changed += ElementMeasureValueProperty_Changed;
			((UpdatablePropertyDescriptor<SoilAnalysisElements, SoilAnalysisElementsView, Guid>)SoilAnalysisElementsView.FreeCaCO3UnitIdProperty).Changed += ElementMeasureUnitIdProperty_Changed;
			((UpdatablePropertyDescriptor<SoilAnalysisElements, SoilAnalysisElementsView, decimal?>)SoilAnalysisElementsView.MagnesiumProperty).Changed += ElementMeasureValueProperty_Changed;
			((UpdatablePropertyDescriptor<SoilAnalysisElements, SoilAnalysisElementsView, Guid>)SoilAnalysisElementsView.MagnesiumUnitIdProperty).Changed += ElementMeasureUnitIdProperty_Changed;
			((UpdatablePropertyDescriptor<SoilAnalysisElements, SoilAnalysisElementsView, decimal?>)SoilAnalysisElementsView.OrganicMatterProperty).Changed += ElementMeasureValueProperty_Changed;
			((UpdatablePropertyDescriptor<SoilAnalysisElements, SoilAnalysisElementsView, Guid>)SoilAnalysisElementsView.OrganicMatterUnitIdProperty).Changed += ElementMeasureUnitIdProperty_Changed;
			((UpdatablePropertyDescriptor<SoilAnalysisElements, SoilAnalysisElementsView, decimal?>)SoilAnalysisElementsView.PhosphorusProperty).Changed += ElementMeasureValueProperty_Changed;
			((UpdatablePropertyDescriptor<SoilAnalysisElements, SoilAnalysisElementsView, Guid>)SoilAnalysisElementsView.PhosphorusUnitIdProperty).Changed += ElementMeasureUnitIdProperty_Changed;
			((UpdatablePropertyDescriptor<SoilAnalysisElements, SoilAnalysisElementsView, decimal?>)SoilAnalysisElementsView.PotassiumProperty).Changed += ElementMeasureValueProperty_Changed;
			((UpdatablePropertyDescriptor<SoilAnalysisElements, SoilAnalysisElementsView, Guid>)SoilAnalysisElementsView.PotassiumUnitIdProperty).Changed += ElementMeasureUnitIdProperty_Changed;
			((UpdatablePropertyDescriptor<SoilAnalysisElements, SoilAnalysisElementsView, decimal?>)SoilAnalysisElementsView.SodiumProperty).Changed += ElementMeasureValueProperty_Changed;
			((UpdatablePropertyDescriptor<SoilAnalysisElements, SoilAnalysisElementsView, Guid>)SoilAnalysisElementsView.SodiumUnitIdProperty).Changed += ElementMeasureUnitIdProperty_Changed;
			((UpdatablePropertyDescriptor<SoilAnalysisElements, SoilAnalysisElementsView, decimal?>)SoilAnalysisElementsView.SulfurProperty).Changed += ElementMeasureValueProperty_Changed;
			((UpdatablePropertyDescriptor<SoilAnalysisElements, SoilAnalysisElementsView, Guid>)SoilAnalysisElementsView.SulfurUnitIdProperty).Changed += ElementMeasureUnitIdProperty_Changed;
			((UpdatablePropertyDescriptor<SoilAnalysisElements, SoilAnalysisElementsView, decimal?>)SoilAnalysisElementsView.TotalCaCO3Property).Changed += ElementMeasureValueProperty_Changed;
			((UpdatablePropertyDescriptor<SoilAnalysisElements, SoilAnalysisElementsView, Guid>)SoilAnalysisElementsView.TotalCaCO3UnitIdProperty).Changed += ElementMeasureUnitIdProperty_Changed;
			((UpdatablePropertyDescriptor<SoilAnalysisElements, SoilAnalysisElementsView, decimal?>)SoilAnalysisElementsView.TotalCarbonProperty).Changed += ElementMeasureValueProperty_Changed;
			((UpdatablePropertyDescriptor<SoilAnalysisElements, SoilAnalysisElementsView, Guid>)SoilAnalysisElementsView.TotalCarbonUnitIdProperty).Changed += ElementMeasureUnitIdProperty_Changed;
			((UpdatablePropertyDescriptor<SoilAnalysisElements, SoilAnalysisElementsView, decimal?>)SoilAnalysisElementsView.TotalNitrogenProperty).Changed += ElementMeasureValueProperty_Changed;
			((UpdatablePropertyDescriptor<SoilAnalysisElements, SoilAnalysisElementsView, Guid>)SoilAnalysisElementsView.TotalNitrogenUnitIdProperty).Changed += ElementMeasureUnitIdProperty_Changed;
			((UpdatablePropertyDescriptor<SoilAnalysisElements, SoilAnalysisElementsView, decimal?>)SoilAnalysisElementsView.H2OpHProperty).Changed += ElementMeasureValueProperty_Changed;
			((UpdatablePropertyDescriptor<SoilAnalysisElements, SoilAnalysisElementsView, decimal?>)SoilAnalysisElementsView.KClpHProperty).Changed += ElementMeasureValueProperty_Changed;

			((UpdatablePropertyDescriptor<SoilAnalysisMicronutrients, SoilAnalysisMicronutrientsView, decimal?>)SoilAnalysisMicronutrientsView.AluminumProperty).Changed += MicronutrientMeasureValueProperty_Changed;
			((UpdatablePropertyDescriptor<SoilAnalysisMicronutrients, SoilAnalysisMicronutrientsView, Guid>)SoilAnalysisMicronutrientsView.AluminumUnitIdProperty).Changed += MicronutrientMeasureUnitIdProperty_Changed;
			((UpdatablePropertyDescriptor<SoilAnalysisMicronutrients, SoilAnalysisMicronutrientsView, decimal?>)SoilAnalysisMicronutrientsView.ArsenicProperty).Changed += MicronutrientMeasureValueProperty_Changed;
			((UpdatablePropertyDescriptor<SoilAnalysisMicronutrients, SoilAnalysisMicronutrientsView, Guid>)SoilAnalysisMicronutrientsView.ArsenicUnitIdProperty).Changed += MicronutrientMeasureUnitIdProperty_Changed;
			((UpdatablePropertyDescriptor<SoilAnalysisMicronutrients, SoilAnalysisMicronutrientsView, decimal?>)SoilAnalysisMicronutrientsView.BoronProperty).Changed += MicronutrientMeasureValueProperty_Changed;
			((UpdatablePropertyDescriptor<SoilAnalysisMicronutrients, SoilAnalysisMicronutrientsView, Guid>)SoilAnalysisMicronutrientsView.BoronUnitIdProperty).Changed += MicronutrientMeasureUnitIdProperty_Changed;
			((UpdatablePropertyDescriptor<SoilAnalysisMicronutrients, SoilAnalysisMicronutrientsView, decimal?>)SoilAnalysisMicronutrientsView.CadmiumProperty).Changed += MicronutrientMeasureValueProperty_Changed;
			((UpdatablePropertyDescriptor<SoilAnalysisMicronutrients, SoilAnalysisMicronutrientsView, Guid>)SoilAnalysisMicronutrientsView.CadmiumUnitIdProperty).Changed += MicronutrientMeasureUnitIdProperty_Changed;
			((UpdatablePropertyDescriptor<SoilAnalysisMicronutrients, SoilAnalysisMicronutrientsView, decimal?>)SoilAnalysisMicronutrientsView.ChromiumProperty).Changed += MicronutrientMeasureValueProperty_Changed;
			((UpdatablePropertyDescriptor<SoilAnalysisMicronutrients, SoilAnalysisMicronutrientsView, Guid>)SoilAnalysisMicronutrientsView.ChromiumUnitIdProperty).Changed += MicronutrientMeasureUnitIdProperty_Changed;
			((UpdatablePropertyDescriptor<SoilAnalysisMicronutrients, SoilAnalysisMicronutrientsView, decimal?>)SoilAnalysisMicronutrientsView.CopperProperty).Changed += MicronutrientMeasureValueProperty_Changed;
			((UpdatablePropertyDescriptor<SoilAnalysisMicronutrients, SoilAnalysisMicronutrientsView, Guid>)SoilAnalysisMicronutrientsView.CopperUnitIdProperty).Changed += MicronutrientMeasureUnitIdProperty_Changed;
			((UpdatablePropertyDescriptor<SoilAnalysisMicronutrients, SoilAnalysisMicronutrientsView, decimal?>)SoilAnalysisMicronutrientsView.IronProperty).Changed += MicronutrientMeasureValueProperty_Changed;
			((UpdatablePropertyDescriptor<SoilAnalysisMicronutrients, SoilAnalysisMicronutrientsView, Guid>)SoilAnalysisMicronutrientsView.IronUnitIdProperty).Changed += MicronutrientMeasureUnitIdProperty_Changed;
			((UpdatablePropertyDescriptor<SoilAnalysisMicronutrients, SoilAnalysisMicronutrientsView, decimal?>)SoilAnalysisMicronutrientsView.LeadProperty).Changed += MicronutrientMeasureValueProperty_Changed;
			((UpdatablePropertyDescriptor<SoilAnalysisMicronutrients, SoilAnalysisMicronutrientsView, Guid>)SoilAnalysisMicronutrientsView.LeadUnitIdProperty).Changed += MicronutrientMeasureUnitIdProperty_Changed;
			((UpdatablePropertyDescriptor<SoilAnalysisMicronutrients, SoilAnalysisMicronutrientsView, decimal?>)SoilAnalysisMicronutrientsView.ManganeseProperty).Changed += MicronutrientMeasureValueProperty_Changed;
			((UpdatablePropertyDescriptor<SoilAnalysisMicronutrients, SoilAnalysisMicronutrientsView, Guid>)SoilAnalysisMicronutrientsView.ManganeseUnitIdProperty).Changed += MicronutrientMeasureUnitIdProperty_Changed;
			((UpdatablePropertyDescriptor<SoilAnalysisMicronutrients, SoilAnalysisMicronutrientsView, decimal?>)SoilAnalysisMicronutrientsView.MercuryProperty).Changed += MicronutrientMeasureValueProperty_Changed;
			((UpdatablePropertyDescriptor<SoilAnalysisMicronutrients, SoilAnalysisMicronutrientsView, Guid>)SoilAnalysisMicronutrientsView.MercuryUnitIdProperty).Changed += MicronutrientMeasureUnitIdProperty_Changed;
			((UpdatablePropertyDescriptor<SoilAnalysisMicronutrients, SoilAnalysisMicronutrientsView, decimal?>)SoilAnalysisMicronutrientsView.MolybdenumProperty).Changed += MicronutrientMeasureValueProperty_Changed;
			((UpdatablePropertyDescriptor<SoilAnalysisMicronutrients, SoilAnalysisMicronutrientsView, Guid>)SoilAnalysisMicronutrientsView.MolybdenumUnitIdProperty).Changed += MicronutrientMeasureUnitIdProperty_Changed;
			((UpdatablePropertyDescriptor<SoilAnalysisMicronutrients, SoilAnalysisMicronutrientsView, decimal?>)SoilAnalysisMicronutrientsView.NickelProperty).Changed += MicronutrientMeasureValueProperty_Changed;
			((UpdatablePropertyDescriptor<SoilAnalysisMicronutrients, SoilAnalysisMicronutrientsView, Guid>)SoilAnalysisMicronutrientsView.NickelUnitIdProperty).Changed += MicronutrientMeasureUnitIdProperty_Changed;
			((UpdatablePropertyDescriptor<SoilAnalysisMicronutrients, SoilAnalysisMicronutrientsView, decimal?>)SoilAnalysisMicronutrientsView.SeleniumProperty).Changed += MicronutrientMeasureValueProperty_Changed;
			((UpdatablePropertyDescriptor<SoilAnalysisMicronutrients, SoilAnalysisMicronutrientsView, Guid>)SoilAnalysisMicronutrientsView.SeleniumUnitIdProperty).Changed += MicronutrientMeasureUnitIdProperty_Changed;
			((UpdatablePropertyDescriptor<SoilAnalysisMicronutrients, SoilAnalysisMicronutrientsView, decimal?>)SoilAnalysisMicronutrientsView.ZincProperty).Changed += MicronutrientMeasureValueProperty_Changed;
			((UpdatablePropertyDescriptor<SoilAnalysisMicronutrients, SoilAnalysisMicronutrientsView, Guid>)SoilAnalysisMicronutrientsView.ZincUnitIdProperty).Changed += MicronutrientMeasureUnitIdProperty_Changed;
			#endregion
			#region Les unités de mesure
			// Lookup events are indexed by the unit-id descriptor cast to InputPropertyDescriptor,
			// so only the unit fields registered here get this module's filter setup when their
			// lookup opens. InputSoilAnalysisModule_Initialize is overloaded, and the EventHandler
			// type argument (LookupUnitFilter here) picks the overload the delegate binds to. That
			// is how one method name serves the unit, method, content-class, laboratory and
			// farm-group lookups below. LookupEvents is reached through the lookup module type, so
			// every module instance that is built adds its own handler to the same entry.
			LookupUnitModule.LookupEvents[(InputPropertyDescriptor)SoilAnalysisGranulometryView.ClayUnitIdProperty].Initialize += new EventHandler<InitializeLookupModuleEventArgs<LookupUnitFilter>>(InputSoilAnalysisModule_Initialize);
			LookupUnitModule.LookupEvents[(InputPropertyDescriptor)SoilAnalysisGranulometryView.CoarseSiltUnitIdProperty].Initialize += new EventHandler<InitializeLookupModuleEventArgs<LookupUnitFilter>>(InputSoilAnalysisModule_Initialize);
			LookupUnitModule.LookupEvents[(InputPropertyDescriptor)SoilAnalysisGranulometryView.FineSiltUnitIdProperty].Initialize += new EventHandler<InitializeLookupModuleEventArgs<LookupUnitFilter>>(InputSoilAnalysisModule_Initialize);
			LookupUnitModule.LookupEvents[(InputPropertyDescriptor)SoilAnalysisGranulometryView.FineSandUnitIdProperty].Initialize += new EventHandler<InitializeLookupModuleEventArgs<LookupUnitFilter>>(InputSoilAnalysisModule_Initialize);
			// These five granulometry unit lookups match the five fractions whose value and unit
			// Changed events are wired above. Listing a descriptor twice in this block would
			// attach a second delegate, and the handler would then run twice each time that lookup
			// is initialized.
			LookupUnitModule.LookupEvents[(InputPropertyDescriptor)SoilAnalysisGranulometryView.CoarseSandUnitIdProperty].Initialize += new EventHandler<InitializeLookupModuleEventArgs<LookupUnitFilter>>(InputSoilAnalysisModule_Initialize);

			// Element unit lookups start here and cover the twelve elements whose value and unit
			// Changed events go to the element handlers above. The pH values in water and KCl have
			// only a value descriptor, so they appear among the value subscriptions and get no
			// unit lookup.
			LookupUnitModule.LookupEvents[(InputPropertyDescriptor)SoilAnalysisElementsView.PhosphorusUnitIdProperty].Initialize += new EventHandler<InitializeLookupModuleEventArgs<LookupUnitFilter>>(InputSoilAnalysisModule_Initialize);
			LookupUnitModule.LookupEvents[(InputPropertyDescriptor)SoilAnalysisElementsView.PotassiumUnitIdProperty].Initialize += new EventHandler<InitializeLookupModuleEventArgs<LookupUnitFilter>>(InputSoilAnalysisModule_Initialize);
			LookupUnitModule.LookupEvents[(InputPropertyDescriptor)SoilAnalysisElementsView.MagnesiumUnitIdProperty].Initialize += new EventHandler<InitializeLookupModuleEventArgs<LookupUnitFilter>>(InputSoilAnalysisModule_Initialize);
			LookupUnitModule.LookupEvents[(InputPropertyDescriptor)SoilAnalysisElementsView.SodiumUnitIdProperty].Initialize += new EventHandler<InitializeLookupModuleEventArgs<LookupUnitFilter>>(InputSoilAnalysisModule_Initialize);
			LookupUnitModule.LookupEvents[(InputPropertyDescriptor)SoilAnalysisElementsView.SulfurUnitIdProperty].Initialize += new EventHandler<InitializeLookupModuleEventArgs<LookupUnitFilter>>(InputSoilAnalysisModule_Initialize);
			LookupUnitModule.LookupEvents[(InputPropertyDescriptor)SoilAnalysisElementsView.CalciumUnitIdProperty].Initialize += new EventHandler<InitializeLookupModuleEventArgs<LookupUnitFilter>>(InputSoilAnalysisModule_Initialize);
			LookupUnitModule.LookupEvents[(InputPropertyDescriptor)SoilAnalysisElementsView.FreeCaCO3UnitIdProperty].Initialize += new EventHandler<InitializeLookupModuleEventArgs<LookupUnitFilter>>(InputSoilAnalysisModule_Initialize);
			LookupUnitModule.LookupEvents[(InputPropertyDescriptor)SoilAnalysisElementsView.TotalCaCO3UnitIdProperty].Initialize += new EventHandler<InitializeLookupModuleEventArgs<LookupUnitFilter>>(InputSoilAnalysisModule_Initialize);
			LookupUnitModule.LookupEvents[(InputPropertyDescriptor)SoilAnalysisElementsView.CECUnitIdProperty].Initialize += new EventHandler<InitializeLookupModuleEventArgs<LookupUnitFilter>>(InputSoilAnalysisModule_Initialize);
			LookupUnitModule.LookupEvents[(InputPropertyDescriptor)SoilAnalysisElementsView.TotalCarbonUnitIdProperty].Initialize += new EventHandler<InitializeLookupModuleEventArgs<LookupUnitFilter>>(InputSoilAnalysisModule_Initialize);
			LookupUnitModule.LookupEvents[(InputPropertyDescriptor)SoilAnalysisElementsView.OrganicMatterUnitIdProperty].Initialize += new EventHandler<InitializeLookupModuleEventArgs<LookupUnitFilter>>(InputSoilAnalysisModule_Initialize);
			LookupUnitModule.LookupEvents[(InputPropertyDescriptor)SoilAnalysisElementsView.TotalNitrogenUnitIdProperty].Initialize += new EventHandler<InitializeLookupModuleEventArgs<LookupUnitFilter>>(InputSoilAnalysisModule_Initialize);
			// The nitric, ammoniacal, mineral and organic nitrogen units get a unit lookup filter
			// here, but their values and units are not among the descriptors wired to the element
			// Changed handlers above. This makes 16 element unit lookups against 12 element
			// value/unit pairs.
			LookupUnitModule.LookupEvents[(InputPropertyDescriptor)SoilAnalysisElementsView.NitricNUnitIdProperty].Initialize += new EventHandler<InitializeLookupModuleEventArgs<LookupUnitFilter>>(InputSoilAnalysisModule_Initialize);
			LookupUnitModule.LookupEvents[(InputPropertyDescriptor)SoilAnalysisElementsView.AmmoniacalNUnitIdProperty].Initialize += new EventHandler<InitializeLookupModuleEventArgs<LookupUnitFilter>>(InputSoilAnalysisModule_Initialize);
			LookupUnitModule.LookupEvents[(InputPropertyDescriptor)SoilAnalysisElementsView.MineralNUnitIdProperty].Initialize += new EventHandler<InitializeLookupModuleEventArgs<LookupUnitFilter>>(InputSoilAnalysisModule_Initialize);
			// Granulometry, element and micronutrient units all pass the same
			// LookupUnitFilter-typed arguments. The handler therefore cannot tell the three groups
			// apart by filter type alone.
			LookupUnitModule.LookupEvents[(InputPropertyDescriptor)SoilAnalysisElementsView.OrganicNUnitIdProperty].Initialize += new EventHandler<InitializeLookupModuleEventArgs<LookupUnitFilter>>(InputSoilAnalysisModule_Initialize);

			// The fourteen micronutrient unit lookups are the same trace elements whose value and
			// unit Changed events go to the micronutrient handlers, registered here in a different
			// order. Order has no effect, because each entry is keyed by its own descriptor.
			LookupUnitModule.LookupEvents[(InputPropertyDescriptor)SoilAnalysisMicronutrientsView.ZincUnitIdProperty].Initialize += new EventHandler<InitializeLookupModuleEventArgs<LookupUnitFilter>>(InputSoilAnalysisModule_Initialize);
			LookupUnitModule.LookupEvents[(InputPropertyDescriptor)SoilAnalysisMicronutrientsView.ManganeseUnitIdProperty].Initialize += new EventHandler<InitializeLookupModuleEventArgs<LookupUnitFilter>>(InputSoilAnalysisModule_Initialize);
			LookupUnitModule.LookupEvents[(InputPropertyDescriptor)SoilAnalysisMicronutrientsView.CopperUnitIdProperty].Initialize += new EventHandler<InitializeLookupModuleEventArgs<LookupUnitFilter>>(InputSoilAnalysisModule_Initialize);
			LookupUnitModule.LookupEvents[(InputPropertyDescriptor)SoilAnalysisMicronutrientsView.IronUnitIdProperty].Initialize += new EventHandler<InitializeLookupModuleEventArgs<LookupUnitFilter>>(InputSoilAnalysisModule_Initialize);
			LookupUnitModule.LookupEvents[(InputPropertyDescriptor)SoilAnalysisMicronutrientsView.BoronUnitIdProperty].Initialize += new EventHandler<InitializeLookupModuleEventArgs<LookupUnitFilter>>(InputSoilAnalysisModule_Initialize);
			LookupUnitModule.LookupEvents[(InputPropertyDescriptor)SoilAnalysisMicronutrientsView.AluminumUnitIdProperty].Initialize += new EventHandler<InitializeLookupModuleEventArgs<LookupUnitFilter>>(InputSoilAnalysisModule_Initialize);
			LookupUnitModule.LookupEvents[(InputPropertyDescriptor)SoilAnalysisMicronutrientsView.MolybdenumUnitIdProperty].Initialize += new EventHandler<InitializeLookupModuleEventArgs<LookupUnitFilter>>(InputSoilAnalysisModule_Initialize);
			LookupUnitModule.LookupEvents[(InputPropertyDescriptor)SoilAnalysisMicronutrientsView.ArsenicUnitIdProperty].Initialize += new EventHandler<InitializeLookupModuleEventArgs<LookupUnitFilter>>(InputSoilAnalysisModule_Initialize);
			LookupUnitModule.LookupEvents[(InputPropertyDescriptor)SoilAnalysisMicronutrientsView.CadmiumUnitIdProperty].Initialize += new EventHandler<InitializeLookupModuleEventArgs<LookupUnitFilter>>(InputSoilAnalysisModule_Initialize);
			LookupUnitModule.LookupEvents[(InputPropertyDescriptor)SoilAnalysisMicronutrientsView.ChromiumUnitIdProperty].Initialize += new EventHandler<InitializeLookupModuleEventArgs<LookupUnitFilter>>(InputSoilAnalysisModule_Initialize);
			LookupUnitModule.LookupEvents[(InputPropertyDescriptor)SoilAnalysisMicronutrientsView.MercuryUnitIdProperty].Initialize += new EventHandler<InitializeLookupModuleEventArgs<LookupUnitFilter>>(InputSoilAnalysisModule_Initialize);
			LookupUnitModule.LookupEvents[(InputPropertyDescriptor)SoilAnalysisMicronutrientsView.NickelUnitIdProperty].Initialize += new EventHandler<InitializeLookupModuleEventArgs<LookupUnitFilter>>(InputSoilAnalysisModule_Initialize);
			LookupUnitModule.LookupEvents[(InputPropertyDescriptor)SoilAnalysisMicronutrientsView.LeadUnitIdProperty].Initialize += new EventHandler<InitializeLookupModuleEventArgs<LookupUnitFilter>>(InputSoilAnalysisModule_Initialize);
			// Selenium closes the unit-lookup registrations: 5 granulometry, 16 element and 14
			// micronutrient unit fields, 35 in all, each bound to the LookupUnitFilter overload.
			LookupUnitModule.LookupEvents[(InputPropertyDescriptor)SoilAnalysisMicronutrientsView.SeleniumUnitIdProperty].Initialize += new EventHandler<InitializeLookupModuleEventArgs<LookupUnitFilter>>(InputSoilAnalysisModule_Initialize);
			#endregion
			#region Les méthodes d'analyse
			// Analysis-method lookups use LookupAnalysisDataMethodFilter, which binds to a
			// different overload of the Initialize handler than the unit lookups. Among the
			// element fields, only phosphorus has a method lookup registered.
			LookupSoilAnalysisDataMethodModule.LookupEvents[(InputPropertyDescriptor)SoilAnalysisElementsView.PhosphorusMethodIdProperty].Initialize += new EventHandler<InitializeLookupModuleEventArgs<LookupAnalysisDataMethodFilter>>(InputSoilAnalysisModule_Initialize);

			// Six micronutrients get a method lookup: zinc, manganese, copper, iron, boron and
			// molybdenum. The other eight micronutrients have only unit lookups in this
			// constructor.
			LookupSoilAnalysisDataMethodModule.LookupEvents[(InputPropertyDescriptor)SoilAnalysisMicronutrientsView.ZincMethodIdProperty].Initialize += new EventHandler<InitializeLookupModuleEventArgs<LookupAnalysisDataMethodFilter>>(InputSoilAnalysisModule_Initialize);
			LookupSoilAnalysisDataMethodModule.LookupEvents[(InputPropertyDescriptor)SoilAnalysisMicronutrientsView.ManganeseMethodIdProperty].Initialize += new EventHandler<InitializeLookupModuleEventArgs<LookupAnalysisDataMethodFilter>>(InputSoilAnalysisModule_Initialize);
			LookupSoilAnalysisDataMethodModule.LookupEvents[(InputPropertyDescriptor)SoilAnalysisMicronutrientsView.CopperMethodIdProperty].Initialize += new EventHandler<InitializeLookupModuleEventArgs<LookupAnalysisDataMethodFilter>>(InputSoilAnalysisModule_Initialize);
			LookupSoilAnalysisDataMethodModule.LookupEvents[(InputPropertyDescriptor)SoilAnalysisMicronutrientsView.IronMethodIdProperty].Initialize += new EventHandler<InitializeLookupModuleEventArgs<LookupAnalysisDataMethodFilter>>(InputSoilAnalysisModule_Initialize);
			LookupSoilAnalysisDataMethodModule.LookupEvents[(InputPropertyDescriptor)SoilAnalysisMicronutrientsView.BoronMethodIdProperty].Initialize += new EventHandler<InitializeLookupModuleEventArgs<LookupAnalysisDataMethodFilter>>(InputSoilAnalysisModule_Initialize);
			// With molybdenum, the method lookups total seven: one element field and six
			// micronutrient fields.
			LookupSoilAnalysisDataMethodModule.LookupEvents[(InputPropertyDescriptor)SoilAnalysisMicronutrientsView.MolybdenumMethodIdProperty].Initialize += new EventHandler<InitializeLookupModuleEventArgs<LookupAnalysisDataMethodFilter>>(InputSoilAnalysisModule_Initialize);

			#endregion
			#region Les classes de teneur
			// Content-class lookups, filtered through LookupElementContentClassFilter, bind to a
			// third overload of the Initialize handler. They exist for five element fields only:
			// phosphorus, potassium, magnesium, organic matter and total nitrogen. Neither
			// granulometry nor micronutrients register a content-class lookup.
			LookupElementContentClassModule.LookupEvents[(InputPropertyDescriptor)SoilAnalysisElementsView.PhosphorusElementClassIdProperty].Initialize += new EventHandler<InitializeLookupModuleEventArgs<LookupElementContentClassFilter>>(InputSoilAnalysisModule_Initialize);
			LookupElementContentClassModule.LookupEvents[(InputPropertyDescriptor)SoilAnalysisElementsView.PotassiumElementClassIdProperty].Initialize += new EventHandler<InitializeLookupModuleEventArgs<LookupElementContentClassFilter>>(InputSoilAnalysisModule_Initialize);
			LookupElementContentClassModule.LookupEvents[(InputPropertyDescriptor)SoilAnalysisElementsView.MagnesiumElementClassIdProperty].Initialize += new EventHandler<InitializeLookupModuleEventArgs<LookupElementContentClassFilter>>(InputSoilAnalysisModule_Initialize);
			LookupElementContentClassModule.LookupEvents[(InputPropertyDescriptor)SoilAnalysisElementsView.OrganicMatterElementClassIdProperty].Initialize += new EventHandler<InitializeLookupModuleEventArgs<LookupElementContentClassFilter>>(InputSoilAnalysisModule_Initialize);
			LookupElementContentClassModule.LookupEvents[(InputPropertyDescriptor)SoilAnalysisElementsView.TotalNitrogenElementClassIdProperty].Initialize += new EventHandler<InitializeLookupModuleEventArgs<LookupElementContentClassFilter>>(InputSoilAnalysisModule_Initialize);
			#endregion
			#region Tier qui a réalisé l'analyse
			// The laboratory on the description view is chosen through an external third-party
			// lookup, whose initialization goes through the LookupExternalThirdFilter overload of
			// the shared handler.
			LookupExternalThirdModule.LookupEvents[(InputPropertyDescriptor)SoilAnalysisDescriptionView.LaboratoryIdProperty].Initialize += new EventHandler<InitializeLookupModuleEventArgs<LookupExternalThirdFilter>>(InputSoilAnalysisModule_Initialize);
			// The farm-group lookup is initialized through the LookupFarmGroupFilter overload. The
			// same FarmGroupIdProperty descriptor also has its Changed event routed to
			// FarmGroupIdProperty_Changed just below. Opening the lookup and changing the chosen
			// group therefore reach two different handlers.
			LookupFarmGroupModule.LookupEvents[(InputPropertyDescriptor)SoilAnalysisDescriptionView.FarmGroupIdProperty].Initialize += new EventHandler<InitializeLookupModuleEventArgs<LookupFarmGroupFilter>>(InputSoilAnalysisModule_Initialize);
			#endregion

			#region Les evenements sur les controles

			((UpdatablePropertyDescriptor<SoilAnalysisDescription, SoilAnalysisDescriptionView, Guid>)SoilAnalysisDescriptionView.FarmGroupIdProperty).Changed += FarmGroupIdProperty_Changed;

			#endregion

			#endregion

			// The three memorization dictionaries are created per module instance, after all
			// descriptor and lookup subscriptions, and a fresh module starts with no keys. Reading
			// a key that was never stored throws KeyNotFoundException through the indexer, while
			// TryGetValue returns false. Calling Add with a key that is already present throws,
			// while assigning through the indexer overwrites the value.
			MemorizedSoilAnalysisUnits = new Dictionary<string, Guid>();
			// Analysis methods are memorized as non-nullable Int32 values, so this dictionary
			// cannot record an entry with no value.
			MemorizedSoilAnalysisMethods = new Dictionary<string, Int32>();
			// Content classes are memorized as nullable Int32, so an entry can hold null, which
			// the unit and method dictionaries cannot. The lines after this subscribe to the
			// manager's SaveExecuted event, to delete confirmation and deletion on the current
			// items list, and to lazy loading of the granulometry, elements and micronutrients
			// sub-views, which are filled only when they become visible. The direct cast of
			// Manager to UIModuleManager throws InvalidCastException if the manager is of another
			// type.
			MemorizedElementContentClasses = new Dictionary<string, Int32?>();
			((UIModuleManager)Manager).SaveExecuted += new EventHandler<ExecutedEventArgs>(Manager_SaveExecuted);
			((ListPropertyDescriptor<ListOfEntities<Lanlavik.PV.Common.Analysis.SoilAnalysis.SoilAnalysis>, UIListModule<Lanlavik.PV.Common.Analysis.SoilAnalysis.SoilAnalysis, InputSoilAnalysis.SoilAnalysisView, UIListModuleManager>, Lanlavik.PV.Common.Analysis.SoilAnalysis.SoilAnalysis, InputSoilAnalysis.SoilAnalysisView, ListView<InputSoilAnalysis.SoilAnalysisView>>)CurrentItemsProperty).DeleteRequestMessage += new EventHandler<DeleteRequestMessageEventArgs<InputSoilAnalysis.SoilAnalysisView>>(CurrentItemsProperty_DeleteRequestMessage);
			((ListPropertyDescriptor<ListOfEntities<Lanlavik.PV.Common.Analysis.SoilAnalysis.SoilAnalysis>, UIListModule<Lanlavik.PV.Common.Analysis.SoilAnalysis.SoilAnalysis, InputSoilAnalysis.SoilAnalysisView, UIListModuleManager>, Lanlavik.PV.Common.Analysis.SoilAnalysis.SoilAnalysis, InputSoilAnalysis.SoilAnalysisView, ListView<InputSoilAnalysis.SoilAnalysisView>>)CurrentItemsProperty).DeleteItems += new EventHandler<DeleteItemsEventArgs<InputSoilAnalysis.SoilAnalysisView>>(CurrentItemsProperty_DeleteItems);

			((ReadOnlyPropertyDescriptor<Lanlavik.PV.Common.Analysis.SoilAnalysis.SoilAnalysis, InputSoilAnalysis.SoilAnalysisView, SoilAnalysisGranulometryView>)InputSoilAnalysis.SoilAnalysisView.GranulometryProperty).LoadingValueOnVisible += new EventHandler<LoadingOnVisibleEventArgs<InputSoilAnalysis.SoilAnalysisView>>(GranulometryProperty_LoadingValueOnVisible);
			((ReadOnlyPropertyDescriptor<Lanlavik.PV.Common.Analysis.SoilAnalysis.SoilAnalysis, InputSoilAnalysis.SoilAnalysisView, SoilAnalysisElementsView>)InputSoilAnalysis.SoilAnalysisView.ElementsProperty).LoadingValueOnVisible += new EventHandler<LoadingOnVisibleEventArgs<InputSoilAnalysis.SoilAnalysisView>>(ElementsProperty_LoadingValueOnVisible);
			((ReadOnlyPropertyDescriptor<Lanlavik.PV.Common.Analysis.SoilAnalysis.SoilAnalysis, InputSoilAnalysis.SoilAnalysisView, SoilAnalysisMicronutrientsView>)InputSoilAnalysis.SoilAnalysisView.MicronutrientsProperty).LoadingValueOnVisible += new EventHandler<LoadingOnVisibleEventArgs<InputSoilAnalysis.SoilAnalysisView>>(MicronutrientsProperty_LoadingValueOnVisible);
			// The view instance is reached through the view type, so this subscription and the
			// next sit on a descriptor shared by all module instances, as with the property
			// descriptors above. Each constructed module adds one more handler to SetDefaultValues
			// and Validating.
			InputSoilAnalysis.SoilAnalysisView.SoilAnalysisViewInstance.SetDefaultValues += new EventHandler<EntityInstancePropertySetDefaultValuesEventArgs<Lanlavik.PV.Common.Analysis.SoilAnalysis.SoilAnalysis, InputSoilAnalysis.SoilAnalysisView>>(SoilAnalysisViewInstance_SetDefaultValues);
			// The Validating event arguments are typed on the same SoilAnalysis entity and
			// SoilAnalysisView pair that the class passes to PVModule, so the handler's arguments
			// match the module's entity and view types.
			InputSoilAnalysis.SoilAnalysisView.SoilAnalysisViewInstance.Validating += new EventHandler<EntityInstancePropertyValidatingEventArgs<Lanlavik.PV.Common.Analysis.SoilAnalysis.SoilAnalysis, InputSoilAnalysis.SoilAnalysisView>>(SoilAnalysisViewInstance_Validating);

			// CurrentItems is reached through this, unlike the type-level descriptors above, so
			// this subscription belongs to this module's own item list. Its SelectionChanged event
			// uses the standard NotifyCollectionChangedEventHandler signature.
			this.CurrentItems.SelectionChanged += new NotifyCollectionChangedEventHandler(CurrentItems_SelectionChanged);
            // DetailRightType is computed once, as the last step of construction, from
            // GetDetailRightType. Nothing in this constructor recomputes it, so a change after
            // construction that would alter that result is not reflected unless the property is
            // set again.
            DetailRightType = GetDetailRightType();
        }
        #endregion
    }
}
