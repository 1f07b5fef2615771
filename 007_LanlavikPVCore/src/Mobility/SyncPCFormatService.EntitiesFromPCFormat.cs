/*
 * Turns PCFormat XML stored per sync device history back into entity objects, and compares
 * database entities with what PCFormat holds. The generic GetEntitiesFromPCFormat reads a parent
 * node and then a child node through the non-generic overload. It attaches children that have no
 * status of their own to parents that were added or updated, then merges children into parents
 * with SyncPCFormatRule. The private helpers read and write attributes and nodes through
 * XmlDalService, build missing ancestor nodes and map XML attributes onto entity properties by
 * reflection, recursing into sub-lists. Most steps merge into one BusinessResult and run only
 * while it is still successful.
 */
namespace Lanlavik.PV.Core.Mobility
{
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.Linq;
    using System.Xml.Linq;
    using Lanlavik.Data;
    using Lanlavik.PV.Common;
    using Lanlavik.PV.Common.BusinessFilter;
    using Lanlavik.PV.Common.Equipment;
    using Lanlavik.PV.Common.Mobility;
    using Lanlavik.PV.Common.Parcels;
    using Lanlavik.PV.Common.Parcels.Plot;
    using Lanlavik.PV.Common.Settings;
    using Lanlavik.PV.Common.Sync;
    using Lanlavik.PV.Common.Threshold;
    using Lanlavik.PV.Core.Equipment;
    using Lanlavik.Progiciel.Data;

    public partial class SyncPCFormatService : ISyncPCFormatService
    {
        #region Methods

        /// <summary>
        /// Get entities from PCFormat after comparison
        /// Be carreful if use in web context
        /// Parent entities could be potentially mixed beetween users
        /// </summary>
        /// <typeparam name="TChildEntity"></typeparam>
        /// <typeparam name="TParentEntity"></typeparam>
        /// <typeparam name="TKey"></typeparam>
        /// <param name="entityFromPCFormatParameters">Parameter used to get entities from pcformat</param>
        /// <param name="withoutStatusEntities">Entities without status (need a comparison with entity existing)</param>
        /// <param name="addedEntities">Entities with status added</param>
        /// <param name="updatedEntities">Entities with status updated</param>
        /// <param name="deletedEntityIds">Entities with status deleted</param>
        /// <returns></returns>
        public BusinessResult GetEntitiesFromPCFormat<TChildEntity, TParentEntity, TKey>(
            EntityFromPCFormatParameters<TChildEntity, TParentEntity, TKey> entityFromPCFormatParameters,
            out IEnumerable withoutStatusEntities,
            out IEnumerable addedEntities,
            out IEnumerable updatedEntities,
            out IEnumerable deletedEntityIds,
            Connect connect = null)
            where TChildEntity : class, new()
            where TParentEntity : class, new()
            where TKey : struct
        {
            // Collects the results of both PCFormat reads through Merge. It is returned even when
            // they report violations, so callers must check it.
            BusinessResult returnResult = new BusinessResult();
            // The parent lists are only filled when child and parent types differ. In the
            // single-level case they stay empty and the parent matching below is skipped.
            List<TParentEntity> addedParentEntities = new List<TParentEntity>();
            List<TParentEntity> updatedParentEntities = new List<TParentEntity>();

            var entitiesTemp = new List<TChildEntity>();
            var updatedEntitiesTemp = new List<TChildEntity>();
            // The reads go through a new instance, not this one. The non-generic overload performs
            // the comparison and fills the four out parameters.
            var syncPCFormatService = new SyncPCFormatService();
            var syncPCFormatRule = new SyncPCFormatRule();

            // Two-level case: the parent node is read first so that its added and updated parents
            // are known before the child read overwrites the out parameters.
            if (typeof(TChildEntity) != typeof(TParentEntity))
            {
                // Parent GetEntitiesFromPCFormat
                returnResult.Merge(syncPCFormatService.GetEntitiesFromPCFormat(
                    entityFromPCFormatParameters.EntityKind,
                    entityFromPCFormatParameters.DeviceSyncFilter,
                    null,
                    entityFromPCFormatParameters.ParentPCFormatNode,
                    entityFromPCFormatParameters.ParentThresholdConcept,
                    entityFromPCFormatParameters.ParentIdSelector,
                    entityFromPCFormatParameters.SyncDirection,
                    entityFromPCFormatParameters.ParentIdAttributeName,
                    entityFromPCFormatParameters.Criterias,
                    out withoutStatusEntities,
                    out addedEntities,
                    out updatedEntities,
                    out deletedEntityIds,
                    connect));

                // Copies the parent results into typed lists before the child read replaces the
                // out parameters. Cast throws InvalidCastException if a stored item is not a
                // TParentEntity.
                addedParentEntities = new List<TParentEntity>(addedEntities.Cast<TParentEntity>());
                updatedParentEntities = new List<TParentEntity>(updatedEntities.Cast<TParentEntity>());
                deletedEntityIds = new List<TKey>(deletedEntityIds.Cast<TKey>());
            }

            // The child read passes null criteria, while the parent read passes Criterias. All
            // four out parameters are replaced by this call's output.
            returnResult.Merge(syncPCFormatService.GetEntitiesFromPCFormat(
                entityFromPCFormatParameters.EntityKind,
                entityFromPCFormatParameters.DeviceSyncFilter,
                null,
                entityFromPCFormatParameters.ChildPCFormatNode,
                entityFromPCFormatParameters.ChildThresholdConcept,
                entityFromPCFormatParameters.ChildIdSelector,
                entityFromPCFormatParameters.SyncDirection,
                entityFromPCFormatParameters.ChildIdAttributeName,
                null,
                out withoutStatusEntities,
                out addedEntities,
                out updatedEntities,
                out deletedEntityIds,
                connect));

            // Use casted IEnumerable to modify added/updated entities
            entitiesTemp = new List<TChildEntity>(addedEntities.Cast<TChildEntity>());
            // Mutable typed copies, so that children related to changed parents can be appended to
            // them.
            updatedEntitiesTemp = new List<TChildEntity>(updatedEntities.Cast<TChildEntity>());

            if (typeof(TChildEntity) != typeof(TParentEntity))
            {
                // Children without a status are still needed when their parent was added or
                // updated. They are matched by comparing ChildIdSelector with each parent's
                // ParentIdSelector. Example: an added parent with id 5 pulls in an unchanged child
                // whose ChildIdSelector gives 5. A child matching both an added and an updated
                // parent lands in both lists.
                if (withoutStatusEntities.Cast<TChildEntity>().Any())
                {
                    // The parent id projection is re-evaluated for every child, so the cost grows
                    // with children times parents.
                    entitiesTemp.AddRange(withoutStatusEntities.Cast<TChildEntity>().Where(childEntity =>
                                                                addedParentEntities.Select(parentEntity => entityFromPCFormatParameters.ParentIdSelector(parentEntity)).Contains(entityFromPCFormatParameters.ChildIdSelector(childEntity))
                                                                                                                           ).ToList());
                    updatedEntitiesTemp.AddRange(withoutStatusEntities.Cast<TChildEntity>().Where(childEntity =>
                                                                updatedParentEntities.Select(parentEntity => entityFromPCFormatParameters.ParentIdSelector(parentEntity)).Contains(entityFromPCFormatParameters.ChildIdSelector(childEntity))
                                                                                                                           ).ToList());
                }

                // Added children are merged only with added parents, and updated children only
                // with updated parents. Comparator and the parent node decide how they are
                // combined.
                syncPCFormatRule.MergeEntities(entitiesTemp, addedParentEntities, entityFromPCFormatParameters.Comparator, entityFromPCFormatParameters.EntityKind, entityFromPCFormatParameters.ParentPCFormatNode);
                syncPCFormatRule.MergeEntities(updatedEntitiesTemp, updatedParentEntities, entityFromPCFormatParameters.Comparator, entityFromPCFormatParameters.EntityKind, entityFromPCFormatParameters.ParentPCFormatNode);
            }

            // Remet les collections typées dans les out parameters, sinon sérialisation incompatible et plantage
            addedEntities = entitiesTemp;
            updatedEntities = updatedEntitiesTemp;
            return returnResult;
        }

        /// <summary>
        /// Compares database entities and PCFormat stored entities
        /// </summary>
        /// <param name="deviceSyncFilter"></param>
        /// <param name="pcFormatFromEntityParameters"></param>
        /// <returns></returns>
        public BusinessResult CompareDatabaseAndPCFormatEntities(DeviceSyncFilter deviceSyncFilter, PCFormatFromEntityParameters pcFormatFromEntityParameters, DefaultFilterSettings defaultFilterSettings)
        {
            // Each step runs only while all merged results so far are successful. The first
            // failure stops the chain and is reported in returnResult.
            var returnResult = new BusinessResult();

            // Load all entities from database
            // Generate xml from db entities
            BusinessResult<EquipmentCollection> equipmentCollectionResult;

            // Only active equipment at the Equipment info level is loaded, filtered by the
            // caller's default filter settings.
            equipmentCollectionResult = new InputEquipmentService().LoadEquipments(new EquipmentFilter()
            {
                EquipmentMode = EquipmentMode.OnlyActive,
                DefaultFilterSettings = defaultFilterSettings,
                EquipmentInfoLevels = EquipmentInfoLevels.Equipment,
            });

            returnResult.Merge(equipmentCollectionResult);

            if (returnResult.IsSuccess)
            {
                // Writes the loaded database equipment into PCFormat as described by
                // pcFormatFromEntityParameters. The comparison below then reads it back.
                returnResult.Merge(AddPCFormatFromEntities(pcFormatFromEntityParameters, equipmentCollectionResult.Value));

                if (returnResult.IsSuccess)
                {
                    // Save PCFormat version, now compare with server version
                    returnResult.Merge(AddSyncDevicePCFormatConcept(deviceSyncFilter.SyncDeviceHistoryId, SyncConcept.Preference));

                    //// Run GetEntitiesFromPCFormat to compare entities from db and entities saved in PCFormat
                    if (returnResult.IsSuccess)
                    {
                        // Compares on the Equipments node in the Server direction, matching on the
                        // "Id" attribute through item.Id. All four out results are discarded, so
                        // only success or violations reach the caller.
                        returnResult.Merge(GetEntitiesFromPCFormat(
                                  EntityKind.Equipment,
                                  deviceSyncFilter,
                                  null,
                                  PCFormatNode.Equipments,
                                  ThresholdConcept.None,
                                  (Equipment item) => item.Id,
                                  SyncMobilityDirection.Server,
                                  "Id",
                                  null,
                                  out _,
                                  out _,
                                  out _,
                                  out _,
                                  null));
                    }
                }
            }

            return returnResult;
        }

        /// <summary>
        /// Get existing ids from PCFormat
        /// </summary>
        /// <typeparam name="TKey"></typeparam>
        /// <param name="entityIds"></param>
        /// <param name="pCFormatNode"></param>
        /// <param name="syncDeviceHistoryId"></param>
        /// <param name="syncDirection"></param>
        /// <param name="idAttributeName"></param>
        /// <returns></returns>
        public BusinessResult<List<TKey>> GetExistingIds<TKey>(
            List<TKey> entityIds,
            PCFormatNode pcFormatNode,
            System.Guid syncDeviceHistoryId,
            string idAttributeName,
            SyncMobilityDirection syncDirection,
            Connect connect = null)
            where TKey : struct
        {
            // Every argument goes through ParameterHelper before any query is built.
            ParameterHelper.CheckNullParameter(entityIds, "entityIds");
            ParameterHelper.CheckNullParameter(pcFormatNode, "pcFormatNode");
            ParameterHelper.CheckNullParameter(syncDeviceHistoryId, "syncDeviceHistoryId");
            ParameterHelper.CheckNullParameter(syncDirection, "syncDirection");
            ParameterHelper.CheckNullParameter(idAttributeName, "idAttributeName");

            string nodePath = null;
            // The node path is combined with the history id and direction to form the XPath query
            // parameters.
            nodePath = this.SyncPCFormatRule.GetNodePath(pcFormatNode, true);

            GetQueryParameters queryParameters = PrepareQueryParameters(syncDeviceHistoryId, syncDirection, pcFormatNode, nodePath);

            // XmlDalService looks up the given ids under that node by the named id attribute, on
            // the optional connection.
            return XmlDalService.GetExisting(entityIds, queryParameters, idAttributeName, connect);
        }

        /// <summary>
        /// integrate last server attributes sync into pcformat
        /// </summary>
        /// <param name="deviceSyncFilter"></param>
        /// <returns></returns>
        private BusinessResult AddLastSyncServerVersionsNode(DeviceSyncFilter deviceSyncFilter, SyncMobilityDirection syncDirection, Connect connect)
        {
            // deviceSyncFilter is checked before its SyncDeviceHistoryId is read below.
            ParameterHelper.CheckNullParameter(deviceSyncFilter, "deviceSyncFilter");

            var returnResult = new BusinessResult();

            // Only for sync server
            if (syncDirection == SyncMobilityDirection.Mobility)
            {
                // Only the Mobility direction adds the node. For any other direction a new
                // BusinessResult is returned without touching the XML. The parent path built here
                // is "/Folder".
                var nodeTypes = new List<string>() { PCFormatNode.Folder.ToString() };

                var xmlAttributeCondition = SyncPCFormatRule.GetQueryConditions(deviceSyncFilter.SyncDeviceHistoryId, syncDirection, PCFormatNode.LastSyncServerVersions);
                // Appends an empty LastSyncServerVersions element under /Folder in
                // PV.SyncDeviceHistory. The row is chosen by the conditions built from the history
                // id. Inside this branch the ternary selects the PCFormatMobile column.
                returnResult = XmlDalService.AddNode("<LastSyncServerVersions/>", "/" + nodeTypes.Last(), "PV.SyncDeviceHistory", syncDirection == SyncMobilityDirection.Mobility ? SyncDeviceHistoryColumn.PCFormatMobile.ToString() : SyncDeviceHistoryColumn.PCFormatServer.ToString(), xmlAttributeCondition, null, connect);
            }

            return returnResult;
        }

        /// <summary>
        /// Get the node containing last server attributes sync
        /// </summary>
        /// <param name="syncDeviceHistoryId"></param>
        /// <param name="direction"></param>
        /// <param name="connect"></param>
        /// <returns></returns>
        private BusinessResult<XElement> GetLastSyncServerVersionsNode(System.Guid syncDeviceHistoryId, SyncMobilityDirection direction, Connect connect)
        {
            // The lookup takes two steps: first the select query text is built from the SyncInfo
            // path, then it is run through GetNodes to fetch the XML string.
            ParameterHelper.CheckNullParameter(syncDeviceHistoryId, "syncDeviceHistoryId");

            var returnResult = new BusinessResult<XElement>();
            BusinessResult<string> getEntryResult = null;
            var nodeName = SyncPCFormatRule.GetNodePath(PCFormatNode.SyncInfo, true);

            getEntryResult = XmlDalService.GetSelectQuery(PrepareQueryParameters(syncDeviceHistoryId, direction, PCFormatNode.LastSyncServerVersions, nodeName));

            returnResult.Merge(getEntryResult);
            // When the query could not be built, null is returned instead of the result object, so
            // callers must handle null as well as violations.
            if (returnResult.HasViolations())
            {
                return null;
            }

            // execute query to obtain datas
            getEntryResult = GetNodes(connect, getEntryResult.Value);
            returnResult.Merge(getEntryResult);
            if (returnResult.HasViolations())
            {
                return returnResult;
            }

            // Value stays null when no node came back. Otherwise the returned XML string is parsed
            // into an XElement.
            if (getEntryResult.Value != null)
            {
                returnResult.Value = XElement.Load(System.Xml.XmlReader.Create(new System.IO.StringReader(getEntryResult.Value)));
            }

            return returnResult;
        }

        /// <summary>
        /// Add attribute to a node that is a folder
        /// </summary>
        /// <param name="syncDeviceHistoryId"></param>
        /// <param name="xmlFolderHeader"></param>
        /// <param name="value"></param>
        /// <param name="syncDirection"></param>
        /// <param name="connect"></param>
        /// <returns></returns>
        private BusinessResult AddFolderAttribute(System.Guid syncDeviceHistoryId, PCFormatFolderProperty xmlFolderHeader, string value, SyncMobilityDirection syncDirection, Connect connect)
        {
            ParameterHelper.CheckNullParameter(syncDeviceHistoryId, "syncDeviceHistoryId");
            ParameterHelper.CheckNullParameter(xmlFolderHeader, "xmlFolderHeader");

            // The target path is "/Folder", the single entry of this list.
            var nodeTypes = new List<string>() { PCFormatNode.Folder.ToString() };

            var xmlAttributeCondition = SyncPCFormatRule.GetQueryConditions(syncDeviceHistoryId, syncDirection, PCFormatNode.Folder);

            // The attribute is named after the enum member's text. The column is chosen by
            // direction, in PV.SyncDeviceHistory, for the row matched by the history id
            // conditions.
            return XmlDalService.AddAttribute(xmlFolderHeader.ToString(), value, "/" + nodeTypes.Last(), "PV.SyncDeviceHistory", this.SyncPCFormatRule.GetSyncDeviceHistoryColumn(syncDirection), xmlAttributeCondition, null, connect);
        }

        /// <summary>
        /// Get attribute value from xml
        /// </summary>
        /// <param name="syncDeviceHistoryId"></param>
        /// <param name="attributeName"></param>
        /// <param name="pcFormatNode"></param>
        /// <param name="syncDirection"></param>
        /// <returns></returns>
        private BusinessResult<string> GetAttribute(System.Guid syncDeviceHistoryId, string attributeName, PCFormatNode pcFormatNode, SyncMobilityDirection syncDirection, Connect connect)
        {
            ParameterHelper.CheckNullParameter(syncDeviceHistoryId, "syncDeviceHistoryId");
            ParameterHelper.CheckNullParameter(attributeName, "attributeName");
            ParameterHelper.CheckNullParameter(pcFormatNode, "pcFormatNode");
            ParameterHelper.CheckNullParameter(syncDirection, "syncDirection");

            var returnResult = new BusinessResult<string>();

            // nodename for xpath
            var nodeName = this.SyncPCFormatRule.GetNodePath(pcFormatNode, true);
            BusinessResult<string> getAttributeResult = null;

            // Row-selecting conditions for this history id, direction and node. Both table and
            // column are picked by direction.
            var xmlAttributeConditions = SyncPCFormatRule.GetQueryConditions(syncDeviceHistoryId, syncDirection, pcFormatNode);


            getAttributeResult = XmlDalService.GetAttribute(attributeName, nodeName, SyncPCFormatRule.GetSyncDeviceHistoryTable(syncDirection), this.SyncPCFormatRule.GetSyncDeviceHistoryColumn(syncDirection), xmlAttributeConditions, null, null, connect);

            returnResult.Merge(getAttributeResult);

            // Value is copied only on success. On failure the caller gets the merged violations
            // and a null Value.
            if (returnResult.IsSuccess)
            {
                returnResult.Value = getAttributeResult.Value;
            }

            return returnResult;
        }

        /// <summary>
        /// Get xmlnode with Folder root and attribute name
        /// </summary>
        /// <param name="syncDeviceHistoryId"></param>
        /// <param name="attributeName"></param>
        /// <param name="syncDirection"></param>
        /// <returns></returns>
        private BusinessResult<string> GetFolderAttribute(System.Guid syncDeviceHistoryId, string attributeName, SyncMobilityDirection syncDirection, Connect connect)
        {
            // Shorthand for reading an attribute of the root Folder node.
            return this.GetAttribute(syncDeviceHistoryId, attributeName, PCFormatNode.Folder, syncDirection, connect);
        }

        /// <summary>
        /// Add entity inside a List<> for all EntityList nodes
        /// </summary>
        /// <param name="entity"></param>
        /// <param name="pCFormatNode"></param>
        /// <param name="node"></param>
        private BusinessResult<object> AddEntitySubList(EntityKind entityKind, object entity, PCFormatNode pcFormatNode, string node)
        {
            // Value is always the entity passed in. Sub-lists are filled in place on it, so the
            // returned object is the same reference.
            var returnResult = new BusinessResult<object> { Value = entity };

            // For each child node kind that maps to a list property, the list is obtained or
            // created on the entity. Each grandchild element found in the XML then becomes a new
            // entity added to that list, and the same method recurses into it.
            var childEnumValues = SyncPCFormatRule.ChildEnumValuesOf(pcFormatNode);

            if (childEnumValues.Any())
            {
                foreach (var childEnumValue in childEnumValues)
                {
                    var entityListName = SyncPCFormatRule.GetEntityListName(entityKind, childEnumValue);

                    if (entityListName != null)
                    {
                        // CreateChildEntity yields the list object held by the entity. It is cast
                        // to IList below, so it must implement IList.
                        var entityList = ReflectionHelper.CreateChildEntity(entity, entityListName).Value;

                        // get existing all child from db
                        foreach (var childEnumValue2 in this.SyncPCFormatRule.ChildEnumValuesOf(childEnumValue))
                        {
                            // can be more than one equipment so need to get all
                            foreach (var xml in XDocument.Parse(node).Descendants(childEnumValue2.ToString()))
                            {
                                // A fresh instance of the mapped type is filled without a device
                                // filter, so the Parcel workfile override never applies to
                                // sub-entities.
                                object entityChild = ReflectionHelper.CreateInstance(SyncPCFormatRule.GetEntityType(entityKind, childEnumValue2));
                                var entityResutl = GetMainEntityFromPCFormat(null, entityKind, entityChild, childEnumValue2, SyncPCFormatRule.CreatePCFormatConceptProperyInstance(childEnumValue2), xml.ToString());

                                // A null Value means the fragment's root was not the expected
                                // node, and that element is skipped.
                                if (entityResutl.Value != null)
                                {
                                    (entityList as IList).Add(entityResutl.Value);
                                    // The entity is already in the list. The recursion fills its
                                    // sub-lists on the same reference and returns it unchanged.
                                    entityResutl.Value = AddEntitySubList(entityKind, entityResutl.Value, childEnumValue2, xml.ToString());
                                }
                            }
                        }
                    }
                }
            }

            return returnResult;
        }

        /// <summary>
        /// Get main entity, each xml entity = one entity at least
        /// </summary>
        /// <typeparam name="TEntity"></typeparam>
        /// <param name="entity"></param>
        /// <param name="pCFormatNode"></param>
        /// <param name="xmlConceptHeader"></param>
        /// <param name="xml"></param>
        private BusinessResult<TEntity> GetMainEntityFromPCFormat<TEntity>(DeviceSyncFilter deviceSyncFilter, EntityKind entityKind, TEntity entity, PCFormatNode pcFormatNode, object xmlConceptHeader, string node)
            where TEntity : class
        {
            object value;
            object entityChild = null;
            Type entityType = typeof(TEntity);
            Type entityChildType;

            System.Reflection.PropertyInfo entityProperty = null;
            System.Reflection.PropertyInfo entityChildProperty = null;
            CommonRule commonRule = new CommonRule();

            var returnResult = new BusinessResult<TEntity> { Value = entity };

            // When TEntity is object, as in calls from AddEntitySubList, the runtime type is used
            // so that reflection finds the real properties.
            if (entityType.Name == "Object")
            {
                entityType = entity.GetType();
            }

            // The fragment's root element must be named after pcFormatNode. Otherwise the result
            // carries a null Value and nothing is set.
            var xmlConcept = XDocument.Parse(node).Element(pcFormatNode.ToString());

            if (xmlConcept == null)
            {
                returnResult.Value = default(TEntity);
                return returnResult;
            }

            // xmlConceptHeader is used only for its enum type. Every member except "Undefined" is
            // tried as an attribute name on the root element.
            foreach (Enum enumValue in Enum.GetValues(xmlConceptHeader.GetType()))
            {
                object entityInstance = entity;

                if (enumValue.ToString() == "Undefined")
                {
                    continue;
                }

                if (xmlConcept.Attribute(enumValue.ToString()) != null)
                {

                    var xmlAttribute = xmlConcept.Attribute(enumValue.ToString()).Value;

                    // SyncPCFormatRule maps the attribute to a property path for this entity kind.
                    // An empty path means the attribute is ignored.
                    var entityPropertyName = this.SyncPCFormatRule.GetPCFormatEntityPropertyPath(entityKind, enumValue);

                    if (!string.IsNullOrEmpty(entityPropertyName))
                    {

                        if (!entityPropertyName.Contains('.'))
                        {
                            // Simple path: a name the type lacks gives a null property and the
                            // attribute is skipped.
                            entityProperty = entityType.GetProperty(entityPropertyName);

                            if (entityProperty != null)
                            {
                                var entityPropertyType = this.SyncPCFormatRule.GetPCFormatEntityPropertyType(entityKind, enumValue);
                                // The string is converted using both the mapped type and the
                                // property's CLR type. For Parcel, properties whose name contains
                                // "Date" are then turned into a JSON date.
                                value = commonRule.ConvertStringTo(entityPropertyType, xmlAttribute, entityProperty.PropertyType);

                                if (value != null && entityKind == EntityKind.Parcel && entityPropertyName.Contains("Date"))
                                {
                                    value = SyncPCFormatRule.GetJsonDate(value);
                                }

                                entityProperty.SetValue(entity, value, null);
                            }

                            continue;
                        }
                        else
                        {
                            // Dotted path: each segment must name a public property of the current
                            // type, or entityChildProperty is null and reading PropertyType
                            // throws. Example: "PlotDescription.FarmingPracticeId" reads or
                            // creates PlotDescription on the entity, then sets FarmingPracticeId
                            // on it.
                            var entityParentPropertyType = this.SyncPCFormatRule.GetPCFormatEntityPropertyType(entityKind, enumValue);
                            entityChildType = entityType;
                            foreach (var property in entityPropertyName.Split('.'))
                            {
                                entityChildProperty = entityChildType.GetProperty(property);
                                entityChildType = entityChildProperty.PropertyType;

                                if (property != entityPropertyName.Split('.').Last())
                                {
                                    entityChild = entityChildProperty.GetValue(entityInstance, null);
                                    if (entityChild == null)
                                    {
                                        // A missing intermediate object is created with its
                                        // parameterless constructor and stored on its owner before
                                        // the walk moves down to it.
                                        entityChild = Activator.CreateInstance(entityChildProperty.PropertyType);
                                        if (entityChild != null)
                                        {
                                            entityChildProperty.SetValue(entityInstance, entityChild, null);
                                        }
                                    }

                                    entityInstance = entityChild;
                                }
                            }

                            if (entityChildProperty != null)
                            {
                                value = commonRule.ConvertStringTo(entityParentPropertyType, xmlAttribute, entityChildProperty.PropertyType);

                                // entityChild is the last intermediate object. The value is set on
                                // it only after the kind- and property-specific conversions.
                                if (entityChild != null)
                                {
                                    value = ConvertBeforeSet(entityKind, entityPropertyName, value, entityChildProperty);
                                    entityChildProperty.SetValue(entityChild, value, null);
                                }
                            }
                        }
                    }
                }
            }

            // For Parcel with farm groups, WorkfileId is built from the first id only. For
            // example, FarmGroupIds[0] = 12 gives "PV_12".
            if (entityKind == EntityKind.Parcel && deviceSyncFilter != null && deviceSyncFilter.FarmGroupIds != null && deviceSyncFilter.FarmGroupIds.Any())
            {
                // hack parcels workfiles
                ReflectionHelper.SetValue(entity, "WorkfileId", string.Format("PV_{0}", deviceSyncFilter.FarmGroupIds[0]));
            }

            return returnResult;
        }

        /// <summary>
        /// Convert some propertie value before set
        /// </summary>
        /// <param name="entityKind"></param>
        /// <param name="entityPropertyName"></param>
        /// <param name="entityValue"></param>
        /// <param name="propertyInfo"></param>
        private object ConvertBeforeSet(EntityKind entityKind, string entityPropertyName, object entityValue, System.Reflection.PropertyInfo propertyInfo)
        {
            // The checks run in order and the first match wins; any other value is returned
            // unchanged.
            if (entityValue != null && entityKind == EntityKind.Parcel && entityPropertyName.Contains("Date"))
            {
                return this.SyncPCFormatRule.GetJsonDate(entityValue);
            }
            else if (entityValue != null && propertyInfo.PropertyType.Name == "Color")
            {
                // The value must be a string in HTML colour form, for example "#FF0000" gives a
                // Color with R 255, G 0, B 0.
                return System.Drawing.ColorTranslator.FromHtml((string)entityValue);
            }
            else if (entityKind == EntityKind.Plot && entityPropertyName.Contains("PlotDescription.FarmingPracticeId") && entityValue != null)
            {
                // The converted value is turned into the FarmingPractice enum member through its
                // text form.
                return EnumHelperPV.EnumValueOf<FarmingPractice>(entityValue.ToString());
            }
            else if (entityKind == EntityKind.Plot && entityPropertyName.Contains("PlotDescription.OrganicAgricultureConductId") && entityValue != null)
            {
                // Unboxing cast: the value must be boxed as this enum or its underlying integer
                // type, otherwise InvalidCastException is thrown.
                return (OrganicAgricultureConduct)entityValue;
            }

            return entityValue;
        }

        /// <summary>
        /// Create parent nodes while adding child node
        /// </summary>
        /// <param name="deviceSyncFilter"></param>
        /// <param name="node"></param>
        /// <param name="syncDirection"></param>
        /// <param name="connect"></param>
        /// <returns></returns>
        private BusinessResult CreateParentNodes(DeviceSyncFilter deviceSyncFilter, PCFormatNode node, SyncMobilityDirection syncDirection, Connect connect)
        {
            // Starts at 2 because the Folder node is handled on its own. The first prefix checked
            // is therefore Folder plus its first child.
            int pcFormatNodeNumber = 2; // always begin with node folder

            string nodeValue, parentNodeName, nodePathToBuild;
            var returnResult = new BusinessResult();
            BusinessResult<bool> nodeExistResult;

            // Server direction only makes sure the Folder node exists. The node argument is not
            // used in this branch.
            if (syncDirection == SyncMobilityDirection.Server)
            {
                // get last version pcformat columns
                nodeExistResult = IsPCFormatEntityExisting(deviceSyncFilter.SyncDeviceHistoryId, new List<PCFormatNode>() { PCFormatNode.Folder }, connect);

                returnResult.Merge(nodeExistResult);

                // create folders in pcformat if necessary
                // always create folder node
                if (returnResult.IsSuccess && nodeExistResult != null && !nodeExistResult.Value)
                {
                    returnResult.Merge(this.AddFolderNode(deviceSyncFilter, syncDirection, null, connect));
                }
            }
            else if (syncDirection == SyncMobilityDirection.Mobility)
            {
                // create folders in pcformat if necessary
                // always create folder node

                nodePathToBuild = this.SyncPCFormatRule.GetNodePath(node, true);
                // The list of node names from the root down to the target node. Joined with "/",
                // its prefixes give the ancestor paths.
                var pcFormatNodeTo = this.SyncPCFormatRule.GetPCFormatNodeTree(node);

                XmlCondition xmlCondition = new XmlCondition { NodeType = nodePathToBuild };
                // If the full target path already exists, no node is created.
                nodeExistResult = IsNodeExisting(deviceSyncFilter.SyncDeviceHistoryId, xmlCondition, syncDirection, node, connect);

                returnResult.Merge(nodeExistResult);

                if (returnResult.IsSuccess && nodeExistResult != null && !nodeExistResult.Value)
                {
                    // check existance folder node
                    xmlCondition = new XmlCondition { NodeType = "/" + PCFormatNode.Folder.ToString() };
                    nodeExistResult = IsNodeExisting(deviceSyncFilter.SyncDeviceHistoryId, xmlCondition, syncDirection, PCFormatNode.Folder, connect);

                    returnResult.Merge(nodeExistResult);

                    if (returnResult.IsSuccess && nodeExistResult != null && !nodeExistResult.Value)
                    {
                        returnResult.Merge(this.AddFolderNode(deviceSyncFilter, syncDirection, null, connect));
                    }

                    // while the operation is successful and we did not reach the node to construct
                    if (returnResult.IsSuccess)
                    {
                        // Trace with the tree [Folder, A, B, C]. With n = 2 the loop checks
                        // /Folder/A and, if missing, adds <A/> under /Folder. With n = 3 it checks
                        // /Folder/A/B and adds <B/> under /Folder/A. It stops at 4, so C itself is
                        // never created here.
                        while (returnResult.IsSuccess && pcFormatNodeNumber < pcFormatNodeTo.Count)
                        {
                            var pcFormatNodeTemp = pcFormatNodeTo.GetRange(0, pcFormatNodeNumber);
                            // add parent which didn't exists
                            parentNodeName = "/" + string.Join("/", pcFormatNodeTemp.ToArray());

                            xmlCondition = new XmlCondition { NodeType = parentNodeName };

                            nodeExistResult = IsNodeExisting(deviceSyncFilter.SyncDeviceHistoryId, xmlCondition, syncDirection, pcFormatNodeTo[pcFormatNodeNumber - 1], connect);

                            returnResult.Merge(nodeExistResult);

                            if (returnResult.IsSuccess && nodeExistResult != null && !nodeExistResult.Value)
                            {
                                nodeValue = string.Format("<{0}/>", pcFormatNodeTo[pcFormatNodeNumber - 1]);
                                // The parent path is the prefix without its last segment, so the
                                // new element is appended under its direct parent.
                                returnResult.Merge(AddNode(deviceSyncFilter.SyncDeviceHistoryId, nodeValue, parentNodeName.Substring(0, parentNodeName.LastIndexOf('/')), syncDirection, node, connect));
                            }

                            pcFormatNodeNumber += 1;
                        }
                    }
                }

                // get master node
                this.SyncPCFormatRule.GetPCFormatNodeMaster(node);
            }

            return returnResult;
        }

        /// <summary>
        /// Adds XPath position predicates to named segments. With a null dictionary the path is
        /// returned unchanged.
        /// </summary>
        private BusinessResult<string> CreateNodePathWithPosition(string nodePath, Dictionary<PCFormatNode, long> pcFormatNodePositions)
        {
            ParameterHelper.CheckNullParameter(nodePath, "nodePath");

            BusinessResult<string> returnResult = new BusinessResult<string>();

            if (pcFormatNodePositions != null)
            {
                foreach (var pcFormatPositions in pcFormatNodePositions)
                {
                    // A "/" is appended for a moment so that the last segment also matches the
                    // "/Name/" pattern, and it is removed again after the replace. Example:
                    // "/Folder/A/B" with {B: 3} becomes "/Folder/A/B[3]". Every occurrence of a
                    // segment is replaced, and "/A/" never matches "/AB/".
                    nodePath += "/";
                    nodePath = nodePath.Replace(string.Format("/{0}/", pcFormatPositions.Key), string.Format("/{0}[{1}]/", pcFormatPositions.Key, pcFormatPositions.Value));
                    nodePath = nodePath.Remove(nodePath.Length - 1);
                }
            }

            returnResult.Value = nodePath;
            return returnResult;
        }

        /// <summary>
        /// Get entity PCFormat properties
        /// </summary>
        /// <typeparam name="TEntity"></typeparam>
        /// <param name="syndDeviceHistoryId"></param>
        /// <param name="entity"></param>
        /// <param name="pCFormatNode"></param>
        /// <param name="syncDirection"></param>
        /// <returns></returns>
        private BusinessResult<string> GetEntityPCFormatProperties<TEntity>(EntityKind entityKind, System.Guid syndDeviceHistoryId, TEntity entity, PCFormatNode pcFormatNode, SyncMobilityDirection syncDirection)
            where TEntity : class
        {
            // Forwards to the overload that takes an extra argument, passing null for it.
            return this.GetEntityPCFormatProperties(entityKind, syndDeviceHistoryId, entity, null, pcFormatNode, syncDirection);
        }
        #endregion
    }
}
