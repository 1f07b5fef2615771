namespace Lanlavik.PV.Common.Assistance
{
    /// <summary>An assistance action renaming a user: the current user's names and login, and the new ones.</summary>
    public class RenameUser
    {
        public string CurrentUserFirstName { get; set; }

        public string CurrentUserLastName { get; set; }

        public string CurrentLogin { get; set; }

        public string NewUserFirstName { get; set; }

        public string NewUserLastName { get; set; }

        public string NewLogin { get; set; }
    }
}
