using Lanlavik.Windows.Data;
using Lanlavik.Windows.Data.PropertyDescription;
using Lanlavik.PV.Common.Printing.Report;

namespace Lanlavik.PV.Core.Printing.Document {
	public class DocumentDescriptionView : EntityViewBase<Lanlavik.PV.Common.Printing.Document.DocumentDescription> {
		[System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public string Code {
			get {
				return base.GetValue<string>((IInputPropertyDescriptor<string>)CodeProperty);
			}
			set {
				base.SetValue<string>((IInputPropertyDescriptor<string>)CodeProperty, value);
			}
		}

		[System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public short? IsVisible {
			get {
				return base.GetValue<short?>((IInputPropertyDescriptor<short?>)IsVisibleProperty);
			}
			set {
				base.SetValue<short?>((IInputPropertyDescriptor<short?>)IsVisibleProperty, value);
			}
		}

		[System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public string Name {
			get {
				return base.GetValue<string>((IInputPropertyDescriptor<string>)NameProperty);
			}
			set {
				base.SetValue<string>((IInputPropertyDescriptor<string>)NameProperty, value);
			}
		}

		[System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public string Version {
			get {
				return base.GetValue<string>((IInputPropertyDescriptor<string>)VersionProperty);
			}
			set {
				base.SetValue<string>((IInputPropertyDescriptor<string>)VersionProperty, value);
			}
		}

		[System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public PrintingDataKind PrintingDataKind {
			get {
				return base.GetValue<PrintingDataKind>((IInputPropertyDescriptor<PrintingDataKind>)PrintingDataKindProperty);
			}
			set {
				base.SetValue<PrintingDataKind>((IInputPropertyDescriptor<PrintingDataKind>)PrintingDataKindProperty, value);
			}
		}

		[System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public int? DocumentKindId {
			get {
				return base.GetValue<int?>((IInputPropertyDescriptor<int?>)DocumentKindIdProperty);
			}
			set {
				base.SetValue<int?>((IInputPropertyDescriptor<int?>)DocumentKindIdProperty, value);
			}
		}

		[System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public int? DocumentKindConceptId {
			get {
				return base.GetValue<int?>((IInputPropertyDescriptor<int?>)DocumentKindConceptIdProperty);
			}
			set {
				base.SetValue<int?>((IInputPropertyDescriptor<int?>)DocumentKindConceptIdProperty, value);
			}
		}

		[System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public int? ComputedRightId {
			get {
				return base.GetValue<int?>((IInputPropertyDescriptor<int?>)ComputedRightIdProperty);
			}
			set {
				base.SetValue<int?>((IInputPropertyDescriptor<int?>)ComputedRightIdProperty, value);
			}
		}

		public DocumentDescriptionView() {
		}

		[System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public static readonly EntityInstanceProperty<Lanlavik.PV.Common.Printing.Document.DocumentDescription, DocumentDescriptionView> DocumentDescriptionViewInstance = new EntityInstanceProperty<Lanlavik.PV.Common.Printing.Document.DocumentDescription, DocumentDescriptionView>();

		[System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public static readonly EntityValueProperty<Lanlavik.PV.Common.Printing.Document.DocumentDescription, DocumentDescriptionView, string> CodeProperty = new EntityValueProperty<Lanlavik.PV.Common.Printing.Document.DocumentDescription, DocumentDescriptionView, string>("Code");

		[System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public static readonly EntityValueProperty<Lanlavik.PV.Common.Printing.Document.DocumentDescription, DocumentDescriptionView, short?> IsVisibleProperty = new EntityValueProperty<Lanlavik.PV.Common.Printing.Document.DocumentDescription, DocumentDescriptionView, short?>("IsVisible");

		[System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public static readonly EntityValueProperty<Lanlavik.PV.Common.Printing.Document.DocumentDescription, DocumentDescriptionView, string> NameProperty = new EntityValueProperty<Lanlavik.PV.Common.Printing.Document.DocumentDescription, DocumentDescriptionView, string>("Name");

		[System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public static readonly EntityValueProperty<Lanlavik.PV.Common.Printing.Document.DocumentDescription, DocumentDescriptionView, string> VersionProperty = new EntityValueProperty<Lanlavik.PV.Common.Printing.Document.DocumentDescription, DocumentDescriptionView, string>("Version");

		[System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public static readonly EntityValueProperty<Lanlavik.PV.Common.Printing.Document.DocumentDescription, DocumentDescriptionView, PrintingDataKind> PrintingDataKindProperty = new EntityValueProperty<Lanlavik.PV.Common.Printing.Document.DocumentDescription, DocumentDescriptionView, PrintingDataKind>("PrintingDataKind");

		[System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public static readonly EntityValueProperty<Lanlavik.PV.Common.Printing.Document.DocumentDescription, DocumentDescriptionView, int?> DocumentKindIdProperty = new EntityValueProperty<Lanlavik.PV.Common.Printing.Document.DocumentDescription, DocumentDescriptionView, int?>("DocumentKindId");

		[System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public static readonly EntityValueProperty<Lanlavik.PV.Common.Printing.Document.DocumentDescription, DocumentDescriptionView, int?> DocumentKindConceptIdProperty = new EntityValueProperty<Lanlavik.PV.Common.Printing.Document.DocumentDescription, DocumentDescriptionView, int?>("DocumentKindConceptId");

		[System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public static readonly EntityValueProperty<Lanlavik.PV.Common.Printing.Document.DocumentDescription, DocumentDescriptionView, int?> ComputedRightIdProperty = new EntityValueProperty<Lanlavik.PV.Common.Printing.Document.DocumentDescription, DocumentDescriptionView, int?>("ComputedRightId");
	}
}
