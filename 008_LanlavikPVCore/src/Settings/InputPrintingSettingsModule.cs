using System;
using Lanlavik.Data;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.Right;
using Lanlavik.PV.Common.Settings;
using Lanlavik.PV.Core.Printing;
using Lanlavik.ServiceModel;
using Lanlavik.Windows.Data;

namespace Lanlavik.PV.Core.Settings
{
    /// <summary>
    /// Module d'impressions
    /// </summary>
    public class InputPrintingSettingsModule : UIItemModule<PrintingSettings, InputPrintingSettings.PrintingSettingsView>
    {
        /// <summary>
        /// Initialise une nouvelle instance de la classe <see cref="InputPrintingSettingsModule"/>.
        /// </summary>
        public InputPrintingSettingsModule()
        {
            LoadData();
            Manager.SaveExecuted += new EventHandler<ExecutedEventArgs>(Manager_SaveExecuted);
        }

        /// <summary>
        /// Loadings the specified new settings.
        /// </summary>
        public void LoadData()
        {
            BusinessResult result;
            // Loads at register level, while the ferti and exchange screens use the current
            // setting mode.
            this.CurrentEntity = ServiceProviderHelper<ISettingsService>.Instance.LoadPrinting(PVContextLevel.Register, out result);

            //Si aucun 1 setting n'a été renvoyé(pas settings dans le fichier), on renvoi un settings par défaut
            if (GuidHelper.IsNullOrEmpty(this.CurrentEntity.ThirdId))
            {
                // An empty ThirdId is taken to mean no settings were stored, so defaults are built
                // for the solution country instead.
                this.CurrentEntity = new PrintingSettings();
                PrintingSettingsRule.InitializeDefaultValues(this.CurrentEntity, FunctionManagerClientHelper.GetSolutionCountryCode());
            }

            // Checked after the defaults are applied, so a failed load still leaves an entity to
            // bind.
            this.CheckBusinessResult(result);
        }

        private void Manager_SaveExecuted(object sender, ExecutedEventArgs e)
        {
            BusinessResult result;
            ServiceProviderHelper<ISettingsService>.Instance.SavePrinting(this.CurrentEntity, PVContextLevel.Register, out result);
            // The cache is updated before the check, even if the save failed; e.Success is left
            // unchanged.
            SettingsManager.UpdateSettings(this.CurrentEntity);
            this.CheckBusinessResult(result);
        }
    }
}
