namespace Lanlavik.PV.Core.Map.Config.ConfigMap.ConfigMap
{
    using Lanlavik.Data;
    using Lanlavik.PV.Common;
    using Lanlavik.PV.Common.Map;
    using Lanlavik.PV.Common.Map.Labels;
    using Lanlavik.PV.Core.Map.Representation.ConfigTheme;
    using Lanlavik.Windows.Data;
    using Lanlavik.Windows.Data.PropertyDescription;
    using System.ComponentModel;

    public class MapSheetSettingsView : EntityViewBase<Lanlavik.PV.Common.Map.Config.MapSheetSettings>
    {
        #region Property descriptions

        /// <summary>
        /// Describes both the type (instance property) and the instance of the <see cref="MapSheetSettingsView" /> entity view.
        /// </summary>
        [System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityInstanceProperty<Lanlavik.PV.Common.Map.Config.MapSheetSettings, MapSheetSettingsView> MapSheetSettingsViewInstance =
            new EntityInstanceProperty<Lanlavik.PV.Common.Map.Config.MapSheetSettings, MapSheetSettingsView>();

        /// <summary>
        /// Describes the entity value property <see cref="Id" />.
        /// </summary>
        [System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityValueProperty<Lanlavik.PV.Common.Map.Config.MapSheetSettings, MapSheetSettingsView, System.Guid> IdProperty =
            new EntityValueProperty<Lanlavik.PV.Common.Map.Config.MapSheetSettings, MapSheetSettingsView, System.Guid>("Id");

        /// <summary>
        /// Describes the entity value property <see cref="MapCategorySheetId" />.
        /// </summary>
        [System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityValueProperty<Lanlavik.PV.Common.Map.Config.MapSheetSettings, MapSheetSettingsView, System.Guid> MapCategorySheetIdProperty =
            new EntityValueProperty<Lanlavik.PV.Common.Map.Config.MapSheetSettings, MapSheetSettingsView, System.Guid>("MapCategorySheetId");

        /// <summary>
        /// Describes the entity value property <see cref="IsVisible" />.
        /// </summary>
        [System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityValueProperty<Lanlavik.PV.Common.Map.Config.MapSheetSettings, MapSheetSettingsView, System.Nullable<bool>> IsVisibleProperty =
            new EntityValueProperty<Lanlavik.PV.Common.Map.Config.MapSheetSettings, MapSheetSettingsView, System.Nullable<bool>>("IsVisible");

        /// <summary>
        /// Describes the entity value property <see cref="IsActivated" />.
        /// </summary>
        [System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityValueProperty<Lanlavik.PV.Common.Map.Config.MapSheetSettings, MapSheetSettingsView, System.Nullable<bool>> IsActivatedProperty =
            new EntityValueProperty<Lanlavik.PV.Common.Map.Config.MapSheetSettings, MapSheetSettingsView, System.Nullable<bool>>("IsActivated");

        /// <summary>
        /// Describes the entity value property <see cref="AspectDisplayKind" />.
        /// </summary>
        [System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityValueProperty<Lanlavik.PV.Common.Map.Config.MapSheetSettings, MapSheetSettingsView, Lanlavik.PV.Common.Map.AspectDisplayKind> AspectDisplayKindProperty =
            new EntityValueProperty<Lanlavik.PV.Common.Map.Config.MapSheetSettings, MapSheetSettingsView, Lanlavik.PV.Common.Map.AspectDisplayKind>("AspectDisplayKind");

        /// <summary>
        /// Describes the entity value property <see cref="ThemeVariableId" />.
        /// </summary>
        [System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityValueProperty<Lanlavik.PV.Common.Map.Config.MapSheetSettings, MapSheetSettingsView, System.Guid> ThemeVariableIdProperty =
            new EntityValueProperty<Lanlavik.PV.Common.Map.Config.MapSheetSettings, MapSheetSettingsView, System.Guid>("ThemeVariableId");

        /// <summary>
        /// Describes the entity value property <see cref="SortVariable" />.
        /// </summary>
        [System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityValueProperty<Lanlavik.PV.Common.Map.Config.MapSheetSettings, MapSheetSettingsView, string> SortVariableProperty =
            new EntityValueProperty<Lanlavik.PV.Common.Map.Config.MapSheetSettings, MapSheetSettingsView, string>("SortVariable");

        /// <summary>
        /// Describes the entity value property <see cref="SortDirection" />.
        /// </summary>
        [System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityValueProperty<Lanlavik.PV.Common.Map.Config.MapSheetSettings, MapSheetSettingsView, System.ComponentModel.ListSortDirection> SortDirectionProperty =
            new EntityValueProperty<Lanlavik.PV.Common.Map.Config.MapSheetSettings, MapSheetSettingsView, System.ComponentModel.ListSortDirection>("SortDirection");

        /// <summary>
        /// Describes the entity value property <see cref="SurfaceWidth" />.
        /// </summary>
        [System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityValueProperty<Lanlavik.PV.Common.Map.Config.MapSheetSettings, MapSheetSettingsView, System.Nullable<double>> SurfaceWidthProperty =
            new EntityValueProperty<Lanlavik.PV.Common.Map.Config.MapSheetSettings, MapSheetSettingsView, System.Nullable<double>>("SurfaceWidth");

        /// <summary>
        /// Describes the entity value property <see cref="Opacity" />.
        /// </summary>
        [System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityValueProperty<Lanlavik.PV.Common.Map.Config.MapSheetSettings, MapSheetSettingsView, System.Nullable<double>> OpacityProperty =
            new EntityValueProperty<Lanlavik.PV.Common.Map.Config.MapSheetSettings, MapSheetSettingsView, System.Nullable<double>>("Opacity");

        /// <summary>
        /// Describes the entity value property <see cref="ThemeVariableCode" />.
        /// </summary>
        [System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityValueProperty<Lanlavik.PV.Common.Map.Config.MapSheetSettings, MapSheetSettingsView, string> ThemeVariableCodeProperty =
            new EntityValueProperty<Lanlavik.PV.Common.Map.Config.MapSheetSettings, MapSheetSettingsView, string>("ThemeVariableCode");

        /// <summary>
        /// Describes the entity reference property <see cref="LabelAspect" />.
        /// </summary>
        [System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityReferenceProperty<Lanlavik.PV.Common.Map.Config.MapSheetSettings, MapSheetSettingsView, Lanlavik.PV.Common.Map.Labels.LabelAspect, LabelAspectView> LabelAspectProperty =
            new EntityReferenceProperty<Lanlavik.PV.Common.Map.Config.MapSheetSettings, MapSheetSettingsView, Lanlavik.PV.Common.Map.Labels.LabelAspect, LabelAspectView>("LabelAspect");

        /// <summary>
        /// Describes the entity value property <see cref="IsGraphEnable" />.
        /// </summary>
        [System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityValueProperty<Lanlavik.PV.Common.Map.Config.MapSheetSettings, MapSheetSettingsView, System.Nullable<bool>> IsGraphEnableProperty =
            new EntityValueProperty<Lanlavik.PV.Common.Map.Config.MapSheetSettings, MapSheetSettingsView, System.Nullable<bool>>("IsGraphEnable");

        /// <summary>
        /// Describes the entity list property <see cref="LegendGraphSettings" />.
        /// </summary>
        [System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityListProperty<Lanlavik.PV.Common.Map.Config.MapSheetSettings, MapSheetSettingsView, Lanlavik.PV.Common.Map.Config.LegendChart, LegendChartView> LegendGraphSettingsProperty =
            new EntityListProperty<Lanlavik.PV.Common.Map.Config.MapSheetSettings, MapSheetSettingsView, Lanlavik.PV.Common.Map.Config.LegendChart, LegendChartView>("LegendGraphSettings");

        #endregion

        static MapSheetSettingsView()
        {
            MapSheetSettingsView.OpacityProperty.Changing += new System.EventHandler<UpdatablePropertyChangingEventArgs<Lanlavik.PV.Common.Map.Config.MapSheetSettings, MapSheetSettingsView, System.Nullable<double>>>(OpacityProperty_Changing);
        }

        private static void OpacityProperty_Changing(object sender, UpdatablePropertyChangingEventArgs<Lanlavik.PV.Common.Map.Config.MapSheetSettings, MapSheetSettingsView, System.Nullable<double>> e)
        {
            if (e.ProposedValue.HasValue)
            {
                ConsistencyRule.CheckNumberRange(
                    ((decimal)e.ProposedValue.Value) * 100,
                    0,
                    100,
                    e.EntityView,
                    nameof(Opacity),
                    e.BusinessResult,
                    BusinessViolationLevel.Error);

                if (e.BusinessResult.HasViolations())
                {
                    e.CancelValue = true;
                }
            }
        }

        /// <summary>
        ///Checker if the Aspect color is fill
        /// </summary>
        [DependOn(nameof(AspectDisplayKind))]
        public bool IsFilled
        {
            get
            {
                return AspectDisplayKind == AspectDisplayKind.Filled;
            }
            set
            {
                if (value)
                    AspectDisplayKind = AspectDisplayKind.Filled;
                else
                    AspectDisplayKind = AspectDisplayKind.Hollow;
            }
        }

        #region Generated code

        /// <summary>
        /// Gets or sets the value of the entity value property <see cref="Id" />.
        /// </summary>
        [System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public System.Guid Id
        {
            get
            {
                return GetValue(MapSheetSettingsView.IdProperty);
            }
            set
            {
                SetValue(MapSheetSettingsView.IdProperty, value);
            }
        }

        /// <summary>
        /// Gets or sets the value of the entity value property <see cref="MapCategorySheetId" />.
        /// </summary>
        [System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public System.Guid MapCategorySheetId
        {
            get
            {
                return GetValue(MapSheetSettingsView.MapCategorySheetIdProperty);
            }
            set
            {
                SetValue(MapSheetSettingsView.MapCategorySheetIdProperty, value);
            }
        }

        /// <summary>
        /// Gets or sets the value of the entity value property <see cref="IsVisible" />.
        /// </summary>
        [System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public System.Nullable<bool> IsVisible
        {
            get
            {
                return GetValue(MapSheetSettingsView.IsVisibleProperty);
            }
            set
            {
                SetValue(MapSheetSettingsView.IsVisibleProperty, value);
            }
        }

        /// <summary>
        /// Gets or sets the value of the entity value property <see cref="IsActivated" />.
        /// </summary>
        [System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public System.Nullable<bool> IsActivated
        {
            get
            {
                return GetValue(MapSheetSettingsView.IsActivatedProperty);
            }
            set
            {
                SetValue(MapSheetSettingsView.IsActivatedProperty, value);
            }
        }

        /// <summary>
        /// Gets or sets the value of the entity value property <see cref="AspectDisplayKind" />.
        /// </summary>
        [System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public Lanlavik.PV.Common.Map.AspectDisplayKind AspectDisplayKind
        {
            get
            {
                return GetValue(MapSheetSettingsView.AspectDisplayKindProperty);
            }
            set
            {
                SetValue(MapSheetSettingsView.AspectDisplayKindProperty, value);
            }
        }

        /// <summary>
        /// Gets or sets the value of the entity value property <see cref="ThemeVariableId" />.
        /// </summary>
        [System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public System.Guid ThemeVariableId
        {
            get
            {
                return GetValue(MapSheetSettingsView.ThemeVariableIdProperty);
            }
            set
            {
                SetValue(MapSheetSettingsView.ThemeVariableIdProperty, value);
            }
        }

        /// <summary>
        /// Gets or sets the value of the entity value property <see cref="SortVariable" />.
        /// </summary>
        [System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public string SortVariable
        {
            get
            {
                return GetValue(MapSheetSettingsView.SortVariableProperty);
            }
            set
            {
                SetValue(MapSheetSettingsView.SortVariableProperty, value);
            }
        }

        /// <summary>
        /// Gets or sets the value of the entity value property <see cref="SortDirection" />.
        /// </summary>
        [System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public System.ComponentModel.ListSortDirection SortDirection
        {
            get
            {
                return GetValue(MapSheetSettingsView.SortDirectionProperty);
            }
            set
            {
                SetValue(MapSheetSettingsView.SortDirectionProperty, value);
            }
        }

        /// <summary>
        /// Gets or sets the value of the entity value property <see cref="SurfaceWidth" />.
        /// </summary>
        [System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public System.Nullable<double> SurfaceWidth
        {
            get
            {
                return GetValue(MapSheetSettingsView.SurfaceWidthProperty);
            }
            set
            {
                SetValue(MapSheetSettingsView.SurfaceWidthProperty, value);
            }
        }

        /// <summary>
        /// Gets or sets the value of the entity value property <see cref="Opacity" />.
        /// </summary>
        [System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public System.Nullable<double> Opacity
        {
            get
            {
                return GetValue(MapSheetSettingsView.OpacityProperty);
            }
            set
            {
                SetValue(MapSheetSettingsView.OpacityProperty, value);
            }
        }

        /// <summary>
        /// Gets or sets the value of the entity value property <see cref="ThemeVariableCode" />.
        /// </summary>
        [System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public string ThemeVariableCode
        {
            get
            {
                return GetValue(MapSheetSettingsView.ThemeVariableCodeProperty);
            }
            set
            {
                SetValue(MapSheetSettingsView.ThemeVariableCodeProperty, value);
            }
        }

        /// <summary>
        /// Gets the value of the entity reference property <see cref="LabelAspect" />.
        /// </summary>
        [System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public Lanlavik.PV.Core.Map.Representation.ConfigTheme.LabelAspectView LabelAspect
        {
            get
            {
                return GetValue(MapSheetSettingsView.LabelAspectProperty);
            }
        }

        /// <summary>
        /// Gets or sets the value of the entity value property <see cref="IsGraphEnable" />.
        /// </summary>
        [System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public System.Nullable<bool> IsGraphEnable
        {
            get
            {
                return GetValue(MapSheetSettingsView.IsGraphEnableProperty);
            }
            set
            {
                SetValue(MapSheetSettingsView.IsGraphEnableProperty, value);
            }
        }

        /// <summary>
        /// Gets the value of the entity list property <see cref="LegendGraphSettings" />.
        /// </summary>
        [System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public ListView<Lanlavik.PV.Core.Map.Config.ConfigMap.ConfigMap.LegendChartView> LegendGraphSettings
        {
            get
            {
                return GetValue(MapSheetSettingsView.LegendGraphSettingsProperty);
            }
        }
        #endregion
    }
}
