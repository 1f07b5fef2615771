namespace Lanlavik.PV.Core.Supply
{
    /// <summary>
    /// Names of the entity properties the supply phrase views bind their properties to (the name a view property
    /// reads and writes on its entity).
    /// </summary>
    public static class PropertyNames
    {
        public const string Id = "Id";

        public const string Code = "Code";

        public const string Phrase = "Phrase";

        public const string Version = "Version";

        public const string MixtureKind = "MixtureKind";

        public const string RiskPhrases = "RiskPhrases";

        public const string SafetyPhrases = "SafetyPhrases";
    }
}
