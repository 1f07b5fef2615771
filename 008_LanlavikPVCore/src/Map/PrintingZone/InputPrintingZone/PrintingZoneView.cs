using System.CodeDom.Compiler;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.Map.Config.Sheet;
using Lanlavik.PV.Common.Map.PrintingZone;
using Lanlavik.PV.Common.Map.Spreading;
using Lanlavik.PV.Common.Right;
using Lanlavik.PV.Common.Third;
using Lanlavik.PV.Common.Third.Farm;
using Lanlavik.PV.Core.Map.Converter;
using Lanlavik.PV.Core.Map.Spreading;
using Lanlavik.PV.Core.Map.UIMapForm;
using Lanlavik.PV.Core.Printing;
using Lanlavik.PV.Core.Third.Farm;
using Lanlavik.Data;
using Lanlavik.IC.Core;
using Lanlavik.Rights;
using Lanlavik.Windows.Data;
using Lanlavik.Windows.Data.PropertyDescription;
using Lanlavik.Windows.Rights;
using System;

namespace Lanlavik.PV.Core.Map.PrintingZone.InputPrintingZone
{
	/// <summary>
	/// Classe de vue d'un périmètre d'impression.
	/// </summary>
	public class PrintingZoneView : EntityViewBase<Common.Map.PrintingZone.PrintingZone>, IMapObjectView
	{
		/// <summary>
		/// Constructeur statique de <see cref="PrintingZoneView"/>.
		/// </summary>
		static PrintingZoneView()
		{
			// Attachement d'un écouteur à la propriété Validating.
			PrintingZoneViewInstance.Validating += PrintingZoneViewInstance_Validating;
		}

		#region Gestion des évènements

		/// <summary>
		/// Méthode de gestion de la validation du périmètre d'impression.
		/// </summary>
		/// <param name="sender">Objet relatif à l'évènement.</param>
		/// <param name="e">Les arguments de l'évènement.</param>
		private static void PrintingZoneViewInstance_Validating(
			object sender,
			EntityInstancePropertyValidatingEventArgs<Common.Map.PrintingZone.PrintingZone, PrintingZoneView> e)
		{
			// On effectue la validation du périmètre d'impression.
			PrintingZoneRule.CheckPrintingZone(e.EntityView.UpdatingEntity, e.BusinessResult);
		}

		#endregion

		#region IMapObjectView Members

		/// <summary>
		/// Obtient ou définit l'identifiant de l'objet géographique associé à ce périmètre d'impression contenu dans la carte.
		/// </summary>
		public Guid MapObjectIdOnEntity
		{
			get
			{
				return this.Entity.MapObjectId;
			}

			set
			{
				this.Entity.MapObjectId = value;
			}
		}

		/// <summary>
		/// Méthode qui permet de mettre à jour la surface d'une vue en fonction de la saisie utilisateur.
		/// </summary>
		/// <param name="surface">La surface.</param>
		/// <param name="updateMode">Le type de mise à jour.</param>
		public void SetSurface(double? surface, UpdateInputMode updateMode)
		{
		}

		/// <summary>
		/// Méthode qui permet de mettre à jour la longueur d'une vue en fonction de la saisie utilisateur.
		/// </summary>
		/// <param name="length">La longueur.</param>
		/// <param name="updateMode">Le type de mise à jour.</param>
		public void SetLength(double? length, UpdateInputMode updateMode)
		{
		}

        /// <summary>
        /// Obtient l'intitulé de la vue, pour affichage sur la fenêtre de la carte.
        /// </summary>
        public string TitleImage
        {
            get
            {
                return this.Name;
            }
        }

        /// <summary>
        /// Obtient le texte à afficher dans la barre de status de la carte.
        /// </summary>
        public string StatusBarLabel
        {
            get
            {
                return this.Name;
            }
        }

		/// <summary>
		/// Obtient ou définit si c'est un vue de trace.
		/// </summary>
		public bool IsTrace
		{
			get
			{
				// Permet de signifier que ce n'est pas une trace.
				return false;
			}

			set
			{
			}
		}

		/// <summary>
		/// Obtient ou définit si c'est un vue visible dans la vue Maître.
		/// </summary>
		public bool IsVisibleInMaster
		{
			get
			{
				// Permet de signifier que cet aspect est forcément visible depuis la vue (globale) Maître.
				return true;
			}

			set
			{
			}
		}

		#endregion

		#region Propriétés locales

		/// <summary>
		/// Obtient la surface en ares de l'objet de la carte associé à ce périmètre d'impression.
		/// </summary>
		public decimal SurfaceForLegend
		{
			get
			{
				var printingZoneModule = (InputPrintingZoneModule)this.Module;

				if (printingZoneModule.SurfaceLookupUnit != null && printingZoneModule.SurfaceLookupUnit.Conversion != 0.0M)
				{
					// On retourne la surface avec une conversion afin de l'avoir en ha.
					return this.Area / printingZoneModule.SurfaceLookupUnit.Conversion;
				}

				// Par défaut on renvoie 0.
				return 0.0M;
			}
		}

		/// <summary>
		/// Obtient la longueur en mètres de l'objet de la carte associé à ce périmètre d'impression.
		/// </summary>
		public decimal Length
		{
			get
			{
				return (decimal)this.LengthD;
			}
		}

		/// <summary>
		/// Obtient la surface en mètres carrés de l'objet de la carte associé à ce périmètre d'impression.
		/// </summary>
		public decimal Area
		{
			get
			{
				return (decimal)this.AreaD;
			}
		}

		/// <summary>
		/// Obtient la longueur en mètres de l'objet de la carte associé à ce périmètre d'impression.
		/// </summary>
		public double LengthD
		{
			get
			{
				GeometryRef geoObjectRef = this.GetGeoObjectRef();

				if (geoObjectRef != null)
				{
					return geoObjectRef.Geometry.Length();
				}

				return 0;
			}
		}

		/// <summary>
		/// Obtient la surface en mètres carrés de l'objet de la carte associé à ce périmètre d'impression.
		/// </summary>
		public double AreaD
		{
			get
			{
				GeometryRef geoObjectRef = this.GetGeoObjectRef();

				if (geoObjectRef != null)
				{
					return geoObjectRef.Geometry.Area();
				}

				return 0;
			}
		}

		/// <summary>
		/// Récupère l'objet référencé de la géométrie.
		/// </summary>
		/// <returns>L'objet référencé de la géométrie.</returns>
		private GeometryRef GetGeoObjectRef()
		{
			var printingZoneModule = (InputPrintingZoneModule)this.Module;
			var sheet = printingZoneModule.MapEngine.Content.Map.Sheets.Get(printingZoneModule.MapCategorySheetView.SheetId);

			// Permet de récupérer l'objet référencé de la géométrie.
			GeometryRef geoObjectRef = sheet.Get(this.MapObjectId);
			return geoObjectRef;
		}

		/// <summary>
		/// Obtient l'objet métier de l'objet de la carte associé à ce périmètre d'impression.
		/// </summary>
		public ObjectBusinessKind ObjectBusinessKind
		{
			get
			{
				return this.GetObjectBusinessKind();
			}
		}

		/// <summary>
		/// Obtient le libellé de l'objet métier de l'objet de la carte associé à ce périmètre d'impression.
		/// </summary>
		public string LabelObjectKind
		{
			get
			{
				ObjectBusinessKind objectBusinessKind = this.GetObjectBusinessKind();

				return objectBusinessKind.Name;
			}
		}

		/// <summary>
		/// Récupère l'objet métier d'un périmètre d'impression.
		/// </summary>
		/// <returns>Permet de retourner l'objet métier d'un périmètre d'impression.</returns>
		private ObjectBusinessKind GetObjectBusinessKind()
		{
			return this.Module.InstanceFor<ObjectBusinessKindDataProvider>(ObjectBusinessKindDataProvider.Description).Content[this.ObjectBusinessKindId];
		}

		/// <summary>
		/// Obtient le nom de l'exploitation associée à l'objet de la carte associé à ce périmètre d'impression.
		/// </summary>
		[DependOnAttribute("FarmId")]
		public string FarmName
		{
			get
			{
				LookupFarm farm = this.GetFarm();

				return farm.Name;
			}
		}

		/// <summary>
		/// Récupérer l'exploitation du périmètre d'impression.
		/// </summary>
		/// <returns>Retourne l'exploitation du périmètre d'impression.</returns>
		private LookupFarm GetFarm()
		{
			LookupFarm farm = this.Module.InstanceFor<LookupFarmDataProvider>(LookupFarmDataProvider.Description).GetEntity(this.FarmId);
			return farm;
		}

		/// <summary>
		/// Obtient le libellé du format d'impression.
		/// </summary>
		[DependOnAttribute("PrintingFormat")]
		public string PrintingFormatLabel
		{
			get
			{
				return EnumHelper.GetResourceString(this.PrintingFormat);
			}
		}
		
		/// <summary>
		/// Obtient ou définit si ce périmètre d'impression a été annulé.
		/// </summary>
		public bool IsCancelableSelected { get; set; }

		/// <summary>
		/// Obtient le droit de gestion des numéros de page.
		/// </summary>
		[DependOnAttribute("PageNumber")]
		public RightType PageNumberRightType
		{
			get
			{
				var printingZoneModule = (InputPrintingZoneModule)this.Module;
				if (printingZoneModule?.MainModule != null)
				{
					return GetPageNumberRightType(printingZoneModule.MainModule.GetType());
				}
				return default(RightType);
			}
		}

		/// <summary>
		/// Récupère le droit de gestion des numéros de page (en fonction du module principal dont cette liste dépend).
		/// </summary>
		/// <param name="mainModule">Le module principal dont la liste dépend, pour déterminer le droit.</param>
		/// <returns>Le <see cref="RightType"/> à affecter pour le droit de gestion des pages.</returns>
		public static RightType GetPageNumberRightType(Type mainModule)
		{
			// On ne peut modifier les périmètres que si on a le droit sur l'action de changement des périmètres.
			if (FunctionManagerClientHelper.HasRight(FunctionManager.Instance, "259", RightKind.Action))
			{
				return mainModule switch
				{
					var _ when mainModule == typeof(InputSpreadingUnitModule) => RightType.Write,
					var _ when mainModule == typeof(SelectedSpreadingUnitModule) => RightType.ReadOnly,
					_ => default(RightType)
				};
			}
			else
			{
				return default(RightType);
			}
		}

		#endregion

		#region Propriétés générées

		/// <summary>
		/// Obtient ou définit l'identifiant.
		/// </summary>
		[GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public Guid Id
		{
			get
			{
				return this.GetValue<Guid>(IdProperty);
			}

			set
			{
				this.SetValue<Guid>(IdProperty, value);
			}
		}

		/// <summary>
		/// Obtient ou définit le nom.
		/// </summary>
		[GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public string Name
		{
			get
			{
				return this.GetValue<string>(NameProperty);
			}

			set
			{
				this.SetValue<string>(NameProperty, value);
			}
		}

		/// <summary>
		/// Obtient ou définit l'identifiant de l'exploitation.
		/// </summary>
		[GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public Guid FarmId
		{
			get
			{
				return this.GetValue<Guid>(FarmIdProperty);
			}

			set
			{
				this.SetValue<Guid>(FarmIdProperty, value);
			}
		}

		/// <summary>
		/// Obtient ou définit le format d'impression.
		/// </summary>
		[GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public Common.Map.PredefinedPrintingFormats PrintingFormat
		{
			get
			{
				return this.GetValue<Common.Map.PredefinedPrintingFormats>(PrintingFormatProperty);
			}

			set
			{
				this.SetValue<Common.Map.PredefinedPrintingFormats>(PrintingFormatProperty, value);
			}
		}

		/// <summary>
		/// Obtient ou définit l'échelle.
		/// </summary>
		[GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public double? Scale
		{
			get
			{
				return this.GetValue<double?>(ScaleProperty);
			}

			set
			{
				this.SetValue<double?>(ScaleProperty, value);
			}
		}

		/// <summary>
		/// Obtient ou définit le numéro de page.
		/// </summary>
		[GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public int? PageNumber
		{
			get
			{
				return this.GetValue<int?>(PageNumberProperty);
			}

			set
			{
				this.SetValue<int?>(PageNumberProperty, value);
			}
		}

		/// <summary>
		/// Obtient ou définit le commentaire.
		/// </summary>
		[GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public string Comment
		{
			get
			{
				return this.GetValue<string>(CommentProperty);
			}

			set
			{
				this.SetValue<string>(CommentProperty, value);
			}
		}

		/// <summary>
		/// Obtient ou définit l'identifiant de l'objet de la carte.
		/// </summary>
		[GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public Guid MapObjectId
		{
			get
			{
				return this.GetValue<Guid>(MapObjectIdProperty);
			}

			set
			{
				this.SetValue<Guid>(MapObjectIdProperty, value);
			}
		}

		/// <summary>
		/// Obtient ou définit l'identifiant de l'objet métier.
		/// </summary>
		[GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public Guid ObjectBusinessKindId
		{
			get
			{
				return this.GetValue<Guid>(ObjectBusinessKindIdProperty);
			}

			set
			{
				this.SetValue<Guid>(ObjectBusinessKindIdProperty, value);
			}
		}

		/// <summary>
		/// Obtient ou définit l'indicateur d'édition sur la carte.
		/// </summary>
		[GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public bool? MapEditer
		{
			get
			{
				return this.GetValue<bool?>(MapEditerProperty);
			}

			set
			{
				this.SetValue<bool?>(MapEditerProperty, value);
			}
		}

		#endregion

		#region Descripteurs de propriétés

		/// <summary>
		/// Descripteur de l'instance de la vue.
		/// </summary>
		[GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public static readonly EntityInstanceProperty<Common.Map.PrintingZone.PrintingZone, PrintingZoneView> PrintingZoneViewInstance =
			new EntityInstanceProperty<Common.Map.PrintingZone.PrintingZone, PrintingZoneView>();

		/// <summary>
		/// Descripteur de la propriété Id.
		/// </summary>
		[GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public static readonly EntityValueProperty<Common.Map.PrintingZone.PrintingZone, PrintingZoneView, Guid> IdProperty =
			new EntityValueProperty<Common.Map.PrintingZone.PrintingZone, PrintingZoneView, Guid>("Id");

		/// <summary>
		/// Descripteur de la propriété Name.
		/// </summary>
		[GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public static readonly EntityValueProperty<Common.Map.PrintingZone.PrintingZone, PrintingZoneView, string> NameProperty =
			new EntityValueProperty<Common.Map.PrintingZone.PrintingZone, PrintingZoneView, string>("Name");

		/// <summary>
		/// Descripteur de la propriété FarmId.
		/// </summary>
		[GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public static readonly EntityValueProperty<Common.Map.PrintingZone.PrintingZone, PrintingZoneView, Guid> FarmIdProperty =
			new EntityValueProperty<Common.Map.PrintingZone.PrintingZone, PrintingZoneView, Guid>("FarmId");

		/// <summary>
		/// Descripteur de la propriété PrintingFormat.
		/// </summary>
		[GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public static readonly EntityValueProperty<Common.Map.PrintingZone.PrintingZone, PrintingZoneView, Common.Map.PredefinedPrintingFormats> PrintingFormatProperty =
			new EntityValueProperty<Common.Map.PrintingZone.PrintingZone, PrintingZoneView, Common.Map.PredefinedPrintingFormats>("PrintingFormat");

		/// <summary>
		/// Descripteur de la propriété Scale.
		/// </summary>
		[GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public static readonly EntityValueProperty<Common.Map.PrintingZone.PrintingZone, PrintingZoneView, double?> ScaleProperty =
			new EntityValueProperty<Common.Map.PrintingZone.PrintingZone, PrintingZoneView, double?>("Scale");

		/// <summary>
		/// Descripteur de la propriété PageNumber.
		/// </summary>
		[GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public static readonly EntityValueProperty<Common.Map.PrintingZone.PrintingZone, PrintingZoneView, int?> PageNumberProperty =
			new EntityValueProperty<Common.Map.PrintingZone.PrintingZone, PrintingZoneView, int?>("PageNumber");

		/// <summary>
		/// Descripteur de la propriété Comment.
		/// </summary>
		[GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public static readonly EntityValueProperty<Common.Map.PrintingZone.PrintingZone, PrintingZoneView, string> CommentProperty =
			new EntityValueProperty<Common.Map.PrintingZone.PrintingZone, PrintingZoneView, string>("Comment");

		/// <summary>
		/// Descripteur de la propriété MapObjectId.
		/// </summary>
		[GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public static readonly EntityValueProperty<Common.Map.PrintingZone.PrintingZone, PrintingZoneView, Guid> MapObjectIdProperty =
			new EntityValueProperty<Common.Map.PrintingZone.PrintingZone, PrintingZoneView, Guid>("MapObjectId");

		/// <summary>
		/// Descripteur de la propriété ObjectBusinessKindId.
		/// </summary>
		[GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public static readonly EntityValueProperty<Common.Map.PrintingZone.PrintingZone, PrintingZoneView, Guid> ObjectBusinessKindIdProperty =
			new EntityValueProperty<Common.Map.PrintingZone.PrintingZone, PrintingZoneView, Guid>("ObjectBusinessKindId");

		/// <summary>
		/// Descripteur de la propriété MapEditer.
		/// </summary>
		[GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public static readonly EntityValueProperty<Common.Map.PrintingZone.PrintingZone, PrintingZoneView, bool?> MapEditerProperty =
			new EntityValueProperty<Common.Map.PrintingZone.PrintingZone, PrintingZoneView, bool?>("MapEditer");

		#endregion
	}
}
