/*
 * Keeps a public Coordinate, expressed in the reference system named by SrsId, in two-way sync
 * with private decimal Longitude and Latitude fields in EPSG:4326 degrees. A Coordinate or SrsId
 * change runs ToLatLong to refill the fields, and an edit of either field runs ToCoordinate to
 * rebuild Coordinate. A transformation cache exists only between Loaded and Unloaded, and field
 * refreshes wait until the control is both loaded and visible. A shared _updating flag stops each
 * direction from triggering the other.
 */
using System;
using System.Windows;
using System.Windows.Input;
using Lanlavik.IC.Common;
using Lanlavik.IC.Projections;
using Lanlavik.Windows;

namespace Lanlavik.PV.Core.Map.SideBar.Create
{
    /// <summary>
    /// Interaction logic for InputGeographicCoordinatesDecimal.xaml
    /// </summary>
    public partial class InputGeographicCoordinatesDecimal : UIControl
    {
        /// <summary>
        /// Created on Loaded and disposed and nulled on Unloaded, so its non-null state also serves
        /// as the "loaded" half of IsLoadedAndVisible.
        /// </summary>
        private TransformationCache _transformationCache;
        /// <summary>
        /// True only while one direction writes the other side's properties, so the change
        /// callbacks those writes raise return at once instead of converting back.
        /// </summary>
        private bool _updating;

        public InputGeographicCoordinatesDecimal()
        {
            InitializeComponent();
            // Both boxes fall back to "0" when left empty, so a field never stays blank after
            // focus leaves it.
            xLongitude.LostKeyboardFocus += Longitude_LostKeyboardFocus;
            xLatitude.LostKeyboardFocus += Latitude_LostKeyboardFocus;
            Loaded += InputGeographicCoordinatesDecimal_Loaded;
            Unloaded += InputGeographicCoordinatesDecimal_Unloaded;
            IsVisibleChanged += InputGeographicCoordinatesDecimal_IsVisibleChanged;
        }

        private bool IsLoadedAndVisible => _transformationCache != null && IsVisible;

        #region Event Handlers

        private void InputGeographicCoordinatesDecimal_Loaded(object sender,
                                                              RoutedEventArgs e)
        {
            // The cache must exist before ToLatLong runs, because ToLatLong uses it whenever SrsId
            // is set; a new one is made on every load since Unloaded disposes the old one.
            _transformationCache = new TransformationCache();
            if (IsLoadedAndVisible)
            {
                ToLatLong();
            }
        }

        private void InputGeographicCoordinatesDecimal_Unloaded(object sender, RoutedEventArgs e)
        {
            // After nulling, IsLoadedAndVisible is false, so later Coordinate or SrsId changes
            // skip the refresh until the next load.
            _transformationCache.Dispose();
            _transformationCache = null;
        }

        private void InputGeographicCoordinatesDecimal_IsVisibleChanged(object sender,
                                                                        DependencyPropertyChangedEventArgs e)
        {
            // Refreshes are skipped while hidden, so becoming visible recomputes the fields from
            // whatever Coordinate holds now.
            if (!IsLoadedAndVisible)
            {
                return;
            }

            ToLatLong();
        }

        private void Longitude_LostKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            if (string.IsNullOrEmpty(xLongitude.Text))
            {
                xLongitude.Text = "0";
            }
        }

        private void Latitude_LostKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            if (string.IsNullOrEmpty(xLatitude.Text))
            {
                xLatitude.Text = "0";
            }
        }

        #endregion

        #region Longitude

        private double Longitude
        {
            get { return (double)GetValue(LongitudeProperty); }
            set { SetValue(LongitudeProperty, value); }
        }

        /// <summary>
        /// Edits from the bound box reach ToCoordinate here; writes made by ToLatLong are ignored
        /// there through _updating.
        /// </summary>
        private static readonly DependencyProperty LongitudeProperty =
            DependencyProperty.Register("Longitude", typeof(double), typeof(InputGeographicCoordinatesDecimal), new UIPropertyMetadata((double)0,
                delegate (DependencyObject obj, DependencyPropertyChangedEventArgs e)
                {
                    (obj as InputGeographicCoordinatesDecimal).LongitudeChanged();
                }));

        private void LongitudeChanged()
        {
            ToCoordinate();
        }

        #endregion

        #region Latitude

        private double Latitude
        {
            get { return (double)GetValue(LatitudeProperty); }
            set { SetValue(LatitudeProperty, value); }
        }

        private static readonly DependencyProperty LatitudeProperty =
            DependencyProperty.Register("Latitude", typeof(double), typeof(InputGeographicCoordinatesDecimal), new UIPropertyMetadata((double)0,
                delegate (DependencyObject obj, DependencyPropertyChangedEventArgs e)
                {
                    (obj as InputGeographicCoordinatesDecimal).LatitudeChanged();
                }));

        private void LatitudeChanged()
        {
            ToCoordinate();
        }

        #endregion

        #region Coordinate

        public Point2d Coordinate
        {
            get { return (Point2d)GetValue(CoordinateProperty); }
            set { SetValue(CoordinateProperty, value); }
        }

        /// <summary>
        /// Bound from outside; its values are in the SrsId system, and the default (0, 0) is shown
        /// as 0, 0 when SrsId is empty.
        /// </summary>
        public static readonly DependencyProperty CoordinateProperty =
            DependencyProperty.Register("Coordinate", typeof(Point2d), typeof(InputGeographicCoordinatesDecimal), new UIPropertyMetadata(new Point2d(0, 0),
                delegate (DependencyObject obj, DependencyPropertyChangedEventArgs e)
                {
                    (obj as InputGeographicCoordinatesDecimal).CoordinatePropertyChanged();
                }));

        private void CoordinatePropertyChanged()
        {
            if (!IsLoadedAndVisible)
            {
                return;
            }

            ToLatLong();
        }

        #endregion

        #region SrsId

        public string SrsId
        {
            get { return (string)GetValue(SrsIdProperty); }
            set { SetValue(SrsIdProperty, value); }
        }

        /// <summary>
        /// The default empty string means no transformation: Coordinate is read and written as
        /// EPSG:4326 degrees unchanged.
        /// </summary>
        public static readonly DependencyProperty SrsIdProperty =
            DependencyProperty.Register("SrsId", typeof(string), typeof(InputGeographicCoordinatesDecimal), new UIPropertyMetadata(string.Empty,
                delegate (DependencyObject obj, DependencyPropertyChangedEventArgs e)
                {
                    (obj as InputGeographicCoordinatesDecimal).SrsIdChanged();
                }));

        /// <summary>
        /// A new SrsId reinterprets the same Coordinate, so the fields are recomputed while
        /// Coordinate itself is left as it is.
        /// </summary>
        private void SrsIdChanged()
        {
            if (!IsLoadedAndVisible)
            {
                return;
            }

            ToLatLong();
        }

        #endregion

        /// <summary>
        /// Transforms Coordinate from SrsId to EPSG:4326 and rounds each axis to 5 decimals, e.g.
        /// an X of 12.3456789 is shown as 12.34568.
        /// </summary>
        private void ToLatLong()
        {
            if (_updating)
            {
                return;
            }

            var coordinate = Coordinate;
            if (!string.IsNullOrEmpty(SrsId))
            {
                coordinate = _transformationCache.Get(SrsId, "EPSG:4326").Forward(coordinate);
            }

            // The flag spans both writes: without it, writing Longitude would call ToCoordinate
            // with the new longitude and the old latitude, and the rounded values would overwrite
            // the unrounded Coordinate.
            _updating = true;
            Longitude = Math.Round(coordinate.X, 5);
            Latitude = Math.Round(coordinate.Y, 5);
            _updating = false;
        }

        /// <summary>
        /// The inverse of ToLatLong: it builds a point from the fields and transforms it from
        /// EPSG:4326 into SrsId, with no rounding.
        /// </summary>
        private void ToCoordinate()
        {
            if (_updating)
            {
                return;
            }

            var coordinate = new Point2d(Longitude, Latitude);
            if (!string.IsNullOrEmpty(SrsId))
            {
                coordinate = _transformationCache.Get("EPSG:4326", SrsId).Forward(coordinate);
            }

            // Guarding the write makes CoordinatePropertyChanged's ToLatLong return early, so the
            // fields the user just typed are not re-rounded under them.
            _updating = true;
            Coordinate = coordinate;
            _updating = false;
        }
    }
}
