using System;
using System.Windows;
using System.Windows.Controls;

namespace Lanlavik.PV.Common.UITimeLine
{
    /// <summary>
    /// The time line of a plot's crops: its items (the plots of the current plot's history) between a start and an end date.
    /// </summary>
    public class UITimeLine : ItemsControl
    {
        public static readonly DependencyProperty StartDateProperty =
            DependencyProperty.Register("StartDate", typeof(DateTime), typeof(UITimeLine), new FrameworkPropertyMetadata(DateTime.MinValue));

        public static readonly DependencyProperty EndDateProperty =
            DependencyProperty.Register("EndDate", typeof(DateTime), typeof(UITimeLine), new FrameworkPropertyMetadata(DateTime.MaxValue));

        public UITimeLine()
        {
            Focusable = true;
        }

        /// <summary>The first day shown.</summary>
        public DateTime StartDate
        {
            get { return (DateTime)GetValue(StartDateProperty); }
            set { SetValue(StartDateProperty, value); }
        }

        /// <summary>The last day shown.</summary>
        public DateTime EndDate
        {
            get { return (DateTime)GetValue(EndDateProperty); }
            set { SetValue(EndDateProperty, value); }
        }
    }
}
