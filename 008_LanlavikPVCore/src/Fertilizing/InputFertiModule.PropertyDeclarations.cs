/*
 * Declares the static descriptors through which InputFertiModule exposes its bindable view values
 * and commands over a ListOfEntities<FertiPlot>, plus one static cache of default ferti-list ids.
 * Each value descriptor ties a name string, the owner type InputFertiModule and a value type, and
 * a few also supply a default value. Each command descriptor ties a name string to a static
 * execute handler, and some also pass a can-execute handler. All fields are static readonly, so
 * each descriptor is built once when the type initializes and is shared by every module instance.
 * No initializer reads another field; they use only constructors, string literals, enum values and
 * method groups, so their order of declaration does not matter.
 */
using System;
using System.Collections.Generic;

using Lanlavik.PV.Common.List.Unit;

using Lanlavik.PV.Core.UIEntityForm;
using Lanlavik.PV.Core.Action;

using Lanlavik.PV.Common.Fertilizing;
using Lanlavik.PV.Common.Advice;
using Lanlavik.PV.Common.List.HarvestYear;

using Lanlavik.PV.Engine.Diagnosis;


namespace Lanlavik.PV.Core.Fertilizing
{
	public partial class InputFertiModule :
		PVModule<FertiPlot, Lanlavik.PV.Core.Fertilizing.InputFerti.FertiPlotView>,
		IActionModal<InputFertiModule, FertiPlot, Lanlavik.PV.Core.Fertilizing.InputFerti.FertiPlotView>,
	Lanlavik.PV.Core.Parcels.Plot.IEnvironmentInfo
	{
		/// <summary>
		/// Static, so this is one cache shared by every InputFertiModule instance for the lifetime
		/// of the type, and an entry stored by one module is seen by all the others. Values are
		/// nullable Guids, so a kind can be stored with a null id, and TryGetValue or ContainsKey
		/// report that differently from a kind that was never stored. The capacity of 2 is only the
		/// initial size; the dictionary grows if more kinds are added.
		/// </summary>
		private static Dictionary<FertiListDataKind, Guid?> _memorizedDefaultFertiListDataIds = new Dictionary<FertiListDataKind, Guid?>(2);

		#region Properties


		/// <summary>
		/// Value descriptor typed FertiElements over the FertiPlot list view. The literal
		/// "CurrentFertiElement" is the property's name and is not tied to the field by nameof, so
		/// renaming the field leaves the registered name unchanged, and editing the string alone
		/// changes the name that bindings must use.
		/// </summary>
		public static readonly Lanlavik.Windows.Data.PropertyDescription.ViewValueProperty<Lanlavik.Windows.Data.ListOfEntities<FertiPlot>, InputFertiModule, FertiElements> CurrentFertiElementProperty =
			new Lanlavik.Windows.Data.PropertyDescription.ViewValueProperty<Lanlavik.Windows.Data.ListOfEntities<FertiPlot>, InputFertiModule, FertiElements>("CurrentFertiElement");

		/// <summary>
		/// Unlike the surrounding fields, this is neither a view value nor a command but an
		/// ObjectDescription of InputFertiModule built with ObjectScope.LocalObject. Being
		/// internal, it can only be reached from inside this assembly.
		/// </summary>
		internal static readonly Lanlavik.ComponentModel.ObjectDescription<InputFertiModule> MapDescription = new Lanlavik.ComponentModel.ObjectDescription<InputFertiModule>(Lanlavik.ComponentModel.ObjectScope.LocalObject);

		/// <summary>
		/// A string-typed value registered under "HeaderDiagnosisColumn". It is declared through
		/// the nested ViewBase&lt;ListOfEntities&lt;FertiPlot&gt;&gt;.ViewValueProperty&lt;TOwner,
		/// TValue&gt; form, whereas CurrentFertiElementProperty uses
		/// PropertyDescription.ViewValueProperty&lt;TView, TOwner, TValue&gt;; both forms carry the
		/// same view type, owner and value type, just split differently across the generic
		/// parameters.
		/// </summary>
		public static readonly Lanlavik.Windows.Data.Internal.ViewBase<Lanlavik.Windows.Data.ListOfEntities<FertiPlot>>.ViewValueProperty<InputFertiModule, string> HeaderDiagnosisColumnProperty =
			new Lanlavik.Windows.Data.Internal.ViewBase<Lanlavik.Windows.Data.ListOfEntities<FertiPlot>>.ViewValueProperty<InputFertiModule, string>("HeaderDiagnosisColumn");

		/// <summary>
		/// Although named like a visibility switch, this value is typed Lanlavik.Rights.RightType
		/// rather than bool. Whatever sets it stores a right level, and anything bound to it must
		/// interpret that level. No default is passed to the constructor, so its starting value
		/// comes from the descriptor type itself.
		/// </summary>
		public static readonly Lanlavik.Windows.Data.Internal.ViewBase<Lanlavik.Windows.Data.ListOfEntities<FertiPlot>>.ViewValueProperty<InputFertiModule, Lanlavik.Rights.RightType> DisplaySpecificationDiagnosisColumnProperty =
			new Lanlavik.Windows.Data.Internal.ViewBase<Lanlavik.Windows.Data.ListOfEntities<FertiPlot>>.ViewValueProperty<InputFertiModule, Lanlavik.Rights.RightType>("DisplaySpecificationDiagnosisColumn");

		#region PlotUnit

		/// <summary>
		/// Holds a LookupUnit, the unit type imported from the Common.List.Unit namespace, under
		/// the name "PlotUnit". Like the other values in this class, the descriptor only declares
		/// the slot; nothing in these declarations assigns the value.
		/// </summary>
		public static readonly Lanlavik.Windows.Data.PropertyDescription.ViewValueProperty<Lanlavik.Windows.Data.ListOfEntities<FertiPlot>, InputFertiModule, LookupUnit> PlotUnitProperty =
			new Lanlavik.Windows.Data.PropertyDescription.ViewValueProperty<Lanlavik.Windows.Data.ListOfEntities<FertiPlot>, InputFertiModule, LookupUnit>("PlotUnit");

		#endregion PlotUnit

		#region CurrentHarvestYear

		/// <summary>
		/// Harvest year
		/// </summary>
		public static readonly Lanlavik.Windows.Data.PropertyDescription.ViewValueProperty<Lanlavik.Windows.Data.ListOfEntities<FertiPlot>, InputFertiModule, LookupHarvestYear> CurrentHarvestYearProperty =
			new Lanlavik.Windows.Data.PropertyDescription.ViewValueProperty<Lanlavik.Windows.Data.ListOfEntities<FertiPlot>, InputFertiModule, LookupHarvestYear>("CurrentHarvestYear");

		#endregion CurrentHarvestYear

		#region Advice

		//Old advice
		/// <summary>
		/// Text of the button to unclose the old advice
		/// </summary>
		public static readonly Lanlavik.Windows.Data.PropertyDescription.ViewValueProperty<Lanlavik.Windows.Data.ListOfEntities<FertiPlot>, InputFertiModule, string> UnclosePreviousAdviceProperty =
			new Lanlavik.Windows.Data.PropertyDescription.ViewValueProperty<Lanlavik.Windows.Data.ListOfEntities<FertiPlot>, InputFertiModule, string>("UnclosePreviousAdvice");

		/// <summary>
		/// Text of the button which close or unclose the new advice
		/// </summary>
		public static readonly Lanlavik.Windows.Data.PropertyDescription.ViewValueProperty<Lanlavik.Windows.Data.ListOfEntities<FertiPlot>, InputFertiModule, string> AdviceClosingDateLabelProperty =
			new Lanlavik.Windows.Data.PropertyDescription.ViewValueProperty<Lanlavik.Windows.Data.ListOfEntities<FertiPlot>, InputFertiModule, string>("AdviceClosingDateLabel");

		/// <summary>
		/// Last advice
		/// </summary>
		public static readonly Lanlavik.Windows.Data.PropertyDescription.ViewValueProperty<Lanlavik.Windows.Data.ListOfEntities<FertiPlot>, InputFertiModule, Lanlavik.PV.Common.Advice.Advice> CurrentAdviceProperty =
			new Lanlavik.Windows.Data.PropertyDescription.ViewValueProperty<Lanlavik.Windows.Data.ListOfEntities<FertiPlot>, InputFertiModule, Lanlavik.PV.Common.Advice.Advice>("CurrentAdvice");

		/// <summary>
		/// Permission to close the current advice
		/// </summary>
		public static readonly Lanlavik.Windows.Data.PropertyDescription.ViewValueProperty<Lanlavik.Windows.Data.ListOfEntities<FertiPlot>, InputFertiModule, Lanlavik.Rights.RightType> CloseCurrentAdviceRightTypeProperty =
			new Lanlavik.Windows.Data.PropertyDescription.ViewValueProperty<Lanlavik.Windows.Data.ListOfEntities<FertiPlot>, InputFertiModule, Lanlavik.Rights.RightType>("CloseCurrentAdviceRightType");

		/// <summary>
		/// Permission to close the current advice which is closed
		/// </summary>
		public static readonly Lanlavik.Windows.Data.PropertyDescription.ViewValueProperty<Lanlavik.Windows.Data.ListOfEntities<FertiPlot>, InputFertiModule, Lanlavik.Rights.RightType> UncloseCurrentAdviceRightTypeProperty =
			new Lanlavik.Windows.Data.PropertyDescription.ViewValueProperty<Lanlavik.Windows.Data.ListOfEntities<FertiPlot>, InputFertiModule, Lanlavik.Rights.RightType>("UncloseCurrentAdviceRightType");

		/// <summary>
		/// Permission to calculate the current advice
		/// </summary>
		public static readonly Lanlavik.Windows.Data.PropertyDescription.ViewValueProperty<Lanlavik.Windows.Data.ListOfEntities<FertiPlot>, InputFertiModule, Lanlavik.Rights.RightType> CalculateCurrentAdviceRightTypeProperty =
			new Lanlavik.Windows.Data.PropertyDescription.ViewValueProperty<Lanlavik.Windows.Data.ListOfEntities<FertiPlot>, InputFertiModule, Lanlavik.Rights.RightType>("CalculateCurrentAdviceRightType");

		/// <summary>
		/// RightType value named "AdviceRightType". It sits next to the more specific close,
		/// unclose, calculate and previous-advice right values, but is registered as a separate
		/// property. Setting one of them therefore has no effect on the others through these
		/// declarations.
		/// </summary>
		public static readonly Lanlavik.Windows.Data.PropertyDescription.ViewValueProperty<Lanlavik.Windows.Data.ListOfEntities<FertiPlot>, InputFertiModule, Lanlavik.Rights.RightType> AdviceRightTypeProperty =
			new Lanlavik.Windows.Data.PropertyDescription.ViewValueProperty<Lanlavik.Windows.Data.ListOfEntities<FertiPlot>, InputFertiModule, Lanlavik.Rights.RightType>("AdviceRightType");

		/// <summary>
		/// Permission to close the advice of the other parcel
		/// </summary>
		public static readonly Lanlavik.Windows.Data.PropertyDescription.ViewValueProperty<Lanlavik.Windows.Data.ListOfEntities<FertiPlot>, InputFertiModule, Lanlavik.Rights.RightType> ClosePreviousAdviceRightTypeProperty =
			new Lanlavik.Windows.Data.PropertyDescription.ViewValueProperty<Lanlavik.Windows.Data.ListOfEntities<FertiPlot>, InputFertiModule, Lanlavik.Rights.RightType>("ClosePreviousAdviceRightType");

		#endregion Advice

		#region GroupInput
		/// <summary>
		/// Number of elements in <see cref="BusinessEntities"/>
		/// </summary>
		public static readonly Lanlavik.Windows.Data.Internal.ViewBase<Lanlavik.Windows.Data.ListOfEntities<FertiPlot>>.ViewValueProperty<InputFertiModule, int?> TotalPlotsProperty =
			new Lanlavik.Windows.Data.Internal.ViewBase<Lanlavik.Windows.Data.ListOfEntities<FertiPlot>>.ViewValueProperty<InputFertiModule, int?>("TotalPlots");

		/// <summary>
		/// Number of the selected elements
		/// </summary>
		public static readonly Lanlavik.Windows.Data.Internal.ViewBase<Lanlavik.Windows.Data.ListOfEntities<FertiPlot>>.ViewValueProperty<InputFertiModule, int?> TotalPlotsSelectedProperty =
			new Lanlavik.Windows.Data.Internal.ViewBase<Lanlavik.Windows.Data.ListOfEntities<FertiPlot>>.ViewValueProperty<InputFertiModule, int?>("TotalPlotsSelected");

		/// <summary>
		/// Sum of <see cref="FertiPlot.Surface"/>
		/// </summary>
		public static readonly Lanlavik.Windows.Data.PropertyDescription.ViewValueProperty<Lanlavik.Windows.Data.ListOfEntities<FertiPlot>, InputFertiModule, decimal?> TotalSurfaceProperty =
			new Lanlavik.Windows.Data.PropertyDescription.ViewValueProperty<Lanlavik.Windows.Data.ListOfEntities<FertiPlot>, InputFertiModule, decimal?>("TotalSurface");

		/// <summary>
		/// Sum of <see cref="FertiPlot.Surface"/> of the selected elements
		/// </summary>
		public static readonly Lanlavik.Windows.Data.Internal.ViewBase<Lanlavik.Windows.Data.ListOfEntities<FertiPlot>>.ViewValueProperty<InputFertiModule, decimal?> TotalSurfaceSelectedProperty =
			new Lanlavik.Windows.Data.Internal.ViewBase<Lanlavik.Windows.Data.ListOfEntities<FertiPlot>>.ViewValueProperty<InputFertiModule, decimal?>("TotalSurfaceSelected");

		/// <summary>
		/// Sum of <see cref="FertiPlot.SPEManure"/>
		/// </summary>
		public static readonly Lanlavik.Windows.Data.PropertyDescription.ViewValueProperty<Lanlavik.Windows.Data.ListOfEntities<FertiPlot>, InputFertiModule, decimal?> TotalSPEManureProperty =
			new Lanlavik.Windows.Data.PropertyDescription.ViewValueProperty<Lanlavik.Windows.Data.ListOfEntities<FertiPlot>, InputFertiModule, decimal?>("TotalSPEManure");

		/// <summary>
		/// Sum of <see cref="FertiPlot.SPEManure"/> of the selected elements
		/// </summary>
		public static readonly Lanlavik.Windows.Data.Internal.ViewBase<Lanlavik.Windows.Data.ListOfEntities<FertiPlot>>.ViewValueProperty<InputFertiModule, decimal?> TotalSPEManureSelectedProperty =
			new Lanlavik.Windows.Data.Internal.ViewBase<Lanlavik.Windows.Data.ListOfEntities<FertiPlot>>.ViewValueProperty<InputFertiModule, decimal?>("TotalSPEManureSelected");

		/// <summary>
		/// Sum of <see cref="FertiPlot.SPELiquidManure"/>
		/// </summary>
		public static readonly Lanlavik.Windows.Data.PropertyDescription.ViewValueProperty<Lanlavik.Windows.Data.ListOfEntities<FertiPlot>, InputFertiModule, decimal?> TotalSPELiquidManureProperty =
			new Lanlavik.Windows.Data.PropertyDescription.ViewValueProperty<Lanlavik.Windows.Data.ListOfEntities<FertiPlot>, InputFertiModule, decimal?>("TotalSPELiquidManure");

		/// <summary>
		/// Sum of <see cref="FertiPlot.SPELiquidManure"/> of the selected elements
		/// </summary>
		public static readonly Lanlavik.Windows.Data.Internal.ViewBase<Lanlavik.Windows.Data.ListOfEntities<FertiPlot>>.ViewValueProperty<InputFertiModule, decimal?> TotalSPELiquidManureSelectedProperty =
			new Lanlavik.Windows.Data.Internal.ViewBase<Lanlavik.Windows.Data.ListOfEntities<FertiPlot>>.ViewValueProperty<InputFertiModule, decimal?>("TotalSPELiquidManureSelected");

		/// <summary>
		/// Sum of <see cref="FertiPlot.SPEOther"/>
		/// </summary>
		public static readonly Lanlavik.Windows.Data.PropertyDescription.ViewValueProperty<Lanlavik.Windows.Data.ListOfEntities<FertiPlot>, InputFertiModule, decimal?> TotalSPEOtherProperty =
			new Lanlavik.Windows.Data.PropertyDescription.ViewValueProperty<Lanlavik.Windows.Data.ListOfEntities<FertiPlot>, InputFertiModule, decimal?>("TotalSPEOther");

		/// <summary>
		/// Sum of <see cref="FertiPlot.SPEOther"/> of the selected elements
		/// </summary>
		public static readonly Lanlavik.Windows.Data.Internal.ViewBase<Lanlavik.Windows.Data.ListOfEntities<FertiPlot>>.ViewValueProperty<InputFertiModule, decimal?> TotalSPEOtherSelectedProperty =
			new Lanlavik.Windows.Data.Internal.ViewBase<Lanlavik.Windows.Data.ListOfEntities<FertiPlot>>.ViewValueProperty<InputFertiModule, decimal?>("TotalSPEOtherSelected");

		#endregion GroupInput

		#region TabView
		/// <summary>
		/// Permission for all the tabs except the ones of the weather and environment info ones
		/// </summary>
		public static readonly Lanlavik.Windows.Data.Internal.ViewBase<Lanlavik.Windows.Data.ListOfEntities<FertiPlot>>.ViewValueProperty<InputFertiModule, Lanlavik.Rights.RightType> DataAllTabsExceptWeatherRightTypeProperty =
			new Lanlavik.Windows.Data.Internal.ViewBase<Lanlavik.Windows.Data.ListOfEntities<FertiPlot>>.ViewValueProperty<InputFertiModule, Lanlavik.Rights.RightType>("DataAllTabsExceptWeatherRightType", Lanlavik.Rights.RightType.ReadOnly);

		/// <summary>
		/// Permission for the crop tabs which is globalized for all the crops
		/// </summary>
		public static readonly Lanlavik.Windows.Data.PropertyDescription.ViewValueProperty<Lanlavik.Windows.Data.ListOfEntities<FertiPlot>, InputFertiModule, Lanlavik.Rights.RightType> CropDataRightTypeProperty =
			new Lanlavik.Windows.Data.PropertyDescription.ViewValueProperty<Lanlavik.Windows.Data.ListOfEntities<FertiPlot>, InputFertiModule, Lanlavik.Rights.RightType>("CropDataRightType", default(Lanlavik.Rights.RightType));
		#endregion TabView

		#region Diagnosis
		/// <summary>
		/// The first of several diagnosis column values typed RightType, along with
		/// DisplaySpecificationDiagnosisColumn, DisplayActionDiagnosisColumn and
		/// DisplayPreviousFertiPlotDiagnosisColumn. Each is a separate named property, so each
		/// column's right level is held and changed on its own. No default is passed, unlike the
		/// two tab right values declared above.
		/// </summary>
		public static readonly Lanlavik.Windows.Data.Internal.ViewBase<Lanlavik.Windows.Data.ListOfEntities<FertiPlot>>.ViewValueProperty<InputFertiModule, Lanlavik.Rights.RightType> DisplayDiagnosisColumnProperty =
			new Lanlavik.Windows.Data.Internal.ViewBase<Lanlavik.Windows.Data.ListOfEntities<FertiPlot>>.ViewValueProperty<InputFertiModule, Lanlavik.Rights.RightType>("DisplayDiagnosisColumn");

		/// <summary>
		/// Text of the column header with the precision of the count of the warning diagnostics
		/// </summary>
		public static readonly Lanlavik.Windows.Data.Internal.ViewBase<Lanlavik.Windows.Data.ListOfEntities<FertiPlot>>.ViewValueProperty<InputFertiModule, string> DiagnosisWarningFertiPlotsCountProperty =
			new Lanlavik.Windows.Data.Internal.ViewBase<Lanlavik.Windows.Data.ListOfEntities<FertiPlot>>.ViewValueProperty<InputFertiModule, string>("DiagnosisWarningFertiPlotsCount");

		/// <summary>
		/// A string value, not the DiagnosisCategory enum-like type used by
		/// CurrentDiagnosisCategoryProperty below. Code that moves between the two has to convert
		/// explicitly, because these declarations do not link them.
		/// </summary>
		public static readonly Lanlavik.Windows.Data.Internal.ViewBase<Lanlavik.Windows.Data.ListOfEntities<FertiPlot>>.ViewValueProperty<InputFertiModule, string> DiagnosisCategoryTypeProperty =
			new Lanlavik.Windows.Data.Internal.ViewBase<Lanlavik.Windows.Data.ListOfEntities<FertiPlot>>.ViewValueProperty<InputFertiModule, string>("DiagnosisCategoryType");

		//Currents
		public static readonly Lanlavik.Windows.Data.Internal.ViewBase<Lanlavik.Windows.Data.ListOfEntities<FertiPlot>>.ViewValueProperty<InputFertiModule, DiagnosisKind> CurrentDiagnosisProperty =
		  new Lanlavik.Windows.Data.Internal.ViewBase<Lanlavik.Windows.Data.ListOfEntities<FertiPlot>>.ViewValueProperty<InputFertiModule, DiagnosisKind>("CurrentDiagnosis");

		/// <summary>
		/// Typed DiagnosisCategory, which comes from the Lanlavik.PV.Engine.Diagnosis namespace
		/// imported at the top. Together with CurrentDiagnosisProperty (a DiagnosisKind), it forms
		/// the pair of "current" diagnosis values; the two are registered separately and are not
		/// kept in step by anything declared here.
		/// </summary>
		public static readonly Lanlavik.Windows.Data.Internal.ViewBase<Lanlavik.Windows.Data.ListOfEntities<FertiPlot>>.ViewValueProperty<InputFertiModule, DiagnosisCategory> CurrentDiagnosisCategoryProperty =
			new Lanlavik.Windows.Data.Internal.ViewBase<Lanlavik.Windows.Data.ListOfEntities<FertiPlot>>.ViewValueProperty<InputFertiModule, DiagnosisCategory>("CurrentDiagnosisCategory");

		/// <summary>
		/// RightType value for the action diagnosis column, registered under
		/// "DisplayActionDiagnosisColumn" with no explicit default.
		/// </summary>
		public static readonly Lanlavik.Windows.Data.Internal.ViewBase<Lanlavik.Windows.Data.ListOfEntities<FertiPlot>>.ViewValueProperty<InputFertiModule, Lanlavik.Rights.RightType> DisplayActionDiagnosisColumnProperty =
			new Lanlavik.Windows.Data.Internal.ViewBase<Lanlavik.Windows.Data.ListOfEntities<FertiPlot>>.ViewValueProperty<InputFertiModule, Lanlavik.Rights.RightType>("DisplayActionDiagnosisColumn");

		/// <summary>
		/// RightType value for the previous-plot diagnosis column, registered under
		/// "DisplayPreviousFertiPlotDiagnosisColumn" with no explicit default. A new diagnosis
		/// column would follow the same pattern: a RightType descriptor with its own literal name.
		/// </summary>
		public static readonly Lanlavik.Windows.Data.Internal.ViewBase<Lanlavik.Windows.Data.ListOfEntities<FertiPlot>>.ViewValueProperty<InputFertiModule, Lanlavik.Rights.RightType> DisplayPreviousFertiPlotDiagnosisColumnProperty =
		new Lanlavik.Windows.Data.Internal.ViewBase<Lanlavik.Windows.Data.ListOfEntities<FertiPlot>>.ViewValueProperty<InputFertiModule, Lanlavik.Rights.RightType>("DisplayPreviousFertiPlotDiagnosisColumn");
		#endregion Diagnosis
		#endregion Properties

		#region Commands

		/// <summary>
		/// A command descriptor created with only a name and an execute handler. No can-execute
		/// handler is passed, so this descriptor adds no availability check of its own. The handler
		/// is the static method InputOADValidatingCommandProperty_Execute, bound by method group.
		/// </summary>
		public static readonly Lanlavik.Windows.Data.Internal.ViewBase<Lanlavik.Windows.Data.ListOfEntities<FertiPlot>>.ViewCommandProperty<InputFertiModule> InputOADValidatingCommandProperty =
			new Lanlavik.Windows.Data.Internal.ViewBase<Lanlavik.Windows.Data.ListOfEntities<FertiPlot>>.ViewCommandProperty<InputFertiModule>(
				"InputOADValidatingCommand", InputOADValidatingCommandProperty_Execute);

		/// <summary>
		/// Command bound to FertiDiagnosisCommandProperty_Execute, with no can-execute handler. The
		/// diagnosis values declared above (CurrentDiagnosis, CurrentDiagnosisCategory and the
		/// column right levels) are separate properties that this descriptor neither reads nor
		/// sets.
		/// </summary>
		public static readonly Lanlavik.Windows.Data.Internal.ViewBase<Lanlavik.Windows.Data.ListOfEntities<FertiPlot>>.ViewCommandProperty<InputFertiModule> FertiDiagnosisCommandProperty =
					new Lanlavik.Windows.Data.Internal.ViewBase<Lanlavik.Windows.Data.ListOfEntities<FertiPlot>>.ViewCommandProperty<InputFertiModule>(
						"FertiDiagnosisCommand", FertiDiagnosisCommandProperty_Execute);

		/// <summary>
		/// Command bound to SpecificationDiagnosisCommandProperty_Execute, with no can-execute
		/// handler. It is distinct from SpecificationDiagnosisAlertCommandProperty at the end of
		/// the class, which has its own name and handler.
		/// </summary>
		public static readonly Lanlavik.Windows.Data.Internal.ViewBase<Lanlavik.Windows.Data.ListOfEntities<FertiPlot>>.ViewCommandProperty<InputFertiModule> SpecificationDiagnosisCommandProperty =
					new Lanlavik.Windows.Data.Internal.ViewBase<Lanlavik.Windows.Data.ListOfEntities<FertiPlot>>.ViewCommandProperty<InputFertiModule>(
						"SpecificationDiagnosisCommand", SpecificationDiagnosisCommandProperty_Execute);

		/// <summary>
		/// Despite sitting in the Commands region, this is a value descriptor typed RightType, not
		/// a command. It is registered under "NoEffluentStockLabelRightType" and has no default
		/// argument.
		/// </summary>
		public static readonly Lanlavik.Windows.Data.Internal.ViewBase<Lanlavik.Windows.Data.ListOfEntities<FertiPlot>>.ViewValueProperty<InputFertiModule, Lanlavik.Rights.RightType> NoEffluentStockLabelRightTypeProperty =
				new Lanlavik.Windows.Data.Internal.ViewBase<Lanlavik.Windows.Data.ListOfEntities<FertiPlot>>.ViewValueProperty<InputFertiModule, Lanlavik.Rights.RightType>("NoEffluentStockLabelRightType");

		/// <summary>
		/// One of the commands built with three arguments; the third,
		/// GroupedInputSplitCommandProperty_CanExecute, supplies the availability check. When the
		/// conditions the execute handler relies on change, that check has to change with them, or
		/// the command may be offered in states the handler does not expect.
		/// </summary>
		public static readonly Lanlavik.Windows.Data.Internal.ViewBase<Lanlavik.Windows.Data.ListOfEntities<FertiPlot>>.ViewCommandProperty<InputFertiModule> GroupedInputSplitCommandProperty =
			new Lanlavik.Windows.Data.Internal.ViewBase<Lanlavik.Windows.Data.ListOfEntities<FertiPlot>>.ViewCommandProperty<InputFertiModule>(
				"GroupedInputSplitCommand", GroupedInputSplitCommandProperty_Execute, GroupedInputSplitCommandProperty_CanExecute);

		/// <summary>
		/// Command with both handlers, BiomassSpotifarmCommandProperty_Execute and
		/// BiomassSpotifarmCommandProperty_CanExecute. The name string and both method names must
		/// stay in step with each other when renaming, because only the method groups are checked
		/// by the compiler.
		/// </summary>
		public static readonly Lanlavik.Windows.Data.Internal.ViewBase<Lanlavik.Windows.Data.ListOfEntities<FertiPlot>>.ViewCommandProperty<InputFertiModule> BiomassSpotifarmCommandProperty =
		new Lanlavik.Windows.Data.Internal.ViewBase<Lanlavik.Windows.Data.ListOfEntities<FertiPlot>>.ViewCommandProperty<InputFertiModule>(
		"BiomassSpotifarmCommand", BiomassSpotifarmCommandProperty_Execute, BiomassSpotifarmCommandProperty_CanExecute);

		/// <summary>
		/// A single command registered for both closing and reopening the advice, guarded by
		/// CloseUncloseAdviceCommandProperty_CanExecute. The module separately exposes
		/// CloseCurrentAdviceRightType, UncloseCurrentAdviceRightType and the
		/// AdviceClosingDateLabel text as their own value properties.
		/// </summary>
		public static readonly Lanlavik.Windows.Data.Internal.ViewBase<Lanlavik.Windows.Data.ListOfEntities<FertiPlot>>.ViewCommandProperty<InputFertiModule> CloseUncloseAdviceCommandProperty =
			new Lanlavik.Windows.Data.Internal.ViewBase<Lanlavik.Windows.Data.ListOfEntities<FertiPlot>>.ViewCommandProperty<InputFertiModule>("CloseUncloseAdviceCommand",
				CloseUncloseAdviceCommandProperty_Execute, CloseUncloseAdviceCommandProperty_CanExecute);

		/// <summary>
		/// Command with an execute handler only, ReinitializeCurrentAdviceCommandProperty_Execute.
		/// No can-execute handler is given here, so the descriptor itself does not restrict when
		/// the command may run.
		/// </summary>
		public static readonly Lanlavik.Windows.Data.Internal.ViewBase<Lanlavik.Windows.Data.ListOfEntities<FertiPlot>>.ViewCommandProperty<InputFertiModule> ReinitializeCurrentAdviceCommandProperty =
			new Lanlavik.Windows.Data.Internal.ViewBase<Lanlavik.Windows.Data.ListOfEntities<FertiPlot>>.ViewCommandProperty<InputFertiModule>("ReinitializeCurrentAdviceCommand",
				ReinitializeCurrentAdviceCommandProperty_Execute);

		/// <summary>
		/// Command with only CalculateCurrentAdviceCommandProperty_Execute. The
		/// CalculateCurrentAdviceRightType value declared above is a separate property; this
		/// descriptor does not reference it.
		/// </summary>
		public static readonly Lanlavik.Windows.Data.Internal.ViewBase<Lanlavik.Windows.Data.ListOfEntities<FertiPlot>>.ViewCommandProperty<InputFertiModule> CalculateCurrentAdviceCommandProperty =
		   new Lanlavik.Windows.Data.Internal.ViewBase<Lanlavik.Windows.Data.ListOfEntities<FertiPlot>>.ViewCommandProperty<InputFertiModule>("CalculateCurrentAdviceCommand",
				CalculateCurrentAdviceCommandProperty_Execute);

		/// <summary>
		/// Command named "GetNBalanceStartDevelopmentInfoCommand", bound to its execute handler
		/// with no can-execute handler.
		/// </summary>
		public static readonly Lanlavik.Windows.Data.Internal.ViewBase<Lanlavik.Windows.Data.ListOfEntities<FertiPlot>>.ViewCommandProperty<InputFertiModule> GetNBalanceStartDevelopmentInfoCommandProperty =
			new Lanlavik.Windows.Data.Internal.ViewBase<Lanlavik.Windows.Data.ListOfEntities<FertiPlot>>.ViewCommandProperty<InputFertiModule>(
				"GetNBalanceStartDevelopmentInfoCommand", GetNBalanceStartDevelopmentInfoCommandProperty_Execute);

		#region Crop buttons commands
		/// <summary>
		/// This command is the first in the crop buttons group, and most commands in the group
		/// (GetMarchCropStateInfo, AddAction, ShowSuppliesLookup, GetPEMCInfo, GetKEMCInfo) pass
		/// only an execute handler.
		/// </summary>
		public static readonly Lanlavik.Windows.Data.Internal.ViewBase<Lanlavik.Windows.Data.ListOfEntities<FertiPlot>>.ViewCommandProperty<InputFertiModule> GetMarchCropStateInfoCommandProperty =
			new Lanlavik.Windows.Data.Internal.ViewBase<Lanlavik.Windows.Data.ListOfEntities<FertiPlot>>.ViewCommandProperty<InputFertiModule>(
				"GetMarchCropStateInfoCommand", GetMarchCropStateInfoCommandProperty_Execute);

		/// <summary>
		/// AddAction has no can-execute handler, while the neighbouring Update, Duplicate and Split
		/// action commands each pass one.
		/// </summary>
		public static readonly Lanlavik.Windows.Data.Internal.ViewBase<Lanlavik.Windows.Data.ListOfEntities<FertiPlot>>.ViewCommandProperty<InputFertiModule> AddActionCommandProperty =
			new Lanlavik.Windows.Data.Internal.ViewBase<Lanlavik.Windows.Data.ListOfEntities<FertiPlot>>.ViewCommandProperty<InputFertiModule>("AddActionCommand",
				AddActionCommandProperty_Execute);

		/// <summary>
		/// Command guarded by UpdateActionCommandProperty_CanExecute. The handler names follow the
		/// "&lt;Name&gt;Property_Execute"/"_CanExecute" pattern, so the handlers can be found from
		/// the field name.
		/// </summary>
		public static readonly Lanlavik.Windows.Data.Internal.ViewBase<Lanlavik.Windows.Data.ListOfEntities<FertiPlot>>.ViewCommandProperty<InputFertiModule> UpdateActionCommandProperty =
			new Lanlavik.Windows.Data.Internal.ViewBase<Lanlavik.Windows.Data.ListOfEntities<FertiPlot>>.ViewCommandProperty<InputFertiModule>("UpdateActionCommand",
				UpdateActionCommandProperty_Execute, UpdateActionCommandProperty_CanExecute);

		/// <summary>
		/// Duplicate action command with both execute and can-execute handlers.
		/// </summary>
		public static readonly Lanlavik.Windows.Data.Internal.ViewBase<Lanlavik.Windows.Data.ListOfEntities<FertiPlot>>.ViewCommandProperty<InputFertiModule> DuplicateActionCommandProperty =
			new Lanlavik.Windows.Data.Internal.ViewBase<Lanlavik.Windows.Data.ListOfEntities<FertiPlot>>.ViewCommandProperty<InputFertiModule>("DuplicateActionCommand",
				DuplicateActionCommandProperty_Execute, DuplicateActionCommandProperty_CanExecute);

		/// <summary>
		/// Split action command with both handlers. It is a separate command from
		/// GroupedInputSplitCommandProperty, with its own name and methods.
		/// </summary>
		public static readonly Lanlavik.Windows.Data.Internal.ViewBase<Lanlavik.Windows.Data.ListOfEntities<FertiPlot>>.ViewCommandProperty<InputFertiModule> SplitActionCommandProperty =
			   new Lanlavik.Windows.Data.Internal.ViewBase<Lanlavik.Windows.Data.ListOfEntities<FertiPlot>>.ViewCommandProperty<InputFertiModule>("SplitActionCommand",
				   SplitActionCommandProperty_Execute, SplitActionCommandProperty_CanExecute);

		/// <summary>
		/// Command bound to ShowSuppliesLookupCommandProperty_Execute, with no availability check.
		/// </summary>
		public static readonly Lanlavik.Windows.Data.Internal.ViewBase<Lanlavik.Windows.Data.ListOfEntities<FertiPlot>>.ViewCommandProperty<InputFertiModule> ShowSuppliesLookupCommandProperty =
			new Lanlavik.Windows.Data.Internal.ViewBase<Lanlavik.Windows.Data.ListOfEntities<FertiPlot>>.ViewCommandProperty<InputFertiModule>("ShowSuppliesLookupCommand",
				ShowSuppliesLookupCommandProperty_Execute);

		/// <summary>
		/// Command registered as "GetPEMCInfoCommand". Its handler name uses the same letters, as
		/// the field name does.
		/// </summary>
		public static readonly Lanlavik.Windows.Data.Internal.ViewBase<Lanlavik.Windows.Data.ListOfEntities<FertiPlot>>.ViewCommandProperty<InputFertiModule> GetPEMCInfoCommandProperty =
			new Lanlavik.Windows.Data.Internal.ViewBase<Lanlavik.Windows.Data.ListOfEntities<FertiPlot>>.ViewCommandProperty<InputFertiModule>("GetPEMCInfoCommand",
				GetPEMCInfoCommandProperty_Execute);

		/// <summary>
		/// Command registered as "GetKEMCInfoCommand", declared the same way as the GetPEMCInfo
		/// command just above.
		/// </summary>
		public static readonly Lanlavik.Windows.Data.Internal.ViewBase<Lanlavik.Windows.Data.ListOfEntities<FertiPlot>>.ViewCommandProperty<InputFertiModule> GetKEMCInfoCommandProperty =
			new Lanlavik.Windows.Data.Internal.ViewBase<Lanlavik.Windows.Data.ListOfEntities<FertiPlot>>.ViewCommandProperty<InputFertiModule>("GetKEMCInfoCommand",
				GetKEMCInfoCommandProperty_Execute);
		#endregion Crop buttons commands


		#region Diagnosis
		/// <summary>
		/// The handler here is named CloseCurrentDiagnosisExecute, not
		/// CloseCurrentDiagnosisCommandProperty_Execute, so searching by the usual
		/// "&lt;Field&gt;_Execute" pattern will not find it. Search for this exact method name
		/// instead.
		/// </summary>
		public static readonly Lanlavik.Windows.Data.Internal.ViewBase<Lanlavik.Windows.Data.ListOfEntities<FertiPlot>>.ViewCommandProperty<InputFertiModule> CloseCurrentDiagnosisCommandProperty =
				new Lanlavik.Windows.Data.Internal.ViewBase<Lanlavik.Windows.Data.ListOfEntities<FertiPlot>>.ViewCommandProperty<InputFertiModule>(
					"CloseCurrentDiagnosisCommand", CloseCurrentDiagnosisExecute);

		#endregion Diagnosis

		/// <summary>
		/// Command bound to GenerateFertilizingActionsCommandProperty_Execute, with no can-execute
		/// handler. It is declared outside the Diagnosis and crop button regions.
		/// </summary>
		public static readonly Lanlavik.Windows.Data.Internal.ViewBase<Lanlavik.Windows.Data.ListOfEntities<FertiPlot>>.ViewCommandProperty<InputFertiModule> GenerateFertilizingActionsCommandProperty =
		new Lanlavik.Windows.Data.Internal.ViewBase<Lanlavik.Windows.Data.ListOfEntities<FertiPlot>>.ViewCommandProperty<InputFertiModule>(
			"GenerateFertilizingActionsCommand", GenerateFertilizingActionsCommandProperty_Execute);

		#region Parcel general characteristics
		/// <summary>
		/// Get TLU and TAL , command property
		/// </summary>
		public static readonly Lanlavik.Windows.Data.Internal.ViewBase<Lanlavik.Windows.Data.ListOfEntities<FertiPlot>>.ViewCommandProperty<InputFertiModule> GetLivestockUnitInformationCommandProperty =
			new Lanlavik.Windows.Data.Internal.ViewBase<Lanlavik.Windows.Data.ListOfEntities<FertiPlot>>.ViewCommandProperty<InputFertiModule>(
				"GetLivestockUnitInformationCommand", GetLivestockUnitInformationCommandProperty_Execute);

		/// <summary>
		/// The command property
		/// </summary>
		public static readonly Lanlavik.Windows.Data.Internal.ViewBase<Lanlavik.Windows.Data.ListOfEntities<FertiPlot>>.ViewCommandProperty<InputFertiModule> GetMeadowDaysFarmingModeInformationCommandProperty =
			new Lanlavik.Windows.Data.Internal.ViewBase<Lanlavik.Windows.Data.ListOfEntities<FertiPlot>>.ViewCommandProperty<InputFertiModule>(
				"GetMeadowDaysFarmingModeInformationCommand", GetMeadowDaysFarmingModeInformationCommandProperty_Execute);
		#endregion Parcel general characteristics

		/// <summary>
		/// Command registered as "LoadPastureCalculatorCommand", with an execute handler only.
		/// </summary>
		public static readonly Lanlavik.Windows.Data.Internal.ViewBase<Lanlavik.Windows.Data.ListOfEntities<FertiPlot>>.ViewCommandProperty<InputFertiModule> LoadPastureCalculatorCommandProperty =
			new Lanlavik.Windows.Data.Internal.ViewBase<Lanlavik.Windows.Data.ListOfEntities<FertiPlot>>.ViewCommandProperty<InputFertiModule>(
				"LoadPastureCalculatorCommand", LoadPastureCalculatorCommandProperty_Execute);

		/// <summary>
		/// Get irrigated dose command property
		/// </summary>
		public static readonly Lanlavik.Windows.Data.Internal.ViewBase<Lanlavik.Windows.Data.ListOfEntities<FertiPlot>>.ViewCommandProperty<InputFertiModule> GetIrrigatedInfoCommandProperty =
		 new Lanlavik.Windows.Data.Internal.ViewBase<Lanlavik.Windows.Data.ListOfEntities<FertiPlot>>.ViewCommandProperty<InputFertiModule>(
		  "GetIrrigatedInfoCommand", GetIrrigatedInfoCommandProperty_Executed);

		/// <summary>
		/// Grouped input command, property, open the dialog to set grouped input
		/// </summary>
		public static readonly Lanlavik.Windows.Data.Internal.ViewBase<Lanlavik.Windows.Data.ListOfEntities<FertiPlot>>.ViewCommandProperty<InputFertiModule> GroupedInputCommandProperty =
				new Lanlavik.Windows.Data.Internal.ViewBase<Lanlavik.Windows.Data.ListOfEntities<FertiPlot>>.ViewCommandProperty<InputFertiModule>(
					"GroupedInputCommand", GroupedInputCommandProperty_Execute);

		/// <summary>
		/// Command property for mineralized N of the previous culture
		///</summary>
		public static readonly Lanlavik.Windows.Data.Internal.ViewBase<Lanlavik.Windows.Data.ListOfEntities<FertiPlot>>.ViewCommandProperty<InputFertiModule> GetPreviousMineralizedNitrogenInfoCommandProperty =
				new Lanlavik.Windows.Data.Internal.ViewBase<Lanlavik.Windows.Data.ListOfEntities<FertiPlot>>.ViewCommandProperty<InputFertiModule>(
					"GetPreviousMineralizedNitrogenInfoCommand", GetPreviousMineralizedNitrogenInfoCommandProperty_Execute);

		/// <summary>
		/// Get Ferti ceiling, command property
		/// </summary>
		public static readonly Lanlavik.Windows.Data.Internal.ViewBase<Lanlavik.Windows.Data.ListOfEntities<FertiPlot>>.ViewCommandProperty<InputFertiModule> DisplayFertiCeilingInfoCommandProperty =
				new Lanlavik.Windows.Data.Internal.ViewBase<Lanlavik.Windows.Data.ListOfEntities<FertiPlot>>.ViewCommandProperty<InputFertiModule>(
					"DisplayFertiCeilingInfoCommand", DisplayFertiCeilingInfoCommandProperty_Execute);

		/// <summary>
		/// Command property for display of Soil analysis
		/// </summary>
		public static readonly Lanlavik.Windows.Data.Internal.ViewBase<Lanlavik.Windows.Data.ListOfEntities<FertiPlot>>.ViewCommandProperty<InputFertiModule> SoilAnalysisInfoCommandProperty =
			new Lanlavik.Windows.Data.Internal.ViewBase<Lanlavik.Windows.Data.ListOfEntities<FertiPlot>>.ViewCommandProperty<InputFertiModule>(
				"SoilAnalysisInfoCommand", SoilAnalysisInfoCommandProperty_Execute);

		/// <summary>
		/// The command property for the OAD organic input frequency N result information
		/// </summary>
		public static readonly Lanlavik.Windows.Data.Internal.ViewBase<Lanlavik.Windows.Data.ListOfEntities<FertiPlot>>.ViewCommandProperty<InputFertiModule> GetOADOrganicInputFrequencyNResultInfoCommandProperty =
			new Lanlavik.Windows.Data.Internal.ViewBase<Lanlavik.Windows.Data.ListOfEntities<FertiPlot>>.ViewCommandProperty<InputFertiModule>(
				"GetOADOrganicInputFrequencyNResultInfoCommand", GetOADOrganicInputFrequencyNResultInfoCommandProperty_Executed);

		/// <summary>
		/// The command property for the inclusive dose before intake crop information
		/// </summary>
		public static readonly Lanlavik.Windows.Data.Internal.ViewBase<Lanlavik.Windows.Data.ListOfEntities<FertiPlot>>.ViewCommandProperty<InputFertiModule> InclusiveDoseBeforeIntakeCropInfoCommandProperty =
			new Lanlavik.Windows.Data.Internal.ViewBase<Lanlavik.Windows.Data.ListOfEntities<FertiPlot>>.ViewCommandProperty<InputFertiModule>(
				"InclusiveDoseBeforeIntakeCropInfoCommand", InclusiveDoseBeforeIntakeCropInfoCommandProperty_Execute);

		/// <summary>
		/// The property view command for the button "Use the minimum dose value"
		/// </summary>
		public static readonly Lanlavik.Windows.Data.Internal.ViewBase<Lanlavik.Windows.Data.ListOfEntities<FertiPlot>>.ViewCommandProperty<InputFertiModule> UseMinValueDoseInfoCommandProperty =
			new Lanlavik.Windows.Data.Internal.ViewBase<Lanlavik.Windows.Data.ListOfEntities<FertiPlot>>.ViewCommandProperty<InputFertiModule>(
				"UseMinValueDoseInfoCommand", UseMinValueDoseInfoCommandProperty_Execute);

		/// <summary>
		/// Command registered as "HasVegetableRotationInfoCommand". Despite the "Has" prefix, it is
		/// a command descriptor with an execute handler, not a boolean value property.
		/// </summary>
		public static readonly Lanlavik.Windows.Data.Internal.ViewBase<Lanlavik.Windows.Data.ListOfEntities<FertiPlot>>.ViewCommandProperty<InputFertiModule> HasVegetableRotationInfoCommandProperty =
			new Lanlavik.Windows.Data.Internal.ViewBase<Lanlavik.Windows.Data.ListOfEntities<FertiPlot>>.ViewCommandProperty<InputFertiModule>(
				"HasVegetableRotationInfoCommand", HasVegetableRotationInfoCommandProperty_Execute);

		/// <summary>
		/// Command registered as "LoadObjectiveYieldCalculatorCommand", with an execute handler
		/// only, declared the same way as LoadPastureCalculatorCommand.
		/// </summary>
		public static readonly Lanlavik.Windows.Data.Internal.ViewBase<Lanlavik.Windows.Data.ListOfEntities<FertiPlot>>.ViewCommandProperty<InputFertiModule> LoadObjectiveYieldCalculatorCommandProperty =
			new Lanlavik.Windows.Data.Internal.ViewBase<Lanlavik.Windows.Data.ListOfEntities<FertiPlot>>.ViewCommandProperty<InputFertiModule>(
				"LoadObjectiveYieldCalculatorCommand", LoadObjectiveYieldCalculatorCommandProperty_Execute);

		/// <summary>
		/// The command property for effluent stock button
		/// </summary>
		public static readonly Lanlavik.Windows.Data.Internal.ViewBase<Lanlavik.Windows.Data.ListOfEntities<FertiPlot>>.ViewCommandProperty<InputFertiModule> ShowEffluentStockCommandProperty =
			new Lanlavik.Windows.Data.Internal.ViewBase<Lanlavik.Windows.Data.ListOfEntities<FertiPlot>>.ViewCommandProperty<InputFertiModule>(
				"ShowEffluentStockCommand", ShowEffluentStockCommandProperty_Execute);

		/// <summary>
		/// Update crop
		/// </summary>
		public static readonly Lanlavik.Windows.Data.Internal.ViewBase<Lanlavik.Windows.Data.ListOfEntities<FertiPlot>>.ViewCommandProperty<InputFertiModule> UpdateCropCommandProperty =
			new Lanlavik.Windows.Data.Internal.ViewBase<Lanlavik.Windows.Data.ListOfEntities<FertiPlot>>.ViewCommandProperty<InputFertiModule>(
				"UpdateCropCommand", UpdateCropCommandProperty_Execute, UpdateCropCommandProperty_CanExecute);

		/// <summary>
		/// Last command of the class, bound to SpecificationDiagnosisAlertCommandProperty_Execute
		/// with no can-execute handler. A new command would be added here in the same shape: a name
		/// literal plus a static execute method, and optionally a static can-execute method.
		/// </summary>
		public static readonly Lanlavik.Windows.Data.Internal.ViewBase<Lanlavik.Windows.Data.ListOfEntities<FertiPlot>>.ViewCommandProperty<InputFertiModule> SpecificationDiagnosisAlertCommandProperty =
			 new Lanlavik.Windows.Data.Internal.ViewBase<Lanlavik.Windows.Data.ListOfEntities<FertiPlot>>.ViewCommandProperty<InputFertiModule>(
				 "SpecificationDiagnosisAlertCommand", SpecificationDiagnosisAlertCommandProperty_Execute);
		#endregion Commands
	}
}
