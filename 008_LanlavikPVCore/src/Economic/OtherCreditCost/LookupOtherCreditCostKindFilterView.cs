/*
 * Wraps a LookupOtherCreditCostKindFilter as a bindable view that exposes its category kind
 * (credit or cost), so the kind lookup can be restricted to one category. The filter module's
 * lookup initializer sets this value on the filter, and the lookup data provider's cache
 * comparison treats filters with different kinds as different queries.
 */
namespace Lanlavik.PV.Core.Economic.OtherCreditCost
{
    using System;
    using Lanlavik.PV.Common.Economic.OtherCreditCost;
    using Lanlavik.PV.Common.Lookup;
    using Lanlavik.Windows.Data.PropertyDescription;

    /// <summary>
    /// Vue du filtre du lookup <see cref="LookupOtherCreditCostKind"/>.
    /// </summary>
    public class LookupOtherCreditCostKindFilterView : LookupFilterBaseView<LookupOtherCreditCostKindFilter, Guid>
    {
        #region Champs statiques publics

        /// <summary>
        /// Description de la propriété <see cref="OtherCreditCostCategoryKind"/>.
        /// </summary>
        public static readonly EntityValueProperty<LookupOtherCreditCostKindFilter, LookupOtherCreditCostKindFilterView, OtherCreditCostCategoryKind> OtherCreditCostCategoryKindProperty = new EntityValueProperty<LookupOtherCreditCostKindFilter, LookupOtherCreditCostKindFilterView, OtherCreditCostCategoryKind>("OtherCreditCostCategoryKind");

        #endregion

        #region Accesseurs

        /// <summary>
        /// Obtient ou défini OtherCreditCostCategoryKind
        /// </summary>
        public OtherCreditCostCategoryKind OtherCreditCostCategoryKind
        {
            get
            {
                // The value is read and written through the shared static description, not a
                // backing field.
                return GetValue(OtherCreditCostCategoryKindProperty);
            }

            set
            {
                SetValue(OtherCreditCostCategoryKindProperty, value);
            }
        }

        #endregion
    }
}
