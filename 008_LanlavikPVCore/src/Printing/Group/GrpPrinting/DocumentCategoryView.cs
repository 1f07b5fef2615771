using System.CodeDom.Compiler;
using System.Windows.Media;
using Lanlavik.Data;
using Lanlavik.PV.Common.Printing.Document;
using Lanlavik.Windows.Data;
using Lanlavik.Windows.Data.PropertyDescription;

namespace Lanlavik.PV.Core.Printing.Group.GrpPrinting
{
    using Document = Lanlavik.PV.Common.Printing.Document.Document;
    using DocumentCategory = Lanlavik.PV.Common.Printing.Document.DocumentCategory;

    /// <summary>
    /// EntityView DocumentCategoryView
    /// <para>Généré par _Templates/_Models/ClassView.vm</para> 
    /// </summary>
    public class DocumentCategoryView : EntityViewBase<DocumentCategory>

    {
        #region propriétés

        /// <summary>
        /// Image associée à la Catégorie pour en signifier le type.
        /// (Reprend la même image que les dossiers du TreeView.)
        /// </summary>
        public object DocumentCategoryImage
        {
            get
            {
                // On récupère l'image correspondante aux dossiers du TreeView.
                return (ImageSource) Lanlavik.Progiciel.Windows.Application.Current.FindResource("IconeDossier");
            }
        }

        /// <summary>
        /// Retourne ou définit la visibilité des documents de la catégorie
        /// </summary>
        [DependOn("Documents[AnyItems].IsChecked")]
        public bool? IsAllCategoriesVisible
        {
            get
            {
                bool onlyTrue = true;
                bool onlyFalse = true;

                foreach (var item in this.Documents)
                {
                    if (item.IsChecked)
                        onlyFalse = false;
                    else
                        onlyTrue = false;
                }

                if (onlyTrue)
                    return true;

                if (onlyFalse)
                    return false;

                return null;
            }
            set
            {
                var booleanValue = value.Value;

                // Si l'état est indéterminé, on dit que l'on veut tout mettre a true
                if (!this.IsAllCategoriesVisible.HasValue)
                    booleanValue = true;

                foreach (var item in this.Documents)
                {
                    if (item.IsChecked != booleanValue)
                    {
                        item.BeginEdit();
                        item.IsChecked = booleanValue;
                        item.EndEdit();
                    }
                }
            }
        }
        #endregion

        public DocumentCategoryView()
        {
        }

        #region propriété Id

        /// <summary>
        /// Identifiant du noeud
        /// </summary>
        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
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
        /// Identifiant de la propriété Id de l'objet Lanlavik.PV.Common.Printing.Document.DocumentCategory
        /// </summary>
        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityValueProperty<DocumentCategory, DocumentCategoryView, System.Guid> IdProperty = new EntityValueProperty<DocumentCategory, DocumentCategoryView, System.Guid>("Id");
        #endregion

        #region propriété Name

        /// <summary>
        /// Nom de la catégorie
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
        /// Identifiant de la propriété Name de l'objet Lanlavik.PV.Common.Printing.Document.DocumentCategory
        /// </summary>
        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityValueProperty<DocumentCategory, DocumentCategoryView, string> NameProperty = new EntityValueProperty<DocumentCategory, DocumentCategoryView, string>("Name");
        #endregion

        #region propriété IsVisible

        /// <summary>
        /// Visibilité de la catégorie pour un utilisateur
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
        /// Identifiant de la propriété IsVisible de l'objet Lanlavik.PV.Common.Printing.Document.DocumentCategory
        /// </summary>
        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityValueProperty<DocumentCategory, DocumentCategoryView, System.Nullable<short>> IsVisibleProperty = new EntityValueProperty<DocumentCategory, DocumentCategoryView, System.Nullable<short>>("IsVisible");
        #endregion

        #region propriété Order

        /// <summary>
        /// Ordre dans l'arriorescence
        /// </summary>
        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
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
        /// Identifiant de la propriété Order de l'objet Lanlavik.PV.Common.Printing.Document.DocumentCategory
        /// </summary>
        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityValueProperty<DocumentCategory, DocumentCategoryView, System.Nullable<int>> OrderProperty = new EntityValueProperty<DocumentCategory, DocumentCategoryView, System.Nullable<int>>("Order");
        #endregion

        #region propriété IsMovable

        /// <summary>
        /// Permet ou non de déplacer la catégorie pour l'utilisateur concerné
        /// </summary>
        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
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

        /// <summary>
        /// Identifiant de la propriété IsMovable de l'objet Lanlavik.PV.Common.Printing.Document.DocumentCategory
        /// </summary>
        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityValueProperty<DocumentCategory, DocumentCategoryView, System.Nullable<bool>> IsMovableProperty = new EntityValueProperty<DocumentCategory, DocumentCategoryView, System.Nullable<bool>>("IsMovable");
        #endregion

        #region propriété Documents

        /// <summary>
        /// Documents de la catégorie
        /// </summary>
        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public Lanlavik.Windows.Data.ListView<DocumentView> Documents
        {
            get
            {
                return GetValue(DocumentsProperty);
            }
        }

        /// <summary>
        /// Identifiant de la propriété Documents de l'objet Lanlavik.PV.Common.Printing.Document.DocumentCategory
        /// </summary>
        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityListProperty<DocumentCategory, DocumentCategoryView, Document, DocumentView> DocumentsProperty = new EntityListProperty<DocumentCategory, DocumentCategoryView, Document, DocumentView>("Documents");
        #endregion

        #region propriété IsReferential

        /// <summary>
        /// Permet ou non de distinguer les catégories en fonction des utilisateurs (référentiel ou non).
        /// </summary>
        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public System.Nullable<short> IsReferential
        {
            get
            {
                return GetValue(IsReferentialProperty);
            }
            set
            {
                SetValue(IsReferentialProperty, value);
            }
        }

        /// <summary>
        /// Identifiant de la propriété IsReferential de l'objet Lanlavik.PV.Common.Printing.Document.DocumentCategory
        /// </summary>
        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityValueProperty<DocumentCategory, DocumentCategoryView, System.Nullable<short>> IsReferentialProperty = new EntityValueProperty<DocumentCategory, DocumentCategoryView, System.Nullable<short>>("IsReferential");
        #endregion

        #region propriété ComputedRightId

        /// <summary>
        /// Propriété calculée représentant les droits (visibilité et mouvabilité)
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
        /// Identifiant de la propriété ComputedRightId de l'objet Lanlavik.PV.Common.Printing.Document.DocumentCategory
        /// </summary>
        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityValueProperty<DocumentCategory, DocumentCategoryView, System.Nullable<int>> ComputedRightIdProperty = new EntityValueProperty<DocumentCategory, DocumentCategoryView, System.Nullable<int>>("ComputedRightId");
        #endregion

        #region propriété IsExpanded

        /// <summary>
        /// Etat de l'expander permet de définir s'il doit être ouvert ou fermé à l'ouverture de l'écran
        /// </summary>
        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public System.Nullable<bool> IsExpanded
        {
            get
            {
                return GetValue(IsExpandedProperty);
            }
            set
            {
                SetValue(IsExpandedProperty, value);
            }
        }

        /// <summary>
        /// Identifiant de la propriété IsExpanded de l'objet Lanlavik.PV.Common.Printing.Document.DocumentCategory
        /// </summary>
        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityValueProperty<DocumentCategory, DocumentCategoryView, System.Nullable<bool>> IsExpandedProperty = new EntityValueProperty<DocumentCategory, DocumentCategoryView, System.Nullable<bool>>("IsExpanded");
        #endregion

        #region propriété Code

        /// <summary>
        /// Code unique de la catégorie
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
        /// Identifiant de la propriété Code de l'objet Lanlavik.PV.Common.Printing.Document.DocumentCategory
        /// </summary>
        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityValueProperty<DocumentCategory, DocumentCategoryView, string> CodeProperty = new EntityValueProperty<DocumentCategory, DocumentCategoryView, string>("Code");
        #endregion

        #region propriété IsPlanificationActive

        /// <summary>
        /// Désigne si la planification est active pour cette catégorie et donc pour les documents la concernant
        /// </summary>
        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public System.Nullable<bool> IsPlanificationActive
        {
            get
            {
                return GetValue(IsPlanificationActiveProperty);
            }
            set
            {
                SetValue(IsPlanificationActiveProperty, value);
            }
        }

        /// <summary>
        /// Identifiant de la propriété IsPlanificationActive de l'objet Lanlavik.PV.Common.Printing.Document.DocumentCategory
        /// </summary>
        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityValueProperty<DocumentCategory, DocumentCategoryView, System.Nullable<bool>> IsPlanificationActiveProperty = new EntityValueProperty<DocumentCategory, DocumentCategoryView, System.Nullable<bool>>("IsPlanificationActive");
        #endregion

        #region propriété PlanificationHarvestYearId

        /// <summary>
        /// Identifiant de l'année de récolte pour permettre les jours fériés associé depuis la gestion de planification des documents
        /// </summary>
        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public System.Nullable<System.Guid> PlanificationHarvestYearId
        {
            get
            {
                return GetValue(PlanificationHarvestYearIdProperty);
            }
            set
            {
                SetValue(PlanificationHarvestYearIdProperty, value);
            }
        }

        /// <summary>
        /// Identifiant de la propriété PlanificationHarvestYearId de l'objet Lanlavik.PV.Common.Printing.Document.DocumentCategory
        /// </summary>
        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityValueProperty<DocumentCategory, DocumentCategoryView, System.Nullable<System.Guid>> PlanificationHarvestYearIdProperty = new EntityValueProperty<DocumentCategory, DocumentCategoryView, System.Nullable<System.Guid>>("PlanificationHarvestYearId");
        #endregion

        #region propriété PlanificationHour

        /// <summary>
        /// Heure de la planification
        /// </summary>
        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public System.Nullable<System.DateTime> PlanificationHour
        {
            get
            {
                return GetValue(PlanificationHourProperty);
            }
            set
            {
                SetValue(PlanificationHourProperty, value);
            }
        }

        /// <summary>
        /// Identifiant de la propriété PlanificationHour de l'objet Lanlavik.PV.Common.Printing.Document.DocumentCategory
        /// </summary>
        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityValueProperty<DocumentCategory, DocumentCategoryView, System.Nullable<System.DateTime>> PlanificationHourProperty = new EntityValueProperty<DocumentCategory, DocumentCategoryView, System.Nullable<System.DateTime>>("PlanificationHour");
        #endregion

        /// <summary>
        /// Identifiant de l'instance EntityView DocumentCategoryView propriétaire de l'objet Lanlavik.PV.Common.Printing.Document.DocumentCategory
        /// </summary>
        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityInstanceProperty<DocumentCategory, DocumentCategoryView> DocumentCategoryViewInstance = new EntityInstanceProperty<DocumentCategory, DocumentCategoryView>();
    }
}
