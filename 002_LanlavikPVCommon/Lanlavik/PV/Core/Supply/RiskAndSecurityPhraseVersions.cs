namespace Lanlavik.PV.Core.Supply
{
    /// <summary>Version of the codification of the risk and safety phrases (the Version column of PV_System.RiskPhrase and PV_System.SafetyPhrase). The names and numbers are not in the first commit: they are chosen here.</summary>
    public enum RiskAndSecurityPhraseVersions
    {
        /// <summary>The R and S phrases.</summary>
        RiskAndSafetyPhrases = 1,
        /// <summary>The H and P statements that replaced them.</summary>
        HazardAndPrecautionaryStatements = 2
    }
}
