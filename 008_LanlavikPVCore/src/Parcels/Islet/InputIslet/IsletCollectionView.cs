using Lanlavik.Windows.Data;
using Lanlavik.Windows.Data.PropertyDescription;
using System.Runtime.CompilerServices;
using Lanlavik.PV.Common.Parcels.Islet;

namespace Lanlavik.PV.Core.Parcels.Islet.InputIslet
{
    /// <summary>
    /// Liste des îlots
    /// </summary>
    public class IsletCollectionView :
        EntityViewBase<IsletCollection>
    {
        #region Properties


        /// <summary>
        /// Instance property of <see cref="IsletCollectionView"/> to get a <see cref="IsletCollection"/> instance.
        /// <para>The value can be set to re-initialize the <see cref="IsletCollectionView"/> with a specific <see cref="IsletCollectionView"/> instance.</para>
        /// </summary>
        public static readonly EntityInstanceProperty<IsletCollection, IsletCollectionView> IsletCollectionViewInstance = new EntityInstanceProperty<IsletCollection, IsletCollectionView>();


        /// <summary>
        /// Identifiant du Count property of <see cref="IsletCollectionView"/>.
        /// </summary>
        public static readonly EntityValueProperty<IsletCollection, IsletCollectionView, int> CountProperty = new EntityValueProperty<IsletCollection, IsletCollectionView, int>("Count");

        /// <summary>               
        /// Nombre d'îlots
        /// </summary>
        public int Count
        {
            get
            {
                // Count is read and written through CountProperty, the value store of
                // EntityViewBase, not through a field, so a change flows through SetValue like any
                // other entity value.
                return GetValue<int>(CountProperty);
            }
            set
            {
                SetValue<int>(CountProperty, value);
            }
        }


        /// <summary>
        /// Identifiant du Item property of <see cref="IsletCollectionView"/>.
        /// </summary>
        public static readonly EntityReferenceProperty<IsletCollection, IsletCollectionView, Common.Parcels.Islet.Islet, IsletView> ItemProperty = new EntityReferenceProperty<IsletCollection, IsletCollectionView, Common.Parcels.Islet.Islet, IsletView>("Item");

        /// <summary>               
        /// Ilot  
        /// </summary>
        public IsletView Item
        {
            get
            {
                // Item has no setter; the view only reads the reference held in ItemProperty, and
                // the base class returns it as an IsletView wrapping the Islet entity.
                return GetValue<IsletView>(ItemProperty);
            }
        }


        #endregion Properties



        #region Constructors

        /// <summary>
        /// Initialise une nouvelle instance de la classe <see cref="IsletCollectionView"/>.
        /// </summary>
        public IsletCollectionView()
            : base()
        {
        }
        #endregion Constructors

    }
}
