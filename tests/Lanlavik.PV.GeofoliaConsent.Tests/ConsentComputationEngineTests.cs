/*
 * Checks how ConsentComputationEngine turns a farm tree and a field tree into granted and revoked
 * farm and field ids for one harvest year. Its inputs are fakes holding three authorized farms and
 * five fields. Farm 1 holds A and B on crop 1, C on crop 2, and NoCrop. Farm 2 holds D on crop 1.
 * Farm 3 has no field.
 */
using Lanlavik.PV.GeofoliaConsent;
using Lanlavik.PV.GeofoliaConsent.Fields;
using Action = Lanlavik.PV.GeofoliaConsent.Action;

namespace Lanlavik.PV.GeofoliaConsent.Tests;

public class ConsentComputationEngineTests
{
    static readonly Guid Farm1 = Guid.NewGuid(), Farm2 = Guid.NewGuid(), Farm3 = Guid.NewGuid();
    static readonly Guid Crop1 = Guid.NewGuid(), Crop2 = Guid.NewGuid(), Year = Guid.NewGuid();
    static readonly Field A = new() { Id = Guid.NewGuid(), HarvestYearId = Year, FarmId = Farm1, CropId = Crop1 };
    static readonly Field B = new() { Id = Guid.NewGuid(), HarvestYearId = Year, FarmId = Farm1, CropId = Crop1 };
    static readonly Field C = new() { Id = Guid.NewGuid(), HarvestYearId = Year, FarmId = Farm1, CropId = Crop2 };
    static readonly Field NoCrop = new() { Id = Guid.NewGuid(), HarvestYearId = Year, FarmId = Farm1, CropId = null };
    static readonly Field D = new() { Id = Guid.NewGuid(), HarvestYearId = Year, FarmId = Farm2, CropId = Crop1 };

    static ConsentComputationEngine Engine() =>
        new(new Farms([Farm1, Farm2, Farm3]), new Fields([A, B, C, NoCrop, D]));

    /// <summary>
    /// Keys each node by the id given with it; a repeated id makes ToDictionary throw.
    /// </summary>
    static Dictionary<Guid, T> ById<T>(params (Guid Id, T Node)[] nodes) => nodes.ToDictionary(n => n.Id, n => n.Node);

    [Fact]
    public async Task A_lower_level_overrides_an_upper_one()
    {
        // Farms: all granted, farm 2 revoked. Fields: farm 1 unchanged, its crop 1 granted but field B revoked,
        // and the fields without crop (empty crop id) granted.
        var farmTree = new RootNode { Action = Action.Grant, FarmNodes = ById((Farm2, new FarmNode { Id = Farm2, Action = Action.Revoke })) };
        var fieldTree = new RootNode
        {
            FarmNodes = ById((Farm1, new FarmNode
            {
                Id = Farm1,
                FarmCropNodes = ById(
                    (Crop1, new FarmCropNode { CropId = Crop1, Action = Action.Grant, FieldNodes = ById((B.Id, new FieldNode { Id = B.Id, Action = Action.Revoke })) }),
                    (Guid.Empty, new FarmCropNode { CropId = Guid.Empty, Action = Action.Grant }))
            }))
        };

        // C lands in neither field list, because no node covers crop 2 and the field root has no
        // action. A inherits the crop 1 grant, and B's own revoke overrides that grant.
        var result = await Engine().ComputeAsync(farmTree, fieldTree, Year, default);

        Assert.Equal(new[] { Farm1, Farm3 }.Order(), result.GrantedFarmIds.Order());
        Assert.Equal([Farm2], result.RevokedFarmIds);
        Assert.Equal(new[] { A.Id, NoCrop.Id }.Order(), result.GrantedFieldIds.Order());
        Assert.Equal([B.Id], result.RevokedFieldIds);
    }

    [Fact]
    public async Task Revoke_all_revokes_every_authorized_farm_and_every_field_but_a_granted_one()
    {
        var farmTree = new RootNode { Action = Action.Revoke };
        var fieldTree = new RootNode
        {
            Action = Action.Revoke,
            FarmNodes = ById((Farm2, new FarmNode
            {
                Id = Farm2,
                FarmCropNodes = ById((Crop1, new FarmCropNode { CropId = Crop1, FieldNodes = ById((D.Id, new FieldNode { Id = D.Id, Action = Action.Grant })) }))
            }))
        };

        // The field root revoke reaches every field of the authorized farms. D's crop node carries
        // no action, so D's own grant decides it. Farm 3, with no node of its own, takes the farm
        // root revoke.
        var result = await Engine().ComputeAsync(farmTree, fieldTree, Year, default);

        Assert.Equal(new[] { Farm1, Farm2, Farm3 }.Order(), result.RevokedFarmIds.Order());
        Assert.Empty(result.GrantedFarmIds);
        Assert.Equal(new[] { A.Id, B.Id, C.Id, NoCrop.Id }.Order(), result.RevokedFieldIds.Order());
        Assert.Equal([D.Id], result.GrantedFieldIds);
    }
}
