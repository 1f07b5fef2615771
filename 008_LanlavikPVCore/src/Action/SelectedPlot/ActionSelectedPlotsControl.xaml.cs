/*
 * Holds a WPF control that exposes a title, a flag for whether the current row is in the
 * selection, and a surface display format as dependency properties, so bindings and styles can set
 * them. Only the format property has a change callback, which copies each new value to the
 * worked-surface column's FormatText; the title and flag are plain stored values.
 */
#region Imports
using System;
using System.Windows;
using System.Windows.Controls;
using Lanlavik.Windows;
using Lanlavik.Windows.Controls;
#endregion

namespace Lanlavik.PV.Core.Action.SelectedPlot
{
    public partial class ActionSelectedPlotsControl : UIControl
    {
        #region Public Delegate

        public static readonly DependencyProperty TitleProperty =
                DependencyProperty.Register("Title", typeof(String),
                typeof(ActionSelectedPlotsControl), new PropertyMetadata());

        public static readonly DependencyProperty CurrentRowInSelectionProperty =
                DependencyProperty.Register("CurrentRowInSelection", typeof(Boolean),
                typeof(ActionSelectedPlotsControl), new PropertyMetadata(false));

        /// <summary>
        /// WPF does not call the callback for the default null, so the column keeps its own format
        /// until this property is first given a value.
        /// </summary>
        public static readonly DependencyProperty AllDecimalsSurfaceFormatProperty =
                DependencyProperty.Register("AllDecimalsSurfaceFormat", typeof(String),
                typeof(ActionSelectedPlotsControl), new UIPropertyMetadata(null, AllDecimalsSurfaceFormat_PropertyChanged));
        #endregion

        #region Constructor
        public ActionSelectedPlotsControl()
            : base()
        {
            // Creates the named child elements, including xColumnWorkedSurface, which the format
            // callback writes to.
            this.InitializeComponent();
        }
        #endregion

        #region Properties

        public String Title
        {
            get { return (String)GetValue(TitleProperty); }
            set { SetValue(TitleProperty, value); }
        }

        public Boolean CurrentRowInSelection
        {
            get { return (Boolean)GetValue(CurrentRowInSelectionProperty); }
            set { SetValue(CurrentRowInSelectionProperty, value); }
        }

        /// <summary>
        /// Get or set the display format used for plot surface (without custom limits)
        /// </summary>
        public String AllDecimalsSurfaceFormat
        {
            get { return (String)GetValue(AllDecimalsSurfaceFormatProperty); }
            set { SetValue(AllDecimalsSurfaceFormatProperty, value); }
        }

        #endregion

        #region Events

        private static void AllDecimalsSurfaceFormat_PropertyChanged(DependencyObject obj, DependencyPropertyChangedEventArgs e)
        {
            // The callback is registered only for this control's property, so obj is the instance
            // whose format changed.
            ActionSelectedPlotsControl vActionSelectedPlotsControl = (ActionSelectedPlotsControl)obj;

            // A cleared format is passed on as null.
            vActionSelectedPlotsControl.xColumnWorkedSurface.FormatText = (String)e.NewValue;
        }

        #endregion
    }
}
