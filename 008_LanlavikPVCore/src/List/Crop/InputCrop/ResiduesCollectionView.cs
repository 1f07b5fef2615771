/*
 * Wraps a ResiduesCollection in a bindable view. Its Capacity and Count map to int value
 * descriptors, and its Item maps to a ResiduesView through a reference descriptor.
 */
using System.Windows;

using Lanlavik.Windows.Data;
using Lanlavik.Windows.Data.PropertyDescription;
using Lanlavik.PV.Common.List.Crop;


namespace Lanlavik.PV.Core.List.Crop.InputCrop
{
    public class ResiduesCollectionView : EntityViewBase<ResiduesCollection>
    {
        public static readonly EntityInstanceProperty<ResiduesCollection, ResiduesCollectionView> ResiduesCollectionViewInstance = new EntityInstanceProperty<ResiduesCollection, ResiduesCollectionView>();

        public static readonly EntityValueProperty<ResiduesCollection, ResiduesCollectionView, int> CapacityProperty = new EntityValueProperty<ResiduesCollection, ResiduesCollectionView, int>("Capacity");

        /// <summary>
        /// Capacity and Count read and write through GetValue and SetValue with their static
        /// descriptors, rather than holding fields of their own.
        /// </summary>
        public int Capacity
        {
            get { return GetValue(CapacityProperty); }
            set { SetValue(CapacityProperty, value); }
        }

        public static readonly EntityValueProperty<ResiduesCollection, ResiduesCollectionView, int> CountProperty = new EntityValueProperty<ResiduesCollection, ResiduesCollectionView, int>("Count");

        public int Count
        {
            get { return GetValue(CountProperty); }
            set { SetValue(CountProperty, value); }
        }

        /// <summary>
        /// The reference descriptor turns the Residues element into a ResiduesView, and the
        /// property has no setter.
        /// </summary>
        public static readonly EntityReferenceProperty<ResiduesCollection, ResiduesCollectionView, Residues, ResiduesView> ItemProperty = new EntityReferenceProperty<ResiduesCollection, ResiduesCollectionView, Residues, ResiduesView>("Item");

        public ResiduesView Item
        {
            get { return GetValue(ItemProperty); }
        }
    }
}
