/*
 * Exposes a SoilKindCollection as a bindable view. Static descriptors are registered by property
 * name, and wrapper properties read and write through GetValue and SetValue.
 */
using Lanlavik.PV.Common.List.SoilKind;
using Lanlavik.Windows.Data.PropertyDescription;

namespace Lanlavik.PV.Core.List.SoilKind.InputSoilKind
{
    using SoilKind = Lanlavik.PV.Common.List.SoilKind.SoilKind;

    public class SoilKindCollectionView : Lanlavik.Windows.Data.EntityViewBase<SoilKindCollection>
    {
        /// <summary>
        /// Instance-level descriptor tying the collection entity to this view type.
        /// </summary>
        public static readonly EntityInstanceProperty<SoilKindCollection, SoilKindCollectionView> SoilKindCollectionViewInstance = new EntityInstanceProperty<SoilKindCollection, SoilKindCollectionView>();
        public static readonly EntityValueProperty<SoilKindCollection, SoilKindCollectionView, int> CapacityProperty = new EntityValueProperty<SoilKindCollection, SoilKindCollectionView, int>(nameof(Capacity));
        public static readonly EntityValueProperty<SoilKindCollection, SoilKindCollectionView, int> CountProperty = new EntityValueProperty<SoilKindCollection, SoilKindCollectionView, int>(nameof(Count));
        /// <summary>
        /// Reference descriptor pairing SoilKind with SoilKindView, so the Item getter yields a
        /// view rather than the raw entity.
        /// </summary>
        public static readonly EntityReferenceProperty<SoilKindCollection, SoilKindCollectionView, SoilKind, SoilKindView> ItemProperty = new EntityReferenceProperty<SoilKindCollection, SoilKindCollectionView, SoilKind, SoilKindView>(nameof(Item));

        public int Capacity
        {
            get { return GetValue<int>(CapacityProperty); }
            set { SetValue<int>(CapacityProperty, value); }
        }

        public int Count
        {
            get { return GetValue<int>(CountProperty); }
            set { SetValue<int>(CountProperty, value); }
        }

        /// <summary>
        /// Read-only wrapper: it has a getter only, so Item cannot be assigned through this view.
        /// </summary>
        public SoilKindView Item
        {
            get { return GetValue<SoilKindView>(ItemProperty); }
        }
    }
}
