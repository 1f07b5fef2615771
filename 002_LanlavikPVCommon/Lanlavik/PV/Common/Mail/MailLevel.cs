namespace Lanlavik.PV.Common.Mail
{
    /// <summary>
    /// Which mail template is asked for: the one sent to a farm labor with their sign-in, or the one sent to the
    /// workers of a mobile-only organism client.
    /// </summary>
    public enum MailLevel
    {
        FarmLabor = 0,
        OrganismClient = 1
    }
}
