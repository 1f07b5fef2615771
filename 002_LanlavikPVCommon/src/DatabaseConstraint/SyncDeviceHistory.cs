namespace Lanlavik.PV.Common.DatabaseConstraint
{
    /// <summary>Constraints of the table SyncDeviceHistory, named as a SQL violation reports them (SqlBusinessViolation.ConstraintName).</summary>
    public static class SyncDeviceHistory
    {
        public const string FK_SyncDeviceHistory_FarmGroup_FarmGroupId = "FK_SyncDeviceHistory_FarmGroup_FarmGroupId";
        public const string FK_SyncDeviceHistory_TaskPVInstance_TaskPVInstanceId = "FK_SyncDeviceHistory_TaskPVInstance_TaskPVInstanceId";
        public const string FK_SyncDeviceHistory_Third_ThirdId = "FK_SyncDeviceHistory_Third_ThirdId";
    }
}
