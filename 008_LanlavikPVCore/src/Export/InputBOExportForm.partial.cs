/*
 * Connects this WPF export screen to an InputBOExportModule. The constructor builds the UI,
 * creates the module and sets the navigator buttons, and LoadData hands off to the module. Each
 * export or import button handler passes the current text of the form's fields straight to one
 * module test method. The file-picker handler only fills xFilePath, which the local import
 * handlers then read.
 */
using System.Windows;
using System.Windows.Controls;
using Lanlavik.Windows.Controls;
using Lanlavik.Windows.Data;
using Lanlavik.Windows.Data.Internal;
using Lanlavik.PV.Core.UIEntityForm;
using Lanlavik.Windows.Data.PropertyDescription;
using Lanlavik.PV.Common;
using Lanlavik.PV.Core.Export;

namespace Lanlavik.PV.Core.Export
{
    /// <summary>Forms </summary>
    public partial class InputBOExportForm : UIEntityForm.UIEntityForm
    {

        #region Proprietes

        /// <summary>Gets or sets the value of <see cref='PVModule'/>.</summary>
        public new InputBOExportModule Module
        {
            get { return (InputBOExportModule)InternalModule; }
            set
            {
                // Both base-class module slots get the same instance. The getter casts
                // InternalModule back, so a module of another type stored there would make Module
                // throw InvalidCastException.
                InternalPVModule = value;
                InternalModule = value;
            }
        }

        #endregion


        #region methodes

        /// <summary>Initialize the Module field.</summary>
        private void InitializeModule()
        {
            Module = new InputBOExportModule();
        }

        #endregion


        #region Constructeurs

        /// <summary>
        /// Default constructor.
        /// </summary>
        public InputBOExportForm()
            : base()
        {
            InitializeComponent();
            // Runs after InitializeComponent and before any click can happen, because every
            // handler dereferences Module.
            InitializeModule();
            Navigator.Buttons = NavigatorButtons.Contextual
                | NavigatorButtons.SiteInformation
                | NavigatorButtons.Tools;
        }
		#endregion

        protected override bool LoadData()
        {
            // Always reports success once the module call returns; any exception from
            // Module.LoadData propagates instead.
            Module.LoadData();
            return true;
        }

        private void ExtendedButton_Click(object sender, RoutedEventArgs e)
        {
            // Field text is forwarded unvalidated, so empty boxes reach the module as whatever the
            // controls return.
            Module.LaunchTestExport(xHarvestYear.Text,  xSirets.Text, xSubscription.Text, xStatus.Text, xlastExportTimeStamp.Text);
        }


        private void ExtendedButton_Click_1(object sender, RoutedEventArgs e)
        {
            // Same inputs as the first export button but without the last-export timestamp.
            Module.LaunchTestExport2(xHarvestYear.Text, xSirets.Text, xSubscription.Text, xStatus.Text);
        }

        private void ExtendedButton_Click_2(object sender, RoutedEventArgs e)
        {
            Module.LaunchTestExportTask(xHarvestYear.Text, xSirets.Text, xSubscription.Text, xStatus.Text, xlastExportTimeStamp.Text);
        }

        private void ExtendedButton_Click_3(object sender, RoutedEventArgs e)
        {
            Module.LaunchTestExportTask2(xHarvestYear.Text, xSirets.Text, xSubscription.Text, xStatus.Text);
        }

        private void ExtendedButton_Click_4(object sender, RoutedEventArgs e)
        {
            Module.LaunchTestImport(xFilePath.Text, xFileName.Text, xFlowAttribute.Text);
        }

        private void ExtendedButton_Click_6(object sender, RoutedEventArgs e)
        {
            string strfilterExt = string.Empty;
            // The filter is in "description|pattern" form, so only .zip files are offered.
            strfilterExt = "*.zip|*.zip";

            string initialDirectory = string.Empty;
            System.Windows.Forms.OpenFileDialog fileOpenDialog = OpenDialogHelper.GetOpenFileDialog(false, strfilterExt, initialDirectory);
            if (fileOpenDialog.ShowDialog() == System.Windows.Forms.DialogResult.OK)
            {
                // Cancelling or getting no name leaves any earlier xFilePath untouched.
                if (!string.IsNullOrEmpty(fileOpenDialog.FileName))
                {
                    xFilePath.Text = fileOpenDialog.FileName;
                }
            }
        }

        private void ExtendedButton_Click_5(object sender, RoutedEventArgs e)
        {
            // Unlike the first import button, this one sends the mail field instead of the file
            // name.
            Module.LaunchTestImport2(xFilePath.Text, xMail.Text, xFlowAttribute.Text);
        }


        private void ExtendedButton_Click_7(object sender, RoutedEventArgs e)
        {
            // The HTTP variants take xFileName rather than xFilePath, so a file picked with the
            // browse button does not affect them.
            Module.LaunchTestImportHTTP(xFileName.Text, xMail.Text, xFlowAttribute.Text);
        }

        private void ExtendedButton_Click_8(object sender, RoutedEventArgs e)
        {
            Module.LaunchTestImportHTTP2(xFileName.Text, xMail.Text, xFlowAttribute.Text);
        }

    }
}
