using System;
using Lanlavik.PV.Common.Characteristic;
using Lanlavik.Windows.Data;
using Lanlavik.Windows.Data.PropertyDescription;

namespace Lanlavik.PV.Core.Characteristic
{
    /// <summary>
    /// Vue des items de listes de valeurs sur caractéristiques
    /// </summary>
    public class LookupItemListVariableView : EntityViewBase<LookupItemListVariable>
    {
        /// <summary>
        /// Instance de l'entité LookupItemListVariable
        /// </summary>
        public static readonly EntityInstanceProperty<LookupItemListVariable, LookupItemListVariableView>
            LookupItemListVariableViewInstance = new EntityInstanceProperty<LookupItemListVariable, LookupItemListVariableView>();

        /// <summary>
        /// Description de la propriété Entity.Id
        /// </summary>
        public static readonly EntityValueProperty<LookupItemListVariable, LookupItemListVariableView, Guid> IdProperty =
            new EntityValueProperty<LookupItemListVariable, LookupItemListVariableView, Guid>("Id");

        /// <summary>
        /// Donne ou définit un identifiant unique du conteneur racine
        /// </summary>
        public Guid Id
        {
            // Identifier of the value item. It is the key used by the item cache in the data
            // provider.
            get => GetValue(IdProperty);
            set => SetValue(IdProperty, value);
        }

        /// <summary>
        /// Description de la propriété Entity.Name
        /// </summary>
        public static readonly EntityValueProperty<LookupItemListVariable, LookupItemListVariableView, string> NameProperty =
            new EntityValueProperty<LookupItemListVariable, LookupItemListVariableView, string>("Name");

        /// <summary>
        /// Donne ou définit le nom de la valeur variable de caractéristique
        /// </summary>
        public string Name
        {
            // This is the text shown in the lookup, through ViewToText in the lookup module.
            get => GetValue(NameProperty);
            set => SetValue(NameProperty, value);
        }

        /// <summary>
        /// Description de la propriété Entity.CharacteristicId
        /// </summary>
        public static readonly EntityValueProperty<LookupItemListVariable, LookupItemListVariableView, Guid>
            CharacteristicIdProperty =
                new EntityValueProperty<LookupItemListVariable, LookupItemListVariableView, Guid>(
                    "CharacteristicId");

        /// <summary>
        /// Donne ou définit l'id de caractéristique auquel la valeur est liée
        /// </summary>
        public Guid CharacteristicId
        {
            // This links the value to its characteristic. The data provider filters and caches
            // value lists by this same id.
            get => GetValue(CharacteristicIdProperty);
            set => SetValue(CharacteristicIdProperty, value);
        }
    }
}
