using System.CodeDom.Compiler;
using Lanlavik.PV.Common.Printing.Document;
using Lanlavik.PV.Common.Printing.Report;
using Lanlavik.Windows.Data;
using Lanlavik.Windows.Data.PropertyDescription;

namespace Lanlavik.PV.Core.Printing.Group.GrpPrinting
{
    /// <summary>
    /// EntityView DocumentDescriptionView
    /// <para>Généré par _Templates/_Models/ClassView.vm</para> 
    /// </summary>
    /// <remarks>Ce fichier est généré automatiquement à chaque construction. Ne pas modifier !</remarks>    
    public class DocumentDescriptionView : EntityViewBase<DocumentDescription>

    {
        #region propriété Code

        /// <summary>
        /// Code Document
        /// </summary>
        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public string Code
        {
            get
            {
                return GetValue(CodeProperty);
            }
            set
            {
                SetValue(CodeProperty, value);
            }
        }

        /// <summary>
        /// Identifiant de la propriété Code de l'objet Lanlavik.PV.Common.Printing.Document.DocumentDescription
        /// </summary>
        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityValueProperty<DocumentDescription, DocumentDescriptionView, string> CodeProperty = new EntityValueProperty<DocumentDescription, DocumentDescriptionView, string>("Code");
        #endregion

        #region propriété IsVisible

        /// <summary>
        /// Visibilité du Document
        /// </summary>
        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public System.Nullable<short> IsVisible
        {
            get
            {
                return GetValue(IsVisibleProperty);
            }
            set
            {
                SetValue(IsVisibleProperty, value);
            }
        }

        /// <summary>
        /// Identifiant de la propriété IsVisible de l'objet Lanlavik.PV.Common.Printing.Document.DocumentDescription
        /// </summary>
        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityValueProperty<DocumentDescription, DocumentDescriptionView, System.Nullable<short>> IsVisibleProperty = new EntityValueProperty<DocumentDescription, DocumentDescriptionView, System.Nullable<short>>("IsVisible");
        #endregion

        #region propriété Name

        /// <summary>
        /// Nom du Document correspondant au titre.
        /// </summary>
        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public string Name
        {
            get
            {
                return GetValue(NameProperty);
            }
            set
            {
                SetValue(NameProperty, value);
            }
        }

        /// <summary>
        /// Identifiant de la propriété Name de l'objet Lanlavik.PV.Common.Printing.Document.DocumentDescription
        /// </summary>
        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityValueProperty<DocumentDescription, DocumentDescriptionView, string> NameProperty = new EntityValueProperty<DocumentDescription, DocumentDescriptionView, string>("Name");
        #endregion

        #region propriété Version

        /// <summary>
        /// Niveau d'enregistrement du document (Reférentiel, Domaine, Région, BV, Exploitation, Utilisateur, etc...)
        /// </summary>
        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public string Version
        {
            get
            {
                return GetValue(VersionProperty);
            }
            set
            {
                SetValue(VersionProperty, value);
            }
        }

        /// <summary>
        /// Identifiant de la propriété Version de l'objet Lanlavik.PV.Common.Printing.Document.DocumentDescription
        /// </summary>
        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityValueProperty<DocumentDescription, DocumentDescriptionView, string> VersionProperty = new EntityValueProperty<DocumentDescription, DocumentDescriptionView, string>("Version");
        #endregion

        #region propriété PrintingDataKind

        /// <summary>
        /// Précise quel type d'edition appeler
        /// </summary>
        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public PrintingDataKind PrintingDataKind
        {
            get
            {
                return GetValue(PrintingDataKindProperty);
            }
            set
            {
                SetValue(PrintingDataKindProperty, value);
            }
        }

        /// <summary>
        /// Identifiant de la propriété PrintingDataKind de l'objet Lanlavik.PV.Common.Printing.Document.DocumentDescription
        /// </summary>
        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityValueProperty<DocumentDescription, DocumentDescriptionView, PrintingDataKind> PrintingDataKindProperty = new EntityValueProperty<DocumentDescription, DocumentDescriptionView, PrintingDataKind>("PrintingDataKind");
        #endregion

        #region propriété DocumentKindId

        /// <summary>
        /// id de DocumentKind d'un document
        /// </summary>
        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public System.Nullable<int> DocumentKindId
        {
            get
            {
                return GetValue(DocumentKindIdProperty);
            }
            set
            {
                SetValue(DocumentKindIdProperty, value);
            }
        }

        /// <summary>
        /// Identifiant de la propriété DocumentKindId de l'objet Lanlavik.PV.Common.Printing.Document.DocumentDescription
        /// </summary>
        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityValueProperty<DocumentDescription, DocumentDescriptionView, System.Nullable<int>> DocumentKindIdProperty = new EntityValueProperty<DocumentDescription, DocumentDescriptionView, System.Nullable<int>>("DocumentKindId");
        #endregion

        #region propriété DocumentKindConceptId

        /// <summary>
        /// Id Conceptuel de DocumentKind d'un document
        /// </summary>
        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public System.Nullable<int> DocumentKindConceptId
        {
            get
            {
                return GetValue(DocumentKindConceptIdProperty);
            }
            set
            {
                SetValue(DocumentKindConceptIdProperty, value);
            }
        }

        /// <summary>
        /// Identifiant de la propriété DocumentKindConceptId de l'objet Lanlavik.PV.Common.Printing.Document.DocumentDescription
        /// </summary>
        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityValueProperty<DocumentDescription, DocumentDescriptionView, System.Nullable<int>> DocumentKindConceptIdProperty = new EntityValueProperty<DocumentDescription, DocumentDescriptionView, System.Nullable<int>>("DocumentKindConceptId");
        #endregion

        #region propriété ComputedRightId

        /// <summary>
        /// Propriété calculée de droits utilisateurs
        /// </summary>
        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public System.Nullable<int> ComputedRightId
        {
            get
            {
                return GetValue(ComputedRightIdProperty);
            }
            set
            {
                SetValue(ComputedRightIdProperty, value);
            }
        }

        /// <summary>
        /// Identifiant de la propriété ComputedRightId de l'objet Lanlavik.PV.Common.Printing.Document.DocumentDescription
        /// </summary>
        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityValueProperty<DocumentDescription, DocumentDescriptionView, System.Nullable<int>> ComputedRightIdProperty = new EntityValueProperty<DocumentDescription, DocumentDescriptionView, System.Nullable<int>>("ComputedRightId");
        #endregion

        public DocumentDescriptionView()
        {
        }

        /// <summary>
        /// Identifiant de l'instance EntityView DocumentDescriptionView propriétaire de l'objet Lanlavik.PV.Common.Printing.Document.DocumentDescription
        /// </summary>
        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityInstanceProperty<DocumentDescription, DocumentDescriptionView> DocumentDescriptionViewInstance = new EntityInstanceProperty<DocumentDescription, DocumentDescriptionView>();
    }
}
