namespace Lanlavik.PV.Core.Map.Representation.ConfigAspect
{
	using System;
	using System.Drawing;
	using System.CodeDom.Compiler;
	using Lanlavik.Data;
	using Lanlavik.ComponentModel;
	using Lanlavik.Windows.Data;
	using Lanlavik.Windows.Data.PropertyDescription;
	using Lanlavik.PV.Common.Map.Representation;
	using Lanlavik.PV.Core.Map.Representation;

	partial class AspectLineView
	{
		[GeneratedCode ("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public static readonly EntityInstanceProperty<AspectLine, AspectLineView> AspectLineViewInstance = new EntityInstanceProperty<AspectLine, AspectLineView> ();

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
		public static readonly EntityValueProperty<AspectLine, AspectLineView, System.Guid> IdProperty = new EntityValueProperty<AspectLine, AspectLineView, System.Guid>("Id");
		[GeneratedCode ("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public System.Nullable<double> LineWidth {
			get {
				return GetValue (LineWidthProperty);
			}
			set {
				SetValue (LineWidthProperty, value);
			}
		}
		
		[GeneratedCode ("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public static readonly EntityValueProperty<AspectLine, AspectLineView, System.Nullable<double>> LineWidthProperty = new EntityValueProperty<AspectLine, AspectLineView, System.Nullable<double>>("LineWidth");
		[GeneratedCode ("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public System.Drawing.Color BackgroundColor {
			get {
				return GetValue (BackgroundColorProperty);
			}
			set {
				SetValue (BackgroundColorProperty, value);
			}
		}
		
		[GeneratedCode ("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public static readonly EntityValueProperty<AspectLine, AspectLineView, System.Drawing.Color> BackgroundColorProperty = new EntityValueProperty<AspectLine, AspectLineView, System.Drawing.Color>("BackgroundColor");
		[GeneratedCode ("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public System.Drawing.Color LineColor {
			get {
				return GetValue (LineColorProperty);
			}
			set {
				SetValue (LineColorProperty, value);
			}
		}
		
		[GeneratedCode ("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public static readonly EntityValueProperty<AspectLine, AspectLineView, System.Drawing.Color> LineColorProperty = new EntityValueProperty<AspectLine, AspectLineView, System.Drawing.Color>("LineColor");
		[GeneratedCode ("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public Lanlavik.PV.Common.Map.Representation.PVLineStyle LineStyle {
			get {
				return GetValue (LineStyleProperty);
			}
			set {
				SetValue (LineStyleProperty, value);
			}
		}
		
		[GeneratedCode ("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public static readonly EntityValueProperty<AspectLine, AspectLineView, Lanlavik.PV.Common.Map.Representation.PVLineStyle> LineStyleProperty = new EntityValueProperty<AspectLine, AspectLineView, Lanlavik.PV.Common.Map.Representation.PVLineStyle>("LineStyle");
		[GeneratedCode ("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public System.Guid PenId {
			get {
				return GetValue (PenIdProperty);
			}
			set {
				SetValue (PenIdProperty, value);
			}
		}
		
		[GeneratedCode ("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public static readonly EntityValueProperty<AspectLine, AspectLineView, System.Guid> PenIdProperty = new EntityValueProperty<AspectLine, AspectLineView, System.Guid>("PenId");
	}
}
