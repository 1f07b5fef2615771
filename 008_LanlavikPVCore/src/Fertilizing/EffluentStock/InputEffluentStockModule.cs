using System.Linq;
using Lanlavik.ComponentModel;
using Lanlavik.Data;
using Lanlavik.PV.Common.Settings;
using Lanlavik.PV.Common.Fertilizing.EffluentStock;
using Lanlavik.PV.Common.Fertilizing.EffluentStock.TransfertStock;
using Lanlavik.PV.Core.Fertilizing.EffluentStock.InputEffluentStock;
using Lanlavik.PV.Core.Fertilizing.EffluentStock.TransfertStock;
using Lanlavik.PV.Core.List.HarvestYear;
using Lanlavik.PV.Core.UIEntityForm;
using Lanlavik.Windows.Data.PropertyDescription;
using Lanlavik.Windows.Input;

namespace Lanlavik.PV.Core.Fertilizing.EffluentStock
{
    /// <summary>
    /// The module of the effluent stock screen (<see cref="InputEffluentStockForm"/>): the effluent stocks of the farms
    /// and harvest year of the form's filter, which its printing commands print and its transfer command turns into supply
    /// entries.
    /// </summary>
    public class InputEffluentStockModule : PVModule<Common.Fertilizing.EffluentStock.EffluentStock, EffluentStockView>
    {
        private DefaultFilterSettings _effluentStockDefaultFilterSettings;

        /// <summary>
        /// Gets or sets the filter the stocks are loaded for (set by the form before each load).
        /// </summary>
        public DefaultFilterSettings EffluentStockDefaultFilterSettings
        {
            get { return _effluentStockDefaultFilterSettings; }
            set
            {
                _effluentStockDefaultFilterSettings = value;
                RaisePropertyChanged(nameof(EffluentStockDefaultFilterSettings));
                RaisePropertyChanged(nameof(EndingStockLabel));
            }
        }

        /// <summary>
        /// Gets or sets the filter of the module: the same as <see cref="EffluentStockDefaultFilterSettings"/>.
        /// </summary>
        public override DefaultFilterSettings DefaultFilter
        {
            get { return _effluentStockDefaultFilterSettings; }
            set { _effluentStockDefaultFilterSettings = value; }
        }

        /// <summary>
        /// Gets the label of the ending stock, named after the harvest year of the filter (the list's column header and
        /// the detail's box show it).
        /// </summary>
        public string EndingStockLabel
        {
            get
            {
                var harvestYear = _effluentStockDefaultFilterSettings == null
                    ? null
                    : InstanceFor<LookupHarvestYearDataProvider>(LookupHarvestYearDataProvider.ApplicationDescription).GetEntity(_effluentStockDefaultFilterSettings.HarvestYearId);
                return ApplicationResources.Instance.GetString("Core.Fertilizing.EffluentStock.InputEffluentStockForm.EndingStock", harvestYear?.Label);
            }
        }

        /// <summary>
        /// Loads the effluent stocks of the filter, with their delivery notes' imported and exported quantities.
        /// </summary>
        public void LoadData()
        {
            var filter = new EffluentStockFilter
            {
                DefaultFilterSettings = EffluentStockDefaultFilterSettings,
                WithFertilizerDeliveryNoteData = true
            };
            EffluentStockCollection effluentStocks = InstanceOf<IInputEffluentStockService>().LoadEffluentStocks(filter, out BusinessResult businessResult);
            if (CheckBusinessResult(businessResult) && effluentStocks != null)
            {
                SetEntities(effluentStocks);
            }
        }

        [DependOn("CurrentItems.IsEmpty")]
        public ViewCommand TransfertEffluentStockCommand
        {
            get { return GetValue(TransfertEffluentStockCommandProperty); }
        }

        public static readonly ViewCommandProperty<InputEffluentStockModule> TransfertEffluentStockCommandProperty = new ViewCommandProperty<InputEffluentStockModule>(nameof(TransfertEffluentStockCommand),
        TransfertEffluentStockCommandProperty_Execute);

        /// <summary>
        /// Opens the transfer dialog (<see cref="TransfertEffluentStockForm"/>) on the selected effluent stocks, for the
        /// harvest year of the filter; nothing happens when none is selected.
        /// </summary>
        private static void TransfertEffluentStockCommandProperty_Execute(object sender, ViewCommandExecutedEventArgs<InputEffluentStockModule> e)
        {
            if (!e.EntityView.CurrentItems.SelectedItems.IsNullOrEmpty())
            {
                var transfertModule = new TransfertEffluentStockModule
                {
                    EffluentStocks = e.EntityView.CurrentItems.SelectedItems.Select(item => item.Entity).ToList(),
                    HarvestYearId = e.EntityView.DefaultFilter.HarvestYearId
                };
                transfertModule.Init(new TransfertParameters());
                new TransfertEffluentStockForm(transfertModule).ShowDialog();
            }
        }
    }
}
