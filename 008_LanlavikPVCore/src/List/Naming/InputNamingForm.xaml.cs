/*
 * Code-behind for a form that creates its module in the constructor and, when LoadData runs, loads
 * it with the shared context manager's default filter settings.
 */
using System.Windows.Markup;

namespace Lanlavik.PV.Core.List.Naming
{
    public partial class InputNamingForm
    {
        public InputNamingModule Module
        {
            get { return (InputNamingModule)InternalModule; }
            set
            {
                // Both base slots get the same instance, so the getter's cast of InternalModule
                // returns what was set here.
                InternalPVModule = value;
                InternalModule = value;
            }
        }

        protected override bool LoadData()
        {
            Module.LoadData(Common.PVContextManager.DefaultFilterSettings);
            return true;
        }

        public InputNamingForm()
        {
            InitializeComponent();
            InitializeModule();
        }
        private void InitializeModule()
        {
            Module = new InputNamingModule();
        }
    }
}
