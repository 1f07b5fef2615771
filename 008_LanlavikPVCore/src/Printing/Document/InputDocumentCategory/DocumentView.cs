using System;
using Lanlavik.Windows.Data;
using Lanlavik.Windows.Data.PropertyDescription;
using System.ComponentModel;

using Lanlavik.PV.Common.Printing.Document;

namespace Lanlavik.PV.Core.Printing.Document.InputDocumentCategory
{
    /// <summary>
    /// Représente la DocumentView dans l'UI.
    /// </summary>
    public class DocumentView : EntityViewBase<Lanlavik.PV.Common.Printing.Document.Document>
    {
        /// <summary>
        /// Instance exposée de la propriété EntityInstanceProperty.
        /// </summary>
        [System.CodeDom.Compiler.GeneratedCodeAttribute("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityInstanceProperty<Lanlavik.PV.Common.Printing.Document.Document, DocumentView> DocumentViewInstance = new EntityInstanceProperty<Lanlavik.PV.Common.Printing.Document.Document, DocumentView>();
        /// <summary>
        /// Description de la propriété Id pour la DocumentView dans l'UI.
        /// </summary>
        [System.CodeDom.Compiler.GeneratedCodeAttribute("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityValueProperty<Lanlavik.PV.Common.Printing.Document.Document, DocumentView, System.Guid> IdProperty = new EntityValueProperty<Lanlavik.PV.Common.Printing.Document.Document, DocumentView, System.Guid>("Id");
        /// <summary>
        /// Description de la propriété DocumentDescription pour la DocumentView dans l'UI.
        /// </summary>
        [System.CodeDom.Compiler.GeneratedCodeAttribute("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityReferenceProperty<Lanlavik.PV.Common.Printing.Document.Document, DocumentView, Lanlavik.PV.Common.Printing.Document.DocumentDescription, DocumentDescriptionView> DocumentDescriptionProperty = new EntityReferenceProperty<Lanlavik.PV.Common.Printing.Document.Document, DocumentView, Lanlavik.PV.Common.Printing.Document.DocumentDescription, DocumentDescriptionView>("DocumentDescription");
        /// <summary>
        /// Description de la propriété Reports pour la DocumentView dans l'UI.
        /// </summary>
        [System.CodeDom.Compiler.GeneratedCodeAttribute("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityListProperty<Lanlavik.PV.Common.Printing.Document.Document, DocumentView, Lanlavik.PV.Common.Printing.Report.Report, ReportView> ReportsProperty = new EntityListProperty<Lanlavik.PV.Common.Printing.Document.Document, DocumentView, Lanlavik.PV.Common.Printing.Report.Report, ReportView>("Reports");
        /// <summary>
        /// Description de la propriété Order pour la DocumentView dans l'UI.
        /// </summary>
        [System.CodeDom.Compiler.GeneratedCodeAttribute("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityValueProperty<Lanlavik.PV.Common.Printing.Document.Document, DocumentView, System.Nullable<int>> OrderProperty = new EntityValueProperty<Lanlavik.PV.Common.Printing.Document.Document, DocumentView, System.Nullable<int>>("Order");
        /// <summary>
        /// Description de la propriété IsMovable pour la DocumentView dans l'UI.
        /// </summary>
        [System.CodeDom.Compiler.GeneratedCodeAttribute("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityValueProperty<Lanlavik.PV.Common.Printing.Document.Document, DocumentView, System.Nullable<bool>> IsMovableProperty = new EntityValueProperty<Lanlavik.PV.Common.Printing.Document.Document, DocumentView, System.Nullable<bool>>("IsMovable");

        /// <summary>
        /// Propriété Id de la DocumentView dans l'UI.
        /// </summary>
        [System.CodeDom.Compiler.GeneratedCodeAttribute("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public System.Guid Id
        {
            get
            {
                return GetValue(IdProperty);
            }
            set
            {
                SetValue(IdProperty, value);
            }
        }

        /// <summary>
        /// Propriété DocumentDescription de la DocumentView dans l'UI.
        /// </summary>
        [System.CodeDom.Compiler.GeneratedCodeAttribute("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public DocumentDescriptionView DocumentDescription
        {
            get
            {
                return GetValue(DocumentDescriptionProperty);
            }
        }

        /// <summary>
        /// Propriété Reports de la DocumentView dans l'UI.
        /// </summary>
        [System.CodeDom.Compiler.GeneratedCodeAttribute("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public Lanlavik.Windows.Data.ListView<ReportView> Reports
        {
            get
            {
                return GetValue(ReportsProperty);
            }
        }

        /// <summary>
        /// Propriété Order de la DocumentView dans l'UI.
        /// </summary>
        [System.CodeDom.Compiler.GeneratedCodeAttribute("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public System.Nullable<int> Order
        {
            get
            {
                return GetValue(OrderProperty);
            }
            set
            {
                SetValue(OrderProperty, value);
            }
        }

        /// <summary>
        /// Propriété IsMovable de la DocumentView dans l'UI.
        /// </summary>
        [System.CodeDom.Compiler.GeneratedCodeAttribute("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public System.Nullable<bool> IsMovable
        {
            get
            {
                return GetValue(IsMovableProperty);
            }
            set
            {
                SetValue(IsMovableProperty, value);
            }
        }
    }
}
