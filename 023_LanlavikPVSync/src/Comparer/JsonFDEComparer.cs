/*
 * Deserializes two streams as JsonFolderDataExchange objects and compares them list by list,
 * matching elements without regard to their order. For each public property of
 * JsonFolderDataExchange, elements are paired by the values of their [Key] properties, or by type
 * alone when both are JsonSetting. Each pair is then compared on its properties that carry no
 * attributes. Differences go into Result as lines: elements found only on one side, whole lists
 * empty on one side, and pairs whose values differ. Key and value property lists are cached per
 * runtime type, and Result keeps growing across repeated Compare calls on one instance.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.Mobility.Json;
using Lanlavik.Data;

namespace Lanlavik.PV.Sync.Comparer
{
    /// <summary>
    /// Permet de comparer deux fichiers Json de format FolderDataExchange de manière non ordonnée.
    /// </summary>
    public sealed class JsonFDEComparer
    {
        /// <summary>
        /// Stream read by Compare as the file under test; it must be set before Compare is called.
        /// </summary>
        public Stream JsonToCompare { get; set; }

        /// <summary>
        /// Stream read by Compare as the reference file, deserialized the same way as
        /// JsonToCompare.
        /// </summary>
        public Stream JsonReference { get; set; }

        /// <summary>
        /// Created once per comparer and never cleared here, so a second Compare call appends to
        /// the lines of the first.
        /// </summary>
        public JsonFDEComparerResult Result { get; } = new JsonFDEComparerResult();

        public void Compare()
        {
            JsonFolderDataExchange jsonToCompare = JSONHelper.Deserialize<JsonFolderDataExchange>(JsonToCompare);
            JsonFolderDataExchange jsonReference = JSONHelper.Deserialize<JsonFolderDataExchange>(JsonReference);

            // Each property value is cast to IList, so every public property of
            // JsonFolderDataExchange is expected to be a list or null.
            foreach (PropertyInfo prop in GetJsonFDEProperties())
            {
                IList toCompList = (IList)prop.GetValue(jsonToCompare);

                // When the compared side is null or empty, one "all removed" line is written,
                // named after the first reference element, instead of one line per element.
                if (toCompList == null || toCompList.Count == 0)
                {
                    IList refList = (IList)prop.GetValue(jsonReference);

                    if (refList != null && refList.Count > 0)
                        Result.AddAllElementsRemovedMessage(refList[0]);

                    continue;
                }

                IList refListInternal = (IList)prop.GetValue(jsonReference);

                // Reports compared elements absent from the reference and value differences for
                // matched pairs; the loop below covers the opposite direction.
                CompareInternal(toCompList, refListInternal);

                if (refListInternal != null)
                {
                    // searching references elements absents from compared file
                    foreach (object refelem in refListInternal)
                    {
                        bool foundternal = false;

                        foreach (object toCompelem in toCompList)
                        {
                            // Any two JsonSetting elements match each other, so a settings list
                            // behaves as a single element; other types match only when all their
                            // key values are equal.
                            if ((refelem is JsonSetting && toCompelem is JsonSetting) || CompareJsonEntityKeys(refelem, toCompelem))
                            {
                                foundternal = true;
                                break;
                            }
                        }

                        if (foundternal == false)
                        {
                            List<PropertyInfo> keysPropInfo = GetKeysPropertyInfo(refelem);

                            // A type without [Key] properties is never reported as removed,
                            // because CompareJsonEntityKeys returns false for it and such elements
                            // could never be matched.
                            if (keysPropInfo.Count > 0)
                            {
                                Result.AddElementRemovedMessage(refelem, keysPropInfo);
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// The first argument is the compared list and the second the reference list; the argument
        /// order decides whether lines read as added or removed.
        /// </summary>
        private void CompareInternal(IList list, IList list2)
        {
            foreach (object elem in list)
            {
                // With a null or empty reference list, only one "all added" line is written, for
                // the first compared element, and the loop stops.
                if (list2 == null || list2.Count == 0)
                {
                    Result.AddAllElementsAddedMessage(elem);
                    break;
                }

                bool found = false;

                foreach (object elem2 in list2)
                {
                    // The first matching reference element wins. If the reference holds two
                    // elements with key Id 1, only the first is checked for value differences.
                    if ((elem is JsonSetting && elem2 is JsonSetting) || CompareJsonEntityKeys(elem, elem2))
                    {
                        found = true;

                        List<PropertyInfo> notEqualValuesPropInfos;

                        if (CompareJsonEntityValues(elem, elem2, out notEqualValuesPropInfos) == false)
                        {
                            Result.AddValuesNotEqualMessage(elem, elem2, GetKeysPropertyInfo(elem), notEqualValuesPropInfos);
                        }

                        break;
                    }
                }

                if (found == false)
                {
                    List<PropertyInfo> keysPropInfo = GetKeysPropertyInfo(elem);

                    if (keysPropInfo.Count > 0)
                    {
                        Result.AddElementAddedMessage(elem, keysPropInfo);
                    }
                }
            }
        }

        private static List<PropertyInfo> GetJsonFDEProperties()
        {
            PropertyInfo[] properties = typeof(JsonFolderDataExchange).GetProperties();

            return properties.ToList();
        }

        /// <summary>
        /// Both elements are read through the same PropertyInfo, so a property is looked up by its
        /// position on element1's type. Equals gives value equality for strings and boxed numbers,
        /// but identity for types that do not override it.
        /// </summary>
        private static bool ComparePropertiesValue(object element1, object element2, List<PropertyInfo> propertyInfos, out List<PropertyInfo> notEqualPropInfos)
        {
            notEqualPropInfos = new List<PropertyInfo>();

            foreach (PropertyInfo propertyInfo in propertyInfos)
            {
                PropertyInfo toCompInfo = propertyInfo;
                object toComp = toCompInfo.GetValue(element1);

                object reference = toCompInfo.GetValue(element2);

                // Two nulls count as equal; exactly one null counts as a difference.
                if (toComp == null && reference == null)
                    continue;

                if (toComp == null || reference == null)
                {
                    notEqualPropInfos.Add(toCompInfo);
                    continue;
                }

                if (toComp.Equals(reference) == false)
                {
                    notEqualPropInfos.Add(toCompInfo);
                }
            }

            // Returns true only when no property differed; an empty property list therefore yields
            // true.
            return notEqualPropInfos.Count == 0;
        }

        /// <summary>
        /// Cache of [Key] properties per runtime type, filled on first use by GetKeysPropertyInfo.
        /// </summary>
        readonly Dictionary<Type, List<PropertyInfo>> _jsonEntityKeysPropertyInfo = new Dictionary<Type, List<PropertyInfo>>();

        private bool CompareJsonEntityKeys(object element1, object element2)
        {
            List<PropertyInfo> keysPropInfo = GetKeysPropertyInfo(element1);

            // Without key properties two elements are never considered the same entity.
            if (keysPropInfo.Count == 0)
            {
                return false;
            }

            List<PropertyInfo> notEqualPropInfos;

            return ComparePropertiesValue(element1, element2, keysPropInfo, out notEqualPropInfos);
        }

        private List<PropertyInfo> GetKeysPropertyInfo(object element)
        {
            Type t = element.GetType();

            // The list is added before it is filled, so a type with no keys caches an empty list
            // and is not scanned again.
            if (!_jsonEntityKeysPropertyInfo.ContainsKey(t))
            {
                _jsonEntityKeysPropertyInfo.Add(t, new List<PropertyInfo>());

                PropertyInfo[] propInfos = t.GetProperties();

                foreach (PropertyInfo propInfo in propInfos)
                {
                    // Passing true includes inherited attributes when looking for KeyAttribute.
                    object[] customAttributes = propInfo.GetCustomAttributes(true);

                    foreach (object customAttribute in customAttributes)
                    {
                        if (customAttribute is KeyAttribute)
                        {
                            _jsonEntityKeysPropertyInfo[t].Add(propInfo);
                        }
                    }
                }
            }

            return _jsonEntityKeysPropertyInfo[t];
        }

        /// <summary>
        /// Cache of value properties per runtime type, filled on first use by
        /// GetValuesPropertyInfo.
        /// </summary>
        readonly Dictionary<Type, List<PropertyInfo>> _jsonEntityValuesPropertyInfo = new Dictionary<Type, List<PropertyInfo>>();

        private List<PropertyInfo> GetValuesPropertyInfo(object element)
        {
            Type t = element.GetType();

            if (!_jsonEntityValuesPropertyInfo.ContainsKey(t))
            {
                _jsonEntityValuesPropertyInfo.Add(t, new List<PropertyInfo>());

                PropertyInfo[] propInfos = t.GetProperties();

                foreach (PropertyInfo propInfo in propInfos)
                {
                  object[] customAttributes = propInfo.GetCustomAttributes(true);

                  // Only properties with no attributes at all are compared as values, so [Key]
                  // properties and any otherwise decorated property never show up as value
                  // differences.
                  if (customAttributes == null || customAttributes.Length == 0)
                  {
                    _jsonEntityValuesPropertyInfo[t].Add(propInfo);
                  }
                }
            }

            return _jsonEntityValuesPropertyInfo[t];
        }

        private bool CompareJsonEntityValues(object element1, object element2, out List<PropertyInfo> notEqualValuesPropInfos)
        {
            // Value properties come from element1's type, which is the compared-side element when
            // called from CompareInternal.
            List<PropertyInfo> valuesPropInfo = GetValuesPropertyInfo(element1);

            return ComparePropertiesValue(element1, element2, valuesPropInfo, out notEqualValuesPropInfos);
        }
    }

}
