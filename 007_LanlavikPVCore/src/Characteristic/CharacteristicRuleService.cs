/*
 * Checks business rules for characteristics and builds SQL and formatter text from them. The
 * checks use the CharacDA data access object: whether characteristics are in use, whether they are
 * system characteristics, whether a name is a duplicate, and whether characteristics or list items
 * exist. Each failing case adds an error whose message key comes from a small dictionary. That
 * dictionary is built in the constructor for one concept and rebuilt for each item during the
 * batch name check. The static members need no instance state and return a correlated SQL subquery
 * for each characteristic kind, or formatter expression text.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Lanlavik.Data;
using Lanlavik.PV.Common.Characteristic;

namespace Lanlavik.PV.Core.Characteristic
{
    public class CharacteristicRuleService
    {
        #region Properties

        /// <summary>
        /// Must be assigned before any check or existence method runs, because each of those throws
        /// InvalidOperationException when it is null; the static SQL and formatter members never
        /// use it.
        /// </summary>
        public ICharacteristicDataAccess CharacDA { get; set; }

        #endregion Properties

        #region Fields

        /// <summary>
        /// Holds the resource keys for the three constant message names, and is shared by every
        /// check. It is filled in the constructor and rewritten by
        /// CheckCharacsWithSameNameAlreadyExisting, so its keys always match the concept last
        /// passed to UpdatePropertyMessageDic.
        /// </summary>
        private readonly Dictionary<String, String> _propertyMessageDic = new Dictionary<String, String>();
        private const String CharacWithSameNameAlreadyExisting = "CharacWithSameNameAlreadyExisting";
        private const String IsSystem = "IsSystem";
        private const String IsUsed = "IsUsed";

        #endregion Fields

        #region Constructors / Destructors

        public CharacteristicRuleService(Common.Concept concept)
        {
            UpdatePropertyMessageDic(concept);
        }

        #endregion Constructors / Destructors

        #region Methods

        /// <summary>
        /// Each key is the concept's resource prefix plus a fixed suffix; for example, Plot gives
        /// "Core.Characteristic.Message.IsUsedErrorMessage".
        /// </summary>
        private void UpdatePropertyMessageDic(Common.Concept concept)
        {
            var resourceLocation = GetResourceLocation(concept);
            _propertyMessageDic[CharacWithSameNameAlreadyExisting] = String.Format("{0}.WithSameNameAlreadyExistingErrorMessage", resourceLocation);
            _propertyMessageDic[IsSystem] = String.Format("{0}.IsSystemErrorMessage", resourceLocation);
            _propertyMessageDic[IsUsed] = String.Format("{0}.IsUsedErrorMessage", resourceLocation);
        }

        /// <summary>
        /// Only Plot maps to the base prefix; every other concept, None included, gets the
        /// Supplement prefix.
        /// </summary>
        private static String GetResourceLocation(Common.Concept concept)
        {
            if (concept == Common.Concept.Plot)
            {
                return "Core.Characteristic.Message";
            }
            else
            {
                return "Core.Characteristic.Supplement.Message";
            }
        }

        /// <summary>
        /// dico des caracs utilisées car affectées à des parcelles
        /// </summary>
        public BusinessResult<Dictionary<Guid, Boolean>> CheckIsUsed(IEnumerable<Guid> ids)
        {
            if(ids == null)
            {
                throw new ArgumentNullException(String.Format("{0} should be set !", nameof(ids)));
            }
            if(!ids.Any())
            {
                throw new ArgumentNullException(String.Format("{0} should not be empty !", nameof(ids)));
            }
            if(CharacDA == null)
            {
                throw new InvalidOperationException(String.Format("{0} should be set !", nameof(CharacDA)));
            }

            // Value keeps the whole dictionary from CharacDA, false entries included, so callers
            // can read every flag while errors are added only for the ids flagged true.
            var br = new BusinessResult<Dictionary<Guid, Boolean>>();
            var isUsedDic = CharacDA.IsUsed(ids);
            br.Value = isUsedDic;
            foreach (var kvp in isUsedDic)
            {
                if (kvp.Value)
                {
                    // The error is attached through a characteristic that carries only the flagged
                    // id.
                    var charac = new Common.Characteristic.Characteristic() { Id = kvp.Key };
                    br.AddError(() => charac, BusinessErrorKindsPV.EntityRef.UsingError, _propertyMessageDic[IsUsed]);
                }
            }
            return br;
        }

        public BusinessResult CheckCharacsWithSameNameAlreadyExisting(IEnumerable<Common.Characteristic.Characteristic> characs)
        {
            var br = new BusinessResult();
            // characs must not be null. Before each item is checked, the message dictionary is
            // rebuilt for that item's concept so its error text fits it, and every result is
            // merged, so one call reports every duplicate.
            foreach (var charac in characs)
            {
                UpdatePropertyMessageDic(charac.Concept);
                br.Merge(CheckCharacWithSameNameAlreadyExisting(charac.Id, charac.Name, charac.Concept));
            }
            return br;
        }

        public BusinessResult CheckCharacWithSameNameAlreadyExisting(Guid characId, String characName, Common.Concept concept)
        {
            if (GuidHelper.IsNullOrEmpty(characId))
            {
                throw new ArgumentException("characId should not be empty !");
            }
            if (String.IsNullOrWhiteSpace(characName))
            {
                throw new ArgumentException("characName should be set !");
            }
            if (concept.Equals(Common.Concept.None))
            {
                throw new ArgumentException("concept should be set !");
            }
            if (CharacDA == null)
            {
                throw new InvalidOperationException("CharacDA should be set !");
            }

            var br = new BusinessResult();
            // Passing the id lets the store exclude the characteristic itself, so saving a
            // characteristic under its own current name is not reported as a duplicate.
            var isExisting = CharacDA.IsExistingWithSameNameAndDifferentId(characId, characName, concept);
            if(isExisting)
            {
                var charac = new Common.Characteristic.Characteristic() { Id = characId , Name = characName  };
                br.AddError(() => charac.Name, BusinessErrorKindsPV.FieldRef.Unicity, _propertyMessageDic[CharacWithSameNameAlreadyExisting], characName);
            }
            return br;
        }

        /// <summary>
        /// Has the same shape as CheckIsUsed, but here an empty ids list raises ArgumentException
        /// rather than ArgumentNullException.
        /// </summary>
        public BusinessResult<Dictionary<Guid, Boolean>> CheckIsSystem(IEnumerable<Guid> ids)
        {
            if (ids == null)
            {
                throw new ArgumentNullException("ids", "ids should be set !");
            }

            if (!ids.Any())
            {
                throw new ArgumentException("ids should not be empty !");
            }

            if (CharacDA == null)
            {
                throw new InvalidOperationException("CharacDA should be set !");
            }

            var br = new BusinessResult<Dictionary<Guid, Boolean>>();
            var systemDic = CharacDA.IsSystem(ids);
            br.Value = systemDic;
            foreach (var kvp in systemDic)
            {
                if (kvp.Value)
                {
                    var charac = new Common.Characteristic.Characteristic() { Id = kvp.Key, IsSystem = kvp.Value };
                    br.AddError(() => charac, BusinessErrorKindsPV.EntityRef.UsingError, _propertyMessageDic[IsSystem]);
                }
            }
            return br;
        }

        internal BusinessResult SetCharacteristicsNameUnique(Common.Characteristic.Characteristic characteristic, List<Common.Characteristic.Characteristic> characteristics)
        {
            if (CharacDA == null)
            {
                throw new InvalidOperationException("CharacDA should be set !");
            }

            // The set uses the default case-sensitive string comparison, so "Soil" and "soil"
            // count as different names.
            var names = new HashSet<String>();
            names.UnionWith(characteristics.Select(i => i.Name));
            BusinessResult<List<String>> br = CharacDA.GetCharacteristicsName(characteristic.Concept);
            // If loading the concept's names fails, the name is left unchanged; either way the
            // data access result is returned as it came.
            if (br.IsSuccess)
            {
                names.UnionWith(br.Value);
                characteristic.Name = (new Common.CommonRule()).FindAvailableName(characteristic.Name, names);
            }
            return br;
        }

        public BusinessResult<HashSet<Guid>> CheckCharacteristicExisting(List<Common.Characteristic.DataCharacteristic> dataCharacteristics)
        {
            if (CharacDA == null)
            {
                throw new InvalidOperationException(String.Format("{0} should be set !", nameof(CharacDA)));
            }

            // Duplicate ids are passed on as they are, and the data access result is returned
            // without change.
            return CharacDA.AreUnexisting(dataCharacteristics.Select(item => item.CharacteristicId));
        }

        public BusinessResult<HashSet<Guid>> CheckCharacteristicItemListExisting(List<Common.Characteristic.DataCharacteristic> dataCharacteristics)
        {
            if (CharacDA == null)
            {
                throw new InvalidOperationException(String.Format("{0} should be set !", nameof(CharacDA)));
            }

            // Unlike CheckCharacteristicExisting, this passes the whole DataCharacteristic objects
            // rather than only their ids.
            return CharacDA.AreItemListUnexisting(dataCharacteristics);
        }

        /// <summary>
        /// Each SQL builder returns a parenthesised scalar subquery correlated on
        /// PV.{conceptName}.Id, so the text only works inside a query where that table is in scope.
        /// characteristicId and conceptName are written into the text rather than passed as
        /// parameters.
        /// </summary>
        public static String GetSqlExpressionToAlphanumeric(Guid characteristicId, String conceptName)
        {
            return GetSqlExpressionCommon(characteristicId, conceptName, "CC.Value");
        }

        public static String GetSqlExpressionToBoolean(Guid characteristicId, String conceptName)
        {
            // A stored 'True' gives 1. 'False', any other text, or no stored value gives 0,
            // because the outer join yields a NULL value, which fails the comparison.
            return GetSqlExpressionCommon(characteristicId, conceptName, "CAST ((CASE WHEN CC.Value = 'True' THEN 1 ELSE 0 END) AS SMALLINT)");
        }

        public static String GetSqlExpressionToNumeric(Guid characteristicId, String conceptName)
        {
            // decimal(18,7) allows 11 integer digits and 7 decimals; an item with no stored value
            // yields NULL.
            return GetSqlExpressionCommon(characteristicId, conceptName, "CAST (CC.Value AS decimal(18,7))");
        }

        public static String GetSqlExpressionToDate(Guid characteristicId, String conceptName)
        {
            return GetSqlExpressionCommon(characteristicId, conceptName, "CAST(CC.Value AS datetime2)");
        }

        public static String GetSqlExpressionToList(Guid characteristicId, String conceptName)
        {
            // Inner joins resolve the stored value, as an ItemListVariable id, to that item's
            // Name. When the current item has no value the subquery finds no row and evaluates to
            // NULL.
            return $@"
(SELECT ILV.Name 
FROM PV.{conceptName}_Characteristic CC 
INNER JOIN PV.Characteristic C 
	ON (C.VariableId = CC.CharacteristicVariableId 
	AND C.DomainId = CC.DomainId) 
INNER JOIN PV.ItemListVariable ILV 
	ON (ILV.Id = CC.Value AND ILV.DomainId = CC.DomainId) 
WHERE CC.{conceptName}Id = PV.{conceptName}.Id
    AND C.VariableId = '{characteristicId}')";
        }

        private static String GetSqlExpressionCommon(Guid characteristicId, String conceptName, String selectClause)
        {
            // Starting from PV.Characteristic and left-joining the value table returns one row for
            // the characteristic even when the current item has nothing stored; CC.Value is then
            // NULL.
            return $@"
(SELECT {selectClause}
FROM PV.Characteristic C 
LEFT OUTER JOIN PV.{conceptName}_Characteristic CC 
	ON (C.VariableId = CC.CharacteristicVariableId 
	AND C.DomainId = CC.DomainId 
	AND CC.{conceptName}Id = PV.{conceptName}.Id) 
WHERE C.VariableId = '{characteristicId}')";
        }

        #region Interface/Web

        /// <summary>
        /// The formatter members return expression text assembled from names and formats; the
        /// default one is the empty string.
        /// </summary>
        public static String DefaultFormatterCode => "";

        public static String GetFormatterCodeToBoolean(String characteristicName)
        {
            // For example, a characteristic named Irrigated yields BoolLabel('Irrigated').
            return $"BoolLabel('{characteristicName}')";
        }

        public static String FormatterCodeToDate => "StringFormat('d')";

        public static String GetFormatterCodeToNumeric(Common.Characteristic.Characteristic characteristic)
        {
            var numFormat = Common.CommonRule.GetNumericFormat(characteristic.IntegerNumber, characteristic.DecimalNumber);
            // With no unit, the bare literal NULL becomes the second argument. Otherwise the unit
            // is wrapped in ResourceString, so "kg" gives ResourceString('kg').
            var unitName = (characteristic.UnitName != null) ? "ResourceString('" + characteristic.UnitName + "')" : "NULL";

            return $"UnitFormat('{numFormat}', {unitName})";
        }

        #endregion Interface/Web

        #endregion Methods
    }
}
