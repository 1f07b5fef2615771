/*
 * Code-behind for a settings form that creates its own InputImperialUnitSettingsModule, stores it
 * in the inherited InternalModule slot, and then has that module load its data.
 */
using Lanlavik.Windows.Data;

namespace Lanlavik.PV.Core.Settings
{
    public partial class InputImperialUnitSettingsForm
    {
        #region Properties
        public InputImperialUnitSettingsModule Module
        {
            get
            {
                return (InputImperialUnitSettingsModule)InternalModule;
            }
            set
            {
                InternalModule = value;
            }
        }
        #endregion

        #region Constructors
        public InputImperialUnitSettingsForm()
        {
            InitializeComponent();
            InitializeModule();
            // LoadData is reached through Module, which casts whatever InternalModule holds, so
            // this call has to follow InitializeModule.
            Module.LoadData();
        }
        #endregion

        #region Methods
        private void InitializeModule()
        {
            Module = new InputImperialUnitSettingsModule();
        }
        #endregion
    }
}
