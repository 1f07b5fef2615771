namespace Lanlavik.PV.Core.Map.Representation.ConfigAspect
{
    using System;
    using System.Collections.Generic;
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
    using Lanlavik.PV.Common.UIEntityForm;
    
    /// <summary>
    /// Visual representation of a 'Image'.
    /// </summary>
    public class ImageView : EntityViewBase<Lanlavik.PV.Common.UIEntityForm.Image>
    {
        #region Instance Expression
        
        /// <summary>
        /// Property for the view instance expression.
        /// </summary>
        [System.CodeDom.Compiler.GeneratedCodeAttribute("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityInstanceProperty<Lanlavik.PV.Common.UIEntityForm.Image, ImageView> ImageViewInstance = new EntityInstanceProperty<Lanlavik.PV.Common.UIEntityForm.Image, ImageView>();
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
        /// Property for the 'Name' input property.
        /// </summary>
        [System.CodeDom.Compiler.GeneratedCodeAttribute("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public string Name
        {
            get
            {
                return this.GetValue(NameProperty);
            }
            set
            {
                this.SetValue(NameProperty, value);
            }
        }
        
        /// <summary>
        /// Property for the 'IdResource' input property.
        /// </summary>
        [System.CodeDom.Compiler.GeneratedCodeAttribute("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public string IdResource
        {
            get
            {
                return this.GetValue(IdResourceProperty);
            }
            set
            {
                this.SetValue(IdResourceProperty, value);
            }
        }
        
        /// <summary>
        /// Property for the 'FormatKind' input property.
        /// </summary>
        [System.CodeDom.Compiler.GeneratedCodeAttribute("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public Lanlavik.PV.Common.UIEntityForm.FormatKind FormatKind
        {
            get
            {
                return this.GetValue(FormatKindProperty);
            }
            set
            {
                this.SetValue(FormatKindProperty, value);
            }
        }
        
        /// <summary>
        /// Property for the 'ImageKind' input property.
        /// </summary>
        [System.CodeDom.Compiler.GeneratedCodeAttribute("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public IList<System.Guid> ImageKind
        {
            get
            {
                return this.GetValue(ImageKindProperty);
            }
            set
            {
                this.SetValue(ImageKindProperty, value);
            }
        }
        
        /// <summary>
        /// Property for the 'IsRichImage' input property.
        /// </summary>
        [System.CodeDom.Compiler.GeneratedCodeAttribute("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public System.Nullable<bool> IsRichImage
        {
            get
            {
                return this.GetValue(IsRichImageProperty);
            }
            set
            {
                this.SetValue(IsRichImageProperty, value);
            }
        }
        
        /// <summary>
        /// Property for the 'IsInAspectLookup' input property.
        /// </summary>
        [System.CodeDom.Compiler.GeneratedCodeAttribute("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public System.Nullable<bool> IsInAspectLookup
        {
            get
            {
                return this.GetValue(IsInAspectLookupProperty);
            }
            set
            {
                this.SetValue(IsInAspectLookupProperty, value);
            }
        }
        
        /// <summary>
        /// Property for the 'XOffset' input property.
        /// </summary>
        [System.CodeDom.Compiler.GeneratedCodeAttribute("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public System.Nullable<double> XOffset
        {
            get
            {
                return this.GetValue(XOffsetProperty);
            }
            set
            {
                this.SetValue(XOffsetProperty, value);
            }
        }
        
        /// <summary>
        /// Property for the 'YOffset' input property.
        /// </summary>
        [System.CodeDom.Compiler.GeneratedCodeAttribute("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public System.Nullable<double> YOffset
        {
            get
            {
                return this.GetValue(YOffsetProperty);
            }
            set
            {
                this.SetValue(YOffsetProperty, value);
            }
        }
        
        /// <summary>
        /// Property for the 'Id' input property.
        /// </summary>
        [System.CodeDom.Compiler.GeneratedCodeAttribute("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityValueProperty<Lanlavik.PV.Common.UIEntityForm.Image, ImageView, System.Guid> IdProperty = new EntityValueProperty<Lanlavik.PV.Common.UIEntityForm.Image, ImageView, System.Guid>("Id");
        
        /// <summary>
        /// Property for the 'Name' input property.
        /// </summary>
        [System.CodeDom.Compiler.GeneratedCodeAttribute("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityValueProperty<Lanlavik.PV.Common.UIEntityForm.Image, ImageView, string> NameProperty = new EntityValueProperty<Lanlavik.PV.Common.UIEntityForm.Image, ImageView, string>("Name");
        
        /// <summary>
        /// Property for the 'IdResource' input property.
        /// </summary>
        [System.CodeDom.Compiler.GeneratedCodeAttribute("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityValueProperty<Lanlavik.PV.Common.UIEntityForm.Image, ImageView, string> IdResourceProperty = new EntityValueProperty<Lanlavik.PV.Common.UIEntityForm.Image, ImageView, string>("IdResource");
        
        /// <summary>
        /// Property for the 'FormatKind' input property.
        /// </summary>
        [System.CodeDom.Compiler.GeneratedCodeAttribute("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityValueProperty<Lanlavik.PV.Common.UIEntityForm.Image, ImageView, Lanlavik.PV.Common.UIEntityForm.FormatKind> FormatKindProperty = new EntityValueProperty<Lanlavik.PV.Common.UIEntityForm.Image, ImageView, Lanlavik.PV.Common.UIEntityForm.FormatKind>("FormatKind");
        
        /// <summary>
        /// Property for the 'ImageKind' input property.
        /// </summary>
        [System.CodeDom.Compiler.GeneratedCodeAttribute("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityListPrimitiveProperty<Lanlavik.PV.Common.UIEntityForm.Image, ImageView, System.Guid> ImageKindProperty = new EntityListPrimitiveProperty<Lanlavik.PV.Common.UIEntityForm.Image, ImageView, System.Guid>("ImageKind");
        
        /// <summary>
        /// Property for the 'IsRichImage' input property.
        /// </summary>
        [System.CodeDom.Compiler.GeneratedCodeAttribute("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityValueProperty<Lanlavik.PV.Common.UIEntityForm.Image, ImageView, System.Nullable<bool>> IsRichImageProperty = new EntityValueProperty<Lanlavik.PV.Common.UIEntityForm.Image, ImageView, System.Nullable<bool>>("IsRichImage");
        
        /// <summary>
        /// Property for the 'IsInAspectLookup' input property.
        /// </summary>
        [System.CodeDom.Compiler.GeneratedCodeAttribute("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityValueProperty<Lanlavik.PV.Common.UIEntityForm.Image, ImageView, System.Nullable<bool>> IsInAspectLookupProperty = new EntityValueProperty<Lanlavik.PV.Common.UIEntityForm.Image, ImageView, System.Nullable<bool>>("IsInAspectLookup");
        
        /// <summary>
        /// Property for the 'XOffset' input property.
        /// </summary>
        [System.CodeDom.Compiler.GeneratedCodeAttribute("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityValueProperty<Lanlavik.PV.Common.UIEntityForm.Image, ImageView, System.Nullable<double>> XOffsetProperty = new EntityValueProperty<Lanlavik.PV.Common.UIEntityForm.Image, ImageView, System.Nullable<double>>("XOffset");
        
        /// <summary>
        /// Property for the 'YOffset' input property.
        /// </summary>
        [System.CodeDom.Compiler.GeneratedCodeAttribute("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityValueProperty<Lanlavik.PV.Common.UIEntityForm.Image, ImageView, System.Nullable<double>> YOffsetProperty = new EntityValueProperty<Lanlavik.PV.Common.UIEntityForm.Image, ImageView, System.Nullable<double>>("YOffset");
        #endregion
    }
}
