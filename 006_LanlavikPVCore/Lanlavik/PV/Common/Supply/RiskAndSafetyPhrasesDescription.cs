namespace Lanlavik.PV.Common.Supply
{
    /// <summary>Risk and safety phrases of a supply.</summary>
    public class RiskAndSafetyPhrasesDescription
    {
    }
}
