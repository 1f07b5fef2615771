/*
 * Form code-behind: the constructor builds the UI, attaches a new InputZNTKindModule and has it
 * load data. The Module setter writes both InternalPVModule and InternalModule, and the getter
 * casts InternalModule back.
 */
using Lanlavik.Windows.Controls;

namespace Lanlavik.PV.Core.List.ZNT
{
    public partial class InputZNTKindForm : Lanlavik.PV.Core.UIEntityForm.UIEntityForm
    {
        private void InitializeModule()
        {
            Module = new InputZNTKindModule();
        }

        public InputZNTKindModule Module
        {
            get { return (InputZNTKindModule)InternalModule; }
            set
            {
                InternalPVModule = value;
                InternalModule = value;
            }
        }

        /// <summary>
        /// Constructeur
        /// </summary>
        public InputZNTKindForm()
        {
            InitializeComponent();
            // Must come before LoadData, which is reached through the Module getter's cast.
            InitializeModule();
            Module.LoadData();
        }
    }
}
