using System;
using System.CodeDom.Compiler;
using System.Drawing;
using Lanlavik.PV.Common.Map.Representation;
using Lanlavik.Windows.Data;
using Lanlavik.Windows.Data.PropertyDescription;

namespace Lanlavik.PV.Core.Map.Representation.ConfigTheme
{
	public class AspectSurfaceView : EntityViewBase<AspectSurface>
	{
		#region Constructors
        
		public AspectSurfaceView()
		{
		}
		#endregion
        
		#region Properties
		#region Public Static Fields
	
		[GeneratedCode( "Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0" )]
		public static readonly EntityInstanceProperty<AspectSurface, AspectSurfaceView> AspectSurfaceViewInstance = new EntityInstanceProperty<AspectSurface, AspectSurfaceView>();

		#endregion
        
		#region Public Static Properties

		[GeneratedCode( "Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0" )]
		public static readonly EntityValueProperty<AspectSurface, AspectSurfaceView, Guid> IdProperty
			= new EntityValueProperty<AspectSurface, AspectSurfaceView, Guid>("Id");

		[GeneratedCode( "Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0" )]
		public static readonly EntityValueProperty<AspectSurface, AspectSurfaceView, Color> BackgroundColorProperty
			= new EntityValueProperty<AspectSurface, AspectSurfaceView, Color>("BackgroundColor");

		[GeneratedCode( "Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0" )]
		public static readonly EntityValueProperty<AspectSurface, AspectSurfaceView, Guid> BrushIdProperty
			= new EntityValueProperty<AspectSurface, AspectSurfaceView, Guid>("BrushId");

		[GeneratedCode( "Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0" )]
		public static readonly EntityValueProperty<AspectSurface, AspectSurfaceView, Guid> PenIdProperty
			= new EntityValueProperty<AspectSurface, AspectSurfaceView, Guid>("PenId");

		[GeneratedCode( "Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0" )]
		public static readonly EntityValueProperty<AspectSurface, AspectSurfaceView, Image> ImageProperty
			= new EntityValueProperty<AspectSurface, AspectSurfaceView, Image>("Image");

		[GeneratedCode( "Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0" )]
		public static readonly EntityValueProperty<AspectSurface, AspectSurfaceView, double?> OpacityProperty
			= new EntityValueProperty<AspectSurface, AspectSurfaceView, double?>("Opacity");

		#endregion
        
		#region Public Properties
    
		[GeneratedCode( "Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0" )]
		public Guid Id
		{
			get { return GetValue(IdProperty); }
			set { SetValue(IdProperty, value); }
		}

		[GeneratedCode( "Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0" )]
		public Color BackgroundColor
		{
			get { return GetValue(BackgroundColorProperty); }
			set { SetValue(BackgroundColorProperty, value); }
		}

		[GeneratedCode( "Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0" )]
		public Guid BrushId
		{
			get { return GetValue(BrushIdProperty); }
			set { SetValue(BrushIdProperty, value); }
		}

		[GeneratedCode( "Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0" )]
		public Guid PenId
		{
			get { return GetValue(PenIdProperty); }
			set { SetValue(PenIdProperty, value); }
		}

		[GeneratedCode( "Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0" )]
		public Image Image
		{
			get { return GetValue(ImageProperty); }
			set { SetValue(ImageProperty, value); }
		}

		[GeneratedCode( "Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0" )]
		public double? Opacity
		{
			get { return GetValue(OpacityProperty); }
			set { SetValue(OpacityProperty, value); }
		}
    
		#endregion
		#endregion
	}
}
