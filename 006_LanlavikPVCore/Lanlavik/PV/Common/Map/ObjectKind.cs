namespace Lanlavik.PV.Common.Map
{
    /// <summary>Kind of map object.</summary>
    public enum ObjectKind
    {
        /// <summary>No kind (a filter that does not restrict on the kind).</summary>
        Undefined = 0,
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
