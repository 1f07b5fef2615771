namespace Lanlavik.PV.Common.Map
{
    /// <summary>Tables holding map objects (PV.MapObject and the tables of the secondary domain, ZNT zones and ZNT excluded areas), and the kinds of objects the loaders and writers name.</summary>
    public enum MapObjectTables
    {
        MapObject = 0,
        MapObjectSecondaryDomain,
        MapObjectExclusionZone,
        MapObjectExcludedArea,
        None,
        All,
        Any,
        Undefined,
        Base,
        Domain,
        NormalObjectDomain,
        SecondaryObjectDomain,
        Corresponding,
        Plot,
        Parcel,
        Islet,
        CadastralPlot,
        Secondary,
        SecondaryObject,
        Shape,
        Road,
        Document,
        ActivityObject,
        GeometricObject,
        SpatializedLocation,
        Spreading,
        ExcludedArea,
        ExclusionZone,
        ExclusionCause,
        ExcludedZntArea,
        ExclusionZnt,
        ExclusionZntZone,
        ExclZntZone,
        ZntOrSubZnt,
        MapObjectAndSecondaryObjectOrTourMapObject
    }
}
