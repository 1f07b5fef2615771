using System;
using System.CodeDom.Compiler;
using Lanlavik.PV.Common.Map.Representation;
using Lanlavik.Windows.Data;
using Lanlavik.Windows.Data.PropertyDescription;

namespace Lanlavik.PV.Core.Map.Representation.ConfigTheme
{
	public class AspectView : EntityViewBase<Aspect>
	{
		#region Constructors
        
		public AspectView()
		{
		}
		#endregion
        
		#region Properties
		#region Public Static Fields
	
		[GeneratedCode( "Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0" )]
		public static readonly EntityInstanceProperty<Aspect, AspectView> AspectViewInstance = new EntityInstanceProperty<Aspect, AspectView>();

		#endregion
        
		#region Public Static Properties

		[GeneratedCode( "Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0" )]
		public static readonly EntityValueProperty<Aspect, AspectView, Guid> IdProperty
			= new EntityValueProperty<Aspect, AspectView, Guid>("Id");

		[GeneratedCode( "Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0" )]
		public static readonly EntityReferenceProperty<Aspect, AspectView, AspectSurface, AspectSurfaceView> AspectSurfaceProperty
			= new EntityReferenceProperty<Aspect, AspectView, AspectSurface, AspectSurfaceView>("AspectSurface");

		[GeneratedCode( "Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0" )]
		public static readonly EntityReferenceProperty<Aspect, AspectView, AspectPoint, AspectPointView> AspectPointProperty
			= new EntityReferenceProperty<Aspect, AspectView, AspectPoint, AspectPointView>("AspectPoint");

		[GeneratedCode( "Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0" )]
		public static readonly EntityReferenceProperty<Aspect, AspectView, AspectLine, AspectLineView> AspectLineProperty
			= new EntityReferenceProperty<Aspect, AspectView, AspectLine, AspectLineView>("AspectLine");

		#endregion
        
		#region Public Properties
    
		[GeneratedCode( "Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0" )]
		public Guid Id
		{
			get { return GetValue(IdProperty); }
			set { SetValue(IdProperty, value); }
		}

		[GeneratedCode( "Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0" )]
		public AspectSurfaceView AspectSurface
		{
			get { return GetValue(AspectSurfaceProperty); }
		}

		[GeneratedCode( "Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0" )]
		public AspectPointView AspectPoint
		{
			get { return GetValue(AspectPointProperty); }
		}

		[GeneratedCode( "Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0" )]
		public AspectLineView AspectLine
		{
			get { return GetValue(AspectLineProperty); }
		}
    
		#endregion
		#endregion
	}
}
