/*
 * Hosts the phyto business filter in a WPF form and passes save and clear requests to its
 * PhytoBusinessFilterModule. The constructor hands the module to the base form and loads the XAML.
 * It then stores the module both as the base internal module and as a typed reference used by
 * SaveFilter and ClearFilter.
 */
using System.Windows;
using Lanlavik.PV.Common.Lookup;
using Lanlavik.PV.Common.Settings;
using Lanlavik.PV.Common.Supply.Phyto;
using Lanlavik.PV.Core.BusinessFilter;
using Lanlavik.ServiceModel;
using Lanlavik.Windows.Data.Internal;

namespace Lanlavik.PV.Core.Supply.Phyto
{
    /// <summary>
    /// Interaction logic for PhytoBusinessFilterForm.xaml
    /// </summary>
    public partial class PhytoBusinessFilterForm : BusinessFilterForm
    {
        private PhytoBusinessFilterModule _filterModule;

        #region initialisation
        private void InitializeModule(IBusinessFilterModule businessFilterModule)
        {
            base.InternalModule = (IUIModule)businessFilterModule;
            // The cast requires a PhytoBusinessFilterModule, and any other IBusinessFilterModule
            // throws InvalidCastException here.
            _filterModule = (PhytoBusinessFilterModule)base.InternalModule;
        }

        public PhytoBusinessFilterForm(IBusinessFilterModule filterModule)
            : base(filterModule)
        {
            InitializeComponent();
            InitializeModule(filterModule);

        }

        #endregion
        /// <summary>
        /// Enregistrement des filtres des phytos.
        /// </summary>
        protected override void SaveFilter()
        {
            _filterModule.SaveFilter();
        }
        /// <summary>
        /// Annule les modifications du filtre des Phytos en le rechargeant.
        /// </summary>
        public override void ClearFilter()
        {
            _filterModule.ClearFilter();
        }


    }
}
