/*
 * Ribbon control for the map sidebar that toggles whether traces are visible and selects which
 * kind of traces is displayed. The toggle and menu items take their state from the shared map
 * settings. Each click loads a fresh settings module, changes the user settings between BeginEdit
 * and EndEdit, and saves them as the executed default. While loaded, the control listens to its
 * data context's settings-update event so the toggle follows changes made elsewhere.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Windows;

using Lanlavik.PV.Core.Map.UIMapForm;
using Lanlavik.PV.Core.Settings;
using Lanlavik.Windows;
using Lanlavik.PV.Common.Settings;

namespace Lanlavik.PV.Core.Map.SideBar.Trace
{
	/// <summary>
	/// Interaction logic for DisplayTraceButton.xaml
	/// </summary>
	public partial class DisplayTraceButton : UIControl
	{
		public DisplayTraceButton()
		{
			this.InitializeComponent();
			// Subscribing in Loaded and unsubscribing in Unloaded stops the module's event from
			// keeping a reference to this control once it leaves the visual tree.
			this.Loaded += new RoutedEventHandler(DisplayTraceButton_Loaded);
			this.Unloaded += new RoutedEventHandler(DisplayTraceButton_Unloaded);
		}

		private void DisplayTraceButton_Unloaded(object sender, RoutedEventArgs e)
		{
			if (this.DataContext != null)
			{
				(this.DataContext as IMapModule).UpdateMapSettings -= DisplayTraceButton_UpdateMapSettings;
			}
		}

		private void DisplayTraceButton_Loaded(object sender, RoutedEventArgs e)
		{
			// The toggle is set from stored settings before subscribing, so it is right even if no
			// update event ever fires.
			this.xTracesButton.IsChecked = MapSettings.MapUserSettings.IsTraceVisible;
			if (this.DataContext != null)
			{
				(this.DataContext as IMapModule).UpdateMapSettings += new EventHandler<InputMapSettingsNotifierEventArgs>(DisplayTraceButton_UpdateMapSettings);
			}
		}

		/// <summary>
		/// Applique les settings pour tous les maps
		/// </summary>
		private void DisplayTraceButton_UpdateMapSettings(object sender, InputMapSettingsNotifierEventArgs e)
		{
			// Uses the settings carried by the event instead of reading the settings manager
			// again.
			xTracesButton.IsChecked = e.Settings.MapUserSettings.IsTraceVisible;
		}

		public Common.Settings.MapSettings MapSettings
		{
			get
			{
				// Fetched from the settings manager on every access; this control keeps no copy.
				return SettingsManager.GetSettings<Common.Settings.MapSettings>();
			}
		}

		private void ActiveMenuItem_Click(object sender, RoutedEventArgs e)
		{
			// LoadData fills CurrentItem before it is edited; the three menu handlers differ only
			// in the DisplayTraceKind they store.
			InputMapSettingsModule mapSettingsModule = new InputMapSettingsModule();
			mapSettingsModule.LoadData();
			mapSettingsModule.CurrentItem.MapUserSettings.BeginEdit();
			mapSettingsModule.CurrentItem.MapUserSettings.DisplayTraceKind = Common.Map.DisplayTraceKind.ActiveElements;
			mapSettingsModule.CurrentItem.MapUserSettings.EndEdit();
			mapSettingsModule.Manager.SaveExecutedDefault(this);
		}

		private void NonActiveVisibleSheetsItem_Click(object sender, RoutedEventArgs e)
		{
			InputMapSettingsModule mapSettingsModule = new InputMapSettingsModule();
			mapSettingsModule.LoadData();
			mapSettingsModule.CurrentItem.MapUserSettings.BeginEdit();
			mapSettingsModule.CurrentItem.MapUserSettings.DisplayTraceKind = Common.Map.DisplayTraceKind.NonActiveAndVisibleSheets;
			mapSettingsModule.CurrentItem.MapUserSettings.EndEdit();
			mapSettingsModule.Manager.SaveExecutedDefault(this);
		}

		private void AllMenuItem_Click(object sender, RoutedEventArgs e)
		{
			InputMapSettingsModule mapSettingsModule = new InputMapSettingsModule();
			mapSettingsModule.LoadData();
			mapSettingsModule.CurrentItem.MapUserSettings.BeginEdit();
			mapSettingsModule.CurrentItem.MapUserSettings.DisplayTraceKind = Common.Map.DisplayTraceKind.All;
			mapSettingsModule.CurrentItem.MapUserSettings.EndEdit();
			mapSettingsModule.Manager.SaveExecutedDefault(this);
		}

		private void DisplayButton_Click(object sender, RoutedEventArgs e)
		{
			// Runs after the click has already flipped the toggle, and saves only when the stored
			// flag and the new toggle state differ.
			if (MapSettings.MapUserSettings.IsTraceVisible != xTracesButton.IsChecked)
			{
				InputMapSettingsModule mapSettingsModule = new InputMapSettingsModule();
				mapSettingsModule.LoadData();
				mapSettingsModule.CurrentItem.MapUserSettings.BeginEdit();
				mapSettingsModule.CurrentItem.MapUserSettings.IsTraceVisible = xTracesButton.IsChecked;
				mapSettingsModule.CurrentItem.MapUserSettings.EndEdit();
				mapSettingsModule.Manager.SaveExecutedDefault(this);
			}
		}

		/// <summary>
		/// Each menu item shows as checked on load when the stored DisplayTraceKind equals the kind
		/// that item represents.
		/// </summary>
		private void PVRibbonActivElementsMenuItem_Loaded(object sender, RoutedEventArgs e)
		{
			(sender as Common.Control.PVRibbonMenuItem).IsChecked = MapSettings.MapUserSettings.DisplayTraceKind == Common.Map.DisplayTraceKind.ActiveElements;
		}


		private void PVRibbonNonActiveVisibleSheetsMenuItem_Loaded(object sender, RoutedEventArgs e)
		{
			(sender as Common.Control.PVRibbonMenuItem).IsChecked = MapSettings.MapUserSettings.DisplayTraceKind == Common.Map.DisplayTraceKind.NonActiveAndVisibleSheets;
		}

		private void PVRibbonAllElementsMenuItem_Loaded(object sender, RoutedEventArgs e)
		{
			(sender as Common.Control.PVRibbonMenuItem).IsChecked = MapSettings.MapUserSettings.DisplayTraceKind == Common.Map.DisplayTraceKind.All;
		}
	}
}
