namespace Lanlavik.PV.Common.Initialization
{
    /// <summary>
    /// What a silent start (no window) needs to initialise a new domain: one piece a step of the initialisation
    /// (the server gathers them for an organism's mobility, the client's silent sign-in hands them on).
    /// </summary>
    public class SilentInitializationInfos
    {
        public UserInitializationInfo UserInitializationInfo { get; set; }

        public LicenceInitializationInfo LicenceInitializationInfo { get; set; }

        public CompanyInitializationInfo CompanyInitializationInfo { get; set; }

        public CompanyLaborInitializationInfo CompanyLaborInitializationInfo { get; set; }

        public RoleInitializationInfo RoleInitializationInfo { get; set; }

        public DefaultFilterSettingsInitializationInfo DefaultFilterSettingsInitializationInfo { get; set; }

        public HarvestYearInitializationInfo HarvestYearInitializationInfo { get; set; }

        public DomainDataInitializationInfo DomainDataInitializationInfo { get; set; }
    }
}
