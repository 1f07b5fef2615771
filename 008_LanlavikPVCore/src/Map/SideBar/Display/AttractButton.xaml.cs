/*
 * Keeps the snapping menu items in step with the attraction settings: which geometry is attracted
 * (points, lines or both) and which sheets are searched. Each click handler loads a fresh settings
 * module and changes one of the two values inside a BeginEdit/EndEdit pair. It then saves the
 * module as the executed default, passing the control itself. Check marks come from two paths:
 * each item's Loaded handler reads the current settings from SettingsManager, and the map module's
 * UpdateAttractionSettings event resets every item at once. That event is subscribed on Loaded and
 * released on Unloaded.
 */
using Lanlavik.PV.Common.Control;
using Lanlavik.PV.Common.Map;
using Lanlavik.PV.Common.Settings;
using Lanlavik.PV.Core.Map.UIMapForm;
using Lanlavik.PV.Core.Settings;
using Lanlavik.PV.Core.Settings.InputAttractionSettings;
using Lanlavik.Windows.Data;
using System.Windows;

namespace Lanlavik.PV.Core.Map.SideBar.Display
{
    /// <summary>
    /// Logique d'interaction pour AttractButton.xaml
    /// </summary>
    public partial class AttractButton
    {
        /// <summary>
        /// Map module taken from the DataContext on Loaded; it is kept so Unloaded detaches the
        /// handler from the same instance it was attached to.
        /// </summary>
        private IMapModule _module;

        public AttractButton()
        {
            InitializeComponent();
            // Pairing Loaded with Unloaded means a control removed and re-added to the tree
            // detaches and then re-attaches, instead of stacking handlers on one module.
            Loaded += AttractButton_Loaded;
            Unloaded += AttractButton_Unloaded;
        }

        private void AttractButton_Unloaded(object sender, RoutedEventArgs e)
        {
            // The null check makes Unloaded do nothing when Loaded found no DataContext. Resetting
            // the field afterwards keeps a second Unloaded from removing the handler twice.
            if (_module != null)
            {
                _module.UpdateAttractionSettings -= AttractButton_UpdateAttractionSettings;
                _module = null;
            }
        }

        private void AttractButton_Loaded(object sender, RoutedEventArgs e)
        {
            if (DataContext != null)
            {
                _module = DataContext as IMapModule;
                _module.UpdateAttractionSettings += AttractButton_UpdateAttractionSettings;
            }
        }

        /// <summary>
        /// UpdateAttractionSettings
        /// </summary>
        private void AttractButton_UpdateAttractionSettings(object sender, InputAttractionSettingsNotifierEventArgs e)
        {
            // Points
            if (xVertexSnappingMenuItem != null)
            {
                // The three location items each compare against one AttractWhereKind (Points,
                // PointsAndLines, Lines), so a single value checks exactly one of them. Every
                // named element is null-checked before its check state is set.
                xVertexSnappingMenuItem.IsChecked = e.Settings.AttractWhereKind == AttractWhereKind.Points;
            }
            // PointsAndLines
            if (xVertexAdnSegmentsSnappingMenuItem != null)
            {
                xVertexAdnSegmentsSnappingMenuItem.IsChecked = e.Settings.AttractWhereKind == AttractWhereKind.PointsAndLines;
            }
            // Lines
            if (xSegmentsSnappingMenuItem != null)
            {
                xSegmentsSnappingMenuItem.IsChecked = e.Settings.AttractWhereKind == AttractWhereKind.Lines;
            }
            // SelectedElements
            if (xOnSelectedElementsMenuItem != null)
            {
                // Sheet items map as follows: selected elements to AttractSheetKind.All, all
                // sheets to Visible, non-active visible sheets to VisibleNonActive, active sheet
                // to Actif. The click handlers and the Loaded handlers use the same mapping, so a
                // change here must be repeated in both.
                xOnSelectedElementsMenuItem.IsChecked = e.Settings.AttractSheetKind == AttractSheetKind.All;
            }
            // NonActiveVisibleSheets
            if (xOnNonActiveVisibleSheetsMenuItem != null)
            {
                xOnNonActiveVisibleSheetsMenuItem.IsChecked = e.Settings.AttractSheetKind == AttractSheetKind.VisibleNonActive;
            }

            // AllSheets
            if (xOnAllSheetsMenuItem != null)
            {
                xOnAllSheetsMenuItem.IsChecked = e.Settings.AttractSheetKind == AttractSheetKind.Visible;
            }

            // ActiveSheet
            if (xOnActiveSheetMenuItem != null)
            {
                xOnActiveSheetMenuItem.IsChecked = e.Settings.AttractSheetKind == AttractSheetKind.Actif;
            }

        }

        /// <summary>
        /// Fetched from SettingsManager on every access with no caching; the per-item Loaded
        /// handlers use it to set their initial check state.
        /// </summary>
        public AttractionSettings AttractionSettings => SettingsManager.GetSettings<AttractionSettings>();

        /// <summary>
        /// Calcul sur les points et les segments
        /// </summary>
        private void VertexAndSegmentsSnapping_Click(object sender, RoutedEventArgs e)
        {
            // Each click builds its own module; LoadData must run first so CurrentItem holds the
            // stored settings before the one field is changed.
            InputAttractionSettingsModule module = new InputAttractionSettingsModule();
            module.LoadData();

            module.CurrentItem.BeginEdit();
            // Only AttractWhereKind is changed; AttractSheetKind keeps the value LoadData read.
            module.CurrentItem.AttractWhereKind = AttractWhereKind.PointsAndLines;
            module.CurrentItem.EndEdit();

            // The handler sets no check mark itself; items change only through
            // AttractButton_UpdateAttractionSettings or their own Loaded handlers.
            module.Manager.SaveExecutedDefault(this);
        }

        /// <summary>
        /// Calcul sur les segments
        /// </summary>
        private void SegmentsSnapping_Click(object sender, RoutedEventArgs e)
        {
            InputAttractionSettingsModule module = new InputAttractionSettingsModule();
            module.LoadData();

            module.CurrentItem.BeginEdit();
            // Same sequence as the points-and-lines handler, selecting Lines, which checks only
            // the segments item.
            module.CurrentItem.AttractWhereKind = AttractWhereKind.Lines;
            module.CurrentItem.EndEdit();

            module.Manager.SaveExecutedDefault(this);
        }

        /// <summary>
        /// Calcul sur les points
        /// </summary>
        private void PointsSnapping_Click(object sender, RoutedEventArgs e)
        {
            InputAttractionSettingsModule module = new InputAttractionSettingsModule();
            module.LoadData();

            module.CurrentItem.BeginEdit();
            // Selects Points, which checks only the vertex item.
            module.CurrentItem.AttractWhereKind = AttractWhereKind.Points;
            module.CurrentItem.EndEdit();

            module.Manager.SaveExecutedDefault(this);
        }

        /// <summary>
        /// Calcul sur la feuille active
        /// </summary>
        private void ActiveSheet_Click(object sender, RoutedEventArgs e)
        {
            InputAttractionSettingsModule module = new InputAttractionSettingsModule();
            module.LoadData();

            module.CurrentItem.BeginEdit();
            // The sheet handlers change only AttractSheetKind and leave the loaded
            // AttractWhereKind as it is.
            module.CurrentItem.AttractSheetKind = AttractSheetKind.Actif;
            module.CurrentItem.EndEdit();

            module.Manager.SaveExecutedDefault(this);
        }

        /// <summary>
        /// Calcul sur les feuilles non active visibles
        /// </summary>
        private void NonActiveVisibleSheets_Click(object sender, RoutedEventArgs e)
        {
            InputAttractionSettingsModule module = new InputAttractionSettingsModule();
            module.LoadData();

            module.CurrentItem.BeginEdit();
            // Selects VisibleNonActive, matched by the non-active visible sheets item.
            module.CurrentItem.AttractSheetKind = AttractSheetKind.VisibleNonActive;
            module.CurrentItem.EndEdit();

            module.Manager.SaveExecutedDefault(this);
        }

        /// <summary>
        /// Calcul sur toutes les feuilles visibles
        /// </summary>
        private void AllSheets_Click(object sender, RoutedEventArgs e)
        {
            InputAttractionSettingsModule module = new InputAttractionSettingsModule();
            module.LoadData();

            module.CurrentItem.BeginEdit();
            // The all-sheets item writes Visible, not All; All belongs to the selected-elements
            // item below.
            module.CurrentItem.AttractSheetKind = AttractSheetKind.Visible;
            module.CurrentItem.EndEdit();

            module.Manager.SaveExecutedDefault(this);
        }

        /// <summary>
        /// Calcul sur les elements sélectionnés
        /// </summary>
        private void SelectedElements_Click(object sender, RoutedEventArgs e)
        {
            InputAttractionSettingsModule module = new InputAttractionSettingsModule();
            module.LoadData();

            module.CurrentItem.BeginEdit();
            // Selected elements are stored as AttractSheetKind.All, the value that checks
            // xOnSelectedElementsMenuItem.
            module.CurrentItem.AttractSheetKind = AttractSheetKind.All;
            module.CurrentItem.EndEdit();

            module.Manager.SaveExecutedDefault(this);
        }

        /// <summary>
        /// PVRibbonVertexSnappingMenuItem_Loaded
        /// </summary>
        private void PVRibbonVertexSnappingMenuItem_Loaded(object sender, RoutedEventArgs e)
        {
            ((PVRibbonMenuItem)sender).IsChecked = AttractionSettings.AttractWhereKind == AttractWhereKind.Points;
        }

        /// <summary>
        /// PVRibbonSegmentsSnappingMenuItem_Loaded
        /// </summary>
        private void PVRibbonSegmentsSnappingMenuItem_Loaded(object sender, RoutedEventArgs e)
        {
            ((PVRibbonMenuItem)sender).IsChecked = AttractionSettings.AttractWhereKind == AttractWhereKind.Lines;
        }

        /// <summary>
        /// PVRibbonVertexAndSegmentsSnappingMenuItem_Loaded
        /// </summary>
        private void PVRibbonVertexAndSegmentsSnappingMenuItem_Loaded(object sender, RoutedEventArgs e)
        {
            ((PVRibbonMenuItem)sender).IsChecked = AttractionSettings.AttractWhereKind == AttractWhereKind.PointsAndLines;
        }

        /// <summary>
        /// PVRibbonOnSelectedElementsMenuItem_Loaded
        /// </summary>
        private void PVRibbonOnSelectedElementsMenuItem_Loaded(object sender, RoutedEventArgs e)
        {
            ((PVRibbonMenuItem)sender).IsChecked = AttractionSettings.AttractSheetKind == AttractSheetKind.All;
        }

        /// <summary>
        /// PVRibbonOnActiveSheetMenuItem_Loaded
        /// </summary>
        private void PVRibbonOnActiveSheetMenuItem_Loaded(object sender, RoutedEventArgs e)
        {
            ((PVRibbonMenuItem)sender).IsChecked = AttractionSettings.AttractSheetKind == AttractSheetKind.Actif;
        }

        /// <summary>
        /// PVRibbonOnNonActiveVisibleSheetsMenuItem_Loaded
        /// </summary>
        private void PVRibbonOnNonActiveVisibleSheetsMenuItem_Loaded(object sender, RoutedEventArgs e)
        {
            ((PVRibbonMenuItem)sender).IsChecked = AttractionSettings.AttractSheetKind == AttractSheetKind.VisibleNonActive;
        }

        /// <summary>
        /// PVRibbonOnAllSheetsMenuItem_Loaded
        /// </summary>
        private void PVRibbonOnAllSheetsMenuItem_Loaded(object sender, RoutedEventArgs e)
        {
            ((PVRibbonMenuItem)sender).IsChecked = AttractionSettings.AttractSheetKind == AttractSheetKind.Visible;
        }

    }
}
