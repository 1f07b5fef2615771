/*
 * Window that builds its module, hands it the caller's filter and loads data before the
 * constructor returns.
 */
namespace Lanlavik.PV.Core.Map.Spreading
{
    using Lanlavik.PV.Common.Map.Config.Sheet;
    using Lanlavik.PV.Common.Map.Spreading;
    using Lanlavik.PV.Core.Map.UIMapForm;
    using Lanlavik.Progiciel.Windows;
    using Lanlavik.Windows.Data;
    using Lanlavik.Windows.Data.Internal;
    using Lanlavik.Windows.Controls;
    using System.Windows.Controls;
    using System.Windows;

    /// <summary>
    /// Interaction logic for InputGroupedSpreadingUnitForm.xaml
    /// </summary>
    public partial class InputGroupedSpreadingUnitForm : UIForm
    {
        private void InitializeModule()
        {
            base.InternalModule = UIModuleFactory.CreateModule<InputGroupedSpreadingUnitModule>();
        }

        #region Constructeur

        /// <summary>
        /// Constructeur de la classe <see cref="InputGroupedSpreadingUnitForm"/>.
        /// </summary>
        public InputGroupedSpreadingUnitForm(GroupedSpreadingUnitFilter filter) 
            : base()
        {
            InitializeComponent();
            // Must run before the Module property is read, since Module casts InternalModule,
            // which this call sets.
            InitializeModule();
            // Set before LoadData so that the first load already uses the caller's filter.
            this.Module.DefaultFilter = filter;
            this.Module.LoadData();
        }

        #endregion

        #region Accesseur

        /// <summary>
        /// Le module associé à la fenêtre.
        /// </summary>
        public InputGroupedSpreadingUnitModule Module
        {
            get
            {
                // The cast relies on InitializeModule having stored an
                // InputGroupedSpreadingUnitModule; any other module type would throw
                // InvalidCastException here.
                return (InputGroupedSpreadingUnitModule)InternalModule;
            }
        }
        #endregion
    }
}
