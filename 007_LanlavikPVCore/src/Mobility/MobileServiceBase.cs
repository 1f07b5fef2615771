using System;
using Lanlavik.Data;
using Lanlavik.PV.Common.Mobility.SmartSync;
using Lanlavik.PV.Core.Upgrade;
using Lanlavik.Progiciel.ServiceModel;
using Newtonsoft.Json;

namespace Lanlavik.PV.Core.Mobility
{
	/// <summary>
	/// Exception à déclencher en cas de requête invalide
	/// </summary>
	public class BadRequestException : Exception
	{
		public BadRequestException(string message)
			: base(message)
		{
		}
	}

	/// <summary>
	/// Exception à déclencher en cas d'erreur lors de l'update de mot de passe
	/// </summary>
	public class UpdatePasswordException : Exception
	{
		public System.Collections.Generic.List<string> ErrorCodes { get; private set; }

		public UpdatePasswordException(System.Collections.Generic.List<string> errorCodes)
		{
			this.ErrorCodes = errorCodes;
		}
	}

	/// <summary>
	/// Exception à déclencher en cas d'erreur de status dans la table PV.Licence
	/// </summary>
	public class CheckLicenceException : Exception
	{
		public CheckLicenceException(string message)
			: base(message)
		{
		}
	}

	/// <summary>
	/// Classe de base commune à tous les services smartphones.
	/// </summary>
	/// <typeparam name="TParams">Objet d'entré des paramètres du service.</typeparam>
	/// <typeparam name="TResult">Objet de retour du service.</typeparam>
	public abstract partial class MobileServiceBase<TParams, TResult>
	{
		/// <summary>
		/// Propriété permettant d'obtenir les fonctions basées sur les droits d'un utilisateur suite à la connexion avec Token sur une application smartphone.
		/// </summary>
		public Rights.FunctionManager Functions { get; private set; }

		/// <summary>
		/// Permet d'après le jeton, de retourner le profil, les droits et les permissions d’une application smartphone.
		/// </summary>
		public virtual void AfterTokenAuthentication()
		{
			// When the database version check fails, the exception handler runs. Rights are only
			// loaded if that handler returns instead of throwing.
			if (!MobileSyncServiceHelper.ManageStatus(new UpgradeDatabaseService().GetDatabaseVersion()))
			{
				MobileSyncServiceHelper.ManageServiceException();
			}

			this.Functions = MobileSyncServiceHelper.ManageRights();
		}

		/// <summary>
		/// Contrôle de la licence
		/// </summary>
		public static void CheckLicence()
		{
			// A licence with no expiration date never expires.
			if (!ServiceContext.Current.InstalledLicence.ExpirationDate.HasValue)
			{
				return;
			}

			// The licence stays valid through its expiration moment itself, because the comparison
			// is against local time.
			if (DateHelper.IsGreaterThanOrEqualTo(ServiceContext.Current.InstalledLicence.ExpirationDate, DateTime.Now))
			{
				return;
			}

			throw new CheckLicenceException(SmartphoneErrorCode.P002);
		}

		#region Fonctions privées

		/// <summary>
		/// Retourne une exception destinée à fournir des informations d'erreurs
		/// </summary>
		/// <param name="message">Message d'erreur.</param>
		/// <returns>Exception</returns>
		protected static BusinessResultException InternalServerError(string message)
		{
			// The exception is returned rather than thrown, so callers write "throw
			// InternalServerError(...)" and the compiler sees that the path ends.
			return new BusinessResultException(message);
		}

		#endregion Fonctions privées
	}
}
