/*
 * Holds the bindable state of a map legend: a list of legend items plus totals, column headers and
 * display flags. Each settable property raises PropertyChanged only when its value actually
 * changes. Legends compares an incoming item list with LegendItem.AreEqual, so reassigning a list
 * with the same content triggers no UI refresh, while RefreshAspects forces one. LegendItem wraps
 * a MapLegendItem with rights, an image and a checked flag. CopyIsChecked carries check state from
 * an old item list to a new one by aspect id.
 */
namespace Lanlavik.PV.Core.Map.Representation
{
    using System;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Linq;
    using System.Windows;
    using Lanlavik.Rights;
    using Lanlavik.Windows.Data;
    using Lanlavik.PV.Common.Map.Representation;
    using PV.Common.UIEntityForm;

    /// <summary>
    /// Permit to store information to display in legends. 
    /// </summary>
    public class Legends : INotifyPropertyChanged
    {
        private Visibility _visibility;
        private List<LegendItem> _items;
        private decimal _totalSurface;
        private decimal _totalSauSurface;
        private decimal _totalCount;
        private decimal _totalLength;
        private string _themeValueHeader;
        private string _surfaceHeader;
        private Visibility _isSAUSurfaceNeeded;
        private bool _checkable;
        private LegendTotalisationTypes _totalisationType;
        private LegendValueTypes _valueType;
        private bool _sortable;


        public Visibility Visibility
        {
            get { return _visibility; }
            set
            {
                if (_visibility == value)
                    return;

                _visibility = value;
                this.OnPropertyChanged("Visibility");
            }
        }

        public List<LegendItem> Items
        {
            get { return this._items; }
            set
            {
                if (ReferenceEquals(this._items, value))
                    return;
                // The lists are compared item by item, in order. When the content matches, the new
                // list is dropped and the existing item instances keep their IsChecked state.
                if (LegendItem.AreEqual(this._items, value))
                    return;

                this._items = value;
                this.OnPropertyChanged("Items");
            }
        }

        public decimal TotalSurface
        {
            get { return this._totalSurface; }
            set
            {
                if (this._totalSurface == value)
                    return;

                this._totalSurface = value;
                this.OnPropertyChanged("TotalSurface");
                // TotalSauPercent has no setter and is derived from this total, so bindings on it
                // must be told separately.
                this.OnPropertyChanged("TotalSauPercent");
            }
        }

        public decimal TotalSauSurface
        {
            get { return this._totalSauSurface; }
            set
            {
                if (this._totalSauSurface == value)
                    return;

                this._totalSauSurface = value;
                this.OnPropertyChanged("TotalSauSurface");
                // TotalSauPercent also depends on this total, so it is re-announced here too.
                this.OnPropertyChanged("TotalSauPercent");
            }
        }

        public decimal TotalSauPercent
        {
            get
            {
                // For example, a TotalSauSurface of 30 and a TotalSurface of 120 give 30 * 100 /
                // 120 = 25. A zero TotalSurface yields 100 instead of dividing by zero.
                return (TotalSurface != 0) ? TotalSauSurface * 100 / TotalSurface : 100;
            }
        }

        public decimal TotalCount
        {
            get { return this._totalCount; }
            set
            {
                if (this._totalCount == value)
                    return;

                this._totalCount = value;
                this.OnPropertyChanged("TotalCount");
            }
        }

        public decimal TotalLength
        {
            get { return this._totalLength; }
            set
            {
                if (this._totalLength == value)
                    return;

                this._totalLength = value;
                this.OnPropertyChanged("TotalLength");
            }
        }

        public string ThemeValueHeader
        {
            get { return this._themeValueHeader; }
            set
            {
                if (this._themeValueHeader == value)
                    return;

                this._themeValueHeader = value;
                this.OnPropertyChanged("ThemeValueHeader");
            }
        }

        public string SurfaceHeader
        {
            get { return this._surfaceHeader; }
            set
            {
                if (this._surfaceHeader == value)
                    return;

                this._surfaceHeader = value;
                this.OnPropertyChanged("SurfaceHeader");
            }
        }

        public Visibility SauSurfaceVisibility
        {
            get { return this._isSAUSurfaceNeeded; }
            set
            {
                if (this._isSAUSurfaceNeeded == value)
                    return;

                this._isSAUSurfaceNeeded = value;
                this.OnPropertyChanged("SauSurfaceVisibility");
            }
        }

        public bool Checkable
        {
            get { return this._checkable; }
            set
            {
                if (this._checkable == value)
                    return;

                this._checkable = value;
                this.OnPropertyChanged("Checkable");
            }
        }

        public LegendTotalisationTypes TotalisationType
        {
            get { return this._totalisationType; }
            set
            {
                if (this._totalisationType == value)
                    return;

                this._totalisationType = value;
                this.OnPropertyChanged("TotalisationType");
            }
        }

        public LegendValueTypes ValueType
        {
            get { return this._valueType; }
            set
            {
                if (this._valueType == value)
                    return;

                this._valueType = value;
                this.OnPropertyChanged("ValueType");
            }
        }

        public bool Sortable
        {
            get { return this._sortable; }
            set
            {
                if (this._sortable == value)
                    return;

                this._sortable = value;
                this.OnPropertyChanged("Sortable");
            }
        }

        public Legends()
        {
            // Starts with an empty list so that UnckeckAll and RefreshAspects can iterate and copy
            // it before any assignment.
            this._items = new List<LegendItem>();
        }

        public event PropertyChangedEventHandler PropertyChanged;

        private void OnPropertyChanged(string propertyName)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        /// <summary>
        /// Each item raises its own IsChecked notification only if it was checked. The list itself
        /// is unchanged, so no Items notification is raised.
        /// </summary>
        public void UnckeckAll()
        {
            foreach (LegendItem item in this.Items)
            {
                item.IsChecked = false;
            }
        }

        public void RefreshAspects()
        {
            // ToList creates a new list instance holding the same items, so bindings that compare
            // the collection reference see a change. The Items setter is bypassed because its
            // equality check would swallow this notification.
            _items = _items.ToList();
            this.OnPropertyChanged("Items");
        }
    }

    /// <summary>
    /// Legend item to display.
    /// </summary>
    public class LegendItem : INotifyPropertyChanged
    {
        public Aspect Aspect { get; set; }

        public MapLegendItem MapLegendItem { get; set; }

        public string SurfaceFormat { get; set; }

        public RightType AspectRightType { get; set; }

        public RightType ThemeValueRightType { get; set; }

        public Image Image { get; set; }

        public bool IsAspectEditable
        {
            // Only ReadWrite makes the aspect editable; every other right type yields false.
            get { return this.AspectRightType == RightType.ReadWrite; }
        }

        private bool _isChecked;

        /// <summary>
        /// Check if the item is checked.
        /// </summary>
        public bool IsChecked
        {
            get { return this._isChecked; }
            set
            {
                if (value != this._isChecked)
                {
                    this._isChecked = value;
                    this.RaisePropertyChanged("IsChecked");
                }
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;

        private void RaisePropertyChanged(string propertyName)
        {
            if (this.PropertyChanged != null)
            {
                this.PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        /// <summary>
        /// Starts at 1 from the constructor and can only be changed inside this assembly.
        /// </summary>
        public int Order { get; internal set; }


        /// <summary>
        /// Initializes a new instance of the LegendItem class.
        /// </summary>
        public LegendItem()
        {
            // Theme values default to read-only, while AspectRightType keeps the enum's default
            // value.
            this.ThemeValueRightType = RightType.Read;
            this.Order = 1;
        }

        /// <summary>
        /// Compares the aspect id, the aspect right type and five MapLegendItem values. Aspect,
        /// Image, SurfaceFormat, ThemeValueRightType, Order and IsChecked are ignored, so items
        /// differing only in those count as equal.
        /// </summary>
        public static bool AreEqual(LegendItem a, LegendItem b)
        {
            return (a.MapLegendItem.AspectId == b.MapLegendItem.AspectId
                && a.AspectRightType == b.AspectRightType
                && a.MapLegendItem.Length == b.MapLegendItem.Length
                && a.MapLegendItem.Number == b.MapLegendItem.Number
                && a.MapLegendItem.Percentage == b.MapLegendItem.Percentage
                && a.MapLegendItem.Surface == b.MapLegendItem.Surface
                && a.MapLegendItem.ThemeValue == b.MapLegendItem.ThemeValue);
        }

        /// <summary>
        /// Two lists are equal only when they have the same count and the items at each position
        /// are equal. The same items in a different order count as different.
        /// </summary>
        public static bool AreEqual(IList<LegendItem> a, IList<LegendItem> b)
        {
            if (a.Count != b.Count)
                return false;

            for (int i = 0; i < a.Count; i++)
            {
                if (!AreEqual(a[i], b[i]))
                    return false;
            }

            return true;
        }

        public static void CopyIsChecked(IList<LegendItem> src, IList<LegendItem> dst)
        {
            // Collects the aspect ids of checked source items. Duplicate ids collapse into one
            // entry of the set.
            var hs = new HashSet<Guid>(src.Where(item => item.IsChecked)
                                          .Select(item => item.MapLegendItem.AspectId));

            foreach (LegendItem i in dst)
            {
                // Every destination item is overwritten, not just turned on. For example, if src
                // has A checked, destination items A and B become true and false.
                i.IsChecked = hs.Contains(i.MapLegendItem.AspectId);
            }
        }

    }
}
