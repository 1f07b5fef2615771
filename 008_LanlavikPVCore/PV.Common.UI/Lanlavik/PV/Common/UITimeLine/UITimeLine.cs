using System;
using System.Windows;
using System.Windows.Controls;

namespace Lanlavik.PV.Common.UITimeLine
{
    /// <summary>
    /// The time line of a screen's items over a span of dates (the plot screen's crop cycles of its plots, from
    /// <see cref="StartDate"/> to <see cref="EndDate"/>): its items are laid out again on the span whenever it changes, or
    /// when the screen asks for it (<see cref="ArrangeItems"/>).
    /// </summary>
    public class UITimeLine : ItemsControl
    {
        public static readonly DependencyProperty StartDateProperty =
            DependencyProperty.Register("StartDate", typeof(DateTime), typeof(UITimeLine),
                new FrameworkPropertyMetadata(DateTime.MinValue, (d, e) => ((UITimeLine)d).ArrangeItems()));

        public static readonly DependencyProperty EndDateProperty =
            DependencyProperty.Register("EndDate", typeof(DateTime), typeof(UITimeLine),
                new FrameworkPropertyMetadata(DateTime.MinValue, (d, e) => ((UITimeLine)d).ArrangeItems()));

        /// <summary>The first day of the span shown.</summary>
        public DateTime StartDate
        {
            get { return (DateTime)GetValue(StartDateProperty); }
            set { SetValue(StartDateProperty, value); }
        }

        /// <summary>The last day of the span shown.</summary>
        public DateTime EndDate
        {
            get { return (DateTime)GetValue(EndDateProperty); }
            set { SetValue(EndDateProperty, value); }
        }

        /// <summary>Lays the items out again on the span (after the span or the items' dates changed).</summary>
        public void ArrangeItems()
        {
            InvalidateMeasure();
            InvalidateArrange();
        }
    }
}
