/*
 * A form that creates its own InputFarmLaborTeamModule when constructed and hands it the data
 * loading and cache clearing, passing in the form's current filter before each load.
 */
namespace Lanlavik.PV.Core.Third.FarmLaborTeam
{
    using Lanlavik.PV.Core.UIEntityForm;

    public partial class InputFarmLaborTeamForm : UIEntityForm
    {
        private void InitializeModule()
        {
            this.Module = new InputFarmLaborTeamModule();
        }

        public new InputFarmLaborTeamModule Module
        {
            get { return (InputFarmLaborTeamModule)this.InternalModule; }
            // Stores the module in both base slots so they refer to the same object; the getter
            // casts back from InternalModule.
            set { this.InternalPVModule = value; this.InternalModule = value; }
        }

        public InputFarmLaborTeamForm()
        {
            InitializeComponent();
            this.InitializeModule();
        }

        protected override bool LoadData()
        {
            // The filter is set first so that the load sees the current filter.
            this.Module.Filter = this.GetCurrentFilter();

            return this.Module.LoadData();
        }

        protected override void ClearCache()
        {
            this.Module.ClearCache();
        }
    }
}
