/*
 * Checks the static converter that turns farm labour teams into device records. It takes three
 * separate inputs: added teams, updated teams and the ids of deleted teams. The first test checks
 * the order of the single output list and the braced id strings, down to each composition's
 * harvest year and farm labour ids. The second test feeds the converter's output to the serializer
 * chosen for one device kind and looks at the written text.
 */
using Lanlavik.PV.Common.Mobility;
using Lanlavik.PV.Common.Mobility.SmartSync;
using Lanlavik.PV.Common.Sync;
using Lanlavik.PV.Common.Third.FarmLaborTeam;
using Lanlavik.PV.Core.Third.FarmLaborTeam;
using Xunit;

namespace Lanlavik.PV.Core.Server.Tests;

/// <summary>
/// Farm labour teams go to the devices added, then updated, then deleted, with ids in braces; a deleted team
/// carries only its id.
/// </summary>
public class FarmLaborTeamSyncConverterTests
{
    /// <summary>
    /// The output keeps the three inputs in call order, so index 0 is the added team and index 2
    /// the deleted one.
    /// </summary>
    [Fact]
    public void Convert_sends_added_then_updated_then_deleted_teams_with_braced_ids_and_a_deleted_team_as_its_id_only()
    {
        var harvestYearId = Guid.NewGuid();
        var farmLaborId = Guid.NewGuid();
        // Only the added team has a composition, so the composition checks below read that team
        // alone.
        var added = new FarmLaborTeam
        {
            Id = Guid.NewGuid(),
            FarmGroupId = Guid.NewGuid(),
            Name = "Pruning",
            IsVisible = true,
            Compositions = new List<FarmLaborTeamComposition>
            {
                new FarmLaborTeamComposition { HarvestYearId = harvestYearId, FarmLabors = new List<FarmLaborTeamFarmLabor> { new FarmLaborTeamFarmLabor { FarmLaborId = farmLaborId } } },
            },
        };
        var updated = new FarmLaborTeam { Id = Guid.NewGuid(), Name = "Harvest" };
        var deletedId = Guid.NewGuid();

        var teams = SyncFarmLaborTeamConverter.Convert(new[] { added }, new[] { updated }, new[] { deletedId });

        // Assert.Equal on sequences compares element by element, so this fails if the statuses
        // come out in any other order.
        Assert.Equal(new[] { SPSyncStatus.Added, SPSyncStatus.Updated, SPSyncStatus.Deleted }, teams.Select(team => team.SyncStatus));
        // ToString("B") writes the hyphenated Guid inside braces, the string form the device
        // records use for every id.
        Assert.Equal(added.Id.ToString("B"), teams[0].Id);
        var composition = Assert.Single(teams[0].Compositions);
        Assert.Equal(harvestYearId.ToString("B"), composition.HarvestYearId);
        // A composition's farm labours leave as a flat list of braced ids, not as nested objects.
        Assert.Equal(new[] { farmLaborId.ToString("B") }, composition.ThirdIds);

        Assert.Equal(deletedId.ToString("B"), teams[2].Id);
        // A deleted team has no group, so its FarmGroupId is the braced empty Guid, not null or an
        // empty string.
        Assert.Equal(Guid.Empty.ToString("B"), teams[2].FarmGroupId);
        Assert.Empty(teams[2].Compositions);
    }

    [Fact]
    public void Teams_pushed_to_the_Mobility_Intrant_device_are_written_as_the_smartphone_JSON()
    {
        // The push (SyncPCFormatFarmLaborTeamService) handles only this device kind and serializes with the serializer
        // the selector gives it for the kind.
        var team = new FarmLaborTeam { Id = Guid.NewGuid(), FarmGroupId = Guid.NewGuid(), Name = "Pruning", IsVisible = true };
        var teams = SyncFarmLaborTeamConverter.Convert(new[] { team }, Array.Empty<FarmLaborTeam>(), Array.Empty<Guid>());

        // The selector returns the serializer for the kind set on it, so DeviceSyncKind must be
        // set before Select is called.
        ISyncSerializer serializer = new SyncDeviceSerializerSelector { DeviceSyncKind = DeviceSyncKind.MobilityIntrant }.Select();
        using var stream = new MemoryStream();
        serializer.Serialize(teams, stream);
        // The bytes are decoded as UTF-8, and only the id and name are looked for, so the test
        // holds whatever the field order or layout.
        string json = System.Text.Encoding.UTF8.GetString(stream.ToArray());

        Assert.Contains(team.Id.ToString("B"), json);
        Assert.Contains("Pruning", json);
    }
}
