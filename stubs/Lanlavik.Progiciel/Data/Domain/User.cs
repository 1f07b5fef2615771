// Stand-in for the maker's framework class Lanlavik.Progiciel.Data.Domain.User: a user of the user directory.
namespace Lanlavik.Progiciel.Data.Domain
{
    public class User
    {
        public System.Guid Id { get; set; }

        public Domain Domain { get; set; }

        public string Login { get; set; }

        private string _password;

        /// <summary>
        /// While set, a password given to a user is a clear one and is stored crypted (users made by code); otherwise it is
        /// taken as already crypted. Shared by all users.
        /// </summary>
        public static bool EncryptPassword { get; set; }

        /// <summary>The password as stored (crypted).</summary>
        public string Password
        {
            get => _password;
            set => _password = EncryptPassword && value != null ? Lanlavik.Security.Cryptography.PasswordHelper.CryptPassword(value) : value;
        }

        public string FirstName { get; set; }

        public string LastName { get; set; }

        public string Email { get; set; }

        public bool IsRoot { get; set; }

        public string ClientId { get; set; }
    }
}
