using Lanlavik.PV.Common.Third.Farm;

namespace Lanlavik.PV.Core.Third.Farm
{
    /// <summary>
    /// The farms screen, which the PER synthesis opens to complete the farms' data: the farms of the default filter, on
    /// <see cref="InputFarmModule"/>.
    /// </summary>
    public partial class InputFarmForm : UIEntityForm.UIEntityForm
    {
        public InputFarmForm()
        {
            InitializeComponent();
            Module = new InputFarmModule();
            Module.OnInitialized();
        }

        public InputFarmModule Module
        {
            get { return (InputFarmModule)InternalModule; }
            set
            {
                InternalPVModule = value;
                InternalModule = value;
            }
        }

        /// <summary>
        /// Loads the farms of the current filter, with every part of them.
        /// </summary>
        protected override bool LoadData()
        {
            Module.Filter = GetCurrentFilter();
            return Module.LoadDataExecutedDefault(FarmInfoLevels.All);
        }
    }
}
