#pragma warning disable
namespace Lanlavik.PV.Core.Supply.AddFooterSupplyCategories
{
    using System.CodeDom.Compiler;
    using System.Windows;

    using Lanlavik.ComponentModel;
    using Lanlavik.Data.Query;
    using Lanlavik.Windows;
    using Lanlavik.Windows.Data;
    using Lanlavik.Windows.Data.PropertyDescription;
    using Lanlavik.Windows.Input;
    using Lanlavik.PV.Common.Supply;

    public class AddSupplyCategoriesView : EntityViewBase<Lanlavik.PV.Common.Supply.AddSupplyCategories>
    {
        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityInstanceProperty<Lanlavik.PV.Common.Supply.AddSupplyCategories, AddSupplyCategoriesView> AddSupplyCategoriesViewInstance = new EntityInstanceProperty<Lanlavik.PV.Common.Supply.AddSupplyCategories, AddSupplyCategoriesView>();
        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityValueProperty<Lanlavik.PV.Common.Supply.AddSupplyCategories, AddSupplyCategoriesView, Lanlavik.PV.Common.Supply.SupplyCategories> AddSupplyCategoryProperty = new EntityValueProperty<Lanlavik.PV.Common.Supply.AddSupplyCategories, AddSupplyCategoriesView, Lanlavik.PV.Common.Supply.SupplyCategories>("AddSupplyCategory");

        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public Lanlavik.PV.Common.Supply.SupplyCategories AddSupplyCategory
        {
            get
            {
                return GetValue<Lanlavik.PV.Common.Supply.SupplyCategories>(AddSupplyCategoryProperty);
            }
            set
            {
                SetValue<Lanlavik.PV.Common.Supply.SupplyCategories>(AddSupplyCategoryProperty, value);
            }
        }
    }
}
#pragma warning restore
