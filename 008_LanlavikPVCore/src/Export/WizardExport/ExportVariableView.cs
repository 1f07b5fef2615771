/*
 * Wraps an export variable entity as a view with typed properties for its alias code, column name,
 * column number, maximum length, decimal count and type kind. Each property pairs with a static
 * EntityValueProperty descriptor built from the property's name. Its getter and setter go through
 * GetValue and SetValue with that descriptor, so the view holds no fields of its own. The
 * descriptors, including the nameless ExportVariableViewInstance descriptor, are static and shared
 * by every view of this type.
 */
namespace Lanlavik.PV.Core.Export.WizardExport {

	using Lanlavik.Windows.Data;
	using Lanlavik.Windows.Data.PropertyDescription;
	using Lanlavik.PV.Common;

	/// <summary>
	/// ExportVariable view
	/// </summary>
	public class ExportVariableView : EntityViewBase<Lanlavik.PV.Common.Export.ExportVariable> {

		#region Properties descriptions

		/// <summary>Type descriptor for the AliasCode property of the ExportVariableView type</summary>
		[global::System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public static readonly EntityValueProperty<Lanlavik.PV.Common.Export.ExportVariable, ExportVariableView, string> AliasCodeProperty =
    		new EntityValueProperty<Lanlavik.PV.Common.Export.ExportVariable, ExportVariableView, string>("AliasCode");

		/// <summary>AliasCode property value</summary>
    	[global::System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
    	public string AliasCode {

    		// Reads through AliasCodeProperty, the same descriptor the setter writes through; the
    		// type argument string must match the descriptor's third generic argument.
    		get
			{
				return GetValue<string>(AliasCodeProperty);
			}
			set
			{
				// No check or conversion is made here; the value is handed to SetValue as given.
				SetValue<string>(AliasCodeProperty, value);
			}
		}

		/// <summary>Type descriptor for the ColumnName property of the ExportVariableView type</summary>
		[global::System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public static readonly EntityValueProperty<Lanlavik.PV.Common.Export.ExportVariable, ExportVariableView, string> ColumnNameProperty =
    		new EntityValueProperty<Lanlavik.PV.Common.Export.ExportVariable, ExportVariableView, string>("ColumnName");

		/// <summary>ColumnName property value</summary>
    	[global::System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
    	public string ColumnName {

    		// Same pattern as AliasCode: getter and setter both pass ColumnNameProperty, so
    		// putting another descriptor in one of them would read and write different properties.
    		get
			{
				return GetValue<string>(ColumnNameProperty);
			}
			set
			{
				SetValue<string>(ColumnNameProperty, value);
			}
		}

		/// <summary>Type descriptor for the ColumnNumber property of the ExportVariableView type</summary>
		[global::System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public static readonly EntityValueProperty<Lanlavik.PV.Common.Export.ExportVariable, ExportVariableView, int?> ColumnNumberProperty =
    		new EntityValueProperty<Lanlavik.PV.Common.Export.ExportVariable, ExportVariableView, int?>("ColumnNumber");

		/// <summary>ColumnNumber property value</summary>
    	[global::System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
    	public int? ColumnNumber {

    		// Typed int? in the descriptor and the accessors alike, so the column number may be
    		// null as well as any int; nothing here checks it against ColumnName or limits its
    		// range.
    		get
			{
				return GetValue<int?>(ColumnNumberProperty);
			}
			set
			{
				// A null argument is passed on as is, since int? accepts it.
				SetValue<int?>(ColumnNumberProperty, value);
			}
		}

		/// <summary>Type descriptor for the MaxLength property of the ExportVariableView type</summary>
		[global::System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public static readonly EntityValueProperty<Lanlavik.PV.Common.Export.ExportVariable, ExportVariableView, int?> MaxLengthProperty =
    		new EntityValueProperty<Lanlavik.PV.Common.Export.ExportVariable, ExportVariableView, int?>("MaxLength");

		/// <summary>MaxLength property value</summary>
    	[global::System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
    	public int? MaxLength {

    		// MaxLength follows the same nullable pattern; no bound is enforced here, so zero or
    		// negative values pass through to SetValue unchanged.
    		get
			{
				return GetValue<int?>(MaxLengthProperty);
			}
			set
			{
				SetValue<int?>(MaxLengthProperty, value);
			}
		}

		/// <summary>Type descriptor for the DecimalNumber property of the ExportVariableView type</summary>
		[global::System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public static readonly EntityValueProperty<Lanlavik.PV.Common.Export.ExportVariable, ExportVariableView, int?> DecimalNumberProperty =
    		new EntityValueProperty<Lanlavik.PV.Common.Export.ExportVariable, ExportVariableView, int?>("DecimalNumber");

		/// <summary>DecimalNumber property value</summary>
    	[global::System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
    	public int? DecimalNumber {

    		// DecimalNumber is nullable like the other numeric properties and, in this class, is
    		// not checked against TypeKind or MaxLength.
    		get
			{
				return GetValue<int?>(DecimalNumberProperty);
			}
			set
			{
				SetValue<int?>(DecimalNumberProperty, value);
			}
		}

		/// <summary>Type descriptor for the TypeKind property of the ExportVariableView type</summary>
		[global::System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public static readonly EntityValueProperty<Lanlavik.PV.Common.Export.ExportVariable, ExportVariableView, VariableTypeKind> TypeKindProperty =
    		new EntityValueProperty<Lanlavik.PV.Common.Export.ExportVariable, ExportVariableView, VariableTypeKind>("TypeKind");

		/// <summary>TypeKind property value</summary>
    	[global::System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
    	public VariableTypeKind TypeKind {

    		// Unlike the numeric properties, TypeKind is a non-nullable VariableTypeKind, so
    		// reading it yields an enum value rather than null.
    		get
			{
				return GetValue<VariableTypeKind>(TypeKindProperty);
			}
			set
			{
				// Passed straight to SetValue with TypeKindProperty; any VariableTypeKind value,
				// including one outside its named members, is accepted here.
				SetValue<VariableTypeKind>(TypeKindProperty, value);
			}
		}

		/// <summary>Type descriptor for the ExportVariableViewInstance property of the ExportVariableView type</summary>
		[global::System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public static readonly EntityInstanceProperty<Lanlavik.PV.Common.Export.ExportVariable, ExportVariableView> ExportVariableViewInstance =
    		new EntityInstanceProperty<Lanlavik.PV.Common.Export.ExportVariable, ExportVariableView>();
		#endregion

		#region Constructors/Destructor

		/// <summary>
		/// Default constructor
		/// </summary>
		public ExportVariableView() {
		}
		#endregion
	}
}
