/*
 * Keeps a public Coordinate, expressed in the SrsId reference system, in two-way sync with private
 * degree, minute, second and hemisphere fields for longitude and latitude in EPSG:4326. Coordinate
 * and SrsId changes run ToLatLong, which splits each axis into sexagesimal parts with a hemisphere
 * for the sign. A change to any of the eight field properties runs ToCoordinate, which rebuilds a
 * signed angle and transforms it back. The transformation cache lives from Loaded to Unloaded, and
 * refreshes of the fields wait until the control is loaded and visible. A shared _updating flag
 * breaks the feedback loop between the two directions.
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
    /// Interaction logic for InputGeographicCoordinatesDms.xaml
    /// </summary>
    public partial class InputGeographicCoordinatesDms : UIControl
    {
        /// <summary>
        /// Exists only between Loaded and Unloaded; being non-null is the "loaded" test in
        /// IsLoadedAndVisible.
        /// </summary>
        private TransformationCache _transformationCache;
        /// <summary>
        /// Set while one direction writes the other side, so the callbacks of those writes return
        /// without converting back.
        /// </summary>
        private bool _updating;

        public InputGeographicCoordinatesDms()
        {
            InitializeComponent();
            Loaded += InputGeographicCoordinatesDms_Loaded;
            Unloaded += InputGeographicCoordinatesDms_Unloaded;
            IsVisibleChanged += InputGeographicCoordinatesDms_IsVisibleChanged;
        }

        private bool IsLoadedAndVisible => _transformationCache != null && IsVisible;

        #region Event Handlers

        private void InputGeographicCoordinatesDms_Loaded(object sender, RoutedEventArgs e)
        {
            // Must be created before ToLatLong, which uses it whenever SrsId is set; a fresh cache
            // is made on each load because Unloaded disposes the previous one.
            _transformationCache = new TransformationCache();
            if (IsLoadedAndVisible)
            {
                ToLatLong();
            }
        }

        private void InputGeographicCoordinatesDms_Unloaded(object sender, RoutedEventArgs e)
        {
            // Nulling makes IsLoadedAndVisible false, so Coordinate and SrsId changes stop
            // refreshing the fields until the next load.
            _transformationCache.Dispose();
            _transformationCache = null;
        }

        private void InputGeographicCoordinatesDms_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // Hidden controls skip refreshes, so becoming visible resyncs the fields with the
            // current Coordinate.
            if (!IsLoadedAndVisible)
            {
                return;
            }

            ToLatLong();
        }

        #endregion

        #region NorthSouth

        private NorthSouth NorthSouth
        {
            get { return (NorthSouth)GetValue(NorthSouthProperty); }
            set { SetValue(NorthSouthProperty, value); }
        }

        /// <summary>
        /// The hemisphere supplies the sign in ToCoordinate: South negates the latitude, and
        /// changing it rebuilds Coordinate straight away.
        /// </summary>
        private static readonly DependencyProperty NorthSouthProperty =
            DependencyProperty.Register("NorthSouth", typeof(NorthSouth), typeof(InputGeographicCoordinatesDms), new UIPropertyMetadata(NorthSouth.North,
                delegate (DependencyObject obj, DependencyPropertyChangedEventArgs e)
                {
                    (obj as InputGeographicCoordinatesDms).ToCoordinate();
                }));

        #endregion

        #region EastWest

        private EastWest EastWest
        {
            get { return (EastWest)GetValue(EastWestProperty); }
            set { SetValue(EastWestProperty, value); }
        }

        /// <summary>
        /// West negates the longitude in ToCoordinate; East is the default, matching the default
        /// coordinate of 0.
        /// </summary>
        private static readonly DependencyProperty EastWestProperty =
            DependencyProperty.Register("EastWest", typeof(EastWest), typeof(InputGeographicCoordinatesDms), new UIPropertyMetadata(EastWest.East,
                delegate (DependencyObject obj, DependencyPropertyChangedEventArgs e)
                {
                    (obj as InputGeographicCoordinatesDms).ToCoordinate();
                }));

        #endregion

        #region LongitudeDegree

        private int LongitudeDegree
        {
            get { return (int)GetValue(LongitudeDegreeProperty); }
            set { SetValue(LongitudeDegreeProperty, value); }
        }

        /// <summary>
        /// Holds the absolute degree, because ToLatLong stores Math.Abs(degree) and leaves the sign
        /// to EastWest.
        /// </summary>
        private static readonly DependencyProperty LongitudeDegreeProperty =
            DependencyProperty.Register("LongitudeDegree", typeof(int), typeof(InputGeographicCoordinatesDms), new UIPropertyMetadata(0,
                delegate (DependencyObject obj, DependencyPropertyChangedEventArgs e)
                {
                    (obj as InputGeographicCoordinatesDms).ToCoordinate();
                }));

        #endregion

        #region LongitudeMinute

        private int LongitudeMinute
        {
            get { return (int)GetValue(LongitudeMinuteProperty); }
            set { SetValue(LongitudeMinuteProperty, value); }
        }

        private static readonly DependencyProperty LongitudeMinuteProperty =
            DependencyProperty.Register("LongitudeMinute", typeof(int), typeof(InputGeographicCoordinatesDms), new UIPropertyMetadata(0,
                delegate (DependencyObject obj, DependencyPropertyChangedEventArgs e)
                {
                    (obj as InputGeographicCoordinatesDms).ToCoordinate();
                }));

        #endregion

        #region LongitudeSecond

        private double LongitudeSecond
        {
            get { return (double)GetValue(LongitudeSecondProperty); }
            set { SetValue(LongitudeSecondProperty, value); }
        }

        /// <summary>
        /// A double, unlike degrees and minutes, so fractions of a second survive the round trip.
        /// </summary>
        private static readonly DependencyProperty LongitudeSecondProperty =
            DependencyProperty.Register("LongitudeSecond", typeof(double), typeof(InputGeographicCoordinatesDms), new UIPropertyMetadata((double)0,
                delegate (DependencyObject obj, DependencyPropertyChangedEventArgs e)
                {
                    (obj as InputGeographicCoordinatesDms).ToCoordinate();
                }));

        #endregion

        #region LatitudeDegree

        private int LatitudeDegree
        {
            get { return (int)GetValue(LatitudeDegreeProperty); }
            set { SetValue(LatitudeDegreeProperty, value); }
        }

        private static readonly DependencyProperty LatitudeDegreeProperty =
            DependencyProperty.Register("LatitudeDegree", typeof(int), typeof(InputGeographicCoordinatesDms), new UIPropertyMetadata(0,
                delegate (DependencyObject obj, DependencyPropertyChangedEventArgs e)
                {
                    (obj as InputGeographicCoordinatesDms).ToCoordinate();
                }));

        #endregion

        #region LatitudeMinute

        private int LatitudeMinute
        {
            get { return (int)GetValue(LatitudeMinuteProperty); }
            set { SetValue(LatitudeMinuteProperty, value); }
        }

        private static readonly DependencyProperty LatitudeMinuteProperty =
            DependencyProperty.Register("LatitudeMinute", typeof(int), typeof(InputGeographicCoordinatesDms), new UIPropertyMetadata(0,
                delegate (DependencyObject obj, DependencyPropertyChangedEventArgs e)
                {
                    (obj as InputGeographicCoordinatesDms).ToCoordinate();
                }));

        #endregion

        #region LatitudeSecond

        private double LatitudeSecond
        {
            get { return (double)GetValue(LatitudeSecondProperty); }
            set { SetValue(LatitudeSecondProperty, value); }
        }

        private static readonly DependencyProperty LatitudeSecondProperty =
            DependencyProperty.Register("LatitudeSecond", typeof(double), typeof(InputGeographicCoordinatesDms), new UIPropertyMetadata((double)0,
                delegate (DependencyObject obj, DependencyPropertyChangedEventArgs e)
                {
                    (obj as InputGeographicCoordinatesDms).ToCoordinate();
                }));

        #endregion

        #region Coordinate

        public Point2d Coordinate
        {
            get { return (Point2d)GetValue(CoordinateProperty); }
            set { SetValue(CoordinateProperty, value); }
        }

        /// <summary>
        /// Bound from outside in SrsId units; while the control is unloaded or hidden, a change
        /// here only takes effect in the fields on the next load or show.
        /// </summary>
        public static readonly DependencyProperty CoordinateProperty =
            DependencyProperty.Register("Coordinate", typeof(Point2d), typeof(InputGeographicCoordinatesDms), new UIPropertyMetadata(new Point2d(0, 0),
                delegate (DependencyObject obj, DependencyPropertyChangedEventArgs e)
                {
                    (obj as InputGeographicCoordinatesDms).CoordinatePropertyChanged();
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

        #region SrsIdId

        public string SrsId
        {
            get { return (string)GetValue(SrsIdIdProperty); }
            set { SetValue(SrsIdIdProperty, value); }
        }

        /// <summary>
        /// Registered under the name "SrsId", which is what bindings use, while the C# field is
        /// named SrsIdIdProperty.
        /// </summary>
        public static readonly DependencyProperty SrsIdIdProperty =
            DependencyProperty.Register("SrsId", typeof(string), typeof(InputGeographicCoordinatesDms), new UIPropertyMetadata(string.Empty,
                delegate (DependencyObject obj, DependencyPropertyChangedEventArgs e)
                {
                    (obj as InputGeographicCoordinatesDms).SrsIdChanged();
                }));

        /// <summary>
        /// A changed SrsId reinterprets the existing Coordinate, so only the displayed fields are
        /// recomputed.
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
        /// Converts Coordinate to EPSG:4326 degrees, then splits each axis into degree, minute and
        /// second parts plus a hemisphere.
        /// </summary>
        private void ToLatLong()
        {
            if (_updating)
            {
                return;
            }

            Point2d coordinate;
            // With an empty SrsId, Coordinate is taken as degrees already.
            if (!string.IsNullOrEmpty(SrsId))
            {
                coordinate = _transformationCache.Get(SrsId, "EPSG:4326").Forward(Coordinate);
            }
            else
            {
                coordinate = Coordinate;
            }

            // The flag spans all eight writes below; each write's callback would otherwise call
            // ToCoordinate with a mix of new and old fields and overwrite Coordinate midway.
            _updating = true;

            int degree;
            int minute;
            double second;
            // The degree value goes through radians into Angular's sexagesimal split, and only the
            // degree output is made absolute below.
            Angular.RadToSexagesimal(Angular.DegToRad(coordinate.X), 0, out degree, out minute, out second);
            // The test is <= 0, so an exact longitude of 0 shows as West and an exact latitude of
            // 0 shows as South; the magnitude is 0 either way, so the rebuilt angle is still 0.
            EastWest = coordinate.X <= 0 ? EastWest.West : EastWest.East;
            LongitudeDegree = Math.Abs(degree);
            LongitudeMinute = minute;
            LongitudeSecond = second;

            Angular.RadToSexagesimal(Angular.DegToRad(coordinate.Y), 0, out degree, out minute, out second);
            NorthSouth = coordinate.Y <= 0 ? NorthSouth.South : NorthSouth.North;
            LatitudeDegree = Math.Abs(degree);
            LatitudeMinute = minute;
            LatitudeSecond = second;

            _updating = false;
        }

        private void ToCoordinate()
        {
            if (_updating)
            {
                return;
            }

            // Each axis is rebuilt in radians from its parts, with West or South passed as the
            // negative flag, and the resulting point is then converted to degrees as a whole.
            var coordinate
                = Angular.RadToDeg(
                    new Point2d(Angular.SexagesimalToRad(LongitudeDegree, LongitudeMinute, LongitudeSecond, EastWest == EastWest.West), Angular.SexagesimalToRad(LatitudeDegree, LatitudeMinute, LatitudeSecond, NorthSouth == NorthSouth.South)));
            // Guarding this write makes CoordinatePropertyChanged's ToLatLong return early, so the
            // fields being edited are not rewritten from the new Coordinate.
            _updating = true;
            // Like ToLatLong, an empty SrsId keeps the angle as WGS84 degrees; this does not
            // check that the cache is loaded.
            if (!string.IsNullOrEmpty(SrsId))
            {
                Coordinate = _transformationCache.Get("EPSG:4326", SrsId).Forward(coordinate);
            }
            else
            {
                Coordinate = coordinate;
            }
            _updating = false;
        }

        /// <summary>
        /// Marking every PreviewKeyDown as handled stops each key press from reaching the element
        /// this handler is attached to.
        /// </summary>
        private void Lookup_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            e.Handled = true;
        }
    }
}
