namespace Lanlavik.PV.Common
{
    /// <summary>The kind of a user directory entry, or of the directory users come from, stored by its code.</summary>
    public enum DirectoryKind
    {
        None = 0,
        PV,
        AD,
        LDAP,
        BureauDirector,
        OperatorDirectory,
        OrganizationDirectory,
        CompanyLabor,
        UserRole,
        Farm,
        Organism
    }
}
