namespace Lanlavik.PV.Common.UserDirectory
{
    /// <summary>
    /// Who may call a user directory operation: anyone, the user concerned, an administrator of the domain, or of the directory.
    /// </summary>
    public enum AccessLevel
    {
        Anonymous,
        CurrentUser,
        DomainAdmin,
        UserDirectoryAdmin
    }
}
