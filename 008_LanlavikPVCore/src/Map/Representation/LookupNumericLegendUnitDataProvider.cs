using Lanlavik.PV.Common.List.Unit;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Lanlavik.PV.Core.Map.Representation
{
    /// <summary>
    /// Provider de Business avec cache des unités de l'index numérique
    /// </summary>
    public class LookupNumericLegendUnitDataProvider : Lanlavik.Data.BusinessDataProviderBase
    {
        #region Fields

        /// <summary>
        /// Référence sur la Description de l'objet
        /// </summary>
        public static readonly Data.BusinessDataProviderDescription<LookupNumericLegendUnitDataProvider> Description = new Data.BusinessDataProviderDescription<LookupNumericLegendUnitDataProvider>(ComponentModel.ObjectScope.Execution);

        private List<NumericLegendUnit> _items;
        private Dictionary<Guid, NumericLegendUnit> _itemsIndex;

        #endregion

        #region Properties

        /// <summary>
        /// Getteur des unités de mesure
        /// </summary>
        public IEnumerable<NumericLegendUnit> Items
        {
            get { return _items; }
        }
        #endregion

        #region Methods


        /// <summary>
        /// Reset le cache
        /// </summary>
        /// <param name="items"></param>
        public void Reset(List<NumericLegendUnit> items)
        {
            _items = items;
            // ToDictionary throws on a duplicate Id, so the list passed here must hold unique
            // units.
            _itemsIndex = _items.ToDictionary(item => item.Id);
        }


        /// <summary>
        /// Obtenir une unité
        /// </summary>
        public NumericLegendUnit Get(Guid id)
        {
            NumericLegendUnit result;
            // aller voir dans la liste des unités chargées si l'id y est présent
            if (!_itemsIndex.TryGetValue(id, out result))
            {
                // Si il n'y est pas, on crée une unité à part basée sur les informations du référentiel unité
                var unit = InstanceFor<Core.List.Unit.LookupUnitDataProvider>(Core.List.Unit.LookupUnitDataProvider.ApplicationDescription).GetEntity(id);
                // An id not in the theme's list still resolves, through the unit reference data,
                // so units from stored settings can be shown.
                result = new NumericLegendUnit(unit.Id, unit.Name, unit.Symbol);
            }
            return result;
        }

        #endregion
    }
}
