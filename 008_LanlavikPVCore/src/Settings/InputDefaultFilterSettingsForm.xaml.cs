/*
 * Builds the form's settings module from the current setting mode and then restricts the embedded
 * default-filter control: the farm-group override is always denied, and in session mode the farm
 * and company overrides are denied too. When the module's current item shows only farms of farm
 * groups, the control's content becomes that item's farm ids. A PrepareParamChanged handler copies
 * a RightType parameter onto two module override rights and resizes columns; any other parameter
 * resets both rights to Modify.
 */
using System.Windows.Controls;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.Settings;
using Lanlavik.Progiciel.Windows;
using Lanlavik.Rights;
using Lanlavik.Windows;
using Lanlavik.Windows.Controls;

namespace Lanlavik.PV.Core.Settings
{
    /// <summary>
    /// Formulaire permettant l'enregistrement des paramètres par défaut.
    /// </summary>
    public partial class InputDefaultFilterSettingsForm : UIForm
    {
        #region Override
        /// <summary>
        /// Méthode d'initialisation du module associé à l'IHM
        /// A redéfinir dans chaque dérivée pour pouvoir instancier le module attendu
        /// </summary>
        private void InitializeModule()
        {
            // The null settings service is cast to ISettingsService, which fixes the parameter
            // type the null is passed as.
            Module = new InputDefaultFilterSettingsModule(PVContextManager.CurrentSettingMode, (ISettingsService)null);
        }
        #endregion Override

        #region Propriétés

        /// <summary>
        /// Module associé à la vue
        /// </summary>
        public InputDefaultFilterSettingsModule Module
        {
            // Typed view over the base InternalModule; it is null until InitializeModule has run.
            get { return (InputDefaultFilterSettingsModule)base.InternalModule; }
            set { base.InternalModule = value; }
        }
        #endregion
        
        #region constructeur
        /// <summary>
        /// Constructeur.
        /// </summary>
        public InputDefaultFilterSettingsForm()
        {
            this.InitializeComponent();

            this.InitializeModule();

            xDefaultFilterSettingsControl.FarmsGroupOverrideRightType = RightType.AccessDenied;

            // A fresh TablePanel is created only to read its default VerticalMargin.
            double hMargin = new TablePanel().VerticalMargin;

            this.xDefaultFilterSettingsControl.xInputDefaultFilterSettingsControlTablePanel.VerticalMargin = hMargin;

            if (PVContextManager.CurrentSettingMode == PVContextLevel.Session)
            {
                 xDefaultFilterSettingsControl.FarmsOverrideRightType = RightType.AccessDenied;
                 xDefaultFilterSettingsControl.CompaniesOverrideRightType = RightType.AccessDenied;
            }

            this.PrepareParamChanged += new System.EventHandler<Lanlavik.Windows.ParamChangeEventArgs>(this.InputDefaultFilterSettingsForm_PrepareParamChanged);
            if (this.Module.CurrentItem.DisplayOnlyFarmsOfFarmGroups)
            {
                this.xDefaultFilterSettingsControl.Content = this.Module.CurrentItem.FarmIds;
            }
        }
        #endregion
        #region Evènement

        /// <summary>
        /// Evènement se produisant lors de la préparation d'un changement de paramètre
        /// </summary>
        /// <param name="sender">Objet appelant</param>
        /// <param name="e">Arguments de l'evenement</param>
        private void InputDefaultFilterSettingsForm_PrepareParamChanged(object sender, Lanlavik.Windows.ParamChangeEventArgs e)
        {
            // The "is" test is already false for null, so a null parameter takes the else branch.
            if (e.Param != null && e.Param is RightType)
            {
                this.Module.IsShowOnLoadOverrideRightType = (RightType)e.Param;
                this.Module.DisplayAllSettingsOverrideRightType = (RightType)e.Param;
                // Only this branch sets the main first column to 260; the else branch leaves that
                // width unchanged.
                xMainTablePanelFirstColumn.Width = 260;
                xDefaultFilterSettingsControl.xTablePanelFirstColumn.Width = 100;
            }
            else
            {
                this.Module.IsShowOnLoadOverrideRightType = RightType.Modify;
                this.Module.DisplayAllSettingsOverrideRightType = RightType.Modify;
                xDefaultFilterSettingsControl.xTablePanelFirstColumn.Width = 100;
            }
        }

        #endregion Evènement
    }
}
