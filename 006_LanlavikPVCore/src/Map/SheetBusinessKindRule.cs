/*
 * Sets up, completes and checks sheet business kind configurations and their object business
 * kinds. InitializeDefaultValues gives a new sheet kind base values and an empty
 * ObjectBusinessKinds collection. CompleteWithVectorDefaultValues then sets the flags for the
 * chosen vector type and fills that collection, so it needs InitializeDefaultValues, or an
 * equivalent non-null collection, first. CheckRequiredFields reports missing name, type and object
 * kinds in a new BusinessResult. GetSurfaceUnitType maps a sheet kind to the surface unit type
 * used for its plots.
 */
using Lanlavik.Data;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.Map;
using Lanlavik.PV.Common.Map.Config.Sheet;

namespace Lanlavik.PV.Core.Map
{
    /// <summary>
    /// Rule for the SheetBusinessKind editor.
    /// </summary>
    public static class SheetBusinessKindRule
    {
        /// <summary>
        /// Initialize a new <see cref="SheetBusinessKind"/> with default values.
        /// </summary>
        /// <param name="newSheetBusinessKind">The created <see cref="SheetBusinessKind"/> instance.</param>
        public static void InitializeDefaultValues(SheetBusinessKind newSheetBusinessKind)
        {
            // Guards against a null instance before any property is written.
            ParameterHelper.CheckNullParameter(newSheetBusinessKind, "newSheetBusinessKind");
            newSheetBusinessKind.Id = System.Guid.NewGuid();
            newSheetBusinessKind.Name = string.Empty;
            newSheetBusinessKind.SheetBusinessKindKind = Common.Map.SheetBusinessKindKind.SPEPlot;
            newSheetBusinessKind.AvailableSideBarTabs = Common.Map.SideBarTabs.Default;
            // Boolean-like flags on this type are stored as integers, 1 for on and 0 for off.
            newSheetBusinessKind.IsMultiple = 1;
            newSheetBusinessKind.IsNameable = 1;
            // Only the minimum scale is set here; MaxScale is set later by
            // CompleteWithVectorDefaultValues for the vector types.
            newSheetBusinessKind.MinScale = 25;
            // Leaving the type as None means CheckRequiredFields reports TypeRequired until a real
            // type is chosen.
            newSheetBusinessKind.SheetBusinessKindType = SheetBusinessKindType.None;
            // An empty collection makes CheckRequiredFields report ObjectBusinessKindRequired
            // until kinds are added, and it is the collection CompleteWithVectorDefaultValues adds
            // into.
            newSheetBusinessKind.ObjectBusinessKinds = new ObjectBusinessKindCollection();
        }

        /// <summary>
        /// Complete a <see cref="SheetBusinessKind"/> with default values for vector type.
        /// </summary>
        /// <param name="item">The <see cref="SheetBusinessKind"/> to complete.</param>
        /// <param name="sheetBusinessKindType">The given <see cref="SheetBusinessKindType"/>.</param>
        public static void CompleteWithVectorDefaultValues(SheetBusinessKind item, SheetBusinessKindType sheetBusinessKindType)
        {
            // Only Vector and VectorRemote are handled; None and every other type throw
            // ArgumentException, and item is not checked for null.
            switch (sheetBusinessKindType)
            {
                case SheetBusinessKindType.Vector:
                    // A plain vector sheet is zoomable, holds secondary objects and lets users add
                    // object kinds, starting with one polygon kind.
                    item.SheetBusinessKindType = SheetBusinessKindType.Vector;
                    item.IsVirtualSheet = 1;
                    item.IsZoomable = 1;
                    item.MaxScale = 100000000;
                    item.IsSecondaryObject = 1;
                    item.CanAddObjectBusinessKind = 1;
                    item.Icon = "IconeVecteursAutres";
                    item.ObjectBusinessKinds.Add(new ObjectBusinessKind());
                    // Index 0 is the kind added just above only when the collection was empty
                    // beforehand, as InitializeDefaultValues leaves it. Passing 1 makes that kind
                    // the default with DisplayOrder 1.
                    InitializeVectorObjectBusinessKind(item.ObjectBusinessKinds[0], 1);
                    break;
                case SheetBusinessKindType.VectorRemote:
                    // A remote vector sheet is not zoomable, holds no secondary objects and does
                    // not allow adding kinds; it gets a fixed set of three system kinds instead.
                    item.SheetBusinessKindType = SheetBusinessKindType.VectorRemote;
                    item.IsVirtualSheet = 1;
                    item.IsZoomable = 0;
                    item.MaxScale = 100000;
                    item.IsSecondaryObject = 0;
                    item.CanAddObjectBusinessKind = 0;
                    item.Icon = "Icone-24C4E309";
                    // The callee checks the collection for null before adding to it.
                    InitializeVectorRemoteObjectBusinessKinds(item.ObjectBusinessKinds);
                    break;
                default:
                    throw new System.ArgumentException(" SheetBusinessKindType not supported :", "sheetBusinessKindType");
            }
        }

        /// <summary>
        /// Initializes a new <see cref="ObjectBusinessKind"/> with default values.
        /// </summary>
        /// <param name="newObjectBusinessKind">The created <see cref="ObjectBusinessKind"/> instance.</param>
        public static void InitializeObjectBusinessKindDefaultValues(ObjectBusinessKind newObjectBusinessKind, int count)
        {
            ParameterHelper.CheckNullParameter(newObjectBusinessKind, "newObjectBusinessKind");
            newObjectBusinessKind.Id = System.Guid.NewGuid();
            newObjectBusinessKind.Name = string.Empty;
            newObjectBusinessKind.IsSystem = 0;
            newObjectBusinessKind.GeometryType = IC.Core.Geometries.GeometryType.Polygon;
            newObjectBusinessKind.ObjectKind = ObjectKind.VectorMapObjectPolygon;
            newObjectBusinessKind.Icon = "IconeIlot";
            // The count doubles as a one-based position: count 1 gives IsDefault true and
            // DisplayOrder 1, while count 3 gives IsDefault false and DisplayOrder 3.
            newObjectBusinessKind.IsDefault = count == 1;
            newObjectBusinessKind.Visible = true;
            // A fresh Guid is passed on every call, together with the polygon geometry type, to
            // obtain the aspect.
            newObjectBusinessKind.Aspect = Representation.AspectRule.GetRandomAspect(System.Guid.NewGuid(), IC.Core.Geometries.GeometryType.Polygon);
            newObjectBusinessKind.DisplayOrder = count;
            // No exclusion cause is linked to a new kind.
            newObjectBusinessKind.AssociatedExclusionCauseId = null;
        }

        /// <summary>
        /// Initializes a new vector <see cref="ObjectBusinessKind"/> with default values.
        /// </summary>
        /// <param name="newObjectBusinessKind">The created <see cref="ObjectBusinessKind"/> instance.</param>
        private static void InitializeVectorObjectBusinessKind(ObjectBusinessKind newObjectBusinessKind, int count)
        {
            ParameterHelper.CheckNullParameter(newObjectBusinessKind, "newObjectBusinessKind");
            // Assigns the same values as InitializeObjectBusinessKindDefaultValues; the vector
            // path calls this private copy, so a change to one method does not reach the other.
            newObjectBusinessKind.Id = System.Guid.NewGuid();
            newObjectBusinessKind.Name = string.Empty;
            newObjectBusinessKind.IsSystem = 0;
            newObjectBusinessKind.GeometryType = IC.Core.Geometries.GeometryType.Polygon;
            newObjectBusinessKind.ObjectKind = ObjectKind.VectorMapObjectPolygon;
            newObjectBusinessKind.Icon = "IconeIlot";
            newObjectBusinessKind.IsDefault = count == 1;
            newObjectBusinessKind.Visible = true;
            newObjectBusinessKind.Aspect = Representation.AspectRule.GetRandomAspect(System.Guid.NewGuid(), IC.Core.Geometries.GeometryType.Polygon);
            newObjectBusinessKind.DisplayOrder = count;
            newObjectBusinessKind.AssociatedExclusionCauseId = null;
        }

        /// <summary>
        /// Initializes the ObjectBusinessKinds for a remote vector type <see cref="SheetBusinessKind"/>.
        /// </summary>
        /// <param name="objectBusinessKinds">The <see cref="ObjectBusinessKindCollection"/></param>
        private static void InitializeVectorRemoteObjectBusinessKinds(ObjectBusinessKindCollection objectBusinessKinds)
        {
            ParameterHelper.CheckNullParameter(objectBusinessKinds, "objectBusinessKinds");
            // The kinds must be added before aspects are generated, because
            // GenerateVectorRemoteAspects works on the collection's contents and these kinds get
            // no Aspect of their own.
            InitializeVectorRemoteObjects(objectBusinessKinds);
            Representation.AspectRule.GenerateVectorRemoteAspects(objectBusinessKinds);
        }

        /// <summary>
        /// Initializes the ObjectBusinessKinds of remotes vector for a sheet business kind.
        /// </summary>
        /// <param name="objBusKinds">The List to complete</param>
        private static void InitializeVectorRemoteObjects(ObjectBusinessKindCollection objBusKinds)
        {
            // Three system kinds are added, polygon, line and point, with DisplayOrder 1, 2 and 3
            // and localized names taken from application resources.
            ObjectBusinessKind newVectorObject = new ObjectBusinessKind();
            newVectorObject.Id = System.Guid.NewGuid();
            newVectorObject.Name = ApplicationResources.Instance.GetString("Core.Map.Config.SheetBusinessKind.ObjectBusinessKindGeometryType.Polygon");
            newVectorObject.IsSystem = 1;
            newVectorObject.GeometryType = IC.Core.Geometries.GeometryType.Polygon;
            newVectorObject.ObjectKind = ObjectKind.VectorMapObjectPolygon;
            newVectorObject.Icon = "IconeIlot";
            // None of the remote kinds is marked as default, unlike the single kind of a plain
            // vector sheet.
            newVectorObject.IsDefault = false;
            newVectorObject.Visible = true;
            newVectorObject.DisplayOrder = 1;
            newVectorObject.AssociatedExclusionCauseId = null;
            objBusKinds.Add(newVectorObject);

            ObjectBusinessKind newVectorObject2 = new ObjectBusinessKind();
            newVectorObject2.Id = System.Guid.NewGuid();
            newVectorObject2.Name = ApplicationResources.Instance.GetString("Core.Map.Config.SheetBusinessKind.ObjectBusinessKindGeometryType.LineString");
            newVectorObject2.IsSystem = 1;
            newVectorObject2.GeometryType = IC.Core.Geometries.GeometryType.LineString;
            newVectorObject2.ObjectKind = ObjectKind.VectorMapObjectLine;
            newVectorObject2.Icon = "IconeTypeObjetLigne";
            newVectorObject2.IsDefault = false;
            newVectorObject2.Visible = true;
            newVectorObject2.DisplayOrder = 2;
            newVectorObject2.AssociatedExclusionCauseId = null;
            objBusKinds.Add(newVectorObject2);

            ObjectBusinessKind newVectorObject3 = new ObjectBusinessKind();
            newVectorObject3.Id = System.Guid.NewGuid();
            newVectorObject3.Name = ApplicationResources.Instance.GetString("Core.Map.Config.SheetBusinessKind.ObjectBusinessKindGeometryType.Point");
            newVectorObject3.IsSystem = 1;
            newVectorObject3.GeometryType = IC.Core.Geometries.GeometryType.Point;
            newVectorObject3.ObjectKind = ObjectKind.VectorMapObjectPoint;
            newVectorObject3.Icon = "Icone-14E10BC3";
            newVectorObject3.IsDefault = false;
            newVectorObject3.Visible = true;
            newVectorObject3.DisplayOrder = 3;
            newVectorObject3.AssociatedExclusionCauseId = null;
            objBusKinds.Add(newVectorObject3);
        }

        /// <summary>
        /// Checks that all <see cref="SheetBusinessKind"/> fields are required.
        /// </summary>
        /// <param name="sheetBusinessKind">The <see cref="SheetBusinessKind"/> to check.</param>
        /// <returns>A <see cref="Data.BusinessResult"/>contains the result of the check.</returns>
        public static Data.BusinessResult CheckRequiredFields(SheetBusinessKind sheetBusinessKind)
        {
            // Each call starts a new result, so errors from earlier checks are not carried over.
            Data.BusinessResult result = new Data.BusinessResult();
            // Trimming first makes a whitespace-only name count as missing; Name must not be null
            // here, since Trim is called on it.
            if (string.IsNullOrEmpty(sheetBusinessKind.Name.Trim()))
            {
                result.AddError(() => sheetBusinessKind.Name, Lanlavik.Data.BusinessErrorKindsPV.FieldRef.Required, "Core.Map.Config.SheetBusinessKind.Message.NameRequired");
            }
            // None is the value InitializeDefaultValues leaves, so this fires until a type is
            // picked.
            if (sheetBusinessKind.SheetBusinessKindType.Equals(SheetBusinessKindType.None))
            {
                result.AddError(() => sheetBusinessKind.SheetBusinessKindType, Lanlavik.Data.BusinessErrorKindsPV.FieldRef.Required, "Core.Map.Config.SheetBusinessKind.Message.TypeRequired");
            }
            // Only an empty collection is reported; a null collection raises no error here.
            if (sheetBusinessKind.ObjectBusinessKinds != null &&
               sheetBusinessKind.ObjectBusinessKinds.Count == 0)
            {
                // This error is attached to the sheet kind itself rather than to one of its
                // properties.
                result.AddError(() => sheetBusinessKind, Lanlavik.Data.BusinessErrorKindsPV.FieldRef.Required, "Core.Map.Config.SheetBusinessKind.Message.ObjectBusinessKindRequired");
            }
            // The per-item loop runs only when there are kinds to check.
            if (!sheetBusinessKind.ObjectBusinessKinds.IsNullOrEmpty())
            {
                foreach (var objectBusinessKind in sheetBusinessKind.ObjectBusinessKinds)
                {
                    // Each object kind is checked on its own, so several blank names give several
                    // errors; a whitespace-only name fails too.
                    if (string.IsNullOrEmpty(objectBusinessKind.Name.Trim()))
                    {
                        result.AddError(() => objectBusinessKind.Name, Lanlavik.Data.BusinessErrorKindsPV.FieldRef.Required, "Core.Map.Config.SheetBusinessKind.Message.ObjectBusinessKindNameRequired");
                    }
                }
            }
            return result;
        }

        /// <summary>
        /// Retrieve the associated surface unit type.
        /// </summary>
        /// <param name="sheetBusinessKind">the sheet business kind.</param>
        /// <returns>The surface unit type associated with the sheet business kind.</returns>
        public static Common.Parcels.PlotKindSurfaceUnitType GetSurfaceUnitType(SheetBusinessKindKind sheetBusinessKind)
        {
            // Sheet kinds fall into four surface unit groups, for example PastoralSheet gives Crop
            // and Voiries gives SpePlot.
            switch (sheetBusinessKind)
            {
                case SheetBusinessKindKind.CropPlot:
                case SheetBusinessKindKind.PastoralSheet:
                    return Common.Parcels.PlotKindSurfaceUnitType.Crop;
                case SheetBusinessKindKind.SIE:
                    return Common.Parcels.PlotKindSurfaceUnitType.SIE;
                case SheetBusinessKindKind.PlotArea:
                case SheetBusinessKindKind.CustomizedArea:
                case SheetBusinessKindKind.CustomizedEnvironmental:
                    return Common.Parcels.PlotKindSurfaceUnitType.GlobalArea;
                case SheetBusinessKindKind.SPEPlot:
                case SheetBusinessKindKind.AreaSpeManure:
                case SheetBusinessKindKind.AreaSpeLiquidManure:
                case SheetBusinessKindKind.AreaSpeOther:
                case SheetBusinessKindKind.NatureZone:
                case SheetBusinessKindKind.Voiries:
                case SheetBusinessKindKind.Plantations:
                case SheetBusinessKindKind.Crue:
                case SheetBusinessKindKind.ParcelsALRARIX:
                case SheetBusinessKindKind.Isolement:
                case SheetBusinessKindKind.ANC:
                case SheetBusinessKindKind.ParcelsAttribuees:
                case SheetBusinessKindKind.AutoconsistanceCarte:
                case SheetBusinessKindKind.ControleManuelParcellaire:
                    return Common.Parcels.PlotKindSurfaceUnitType.SpePlot;
                // Other and any kind not listed above throw NotImplementedException, so callers
                // must not pass them.
                case SheetBusinessKindKind.Other:
                    throw new System.NotImplementedException();
                default:
                    throw new System.NotImplementedException();
            }
        }
    }
}
