/*
 * Reads attributes placed on PCFormatNode members and on their per-node property enums, using
 * reflection, and keeps each lookup in per-instance dictionaries. Those lookups drive several
 * tasks: converting an entity of one EntityKind into another property by property, merging entity
 * lists, finding whether a node carries geometry, and building slash-separated node paths by
 * walking each node's master chain. Values are normalised as they go: dates become ISO text, GUIDs
 * take the braced form, byte arrays become base64, and colours become ARGB hex. Static helpers
 * build sync-history table names, column names and SQL condition fragments for each sync
 * direction, and read a SyncStatus attribute from an XML node string.
 */
namespace Lanlavik.PV.Core.Mobility
{
    using Lanlavik.Data;
    using Lanlavik.PV.Common;
    using Lanlavik.PV.Common.Mobility;
    using System;
    using System.Globalization;
    using System.Collections.Generic;
    using System.Collections;
    using System.Linq;
    using System.IO;
    using System.Reflection;
    using System.Drawing;


    public class SyncPCFormatRule
    {
        /// <summary>
        /// Attribute caches are filled lazily, one reflection lookup per enum value for each
        /// instance of this class. Keys are boxed Enum values, and Enum equality also compares the
        /// enum type, so members of different enums that share a number stay separate.
        /// </summary>
        private readonly Dictionary<Enum, PCFormatEntityPropertyAttribute[]> _pcFormatEntityPropertyAttributes = new Dictionary<Enum, PCFormatEntityPropertyAttribute[]>();
        private readonly Dictionary<Enum, PCFormatPropertyDescriptionAttribute[]> _pcFormatPropertyDescriptionAttribute = new Dictionary<Enum, PCFormatPropertyDescriptionAttribute[]>();

        private readonly Dictionary<PCFormatNode, PCFormatEntityAttribute[]> _pcFormatEntityAttributes = new Dictionary<PCFormatNode, PCFormatEntityAttribute[]>();
        private readonly Dictionary<PCFormatNode, PCFormatNodePropertyAttribute[]> _pcFormatNodePropertyAttributes = new Dictionary<PCFormatNode, PCFormatNodePropertyAttribute[]>();
        /// <summary>
        /// Maps each node to its master node as returned by EnumHelperPV, so a tree walk repeats no
        /// reflection.
        /// </summary>
        private readonly Dictionary<PCFormatNode, PCFormatNode> _pcFormatNodeMasters = new Dictionary<PCFormatNode, PCFormatNode>();
        /// <summary>
        /// Stores the child list itself, so every caller receives the same List instance, and
        /// changing it changes what later calls return.
        /// </summary>
        private readonly Dictionary<PCFormatNode, List<PCFormatNode>> _pcFormatNodeChildEnums = new Dictionary<PCFormatNode, List<PCFormatNode>>();

        #region PCFormat methodes

        /// <summary>
        /// Reflects on the enum field named by value.ToString(). A value that matches no named
        /// member has no field, so GetField returns null and the call throws. One member can carry
        /// one attribute per EntityKind, and the first one whose kind matches wins. No match gives
        /// null.
        /// </summary>
        private PCFormatEntityAttribute GetPCFormatEntityAttribute(EntityKind entityKind, PCFormatNode value)
        {
            PCFormatEntityAttribute result = null;

            PCFormatEntityAttribute[] attributes;
            if (!_pcFormatEntityAttributes.TryGetValue(value, out attributes))
            {
                attributes = (PCFormatEntityAttribute[])value.GetType().GetField(value.ToString()).GetCustomAttributes(typeof(PCFormatEntityAttribute), false);
                _pcFormatEntityAttributes.Add(value, attributes);
            }

            if (attributes.Length > 0)
            {
                result = attributes.FirstOrDefault(item => item.EntityKind == entityKind);
            }
            return result;
        }

        /// <summary>
        /// Returns null when the node has no attribute for this entity kind.
        /// </summary>
        public Type GetEntityType(EntityKind entityKind, PCFormatNode value)
        {
            Type result = null;
            PCFormatEntityAttribute pcFormatEntityAttribute = GetPCFormatEntityAttribute(entityKind, value);
            if (pcFormatEntityAttribute != null)
            {
                result = pcFormatEntityAttribute.AttributeType;
            }
            return result;
        }


        /// <summary>
        /// Like GetEntityType, this returns null when the node declares nothing for the kind.
        /// </summary>
        public string GetEntityListName(EntityKind entityKind, PCFormatNode value)
        {
            string result = null;

            // On recupère le nom declaré dans la classe PCFormat
            PCFormatEntityAttribute pcFormatEntityAttribute = GetPCFormatEntityAttribute(entityKind, value);
            if (pcFormatEntityAttribute != null)
            {
                result = pcFormatEntityAttribute.ListName;
            }
            return result;
        }

        #region Property

        /// <summary>
        /// Same caching and first-match rule as GetPCFormatEntityAttribute, but for members of any
        /// property enum rather than PCFormatNode.
        /// </summary>
        private PCFormatEntityPropertyAttribute GetPCFormatEntityPropertyAttribute(EntityKind entityKind, Enum value)
        {
            PCFormatEntityPropertyAttribute result = null;

            PCFormatEntityPropertyAttribute[] attributes;
            if (!_pcFormatEntityPropertyAttributes.TryGetValue(value, out attributes))
            {
                attributes = (PCFormatEntityPropertyAttribute[])value.GetType().GetField(value.ToString()).GetCustomAttributes(typeof(PCFormatEntityPropertyAttribute), false);
                _pcFormatEntityPropertyAttributes.Add(value, attributes);
            }

            if (attributes.Length > 0)
            {
                result = attributes.FirstOrDefault(item => item.EntityKind == entityKind);
            }
            return result;
        }

        public bool HasPCFormatEntityPropertyAttribute(EntityKind entityKind, Enum value)
        {
            bool result = false;
            if (GetPCFormatEntityPropertyAttribute(entityKind, value) != null)
            {
                result = true;
            }
            return result;
        }


        /// <summary>
        /// Gives the property path used for reflection reads and writes on an entity of this kind,
        /// or null when the property isn't mapped for that kind.
        /// </summary>
        public string GetPCFormatEntityPropertyPath(EntityKind entityKind, Enum value)
        {
            string result = null;
            PCFormatEntityPropertyAttribute pcFormatEntityAttribute = null;
            pcFormatEntityAttribute = GetPCFormatEntityPropertyAttribute(entityKind, value);
            if (pcFormatEntityAttribute != null)
            {
                result = pcFormatEntityAttribute.PropertyPath;
            }
            return result;
        }

        /// <summary>
        /// Falls back to CSharpType.Unknow when the property has no attribute for the kind.
        /// </summary>
        public CSharpType GetPCFormatEntityPropertyType(EntityKind entityKind, Enum value)
        {
            CSharpType result = CSharpType.Unknow;
            PCFormatEntityPropertyAttribute pcFormatEntityAttribute = null;
            pcFormatEntityAttribute = GetPCFormatEntityPropertyAttribute(entityKind, value);
            if (pcFormatEntityAttribute != null)
            {
                result = pcFormatEntityAttribute.CSharpType;
            }
            return result;
        }

        #endregion

        #region PCFormat node

        /// <summary>
        /// The first PCFormatNodePropertyAttribute names the node's property enum type. Callers
        /// create an instance only to call GetType() on it and enumerate that enum's members. A
        /// node with no such attribute gives null.
        /// </summary>
        public object CreatePCFormatConceptProperyInstance(PCFormatNode xmlKind)
        {
            object result = null;

            PCFormatNodePropertyAttribute[] attributes;
            if (!_pcFormatNodePropertyAttributes.TryGetValue(xmlKind, out attributes))
            {
                attributes = (PCFormatNodePropertyAttribute[])xmlKind.GetType().GetField(xmlKind.ToString()).GetCustomAttributes(typeof(PCFormatNodePropertyAttribute), false);
                _pcFormatNodePropertyAttributes.Add(xmlKind, attributes);
            }

            if (attributes.Length > 0)
            {
                result = ReflectionHelper.CreateInstance(attributes[0].AttributeType);
            }
            return result;
        }
        #endregion
        #region PCFormat node et PCFormat Property Syncdirection in PCMobile

        /// <summary>
        /// Scans the node's property enum for a member flagged GeometryId and one flagged
        /// GeometryKind, and returns them through the out parameters. One member may carry both
        /// flags. If the node has no property enum, both outputs stay null and the result is false.
        /// </summary>
        public bool HasGeometry(PCFormatNode xmlKind, out Enum geometryIdEnum, out Enum wkbEnum)
        {
            geometryIdEnum = null;
            wkbEnum = null;
            object pcFormatConceptInstance;
            bool result = false;
            pcFormatConceptInstance = CreatePCFormatConceptProperyInstance(xmlKind);

            if (pcFormatConceptInstance is Enum)
            {
                Type pcFormatConceptType = pcFormatConceptInstance.GetType();

                foreach (Enum pcFormatConceptEnum in Enum.GetValues(pcFormatConceptInstance.GetType()))
                {
                    PCFormatPropertyDescriptionAttribute[] attributes;
                    // Description attributes are cached per property member, so later calls for
                    // the same node skip the reflection.
                    if (!_pcFormatPropertyDescriptionAttribute.TryGetValue(pcFormatConceptEnum, out attributes))
                    {

                        attributes = (PCFormatPropertyDescriptionAttribute[])pcFormatConceptType.GetField(pcFormatConceptEnum.ToString()).GetCustomAttributes(typeof(PCFormatPropertyDescriptionAttribute), false);
                        _pcFormatPropertyDescriptionAttribute.Add(pcFormatConceptEnum, attributes);
                    }

                    if (attributes.Length > 0)
                    {
                        // Bit test on a flags value: the member qualifies when the GeometryId bit
                        // is set, whatever other bits it carries.
                        if ((attributes[0].PCFormatPropertyKinds & PCFormatPropertyKind.GeometryId) == PCFormatPropertyKind.GeometryId)
                            geometryIdEnum = pcFormatConceptEnum;
                        if ((attributes[0].PCFormatPropertyKinds & PCFormatPropertyKind.GeometryKind) == PCFormatPropertyKind.GeometryKind)
                            wkbEnum = pcFormatConceptEnum;
                    }
                    // The loop stops as soon as both are found. Until then, a later member with
                    // the same flag replaces an earlier match.
                    if (geometryIdEnum != null && wkbEnum != null)
                        break;

                }
            }

            if (geometryIdEnum != null && wkbEnum != null)
            {
                result = true;
            }
            return result;
        }

        #endregion
        #region Entity

        /// <summary>
        /// Sets the property named SyncStatus, taken from the enum's type name, on every entity to
        /// the enum's data value. Each entity type therefore needs a property with exactly that
        /// name.
        /// </summary>
        public void SetSyncStatus<TEntity>(List<TEntity> entities, SyncStatus syncStatus)
        {
            String entityPropertyName = typeof(SyncStatus).Name;
            foreach (TEntity entity in entities)
            {
                ReflectionHelper.SetValue(entity, entityPropertyName, EnumHelper.GetDataValue<SyncStatus>(syncStatus));
            }
        }

        #endregion
        #region Value

        /// <summary>
        /// A null date isn't a DateTime, so it reaches date.ToString() and throws.
        /// </summary>
        public string GetJsonDate(object date)
        {
            DateTime parsedDate;

            // A DateTime is used as is. Other values try invariant-culture parsing first, then the
            // fixed month-first pattern. If neither matches, ParseExact throws a FormatException.
            if (date is DateTime)
                parsedDate = (DateTime)date;
            else if (!DateTime.TryParse(date.ToString(), CultureInfo.InvariantCulture, DateTimeStyles.None, out parsedDate))
                parsedDate = DateTime.ParseExact(date.ToString(), "MM/dd/yyyy HH:mm:ss", null);
            // Convert.ToDateTime returns a DateTime argument unchanged, so the formatter receives
            // the parsed value.
            return JSONHelper.GetIsoFormatDate(Convert.ToDateTime(parsedDate));
        }
        #endregion
        #region Echanged objects

        /// <summary>
        /// Walks each member of the node's property enum. It reads the value at the source kind's
        /// path and writes it at the destination kind's path, converted to the destination's
        /// declared CSharpType. Members with no destination path, or with a null source value, are
        /// skipped, so those destination properties keep their defaults from new
        /// TDestinationEntity().
        /// </summary>
        public TDestinationEntity ConvertPCFormatEntity<TSourceEntity, TDestinationEntity>(EntityKind sourceEntityKind, TSourceEntity sourceEntity, EntityKind destinationEntityKind, PCFormatNode xmlKind)
            where TSourceEntity : class
            where TDestinationEntity : class, new()
        {
            TDestinationEntity entity = new TDestinationEntity();
            string destinationsPath;
            string sourcesPath;
            object sourceValue;
            CSharpType valueToConvertType;
            // A second rule instance, with its own empty caches, is used only for
            // GetFormatedString.
            SyncPCFormatRule syncPCFormatRule = new SyncPCFormatRule();
            foreach (Enum property in Enum.GetValues(CreatePCFormatConceptProperyInstance(xmlKind).GetType()))
            {
                sourcesPath = GetPCFormatEntityPropertyPath(sourceEntityKind, property);
                sourceValue = ReflectionHelper.GetValue(sourceEntity, sourcesPath);
                destinationsPath = GetPCFormatEntityPropertyPath(destinationEntityKind, property);
                if (destinationsPath != null && sourceValue != null)
                {
                    valueToConvertType = GetPCFormatEntityPropertyType(destinationEntityKind, property);
                    // Every value goes through ConvertStringTo as text. A DateTime is first
                    // written with the invariant culture so that parsing back doesn't depend on
                    // the current culture.
                    if (sourceValue is DateTime)
                    {
                        sourceValue = ((DateTime)sourceValue).ToString(CultureInfo.InvariantCulture);
                    }
                    sourceValue = new CommonRule().ConvertStringTo(valueToConvertType, sourceValue.ToString());
                    // Only MobilityJson destinations whose path contains "Date" and whose type is
                    // DateTime receive the ISO string from GetJsonDate.
                    if (sourceValue != null && destinationEntityKind == EntityKind.MobilityJson && destinationsPath.Contains("Date") && valueToConvertType == CSharpType.DateTime)
                    {
                        sourceValue = GetJsonDate(sourceValue);
                    }
                    // This runs after the JSON branch, so in that case it receives the ISO string
                    // rather than a DateTime.
                    if (valueToConvertType == CSharpType.DateTime)
                    {
                        sourceValue = syncPCFormatRule.GetFormatedString(sourceValue);
                    }
                    ReflectionHelper.SetValue(entity, destinationsPath, sourceValue);

                }
            }
            return entity;
        }
        #endregion
        #region Path

        // Recherche le parent d'un concept PC Format
        public List<PCFormatNode> GetPCFormatNodeTree(PCFormatNode node)
        {
            List<PCFormatNode> result = new List<PCFormatNode>();
            if (node != PCFormatNode.root)
            {
                result.Add(node);
                for (PCFormatNode currentParent = GetPCFormatNodeMaster(node); currentParent != PCFormatNode.NoMaster && currentParent != PCFormatNode.root;
                    currentParent = GetPCFormatNodeMaster(currentParent))
                {
                    result.Add(currentParent);
                }
            }
            result.Add(PCFormatNode.root);
            result.Reverse();
            return result;
        }


        /// <summary>
        /// Joins member names with slashes. For the chain root, B, C this gives "/root/B/C", or
        /// "/root/B" when isLastNodeShowing is false. For root with false, the list becomes empty
        /// and the result is "/".
        /// </summary>
        public string GetNodePath(PCFormatNode node, bool isLastNodeShowing)
        {
            List<PCFormatNode> nodes;
            nodes = GetPCFormatNodeTree(node);
            if (!isLastNodeShowing)
                nodes.Remove(nodes.Last());
            return "/" + string.Join("/", nodes.ToArray());
        }
        #endregion
        #region Geometry
        /// <summary>
        /// Prefixes the id with "PV_". GetFarmGroupId reverses this.
        /// </summary>
        public string GetJsonWorkFileId(object farmGroupId)
        {
            return string.Format(CultureInfo.InvariantCulture, "PV_{0}", farmGroupId);
        }

        #endregion
        #region Format value

        /// <summary>
        /// Checks run in order: an Enum becomes its string value, text that parses as a Guid
        /// becomes the braced form (or null for an empty Guid), a byte array becomes base64, and a
        /// Color becomes #AARRGGBB. Null and every other value come back unchanged.
        /// </summary>
        public object GetFormatedString(object value)
        {
            Enum item = value as Enum;
            if (item != null)
            {
                return EnumHelperPV.StringValueOf(item);
            }
            if (value != null)
            {
                if (new CommonRule().TryParseStringTo<Guid>(value.ToString(), out Guid newGuid))
                    return GetFormatedGuid(newGuid);
                if (value is byte[])
                {
                    return Convert.ToBase64String(value as byte[]);
                }
                if (value is Color)
                {
                    Color color = (Color)value;
                    // Example: A=255, R=16, G=32, B=0 gives "#FF102000", with alpha written first.
                    return string.Format(CultureInfo.InvariantCulture, "#{0:X2}{1:X2}{2:X2}{3:X2}", color.A, color.R, color.G, color.B);
                }
            }
            return value;
        }

        /// <summary>
        /// The "B" format wraps the 32 hex digits and hyphens in braces. An id that GuidHelper
        /// treats as null or empty becomes null, not a string.
        /// </summary>
        public string GetFormatedGuid(Guid id)
        {
            string newValue;
            if (GuidHelper.IsNullOrEmpty(id))
            {
                newValue = null;
            }
            else
            {
                newValue = id.ToString("B");
            }
            return newValue;
        }

        #endregion
        #endregion


        /// <summary>
        /// Every "PV_" in the text is removed before parsing. What remains must be a valid GUID
        /// string, or the Guid constructor throws.
        /// </summary>
        public Guid GetFarmGroupId(string jsonFolderId)
        {
            return new Guid(jsonFolderId.Replace("PV_", ""));
        }




        /// <summary>
        /// Resolves the master once per node and caches it. GetPCFormatNodeTree calls this
        /// repeatedly while it climbs.
        /// </summary>
        public PCFormatNode GetPCFormatNodeMaster(PCFormatNode pcFormatNode)
        {
            PCFormatNode result;
            if (!_pcFormatNodeMasters.TryGetValue(pcFormatNode, out result))
            {
                result = EnumHelperPV.MasterEnumValueOf<PCFormatNode, PCFormatNode>(pcFormatNode);
                _pcFormatNodeMasters.Add(pcFormatNode, result);
            }
            return result;
        }

        public List<PCFormatNode> ChildEnumValuesOf(PCFormatNode pcFormatNode)
        {
            List<PCFormatNode> result;
            if (_pcFormatNodeChildEnums.ContainsKey(pcFormatNode))
            {
                result = _pcFormatNodeChildEnums[pcFormatNode];
            }
            else
            {
                result = EnumHelperPV.ChildEnumValuesOf<PCFormatNode>(pcFormatNode);
                _pcFormatNodeChildEnums.Add(pcFormatNode, result);
            }
            return result;
        }

        /// <summary>
        /// Concatenates every sequence in order, then Distinct removes repeats and keeps each first
        /// occurrence. The array itself is checked for null, and a null sequence inside it makes
        /// AddRange throw.
        /// </summary>
        public static List<TType> GetEntityIds<TType>(params IEnumerable<TType>[] entityIdsArgs)
        {
            ParameterHelper.CheckNullParameter(entityIdsArgs, "entityIdsArgs");
            List<TType> result = new List<TType>();
            foreach (IEnumerable<TType> entityIds in entityIdsArgs)
            {
                result.AddRange(entityIds);
            }
            return result.Distinct().ToList();
        }

        /// <summary>
        /// Gives the column name "Source" or "Destination" from the enum member's name. Any other
        /// direction yields an empty string.
        /// </summary>
        public string GetSyncDeviceHistoryColumn(SyncMobilityDirection syncDirection)
        {
            string syncDeviceHistoryColumn = string.Empty;
            //Access device history depended on sync direction 
            switch (syncDirection)
            {
                case SyncMobilityDirection.MobilityToDesktop:
                    //Add filter on Source
                    syncDeviceHistoryColumn = SyncDeviceHistoryColumn.Source.ToString();
                    break;
                case SyncMobilityDirection.DesktopToMobility:
                    //Add filter on Destination
                    syncDeviceHistoryColumn = SyncDeviceHistoryColumn.Destination.ToString();
                    break;
            }
            return syncDeviceHistoryColumn;
        }

        /// <summary>
        /// Each direction has its own history table. Any direction not listed yields an empty
        /// string.
        /// </summary>
        public static string GetSyncDeviceHistoryTable(SyncMobilityDirection syncDirection)
        {
            string syncDeviceHistoryTable = string.Empty;
            //Access device history depended on sync direction 
            switch (syncDirection)
            {
                case SyncMobilityDirection.MobilityToDesktop:
                    syncDeviceHistoryTable = "PV.SyncDeviceHistory";
                    break;
                case SyncMobilityDirection.DesktopToMobility:
                    syncDeviceHistoryTable = "PV.SyncDeviceHistoryPCFormatConcept";
                    break;
            }
            return syncDeviceHistoryTable;
        }

        /// <summary>
        /// Returns SQL condition fragments, each with a leading space and its values in single
        /// quotes, formatted with the invariant culture. DesktopToMobility adds a second condition
        /// on the node's member name. Any other direction returns null, not an empty list.
        /// </summary>
        public static List<string> GetQueryConditions(Guid syncDeviceHistoryId, SyncMobilityDirection syncDirection, PCFormatNode pcFormatNode)
        {

            List<string> queryConditions = null;
            //Access device history depended on sync direction 
            switch (syncDirection)
            {
                case SyncMobilityDirection.MobilityToDesktop:
                    queryConditions = new List<string>{String.Format(CultureInfo.InvariantCulture,
                    " PV.SyncDeviceHistory.Id = '{0}'", syncDeviceHistoryId)};

                    break;
                case SyncMobilityDirection.DesktopToMobility:
                    queryConditions = new List<string>{String.Format(CultureInfo.InvariantCulture, " PV.SyncDeviceHistoryPCFormatConcept.SyncDeviceHistoryId = '{0}'", syncDeviceHistoryId),
                                                       String.Format(CultureInfo.InvariantCulture, " PV.SyncDeviceHistoryPCFormatConcept.PCFormatConcept = '{0}'", pcFormatNode)};
                    break;
            }
            return queryConditions;
        }


        /// <summary>
        /// Collects the entity-kind property paths of every member of the source node's property
        /// enum and passes them to ReflectionHelper.MergeEntities. Members without a path for that
        /// kind are left out. With NoMaster as the node, the path list passed on is null.
        /// </summary>
        public void MergeEntities<TEntity, TSourceEntity>(List<TEntity> entities, List<TSourceEntity> sourceEntities, Func<TEntity, TSourceEntity, bool> comparator, EntityKind entityKind, PCFormatNode sourcePCFormatNode)
            where TEntity : class
            where TSourceEntity : class
        {
            List<String> copiedPropertyPathName = null;
            if (sourcePCFormatNode != PCFormatNode.NoMaster)
            {
                copiedPropertyPathName = new List<string>();
                foreach (Enum property in Enum.GetValues(CreatePCFormatConceptProperyInstance(sourcePCFormatNode).GetType()))
                {
                    PCFormatEntityPropertyAttribute pcFormatEntityPropertyAttribute = GetPCFormatEntityPropertyAttribute(entityKind, property);
                    // An empty path counts the same as a missing attribute.
                    if (pcFormatEntityPropertyAttribute != null && !String.IsNullOrEmpty(pcFormatEntityPropertyAttribute.PropertyPath))
                    {
                        copiedPropertyPathName.Add(pcFormatEntityPropertyAttribute.PropertyPath);
                    }
                }
            }

            ReflectionHelper.MergeEntities(entities, sourceEntities, comparator, copiedPropertyPathName);
        }

        /// <summary>
        /// Passes straight through to XmlHelper. UpdateAttribut below does the same.
        /// </summary>
        public static string AddAttribut(string attributes, Enum property, object value)
        {
            return XmlHelper.AddAttribut(attributes, property, value);
        }

        public static string UpdateAttribut(string attributes, Enum property, object value)
        {
            return XmlHelper.UpdateAttribut(attributes, property, value);
        }


        /// <summary>
        /// Reads the attribute named SyncStatus from the node text and maps it to the enum. A null
        /// or empty node, or a missing or empty attribute, gives SyncStatus.None.
        /// </summary>
        public static SyncStatus GetSyncStatusFromNode(string node)
        {
            string syncStatusValue;
            SyncStatus syncStatus = SyncStatus.None;
            if (!String.IsNullOrEmpty(node))
            {
                syncStatusValue = XmlHelper.GetAttributeValue(node, typeof(SyncStatus).Name);
                if (!String.IsNullOrEmpty(syncStatusValue))
                {
                    syncStatus = (SyncStatus)EnumHelperPV.GetValueOfEnum(typeof(SyncStatus), syncStatusValue);
                }
            }
            return syncStatus;
        }
    }
}
