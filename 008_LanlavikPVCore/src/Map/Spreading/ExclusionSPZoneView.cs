namespace Lanlavik.PV.Core.Map.Spreading
{
    using System.CodeDom.Compiler;

    using Lanlavik.ComponentModel;
    using Lanlavik.IC.Core;
    using Lanlavik.IC.Common.Linq;
    using Lanlavik.PV.Common.Map;
    using Lanlavik.PV.Common.Map.Spreading;
    using Lanlavik.PV.Core.Map.UIMapForm;
    using Lanlavik.PV.Core.Third.Farm;
    using Lanlavik.Windows.Data;
    using Lanlavik.Windows.Data.PropertyDescription;
    using Lanlavik.PV.Common.Third.Farm;
    using Lanlavik.PV.Common.Map.Config.Sheet;

    /// <summary>
    /// Représente la vue d'une entité de type <see cref="ExclusionSPZone"/>
    /// </summary>
    public class ExclusionSPZoneView : EntityViewBase<ExclusionSPZone>, IMapObjectView
    {
        #region Constructeur

        /// <summary>
        /// Constructeur de la classe <see cref="ExclusionSPZoneView"/>
        /// </summary>
        public ExclusionSPZoneView()
        {
            IsVisibleInMaster = true;
        }

        #endregion

        #region Accesseurs

        /// <summary>
        /// Obtient la référence du geoObject saisi à l'aide des outils de cartographie
        /// </summary>
        private GeoObject GetGeoObjectRef()
        {
            //on récupère la référence au GeoObject grâce au ToolManager
            InputExclusionSPZoneModule module = (InputExclusionSPZoneModule)this.Module;

            //la méthode GetGeometryRef du gestionnaire de cartes (ToolManager) retourne la référence sur le GeoObject
            return module.ToolManager.IO.GetGeometryRef(module.MapCategorySheetView.SheetId, MapObjectId);
        }
        #endregion

        #region Implémentation de l'interface IMapObjectView

        /// <summary>
        /// Obtient ou définit l'identifiant de l'objet cartographique au sein de l'entité
        /// </summary>
        public System.Guid MapObjectIdOnEntity
        {
            get
            {
                return base.Entity.MapObjectId;
            }
            set
            {
                base.Entity.MapObjectId = value;
            }
        }

        /// <summary>
        /// Définit la surface
        /// </summary>
        /// <param name="surface">Surface (contrainte unitaire SE)</param>
        /// <param name="updateMode">Type de mise à jour (Manuelle ou automatique)</param>
        public void SetSurface(double? surface, UpdateInputMode updateMode)
        {
            //Aucun traitement supplémentaire à réaliser pour le moment
        }

        /// <summary>
        /// Définit la longueur
        /// </summary>
        /// <param name="length">Longueur (contrainte unitaire SE)</param>
        /// <param name="updateMode">Type de mise à jour (Manuelle ou automatique)</param>
        public void SetLength(double? length, UpdateInputMode updateMode)
        {
            //Aucun traitement supplémentaire à réaliser pour le moment
        }

        #endregion

        #region Propriétés cartographiques communes pour les Vues associées à un objet cartographique
        
        /// <summary>
        /// Obtient le libellé utilisé pour le titre de la fenêtre contenant le formulaire
        /// </summary>
        public string TitleImage
        {
            get
            {
                return this.LabelObjectKind;
            }
        }

        /// <summary>
        /// Obtient le libellé utilisé pour l'affichage dans la barre de status ou dans la labelle colonne de ligne de synthèse
        /// </summary>
        public string StatusBarLabel
        {
            get
            {
                return this.LabelObjectKind;
            }
        }

        /// <summary>
        /// Est ce que l'entité est visible dans la grille maître ou le mode poignée (Pas actuellement utilisé par les SE)
        /// </summary>
        public bool IsVisibleInMaster { get; set; }

        /// <summary>
        /// Récupération de la composante surfacique de l'objet cartographique
        /// </summary>
        public decimal SurfaceForLegend
        {
            get
            {
                //On transforme la surface en m² en se basant sur la contrainte unitaire
                InputExclusionSPZoneModule module = (InputExclusionSPZoneModule)this.Module;

                //Si la contrainte unitaire existe, on peut faire le calcul
                if (module.SurfaceLookupUnit != null && module.SurfaceLookupUnit.Conversion != 0.0M)
                {
                    return this.Area / module.SurfaceLookupUnit.Conversion;
                }
                //Sinon, on retourne une valeur nulle
                else
                {
                    return 0.0M;
                }
            }
        }

        /// <summary>
        /// Récupération de la composante linéaire de l'objet cartographique
        /// </summary>
        public decimal Length
        {
            get
            {
                return (decimal)this.LengthD;
            }
        }

        /// <summary>
        /// Récupération de la composante surface de l'objet cartographique
        /// </summary>
        public decimal Area
        {
            get
            {
                return (decimal)this.AreaD;
            }
        }

        /// <summary>
        /// Récupération de la Longueur (en double) de l'objet cartographique
        /// </summary>
        public double LengthD
        {
            get
            {
                GeoObject geoObject = this.GetGeoObjectRef();
                if (geoObject != null)
                {
                    return geoObject.Geometry.Length();
                }
                return 0;
            }
        }

        /// <summary>
        /// Récupération de la Surface (en double) de l'objet cartographique
        /// </summary>
        public double AreaD
        {
            get
            {
                GeoObject geoObject = this.GetGeoObjectRef();
                if (geoObject != null)
                {
                    return geoObject.Geometry.Area();
                }
                return 0;
            }
        }

        /// <summary>
        /// Obtient le type métier associé à l'objet cartographique
        /// </summary>
        /// <returns>
        /// Le type métier pour l'objet cartographique demandé
        /// </returns>
        private ObjectBusinessKind GetObjectBusinessKind()
        {
            return ((IObjectProvider)this.Module).InstanceFor<ObjectBusinessKindDataProvider>(ObjectBusinessKindDataProvider.Description).Content[this.ObjectBusinessKindId];
        }

        /// <summary>
        /// Obtient le type métier associé à l'objet cartographique
        /// </summary>
        public ObjectBusinessKind ObjectBusinessKind
        {
            get
            {
                return this.GetObjectBusinessKind();
            }
        }

        /// <summary>
        /// Obtient le type de l'objet cartographique
        /// </summary>
        public ObjectKind ObjectKind
        {
            get
            {
                return this.GetObjectBusinessKind().ObjectKind;
            }
        }

        /// <summary>
        /// Obtient le libellé de la nature de l'objet cartographique utilisé pour l'enregistrement des logs
        /// </summary>
        public string LabelObjectKind
        {
            get
            {
                return this.GetObjectBusinessKind().Name;
            }
        }

        /// <summary>
        /// Détermine si l'objet cartographique peut être désélectionné
        /// </summary>
        public bool IsCancelableSelected { get; set; }

        /// <summary>
        /// Est-il préférable de tracer la cartographie d'un type métier associé à un objet cartographique (Sky converteur à activer) 
        /// Cette trace peut être utile dans certain cas pour savoir si l'utilisateur a fait des opérations particulières lors de la manipulation de l'objet
        /// (Par exemple : suppression des sommets en non utilisation classique des fonctions tent pour SE de type Traitement/Lisière...)
        /// </summary>
        public bool IsTrace
        {
            get
            {
                return false;
            }
            set
            {
            }
        }

        /// <summary>
        /// Récupérer l'entité globale du ferme liée à cette entité de l'utilisation SE.
        /// </summary>
        private LookupFarm GetFarm()
        {
            var provider = ((IObjectProvider)this.Module).InstanceFor<LookupFarmDataProvider>(LookupFarmDataProvider.Description);
            return provider.GetEntity(this.FarmId);
        }

        /// <summary>
        /// Récupérer le nom du ferme.
        /// </summary>
        public string Farm
        {
            get
            {
                return GetFarm().Name;
            }
        }

        /// <summary>
        /// Récupérer l'entité de Cause d'exclusion à partir du Id de l'entité courante.
        /// </summary>
        private Common.Map.Spreading.ExclusionCause ExclusionCause
        {
            get
            {
                var provider = ((IObjectProvider)this.Module).InstanceFor<ExclusionCauseDataProvider>(ExclusionCauseDataProvider.Description);
                provider.Load(this.ExclusionCauseId.Yield());
                return provider.Content[this.ExclusionCauseId];
            }
        }

        /// <summary>
        /// Récupérer le type business de l'entité de Cause d'exclusion.
        /// </summary>
        private ObjectBusinessKind ExclusionCauseKind
        {
            get
            {
                return ((IObjectProvider)this.Module).InstanceFor<ObjectBusinessKindDataProvider>(ObjectBusinessKindDataProvider.Description).Content[this.ExclusionCause.ObjectBusinessKindId];
            }
        }

        /// <summary>
        /// Récupérer le nom de la nature de l'entité de Cause d'exclusion.
        /// </summary>
        public string LabelCauseKind
        {
            get
            {
                return ExclusionCauseKind.Name;
            }
        }
        #endregion

        #region Propriétés de l'entité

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
        public System.Guid ExclusionCauseId
        {
            get
            {
                return base.GetValue<System.Guid>(ExclusionCauseIdProperty);
            }
            set
            {
                base.SetValue<System.Guid>(ExclusionCauseIdProperty, value);
            }
        }

        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public System.Guid FarmId
        {
            get
            {
                return base.GetValue<System.Guid>(FarmIdProperty);
            }
            set
            {
                base.SetValue<System.Guid>(FarmIdProperty, value);
            }
        }

        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public System.Guid MapObjectId
        {
            get
            {
                return base.GetValue<System.Guid>(MapObjectIdProperty);
            }
            set
            {
                base.SetValue<System.Guid>(MapObjectIdProperty, value);
            }
        }

        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public System.Guid ObjectBusinessKindId
        {
            get
            {
                return base.GetValue<System.Guid>(ObjectBusinessKindIdProperty);
            }
            set
            {
                base.SetValue<System.Guid>(ObjectBusinessKindIdProperty, value);
            }
        }

        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public System.Guid SPEKindId
        {
            get
            {
                return base.GetValue<System.Guid>(SPEKindIdProperty);
            }
            set
            {
                base.SetValue<System.Guid>(SPEKindIdProperty, value);
            }
        }

        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public double? Distance
        {
            get
            {
                return base.GetValue<double?>(DistanceProperty);
            }
            set
            {
                base.SetValue<double?>(DistanceProperty, value);
            }
        }

        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public bool? MapEditer
        {
            get
            {
                return base.GetValue<bool?>(MapEditerProperty);
            }
            set
            {
                base.SetValue<bool?>(MapEditerProperty, value);
            }
        }

        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityInstanceProperty<ExclusionSPZone, ExclusionSPZoneView> ExclusionSPZoneViewInstance = new EntityInstanceProperty<ExclusionSPZone, ExclusionSPZoneView>();

        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityValueProperty<ExclusionSPZone, ExclusionSPZoneView, System.Guid> IdProperty = new EntityValueProperty<ExclusionSPZone, ExclusionSPZoneView, System.Guid>("Id");

        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityValueProperty<ExclusionSPZone, ExclusionSPZoneView, System.Guid> ExclusionCauseIdProperty = new EntityValueProperty<ExclusionSPZone, ExclusionSPZoneView, System.Guid>("ExclusionCauseId");

        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityValueProperty<ExclusionSPZone, ExclusionSPZoneView, System.Guid> FarmIdProperty = new EntityValueProperty<ExclusionSPZone, ExclusionSPZoneView, System.Guid>("FarmId");

        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityValueProperty<ExclusionSPZone, ExclusionSPZoneView, System.Guid> MapObjectIdProperty = new EntityValueProperty<ExclusionSPZone, ExclusionSPZoneView, System.Guid>("MapObjectId");

        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityValueProperty<ExclusionSPZone, ExclusionSPZoneView, System.Guid> ObjectBusinessKindIdProperty = new EntityValueProperty<ExclusionSPZone, ExclusionSPZoneView, System.Guid>("ObjectBusinessKindId");

        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityValueProperty<ExclusionSPZone, ExclusionSPZoneView, System.Guid> SPEKindIdProperty = new EntityValueProperty<ExclusionSPZone, ExclusionSPZoneView, System.Guid>("SPEKindId");

        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityValueProperty<ExclusionSPZone, ExclusionSPZoneView, double?> DistanceProperty = new EntityValueProperty<ExclusionSPZone, ExclusionSPZoneView, double?>("Distance");

        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityValueProperty<ExclusionSPZone, ExclusionSPZoneView, bool?> MapEditerProperty = new EntityValueProperty<ExclusionSPZone, ExclusionSPZoneView, bool?>("MapEditer");

        #endregion
    }
}
