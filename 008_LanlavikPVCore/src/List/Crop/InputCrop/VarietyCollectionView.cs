/*
 * Presents a VarietyCollection as a view. Capacity and Count are int values read and written
 * through static descriptors, and Item is exposed as a VarietyView, the type that carries the
 * variety linking and validation logic.
 */
using System.Windows;

using Lanlavik.Windows.Data;
using Lanlavik.Windows.Data.PropertyDescription;
using Lanlavik.PV.Common.List.Crop;


namespace Lanlavik.PV.Core.List.Crop.InputCrop
{
    public class VarietyCollectionView : EntityViewBase<VarietyCollection>
    {
        /// <summary>
        /// Instance descriptor for the collection view as a whole.
        /// </summary>
        public static readonly EntityInstanceProperty<VarietyCollection, VarietyCollectionView> VarietyCollectionViewInstance = new EntityInstanceProperty<VarietyCollection, VarietyCollectionView>();

        public static readonly EntityValueProperty<VarietyCollection, VarietyCollectionView, int> CapacityProperty = new EntityValueProperty<VarietyCollection, VarietyCollectionView, int>("Capacity");

        public int Capacity
        {
            get { return GetValue(CapacityProperty); }
            set { SetValue(CapacityProperty, value); }
        }

        public static readonly EntityValueProperty<VarietyCollection, VarietyCollectionView, int> CountProperty = new EntityValueProperty<VarietyCollection, VarietyCollectionView, int>("Count");

        public int Count
        {
            get { return GetValue(CountProperty); }
            set { SetValue(CountProperty, value); }
        }

        /// <summary>
        /// Item has no setter, so the view only reads the element through its reference descriptor
        /// and returns it wrapped as a VarietyView.
        /// </summary>
        public static readonly EntityReferenceProperty<VarietyCollection, VarietyCollectionView, Variety, VarietyView> ItemProperty = new EntityReferenceProperty<VarietyCollection, VarietyCollectionView, Variety, VarietyView>("Item");

        public VarietyView Item
        {
            get { return GetValue(ItemProperty); }
        }
    }
}
