using System;
using Lanlavik.Data;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.Printing.Report;
using Lanlavik.PV.Common.Right;
using Lanlavik.Rights;
using Lanlavik.Windows.Rights;

namespace Lanlavik.PV.Core.Printing.Document.InputDocument
{
    public class DocumentView : Lanlavik.Windows.Data.EntityViewBase<Lanlavik.PV.Common.Printing.Document.Document>
    {
        [DependOn(@"DocumentDescription.PrintingDataKind")]
        public RightType IsCustomOverrideRightType
        {
            get
            {
                if (DocumentDescription.PrintingDataKind == PrintingDataKind.SpecificPrintings &&
                    FunctionManagerClientHelper.GetSolutionCustomerKind() != CustomerKind.ExportDevice)
                {
                    return RightType.Full;
                }

                return RightType.None;
            }
        }

        [DependOn(@"DocumentDescription.DocumentKindId")]
        public RightType DocumentRightOverrideType
        {
            get
            {
                FunctionManager theFM = FunctionManager.Instance;
                if (theFM.GetFunction("13") != null && theFM.GetFunction("13").RightType == RightType.None)
                {
                    if (DocumentDescription.DocumentKindId == 0)
                    {
                        return RightType.Full;
                    }
                    return RightType.None;
                }
                return RightType.Unknown;
            }
        }


        [System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly Lanlavik.Windows.Data.PropertyDescription.EntityInstanceProperty<Lanlavik.PV.Common.Printing.Document.Document, Lanlavik.PV.Core.Printing.Document.InputDocument.DocumentView> DocumentViewInstance = new Lanlavik.Windows.Data.PropertyDescription.EntityInstanceProperty<Lanlavik.PV.Common.Printing.Document.Document, Lanlavik.PV.Core.Printing.Document.InputDocument.DocumentView>();
        
        [System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly Lanlavik.Windows.Data.PropertyDescription.EntityValueProperty<Lanlavik.PV.Common.Printing.Document.Document, Lanlavik.PV.Core.Printing.Document.InputDocument.DocumentView, System.Guid> IdProperty = new Lanlavik.Windows.Data.PropertyDescription.EntityValueProperty<Lanlavik.PV.Common.Printing.Document.Document, Lanlavik.PV.Core.Printing.Document.InputDocument.DocumentView, System.Guid>("Id");
        
        [System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly Lanlavik.Windows.Data.PropertyDescription.EntityReferenceProperty<Lanlavik.PV.Common.Printing.Document.Document, Lanlavik.PV.Core.Printing.Document.InputDocument.DocumentView, Lanlavik.PV.Common.Printing.Document.DocumentDescription, Lanlavik.PV.Core.Printing.Document.InputDocumentCategory.DocumentDescriptionView> DocumentDescriptionProperty = new Lanlavik.Windows.Data.PropertyDescription.EntityReferenceProperty<Lanlavik.PV.Common.Printing.Document.Document, Lanlavik.PV.Core.Printing.Document.InputDocument.DocumentView, Lanlavik.PV.Common.Printing.Document.DocumentDescription, Lanlavik.PV.Core.Printing.Document.InputDocumentCategory.DocumentDescriptionView>("DocumentDescription");
        
        [System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly Lanlavik.Windows.Data.PropertyDescription.EntityListProperty<Lanlavik.PV.Common.Printing.Document.Document, Lanlavik.PV.Core.Printing.Document.InputDocument.DocumentView, Lanlavik.PV.Common.Printing.Report.Report, Lanlavik.PV.Core.Printing.Report.ReportView> ReportsProperty = new Lanlavik.Windows.Data.PropertyDescription.EntityListProperty<Lanlavik.PV.Common.Printing.Document.Document, Lanlavik.PV.Core.Printing.Document.InputDocument.DocumentView, Lanlavik.PV.Common.Printing.Report.Report, Lanlavik.PV.Core.Printing.Report.ReportView>("Reports");
        
        [System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly Lanlavik.Windows.Data.PropertyDescription.EntityValueProperty<Lanlavik.PV.Common.Printing.Document.Document, Lanlavik.PV.Core.Printing.Document.InputDocument.DocumentView, System.Nullable<int>> OrderProperty = new Lanlavik.Windows.Data.PropertyDescription.EntityValueProperty<Lanlavik.PV.Common.Printing.Document.Document, Lanlavik.PV.Core.Printing.Document.InputDocument.DocumentView, System.Nullable<int>>("Order");
        
        [System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly Lanlavik.Windows.Data.PropertyDescription.EntityValueProperty<Lanlavik.PV.Common.Printing.Document.Document, Lanlavik.PV.Core.Printing.Document.InputDocument.DocumentView, System.Nullable<bool>> IsMovableProperty = new Lanlavik.Windows.Data.PropertyDescription.EntityValueProperty<Lanlavik.PV.Common.Printing.Document.Document, Lanlavik.PV.Core.Printing.Document.InputDocument.DocumentView, System.Nullable<bool>>("IsMovable");

        static DocumentView()
        {
            System.EventHandler<Lanlavik.Windows.Data.PropertyDescription.EntityInstancePropertySetDefaultValuesEventArgs<Lanlavik.PV.Common.Printing.Document.Document, Lanlavik.PV.Core.Printing.Document.InputDocument.DocumentView>> DocumentViewInstance_SetDefaultValuesHandler = new System.EventHandler<Lanlavik.Windows.Data.PropertyDescription.EntityInstancePropertySetDefaultValuesEventArgs<Lanlavik.PV.Common.Printing.Document.Document, Lanlavik.PV.Core.Printing.Document.InputDocument.DocumentView>>(DocumentViewInstance_SetDefaultValues);
            DocumentViewInstance.SetDefaultValues += DocumentViewInstance_SetDefaultValuesHandler;
        }

        private static void DocumentViewInstance_SetDefaultValues(object sender, Lanlavik.Windows.Data.PropertyDescription.EntityInstancePropertySetDefaultValuesEventArgs<Lanlavik.PV.Common.Printing.Document.Document, Lanlavik.PV.Core.Printing.Document.InputDocument.DocumentView> e)
        {
            e.NewEntity.DocumentDescription = new Common.Printing.Document.DocumentDescription();
            e.NewEntity.Reports = new ReportCollection();
            e.NewEntity.DocumentDescription.IsVisible = 1;
            e.NewEntity.Id = Guid.NewGuid();

            if (FunctionManagerClientHelper.GetSolutionCustomerKind() == CustomerKind.ExportDevice)
            {
                e.NewEntity.DocumentDescription.PrintingDataKind = PrintingDataKind.SpecificPrintings;
            }
            else
            {
                e.NewEntity.DocumentDescription.PrintingDataKind = PrintingDataKind.GenericPrintings;
            }
        }

        [System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public System.Guid Id
        {
            get { return this.GetValue<System.Guid>(IdProperty); }
            set { this.SetValue<System.Guid>(IdProperty, value); }
        }

        [System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public Lanlavik.PV.Core.Printing.Document.InputDocumentCategory.DocumentDescriptionView DocumentDescription
        {
            get { return this.GetValue<Lanlavik.PV.Core.Printing.Document.InputDocumentCategory.DocumentDescriptionView>(DocumentDescriptionProperty); }
        }

        [System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public Lanlavik.Windows.Data.ListView<Lanlavik.PV.Core.Printing.Report.ReportView> Reports
        {
            get { return this.GetValue<Lanlavik.Windows.Data.ListView<Lanlavik.PV.Core.Printing.Report.ReportView>>(ReportsProperty); }
        }

        [System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public System.Nullable<int> Order
        {
            get { return this.GetValue<System.Nullable<int>>(OrderProperty); }
            set { this.SetValue<System.Nullable<int>>(OrderProperty, value); }
        }

        [System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public System.Nullable<bool> IsMovable
        {
            get { return this.GetValue<System.Nullable<bool>>(IsMovableProperty); }
            set { this.SetValue<System.Nullable<bool>>(IsMovableProperty, value); }
        }
    }
}
