/*
 * Builds the units used by numeric legends. It loads selectable LookupUnit entries through the
 * application-scoped LookupUnitDataProvider and fetches single units by id. It also derives
 * composite NumericLegendUnit values that place a base unit under either the unit returned by
 * GetUnitU or the main currency from the country info. Both derivations treat a percentage base
 * unit apart, and each derived unit keeps the base unit's id.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Globalization;
using Lanlavik.PV.Common.List.Unit;
using Lanlavik.PV.Core.List.Unit;
using Lanlavik.Windows.Data.Internal;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.Right;
using Lanlavik.ComponentModel;

namespace Lanlavik.PV.Core.Map.Representation
{
    /// <summary>
    /// Moyen de récupérer des unités à partir des GUID definis pour gérer les legendes numeriques calcul
    /// </summary>
    public static class NumericLegendHelper
    {
        /// <summary>
        /// Only units marked selectable are requested, with items and translations loaded. The
        /// result goes through module.CheckBusinessResult before its value is copied into a new
        /// list.
        /// </summary>
        public static List<LookupUnit> LoadUnits(IUIModule module, UnitKinds unitKinds, UnitVisibilityKind unitVisibilityKind)
        {
            // charger les unités des bases
            LookupUnitFilter filter = new LookupUnitFilter()
            {
                UnitKinds = unitKinds,
                UnitVisibility = unitVisibilityKind,
                UnitUsageKinds = UnitUsageKinds.Selectable,
                HasFooterNotifier = false
            };

            // On charge toutes les informations
            filter.LoadingLevel = Common.LoadingLevel.LoadItemAndTransaltion;

            // Récupération des unites sources de la catégorie demandée
            Lanlavik.Data.BusinessResult<List<LookupUnit>> result = module.InstanceFor<LookupUnitDataProvider>(LookupUnitDataProvider.ApplicationDescription).GetEntities(filter);
            module.CheckBusinessResult(result);

            return result.Value.ToList();
        }

        public static LookupUnit GetUnit(IUIModule module, Guid id)
        {
            return module.InstanceFor<LookupUnitDataProvider>(LookupUnitDataProvider.ApplicationDescription).GetEntity(id);
        }

        public static LookupUnit GetUnitU(IUIModule module)
        {
            return GetUnit(module, new Guid("5091D672-BAF9-4A96-A182-3AC59C95F018"));
        }

        public static LookupUnit GetUnitPercent(IUIModule module)
        {
            return GetUnit(module, new Guid("AE8FC40A-A496-4F06-98E7-A72EB091E1A7"));
        }

        public static NumericLegendUnit GetFertiUnit(IUIModule module, LookupUnit baseUnit)
        {
            // A percentage base unit is kept as it is, with its own id, name and symbol. Any other
            // kind becomes a ratio: with GetUnitU symbol "u" and base symbol "ha", the name is
            // spaced as "u-name / ha-name" and the symbol is "u/ha".
            if (baseUnit.UnitKinds == UnitKinds.Percentage)
            {
                return new NumericLegendUnit(baseUnit);
            }
            else
            {
                LookupUnit unitU = GetUnitU(module);
                return new NumericLegendUnit(baseUnit.Id,
                                        string.Format(CultureInfo.InvariantCulture, "{0} / {1}", unitU.Name, baseUnit.Name),
                                        string.Format(CultureInfo.InvariantCulture, "{0}/{1}", unitU.Symbol, baseUnit.Symbol));
            }
        }

        public static NumericLegendUnit GetCurrencyUnit(LookupUnit baseUnit)
        {
            // The currency comes from the context's country info function, so this derivation
            // needs no module.
            var currency = PVContextManager.GetCountryInfoFunction().MainCurrency;

            // A percentage base gives the bare currency. A surface base uses a localized resource
            // string as the divisor, in both name and symbol, instead of the base unit's name. Any
            // other kind divides by the base unit, so currency symbol "€" and base symbol "t" give
            // "€/t".
            if (baseUnit.UnitKinds == UnitKinds.Percentage)
            {
                return new NumericLegendUnit(baseUnit.Id, currency.CurrencyLabel, currency.CurrencySymbol);
            }
            else if (baseUnit.UnitKinds == UnitKinds.SurfaceArea)
            {
                string incon = ApplicationResources.Instance.GetString("Core.Economic.Action.CostGraph.ThousandFootMin");
                return new NumericLegendUnit(baseUnit.Id,
                                            string.Format(CultureInfo.InvariantCulture, "{0} / {1}", currency.CurrencyLabel, incon),
                                            string.Format(CultureInfo.InvariantCulture, "{0}/{1}", currency.CurrencySymbol, incon));
            }
            else
            {
                return new NumericLegendUnit(baseUnit.Id,
                                            string.Format(CultureInfo.InvariantCulture, "{0} / {1}", currency.CurrencyLabel, baseUnit.Name),
                                            string.Format(CultureInfo.InvariantCulture, "{0}/{1}", currency.CurrencySymbol, baseUnit.Symbol));
            }
        }
    }
}
