using System.Windows;
using System.Windows.Controls;

namespace Lanlavik.PV.Common.SidebarControl
{
    /// <summary>
    /// A tab of a side bar: its button (an icon of the application's resources and a label) and the content it shows, with
    /// a title above it. An item that is not accessible cannot be chosen; a highlighted one stands out (a tool running).
    /// </summary>
    public class SidebarItem : ContentControl
    {
        public static readonly DependencyProperty IsAccessibleProperty =
            DependencyProperty.Register("IsAccessible", typeof(bool), typeof(SidebarItem), new FrameworkPropertyMetadata(true));

        public static readonly DependencyProperty IsHighlightProperty =
            DependencyProperty.Register("IsHighlight", typeof(bool), typeof(SidebarItem), new FrameworkPropertyMetadata(false));

        public static readonly DependencyProperty TitleProperty =
            DependencyProperty.Register("Title", typeof(string), typeof(SidebarItem), new FrameworkPropertyMetadata(null));

        public static readonly DependencyProperty ButtonLabelProperty =
            DependencyProperty.Register("ButtonLabel", typeof(string), typeof(SidebarItem), new FrameworkPropertyMetadata(null));

        public static readonly DependencyProperty ResourceIdProperty =
            DependencyProperty.Register("ResourceId", typeof(string), typeof(SidebarItem), new FrameworkPropertyMetadata(null));

        /// <summary>Whether the item may be chosen.</summary>
        public bool IsAccessible
        {
            get { return (bool)GetValue(IsAccessibleProperty); }
            set { SetValue(IsAccessibleProperty, value); }
        }

        /// <summary>Whether the item stands out among the others.</summary>
        public bool IsHighlight
        {
            get { return (bool)GetValue(IsHighlightProperty); }
            set { SetValue(IsHighlightProperty, value); }
        }

        /// <summary>The title shown above the content.</summary>
        public string Title
        {
            get { return (string)GetValue(TitleProperty); }
            set { SetValue(TitleProperty, value); }
        }

        /// <summary>The label of the item's button.</summary>
        public string ButtonLabel
        {
            get { return (string)GetValue(ButtonLabelProperty); }
            set { SetValue(ButtonLabelProperty, value); }
        }

        /// <summary>The key of the button's icon in the application's resources.</summary>
        public string ResourceId
        {
            get { return (string)GetValue(ResourceIdProperty); }
            set { SetValue(ResourceIdProperty, value); }
        }
    }
}
