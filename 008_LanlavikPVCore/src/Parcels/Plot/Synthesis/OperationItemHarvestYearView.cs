using System;
using System.CodeDom.Compiler;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;
using Lanlavik.Data;
using Lanlavik.Windows.Data;
using Lanlavik.Windows.Data.PropertyDescription;
using Lanlavik.PV.Common.Parcels.Plot.Synthesis;
using Lanlavik.PV.Core.List.HarvestYear;
using Lanlavik.ComponentModel;
using Lanlavik.PV.Common;

namespace Lanlavik.PV.Core.Parcels.Plot.Synthesis
{
    public partial class OperationItemHarvestYearView : EntityViewBase<OperationItemHarvestYear>
    {
        private OperationDisplayedDataKind _operationDisplayedDataKind;
        private AmountKind _amountKind;
        private bool _needToUpdateOperationItemKinds;
        private string _amountKindUnit;
        private List<OperationItemVarietyView> _operationItemVarieties;

        #region Properties

        public OperationItemHarvestYearView() { }

        #region OperationGroupingKind

        public static readonly ViewValueProperty<OperationItemHarvestYearView, OperationGroupingKind>
            OperationGroupingKindProperty =
            new ViewValueProperty<OperationItemHarvestYearView, OperationGroupingKind>("OperationGroupingKind", OperationGroupingKind.Crop);

        public OperationGroupingKind OperationGroupingKind
        {
            get { return GetValue(OperationGroupingKindProperty); }
            set { SetValue(OperationGroupingKindProperty, value); }
        }

        #endregion

        #region "Quantity"

        private decimal? _quantity = -1;
        public decimal? Quantity
        {
            get
            {
                if (_quantity == -1)
                {
                    _quantity = OperationItemCrops.Sum(oic => oic.Quantity);
                }
                return _quantity;
            }
        }

        #endregion

        #region "Surface"

        private decimal? _surface = -1;
        public decimal? Surface
        {
            get
            {
                if (_surface == -1)
                {
                    _surface = OperationItemCrops.Sum(oic => oic.Surface);
                }
                return _surface;
            }
        }

        #endregion

        public IEnumerable<OperationItemKindView> OperationItemKinds
        {
            get
            {
                if (!OperationItemKindsCache.Any())
                {
                    foreach (var oic in OperationItemCrops)
                    {
                        OperationItemHelper.StackOperationItemKinds(OperationItemKindsCache, oic.OperationItemVarieties);
                    }
                }
                else
                {
                    UpdateOperationItemKinds();
                }
                return from oikc in OperationItemKindsCache
                       orderby oikc.OperationKindId
                       select oikc;
            }
        }

        [DependOn("CropOrVarietyName")]
        public string OperationDetailTitle
        {
            get
            {
                var str = String.Empty;
                if (((PlotSynthesisModule)Module).OperationDisplayedDataKind == OperationDisplayedDataKind.Cost)
                {
                    str = ApplicationResources.Instance.GetString("Core.Parcels.Plot.PlotSynthesisForm.OperationCostDetailTitle");
                }
                else
                {
                    str = ApplicationResources.Instance.GetString("Core.Parcels.Plot.PlotSynthesisForm.OperationDurationDetailTitle");
                }
                str = str + "\n" + CropOrVarietyName + " - " + Module.InstanceFor<LookupHarvestYearDataProvider>(LookupHarvestYearDataProvider.ApplicationDescription).GetEntity(HarvestYearId).YearId.ToString(CultureInfo.InvariantCulture);
                return str;
            }
        }

        [DependOn("OperationGroupingKind")]
        public string CropOrVarietyName
        {
            get
            {
                if (OperationGroupingKind != OperationGroupingKind.Crop)
                {
                    return ApplicationResources.Instance.GetString("Core.Parcels.Plot.PlotSynthesisForm.AllVarieties");
                }
                return ApplicationResources.Instance.GetString("Core.Parcels.Plot.PlotSynthesisForm.AllCrops");
            }
        }

        [DependOn("OperationGroupingKind")]
        public object DataSource
        {
            get
            {
                object oic = null;
                switch (OperationGroupingKind)
                {
                    case OperationGroupingKind.Crop:
                        foreach (var item in OperationItemCrops)
                        {
                            item.SurfaceN = (from i in ((PlotSynthesisModule)Module).CropsIdsAndSurface
                                             where i.Key == item.CropId
                                             select i.Value).FirstOrDefault();
                        }
                        oic = (from item in OperationItemCrops
                               orderby item.SurfaceN descending
                               select item);
                        break;
                    case OperationGroupingKind.Variety:
                        oic = (from oiv in OperationItemVarieties
                               orderby oiv.SurfaceN descending
                               select oiv);
                        break;
                    default:
                        break;
                }
                return oic;
            }
        }

        public List<OperationItemVarietyView> OperationItemVarieties
        {
            get
            {
                if (_operationItemVarieties == null)
                {
                    _operationItemVarieties = new List<OperationItemVarietyView>();
                    foreach (var oic in OperationItemCrops)
                    {
                        foreach (var oiv in oic.OperationItemVarieties)
                        {
                            oiv.SurfaceN = (from i in ((PlotSynthesisModule)Module).CropsIdsAndSurface
                                            where i.Key == oic.CropId
                                            select i.Value).FirstOrDefault();
                            if (((PlotSynthesisModule)Module).CropIdsAndVarietyIds[oic.CropId].Contains(oiv.VarietyId))
                            {
                                _operationItemVarieties.Add(oiv);
                            }
                        }
                    }
                    _operationItemVarieties = _operationItemVarieties.OrderBy(oiv => oiv.CropName + oiv.VarietyName).ToList();
                }
                return _operationItemVarieties;
            }
        }

        public void UpdateData(OperationDisplayedDataKind odk, AmountKind ak, OperationGroupingKind ogk)
        {
            foreach (var oic in OperationItemCrops)
            {
                oic.UpdateData(odk, ak, ogk);
            }

            OperationGroupingKind = ogk;
            _operationDisplayedDataKind = odk;
            _amountKind = ak;
            _needToUpdateOperationItemKinds = true;
        }

        public void UpdateOperationItemKinds()
        {
            RaisePropertyChanged("OperationDetailTitle");
            // On ne met à jour les données uniquement si nécessaire
            if (!(_needToUpdateOperationItemKinds && OperationItemKindsCache.Any()))
            {
                return;
            }
            _needToUpdateOperationItemKinds = false;

            var divider = OperationItemHelper.ComputeDivider(_amountKind, Surface.Value, Quantity.Value);
            _amountKindUnit = OperationItemHelper.GetAmountKindUnit(_amountKind, (PlotSynthesisModule)Module);

            if (divider == -1)
            {
                return;
            }

            foreach (var oiv in OperationItemKinds)
            {
                oiv.UpdateData(_operationDisplayedDataKind, divider, _amountKindUnit);
            }
        }

        public void RefreshOperationItemKinds()
        {
            RaisePropertyChanged("OperationItemKinds");
        }
        #endregion Properties
    }

    public partial class OperationItemHarvestYearView
    {
        #region Properties

        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityInstanceProperty<OperationItemHarvestYear, OperationItemHarvestYearView>
            OperationItemHarvestYearViewInstance = new EntityInstanceProperty<OperationItemHarvestYear, OperationItemHarvestYearView>();
    
        #region HarvestYearId
    
        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityValueProperty<OperationItemHarvestYear, OperationItemHarvestYearView, Guid> HarvestYearIdProperty =
                new EntityValueProperty<OperationItemHarvestYear, OperationItemHarvestYearView, Guid>("HarvestYearId");

        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public Guid HarvestYearId
        {
            get { return GetValue(HarvestYearIdProperty); }
            set { SetValue(HarvestYearIdProperty, value); }
        }
    
        #endregion

        #region YearId
    
        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityValueProperty<OperationItemHarvestYear, OperationItemHarvestYearView, int?> YearIdProperty =
                new EntityValueProperty<OperationItemHarvestYear, OperationItemHarvestYearView, int?>("YearId");

        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public int? YearId
        {
            get { return GetValue(YearIdProperty); }
            set { SetValue(YearIdProperty, value); }
        }
    
        #endregion

        #region OperationItemCrops
    
        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityListProperty<Lanlavik.PV.Common.Parcels.Plot.Synthesis.OperationItemHarvestYear, OperationItemHarvestYearView, Lanlavik.PV.Common.Parcels.Plot.Synthesis.OperationItemCrop, Lanlavik.PV.Core.Parcels.Plot.Synthesis.OperationItemCropView> OperationItemCropsProperty =
                new EntityListProperty<Lanlavik.PV.Common.Parcels.Plot.Synthesis.OperationItemHarvestYear, OperationItemHarvestYearView, Lanlavik.PV.Common.Parcels.Plot.Synthesis.OperationItemCrop, Lanlavik.PV.Core.Parcels.Plot.Synthesis.OperationItemCropView>("OperationItemCrops");

        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public ListView<OperationItemCropView> OperationItemCrops
        {
            get { return GetValue(OperationItemCropsProperty); }
        }
    
        #endregion

        #region OperationItemKindsCache
    
        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityListProperty<Lanlavik.PV.Common.Parcels.Plot.Synthesis.OperationItemHarvestYear, OperationItemHarvestYearView, Lanlavik.PV.Common.Parcels.Plot.Synthesis.OperationItemKind, Lanlavik.PV.Core.Parcels.Plot.Synthesis.OperationItemKindView> OperationItemKindsCacheProperty =
                new EntityListProperty<Lanlavik.PV.Common.Parcels.Plot.Synthesis.OperationItemHarvestYear, OperationItemHarvestYearView, Lanlavik.PV.Common.Parcels.Plot.Synthesis.OperationItemKind, Lanlavik.PV.Core.Parcels.Plot.Synthesis.OperationItemKindView>("OperationItemKindsCache");

        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public ListView<OperationItemKindView> OperationItemKindsCache
        {
            get { return GetValue(OperationItemKindsCacheProperty); }
        }
    
        #endregion


        #endregion
    
    }
}
