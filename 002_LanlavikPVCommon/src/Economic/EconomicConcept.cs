namespace Lanlavik.PV.Common.Economic
{
    /// <summary>
    /// The data whose change the economic screens are told of (their prices and costs are recomputed): actions, harvests,
    /// operations, equipment prices, simulated operation prices; numbers chosen.
    /// </summary>
    public enum EconomicConcept
    {
        None = 0,
        Action = 1,
        Harvest = 2,
        OperationConcept = 3,
        EquipmentPrice = 4,
        SimulationOperationPrice = 5
    }
}
