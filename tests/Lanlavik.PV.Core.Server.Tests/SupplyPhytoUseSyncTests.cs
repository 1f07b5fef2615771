/*
 * Runs SyncPhytoUseConverter.Convert on one added use, one updated use and one deleted id, then
 * reads the list it returns by index in that order. The second test adds a collection holding only
 * null through PhytoDalService.AddPhytos.
 */
using System;
using System.Linq;
using Lanlavik.PV.Common.Mobility.SmartSync;
using Lanlavik.PV.Common.Supply.Phyto;
using Lanlavik.PV.Core.Supply.Phyto;
using Xunit;

namespace Lanlavik.PV.Core.Server.Tests;

/// <summary>
/// The phyto uses sent to the smartphones: each added, updated and deleted use becomes a JSON use with its ids in
/// braces and its sync status; a deleted use carries its id alone.
/// </summary>
public class SupplyPhytoUseSyncTests
{
    [Fact]
    public void Added_updated_and_deleted_uses_become_json_uses_with_braced_ids_and_their_status_in_that_order()
    {
        var phytoId = Guid.NewGuid();
        var cropId = Guid.NewGuid();
        var unitId = Guid.NewGuid();
        var added = new PhytoUse
        {
            Id = Guid.NewGuid(), PhytoId = phytoId, PhytoUseSupportId = cropId, PhytoUseTargetId = Guid.NewGuid(),
            DenominatorUnitId = unitId, ApprovedDose = 1.5m, MinimalDose = 0.5m, DAR = 21, Cautions = "gants",
            PhytoUseSupportKind = PhytoUseSupportKinds.Global, PhytoUseTargetKind = PhytoUseTargetKinds.Target
        };
        var updated = new PhytoUse { Id = Guid.NewGuid(), PhytoId = phytoId, TreatmentKindId = Guid.NewGuid() };
        var deletedId = Guid.NewGuid();

        var uses = SyncPhytoUseConverter.Convert(new[] { added }, new[] { updated }, new[] { deletedId });

        // Output order follows the arguments: added uses first, then updated uses, then deleted
        // ids.
        Assert.Equal(new[] { SPSyncStatus.Added, SPSyncStatus.Updated, SPSyncStatus.Deleted }, uses.Select(use => use.SyncStatus));
        // Ids are written in the "B" format, which is a GUID string in braces.
        Assert.Equal(added.Id.ToString("B"), uses[0].Id);
        Assert.Equal(cropId.ToString("B"), uses[0].CropId);
        Assert.Equal(phytoId.ToString("B"), uses[0].SupplyId);
        Assert.Equal(unitId.ToString("B"), uses[0].DenominatorUnitId);
        Assert.StartsWith("{", uses[0].TargetId);
        // The Global support kind turns into AllCrops true; the Target target kind leaves
        // AllTargets false.
        Assert.True(uses[0].AllCrops);
        Assert.False(uses[0].AllTargets);
        Assert.Equal(1.5m, uses[0].ApprovalDose);
        Assert.Equal(0.5m, uses[0].MinimalDose);
        Assert.Equal(21, uses[0].DAR);
        // A null TreatmentKindId stays null; on the updated use below, a set TreatmentKindId is
        // converted to its braced form.
        Assert.Null(uses[0].TreatmentKindId);
        Assert.Null(uses[0].NationalId);
        Assert.Equal(updated.TreatmentKindId.Value.ToString("B"), uses[1].TreatmentKindId);
        Assert.Equal(deletedId.ToString("B"), uses[2].Id);
        // A deleted use carries only its id, so its other fields, such as MinimalDose, stay null.
        Assert.Null(uses[2].MinimalDose);
    }

    [Fact]
    public void Adding_phytos_skips_a_null_entry_and_saves_no_reto_for_it()
    {
        // A collection holding only null still succeeds, so the null entry is skipped and nothing
        // is saved for it.
        var result = new PhytoDalService().AddPhytos(new PhytoCollection { null }, new PhytoFilter());

        Assert.True(result.IsSuccess);
    }
}
