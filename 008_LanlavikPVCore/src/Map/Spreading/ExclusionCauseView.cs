using System;
using System.CodeDom.Compiler;
using Lanlavik.ComponentModel;
using Lanlavik.Windows.Data.PropertyDescription;
using Lanlavik.Windows.Data;
using Lanlavik.PV.Common.Map.Spreading;
using Lanlavik.PV.Common.Right;
using Lanlavik.PV.Common.Map;
using Lanlavik.Windows.Rights;
using Lanlavik.Rights;
using Lanlavik.PV.Core.Map.UIMapForm;
using Lanlavik.PV.Core.Map.Spreading;
using Lanlavik.PV.Common.Map.Config.Sheet;


namespace Lanlavik.PV.Core.Map.Spreading
{
    public class ExclusionCauseView : EntityViewBase<ExclusionCause>, IMapObjectView
    {
        public ExclusionCauseView()
        {
            IsVisibleInMaster = true;
        }

        private Lanlavik.IC.Core.GeoObject GetGeoObjectRef()
        {
            InputExclusionCauseModule module = (InputExclusionCauseModule)Module;
            return module.ToolManager.IO.GetGeometryRef(module.MapCategorySheetView.SheetId, 
                                                        MapObjectId);
        }

        #region Implémentation de l'interface IMapObjectView

        public Guid MapObjectIdOnEntity
        {
            get { return Entity.MapObjectId; }
            set { Entity.MapObjectId = value; }
        }

        public void SetSurface(double? surface, UpdateInputMode updateMode)
        { /* rien a faire*/ }

        public void SetLength(double? length, UpdateInputMode updateMode)
        { /* rien a faire*/ }

        public string TitleImage
        {
            get
            {
                return LabelObjectKind;
            }
        }
        
        public string StatusBarLabel
        {
            get { return Name; }
        }

        public bool IsVisibleInMaster
        { get; set; }

        /// <summary>
        /// Valeur de la superficie calculée pour l'affichage dans les tables faisant aparaitre la superficie.
        /// Cette valeur est calculée selon l'unité paramétrée dans la Fiche
        /// </summary>
        public decimal SurfaceForLegend
        {
            get
            {
                InputExclusionCauseModule module = (InputExclusionCauseModule)Module;
                if (module.SurfaceLookupUnit != null && module.SurfaceLookupUnit.Conversion != 0.0M)
                    return (Area / module.SurfaceLookupUnit.Conversion);
                else
                    return 0.0M;
            }
        }

        /// <summary>
        /// Longueur de l'objet au format décimal.
        /// </summary>
        /// <remarks>Utilisable en binding.</remarks>
        public decimal Length
        {
            get { return (decimal)LengthD; }
        }

        /// <summary>
        /// Surface de l'objet au format décimal.
        /// </summary>
        /// <remarks>Utilisable en binding.</remarks>
        public decimal Area
        {
            get { return (decimal)AreaD; }
        }

        /// <summary>
        /// Recupere la longueur de l'objet au format double.
        /// </summary>
        public double LengthD
        {
            get
            {
                Lanlavik.IC.Core.GeoObject geoObject = GetGeoObjectRef();
                return geoObject == null ? 0 : geoObject.Geometry.Length();
            }
        }

        /// <summary>
        /// Recupere la surface de l'objet au format double. Soit la surface d'un polygone.
        /// </summary>
        public double AreaD
        {
            get 
            {
                Lanlavik.IC.Core.GeoObject geoObject = GetGeoObjectRef();
                return geoObject == null ? 0 : geoObject.Geometry.Area(); 
            }
        }

        /// <summary>
        /// Recupere l'emplacement dans la carte (centre de gravité). Soit la position d'un point, soit le centre d'une géométrie.
        /// </summary>
        public Lanlavik.IC.Common.Point2d Position
        {
            get
            {
                if (GetGeoObjectRef() == null)
                    return new Lanlavik.IC.Common.Point2d();

                Lanlavik.IC.Core.Geometries.GeometryBase geo = GetGeoObjectRef().Geometry;
                Lanlavik.IC.Core.Geometries.Point point = geo as Lanlavik.IC.Core.Geometries.Point;
                var centroid = point == null ? geo.Geometry.Centroid : null;
                Lanlavik.IC.Common.Point2d position = centroid == null ? point.Position
                    : new Lanlavik.IC.Common.Point2d(centroid.X, centroid.Y);

                using (var projTransform = new Lanlavik.IC.Projections.TransformationCache())
                {
                    return projTransform.Get(geo.SrsId, "EPSG:4326")
                        .Forward(position);
                }
            }
        }

        public ObjectBusinessKind ObjectBusinessKind
        {
            get { return GetObjectBusinessKind(); }
        }

        public ObjectKind ObjectKind
        {
            get { return GetObjectBusinessKind().ObjectKind; }
        }

        private ObjectBusinessKind GetObjectBusinessKind()
        {
            return ((IObjectProvider)Module).InstanceFor<ObjectBusinessKindDataProvider>(ObjectBusinessKindDataProvider.Description)
                         .Content[ObjectBusinessKindId];
        }

        public string LabelObjectKind
        {
            get { return GetObjectBusinessKind().Name; }
        }

        public bool IsCancelableSelected
        { get; set; }

        public bool IsTrace
        {
            get { return false; }
            set { }
        }

        public bool IsPolygon
        {
            get { Lanlavik.IC.Core.GeoObject geoObject = GetGeoObjectRef(); return geoObject != null && geoObject.Geometry.GeometryType == Lanlavik.IC.Core.Geometries.GeometryType.Polygon; }
        }
        public bool IsLine
        {
            get { Lanlavik.IC.Core.GeoObject geoObject = GetGeoObjectRef(); return geoObject != null && geoObject.Geometry.GeometryType == Lanlavik.IC.Core.Geometries.GeometryType.Line; }
        }
        public bool IsPoint
        {
            get { Lanlavik.IC.Core.GeoObject geoObject = GetGeoObjectRef(); return geoObject != null && geoObject.Geometry.GeometryType == Lanlavik.IC.Core.Geometries.GeometryType.Point; }
        }

        #endregion

        #region Gestions des droits d'acces

        public RightType FarmGroupRightType
        {
            get
            {
                //Les groupes de la ferme ne sont pas accessibles si l'utilisateur est un groupe collectif ou est un conseiller externe qui n'est pas administrateur de la ferme.
                if (ExclusionCauseRule.FarmGroupEditable(FunctionManagerClientHelper.GetSolutionCustomerKind(), FunctionManagerClientHelper.GetUserThirdUserKind(FunctionManager.Instance))
                    && (Module as InputExclusionCauseModule).LookupActiveSheet.RightLinkLevel == RightLinkLevel.RelatedToCurrentFarm)
                {
                    if (!IsAdding)
                        return RightType.Show;
                    else
                        return RightType.Edit;
                }
                else
                    return RightType.Disable;
            }
        }

        #endregion

        #region Propriétés de l'entité

        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public Guid Id
        {
            get { return GetValue<Guid>(IdProperty); }
            set { SetValue<Guid>(IdProperty, value); }
        }

        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public string Name
        {
            get { return GetValue<string>(NameProperty); }
            set { SetValue<string>(NameProperty, value); }
        }

        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public string Comment
        {
            get { return GetValue<string>(CommentProperty); }
            set { SetValue<string>(CommentProperty, value); }
        }

        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public Guid FarmGroupId
        {
            get { return GetValue<Guid>(FarmGroupIdProperty); }
            set { SetValue<Guid>(FarmGroupIdProperty, value); }
        }

        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public Guid MapObjectId
        {
            get { return GetValue<Guid>(MapObjectIdProperty); }
            set { SetValue<Guid>(MapObjectIdProperty, value); }
        }

        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public Guid ObjectBusinessKindId
        {
            get { return GetValue<Guid>(ObjectBusinessKindIdProperty); }
            set { SetValue<Guid>(ObjectBusinessKindIdProperty, value); }
        }

        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public bool? MapEditer
        {
            get { return GetValue<bool?>(MapEditerProperty); }
            set { SetValue<bool?>(MapEditerProperty, value); }
        }

        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public string SourceId
        {
            get { return GetValue<string>(SourceIdProperty); }
            set { SetValue<string>(SourceIdProperty, value); }
        }

        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityInstanceProperty<ExclusionCause, ExclusionCauseView> ExclusionCauseViewInstance = new EntityInstanceProperty<ExclusionCause, ExclusionCauseView>();

        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityValueProperty<ExclusionCause, ExclusionCauseView, Guid> IdProperty = new EntityValueProperty<ExclusionCause, ExclusionCauseView, Guid>("Id");

        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityValueProperty<ExclusionCause, ExclusionCauseView, string> NameProperty = new EntityValueProperty<ExclusionCause, ExclusionCauseView, string>("Name");

        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityValueProperty<ExclusionCause, ExclusionCauseView, string> CommentProperty = new EntityValueProperty<ExclusionCause, ExclusionCauseView, string>("Comment");

        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityValueProperty<ExclusionCause, ExclusionCauseView, Guid> FarmGroupIdProperty = new EntityValueProperty<ExclusionCause, ExclusionCauseView, Guid>("FarmGroupId");

        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityValueProperty<ExclusionCause, ExclusionCauseView, Guid> MapObjectIdProperty = new EntityValueProperty<ExclusionCause, ExclusionCauseView, Guid>("MapObjectId");

        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityValueProperty<ExclusionCause, ExclusionCauseView, Guid> ObjectBusinessKindIdProperty = new EntityValueProperty<ExclusionCause, ExclusionCauseView, Guid>("ObjectBusinessKindId");

        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityValueProperty<ExclusionCause, ExclusionCauseView, bool?> MapEditerProperty = new EntityValueProperty<ExclusionCause, ExclusionCauseView, bool?>("MapEditer");

        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityValueProperty<ExclusionCause, ExclusionCauseView, string> SourceIdProperty = new EntityValueProperty<ExclusionCause, ExclusionCauseView, string>("SourceId");

        #endregion
    }
}
