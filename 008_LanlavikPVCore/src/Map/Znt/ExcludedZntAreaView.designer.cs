namespace Lanlavik.PV.Core.Map.Znt {
    using System;
    using Lanlavik.Windows.Data;
    using Lanlavik.Data;
    using Lanlavik.Windows.Data.PropertyDescription;
    using Lanlavik.ComponentModel;
    using Lanlavik.PV.Common.Map.Znt;
    
    
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
    public partial class ExcludedZntAreaView
    {
        /// <summary>
        /// Représente la propriété <see cref="Id"/>.
        /// </summary>
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public System.Guid Id
        {
            get
            {
                return this.GetValue<System.Guid>(ExcludedZntAreaView.IdProperty);
            }
            set
            {
                this.SetValue<System.Guid>(ExcludedZntAreaView.IdProperty, value);
            }
        }
		
        /// <summary>
        /// Représente la propriété <see cref="MapObjectId"/>.
        /// </summary>
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public System.Guid MapObjectId
        {
            get
            {
                return this.GetValue<System.Guid>(ExcludedZntAreaView.MapObjectIdProperty);
            }
            set
            {
                this.SetValue<System.Guid>(ExcludedZntAreaView.MapObjectIdProperty, value);
            }
        }
		
        /// <summary>
        /// Représente la propriété <see cref="PlotId"/>.
        /// </summary>
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public System.Guid PlotId
        {
            get
            {
                return this.GetValue<System.Guid>(ExcludedZntAreaView.PlotIdProperty);
            }
            set
            {
                this.SetValue<System.Guid>(ExcludedZntAreaView.PlotIdProperty, value);
            }
        }
		
        /// <summary>
        /// Représente la propriété <see cref="ObjectBusinessKindId"/>.
        /// </summary>
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public System.Guid ObjectBusinessKindId
        {
            get
            {
                return this.GetValue<System.Guid>(ExcludedZntAreaView.ObjectBusinessKindIdProperty);
            }
            set
            {
                this.SetValue<System.Guid>(ExcludedZntAreaView.ObjectBusinessKindIdProperty, value);
            }
        }
		
        /// <summary>
        /// Représente la propriété <see cref="ZntKindId"/>.
        /// </summary>
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public System.Guid ZntKindId
        {
            get
            {
                return this.GetValue<System.Guid>(ExcludedZntAreaView.ZntKindIdProperty);
            }
            set
            {
                this.SetValue<System.Guid>(ExcludedZntAreaView.ZntKindIdProperty, value);
            }
        }
		
        /// <summary>
        /// Représente la propriété <see cref="MapEditer"/>.
        /// </summary>
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public System.Nullable<bool> MapEditer
        {
            get
            {
                return this.GetValue<System.Nullable<bool>>(ExcludedZntAreaView.MapEditerProperty);
            }
            set
            {
                this.SetValue<System.Nullable<bool>>(ExcludedZntAreaView.MapEditerProperty, value);
            }
        }
        
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly Lanlavik.Windows.Data.PropertyDescription.EntityInstanceProperty<Lanlavik.PV.Common.Map.Znt.ExcludedZntArea, ExcludedZntAreaView> ExcludedZntAreaViewInstance = new Lanlavik.Windows.Data.PropertyDescription.EntityInstanceProperty<Lanlavik.PV.Common.Map.Znt.ExcludedZntArea, ExcludedZntAreaView>();

        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly Lanlavik.Windows.Data.PropertyDescription.EntityValueProperty<Lanlavik.PV.Common.Map.Znt.ExcludedZntArea, ExcludedZntAreaView, System.Guid> IdProperty = new Lanlavik.Windows.Data.PropertyDescription.EntityValueProperty<Lanlavik.PV.Common.Map.Znt.ExcludedZntArea, ExcludedZntAreaView, System.Guid>("Id");
		
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly Lanlavik.Windows.Data.PropertyDescription.EntityValueProperty<Lanlavik.PV.Common.Map.Znt.ExcludedZntArea, ExcludedZntAreaView, System.Guid> MapObjectIdProperty = new Lanlavik.Windows.Data.PropertyDescription.EntityValueProperty<Lanlavik.PV.Common.Map.Znt.ExcludedZntArea, ExcludedZntAreaView, System.Guid>("MapObjectId");
		
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly Lanlavik.Windows.Data.PropertyDescription.EntityValueProperty<Lanlavik.PV.Common.Map.Znt.ExcludedZntArea, ExcludedZntAreaView, System.Guid> PlotIdProperty = new Lanlavik.Windows.Data.PropertyDescription.EntityValueProperty<Lanlavik.PV.Common.Map.Znt.ExcludedZntArea, ExcludedZntAreaView, System.Guid>("PlotId");
		
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly Lanlavik.Windows.Data.PropertyDescription.EntityValueProperty<Lanlavik.PV.Common.Map.Znt.ExcludedZntArea, ExcludedZntAreaView, System.Guid> ObjectBusinessKindIdProperty = new Lanlavik.Windows.Data.PropertyDescription.EntityValueProperty<Lanlavik.PV.Common.Map.Znt.ExcludedZntArea, ExcludedZntAreaView, System.Guid>("ObjectBusinessKindId");
		
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly Lanlavik.Windows.Data.PropertyDescription.EntityValueProperty<Lanlavik.PV.Common.Map.Znt.ExcludedZntArea, ExcludedZntAreaView, System.Guid> ZntKindIdProperty = new Lanlavik.Windows.Data.PropertyDescription.EntityValueProperty<Lanlavik.PV.Common.Map.Znt.ExcludedZntArea, ExcludedZntAreaView, System.Guid>("ZntKindId");
		
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly Lanlavik.Windows.Data.PropertyDescription.EntityValueProperty<Lanlavik.PV.Common.Map.Znt.ExcludedZntArea, ExcludedZntAreaView, System.Nullable<bool>> MapEditerProperty = new Lanlavik.Windows.Data.PropertyDescription.EntityValueProperty<Lanlavik.PV.Common.Map.Znt.ExcludedZntArea, ExcludedZntAreaView, System.Nullable<bool>>("MapEditer");
	}
}
