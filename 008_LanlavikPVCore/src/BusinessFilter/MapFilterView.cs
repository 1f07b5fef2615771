using Lanlavik.Windows.Data;
using Lanlavik.Windows.Data.PropertyDescription;
using System;
using System.Collections.Generic;
using System.Windows;
using Lanlavik.PV.Common.Map;
using Lanlavik.Windows;

namespace Lanlavik.PV.Core.BusinessFilter
{
    public class MapFilterView : Lanlavik.Windows.Data.EntityViewBase<Lanlavik.PV.Common.BusinessFilter.MapFilter>
    {
        public MapFilterView() { }

        #region [propertyDescription]

        [System.CodeDom.Compiler.GeneratedCodeAttribute("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly Lanlavik.Windows.Data.PropertyDescription.EntityInstanceProperty<Lanlavik.PV.Common.BusinessFilter.MapFilter, Lanlavik.PV.Core.BusinessFilter.MapFilterView> MapFilterViewInstance = new Lanlavik.Windows.Data.PropertyDescription.EntityInstanceProperty<Lanlavik.PV.Common.BusinessFilter.MapFilter, Lanlavik.PV.Core.BusinessFilter.MapFilterView>();

        [System.CodeDom.Compiler.GeneratedCodeAttribute("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly Lanlavik.Windows.Data.PropertyDescription.EntityListPrimitiveProperty<Lanlavik.PV.Common.BusinessFilter.MapFilter, Lanlavik.PV.Core.BusinessFilter.MapFilterView, System.Guid> MapObjectIdsProperty = new Lanlavik.Windows.Data.PropertyDescription.EntityListPrimitiveProperty<Lanlavik.PV.Common.BusinessFilter.MapFilter, Lanlavik.PV.Core.BusinessFilter.MapFilterView, System.Guid>("MapObjectIds");

        [System.CodeDom.Compiler.GeneratedCodeAttribute("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public System.Collections.Generic.IList<System.Guid> MapObjectIds
        {
            get
            {
                return this.GetValue<System.Collections.Generic.IList<System.Guid>>(MapObjectIdsProperty);
            }
            set
            {
                this.SetValue<System.Collections.Generic.IList<System.Guid>>(MapObjectIdsProperty, value);
            }
        }

        [System.CodeDom.Compiler.GeneratedCodeAttribute("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly Lanlavik.Windows.Data.PropertyDescription.EntityValueProperty<Lanlavik.PV.Common.BusinessFilter.MapFilter, Lanlavik.PV.Core.BusinessFilter.MapFilterView, System.Nullable<bool>> LoadTraceProperty = new Lanlavik.Windows.Data.PropertyDescription.EntityValueProperty<Lanlavik.PV.Common.BusinessFilter.MapFilter, Lanlavik.PV.Core.BusinessFilter.MapFilterView, System.Nullable<bool>>("LoadTrace");

        [System.CodeDom.Compiler.GeneratedCodeAttribute("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public System.Nullable<bool> LoadTrace
        {
            get
            {
                return this.GetValue<System.Nullable<bool>>(LoadTraceProperty);
            }
            set
            {
                this.SetValue<System.Nullable<bool>>(LoadTraceProperty, value);
            }
        }

        [System.CodeDom.Compiler.GeneratedCodeAttribute("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly Lanlavik.Windows.Data.PropertyDescription.EntityValueProperty<Lanlavik.PV.Common.BusinessFilter.MapFilter, Lanlavik.PV.Core.BusinessFilter.MapFilterView, System.Nullable<bool>> HaveMapObjectsProperty = new Lanlavik.Windows.Data.PropertyDescription.EntityValueProperty<Lanlavik.PV.Common.BusinessFilter.MapFilter, Lanlavik.PV.Core.BusinessFilter.MapFilterView, System.Nullable<bool>>("HaveMapObjects");

        [System.CodeDom.Compiler.GeneratedCodeAttribute("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public System.Nullable<bool> HaveMapObjects
        {
            get
            {
                return this.GetValue<System.Nullable<bool>>(HaveMapObjectsProperty);
            }
            set
            {
                this.SetValue<System.Nullable<bool>>(HaveMapObjectsProperty, value);
            }
        }
        #endregion
    }
}
