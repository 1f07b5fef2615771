// Stand-in for the maker's framework class Lanlavik.Progiciel.Data.Domain.User: a user of the user directory.
namespace Lanlavik.Progiciel.Data.Domain
{
    public class User
    {
        public System.Guid Id { get; set; }

        public Domain Domain { get; set; }

        public string Login { get; set; }

        /// <summary>The password as stored (crypted).</summary>
        public string Password { get; set; }

        public string FirstName { get; set; }

        public string LastName { get; set; }

        public string Email { get; set; }

        public bool IsRoot { get; set; }

        public string ClientId { get; set; }
    }
}
