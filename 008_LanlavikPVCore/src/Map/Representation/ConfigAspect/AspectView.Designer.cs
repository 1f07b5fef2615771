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
    
    /// <summary>
    /// Visual representation of a 'Aspect'.
    /// </summary>
    public class AspectView : EntityViewBase<Lanlavik.PV.Common.Map.Representation.Aspect>
    {
        #region Instance Property
        
        /// <summary>
        /// Property for the view instance expression.
        /// </summary>
        [System.CodeDom.Compiler.GeneratedCodeAttribute("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityInstanceProperty<Lanlavik.PV.Common.Map.Representation.Aspect, AspectView> AspectViewInstance = new EntityInstanceProperty<Lanlavik.PV.Common.Map.Representation.Aspect, AspectView>();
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
        /// Property for the 'AspectSurface' reference property.
        /// </summary>
        [System.CodeDom.Compiler.GeneratedCodeAttribute("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public AspectSurfaceView AspectSurface
        {
            get
            {
                return this.GetValue(AspectSurfaceProperty);
            }
        }
        
        /// <summary>
        /// Property for the 'AspectPoint' reference property.
        /// </summary>
        [System.CodeDom.Compiler.GeneratedCodeAttribute("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public AspectPointView AspectPoint
        {
            get
            {
                return this.GetValue(AspectPointProperty);
            }
        }
        
        /// <summary>
        /// Property for the 'AspectLine' reference property.
        /// </summary>
        [System.CodeDom.Compiler.GeneratedCodeAttribute("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public AspectLineView AspectLine
        {
            get
            {
                return this.GetValue(AspectLineProperty);
            }
        }
        
        /// <summary>
        /// Property for the 'Id' input property.
        /// </summary>
        [System.CodeDom.Compiler.GeneratedCodeAttribute("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityValueProperty<Lanlavik.PV.Common.Map.Representation.Aspect, AspectView, System.Guid> IdProperty = new EntityValueProperty<Lanlavik.PV.Common.Map.Representation.Aspect, AspectView, System.Guid>("Id");
        
        /// <summary>
        /// Property for the 'AspectSurface' reference property.
        /// </summary>
        [System.CodeDom.Compiler.GeneratedCodeAttribute("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityReferenceProperty<Lanlavik.PV.Common.Map.Representation.Aspect, AspectView, Lanlavik.PV.Common.Map.Representation.AspectSurface, AspectSurfaceView> AspectSurfaceProperty = new EntityReferenceProperty<Lanlavik.PV.Common.Map.Representation.Aspect, AspectView, Lanlavik.PV.Common.Map.Representation.AspectSurface, AspectSurfaceView>("AspectSurface");
        
        /// <summary>
        /// Property for the 'AspectPoint' reference property.
        /// </summary>
        [System.CodeDom.Compiler.GeneratedCodeAttribute("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityReferenceProperty<Lanlavik.PV.Common.Map.Representation.Aspect, AspectView, Lanlavik.PV.Common.Map.Representation.AspectPoint, AspectPointView> AspectPointProperty = new EntityReferenceProperty<Lanlavik.PV.Common.Map.Representation.Aspect, AspectView, Lanlavik.PV.Common.Map.Representation.AspectPoint, AspectPointView>("AspectPoint");
        
        /// <summary>
        /// Property for the 'AspectLine' reference property.
        /// </summary>
        [System.CodeDom.Compiler.GeneratedCodeAttribute("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityReferenceProperty<Lanlavik.PV.Common.Map.Representation.Aspect, AspectView, Lanlavik.PV.Common.Map.Representation.AspectLine, AspectLineView> AspectLineProperty = new EntityReferenceProperty<Lanlavik.PV.Common.Map.Representation.Aspect, AspectView, Lanlavik.PV.Common.Map.Representation.AspectLine, AspectLineView>("AspectLine");
        #endregion
    }
}
