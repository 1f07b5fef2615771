/*
 * Code-behind for a control that edits the numeric legend settings of the theme item currently
 * selected in the module bound as its DataContext. Two click handlers edit the legend's minimum
 * and maximum aspects, and a double-click handler edits the aspect of a single interval; each uses
 * a modal ConfigAspectForm and copies the surface values back only when the dialog returns OK. The
 * generate handler validates the settings and keeps only the open-ended intervals below and above
 * the range. It then rebuilds the bounded intervals between them from an IntervalsGenerator and
 * gives both end aspects new ids.
 */
using System;
using Lanlavik.Windows;
using Lanlavik.Windows.Data;
using System.Windows;
using Lanlavik.Windows.Controls;
using Lanlavik.PV.Core.Map.Representation.ConfigTheme;
using System.Windows.Input;
using Lanlavik.PV.Common.Map.Representation;
using System.Globalization;
using System.Linq;

namespace Lanlavik.PV.Core.Map.Representation
{
    public partial class ConfigNumericLegendControl : UIControl
    {
        public ConfigNumericLegendControl()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Hides the base Module by casting DataContext, so a DataContext of another type throws
        /// InvalidCastException here, and a null one yields null.
        /// </summary>
        public new ConfigThemeModule Module
        {
            get { return (ConfigThemeModule)DataContext; }
        }
        
        private void ModifyAspectMin_Click(object sender, RoutedEventArgs e)
        {
            // The dialog gets a clone, so edits made before Cancel never reach the settings; on OK
            // the results are copied field by field onto the existing surface and brush pattern
            // instead of replacing them.
            using (ConfigAspectForm lForm = new ConfigAspectForm(Module.CurrentItem.NumericLegendSettings.AspectMin.Entity.Clone(), false))
            {
                if (lForm.ShowDialog(false) == DialogResult.OK)
                {
                    Module.CurrentItem.NumericLegendSettings.AspectMin.AspectSurface.SetValueWithoutEdit(AspectSurfaceView.FillColorProperty, lForm.Module.CurrentItem.AspectSurface.FillColor);
                    Module.CurrentItem.NumericLegendSettings.AspectMin.AspectSurface.SetValueWithoutEdit(AspectSurfaceView.LineColorProperty, lForm.Module.CurrentItem.AspectSurface.LineColor);
                    Module.CurrentItem.NumericLegendSettings.AspectMin.AspectSurface.SetValueWithoutEdit(AspectSurfaceView.LineStyleProperty, lForm.Module.CurrentItem.AspectSurface.LineStyle);
                    // A null line width from the dialog is stored as the default value of its
                    // underlying type.
                    Module.CurrentItem.NumericLegendSettings.AspectMin.AspectSurface.SetValueWithoutEdit(AspectSurfaceView.LineWidthProperty, lForm.Module.CurrentItem.AspectSurface.LineWidth.GetValueOrDefault());
                    Module.CurrentItem.NumericLegendSettings.AspectMin.AspectSurface.SetValueWithoutEdit(AspectSurfaceView.PatternColorProperty, lForm.Module.CurrentItem.AspectSurface.PatternColor);
                    Module.CurrentItem.NumericLegendSettings.AspectMin.AspectSurface.BrushPattern.SetValueWithoutEdit(BrushPatternView.IdProperty, lForm.Module.CurrentItem.AspectSurface.BrushPattern.Id);
                    Module.CurrentItem.NumericLegendSettings.AspectMin.AspectSurface.BrushPattern.SetValueWithoutEdit(BrushPatternView.ResourceIdProperty, lForm.Module.CurrentItem.AspectSurface.BrushPattern.ResourceId);
                }
            }
        }

        /// <summary>
        /// Same flow as the minimum aspect handler, applied to AspectMax.
        /// </summary>
        private void ModifyAspectMax_Click(object sender, RoutedEventArgs e)
        {
            using (ConfigAspectForm lForm = new ConfigAspectForm(Module.CurrentItem.NumericLegendSettings.AspectMax.Entity.Clone(), false))
            {
                if (lForm.ShowDialog(false) == DialogResult.OK)
                {
                    Module.CurrentItem.NumericLegendSettings.AspectMax.AspectSurface.SetValueWithoutEdit(AspectSurfaceView.FillColorProperty, lForm.Module.CurrentItem.AspectSurface.FillColor);
                    Module.CurrentItem.NumericLegendSettings.AspectMax.AspectSurface.SetValueWithoutEdit(AspectSurfaceView.LineColorProperty, lForm.Module.CurrentItem.AspectSurface.LineColor);
                    Module.CurrentItem.NumericLegendSettings.AspectMax.AspectSurface.SetValueWithoutEdit(AspectSurfaceView.LineStyleProperty, lForm.Module.CurrentItem.AspectSurface.LineStyle);
                    Module.CurrentItem.NumericLegendSettings.AspectMax.AspectSurface.SetValueWithoutEdit(AspectSurfaceView.LineWidthProperty, lForm.Module.CurrentItem.AspectSurface.LineWidth.GetValueOrDefault());
                    Module.CurrentItem.NumericLegendSettings.AspectMax.AspectSurface.SetValueWithoutEdit(AspectSurfaceView.PatternColorProperty, lForm.Module.CurrentItem.AspectSurface.PatternColor);
                    Module.CurrentItem.NumericLegendSettings.AspectMax.AspectSurface.BrushPattern.SetValueWithoutEdit(BrushPatternView.IdProperty, lForm.Module.CurrentItem.AspectSurface.BrushPattern.Id);
                    Module.CurrentItem.NumericLegendSettings.AspectMax.AspectSurface.BrushPattern.SetValueWithoutEdit(BrushPatternView.ResourceIdProperty, lForm.Module.CurrentItem.AspectSurface.BrushPattern.ResourceId);
                }
            }
        }

        private void AspectViewer_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            // Requires the sender to be an ExtendedButton whose DataContext is a
            // NumericLegendIntervalView; any other sender or context throws
            // NullReferenceException.
            AspectView lAspect = ((sender as ExtendedButton).DataContext as NumericLegendIntervalView).Aspect;

            // Unlike the min/max handlers, the dialog receives the interval's UpdatingEntity
            // directly rather than a clone.
            using (ConfigAspectForm lForm = new ConfigAspectForm(lAspect.UpdatingEntity, false))
            {
                if (lForm.ShowDialog(false) == DialogResult.OK)
                {
                    // Here the values are set through properties inside an edit session, rather
                    // than with SetValueWithoutEdit as for the end aspects.
                    lAspect.AspectSurface.BeginEdit();

                    lAspect.AspectSurface.FillColor = lForm.Module.CurrentItem.AspectSurface.FillColor;
                    lAspect.AspectSurface.LineColor = lForm.Module.CurrentItem.AspectSurface.LineColor;
                    lAspect.AspectSurface.LineStyle = lForm.Module.CurrentItem.AspectSurface.LineStyle;
                    lAspect.AspectSurface.LineWidth = lForm.Module.CurrentItem.AspectSurface.LineWidth.GetValueOrDefault();
                    lAspect.AspectSurface.PatternColor = lForm.Module.CurrentItem.AspectSurface.PatternColor;
                    // The brush pattern is only put into edit and reassigned when its Id or
                    // ResourceId actually differs from the dialog's result.
                    if (lForm.Module.CurrentItem.AspectSurface.BrushPattern.Id != lAspect.AspectSurface.BrushPattern.Id || lForm.Module.CurrentItem.AspectSurface.BrushPattern.ResourceId != lAspect.AspectSurface.BrushPattern.ResourceId)
                    {
                        lAspect.AspectSurface.BrushPattern.BeginEdit();

                        lAspect.AspectSurface.BrushPattern.Id = lForm.Module.CurrentItem.AspectSurface.BrushPattern.Id;
                        lAspect.AspectSurface.BrushPattern.ResourceId = lForm.Module.CurrentItem.AspectSurface.BrushPattern.ResourceId;
                    }
                }
            }
        }

        private void GenerateIntervals_Click(object sender, RoutedEventArgs e)
        {
            // Validation uses the current culture; if it fails, nothing is generated and the
            // existing intervals stay untouched.
            if (Module.CurrentItem.NumericLegendSettings.Validate(CultureInfo.CurrentCulture))
            {
                IntervalsGenerator lGenerator = new IntervalsGenerator();
                lGenerator.MinAspect = Module.CurrentItem.NumericLegendSettings.AspectMin.Entity;
                lGenerator.MaxAspect = Module.CurrentItem.NumericLegendSettings.AspectMax.Entity;
                lGenerator.Increment = Module.CurrentItem.NumericLegendSettings.Increment.Value;
                lGenerator.MinValue = Module.CurrentItem.NumericLegendSettings.Min.Value;
                lGenerator.MaxValue = Module.CurrentItem.NumericLegendSettings.Max.Value;
                // Execute fills lGenerator.Intervals from the two end aspects, the increment and
                // the Min/Max range; these are inserted below.
                lGenerator.Execute();

                Module.CurrentItem.NumericLegendSettings.BeginEdit();
                
                // Walks backwards so RemoveAt does not shift entries still to be visited, and
                // stops before index 0, so that entry is never removed. Any interval with both
                // bounds set is removed. For example, [(null,0),(0,10),(10,20),(20,null)] becomes
                // [(null,0),(20,null)].
                for (int li = Module.CurrentItem.NumericLegendSettings.Intervals.Count - 1; li > 0; li--)
                {
                    if (Module.CurrentItem.NumericLegendSettings.Intervals[li].Min != null)
                    {
                        if (Module.CurrentItem.NumericLegendSettings.Intervals[li].Max != null)
                        {
                            Module.CurrentItem.NumericLegendSettings.Intervals.RemoveAt(li);
                        }
                    }
                }

                // First throws InvalidOperationException if no interval is open below. The
                // open-below interval gets its upper bound set to the settings Min, so it ends
                // where the generated range starts.
                NumericLegendIntervalView lFirstInterval = Module.CurrentItem.NumericLegendSettings.Intervals.First(it => it.Min == null);
                lFirstInterval.BeginEdit();
                lFirstInterval.Max = Module.CurrentItem.NumericLegendSettings.Min.Value;

                // Likewise, the open-above interval starts at the settings Max; with Min 0 and Max
                // 30 the ends become (null,0) and (30,null).
                NumericLegendIntervalView lLastInterval = Module.CurrentItem.NumericLegendSettings.Intervals.First(it => it.Max == null);
                lLastInterval.BeginEdit();
                lLastInterval.Min = Module.CurrentItem.NumericLegendSettings.Max.Value;

                // Insertion starts at index 1 and advances once per interval, so the generated
                // intervals keep their generator order right after the entry at index 0.
                int lIndex = 1;
                foreach (NumericLegendInterval lInterval in lGenerator.Intervals)
                {
                    Module.CurrentItem.NumericLegendSettings.Intervals.InsertEntity(lIndex, lInterval);
                    lIndex++;
                }

                // After the intervals are built, each end aspect gets a fresh Guid, and its
                // surface Id is set to the same value so the two stay equal.
                Module.CurrentItem.NumericLegendSettings.AspectMax.BeginEdit();
                Module.CurrentItem.NumericLegendSettings.AspectMax.Id = Guid.NewGuid();
                Module.CurrentItem.NumericLegendSettings.AspectMax.AspectSurface.SetValueWithoutEdit(AspectSurfaceView.IdProperty, Module.CurrentItem.NumericLegendSettings.AspectMax.Id);

                Module.CurrentItem.NumericLegendSettings.AspectMin.BeginEdit();
                Module.CurrentItem.NumericLegendSettings.AspectMin.Id = Guid.NewGuid();
                Module.CurrentItem.NumericLegendSettings.AspectMin.AspectSurface.SetValueWithoutEdit(AspectSurfaceView.IdProperty, Module.CurrentItem.NumericLegendSettings.AspectMin.Id);
            }
        }
    }
}
