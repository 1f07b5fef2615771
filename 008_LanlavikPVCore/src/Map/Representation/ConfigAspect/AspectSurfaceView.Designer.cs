namespace Lanlavik.PV.Core.Map.Representation.ConfigAspect
{
    using System;
    using Lanlavik.Windows.Data;
    using Lanlavik.Windows.Data.PropertyDescription;
    using Lanlavik.IC.Core;
    using Lanlavik.IC.Core.Representation;
    using Lanlavik.PV.Core.Map;
    using Lanlavik.PV.Core.Map.Representation;
    using Lanlavik.PV.Core.Map.Representation.ConfigAspect;
    using Lanlavik.PV.Engine;
    using Lanlavik.PV.Common.Map;
    using Lanlavik.PV.Common.Map.Representation;
    using System.Drawing;
    
    /// <summary>
    /// Visual representation of a 'AspectSurface'.
    /// </summary>
    public partial class AspectSurfaceView : EntityViewBase<Lanlavik.PV.Common.Map.Representation.AspectSurface>
    {
        #region Instance Property
        
        /// <summary>
        /// Property for the view instance expression.
        /// </summary>
        [System.CodeDom.Compiler.GeneratedCodeAttribute("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityInstanceProperty<Lanlavik.PV.Common.Map.Representation.AspectSurface, AspectSurfaceView> AspectSurfaceViewInstance = new EntityInstanceProperty<Lanlavik.PV.Common.Map.Representation.AspectSurface, AspectSurfaceView>();
        #endregion
        #region Input Properties
        
        /// <summary>
        /// Property for the 'Id' input property.
        /// </summary>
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
        
        /// <summary>
        /// Property for the 'LineStyle' input property.
        /// </summary>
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
        
        /// <summary>
        /// Property for the 'LineWidth' input property.
        /// </summary>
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
        
        /// <summary>
        /// Property for the 'LineColor' input property.
        /// </summary>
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
        
        /// <summary>
        /// Property for the 'FillColor' input property.
        /// </summary>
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
        
        /// <summary>
        /// Property for the 'BrushPattern' reference property.
        /// </summary>
        [System.CodeDom.Compiler.GeneratedCodeAttribute("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public BrushPatternView BrushPattern
        {
            get
            {
                return this.GetValue(BrushPatternProperty);
            }
        }
        
        /// <summary>
        /// Property for the 'PatternColor' input property.
        /// </summary>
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
        
        /// <summary>
        /// Property for the 'IntraPlotRasterId' input property.
        /// </summary>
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
        
        /// <summary>
        /// Property for the 'PenId' input property.
        /// </summary>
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
        
        /// <summary>
        /// Property for the 'BrushId' input property.
        /// </summary>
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
        
        /// <summary>
        /// Property for the 'Id' input property.
        /// </summary>
        [System.CodeDom.Compiler.GeneratedCodeAttribute("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityValueProperty<Lanlavik.PV.Common.Map.Representation.AspectSurface, AspectSurfaceView, System.Guid> IdProperty = new EntityValueProperty<Lanlavik.PV.Common.Map.Representation.AspectSurface, AspectSurfaceView, System.Guid>("Id");
        
        /// <summary>
        /// Property for the 'LineStyle' input property.
        /// </summary>
        [System.CodeDom.Compiler.GeneratedCodeAttribute("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityValueProperty<Lanlavik.PV.Common.Map.Representation.AspectSurface, AspectSurfaceView, Lanlavik.IC.Core.Representation.LineStyle> LineStyleProperty = new EntityValueProperty<Lanlavik.PV.Common.Map.Representation.AspectSurface, AspectSurfaceView, Lanlavik.IC.Core.Representation.LineStyle>("LineStyle");
        
        /// <summary>
        /// Property for the 'LineWidth' input property.
        /// </summary>
        [System.CodeDom.Compiler.GeneratedCodeAttribute("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityValueProperty<Lanlavik.PV.Common.Map.Representation.AspectSurface, AspectSurfaceView, System.Nullable<int>> LineWidthProperty = new EntityValueProperty<Lanlavik.PV.Common.Map.Representation.AspectSurface, AspectSurfaceView, System.Nullable<int>>("LineWidth");
        
        /// <summary>
        /// Property for the 'LineColor' input property.
        /// </summary>
        [System.CodeDom.Compiler.GeneratedCodeAttribute("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityValueProperty<Lanlavik.PV.Common.Map.Representation.AspectSurface, AspectSurfaceView, System.Drawing.Color> LineColorProperty = new EntityValueProperty<Lanlavik.PV.Common.Map.Representation.AspectSurface, AspectSurfaceView, System.Drawing.Color>("LineColor");
        
        /// <summary>
        /// Property for the 'FillColor' input property.
        /// </summary>
        [System.CodeDom.Compiler.GeneratedCodeAttribute("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityValueProperty<Lanlavik.PV.Common.Map.Representation.AspectSurface, AspectSurfaceView, System.Drawing.Color> FillColorProperty = new EntityValueProperty<Lanlavik.PV.Common.Map.Representation.AspectSurface, AspectSurfaceView, System.Drawing.Color>("FillColor");
        
        /// <summary>
        /// Property for the 'BrushPattern' reference property.
        /// </summary>
        [System.CodeDom.Compiler.GeneratedCodeAttribute("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityReferenceProperty<Lanlavik.PV.Common.Map.Representation.AspectSurface, AspectSurfaceView, Lanlavik.PV.Common.Map.Representation.BrushPattern, BrushPatternView> BrushPatternProperty = new EntityReferenceProperty<Lanlavik.PV.Common.Map.Representation.AspectSurface, AspectSurfaceView, Lanlavik.PV.Common.Map.Representation.BrushPattern, BrushPatternView>("BrushPattern");
        
        /// <summary>
        /// Property for the 'PatternColor' input property.
        /// </summary>
        [System.CodeDom.Compiler.GeneratedCodeAttribute("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityValueProperty<Lanlavik.PV.Common.Map.Representation.AspectSurface, AspectSurfaceView, System.Drawing.Color> PatternColorProperty = new EntityValueProperty<Lanlavik.PV.Common.Map.Representation.AspectSurface, AspectSurfaceView, System.Drawing.Color>("PatternColor");
        
        /// <summary>
        /// Property for the 'IntraPlotRasterId' input property.
        /// </summary>
        [System.CodeDom.Compiler.GeneratedCodeAttribute("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityValueProperty<Lanlavik.PV.Common.Map.Representation.AspectSurface, AspectSurfaceView, System.Guid> IntraPlotRasterIdProperty = new EntityValueProperty<Lanlavik.PV.Common.Map.Representation.AspectSurface, AspectSurfaceView, System.Guid>("IntraPlotRasterId");
        
        /// <summary>
        /// Property for the 'PenId' input property.
        /// </summary>
        [System.CodeDom.Compiler.GeneratedCodeAttribute("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityValueProperty<Lanlavik.PV.Common.Map.Representation.AspectSurface, AspectSurfaceView, System.Guid> PenIdProperty = new EntityValueProperty<Lanlavik.PV.Common.Map.Representation.AspectSurface, AspectSurfaceView, System.Guid>("PenId");
        
        /// <summary>
        /// Property for the 'BrushId' input property.
        /// </summary>
        [System.CodeDom.Compiler.GeneratedCodeAttribute("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityValueProperty<Lanlavik.PV.Common.Map.Representation.AspectSurface, AspectSurfaceView, System.Guid> BrushIdProperty = new EntityValueProperty<Lanlavik.PV.Common.Map.Representation.AspectSurface, AspectSurfaceView, System.Guid>("BrushId");
        #endregion
    }
}
