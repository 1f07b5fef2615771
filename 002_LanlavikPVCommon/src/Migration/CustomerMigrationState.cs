namespace Lanlavik.PV.Common.Migration
{
    /// <summary>How a customer migration ended, as its report states it.</summary>
    public enum CustomerMigrationState
    {
        Cancel = 0
    }
}
