namespace Lanlavik.PV.Common.Mobility
{
    /// <summary>
    /// Attributes of the folder (Script) node of a PC-format exchange file; each member is written and read under its name
    /// (Enum.Parse of the attribute name).
    /// </summary>
    public enum PCFormatFolderProperty
    {
        ServiceName,
        Version,
        Year,
        Status,
        SyncStatus,
        SyncNodeId,
        ContextId,
        CountryCode,
        CurrentSrsId,
        DataSetLabel,
        DatabaseGuid,
        DeviceDatabaseGuid,
        DataxSurfacesUnitId,
        SurfaceUnitId,
        FarmGroup,
        FarmGroupID,
        ProjectionSystemId,
        SpatializationProjection,
        WorkVersion,
        WorkHavestyear,
        WorkFarmGroup,
        WorkFarmGroupName,
        WorkSolutionCountryCode,
        WorkDefaultAreaUnit,
        WorkReferenceSrsName,
        WorkFileId,
        WorkFileName,

        /// <summary>The work file name as the JSON work file reads it: the same attribute as WorkFileName.</summary>
        WorkfileName = WorkFileName,
        WorkFileManagamentType
    }
}
