namespace Lanlavik.PV.Common.Spotifarm.Creation
{
    /// <summary>A Spotifarm account to create: its login (an email) and its password typed twice.</summary>
    public class NewAccount
    {
        public string Login { get; set; }

        public string Password { get; set; }

        public string PasswordConfirmation { get; set; }
    }
}
