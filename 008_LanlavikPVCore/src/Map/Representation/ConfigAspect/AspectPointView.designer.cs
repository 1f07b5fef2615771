namespace Lanlavik.PV.Core.Map.Representation.ConfigAspect
{
	using System;
	using System.CodeDom.Compiler;
	using Lanlavik.Windows.Data;
	using Lanlavik.Windows.Data.PropertyDescription;
	using Lanlavik.PV.Common.Map.Representation;

	partial class AspectPointView
	{
		[GeneratedCode ("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public static readonly EntityInstanceProperty<AspectPoint, AspectPointView> AspectPointViewInstance = new EntityInstanceProperty<AspectPoint, AspectPointView> ();

		[GeneratedCode ("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public System.Guid Id {
			get {
				return GetValue (IdProperty);
			}
			set {
				SetValue (IdProperty, value);
			}
		}
		
		[GeneratedCode ("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public static readonly EntityValueProperty<AspectPoint, AspectPointView, System.Guid> IdProperty = new EntityValueProperty<AspectPoint, AspectPointView, System.Guid>("Id");
		[GeneratedCode ("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public System.Nullable<double> Size {
			get {
				return GetValue (SizeProperty);
			}
			set {
				SetValue (SizeProperty, value);
			}
		}
		
		[GeneratedCode ("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public static readonly EntityValueProperty<AspectPoint, AspectPointView, System.Nullable<double>> SizeProperty = new EntityValueProperty<AspectPoint, AspectPointView, System.Nullable<double>>("Size");
		[GeneratedCode ("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public System.Drawing.Color Color {
			get {
				return GetValue (ColorProperty);
			}
			set {
				SetValue (ColorProperty, value);
			}
		}
		
		[GeneratedCode ("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public static readonly EntityValueProperty<AspectPoint, AspectPointView, System.Drawing.Color> ColorProperty = new EntityValueProperty<AspectPoint, AspectPointView, System.Drawing.Color>("Color");
		[GeneratedCode ("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public System.Guid ImageId {
			get {
				return GetValue (ImageIdProperty);
			}
			set {
				SetValue (ImageIdProperty, value);
			}
		}
		
		[GeneratedCode ("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public static readonly EntityValueProperty<AspectPoint, AspectPointView, System.Guid> ImageIdProperty = new EntityValueProperty<AspectPoint, AspectPointView, System.Guid>("ImageId");
		[GeneratedCode ("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public Lanlavik.PV.Common.Map.Aspect2D3D DisplayMode {
			get {
				return GetValue (DisplayModeProperty);
			}
			set {
				SetValue (DisplayModeProperty, value);
			}
		}
		
		[GeneratedCode ("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public static readonly EntityValueProperty<AspectPoint, AspectPointView, Lanlavik.PV.Common.Map.Aspect2D3D> DisplayModeProperty = new EntityValueProperty<AspectPoint, AspectPointView, Lanlavik.PV.Common.Map.Aspect2D3D>("DisplayMode");
	}
}
