/*
 * Builds the attribute string that represents one entity inside a PC format node during mobile
 * sync. GetEntityPCFormatProperties first runs a common reflection pass over every concept
 * property of the node. A type-specific pass then appends extra attributes chosen by the entity's
 * type or its parent Action. Last, when the node carries geometry, it finds the WKB (well-known
 * binary) shape and appends it. Login lookups for JSON plots and interventions share the
 * _usersByLogin and _usersById dictionaries, which LoadUsers fills on first use and then reuses.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using Lanlavik;
using Lanlavik.Data;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.Map;
using Lanlavik.PV.Common.Mobility;
using Lanlavik.PV.Common.Parcels.Plot;
using Lanlavik.PV.Common.Third;
using PVAction = Lanlavik.PV.Common.Action;
using PVSurfaceKind = Lanlavik.PV.Common.Parcels.Plot.SurfaceKind;

namespace Lanlavik.PV.Core.Mobility;

public partial class SyncPCFormatService
{
    /// <summary>
    /// Returns br with Value set to the finished attribute string. When the rule has no
    /// concept-property instance for the node, br comes back early without Value being set. Despite
    /// its name, the local geometry holds the whole attribute string, not only the shape.
    /// </summary>
    Lanlavik.Data.BusinessResult<string> GetEntityPCFormatProperties<TEntity>(EntityKind entityKind, Guid syncDeviceHistoryId, TEntity entity, object? parentEntity, PCFormatNode pcFormatNode, SyncMobilityDirection syncDirection) where TEntity : class
    {
        bool hasGeometry = false;
        string geometry = string.Empty;
        var br = new Lanlavik.Data.BusinessResult<string>();

        // The instance is an enum value, and its enum type lists the node's properties; the common
        // pass enumerates that type.
        var pcFormatConceptPropery = this.SyncPCFormatRule.CreatePCFormatConceptProperyInstance(pcFormatNode);

        if (pcFormatConceptPropery == null)
        {
            return br;
        }

        Enum? geometryIdPCFormatConceptPropery = null, geometryVersionPCFormatConceptPropery = null;
        // Besides the flag, this yields the two concept properties that hold the geometry id and
        // the geometry version for this node.
        hasGeometry = this.SyncPCFormatRule.HasGeometry(pcFormatNode, out geometryIdPCFormatConceptPropery, out geometryVersionPCFormatConceptPropery);

        Guid? geometryId = null;
        // The common pass writes one attribute for each mapped property and captures geometryId
        // when it meets the geometry-id property. The specific pass below then works on the string
        // this pass built.
        GetEntityPCFormatPropertiesCommon(entityKind, entity, syncDirection, hasGeometry, ref geometry, geometryIdPCFormatConceptPropery, ref geometryId, pcFormatConceptPropery);
        geometry = GetEntityPCFormatPropertiesSpecific(entity, parentEntity, geometry, br);

        if (hasGeometry)
        {
            var wkb = string.Empty;
            // The map-object fallback runs only when an id exists, GetGeometry's Value is false
            // and it produced no WKB. With no id, wkb stays empty, and the version attribute is
            // still written with an empty value.
            if (!geometryId.IsNullOrEmpty() && !GetGeometry(syncDeviceHistoryId, geometryId.Value, out wkb, syncDirection, null).Value && string.IsNullOrWhiteSpace(wkb))
            {
                var sheetId = Guid.Empty;
                // Plot, ProceduralPlot and GuidanceMap load with Guid.Empty as the sheet. Other
                // nodes use the system sheet for their sheet kind, or Guid.Empty when GetSheetKind
                // returns Undefined.
                switch (pcFormatNode)
                {
                    case PCFormatNode.Plot:
                    case PCFormatNode.ProceduralPlot:
                        break;
                    default:
                        if (pcFormatNode != PCFormatNode.GuidanceMap)
                        {
                            var sheetKind = GetSheetKind(pcFormatNode);
                            if (sheetKind != SheetBusinessKindKind.Undefined)
                            {
                                sheetId = Lanlavik.PV.Core.Map.Config.Sheet.SheetDalService.GetSystemSheetId(sheetKind, null, br);
                            }
                        }
                        break;
                }
                // Loads by the single geometry id, limited to the chosen sheet.
                var listMapObjects = Lanlavik.PV.Core.Map.MapObjectDalService.LoadMapObjects(new List<Guid> { geometryId.Value }, sheetId, br, MapObjectTables.Undefined);
                if (listMapObjects.Any())
                {
                    // Only the first returned map object is used; its WKB bytes become Base64
                    // text. With no match, wkb stays empty.
                    wkb = Convert.ToBase64String(listMapObjects.First().Wkb);
                }
            }

            // Map entities get no geometry-version attribute, even though the WKB lookup above
            // still ran.
            if (entityKind != EntityKind.Map)
            {
                geometry = SyncPCFormatRule.AddAttribut(geometry, geometryVersionPCFormatConceptPropery, wkb);
            }
        }

        br.Value = geometry;
        return br;
    }

    /// <summary>
    /// Only the first matching branch applies, in the order written. A parent Action takes
    /// precedence over any type check on the entity. Fertilizer is matched on the static TEntity
    /// type, not by trying to parse the runtime instance.
    /// </summary>
    private string GetEntityPCFormatPropertiesSpecific<TEntity>(TEntity entity, object? parentEntity, string attributes, Lanlavik.Data.BusinessResult br) where TEntity : class
    {
        PVAction.Action action;
        if (CommonRule.TryParseEntity(parentEntity, out action))
        {
            attributes = GetEntityPCFormatPropertiesSpecificAction(entity, attributes, action);
        }
        else if (CommonRule.TryParseEntity(entity, out Lanlavik.PV.Common.Mobility.Json.JsonCompleteIntervention jsonCompleteIntervention))
        {
            attributes = GetEntityPCFormatPropertiesSpecificJsonCompleteIntervention(jsonCompleteIntervention, attributes, br);
        }
        else if (CommonRule.TryParseEntity(entity, out Lanlavik.PV.Common.Supply.Phyto.PhytoUse phytoUse))
        {
            attributes = SyncPCFormatRule.AddAttribut(attributes, PCFormatPhytoUseProperty.SupportKind, (int)phytoUse.PhytoUseSupportKind);
            attributes = SyncPCFormatRule.AddAttribut(attributes, PCFormatPhytoUseProperty.TargetKind, (int)phytoUse.PhytoUseTargetKind);
        }
        else if (CommonRule.TryParseEntity(entity, out Lanlavik.PV.Common.List.HarvestYear.HarvestYear harvestYear))
        {
            // IsCurrent is True only for the harvest year selected in the default filter settings.
            attributes = SyncPCFormatRule.AddAttribut(attributes, PCFormatHarvestYearProperty.IsCurrent, EnumHelper.GetDataValue(harvestYear.Id == DefaultFilterSettings.HarvestYearId ? PCFormatBooleanValue.True : PCFormatBooleanValue.False));
        }
        else if (CommonRule.TryParseEntity(entity, out Lanlavik.PV.Common.Third.Farm.Farm farm))
        {
            // A farm counts as current when its id is among the default filter's farm ids.
            attributes = SyncPCFormatRule.AddAttribut(attributes, PCFormatFarmProperty.IsCurrent, EnumHelper.GetDataValue(DefaultFilterSettings.FarmIds.Contains(farm.Id) ? PCFormatBooleanValue.True : PCFormatBooleanValue.False));
        }
        else if (CommonRule.TryParseEntity(entity, out Lanlavik.PV.Common.Supply.SupplyKind supplyKind))
        {
            // IsCurrent is True for exactly three supply kinds: Fuel, FuelSpecificity and
            // MobileFuel. Every other kind gets False.
            attributes = SyncPCFormatRule.AddAttribut(attributes, PCFormatSupplyKindProperty.IsCurrent, EnumHelper.GetDataValue(supplyKind.Id == (int)Lanlavik.PV.Common.SupplyKinds.Fuel || supplyKind.Id == (int)Lanlavik.PV.Common.SupplyKinds.FuelSpecificity || supplyKind.Id == (int)Lanlavik.PV.Common.SupplyKinds.MobileFuel ? PCFormatBooleanValue.True : PCFormatBooleanValue.False));
        }
        else if (CommonRule.TryParseEntity(entity, out PVSurfaceKind surfaceKind))
        {
            // The code is the first letter of the SurfaceKinds enum name; for example, SpecialRule
            // gives "S".
            attributes = SyncPCFormatRule.AddAttribut(attributes, PCFormatSurfaceKindProperty.IdentifierKindCode, surfaceKind.SurfaceKinds.ToString().Substring(0, 1));
            // Writes "1" only for a SpecialRule surface kind whose Code is "100"; every other case
            // writes "0".
            attributes = SyncPCFormatRule.AddAttribut(attributes, PCFormatSurfaceKindProperty.AgreedInsuranceSurface, surfaceKind.SurfaceKinds == SurfaceKinds.SpecialRule && surfaceKind.Code == "100" ? "1" : "0");
        }
        else if (typeof(TEntity) == typeof(Lanlavik.PV.Common.Supply.Fertilizer.Fertilizer))
        {
            attributes = GetEntityPCFormatPropertiesSpecificFertilizer(entity, attributes);
        }
        else if (CommonRule.TryParseEntity(entity, out Lanlavik.PV.Common.Guidance.Guidance guidance) && guidance.ReferenceLines != null)
        {
            // Picks the first line flagged 1. If no line is flagged, no attribute is added. The
            // "B" format writes the Guid in braces.
            var currentReferenceLine = guidance.ReferenceLines.FirstOrDefault(x => x.IsCurrentRefLine == 1);
            if (currentReferenceLine != null)
            {
                attributes = SyncPCFormatRule.AddAttribut(attributes, PCFormatGuidanceMapProperty.CurrentReferenceLineId, currentReferenceLine.Id.ToString("B"));
            }
        }
        else if (CommonRule.TryParseEntity(entity, out Lanlavik.PV.Common.Supply.Seed.SeedOrigin seedOrigin))
        {
            // The numeric id, written with invariant culture, is turned back into the SeedOrigins
            // enum so that its localized resource text becomes LocalName.
            var seedOrigins = EnumHelper.GetValueOfEnum<Lanlavik.PV.Common.Supply.Seed.SeedOrigins>(seedOrigin.Id.ToString(CultureInfo.InvariantCulture));
            attributes = SyncPCFormatRule.AddAttribut(attributes, PCFormatSeedOriginProperty.LocalName, EnumHelper.GetResourceString(seedOrigins));
        }
        else if (CommonRule.TryParseEntity(entity, out Lanlavik.PV.Common.Parcels.Plot.Plot plot))
        {
            attributes = GetEntityPCFormatPropertiesSpecificPlot(plot, attributes);
        }
        else if (CommonRule.TryParseEntity(entity, out Lanlavik.PV.Common.Mobility.Json.JsonPlot jsonPlot))
        {
            attributes = GetEntityPCFormatPropertiesSpecificJsonPlot(jsonPlot, attributes, br);
        }

        return attributes;
    }

    /// <summary>
    /// Runs its load only once, while _usersByLogin is still null; later calls return at once and
    /// merge nothing into br. Users without a ThirdId are dropped, so their logins never resolve.
    /// The login key is upper-cased, so two logins that differ only in case would make ToDictionary
    /// throw.
    /// </summary>
    private void LoadUsers(Lanlavik.Data.BusinessResult br)
    {
        if (_usersByLogin != null) return;
        var users = new Lanlavik.PV.Common.LoadCommonService().LoadUsers(new UserFilter { LoadingLevel = Lanlavik.PV.Common.LoadingLevel.Max }, out var userBr);
        br.Merge(userBr);
        users.RemoveAll(item => item.ThirdId.IsNullOrEmpty());
        _usersByLogin = users.ToDictionary(item => item.Login.ToUpperInvariant());
        _usersById = users.ToDictionary(item => item.Id);
    }

    /// <summary>
    /// Expects entity to be a Fertilizer, which the caller's typeof check ensures. It prefers the
    /// component set for the default harvest year and falls back to the first set. With no sets at
    /// all, no rate attributes are written.
    /// </summary>
    private string GetEntityPCFormatPropertiesSpecificFertilizer<TEntity>(TEntity entity, string attributes) where TEntity : class
    {
        var fertilizer = entity as Lanlavik.PV.Common.Supply.Fertilizer.Fertilizer;
        var componentDataSet = fertilizer!.ComponentDataSets.Where(set => set.HarvestYearId == DefaultFilterSettings.HarvestYearId).FirstOrDefault();
        if (fertilizer.ComponentDataSets.Any() && componentDataSet == null)
        {
            componentDataSet = fertilizer.ComponentDataSets[0];
        }

        if (componentDataSet != null)
        {
            // Invariant culture keeps the decimal separator a dot whatever the server culture is;
            // for example, 12.5 is written as "12.5", never "12,5".
            attributes = SyncPCFormatRule.AddAttribut(attributes, PCFormatFertilizerProperty.NitrogenRate, componentDataSet.Description.N.ToString(CultureInfo.InvariantCulture));
            attributes = SyncPCFormatRule.AddAttribut(attributes, PCFormatFertilizerProperty.LimeRate, componentDataSet.Description.CaO.ToString(CultureInfo.InvariantCulture));
            attributes = SyncPCFormatRule.AddAttribut(attributes, PCFormatFertilizerProperty.PotassiumRate, componentDataSet.Description.K2O.ToString(CultureInfo.InvariantCulture));
            attributes = SyncPCFormatRule.AddAttribut(attributes, PCFormatFertilizerProperty.MagnesiumRate, componentDataSet.Description.MgO.ToString(CultureInfo.InvariantCulture));
            attributes = SyncPCFormatRule.AddAttribut(attributes, PCFormatFertilizerProperty.PhosphorusRate, componentDataSet.Description.P2O5.ToString(CultureInfo.InvariantCulture));
            attributes = SyncPCFormatRule.AddAttribut(attributes, PCFormatFertilizerProperty.SulfurRate, componentDataSet.Description.SO3.ToString(CultureInfo.InvariantCulture));
        }

        return attributes;
    }

    /// <summary>
    /// Uses UpdateAttribut on the string from the common pass. X is written as longitude and Y as
    /// latitude. A null PlotDescription passes a null region code.
    /// </summary>
    static string GetEntityPCFormatPropertiesSpecificPlot(Lanlavik.PV.Common.Parcels.Plot.Plot plot, string attributes)
    {
        attributes = SyncPCFormatRule.UpdateAttribut(attributes, PCFormatPlotProperty.GeolocationLongitude, plot.GeolocationPoint.X.ToString(CultureInfo.InvariantCulture));
        attributes = SyncPCFormatRule.UpdateAttribut(attributes, PCFormatPlotProperty.GeolocationLatitude, plot.GeolocationPoint.Y.ToString(CultureInfo.InvariantCulture));

        attributes = SyncPCFormatRule.UpdateAttribut(attributes, PCFormatPlotProperty.RegionLevel2Code, plot.PlotDescription?.RegionLevel2Code);

        return attributes;
    }

    private string GetEntityPCFormatPropertiesSpecificJsonPlot(Lanlavik.PV.Common.Mobility.Json.JsonPlot plot, string attributes, Lanlavik.Data.BusinessResult br)
    {
        // With no closing login, the attribute is left out entirely.
        if (plot.LastTracabilityClosingUserLogin == null) return attributes;

        LoadUsers(br);

        // The match ignores case because both sides are upper-cased. An unknown login, or a user
        // dropped for lacking a ThirdId, writes a null id.
        _usersByLogin.TryGetValue(plot.LastTracabilityClosingUserLogin.ToUpperInvariant(), out var user);
        attributes = SyncPCFormatRule.AddAttribut(attributes, PCFormatPlotProperty.LastTracabilityClosingUserId, user?.Id);

        return attributes;
    }

    private string GetEntityPCFormatPropertiesSpecificJsonCompleteIntervention(Lanlavik.PV.Common.Mobility.Json.JsonCompleteIntervention interv, string attributes, Lanlavik.Data.BusinessResult br)
    {
        // Same lookup as for JSON plots, applied to the intervention's last modifying user.
        if (interv.LastUserModificationUserLogin == null) return attributes;

        LoadUsers(br);

        _usersByLogin.TryGetValue(interv.LastUserModificationUserLogin.ToUpperInvariant(), out var user);
        attributes = SyncPCFormatRule.AddAttribut(attributes, PCFormatActionProperty.LastUserModificationUserId, user?.Id);

        return attributes;
    }

    /// <summary>
    /// CurrentId is the entity's zero-based position inside its parent action. Supply, equipment,
    /// third and harvest entries are counted across the flattened ActionSupportProdFacts of every
    /// child, in list order. For example, with supplies A holding 2 facts and B holding 3, the
    /// second fact of B gets index 3. IndexOf gives -1 when the entity is not found.
    /// </summary>
    private static string GetEntityPCFormatPropertiesSpecificAction<TEntity>(TEntity entity, string attributes, PVAction.Action action) where TEntity : class
    {
        PVAction.ActionPlot actionPlot;
        if (CommonRule.TryParseEntity(entity, out actionPlot))
        {
            // The plot index is written as an invariant-culture string, while the other branches
            // pass the int directly.
            attributes = SyncPCFormatRule.AddAttribut(attributes, PCFormatActionSupportProperty.CurrentId, action.ActionPlots.IndexOf(actionPlot).ToString(CultureInfo.InvariantCulture));
        }
        else
        {
            PVAction.ActionSupportSupply actionSupportSupply;
            if (CommonRule.TryParseEntity(entity, out actionSupportSupply))
            {
                var index = action.ActionSupplies.SelectMany(x => x.ActionSupportProdFacts).ToList().IndexOf(actionSupportSupply);
                attributes = SyncPCFormatRule.AddAttribut(attributes, PCFormatActionSupportSupplyProperty.CurrentId, index);
            }
            else
            {
                PVAction.ActionSupportEquipment actionSupportEquipment;
                if (CommonRule.TryParseEntity(entity, out actionSupportEquipment))
                {
                    var index = action.ActionEquipments.SelectMany(x => x.ActionSupportProdFacts).ToList().IndexOf(actionSupportEquipment);
                    attributes = SyncPCFormatRule.AddAttribut(attributes, PCFormatActionSupportEquipmentProperty.CurrentId, index);
                }
                else
                {
                    PVAction.ActionSupportThird actionSupportFarmLabor;
                    if (CommonRule.TryParseEntity(entity, out actionSupportFarmLabor))
                    {
                        var index = action.ActionThirds.SelectMany(x => x.ActionSupportProdFacts).ToList().IndexOf(actionSupportFarmLabor);
                        attributes = SyncPCFormatRule.AddAttribut(attributes, PCFormatActionSupportFarmLaborProperty.CurrentId, index);
                    }
                    else
                    {
                        PVAction.ActionSupportHarvest actionSupportHarvest;
                        if (CommonRule.TryParseEntity(entity, out actionSupportHarvest))
                        {
                            var index = action.ActionHarvests.SelectMany(x => x.ActionSupportProdFacts).ToList().IndexOf(actionSupportHarvest);
                            attributes = SyncPCFormatRule.AddAttribut(attributes, PCFormatActionSupportHarvestProperty.CurrentId, index);
                        }
                    }
                }

            }
        }

        return attributes;
    }

    /// <summary>
    /// Enumerates every value of the concept-property enum type. It skips the value named
    /// "Undefined" and any value the rule does not map for this entity kind. Reflection uses the
    /// entity's runtime type, not TEntity.
    /// </summary>
    private void GetEntityPCFormatPropertiesCommon<TEntity>(EntityKind entityKind, TEntity entity, SyncMobilityDirection syncDirection, bool hasGeometry, ref string attributes, Enum? geometryIdPCFormatConceptPropery, ref Guid? geometryId, object pcFormatConceptPropery) where TEntity : class
    {
        var arr = Enum.GetValues(pcFormatConceptPropery.GetType());
        var entityType = entity.GetType();
        foreach (Enum conceptProperty in arr)
        {
            if (conceptProperty.ToString() == "Undefined" || !this.SyncPCFormatRule.HasPCFormatEntityPropertyAttribute(entityKind, conceptProperty)) continue;
            GetEntityPCFormatPropertiesCommonProperty(entityKind, entity, syncDirection, hasGeometry, ref attributes, geometryIdPCFormatConceptPropery, ref geometryId, entityType, conceptProperty);
        }
    }

    private void GetEntityPCFormatPropertiesCommonProperty<TEntity>(EntityKind entityKind, TEntity entity, SyncMobilityDirection syncDirection, bool hasGeometry, ref string attributes, Enum? geometryIdPCFormatConceptPropery, ref Guid? geometryId, Type entityType, Enum conceptProperty) where TEntity : class
    {
        // The path may be a single property name or a dotted chain such as
        // "PlotDescription.RegionLevel2Code".
        var entityPropertyName = this.SyncPCFormatRule.GetPCFormatEntityPropertyPath(entityKind, conceptProperty);

        object? entityPropertyValue = null;
        entityPropertyValue = GetEntityPCFormatPropertiesCommonPropertyDescription(entity, entityType, entityPropertyName, entityPropertyValue);

        // Formatting comes before the XML cleanup, so the cleanup acts on the final string form.
        entityPropertyValue = this.SyncPCFormatRule.GetFormatedString(entityPropertyValue);

        // Suppression caractères interdits XML
        entityPropertyValue = RemoveSpecialChars(syncDirection, entityPropertyValue);

        // A Unit with an empty Id still writes its Id attribute, as the braced empty Guid.
        if ((entity as Lanlavik.PV.Common.List.Unit.Unit)?.Id == Guid.Empty)
        {
            if (conceptProperty.ToString() == PCFormatUnitProperty.Id.ToString())
            {
                entityPropertyValue = Guid.Empty.ToString("B", CultureInfo.InvariantCulture);
            }
        }

        // Captures the geometry id for the WKB lookup in the caller. A null value leaves geomId at
        // Guid.Empty.
        if (hasGeometry == true && conceptProperty.ToString() == geometryIdPCFormatConceptPropery.ToString())
        {
            Guid geomId = Guid.Empty;
            if (entityPropertyValue != null)
            {
                new CommonRule().TryParseStringTo(entityPropertyValue.ToString(), out geomId);
            }
            geometryId = geomId;
        }

        // Every property that is not skipped adds an attribute, even when its value is null.
        attributes = SyncPCFormatRule.AddAttribut(attributes, conceptProperty, entityPropertyValue);
    }

    /// <summary>
    /// Resolves the path by reflection. A plain name reads one property and returns the incoming
    /// value when that name is not found. For a dotted path, each segment is looked up on the
    /// runtime type of the current value. A segment with no matching property is skipped, and the
    /// walk goes on from the same object. A null value ends the walk and returns null. An empty
    /// path returns the incoming value unchanged.
    /// </summary>
    static object? GetEntityPCFormatPropertiesCommonPropertyDescription<TEntity>(TEntity entity, Type entityType, string? entityPropertyName, object? entityPropertyValue) where TEntity : class
    {
        if (!entityPropertyName.IsNullOrEmpty())
        {
            PropertyInfo? propertyInfo;
            if (!entityPropertyName.Contains('.'))
            {
                propertyInfo = entityType.GetProperty(entityPropertyName);
                if (propertyInfo != null)
                {
                    entityPropertyValue = propertyInfo.GetValue(entity, null);
                }
            }
            else
            {
                entityPropertyValue = entity;
                var x = entityType;

                foreach (var key in entityPropertyName.Split('.'))
                {
                    propertyInfo = x.GetProperty(key);
                    if (propertyInfo == null)
                    {
                        continue;
                    }
                    entityPropertyValue = propertyInfo.GetValue(entityPropertyValue, null);
                    if (entityPropertyValue == null)
                    {
                        break;
                    }
                    x = entityPropertyValue.GetType();
                }
            }
        }

        return entityPropertyValue;
    }

    /// <summary>
    /// Replacement happens only for string values sent ToMobility that contain XML-prohibited
    /// characters; other values and other directions pass through unchanged.
    /// </summary>
    static object? RemoveSpecialChars(SyncMobilityDirection syncDirection, object? entityPropertyValue)
    {
        if (syncDirection == SyncMobilityDirection.ToMobility && entityPropertyValue != null && entityPropertyValue is string && ((string)entityPropertyValue).HasXmlProhibitedChar())
        {
            entityPropertyValue = Lanlavik.PV.Common.PVStringHelper.ReplaceXmlProhibitedChars((string)entityPropertyValue);
        }

        return entityPropertyValue;
    }

    /// <summary>
    /// Nodes not listed here map to Undefined. Plot, ProceduralPlot and GuidanceMap map to
    /// GuidanceMap, though the geometry fallback above never asks about those nodes.
    /// </summary>
    public SheetBusinessKindKind GetSheetKind(PCFormatNode pcFormatNode)
    {
        var sheetKind = SheetBusinessKindKind.Undefined;
        switch (pcFormatNode)
        {
            case PCFormatNode.WorkTemplate:
            case PCFormatNode.ProceduralPrsWorkTemplate:
                sheetKind = SheetBusinessKindKind.WorkTemplate;
                break;
            case PCFormatNode.TechnicianObservations:
                sheetKind = SheetBusinessKindKind.Observations;
                break;
            case PCFormatNode.Zone:
                sheetKind = SheetBusinessKindKind.Spaces;
                break;
            case PCFormatNode.Tourney:
            case PCFormatNode.ProceduralTourney:
                sheetKind = SheetBusinessKindKind.Tourney;
                break;
            case PCFormatNode.Plot:
            case PCFormatNode.ProceduralPlot:
            case PCFormatNode.GuidanceMap:
                sheetKind = SheetBusinessKindKind.GuidanceMap;
                break;
            case PCFormatNode.Equipment:
                sheetKind = SheetBusinessKindKind.Equipment;
                break;
        }
        return sheetKind;
    }
}
