using Lanlavik.PV.Common.Action;
using Lanlavik.PV.Engine.Diagnosis.Supply;
using Xunit;

namespace Lanlavik.PV.Engine.Tests;

/// <summary>
/// The supply-on-action consistency diagnosis, on the supplies of actions as its loader gives them (an action with no
/// supply comes with an empty list): actions with no supply, and supplies applied with a zero dose.
/// </summary>
public class SupplyDiagnosisTests
{
    [Fact]
    public void Actions_without_supply_and_supplies_of_zero_dose_are_found()
    {
        Guid bare = Guid.NewGuid(), dosed = Guid.NewGuid(), undosed = Guid.NewGuid();
        Guid supplyA = Guid.NewGuid(), supplyB = Guid.NewGuid(), support = Guid.NewGuid();
        var supplies = new Dictionary<Guid, List<ActionSupportSupply>>
        {
            [bare] = new ActionSupportSupplyCollection(),
            [dosed] = [new ActionSupportSupply { ProdFactId = supplyA, SupportId = support, Quantity = 2.5m }],
            [undosed] =
            [
                new ActionSupportSupply { ProdFactId = supplyA, SupportId = support, Quantity = 1m },
                new ActionSupportSupply { ProdFactId = supplyB, SupportId = support, Quantity = 0m },
                new ActionSupportSupply { ProdFactId = Guid.Empty, SupportId = support, Quantity = 0m }
            ]
        };

        Assert.Equal([bare], SupplyDiagnosisManagerService.CheckActionWithoutSupply(supplies));
        // The action with no supply is not reported again as a zero dose, nor is a line without supply.
        Assert.Equal([Tuple.Create(undosed, supplyB, support)], SupplyDiagnosisManagerService.CheckActionWithSupplyDoseZero(supplies));
    }
}
