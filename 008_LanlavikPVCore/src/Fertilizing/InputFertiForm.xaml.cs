/*
 * Exposes the form's module as an InputFertiModule over the base class's untyped module slots, and
 * clears the module's lookup caches on request. The setter must run before the getter or
 * ClearCache, since both read the stored module.
 */
namespace Lanlavik.PV.Core.Fertilizing
{
    using System.Windows;
    using Lanlavik;
    using Lanlavik.Diagnostics.Tracing;
    using Lanlavik.PV.Common.Fertilizing;
    using Lanlavik.PV.Common.List.Unit;
    using Lanlavik.PV.Common.Printing;
    using Lanlavik.PV.Core.Parcels.Islet;
    using Lanlavik.PV.Core.Parcels.Plot;
    using Lanlavik.Windows.Input;

    /// <summary>
    /// Logique d'interaction pour InputFertiForm.xaml
    /// </summary>
    public partial class InputFertiForm : System.Windows.Markup.IComponentConnector
    {
        /// <summary>
        /// Module utilisé par la vue.
        /// </summary>
        public InputFertiModule Module
        {
            get
            {
                // A direct cast, so a stored module of any other type throws InvalidCastException
                // here.
                return (InputFertiModule)this.InternalModule;
            }

            set
            {
                // The same instance goes into both base slots, so PV-specific and generic base
                // code act on one module.
                this.InternalPVModule = value;
                // Map mode is enabled on every module assigned through this property.
                this.InternalPVModule.IsModeMapAllowed = true;
                this.InternalModule = (Lanlavik.Windows.Data.Internal.IUIModule)value;
            }
        }

        /// <summary>
        /// Efface le cache permettant d'afficher les différentes listes.
        /// </summary>
        protected override void ClearCache()
        {
            // Each lookup provider of the module is cleared first, then the base class clears its
            // own cache.
            this.Module.InstanceFor<LookupPlotDataProvider>().Clear();
            this.Module.LookupCropDataProvider.Clear();
            this.Module.LookupVarietyDataProvider.Clear();
            this.Module.LookupSoilAnalysisDataProvider.Clear();
            this.Module.InstanceFor<LookupIsletDataProvider>().Clear();
            this.Module.LookupUnitDataProvider.Clear();
            this.Module.InstanceFor<PV.Core.Location.CityDataProvider>().Clear();
            this.Module.LookupFertiBotanicalSpeciesDataProvider.Clear();
            this.Module.LookupFertiListDataDataProvider.Clear();
            this.Module.InstanceFor<LookupResiduesDataProvider>().Clear();
            base.ClearCache();
        }
    }
}
