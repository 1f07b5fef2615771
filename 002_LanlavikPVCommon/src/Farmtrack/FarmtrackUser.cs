namespace Lanlavik.PV.Common.Farmtrack
{
    /// <summary>The Farmtrack sign-in of the user (the Farmtrack user form keeps it).</summary>
    public class FarmtrackUser
    {
        public string Login { get; set; }

        public string Password { get; set; }
    }
}
