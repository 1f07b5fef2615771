using System;
using System.CodeDom.Compiler;
using Lanlavik.PV.Common.Map.Spreading;
using Lanlavik.Windows.Data;
using Lanlavik.Windows.Data.PropertyDescription;


namespace Lanlavik.PV.Core.Map.Spreading.Filter.ExcludedSPAreaBusinessFilter
{
    public class SpeKindFilterView : EntityViewBase<SpeKindFilter>
    {
        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public Guid SpeKindId
        {
            get
            {
                return this.GetValue<Guid>(SpeKindFilterView.SpeKindIdProperty);
            }
            set
            {
                this.SetValue<Guid>(SpeKindFilterView.SpeKindIdProperty, value);
            }
        }

        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public Boolean? IsChecked
        {
            get
            {
                return this.GetValue<Boolean?>(SpeKindFilterView.IsCheckedProperty);
            }
            set
            {
                this.SetValue<Boolean?>(SpeKindFilterView.IsCheckedProperty, value);
            }
        }


        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityInstanceProperty<SpeKindFilter, SpeKindFilterView> SpeKindFilterViewInstance = new EntityInstanceProperty<SpeKindFilter, SpeKindFilterView>();

        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityValueProperty<SpeKindFilter, SpeKindFilterView, Guid> SpeKindIdProperty = new EntityValueProperty<SpeKindFilter, SpeKindFilterView, Guid>("SpeKindId");

        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityValueProperty<SpeKindFilter, SpeKindFilterView, Boolean?> IsCheckedProperty = new EntityValueProperty<SpeKindFilter, SpeKindFilterView, Boolean?>("IsChecked");
    }
}
