using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Windows;
using System.Windows.Controls;

namespace Lanlavik.PV.Common.SidebarControl
{
    /// <summary>
    /// The side bar of a form: its items' buttons, and the current item's content while it is expanded. Collapsing keeps its
    /// width (SavedWidth) to give it back when it is expanded again; its width stays between its default minimum and maximum.
    /// The current item is one of its items (by index too, as the saved layouts keep it); the display mode names the form's
    /// mode it serves (its layout is saved per mode).
    /// </summary>
    public class SidebarControl : ContentControl
    {
        public static readonly DependencyProperty CurrentSidebarItemProperty =
            DependencyProperty.Register("CurrentSidebarItem", typeof(SidebarItem), typeof(SidebarControl),
                new FrameworkPropertyMetadata(null, (d, e) => ((SidebarControl)d).OnCurrentSidebarItemChanged()));

        public static readonly DependencyProperty SidebarModeProperty =
            DependencyProperty.Register("SidebarMode", typeof(SidebarMode), typeof(SidebarControl),
                new FrameworkPropertyMetadata(SidebarMode.Expand, (d, e) => ((SidebarControl)d).OnSidebarModeChanged((SidebarMode)e.OldValue, (SidebarMode)e.NewValue)));

        public static readonly DependencyProperty DisplayDataModeProperty =
            DependencyProperty.Register("DisplayDataMode", typeof(string), typeof(SidebarControl), new FrameworkPropertyMetadata(null));

        public static readonly DependencyProperty IsTabNavigationEnabledProperty =
            DependencyProperty.Register("IsTabNavigationEnabled", typeof(bool), typeof(SidebarControl), new FrameworkPropertyMetadata(true));

        /// <summary>Width of the collapsed bar: its buttons alone.</summary>
        private const double CollapsedWidth = 32d;

        public SidebarControl()
        {
            SidebarItems = new ObservableCollection<SidebarItem>();
            SidebarItems.CollectionChanged += SidebarItems_CollectionChanged;
        }

        /// <summary>The items of the bar, in the order of their buttons.</summary>
        public ObservableCollection<SidebarItem> SidebarItems { get; }

        /// <summary>The item whose content is shown; null when none.</summary>
        public SidebarItem CurrentSidebarItem
        {
            get { return (SidebarItem)GetValue(CurrentSidebarItemProperty); }
            set { SetValue(CurrentSidebarItemProperty, value); }
        }

        /// <summary>The position of the current item among the items; -1 when none. Setting a position outside them leaves
        /// no item current.</summary>
        public int IndexCurrentSidebarItem
        {
            get { return CurrentSidebarItem == null ? -1 : SidebarItems.IndexOf(CurrentSidebarItem); }
            set { CurrentSidebarItem = value >= 0 && value < SidebarItems.Count ? SidebarItems[value] : null; }
        }

        public SidebarMode SidebarMode
        {
            get { return (SidebarMode)GetValue(SidebarModeProperty); }
            set { SetValue(SidebarModeProperty, value); }
        }

        /// <summary>The form's display mode the bar serves ("Map", "Text").</summary>
        public string DisplayDataMode
        {
            get { return (string)GetValue(DisplayDataModeProperty); }
            set { SetValue(DisplayDataModeProperty, value); }
        }

        /// <summary>Whether the user may move from item to item (off while a tool holds the bar on its own item).</summary>
        public bool IsTabNavigationEnabled
        {
            get { return (bool)GetValue(IsTabNavigationEnabledProperty); }
            set { SetValue(IsTabNavigationEnabledProperty, value); }
        }

        /// <summary>The narrowest the expanded bar may be.</summary>
        public double DefaultMinWidth { get; set; }

        /// <summary>The widest the expanded bar may be.</summary>
        public double DefaultMaximizeWidth { get; set; } = double.PositiveInfinity;

        /// <summary>The width of the expanded bar, kept while it is collapsed.</summary>
        public double SavedWidth { get; set; } = double.NaN;

        private void OnCurrentSidebarItemChanged()
        {
            Content = CurrentSidebarItem;
        }

        private void OnSidebarModeChanged(SidebarMode oldMode, SidebarMode newMode)
        {
            if (oldMode == newMode)
                return;
            if (newMode == SidebarMode.Collapse)
            {
                SavedWidth = Width;
                Width = CollapsedWidth;
                Content = null;
            }
            else
            {
                Width = double.IsNaN(SavedWidth) ? DefaultMinWidth : System.Math.Min(System.Math.Max(SavedWidth, DefaultMinWidth), DefaultMaximizeWidth);
                Content = CurrentSidebarItem;
            }
        }

        private void SidebarItems_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            // An item taken out of the bar is no longer shown.
            if (CurrentSidebarItem != null && !SidebarItems.Contains(CurrentSidebarItem))
                CurrentSidebarItem = null;
        }
    }
}
