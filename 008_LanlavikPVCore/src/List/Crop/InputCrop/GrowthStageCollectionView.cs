/*
 * Presents a GrowthStageCollection entity as a view whose Capacity, Count and Item members each
 * read and write through one static property descriptor handed to the base class GetValue and
 * SetValue. Capacity and Count are int values that can be set, while Item is a reference that
 * hands back a GrowthStageView and has no setter here.
 */
using Lanlavik.Windows.Data;
using Lanlavik.Windows.Data.PropertyDescription;
using System.Collections.Generic;
using System.Data;
namespace Lanlavik.PV.Core.List.Crop.InputCrop
{
    public class GrowthStageCollectionView : EntityViewBase<PV.Common.List.Crop.GrowthStageCollection>
    {
        /// <summary>
        /// Descriptor for the view instance itself; unlike the other descriptors it is built
        /// without a property name.
        /// </summary>
        public static readonly EntityInstanceProperty<PV.Common.List.Crop.GrowthStageCollection, GrowthStageCollectionView> GrowthStageCollectionViewInstance =
            new EntityInstanceProperty<PV.Common.List.Crop.GrowthStageCollection, GrowthStageCollectionView>(); // not mandatory

        /// <summary>
        /// Each descriptor is static, so one instance is shared by every view of this type and is
        /// what the accessors below pass to GetValue or SetValue.
        /// </summary>
        public static readonly EntityValueProperty<PV.Common.List.Crop.GrowthStageCollection, GrowthStageCollectionView, int>
            CapacityProperty = new EntityValueProperty<PV.Common.List.Crop.GrowthStageCollection, GrowthStageCollectionView, int>("Capacity"); // not mandatory

        public static readonly EntityValueProperty<PV.Common.List.Crop.GrowthStageCollection, GrowthStageCollectionView, int>
            CountProperty = new EntityValueProperty<PV.Common.List.Crop.GrowthStageCollection, GrowthStageCollectionView, int>("Count"); // not mandatory

        /// <summary>
        /// Item is a reference descriptor typed to pair the GrowthStage entity with
        /// GrowthStageView, so reading it yields a view rather than the raw entity.
        /// </summary>
        public static readonly EntityReferenceProperty<PV.Common.List.Crop.GrowthStageCollection, GrowthStageCollectionView, PV.Common.List.Crop.GrowthStage, GrowthStageView>
            ItemProperty = new EntityReferenceProperty<PV.Common.List.Crop.GrowthStageCollection, GrowthStageCollectionView, PV.Common.List.Crop.GrowthStage, GrowthStageView>("Item"); // not mandatory

        #region Public Properties

        #region Capacity

        /// <summary>
        /// Gets or sets the value of the Capacity property.
        /// </summary>
        public int Capacity
        {
            get { return this.GetValue(CapacityProperty); }
            set { this.SetValue(CapacityProperty, value); }
        }

        #endregion Capacity

        #region Count

        /// <summary>
        /// Gets or sets the value of the Count property.
        /// </summary>
        public int Count
        {
            get { return this.GetValue(CountProperty); }
            set { this.SetValue(CountProperty, value); }
        }

        #endregion Count

        #region Item

        /// <summary>
        /// Gets the value of the Item property.
        /// </summary>
        public GrowthStageView Item
        {
            // There is no setter, so Item can only be read through this view.
            get { return this.GetValue(ItemProperty); }
        }

        #endregion Item

        #endregion Properties
    }
}
