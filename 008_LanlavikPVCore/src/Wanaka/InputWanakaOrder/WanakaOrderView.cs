using System;
using System.CodeDom.Compiler;
using System.Linq;
using Lanlavik.Data;
using Lanlavik.PV.Common.Wanaka;
using Lanlavik.PV.Common.Wanaka.Device;
using Lanlavik.PV.Core.Wanaka.Lookups;
using Lanlavik.Rights;
using Lanlavik.Windows.Data;
using Lanlavik.Windows.Data.PropertyDescription;


namespace Lanlavik.PV.Core.Wanaka.InputWanakaOrder
{
    public class WanakaOrderView : EntityViewBase<WanakaOrder>
    {

        /// <summary>
        /// Renvoi l'offre en cours pour le bon d'apport
        /// </summary>
        public WanakaOffer CurrentOffer
        {
            get
            {
                if (OfferId.IsNullOrEmpty())
                {
                    return null;
                }
                return this.Module.InstanceFor<LookupOfferDataProvider>().KeyToEntity(OfferId);
            }
        }

        /// <summary>
        /// Constructeur
        /// </summary>
        static WanakaOrderView()
        {
            #region WanakaOrder

            DeviceIdProperty.Changed += DeviceIdProperty_Changed;
            DeviceBrandIdProperty.Changed += DeviceBrandIdProperty_Changed;
            UsingDeviceProperty.Changed += UsingDeviceProperty_Changed;

            WanakaOrderViewInstance.Validating += WanakaOrderViewInstance_Validating;

            FarmIdProperty.Changing += FarmIdProperty_Changing;
            OfferIdProperty.Changing += OfferIdProperty_Changing;
            OfferIdProperty.Changed += OfferIdProperty_Changed;
            RiskOfLodgingProperty.Changed += RiskOfLodgingProperty_Changed;

            #endregion WanakaOrder
        }

        #region Code généré pour la vue Detail

        private static void OfferIdProperty_Changed(object sender, UpdatablePropertyChangedEventArgs<WanakaOrder, WanakaOrderView, Guid> e)
        {
            // Récupération de l'offre en cours
            var currentOffer = e.EntityView.Module.InstanceFor<LookupOfferDataProvider>().KeyToEntity(e.CurrentValue);

            // Si l'info risque de verse n'est pas nécessaire par l'offre : mise à "NON" par défaut
            if (currentOffer?.NeedRiskOfLodgingInfo == false)
            {
                e.EntityView.RiskOfLodging = false;
            }

            // Si L'info stade n'est pas nécessaire par l'offre : on efface la valeur
            if (currentOffer?.NeedStageGrowthInfo == false)
            {
                e.EntityView.WanakaStageGrowthId = null;
            }


            // S'il n'y a pas d'offre : on efface les informations relatives aux dates de livraison
            if (e.CurrentValue.IsNullOrEmpty())
            {
                e.EntityView.UsingDevice = false;
                e.EntityView.FirstDeliveryDate = null;
                e.EntityView.SecondDeliveryDate = null;
                e.EntityView.ThirdDeliveryDate = null;
                e.EntityView.FourthDeliveryDate = null;
            }

            // Si les dates de livraison ne sont pas demandées: effacer les dates correspondantes.
            if (e.EntityView.FirstDeliveryDateRightType == RightType.None)
            {
                e.EntityView.FirstDeliveryDate = null;
            }

            if (e.EntityView.SecondDeliveryDateRightType == RightType.None)
            {
                e.EntityView.SecondDeliveryDate = null;
            }

            if (e.EntityView.ThirdDeliveryDateRightType == RightType.None)
            {
                e.EntityView.ThirdDeliveryDate = null;
            }

            if (e.EntityView.FourthDeliveryDateRightType == RightType.None)
            {
                e.EntityView.FourthDeliveryDate = null;
            }

            if (!e.OldValue.IsNullOrEmpty()
                && e.EntityView.Module.InstanceFor<LookupOfferDataProvider>().KeyToEntity(e.OldValue).NeedOrganicIntakeFertilizingInfo == true
                && currentOffer != null && currentOffer.NeedOrganicIntakeFertilizingInfo != true)
            {
                foreach (var orderPlot in e.EntityView.OrderPlots)
                {
                    orderPlot.BeginEdit();
                    orderPlot.OrganicIntakeFreqId = null;
                    orderPlot.MainOrganicFertilizerId = null;
                }
            }
        }

        private static void OfferIdProperty_Changing(object sender, UpdatablePropertyChangingEventArgs<WanakaOrder, WanakaOrderView, Guid> e)
        {
            var oldOffer = e.EntityView.Module.InstanceFor<LookupOfferDataProvider>().KeyToEntity(e.ProposedValue);
            var newOffer = e.EntityView.Module.InstanceFor<LookupOfferDataProvider>().KeyToEntity(e.CurrentValue);

            e.BusinessResult.Merge(WanakaOrderRule.CanChangeOffer(e.EntityView.UpdatingEntity, newOffer, oldOffer));
        }

        private static void RiskOfLodgingProperty_Changed(object sender, UpdatablePropertyChangedEventArgs<WanakaOrder, WanakaOrderView, bool?> e)
        {
            // Effacer les informations d'apports organiques si pas de risque de verse
            if (e.CurrentValue == false)
            {
                foreach (var orderPlot in e.EntityView.OrderPlots)
                {
                    orderPlot.BeginEdit();
                    orderPlot.OrganicIntakeFreqId = null;
                    orderPlot.MainOrganicFertilizerId = null;
                }
            }
        }


        private static void WanakaOrderViewInstance_Validating(object sender, EntityInstancePropertyValidatingEventArgs<WanakaOrder, WanakaOrderView> e)
        {
            e.BusinessResult.Merge(WanakaOrderRule.Validating(e.EntityView.UpdatingEntity, e.EntityView.CurrentOffer));
        }

        /// <summary>
        /// Contrôle de la validité du changement d'exploitation
        /// </summary>
        /// <param name="e">P1:cf.BusinessResult;</param>
        private static void FarmIdProperty_Changing(object sender, UpdatablePropertyChangingEventArgs<WanakaOrder, WanakaOrderView, Guid> e)
        {
            if (e.EntityView.OrderPlots.Any(x=> !x.PlotId.IsNullOrEmpty()))
                e.BusinessResult.AddError(() => e.EntityView.FarmId, BusinessErrorKinds.Lookup.LookupBase, "Core.Wanaka.InputWanakaOrderForm.CantChangeFarm");
        }

        /// <summary>
        /// Traitement des dépendances liées au fait d'utiliser un appareil.
        /// </summary>
        /// <param name="e">P1:CurrentValue;</param>
        private static void UsingDeviceProperty_Changed(object sender, UpdatablePropertyChangedEventArgs<WanakaOrder, WanakaOrderView, bool?> e)
        {
            // Si on n'utilise pas de terminale, on réinitialise toutes les valeurs liées à l'utilisation de terminale.
            if (e.CurrentValue == false)
            {
                e.EntityView.DeviceBrandId = default(Nullable<Int32>);
                e.EntityView.DeviceId = default(Nullable<Int32>);
                e.EntityView.FormatFileId = default(Nullable<Int32>);
            }
        }

        /// <summary>
        /// Traitement des dépendances liées au changement de marque de l'appareil utilisé
        /// </summary>
        /// <param name="e">P1:CurrentValue;P2:oldValue</param>
        private static void DeviceBrandIdProperty_Changed(object sender, UpdatablePropertyChangedEventArgs<WanakaOrder, WanakaOrderView, Nullable<Int32>> e)
        {
            // Si la marque de la terminale a changé ou est vide : on efface les valeurs liées au modèle de terminale.
            if (!e.CurrentValue.HasValue || e.CurrentValue != e.OldValue)
            {
                e.EntityView.DeviceId = default(Nullable<Int32>);
                e.EntityView.FormatFileId = default(Nullable<Int32>);
            }
        }

        /// <summary>
        /// Traitement des dépendances liées à la sélection d'un modèle de terminale
        /// </summary>
        /// <param name="e">P1:CurrentValue;</param>
        private static void DeviceIdProperty_Changed(object sender, UpdatablePropertyChangedEventArgs<WanakaOrder, WanakaOrderView, Nullable<Int32>> e)
        {
            if (e.CurrentValue.HasValue)
            {
                LookupDeviceDataProvider providerSourceDevice = e.EntityView.Module.InstanceFor<LookupDeviceDataProvider>();
                e.EntityView.FormatFileId = providerSourceDevice.GetEntity(e.EntityView.DeviceId.Value).FormatFileId;
            }
            else
            {
                e.EntityView.FormatFileId = default(Nullable<Int32>);
            }
        }

        #region Calculated Properties for WanakaOrder

        #region SurfaceTotal

        [DependOn(nameof(OrderPlots) + "[AnyItems]." + nameof(WanakaOrderPlotView.Surface))]
        public decimal? SurfaceTotal
            => OrderPlots.Sum(x => x.Surface);

        #endregion SurfaceTotal

        #endregion Calculated Properties for WanakaOrder

        #region RightType

        [DependOn(nameof(OfferId))]
        public RightType UsingDeviceRightType
            => OfferId.IsNullOrEmpty() ? RightType.None : RightType.All;

        [DependOn(nameof(UsingDevice))]
        public RightType DeviceBrandRightType
            => UsingDevice.HasValue && UsingDevice.Value ? RightType.All : RightType.None;

        [DependOn(nameof(UsingDevice))]
        [DependOn(nameof(DeviceBrandId))]
        public RightType DeviceRightType
            => UsingDevice.HasValue && UsingDevice.Value ? (DeviceBrandId.HasValue ? RightType.All : RightType.Read)
                : RightType.None;

        [DependOn(nameof(UsingDevice))]
        [DependOn(nameof(DeviceBrandId))]
        public RightType FileFormatRightType
            => DeviceRightType;

        [DependOn(nameof(OfferId))]
        public RightType WanakaStageGrowthRightType
            => CurrentOffer?.NeedStageGrowthInfo == true ? RightType.All : RightType.None;
        
        [DependOn(nameof(OfferId))]
        public RightType RiskOfLodgingRightType
            => CurrentOffer?.NeedRiskOfLodgingInfo == true ? RightType.All : RightType.None;

        [DependOn(nameof(OfferId))]
        public RightType FirstDeliveryDateRightType
            => CurrentOffer?.NumberOfDeliveries >= 1 ? RightType.All : RightType.None;

        [DependOn(nameof(OfferId))]
        public RightType SecondDeliveryDateRightType
            => CurrentOffer?.NumberOfDeliveries >= 2 ? RightType.All : RightType.None;

        [DependOn(nameof(OfferId))]
        public RightType ThirdDeliveryDateRightType
            => CurrentOffer?.NumberOfDeliveries >= 3 ? RightType.All : RightType.None;

        [DependOn(nameof(OfferId))]
        public RightType FourthDeliveryDateRightType
            => CurrentOffer?.NumberOfDeliveries >= 4 ? RightType.All : RightType.None;

        #endregion RightType

        #region Libellés

        /// <summary>
        /// Le libellé du champs date de livraison : si une seule date de livraison est prise en compte par l'offre :
        /// charge le libellé "date de livraison" sinon "Date de livraison 1"
        /// </summary>
        [DependOn(nameof(OfferId))]
        public string FirstDeliveryDateLabel
        {
            get
            {
                if (CurrentOffer != null)
                {
                    if (CurrentOffer.NumberOfDeliveries == 1)
                        return ApplicationResources.Instance.GetString("Core.Wanaka.InputWanakaOrderForm.DeliveryDate");
                    if (CurrentOffer.NumberOfDeliveries == 2)
                        return ApplicationResources.Instance.GetString("Core.Wanaka.InputWanakaOrderForm.FirstDeliveryDateWithTwoDeliveries");
                    if (CurrentOffer.NumberOfDeliveries == 3 || CurrentOffer.NumberOfDeliveries == 4)
                        return ApplicationResources.Instance.GetString("Core.Wanaka.InputWanakaOrderForm.FirstDeliveryDateWithThreeOrFourDeliveries");
                }
                return "";
            }
        }

        /// <summary>
        /// Le libellé du champs date de livraison : si 2 date de livraison des prise en compte par l'offre ->
        /// charge le libellé "Date de livraison 2"
        /// </summary>
        [DependOn(nameof(OfferId))]
        public string SecondDeliveryDateLabel
        {
            get
            {
                if (CurrentOffer != null)
                {
                    if (CurrentOffer.NumberOfDeliveries == 2)
                        return ApplicationResources.Instance.GetString("Core.Wanaka.InputWanakaOrderForm.SecondDeliveryDateWithTwoDeliveries");
                    if (CurrentOffer.NumberOfDeliveries == 3 || CurrentOffer.NumberOfDeliveries == 4)
                        return ApplicationResources.Instance.GetString("Core.Wanaka.InputWanakaOrderForm.SecondDeliveryDateWithThreeOrFourDeliveries");
                }
                return "";
            }
        }

        /// <summary>
        /// Le libellé du champs date de livraison : si 3 date de livraison des prise en compte par l'offre ->
        /// charge le libellé "Date de livraison 3"
        /// </summary>
        [DependOn(nameof(OfferId))]
        public string ThirdDeliveryDateLabel
        {
            get
            {
                if (CurrentOffer != null)
                {
                    if (CurrentOffer.NumberOfDeliveries == 3)
                        return ApplicationResources.Instance.GetString("Core.Wanaka.InputWanakaOrderForm.ThirdDeliveryDateWithThreeDeliveries");
                    if (CurrentOffer.NumberOfDeliveries == 4)
                        return ApplicationResources.Instance.GetString("Core.Wanaka.InputWanakaOrderForm.ThirdDeliveryDateWithFourDeliveries");
                }
                return "";
            }
        }

        /// <summary>
        /// Le libellé du champs date de livraison : si 4 date de livraison des prise en compte par l'offre ->
        /// charge le libellé "Date de livraison 4"
        /// </summary>
        [DependOn(nameof(OfferId))]
        public string FourthDeliveryDateLabel
        {
            get
            {
                if (CurrentOffer != null && CurrentOffer.NumberOfDeliveries == 4)
                {
                    return ApplicationResources.Instance.GetString("Core.Wanaka.InputWanakaOrderForm.FourthDeliveryDateWithFourDeliveries");
                }
                return "";
            }
        }


        #endregion Libellés

        #region Organic inputs Fertilizing
        /// <summary>
        /// Définition du droit sur la catégorie des apports organiques
        /// </summary>
        [DependOn(nameof(OfferId))]
        [DependOn(nameof(RiskOfLodging))]
        public RightType OrganicInputFertilizingRightType
        {
            get
            {
                if (!CurrentOffer?.NeedOrganicIntakeFertilizingInfo == false 
                    || (CurrentOffer?.NeedRiskOfLodgingInfo == true && RiskOfLodging == true))
                {
                    return RightType.All;
                }
                return RightType.Read;
            }
        }
        #endregion

        #region Propriétés de la vue

        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public Guid Id
        {
            get { return GetValue<Guid>(IdProperty); }
            set { SetValue<Guid>(IdProperty, value); }
        }

        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public Guid FarmId
        {
            get { return GetValue<Guid>(FarmIdProperty); }
            set { SetValue<Guid>(FarmIdProperty, value); }
        }

        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public Guid HarvestYearId
        {
            get { return GetValue<Guid>(HarvestYearIdProperty); }
            set { SetValue<Guid>(HarvestYearIdProperty, value); }
        }

        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public Guid OfferId
        {
            get { return GetValue<Guid>(OfferIdProperty); }
            set { SetValue<Guid>(OfferIdProperty, value); }
        }

        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public int? DeviceBrandId
        {
            get { return GetValue<int?>(DeviceBrandIdProperty); }
            set { SetValue<int?>(DeviceBrandIdProperty, value); }
        }

        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public int? DeviceId
        {
            get { return GetValue<int?>(DeviceIdProperty); }
            set { SetValue<int?>(DeviceIdProperty, value); }
        }

        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public int? FormatFileId
        {
            get { return GetValue<int?>(FormatFileIdProperty); }
            set { SetValue<int?>(FormatFileIdProperty, value); }
        }

        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public int? WanakaStageGrowthId
        {
            get { return GetValue<int?>(WanakaStageGrowthIdProperty); }
            set { SetValue<int?>(WanakaStageGrowthIdProperty, value); }
        }

        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public bool? RiskOfLodging
        {
            get { return GetValue<bool?>(RiskOfLodgingProperty); }
            set { SetValue<bool?>(RiskOfLodgingProperty, value); }
        }

        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public bool? UsingDevice
        {
            get { return GetValue<bool?>(UsingDeviceProperty); }
            set { SetValue<bool?>(UsingDeviceProperty, value); }
        }

        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public DateTime? FirstDeliveryDate
        {
            get { return GetValue<DateTime?>(FirstDeliveryDateProperty); }
            set { SetValue<DateTime?>(FirstDeliveryDateProperty, value); }
        }

        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public DateTime? SecondDeliveryDate
        {
            get { return GetValue<DateTime?>(SecondDeliveryDateProperty); }
            set { SetValue<DateTime?>(SecondDeliveryDateProperty, value); }
        }

        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public DateTime? ThirdDeliveryDate
        {
            get { return GetValue<DateTime?>(ThirdDeliveryDateProperty); }
            set { SetValue<DateTime?>(ThirdDeliveryDateProperty, value); }
        }

        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public DateTime? FourthDeliveryDate
        {
            get { return GetValue<DateTime?>(FourthDeliveryDateProperty); }
            set { SetValue<DateTime?>(FourthDeliveryDateProperty, value); }
        }

        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public ListView<WanakaOrderPlotView> OrderPlots
        {
            get { return GetValue<ListView<WanakaOrderPlotView>>(OrderPlotsProperty); }
        }

        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityInstanceProperty<WanakaOrder, WanakaOrderView> WanakaOrderViewInstance =
            new EntityInstanceProperty<WanakaOrder, WanakaOrderView>();

        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityValueProperty<WanakaOrder, WanakaOrderView, Guid> IdProperty =
            new EntityValueProperty<WanakaOrder, WanakaOrderView, Guid>("Id");

        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityValueProperty<WanakaOrder, WanakaOrderView, Guid> FarmIdProperty =
            new EntityValueProperty<WanakaOrder, WanakaOrderView, Guid>("FarmId");

        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityValueProperty<WanakaOrder, WanakaOrderView, Guid> HarvestYearIdProperty =
            new EntityValueProperty<WanakaOrder, WanakaOrderView, Guid>("HarvestYearId");

        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityValueProperty<WanakaOrder, WanakaOrderView, Guid> OfferIdProperty =
            new EntityValueProperty<WanakaOrder, WanakaOrderView, Guid>("OfferId");

        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityValueProperty<WanakaOrder, WanakaOrderView, int?> DeviceBrandIdProperty =
            new EntityValueProperty<WanakaOrder, WanakaOrderView, int?>("DeviceBrandId");

        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityValueProperty<WanakaOrder, WanakaOrderView, int?> DeviceIdProperty =
            new EntityValueProperty<WanakaOrder, WanakaOrderView, int?>("DeviceId");

        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityValueProperty<WanakaOrder, WanakaOrderView, int?> FormatFileIdProperty =
            new EntityValueProperty<WanakaOrder, WanakaOrderView, int?>("FormatFileId");

        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityValueProperty<WanakaOrder, WanakaOrderView, int?> WanakaStageGrowthIdProperty =
            new EntityValueProperty<WanakaOrder, WanakaOrderView, int?>("WanakaStageGrowthId");

        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityValueProperty<WanakaOrder, WanakaOrderView, bool?> RiskOfLodgingProperty =
            new EntityValueProperty<WanakaOrder, WanakaOrderView, bool?>("RiskOfLodging");

        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityValueProperty<WanakaOrder, WanakaOrderView, bool?> UsingDeviceProperty =
            new EntityValueProperty<WanakaOrder, WanakaOrderView, bool?>("UsingDevice");

        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityValueProperty<WanakaOrder, WanakaOrderView, DateTime?> FirstDeliveryDateProperty =
            new EntityValueProperty<WanakaOrder, WanakaOrderView, DateTime?>("FirstDeliveryDate");

        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityValueProperty<WanakaOrder, WanakaOrderView, DateTime?> SecondDeliveryDateProperty =
            new EntityValueProperty<WanakaOrder, WanakaOrderView, DateTime?>("SecondDeliveryDate");

        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityValueProperty<WanakaOrder, WanakaOrderView, DateTime?> ThirdDeliveryDateProperty =
            new EntityValueProperty<WanakaOrder, WanakaOrderView, DateTime?>("ThirdDeliveryDate");

        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityValueProperty<WanakaOrder, WanakaOrderView, DateTime?> FourthDeliveryDateProperty =
            new EntityValueProperty<WanakaOrder, WanakaOrderView, DateTime?>("FourthDeliveryDate");

        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityListProperty<WanakaOrder, WanakaOrderView, WanakaOrderPlot, WanakaOrderPlotView> OrderPlotsProperty =
            new EntityListProperty<WanakaOrder, WanakaOrderView, WanakaOrderPlot, WanakaOrderPlotView>("OrderPlots");

        #endregion Propriétés de la vue
    }



    #endregion Code généré pour la vue Detail
}
