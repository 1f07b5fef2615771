namespace Lanlavik.PV.Core.Map.Representation.ConfigAspect
{
	using System;
	using System.CodeDom.Compiler;
	using Lanlavik.Windows.Data;
	using Lanlavik.Windows.Data.PropertyDescription;
	using Lanlavik.PV.Common.Map.Representation;

	partial class BrushPatternView
	{
		[GeneratedCode ("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public static readonly EntityInstanceProperty<BrushPattern, BrushPatternView> BrushPatternViewInstance = new EntityInstanceProperty<BrushPattern, BrushPatternView> ();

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
		public static readonly EntityValueProperty<BrushPattern, BrushPatternView, System.Guid> IdProperty = new EntityValueProperty<BrushPattern, BrushPatternView, System.Guid>("Id");
		[GeneratedCode ("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public string ResourceId {
			get {
				return GetValue (ResourceIdProperty);
			}
			set {
				SetValue (ResourceIdProperty, value);
			}
		}
		
		[GeneratedCode ("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public static readonly EntityValueProperty<BrushPattern, BrushPatternView, string> ResourceIdProperty = new EntityValueProperty<BrushPattern, BrushPatternView, string>("ResourceId");
	}
}
