// Stand-in for the maker's framework class Lanlavik.Progiciel.Data.Authentication.UserDirectoryBase: what a user directory provides (domains, users, passwords).
using System;
using System.Collections.Generic;
using Lanlavik.Data;
using Lanlavik.Progiciel.Data.Domain;

namespace Lanlavik.Progiciel.Data.Authentication
{
    public abstract class UserDirectoryBase
    {
        public abstract bool UseEmbeddedSecurity { get; }

        public abstract bool AreDomainsSupported { get; }

        public abstract void CreateDomain(DomainDescription domainInfo, out BusinessResult businessResult);

        public abstract void UpdateDomain(DomainDescription domainInfo, out BusinessResult businessResult);

        public abstract void DeleteDomain(int domainId, out BusinessResult businessResult);

        public abstract DomainDescription GetDomain(int domainId, out BusinessResult businessResult);

        public abstract IEnumerable<DomainDescription> GetDomains(out BusinessResult businessResult);

        public abstract void CreateUserDirectoryAdmin(User userDirectoryAdmin, out BusinessResult businessResult);

        public abstract Guid CreateUser(User userInfo, out BusinessResult businessResult);

        public abstract void UpdateUser(User userInfo, out BusinessResult businessResult);

        public abstract void ResetPassword(Guid userId, string newPassword, out BusinessResult br);

        public abstract void ResetPassword(int domainId, string userLogin, string newPassword, out BusinessResult br);

        public abstract void ChangePassword(Guid userId, string oldPassword, string newPassword, out BusinessResult businessResult);

        public abstract void DeleteUser(Guid userId, out BusinessResult br);

        public abstract User AuthenticateUser(AuthenticationInfo authenticationUserInfo, out BusinessResult br);

        public abstract BusinessResult<IEnumerable<User>> GetAllUsers();

        public abstract IEnumerable<User> GetUsers(int domainId, out BusinessResult br);

        public abstract IEnumerable<User> GetUsers(int domainId, User filterUserInfo, out BusinessResult br);

        public abstract User GetUser(int domainId, string userLogin, out BusinessResult br);

        public abstract BusinessResult<User> GetUser(int domainId, Guid userId);

        public abstract User GetUser(Guid userId, out BusinessResult br);

        public abstract int GetUserCount(int domainId, out BusinessResult br);

        public abstract bool HasDomainUniqueUser(int domainId, out User uniqueUser, out BusinessResult br);

        public abstract bool IsApplicationAdmin(Guid userId);

        public abstract BusinessResult SavePasswordExpirationDateAndHash(UserPasswordExpirationInfo userPasswordExpirationInfo);

        public abstract BusinessResult<DateTime?> GetExpirationDate(Guid userId);

        public abstract BusinessResult<string> GetExpirationDateHash(Guid userId);

        /// <summary>The expiration info of a user's new password: the date, and a control value (SHA-256 of the user, the
        /// encoded password and the date) that ties the stored date to that password.</summary>
        public static UserPasswordExpirationInfo GenerateNewPasswordExpirationInfo(Guid userId, string encodedPassword, DateTime expirationDate)
        {
            string controlled = string.Join("|", userId.ToString("D"), encodedPassword ?? string.Empty, expirationDate.ToString("O", System.Globalization.CultureInfo.InvariantCulture));
            return new UserPasswordExpirationInfo
            {
                UserId = userId,
                PasswordExpirationDate = expirationDate,
                ExpirationDateControl = Convert.ToBase64String(System.Security.Cryptography.SHA256.HashData(System.Text.Encoding.UTF8.GetBytes(controlled)))
            };
        }
    }
}
