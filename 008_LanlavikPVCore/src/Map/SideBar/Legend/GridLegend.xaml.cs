/*
 * Shows a map legend as a read-only grid bound to the IMapModule held in DataContext. The legend's
 * Checkable, Sortable, ValueType and TotalisationType settings decide which columns show, and the
 * surface column width and the user's sort choice are written back to the active sheet's
 * MapSheetSettings. Ticking or unticking a legend row goes through LegendSelecter, which selects
 * or unselects the matching geometries on the map. A header check box ticks or unticks every row,
 * and a flag stops it from clearing all rows when code unticks it. Double-clicking an aspect the
 * user may write opens the aspect configuration form.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Markup;
using Lanlavik.Data;
using Lanlavik.IC.Common;
using Lanlavik.IC.Core;
using Lanlavik.IC.Core.Geometries;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.Map;
using Lanlavik.PV.Common.Map.Config.Sheet;
using Lanlavik.PV.Common.Map.Representation;
using Lanlavik.PV.Core.Map.Legends;
using Lanlavik.PV.Core.Map.Representation;
using Lanlavik.PV.Core.Map.UIMapForm;
using Lanlavik.Rights;
using Lanlavik.ServiceModel;
using Lanlavik.Windows;
using Lanlavik.Windows.Controls;
using Lanlavik.Windows.Data.Internal;
using Lanlavik.Windows.Rights;
using Microsoft.Windows.Controls;
using DataGridColumn = System.Windows.Controls.DataGridColumn;
using DataGridColumnEventArgs = System.Windows.Controls.DataGridColumnEventArgs;

namespace Lanlavik.PV.Core.Map.SideBar.Legend
{
    /// <summary>
    /// UserControl display the GridLegend
    /// </summary>
    public partial class GridLegend : UIControl
    {
        /// <summary>
        /// Records whether OnWidthSurfaceChanged is registered on xSurface's ActualWidth, so a
        /// second non-null DataContext does not add a second handler; cleared when DataContext
        /// becomes null and the handler is removed.
        /// </summary>
        private bool _isAddValueChanged;
        /// <summary>
        /// The header check box seen by HandleChecked; it stays null until that box has been
        /// checked once, so the untick logic in the items-source and item handlers does nothing
        /// before then.
        /// </summary>
        private object _checkBox;
        /// <summary>
        /// Set just before code unticks the header box, so the resulting HandleUnchecked leaves the
        /// rows alone; HandleUnchecked resets it every time it runs.
        /// </summary>
        private bool _disableHandleUnchecked;

        public GridLegend()
        {
            InitializeComponent();
            // These handlers are hooked once for the control's lifetime; the per-module wiring
            // happens in GridLegend_DataContextChanged.
            xGridLegend.ItemsSourceChanged += XGridLegend_ItemsSourceChanged;
            xGridLegend.BeginningEdit += GridLegend_BeginningEdit;
            DataContextChanged += GridLegend_DataContextChanged;
        }

        /// <summary>
        /// Disable the edit mode
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void GridLegend_BeginningEdit(object sender, DataGridBeginningEditEventArgs e)
        {
            // Every cell edit is cancelled, so the grid stays read-only whatever the column
            // definitions allow.
            e.Cancel = true;
        }

        /// <summary>
        /// Manage event when the DataContext is changed.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void GridLegend_DataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // Manage old context
            if (e.OldValue != null)
            {
                (e.OldValue as IMapModule).Legend.PropertyChanged -= Legend_PropertyChanged;
            }

            // Manage new context
            if (e.NewValue != null)
            {
                (e.NewValue as IMapModule).Legend.PropertyChanged += Legend_PropertyChanged;
                // Applying all four settings at once brings the columns in line with the new
                // legend, because Legend_PropertyChanged only reacts to later changes.
                SortableChanged();
                CheckableChanged();
                ValueTypeChanged();
                TotalisationTypeChanged();
            }

            // Manage StickWidthHeight of the rectangle when DataContext is changed.
            if (e.NewValue != null)
            {
                if (!_isAddValueChanged)
                {
                    // The descriptor targets DataGridColumn.ActualWidthProperty for
                    // DisplayDataTextColumn; AddValueChanged then calls OnWidthSurfaceChanged
                    // whenever xSurface's actual width changes.
                    var actualWidthPropertyDescriptor = DependencyPropertyDescriptor.FromProperty(DataGridColumn.ActualWidthProperty, typeof(DisplayDataTextColumn));
                    if (actualWidthPropertyDescriptor != null)
                    {
                        actualWidthPropertyDescriptor.AddValueChanged(xSurface, OnWidthSurfaceChanged);
                    }

                    _isAddValueChanged = true;
                }

                // Restores the saved width; with no active sheet the column keeps its current
                // width. Setting the width here can itself trigger OnWidthSurfaceChanged, which
                // writes the value back.
                if (Module.SheetModule.ActiveSheet != null)
                {
                    xSurface.Width = new DataGridLength(Module.SheetModule.ActiveSheet.MapSheetSettings.SurfaceWidth.Value);
                }
            }
            else
            {
                // When the DataContext goes away the width handler is removed and the flag
                // cleared, so the next module registers it exactly once again.
                _isAddValueChanged = false;

                var actualWidthPropertyDescriptor = DependencyPropertyDescriptor.FromProperty(DataGridColumn.ActualWidthProperty, typeof(DisplayDataTextColumn));
                if (actualWidthPropertyDescriptor != null)
                {
                    actualWidthPropertyDescriptor.RemoveValueChanged(xSurface, OnWidthSurfaceChanged);
                }
            }
        }

        /// <summary>
        /// Manage PropertyChanged event in Legend
        /// </summary>
        /// <param name="sender">Object</param>
        /// <param name="e">PropertyChangedEventArgs</param>
        private void Legend_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Only these four literal property names are handled; any other change on the legend
            // is ignored.
            switch (e.PropertyName)
            {
                case "Checkable":
                    CheckableChanged();
                    break;
                case "Sortable":
                    SortableChanged();
                    break;
                case "ValueType":
                    ValueTypeChanged();
                    break;
                case "TotalisationType":
                    TotalisationTypeChanged();
                    break;
            }
        }

        /// <summary>
        /// Change the Visibility of checkbox column
        /// </summary>
        private void CheckableChanged()
        {
            // The check column is shown only while the legend is checkable.
            FunctionManager.SetOverrideVisibility(xCheck, Module.Legend.Checkable ? Visibility.Visible : Visibility.Collapsed);
        }

        /// <summary>
        /// Change the sorting ability of the grid and initialize the sort
        /// </summary>
        private void SortableChanged()
        {
            xGridLegend.CanUserSortColumns = Module.Legend.Sortable;
            // InitLegendSort clears and rebuilds the sort descriptions, so turning Sortable off
            // also removes an existing sort, not just header clicking.
            InitLegendSort(xGridLegend);
        }

        /// <summary>
        /// Change the Visibility of ThemeValue column
        /// </summary>
        private void ValueTypeChanged()
        {
            // Exactly one theme value column is visible: the numeric one for Integer, the string
            // one for String. Any other value throws NotImplementedException.
            switch (Module.Legend.ValueType)
            {
                case LegendValueTypes.Integer:
                    FunctionManager.SetOverrideVisibility(xThemeNumericValue, Visibility.Visible);
                    FunctionManager.SetOverrideVisibility(xThemeStringValue, Visibility.Collapsed);
                    break;

                case LegendValueTypes.String:
                    FunctionManager.SetOverrideVisibility(xThemeNumericValue, Visibility.Collapsed);
                    FunctionManager.SetOverrideVisibility(xThemeStringValue, Visibility.Visible);
                    break;

                default: throw new NotImplementedException();
            }
        }

        /// <summary>
        /// Change the Visibility of some Summary and hide unused columns
        /// </summary>
        private void TotalisationTypeChanged()
        {
            // None hides all four total columns; Surface shows surface and percentage; Length
            // shows length only; Count shows number only. An unknown type throws.
            switch (Module.Legend.TotalisationType)
            {
                case LegendTotalisationTypes.None:
                    FunctionManager.SetOverrideVisibility(xSurface, Visibility.Collapsed);
                    FunctionManager.SetOverrideVisibility(xLength, Visibility.Collapsed);
                    FunctionManager.SetOverrideVisibility(xNumber, Visibility.Collapsed);
                    FunctionManager.SetOverrideVisibility(xPercentage, Visibility.Collapsed);

                    break;

                case LegendTotalisationTypes.Surface:
                    FunctionManager.SetOverrideVisibility(xSurface, Visibility.Visible);
                    FunctionManager.SetOverrideVisibility(xLength, Visibility.Collapsed);
                    FunctionManager.SetOverrideVisibility(xNumber, Visibility.Collapsed);
                    FunctionManager.SetOverrideVisibility(xPercentage, Visibility.Visible);

                    break;

                case LegendTotalisationTypes.Length:
                    FunctionManager.SetOverrideVisibility(xSurface, Visibility.Collapsed);
                    FunctionManager.SetOverrideVisibility(xLength, Visibility.Visible);
                    FunctionManager.SetOverrideVisibility(xNumber, Visibility.Collapsed);
                    FunctionManager.SetOverrideVisibility(xPercentage, Visibility.Collapsed);

                    break;

                case LegendTotalisationTypes.Count:
                    FunctionManager.SetOverrideVisibility(xSurface, Visibility.Collapsed);
                    FunctionManager.SetOverrideVisibility(xLength, Visibility.Collapsed);
                    FunctionManager.SetOverrideVisibility(xNumber, Visibility.Visible);
                    FunctionManager.SetOverrideVisibility(xPercentage, Visibility.Collapsed);

                    break;

                default: throw new NotImplementedException();
            }

            // The gap summary row follows the same rule and is hidden only for None.
            FunctionManager.SetOverrideVisibility(xGapSummaryRow, Module.Legend.TotalisationType == LegendTotalisationTypes.None ? Visibility.Collapsed : Visibility.Visible);
        }

        /// <summary>
        /// Handle the Checked status of the checkBox
        /// </summary>
        /// <param name="sender">Object with the current event</param>
        /// <param name="e">DependencyPropertyChangedEventArgs argument</param>
        private void XGridLegend_ItemsSourceChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // When a new item list arrives while the header box is ticked, the box is unticked
            // with the flag set, so HandleUnchecked does not untick the rows.
            if (_checkBox is ExtendedCheckBox box && box.IsChecked.Value)
            {
                _disableHandleUnchecked = true;
                box.IsChecked = false;
            }

            // New items are subscribed so their IsChecked changes drive map selection; old items
            // are unsubscribed so they stop doing so.
            if (e.NewValue != null)
            {
                foreach (var item in e.NewValue as List<LegendItem>)
                {
                    item.PropertyChanged += Item_PropertyChanged;
                }
            }

            if (e.OldValue != null)
            {
                foreach (var item in e.OldValue as List<LegendItem>)
                {
                    item.PropertyChanged -= Item_PropertyChanged;
                }
            }
        }

        /// <summary>
        /// Handle when a LegendItem Select is changed
        /// </summary>
        /// <param name="sender">LegendItem object</param>
        /// <param name="e">PropertyChangedEventArgs argument</param>
        private void Item_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Each IsChecked notification, from the user or from HandleChecked and
            // HandleUnchecked, builds a LegendSelecter that selects or unselects the row's
            // geometries. Example: header ticked, five rows ticked, user unticks row 3; row 3's
            // geometries are unselected and the header is unticked, but rows 1, 2, 4 and 5 stay
            // ticked.
            if (e.PropertyName == "IsChecked")
            {
                var legendItem = (LegendItem)sender;
                var legendSelecter = new LegendSelecter(DataContext as IMapModule, legendItem.Aspect, legendItem.IsChecked);
                legendSelecter.Execute();
                if (_checkBox is ExtendedCheckBox box && box.IsChecked.Value && !legendItem.IsChecked)
                {
                    _disableHandleUnchecked = true;
                    box.IsChecked = false;
                }
            }
        }

        /// <summary>
        /// Initialize sort description
        /// </summary>
        /// <param name="grid">Grid used</param>
        private void InitLegendSort(ExtendedDataGrid grid)
        {
            // Sort descriptions are cleared first, so with Sortable off or no active sheet the
            // grid ends unsorted.
            grid.Items.SortDescriptions.Clear();

            if (!Module.Legend.Sortable)
            {
                return;
            }

            if (Module.SheetModule.ActiveSheet == null)
            {
                return;
            }

            // The saved variable and direction are the primary key, and "Order" ascending breaks
            // ties. Example: a descending sort on a column puts rows with equal values in their
            // Order sequence.
            grid.Items.SortDescriptions.Add(new SortDescription
            {
                PropertyName = Module.SheetModule.ActiveSheet.MapSheetSettings.SortVariable,
                Direction = Module.SheetModule.ActiveSheet.MapSheetSettings.SortDirection,
            });

            grid.Items.SortDescriptions.Add(new SortDescription
            {
                PropertyName = "Order",
                Direction = ListSortDirection.Ascending,
            });
        }

        /// <summary>
        /// Handle widthSurfaceChanged event.
        /// Will save the colum width in database
        /// </summary>
        /// <param name="sender">Object Sender of the event</param>
        /// <param name="args">EventArgs of the event</param>
        private void OnWidthSurfaceChanged(object sender, EventArgs args)
        {
            // Nothing is saved without a module or an active sheet, for example while the
            // DataContext is being swapped.
            if (Module == null || Module.SheetModule.ActiveSheet == null)
            {
                return;
            }

            // The edit is wrapped in BeginEdit and EndEdit on the settings. DisplayValue is the
            // column's rendered width rather than a star or auto length.
            Module.SheetModule.ActiveSheet.MapSheetSettings.BeginEdit();
            Module.SheetModule.ActiveSheet.MapSheetSettings.SurfaceWidth = xSurface.Width.DisplayValue;
            Module.SheetModule.ActiveSheet.MapSheetSettings.EndEdit();
        }

        /// <summary>
        /// Event Sorted triggered on the grid
        /// </summary>
        /// <param name="sender">GridLegend object</param>
        /// <param name="e">DataGridColumnEventArgs argument</param>
        private void GridLegend_Sorted(object sender, DataGridColumnEventArgs e)
        {
            // After a user sort, the first sort description is stored as SortVariable and
            // SortDirection. "Order" is then appended as a tie-breaker, matching what
            // InitLegendSort rebuilds from those settings.
            if (xGridLegend.Items.SortDescriptions.Count > 0 && Module != null && Module.SheetModule.ActiveSheet != null)
            {
                Module.SheetModule.ActiveSheet.MapSheetSettings.BeginEdit();
                Module.SheetModule.ActiveSheet.MapSheetSettings.SortVariable = xGridLegend.Items.SortDescriptions[0].PropertyName;
                Module.SheetModule.ActiveSheet.MapSheetSettings.SortDirection = xGridLegend.Items.SortDescriptions[0].Direction;
                Module.SheetModule.ActiveSheet.MapSheetSettings.EndEdit();
                xGridLegend.Items.SortDescriptions.Add(new SortDescription
                {
                    PropertyName = "Order",
                    Direction = ListSortDirection.Ascending,
                });
            }
        }

        /// <summary>
        /// The module for binding
        /// </summary>
        public IMapModule Module
        {
            get
            {
                // Null when DataContext is not an IMapModule; OnWidthSurfaceChanged and
                // GridLegend_Sorted test for that, while the column-setting methods do not.
                return DataContext as IMapModule;
            }
        }

        /// <summary>
        /// Manage double click for show GeometryAspect form.
        /// </summary>
        /// <param name="sender">Object Sender in the MouseDoubleClick event.</param>
        /// <param name="e">the MouseButtonEventArgs argument.</param>
        private void AspectViewer_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            // Only rows whose aspect right is Write react to the double-click; others do nothing.
            if (((sender as ExtendedButton).DataContext as LegendItem).AspectRightType == RightType.Write)
            {
                var grid = xGridLegend;
                // The position is taken in ItemsSource order, not the sorted view order, so
                // OpenConfigAspectForm can re-read the item at the same position after a legend
                // refresh.
                var index = grid.ItemsSource.Cast<LegendItem>().ToList().IndexOf((sender as ExtendedButton).DataContext as LegendItem);
                // Flags are combined from the sheet's business kinds. Example: polygons and points
                // give Surface | Point; none of the three types leaves the default value.
                var aspectType = default(AspectType);
                if (Module.LookupActiveSheet.SheetBusinessKind.ObjectBusinessKinds.Any(obk => obk.GeometryType == GeometryType.Polygon))
                {
                    aspectType |= AspectType.Surface;
                }

                if (Module.LookupActiveSheet.SheetBusinessKind.ObjectBusinessKinds.Any(obk => obk.GeometryType == GeometryType.Polyline))
                {
                    aspectType |= AspectType.Line;
                }

                if (Module.LookupActiveSheet.SheetBusinessKind.ObjectBusinessKinds.Any(obk => obk.GeometryType == GeometryType.Point))
                {
                    aspectType |= AspectType.Point;
                }

                OpenConfigAspectForm(grid, index, aspectType);
            }
        }

        /// <summary>
        /// Manage open ConfigAspectForm
        /// </summary>
        /// <param name="grid">Grid</param>
        /// <param name="index">Index if the item</param>
        /// <param name="aspectToDisplay">Aspect type to display</param>
        private void OpenConfigAspectForm(ExtendedDataGrid grid, int index, AspectType aspectToDisplay)
        {
            // Skip(index).First() takes the item at the position found by the caller.
            var aspectToConfigure = grid.ItemsSource.Cast<LegendItem>().Skip(index).First().Aspect;
            // For non-string themes, the numeric legend settings are loaded. If no interval has
            // this aspect's id, the settings are saved back and the legend and map aspects are
            // refreshed. The aspect is then re-read from the same position, so the form edits the
            // aspect the refreshed legend holds. Each service result passes through
            // CheckBusinessResult.
            if (Module.CurrentTheme.ThemeKind != ThemeKind.StringTheme)
            {
                var numericLegendSettingsResult = ServiceProviderHelper<INumericLegendService>.Instance.Load(Module.CurrentTheme.Id, PVContextManager.CurrentSettingMode);
                Module.CheckBusinessResult(numericLegendSettingsResult);
                if (numericLegendSettingsResult.Value.Intervals.FirstOrDefault(item => item.Aspect.Id == aspectToConfigure.Id) == null)
                {
                    var businessResult = ServiceProviderHelper<INumericLegendService>.Instance.Save(Lanlavik.IC.Common.Linq.YieldExtensions.Yield(numericLegendSettingsResult.Value).ToList());
                    Module.CheckBusinessResult(businessResult);
                    Module.RefreshLegend();
                    Module.CurrentModule.RefreshMapAspects(Module.PVMapEngine.Content.Map.ActiveSheet.GetGeometries(GeometryOrder.ZOrder).Select(item => item.Id).ToList());
                    aspectToConfigure = grid.ItemsSource.Cast<LegendItem>().Skip(index).First().Aspect;
                }
            }

            // The form is disposed by the using block once its dialog closes.
            using (ConfigAspectForm frm = new ConfigAspectForm(aspectToConfigure, true, Module.AspectDataProvider, aspectToDisplay))
            {
                frm.ShowDialog(false);
            }
        }

        /// <summary>
        /// Handle all LegendItems checked
        /// </summary>
        /// <param name="sender">Object</param>
        /// <param name="e">RoutedEventArgs</param>
        private void HandleChecked(object sender, RoutedEventArgs e)
        {
            // The sender is kept so later handlers can untick it. Every row in the grid's Items is
            // ticked, and each change reaches Item_PropertyChanged and selects that row's
            // geometries.
            _checkBox = sender;
            foreach (var item in xGridLegend.Items)
            {
                if (item is LegendItem legend)
                {
                    legend.IsChecked = true;
                }
            }
        }

        /// <summary>
        /// Handle all LegendItems unchecked
        /// </summary>
        /// <param name="sender">Object</param>
        /// <param name="e">RoutedEventArgs</param>
        private void HandleUnchecked(object sender, RoutedEventArgs e)
        {
            // Skipped when the flag is set; the flag is cleared afterwards either way, so one set
            // suppresses exactly one unchecked event.
            if (!_disableHandleUnchecked)
            {
                foreach (var item in xGridLegend.Items)
                {
                    if (item is LegendItem legend)
                    {
                        legend.IsChecked = false;
                    }
                }
            }

            _disableHandleUnchecked = false;
        }
    }

    /// <summary>
    /// Classe pour l'interaction en sélection des éléments de la légende.
    /// </summary>
    internal class LegendSelecter
    {
        /// <summary>
        /// Captured at construction; Item_PropertyChanged creates a new instance for each IsChecked
        /// change and calls Execute once.
        /// </summary>
        private readonly IMapModule _module;
        private readonly Aspect _aspectToSelect;
        private readonly bool _isSelected;

        /// <summary>
        /// Le module courant.
        /// </summary>
        public IMapModule Module => _module;

        /// <summary>
        /// Le module de la carte active.
        /// </summary>
        public IMapModule CurrentModule
        {
            get
            {
                // Null when either the module or its CurrentModule is null; Execute then does
                // nothing.
                if (Module == null || Module.CurrentModule == null)
                {
                    return null;
                }

                return Module.CurrentModule;
            }
        }

        public LegendSelecter(IMapModule module, Aspect aspectToSelect, bool isSelected)
        {
            _module = module;
            _aspectToSelect = aspectToSelect;
            _isSelected = isSelected;
        }

        /// <summary>
        /// Lance la sélection sur les types d'objets compatibles.
        /// </summary>
        public void Execute()
        {
            if (CurrentModule != null)
            {
                // SelectItemFromLegendOccurs stays raised only while selection runs; the finally
                // block resets it even if selection throws.
                CurrentModule.SelectItemFromLegendOccurs = true;

                try
                {
                    var geoTypes = GetGeoTypes(_aspectToSelect);
                    // Keeps geometries that are visible, carry the aspect's id and have a type
                    // from GetGeoTypes. Example: an aspect with only AspectLine matches visible
                    // polylines with that id. The query is lazy and is evaluated by Select or
                    // Unselect on Module.ToolManager.
                    var geometryRefs = this.Module.MapEngine.Content.Map.ActiveSheet.GetGeometries(GeometryOrder.ZOrder).Where(geo => geo.Visible && geo.IdAspect == _aspectToSelect.Id && geoTypes.Contains(geo.Geometry.GeometryType));
                    if (_isSelected)
                    {
                        Module.ToolManager.Select.Select(geometryRefs.Select(item => item.Id));
                    }
                    else
                    {
                        Module.ToolManager.Select.Unselect(geometryRefs.Select(item => item.Id));
                    }
                }
                finally
                {
                    CurrentModule.SelectItemFromLegendOccurs = false;
                }
            }
        }

        /// <summary>
        /// Maps the aspect's parts to geometry types: a surface part covers six shape types, a line
        /// part polylines, and a point part points. An aspect with none of them gives an empty set,
        /// so no geometry matches.
        /// </summary>
        private static HashSet<GeometryType> GetGeoTypes(Aspect aspect)
        {
            var geoTypes = new HashSet<GeometryType>();
            if (aspect.AspectSurface != null)
            {
                geoTypes.Add(GeometryType.Polygon);
                geoTypes.Add(GeometryType.RectangleZoomBox);
                geoTypes.Add(GeometryType.Ellipse);
                geoTypes.Add(GeometryType.ModifiedRectangle);
                geoTypes.Add(GeometryType.RectangleFromTopLeftPoint);
                geoTypes.Add(GeometryType.GridelessImage);
            }

            if (aspect.AspectLine != null)
            {
                geoTypes.Add(GeometryType.Polyline);
            }

            if (aspect.AspectPoint != null)
            {
                geoTypes.Add(GeometryType.Point);
            }

            return geoTypes;
        }
    }
}
