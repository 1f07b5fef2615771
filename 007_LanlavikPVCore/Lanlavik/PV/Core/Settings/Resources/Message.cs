namespace Lanlavik.PV.Core.Settings.Resources
{
    /// <summary>
    /// The settings DALs' messages (a resource file the first commit does not hold): each property gives the text of its
    /// key from the application's resources, which answer the key itself where no text is registered.
    /// </summary>
    public static class Message
    {
        public static string DefaultFilterSettingFKHarvestYear => Get(nameof(DefaultFilterSettingFKHarvestYear));

        public static string DefaultFilterSetting_CompanyFKCompany => Get(nameof(DefaultFilterSetting_CompanyFKCompany));

        public static string DefaultFilterSetting_FarmFKFarm => Get(nameof(DefaultFilterSetting_FarmFKFarm));

        public static string ParcelsGenerationSettingFKDomain => Get(nameof(ParcelsGenerationSettingFKDomain));

        public static string ParcelsGenerationSettingFKThird => Get(nameof(ParcelsGenerationSettingFKThird));

        private static string Get(string key)
        {
            return Lanlavik.ApplicationResources.Instance.GetString(key);
        }
    }
}
