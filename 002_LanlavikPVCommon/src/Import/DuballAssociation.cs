namespace Lanlavik.PV.Common.Import
{
    /// <summary>The association keys of the import: codes of the variables an association is searched on.</summary>
    public static class DuballAssociation
    {
        /// <summary>Variable codes (the key is the code itself).</summary>
        public static class KeyDuball
        {
            public const string VAR_COMPANY_NAME = "VAR_COMPANY_NAME";
            public const string VAR_FARMGROUP_CODE = "VAR_FARMGROUP_CODE";
            public const string VAR_FARMGROUP_FARMNAME = "VAR_FARMGROUP_FARMNAME";
            public const string VAR_FARMGROUP_ID = "VAR_FARMGROUP_ID";
            public const string VAR_FARMGROUP_NAME = "VAR_FARMGROUP_NAME";
            public const string VAR_FARMGROUP_SIRET = "VAR_FARMGROUP_SIRET";
            public const string VAR_LABORATORY_NAME = "VAR_LABORATORY_NAME";
            public const string VAR_LABORATORY_SIRET = "VAR_LABORATORY_SIRET";
            public const string VAR_MOTIVATION_NAME = "VAR_MOTIVATION_NAME";
            public const string VAR_OADFERTILIZING_NAME = "VAR_OADFERTILIZING_NAME";
            public const string VAR_TARGET_NAME = "VAR_TARGET_NAME";
        }
    }
}
