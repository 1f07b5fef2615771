namespace Lanlavik.PV.Core.Economic.Supply.StockPriceSupplyBusinessFilter
{
  using Lanlavik.Windows.Data;
  using Lanlavik.Windows.Data.PropertyDescription;
  using Lanlavik.Data;
  using System;
  using System.Collections;
  using System.Collections.Generic;

  /// <summary>View for the <see cref="Lanlavik.PV.Common.Economic.Supply.StockPriceSupplyFilter" /> model type</summary>
  public class StockPriceSupplyFilterView : Lanlavik.PV.Core.BusinessFilter.FilterBaseView<Lanlavik.PV.Common.Economic.Supply.StockPriceSupplyFilter>
  {
    /// <summary>
    /// Static property description representing the <see cref="EntityInstanceProperty{TEntity, TEntityView }" />
    /// giving access to the <see cref="StockPriceSupplyFilterView" /> instance used to create
    /// this instance of <see cref="StockPriceSupplyFilterView" />.
    /// </summary>		
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
    public static readonly EntityInstanceProperty<Lanlavik.PV.Common.Economic.Supply.StockPriceSupplyFilter, StockPriceSupplyFilterView> StockPriceSupplyFilterViewInstance = new EntityInstanceProperty<Lanlavik.PV.Common.Economic.Supply.StockPriceSupplyFilter, StockPriceSupplyFilterView>();

    /// <summary>
    /// A static <see cref="EntityReferenceProperty{TEntity, TEntityView, TPropEntity, TPropEntityView}" /> instance
    /// representing the property <see cref="StockPriceSupplyFilterSettingsView" />.
    /// </summary>		
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
    public static readonly EntityReferenceProperty<Lanlavik.PV.Common.Economic.Supply.StockPriceSupplyFilter, StockPriceSupplyFilterView, Lanlavik.PV.Common.Economic.Supply.StockPriceSupplyFilterSettings, StockPriceSupplyFilterSettingsView> StockPriceSupplyFilterSettingsProperty = new EntityReferenceProperty<Lanlavik.PV.Common.Economic.Supply.StockPriceSupplyFilter, StockPriceSupplyFilterView, Lanlavik.PV.Common.Economic.Supply.StockPriceSupplyFilterSettings, StockPriceSupplyFilterSettingsView>("StockPriceSupplyFilterSettings");

    /// <summary>
    /// A static <see cref="EntityListPrimitiveProperty{TEntity, TEntityView, TPrimitive}" /> instance
    /// representing the property <see cref="SupplyIds" />.
    /// </summary>		
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
    public static readonly EntityListPrimitiveProperty<Lanlavik.PV.Common.Economic.Supply.StockPriceSupplyFilter, StockPriceSupplyFilterView, global::System.Guid> SupplyIdsProperty = new EntityListPrimitiveProperty<Lanlavik.PV.Common.Economic.Supply.StockPriceSupplyFilter, StockPriceSupplyFilterView, global::System.Guid>("SupplyIds");

    /// <summary>
    /// A static <see cref="EntityValueProperty{TEntity, TEntityView, TValue}" /> instance
    /// representing the property <see cref="NeedPrice" />.
    /// </summary>		
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
    public static readonly EntityValueProperty<Lanlavik.PV.Common.Economic.Supply.StockPriceSupplyFilter, StockPriceSupplyFilterView, global::System.Nullable<global::System.Boolean>> NeedPriceProperty = new EntityValueProperty<Lanlavik.PV.Common.Economic.Supply.StockPriceSupplyFilter, StockPriceSupplyFilterView, global::System.Nullable<global::System.Boolean>>("NeedPrice");

    /// <summary>
    /// A static <see cref="EntityListProperty{TEntity, TEntityView, TPropEntity, TPropEntityView}" /> instance
    /// representing the property <see cref="Categories" />.
    /// </summary>		
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
    public static readonly EntityListProperty<Lanlavik.PV.Common.Economic.Supply.StockPriceSupplyFilter, StockPriceSupplyFilterView, Lanlavik.PV.Common.Economic.Supply.Category, CategoryView> CategoriesProperty = new EntityListProperty<Lanlavik.PV.Common.Economic.Supply.StockPriceSupplyFilter, StockPriceSupplyFilterView, Lanlavik.PV.Common.Economic.Supply.Category, CategoryView>("Categories");

    /// <summary>
    /// A static <see cref="EntityValueProperty{TEntity, TEntityView, TValue}" /> instance
    /// representing the property <see cref="LoadManagedFarm" />.
    /// </summary>		
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
    public static readonly EntityValueProperty<Lanlavik.PV.Common.Economic.Supply.StockPriceSupplyFilter, StockPriceSupplyFilterView, global::System.Nullable<global::System.Boolean>> LoadManagedFarmProperty = new EntityValueProperty<Lanlavik.PV.Common.Economic.Supply.StockPriceSupplyFilter, StockPriceSupplyFilterView, global::System.Nullable<global::System.Boolean>>("LoadManagedFarm");

    /// <summary>Gets a <see cref="StockPriceSupplyFilterSettingsView" /> instance for the <see cref="StockPriceSupplyFilter" /> entity.</summary>		
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
    public StockPriceSupplyFilterSettingsView StockPriceSupplyFilterSettings
    {
      get
      {
        return base.GetValue<StockPriceSupplyFilterSettingsView>(StockPriceSupplyFilterSettingsProperty);
      }


    }

    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
    public global::System.Collections.Generic.IList<global::System.Guid> SupplyIds
    {
      get
      {
        return base.GetValue<global::System.Collections.Generic.IList<global::System.Guid>>(SupplyIdsProperty);
      }


      set
      {
        base.SetValue(SupplyIdsProperty, value);
      }
    }
    
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
    public global::System.Nullable<global::System.Boolean> NeedPrice
    {
      get
      {
        return base.GetValue<global::System.Nullable<global::System.Boolean>>(NeedPriceProperty);
      }


      set
      {
        base.SetValue(NeedPriceProperty, value);
      }
    }
    
    /// <summary>Gets a <see cref="CategoryView" /> list for the <see cref="StockPriceSupplyFilter" /> entity.</summary>		
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
    public global::Lanlavik.Windows.Data.ListView<CategoryView> Categories
    {
      get
      {
        return base.GetValue<global::Lanlavik.Windows.Data.ListView<CategoryView>>(CategoriesProperty);
      }


    }

    /// <summary>
    /// Gets / sets a boolean indicating whether the filter must be a filter for managed farm only
    /// </summary>		
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
    public global::System.Nullable<global::System.Boolean> LoadManagedFarm
    {
      get
      {
        return base.GetValue<global::System.Nullable<global::System.Boolean>>(LoadManagedFarmProperty);
      }


      set
      {
        base.SetValue(LoadManagedFarmProperty, value);
      }
    }
    
  }

}
namespace Lanlavik.PV.Core.Economic.Supply.StockPriceSupplyBusinessFilter
{
	using Lanlavik.Windows.Data;
	using Lanlavik.Windows.Data.PropertyDescription;
	using Lanlavik.Data;
	using System;
	using System.Collections;
	using System.Collections.Generic;
	/// <summary>View for the <see cref="Lanlavik.PV.Common.Economic.Supply.Category" /> model type</summary>
	public class CategoryView : Lanlavik.Windows.Data.EntityViewBase<Lanlavik.PV.Common.Economic.Supply.Category>
	{
	}

}
