/*
 * A form whose constructor builds its XAML content, attaches a new InputSheetCategoryModule and
 * then loads that module's data.
 */
using Lanlavik.Progiciel.Windows;
using System.Windows;

namespace Lanlavik.PV.Core.Map
{
    public partial class InputSheetCategoryForm: UIForm
    {
        public InputSheetCategoryModule Module
        {
            get { return (InputSheetCategoryModule)InternalModule; }
            set { InternalModule = value; }
        }

        public InputSheetCategoryForm()
            : base()
        {
            InitializeComponent();
            InitializeModule();
            // Must come after InitializeModule, because Module is read back from InternalModule
            // and is null until then.
            Module.LoadData();
        }

        private void InitializeModule()
        {
            Module = new InputSheetCategoryModule();
        }
    }
}
