using Lanlavik.PV.Common.Fertilizing.EffluentStock.TransfertStock;
using Lanlavik.Windows.Data.PropertyDescription;
using System;

namespace Lanlavik.PV.Core.Fertilizing.EffluentStock.TransfertStock.TransfertEffluentStock
{
    public class TransfertParametersView : Lanlavik.Windows.Data.EntityViewBase<TransfertParameters>
    {
        public TransfertParametersView()
        {
        }

        [System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly Lanlavik.Windows.Data.PropertyDescription.EntityInstanceProperty<Lanlavik.PV.Common.Fertilizing.EffluentStock.TransfertStock.TransfertParameters, TransfertParametersView> TransfertParametersViewInstance = new Lanlavik.Windows.Data.PropertyDescription.EntityInstanceProperty<Lanlavik.PV.Common.Fertilizing.EffluentStock.TransfertStock.TransfertParameters, TransfertParametersView>();

        [System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public DateTime? Date
        {
            get
            {
                return this.GetValue<System.DateTime?>(DateProperty);
            }
            set
            {
                this.SetValue<System.DateTime?>(DateProperty, value);
            }
        }
        [System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityValueProperty<TransfertParameters, TransfertParametersView, System.DateTime?> DateProperty = new EntityValueProperty<TransfertParameters, TransfertParametersView, System.DateTime?>("Date");
    }
}
