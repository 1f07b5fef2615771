/*
 * Exposes a MeadowExportCollection to the data-binding layer as a view with Capacity, Count and
 * the Item element. Each of these is declared through a static property descriptor, named by the
 * string passed to its constructor.
 */
using System.Windows;

using Lanlavik.Windows.Data;
using Lanlavik.Windows.Data.PropertyDescription;
using Lanlavik.PV.Common.List.Crop;


namespace Lanlavik.PV.Core.List.Crop.InputCrop
{
    public class MeadowExportCollectionView : EntityViewBase<MeadowExportCollection>
    {
        /// <summary>
        /// Descriptor for the view instance itself, alongside the per-member descriptors below.
        /// </summary>
        public static readonly EntityInstanceProperty<MeadowExportCollection, MeadowExportCollectionView> MeadowExportCollectionViewInstance = new EntityInstanceProperty<MeadowExportCollection, MeadowExportCollectionView>();

        public static readonly EntityValueProperty<MeadowExportCollection, MeadowExportCollectionView, int> CapacityProperty = new EntityValueProperty<MeadowExportCollection, MeadowExportCollectionView, int>("Capacity");

        public int Capacity
        {
            get { return GetValue(CapacityProperty); }
            set { SetValue(CapacityProperty, value); }
        }

        public static readonly EntityValueProperty<MeadowExportCollection, MeadowExportCollectionView, int> CountProperty = new EntityValueProperty<MeadowExportCollection, MeadowExportCollectionView, int>("Count");

        public int Count
        {
            get { return GetValue(CountProperty); }
            set { SetValue(CountProperty, value); }
        }

        /// <summary>
        /// Item is wrapped in a MeadowExportView and has only a getter, so the view can read the
        /// referenced element but cannot replace it. Capacity and Count have setters that go
        /// through SetValue.
        /// </summary>
        public static readonly EntityReferenceProperty<MeadowExportCollection, MeadowExportCollectionView, MeadowExport, MeadowExportView> ItemProperty = new EntityReferenceProperty<MeadowExportCollection, MeadowExportCollectionView, MeadowExport, MeadowExportView>("Item");

        public MeadowExportView Item
        {
            get { return GetValue(ItemProperty); }
        }
    }
}
