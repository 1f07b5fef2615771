/*
 * Wraps a third-to-farm-group right entity whose only field declared here is Id. CityName and
 * NationalIdentification are looked up from LookupFarmGroupDataProvider by that Id on every read.
 * Both return an empty string when there is no module or no matching farm group.
 */
using System;
using Lanlavik.Data;
using Lanlavik.Windows.Data;
using Lanlavik.PV.Common.Third;
using Lanlavik.PV.Common.Third.Farm;
using Lanlavik.PV.Core.Third.Farm;
using Lanlavik.Windows.Data.PropertyDescription;
using Lanlavik.ComponentModel;

namespace Lanlavik.PV.Core.Third
{
	/// <summary>
	/// Third-FarmGroup right
	/// </summary>
	public class ThirdFarmGroupRightView : EntityViewBase<ThirdFarmGroupRight>
	{
		#region Constructors

		/// <summary>
		/// Initializes a new instance of the &lt;see cref="ThirdFarmGroupRightView"&gt; class.
		/// </summary>
		public ThirdFarmGroupRightView()
		{ }
		#endregion

		#region Property descriptions

		/// <summary>
		/// These ViewValueProperty descriptions back the computed properties below, which have no
		/// setters and never call GetValue.
		/// </summary>
		public static ViewValueProperty<ThirdFarmGroupRight, ThirdFarmGroupRightView, string> CityNameProperty = new ViewValueProperty<ThirdFarmGroupRight, ThirdFarmGroupRightView, string>("CityName");
		public static ViewValueProperty<ThirdFarmGroupRight, ThirdFarmGroupRightView, string> NationalIdentificationProperty = new ViewValueProperty<ThirdFarmGroupRight, ThirdFarmGroupRightView, string>("NationalIdentification");

		public static readonly EntityInstanceProperty<ThirdFarmGroupRight, ThirdFarmGroupRightView> ThirdFarmRightViewInstance = new EntityInstanceProperty<ThirdFarmGroupRight, ThirdFarmGroupRightView>();

		public static readonly EntityValueProperty<ThirdFarmGroupRight, ThirdFarmGroupRightView, Guid> IdProperty = new EntityValueProperty<ThirdFarmGroupRight, ThirdFarmGroupRightView, Guid>("Id");

		#endregion

		#region public properties
		[DependOn("Id")]
		public string CityName
		{
            get
            {
                // Without a module there is no provider to ask, so the value falls back to an
                // empty string instead of failing.
                if (Module == null)
                    return string.Empty;

                // Each getter makes its own GetEntity call, so reading both CityName and
                // NationalIdentification queries the provider twice.
                LookupFarmGroup entity = Module.InstanceFor<LookupFarmGroupDataProvider>().GetEntity(Id);
                if (entity != null)
                    return entity.CityName;
                else
                    return string.Empty;
            }
		}

		[DependOn("Id")]
		public string NationalIdentification
		{
			get
			{
                if (Module == null)
                    return string.Empty;

                LookupFarmGroup entity = Module.InstanceFor<LookupFarmGroupDataProvider>().GetEntity(Id);
				if (entity != null)
					return entity.NationalIdentification;
				else
					return string.Empty;
			}
		}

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
		#endregion
	}
}
