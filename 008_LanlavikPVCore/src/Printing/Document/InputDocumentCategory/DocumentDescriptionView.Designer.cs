namespace Lanlavik.PV.Core.Printing.Document.InputDocumentCategory
{
    /// <summary>
    /// Represents the view of the «EntityView» <see cref="Lanlavik.PV.Common.Printing.Document.DocumentDescription"/>.
    /// </summary>
    public class DocumentDescriptionView : Lanlavik.Windows.Data.EntityViewBase<Lanlavik.PV.Common.Printing.Document.DocumentDescription>
    {
        #region Static Fields

        /// <summary>
        /// Represents the entity instance property of this view.
        /// </summary>
        [System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly Lanlavik.Windows.Data.PropertyDescription.EntityInstanceProperty<Lanlavik.PV.Common.Printing.Document.DocumentDescription, Lanlavik.PV.Core.Printing.Document.InputDocumentCategory.DocumentDescriptionView> DocumentDescriptionViewInstance = new Lanlavik.Windows.Data.PropertyDescription.EntityInstanceProperty<Lanlavik.PV.Common.Printing.Document.DocumentDescription, Lanlavik.PV.Core.Printing.Document.InputDocumentCategory.DocumentDescriptionView>();

        /// <summary>
        /// Represents the «EntityViewProperty» "Code" of this view.
        /// </summary>
        [System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly Lanlavik.Windows.Data.PropertyDescription.EntityValueProperty<Lanlavik.PV.Common.Printing.Document.DocumentDescription, Lanlavik.PV.Core.Printing.Document.InputDocumentCategory.DocumentDescriptionView, string> CodeProperty = new Lanlavik.Windows.Data.PropertyDescription.EntityValueProperty<Lanlavik.PV.Common.Printing.Document.DocumentDescription, Lanlavik.PV.Core.Printing.Document.InputDocumentCategory.DocumentDescriptionView, string>("Code");

        /// <summary>
        /// Represents the «EntityViewProperty» "IsVisible" of this view.
        /// </summary>
        [System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly Lanlavik.Windows.Data.PropertyDescription.EntityValueProperty<Lanlavik.PV.Common.Printing.Document.DocumentDescription, Lanlavik.PV.Core.Printing.Document.InputDocumentCategory.DocumentDescriptionView, System.Nullable<short>> IsVisibleProperty = new Lanlavik.Windows.Data.PropertyDescription.EntityValueProperty<Lanlavik.PV.Common.Printing.Document.DocumentDescription, Lanlavik.PV.Core.Printing.Document.InputDocumentCategory.DocumentDescriptionView, System.Nullable<short>>("IsVisible");

        /// <summary>
        /// Represents the «EntityViewProperty» "Name" of this view.
        /// </summary>
        [System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly Lanlavik.Windows.Data.PropertyDescription.EntityValueProperty<Lanlavik.PV.Common.Printing.Document.DocumentDescription, Lanlavik.PV.Core.Printing.Document.InputDocumentCategory.DocumentDescriptionView, string> NameProperty = new Lanlavik.Windows.Data.PropertyDescription.EntityValueProperty<Lanlavik.PV.Common.Printing.Document.DocumentDescription, Lanlavik.PV.Core.Printing.Document.InputDocumentCategory.DocumentDescriptionView, string>("Name");

        /// <summary>
        /// Represents the «EntityViewProperty» "Version" of this view.
        /// </summary>
        [System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly Lanlavik.Windows.Data.PropertyDescription.EntityValueProperty<Lanlavik.PV.Common.Printing.Document.DocumentDescription, Lanlavik.PV.Core.Printing.Document.InputDocumentCategory.DocumentDescriptionView, string> VersionProperty = new Lanlavik.Windows.Data.PropertyDescription.EntityValueProperty<Lanlavik.PV.Common.Printing.Document.DocumentDescription, Lanlavik.PV.Core.Printing.Document.InputDocumentCategory.DocumentDescriptionView, string>("Version");

        /// <summary>
        /// Represents the «EntityViewProperty» "PrintingDataKind" of this view.
        /// </summary>
        [System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly Lanlavik.Windows.Data.PropertyDescription.EntityValueProperty<Lanlavik.PV.Common.Printing.Document.DocumentDescription, Lanlavik.PV.Core.Printing.Document.InputDocumentCategory.DocumentDescriptionView, Lanlavik.PV.Common.Printing.Report.PrintingDataKind> PrintingDataKindProperty = new Lanlavik.Windows.Data.PropertyDescription.EntityValueProperty<Lanlavik.PV.Common.Printing.Document.DocumentDescription, Lanlavik.PV.Core.Printing.Document.InputDocumentCategory.DocumentDescriptionView, Lanlavik.PV.Common.Printing.Report.PrintingDataKind>("PrintingDataKind");

        /// <summary>
        /// Represents the «EntityViewProperty» "DocumentKindId" of this view.
        /// </summary>
        [System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly Lanlavik.Windows.Data.PropertyDescription.EntityValueProperty<Lanlavik.PV.Common.Printing.Document.DocumentDescription, Lanlavik.PV.Core.Printing.Document.InputDocumentCategory.DocumentDescriptionView, System.Nullable<int>> DocumentKindIdProperty = new Lanlavik.Windows.Data.PropertyDescription.EntityValueProperty<Lanlavik.PV.Common.Printing.Document.DocumentDescription, Lanlavik.PV.Core.Printing.Document.InputDocumentCategory.DocumentDescriptionView, System.Nullable<int>>("DocumentKindId");

        /// <summary>
        /// Represents the «EntityViewProperty» "DocumentKindConceptId" of this view.
        /// </summary>
        [System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly Lanlavik.Windows.Data.PropertyDescription.EntityValueProperty<Lanlavik.PV.Common.Printing.Document.DocumentDescription, Lanlavik.PV.Core.Printing.Document.InputDocumentCategory.DocumentDescriptionView, System.Nullable<int>> DocumentKindConceptIdProperty = new Lanlavik.Windows.Data.PropertyDescription.EntityValueProperty<Lanlavik.PV.Common.Printing.Document.DocumentDescription, Lanlavik.PV.Core.Printing.Document.InputDocumentCategory.DocumentDescriptionView, System.Nullable<int>>("DocumentKindConceptId");

        /// <summary>
        /// Represents the «EntityViewProperty» "ComputedRightId" of this view.
        /// </summary>
        [System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly Lanlavik.Windows.Data.PropertyDescription.EntityValueProperty<Lanlavik.PV.Common.Printing.Document.DocumentDescription, Lanlavik.PV.Core.Printing.Document.InputDocumentCategory.DocumentDescriptionView, System.Nullable<int>> ComputedRightIdProperty = new Lanlavik.Windows.Data.PropertyDescription.EntityValueProperty<Lanlavik.PV.Common.Printing.Document.DocumentDescription, Lanlavik.PV.Core.Printing.Document.InputDocumentCategory.DocumentDescriptionView, System.Nullable<int>>("ComputedRightId");

        #endregion

        #region Instance Properties

        [System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public string Code
        {
            get { return this.GetValue<string>(CodeProperty); }
            set { this.SetValue<string>(CodeProperty, value); }
        }

        [System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public System.Nullable<short> IsVisible
        {
            get { return this.GetValue<System.Nullable<short>>(IsVisibleProperty); }
            set { this.SetValue<System.Nullable<short>>(IsVisibleProperty, value); }
        }

        [System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public string Name
        {
            get { return this.GetValue<string>(NameProperty); }
            set { this.SetValue<string>(NameProperty, value); }
        }

        [System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public string Version
        {
            get { return this.GetValue<string>(VersionProperty); }
            set { this.SetValue<string>(VersionProperty, value); }
        }

        [System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public Lanlavik.PV.Common.Printing.Report.PrintingDataKind PrintingDataKind
        {
            get { return this.GetValue<Lanlavik.PV.Common.Printing.Report.PrintingDataKind>(PrintingDataKindProperty); }
            set { this.SetValue<Lanlavik.PV.Common.Printing.Report.PrintingDataKind>(PrintingDataKindProperty, value); }
        }

        [System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public System.Nullable<int> DocumentKindId
        {
            get { return this.GetValue<System.Nullable<int>>(DocumentKindIdProperty); }
            set { this.SetValue<System.Nullable<int>>(DocumentKindIdProperty, value); }
        }

        [System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public System.Nullable<int> DocumentKindConceptId
        {
            get { return this.GetValue<System.Nullable<int>>(DocumentKindConceptIdProperty); }
            set { this.SetValue<System.Nullable<int>>(DocumentKindConceptIdProperty, value); }
        }

        [System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public System.Nullable<int> ComputedRightId
        {
            get { return this.GetValue<System.Nullable<int>>(ComputedRightIdProperty); }
            set { this.SetValue<System.Nullable<int>>(ComputedRightIdProperty, value); }
        }

        #endregion
    }
}
