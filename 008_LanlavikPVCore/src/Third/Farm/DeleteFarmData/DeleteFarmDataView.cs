using System;
using Lanlavik.Rights;
using Lanlavik.Windows.Data;
using Lanlavik.Windows.Data.PropertyDescription;
using Lanlavik.PV.Common.Third.Farm;
using System.CodeDom.Compiler;
using Lanlavik.ServiceModel;
namespace Lanlavik.PV.Core.Third.Farm.DeleteFarmData
{
    public class DeleteFarmDataView : EntityViewBase<Common.Third.Farm.DeleteFarmData>
    {
        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public Guid? FarmId
        {
            get
            {
                return this.GetValue(FarmIdProperty);
            }
            set
            {
                this.SetValue(FarmIdProperty, value);
            }
        }

        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityInstanceProperty<Common.Third.Farm.DeleteFarmData, DeleteFarmDataView> DeleteFarmDataViewInstance = new EntityInstanceProperty<Common.Third.Farm.DeleteFarmData, DeleteFarmDataView>();

        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityValueProperty<Common.Third.Farm.DeleteFarmData, DeleteFarmDataView, Guid?> FarmIdProperty = new EntityValueProperty<Common.Third.Farm.DeleteFarmData, DeleteFarmDataView, Guid?>("FarmId");

    }
}
