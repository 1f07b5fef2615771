/*
 * Three parts of the device sync server side are checked here:
 * SqlDataExceptionHandlerSyncDeviceHistory turning a foreign key violation into a business
 * violation, SyncPCFormatService.PrepareQueryParameters locating a synchronisation's exchange
 * file, and the private filter builder behind bulk history deletion. Each handler test runs
 * ForeignKeyAnalysis once with an entity and once with null, so both landing places are seen. The
 * deletion filter is reached by reflection because its builder is private and static.
 */
using Lanlavik.PV.Common;
using Lanlavik.Data;
using Lanlavik.Data.SqlClient;
using Lanlavik.PV.Common.Mobility;
using Lanlavik.PV.Core.Mobility;
using Xunit;

namespace Lanlavik.PV.Core.Server.Tests;

/// <summary>
/// A foreign key violation on saving a device synchronisation is put on the property the constraint stands for
/// (the folder for the farm group, the task log for the task run, the third), or on the result without an entity.
/// The exchange file of a device synchronisation is read from the history row of its direction.
/// Deleting every history deletes those of the current domain only.
/// </summary>
public class MobilitySyncDeviceHistoryTests
{
    /// <summary>
    /// Each row pairs a constraint name with the property the handler must put it on, and one run
    /// checks both the entity case and the null case.
    /// </summary>
    [Theory]
    [InlineData("FK_SyncDeviceHistory_FarmGroup_FarmGroupId", "FolderId")]
    [InlineData("FK_SyncDeviceHistory_TaskPVInstance_TaskPVInstanceId", "TaskPVLogId")]
    [InlineData("FK_SyncDeviceHistory_Third_ThirdId", "ThirdId")]
    public void ForeignKeyAnalysis_puts_each_constraint_on_its_property_or_on_the_result(string constraint, string property)
    {
        var handler = new SqlDataExceptionHandlerSyncDeviceHistory();
        var history = new SyncDeviceHistory();
        // Only ConstraintName is set, so the handler's choice of property rests on the name alone.
        var violation = new SqlBusinessViolation { ConstraintName = constraint };

        // Two separate results keep the entity path and the null path from mixing their
        // violations.
        var withEntity = new BusinessResult();
        handler.ForeignKeyAnalysis(violation, history, withEntity);
        var withoutEntity = new BusinessResult();
        handler.ForeignKeyAnalysis(violation, null, withoutEntity);

        // With an entity, exactly one violation must sit under
        // EntitiesRef[history].PropertiesRef[property], and the next assertion requires the
        // top-level list to stay empty, so it is not also added to the result itself.
        Assert.Equal(BusinessErrorKindsPV.SQL.FKViolation, Assert.Single(withEntity.EntitiesRef[history].PropertiesRef[property].Violations).ErrorKind);
        Assert.Empty(withEntity.Violations);
        Assert.Equal(BusinessErrorKindsPV.SQL.FKViolation, Assert.Single(withoutEntity.Violations).ErrorKind);
    }

    [Fact]
    public void ForeignKeyAnalysis_leaves_the_constraints_of_other_tables_alone()
    {
        var result = new BusinessResult();
        // A constraint of another table is passed, and IsSuccess staying true shows that no
        // violation was added for an unknown name.
        new SqlDataExceptionHandlerSyncDeviceHistory().ForeignKeyAnalysis(new SqlBusinessViolation { ConstraintName = "FK_Plot_Crop_CropId" }, null, result);

        Assert.True(result.IsSuccess);
    }

    [Fact]
    public void The_exchange_file_is_read_from_the_source_of_an_upload_and_from_the_node_of_a_download()
    {
        // A fixed id lets the expected condition strings, which quote the id, be written out in
        // full.
        var historyId = Guid.Parse("6f1d0c2e-93a4-4c55-9d7e-0b8a3c1f2e44");

        // Both calls get the same id, node and path, so every difference between them comes from
        // the direction alone.
        GetQueryParameters upload = SyncPCFormatService.PrepareQueryParameters(historyId, SyncMobilityDirection.MobilityToDesktop, PCFormatNode.CropList, "/PV/Crops");
        GetQueryParameters download = SyncPCFormatService.PrepareQueryParameters(historyId, SyncMobilityDirection.DesktopToMobility, PCFormatNode.CropList, "/PV/Crops");

        Assert.Equal(("PV.SyncDeviceHistory", "Source", "/PV/Crops"), (upload.TableName, upload.ColumnName, upload.NodePath));
        // An upload filters on the history row's id in one condition. A download filters the
        // concept table on the history id and on the node name, in two conditions in that order,
        // and Assert.Equal on the list checks that order. The leading space is part of each
        // expected string.
        Assert.Equal(" PV.SyncDeviceHistory.Id = '6f1d0c2e-93a4-4c55-9d7e-0b8a3c1f2e44'", Assert.Single(upload.MainQueryConditions));
        Assert.Equal(("PV.SyncDeviceHistoryPCFormatConcept", "Destination"), (download.TableName, download.ColumnName));
        Assert.Equal(new[]
        {
            " PV.SyncDeviceHistoryPCFormatConcept.SyncDeviceHistoryId = '6f1d0c2e-93a4-4c55-9d7e-0b8a3c1f2e44'",
            " PV.SyncDeviceHistoryPCFormatConcept.PCFormatConcept = 'CropList'",
        }, download.MainQueryConditions);
    }

    [Theory]
    [InlineData(false)]
    [InlineData(true)]
    public void Deleting_every_history_is_limited_to_the_current_domain(bool keepComplete)
    {
        // The private static builder is invoked with the delete mode and the keep flag, and its
        // result is cast to string. Both flag values must still give the domain condition.
        var filter = (string)typeof(SyncDeviceHistoryService).GetMethod("BuildHistoryFilterQuery", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Static)
            .Invoke(null, new object[] { SyncDeleteMode.All, keepComplete });

        Assert.Contains("PV.SyncDeviceHistory.DomainId = @DomainId", filter);
    }
}
