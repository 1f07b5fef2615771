/*
 * Saves and restores a side bar's layout through the format-state behaviour base. GetFormatState
 * captures mode, width, display mode and current index. ApplyFormatState puts a saved state back
 * on a SidebarControl, ignoring states of any other type.
 */
using System;
using System.Windows;
using Lanlavik.Data.FormatState;
using Lanlavik.Windows;

namespace Lanlavik.PV.Common.SidebarControl
{
    /// <summary>
    /// The saved layout of a side bar: the display mode it serves, whether it is expanded, its width (the expanded width
    /// while it is collapsed) and its current item.
    /// </summary>
    public class SidebarControlFormatStateBehavior : FormatStateBehaviorBase
    {
        public override Type ElementType => typeof(SidebarControl);

        public override FormatStateElementBase GetFormatState(FrameworkElement element)
        {
            var sidebar = (SidebarControl)element;
            // When collapsed, the stored width is SavedWidth rather than Width. For example, a
            // collapsed bar with SavedWidth 300 saves Width 300 and IsOpen false.
            bool isOpen = sidebar.SidebarMode == SidebarMode.Expand;
            return new SidebarControlFormatState
            {
                Name = sidebar.Name,
                DisplayDataMode = sidebar.DisplayDataMode,
                IsOpen = isOpen,
                Width = isOpen ? sidebar.Width : sidebar.SavedWidth,
                IndexCurrentSidebarItem = sidebar.IndexCurrentSidebarItem
            };
        }

        public override void ApplyFormatState(FrameworkElement element, FormatStateElementBase formatState)
        {
            var sidebar = (SidebarControl)element;
            if (!(formatState is SidebarControlFormatState state))
                return;
            // A saved width of zero or less is ignored. A positive one always becomes SavedWidth,
            // but it replaces the live Width only if the saved state was open.
            if (state.Width > 0)
            {
                if (state.IsOpen)
                    sidebar.Width = state.Width;
                sidebar.SavedWidth = state.Width;
            }
            sidebar.SidebarMode = state.IsOpen ? SidebarMode.Expand : SidebarMode.Collapse;
            // The saved index is used only if it is still inside the current item list and that
            // item is accessible; otherwise the current item is left unchanged. For example, index
            // 5 with 3 items is dropped.
            if (state.IndexCurrentSidebarItem >= 0 && state.IndexCurrentSidebarItem < sidebar.SidebarItems.Count
                && sidebar.SidebarItems[state.IndexCurrentSidebarItem].IsAccessible)
                sidebar.IndexCurrentSidebarItem = state.IndexCurrentSidebarItem;
        }
    }
}
