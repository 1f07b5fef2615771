// Stand-in for the maker's framework class Lanlavik.Progiciel.Data.Domain.UserPasswordExpirationInfo: when a user's password expires.
using System;

namespace Lanlavik.Progiciel.Data.Domain
{
    public class UserPasswordExpirationInfo
    {
        public Guid UserId { get; set; }

        public DateTime? PasswordExpirationDate { get; set; }

        public string ExpirationDateControl { get; set; }
    }
}
