/*
 * Presents a soil analysis description entity as a bindable view. Each stored field has a static
 * descriptor, and its property reads and writes through GetValue and SetValue with that
 * descriptor. Read-only computed properties build display values from those fields: an image
 * resource from ImageId, an access level from FarmGroupId, a laboratory name from LaboratoryId and
 * FarmGroupId, and a cell brush from Date and the default harvest year. The computed getters reach
 * data providers through Module.InstanceFor on every read, so each access repeats the lookup.
 */
using System;
using System.Windows.Media;
using Lanlavik.ComponentModel;
using Lanlavik.Data;
using Lanlavik.PV.Common.Analysis.SoilAnalysis;
using Lanlavik.PV.Common.List.HarvestYear;
using Lanlavik.PV.Common.Third;
using Lanlavik.PV.Common.Third.ExternalThird;
using Lanlavik.PV.Common.UIEntityForm;
using Lanlavik.PV.Core.Third.ExternalThird;
using Lanlavik.Rights;
using Lanlavik.Windows.Data;
using Lanlavik.Windows.Data.PropertyDescription;

namespace Lanlavik.PV.Core.Analysis.SoilAnalysis.InputSoilAnalysis
{
	public class SoilAnalysisDescriptionView : EntityViewBase<Common.Analysis.SoilAnalysis.SoilAnalysisDescription>
	{
		/// <summary>
		/// Descriptor for the view instance as a whole; unlike the value descriptors below, it
		/// carries no property name.
		/// </summary>
		public static readonly EntityInstanceProperty<Common.Analysis.SoilAnalysis.SoilAnalysisDescription, SoilAnalysisDescriptionView> SoilAnalysisDescriptionViewInstance = new EntityInstanceProperty<Common.Analysis.SoilAnalysis.SoilAnalysisDescription, SoilAnalysisDescriptionView>();
		/// <summary>
		/// Each value descriptor carries the property name string that the DependOn attributes
		/// below refer to, such as "ImageId", "FarmGroupId", "LaboratoryId" and "Date".
		/// </summary>
		public static readonly EntityValueProperty<Common.Analysis.SoilAnalysis.SoilAnalysisDescription, SoilAnalysisDescriptionView, DateTime?> DateProperty = new EntityValueProperty<Common.Analysis.SoilAnalysis.SoilAnalysisDescription, SoilAnalysisDescriptionView, DateTime?>("Date");
		public static readonly EntityValueProperty<Common.Analysis.SoilAnalysis.SoilAnalysisDescription, SoilAnalysisDescriptionView, DateTime?> CollectDateProperty = new EntityValueProperty<Common.Analysis.SoilAnalysis.SoilAnalysisDescription, SoilAnalysisDescriptionView, DateTime?>("CollectDate");
		public static readonly EntityValueProperty<Common.Analysis.SoilAnalysis.SoilAnalysisDescription, SoilAnalysisDescriptionView, string> NameProperty = new EntityValueProperty<Common.Analysis.SoilAnalysis.SoilAnalysisDescription, SoilAnalysisDescriptionView, string>("Name");
		public static readonly EntityValueProperty<Common.Analysis.SoilAnalysis.SoilAnalysisDescription, SoilAnalysisDescriptionView, string> NumberProperty = new EntityValueProperty<Common.Analysis.SoilAnalysis.SoilAnalysisDescription, SoilAnalysisDescriptionView, string>("Number");
		public static readonly EntityValueProperty<Common.Analysis.SoilAnalysis.SoilAnalysisDescription, SoilAnalysisDescriptionView, string> CommentProperty = new EntityValueProperty<Common.Analysis.SoilAnalysis.SoilAnalysisDescription, SoilAnalysisDescriptionView, string>("Comment");
		public static readonly EntityValueProperty<Common.Analysis.SoilAnalysis.SoilAnalysisDescription, SoilAnalysisDescriptionView, bool> IsVisibleProperty = new EntityValueProperty<Common.Analysis.SoilAnalysis.SoilAnalysisDescription, SoilAnalysisDescriptionView, bool>("IsVisible");
		public static readonly EntityValueProperty<Common.Analysis.SoilAnalysis.SoilAnalysisDescription, SoilAnalysisDescriptionView, Guid> FarmGroupIdProperty = new EntityValueProperty<Common.Analysis.SoilAnalysis.SoilAnalysisDescription, SoilAnalysisDescriptionView, Guid>("FarmGroupId");
		/// <summary>
		/// Nullable, unlike FarmGroupId and ImageId; LaboratoryName treats both null and Guid.Empty
		/// as no laboratory.
		/// </summary>
		public static readonly EntityValueProperty<Common.Analysis.SoilAnalysis.SoilAnalysisDescription, SoilAnalysisDescriptionView, Guid?> LaboratoryIdProperty = new EntityValueProperty<Common.Analysis.SoilAnalysis.SoilAnalysisDescription, SoilAnalysisDescriptionView, Guid?>("LaboratoryId");
		public static readonly EntityValueProperty<Common.Analysis.SoilAnalysis.SoilAnalysisDescription, SoilAnalysisDescriptionView, Guid> ImageIdProperty = new EntityValueProperty<Common.Analysis.SoilAnalysis.SoilAnalysisDescription, SoilAnalysisDescriptionView, Guid>("ImageId");

		public SoilAnalysisDescriptionView()
		{
		}

		public DateTime? Date
		{
			get
			{
				return GetValue<DateTime?>(DateProperty);
			}
			set
			{
				SetValue<DateTime?>(DateProperty, value);
			}
		}

		public DateTime? CollectDate
		{
			get
			{
				return GetValue<DateTime?>(CollectDateProperty);
			}
			set
			{
				SetValue<DateTime?>(CollectDateProperty, value);
			}
		}

		public string Name
		{
			get
			{
				return GetValue<string>(NameProperty);
			}
			set
			{
				SetValue<string>(NameProperty, value);
			}
		}

		public string Number
		{
			get
			{
				return GetValue<string>(NumberProperty);
			}
			set
			{
				SetValue<string>(NumberProperty, value);
			}
		}

		public string Comment
		{
			get
			{
				return GetValue<string>(CommentProperty);
			}
			set
			{
				SetValue<string>(CommentProperty, value);
			}
		}

		public bool IsVisible
		{
			get
			{
				return GetValue<bool>(IsVisibleProperty);
			}
			set
			{
				SetValue<bool>(IsVisibleProperty, value);
			}
		}

		public Guid FarmGroupId
		{
			get
			{
				return GetValue<Guid>(FarmGroupIdProperty);
			}
			set
			{
				SetValue<Guid>(FarmGroupIdProperty, value);
			}
		}

		public Guid? LaboratoryId
		{
			get
			{
				return GetValue<Guid?>(LaboratoryIdProperty);
			}
			set
			{
				SetValue<Guid?>(LaboratoryIdProperty, value);
			}
		}

		public Guid ImageId
		{
			get
			{
				return GetValue<Guid>(ImageIdProperty);
			}
			set
			{
				SetValue<Guid>(ImageIdProperty, value);
			}
		}

		[DependOn("ImageId")]
		public object PathImageComputed
		{
			get
			{
				// Asks the image data provider for the image stored under ImageId and returns its
				// IdResource, typed as object; the DependOn attribute ties this value to ImageId.
				return Module.InstanceFor<ImageDataProvider>(ImageDataProvider.ContextDescription).KeyToImage(ImageId).IdResource;
			}
		}

		[DependOn("FarmGroupId")]
		public RightType LaboratoryOverrideRightType
		{
			get
			{
				// Any non-empty farm group grants Acces; Guid.Empty falls through to Lecture.
				if (FarmGroupId != Guid.Empty)
					return RightType.Acces;
				return RightType.Lecture;
			}
		}

		[DependOn("LaboratoryId")]
		public string LaboratoryName
		{
			get
			{
				// Null or empty id returns an empty string before any provider is called.
				if (GuidHelper.IsNullOrEmpty(LaboratoryId))
					return "";
				BusinessResult businessResult;
				// The returned entities are not used; the call's business result is passed to
				// CheckBusinessResult, and GetEntity below is then called on the same provider for
				// the laboratories of this farm group.
				Module.InstanceFor<LookupExternalThirdDataProvider>(LookupExternalThirdDataProvider.Description).GetEntities(new LookupExternalThirdFilter()
				{
					FarmGroupId = FarmGroupId,
					ThirdKinds = ThirdKinds.Laboratory
				}, out businessResult);
				CheckBusinessResult(businessResult);
				// The cast cannot meet null here, because the null case returned above.
				var laboratory = Module.InstanceFor<LookupExternalThirdDataProvider>(LookupExternalThirdDataProvider.Description).GetEntity((Guid)LaboratoryId);
				// An id the provider does not know also yields an empty string rather than null.
				return laboratory == null ? "" : laboratory.Name;
			}
		}

		[DependOn("Date")]
		public Brush CellForeground
		{
			get
			{
				// SoilAnalysisUIRule picks the brush from the analysis date and the default
				// harvest year; only Date is declared as a dependency, and the harvest year is
				// read anew on each call.
				return SoilAnalysisUIRule.ForegroundColor(Date, DefaultHarvestYear);
			}
		}

		public int? DefaultHarvestYear
		{
			get
			{
				// The harvest year id comes from the shared default filter settings in
				// PVContextManager, not from this entity.
				LookupHarvestYear harvestYear = Module.InstanceFor<Core.List.HarvestYear.LookupHarvestYearDataProvider>(Core.List.HarvestYear.LookupHarvestYearDataProvider.ApplicationDescription).GetEntity(Common.PVContextManager.DefaultFilterSettings.HarvestYearId);
				// When no harvest year is found, an empty int? (null) is returned instead of a
				// year.
				return harvestYear == null ? new int?() : harvestYear.YearId;
			}
		}
	}
}
