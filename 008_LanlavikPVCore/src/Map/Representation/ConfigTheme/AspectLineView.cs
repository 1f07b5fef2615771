using System;
using System.CodeDom.Compiler;
using System.Drawing;
using Lanlavik.PV.Common.Map.Representation;
using Lanlavik.Windows.Data;
using Lanlavik.Windows.Data.PropertyDescription;

namespace Lanlavik.PV.Core.Map.Representation.ConfigTheme
{
	public class AspectLineView : EntityViewBase<AspectLine>
	{
		#region Constructors
        
		public AspectLineView()
		{
		}
		#endregion
        
		#region Properties
		#region Public Static Fields
	
		[GeneratedCode( "Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0" )]
		public static readonly EntityInstanceProperty<AspectLine, AspectLineView> AspectLineViewInstance = new EntityInstanceProperty<AspectLine, AspectLineView>();

		#endregion
        
		#region Public Static Properties

		[GeneratedCode( "Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0" )]
		public static readonly EntityValueProperty<AspectLine, AspectLineView, Guid> IdProperty
			= new EntityValueProperty<AspectLine, AspectLineView, Guid>("Id");

		[GeneratedCode( "Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0" )]
		public static readonly EntityValueProperty<AspectLine, AspectLineView, double?> LineWidthProperty
			= new EntityValueProperty<AspectLine, AspectLineView, double?>("LineWidth");

		[GeneratedCode( "Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0" )]
		public static readonly EntityValueProperty<AspectLine, AspectLineView, Color> BackgroundColorProperty
			= new EntityValueProperty<AspectLine, AspectLineView, Color>("BackgroundColor");

		[GeneratedCode( "Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0" )]
		public static readonly EntityValueProperty<AspectLine, AspectLineView, Color> LineColorProperty
			= new EntityValueProperty<AspectLine, AspectLineView, Color>("LineColor");

		[GeneratedCode( "Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0" )]
		public static readonly EntityValueProperty<AspectLine, AspectLineView, PVLineStyle> LineStyleProperty
			= new EntityValueProperty<AspectLine, AspectLineView, PVLineStyle>("LineStyle");

		[GeneratedCode( "Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0" )]
		public static readonly EntityValueProperty<AspectLine, AspectLineView, Guid> PenIdProperty
			= new EntityValueProperty<AspectLine, AspectLineView, Guid>("PenId");

		#endregion
        
		#region Public Properties
    
		[GeneratedCode( "Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0" )]
		public Guid Id
		{
			get { return GetValue(IdProperty); }
			set { SetValue(IdProperty, value); }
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
		public Color LineColor
		{
			get { return GetValue(LineColorProperty); }
			set { SetValue(LineColorProperty, value); }
		}

		[GeneratedCode( "Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0" )]
		public PVLineStyle LineStyle
		{
			get { return GetValue(LineStyleProperty); }
			set { SetValue(LineStyleProperty, value); }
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
