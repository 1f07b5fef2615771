/*
 * Shows a sample line built from four bindable settings: background colour, line colour, width and
 * PVLineStyle. Each setting is a WPF dependency property, so XAML can bind to it. The CLR
 * properties only wrap GetValue and SetValue, so bindings and styles that set the dependency
 * properties directly give the same result as code that uses the wrappers.
 */
using System.Drawing;
using System.Windows;
using System.Windows.Media;
using Lanlavik.PV.Common.Map.Representation;
using Lanlavik.Windows;
using Lanlavik.Windows.Controls;
using Color = System.Windows.Media.Color;

namespace Lanlavik.PV.Core.Map.Representation.Line {
    /// <summary>
    /// Interaction logic for LineAspectViewer.xaml
    /// </summary>
    public partial class LineAspectViewer : UIControl {

        /// <summary>
        /// Both colour properties are registered as System.Drawing.Color, not as the WPF Color that
        /// the alias names, so bound values must be System.Drawing.Color. The defaults are Black
        /// for the background and Yellow for the line.
        /// </summary>
        public static readonly DependencyProperty AspectLineBackgroundColorProperty
            = DependencyProperty.Register("AspectLineBackgroundColor", typeof(System.Drawing.Color), typeof(LineAspectViewer), new UIPropertyMetadata(System.Drawing.Color.Black));

        public static readonly DependencyProperty AspectLineColorProperty
            = DependencyProperty.Register("AspectLineColor", typeof(System.Drawing.Color), typeof(LineAspectViewer), new UIPropertyMetadata(System.Drawing.Color.Yellow));

        /// <summary>
        /// WPF requires default metadata to match the registered type, so the width defaults to the
        /// int 1 and the style to PVLineStyle.Dash.
        /// </summary>
        public static readonly DependencyProperty AspectLineWidthProperty
            = DependencyProperty.Register("AspectLineWidth", typeof(int), typeof(LineAspectViewer), new UIPropertyMetadata(1));

        public static readonly DependencyProperty AspectLineStyleProperty
            = DependencyProperty.Register("AspectLineStyle", typeof(PVLineStyle), typeof(LineAspectViewer), new UIPropertyMetadata(PVLineStyle.Dash));


        public LineAspectViewer() {
            InitializeComponent();
        }

        public System.Drawing.Color AspectLineBackgroundColor {
            get { return (System.Drawing.Color)GetValue(AspectLineBackgroundColorProperty); }
            set { SetValue(AspectLineBackgroundColorProperty, value); }
        }

        public System.Drawing.Color AspectLineColor {
            get { return (System.Drawing.Color)GetValue(AspectLineColorProperty); }
            set { SetValue(AspectLineColorProperty, value); }
        }

        public int AspectLineWidth {
            get { return (int)GetValue(AspectLineWidthProperty); }
            set { SetValue(AspectLineWidthProperty, value); }
        }

        public PVLineStyle AspectLineStyle {
            get { return (PVLineStyle)GetValue(AspectLineStyleProperty); }
            set { SetValue(AspectLineStyleProperty, value); }
        }
    }
}
