using System;
using Lanlavik.PV.Common.Printing.Document;
using Lanlavik.PV.Common.Printing.Report;
using Lanlavik.Windows.Data;
using Lanlavik.Windows.Data.Internal;
using Lanlavik.Windows.Data.PropertyDescription;
using System.CodeDom.Compiler;

namespace Lanlavik.PV.Core.Printing.Group.GrpPrinting
{
	using Document = Lanlavik.PV.Common.Printing.Document.Document;

	public class DocumentView : EntityViewBase<Document> 
	{
        public bool IsChecked
        {
            get { return base.GetValue(IsCheckedProperty); }
            set { base.SetValue(IsCheckedProperty, value); }
        }
		public static readonly ViewValueProperty<DocumentView, bool> IsCheckedProperty =
			 new ViewValueProperty<DocumentView, bool>("IsChecked");

        #region AGENERER

        #region Proprietes

        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityInstanceProperty<Document, DocumentView> DocumentViewInstance = new EntityInstanceProperty<Document, DocumentView>();

        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityValueProperty<Document, DocumentView, System.Guid> IdProperty = new EntityValueProperty<Document, DocumentView, System.Guid>("Id");

        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityReferenceProperty<Document, DocumentView, DocumentDescription, DocumentDescriptionView> DocumentDescriptionProperty = new EntityReferenceProperty<Document, DocumentView, DocumentDescription, DocumentDescriptionView>("DocumentDescription");

        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityListProperty<Document, DocumentView, Report, ReportView> ReportsProperty = new EntityListProperty<Document, DocumentView, Report, ReportView>("Reports");

        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityValueProperty<Document, DocumentView, System.Nullable<int>> OrderProperty = new EntityValueProperty<Document, DocumentView, System.Nullable<int>>("Order");

        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityValueProperty<Document, DocumentView, System.Nullable<bool>> IsMovableProperty = new EntityValueProperty<Document, DocumentView, System.Nullable<bool>>("IsMovable");

        #endregion

        #region Accesseurs

        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public System.Guid Id
        {
            get
            {
                return base.GetValue<System.Guid>(IdProperty);
            }
            set
            {
                base.SetValue<System.Guid>(IdProperty, value);
            }
        }
        
        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public DocumentDescriptionView DocumentDescription
        {
            get
            {
                return base.GetValue<DocumentDescriptionView>(DocumentDescriptionProperty);
            }
        }
        
        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public ListView<ReportView> Reports
        {
            get
            {
                return base.GetValue<ListView<ReportView>>(ReportsProperty);
            }
        }
        
        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public System.Nullable<int> Order
        {
            get
            {
                return base.GetValue<System.Nullable<int>>(OrderProperty);
            }
            set
            {
                base.SetValue<System.Nullable<int>>(OrderProperty, value);
            }
        }
        
        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public System.Nullable<bool> IsMovable
        {
            get
            {
                return base.GetValue<System.Nullable<bool>>(IsMovableProperty);
            }
            set
            {
                base.SetValue<System.Nullable<bool>>(IsMovableProperty, value);
            }
        }

        #endregion

        #endregion
    }
}
