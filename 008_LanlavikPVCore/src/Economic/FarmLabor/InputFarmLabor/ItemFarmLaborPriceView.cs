using System;
using Lanlavik.Windows.Data.PropertyDescription;
using Lanlavik.Windows.Data;
using Lanlavik.Data;
using Lanlavik.PV.Common.Economic.FarmLabor;
using Lanlavik.PV.Common.Economic.Equipment;
using Lanlavik.PV.Common.Parcels;
using Lanlavik.Rights;

namespace Lanlavik.PV.Core.Economic.FarmLabor.InputFarmLabor
{
    /// <summary>
    /// Représente une <see cref="ItemFarmLaborPriceView"/>.
    /// </summary>
    public class ItemFarmLaborPriceView : EntityViewBase<ItemFarmLaborPrice>
    {
        [System.CodeDom.Compiler.GeneratedCodeAttribute("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityInstanceProperty<ItemFarmLaborPrice, ItemFarmLaborPriceView> ItemFarmLaborPriceViewInstance = new EntityInstanceProperty<ItemFarmLaborPrice, ItemFarmLaborPriceView>();

        [System.CodeDom.Compiler.GeneratedCodeAttribute("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityValueProperty<ItemFarmLaborPrice, ItemFarmLaborPriceView, Guid> IdProperty = new EntityValueProperty<ItemFarmLaborPrice, ItemFarmLaborPriceView, Guid>("Id");

        [System.CodeDom.Compiler.GeneratedCodeAttribute("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityValueProperty<ItemFarmLaborPrice, ItemFarmLaborPriceView, decimal?> PriceProperty = new EntityValueProperty<ItemFarmLaborPrice, ItemFarmLaborPriceView, decimal?>("Price");

        [System.CodeDom.Compiler.GeneratedCodeAttribute("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityValueProperty<ItemFarmLaborPrice, ItemFarmLaborPriceView, DateTime?> StartingDateProperty = new EntityValueProperty<ItemFarmLaborPrice, ItemFarmLaborPriceView, DateTime?>("StartingDate");

        [System.CodeDom.Compiler.GeneratedCodeAttribute("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityValueProperty<ItemFarmLaborPrice, ItemFarmLaborPriceView, DateTime?> EndingDateProperty = new EntityValueProperty<ItemFarmLaborPrice, ItemFarmLaborPriceView, DateTime?>("EndingDate");

        /// <summary>
        /// Adds the handlers once for the type; each forwards the event to the row it concerns.
        /// </summary>
        static ItemFarmLaborPriceView()
        {
            StartingDateProperty.Changing += (sender, e) => e.EntityView.StartingDateProperty_Changing(sender, e);
            StartingDateProperty.Changed += (sender, e) => e.EntityView.StartingDateProperty_Changed(sender, e);
            ItemFarmLaborPriceViewInstance.Validating += (sender, e) => e.EntityView.ItemFarmLaborPriceViewInstance_Validating(sender, e);
            ItemFarmLaborPriceViewInstance.SetDefaultValues += (sender, e) => e.EntityView.ItemFarmLaborPriceViewInstance_SetDefaultValues(sender, e);
            PriceProperty.Changing += (sender, e) => e.EntityView.PriceProperty_Changing(sender, e);
        }

        [DependOn(nameof(Price))]
        public decimal? HourPrice
        {
            get => Price * 60;
            set => Price = value / 60;
        }

        private void ItemFarmLaborPriceViewInstance_SetDefaultValues(object sender, Lanlavik.Windows.Data.PropertyDescription.EntityInstancePropertySetDefaultValuesEventArgs<ItemFarmLaborPrice, ItemFarmLaborPriceView> e)
        {
            e.NewEntity.Id = Guid.NewGuid();
        }

        private void ItemFarmLaborPriceViewInstance_Validating(object sender, EntityInstancePropertyValidatingEventArgs<ItemFarmLaborPrice, ItemFarmLaborPriceView> e)
        {
            if (e.EntityView.StartingDate == null && e.EntityView.PreviousItem != null)
            {
                e.BusinessResult.AddError(() => e.EntityView.StartingDate, BusinessErrorKindsPV.FieldRef.Required, "Core.Economic.FarmLabor.InputFarmLaborPriceForm.NoBeginDate");
            }
        }

        private void StartingDateProperty_Changing(object sender, Lanlavik.Windows.Data.PropertyDescription.UpdatablePropertyChangingEventArgs<ItemFarmLaborPrice, ItemFarmLaborPriceView, DateTime?> e)
        {
            ItemFarmLaborPriceView previousItem = e.EntityView.PreviousItem;
            if (previousItem != null && previousItem.StartingDate != null)
            {
                if (e.ProposedValue <= previousItem.StartingDate)
                {
                    e.BusinessResult.AddError(() => e.EntityView.StartingDate, BusinessErrorKindsPV.FieldRef.Consistency, "Core.Economic.FarmLabor.InputFarmLaborPriceForm.TooSmallStartDate", previousItem.StartingDate.Value.ToShortDateString());
                }

            }

            ItemFarmLaborPriceView nextItem = e.EntityView.NextItem;
            if (nextItem != null && nextItem.StartingDate != null)
            {
                if (e.ProposedValue >= nextItem.StartingDate)
                {
                    e.BusinessResult.AddError(() => e.EntityView.StartingDate, BusinessErrorKindsPV.FieldRef.Consistency, "Core.Economic.FarmLabor.InputFarmLaborPriceForm.TooLargeStartDate", nextItem.StartingDate.Value.ToShortDateString());
                }
            }

            if (e.ProposedValue == null && e.EntityView.PreviousItem != null)
            {
                e.BusinessResult.AddError(() => e.EntityView.StartingDate, BusinessErrorKindsPV.FieldRef.Required, "Core.Economic.FarmLabor.InputFarmLaborPriceForm.NoBeginDate");
            }
        }

        private void PriceProperty_Changing(object sender, Lanlavik.Windows.Data.PropertyDescription.UpdatablePropertyChangingEventArgs<ItemFarmLaborPrice, ItemFarmLaborPriceView, decimal?> e)
        {
            if (e.ProposedValue != null)
            {
                if (e.ProposedValue < 0)
                {
                    e.BusinessResult.AddError(() => e.EntityView.HourPrice, BusinessErrorKindsPV.FieldRef.Consistency, "Core.Economic.FarmLabor.InputFarmLaborPriceForm.NegativePrice");
                }
            }
        }

        /// <summary>
        /// Gets the <see cref="FarmLaborPriceView"/>.
        /// </summary>
        public FarmLaborPriceView FarmLaborPriceView
        {
            get { return ParentView as FarmLaborPriceView; }
        }

        [System.CodeDom.Compiler.GeneratedCodeAttribute("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public Guid Id
        {
            get { return GetValue(IdProperty); }
            set { SetValue(IdProperty, value); }
        }

        [System.CodeDom.Compiler.GeneratedCodeAttribute("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public decimal? Price
        {
            get { return GetValue(PriceProperty); }
            set { SetValue(PriceProperty, value); }
        }

        [System.CodeDom.Compiler.GeneratedCodeAttribute("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public DateTime? StartingDate
        {
            get { return GetValue(StartingDateProperty); }
            set { SetValue(StartingDateProperty, value); }
        }

        [System.CodeDom.Compiler.GeneratedCodeAttribute("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public DateTime? EndingDate
        {
            get { return GetValue(EndingDateProperty); }
            set { SetValue(EndingDateProperty, value); }
        }

        public ItemFarmLaborPriceView PreviousItem
        {
            get
            {
                int indexCurrentItem = FarmLaborPriceView.FarmLaborPrices.IndexOf(this);
                if (indexCurrentItem == 0 || indexCurrentItem == -1)
                    // above to nothing or at first position in list
                    return null;

                if (FarmLaborPriceView.FarmLaborPrices.Count > 1)
                    return FarmLaborPriceView.FarmLaborPrices[indexCurrentItem - 1];
                else
                    return null;
            }
        }

        public ItemFarmLaborPriceView NextItem
        {
            get
            {
                if (FarmLaborPriceView.FarmLaborPrices.Count == 1)
                    return null;

                int indexCurrentItem = FarmLaborPriceView.FarmLaborPrices.IndexOf(this);
                if (indexCurrentItem == FarmLaborPriceView.FarmLaborPrices.Count - 1)
                    // under nothing or at last indice
                    return null;

                return FarmLaborPriceView.FarmLaborPrices[indexCurrentItem + 1];
            }
        }

        private void StartingDateProperty_Changed(object sender, Lanlavik.Windows.Data.PropertyDescription.UpdatablePropertyChangedEventArgs<ItemFarmLaborPrice, ItemFarmLaborPriceView, DateTime?> e)
        {
            if (e.EntityView.PreviousItem != null)
            {
                e.EntityView.PreviousItem.UpdateEndingDate();
            }
        }

        public void UpdateEndingDate()
        {
            DateTime? newEndingDate = null;
            if (NextItem != null)
            {
                newEndingDate = NextItem.StartingDate.Value.AddDays(-1);
            }

            if (EndingDate != newEndingDate)
            {
                BeginEdit();
                EndingDate = newEndingDate;
                EndEdit();
            }
        }

        public RightType StartingDateRightType
        {
            get
            {
                if (FarmLaborPriceView.FarmLaborPrices.IndexOf(this) == 0)
                    return RightType.Read;
                else
                    return RightType.Write;
            }
        }
    }
}
