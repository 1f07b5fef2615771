using Lanlavik.ComponentModel;
using Lanlavik.IC.Common.Linq;
using Lanlavik.IC.Core;
using Lanlavik.Data;
using Lanlavik.PV.Common.Lookup;
using Lanlavik.PV.Common.Map.Config.Sheet;
using Lanlavik.PV.Common.Parcels;
using Lanlavik.PV.Common.Third.Farm;
using Lanlavik.PV.Core.List.Unit;
using Lanlavik.PV.Core.Map.Config.Sheet;
using Lanlavik.PV.Core.Map.Spreading;
using Lanlavik.PV.Core.Map.UIMapForm;
using Lanlavik.PV.Core.Parcels.Plot;
using Lanlavik.PV.Core.Third.Farm;
using Lanlavik.PV.Core.UIManager;
using Lanlavik.PV.Common.Map.Spreading;
using Lanlavik.Windows;
using Lanlavik.Windows.Data;
using Lanlavik.Windows.Data.PropertyDescription;
using System;
using Lanlavik.PV.Common.Map.Znt;
using Lanlavik.PV.Core.UIEntityForm;

namespace Lanlavik.PV.Core.Map.Znt
{
    public class ExclusionZntZoneView : EntityViewBase<ExclusionZntZone>, IMapObjectView
    {
        [System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityInstanceProperty<ExclusionZntZone, ExclusionZntZoneView> ExclusionZntZoneViewInstance = new EntityInstanceProperty<ExclusionZntZone, ExclusionZntZoneView>();
        [System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityValueProperty<ExclusionZntZone, ExclusionZntZoneView, System.Guid> IdProperty = new EntityValueProperty<ExclusionZntZone, ExclusionZntZoneView, System.Guid>("Id");
        [System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityValueProperty<ExclusionZntZone, ExclusionZntZoneView, System.Guid> MapObjectIdProperty = new EntityValueProperty<ExclusionZntZone, ExclusionZntZoneView, System.Guid>("MapObjectId");
        [System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityValueProperty<ExclusionZntZone, ExclusionZntZoneView, System.Guid> ObjectBusinessKindIdProperty = new EntityValueProperty<ExclusionZntZone, ExclusionZntZoneView, System.Guid>("ObjectBusinessKindId");
        [System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityValueProperty<ExclusionZntZone, ExclusionZntZoneView, System.Guid> ZntKindIdProperty = new EntityValueProperty<ExclusionZntZone, ExclusionZntZoneView, System.Guid>("ZntKindId");
        [System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityValueProperty<ExclusionZntZone, ExclusionZntZoneView, System.Guid> ExclusionCauseIdProperty = new EntityValueProperty<ExclusionZntZone, ExclusionZntZoneView, System.Guid>("ExclusionCauseId");
        [System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityValueProperty<ExclusionZntZone, ExclusionZntZoneView, System.Guid> FarmIdProperty = new EntityValueProperty<ExclusionZntZone, ExclusionZntZoneView, System.Guid>("FarmId");
        [System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityValueProperty<ExclusionZntZone, ExclusionZntZoneView, bool?> MapEditerProperty = new EntityValueProperty<ExclusionZntZone, ExclusionZntZoneView, bool?>("MapEditer");

        // Champs non related Dtm
        public bool IsVisibleInMaster { get; set; }

        public ExclusionZntZoneView()
            : base()
        {
            IsVisibleInMaster = true;
        }

        public System.Guid MapObjectIdOnEntity
        {
            get
            {
                return Entity.MapObjectId;
            }
            set
            {
                Entity.MapObjectId = value;
            }
        }

        public string TitleImage { get { return this.LabelObjectKind; } }

        public string StatusBarLabel { get { return this.LabelObjectKind; } }

        #region PV.Core.Map.UIMapForm.IMapObjectView

        public bool IsTrace { get { return false; } set { } }

        public decimal SurfaceForLegend
        {
            get
            {
                InputExclusionZntZoneModule module = (InputExclusionZntZoneModule)this.Module;
                if (module.SurfaceLookupUnit != null && module.SurfaceLookupUnit.Conversion != 0.0m)
                {
                    return this.Area / module.SurfaceLookupUnit.Conversion;
                }
                return 0.0m;
            }
        }

        public decimal Length
        {
            get { return (decimal)this.LengthD; }
        }

        public decimal Area
        {
            get { return (decimal)this.AreaD; }
        }

        public double LengthD
        {
            get
            {
                GeometryRef geometryRef = GetGeoObjectRef();
                return geometryRef != null ? geometryRef.Geometry.Length() : 0.0;
            }
        }

        public double AreaD
        {
            get
            {
                GeometryRef geometryRef = GetGeoObjectRef();
                return geometryRef != null ? geometryRef.Geometry.Area() : 0.0;
            }
        }

        public ObjectBusinessKind ObjectBusinessKind
        {
            get { return GetObjectBusinessKind(); }
        }

        public string LabelObjectKind { get { return GetObjectBusinessKind().Name; } }

        private ObjectBusinessKind GetObjectBusinessKind()
        {
            // Le provider permet de ramener l'objet en mémoire (le résultat fournit dans MapObjectBase est celui d'un autre module) ils sont lié par le MapObjectId
            // MapObjectBase does not contain an entity with ObjectBusinessKindId
            return Module.InstanceFor(ObjectBusinessKindDataProvider.Description).Content[ObjectBusinessKindId];
        }

        public bool IsCancelableSelected { get; set; }


        #endregion

        #region Getters hors contrat

        private GeometryRef GetGeoObjectRef()
        {
            InputExclusionZntZoneModule module = (InputExclusionZntZoneModule)this.Module;
            return module.MapEngine.Content.Map.Sheets.Get(module.MapCategorySheetView.SheetId).Get(this.MapObjectId);
        }

        private LookupFarm GetFarm()
        {
            return Module.InstanceFor(LookupFarmDataProvider.Description).GetEntity(this.FarmId);
        }

        #endregion

        /// <summary> 
        /// Retourne le nom de l'exploitation
        /// </summary>
        public string Farm { get { return GetFarm().Name; } }

        /// <summary> 
        /// Retourne le motif d'exclusion
        /// </summary>
        private ExclusionCause ExclusionCause
        {
            get
            {
                ExclusionCauseDataProvider dataProvider = Module.InstanceFor(ExclusionCauseDataProvider.Description);
                dataProvider.Load(this.ExclusionCauseId.Yield());
                return dataProvider.Content[this.ExclusionCauseId];
            }
        }

        /// <summary>
        /// Retourne le genre d'objet de l'ExclusionCause
        /// </summary>
        private ObjectBusinessKind ExclusionCauseKind
        {
            get { return Module.InstanceFor(ObjectBusinessKindDataProvider.Description).Content[this.ExclusionCause.ObjectBusinessKindId]; }
        }

        /// <summary> 
        /// Permet de formater le libellé associé à l'ExclusionCauseKind
        /// </summary>
        public string LabelCauseKind { get { return ExclusionCauseKind.Name; } }

        /// <summary>
        /// Permet de retourner la distance du ZNT
        /// </summary>
        public double Distance
        {
            get
            {
                ZntKindDataProvider dataProvider = Module.InstanceFor(ZntKindDataProvider.Description);
                return (double)dataProvider.Content[this.ZntKindId].Distance;
            }
        }

        /// <summary>
        /// La modification de la longueur n'est pas supportée
        /// </summary>
        /// <param name="length"></param>
        public void SetLength(double? length, UpdateInputMode updateMode)
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// La modification de la superficie n'est pas supportée
        /// </summary>
        /// <param name="surface"></param>
        public void SetSurface(double? surface, UpdateInputMode updateMode)
        {
            throw new NotSupportedException();
        }

        [System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public System.Guid Id
        {
            get {
                    return GetValue<System.Guid>(IdProperty);
            }
            set {
                    SetValue<System.Guid>(IdProperty, value);
            }
        }

        [System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public System.Guid MapObjectId
        {
            get {
                    return GetValue<System.Guid>(MapObjectIdProperty);
            }
            set {
                    SetValue<System.Guid>(MapObjectIdProperty, value);
            }
        }

        [System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public System.Guid ObjectBusinessKindId
        {
            get {
                    return GetValue<System.Guid>(ObjectBusinessKindIdProperty);
            }
            set {
                    SetValue<System.Guid>(ObjectBusinessKindIdProperty, value);
            }
        }

        [System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public System.Guid ZntKindId
        {
            get {
                    return GetValue<System.Guid>(ZntKindIdProperty);
            }
            set {
                    SetValue<System.Guid>(ZntKindIdProperty, value);
            }
        }

        [System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public System.Guid ExclusionCauseId
        {
            get {
                    return GetValue<System.Guid>(ExclusionCauseIdProperty);
            }
            set {
                    SetValue<System.Guid>(ExclusionCauseIdProperty, value);
            }
        }

        [System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public System.Guid FarmId
        {
            get {
                    return GetValue<System.Guid>(FarmIdProperty);
            }
            set {
                    SetValue<System.Guid>(FarmIdProperty, value);
            }
        }

        [System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public System.Nullable<bool> MapEditer
        {
            get {
                    return GetValue<System.Nullable<bool>>(MapEditerProperty);
            }
            set {
                    SetValue<System.Nullable<bool>>(MapEditerProperty, value);
            }
        }
    }
}
