using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Lanlavik.Windows.Input;

namespace Lanlavik.PV.Common.UITimeLine
{
    /// <summary>
    /// The time line of a screen's items: a span of days (one week, two weeks or one month, as the screen's display mode
    /// says) around a central date. A double click on an item asks to open it; a double click on an empty day asks to add an
    /// item starting that day; moving the time line tells its new central date.
    /// </summary>
    public class UITimeLineControl : System.Windows.Controls.Control
    {
        public static readonly DependencyProperty CentralDateProperty =
            DependencyProperty.Register("CentralDate", typeof(DateTime?), typeof(UITimeLineControl),
                new FrameworkPropertyMetadata(null, (d, e) => ((UITimeLineControl)d).CentralDateChanged?.Invoke(d, new CentralDateChangedEventArgs((DateTime?)e.NewValue))));

        public static readonly DependencyProperty DaysShownProperty =
            DependencyProperty.Register("DaysShown", typeof(int), typeof(UITimeLineControl), new FrameworkPropertyMetadata(7));

        /// <summary>Raised when an item of the time line is double-clicked (the screen opens it).</summary>
        public event EventHandler<TimeLineItemDoubleClickEventArgs> TimeLineItemDoubleClick;

        /// <summary>Raised when an empty day of the time line is double-clicked (the screen adds an item starting then).</summary>
        public event EventHandler<AddingItemDoubleClickEventArgs> AddingItemDoubleClick;

        /// <summary>Raised when the time line is moved to another central date.</summary>
        public event EventHandler<CentralDateChangedEventArgs> CentralDateChanged;

        /// <summary>Raised when the items shown are to be read again.</summary>
        public event EventHandler RefreshNeeded;

        /// <summary>The date in the middle of the span shown; null until the time line is placed.</summary>
        public DateTime? CentralDate
        {
            get { return (DateTime?)GetValue(CentralDateProperty); }
            set { SetValue(CentralDateProperty, value); }
        }

        /// <summary>How many days the time line shows.</summary>
        public int DaysShown
        {
            get { return (int)GetValue(DaysShownProperty); }
            set { SetValue(DaysShownProperty, value); }
        }

        /// <summary>Whether a mouse button is held on the time line (an item being dragged).</summary>
        public bool IsMouseDown { get; set; }

        /// <summary>The first day shown.</summary>
        public DateTime StartDate => (CentralDate ?? DateTime.Today).Date.AddDays(-(DaysShown / 2));

        /// <summary>The item double-clicked (the screen's view of it).</summary>
        public void RaiseTimeLineItemDoubleClick(object item) => TimeLineItemDoubleClick?.Invoke(this, new TimeLineItemDoubleClickEventArgs(item));

        /// <summary>An empty day double-clicked.</summary>
        public void RaiseAddingItemDoubleClick(DateTime itemStartDate) => AddingItemDoubleClick?.Invoke(this, new AddingItemDoubleClickEventArgs(itemStartDate));

        /// <summary>Has the items shown read again.</summary>
        public void OnRefreshNeeded() => RefreshNeeded?.Invoke(this, EventArgs.Empty);

        /// <summary>Follows the screen's display mode: the span of its time line mode (a month, two weeks, else a week).</summary>
        public void OnDisplayDataModeChanged(DisplayDataMode displayDataMode)
        {
            string id = displayDataMode?.Id;
            DaysShown = id == "TimeLineOneMonth" ? 31 : id == "TimeLineTwoWeeks" ? 14 : 7;
            OnRefreshNeeded();
        }

        protected override void OnMouseDown(MouseButtonEventArgs e)
        {
            IsMouseDown = true;
            base.OnMouseDown(e);
        }

        protected override void OnMouseUp(MouseButtonEventArgs e)
        {
            IsMouseDown = false;
            base.OnMouseUp(e);
        }

        /// <summary>An item of the time line was double-clicked.</summary>
        public class TimeLineItemDoubleClickEventArgs : EventArgs
        {
            public TimeLineItemDoubleClickEventArgs(object item)
            {
                Item = item;
            }

            public object Item { get; }
        }

        /// <summary>An empty day of the time line was double-clicked.</summary>
        public class AddingItemDoubleClickEventArgs : EventArgs
        {
            public AddingItemDoubleClickEventArgs(DateTime itemStartDate)
            {
                ItemStartDate = itemStartDate;
            }

            /// <summary>The day double-clicked, the new item's start.</summary>
            public DateTime ItemStartDate { get; }
        }

        /// <summary>The time line was moved.</summary>
        public class CentralDateChangedEventArgs : EventArgs
        {
            public CentralDateChangedEventArgs(DateTime? centralDate)
            {
                CentralDate = centralDate;
            }

            public DateTime? CentralDate { get; }
        }
    }
}
