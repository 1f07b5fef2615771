/*
 * Exposes the micronutrient part of a leaf analysis as a view typed over
 * LeafAnalysisMicronutrients. Iron, manganese, zinc, copper and boron are each described by three
 * values: a nullable decimal content, a Guid unit identifier and a nullable int chemical-form
 * identifier. Each value is declared twice. First comes a static readonly descriptor built from
 * the entity type, this view type, the value type and a name string. Then comes an instance
 * property whose getter and setter only forward to the inherited GetValue and SetValue with that
 * descriptor. The class declares no instance fields, so per-instance state sits behind those base
 * calls, while the static descriptors are shared by every view.
 */
namespace Lanlavik.PV.Core.Analysis.Leaf.InputLeafAnalysis
{
    using Lanlavik.PV.Common.Analysis.Leaf;
    using System;
	using System.Windows;
	using System.Windows.Controls;
	using Lanlavik.Windows.Data;
	using Lanlavik.Data;
	using Lanlavik.PV.Common;
	using Lanlavik.PV.Common.Analysis;
	using Lanlavik.Windows.Data.PropertyDescription;
	using Lanlavik.PV.Common.Analysis.Leaf;
	using Lanlavik.PV.Core.Analysis;
	
	/// <summary>
	/// Détail d'une analyse foliaires - Onglet micro-éléments
	/// </summary>
    public class LeafAnalysisMicronutrientsView : Lanlavik.Windows.Data.EntityViewBase<Lanlavik.PV.Common.Analysis.Leaf.LeafAnalysisMicronutrients>
    {
		#region LeafAnalysisMicronutrientsViewInstance

		/// <summary>
		/// Describes the view as a whole rather than a single value. Its two type arguments pair
		/// LeafAnalysisMicronutrients with this view type, and unlike the fifteen value descriptors
		/// below it is built without a name string. Being static readonly, it is created once for
		/// the type and cannot be reassigned afterwards.
		/// </summary>
		[global::System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public static readonly global::Lanlavik.Windows.Data.PropertyDescription.EntityInstanceProperty<global::Lanlavik.PV.Common.Analysis.Leaf.LeafAnalysisMicronutrients, LeafAnalysisMicronutrientsView> LeafAnalysisMicronutrientsViewInstance = new global::Lanlavik.Windows.Data.PropertyDescription.EntityInstanceProperty<global::Lanlavik.PV.Common.Analysis.Leaf.LeafAnalysisMicronutrients, LeafAnalysisMicronutrientsView>();

		#endregion

		#region Iron

		/// <summary>
		/// Descriptor for the iron content. The third type argument, decimal?, fixes what GetValue
		/// returns and SetValue accepts for this value. The name string is the same text as the
		/// property it serves, and the descriptor carries only that string, so renaming the
		/// property should change both together.
		/// </summary>
		[global::System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public static readonly global::Lanlavik.Windows.Data.PropertyDescription.EntityValueProperty<global::Lanlavik.PV.Common.Analysis.Leaf.LeafAnalysisMicronutrients, LeafAnalysisMicronutrientsView, global::System.Nullable<decimal>> IronProperty = new global::Lanlavik.Windows.Data.PropertyDescription.EntityValueProperty<global::Lanlavik.PV.Common.Analysis.Leaf.LeafAnalysisMicronutrients, LeafAnalysisMicronutrientsView, global::System.Nullable<decimal>>("Iron");

		/// <summary>
		/// Teneur en fer - Teneur en fer
		/// </summary>
		[global::System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public global::System.Nullable<decimal> Iron
		{
			// The property has no storage of its own. Every read goes through the base class with
			// the shared static descriptor, so what one view instance returns depends only on what
			// GetValue yields for that instance.
			get { return this.GetValue(IronProperty); }
			// Forwards the value unchanged, with no check in this class. Null, zero, a negative
			// figure or any decimal precision reaches SetValue exactly as given.
			set { this.SetValue(IronProperty, value); }
		}
		#endregion

		#region IronUnitId

		/// <summary>
		/// Unit identifier for the iron figure, typed as a non-nullable Guid. Unlike the content,
		/// it has no null state at this type level. Content and unit are separate values, and
		/// setting one here does not touch the other.
		/// </summary>
		[global::System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public static readonly global::Lanlavik.Windows.Data.PropertyDescription.EntityValueProperty<global::Lanlavik.PV.Common.Analysis.Leaf.LeafAnalysisMicronutrients, LeafAnalysisMicronutrientsView, global::System.Guid> IronUnitIdProperty = new global::Lanlavik.Windows.Data.PropertyDescription.EntityValueProperty<global::Lanlavik.PV.Common.Analysis.Leaf.LeafAnalysisMicronutrients, LeafAnalysisMicronutrientsView, global::System.Guid>("IronUnitId");

		/// <summary>
		/// Unité d'expression - Unité d'expression
		/// </summary>
		[global::System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public global::System.Guid IronUnitId
		{
			// Same forwarding pattern as the content getter, only with the Guid-typed descriptor,
			// so the result is never null.
			get { return this.GetValue(IronUnitIdProperty); }
			// Passes the identifier straight to SetValue. Nothing here checks that it matches a
			// known unit or that an iron content is present.
			set { this.SetValue(IronUnitIdProperty, value); }
		}
		#endregion

		#region IronElementClassId

		/// <summary>
		/// Chemical-form identifier for iron, an int? so it can stay unset independently of both
		/// the content and the unit.
		/// </summary>
		[global::System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public static readonly global::Lanlavik.Windows.Data.PropertyDescription.EntityValueProperty<global::Lanlavik.PV.Common.Analysis.Leaf.LeafAnalysisMicronutrients, LeafAnalysisMicronutrientsView, global::System.Nullable<int>> IronElementClassIdProperty = new global::Lanlavik.Windows.Data.PropertyDescription.EntityValueProperty<global::Lanlavik.PV.Common.Analysis.Leaf.LeafAnalysisMicronutrients, LeafAnalysisMicronutrientsView, global::System.Nullable<int>>("IronElementClassId");

		/// <summary>
		/// Forme chimique du nutriment - Forme chimique du nutriment
		/// </summary>
		[global::System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public global::System.Nullable<int> IronElementClassId
		{
			get { return this.GetValue(IronElementClassIdProperty); }
			// Like the other setters, it assigns only this one value. Clearing the form to null
			// leaves the iron content and unit as they were.
			set { this.SetValue(IronElementClassIdProperty, value); }
		}
		#endregion

		#region Manganese

		/// <summary>
		/// Manganese repeats the iron trio with its own descriptors: a decimal? content, a Guid
		/// unit and an int? form. Each has a distinct name string, so none of its values shares a
		/// descriptor with iron or any other nutrient.
		/// </summary>
		[global::System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public static readonly global::Lanlavik.Windows.Data.PropertyDescription.EntityValueProperty<global::Lanlavik.PV.Common.Analysis.Leaf.LeafAnalysisMicronutrients, LeafAnalysisMicronutrientsView, global::System.Nullable<decimal>> ManganeseProperty = new global::Lanlavik.Windows.Data.PropertyDescription.EntityValueProperty<global::Lanlavik.PV.Common.Analysis.Leaf.LeafAnalysisMicronutrients, LeafAnalysisMicronutrientsView, global::System.Nullable<decimal>>("Manganese");

		/// <summary>
		/// Teneur en manganèse - Teneur en manganèse
		/// </summary>
		[global::System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public global::System.Nullable<decimal> Manganese
		{
			// Reads the manganese content via ManganeseProperty. A mix-up between descriptors in
			// these near-identical blocks would silently read another nutrient's value, since the
			// types match.
			get { return this.GetValue(ManganeseProperty); }
			set { this.SetValue(ManganeseProperty, value); }
		}
		#endregion

		#region ManganeseUnitId

		/// <summary>
		/// Unit descriptor for manganese. It has the same Guid type as every other unit descriptor,
		/// so the compiler cannot catch a swapped descriptor between nutrients, and only the name
		/// string tells them apart.
		/// </summary>
		[global::System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public static readonly global::Lanlavik.Windows.Data.PropertyDescription.EntityValueProperty<global::Lanlavik.PV.Common.Analysis.Leaf.LeafAnalysisMicronutrients, LeafAnalysisMicronutrientsView, global::System.Guid> ManganeseUnitIdProperty = new global::Lanlavik.Windows.Data.PropertyDescription.EntityValueProperty<global::Lanlavik.PV.Common.Analysis.Leaf.LeafAnalysisMicronutrients, LeafAnalysisMicronutrientsView, global::System.Guid>("ManganeseUnitId");

		/// <summary>
		/// Unité d'expression - Unité d'expression
		/// </summary>
		[global::System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public global::System.Guid ManganeseUnitId
		{
			get { return this.GetValue(ManganeseUnitIdProperty); }
			// Writes only the manganese unit. The manganese content is not rescaled or altered
			// when the unit changes.
			set { this.SetValue(ManganeseUnitIdProperty, value); }
		}
		#endregion

		#region ManganeseElementClassId

		/// <summary>
		/// Chemical-form descriptor for manganese, typed int? like the other four form descriptors
		/// and keyed by its own name string.
		/// </summary>
		[global::System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public static readonly global::Lanlavik.Windows.Data.PropertyDescription.EntityValueProperty<global::Lanlavik.PV.Common.Analysis.Leaf.LeafAnalysisMicronutrients, LeafAnalysisMicronutrientsView, global::System.Nullable<int>> ManganeseElementClassIdProperty = new global::Lanlavik.Windows.Data.PropertyDescription.EntityValueProperty<global::Lanlavik.PV.Common.Analysis.Leaf.LeafAnalysisMicronutrients, LeafAnalysisMicronutrientsView, global::System.Nullable<int>>("ManganeseElementClassId");

		/// <summary>
		/// Forme chimique du nutriment - Forme chimique du nutriment
		/// </summary>
		[global::System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public global::System.Nullable<int> ManganeseElementClassId
		{
			get { return this.GetValue(ManganeseElementClassIdProperty); }
			set { this.SetValue(ManganeseElementClassIdProperty, value); }
		}
		#endregion

		#region Zinc

		/// <summary>
		/// Zinc content descriptor. As with the other contents, decimal? lets a missing measurement
		/// be told apart from a measured zero.
		/// </summary>
		[global::System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public static readonly global::Lanlavik.Windows.Data.PropertyDescription.EntityValueProperty<global::Lanlavik.PV.Common.Analysis.Leaf.LeafAnalysisMicronutrients, LeafAnalysisMicronutrientsView, global::System.Nullable<decimal>> ZincProperty = new global::Lanlavik.Windows.Data.PropertyDescription.EntityValueProperty<global::Lanlavik.PV.Common.Analysis.Leaf.LeafAnalysisMicronutrients, LeafAnalysisMicronutrientsView, global::System.Nullable<decimal>>("Zinc");

		/// <summary>
		/// Teneur en zinc - Teneur en zinc
		/// </summary>
		[global::System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public global::System.Nullable<decimal> Zinc
		{
			// Returns null when no zinc content is held, and a caller doing arithmetic with it has
			// to handle that case itself.
			get { return this.GetValue(ZincProperty); }
			set { this.SetValue(ZincProperty, value); }
		}
		#endregion

		#region ZincUnitId

		/// <summary>
		/// Zinc unit descriptor, a non-nullable Guid keyed by the name of the property below.
		/// </summary>
		[global::System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public static readonly global::Lanlavik.Windows.Data.PropertyDescription.EntityValueProperty<global::Lanlavik.PV.Common.Analysis.Leaf.LeafAnalysisMicronutrients, LeafAnalysisMicronutrientsView, global::System.Guid> ZincUnitIdProperty = new global::Lanlavik.Windows.Data.PropertyDescription.EntityValueProperty<global::Lanlavik.PV.Common.Analysis.Leaf.LeafAnalysisMicronutrients, LeafAnalysisMicronutrientsView, global::System.Guid>("ZincUnitId");

		/// <summary>
		/// Unité d'expression - Unité d'expression
		/// </summary>
		[global::System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public global::System.Guid ZincUnitId
		{
			// Getter for the zinc unit, forwarding with ZincUnitIdProperty.
			get { return this.GetValue(ZincUnitIdProperty); }
			set { this.SetValue(ZincUnitIdProperty, value); }
		}
		#endregion

		#region ZincElementClassId

		/// <summary>
		/// Chemical-form descriptor for zinc, following the same int? typing as the other
		/// nutrients.
		/// </summary>
		[global::System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public static readonly global::Lanlavik.Windows.Data.PropertyDescription.EntityValueProperty<global::Lanlavik.PV.Common.Analysis.Leaf.LeafAnalysisMicronutrients, LeafAnalysisMicronutrientsView, global::System.Nullable<int>> ZincElementClassIdProperty = new global::Lanlavik.Windows.Data.PropertyDescription.EntityValueProperty<global::Lanlavik.PV.Common.Analysis.Leaf.LeafAnalysisMicronutrients, LeafAnalysisMicronutrientsView, global::System.Nullable<int>>("ZincElementClassId");

		/// <summary>
		/// Forme chimique du nutriment - Forme chimique du nutriment
		/// </summary>
		[global::System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public global::System.Nullable<int> ZincElementClassId
		{
			get { return this.GetValue(ZincElementClassIdProperty); }
			// Stores the zinc form as given. Any int, including zero or a negative number, passes
			// through this setter unchecked.
			set { this.SetValue(ZincElementClassIdProperty, value); }
		}
		#endregion

		#region Copper

		/// <summary>
		/// Copper content descriptor. Its name string and type follow the same pattern as the four
		/// other contents, which is what keeps the five blocks interchangeable in shape.
		/// </summary>
		[global::System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public static readonly global::Lanlavik.Windows.Data.PropertyDescription.EntityValueProperty<global::Lanlavik.PV.Common.Analysis.Leaf.LeafAnalysisMicronutrients, LeafAnalysisMicronutrientsView, global::System.Nullable<decimal>> CopperProperty = new global::Lanlavik.Windows.Data.PropertyDescription.EntityValueProperty<global::Lanlavik.PV.Common.Analysis.Leaf.LeafAnalysisMicronutrients, LeafAnalysisMicronutrientsView, global::System.Nullable<decimal>>("Copper");

		/// <summary>
		/// Teneur en cuivre - Teneur en cuivre
		/// </summary>
		[global::System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public global::System.Nullable<decimal> Copper
		{
			get { return this.GetValue(CopperProperty); }
			// Assigns the copper content with no rounding or range check in this class. For
			// example, a value of 12.345 reaches SetValue as 12.345.
			set { this.SetValue(CopperProperty, value); }
		}
		#endregion

		#region CopperUnitId

		/// <summary>
		/// Copper unit descriptor. Each of the five nutrients has its own unit identifier, so two
		/// nutrients in one analysis may carry different units.
		/// </summary>
		[global::System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public static readonly global::Lanlavik.Windows.Data.PropertyDescription.EntityValueProperty<global::Lanlavik.PV.Common.Analysis.Leaf.LeafAnalysisMicronutrients, LeafAnalysisMicronutrientsView, global::System.Guid> CopperUnitIdProperty = new global::Lanlavik.Windows.Data.PropertyDescription.EntityValueProperty<global::Lanlavik.PV.Common.Analysis.Leaf.LeafAnalysisMicronutrients, LeafAnalysisMicronutrientsView, global::System.Guid>("CopperUnitId");

		/// <summary>
		/// Unité d'expression - Unité d'expression
		/// </summary>
		[global::System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public global::System.Guid CopperUnitId
		{
			// Reads the copper unit through the shared static descriptor, like every other
			// accessor in the class.
			get { return this.GetValue(CopperUnitIdProperty); }
			set { this.SetValue(CopperUnitIdProperty, value); }
		}
		#endregion

		#region CopperElementClassId

		/// <summary>
		/// Chemical-form descriptor for copper, an int? keyed by the name of the matching property.
		/// </summary>
		[global::System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public static readonly global::Lanlavik.Windows.Data.PropertyDescription.EntityValueProperty<global::Lanlavik.PV.Common.Analysis.Leaf.LeafAnalysisMicronutrients, LeafAnalysisMicronutrientsView, global::System.Nullable<int>> CopperElementClassIdProperty = new global::Lanlavik.Windows.Data.PropertyDescription.EntityValueProperty<global::Lanlavik.PV.Common.Analysis.Leaf.LeafAnalysisMicronutrients, LeafAnalysisMicronutrientsView, global::System.Nullable<int>>("CopperElementClassId");

		/// <summary>
		/// Forme chimique du nutriment - Forme chimique du nutriment
		/// </summary>
		[global::System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public global::System.Nullable<int> CopperElementClassId
		{
			// Returns the copper form identifier, or null when none is held.
			get { return this.GetValue(CopperElementClassIdProperty); }
			set { this.SetValue(CopperElementClassIdProperty, value); }
		}
		#endregion

		#region Boron

		/// <summary>
		/// Boron content descriptor, the last of the five decimal? contents. Adding another
		/// nutrient would mean repeating the whole content, unit and form trio, each with a
		/// matching name string.
		/// </summary>
		[global::System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public static readonly global::Lanlavik.Windows.Data.PropertyDescription.EntityValueProperty<global::Lanlavik.PV.Common.Analysis.Leaf.LeafAnalysisMicronutrients, LeafAnalysisMicronutrientsView, global::System.Nullable<decimal>> BoronProperty = new global::Lanlavik.Windows.Data.PropertyDescription.EntityValueProperty<global::Lanlavik.PV.Common.Analysis.Leaf.LeafAnalysisMicronutrients, LeafAnalysisMicronutrientsView, global::System.Nullable<decimal>>("Boron");

		/// <summary>
		/// Teneur en bore - Teneur en bore
		/// </summary>
		[global::System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public global::System.Nullable<decimal> Boron
		{
			// Boron content getter. Like the others, it converts nothing, so the figure is
			// expressed in whatever unit BoronUnitId identifies.
			get { return this.GetValue(BoronProperty); }
			set { this.SetValue(BoronProperty, value); }
		}
		#endregion

		#region BoronUnitId

		/// <summary>
		/// Boron unit descriptor, completing the five Guid-typed unit identifiers declared in this
		/// class.
		/// </summary>
		[global::System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public static readonly global::Lanlavik.Windows.Data.PropertyDescription.EntityValueProperty<global::Lanlavik.PV.Common.Analysis.Leaf.LeafAnalysisMicronutrients, LeafAnalysisMicronutrientsView, global::System.Guid> BoronUnitIdProperty = new global::Lanlavik.Windows.Data.PropertyDescription.EntityValueProperty<global::Lanlavik.PV.Common.Analysis.Leaf.LeafAnalysisMicronutrients, LeafAnalysisMicronutrientsView, global::System.Guid>("BoronUnitId");

		/// <summary>
		/// Unité d'expression - Unité d'expression
		/// </summary>
		[global::System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public global::System.Guid BoronUnitId
		{
			get { return this.GetValue(BoronUnitIdProperty); }
			// Sets the boron unit on its own. Keeping the boron content consistent with a new unit
			// is left to the caller.
			set { this.SetValue(BoronUnitIdProperty, value); }
		}
		#endregion

		#region BoronElementClassId

		/// <summary>
		/// Chemical-form descriptor for boron, the last of the fifteen value descriptors: five
		/// nutrients, each with a content, a unit and a form.
		/// </summary>
		[global::System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public static readonly global::Lanlavik.Windows.Data.PropertyDescription.EntityValueProperty<global::Lanlavik.PV.Common.Analysis.Leaf.LeafAnalysisMicronutrients, LeafAnalysisMicronutrientsView, global::System.Nullable<int>> BoronElementClassIdProperty = new global::Lanlavik.Windows.Data.PropertyDescription.EntityValueProperty<global::Lanlavik.PV.Common.Analysis.Leaf.LeafAnalysisMicronutrients, LeafAnalysisMicronutrientsView, global::System.Nullable<int>>("BoronElementClassId");

		/// <summary>
		/// Forme chimique du nutriment - Forme chimique du nutriment
		/// </summary>
		[global::System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public global::System.Nullable<int> BoronElementClassId
		{
			get { return this.GetValue(BoronElementClassIdProperty); }
			// Final setter of the class. It forwards to SetValue with BoronElementClassIdProperty
			// exactly as every setter above does with its own descriptor.
			set { this.SetValue(BoronElementClassIdProperty, value); }
		}
		#endregion
    }
}
