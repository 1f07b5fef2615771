/*
 * Shows a point aspect built from three bindable dependency properties: colour, image and size,
 * each with a CLR wrapper over GetValue and SetValue.
 */
using System.Drawing;
using System.Windows;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.Map.Representation;
using Lanlavik.PV.Common.UIEntityForm;
using Lanlavik.Windows;
using Lanlavik.Windows.Controls;
using Image = Lanlavik.PV.Common.UIEntityForm.Image;

namespace Lanlavik.PV.Core.Map.Representation.Point {
    /// <summary>
    /// Interaction logic for PointAspectViewer.xaml
    /// </summary>
    public partial class PointAspectViewer : UIControl {

        /// <summary>
        /// Color resolves to System.Drawing.Color through the System.Drawing import, and it
        /// defaults to Black.
        /// </summary>
        public static readonly DependencyProperty AspectPointColorProperty
            = DependencyProperty.Register("AspectPointColor", typeof(Color), typeof(PointAspectViewer), new UIPropertyMetadata(System.Drawing.Color.Black));

        /// <summary>
        /// Image is an alias for the UIEntityForm Image type; its default of null means no image is
        /// set.
        /// </summary>
        public static readonly DependencyProperty AspectPointImageProperty
            = DependencyProperty.Register("AspectPointImage", typeof(Image), typeof(PointAspectViewer), new UIPropertyMetadata(null));

        /// <summary>
        /// The default is written as 1.0 because WPF requires it to match the registered double
        /// type; an int 1 would fail when the property is registered.
        /// </summary>
        public static readonly DependencyProperty AspectPointSizeProperty
            = DependencyProperty.Register("AspectPointSize", typeof(double), typeof(PointAspectViewer), new UIPropertyMetadata(1.0));

        public PointAspectViewer() {
            InitializeComponent();
        }

        public Color AspectPointColor {
            get { return (Color)GetValue(AspectPointColorProperty); }
            set { SetValue(AspectPointColorProperty, value); }
        }

        public Image AspectPointImage {
            get { return (Image)GetValue(AspectPointImageProperty); }
            set { SetValue(AspectPointImageProperty, value); }
        }

        public double AspectPointSize {
            get { return (double)GetValue(AspectPointSizeProperty); }
            set { SetValue(AspectPointSizeProperty, value); }
        }
    }

}
