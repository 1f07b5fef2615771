namespace Lanlavik.PV.Common
{
    /// <summary>The commercial modules the initialisation tests a licence for, by the names it gives them.</summary>
    public static class ICommercialModuleKind
    {
        /// <summary>The agricultural thirds module.</summary>
        public const CommercialModuleKinds AgriculturalThirds = CommercialModuleKinds.AGRITHIRD;
    }
}
