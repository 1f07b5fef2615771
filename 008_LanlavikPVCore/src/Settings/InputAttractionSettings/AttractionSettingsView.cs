using Lanlavik.Data;
using static Lanlavik.IC.Core.Tools.ToolAttraction;
using Lanlavik.PV.Common.Map;
using Lanlavik.Windows.Data;
using Lanlavik.Windows.Data.PropertyDescription;
using System;
using System.CodeDom.Compiler;

namespace Lanlavik.PV.Core.Settings.InputAttractionSettings
{
	// Code generated partially from type Lanlavik.PV.Common.Settings.AttractionSettings using Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator v.12.34.0.0
	/// <summary>
	/// Vue Lanlavik.PV.Common.Settings.AttractionSettings
	/// </summary>
	public partial class AttractionSettingsView : SettingsBaseView<Lanlavik.PV.Common.Settings.AttractionSettings>
	{
	    #region Entity Properties
		[DependOn("AttractSheetKind")]
		public Targets AttractionSheetAffected { 	
			get	{
				switch (this.AttractSheetKind)
				{
					case AttractSheetKind.Plot:
					case AttractSheetKind.PlotWorksite:
						return Targets.Field;
					case AttractSheetKind.Worksite:
						return Targets.Fields;	

					case AttractSheetKind.Sampling:
						return Targets.KeyPoint;
					case AttractSheetKind.Grid:
						return Targets.FixedPoint;
					default:
						return Targets.Field;
				}

			}

			set {
				switch (value)
				{
					case Targets.Field:
						AttractSheetKind = AttractSheetKind.PlotWorksite;
						break;
					case Targets.Fields:
						AttractSheetKind = AttractSheetKind.Worksite;
						break;
					case Targets.KeyPoint:
						AttractSheetKind = AttractSheetKind.Sampling;
						break;
					case Targets.FixedPoint:
						AttractSheetKind = AttractSheetKind.Grid;
						break;
					default:
						AttractSheetKind = AttractSheetKind.Plot;
						break;
				}
			} 
		}

		[DependOn("AttractWhereKind")]
		public bool AttractOnPoints {
			get { 
				if (this.AttractWhereKind == AttractWhereKind.OnPoints || this.AttractWhereKind == AttractWhereKind.OnPointsAndSegments) return true;
				else return false;
			}
			set { 
				if (value && this.AttractWhereKind == AttractWhereKind.OnSegments) this.AttractWhereKind = AttractWhereKind.OnPointsAndSegments;
				else if (value && this.AttractWhereKind != AttractWhereKind.OnPointsAndSegments) this.AttractWhereKind = AttractWhereKind.OnPoints;
				else if (!value && this.AttractWhereKind == AttractWhereKind.OnPointsAndSegments) this.AttractWhereKind = AttractWhereKind.OnSegments;
			}
		}

		[DependOn("AttractWhereKind")]
		public bool AttractOnSegments
		{
			get { 
				if (this.AttractWhereKind == AttractWhereKind.OnSegments || this.AttractWhereKind == AttractWhereKind.OnPointsAndSegments) return true;
				else return false;
			 }
			set
			{
				if (value && this.AttractWhereKind == AttractWhereKind.OnPoints) this.AttractWhereKind = AttractWhereKind.OnPointsAndSegments;
				else if (value && this.AttractWhereKind != AttractWhereKind.OnPointsAndSegments) this.AttractWhereKind = AttractWhereKind.OnSegments;
				else if (!value && this.AttractWhereKind == AttractWhereKind.OnPointsAndSegments) this.AttractWhereKind = AttractWhereKind.OnPoints;
			}
		}

		[GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public Nullable<short> IsMouseAttractionActive
        {
			get
            {
				return this.GetValue(IsMouseAttractionActiveProperty);
			}
            set
            {
				this.SetValue(IsMouseAttractionActiveProperty, value);
			}
        }
		[GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public Lanlavik.PV.Common.Map.AttractWhereKind AttractWhereKind
        {
			get
            {
				return this.GetValue(AttractWhereKindProperty);
			}
            set
            {
				this.SetValue(AttractWhereKindProperty, value);
			}
        }
		[GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public Lanlavik.PV.Common.Map.AttractSheetKind AttractSheetKind
        {
			get
            {
				return this.GetValue(AttractSheetKindProperty);
			}
            set
            {
				this.SetValue(AttractSheetKindProperty, value);
			}
        }
		[GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public Nullable<int> AttractionSize
        {
			get
            {
				return this.GetValue(AttractionSizeProperty);
			}
            set
            {
				this.SetValue(AttractionSizeProperty, value);
			}
        }
		[GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public System.Guid ThirdId
        {
			get
            {
				return this.GetValue(ThirdIdProperty);
			}
            set
            {
				this.SetValue(ThirdIdProperty, value);
			}
        }
		#endregion
		public AttractionSettingsView ()
		{
		}
		#region Instance property
		[GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public static readonly EntityInstanceProperty<Lanlavik.PV.Common.Settings.AttractionSettings, AttractionSettingsView> AttractionSettingsViewInstance = new EntityInstanceProperty<Lanlavik.PV.Common.Settings.AttractionSettings, AttractionSettingsView>();
		#endregion
		#region Property Descriptions
		[GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public static readonly EntityValueProperty<Lanlavik.PV.Common.Settings.AttractionSettings, AttractionSettingsView, Nullable<short>> IsMouseAttractionActiveProperty = new EntityValueProperty<Lanlavik.PV.Common.Settings.AttractionSettings, AttractionSettingsView, Nullable<short>>("IsMouseAttractionActive");
		[GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public static readonly EntityValueProperty<Lanlavik.PV.Common.Settings.AttractionSettings, AttractionSettingsView, Lanlavik.PV.Common.Map.AttractWhereKind> AttractWhereKindProperty = new EntityValueProperty<Lanlavik.PV.Common.Settings.AttractionSettings, AttractionSettingsView, Lanlavik.PV.Common.Map.AttractWhereKind>("AttractWhereKind");
		[GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public static readonly EntityValueProperty<Lanlavik.PV.Common.Settings.AttractionSettings, AttractionSettingsView, Lanlavik.PV.Common.Map.AttractSheetKind> AttractSheetKindProperty = new EntityValueProperty<Lanlavik.PV.Common.Settings.AttractionSettings, AttractionSettingsView, Lanlavik.PV.Common.Map.AttractSheetKind>("AttractSheetKind");
		[GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public static readonly EntityValueProperty<Lanlavik.PV.Common.Settings.AttractionSettings, AttractionSettingsView, Nullable<int>> AttractionSizeProperty = new EntityValueProperty<Lanlavik.PV.Common.Settings.AttractionSettings, AttractionSettingsView, Nullable<int>>("AttractionSize");
		[GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public static readonly EntityValueProperty<Lanlavik.PV.Common.Settings.AttractionSettings, AttractionSettingsView, System.Guid> ThirdIdProperty = new EntityValueProperty<Lanlavik.PV.Common.Settings.AttractionSettings, AttractionSettingsView, System.Guid>("ThirdId");
		#endregion
	}
}
