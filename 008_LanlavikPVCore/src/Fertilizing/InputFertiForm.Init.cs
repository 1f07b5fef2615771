namespace Lanlavik.PV.Core.Fertilizing
{
    using Lanlavik.PV.Common.Fertilizing;
    using Lanlavik.PV.Common.List.Crop;
    using Lanlavik.PV.Common.List.Unit;
    using Lanlavik.PV.Common.Location;
    using Lanlavik.PV.Common.Parcels.Islet;
    using Lanlavik.PV.Common.Parcels.Plot;
    using Lanlavik.PV.Core.Location;
    using Lanlavik.PV.Core.Parcels.Islet;
    using Lanlavik.PV.Core.Parcels.Plot;
    using Lanlavik.Windows.Data;

    /// <summary>
    /// Module de saisie des plans de fumure.
    /// </summary>
    public partial class InputFertiForm
    {
        /// <summary>
        /// Construction du filtre qui convient à l'écranInputFert
        /// </summary>
        /// <returns>le Filtre adapté à InputFert</returns>
        protected override PV.Core.BusinessFilter.BusinessFilterForm GetBusinessFilterForm()
        {
            // The filter form is built on the module's own filter module, so edits made in the
            // form reach the plot list.
            return new FertiPlotBusinessFilterForm(this.Module.BusinessFilterModule);
        }

        /// <summary>
        /// Initialiser le module.
        /// </summary>
        private void InitializeModule()
        {
            // si le module filter n'a pas été update au niveau des settings, je met un par défaut qui est celui affiché à l'écran d'accueil
            FertiPlotBusinessFilterModule filterModule = new FertiPlotBusinessFilterModule(new PV.Core.Settings.InputDefaultFilterSettingsModule(null));

            // la liste elle même va gérer le fait que le filtre n'est pas null, sinon il va load tout
            this.Module = new InputFertiModule(filterModule);
        }
    }
}
