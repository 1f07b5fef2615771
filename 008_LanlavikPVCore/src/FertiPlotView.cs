using Lanlavik.Data;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.Action;
using Lanlavik.PV.Common.Fertilizing;
using Lanlavik.PV.Common.List.Unit;
using Lanlavik.PV.Common.Location;
using Lanlavik.PV.Common.Lookup;
using Lanlavik.PV.Common.Map;
using Lanlavik.PV.Common.Map.Config.Sheet;
using Lanlavik.PV.Common.Parcels.Plot;
using Lanlavik.PV.Common.Parcels.Plot.Specification;
using Lanlavik.PV.Core.Action;
using Lanlavik.PV.Core.Action.InputAction;
using Lanlavik.PV.Core.Location;
using Lanlavik.PV.Core.Map;
using Lanlavik.PV.Core.Map.Spreading;
using Lanlavik.PV.Core.Map.UIMapForm;
using Lanlavik.PV.Core.Parcels;
using Lanlavik.PV.Core.Parcels.Plot;
using Lanlavik.PV.Core.Parcels.Plot.InputPlot;
using Lanlavik.PV.Core.Parcels.Plot.InputSpecification;
using Lanlavik.Progiciel.Data.PostalAddress;
using Lanlavik.Progiciel.Windows;
using Lanlavik.Rights;
using Lanlavik.Windows.Data;
using Lanlavik.Windows.Data.Internal;
using Lanlavik.Windows.Data.PropertyDescription;
using System;
using System.CodeDom.Compiler;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.Linq;
using System.Windows.Media;

namespace
Lanlavik.PV.Core.Fertilizing.InputFerti
{
    /// <summary>
    /// Représente l'onglet d'une parcelle de la synthèse de la fertilisation d'aprés la fiche de synthèse.
    /// </summary>
    /// <seealso cref="Lanlavik.Windows.Data.EntityViewBase{Lanlavik.PV.Common.Fertilizing.FertiPlot}" />
    /// <seealso cref="Lanlavik.PV.Core.Action.IActionSupportInfo" />
    /// <seealso cref="Lanlavik.PV.Core.Parcels.Plot.IEnvironmentPlotInfo" />
    /// <seealso cref="Lanlavik.PV.Core.Map.UIMapForm.IMapObjectView" />
    public class FertiPlotView
        : EntityViewBase<FertiPlot>, IActionSupportInfo, IEnvironmentPlotInfo, IMapObjectView
    {
        #region Fields

        /// <summary>
        /// The has ferti ceiling warning property
        /// </summary>
        public static readonly ViewValueProperty<FertiPlot, FertiPlotView, bool?> HasFertiCeilingWarningProperty =
            new ViewValueProperty<FertiPlot, FertiPlotView, bool?>("HasFertiCeilingWarning");

        /// <summary>
        /// The is cancelable selected property.
        /// </summary>
        public static readonly ViewValueProperty<FertiPlot, FertiPlotView, bool> IsCancelableSelectedProperty =
            new ViewValueProperty<FertiPlot, FertiPlotView, bool>("IsCancelableSelected");

        /// <summary>
        /// The property of common fields is visible
        /// </summary>
        public static readonly ViewValueProperty<FertiPlot, FertiPlotView, short> IsCommonFieldsVisibleProperty =
            new ViewValueProperty<FertiPlot, FertiPlotView, short>("IsCommonFieldsVisible");

        private Diagnosis _diagnosis;

        #endregion Fields

        #region Properties

        /// <summary>
        /// Gets or sets the plot identifier.
        /// </summary>
        /// <value>The plot identifier.</value>
        public Guid PlotId
        {
            get
            {
                return FertiPlotDescription.PlotId;
            }
            set
            {
                FertiPlotDescription.PlotId = value;
            }
        }

        /// <summary>
        /// Gets or sets the has ferti ceiling warning.
        /// </summary>
        /// <value>The has ferti ceiling warning.</value>
        public bool? HasFertiCeilingWarning
        {
            get
            {
                return GetValue<bool?>(HasFertiCeilingWarningProperty);
            }
            set
            {
                SetValue(HasFertiCeilingWarningProperty, value);
            }
        }

        /// <summary>
        /// Gets the ferti ceiling button icon.
        /// </summary>
        /// <value>The ferti ceiling button icon.</value>
        [DependOn("HasFertiCeilingWarning")]
        public ImageSource FertiCeilingButtonIcon
        {
            get
            {
                if (HasFertiCeilingWarning.HasValue)
                {
                    if (HasFertiCeilingWarning.Value)
                    {
                        return (ImageSource)Application.Current.FindResource("IconeAlerte2");
                    }
                }

                return (ImageSource)Application.Current.FindResource("IconeFertilisantAlerte");
            }
        }

        /// <summary>
        /// Gets the ferti ceiling tooltip.
        /// </summary>
        /// <value>The ferti ceiling tooltip.</value>
        [DependOn("HasFertiCeilingWarning")]
        public string FertiCeilingTooltip
        {
            get
            {
                if (HasFertiCeilingWarning.HasValue)
                {
                    if (HasFertiCeilingWarning.Value)
                    {
                        return ApplicationResources.Instance.GetString("Engine.Diagnosis.Fertilizing.Message.FieldExcedeedFertiCeiling");
                    }
                }

                return ApplicationResources.Instance.GetString("Core.Parcels.Plot.InputPlotForm.FertiCeiling");
            }
        }

        /// <summary>
        /// Gets the action parcel identifier.
        /// </summary>
        /// <value>The parcel identifier.</value>
        public Guid ActionPlotId
        {
            get
            {
                return Id;
            }
        }

        /// <summary>
        /// Gets the support identifier.
        /// </summary>
        /// <value>The support identifier.</value>
        public Guid SupportId
        {
            get
            {
                return FertiPlotDescription.PlotSupportId;
            }
        }

        /// <summary>
        /// Gets or sets the entity actions.
        /// </summary>
        /// <value>
        /// The entity actions.
        /// </value>
        public ActionCollection EntityActions
        {
            get
            {
                return Entity.Actions;
            }
            set
            {
                Entity.Actions = value;
            }
        }

        /// <summary>Obtient une valeur indiquant si un objet est sélectionnable.</summary>
        public bool IsSelectable
        {
            get
            {
                return true;
            }
        }

        /// <summary>
        /// Gets the support surface.
        /// </summary>
        /// <value>The support surface.</value>
        public decimal? SupportSurface
        {
            get
            {
                return FertiPlotDescription.Surface;
            }
        }

        /// <summary>
        /// Obtient ou définit une valeur indiquant si l'objet est en mode trace.
        /// </summary>
        /// <returns>Obtient ou définit un indicateur qui signale que l'objet est en mode trace</returns>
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

        /// <summary>Obtient ou définit une valeur indiquant si l'objet est visible dans la vue maitre.</summary>
        /// <returns>Obtient ou définit un indicateur qui signale que l'objet est visible dans la vue maitre</returns>
        public bool IsVisibleInMaster
        {
            get
            {
                return !(Module as InputFertiModule).IsMapMode || !GuidHelper.IsNullOrEmpty(MapObjectId);
            }
            set
            {
            }
        }

        /// <summary>
        /// Obtient ou définit un indicateur qui indique que l'objet est sélectionnable avec le bouton droit de la souris.
        /// </summary>
        /// <value>The is cancelable selected.</value>
        public bool IsCancelableSelected
        {
            get
            {
                return GetValue(IsCancelableSelectedProperty);
            }
            set
            {
                SetValue(IsCancelableSelectedProperty, value);
            }
        }

        /// <summary>Obtient ou définit l'identifiant de l'objet associé dans l'entité</summary>
        /// <value>The map object identifier on entity.</value>
        public Guid MapObjectIdOnEntity
        {
            get
            {
                return Entity.MapObjectId;
            }
            set
            {
            }
        }

        /// <summary>
        /// Gets the title image.
        /// </summary>
        /// <value>The title image.</value>
        [DependOn("PlotSurfaces.Surface")]
        [DependOn("FertiPlotDescription.CropId")]
        public string TitleImage
        {
            get
            {
                string result = FertiPlotDescription.Name;
                if (FertiPlotDescription.CropId.HasValue)
                {
                    result += " - " + FertiPlotDescription.CropName;
                }

                result += " - " + SurfaceAndUnit;
                return result;
            }
        }

        /// <summary>
        /// Gets the default unit of the plot.
        /// </summary>
        /// <value>The plot unit.</value>
        public LookupUnit PlotUnit
        {
            get
            {
                return (Module as InputFertiModule).PlotUnit;
            }
        }

        /// <summary>
        /// Gets the surface and unit.
        /// </summary>
        /// <value>The surface and unit.</value>
        [DependOn("PlotSurfaces.Surface")]
        public string SurfaceAndUnit
        {
            get
            {
                if (PlotUnit == null)
                {
                    return string.Format(CultureInfo.CurrentCulture, "{0:" + ((InputFertiModule)Module).SurfaceFormat + "}", PlotSurfaces.Surface);
                }

                return string.Format(CultureInfo.CurrentCulture, "{0:" + ((InputFertiModule)Module).SurfaceFormat + "}", PlotSurfaces.Surface) + " " + PlotUnit.Symbol;
            }
        }

        /// <summary>
        /// Gets the surface for legend.
        /// </summary>
        /// <value>The surface for legend.</value>
        public decimal SurfaceForLegend
        {
            get
            {
                return PlotSurfaces.Surface.Value;
            }
        }

        /// <summary>
        /// Gets the length.
        /// </summary>
        /// <value>The length.</value>
        public decimal Length
        {
            get
            {
                return 0;
            }
        }

        /// <summary>
        /// Gets the status bar display.
        /// </summary>
        /// <value>The status bar display.</value>
        [DependOn("FertiPlotDescription.Name")]
        public string StatusBarLabel
        {
            get
            {
                if (FertiPlotDescription == null)
                {
                    return string.Empty;
                }

                return FertiPlotDescription.Name;
            }
        }

        /// <summary>
        /// Obtient le code de la nature de l'objet
        /// </summary>
        /// <value>The object business kind.</value>
        public ObjectBusinessKind ObjectBusinessKind
        {
            get
            {
                if (!GuidHelper.IsNullOrEmpty(ObjectBusinessKindId))
                {
                    return Module.InstanceFor<ObjectBusinessKindDataProvider>(ObjectBusinessKindDataProvider.Description).Content[ObjectBusinessKindId];
                }

                if (!GuidHelper.IsNullOrEmpty(MapObjectId))
                {
                    LookupObjectBusinessKindFilter filter = new LookupObjectBusinessKindFilter { LoadingLevel = LoadingLevel.DisplayOnly, MapObjectId = MapObjectId };
                    LookupObjectBusinessKind objectBusinessKind = Module.InstanceFor<LookupObjectBusinessKindDataProvider>(LookupObjectBusinessKindDataProvider.Description).GetEntity(filter);

                    if (objectBusinessKind != null)
                    {
                        return Module.InstanceFor<ObjectBusinessKindDataProvider>(ObjectBusinessKindDataProvider.Description).Content[objectBusinessKind.Id];
                    }
                }

                return null;
            }
        }

        /// <summary>
        /// Obtient ou définit la validité de l'objet.
        /// </summary>
        /// <value><c>true</c> if this instance has geometry; otherwise, <c>false</c>.</value>
        /// <returns>Obtient ou définit un indicateur qui signale que l'objet a une géométrie valide</returns>
        public bool HasGeometry
        {
            get
            {
                if (MapObjectId == Guid.Empty)
                {
                    return false;
                }

                return true;
            }
        }

        /// <summary>
        /// Obtient le libellé de la nature de l'objet.
        /// </summary>
        /// <value>The label object kind.</value>
        public string LabelObjectKind
        {
            get
            {
                if (!HasGeometry)
                {
                    return string.Empty;
                }

                switch (FertiPlotDescription.PVPlotKind)
                {
                    case PVPlotKinds.Principal:
                        return ApplicationResources.Instance.GetString("Core.Map.UIMapForm.UIMapForm.MainField");
                    case PVPlotKinds.Secondary:
                        return ApplicationResources.Instance.GetString("Core.Map.UIMapForm.UIMapForm.SecondaryField");
                    default:
                        return string.Empty;
                }
            }
        }

        /// <summary>
        /// Gets a value indicating whether [are common fields visible].
        /// </summary>
        /// <value><c>true</c> if [are common fields visible]; otherwise, <c>false</c>.</value>
        public short IsCommonFieldsVisible
        {
            get
            {
                return GetValue(IsCommonFieldsVisibleProperty);
            }
            set
            {
                SetValue(IsCommonFieldsVisibleProperty, value);
            }
        }

        /// <summary>
        /// Gets the master main crop fields override right type.
        /// </summary>
        /// <value>The master main crop fields override right type.</value>
        [DependOn("IsCommonFieldsVisible")]
        public RightType MasterMainCropFieldsOverrideRightType
        {
            get
            {
                if (IsCommonFieldsVisible == 1)
                {
                    return RightType.Visible;
                }

                return RightType.Hidden;
            }
        }

        /// <summary>
        /// Obtient ou définit une valeur indiquant si les actions doivent être rechargées.
        /// </summary>
        /// <value>true if [actions reload needed]; otherwise, false.</value>
        public bool ActionsReloadNeeded
        {
            get;
            set;
        }

        /// <summary>Noms de spécifications du poste</summary>
        /// <value>The specification names.</value>
        [DependOn("PlotSpecifications[AnyItems].SpecificationId")]
        public string SpecificationNames
        {
            get
            {
                if (PlotSpecifications != null && PlotSpecifications.Count > 0)
                {
                    var filter = new LookupSpecificationFilter
                    {
                        IdsToLoad = new HashSet<Guid>(PlotSpecifications.Select(plotSpecification => plotSpecification.SpecificationId)),
                    };
                    var plotSpecificationsResult = Module.InstanceFor<LookupSpecificationDataProvider>(LookupSpecificationDataProvider.Description).GetEntities(filter);
                    if (CheckBusinessResult(plotSpecificationsResult))
                    {
                        return string.Join(";", plotSpecificationsResult.Value.OrderBy(item => item.Name).Select(item => item.Name));
                    }
                }

                return string.Empty;
            }
        }

        /// <summary>
        /// Obtient le droit de la double traçabilité
        /// </summary>
        public static RightType TracabilityValidationRightType
        {
            get
            {
                return RightType.Hidden;
            }
        }

        /// <summary>
        /// Gets the diagnosis icon.
        /// </summary>
        /// <value>
        /// The diagnosis icon.
        /// </value>
        public string DiagnosisIcon
        {
            get
            {
                if (Diagnosis == null)
                {
                    return null;
                }

                if (Diagnosis.Items.Count == 0)
                {
                    return "IconeAlerte1";
                }

                return Diagnosis.Items.First().IconId;
            }
        }

        /// <summary>
        /// Gets or sets the diagnosis.
        /// </summary>
        /// <value>
        /// The diagnosis.
        /// </value>
        public Diagnosis Diagnosis
        {
            get
            {
                return _diagnosis;
            }
            set
            {
                if (_diagnosis == value)
                {
                    return;
                }

                _diagnosis = value;
                RaisePropertyChanged("Diagnosis");
                RaisePropertyChanged("DiagnosisIcon");
            }
        }
        #endregion Properties

        #region Methods

        /// <summary>
        /// Définit la surface de l'objet (sans effet pour une parcelle de fertilisation).
        /// </summary>
        /// <param name="surface">The surface.</param>
        /// <param name="updateMode">The update mode.</param>
        public void SetSurface(double? surface, UpdateInputMode updateMode)
        {
        }

        /// <summary>
        /// Définit la longueur de l'objet (sans effet pour une parcelle de fertilisation).
        /// </summary>
        /// <param name="length">The length.</param>
        /// <param name="updateMode">The update mode.</param>
        public void SetLength(double? length, UpdateInputMode updateMode)
        {
        }

        /// <summary>
        /// Indique si la parcelle est en DOM/TOM
        /// </summary>
        /// <returns>Masqué si elle est en DOM/TOM, visible sinon</returns>
        public RightType DomTomRightType()
        {
            LocationDataProvider locationDataProvider = Module.InstanceFor<LocationDataProvider>(LocationDataProvider.AppDescription);
            BusinessResult businessResult;
            LocationFilter locationFilter = new LocationFilter { CityId = FertiPlotDescription.CityId, CustomFilter = new LocationPVFilter { DataKinds = Lanlavik.PV.Common.DataKinds.Shared } };
            bool isDomTomRight = PlotRule.IsDomTom(locationDataProvider.GetCity(locationFilter, out businessResult));
            if (isDomTomRight)
            {
                return RightType.Hidden;
            }

            return RightType.Visible;
        }

        void IActionSupportInfo.Refresh()
        {
            base.Refresh();
        }

        #endregion Methods

        #region Fields

        /// <summary>
        /// The id property
        /// </summary>
        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityValueProperty<FertiPlot, FertiPlotView, Guid> IdProperty =
            new EntityValueProperty<FertiPlot, FertiPlotView, Guid>("Id");

        /// <summary>
        /// The map object id property
        /// </summary>
        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityValueProperty<FertiPlot, FertiPlotView, Guid> MapObjectIdProperty =
            new EntityValueProperty<FertiPlot, FertiPlotView, Guid>("MapObjectId");

        /// <summary>
        /// The object business kind id property
        /// </summary>
        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityValueProperty<FertiPlot, FertiPlotView, Guid> ObjectBusinessKindIdProperty =
            new EntityValueProperty<FertiPlot, FertiPlotView, Guid>("ObjectBusinessKindId");

        /// <summary>
        /// The map editer property
        /// </summary>
        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityValueProperty<FertiPlot, FertiPlotView, bool?> MapEditerProperty =
            new EntityValueProperty<FertiPlot, FertiPlotView, bool?>("MapEditer");

        /// <summary>
        /// The ferti plot description property
        /// </summary>
        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityReferenceProperty<FertiPlot, FertiPlotView, FertiPlotDescription, FertiPlotDescriptionView> FertiPlotDescriptionProperty =
            new EntityReferenceProperty<FertiPlot, FertiPlotView, FertiPlotDescription, FertiPlotDescriptionView>("FertiPlotDescription");

        /// <summary>
        /// The plot surfaces property
        /// </summary>
        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityReferenceProperty<FertiPlot, FertiPlotView, PlotSurfaces, PlotSurfacesView> PlotSurfacesProperty =
            new EntityReferenceProperty<FertiPlot, FertiPlotView, PlotSurfaces, PlotSurfacesView>("PlotSurfaces");

        /// <summary>
        /// The actions property
        /// </summary>
        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityListProperty<FertiPlot, FertiPlotView, Lanlavik.PV.Common.Action.Action, ActionView> ActionsProperty =
            new EntityListProperty<FertiPlot, FertiPlotView, Lanlavik.PV.Common.Action.Action, ActionView>("Actions");

        /// <summary>
        /// The previous input description property
        /// </summary>
        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityReferenceProperty<FertiPlot, FertiPlotView, PreviousInputDescription, PreviousInputDescriptionView> PreviousInputDescriptionProperty =
            new EntityReferenceProperty<FertiPlot, FertiPlotView, PreviousInputDescription, PreviousInputDescriptionView>("PreviousInputDescription");

        /// <summary>
        /// The oad description property
        /// </summary>
        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityReferenceProperty<FertiPlot, FertiPlotView, OADDescription, OADDescriptionView> OADDescriptionProperty =
            new EntityReferenceProperty<FertiPlot, FertiPlotView, OADDescription, OADDescriptionView>("OADDescription");

        /// <summary>
        /// The plot specifications property
        /// </summary>
        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityListProperty<FertiPlot, FertiPlotView, PlotSpecification, PlotSpecificationView> PlotSpecificationsProperty =
            new EntityListProperty<FertiPlot, FertiPlotView, PlotSpecification, PlotSpecificationView>("PlotSpecifications");

        /// <summary>
        /// The ferti plot view instance
        /// </summary>
        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityInstanceProperty<FertiPlot, FertiPlotView> FertiPlotViewInstance =
            new EntityInstanceProperty<FertiPlot, FertiPlotView>();

        #endregion Fields

        #region Properties

        /// <summary>
        /// Gets or sets a value indicating whether the id.
        /// </summary>
        /// <value>
        /// The id.
        /// </value>
        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public Guid Id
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
        /// Gets or sets a value indicating whether the map object id.
        /// </summary>
        /// <value>
        /// The map object id.
        /// </value>
        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public Guid MapObjectId
        {
            get
            {
                return GetValue(MapObjectIdProperty);
            }

            set
            {
                SetValue(MapObjectIdProperty, value);
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether the object business kind id.
        /// </summary>
        /// <value>
        /// The object business kind id.
        /// </value>
        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public Guid ObjectBusinessKindId
        {
            get
            {
                return GetValue(ObjectBusinessKindIdProperty);
            }

            set
            {
                SetValue(ObjectBusinessKindIdProperty, value);
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether the map editer.
        /// </summary>
        /// <value>
        /// The map editer.
        /// </value>
        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public bool? MapEditer
        {
            get
            {
                return GetValue(MapEditerProperty);
            }

            set
            {
                SetValue(MapEditerProperty, value);
            }
        }

        /// <summary>
        /// Gets a value indicating whether the ferti plot description.
        /// </summary>
        /// <value>
        /// The ferti plot description.
        /// </value>
        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public FertiPlotDescriptionView FertiPlotDescription
        {
            get
            {
                return GetValue(FertiPlotDescriptionProperty);
            }
        }

        /// <summary>
        /// Gets a value indicating whether the plot surfaces.
        /// </summary>
        /// <value>
        /// The plot surfaces.
        /// </value>
        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public PlotSurfacesView PlotSurfaces
        {
            get
            {
                return GetValue(PlotSurfacesProperty);
            }
        }

        /// <summary>
        /// Gets a value indicating whether the actions.
        /// </summary>
        /// <value>
        /// The actions.
        /// </value>
        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public ListView<ActionView> Actions
        {
            get
            {
                return GetValue(ActionsProperty);
            }
        }

        /// <summary>
        /// Gets a value indicating whether the previous input description.
        /// </summary>
        /// <value>
        /// The previous input description.
        /// </value>
        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public PreviousInputDescriptionView PreviousInputDescription
        {
            get
            {
                return GetValue(PreviousInputDescriptionProperty);
            }
        }

        /// <summary>
        /// Gets a value indicating whether the oad description.
        /// </summary>
        /// <value>
        /// The oad description.
        /// </value>
        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public OADDescriptionView OADDescription
        {
            get
            {
                return GetValue(OADDescriptionProperty);
            }
        }

        /// <summary>
        /// Gets a value indicating whether the plot specifications.
        /// </summary>
        /// <value>
        /// The plot specifications.
        /// </value>
        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public ListView<PlotSpecificationView> PlotSpecifications
        {
            get
            {
                return GetValue(PlotSpecificationsProperty);
            }
        }
        #endregion Properties
    }
}
