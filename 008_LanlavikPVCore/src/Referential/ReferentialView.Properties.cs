using System;
using System.Windows.Controls;
using Lanlavik.Windows.Controls;
using System.Windows;
using Lanlavik.Windows.Data.PropertyDescription;
using System.CodeDom.Compiler;
using Lanlavik.Windows.Data;

namespace Lanlavik.PV.Core.Referential {
    [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
    public partial class ReferentialView : EntityViewBase<Common.Referential.Referential> {
        
        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityInstanceProperty<Common.Referential.Referential, ReferentialView> ReferentialViewInstance;
        
        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityValueProperty<Common.Referential.Referential, ReferentialView, string> ApplicationMinVersionProperty;
        
        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityValueProperty<Common.Referential.Referential, ReferentialView, string> ApplicationMaxVersionProperty;
        
        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityValueProperty<Common.Referential.Referential, ReferentialView, string> ReferentialVersionProperty;
        
        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityValueProperty<Common.Referential.Referential, ReferentialView, Nullable<DateTime>> UpdateDateProperty;
        
        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityValueProperty<Common.Referential.Referential, ReferentialView, Nullable<short>> IsUpdateCompleteProperty;

        static ReferentialView() {
            ReferentialViewInstance = new EntityInstanceProperty<Common.Referential.Referential, ReferentialView>();
            ApplicationMinVersionProperty = new EntityValueProperty<Common.Referential.Referential, ReferentialView, string>("ApplicationMinVersion");
            ApplicationMaxVersionProperty = new EntityValueProperty<Common.Referential.Referential, ReferentialView, string>("ApplicationMaxVersion");
            ReferentialVersionProperty = new EntityValueProperty<Common.Referential.Referential, ReferentialView, string>("ReferentialVersion");
            UpdateDateProperty = new EntityValueProperty<Common.Referential.Referential, ReferentialView, Nullable<DateTime>>("UpdateDate");
            IsUpdateCompleteProperty = new EntityValueProperty<Common.Referential.Referential, ReferentialView, Nullable<short>>("IsUpdateComplete");
            ApplicationMaxVersionProperty.FilterChar = ".0123456789";
            ApplicationMaxVersionProperty.FilterCharMode = FilterCharMode.IncludesAsAuthorized;
            ApplicationMaxVersionProperty.MaxLength = 20;
            ApplicationMinVersionProperty.FilterChar = ".0123456789";
            ApplicationMinVersionProperty.FilterCharMode = FilterCharMode.IncludesAsAuthorized;
            ApplicationMinVersionProperty.MaxLength = 20;
            ReferentialVersionProperty.FilterChar = ".0123456789";
            ReferentialVersionProperty.FilterCharMode = FilterCharMode.IncludesAsAuthorized;
            ReferentialVersionProperty.MaxLength = 20;
        }

        public ReferentialView() {
            ReferentialViewInstance.Validating += new EventHandler<EntityInstancePropertyValidatingEventArgs<Common.Referential.Referential, ReferentialView>>(ReferentialViewInstance_Validating);
            ApplicationMaxVersionProperty.Changing += new EventHandler<UpdatablePropertyChangingEventArgs<Common.Referential.Referential, ReferentialView, string>>(ApplicationMaxVersionProperty_Changing);
            ApplicationMinVersionProperty.Changing += new EventHandler<UpdatablePropertyChangingEventArgs<Common.Referential.Referential, ReferentialView, string>>(ApplicationMinVersionProperty_Changing);
        }
        
        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public string ApplicationMinVersion {
            get {
                return this.GetValue<string>(ApplicationMinVersionProperty);
            }
            set {
                this.SetValue<string>(ApplicationMinVersionProperty, value);
            }
        }
        
        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public string ApplicationMaxVersion {
            get {
                return this.GetValue<string>(ApplicationMaxVersionProperty);
            }
            set {
                this.SetValue<string>(ApplicationMaxVersionProperty, value);
            }
        }
        
        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public string ReferentialVersion {
            get {
                return this.GetValue<string>(ReferentialVersionProperty);
            }
            set {
                this.SetValue<string>(ReferentialVersionProperty, value);
            }
        }
        
        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public Nullable<DateTime> UpdateDate {
            get {
                return this.GetValue<Nullable<DateTime>>(UpdateDateProperty);
            }
            set {
                this.SetValue<Nullable<DateTime>>(UpdateDateProperty, value);
            }
        }
        
        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public Nullable<short> IsUpdateComplete {
            get {
                return this.GetValue<Nullable<short>>(IsUpdateCompleteProperty);
            }
            set {
                this.SetValue<Nullable<short>>(IsUpdateCompleteProperty, value);
            }
        }
    }
}
