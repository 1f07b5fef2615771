namespace Lanlavik.PV.Common.Right
{
    /// <summary>The function telling which commercial modules the licence authorises.</summary>
    public class AuthorizedCommercialModulesFunction : FunctionPV
    {
        public CommercialModuleKinds Modules { get; set; }
    }
}
