/*
 * Exposes user-directory operations by forwarding each call to a directory implementation. Some
 * methods go through UserDirectoryManager.DirectoryService, cast to UserDirectoryBase, while the
 * date-aware reset and the expiration read create a new PVUserDirectoryService. Business results
 * come back through out parameters or return values.
 */
using System;
using Lanlavik.ServiceModel;
using Lanlavik.Data;
using Lanlavik.Progiciel.Data;
using Lanlavik.Progiciel.Data.Domain;
using Lanlavik.Progiciel.Data.Authentication;
using Lanlavik.PV.Common.Contracts;
using Lanlavik.PV.Common.UserDirectory;
using Lanlavik.PV.Common.DalTools;

namespace Lanlavik.PV.Common.UserDirectory
{
	/// <summary>	
	/// Définition d'une classe Service
	/// </summary>
	public class InputPVUserDirectoryService : ServiceBase, IInputPVUserDirectoryService
	{        
        #region Methodes

        /// <summary>	
        /// Met à jour un utilisateur 
        /// </summary>
        /// <param name="user">Entité User</param>
        /// <param name="businessResult">Résultat métier</param>
        public void UpdateUser(User user, out BusinessResult businessResult)
        {
            ((UserDirectoryBase)UserDirectoryManager.DirectoryService).UpdateUser(user, out businessResult);
        }

        /// <summary>
        /// The cast throws InvalidCastException if the configured directory service is not a
        /// UserDirectoryBase.
        /// </summary>
        public User GetUser(Guid userId, out BusinessResult businessResult)
        {
            return ((UserDirectoryBase)UserDirectoryManager.DirectoryService).GetUser(userId, out businessResult);
        }

        /// <summary>
        /// Reads user.Domain.Id, so user.Domain must be set.
        /// </summary>
        public void ResetPassword(User user, out BusinessResult businessResult)
        {
            ((UserDirectoryBase)UserDirectoryManager.DirectoryService).ResetPassword(user.Domain.Id, user.Login, user.Password, out businessResult);
        }

        /// <summary>
        /// Uses a new PVUserDirectoryService rather than the configured directory service.
        /// </summary>
        public void ResetPasswordWithDate(User user, DateTime expirationDate, out BusinessResult businessResult)
        {
            new PVUserDirectoryService().ResetPasswordWithDate(user.Domain.Id, user.Login, user.Password, expirationDate, out businessResult);
        }

        /// <summary>
        /// First builds the expiration info from the new password and date, then saves the date
        /// together with its hash.
        /// </summary>
        public void UpdateExpirationDate(Guid userId, string newPassword, DateTime expirationDate)
        {
            UserPasswordExpirationInfo info = UserDirectoryBase.GenerateNewPasswordExpirationInfo(userId, newPassword, expirationDate);
            ((UserDirectoryBase)UserDirectoryManager.DirectoryService).SavePasswordExpirationDateAndHash(info);
        }

        /// <summary>
        /// Goes through a new PVUserDirectoryService, not the configured one.
        /// </summary>
        public BusinessResult<DateTime?> GetExpirationDate(Guid userId)
        {
            return new PVUserDirectoryService().GetExpirationDate(userId);
        }

        #endregion 
	}
}
