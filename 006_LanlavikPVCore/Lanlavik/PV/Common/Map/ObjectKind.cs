namespace Lanlavik.PV.Common.Map
{
    /// <summary>Kind of map object.</summary>
    public enum ObjectKind
    {
        SIEZone,
        SIEBuilding,
        SIELine,
        SIEWaterReceivingLine,
        SIEAreaReceivingLine,
        SIEExportLine,
        SIEDrainageLine,
        SIELineDiffuse,
        SIEDrainageLineDiffuse,
        SIELineImpr,
        SIEDrainageLinePassingSurface,
        VectorRemotePolygon,
        VectorRemoteLine,
        VectorRemotePoint,
        VectorMapObjectPolygon,
        VectorMapObjectLine,
        VectorMapObjectPoint
    }
}
