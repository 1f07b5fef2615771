/*
 * Drives an equipment entry form: the constructor builds the visual tree, attaches a new
 * InputEquipmentModule and points the export wizard's commands at the form. On each data load, the
 * form's current filter is handed to the module, the module loads, and the module's override right
 * types are copied back into the form's filter settings.
 */
using Lanlavik.PV.Core.Equipment;
using Lanlavik.PV.Core.UIEntityForm;
using Lanlavik.Windows.Data;
using Lanlavik.Windows.Data.Internal;

namespace Lanlavik.PV.Core.Equipment
{
    /// <summary>
    /// Logique d'interaction pour InputEquipmentForm.xaml
    /// </summary>
    public partial class InputEquipmentForm : UIEntityForm.UIEntityForm
    {
        #region constructors
        /// <summary>
        /// Instanciation du module avant l'affichage.
        /// </summary>
        private void InitializeModule()
        {

            Module = new InputEquipmentModule();
        }

        /// <summary>
        /// Module associé au formulaire.
        /// </summary>
        public InputEquipmentModule Module
        {
            get { return (InputEquipmentModule)InternalModule; }
            // The same module goes into both base slots; the getter casts InternalModule back, so
            // anything else stored there throws InvalidCastException.
            set
            {
                InternalPVModule = value;
                InternalModule = (IUIModule)value;
            }
        }

        public InputEquipmentForm()
        {
            InitializeComponent();
            InitializeModule();
            // WPF routes this element's commands starting from the form itself.
            xExportWizardPEquipmentMaintenance.CommandTarget = this;
        }
        #endregion constructors


        #region Methods

        /// <summary>
        /// Charge les équipements.
        /// </summary>
        protected override bool LoadData()
        {
            Module.EquipmentDefaultFilterSettings = GetCurrentFilter();
            Module.LoadData();

            // Read only after Module.LoadData, so the filters see the module's state following
            // this load.
            FilterFarmsGroupOverrideRightType = Module.FarmGroupOverrideRightType;
            FilterCompaniesOverrideRightType = Module.CompanyDataOverrideRightType;

            // Returns true whatever happened during the load.
            return true;
        }
        #endregion Methods
    }
}
