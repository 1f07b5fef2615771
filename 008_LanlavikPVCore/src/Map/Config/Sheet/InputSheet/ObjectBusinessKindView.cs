namespace Lanlavik.PV.Core.Map.Config.Sheet.InputSheet
{
    using System;
    using System.CodeDom.Compiler;

    using Lanlavik.Data;
    using Lanlavik.IC.Core.Geometries;
    using Lanlavik.PV.Common.Map;
    using Lanlavik.PV.Common.Map.Config.Sheet;
    using Lanlavik.PV.Common.Map.Representation;
    using Lanlavik.PV.Common.UIEntityForm;
    using Lanlavik.PV.Core.Map.Config.SheetBusinessKind;
    using Lanlavik.PV.Core.Map.Representation.ConfigAspect;
    using Lanlavik.Rights;
    using Lanlavik.Windows;
    using Lanlavik.Windows.Data;
    using Lanlavik.Windows.Data.PropertyDescription;
    using Lanlavik.Windows.Rights;
    using FunctionManager = global::Lanlavik.Windows.Rights.FunctionManager;

    public class ObjectBusinessKindView : EntityViewBase<ObjectBusinessKind>
    {
        /// <summary>
        /// Propriété destinée au binding.
        /// </summary>
        public ObjectBusinessKindGeometryType ObjectBusinessKindGeometryType
        {
            get
            {
                return (ObjectBusinessKindGeometryType)this.GeometryType;
            }
            set
            {
                this.GeometryType = (GeometryType)value;
            }
        }

        /// <summary>
        ///  Propriété destinée au binding.
        /// </summary>
        public RightType ObjectBusinessKindRightType
        {
            get
            {
                return this.IsSystem == 1 ? RightType.Read : RightType.Write;
            }
        }

        /// <summary>
        ///  Propriété destinée au binding.
        /// </summary>
        public RightType ObjectBusinessKindAspectRightType
        {
            get
            {
                return this.GeometryType == GeometryType.Polygon || this.GeometryType == GeometryType.Line || this.GeometryType == GeometryType.Rectangle ||
                    this.GeometryType == GeometryType.Grid || this.GeometryType == GeometryType.Ellipse || this.GeometryType == GeometryType.Circle ? RightType.Write : RightType.Read;
            }
        }

        /// <summary>
        ///  Propriété statique destinée au binding.
        /// </summary>
        public static RightType AspectRightType
        {
            get
            {
                return FunctionManager.Instance.GetFunction("152").RightType;
            }
        }

        [DependOn("Aspect.AspectPoint.ImageId")]
        public Image Image
        {
            get
            {
                if (this.Aspect != null && this.Aspect.AspectPoint != null)
                {
                    return (Module as InputSheetBusinessKindModule).ImageDataProvider.KeyToImage(this.Aspect.AspectPoint.ImageId);
                }
                return null;
            }
        }

        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityInstanceProperty<ObjectBusinessKind, ObjectBusinessKindView> ObjectBusinessKindViewInstance =
            new EntityInstanceProperty<ObjectBusinessKind, ObjectBusinessKindView>();

        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public Guid Id
        {
            get
            {
                return this.GetValue(IdProperty);
            }
            set
            {
                this.SetValue(IdProperty, value);
            }
        }

        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityValueProperty<ObjectBusinessKind, ObjectBusinessKindView, Guid> IdProperty =
            new EntityValueProperty<ObjectBusinessKind, ObjectBusinessKindView, Guid>("Id");

        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public AspectView Aspect
        {
            get
            {
                return this.GetValue(AspectProperty);
            }
        }

        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityReferenceProperty<ObjectBusinessKind, ObjectBusinessKindView, Aspect, AspectView> AspectProperty =
            new EntityReferenceProperty<ObjectBusinessKind, ObjectBusinessKindView, Aspect, AspectView>("Aspect");

        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public ObjectKind ObjectKind
        {
            get
            {
                return this.GetValue(ObjectKindProperty);
            }
            set
            {
                this.SetValue(ObjectKindProperty, value);
            }
        }

        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityValueProperty<ObjectBusinessKind, ObjectBusinessKindView, ObjectKind> ObjectKindProperty =
            new EntityValueProperty<ObjectBusinessKind, ObjectBusinessKindView, ObjectKind>("ObjectKind");

        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public String ResourceId
        {
            get
            {
                return this.GetValue(ResourceIdProperty);
            }
            set
            {
                this.SetValue(ResourceIdProperty, value);
            }
        }

        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityValueProperty<ObjectBusinessKind, ObjectBusinessKindView, String> ResourceIdProperty =
            new EntityValueProperty<ObjectBusinessKind, ObjectBusinessKindView, String>("ResourceId");

        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public String Name
        {
            get
            {
                return this.GetValue(NameProperty);
            }
            set
            {
                this.SetValue(NameProperty, value);
            }
        }

        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityValueProperty<ObjectBusinessKind, ObjectBusinessKindView, String> NameProperty =
            new EntityValueProperty<ObjectBusinessKind, ObjectBusinessKindView, String>("Name");

        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public GeometryType GeometryType
        {
            get
            {
                return this.GetValue(GeometryTypeProperty);
            }
            set
            {
                this.SetValue(GeometryTypeProperty, value);
            }
        }

        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityValueProperty<ObjectBusinessKind, ObjectBusinessKindView, GeometryType> GeometryTypeProperty =
            new EntityValueProperty<ObjectBusinessKind, ObjectBusinessKindView, GeometryType>("GeometryType");

        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public Boolean? OpenModalAfterCreated
        {
            get
            {
                return this.GetValue(OpenModalAfterCreatedProperty);
            }
            set
            {
                this.SetValue(OpenModalAfterCreatedProperty, value);
            }
        }

        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityValueProperty<ObjectBusinessKind, ObjectBusinessKindView, Boolean?> OpenModalAfterCreatedProperty =
            new EntityValueProperty<ObjectBusinessKind, ObjectBusinessKindView, Boolean?>("OpenModalAfterCreated");

        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public String Icon
        {
            get
            {
                return this.GetValue(IconProperty);
            }
            set
            {
                this.SetValue(IconProperty, value);
            }
        }

        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityValueProperty<ObjectBusinessKind, ObjectBusinessKindView, String> IconProperty =
            new EntityValueProperty<ObjectBusinessKind, ObjectBusinessKindView, String>("Icon");

        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public Boolean? IsDefault
        {
            get
            {
                return this.GetValue(IsDefaultProperty);
            }
            set
            {
                this.SetValue(IsDefaultProperty, value);
            }
        }

        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityValueProperty<ObjectBusinessKind, ObjectBusinessKindView, Boolean?> IsDefaultProperty =
            new EntityValueProperty<ObjectBusinessKind, ObjectBusinessKindView, Boolean?>("IsDefault");

        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public Int32? DisplayOrder
        {
            get
            {
                return this.GetValue(DisplayOrderProperty);
            }
            set
            {
                this.SetValue(DisplayOrderProperty, value);
            }
        }

        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityValueProperty<ObjectBusinessKind, ObjectBusinessKindView, Int32?> DisplayOrderProperty =
            new EntityValueProperty<ObjectBusinessKind, ObjectBusinessKindView, Int32?>("DisplayOrder");

        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public Boolean? Visible
        {
            get
            {
                return this.GetValue(VisibleProperty);
            }
            set
            {
                this.SetValue(VisibleProperty, value);
            }
        }

        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityValueProperty<ObjectBusinessKind, ObjectBusinessKindView, Boolean?> VisibleProperty =
            new EntityValueProperty<ObjectBusinessKind, ObjectBusinessKindView, Boolean?>("Visible");

        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public Int32? DomainId
        {
            get
            {
                return this.GetValue(DomainIdProperty);
            }
            set
            {
                this.SetValue(DomainIdProperty, value);
            }
        }

        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityValueProperty<ObjectBusinessKind, ObjectBusinessKindView, Int32?> DomainIdProperty =
            new EntityValueProperty<ObjectBusinessKind, ObjectBusinessKindView, Int32?>("DomainId");

        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public Int16? IsSystem
        {
            get
            {
                return this.GetValue(IsSystemProperty);
            }
            set
            {
                this.SetValue(IsSystemProperty, value);
            }
        }

        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityValueProperty<ObjectBusinessKind, ObjectBusinessKindView, Int16?> IsSystemProperty =
            new EntityValueProperty<ObjectBusinessKind, ObjectBusinessKindView, Int16?>("IsSystem");

        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public Guid? ParentObjectBusinessKindId
        {
            get
            {
                return this.GetValue(ParentObjectBusinessKindIdProperty);
            }
            set
            {
                this.SetValue(ParentObjectBusinessKindIdProperty, value);
            }
        }

        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityValueProperty<ObjectBusinessKind, ObjectBusinessKindView, Guid?> ParentObjectBusinessKindIdProperty =
            new EntityValueProperty<ObjectBusinessKind, ObjectBusinessKindView, Guid?>("ParentObjectBusinessKindId");

        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public Guid? AssociatedExclusionCauseId
        {
            get
            {
                return this.GetValue(AssociatedExclusionCauseIdProperty);
            }
            set
            {
                this.SetValue(AssociatedExclusionCauseIdProperty, value);
            }
        }

        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityValueProperty<ObjectBusinessKind, ObjectBusinessKindView, Guid?> AssociatedExclusionCauseIdProperty =
            new EntityValueProperty<ObjectBusinessKind, ObjectBusinessKindView, Guid?>("AssociatedExclusionCauseId");
    }
}
