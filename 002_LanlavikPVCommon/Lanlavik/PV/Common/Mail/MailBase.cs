namespace Lanlavik.PV.Common.Mail
{
    /// <summary>
    /// A mail template of the product: its HTML text, whose [FirstName], [LastName], [Login], [Password]... fields the
    /// screen that sends it replaces with the recipient's values.
    /// </summary>
    public class MailBase
    {
        public string Template { get; set; }
    }
}
