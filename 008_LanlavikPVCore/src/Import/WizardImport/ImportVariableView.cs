using System;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.Import;
using Lanlavik.Windows.Data;
using Lanlavik.Windows.Data.PropertyDescription;
using Lanlavik.Data;
using Lanlavik.Rights;


namespace Lanlavik.PV.Core.Import.WizardImport
{
    public class ImportVariableView: EntityViewBase<ImportVariable>
    {
        #region Constructeurs & Property pour compatibilité avec Wizard Builder : ne plus supprimer ou déplacer à la main
        [System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityInstanceProperty<ImportVariable, ImportVariableView> ImportVariableViewInstance = new EntityInstanceProperty<ImportVariable, ImportVariableView>();
        #endregion

        #region RightsProperties

        [DependOn("VariablePVId")]
        public RightType BOImportedDataUnitRightType
        {
            get
            {
                if (VariableConceptId != null)
                {
                    var importVariable = this.Module.InstanceFor<LookupIEVariableDataProvider>().GetEntity(VariableConceptId);
                    if (importVariable != null && importVariable.NeedsUnit)
                        return RightType.FULL_ACCESS;
                }

                return RightType.READ_ONLY;
            }
        }

        [DependOn("VariablePVId")]
        public RightType BOImportedDataAssociationRightType
        {
            get
            {
                if (VariableConceptId != null)
                {
                    var isVariablePvIdAssociationCode = ((LookupIEVariableDataProvider)this.Module.GetDataProvider(typeof(LookupIEVariableDataProvider))).GetEntity(VariableConceptId);
                    if (isVariablePvIdAssociationCode != null && isVariablePvIdAssociationCode.IsAssociable)
                        return RightType.FULL_ACCESS;
                }

                return RightType.READ_ONLY;
            }
        }

        [DependOn("VariablePVId")]
        public RightType BOImportedDataColumnNameRightType
        {
            get
            {
                if (VariableConceptId != null)
                {
                    var importVariable = this.Module.InstanceFor<LookupIEVariableDataProvider>().GetEntity(VariableConceptId);
                    if (importVariable != null && importVariable.Code == "VAR_MAPOBJECT")
                        return RightType.READ_ONLY;
                }

                    return RightType.FULL_ACCESS;
            }
        }
        #endregion
    
        #region GeneratedCode
        //Ne pas renommer pour compatibilité avec Wizard builder
        [System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityValueProperty<ImportVariable, ImportVariableView, Concept> ConceptProperty = new EntityValueProperty<ImportVariable, ImportVariableView, Concept>("Concept");

        [System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public Concept Concept
        {
            get
            {
                return this.GetValue<Concept>(ImportVariableView.ConceptProperty);
            }
            set
            {
                this.SetValue<Concept>(ImportVariableView.ConceptProperty, value);
            }
        }

        [System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityValueProperty<ImportVariable, ImportVariableView, Guid> VariablePVIdProperty = new EntityValueProperty<ImportVariable, ImportVariableView, Guid>("VariablePVId");

        [System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public Guid VariablePVId
        {
            get
            {
                return this.GetValue<Guid>(ImportVariableView.VariablePVIdProperty);
            }
            set
            {
                this.SetValue<Guid>(ImportVariableView.VariablePVIdProperty, value);
            }
        }

        [System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityValueProperty<ImportVariable, ImportVariableView, Guid> MainVariablePVIdProperty = new EntityValueProperty<ImportVariable, ImportVariableView, Guid>("MainVariablePVId");

        [System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public Guid MainVariablePVId
        {
            get
            {
                return this.GetValue<Guid>(ImportVariableView.MainVariablePVIdProperty);
            }
            set
            {
                this.SetValue<Guid>(ImportVariableView.MainVariablePVIdProperty, value);
            }
        }

        [System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityValueProperty<ImportVariable, ImportVariableView, string> ColumnNameProperty = new EntityValueProperty<ImportVariable, ImportVariableView, string>("ColumnName");

        [System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public string ColumnName
        {
            get
            {
                return this.GetValue<string>(ImportVariableView.ColumnNameProperty);
            }
            set
            {
                this.SetValue<string>(ImportVariableView.ColumnNameProperty, value);
            }
        }

        [System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityValueProperty<ImportVariable, ImportVariableView, string> ColumnResourceIdProperty = new EntityValueProperty<ImportVariable, ImportVariableView, string>("ColumnResourceId");

        [System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public string ColumnResourceId
        {
            get
            {
                return this.GetValue<string>(ImportVariableView.ColumnResourceIdProperty);
            }
            set
            {
                this.SetValue<string>(ImportVariableView.ColumnResourceIdProperty, value);
            }
        }

        [System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityValueProperty<ImportVariable, ImportVariableView, int?> ColumnNumberProperty = new EntityValueProperty<ImportVariable, ImportVariableView, int?>("ColumnNumber");

        [System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public int? ColumnNumber
        {
            get
            {
                return this.GetValue<int?>(ImportVariableView.ColumnNumberProperty);
            }
            set
            {
                this.SetValue<int?>(ImportVariableView.ColumnNumberProperty, value);
            }
        }

        [System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityValueProperty<ImportVariable, ImportVariableView, bool?> IsAssociatedProperty = new EntityValueProperty<ImportVariable, ImportVariableView, bool?>("IsAssociated");

        [System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public bool? IsAssociated
        {
            get
            {
                return this.GetValue<bool?>(ImportVariableView.IsAssociatedProperty);
            }
            set
            {
                this.SetValue<bool?>(ImportVariableView.IsAssociatedProperty, value);
            }
        }

        [System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityValueProperty<ImportVariable, ImportVariableView, string> VariablePVCodeProperty = new EntityValueProperty<ImportVariable, ImportVariableView, string>("VariablePVCode");

        [System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public string VariablePVCode
        {
            get
            {
                return this.GetValue<string>(ImportVariableView.VariablePVCodeProperty);
            }
            set
            {
                this.SetValue<string>(ImportVariableView.VariablePVCodeProperty, value);
            }
        }

        [System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityValueProperty<ImportVariable, ImportVariableView, bool?> IsRequiredProperty = new EntityValueProperty<ImportVariable, ImportVariableView, bool?>("IsRequired");

        [System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public bool? IsRequired
        {
            get
            {
                return this.GetValue<bool?>(ImportVariableView.IsRequiredProperty);
            }
            set
            {
                this.SetValue<bool?>(ImportVariableView.IsRequiredProperty, value);
            }
        }

        [System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityValueProperty<ImportVariable, ImportVariableView, bool?> IsNamingProperty = new EntityValueProperty<ImportVariable, ImportVariableView, bool?>("IsNaming");

        [System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public bool? IsNaming
        {
            get
            {
                return this.GetValue<bool?>(ImportVariableView.IsNamingProperty);
            }
            set
            {
                this.SetValue<bool?>(ImportVariableView.IsNamingProperty, value);
            }
        }

        [System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityValueProperty<ImportVariable, ImportVariableView, bool?> IsKeptInTraceModeProperty = new EntityValueProperty<ImportVariable, ImportVariableView, bool?>("IsKeptInTraceMode");

        [System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public bool? IsKeptInTraceMode
        {
            get
            {
                return this.GetValue<bool?>(ImportVariableView.IsKeptInTraceModeProperty);
            }
            set
            {
                this.SetValue<bool?>(ImportVariableView.IsKeptInTraceModeProperty, value);
            }
        }

        [System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityReferenceProperty<ImportVariable, ImportVariableView, ImportVariable, ImportVariableView> UnitVariableProperty = new EntityReferenceProperty<ImportVariable, ImportVariableView, ImportVariable, ImportVariableView>("UnitVariable");

        [System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public ImportVariableView UnitVariable
        {
            get
            {
                return this.GetValue<ImportVariableView>(ImportVariableView.UnitVariableProperty);
            }
        }

        [System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityValueProperty<ImportVariable, ImportVariableView, Guid?> UnitIdProperty = new EntityValueProperty<ImportVariable, ImportVariableView, Guid?>("UnitId");

        [System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public Guid? UnitId
        {
            get
            {
                return this.GetValue<Guid?>(ImportVariableView.UnitIdProperty);
            }
            set
            {
                this.SetValue<Guid?>(ImportVariableView.UnitIdProperty, value);
            }
        }

        [System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityValueProperty<ImportVariable, ImportVariableView, int?> MaxLengthProperty = new EntityValueProperty<ImportVariable, ImportVariableView, int?>("MaxLength");

        [System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public int? MaxLength
        {
            get
            {
                return this.GetValue<int?>(ImportVariableView.MaxLengthProperty);
            }
            set
            {
                this.SetValue<int?>(ImportVariableView.MaxLengthProperty, value);
            }
        }

        [System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityValueProperty<ImportVariable, ImportVariableView, VariableTypeKind> TypeKindProperty = new EntityValueProperty<ImportVariable, ImportVariableView, VariableTypeKind>("TypeKind");

        [System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public VariableTypeKind TypeKind
        {
            get
            {
                return this.GetValue<VariableTypeKind>(ImportVariableView.TypeKindProperty);
            }
            set
            {
                this.SetValue<VariableTypeKind>(ImportVariableView.TypeKindProperty, value);
            }
        }

        [System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityValueProperty<ImportVariable, ImportVariableView, bool?> IsReferentialProperty = new EntityValueProperty<ImportVariable, ImportVariableView, bool?>("IsReferential");

        [System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public bool? IsReferential
        {
            get
            {
                return this.GetValue<bool?>(ImportVariableView.IsReferentialProperty);
            }
            set
            {
                this.SetValue<bool?>(ImportVariableView.IsReferentialProperty, value);
            }
        }

        [System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityValueProperty<ImportVariable, ImportVariableView, bool?> NeedsUnitProperty = new EntityValueProperty<ImportVariable, ImportVariableView, bool?>("NeedsUnit");

        [System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public bool? NeedsUnit
        {
            get
            {
                return this.GetValue<bool?>(ImportVariableView.NeedsUnitProperty);
            }
            set
            {
                this.SetValue<bool?>(ImportVariableView.NeedsUnitProperty, value);
            }
        }

        [System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityValueProperty<ImportVariable, ImportVariableView, EntityKey> VariableConceptIdProperty = new EntityValueProperty<ImportVariable, ImportVariableView, EntityKey>("VariableConceptId");

        [System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public EntityKey VariableConceptId
        {
            get
            {
                return this.GetValue<EntityKey>(ImportVariableView.VariableConceptIdProperty);
            }
            set
            {
                this.SetValue<EntityKey>(ImportVariableView.VariableConceptIdProperty, value);
            }
        }

        [System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityValueProperty<ImportVariable, ImportVariableView, bool?> IsAssociationLabelProperty = new EntityValueProperty<ImportVariable, ImportVariableView, bool?>("IsAssociationLabel");

        [System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public bool? IsAssociationLabel
        {
            get
            {
                return this.GetValue<bool?>(ImportVariableView.IsAssociationLabelProperty);
            }
            set
            {
                this.SetValue<bool?>(ImportVariableView.IsAssociationLabelProperty, value);
            }
        }

        [System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityValueProperty<ImportVariable, ImportVariableView, int?> AssociationLabelOrderProperty = new EntityValueProperty<ImportVariable, ImportVariableView, int?>("AssociationLabelOrder");

        [System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public int? AssociationLabelOrder
        {
            get
            {
                return this.GetValue<int?>(ImportVariableView.AssociationLabelOrderProperty);
            }
            set
            {
                this.SetValue<int?>(ImportVariableView.AssociationLabelOrderProperty, value);
            }
        }

        [System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityValueProperty<ImportVariable, ImportVariableView, bool?> CanChooseColumnProperty = new EntityValueProperty<ImportVariable, ImportVariableView, bool?>("CanChooseColumn");

        [System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public bool? CanChooseColumn
        {
            get
            {
                return this.GetValue<bool?>(ImportVariableView.CanChooseColumnProperty);
            }
            set
            {
                this.SetValue<bool?>(ImportVariableView.CanChooseColumnProperty, value);
            }
        }
        #endregion
    }

}
