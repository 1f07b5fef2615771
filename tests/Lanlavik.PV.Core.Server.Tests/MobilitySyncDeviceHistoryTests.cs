using Lanlavik.Data;
using Lanlavik.Data.SqlClient;
using Lanlavik.PV.Common.Mobility;
using Lanlavik.PV.Core.Mobility;
using Xunit;

namespace Lanlavik.PV.Core.Server.Tests;

/// <summary>
/// A foreign key violation on saving a device synchronisation is put on the property the constraint stands for
/// (the folder for the farm group, the task log for the task run, the third), or on the result without an entity.
/// </summary>
public class MobilitySyncDeviceHistoryTests
{
    [Theory]
    [InlineData("FK_SyncDeviceHistory_FarmGroup_FarmGroupId", "FolderId")]
    [InlineData("FK_SyncDeviceHistory_TaskPVInstance_TaskPVInstanceId", "TaskPVLogId")]
    [InlineData("FK_SyncDeviceHistory_Third_ThirdId", "ThirdId")]
    public void ForeignKeyAnalysis_puts_each_constraint_on_its_property_or_on_the_result(string constraint, string property)
    {
        var handler = new SqlDataExceptionHandlerSyncDeviceHistory();
        var history = new SyncDeviceHistory();
        var violation = new SqlBusinessViolation { ConstraintName = constraint };

        var withEntity = new BusinessResult();
        handler.ForeignKeyAnalysis(violation, history, withEntity);
        var withoutEntity = new BusinessResult();
        handler.ForeignKeyAnalysis(violation, null, withoutEntity);

        Assert.Equal(BusinessErrorKindsPV.SQL.FKViolation, Assert.Single(withEntity.EntitiesRef[history].PropertiesRef[property].Violations).ErrorKind);
        Assert.Empty(withEntity.Violations);
        Assert.Equal(BusinessErrorKindsPV.SQL.FKViolation, Assert.Single(withoutEntity.Violations).ErrorKind);
    }

    [Fact]
    public void ForeignKeyAnalysis_leaves_the_constraints_of_other_tables_alone()
    {
        var result = new BusinessResult();
        new SqlDataExceptionHandlerSyncDeviceHistory().ForeignKeyAnalysis(new SqlBusinessViolation { ConstraintName = "FK_Plot_Crop_CropId" }, null, result);

        Assert.True(result.IsSuccess);
    }
}
