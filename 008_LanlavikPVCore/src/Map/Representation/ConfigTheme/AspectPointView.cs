using System;
using System.CodeDom.Compiler;
using System.Drawing;
using Lanlavik.PV.Common.Map.Representation;
using Lanlavik.Windows.Data;
using Lanlavik.Windows.Data.PropertyDescription;

namespace Lanlavik.PV.Core.Map.Representation.ConfigTheme
{
	public class AspectPointView : EntityViewBase<AspectPoint>
	{
		#region Constructors
        
		public AspectPointView()
		{
		}
		#endregion
        
		#region Properties
		#region Public Static Fields
	
		[GeneratedCode( "Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0" )]
		public static readonly EntityInstanceProperty<AspectPoint, AspectPointView> AspectPointViewInstance = new EntityInstanceProperty<AspectPoint, AspectPointView>();

		#endregion
        
		#region Public Static Properties

		[GeneratedCode( "Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0" )]
		public static readonly EntityValueProperty<AspectPoint, AspectPointView, Guid> IdProperty
			= new EntityValueProperty<AspectPoint, AspectPointView, Guid>("Id");

		[GeneratedCode( "Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0" )]
		public static readonly EntityValueProperty<AspectPoint, AspectPointView, PVLineStyle> LineStyleProperty
			= new EntityValueProperty<AspectPoint, AspectPointView, PVLineStyle>("LineStyle");

		[GeneratedCode( "Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0" )]
		public static readonly EntityValueProperty<AspectPoint, AspectPointView, Color> LineColorProperty
			= new EntityValueProperty<AspectPoint, AspectPointView, Color>("LineColor");

		[GeneratedCode( "Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0" )]
		public static readonly EntityValueProperty<AspectPoint, AspectPointView, double?> LineWidthProperty
			= new EntityValueProperty<AspectPoint, AspectPointView, double?>("LineWidth");

		[GeneratedCode( "Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0" )]
		public static readonly EntityValueProperty<AspectPoint, AspectPointView, Color> BackgroundColorProperty
			= new EntityValueProperty<AspectPoint, AspectPointView, Color>("BackgroundColor");

		[GeneratedCode( "Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0" )]
		public static readonly EntityValueProperty<AspectPoint, AspectPointView, double?> SizeProperty
			= new EntityValueProperty<AspectPoint, AspectPointView, double?>("Size");

		[GeneratedCode( "Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0" )]
		public static readonly EntityValueProperty<AspectPoint, AspectPointView, string> IconIdProperty
			= new EntityValueProperty<AspectPoint, AspectPointView, string>("IconId");

		[GeneratedCode( "Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0" )]
		public static readonly EntityValueProperty<AspectPoint, AspectPointView, Guid> BrushIdProperty
			= new EntityValueProperty<AspectPoint, AspectPointView, Guid>("BrushId");

		[GeneratedCode( "Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0" )]
		public static readonly EntityValueProperty<AspectPoint, AspectPointView, Guid> PenIdProperty
			= new EntityValueProperty<AspectPoint, AspectPointView, Guid>("PenId");

		#endregion
        
		#region Public Properties
    
		[GeneratedCode( "Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0" )]
		public Guid Id
		{
			get { return GetValue(IdProperty); }
			set { SetValue(IdProperty, value); }
		}

		[GeneratedCode( "Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0" )]
		public PVLineStyle LineStyle
		{
			get { return GetValue(LineStyleProperty); }
			set { SetValue(LineStyleProperty, value); }
		}

		[GeneratedCode( "Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0" )]
		public Color LineColor
		{
			get { return GetValue(LineColorProperty); }
			set { SetValue(LineColorProperty, value); }
		}

		[GeneratedCode( "Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0" )]
		public double? LineWidth
		{
			get { return GetValue(LineWidthProperty); }
			set { SetValue(LineWidthProperty, value); }
		}

		[GeneratedCode( "Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0" )]
		public Color BackgroundColor
		{
			get { return GetValue(BackgroundColorProperty); }
			set { SetValue(BackgroundColorProperty, value); }
		}

		[GeneratedCode( "Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0" )]
		public double? Size
		{
			get { return GetValue(SizeProperty); }
			set { SetValue(SizeProperty, value); }
		}

		[GeneratedCode( "Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0" )]
		public string IconId
		{
			get { return GetValue(IconIdProperty); }
			set { SetValue(IconIdProperty, value); }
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
    
		#endregion
		#endregion
	}
}
