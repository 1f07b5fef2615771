namespace Lanlavik.PV.Common.Assistance
{
    /// <summary>An assistance action renaming a user: the new names and login.</summary>
    public class RenameUser
    {
        public string NewUserFirstName { get; set; }

        public string NewUserLastName { get; set; }

        public string NewLogin { get; set; }
    }
}
