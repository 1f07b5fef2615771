/*
 * Declares an entity view over a CityPV collection whose only member is a static instance
 * descriptor tied to that entity and view type.
 */
using Lanlavik.PV.Common.List.City;
using Lanlavik.Windows.Data;
using Lanlavik.Windows.Data.PropertyDescription;

namespace Lanlavik.PV.Core.List.City.InputCityPV
{
    /// <summary>
    /// EntityView permettant de saisir une collection de CityPV
    /// </summary>
    public class CityPVCollectionView : EntityViewBase<CityPVCollection>
    {
        public CityPVCollectionView()
        {
        }

        /// <summary>
        /// Static descriptor shared by every view of this type.
        /// </summary>
        public static readonly EntityInstanceProperty<CityPVCollection, CityPVCollectionView> InputCityCollectionViewInstance = new EntityInstanceProperty<CityPVCollection, CityPVCollectionView>();
    }
}
