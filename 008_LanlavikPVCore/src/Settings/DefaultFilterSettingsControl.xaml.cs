/*
 * Hosts the default filter rows for company, farm, harvest year and farm group, with right-type
 * and selection-mode dependency properties that those rows reach through their data context.
 * Construction wires Initialize handlers onto the farm and farm-group lookups, and sets the
 * company and farm overrides to System when the matching function is absent or itself System. The
 * other right types keep their Forbidden default. Before the farm lookup loads, company ids from
 * the host module's current item are merged into its filter, but only while the company lookup is
 * visible. A caller may inject one extra element into a dedicated panel.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Documents;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.Third.Farm;
using Lanlavik.PV.Common.List.HarvestYear;
using Lanlavik.PV.Common.Settings;
using Lanlavik.PV.Core.Settings;
using Lanlavik.PV.Core.Settings.InputDefaultFilterSettings;
using Lanlavik.Rights;
using Lanlavik.Windows;
using Lanlavik.Windows.Controls;
using Lanlavik.Windows.Lookups;
using Lanlavik.Windows.Lookups.Internal;
using Lanlavik.Windows.Rights;

namespace Lanlavik.PV.Core.Settings
{
	/// <summary>
	/// Interaction logic for DefaultFilterSettingsControl.xaml
	/// </summary>
	public partial class DefaultFilterSettingsControl : UIControl
	{
		public DefaultFilterSettingsControl()
		{
			InitializeComponent();
			// Pointing these rows at the control itself, rather than at the inherited data
			// context, lets bindings inside them reach the override and selection-mode properties
			// below.
			xRowCompany.DataContext = this;
			xRowFarm.DataContext = this;
			xRowHarvestYear.DataContext = this;
			xRowFarmGroup.DataContext = this;
			// LookupEvents is indexed by the lookup control, so each handler runs only for that
			// control; the two handlers share a name, and the EventHandler argument type picks the
			// farm or the farm-group overload.
			UILookupModuleBase<Lanlavik.PV.Core.Third.Farm.LookupFarmModule, LookupFarm, Lanlavik.PV.Core.Third.Farm.InputFarm.LookupFarmView, Guid, LookupFarmFilter, Lanlavik.PV.Core.Third.Farm.InputFarm.LookupFarmFilterView>.LookupEvents[xDefaultFilterSettingsControlLookupFarms].Initialize += new EventHandler<InitializeLookupModuleEventArgs<LookupFarmFilter>>(DefaultFilterSettingsControl_Initialize);
            UILookupModuleBase<Lanlavik.PV.Core.Third.Farm.LookupFarmGroupModule, LookupFarmGroup, Lanlavik.PV.Core.Third.Farm.LookupFarmGroupView, Guid, LookupFarmGroupFilter, Lanlavik.PV.Core.Third.Farm.LookupFarmGroupFilterView>.LookupEvents[xDefaultFilterSettingsControlLookupFarmsGroup].Initialize += new EventHandler<InitializeLookupModuleEventArgs<LookupFarmGroupFilter>>(DefaultFilterSettingsControl_Initialize);

			// A missing function is treated like a System right, so either case sets the company
			// override to System.
			if (FunctionManager.Instance.GetFunction("CompanyMaster") == null || FunctionManager.Instance.GetFunction("CompanyMaster").RightType == RightType.System)
			{
				SetValue(CompaniesOverrideRightTypeProperty, RightType.System);
			}

            // The farm override follows the same rule, keyed on function id 10229.
            if (FunctionManager.Instance.GetFunction("10229") == null || FunctionManager.Instance.GetFunction("10229").RightType == RightType.System)
			{
				SetValue(FarmsOverrideRightTypeProperty, RightType.System);
			}
		}

		public FrameworkElement DefaultFilterSettingsAddableControl
		{
			get
			{
				return (FrameworkElement)GetValue(DefaultFilterSettingsAddableControlProperty);
			}
			set { SetValue(DefaultFilterSettingsAddableControlProperty, value); }
		}

		
		/// <summary>
		/// Defaults to null; the callback ignores null and non-FrameworkElement values, so clearing
		/// the property leaves the last injected element displayed.
		/// </summary>
		public static readonly DependencyProperty DefaultFilterSettingsAddableControlProperty =
			DependencyProperty.Register("DefaultFilterSettingsAddableControl", typeof(FrameworkElement), typeof(DefaultFilterSettingsControl), new UIPropertyMetadata(null, DefaultFilterSettingsAddableControlPropertyChangedCallback));

		private static void DefaultFilterSettingsAddableControlPropertyChangedCallback(DependencyObject sender, DependencyPropertyChangedEventArgs e)
		{
			DefaultFilterSettingsControl control = sender as DefaultFilterSettingsControl;
			if (control != null && e.NewValue as FrameworkElement != null)
			{
				// Clearing before adding makes each new value replace whatever the panel held.
				control.xDefaultFilterSettingsAddableControl.Children.Clear();
				control.xDefaultFilterSettingsAddableControl.Children.Add(e.NewValue as FrameworkElement);
			}
		}		

		public RightType FarmsOverrideRightType
		{
			get
			{
				return (RightType)GetValue(FarmsOverrideRightTypeProperty);
			}
			set { SetValue(FarmsOverrideRightTypeProperty, value); }
		}

		

		/// <summary>
		/// All four right-type overrides default to Forbidden until set.
		/// </summary>
		public static readonly DependencyProperty FarmsOverrideRightTypeProperty =
			DependencyProperty.Register("FarmsOverrideRightType", typeof(RightType), typeof(DefaultFilterSettingsControl), new UIPropertyMetadata(RightType.Forbidden));

		public RightType FarmsGroupOverrideRightType
		{
			get
			{
				return (RightType)GetValue(FarmsGroupOverrideRightTypeProperty);
			}
			set {
                // The width follows the value only when this wrapper is used, e.g. System gives
                // 100 and Forbidden gives 140; setting the dependency property through SetValue or
                // a binding leaves the width unchanged.
                if (value == RightType.System) {
                    xTablePanelFirstColumn.Width = 100;
                }
                else {
                    xTablePanelFirstColumn.Width = 140;
                }                
                SetValue(FarmsGroupOverrideRightTypeProperty, value); }
		}

        public static readonly DependencyProperty FarmsGroupOverrideRightTypeProperty =
            DependencyProperty.Register("FarmsGroupOverrideRightType", typeof(RightType), typeof(DefaultFilterSettingsControl), new UIPropertyMetadata(RightType.Forbidden));


        public RightType CompaniesOverrideRightType
		{
			get
			{
				return (RightType)GetValue(CompaniesOverrideRightTypeProperty);
			}
			set { SetValue(CompaniesOverrideRightTypeProperty, value); }
		}

		

		public static readonly DependencyProperty CompaniesOverrideRightTypeProperty =
			DependencyProperty.Register("CompaniesOverrideRightType", typeof(RightType), typeof(DefaultFilterSettingsControl), new UIPropertyMetadata(RightType.Forbidden));

		public RightType HarvestYearOverrideRightType
		{
			get
			{
				return (RightType)GetValue(HarvestYearOverrideRightTypeProperty);
			}
			set { SetValue(HarvestYearOverrideRightTypeProperty, value); }
		}

		public static readonly DependencyProperty HarvestYearOverrideRightTypeProperty =
			DependencyProperty.Register("HarvestYearOverrideRightType", typeof(RightType), typeof(DefaultFilterSettingsControl), new UIPropertyMetadata(RightType.Forbidden));

		public LookupSelectionMode FarmsSelectionMode
		{
			get
			{
				return (LookupSelectionMode)GetValue(FarmsSelectionModeProperty);
			}
			set { SetValue(FarmsSelectionModeProperty, value); }
		}
		public static readonly DependencyProperty FarmsSelectionModeProperty =
			DependencyProperty.Register("FarmsSelectionMode", typeof(LookupSelectionMode), typeof(DefaultFilterSettingsControl), new UIPropertyMetadata(LookupSelectionMode.Single));

		private void DefaultFilterSettingsControl_Initialize(object sender, InitializeLookupModuleEventArgs<LookupFarmFilter> e)
		{
			// Company ids are merged only while the company lookup is shown; otherwise the farm
			// filter is left as the lookup built it.
			if (xDefaultFilterSettingsControlLookupCompanies.Visibility == Visibility.Visible)
			{
				e.Params.LoadingLevel = LoadingLevel.Full;
				DefaultFilterSettingsView currentItem;
				// The data context is expected to be either the default-filter module or
				// UpdateSAVModule; any other type makes the cast below throw InvalidCastException.
				if (xDefaultFilterSettingsControlLookupFarms.DataContext is InputDefaultFilterSettingsModule)
				{
					currentItem = ((InputDefaultFilterSettingsModule)xDefaultFilterSettingsControlLookupFarms.DataContext).CurrentItem;
				}
				else
				{
					currentItem = ((Lanlavik.PV.Core.Economic.UpdateSAVModule)xDefaultFilterSettingsControlLookupFarms.DataContext).CurrentItem;
				}
				
				// Copying stops once the current item reports itself initialized, and a null
				// CompanyIds adds nothing.
				if (currentItem.CompanyIds != null && !currentItem.IsInitialized)
				{
					foreach (Guid companyId in currentItem.CompanyIds)
					{
						// The list is created on the first id only, so an empty CompanyIds leaves
						// e.Params.CompanyIds as it was, possibly null.
						if (e.Params.CompanyIds == null)
						{
							e.Params.CompanyIds = new List<Guid>();
						}
						// Skips ids already present: with item ids {A, B} and params {B}, the
						// result is {B, A}.
						if (!e.Params.CompanyIds.Contains(companyId))
						{
							e.Params.CompanyIds.Add(companyId);
						}
					}
				}
			}
		}

        /// <summary>
        /// The farm-group lookup always loads fully, whether or not the company lookup is visible.
        /// </summary>
        private void DefaultFilterSettingsControl_Initialize(object sender, InitializeLookupModuleEventArgs<LookupFarmGroupFilter> e) {
            e.Params.LoadingLevel = LoadingLevel.Full;            
        }
	}
}
