/*
 * Edits the group printing settings through an InputGroupPrintingSettingsModule that the
 * constructor creates and stores in the inherited InternalModule. Checking any of the four farm
 * check boxes (code, name, SIRET, PAC identification) writes 1 into the matching IsPdfNameWith
 * flag of the module's current item. It then clears the module's business result.
 */
using System.Windows;
using System.Windows.Controls;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.Lookup;
using Lanlavik.Windows.Data;
using Lanlavik.Rights;
using Lanlavik.PV.Common.Settings;
using Lanlavik.PV.Core.Settings.InputGroupPrintingSettings;

namespace Lanlavik.PV.Core.Settings
{
    /// <summary>
    /// Form d'édition des paramètres d'impression groupée
    /// </summary>
    public partial class InputGroupPrintingSettingsForm : Progiciel.Windows.UIForm
    {
        public InputGroupPrintingSettingsForm()
        {
            InitializeComponent();
            // Runs after InitializeComponent and before the handlers are attached, so Module is
            // set by the time any Checked handler reads Module.CurrentItem.
            InitializeModule();
            xFarmCode.Checked += XFarmCode_Checked;
            xFarmName.Checked += XFarmName_Checked;
            xFarmSIRET.Checked += XFarmSIRET_Checked;
            xFarmPACIdentification.Checked += XFarmPACIdentification_Checked;
        }

        private void XFarmPACIdentification_Checked(object sender, RoutedEventArgs e)
        {
            Module.CurrentItem.IsPdfNameWithFarmPACId = 1;
            // The flag is stored as the integer 1, not a bool. The four handlers differ only in
            // which flag they set, and each clears the business result right after the write.
            Module.ClearBusinessResult();
        }

        private void XFarmSIRET_Checked(object sender, RoutedEventArgs e)
        {
            Module.CurrentItem.IsPdfNameWithFarmSIRET = 1;
            Module.ClearBusinessResult();
        }

        private void XFarmName_Checked(object sender, RoutedEventArgs e)
        {
            Module.CurrentItem.IsPdfNameWithFarmName = 1;
            Module.ClearBusinessResult();
        }

        private void XFarmCode_Checked(object sender, RoutedEventArgs e)
        {
            Module.CurrentItem.IsPdfNameWithFarmCode = 1;
            Module.ClearBusinessResult();
        }

        #region Module

        /// <summary>
        /// Module à utiliser pour le formulaire
        /// </summary>
        public InputGroupPrintingSettingsModule Module
        {
            get
            {
                // The cast throws InvalidCastException if InternalModule was given a module of
                // another type through the base class.
                return (InputGroupPrintingSettingsModule)InternalModule;
            }
            set
            {
                InternalModule = value;
            }
        }

        /// <summary>
        /// Initialisation du module
        /// </summary>
        private void InitializeModule()
        {
            Module = new InputGroupPrintingSettingsModule();
        }
        #endregion
    }
}
