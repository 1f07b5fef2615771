/*
 * Shows a surface aspect through dependency properties: fill, line and pattern colors, line style,
 * line width and a pattern icon id. InitFromAspect copies these values from an Aspect's
 * AspectSurface. The line width is coerced so it never exceeds MaxAspectLineWidth, which defaults
 * to AspectRule.MaxSurfaceLineWidth. The colors are System.Drawing.Color values, not WPF media
 * colors.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using Lanlavik.IC.Core.Representation;
using Lanlavik.PV.Common.Map.Representation;

namespace Lanlavik.PV.Core.Map.Representation.Surface
{
	/// <summary>
	/// Logique d'interaction pour SurfaceAspectViewer.xaml
	/// </summary>
	public partial class SurfaceAspectViewer : UserControl
	{
		public SurfaceAspectViewer()
		{
			InitializeComponent();
		}

		/// <summary>
		/// Throws if aspect, its AspectSurface or its BrushPattern is null. The width is coerced
		/// against the maximum in effect when it is assigned, so a non-default MaxAspectLineWidth
		/// must be set before this call. The pattern's ResourceId is what becomes the icon id.
		/// </summary>
		public void InitFromAspect(Aspect aspect)
		{
			AspectFillColor = aspect.AspectSurface.FillColor;
			AspectLineColor = aspect.AspectSurface.LineColor;
			AspectLineStyle = aspect.AspectSurface.LineStyle;
			AspectLineWidth = aspect.AspectSurface.LineWidth;
			AspectPatternColor = aspect.AspectSurface.PatternColor;
			AspectPatternIconId = aspect.AspectSurface.BrushPattern.ResourceId;
		}
		#region AspectLineWidth

		/// <summary>
		/// The default is 1. The change callback takes no action, so CoerceAspectLineWidth alone
		/// shapes the stored value.
		/// </summary>
		public static readonly DependencyProperty AspectLineWidthProperty = DependencyProperty.Register("AspectLineWidth",
																									typeof(int),
																									typeof(SurfaceAspectViewer),
																									new UIPropertyMetadata(1,
																												OnAspectLineWidthChanged,
																												CoerceAspectLineWidth)
		);

		private static void OnAspectLineWidthChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
		{
		}

		/// <summary>
		/// Only an upper bound is applied. With a maximum of 10, a value of 15 becomes 10, while 0
		/// or -3 pass through unchanged.
		/// </summary>
		private static object CoerceAspectLineWidth(DependencyObject d, object value)
		{
			var syle = (SurfaceAspectViewer)d;
			var val = (int)value;
			if (val > syle.MaxAspectLineWidth)
			{
				val = syle.MaxAspectLineWidth;
			}
			return val;
		}
		public int AspectLineWidth
		{
			get { return (int)GetValue(AspectLineWidthProperty); }
			set { SetValue(AspectLineWidthProperty, value); }
		}
		#endregion AspectLineWidth
		#region MaxAspectLineWidth

		/// <summary>
		/// No callback is registered on this property to call CoerceValue, so lowering it later
		/// does not re-cap a line width that is already set.
		/// </summary>
		public static readonly DependencyProperty MaxAspectLineWidthProperty =
																		DependencyProperty.Register("MaxAspectLineWidth",
																							typeof(int),
																							typeof(SurfaceAspectViewer),
																							new UIPropertyMetadata(AspectRule.MaxSurfaceLineWidth));
		public int MaxAspectLineWidth
		{
			get { return (int)GetValue(MaxAspectLineWidthProperty); }
			set { SetValue(MaxAspectLineWidthProperty, value); }
		}

		#endregion MaxAspectLineWidth
		#region AspectFillColor
		/// <summary>
		/// The fill, pattern and line colors all default to Transparent.
		/// </summary>
		public static readonly DependencyProperty AspectFillColorProperty =
														DependencyProperty.Register("AspectFillColor",
														typeof(System.Drawing.Color),
														typeof(SurfaceAspectViewer),
														new UIPropertyMetadata(System.Drawing.Color.Transparent));

		public System.Drawing.Color AspectFillColor
		{
			get { return (System.Drawing.Color)GetValue(AspectFillColorProperty); }
			set { SetValue(AspectFillColorProperty, value); }
		}
		#endregion AspectFillColor
		#region AspectPatternColor
		public static readonly DependencyProperty AspectPatternColorProperty =
														DependencyProperty.Register("AspectPatternColor",
														typeof(System.Drawing.Color),
														typeof(SurfaceAspectViewer),
														new UIPropertyMetadata(System.Drawing.Color.Transparent));

		public System.Drawing.Color AspectPatternColor
		{
			get { return (System.Drawing.Color)GetValue(AspectPatternColorProperty); }
			set { SetValue(AspectPatternColorProperty, value); }
		}
		#endregion AspectPatternColor
		#region AspectLineColor
		public static readonly DependencyProperty AspectLineColorProperty =
														DependencyProperty.Register("AspectLineColor",
														typeof(System.Drawing.Color),
														typeof(SurfaceAspectViewer),
														new UIPropertyMetadata(System.Drawing.Color.Transparent));

		public System.Drawing.Color AspectLineColor
		{
			get { return (System.Drawing.Color)GetValue(AspectLineColorProperty); }
			set { SetValue(AspectLineColorProperty, value); }
		}
		#endregion AspectLineColor
		#region AspectPatternIconId
		/// <summary>
		/// The icon id defaults to an empty string until InitFromAspect or a caller sets it.
		/// </summary>
		public static readonly DependencyProperty AspectPatternIconIdProperty =
														DependencyProperty.Register("AspectPatternIconId",
														typeof(String),
														typeof(SurfaceAspectViewer),
														new UIPropertyMetadata(String.Empty));

		public String AspectPatternIconId
		{
			get { return (String)GetValue(AspectPatternIconIdProperty); }
			set { SetValue(AspectPatternIconIdProperty, value); }
		}
		#endregion AspectPatternIconId
		#region AspectLineStyle
		/// <summary>
		/// The line style defaults to Solid.
		/// </summary>
		public static readonly DependencyProperty AspectLineStyleProperty =
														DependencyProperty.Register("AspectLineStyle",
														typeof(LineStyle),
														typeof(SurfaceAspectViewer),
														new UIPropertyMetadata(LineStyle.Solid));

		public LineStyle AspectLineStyle
		{
			get { return (LineStyle)GetValue(AspectLineStyleProperty); }
			set { SetValue(AspectLineStyleProperty, value); }
		}
		#endregion AspectLineStyle
	}
}
