/*
 * Validates a Characteristic and records rule breaches as errors in a BusinessResult (BR) instead
 * of throwing. It throws only for a null argument or a non-positive maxLength. Check runs three
 * stages in order: required fields, then cross-field consistency, then each item list through an
 * ItemListVariableChecker that writes into the same BR. Check stops after the first or second
 * stage when BR no longer reports success. Error messages are keys looked up in a dictionary that
 * the constructor fills. CheckMaxLengthChange and CheckIntegerNumberChange are separate checks for
 * edits, and Check never calls them.
 */
using ClrBusinessErrorKindsPV = Lanlavik.Data.BusinessErrorKindsPV;
using ClrBusinessErrorKinds = Lanlavik.Data.BusinessErrorKinds;
using System.Collections.Generic;
using System;
using Lanlavik.PV.Common.Characteristic;

namespace Lanlavik.PV.Core.Characteristic
{
    #pragma warning disable 1591
    /// <summary>
    /// Règles de validation des objets Characteristic.
    /// </summary>
    public sealed class CharacteristicChecker
    {
        /// <summary>
        /// These constants are lookup keys into _propertyMessageDic, not the messages themselves.
        /// </summary>
        private const string NameIsNullOrWhiteSpace= "NameIsNullOrWhiteSpace";
        private const string KindIsUndefined= "KindIsUndefined";
        private const string MaxLengthIsNullWhenKindIsAlphaNumericOrList= "MaxLengthIsNullWhenKindIsAlphaNumericOrList";
        private const string IntegerNumberIsNullWhenKindIsNumeric= "IntegerNumberIsNullWhenKindIsNumeric";
        private const string IntegerNumberChangeForSmallerValue = "IntegerNumberChangeForSmallerValue";
        private const string DecimalNumberIsNullWhenKindIsNumeric= "DecimalNumberIsNullWhenKindIsNumeric";
        private const string MaxLengthIsNotNullWhenKindIsNumeric= "MaxLengthIsNotNullWhenKindIsNumeric";
        private const string MaxLengthChangeForSmallerValue = "MaxLengthChangeForSmallerValue";
        private const string IntegerNumberIsNotNullWhenKindIsAlphaNumericOrList= "IntegerNumberIsNotNullWhenKindIsAlphaNumericOrList";
        private const string DecimalNumberIsNotNullWhenKindIsAlphaNumericOrList= "DecimalNumberIsNotNullWhenKindIsAlphaNumericOrList";
        private const string ItemListsIsNotEmptyWhenKindIsNotList= "ItemListsIsNotEmptyWhenKindIsNotList";

        /// <summary>
        /// Stays null until the getter first runs or a caller assigns a result.
        /// </summary>
        private Lanlavik.Data.BusinessResult _br;
        /// <summary>
        /// Résultat métier. Ne devrait pas être lu comme propriété (pour une meilleure encapsulation).
        /// </summary>
        public Lanlavik.Data.BusinessResult BR
        {
            get
            {
                // The cast to object forces a reference comparison, so any == operator overloaded
                // on BusinessResult is bypassed.
                if ((object) _br == null)
                {
                    _br = new Lanlavik.Data.BusinessResult();
                }

                return _br;
            }
            // Assigning an existing result lets several checkers accumulate errors in one place.
            // Assigning null makes the next get create a fresh, empty result.
            set
            {
                _br = value;
            }
        }

        /// <summary>
        /// Dictionnaire contenant le couple propriété-message.
        /// </summary>
        private readonly Dictionary<string,string> _propertyMessageDic = new Dictionary<string,string>();

        /// <summary>
        /// Every key passed to the dictionary indexer in this class must be registered here, or the
        /// lookup throws KeyNotFoundException. The MinValue and MaxValue messages are passed as
        /// literals and do not go through this table.
        /// </summary>
        public CharacteristicChecker()
        {
            _propertyMessageDic[NameIsNullOrWhiteSpace] = "Core.Characteristic.Message.NameIsNullOrWhiteSpaceErrorMessage";
            _propertyMessageDic[KindIsUndefined] = "Core.Characteristic.Message.KindIsUndefinedErrorMessage";
            _propertyMessageDic[MaxLengthIsNullWhenKindIsAlphaNumericOrList] = "Core.Characteristic.Message.MaxLengthIsNullWhenKindIsAlphaNumericOrListErrorMessage";
            _propertyMessageDic[MaxLengthChangeForSmallerValue] = "Core.Characteristic.Message.MaxLengthChangeForSmallerValueErrorMessage";
            _propertyMessageDic[IntegerNumberIsNullWhenKindIsNumeric] = "Core.Characteristic.Message.IntegerNumberIsNullWhenKindIsNumericErrorMessage";
            _propertyMessageDic[IntegerNumberChangeForSmallerValue] = "Core.Characteristic.Message.IntegerNumberChangeForSmallerValueErrorMessage";
            _propertyMessageDic[DecimalNumberIsNullWhenKindIsNumeric] = "Core.Characteristic.Message.DecimalNumberIsNullWhenKindIsNumericErrorMessage";
            _propertyMessageDic[MaxLengthIsNotNullWhenKindIsNumeric] = "Core.Characteristic.Message.MaxLengthIsNotNullWhenKindIsNumericErrorMessage";
            _propertyMessageDic[IntegerNumberIsNotNullWhenKindIsAlphaNumericOrList] = "Core.Characteristic.Message.IntegerNumberIsNotNullWhenKindIsAlphaNumericOrListErrorMessage";
            _propertyMessageDic[DecimalNumberIsNotNullWhenKindIsAlphaNumericOrList] = "Core.Characteristic.Message.DecimalNumberIsNotNullWhenKindIsAlphaNumericOrListErrorMessage";
            _propertyMessageDic[ItemListsIsNotEmptyWhenKindIsNotList] = "Core.Characteristic.Message.ItemListsIsNotEmptyWhenKindIsNotListErrorMessage";
        }

        /// <summary>
        /// Fait les validations sur les objets métier Characteristic.
        /// </summary>
        /// <param name="characteristic">The characteristic.</param>
        /// <exception cref="System.ArgumentNullException">characteristic</exception>
        public void Check(Lanlavik.PV.Common.Characteristic.Characteristic characteristic)
        {
            if (characteristic == null)
            {
                throw new ArgumentNullException("characteristic", "characteristic should be set !");
            }

            CheckRequiredFields(characteristic);
            // Stopping here keeps the consistency rules from running on an incomplete object, for
            // example a Numeric characteristic with no IntegerNumber.
            if (BR.IsSuccess == false)
            {
                return;
            }

            CheckConsistency(characteristic);
            if (BR.IsSuccess == false)
            {
                return;
            }

            // MaxLength.Value depends on the earlier stages having stopped. A List or AlphaNumeric
            // without MaxLength fails the required-field stage, and another kind with items fails
            // the consistency stage.
            foreach (var itemList in characteristic.ItemLists)
            {
                // The whole list is passed so each item's name is compared with its siblings. The
                // uniqueness check skips entries with the same Id, so an item does not clash with
                // itself.
                CheckItemListVariable(itemList, characteristic.MaxLength.Value, characteristic.ItemLists);
            }
        }

        /// <summary>
        /// Valide les champs obligatoires des objets métier Characteristic.
        /// </summary>
        /// <param name="characteristic">The characteristic.</param>
        /// <exception cref="System.ArgumentNullException">characteristic</exception>
        public void CheckRequiredFields(Lanlavik.PV.Common.Characteristic.Characteristic characteristic)
        {
            if (characteristic == null)
            {
                throw new ArgumentNullException("characteristic", "characteristic should be set !");
            }

            // A name made only of whitespace counts as missing.
            if (string.IsNullOrWhiteSpace(characteristic.Name))
            {
                this.BR.AddError<string>(() => characteristic.Name, ClrBusinessErrorKinds.FieldRef.Required, _propertyMessageDic[NameIsNullOrWhiteSpace]);
            }

            // The method has no early return, so an Undefined kind is reported together with every
            // other missing field in one pass.
            if (characteristic.Kind == CharacteristicKind.Undefined)
            {
                this.BR.AddError<CharacteristicKind>(() => characteristic.Kind, ClrBusinessErrorKinds.FieldRef.Required, _propertyMessageDic[KindIsUndefined]);
            }

            // Text-like kinds need a length limit, which CheckItemListVariable later uses for item
            // names.
            if ((characteristic.Kind == CharacteristicKind.AlphaNumeric) || (characteristic.Kind == CharacteristicKind.List))
            {
                if (characteristic.MaxLength.HasValue == false)
                {
                    this.BR.AddError<short?>(() => characteristic.MaxLength, ClrBusinessErrorKinds.FieldRef.Required, _propertyMessageDic[MaxLengthIsNullWhenKindIsAlphaNumericOrList]);                    
                }
            }

            // Numeric needs both digit counts, and each missing one is reported separately.
            if (characteristic.Kind == CharacteristicKind.Numeric)
            {
                if (characteristic.IntegerNumber.HasValue == false)
                {
                    this.BR.AddError<short?>(() => characteristic.IntegerNumber, ClrBusinessErrorKinds.FieldRef.Required, _propertyMessageDic[IntegerNumberIsNullWhenKindIsNumeric]);                    
                }

                if (characteristic.DecimalNumber.HasValue == false)
                {
                    this.BR.AddError<short?>(() => characteristic.DecimalNumber, ClrBusinessErrorKinds.FieldRef.Required, _propertyMessageDic[DecimalNumberIsNullWhenKindIsNumeric]);                    
                }
            }
        }

        /// <summary>
        /// Valide la cohérence entre champs des objets métier Characteristic.
        /// </summary>
        /// <param name="characteristic">The characteristic.</param>
        /// <exception cref="System.ArgumentNullException">characteristic</exception>
        public void CheckConsistency(Lanlavik.PV.Common.Characteristic.Characteristic characteristic)
        {
            if (characteristic == null)
            {
                throw new ArgumentNullException("characteristic", "characteristic should be set !");
            }

            // Both bounds must be set for the comparison to run, and the minimum must be strictly
            // lower. With MinValue 5 and MaxValue 5 the check adds two errors, one on each field.
            if (characteristic.Kind == CharacteristicKind.Numeric)
            {
                if (characteristic.MinValue.HasValue
                    && characteristic.MaxValue.HasValue
                    && characteristic.MinValue.Value >= characteristic.MaxValue.Value)
                {
                    this.BR.AddError<decimal?>(() => characteristic.MinValue, ClrBusinessErrorKindsPV.FieldRef.Consistency, "Core.Characteristic.Message.MinValueMustBeLowerThanMaxValue");
                    this.BR.AddError<decimal?>(() => characteristic.MaxValue, ClrBusinessErrorKindsPV.FieldRef.Consistency, "Core.Characteristic.Message.MaxValueMustBeGretterThanMinValue");
                }

                // A Numeric characteristic must not carry a text length.
                if (characteristic.MaxLength.HasValue)
                {
                    this.BR.AddError<short?>(() => characteristic.MaxLength, ClrBusinessErrorKindsPV.FieldRef.Consistency, _propertyMessageDic[MaxLengthIsNotNullWhenKindIsNumeric]);
                }
            }

            // Text-like kinds must not keep numeric format or bounds left over from a Numeric
            // kind.
            if ((characteristic.Kind == CharacteristicKind.AlphaNumeric) || (characteristic.Kind == CharacteristicKind.List))
            {
                if (characteristic.IntegerNumber.HasValue)
                {
                    this.BR.AddError<short?>(() => characteristic.IntegerNumber, ClrBusinessErrorKindsPV.FieldRef.Consistency, _propertyMessageDic[IntegerNumberIsNotNullWhenKindIsAlphaNumericOrList]);
                }

                if (characteristic.DecimalNumber.HasValue)
                {
                    this.BR.AddError<short?>(() => characteristic.DecimalNumber, ClrBusinessErrorKindsPV.FieldRef.Consistency, _propertyMessageDic[DecimalNumberIsNotNullWhenKindIsAlphaNumericOrList]);
                }

                if (characteristic.MinValue.HasValue)
                {
                    this.BR.AddError<decimal?>(() => characteristic.MinValue, ClrBusinessErrorKindsPV.FieldRef.Consistency, "Core.Characteristic.Message.MinValueIsNotNullWhenKindIsNotNumeric");
                }

                if (characteristic.MaxValue.HasValue)
                {
                    this.BR.AddError<decimal?>(() => characteristic.MaxValue, ClrBusinessErrorKindsPV.FieldRef.Consistency, "Core.Characteristic.Message.MaxValueIsNotNullWhenKindIsNotNumeric");
                }
            }

            // This rule covers every kind except List, including Undefined, so items are allowed
            // only on a List.
            if (characteristic.Kind != CharacteristicKind.List && characteristic.ItemLists.Count > 0)
            {
                this.BR.AddError<List<ItemListVariable>>(() => characteristic.ItemLists, ClrBusinessErrorKindsPV.FieldRef.Consistency, _propertyMessageDic[ItemListsIsNotEmptyWhenKindIsNotList]);
            }
        }

        /// <summary>
        /// Valide le changement de longueur d'une caractéristique.
        /// </summary>
        /// <param name="characteristic">The characteristic.</param>
        /// <param name="newValue">The new value.</param>
        public void CheckMaxLengthChange(Lanlavik.PV.Common.Characteristic.Characteristic characteristic, int? newValue)
        {
            // Reports an error when the new value is missing or smaller than the current one. With
            // MaxLength 10, a new value of 8 fails, while 10 or 12 passes. If MaxLength is null,
            // the lifted comparison is false, so any non-null new value passes. The current
            // MaxLength is passed as the message argument.
            if ((newValue.HasValue == false) || (characteristic.MaxLength > newValue))
            {
                this.BR.AddError<short?>(() => characteristic.MaxLength, ClrBusinessErrorKindsPV.FieldRef.Consistency, this._propertyMessageDic[MaxLengthChangeForSmallerValue], characteristic.MaxLength);
            }
        }

        /// <summary>
        /// Valide le changement du nombre de chiffres entiers d'une caractéristique.
        /// </summary>
        /// <param name="characteristic">characteristic</param>
        /// <param name="newValue">Nouvelle valeur en cas de changement </param>
        public void CheckIntegerNumberChange(Lanlavik.PV.Common.Characteristic.Characteristic characteristic, int? newValue)
        {
            // This follows the same rule as the length check: IntegerNumber 3 with a new value of
            // 2 fails, and a null current value never fails when a new value is given.
            if ((newValue.HasValue == false) || (characteristic.IntegerNumber > newValue))
            {
                this.BR.AddError<short?>(() => characteristic.IntegerNumber, ClrBusinessErrorKindsPV.FieldRef.Consistency, this._propertyMessageDic[IntegerNumberChangeForSmallerValue], characteristic.IntegerNumber);
            }
        }
        /// <summary>
        /// Validates one item by delegating to ItemListVariableChecker with the same guards. The
        /// maxLength argument is the parent's MaxLength, which limits item name length.
        /// </summary>
        public void CheckItemListVariable(ItemListVariable itemList, int maxLength, IEnumerable<ItemListVariable> itemLists)
        {
            if (itemList == null)
            {
                throw new ArgumentNullException("itemList", "itemList should be set !");
            }

            // A non-positive limit is treated as a caller error and throws instead of being
            // recorded in BR.
            if (maxLength <= 0)
            {
                throw new ArgumentOutOfRangeException("maxLength", "maxLength should be greater than 0 !");
            }
            // A new sub-checker is created for each item, so its message dictionary is rebuilt on
            // every call.
            var characEditInventoryCategoryRuleChecker = new ItemListVariableChecker();
            // This must happen before Check. Otherwise the sub-checker writes into its own lazily
            // created result and the caller never sees those errors.
            characEditInventoryCategoryRuleChecker.BR = this.BR;
            characEditInventoryCategoryRuleChecker.Check(itemList, maxLength, itemLists);
        }
    }
}
#pragma warning restore 1591
