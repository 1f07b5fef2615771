/*
 * Shows the eLMID wizard in a form and turns the wizard's result into the form's dialog result.
 * The constructor creates the module before the XAML components, clears the import path, and
 * listens for the wizard's Finished event. The import path is a static on ToolBarAction, so the
 * whole process shares it, and ElmidModule sets it only after a successful download.
 */
using Lanlavik.PV.Common;

using Lanlavik.Windows;
using Lanlavik.Windows.Controls ;
using Lanlavik.Windows.Data;
using Lanlavik.Progiciel.Windows;

using System.Diagnostics.CodeAnalysis;
using System.Reflection;

namespace Lanlavik.PV.Core.eLMID
{
    public partial class ElmidForm : UIForm
    {
        public ElmidModule Module
        {
            get
            {
                return (ElmidModule)InternalModule;
            }
        }

        private void InitializeModule()
        {
            InternalModule = new ElmidModule();
            Module.OnInitialized();
        }

        public ElmidForm()
        {

            // The module is created before InitializeComponent, so Module already has a value
            // while the components load.
            this.InitializeModule();
            InitializeComponent();
            // Clearing the path first keeps a path left by an earlier run from making this run
            // report OK.
            SetImportFilePath("");
            xWizard.Finished += XWizard_Finished;
        }

        public static void SetImportFilePath(string importFilePath)
        {
            Lanlavik.PV.UIContracts.Menus.ToolBarAction.ImportFilePath = importFilePath;
        }

        public static string GetImportFilePath()
        {
            return Lanlavik.PV.UIContracts.Menus.ToolBarAction.ImportFilePath;
        }

        private void XWizard_Finished(object sender, WizardFinishedRoutedEventArgs e)
        {
            this.Close();
            this.DialogResult = e.IsCanceled ? DialogResult.Cancel : DialogResult.OK;
            // A finish that was not cancelled still becomes Cancel when no path was set, for
            // example when the download failed or returned no files.
            if (StringHelper.IsNullOrEmpty(ElmidForm.GetImportFilePath()))
            {
                this.DialogResult = DialogResult.Cancel;
            }
            e.Handled = true;
        }
    }
}
