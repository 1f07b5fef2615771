namespace Lanlavik.PV.Common
{
    /// <summary>Pricing rule of a print's prices; Unknown when the print has none to give.</summary>
    public enum PricingRuleKinds
    {
        Unknown = 0
    }
}
