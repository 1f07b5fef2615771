/*
 * A sidebar toggle button and its menu items that show and change map label settings: whether
 * labels are visible, whether they follow the active sheet or all sheets, and which geometry kinds
 * carry labels. Checked states are read from the MapSettings returned by SettingsManager, while
 * every change goes through ChangeSettings, which loads a fresh InputMapSettingsModule, edits its
 * MapUserSettings and saves it. The map module in DataContext raises UpdateMapSettings, which
 * keeps the toggle's checked state current; the handler is attached on Loaded and detached on
 * Unloaded.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;
using Lanlavik.PV.Common.Control;
using Lanlavik.PV.Common.Map;
using Lanlavik.PV.Common.Settings;
using Lanlavik.PV.Core.Map.UIMapForm;
using Lanlavik.PV.Core.Settings;
using Lanlavik.PV.Core.Settings.InputMapSettings;
using Lanlavik.Windows;
using Lanlavik.Windows.Data;

namespace Lanlavik.PV.Core.Map.SideBar.Display
{
	/// <summary>
	/// Interaction logic for LabelsButton.xaml
	/// </summary>
	public partial class LabelsButton : UIControl
	{
		/// <summary>
		/// Map module taken from DataContext on Loaded and kept so its event handler can be removed
		/// on Unloaded, where it is reset to null.
		/// </summary>
		private IMapModule _module;

		public LabelsButton()
		{
			InitializeComponent();
			Loaded += LabelsButton_Loaded;
			Unloaded += LabelsButton_Unloaded;
		}

		private void LabelsButton_Unloaded(object sender, RoutedEventArgs e)
		{
			if (_module != null)
			{
				// Removing the handler stops the module's event from keeping a reference to this
				// control after it leaves the visual tree.
				_module.UpdateMapSettings -= LabelsButton_UpdateMapSettings;
				_module = null;
			}
		}

		private void LabelsButton_Loaded(object sender, RoutedEventArgs e)
		{
			// IsLabelVisible is numeric, and any nonzero value checks the button.
			xLabelsButton.IsChecked = MapSettings.MapUserSettings.IsLabelVisible != 0;

			if (DataContext != null)
			{
				_module = DataContext as IMapModule;

				_module.UpdateMapSettings += LabelsButton_UpdateMapSettings;
			}
		}

		private void LabelsButton_UpdateMapSettings(object sender, InputMapSettingsNotifierEventArgs e)
		{
			xLabelsButton.IsChecked = e.Settings.MapUserSettings.IsLabelVisible != 0;
		}

		/// <summary>
		/// Fetched from SettingsManager on every access, so each read sees whatever settings it
		/// currently returns.
		/// </summary>
		public MapSettings MapSettings
		{
			get { return Lanlavik.PV.Core.Settings.SettingsManager.GetSettings<MapSettings>(); }
		}

		/// <summary>
		/// Edits are made on a newly loaded settings module, not on MapSettings. The action runs
		/// between BeginEdit and EndEdit, and SaveExecutedDefault, called with this control, then
		/// stores the result.
		/// </summary>
		private void ChangeSettings(Action<MapUserSettingsView> action)
		{
			InputMapSettingsModule module = new InputMapSettingsModule();
			module.LoadData();

			module.CurrentItem.MapUserSettings.BeginEdit();
			action(module.CurrentItem.MapUserSettings);
			module.CurrentItem.MapUserSettings.EndEdit();

			module.Manager.SaveExecutedDefault(this);
		}
		
		private void ActiveSheetMenuItem_Click(object sender, RoutedEventArgs e)
		{
			ChangeSettings(view => view.LabelKind = DisplayLabelKind.ActiveSheet);
		}

		private void AllSheetMenuItem_Click(object sender, RoutedEventArgs e)
		{
			ChangeSettings(view => view.LabelKind = DisplayLabelKind.AllSheet);
		}

		private void LabelsButton_Click(object sender, RoutedEventArgs e)
		{
			ChangeSettings(view => view.IsLabelVisibleBool = xLabelsButton.IsChecked);
		}

		#region Menu item - PVRibbon Load/Click
		private void PVRibbonOnActiveSheetMenuItem_Loaded(object sender, RoutedEventArgs e)
		{
			((PVRibbonMenuItem)sender).IsChecked = MapSettings.MapUserSettings.LabelKind == DisplayLabelKind.ActiveSheet;
		}

		private void PVRibbonOnAllSheetsMenuItem_Loaded(object sender, RoutedEventArgs e)
		{
			((PVRibbonMenuItem)sender).IsChecked = MapSettings.MapUserSettings.LabelKind == DisplayLabelKind.AllSheet;
		}

		/// <summary>
		/// Checked when the Polygons bit is set in the LabelGeometriesVisibility flags.
		/// </summary>
		private void LabelOnPolygons_Loaded(object sender, RoutedEventArgs e)
		{
			((PVRibbonMenuItem)sender).IsChecked = (MapSettings.MapUserSettings.LabelGeometriesVisibility & LabelGeometriesKind.Polygons) != 0;
		}

		private void LabelOnPolygons_Click(object sender, RoutedEventArgs e)
		{
			// XOR flips only the Polygons bit and leaves the other kinds as they were; for
			// example, Polygons|Lines becomes Lines, and Lines becomes Polygons|Lines.
			ChangeSettings(view => view.LabelGeometriesVisibility ^= LabelGeometriesKind.Polygons);
		}

		private void LabelOnLines_Loaded(object sender, RoutedEventArgs e)
		{
			((PVRibbonMenuItem)sender).IsChecked = (MapSettings.MapUserSettings.LabelGeometriesVisibility & LabelGeometriesKind.Lines) != 0;
		}

		private void LabelOnLines_Click(object sender, RoutedEventArgs e)
		{
			ChangeSettings(view => view.LabelGeometriesVisibility ^= LabelGeometriesKind.Lines);
		}

		private void LabelOnPoints_Loaded(object sender, RoutedEventArgs e)
		{
			((PVRibbonMenuItem)sender).IsChecked = (MapSettings.MapUserSettings.LabelGeometriesVisibility & LabelGeometriesKind.Points) != 0;
		}

		private void LabelOnPoints_Click(object sender, RoutedEventArgs e)
		{
			ChangeSettings(view => view.LabelGeometriesVisibility ^= LabelGeometriesKind.Points);
		}
		#endregion
	}
}
