/*
 * Hosts the sheet data source editing form. The constructor creates its module through the module
 * factory, and loading is handed to that module, whose result becomes the form's load result.
 */
namespace Lanlavik.PV.Core.Map.Config.SheetDataSource
{
    /// <summary>
    /// 
    /// <classes>
    /// <class type="Lanlavik.PV.Core.Map.Config.SheetDataSource.InputSheetDataSourceModule" />
    /// </classes>
    /// </summary>
    public partial class InputSheetDataSourceForm : Lanlavik.PV.Core.UIEntityForm.UIEntityForm
    {
        /// <summary>
        /// Module
        /// </summary>
        public InputSheetDataSourceModule Module
        {
            get { return (InputSheetDataSourceModule)base.InternalModule; }
            set
            {
                // Both module slots get the same value, so the getter's cast of InternalModule
                // returns exactly the module assigned here.
                base.InternalModule = value;
                InternalPVModule = value;
            }
        }

        /// <summary>
        /// Primary constructor
        /// </summary>
        public InputSheetDataSourceForm()
        {
            this.InitializeComponent();
            // The module is created after InitializeComponent, once the form's controls exist.
            this.Module = Lanlavik.Windows.Data.UIModuleFactory.CreateModule<InputSheetDataSourceModule>();
        }

        /// <summary>
        /// OnLoadData
        /// </summary>
        protected override bool LoadData()
        {
            // Returns false when the module's service load fails its business result check.
            return this.Module.LoadData();
        }
    }
}
