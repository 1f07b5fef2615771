using System;
using Lanlavik.Data;
using Lanlavik.Progiciel.Data.Domain;

namespace Lanlavik.PV.Common.Contracts
{
    /// <summary>Contract of the service editing the users of the directory: details, passwords and their expiration.</summary>
    public interface IInputPVUserDirectoryService
    {
        void UpdateUser(User user, out BusinessResult businessResult);

        User GetUser(Guid userId, out BusinessResult businessResult);

        void ResetPassword(User user, out BusinessResult businessResult);

        void ResetPasswordWithDate(User user, DateTime expirationDate, out BusinessResult businessResult);

        void UpdateExpirationDate(Guid userId, string newPassword, DateTime expirationDate);

        BusinessResult<DateTime?> GetExpirationDate(Guid userId);
    }
}
