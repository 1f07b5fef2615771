using System;
using System.CodeDom.Compiler;
using System.Collections.Generic;
using Lanlavik.Windows.Data;
using Lanlavik.Windows.Data.PropertyDescription;
using System.Collections;
using Lanlavik.PV.Common.Settings;
using Lanlavik.PV.Core.BusinessFilter;

namespace Lanlavik.PV.Core.BusinessFilter
{
	/// <summary>
	/// View : DefaultFilterSettingsView
	/// </summary>
	public class DefaultFilterSettingsView: SettingsBaseView<DefaultFilterSettings>
	{
		/// <summary>
		/// Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator
		/// </summary>
		[GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public static readonly EntityInstanceProperty<DefaultFilterSettings, DefaultFilterSettingsView> DefaultFilterSettingsViewInstance = new EntityInstanceProperty<DefaultFilterSettings, DefaultFilterSettingsView>();
		
		#region Properties
		/// <summary>
		/// Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator 
		/// </summary>
		[GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public System.Guid HarvestYearId 
		{ 
			get 
			{
				return GetValue<System.Guid>(HarvestYearIdProperty); 
			}
			set 
			{ 
				SetValue<System.Guid>(HarvestYearIdProperty, value); 
			} 
		}
		
		/// <summary>
		/// Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator 
		/// </summary>
		[GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public System.Collections.Generic.IList<System.Guid> FarmIds 
		{ 
			get 
			{
				return GetValue<System.Collections.Generic.IList<System.Guid>>(FarmIdsProperty); 
			}
			set 
			{ 
				SetValue<System.Collections.Generic.IList<System.Guid>>(FarmIdsProperty, value); 
			} 
		}
		
		/// <summary>
		/// Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator 
		/// </summary>
		[GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public System.Collections.Generic.IList<System.Guid> FarmGroupIds 
		{ 
			get 
			{
				return GetValue<System.Collections.Generic.IList<System.Guid>>(FarmGroupIdsProperty); 
			}
			set 
			{ 
				SetValue<System.Collections.Generic.IList<System.Guid>>(FarmGroupIdsProperty, value); 
			} 
		}
		
		/// <summary>
		/// Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator 
		/// </summary>
		[GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public System.Collections.Generic.IList<System.Guid> CompanyIds 
		{ 
			get 
			{
				return GetValue<System.Collections.Generic.IList<System.Guid>>(CompanyIdsProperty); 
			}
			set 
			{ 
				SetValue<System.Collections.Generic.IList<System.Guid>>(CompanyIdsProperty, value); 
			} 
		}
		
		/// <summary>
		/// Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator 
		/// </summary>
		[GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public System.Nullable<bool> IsShowOnLoad 
		{ 
			get 
			{
				return GetValue<System.Nullable<bool>>(IsShowOnLoadProperty); 
			}
			set 
			{ 
				SetValue<System.Nullable<bool>>(IsShowOnLoadProperty, value); 
			} 
		}
		
		/// <summary>
		/// Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator 
		/// </summary>
		[GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public System.Nullable<bool> DisplayOnlyVisibleInList 
		{ 
			get 
			{
				return GetValue<System.Nullable<bool>>(DisplayOnlyVisibleInListProperty); 
			}
			set 
			{ 
				SetValue<System.Nullable<bool>>(DisplayOnlyVisibleInListProperty, value); 
			} 
		}
		
		/// <summary>
		/// Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator 
		/// </summary>
		[GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public System.Nullable<bool> IsSettingsAlwaysUpdated 
		{ 
			get 
			{
				return GetValue<System.Nullable<bool>>(IsSettingsAlwaysUpdatedProperty); 
			}
			set 
			{ 
				SetValue<System.Nullable<bool>>(IsSettingsAlwaysUpdatedProperty, value); 
			} 
		}
		
		/// <summary>
		/// Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator 
		/// </summary>
		[GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public StartingScreen StartingScreen 
		{ 
			get 
			{
				return GetValue<StartingScreen>(StartingScreenProperty); 
			}
			set 
			{ 
				SetValue<StartingScreen>(StartingScreenProperty, value); 
			} 
		}
		
		/// <summary>
		/// Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator 
		/// </summary>
		[GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public System.Guid ThirdId 
		{ 
			get 
			{
				return GetValue<System.Guid>(ThirdIdProperty); 
			}
			set 
			{ 
				SetValue<System.Guid>(ThirdIdProperty, value); 
			} 
		}
		
		/// <summary>
		/// Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator 
		/// </summary>
		[GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public string MobileOnlyOADCustomerId 
		{ 
			get 
			{
				return GetValue<string>(MobileOnlyOADCustomerIdProperty); 
			}
			set 
			{ 
				SetValue<string>(MobileOnlyOADCustomerIdProperty, value); 
			} 
		}
		
		/// <summary>
		/// Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator 
		/// </summary>
		[GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public string MobileOnlyCustomerId 
		{ 
			get 
			{
				return GetValue<string>(MobileOnlyCustomerIdProperty); 
			}
			set 
			{ 
				SetValue<string>(MobileOnlyCustomerIdProperty, value); 
			} 
		}
		
		/// <summary>
		/// Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator 
		/// </summary>
		[GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public System.Nullable<bool> HaveFarms 
		{ 
			get 
			{
				return GetValue<System.Nullable<bool>>(HaveFarmsProperty); 
			}
			set 
			{ 
				SetValue<System.Nullable<bool>>(HaveFarmsProperty, value); 
			} 
		}
		
		/// <summary>
		/// Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator 
		/// </summary>
		[GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public System.Nullable<bool> HaveFarmGroups 
		{ 
			get 
			{
				return GetValue<System.Nullable<bool>>(HaveFarmGroupsProperty); 
			}
			set 
			{ 
				SetValue<System.Nullable<bool>>(HaveFarmGroupsProperty, value); 
			} 
		}
		
		/// <summary>
		/// Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator 
		/// </summary>
		[GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public System.Nullable<bool> HaveOnlyOneFarmGroup 
		{ 
			get 
			{
				return GetValue<System.Nullable<bool>>(HaveOnlyOneFarmGroupProperty); 
			}
			set 
			{ 
				SetValue<System.Nullable<bool>>(HaveOnlyOneFarmGroupProperty, value); 
			} 
		}
		
		/// <summary>
		/// Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator 
		/// </summary>
		[GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public System.Nullable<bool> DisplayOnlyFarmsOfFarmGroups 
		{ 
			get 
			{
				return GetValue<System.Nullable<bool>>(DisplayOnlyFarmsOfFarmGroupsProperty); 
			}
			set 
			{ 
				SetValue<System.Nullable<bool>>(DisplayOnlyFarmsOfFarmGroupsProperty, value); 
			} 
		}
		#endregion Properties

		#region Descriptors
		#region HarvestYearId

		/// <summary>
		/// Descriptor : HarvestYearId
		/// </summary>
		[GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public static readonly EntityValueProperty<DefaultFilterSettings, DefaultFilterSettingsView, System.Guid> HarvestYearIdProperty = new EntityValueProperty<DefaultFilterSettings, DefaultFilterSettingsView, System.Guid>("HarvestYearId");

		#endregion


		#region FarmIds

		/// <summary>
		/// Descriptor : FarmIds
		/// </summary>
		[GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public static readonly EntityListPrimitiveProperty<DefaultFilterSettings, DefaultFilterSettingsView, System.Guid> FarmIdsProperty = new EntityListPrimitiveProperty<DefaultFilterSettings, DefaultFilterSettingsView, System.Guid>("FarmIds");

		#endregion


		#region FarmGroupIds

		/// <summary>
		/// Descriptor : FarmGroupIds
		/// </summary>
		[GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public static readonly EntityListPrimitiveProperty<DefaultFilterSettings, DefaultFilterSettingsView, System.Guid> FarmGroupIdsProperty = new EntityListPrimitiveProperty<DefaultFilterSettings, DefaultFilterSettingsView, System.Guid>("FarmGroupIds");

		#endregion


		#region CompanyIds

		/// <summary>
		/// Descriptor : CompanyIds
		/// </summary>
		[GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public static readonly EntityListPrimitiveProperty<DefaultFilterSettings, DefaultFilterSettingsView, System.Guid> CompanyIdsProperty = new EntityListPrimitiveProperty<DefaultFilterSettings, DefaultFilterSettingsView, System.Guid>("CompanyIds");

		#endregion


		#region IsShowOnLoad

		/// <summary>
		/// Descriptor : IsShowOnLoad
		/// </summary>
		[GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public static readonly EntityValueProperty<DefaultFilterSettings, DefaultFilterSettingsView, System.Nullable<bool>> IsShowOnLoadProperty = new EntityValueProperty<DefaultFilterSettings, DefaultFilterSettingsView, System.Nullable<bool>>("IsShowOnLoad");

		#endregion


		#region DisplayOnlyVisibleInList

		/// <summary>
		/// Descriptor : DisplayOnlyVisibleInList
		/// </summary>
		[GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public static readonly EntityValueProperty<DefaultFilterSettings, DefaultFilterSettingsView, System.Nullable<bool>> DisplayOnlyVisibleInListProperty = new EntityValueProperty<DefaultFilterSettings, DefaultFilterSettingsView, System.Nullable<bool>>("DisplayOnlyVisibleInList");

		#endregion


		#region IsSettingsAlwaysUpdated

		/// <summary>
		/// Descriptor : IsSettingsAlwaysUpdated
		/// </summary>
		[GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public static readonly EntityValueProperty<DefaultFilterSettings, DefaultFilterSettingsView, System.Nullable<bool>> IsSettingsAlwaysUpdatedProperty = new EntityValueProperty<DefaultFilterSettings, DefaultFilterSettingsView, System.Nullable<bool>>("IsSettingsAlwaysUpdated");

		#endregion


		#region StartingScreen

		/// <summary>
		/// Descriptor : StartingScreen
		/// </summary>
		[GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public static readonly EntityValueProperty<DefaultFilterSettings, DefaultFilterSettingsView, StartingScreen> StartingScreenProperty = new EntityValueProperty<DefaultFilterSettings, DefaultFilterSettingsView, StartingScreen>("StartingScreen");

		#endregion


		#region ThirdId

		/// <summary>
		/// Descriptor : ThirdId
		/// </summary>
		[GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public static readonly EntityValueProperty<DefaultFilterSettings, DefaultFilterSettingsView, System.Guid> ThirdIdProperty = new EntityValueProperty<DefaultFilterSettings, DefaultFilterSettingsView, System.Guid>("ThirdId");

		#endregion


		#region MobileOnlyOADCustomerId

		/// <summary>
		/// Descriptor : MobileOnlyOADCustomerId
		/// </summary>
		[GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public static readonly EntityValueProperty<DefaultFilterSettings, DefaultFilterSettingsView, string> MobileOnlyOADCustomerIdProperty = new EntityValueProperty<DefaultFilterSettings, DefaultFilterSettingsView, string>("MobileOnlyOADCustomerId");

		#endregion


		#region MobileOnlyCustomerId

		/// <summary>
		/// Descriptor : MobileOnlyCustomerId
		/// </summary>
		[GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public static readonly EntityValueProperty<DefaultFilterSettings, DefaultFilterSettingsView, string> MobileOnlyCustomerIdProperty = new EntityValueProperty<DefaultFilterSettings, DefaultFilterSettingsView, string>("MobileOnlyCustomerId");

		#endregion


		#region HaveFarms

		/// <summary>
		/// Descriptor : HaveFarms
		/// </summary>
		[GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public static readonly EntityValueProperty<DefaultFilterSettings, DefaultFilterSettingsView, System.Nullable<bool>> HaveFarmsProperty = new EntityValueProperty<DefaultFilterSettings, DefaultFilterSettingsView, System.Nullable<bool>>("HaveFarms");

		#endregion


		#region HaveFarmGroups

		/// <summary>
		/// Descriptor : HaveFarmGroups
		/// </summary>
		[GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public static readonly EntityValueProperty<DefaultFilterSettings, DefaultFilterSettingsView, System.Nullable<bool>> HaveFarmGroupsProperty = new EntityValueProperty<DefaultFilterSettings, DefaultFilterSettingsView, System.Nullable<bool>>("HaveFarmGroups");

		#endregion


		#region HaveOnlyOneFarmGroup

		/// <summary>
		/// Descriptor : HaveOnlyOneFarmGroup
		/// </summary>
		[GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public static readonly EntityValueProperty<DefaultFilterSettings, DefaultFilterSettingsView, System.Nullable<bool>> HaveOnlyOneFarmGroupProperty = new EntityValueProperty<DefaultFilterSettings, DefaultFilterSettingsView, System.Nullable<bool>>("HaveOnlyOneFarmGroup");

		#endregion


		#region DisplayOnlyFarmsOfFarmGroups

		/// <summary>
		/// Descriptor : DisplayOnlyFarmsOfFarmGroups
		/// </summary>
		[GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public static readonly EntityValueProperty<DefaultFilterSettings, DefaultFilterSettingsView, System.Nullable<bool>> DisplayOnlyFarmsOfFarmGroupsProperty = new EntityValueProperty<DefaultFilterSettings, DefaultFilterSettingsView, System.Nullable<bool>>("DisplayOnlyFarmsOfFarmGroups");

		#endregion
		#endregion Descriptors
	}
}
