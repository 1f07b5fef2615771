/*
 * Converts a set of map tool kinds into a Visibility. It shows the tools drop-down when the set
 * shares at least one kind with a fixed static list of tool kinds, and collapses it otherwise. The
 * list is exposed through a static getter, and conversion works in one direction only.
 */
using System;
using System.Collections.Generic;
using System.Windows.Data;
using System.Windows;
using Lanlavik.PV.Common.Map;

namespace Lanlavik.PV.Core.Map.ToolBar.Control
{
    public class ToolsButtonVisibilityConverter : IValueConverter
    {
        /// <summary>
        /// A single instance is shared by every converter and by every caller of ToolsButtonTool,
        /// which returns this same set rather than a copy.
        /// </summary>
        private static HashSet<MapToolKind> _toolsButtonTool = new HashSet<MapToolKind>()
                                                               {
                                                                   MapToolKind.CopyShapeAndStyle
                                                                   , MapToolKind.CutGeometry
                                                                   , MapToolKind.CreateHole
                                                                   , MapToolKind.Localization
                                                                   , MapToolKind.MeasureDistance
                                                                   , MapToolKind.ModifyGeometry
                                                                   , MapToolKind.MoveGeometry
                                                                   , MapToolKind.ManageTrace
                                                                   , MapToolKind.UnionGeometry
                                                                   , MapToolKind.UpdateIslet
                                                                   , MapToolKind.CalculateSurfaceSeedable
                                                                   , MapToolKind.PlotCorrections
                                                                   , MapToolKind.CorrectOverlap
                                                                   , MapToolKind.CopyIsletALRARIXRefNumbers
                                                                   , MapToolKind.CauseCopyTool
                                                                   , MapToolKind.ViewCoordinate
                                                               };

        public static HashSet<MapToolKind> ToolsButtonTool
        {
            get { return _toolsButtonTool; }
        }

        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // A null value collapses before any cast is attempted.
            if (value == null)
                return Visibility.Collapsed;
            // Overlaps is true when any one element is common to both sets. For example, a set
            // holding only MeasureDistance returns Visible, while an empty set falls through to
            // Collapsed.
            if ((value as HashSet<MapToolKind>).Overlaps(ToolsButtonTool))
                return Visibility.Visible;
            return Visibility.Collapsed;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
