/*
 * Mirrors a public Coordinate as two private planar fields X and Y, rounding the shown values to 2
 * decimals, and writes edits of X or Y straight back as a new Coordinate. No reference-system
 * transformation or loaded/visible check is involved, so syncing happens at any time. A single
 * _lockCoordinateChanged flag prevents each direction from re-triggering the other.
 */
using System;
using System.Windows;
using System.Windows.Input;
using Lanlavik.IC.Common;
using Lanlavik.Windows;

namespace Lanlavik.PV.Core.Map.SideBar.Create
{
    /// <summary>
    /// Interaction logic for InputPlanarCoordinates.xaml
    /// </summary>
    public partial class InputPlanarCoordinates : UIControl
    {
        /// <summary>
        /// True while one direction writes the other side, so the resulting change callbacks return
        /// without echoing back.
        /// </summary>
        private bool _lockCoordinateChanged;

        public InputPlanarCoordinates()
        {
            InitializeComponent();
            // Each box is reset to "0" when it loses focus while empty, so neither axis is left
            // blank.
            xYCoordinate.LostKeyboardFocus += YCoordinate_LostKeyboardFocus;
            xXCoordinate.LostKeyboardFocus += XCoordinate_LostKeyboardFocus;
        }

        #region Event Handlers

        private void XCoordinate_LostKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            if (string.IsNullOrEmpty(xXCoordinate.Text))
            {
                xXCoordinate.Text = "0";
            }
        }

        private void YCoordinate_LostKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            if (string.IsNullOrEmpty(xYCoordinate.Text))
            {
                xYCoordinate.Text = "0";
            }
        }

        #endregion

        #region X

        private double X
        {
            get { return (double)GetValue(XProperty); }
            set { SetValue(XProperty, value); }
        }

        /// <summary>
        /// Any change, from user input or otherwise, rebuilds Coordinate unless the lock is set.
        /// </summary>
        private static readonly DependencyProperty XProperty =
            DependencyProperty.Register("X", typeof(double), typeof(InputPlanarCoordinates), new UIPropertyMetadata((double)0,
                delegate (DependencyObject obj, DependencyPropertyChangedEventArgs e)
                {
                    (obj as InputPlanarCoordinates).ComputeCoordinate();
                }));

        #endregion

        #region Y

        private double Y
        {
            get { return (double)GetValue(YProperty); }
            set { SetValue(YProperty, value); }
        }

        private static readonly DependencyProperty YProperty =
            DependencyProperty.Register("Y", typeof(double), typeof(InputPlanarCoordinates), new UIPropertyMetadata((double)0,
                delegate (DependencyObject obj, DependencyPropertyChangedEventArgs e)
                {
                    (obj as InputPlanarCoordinates).ComputeCoordinate();
                }));

        #endregion

        #region Coordinate

        public Point2d Coordinate
        {
            get { return (Point2d)GetValue(CoordinateProperty); }
            set { SetValue(CoordinateProperty, value); }
        }

        public static readonly DependencyProperty CoordinateProperty =
            DependencyProperty.Register("Coordinate", typeof(Point2d), typeof(InputPlanarCoordinates), new UIPropertyMetadata(new Point2d(0, 0),
                delegate (DependencyObject obj, DependencyPropertyChangedEventArgs e)
                {
                    (obj as InputPlanarCoordinates).CoordinatePropertyChanged();
                }));

        /// <summary>
        /// Writes only the rounded display values; Coordinate keeps full precision until the user
        /// edits X or Y.
        /// </summary>
        private void CoordinatePropertyChanged()
        {
            if (_lockCoordinateChanged)
            {
                return;
            }

            // The lock spans both writes, since writing X alone would run ComputeCoordinate and
            // push (new X, old Y) plus rounding back into Coordinate.
            _lockCoordinateChanged = true;
            // Math.Round rounds midpoints to even by default, e.g. 1234.5678 becomes 1234.57 and
            // 0.125 becomes 0.12.
            X = Math.Round(Coordinate.X, 2);
            Y = Math.Round(Coordinate.Y, 2);
            _lockCoordinateChanged = false;
        }

        #endregion

        /// <summary>
        /// Takes X and Y exactly as held, so values typed with more than 2 decimals reach
        /// Coordinate unrounded.
        /// </summary>
        private void ComputeCoordinate()
        {
            if (_lockCoordinateChanged)
            {
                return;
            }

            _lockCoordinateChanged = true;
            Coordinate = new Point2d(X, Y);
            _lockCoordinateChanged = false;
        }
    }
}
