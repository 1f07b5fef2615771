using System.CodeDom.Compiler;
using Lanlavik.Data;
using Lanlavik.PV.Common.Fertilizing;
using Lanlavik.Windows.Data.Internal;
using Lanlavik.Windows.Data.PropertyDescription;
using Lanlavik.Windows.Input;

namespace Lanlavik.PV.Core.Fertilizing.InputFerti
{
    /// <summary>
    /// Designer-generated class. Don't edit, never. EVER.
    /// </summary>
    public partial class FertiPlotPluvioView
    {
        #region Instance of FertiPlotPluvioView
        /// <summary>
        /// Allows the use of FertiPlotPluvioViewInstance in the databinding to point on the current instance of FertiPlotPluvioView.
        /// </summary>
        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityInstanceProperty<FertiPlotPluvio, FertiPlotPluvioView> FertiPlotPluvioViewInstance =
            new EntityInstanceProperty<FertiPlotPluvio, FertiPlotPluvioView>();
        #endregion

        #region Property DataSourceKind

        /// <summary>
        /// A property definition for the DataSourceKind property.
        /// </summary>
        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityValueProperty<FertiPlotPluvio, FertiPlotPluvioView, PluvioDataSourceKind> DataSourceKindProperty =
            new EntityValueProperty<FertiPlotPluvio, FertiPlotPluvioView, PluvioDataSourceKind>("DataSourceKind");

        /// <summary>
        /// Access the DataSourceKind property.
        /// </summary>
        /// <exception cref="Lanlavik.Data.ValueNotLoadedException">Value is not pre-fetched.</exception>
        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public PluvioDataSourceKind DataSourceKind
        {
            get { return this.GetValue(DataSourceKindProperty); }
            set { this.SetValue(DataSourceKindProperty, value); }
        }
        #endregion

        #region Property PluvioAugust

        /// <summary>
        /// A property definition for the PluvioAugust property.
        /// </summary>
        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityValueProperty<FertiPlotPluvio, FertiPlotPluvioView, decimal?> PluvioAugustProperty =
            new EntityValueProperty<FertiPlotPluvio, FertiPlotPluvioView, decimal?>("PluvioAugust");

        /// <summary>
        /// Access the PluvioAugust property.
        /// </summary>
        /// <exception cref="Lanlavik.Data.ValueNotLoadedException">Value is not pre-fetched.</exception>
        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public decimal? PluvioAugust
        {
            get { return this.GetValue(PluvioAugustProperty); }
            set { this.SetValue(PluvioAugustProperty, value); }
        }
        #endregion

        #region Property PluvioSeptember

        /// <summary>
        /// A property definition for the PluvioSeptember property.
        /// </summary>
        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityValueProperty<FertiPlotPluvio, FertiPlotPluvioView, decimal?> PluvioSeptemberProperty =
            new EntityValueProperty<FertiPlotPluvio, FertiPlotPluvioView, decimal?>("PluvioSeptember");

        /// <summary>
        /// Access the PluvioSeptember property.
        /// </summary>
        /// <exception cref="Lanlavik.Data.ValueNotLoadedException">Value is not pre-fetched.</exception>
        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public decimal? PluvioSeptember
        {
            get { return this.GetValue(PluvioSeptemberProperty); }
            set { this.SetValue(PluvioSeptemberProperty, value); }
        }
        #endregion

        #region Property PluvioOctober

        /// <summary>
        /// A property definition for the PluvioOctober property.
        /// </summary>
        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityValueProperty<FertiPlotPluvio, FertiPlotPluvioView, decimal?> PluvioOctoberProperty =
            new EntityValueProperty<FertiPlotPluvio, FertiPlotPluvioView, decimal?>("PluvioOctober");

        /// <summary>
        /// Access the PluvioOctober property.
        /// </summary>
        /// <exception cref="Lanlavik.Data.ValueNotLoadedException">Value is not pre-fetched.</exception>
        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public decimal? PluvioOctober
        {
            get { return this.GetValue(PluvioOctoberProperty); }
            set { this.SetValue(PluvioOctoberProperty, value); }
        }
        #endregion

        #region Property PluvioNovember

        /// <summary>
        /// A property definition for the PluvioNovember property.
        /// </summary>
        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityValueProperty<FertiPlotPluvio, FertiPlotPluvioView, decimal?> PluvioNovemberProperty =
            new EntityValueProperty<FertiPlotPluvio, FertiPlotPluvioView, decimal?>("PluvioNovember");

        /// <summary>
        /// Access the PluvioNovember property.
        /// </summary>
        /// <exception cref="Lanlavik.Data.ValueNotLoadedException">Value is not pre-fetched.</exception>
        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public decimal? PluvioNovember
        {
            get { return this.GetValue(PluvioNovemberProperty); }
            set { this.SetValue(PluvioNovemberProperty, value); }
        }
        #endregion

        #region Property PluvioDecember

        /// <summary>
        /// A property definition for the PluvioDecember property.
        /// </summary>
        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityValueProperty<FertiPlotPluvio, FertiPlotPluvioView, decimal?> PluvioDecemberProperty =
            new EntityValueProperty<FertiPlotPluvio, FertiPlotPluvioView, decimal?>("PluvioDecember");

        /// <summary>
        /// Access the PluvioDecember property.
        /// </summary>
        /// <exception cref="Lanlavik.Data.ValueNotLoadedException">Value is not pre-fetched.</exception>
        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public decimal? PluvioDecember
        {
            get { return this.GetValue(PluvioDecemberProperty); }
            set { this.SetValue(PluvioDecemberProperty, value); }
        }
        #endregion

        #region Property PluvioJanuary

        /// <summary>
        /// A property definition for the PluvioJanuary property.
        /// </summary>
        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityValueProperty<FertiPlotPluvio, FertiPlotPluvioView, decimal?> PluvioJanuaryProperty =
            new EntityValueProperty<FertiPlotPluvio, FertiPlotPluvioView, decimal?>("PluvioJanuary");

        /// <summary>
        /// Access the PluvioJanuary property.
        /// </summary>
        /// <exception cref="Lanlavik.Data.ValueNotLoadedException">Value is not pre-fetched.</exception>
        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public decimal? PluvioJanuary
        {
            get { return this.GetValue(PluvioJanuaryProperty); }
            set { this.SetValue(PluvioJanuaryProperty, value); }
        }
        #endregion

        #region Property PluvioFebruary

        /// <summary>
        /// A property definition for the PluvioFebruary property.
        /// </summary>
        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityValueProperty<FertiPlotPluvio, FertiPlotPluvioView, decimal?> PluvioFebruaryProperty =
            new EntityValueProperty<FertiPlotPluvio, FertiPlotPluvioView, decimal?>("PluvioFebruary");

        /// <summary>
        /// Access the PluvioFebruary property.
        /// </summary>
        /// <exception cref="Lanlavik.Data.ValueNotLoadedException">Value is not pre-fetched.</exception>
        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public decimal? PluvioFebruary
        {
            get { return this.GetValue(PluvioFebruaryProperty); }
            set { this.SetValue(PluvioFebruaryProperty, value); }
        }
        #endregion

        #region Property PluvioMarch

        /// <summary>
        /// A property definition for the PluvioMarch property.
        /// </summary>
        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityValueProperty<FertiPlotPluvio, FertiPlotPluvioView, decimal?> PluvioMarchProperty =
            new EntityValueProperty<FertiPlotPluvio, FertiPlotPluvioView, decimal?>("PluvioMarch");

        /// <summary>
        /// Access the PluvioMarch property.
        /// </summary>
        /// <exception cref="Lanlavik.Data.ValueNotLoadedException">Value is not pre-fetched.</exception>
        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public decimal? PluvioMarch
        {
            get { return this.GetValue(PluvioMarchProperty); }
            set { this.SetValue(PluvioMarchProperty, value); }
        }
        #endregion

        #region Property PluvioApril

        /// <summary>
        /// A property definition for the PluvioApril property.
        /// </summary>
        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityValueProperty<FertiPlotPluvio, FertiPlotPluvioView, decimal?> PluvioAprilProperty =
            new EntityValueProperty<FertiPlotPluvio, FertiPlotPluvioView, decimal?>("PluvioApril");

        /// <summary>
        /// Access the PluvioApril property.
        /// </summary>
        /// <exception cref="Lanlavik.Data.ValueNotLoadedException">Value is not pre-fetched.</exception>
        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public decimal? PluvioApril
        {
            get { return this.GetValue(PluvioAprilProperty); }
            set { this.SetValue(PluvioAprilProperty, value); }
        }
        #endregion

        #region Property PluvioMay

        /// <summary>
        /// A property definition for the PluvioMay property.
        /// </summary>
        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityValueProperty<FertiPlotPluvio, FertiPlotPluvioView, decimal?> PluvioMayProperty =
            new EntityValueProperty<FertiPlotPluvio, FertiPlotPluvioView, decimal?>("PluvioMay");

        /// <summary>
        /// Access the PluvioMay property.
        /// </summary>
        /// <exception cref="Lanlavik.Data.ValueNotLoadedException">Value is not pre-fetched.</exception>
        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public decimal? PluvioMay
        {
            get { return this.GetValue(PluvioMayProperty); }
            set { this.SetValue(PluvioMayProperty, value); }
        }
        #endregion

        #region Property PluvioJune

        /// <summary>
        /// A property definition for the PluvioJune property.
        /// </summary>
        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityValueProperty<FertiPlotPluvio, FertiPlotPluvioView, decimal?> PluvioJuneProperty =
            new EntityValueProperty<FertiPlotPluvio, FertiPlotPluvioView, decimal?>("PluvioJune");

        /// <summary>
        /// Access the PluvioJune property.
        /// </summary>
        /// <exception cref="Lanlavik.Data.ValueNotLoadedException">Value is not pre-fetched.</exception>
        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public decimal? PluvioJune
        {
            get { return this.GetValue(PluvioJuneProperty); }
            set { this.SetValue(PluvioJuneProperty, value); }
        }
        #endregion

        #region Property PluvioJuly

        /// <summary>
        /// A property definition for the PluvioJuly property.
        /// </summary>
        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityValueProperty<FertiPlotPluvio, FertiPlotPluvioView, decimal?> PluvioJulyProperty =
            new EntityValueProperty<FertiPlotPluvio, FertiPlotPluvioView, decimal?>("PluvioJuly");

        /// <summary>
        /// Access the PluvioJuly property.
        /// </summary>
        /// <exception cref="Lanlavik.Data.ValueNotLoadedException">Value is not pre-fetched.</exception>
        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public decimal? PluvioJuly
        {
            get { return this.GetValue(PluvioJulyProperty); }
            set { this.SetValue(PluvioJulyProperty, value); }
        }
        #endregion

        #region Property PluvioYear

        /// <summary>
        /// A property definition for the PluvioYear property.
        /// </summary>
        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityValueProperty<FertiPlotPluvio, FertiPlotPluvioView, decimal?> PluvioYearProperty =
            new EntityValueProperty<FertiPlotPluvio, FertiPlotPluvioView, decimal?>("PluvioYear");

        /// <summary>
        /// Access the PluvioYear property.
        /// </summary>
        /// <exception cref="Lanlavik.Data.ValueNotLoadedException">Value is not pre-fetched.</exception>
        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public decimal? PluvioYear
        {
            get { return this.GetValue(PluvioYearProperty); }
            set { this.SetValue(PluvioYearProperty, value); }
        }
        #endregion    
    }
}
