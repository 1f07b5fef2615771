/*
 * Presents a soil analysis entity as a view that also implements IMapObjectView, so the same
 * object can be shown in map forms. Plain fields such as Id, MapObjectId and ObjectBusinessKindId
 * go through descriptors. Description, Granulometry, Elements and Micronutrients are read-only
 * references to sub-views. Display strings (title, status bar label, object kind label) are built
 * from the Description sub-view and from application resources. Whether the analysis can be placed
 * on the map depends only on MapObjectId.
 */
using System;
using System.Globalization;
using Lanlavik.ComponentModel;
using Lanlavik.Data;
using Lanlavik.PV.Common.Analysis.SoilAnalysis;
using Lanlavik.PV.Common.Map.Config.Sheet;
using Lanlavik.PV.Core.Map.Spreading;
using Lanlavik.PV.Core.Map.UIMapForm;
using Lanlavik.Windows.Data;
using Lanlavik.Windows.Data.PropertyDescription;

namespace Lanlavik.PV.Core.Analysis.SoilAnalysis.InputSoilAnalysis
{
	public class SoilAnalysisView : EntityViewBase<Common.Analysis.SoilAnalysis.SoilAnalysis>, IMapObjectView
	{
		public static readonly EntityInstanceProperty<Common.Analysis.SoilAnalysis.SoilAnalysis, SoilAnalysisView> SoilAnalysisViewInstance = new EntityInstanceProperty<Common.Analysis.SoilAnalysis.SoilAnalysis, SoilAnalysisView>();
		public static readonly EntityValueProperty<Common.Analysis.SoilAnalysis.SoilAnalysis, SoilAnalysisView, Guid> IdProperty = new EntityValueProperty<Common.Analysis.SoilAnalysis.SoilAnalysis, SoilAnalysisView, Guid>("Id");
		public static readonly EntityValueProperty<Common.Analysis.SoilAnalysis.SoilAnalysis, SoilAnalysisView, Guid> MapObjectIdProperty = new EntityValueProperty<Common.Analysis.SoilAnalysis.SoilAnalysis, SoilAnalysisView, Guid>("MapObjectId");
		public static readonly EntityValueProperty<Common.Analysis.SoilAnalysis.SoilAnalysis, SoilAnalysisView, Guid> ObjectBusinessKindIdProperty = new EntityValueProperty<Common.Analysis.SoilAnalysis.SoilAnalysis, SoilAnalysisView, Guid>("ObjectBusinessKindId");
		/// <summary>
		/// Reference descriptors pair each linked entity type with its own view type; the matching
		/// properties below have only getters, so the sub-views are replaced only through the
		/// descriptor machinery.
		/// </summary>
		public static readonly EntityReferenceProperty<Common.Analysis.SoilAnalysis.SoilAnalysis, SoilAnalysisView, SoilAnalysisDescription, SoilAnalysisDescriptionView> DescriptionProperty = new EntityReferenceProperty<Common.Analysis.SoilAnalysis.SoilAnalysis, SoilAnalysisView, SoilAnalysisDescription, SoilAnalysisDescriptionView>("Description");
		public static readonly EntityReferenceProperty<Common.Analysis.SoilAnalysis.SoilAnalysis, SoilAnalysisView, SoilAnalysisGranulometry, SoilAnalysisGranulometryView> GranulometryProperty = new EntityReferenceProperty<Common.Analysis.SoilAnalysis.SoilAnalysis, SoilAnalysisView, SoilAnalysisGranulometry, SoilAnalysisGranulometryView>("Granulometry");
		public static readonly EntityReferenceProperty<Common.Analysis.SoilAnalysis.SoilAnalysis, SoilAnalysisView, SoilAnalysisElements, SoilAnalysisElementsView> ElementsProperty = new EntityReferenceProperty<Common.Analysis.SoilAnalysis.SoilAnalysis, SoilAnalysisView, SoilAnalysisElements, SoilAnalysisElementsView>("Elements");
		public static readonly EntityReferenceProperty<Common.Analysis.SoilAnalysis.SoilAnalysis, SoilAnalysisView, SoilAnalysisMicronutrients, SoilAnalysisMicronutrientsView> MicronutrientsProperty = new EntityReferenceProperty<Common.Analysis.SoilAnalysis.SoilAnalysis, SoilAnalysisView, SoilAnalysisMicronutrients, SoilAnalysisMicronutrientsView>("Micronutrients");
		public static readonly EntityValueProperty<Common.Analysis.SoilAnalysis.SoilAnalysis, SoilAnalysisView, bool?> MapEditerProperty = new EntityValueProperty<Common.Analysis.SoilAnalysis.SoilAnalysis, SoilAnalysisView, bool?>("MapEditer");
		/// <summary>
		/// Declared with a view-level descriptor type rather than an entity descriptor like the
		/// others.
		/// </summary>
		public static readonly Lanlavik.Windows.Data.PropertyDescription.ViewValueProperty<Common.Analysis.SoilAnalysis.SoilAnalysis, SoilAnalysisView, bool> IsCancelableSelectedProperty = new Lanlavik.Windows.Data.PropertyDescription.ViewValueProperty<Common.Analysis.SoilAnalysis.SoilAnalysis, SoilAnalysisView, bool>("IsCancelableSelected");

		public SoilAnalysisView()
		{
		}

		public Guid Id
		{
			get
			{
				return GetValue<Guid>(IdProperty);
			}
			set
			{
				SetValue<Guid>(IdProperty, value);
			}
		}

		/// <summary>
		/// Reads and writes Entity.MapObjectId directly, bypassing GetValue, SetValue and the
		/// MapObjectIdProperty descriptor used by MapObjectId.
		/// </summary>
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

		public Guid MapObjectId
		{
			get
			{
				return GetValue<Guid>(MapObjectIdProperty);
			}
			set
			{
				SetValue<Guid>(MapObjectIdProperty, value);
			}
		}

		public Guid ObjectBusinessKindId
		{
			get
			{
				return GetValue<Guid>(ObjectBusinessKindIdProperty);
			}
			set
			{
				SetValue<Guid>(ObjectBusinessKindIdProperty, value);
			}
		}

		public SoilAnalysisDescriptionView Description
		{
			get
			{
				return GetValue<SoilAnalysisDescriptionView>(DescriptionProperty);
			}
		}

		public SoilAnalysisGranulometryView Granulometry
		{
			get
			{
				return GetValue<SoilAnalysisGranulometryView>(GranulometryProperty);
			}
		}

		public SoilAnalysisElementsView Elements
		{
			get
			{
				return GetValue<SoilAnalysisElementsView>(ElementsProperty);
			}
		}

		public SoilAnalysisMicronutrientsView Micronutrients
		{
			get
			{
				return GetValue<SoilAnalysisMicronutrientsView>(MicronutrientsProperty);
			}
		}

		/// <summary>
		/// Dotted paths name properties on the Description sub-view, so the title depends on its
		/// Name and Date.
		/// </summary>
		[DependOn("Description.Name")]
		[DependOn("Description.Date")]
		public string TitleImage
		{
			get
			{
				// "{0:d}" formats the date with the current culture's short date pattern; a null
				// date formats as an empty string. The name and that text are then passed to the
				// localised resource string.
				return ApplicationResources.Instance.GetString("Core.Analysis.SoilAnalysis.InputSoilAnalysisForm.SoilAnalysisNameAndDate", (object) Description.Name, (object) string.Format((IFormatProvider) CultureInfo.CurrentCulture, "{0:d}", (object) Description.Date));
			}
		}

		public void SetSurface(double? surface, UpdateInputMode updateMode)
		{
		}

		public void SetLength(double? length, UpdateInputMode updateMode)
		{
		}

		public bool? MapEditer
		{
			get
			{
				return GetValue<bool?>(MapEditerProperty);
			}
			set
			{
				SetValue<bool?>(MapEditerProperty, value);
			}
		}

		public string StatusBarLabel
		{
			get
			{
				// With no date the label is empty even when a name is set; for example, a date and
				// the name "North" give the short date string followed by " - North".
				if (Description.Date.HasValue)
                    return Description.Date.Value.ToShortDateString() + " - " + Description.Name;
				return string.Empty;
			}
		}

		/// <summary>
		/// Plain backing field rather than a descriptor, defaulting to true; this code raises no
		/// change notification when it is set.
		/// </summary>
		private bool _isVisibleInMaster = true;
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

		public decimal SurfaceForLegend
		{
			get
			{
				return new decimal();
			}
		}

		public decimal Length
		{
			get
			{
				return new decimal();
			}
		}

		public ObjectBusinessKind ObjectBusinessKind
		{
			get
			{
				// An empty ObjectBusinessKindId gives null; otherwise the kind is taken from the
				// provider's Content, indexed by that id.
				if (!GuidHelper.IsNullOrEmpty(ObjectBusinessKindId))
					return Module.InstanceFor<ObjectBusinessKindDataProvider>(ObjectBusinessKindDataProvider.Description).Content[ObjectBusinessKindId];
				else
					return null;
			}
		}

		public string LabelObjectKind
		{
			get
			{
				// Fixed resource text, the same for every instance, naming the kind of map object.
				return ApplicationResources.Instance.GetString("Core.Analysis.SoilAnalysis.InputSoilAnalysisForm.SoilAnalysisListTitle");
			}
		}

		public bool IsCancelableSelected
		{
			get
			{
				return GetValue<bool>(IsCancelableSelectedProperty);
			}
			set
			{
				SetValue<bool>(IsCancelableSelectedProperty, value);
			}
		}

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

		public bool IsLocalisable
		{
			get
			{
				// True while MapObjectId is Guid.Empty, so the analysis counts as localisable only
				// before it is linked to a map object.
				return GuidHelper.IsNullOrEmpty(MapObjectId);
			}
		}
	}
}
