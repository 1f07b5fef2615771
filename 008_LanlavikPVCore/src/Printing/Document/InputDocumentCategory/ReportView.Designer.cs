namespace Lanlavik.PV.Core.Printing.Document.InputDocumentCategory
{
    /// <summary>
    /// Represents the view of the «EntityView» <see cref="Lanlavik.PV.Common.Printing.Report.Report"/>.
    /// </summary>
    public class ReportView : Lanlavik.Windows.Data.EntityViewBase<Lanlavik.PV.Common.Printing.Report.Report>
    {
        #region Static Fields

        /// <summary>
        /// Represents the entity instance property of this view.
        /// </summary>
        [System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly Lanlavik.Windows.Data.PropertyDescription.EntityInstanceProperty<Lanlavik.PV.Common.Printing.Report.Report, Lanlavik.PV.Core.Printing.Document.InputDocumentCategory.ReportView> ReportViewInstance = new Lanlavik.Windows.Data.PropertyDescription.EntityInstanceProperty<Lanlavik.PV.Common.Printing.Report.Report, Lanlavik.PV.Core.Printing.Document.InputDocumentCategory.ReportView>();

        /// <summary>
        /// Represents the «EntityViewProperty» "FileName" of this view.
        /// </summary>
        [System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly Lanlavik.Windows.Data.PropertyDescription.EntityValueProperty<Lanlavik.PV.Common.Printing.Report.Report, Lanlavik.PV.Core.Printing.Document.InputDocumentCategory.ReportView, string> FileNameProperty = new Lanlavik.Windows.Data.PropertyDescription.EntityValueProperty<Lanlavik.PV.Common.Printing.Report.Report, Lanlavik.PV.Core.Printing.Document.InputDocumentCategory.ReportView, string>("FileName");

        /// <summary>
        /// Represents the «EntityViewProperty» "Id" of this view.
        /// </summary>
        [System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly Lanlavik.Windows.Data.PropertyDescription.EntityValueProperty<Lanlavik.PV.Common.Printing.Report.Report, Lanlavik.PV.Core.Printing.Document.InputDocumentCategory.ReportView, System.Guid> IdProperty = new Lanlavik.Windows.Data.PropertyDescription.EntityValueProperty<Lanlavik.PV.Common.Printing.Report.Report, Lanlavik.PV.Core.Printing.Document.InputDocumentCategory.ReportView, System.Guid>("Id");

        /// <summary>
        /// Represents the «EntityViewProperty» "Name" of this view.
        /// </summary>
        [System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly Lanlavik.Windows.Data.PropertyDescription.EntityValueProperty<Lanlavik.PV.Common.Printing.Report.Report, Lanlavik.PV.Core.Printing.Document.InputDocumentCategory.ReportView, string> NameProperty = new Lanlavik.Windows.Data.PropertyDescription.EntityValueProperty<Lanlavik.PV.Common.Printing.Report.Report, Lanlavik.PV.Core.Printing.Document.InputDocumentCategory.ReportView, string>("Name");

        /// <summary>
        /// Represents the «EntityViewProperty» "PrintingDataKind" of this view.
        /// </summary>
        [System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly Lanlavik.Windows.Data.PropertyDescription.EntityValueProperty<Lanlavik.PV.Common.Printing.Report.Report, Lanlavik.PV.Core.Printing.Document.InputDocumentCategory.ReportView, Lanlavik.PV.Common.Printing.Report.PrintingDataKind> PrintingDataKindProperty = new Lanlavik.Windows.Data.PropertyDescription.EntityValueProperty<Lanlavik.PV.Common.Printing.Report.Report, Lanlavik.PV.Core.Printing.Document.InputDocumentCategory.ReportView, Lanlavik.PV.Common.Printing.Report.PrintingDataKind>("PrintingDataKind");

        /// <summary>
        /// Represents the «EntityViewProperty» "Version" of this view.
        /// </summary>
        [System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly Lanlavik.Windows.Data.PropertyDescription.EntityValueProperty<Lanlavik.PV.Common.Printing.Report.Report, Lanlavik.PV.Core.Printing.Document.InputDocumentCategory.ReportView, string> VersionProperty = new Lanlavik.Windows.Data.PropertyDescription.EntityValueProperty<Lanlavik.PV.Common.Printing.Report.Report, Lanlavik.PV.Core.Printing.Document.InputDocumentCategory.ReportView, string>("Version");

        /// <summary>
        /// Represents the «EntityViewProperty» "Order" of this view.
        /// </summary>
        [System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly Lanlavik.Windows.Data.PropertyDescription.EntityValueProperty<Lanlavik.PV.Common.Printing.Report.Report, Lanlavik.PV.Core.Printing.Document.InputDocumentCategory.ReportView, System.Nullable<int>> OrderProperty = new Lanlavik.Windows.Data.PropertyDescription.EntityValueProperty<Lanlavik.PV.Common.Printing.Report.Report, Lanlavik.PV.Core.Printing.Document.InputDocumentCategory.ReportView, System.Nullable<int>>("Order");

        /// <summary>
        /// Represents the «EntityViewProperty» "ComputedRightId" of this view.
        /// </summary>
        [System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly Lanlavik.Windows.Data.PropertyDescription.EntityValueProperty<Lanlavik.PV.Common.Printing.Report.Report, Lanlavik.PV.Core.Printing.Document.InputDocumentCategory.ReportView, System.Nullable<int>> ComputedRightIdProperty = new Lanlavik.Windows.Data.PropertyDescription.EntityValueProperty<Lanlavik.PV.Common.Printing.Report.Report, Lanlavik.PV.Core.Printing.Document.InputDocumentCategory.ReportView, System.Nullable<int>>("ComputedRightId");

        /// <summary>
        /// Represents the «EntityViewProperty» "NameResourceId" of this view.
        /// </summary>
        [System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly Lanlavik.Windows.Data.PropertyDescription.EntityValueProperty<Lanlavik.PV.Common.Printing.Report.Report, Lanlavik.PV.Core.Printing.Document.InputDocumentCategory.ReportView, string> NameResourceIdProperty = new Lanlavik.Windows.Data.PropertyDescription.EntityValueProperty<Lanlavik.PV.Common.Printing.Report.Report, Lanlavik.PV.Core.Printing.Document.InputDocumentCategory.ReportView, string>("NameResourceId");

        #endregion

        #region Instance Properties

        [System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public string FileName
        {
            get { return this.GetValue<string>(FileNameProperty); }
            set { this.SetValue<string>(FileNameProperty, value); }
        }

        [System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public System.Guid Id
        {
            get { return this.GetValue<System.Guid>(IdProperty); }
            set { this.SetValue<System.Guid>(IdProperty, value); }
        }

        [System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public string Name
        {
            get { return this.GetValue<string>(NameProperty); }
            set { this.SetValue<string>(NameProperty, value); }
        }

        [System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public Lanlavik.PV.Common.Printing.Report.PrintingDataKind PrintingDataKind
        {
            get { return this.GetValue<Lanlavik.PV.Common.Printing.Report.PrintingDataKind>(PrintingDataKindProperty); }
            set { this.SetValue<Lanlavik.PV.Common.Printing.Report.PrintingDataKind>(PrintingDataKindProperty, value); }
        }

        [System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public string Version
        {
            get { return this.GetValue<string>(VersionProperty); }
            set { this.SetValue<string>(VersionProperty, value); }
        }

        [System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public System.Nullable<int> Order
        {
            get { return this.GetValue<System.Nullable<int>>(OrderProperty); }
            set { this.SetValue<System.Nullable<int>>(OrderProperty, value); }
        }

        [System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public System.Nullable<int> ComputedRightId
        {
            get { return this.GetValue<System.Nullable<int>>(ComputedRightIdProperty); }
            set { this.SetValue<System.Nullable<int>>(ComputedRightIdProperty, value); }
        }

        [System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public string NameResourceId
        {
            get { return this.GetValue<string>(NameResourceIdProperty); }
            set { this.SetValue<string>(NameResourceIdProperty, value); }
        }

        #endregion
    }
}
