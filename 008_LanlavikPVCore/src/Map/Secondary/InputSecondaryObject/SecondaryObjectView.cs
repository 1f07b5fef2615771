using System;
using System.CodeDom.Compiler;
using System.Windows;
using Lanlavik.ComponentModel;
using Lanlavik.Data;
using Lanlavik.IC.Common;
using Lanlavik.IC.Core;
using Lanlavik.IC.Core.Geometries;
using Lanlavik.IC.Core.Geometries.Operations;
using Lanlavik.IC.Projections;
using Lanlavik.PV.Common.Map;
using Lanlavik.PV.Common.Map.Config.Sheet;
using Lanlavik.PV.Common.Map.Secondary;
using Lanlavik.PV.Common.List.Unit;
using Lanlavik.PV.Core.Map.Spreading;
using Lanlavik.PV.Core.Map.UIMapForm;
using Lanlavik.Windows.Data;
using Lanlavik.Windows.Data.PropertyDescription;

namespace Lanlavik.PV.Core.Map.Secondary.InputSecondaryObject
{
	/// <summary>
	/// Secondary Object View.
	/// </summary>
	public class SecondaryObjectView : EntityViewBase<SecondaryObject>, IMapObjectView
	{
		#region Attributs

		/// <summary>
		/// Définition du champs indiquant si la suppression est possible pour les objets sélectionnés.
		/// </summary>
		public static readonly ViewValueProperty<SecondaryObject, SecondaryObjectView, bool> IsCancelableSelectedProperty =
		new ViewValueProperty<SecondaryObject, SecondaryObjectView, bool>("IsCancelableSelected");

		/// <summary>
		/// Definition du champs indiquant comment on doit afficher l'élément.
		/// </summary>
		private bool _isVisibleInMaster = true;

		#endregion Attributs

		#region Properties

		/// <summary>
		/// Longueur de la géométrie.
		/// </summary>
		public double Length
		{
			get
			{
				LengthComputer computer = new LengthComputer();
				GetGeoObjectRef().Geometry.Accept(computer);
				return computer.Result;
			}
		}

		/// <summary>
		/// Surface de la géometrie.
		/// </summary>
		public double Area
		{
			get
			{
				GeoObject geoRef = GetGeoObjectRef();
				return geoRef == null || geoRef.Geometry == null ? 0 : geoRef.Geometry.Area();
			}
		}

		/// <summary>
		/// Obtient le point de la géométrie dans le système EPSG:4326.
		/// </summary>
		/// <value>Le point de la géométrie dans le système EPSG:4326.</value>
		public IC.Common.Point2d Position
		{
			get
			{
				GeoObject geoObject = GetGeoObjectRef();
				GeometryBase centroid = geoObject.Geometry;
				IC.Core.Geometries.Point point = centroid as IC.Core.Geometries.Point;
				if (point == null)
					return new Point2d();

				using (TransformationCache cache = new TransformationCache())
				{
					var trans = cache.Get(centroid.SrsId, "EPSG:4326");
					return trans.Forward(point.Position);
				}
			}
		}

		/// <summary>
		/// Visibilité du label en fonction du type de la géométrie linéaire.
		/// </summary>
		public Visibility LineVisibility
		{
			get
			{
				switch (GetGeoObjectRef().Geometry.GeometryType)
				{
					case GeometryType.LineString:
						return Visibility.Visible;
					default:
						return Visibility.Collapsed;
				}
			}
		}

		/// <summary>
		/// Visibilité du label en fonction du type de la géométrie polygonale.
		/// </summary>
		public Visibility PolygonVisibility
		{
			get
			{
				switch (GetGeoObjectRef().Geometry.GeometryType)
				{
					case GeometryType.Polygon:
					case GeometryType.MultiPolygon:
					case GeometryType.Rectangle:
					case GeometryType.Circle:
						return Visibility.Visible;
					default:
						return Visibility.Collapsed;
				}
			}
		}

		/// <summary>
		/// Visibilité du label en fonction du type de la géométrie ponctuelle.
		/// </summary>
		public Visibility PointVisibility
		{
			get
			{
				switch (GetGeoObjectRef().Geometry.GeometryType)
				{
					case GeometryType.Point:
						return Visibility.Visible;
					default:
						return Visibility.Collapsed;
				}
			}
		}

		/// <summary>
		/// Obtient et définit l'identifiant de l'objet graphique.
		/// </summary>
		/// <value>L'identifiant de l'objet graphique.</value>
		public Guid MapObjectIdOnEntity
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

		/// <summary>
		/// Obtient la chaîne à afficher en tant qu'image dans le titre.
		/// </summary>
		/// <value>La chaîne à afficher en tant qu'image dans le titre.</value>
		public string TitleImage
		{
			get { return LabelObjectKind; }
		}

		/// <summary>
		/// Obtient le libellé à afficher dans la barre d'information.
		/// </summary>
		/// <value>Le libellé à afficher dans la barre d'information.</value>
		[DependOn("Name")]
		public string StatusBarLabel
		{
			get
			{
				return Name;
			}
		}

		/// <summary>
		/// Obtient une valeur indiquant si la sous-parcelle est en surface intra/au-dessus. Pour les sous-parcelles, cette propriété vaut false, sauf pour la classe VectorizedPlot.
		/// </summary>
		/// <value>
		///   <c>true</c> if this instance is trace; otherwise, <c>false</c>.
		/// </value>
		public bool IsTrace
		{
			get { return false; }
			set {  /*Non implémenté.*/ }
		}

		/// <summary>
		/// Obtient ou définit une valeur indiquant comment on doit afficher l'élément.
		/// </summary>
		public bool IsVisibleInMaster
		{
			get
			{
				return _isVisibleInMaster;
			}
			set
			{
				_isVisibleInMaster = value;
			}
		}

		/// <summary>
		/// Surface affichée pour la légende.
		/// </summary>
		/// <value>Surface de l'objet, convertie dans l'unité choisie. Si aucune unité indiquée, on met l'unité de l'utilisateur en session.</value>
		public decimal SurfaceForLegend
		{
			get
			{
				InputSecondaryObjectModule module = Module as InputSecondaryObjectModule;
				LookupUnit unit = module == null ? null : module.SurfaceLookupUnit;
				if (unit == null || unit.Conversion == decimal.Zero)
					return decimal.Zero;
				return (decimal)Area / unit.Conversion;
			}
		}

		/// <summary>
		/// Obtient la longueur de l'objet graphique.
		/// </summary>
		/// <value>Longueur de l'objet graphique.</value>
		decimal IMapObjectView.Length
		{
			get
			{
				return (decimal)Length;
			}
		}

		/// <summary>
		/// Obtient le libelle du type de l'objet graphique
		/// </summary>
		/// <value>
		/// Le libelle du type de l'objet graphique
		/// </value>
		public string LabelObjectKind
		{
			get
			{
				switch (ObjectBusinessKind.ObjectKind)
				{
					case ObjectKind.Point:
						return ApplicationResources.Instance.GetString("Core.Map.UIMapForm.UIMapForm.Point");
					case ObjectKind.Line:
						return ApplicationResources.Instance.GetString("Core.Map.UIMapForm.UIMapForm.Line");
					case ObjectKind.Polygon:
						return ApplicationResources.Instance.GetString("Core.Map.UIMapForm.UIMapForm.Polygon");
					case ObjectKind.Circle:
						return ApplicationResources.Instance.GetString("Core.Map.UIMapForm.UIMapForm.Circle");
					case ObjectKind.Square:
						return ApplicationResources.Instance.GetString("Core.Map.UIMapForm.UIMapForm.Square");
					case ObjectKind.Rectangle:
						return ApplicationResources.Instance.GetString("Core.Map.UIMapForm.UIMapForm.Rectangle");
					default:
						return "";
				}
			}
		}

		/// <summary>
		/// Obtient l'utilisation pour un objet graphique.
		/// </summary>
		public ObjectBusinessKind ObjectBusinessKind
		{
			get
			{
				ObjectBusinessKind objectBusinessKind = null;
				((IObjectProvider)Module).InstanceFor<ObjectBusinessKindDataProvider>(ObjectBusinessKindDataProvider.Description ).Content.TryGetValue(ObjectBusinessKindId, out objectBusinessKind);
				return objectBusinessKind;
			}
		}

		/// <summary>
		/// Obtient ou définit une valeur indiquant si la suppression est possible pour les objets sélectionnés.
		/// </summary>
		/// <value><c>true</c> si la suppression est possible; sinon, <c>false</c>.</value>
		public bool IsCancelableSelected
		{
			get { return GetValue(IsCancelableSelectedProperty); }
			set { SetValue(IsCancelableSelectedProperty, value); }
		}

		#endregion Properties

		#region Méthodes

		/// <summary>
		/// Obtient la géométrie de l'objet graphique.
		/// </summary>
		/// <returns>La géométrie de l'objet graphique.</returns>
		private GeoObject GetGeoObjectRef()
		{
			InputSecondaryObjectModule module = Module as InputSecondaryObjectModule;
			return module.ToolManager.IO.GetGeometryRef(module.MapCategorySheetView.SheetId, this.MapObjectId);
		}

		/// <summary>
		/// Mise à jour de la surface de l'objet graphique.
		/// </summary>
		/// <param name="surface">La surface.</param>
		/// <param name="updateMode">Le mode de mise à jour de la saisie.</param>
		public void SetSurface(double? surface, UpdateInputMode updateMode)
		{
			//ne fait rien
		}
		/// <summary>
		///  Mise à jour de la longueur de l'objet graphique.
		/// </summary>
		/// <param name="length">La longueur.</param>
		/// <param name="updateMode">Le mode de mise à jour de la saisie.</param>
		public void SetLength(double? length, UpdateInputMode updateMode)
		{
			//ne fait rien
		}
		#endregion Méthodes

		#region Properties

		/// <summary>
		/// Obtient et définit la valeur de Id.
		/// </summary>
		[GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public global::System.Guid Id 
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
		/// Obtient et définit la valeur de Name.
		/// </summary>
		[GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public global::System.String Name 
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
		/// Obtient et définit la valeur de MapObjectId.
		/// </summary>
		[GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public global::System.Guid MapObjectId 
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
		/// Obtient et définit la valeur de Comment.
		/// </summary>
		[GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public global::System.String Comment 
		{
			get
			{
				return GetValue(CommentProperty);
			}
			set
			{
				SetValue(CommentProperty, value);
			}
		}

		/// <summary>
		/// Obtient et définit la valeur de ObjectBusinessKindId.
		/// </summary>
		[GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public global::System.Guid ObjectBusinessKindId 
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
		/// Obtient et définit la valeur de FarmGroupId.
		/// </summary>
		[GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public global::System.Nullable<global::System.Guid> FarmGroupId 
		{
			get
			{
				return GetValue(FarmGroupIdProperty);
			}
			set
			{
				SetValue(FarmGroupIdProperty, value);
			}
		}

		/// <summary>
		/// Obtient et définit la valeur de MapEditer.
		/// </summary>
		[GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public global::System.Nullable<global::System.Boolean> MapEditer 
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

		#endregion Properties

		#region Descriptions
		/// <summary>
		/// Description the propriété d’instance de l’entités <see cref="SecondaryObject"/> associée à cette vue <see cref="SecondaryObjectView"/> liées.
		/// </summary>
		[GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public static readonly EntityInstanceProperty<SecondaryObject, SecondaryObjectView> SecondaryObjectViewInstance = new EntityInstanceProperty<SecondaryObject, SecondaryObjectView>();

		/// <summary>
		/// Description de l'identifiant de l'objet secondaire
		/// </summary>
		[GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public static readonly global::Lanlavik.Windows.Data.PropertyDescription.EntityValueProperty<global::Lanlavik.PV.Common.Map.Secondary.SecondaryObject, global::Lanlavik.PV.Core.Map.Secondary.InputSecondaryObject.SecondaryObjectView, global::System.Guid> IdProperty = new global::Lanlavik.Windows.Data.PropertyDescription.EntityValueProperty<global::Lanlavik.PV.Common.Map.Secondary.SecondaryObject, global::Lanlavik.PV.Core.Map.Secondary.InputSecondaryObject.SecondaryObjectView, global::System.Guid>("Id");

		/// <summary>
		/// Description du nom de l'objet secondaire
		/// </summary>
		[GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public static readonly global::Lanlavik.Windows.Data.PropertyDescription.EntityValueProperty<global::Lanlavik.PV.Common.Map.Secondary.SecondaryObject, global::Lanlavik.PV.Core.Map.Secondary.InputSecondaryObject.SecondaryObjectView, global::System.String> NameProperty = new global::Lanlavik.Windows.Data.PropertyDescription.EntityValueProperty<global::Lanlavik.PV.Common.Map.Secondary.SecondaryObject, global::Lanlavik.PV.Core.Map.Secondary.InputSecondaryObject.SecondaryObjectView, global::System.String>("Name");

		/// <summary>
		/// Description de l'identifiant de l'objet graphique de l'objet secondaire
		/// </summary>
		[GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public static readonly global::Lanlavik.Windows.Data.PropertyDescription.EntityValueProperty<global::Lanlavik.PV.Common.Map.Secondary.SecondaryObject, global::Lanlavik.PV.Core.Map.Secondary.InputSecondaryObject.SecondaryObjectView, global::System.Guid> MapObjectIdProperty = new global::Lanlavik.Windows.Data.PropertyDescription.EntityValueProperty<global::Lanlavik.PV.Common.Map.Secondary.SecondaryObject, global::Lanlavik.PV.Core.Map.Secondary.InputSecondaryObject.SecondaryObjectView, global::System.Guid>("MapObjectId");

		/// <summary>
		/// Description du commentaire de l'objet secondaire
		/// </summary>
		[GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public static readonly global::Lanlavik.Windows.Data.PropertyDescription.EntityValueProperty<global::Lanlavik.PV.Common.Map.Secondary.SecondaryObject, global::Lanlavik.PV.Core.Map.Secondary.InputSecondaryObject.SecondaryObjectView, global::System.String> CommentProperty = new global::Lanlavik.Windows.Data.PropertyDescription.EntityValueProperty<global::Lanlavik.PV.Common.Map.Secondary.SecondaryObject, global::Lanlavik.PV.Core.Map.Secondary.InputSecondaryObject.SecondaryObjectView, global::System.String>("Comment");

		/// <summary>
		/// Description de l'identifiant de l'utilisation graphique de l'objet secondaire
		/// </summary>
		[GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public static readonly global::Lanlavik.Windows.Data.PropertyDescription.EntityValueProperty<global::Lanlavik.PV.Common.Map.Secondary.SecondaryObject, global::Lanlavik.PV.Core.Map.Secondary.InputSecondaryObject.SecondaryObjectView, global::System.Guid> ObjectBusinessKindIdProperty = new global::Lanlavik.Windows.Data.PropertyDescription.EntityValueProperty<global::Lanlavik.PV.Common.Map.Secondary.SecondaryObject, global::Lanlavik.PV.Core.Map.Secondary.InputSecondaryObject.SecondaryObjectView, global::System.Guid>("ObjectBusinessKindId");

		/// <summary>
		/// Description de l'identifiant de l'assemblage d'exploitation de l'objet secondaire
		/// </summary>
		[GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public static readonly global::Lanlavik.Windows.Data.PropertyDescription.EntityValueProperty<global::Lanlavik.PV.Common.Map.Secondary.SecondaryObject, global::Lanlavik.PV.Core.Map.Secondary.InputSecondaryObject.SecondaryObjectView, global::System.Nullable<global::System.Guid>> FarmGroupIdProperty = new global::Lanlavik.Windows.Data.PropertyDescription.EntityValueProperty<global::Lanlavik.PV.Common.Map.Secondary.SecondaryObject, global::Lanlavik.PV.Core.Map.Secondary.InputSecondaryObject.SecondaryObjectView, global::System.Nullable<global::System.Guid>>("FarmGroupId");

		/// <summary>
		/// Description de la valeur MapEditer de l'objet secondaire
		/// </summary>
		[GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public static readonly global::Lanlavik.Windows.Data.PropertyDescription.EntityValueProperty<global::Lanlavik.PV.Common.Map.Secondary.SecondaryObject, global::Lanlavik.PV.Core.Map.Secondary.InputSecondaryObject.SecondaryObjectView, global::System.Nullable<global::System.Boolean>> MapEditerProperty = new global::Lanlavik.Windows.Data.PropertyDescription.EntityValueProperty<global::Lanlavik.PV.Common.Map.Secondary.SecondaryObject, global::Lanlavik.PV.Core.Map.Secondary.InputSecondaryObject.SecondaryObjectView, global::System.Nullable<global::System.Boolean>>("MapEditer");

		/// <summary>
		/// Initialise l'entité dépendant des propriétés statiques.
		/// </summary>
		static SecondaryObjectView()
		{
			((global::Lanlavik.Windows.Data.PropertyDescription.ValuePropertyDescriptor<global::Lanlavik.PV.Common.Map.Secondary.SecondaryObject, global::Lanlavik.PV.Core.Map.Secondary.InputSecondaryObject.SecondaryObjectView, global::System.Nullable<global::System.Guid>>)FarmGroupIdProperty).IsNullable = false;
		}
		#endregion Descriptions
	}
}
