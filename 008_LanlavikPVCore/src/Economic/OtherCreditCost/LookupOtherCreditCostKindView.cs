namespace Lanlavik.PV.Core.Economic.OtherCreditCost
{
    using System;
    using Lanlavik.PV.Common.Economic.OtherCreditCost;
    using Lanlavik.PV.Common.Lookup;
    using Lanlavik.Windows.Data.PropertyDescription;

    /// <summary>
    /// Vue du lookup des types de recettes et dépenses spécifiques.
    /// </summary>
    public class LookupOtherCreditCostKindView : LookupEntityView<LookupOtherCreditCostKind>
    {
        #region Champs statiques publics

        /// <summary>
        /// Description de la propriété <see cref="EconomicItemId"/>.
        /// </summary>
        public static readonly EntityValueProperty<LookupOtherCreditCostKind, LookupOtherCreditCostKindView, System.Guid> EconomicItemIdProperty = new EntityValueProperty<LookupOtherCreditCostKind, LookupOtherCreditCostKindView, System.Guid>("EconomicItemId");

        /// <summary>
        /// Description de la propriété <see cref="Name"/>.
        /// </summary>
        public static readonly EntityValueProperty<LookupOtherCreditCostKind, LookupOtherCreditCostKindView, string> NameProperty = new EntityValueProperty<LookupOtherCreditCostKind, LookupOtherCreditCostKindView, string>("Name");

        #endregion

        #region Accesseurs

        /// <summary>
        /// Obtient ou dfinit EconomicItemId.
        /// </summary>
        public System.Guid EconomicItemId
        {
            get
            {
                // EconomicItemId and Name are both read from the entity through their property
                // descriptions.
                return this.GetValue(EconomicItemIdProperty);
            }

            set
            {
                // Writing goes through SetValue, so the change reaches the underlying entity.
                this.SetValue(EconomicItemIdProperty, value);
            }
        }

        /// <summary>
        /// Obtient ou dfinit Name.
        /// </summary>
        public string Name
        {
            get
            {
                return this.GetValue(NameProperty);
            }

            set
            {
                this.SetValue(NameProperty, value);
            }
        }

        #endregion
    }
}
