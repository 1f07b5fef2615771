namespace Lanlavik.PV.Core.Map.Config.ConfigMap.ConfigMap
{
    public class
        MapCategoryView : Lanlavik.Windows.Data.EntityViewBase<Lanlavik.PV.Common.Map.Config.MapCategory>
    {
        public string Name
        {
            get
            {
                var sheetCategoryLookup = this.Module.InstanceFor(LookupSheetCategoryDataProvider.Description)
                    .GetEntity(this.SheetCategoryId);

                return sheetCategoryLookup != null
                    ? sheetCategoryLookup.Name
                    : "Catégorie sans nom";
            }
        }

        public object SheetCategoryImage
        {
            get
            {
                return (System.Windows.Media.ImageSource)Lanlavik.Progiciel.Windows.Application.Current.FindResource("IconeDossier");
            }
        }

        [Lanlavik.Data.DependOnAttribute("MapCategorySheets[AnyItems].MapSheetSettings.IsVisible")]
        public bool? IsAllSheetsVisible
        {
            get
            {
                var isChoicePos = true;
                var isChoiceNeg = true;
                foreach (var View in this.MapCategorySheets)
                {
                    if (View.MapSheetSettings.IsVisible.Value)
                    {
                        isChoiceNeg = false;
                    }
                    else
                    {
                        isChoicePos = false;
                    }
                }

                if (isChoicePos)
                    return true;
                if (isChoiceNeg)
                    return false;
                return null;
            }

            set
            {
                var newVal = value;
                var oldVal = this.IsAllSheetsVisible;
                if (oldVal == null)
                    newVal = true;

                foreach (var View in this.MapCategorySheets)
                {
                    oldVal = View.MapSheetSettings.IsVisible;
                    if (oldVal != newVal)
                    {
                        View.MapSheetSettings.BeginEdit();
                        View.MapSheetSettings.IsVisible = newVal;
                        View.MapSheetSettings.EndEdit();
                    }
                }
            }
        }

        public Lanlavik.Rights.RightType CategoryOverrideRightType
        {
            get
            {
                if (this.MapCategorySheets.Count < 1)
                    return Lanlavik.Rights.RightType.Denied;

                return Lanlavik.Rights.RightType.Overridable;
            }
        }

        public int UpdateCount
        {
            get
            {
                return this.GetValue<int>(UpdateCountProperty);
            }

            set
            {
                this.SetValue<int>(UpdateCountProperty, value);
            }
        }

        public static readonly
        Lanlavik.Windows.Data.Internal.ViewBase<Lanlavik.PV.Common.Map.Config.MapCategory
                >.ViewValueProperty<PV.Core.Map.Config.ConfigMap.ConfigMap.MapCategoryView, int> UpdateCountProperty =
            new Lanlavik.Windows.Data.Internal.ViewBase
                    <Lanlavik.PV.Common.Map.Config.MapCategory
                    >.ViewValueProperty
                    <PV.Core.Map.Config.ConfigMap.ConfigMap.MapCategoryView, int
                    >(
                nameof(UpdateCount),
                Lanlavik.Windows.Data.PropertyDescription.ViewPropertyOptions.Virtual);

        [System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator",
            "12.34.0.0")]
        public static readonly
            Lanlavik.Windows.Data.PropertyDescription.EntityInstanceProperty<Lanlavik.PV.Common.Map.Config.MapCategory,
                Lanlavik.PV.Core.Map.Config.ConfigMap.ConfigMap.MapCategoryView> MapCategoryViewInstance = new
                Lanlavik.Windows.Data.PropertyDescription.EntityInstanceProperty<
                    Lanlavik.PV.Common.Map.Config.MapCategory,
                    Lanlavik.PV.Core.Map.Config.ConfigMap.ConfigMap.MapCategoryView>();

        [System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator",
            "12.34.0.0")]
        public static readonly
            Lanlavik.Windows.Data.PropertyDescription.EntityValueProperty<Lanlavik.PV.Common.Map.Config.MapCategory,
                Lanlavik.PV.Core.Map.Config.ConfigMap.ConfigMap.MapCategoryView, global::System.Guid> IdProperty = new
                Lanlavik.Windows.Data.PropertyDescription.EntityValueProperty<
                    Lanlavik.PV.Common.Map.Config.MapCategory,
                    Lanlavik.PV.Core.Map.Config.ConfigMap.ConfigMap.MapCategoryView, global::System.Guid>("Id");

        [System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator",
            "12.34.0.0")]
        public global::System.Guid Id
        {
            get
            {
                return this.GetValue<global::System.Guid>(IdProperty);
            }

            set
            {
                this.SetValue<global::System.Guid>(IdProperty, value);
            }
        }

        [System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator",
            "12.34.0.0")]
        public static readonly
            Lanlavik.Windows.Data.PropertyDescription.EntityValueProperty<Lanlavik.PV.Common.Map.Config.MapCategory,
                Lanlavik.PV.Core.Map.Config.ConfigMap.ConfigMap.MapCategoryView,
                global::System.Nullable<bool>> IsExpandedProperty = new
                Lanlavik.Windows.Data.PropertyDescription.EntityValueProperty<
                    Lanlavik.PV.Common.Map.Config.MapCategory,
                    Lanlavik.PV.Core.Map.Config.ConfigMap.ConfigMap.MapCategoryView,
                    global::System.Nullable<bool>>("IsExpanded");

        [System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator",
            "12.34.0.0")]
        public global::System.Nullable<bool> IsExpanded
        {
            get
            {
                return this.GetValue<global::System.Nullable<bool>>(IsExpandedProperty);
            }

            set
            {
                this.SetValue<global::System.Nullable<bool>>(IsExpandedProperty, value);
            }
        }

        [System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator",
            "12.34.0.0")]
        public static readonly
            Lanlavik.Windows.Data.PropertyDescription.EntityValueProperty<Lanlavik.PV.Common.Map.Config.MapCategory,
                Lanlavik.PV.Core.Map.Config.ConfigMap.ConfigMap.MapCategoryView,
                global::System.Nullable<bool>> IsVisibleProperty = new
                Lanlavik.Windows.Data.PropertyDescription.EntityValueProperty<
                    Lanlavik.PV.Common.Map.Config.MapCategory,
                    Lanlavik.PV.Core.Map.Config.ConfigMap.ConfigMap.MapCategoryView,
                    global::System.Nullable<bool>>("IsVisible");

        [System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator",
            "12.34.0.0")]
        public global::System.Nullable<bool> IsVisible
        {
            get
            {
                return this.GetValue<global::System.Nullable<bool>>(IsVisibleProperty);
            }

            set
            {
                this.SetValue<global::System.Nullable<bool>>(IsVisibleProperty, value);
            }
        }

        [System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator",
            "12.34.0.0")]
        public static readonly
            Lanlavik.Windows.Data.PropertyDescription.EntityValueProperty<Lanlavik.PV.Common.Map.Config.MapCategory,
                Lanlavik.PV.Core.Map.Config.ConfigMap.ConfigMap.MapCategoryView,
                global::System.Guid> SheetCategoryIdProperty = new
                Lanlavik.Windows.Data.PropertyDescription.EntityValueProperty<
                    Lanlavik.PV.Common.Map.Config.MapCategory,
                    Lanlavik.PV.Core.Map.Config.ConfigMap.ConfigMap.MapCategoryView,
                    global::System.Guid>("SheetCategoryId");

        [System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator",
            "12.34.0.0")]
        public global::System.Guid SheetCategoryId
        {
            get
            {
                return this.GetValue<global::System.Guid>(SheetCategoryIdProperty);
            }

            set
            {
                this.SetValue<global::System.Guid>(SheetCategoryIdProperty, value);
            }
        }

        [System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator",
            "12.34.0.0")]
        public static readonly
            Lanlavik.Windows.Data.PropertyDescription.EntityListProperty<Lanlavik.PV.Common.Map.Config.MapCategory,
                Lanlavik.PV.Core.Map.Config.ConfigMap.ConfigMap.MapCategoryView, Lanlavik.PV.Common.Map.Config.MapCategorySheet,
                Lanlavik.PV.Core.Map.Config.ConfigMap.ConfigMap.MapCategorySheetView> MapCategorySheetsProperty = new
                Lanlavik.Windows.Data.PropertyDescription.EntityListProperty<
                    Lanlavik.PV.Common.Map.Config.MapCategory,
                    Lanlavik.PV.Core.Map.Config.ConfigMap.ConfigMap.MapCategoryView,
                    Lanlavik.PV.Common.Map.Config.MapCategorySheet,
                    Lanlavik.PV.Core.Map.Config.ConfigMap.ConfigMap.MapCategorySheetView>("MapCategorySheets");

        [System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator",
            "12.34.0.0")]
        public Lanlavik.Windows.Data.ListView<Lanlavik.PV.Core.Map.Config.ConfigMap.ConfigMap.MapCategorySheetView>
            MapCategorySheets
        {
            get
            {
                return this
                    .GetValue
                    <Lanlavik.Windows.Data.ListView<Lanlavik.PV.Core.Map.Config.ConfigMap.ConfigMap.MapCategorySheetView>>(
                        MapCategorySheetsProperty);
            }
        }

        [System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator",
            "12.34.0.0")]
        public static readonly
            Lanlavik.Windows.Data.PropertyDescription.EntityValueProperty<Lanlavik.PV.Common.Map.Config.MapCategory,
                Lanlavik.PV.Core.Map.Config.ConfigMap.ConfigMap.MapCategoryView,
                global::System.Nullable<int>> OrderProperty = new
                Lanlavik.Windows.Data.PropertyDescription.EntityValueProperty<
                    Lanlavik.PV.Common.Map.Config.MapCategory,
                    Lanlavik.PV.Core.Map.Config.ConfigMap.ConfigMap.MapCategoryView,
                    global::System.Nullable<int>>("Order");

        [System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator",
            "12.34.0.0")]
        public global::System.Nullable<int> Order
        {
            get
            {
                return this.GetValue<global::System.Nullable<int>>(OrderProperty);
            }

            set
            {
                this.SetValue<global::System.Nullable<int>>(OrderProperty, value);
            }
        }

        [System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator",
            "12.34.0.0")]
        public static readonly
            Lanlavik.Windows.Data.PropertyDescription.EntityValueProperty<Lanlavik.PV.Common.Map.Config.MapCategory,
                Lanlavik.PV.Core.Map.Config.ConfigMap.ConfigMap.MapCategoryView,
                global::System.Nullable<bool>> IsMovableProperty = new
                Lanlavik.Windows.Data.PropertyDescription.EntityValueProperty<
                    Lanlavik.PV.Common.Map.Config.MapCategory,
                    Lanlavik.PV.Core.Map.Config.ConfigMap.ConfigMap.MapCategoryView,
                    global::System.Nullable<bool>>("IsMovable");

        [System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator",
            "12.34.0.0")]
        public global::System.Nullable<bool> IsMovable
        {
            get
            {
                return this.GetValue<global::System.Nullable<bool>>(IsMovableProperty);
            }

            set
            {
                this.SetValue<global::System.Nullable<bool>>(IsMovableProperty, value);
            }
        }
    }
}
