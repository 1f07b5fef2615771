/*
 * Code-behind for a list whose buttons are bound to sheet or category views. Its mouse handlers
 * read the SheetManagerModule set as the control's DataContext, then either flip a visibility flag
 * or set the active sheet. The flag flips are skipped while IsDisplayOnlyActiveSheet is set.
 */
using Lanlavik.PV.Core.Map.Config.ConfigMap.ConfigMap;
using Lanlavik.Windows;
using System.Windows;
using System.Windows.Input;

namespace Lanlavik.PV.Core.Map.Sheet
{
    /// <summary>
    /// Logique d'interaction pour SheetsControl.xaml
    /// </summary>
    public partial class SheetsControl : UIControl
    {
        public SheetsControl()
        {
            InitializeComponent();
        }

        private void ExtendedTreeViewDescriptor_PreviewMouseDown(object sender, MouseButtonEventArgs e)
        {
            // The event is marked handled before the early return, so even an ignored press stops
            // routing there.
            e.Handled = true;
            if ((this.DataContext as SheetManagerModule).IsDisplayOnlyActiveSheet)
            {
                return;
            }

            MapCategorySheetView mapCategorySheetView = (sender as System.Windows.Controls.Button).DataContext as MapCategorySheetView;

            // The flip is bracketed by BeginEdit and EndEdit so the settings object receives it as
            // one edit.
            mapCategorySheetView.MapSheetSettings.BeginEdit();
            mapCategorySheetView.MapSheetSettings.IsVisible = !mapCategorySheetView.MapSheetSettings.IsVisible;
            mapCategorySheetView.MapSheetSettings.EndEdit();
        }

        private void ExtendedTreeViewDescriptor_PreviewMouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            e.Handled = true;
            // There is no IsDisplayOnlyActiveSheet check here, so a double-click sets the active
            // sheet in either mode.
            MapCategorySheetView mapCategorySheetView = (sender as System.Windows.Controls.Button).DataContext as MapCategorySheetView;
            (this.DataContext as SheetManagerModule).ActiveSheet = mapCategorySheetView;
        }

        private void ExtendedTreeViewDescriptor_PreviewMouseLeftButtonDown_Category(object sender, MouseButtonEventArgs e)
        {
            e.Handled = true;
            if ((this.DataContext as SheetManagerModule).IsDisplayOnlyActiveSheet)
            {
                return;
            }

            MapCategoryView mapCategorySheetView = (sender as System.Windows.Controls.Button).DataContext as MapCategoryView;
            // Unlike the single-sheet toggle, this flag is flipped directly on the category view
            // with no edit bracketing.
            mapCategorySheetView.IsAllSheetsVisible = !mapCategorySheetView.IsAllSheetsVisible;
        }
    }
}
