using System.Collections.Generic;

using Lanlavik.Windows.Data;
using Lanlavik.Windows.Data.Internal;
using Lanlavik.Windows.Data.PropertyDescription;

using Lanlavik.PV.Common.Settings;
using Lanlavik.Windows.Rights;
using Lanlavik.Rights;

namespace Lanlavik.PV.Core.Settings.InputDefaultFilterSettings
{
	// Code generated partially from type Lanlavik.PV.Common.Settings.DefaultFilterSettings using Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator v.12.25.0.2
	/// <summary>
	/// Vue Lanlavik.PV.Common.Settings.DefaultFilterSettings
	/// </summary>
	public partial class DefaultFilterSettingsView : EntityViewBase<Lanlavik.PV.Common.Settings.DefaultFilterSettings>
	{
	    #region Entity Properties
		/// <summary>
        /// Identifiant d'exploitation utilisé par défaut
        /// </summary>
        public System.Guid HarvestYearId
        {
			get
            {
				// Reads go through the property descriptor rather than a backing field, so the
				// view always shows the entity's current value.
				return GetValue(HarvestYearIdProperty);
			}
            set
            {
				// Writes go through the property descriptor, which stores the value on the
				// underlying entity rather than keeping a separate copy in the view.
				SetValue(HarvestYearIdProperty, value);
			}
        }
		/// <summary>
        /// Liste des identifiants de tous les sites utilisés par défaut
        /// </summary>
        public IList<System.Guid> FarmIds
        {
			get
            {
				// The list is the one held for the entity. Changing its items changes the default
				// site filter.
				return GetValue(FarmIdsProperty);
			}
            set
            {
				SetValue(FarmIdsProperty, value);
			}
        }
		/// <summary>
        /// Liste des identifiants des groupes de sites utilisés par défaut
        /// </summary>
        public IList<System.Guid> FarmGroupIds
        {
			// Same handling as FarmIds, applied to the default site groups.
			get
            {
				return GetValue(FarmGroupIdsProperty);
			}
            set
            {
				SetValue(FarmGroupIdsProperty, value);
			}
        }
		/// <summary>
        /// Liste des identifiants des clients utilisés par défaut
        /// </summary>
        public IList<System.Guid> CompanyIds
        {
			// Same handling as FarmIds, applied to the default clients.
			get
            {
				return GetValue(CompanyIdsProperty);
			}
            set
            {
				SetValue(CompanyIdsProperty, value);
			}
        }
		/// <summary>
        /// Boolean permettant de récupérer s'il faut ouvrir la liste des sites ou le planning au démarrage de l'application
        /// </summary>
        public bool IsShowOnLoad
        {
			get
            {
				return GetValue(IsShowOnLoadProperty);
			}
            set
            {
				SetValue(IsShowOnLoadProperty, value);
			}
        }
		/// <summary>
        /// Boolean permettant de récupérer si les filtres doivent être pré-chargés à chaque ouverture de PV ou non
        /// </summary>
        public bool IsSettingsAlwaysUpdated
        {
			get
            {
				return GetValue(IsSettingsAlwaysUpdatedProperty);
			}
            set
            {
				SetValue(IsSettingsAlwaysUpdatedProperty, value);
			}
        }
		/// <summary>
        /// Boolean visible pour PV Mobile en fonction de feature
        /// </summary>
        public bool DisplayOnlyVisibleInList
        {
			get
            {
				return GetValue(DisplayOnlyVisibleInListProperty);
			}
            set
            {
				SetValue(DisplayOnlyVisibleInListProperty, value);
			}
        }
		/// <summary>
		/// This is the screen opened at startup. It may be replaced by Planning when the view
		/// initializes and the user lacks the right to the chosen screen.
		/// </summary>
		public StartingScreen StartingScreen
		{
			get
			{
				return GetValue(StartingScreenProperty);
			}
			set
			{
				SetValue(StartingScreenProperty, value);
			}
		}
		/// <summary>
		/// Affiche seulement les fermes visibles dans leur groupe de fermes
		/// </summary>
		public bool DisplayOnlyFarmsOfFarmGroups
		{
			get
			{
				return GetValue(DisplayOnlyFarmsOfFarmGroupsProperty);
			}
			set
			{
				SetValue(DisplayOnlyFarmsOfFarmGroupsProperty, value);
			}
		}
		/// <summary>
		/// Read and written through the view like the other entity properties. The value is kept as
		/// a string, not a Guid.
		/// </summary>
		public string MobileOnlyOADCustomerId
		{
			get
			{
				return GetValue(MobileOnlyOADCustomerIdProperty);
			}
			set
			{
				SetValue(MobileOnlyOADCustomerIdProperty, value);
			}
		}
		/// <summary>
		/// Same handling as MobileOnlyOADCustomerId. It is a string value stored on the entity.
		/// </summary>
		public string MobileOnlyCustomerId
		{
			get
			{
				return GetValue(MobileOnlyCustomerIdProperty);
			}
			set
			{
				SetValue(MobileOnlyCustomerIdProperty, value);
			}
		}		
		#endregion
		static DefaultFilterSettingsView ()
		{
			// The handler is attached to a static instance property, so it is subscribed once
			// for the type rather than once per DefaultFilterSettingsView created.
			DefaultFilterSettingsViewInstance.Initialized += DefaultFilterSettingsViewInstance_Initialized;
		}
		/// <summary>
		/// Runs each time the instance property is initialized. If the user has no right to the
		/// chosen startup screen, the setting falls back to Planning. Planning is never checked,
		/// and screens not listed here are kept as they are.
		/// </summary>
		private static void DefaultFilterSettingsViewInstance_Initialized(object sender, EntityInstancePropertyInitializedEventArgs<Lanlavik.PV.Common.Settings.DefaultFilterSettings, DefaultFilterSettingsView> e)
		{
			// When initialization comes from assigning the view itself, the startup screen is left
			// untouched. Only the other triggers can change it.
			if (e.Trigger == EntityInstancePropertyInitializedTrigger.EntityViewSet)
			{
				return;
			}
			else if (e.EntityView.StartingScreen == StartingScreen.Farms && FunctionManager.Instance.GetFunction("54").RightType == RightType.None)
			{
				// The fallback is written to the underlying entity rather than through the view
				// setter. This changes the stored setting itself, so it persists beyond this
				// screen.
				e.EntityView.Entity.StartingScreen = StartingScreen.Planning;
			}
			else if (e.EntityView.StartingScreen == StartingScreen.SamplingMap && FunctionManager.Instance.GetFunction("100").RightType == RightType.None)
			{
				e.EntityView.Entity.StartingScreen = StartingScreen.Planning;
			}
			else if (e.EntityView.StartingScreen == StartingScreen.CropMap && FunctionManager.Instance.GetFunction("66").RightType == RightType.None)
			{
				e.EntityView.Entity.StartingScreen = StartingScreen.Planning;
			}
			else if (e.EntityView.StartingScreen == StartingScreen.Scouting && FunctionManager.Instance.GetFunction("275").RightType == RightType.None)
			{
				e.EntityView.Entity.StartingScreen = StartingScreen.Planning;
			}

		}
		#region Instance property
		/// <summary>
		/// A single instance property is shared by every view of this type. The Initialized handler
		/// above hooks into it.
		/// </summary>
		public static readonly EntityInstanceProperty<Lanlavik.PV.Common.Settings.DefaultFilterSettings, DefaultFilterSettingsView> DefaultFilterSettingsViewInstance = new EntityInstanceProperty<Lanlavik.PV.Common.Settings.DefaultFilterSettings, DefaultFilterSettingsView>();
		#endregion
		#region Property Descriptions
		/// <summary>
        /// Identifiant d'exploitation utilisé par défaut
        /// </summary>
        public static readonly EntityValueProperty<Lanlavik.PV.Common.Settings.DefaultFilterSettings, DefaultFilterSettingsView, System.Guid> HarvestYearIdProperty = new EntityValueProperty<Lanlavik.PV.Common.Settings.DefaultFilterSettings, DefaultFilterSettingsView, System.Guid>("HarvestYearId");
		/// <summary>
        /// Liste des identifiants de tous les sites utilisés par défaut
        /// </summary>
        public static readonly EntityListPrimitiveProperty<Lanlavik.PV.Common.Settings.DefaultFilterSettings, DefaultFilterSettingsView, System.Guid> FarmIdsProperty = new EntityListPrimitiveProperty<Lanlavik.PV.Common.Settings.DefaultFilterSettings, DefaultFilterSettingsView, System.Guid>("FarmIds");
		/// <summary>
        /// Liste des identifiants des groupes de sites utilisés par défaut
        /// </summary>
        public static readonly EntityListPrimitiveProperty<Lanlavik.PV.Common.Settings.DefaultFilterSettings, DefaultFilterSettingsView, System.Guid> FarmGroupIdsProperty = new EntityListPrimitiveProperty<Lanlavik.PV.Common.Settings.DefaultFilterSettings, DefaultFilterSettingsView, System.Guid>("FarmGroupIds");
		/// <summary>
        /// Liste des identifiants des clients utilisés par défaut
        /// </summary>
        public static readonly EntityListPrimitiveProperty<Lanlavik.PV.Common.Settings.DefaultFilterSettings, DefaultFilterSettingsView, System.Guid> CompanyIdsProperty = new EntityListPrimitiveProperty<Lanlavik.PV.Common.Settings.DefaultFilterSettings, DefaultFilterSettingsView, System.Guid>("CompanyIds");
		/// <summary>
        /// Boolean permettant de récupérer s'il faut ouvrir la liste des sites ou le planning au démarrage de l'application
        /// </summary>
        public static readonly EntityValueProperty<Lanlavik.PV.Common.Settings.DefaultFilterSettings, DefaultFilterSettingsView, bool> IsShowOnLoadProperty = new EntityValueProperty<Lanlavik.PV.Common.Settings.DefaultFilterSettings, DefaultFilterSettingsView, bool>("IsShowOnLoad");
		/// <summary>
        /// Boolean permettant de récupérer si les filtres doivent être pré-chargés à chaque ouverture de PV ou non
        /// </summary>
        public static readonly EntityValueProperty<Lanlavik.PV.Common.Settings.DefaultFilterSettings, DefaultFilterSettingsView, bool> IsSettingsAlwaysUpdatedProperty = new EntityValueProperty<Lanlavik.PV.Common.Settings.DefaultFilterSettings, DefaultFilterSettingsView, bool>("IsSettingsAlwaysUpdated");
		/// <summary>
        /// Boolean visible pour PV Mobile en fonction de feature
        /// </summary>
        public static readonly EntityValueProperty<Lanlavik.PV.Common.Settings.DefaultFilterSettings, DefaultFilterSettingsView, bool> DisplayOnlyVisibleInListProperty = new EntityValueProperty<Lanlavik.PV.Common.Settings.DefaultFilterSettings, DefaultFilterSettingsView, bool>("DisplayOnlyVisibleInList");
		/// <summary>
		/// The name passed here has to match the StartingScreen property of DefaultFilterSettings,
		/// because values are read and written by that name.
		/// </summary>
		public static readonly EntityValueProperty<Lanlavik.PV.Common.Settings.DefaultFilterSettings, DefaultFilterSettingsView, StartingScreen> StartingScreenProperty = new EntityValueProperty<Lanlavik.PV.Common.Settings.DefaultFilterSettings, DefaultFilterSettingsView, StartingScreen>("StartingScreen");
		/// <summary>
		/// Affiche seulement les fermes visibles dans leur groupe de fermes
		/// </summary>
		public static readonly EntityValueProperty<Lanlavik.PV.Common.Settings.DefaultFilterSettings, DefaultFilterSettingsView, bool> DisplayOnlyFarmsOfFarmGroupsProperty = new EntityValueProperty<Lanlavik.PV.Common.Settings.DefaultFilterSettings, DefaultFilterSettingsView, bool>("DisplayOnlyFarmsOfFarmGroups");
		/// <summary>
		/// Id unique du OAD client dans laquelle le produit est activé côté web mobile
		/// </summary>
		public static readonly ViewBase<DefaultFilterSettings>.EntityValueProperty<DefaultFilterSettingsView, string> MobileOnlyOADCustomerIdProperty = new ViewBase<DefaultFilterSettings>.EntityValueProperty<DefaultFilterSettingsView, string>("MobileOnlyOADCustomerId");
		/// <summary>
		/// Id unique de l'exploitation en cours côté web mobile
		/// </summary>
		public static readonly ViewBase<DefaultFilterSettings>.EntityValueProperty<DefaultFilterSettingsView, string> MobileOnlyCustomerIdProperty = new ViewBase<DefaultFilterSettings>.EntityValueProperty<DefaultFilterSettingsView, string>("MobileOnlyCustomerId");
		#endregion
	}
}
