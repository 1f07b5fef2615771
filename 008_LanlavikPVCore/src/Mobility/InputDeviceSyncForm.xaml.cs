/*
 * Sets up the device synchronization dialog. The constructor builds the XAML visual tree, then
 * creates an InputDeviceSyncModule, which loads its data immediately. The module is exposed
 * through Module, a typed view of InternalModule.
 */
using Lanlavik.PV.Common.Mobility;
using Lanlavik.PV.Common.List.HarvestYear;
using Lanlavik.PV.Core.List.HarvestYear;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;

namespace Lanlavik.PV.Core.Mobility
{
    public partial class InputDeviceSyncForm : Lanlavik.Progiciel.Windows.UIForm
    {
        private void InitializeModule()
        {
            Module = new InputDeviceSyncModule();
        }

        public InputDeviceSyncModule Module
        {
            get { return (InputDeviceSyncModule)InternalModule; }
            set { InternalModule = value; }
        }

        public InputDeviceSyncForm()
        {
            InitializeComponent();
            InitializeModule();
        }
    }
}
