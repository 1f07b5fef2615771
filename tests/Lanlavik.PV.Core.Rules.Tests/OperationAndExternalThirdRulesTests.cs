/*
 * Checks operation and external third rules: defaults chosen from an operation kind or a third
 * mode, required-field checks reported through BusinessResult, and the right types that open, hide
 * or lock fields of an operation. Each test builds its entity, applies a rule and compares fields
 * or sorted message keys.
 */
using Lanlavik.Data;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.List.Operation;
using Lanlavik.PV.Common.Right;
using Lanlavik.PV.Common.Third;
using Lanlavik.PV.Common.Third.ExternalThird;
using Lanlavik.PV.Core.List.Operation;
using Lanlavik.PV.Core.Third.ExternalThird;
using Lanlavik.Rights;
using Xunit;
using ExternalThirdEntity = Lanlavik.PV.Common.Third.ExternalThird.ExternalThird;
using OperationEntity = Lanlavik.PV.Common.List.Operation.Operation;

namespace Lanlavik.PV.Core.Rules.Tests;

/// <summary>Rules of operations (006/List/Operation) and external thirds (006/Third/ExternalThird).</summary>
public class OperationAndExternalThirdRulesTests
{
    /// <summary>
    /// Ordinal sorting keeps the assertions independent of the order in which checks run.
    /// </summary>
    private static string[] Keys(BusinessResult result) => result.AllViolations().Select(v => v.Message).OrderBy(k => k, StringComparer.Ordinal).ToArray();

    [Fact]
    public void A_new_operation_shows_the_fields_of_its_kind_and_needs_a_name()
    {
        var seeding = new OperationEntity();
        // Seeding shows target, PMG and batch number but hides harvest; the order argument 4
        // becomes Order.
        new OperationRule().InitializeDefaultValues(seeding, (int)OperationKinds.Seeding, 4, new BusinessResult());
        Assert.Equal(((short)1, (short)1, (short)1, (short)0, 4), (seeding.DisplayTarget, seeding.DisplayPMG, seeding.DisplayBatchNumber, seeding.IsHarvestVisible, seeding.Order));
        Assert.Empty(seeding.OperationSupplyKinds);

        var harvest = new OperationEntity();
        // Harvest reverses the pattern: target hidden, harvest visible.
        new OperationRule().InitializeDefaultValues(harvest, (int)OperationKinds.Harvest, 1, new BusinessResult());
        Assert.Equal(((short)0, (short)1), (harvest.DisplayTarget, harvest.IsHarvestVisible));

        var result = new BusinessResult();
        // An empty operation misses both its kind and its name.
        new OperationRule().CheckRequiredFields(new OperationEntity(), result);
        Assert.Equal(new[] { "Core.List.Operation.Message.OperationKindRequired", "Core.List.Operation.Message.OperationNameRequired" }, Keys(result));
    }

    [Fact]
    public void Irrigation_operations_open_the_SIEX_field_and_post_treatments_lock_the_drench_volume()
    {
        // Holding the Irrigation_2023 supply kind is what makes this lookup an irrigation
        // operation.
        var irrigation = new LookupOperation { OperationSupplyKinds = new OperationSupplyKindCollection { new OperationSupplyKind { Id = (int)SupplyKinds.Irrigation_2023 } } };
        Assert.True(OperationRule.IsIrrigationOperation(irrigation));
        // For an irrigation operation the flag gives Full when true and Hidden when false.
        Assert.Equal(RightType.Full, OperationRule.IsSiexIrrigationRightType(true, irrigation));
        Assert.Equal(RightType.Hidden, OperationRule.IsSiexIrrigationRightType(false, irrigation));
        // A null lookup leaves the drench volume fully editable, while a post-treatment makes it
        // read-only.
        Assert.Equal(RightType.Full, OperationRule.DrenchVolumeRightType(null));
        Assert.Equal(RightType.ReadOnly, OperationRule.DrenchVolumeRightType(new LookupOperation { IsPostTreatment = true }));
    }

    [Fact]
    public void A_new_external_third_of_a_farm_group_takes_its_roles_and_must_name_its_group()
    {
        var third = new ExternalThirdEntity();
        var farmGroupId = Guid.NewGuid();
        // Farm group mode stores the given farm group and no company, sets ExtranjeroId to false
        // for FR, and copies the supplier role of the ThirdKind.
        ExternalThirdRule.InitializeDefaultValues(third, ExternalThirdMode.FarmGroupExternalThird, new UserInfoFunction(), "FR", farmGroupId, Guid.NewGuid(), new ThirdKind { IsSupplier = true });

        Assert.Equal((farmGroupId, ExternalThirdKind.FarmGroupThird, false, (bool?)false), (third.Description.FarmGroupId, third.Description.Kind, third.Description.CompanyId.HasValue, third.Description.ExtranjeroId));
        Assert.True(third.ThirdDescription.ThirdKind.IsSupplier);

        var abroad = new ExternalThirdEntity();
        // In company mode with ES, ExtranjeroId stays null.
        ExternalThirdRule.InitializeDefaultValues(abroad, ExternalThirdMode.CompanyExternalThird, new UserInfoFunction(), "ES", Guid.Empty, Guid.NewGuid(), new ThirdKind());
        Assert.Null(abroad.Description.ExtranjeroId);
        Assert.Equal(ExternalThirdKind.CompanyThird, abroad.Description.Kind);

        third.Description.FarmGroupId = null;
        var result = new BusinessResult();
        // Once FarmGroupId is cleared, the farm group mode check reports a violation named after
        // that property.
        new ExternalThirdRule().CheckRequiredFields(third, ExternalThirdMode.FarmGroupExternalThird, FarmGroupResourceKind.Farm, result);
        Assert.Contains(result.AllViolations(), v => v.PropertyName == "FarmGroupId");
    }
}
