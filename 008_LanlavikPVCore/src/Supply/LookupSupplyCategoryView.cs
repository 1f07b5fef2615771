namespace Lanlavik.PV.Core.Supply
{
    using System.CodeDom.Compiler;
    using Lanlavik.Data;
    using Lanlavik.Data.Query;
    using Lanlavik.PV.Common;
    using Lanlavik.PV.Common.Lookup;
    using Lanlavik.PV.Common.Supply;
    using Lanlavik.Rights;
    using Lanlavik.Windows.Data;
    using Lanlavik.Windows.Data.PropertyDescription;
    using Lanlavik.Windows.Rights;
    using FunctionManager = Lanlavik.Windows.Rights.FunctionManager;

    public class LookupSupplyCategoryView : LookupEntityView<LookupSupplyCategory>
    {
        private static readonly ViewValueProperty<LookupSupplyCategory, LookupSupplyCategoryView, bool> _isExpandedProperty = new ViewValueProperty<LookupSupplyCategory, LookupSupplyCategoryView, bool>("IsExpanded");

        private SupplyCategories _supplyCategory;

        public bool IsSelected
        {
            get { return this.GetValue(IsSelectedProperty); }
            set { this.SetValue(IsSelectedProperty, value); }
        }

        public bool IsNameReadOnly
        {
            get { return true; }
        }

        public SupplyCategories SupplyCategory
        {
            get
            {
                if (this._supplyCategory == SupplyCategories.None)
                {
                    this._supplyCategory = EnumHelperPV.EnumValueOf<SupplyCategories>(this.Id.ToString());
                }

                return this._supplyCategory;
            }
        }
        public bool IsExpanded
        {
            get { return this.GetValue(_isExpandedProperty); }
            set { this.SetValue(_isExpandedProperty, value); }
        }

        [DependOn("Id")]
        public RightType SupplyCategoryRightType
        {
            get
            {
                RightType returnedValue = RightType.All;
                switch (EnumHelper.GetValueOfEnum<Common.Supply.SupplyCategories>(this.Id.Value.ToString()))
                {
                    case Common.Supply.SupplyCategories.Liquid:
                        if ((FunctionManager.Instance.GetFunction("42") == null ||
                            FunctionManager.Instance.GetFunction("42").RightType == RightType.None)
                            && (FunctionManager.Instance.GetFunction("41") == null ||
                            FunctionManager.Instance.GetFunction("41").RightType == RightType.None))
                        {
                            returnedValue = RightType.None;
                        }

                        break;

                    case Common.Supply.SupplyCategories.Item:
                        if ((FunctionManager.Instance.GetFunction("111") == null ||
                            FunctionManager.Instance.GetFunction("111").RightType == RightType.None)
                            && (FunctionManager.Instance.GetFunction("112") == null ||
                            FunctionManager.Instance.GetFunction("112").RightType == RightType.None))
                        {
                            returnedValue = RightType.None;
                        }

                        break;

                    case Common.Supply.SupplyCategories.Waterway:
                        if (FunctionManager.Instance.GetFunction("44") == null ||
                            FunctionManager.Instance.GetFunction("44").RightType == RightType.None)
                        {
                            returnedValue = RightType.None;
                        }

                        break;

                    case Common.Supply.SupplyCategories.Robot:
                        if ((FunctionManager.Instance.GetFunction("45") == null ||
                            FunctionManager.Instance.GetFunction("45").RightType == RightType.None)
                            && (FunctionManager.Instance.GetFunction("43") == null ||
                            FunctionManager.Instance.GetFunction("43").RightType == RightType.None))
                        {
                            returnedValue = RightType.None;
                        }

                        break;

                    case Common.Supply.SupplyCategories.Substrate:
                        break;
                }

                if (returnedValue == RightType.None)
                {
                    this.IsSelected = false;
                }

                return returnedValue;
            }
        }

        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityInstanceProperty<LookupSupplyCategory, LookupSupplyCategoryView> LookupSupplyCategoryViewInstance = new EntityInstanceProperty<LookupSupplyCategory, LookupSupplyCategoryView>();

        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityValueProperty<LookupSupplyCategory, LookupSupplyCategoryView, int?> IdProperty = new EntityValueProperty<LookupSupplyCategory, LookupSupplyCategoryView, int?>("Id");

        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityValueProperty<LookupSupplyCategory, LookupSupplyCategoryView, string> NameProperty = new EntityValueProperty<LookupSupplyCategory, LookupSupplyCategoryView, string>("Name");

        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityListProperty<LookupSupplyCategory, LookupSupplyCategoryView, LookupSupplyKind, LookupSupplyKindView> SupplyKindsProperty = new EntityListProperty<LookupSupplyCategory, LookupSupplyCategoryView, LookupSupplyKind, LookupSupplyKindView>("SupplyKinds");

        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public int? Id
        {
            get
            {
                return this.GetValue(IdProperty);
            }

            set
            {
                this.SetValue(IdProperty, value);
            }
        }

        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public string Name
        {
            get
            {
                return this.GetValue(NameProperty);
            }

            set
            {
                this.SetValue(NameProperty, value);
            }
        }

        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public ListView<LookupSupplyKindView> SupplyKinds
        {
            get { return this.GetValue(SupplyKindsProperty); }
        }
    }
}
