/*
 * Form that creates a CopyToModule from the copy parameters, default filter settings and map
 * engine it receives, and exposes that module through a typed Module property stored in the base
 * InternalModule.
 */
using Lanlavik.PV.Common.Map.Copy;
using Lanlavik.PV.Common.Settings;
using Lanlavik.Progiciel.Windows;

namespace Lanlavik.PV.Core.Map.SideBar.Copy
{
	public partial class CopyToForm : UIForm
	{
		private void InitializeModule(CopyToParameters copyToParameters, DefaultFilterSettings defaultFilterSeetings, PVMapEngine mapEngine)
		{
            this.Module = new CopyToModule(copyToParameters, defaultFilterSeetings, mapEngine);
		}

        public new CopyToModule Module
		{
            get { return (CopyToModule)base.InternalModule; }
            set { base.InternalModule = value; }
		}

        public CopyToForm(CopyToParameters copyToParameters, DefaultFilterSettings defaultFilterSettings, PVMapEngine mapEngine)
        {
            // Designer components are built before the module is attached.
            InitializeComponent();
            InitializeModule(copyToParameters, defaultFilterSettings, mapEngine);
        }
	}
}
