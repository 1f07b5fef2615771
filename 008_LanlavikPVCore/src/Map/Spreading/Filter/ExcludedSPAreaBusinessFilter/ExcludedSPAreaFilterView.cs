using System;
using System.CodeDom.Compiler;
using System.Collections.Generic;
using Lanlavik.PV.Common.Map.Spreading;
using Lanlavik.PV.Core.BusinessFilter;
using Lanlavik.Windows.Data;
using Lanlavik.Windows.Data.PropertyDescription;


namespace Lanlavik.PV.Core.Map.Spreading.Filter.ExcludedSPAreaBusinessFilter
{
    public class ExcludedSPAreaFilterView : FilterBaseView<ExcludedSPAreaFilter>
    {
        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public IList<Guid> SpeKindIds
        {
            get
            {
                return this.GetValue<IList<Guid>>(ExcludedSPAreaFilterView.SpeKindIdsProperty);
            }
            set
            {
                this.SetValue<IList<Guid>>(ExcludedSPAreaFilterView.SpeKindIdsProperty, value);
            }
        }

        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public IList<Guid> SpreadingUnitIds
        {
            get
            {
                return this.GetValue<IList<Guid>>(ExcludedSPAreaFilterView.SpreadingUnitIdsProperty);
            }
            set
            {
                this.SetValue<IList<Guid>>(ExcludedSPAreaFilterView.SpreadingUnitIdsProperty, value);
            }
        }

        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public ListView<SpeKindFilterView> SpeKinds
        {
            get
            {
                return this.GetValue<ListView<SpeKindFilterView>>(ExcludedSPAreaFilterView.SpeKindsProperty);
            }
        }

        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityInstanceProperty<ExcludedSPAreaFilter, ExcludedSPAreaFilterView> ExcludedSPAreaFilterViewInstance = new EntityInstanceProperty<ExcludedSPAreaFilter, ExcludedSPAreaFilterView>();

        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityListPrimitiveProperty<ExcludedSPAreaFilter, ExcludedSPAreaFilterView, Guid> SpeKindIdsProperty = new EntityListPrimitiveProperty<ExcludedSPAreaFilter, ExcludedSPAreaFilterView, Guid>("SpeKindIds");

        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityListPrimitiveProperty<ExcludedSPAreaFilter, ExcludedSPAreaFilterView, Guid> SpreadingUnitIdsProperty = new EntityListPrimitiveProperty<ExcludedSPAreaFilter, ExcludedSPAreaFilterView, Guid>("SpreadingUnitIds");

        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityListProperty<ExcludedSPAreaFilter, ExcludedSPAreaFilterView, SpeKindFilter, SpeKindFilterView> SpeKindsProperty = new EntityListProperty<ExcludedSPAreaFilter, ExcludedSPAreaFilterView, SpeKindFilter, SpeKindFilterView>("SpeKinds");
    }
}
