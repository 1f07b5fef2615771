/*
 * Provides a coordinate entry whose Coordinate property binds two-way by default, shows one of
 * three input layouts depending on the projection kind, and can check whether the entered point
 * can be transformed. Changes to ProjSystemType drive UpdateControlsVisibility, which is also
 * called from the constructor. CoordinateIsValid reads Coordinate and CoordinateSrsId together, so
 * both should be set before it is called.
 */
using Lanlavik.IC.Common;
using Lanlavik.IC.Projections;
using Lanlavik.Windows;
using Lanlavik.Windows.Controls;
using System;
using System.Windows;
using System.Windows.Input;

namespace Lanlavik.PV.Core.Map.SideBar.Create
{
    /// <summary>
    /// Interaction logic for InputCoordinates.xaml
    /// </summary>
    public partial class InputCoordinates : UIControl
    {
        #region Constructor

        /// <summary>
        /// Constructor by default
        /// </summary>
        public InputCoordinates()
        {
            InitializeComponent();
            // Must follow InitializeComponent, which creates the named child elements it sets. The
            // call is needed because WPF does not run the change callback for the default
            // GeographicDecimal value, so nothing else would apply the initial layout.
            UpdateControlsVisibility();
        }

        #endregion

        #region Dependency Properties

        /// <summary>
        /// Coordinate Dependency Property
        /// </summary>
        public static readonly DependencyProperty CoordinateProperty =
            DependencyProperty.Register("Coordinate", typeof(Point2d), typeof(InputCoordinates), new FrameworkPropertyMetadata(new Point2d(0, 0), FrameworkPropertyMetadataOptions.BindsTwoWayByDefault));

        /// <summary>
        /// Coordinate
        /// </summary>
        public Point2d Coordinate
        {
            get { return (Point2d)GetValue(CoordinateProperty); }
            set { SetValue(CoordinateProperty, value); }
        }

        /// <summary>
        /// ProjSystemType Dependency Property
        /// </summary>
        public static readonly DependencyProperty ProjSystemTypeProperty =
            DependencyProperty.Register("ProjSystemType", typeof(ProjSystemType), typeof(InputCoordinates), new FrameworkPropertyMetadata(ProjSystemType.GeographicDecimal, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, (d, e) => (d as InputCoordinates).ProjSystemTypeChanged()));

        /// <summary>
        /// ProjSystemType
        /// </summary>
        public ProjSystemType ProjSystemType
        {
            get { return (ProjSystemType)GetValue(ProjSystemTypeProperty); }
            set { SetValue(ProjSystemTypeProperty, value); }
        }

        private void ProjSystemTypeChanged()
        {
            UpdateControlsVisibility();
        }

        /// <summary>
        /// CoordinateSrsId Dependency Property
        /// </summary>
        public static readonly DependencyProperty CoordinateSrsIdProperty =
            DependencyProperty.Register("CoordinateSrsId", typeof(string), typeof(InputCoordinates),
                                        new PropertyMetadata(string.Empty));

        /// <summary>
        /// CoordinateSrsId
        /// </summary>
        public string CoordinateSrsId
        {
            get { return (string) GetValue(CoordinateSrsIdProperty); }
            set { SetValue(CoordinateSrsIdProperty, value); }
        }

        #endregion

        private void UpdateControlsVisibility()
        {
            // For each handled type exactly one of the three coordinate panels is visible, and the
            // SRS name shows only for Planar; switching to GeographicDms, for example, collapses
            // the planar and decimal panels and the SRS name.
            switch (ProjSystemType)
            {
                case ProjSystemType.Planar:
                    xPlanarCoord.Visibility = Visibility.Visible;
                    xGeographicCoordDms.Visibility = Visibility.Collapsed;
                    xGeographicCoordDecimal.Visibility = Visibility.Collapsed;
                    xSrsName.Visibility = Visibility.Visible;
                    break;
                case ProjSystemType.GeographicDms:
                    xPlanarCoord.Visibility = Visibility.Collapsed;
                    xGeographicCoordDms.Visibility = Visibility.Visible;
                    xGeographicCoordDecimal.Visibility = Visibility.Collapsed;
                    xSrsName.Visibility = Visibility.Collapsed;
                    break;
                case ProjSystemType.GeographicDecimal:
                    xPlanarCoord.Visibility = Visibility.Collapsed;
                    xGeographicCoordDms.Visibility = Visibility.Collapsed;
                    xGeographicCoordDecimal.Visibility = Visibility.Visible;
                    xSrsName.Visibility = Visibility.Collapsed;
                    break;
                default:
                    // Any other ProjSystemType value, such as an integer cast to the enum, throws
                    // here; because this also runs from the property change callback, setting such
                    // a value makes the setter throw.
                    throw new InvalidOperationException();
            }
        }

        public bool CoordinateIsValid()
        {
            // One cache serves both transformations and is disposed on every return path.
            using (var tCache = new TransformationCache())
            {
                // Forward step from CoordinateSrsId into EPSG:4326; a null result fails the check
                // at once, and the reverse step is skipped.
                var pc = ViewCoordinateTool.TransformIfValid(tCache, Coordinate, CoordinateSrsId,
                    "EPSG:4326");
                if (pc is null)
                {
                    return false;
                }

                // Reverse step from EPSG:4326 back into CoordinateSrsId. The coordinate counts as
                // valid only when both directions return a value; the round-tripped point is not
                // compared with the input.
                var pcProj = ViewCoordinateTool.TransformIfValid(tCache, pc.Value, "EPSG:4326",
                    CoordinateSrsId);
                if (pcProj is null)
                {
                    return false;
                }

                return true;
            }
        }

        private void Lookup_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            // Marks every key press as handled in the preview phase, so normal key handling on the
            // element this handler is attached to, and on its children, does not receive it.
            e.Handled = true;
        }
    }
}
