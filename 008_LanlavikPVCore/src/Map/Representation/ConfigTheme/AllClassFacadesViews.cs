using Lanlavik.Windows.Data.PropertyDescription;

namespace Lanlavik.PV.Core.Map.Representation.ConfigTheme
{
	/// <summary>
	/// Vue sur l'objet <see cref="Lanlavik.PV.Common.Map.Representation.AspectPoint" />.
	/// </summary>
	public class AspectPointView : Lanlavik.Windows.Data.EntityViewBase<Lanlavik.PV.Common.Map.Representation.AspectPoint>
	{
		[System.CodeDom.Compiler.GeneratedCodeAttribute("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public static readonly EntityInstanceProperty<Lanlavik.PV.Common.Map.Representation.AspectPoint, Lanlavik.PV.Core.Map.Representation.ConfigTheme.AspectPointView> AspectPointViewInstance = new EntityInstanceProperty<Lanlavik.PV.Common.Map.Representation.AspectPoint, Lanlavik.PV.Core.Map.Representation.ConfigTheme.AspectPointView>();
		/// <summary>
		/// Propriété simple de la propriété entité 'Id'.
		/// </summary>
		[System.CodeDom.Compiler.GeneratedCodeAttribute("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public static readonly EntityValueProperty<Lanlavik.PV.Common.Map.Representation.AspectPoint, Lanlavik.PV.Core.Map.Representation.ConfigTheme.AspectPointView, System.Guid> IdProperty = new EntityValueProperty<Lanlavik.PV.Common.Map.Representation.AspectPoint, Lanlavik.PV.Core.Map.Representation.ConfigTheme.AspectPointView, System.Guid>("Id");
		/// <summary>
		/// Propriété simple de la propriété entité 'Size'.
		/// </summary>
		[System.CodeDom.Compiler.GeneratedCodeAttribute("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public static readonly EntityValueProperty<Lanlavik.PV.Common.Map.Representation.AspectPoint, Lanlavik.PV.Core.Map.Representation.ConfigTheme.AspectPointView, System.Nullable<double>> SizeProperty = new EntityValueProperty<Lanlavik.PV.Common.Map.Representation.AspectPoint, Lanlavik.PV.Core.Map.Representation.ConfigTheme.AspectPointView, System.Nullable<double>>("Size");
		/// <summary>
		/// Propriété simple de la propriété entité 'Color'.
		/// </summary>
		[System.CodeDom.Compiler.GeneratedCodeAttribute("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public static readonly EntityValueProperty<Lanlavik.PV.Common.Map.Representation.AspectPoint, Lanlavik.PV.Core.Map.Representation.ConfigTheme.AspectPointView, System.Drawing.Color> ColorProperty = new EntityValueProperty<Lanlavik.PV.Common.Map.Representation.AspectPoint, Lanlavik.PV.Core.Map.Representation.ConfigTheme.AspectPointView, System.Drawing.Color>("Color");
		/// <summary>
		/// Propriété simple de la propriété entité 'ImageId'.
		/// </summary>
		[System.CodeDom.Compiler.GeneratedCodeAttribute("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public static readonly EntityValueProperty<Lanlavik.PV.Common.Map.Representation.AspectPoint, Lanlavik.PV.Core.Map.Representation.ConfigTheme.AspectPointView, System.Guid> ImageIdProperty = new EntityValueProperty<Lanlavik.PV.Common.Map.Representation.AspectPoint, Lanlavik.PV.Core.Map.Representation.ConfigTheme.AspectPointView, System.Guid>("ImageId");
		/// <summary>
		/// Propriété simple de la propriété entité 'DisplayMode'.
		/// </summary>
		[System.CodeDom.Compiler.GeneratedCodeAttribute("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public static readonly EntityValueProperty<Lanlavik.PV.Common.Map.Representation.AspectPoint, Lanlavik.PV.Core.Map.Representation.ConfigTheme.AspectPointView, Lanlavik.PV.Common.Map.Aspect2D3D> DisplayModeProperty = new EntityValueProperty<Lanlavik.PV.Common.Map.Representation.AspectPoint, Lanlavik.PV.Core.Map.Representation.ConfigTheme.AspectPointView, Lanlavik.PV.Common.Map.Aspect2D3D>("DisplayMode");

		public AspectPointView()
    	{

        }

		[System.CodeDom.Compiler.GeneratedCodeAttribute("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public System.Guid Id
		{
			get
			{
				return this.GetValue(IdProperty);
			}
			set
			{
				this.SetValue(IdProperty, value);
			}
		}

		[System.CodeDom.Compiler.GeneratedCodeAttribute("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public System.Nullable<double> Size
		{
			get
			{
				return this.GetValue(SizeProperty);
			}
			set
			{
				this.SetValue(SizeProperty, value);
			}
		}

		[System.CodeDom.Compiler.GeneratedCodeAttribute("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public System.Drawing.Color Color
		{
			get
			{
				return this.GetValue(ColorProperty);
			}
			set
			{
				this.SetValue(ColorProperty, value);
			}
		}

		[System.CodeDom.Compiler.GeneratedCodeAttribute("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public System.Guid ImageId
		{
			get
			{
				return this.GetValue(ImageIdProperty);
			}
			set
			{
				this.SetValue(ImageIdProperty, value);
			}
		}

		[System.CodeDom.Compiler.GeneratedCodeAttribute("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public Lanlavik.PV.Common.Map.Aspect2D3D DisplayMode
		{
			get
			{
				return this.GetValue(DisplayModeProperty);
			}
			set
			{
				this.SetValue(DisplayModeProperty, value);
			}
		}
    }

    /// <summary>
	/// Vue sur l'objet <see cref="Lanlavik.PV.Common.Map.Representation.AspectSurface" />.
	/// </summary>
	public class AspectSurfaceView : Lanlavik.Windows.Data.EntityViewBase<Lanlavik.PV.Common.Map.Representation.AspectSurface>
	{
		[System.CodeDom.Compiler.GeneratedCodeAttribute("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public static readonly EntityInstanceProperty<Lanlavik.PV.Common.Map.Representation.AspectSurface, Lanlavik.PV.Core.Map.Representation.ConfigTheme.AspectSurfaceView> AspectSurfaceViewInstance = new EntityInstanceProperty<Lanlavik.PV.Common.Map.Representation.AspectSurface, Lanlavik.PV.Core.Map.Representation.ConfigTheme.AspectSurfaceView>();
		/// <summary>
		/// Propriété simple de la propriété entité 'Id'.
		/// </summary>
		[System.CodeDom.Compiler.GeneratedCodeAttribute("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public static readonly EntityValueProperty<Lanlavik.PV.Common.Map.Representation.AspectSurface, Lanlavik.PV.Core.Map.Representation.ConfigTheme.AspectSurfaceView, System.Guid> IdProperty = new EntityValueProperty<Lanlavik.PV.Common.Map.Representation.AspectSurface, Lanlavik.PV.Core.Map.Representation.ConfigTheme.AspectSurfaceView, System.Guid>("Id");
		/// <summary>
		/// Propriété simple de la propriété entité 'LineStyle'.
		/// </summary>
		[System.CodeDom.Compiler.GeneratedCodeAttribute("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public static readonly EntityValueProperty<Lanlavik.PV.Common.Map.Representation.AspectSurface, Lanlavik.PV.Core.Map.Representation.ConfigTheme.AspectSurfaceView, Lanlavik.IC.Core.Representation.LineStyle> LineStyleProperty = new EntityValueProperty<Lanlavik.PV.Common.Map.Representation.AspectSurface, Lanlavik.PV.Core.Map.Representation.ConfigTheme.AspectSurfaceView, Lanlavik.IC.Core.Representation.LineStyle>("LineStyle");
		/// <summary>
		/// Propriété simple de la propriété entité 'LineWidth'.
		/// </summary>
		[System.CodeDom.Compiler.GeneratedCodeAttribute("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public static readonly EntityValueProperty<Lanlavik.PV.Common.Map.Representation.AspectSurface, Lanlavik.PV.Core.Map.Representation.ConfigTheme.AspectSurfaceView, System.Nullable<int>> LineWidthProperty = new EntityValueProperty<Lanlavik.PV.Common.Map.Representation.AspectSurface, Lanlavik.PV.Core.Map.Representation.ConfigTheme.AspectSurfaceView, System.Nullable<int>>("LineWidth");
		/// <summary>
		/// Propriété simple de la propriété entité 'LineColor'.
		/// </summary>
		[System.CodeDom.Compiler.GeneratedCodeAttribute("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public static readonly EntityValueProperty<Lanlavik.PV.Common.Map.Representation.AspectSurface, Lanlavik.PV.Core.Map.Representation.ConfigTheme.AspectSurfaceView, System.Drawing.Color> LineColorProperty = new EntityValueProperty<Lanlavik.PV.Common.Map.Representation.AspectSurface, Lanlavik.PV.Core.Map.Representation.ConfigTheme.AspectSurfaceView, System.Drawing.Color>("LineColor");
		/// <summary>
		/// Propriété simple de la propriété entité 'FillColor'.
		/// </summary>
		[System.CodeDom.Compiler.GeneratedCodeAttribute("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public static readonly EntityValueProperty<Lanlavik.PV.Common.Map.Representation.AspectSurface, Lanlavik.PV.Core.Map.Representation.ConfigTheme.AspectSurfaceView, System.Drawing.Color> FillColorProperty = new EntityValueProperty<Lanlavik.PV.Common.Map.Representation.AspectSurface, Lanlavik.PV.Core.Map.Representation.ConfigTheme.AspectSurfaceView, System.Drawing.Color>("FillColor");
		/// <summary>
		/// Propriété simple de la propriété entité 'BrushPattern'.
		/// </summary>
		[System.CodeDom.Compiler.GeneratedCodeAttribute("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public static readonly EntityReferenceProperty<Lanlavik.PV.Common.Map.Representation.AspectSurface, Lanlavik.PV.Core.Map.Representation.ConfigTheme.AspectSurfaceView, Lanlavik.PV.Common.Map.Representation.BrushPattern, Lanlavik.PV.Core.Map.Representation.ConfigTheme.BrushPatternView> BrushPatternProperty = new EntityReferenceProperty<Lanlavik.PV.Common.Map.Representation.AspectSurface, Lanlavik.PV.Core.Map.Representation.ConfigTheme.AspectSurfaceView, Lanlavik.PV.Common.Map.Representation.BrushPattern, Lanlavik.PV.Core.Map.Representation.ConfigTheme.BrushPatternView>("BrushPattern");
		/// <summary>
		/// Propriété simple de la propriété entité 'PatternColor'.
		/// </summary>
		[System.CodeDom.Compiler.GeneratedCodeAttribute("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public static readonly EntityValueProperty<Lanlavik.PV.Common.Map.Representation.AspectSurface, Lanlavik.PV.Core.Map.Representation.ConfigTheme.AspectSurfaceView, System.Drawing.Color> PatternColorProperty = new EntityValueProperty<Lanlavik.PV.Common.Map.Representation.AspectSurface, Lanlavik.PV.Core.Map.Representation.ConfigTheme.AspectSurfaceView, System.Drawing.Color>("PatternColor");
		/// <summary>
		/// Propriété simple de la propriété entité 'IntraPlotRasterId'.
		/// </summary>
		[System.CodeDom.Compiler.GeneratedCodeAttribute("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public static readonly EntityValueProperty<Lanlavik.PV.Common.Map.Representation.AspectSurface, Lanlavik.PV.Core.Map.Representation.ConfigTheme.AspectSurfaceView, System.Guid> IntraPlotRasterIdProperty = new EntityValueProperty<Lanlavik.PV.Common.Map.Representation.AspectSurface, Lanlavik.PV.Core.Map.Representation.ConfigTheme.AspectSurfaceView, System.Guid>("IntraPlotRasterId");
		/// <summary>
		/// Propriété simple de la propriété entité 'PenId'.
		/// </summary>
		[System.CodeDom.Compiler.GeneratedCodeAttribute("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public static readonly EntityValueProperty<Lanlavik.PV.Common.Map.Representation.AspectSurface, Lanlavik.PV.Core.Map.Representation.ConfigTheme.AspectSurfaceView, System.Guid> PenIdProperty = new EntityValueProperty<Lanlavik.PV.Common.Map.Representation.AspectSurface, Lanlavik.PV.Core.Map.Representation.ConfigTheme.AspectSurfaceView, System.Guid>("PenId");
		/// <summary>
		/// Propriété simple de la propriété entité 'BrushId'.
		/// </summary>
		[System.CodeDom.Compiler.GeneratedCodeAttribute("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public static readonly EntityValueProperty<Lanlavik.PV.Common.Map.Representation.AspectSurface, Lanlavik.PV.Core.Map.Representation.ConfigTheme.AspectSurfaceView, System.Guid> BrushIdProperty = new EntityValueProperty<Lanlavik.PV.Common.Map.Representation.AspectSurface, Lanlavik.PV.Core.Map.Representation.ConfigTheme.AspectSurfaceView, System.Guid>("BrushId");

		public AspectSurfaceView()
    	{

        }

		[System.CodeDom.Compiler.GeneratedCodeAttribute("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public System.Guid Id
		{
			get
			{
				return this.GetValue(IdProperty);
			}
			set
			{
				this.SetValue(IdProperty, value);
			}
		}

		[System.CodeDom.Compiler.GeneratedCodeAttribute("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public Lanlavik.IC.Core.Representation.LineStyle LineStyle
		{
			get
			{
				return this.GetValue(LineStyleProperty);
			}
			set
			{
				this.SetValue(LineStyleProperty, value);
			}
		}

		[System.CodeDom.Compiler.GeneratedCodeAttribute("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public System.Nullable<int> LineWidth
		{
			get
			{
				return this.GetValue(LineWidthProperty);
			}
			set
			{
				this.SetValue(LineWidthProperty, value);
			}
		}

		[System.CodeDom.Compiler.GeneratedCodeAttribute("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public System.Drawing.Color LineColor
		{
			get
			{
				return this.GetValue(LineColorProperty);
			}
			set
			{
				this.SetValue(LineColorProperty, value);
			}
		}

		[System.CodeDom.Compiler.GeneratedCodeAttribute("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public System.Drawing.Color FillColor
		{
			get
			{
				return this.GetValue(FillColorProperty);
			}
			set
			{
				this.SetValue(FillColorProperty, value);
			}
		}

		[System.CodeDom.Compiler.GeneratedCodeAttribute("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public Lanlavik.PV.Core.Map.Representation.ConfigTheme.BrushPatternView BrushPattern
		{
			get
			{
				return this.GetValue(BrushPatternProperty);
			}
		}

		[System.CodeDom.Compiler.GeneratedCodeAttribute("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public System.Drawing.Color PatternColor
		{
			get
			{
				return this.GetValue(PatternColorProperty);
			}
			set
			{
				this.SetValue(PatternColorProperty, value);
			}
		}

		[System.CodeDom.Compiler.GeneratedCodeAttribute("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public System.Guid IntraPlotRasterId
		{
			get
			{
				return this.GetValue(IntraPlotRasterIdProperty);
			}
			set
			{
				this.SetValue(IntraPlotRasterIdProperty, value);
			}
		}

		[System.CodeDom.Compiler.GeneratedCodeAttribute("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public System.Guid PenId
		{
			get
			{
				return this.GetValue(PenIdProperty);
			}
			set
			{
				this.SetValue(PenIdProperty, value);
			}
		}

		[System.CodeDom.Compiler.GeneratedCodeAttribute("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public System.Guid BrushId
		{
			get
			{
				return this.GetValue(BrushIdProperty);
			}
			set
			{
				this.SetValue(BrushIdProperty, value);
			}
		}
    }

    /// <summary>
	/// Vue sur l'objet <see cref="Lanlavik.PV.Common.Map.Representation.BrushPattern" />.
	/// </summary>
	public class BrushPatternView : Lanlavik.Windows.Data.EntityViewBase<Lanlavik.PV.Common.Map.Representation.BrushPattern>
	{
		[System.CodeDom.Compiler.GeneratedCodeAttribute("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public static readonly EntityInstanceProperty<Lanlavik.PV.Common.Map.Representation.BrushPattern, Lanlavik.PV.Core.Map.Representation.ConfigTheme.BrushPatternView> BrushPatternViewInstance = new EntityInstanceProperty<Lanlavik.PV.Common.Map.Representation.BrushPattern, Lanlavik.PV.Core.Map.Representation.ConfigTheme.BrushPatternView>();
		/// <summary>
		/// Propriété simple de la propriété entité 'Id'.
		/// </summary>
		[System.CodeDom.Compiler.GeneratedCodeAttribute("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public static readonly EntityValueProperty<Lanlavik.PV.Common.Map.Representation.BrushPattern, Lanlavik.PV.Core.Map.Representation.ConfigTheme.BrushPatternView, System.Guid> IdProperty = new EntityValueProperty<Lanlavik.PV.Common.Map.Representation.BrushPattern, Lanlavik.PV.Core.Map.Representation.ConfigTheme.BrushPatternView, System.Guid>("Id");
		/// <summary>
		/// Propriété simple de la propriété entité 'ResourceId'.
		/// </summary>
		[System.CodeDom.Compiler.GeneratedCodeAttribute("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public static readonly EntityValueProperty<Lanlavik.PV.Common.Map.Representation.BrushPattern, Lanlavik.PV.Core.Map.Representation.ConfigTheme.BrushPatternView, string> ResourceIdProperty = new EntityValueProperty<Lanlavik.PV.Common.Map.Representation.BrushPattern, Lanlavik.PV.Core.Map.Representation.ConfigTheme.BrushPatternView, string>("ResourceId");

		public BrushPatternView()
    	{

        }

		[System.CodeDom.Compiler.GeneratedCodeAttribute("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public System.Guid Id
		{
			get
			{
				return this.GetValue(IdProperty);
			}
			set
			{
				this.SetValue(IdProperty, value);
			}
		}

		[System.CodeDom.Compiler.GeneratedCodeAttribute("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public string ResourceId
		{
			get
			{
				return this.GetValue(ResourceIdProperty);
			}
			set
			{
				this.SetValue(ResourceIdProperty, value);
			}
		}
    }
}
