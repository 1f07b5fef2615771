/*
 * Holds the objective yield calculator form, with extension helpers, a corrections menu button and
 * two plain data classes. When the form receives a ParamObjectiveYieldCalculator through
 * PrepareParamChanged, it passes it to its module's LoadData. On Loaded it adds a realized-yields
 * header over six yield columns and builds the title from the module's harvest year. Apply calls
 * the module's UpdateReturnValues. Cell styles built in the constructor strike through a yield
 * column when the module's MinYieldToStrokethrough or MaxYieldToStrokethrough names that column's
 * suffix.
 */
#region Namespace

using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;

using Lanlavik.PV.Common.Economic;
using Lanlavik.PV.Core.UIEntityForm;
using Lanlavik.Windows.Data;
using Lanlavik.Windows.Rights;

#endregion

namespace Lanlavik.PV.Core.Parcels.Plot
{

    #region Class PlotSynthesisModule

    public partial class PlotSynthesisModule :
        UIItemModule<Lanlavik.PV.Common.Parcels.Plot.Synthesis.Cockpit, Lanlavik.PV.Core.Parcels.Plot.Synthesis.CockpitView>
        , UIEntityForm.IPVModule
        , Map.UIMapForm.IMapModule
        , ComponentModel.IObjectProviderOwner
        , ComponentModel.IObjectProvider
        , ComponentModel.IHandlersRepository
        , Map.UIMapForm.IDistanceProvider
        , Map.UIMapForm.ISurfaceProvider
        , IBusinessModule
    {
    }

    #endregion

    #region static class Extensions

    /// <summary>
    /// Sum and Where helpers written directly against CropEconomicItemView sequences and ListView
    /// collections.
    /// </summary>
    public static class Extensions
    {

        #region Methods

        /// <summary>
        /// A sum operator for the CropEconomicItemView collection.
        /// </summary>
        /// <param name="col">The items.</param>
        /// <param name="selector">The selector.</param>
        /// <returns>The results of summing.</returns>
        public static decimal Sum(this IEnumerable<Core.Parcels.Plot.Synthesis.CropEconomicItemView> col, Func<Core.Parcels.Plot.Synthesis.CropEconomicItemView, decimal?> selector)
        {
            // An empty collection returns 0.
            decimal result = 0;
            foreach (var item in col)
            {
                // Each selected value must be non-null, because Value on a null decimal? throws
                // InvalidOperationException.
                result += selector(item).Value;
            }
            return result;
        }

        /// <summary>
        /// A Where operator for the CropEconomicItemView collection.
        /// </summary>
        /// <param name="col">The items.</param>
        /// <param name="selector">The selector.</param>
        /// <returns>The results of filtering.</returns>
        public static IEnumerable<Core.Parcels.Plot.Synthesis.CropEconomicItemView> Where(this ListView<Core.Parcels.Plot.Synthesis.CropEconomicItemView> col, Func<Core.Parcels.Plot.Synthesis.CropEconomicItemView, bool> selector)
        {
            // The filter runs once, when this method is called, and copies matches into a new
            // list. Later changes to the ListView are not reflected in the result.
            IList<Core.Parcels.Plot.Synthesis.CropEconomicItemView> result = new List<Core.Parcels.Plot.Synthesis.CropEconomicItemView>();
            foreach (var item in col)
            {
                if (selector(item))
                {
                    result.Add(item);
                }
            }
            return result;
        }
        #endregion
    }

    #endregion

    /// <summary>
    /// Represents the corrections menu button.
    /// </summary>
    public partial class PlotCorrectionsButton : Lanlavik.Windows.UIControl
    {
    #region Construtors

        /// <summary>
        /// Constructor
        /// </summary>
        public PlotCorrectionsButton()
        {
            this.InitializeComponent();
            // The menu's right check runs again on every visibility change, not only at
            // construction.
            this.IsVisibleChanged += new DependencyPropertyChangedEventHandler(PlotCorrectionsButton_IsVisibleChanged);
        }

    #endregion

    #region Events (Handlers)

        void PlotCorrectionsButton_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // The menu item is shown when the right level of the looked-up function, cast to int,
            // is 1 or more. Otherwise it is collapsed and takes no layout space.
            this.xPlotIsletExtensionMenu.Visibility = (int)FunctionManager.Instance.GetFunction("24").RightType >= 1 ? Visibility.Visible : Visibility.Collapsed;
        }

    #endregion
    }

    /// <summary>
    /// Represents the objective yield calculator.
    /// </summary>
    public partial class ObjectiveYieldCalculatorForm : Progiciel.Windows.UIForm
    {
    #region Properties

        private void InitializeModule()
        {
            // Stored through the Module setter, so the instance ends up in base.InternalModule.
            Module = new ObjectiveYieldCalculatorModule();
        }

        /// <summary>
        /// Gets or sets the associated module.
        /// </summary>
        public new ObjectiveYieldCalculatorModule Module
        {
            get
            {
                // If InternalModule holds any other type, this cast throws InvalidCastException.
                return (ObjectiveYieldCalculatorModule)base.InternalModule;
            }
            set
            {
                base.InternalModule = value;
            }
        }
    #endregion

    #region Constructors

        /// <summary>
        /// Constructor
        /// </summary>
        public ObjectiveYieldCalculatorForm()
        {
            this.InitializeComponent();
            // This must run after InitializeComponent, because it walks the xYields columns that
            // InitializeComponent creates.
            this.InitializeExtendedDataGridColumnStyle();
            this.InitializeModule();
            this.Loaded += new RoutedEventHandler(ObjectiveYieldCalculatorForm_Loaded);
            this.PrepareParamChanged += new EventHandler<Lanlavik.Windows.ParamChangeEventArgs>(ObjectiveYieldCalculatorForm_PrepareParamChanged);
            this.DialogButtonClick += new Lanlavik.Windows.Host.DialogHostButtonClickEventHandler(ObjectiveYieldCalculatorForm_DialogButtonClick);
        }

    #endregion

    #region Event Handlers

        private void ObjectiveYieldCalculatorForm_PrepareParamChanged(object sender, Lanlavik.Windows.ParamChangeEventArgs e)
        {
            // If Param is not a ParamObjectiveYieldCalculator, the as cast yields null, and that
            // null is still passed to LoadData.
            ParamObjectiveYieldCalculator parameter = e.Param as ParamObjectiveYieldCalculator;

            Module.LoadData(parameter);
        }

        private void ObjectiveYieldCalculatorForm_Loaded(object sender, RoutedEventArgs e)
        {
            Lanlavik.Windows.Controls.ExtendedDataGridColumnGroup yieldGroup = new Lanlavik.Windows.Controls.ExtendedDataGridColumnGroup();

            yieldGroup.Header = ApplicationResources.Instance.GetString("Core.Parcels.Plot.ObjectiveYieldCalculatorForm.RealizedYields");
            // These names must match the column names declared for xYields, or the group will not
            // cover those columns.
            yieldGroup.ColumnNames = "xYieldMinusOneColumn, xYieldMinusTwoColumn, xYieldMinusThreeColumn, xYieldMinusFourColumn, xYieldMinusFiveColumn, xYieldMinusSixColumn";

            this.xYields.ColumnGroups.Add(yieldGroup);

            // The harvest year is read from the module when the form loads, and is used as the
            // format argument of the localized title.
            this.Title = ApplicationResources.Instance.GetString("Core.Parcels.Plot.ObjectiveYieldCalculatorForm.FormTitle", new object[]
			{
				Module.CurrentHarvestYear
			});
        }

        private void ObjectiveYieldCalculatorForm_DialogButtonClick(object sender, Lanlavik.Windows.Host.DialogHostButtonClickEventArgs e)
        {
            // Only Apply writes results back to the module. Any other dialog action leaves the
            // return values unchanged.
            if (e.Action == Lanlavik.Windows.Host.DialogHostFlags.Apply)
            {
                Module.UpdateReturnValues();
            }
        }

    #endregion

    #region Instance Methods

        private void InitializeExtendedDataGridColumnStyle()
        {
            // The foreach casts every column to ExtendedDataGridTextColumn, so a column of any
            // other type throws InvalidCastException.
            foreach (Lanlavik.Windows.Controls.ExtendedDataGridTextColumn column in this.xYields.Columns)
            {
                Style style = new Style(typeof(TextBlock));
                Setter setter = new Setter(TextBlock.TextDecorationsProperty, TextDecorations.Strikethrough);
                // The fixed prefix and suffix are stripped from the column name, for example
                // "xYieldMinusOneColumn" becomes "MinusOne".
                string yieldMinusField = column.Name.Replace("xYield", "").Replace("Column", "");

                // The trigger fires when the bound module value equals this column's suffix. The
                // binding path is resolved against the cell element's data context.
                DataTrigger minYieldTrigger = new DataTrigger()
                {
                    Value = yieldMinusField,
                    Binding = new Binding("Module.MinYieldToStrokethrough")
                };

                DataTrigger maxYieldTrigger = new DataTrigger()
                {
                    Value = yieldMinusField,
                    Binding = new Binding("Module.MaxYieldToStrokethrough")
                };

                // Both triggers share one setter, so a match on either the minimum or the maximum
                // strikes the text through.
                minYieldTrigger.Setters.Add(setter);
                maxYieldTrigger.Setters.Add(setter);

                style.Triggers.Add(minYieldTrigger);
                style.Triggers.Add(maxYieldTrigger);

                // ElementStyle applies to the TextBlock that displays the cell, so strikethrough
                // shows outside edit mode.
                column.ElementStyle = style;
            }
        }

    #endregion
    }

    /// <summary>
    /// Represents the parameter passed to the objective yield calculator.
    /// </summary>
    public class ParamObjectiveYieldCalculator
    {
    #region Properties

        /// <summary>
        /// Sets selection mode.
        /// </summary>
        public SelectionMode SelectionMode
        {
            set;
            get;
        }

        /// <summary>
        /// Sets farm ids.
        /// </summary>
        public HashSet<Guid> FarmIds
        {
            // The set of farm ids is a HashSet, so adding the same id twice keeps one entry.
            set; get;
        }

        /// <summary>
        /// Gets or sets the interesting harvest year id.
        /// </summary>
        public Guid CurrentHarvestYearId
        {
            set; get;
        }

        /// <summary>
        /// Gets or sets the crop id.
        /// </summary>
        public Guid? CropId
        {
            // Nullable, so a parameter can leave the crop unset.
            set; get;
        }

        /// <summary>
        /// Gets or sets the id of the unit in which the yield is expressed.
        /// </summary>
        public Guid YieldUnitId
        {
            set; get;
        }

        /// <summary>
        /// Gets or sets the current plot yield history.
        /// </summary>
        public Lanlavik.PV.Common.Parcels.Plot.PlotYieldHistory PlotYieldHistory
        {
            set; get;
        }

        /// <summary>
        /// Gets or sets the objective yield.
        /// </summary>
        public decimal? ObjectiveYield
        {
            // Nullable, so a missing objective yield stays distinct from a yield of zero.
            set; get;
        }
    #endregion
    }

    /// <summary>
    /// Represents a calculated economic performance colors and names.
    /// </summary>
    public class CalculatedEconomicKindColorName
    {
    #region Xml serializable Properties

        /// <summary>
        /// Gets or sets the calculated economic kind.
        /// </summary>
        public CalculatedEconomicKind Kind
        {
            // Each instance pairs one calculated economic kind with a display color and name.
            get; set;
        }

        /// <summary>
        /// Gets or sets the color.
        /// </summary>
        public string Color
        {
            // The color is kept as a string, and nothing in this class checks its format.
            get; set;
        }

        /// <summary>
        /// Gets or sets the name.
        /// </summary>
        public string Name
        {
            get; set;
        }
    #endregion
    }
}
