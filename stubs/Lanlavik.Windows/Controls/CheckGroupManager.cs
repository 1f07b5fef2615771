// Stand-in for the maker's framework class Lanlavik.Windows.Controls.CheckGroupManager (assembly IW.Windows): checkable
// entries (menu items, toggle buttons) of the same group name: ticking one unticks the others of its group.
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;

namespace Lanlavik.Windows.Controls
{
    public static class CheckGroupManager
    {
        private static readonly Dictionary<string, List<System.WeakReference<DependencyObject>>> Groups = new Dictionary<string, List<System.WeakReference<DependencyObject>>>();

        public static readonly DependencyProperty GroupNameProperty =
            DependencyProperty.RegisterAttached("GroupName", typeof(string), typeof(CheckGroupManager), new FrameworkPropertyMetadata(null, OnGroupNameChanged));

        public static string GetGroupName(DependencyObject element) => (string)element.GetValue(GroupNameProperty);

        public static void SetGroupName(DependencyObject element, string value) => element.SetValue(GroupNameProperty, value);

        private static void OnGroupNameChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if (e.NewValue is string name)
            {
                if (!Groups.TryGetValue(name, out List<System.WeakReference<DependencyObject>> members))
                    Groups[name] = members = new List<System.WeakReference<DependencyObject>>();
                members.Add(new System.WeakReference<DependencyObject>(d));
                if (d is MenuItem menuItem)
                    menuItem.Checked += (s, a) => UncheckOthers(d);
                else if (d is ToggleButton toggle)
                    toggle.Checked += (s, a) => UncheckOthers(d);
            }
        }

        private static void UncheckOthers(DependencyObject checkedOne)
        {
            string name = GetGroupName(checkedOne);
            if (name == null || !Groups.TryGetValue(name, out List<System.WeakReference<DependencyObject>> members))
                return;
            foreach (DependencyObject other in members.Select(member => member.TryGetTarget(out DependencyObject target) ? target : null).Where(target => target != null && target != checkedOne))
            {
                if (other is MenuItem menuItem)
                    menuItem.IsChecked = false;
                else if (other is ToggleButton toggle)
                    toggle.IsChecked = false;
            }
        }
    }
}
