using System.CodeDom.Compiler;
using Lanlavik.PV.Common.Economic.Operation;
using Lanlavik.PV.Core.BusinessFilter;
using Lanlavik.Windows.Data.PropertyDescription;

namespace Lanlavik.PV.Core.Economic.Operation.OperationPriceBusinessFilter
{
    public class OperationPriceFilterView : FilterBaseView<OperationPriceFilter>
    {
        [GeneratedCodeAttribute("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityInstanceProperty<OperationPriceFilter, OperationPriceFilterView> OperationPriceFilterViewInstance
        	= new EntityInstanceProperty<OperationPriceFilter, OperationPriceFilterView>();
        [GeneratedCodeAttribute("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityReferenceProperty<OperationPriceFilter, OperationPriceFilterView, OperationPriceSettings, OperationPriceSettingsView> OperationPriceSettingsProperty
        	= new EntityReferenceProperty<OperationPriceFilter, OperationPriceFilterView, OperationPriceSettings, OperationPriceSettingsView>(nameof(OperationPriceSettings));

        [GeneratedCodeAttribute("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public OperationPriceSettingsView OperationPriceSettings { get { return GetValue(OperationPriceSettingsProperty); } }
    }
}
