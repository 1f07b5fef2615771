/*
 * Loads and applies support actions and checks access to them. Most methods pass straight through
 * to AssistanceActionDalService and return its BusinessResult unchanged. UpdateUser first builds a
 * User from the current ServiceContext plus the requested names and login, and writes only when
 * the user directory check reports no violations. CheckAuthorizedAccess gets an encrypted access
 * key through the private helper, decrypts it with AES and verifies the given password against it
 * as a PBKDF2 hash. The phyto-use methods hand their own result object to the DAL call, so its
 * errors land there while the returned int becomes Value.
 */
namespace Lanlavik.PV.Core.Assistance
{
	using System;
	using System.Collections.Generic;

	using Lanlavik.Data;
	using Lanlavik.PV.Common;
	using Lanlavik.PV.Common.Assistance;
	using Lanlavik.PV.Common.Credential;
	using Lanlavik.PV.Common.Right;
	using Lanlavik.PV.Common.UserDirectory;
	using Lanlavik.Progiciel.Data.Domain;
	using Lanlavik.Progiciel.ServiceModel;
	using Lanlavik.ServiceModel;

	/// <summary>
	/// Service des actions d'assistance
	/// </summary>
	public class InputAssistanceActionService : ServiceBase, IInputAssistanceActionService
	{
		/// <summary>
		/// Charger l'état des actions système
		/// </summary>
		/// <returns>Action Data</returns>
		public BusinessResult<AssistanceActionData> Load()
		{
			return new AssistanceActionDalService().Load();
		}

		/// <summary>
		/// Mettre à jour les informations utilisateur courant
		/// </summary>
		/// <param name="data">Données</param>
		/// <returns>Résultat</returns>
		public BusinessResult UpdateUser(RenameUser data)
		{
			// Id, client, domain and password come from the current service context, not from
			// data; only the names and login come from the request, so the check sees the caller's
			// own account as it would look after the change.
			User userInfos = new User
			{
				Id = new Guid(ServiceContext.Current.UserId),
				ClientId = ServiceContext.Current.ClientId,
				Domain = new Progiciel.Data.Domain.DomainDescription { Id = ServiceContext.Current.DomainId },
				FirstName = data.NewUserFirstName,
				LastName = data.NewUserLastName,
				Login = data.NewLogin,
				Password = ServiceContext.Current.Password,
			};

			BusinessResult businessResult = new PVUserDirectoryService().CheckUserInfosBeforeUpdate(userInfos);
			// On any violation the DAL update is skipped and the check result is returned as is.
			if (businessResult.HasViolations())
			{
				return businessResult;
			}

			// The DAL receives the original request object, not userInfos.
			return new AssistanceActionDalService().UpdateUser(data);
		}

		/// <summary>
		/// Mettre à jour le nom d'un exploitation
		/// </summary>
		/// <param name="data">Données</param>
		/// <returns>Résultat</returns>
		public BusinessResult UpdateFarmGroup(RenameFarmGroup data)
		{
			return AssistanceActionDalService.UpdateFarmGroup(data);
		}

		/// <summary>
		/// Mettre à jour un seuil
		/// </summary>
		/// <param name="data">Données</param>
		/// <returns>Résultat</returns>
		public BusinessResult UpdateThreshold(UpdateThreshold data)
		{
			return AssistanceActionDalService.UpdateThreshold(data);
		}

		/// <inheritdoc />
		public BusinessResult UpdateActionDomainSettings(UpdateActionThreshold data)
		{
			return AssistanceActionDalService.UpdateActionDomainSettings(data);
		}

		/// <inheritdoc />
		public BusinessResult<List<ActionOnError>> ListActionWithPlotsOnOtherHarvestYear()
		{
			return AssistanceActionDalService.ListActionWithPlotsOnOtherHarvestYear();
		}

		private static BusinessResult<string> GetAssistanceActionUserCryptedAccessKey()
		{
			BusinessResult<string> result = new BusinessResult<string>();
			BusinessResult businessResult = new BusinessResult();

			// The getter records problems in businessResult instead of returning them; Merge
			// copies them onto the typed result, so Value can be set even when failures were
			// recorded.
			result.Value = new ThirdPartyAppCredentialGetter(null, businessResult).GetAssistanceActionUserCryptedAccessKey();
			result.Merge(businessResult);

			return result;
		}

		/// <summary>
		/// Un mot de passe donne accès aux actions d'assistance
		/// </summary>
		/// <param name="password">Mot de passe</param>
		/// <returns>Résultat</returns>
		public BusinessResult<bool> CheckAuthorizedAccess(string password)
		{
			// Value starts false, so every early return denies access.
			BusinessResult<bool> businessResult = new BusinessResult<bool> { Value = false };

			BusinessResult<string> cryptedAssistanceActionUserKeyResult = GetAssistanceActionUserCryptedAccessKey();
			businessResult.Merge(cryptedAssistanceActionUserKeyResult);

			// Decryption is not attempted once fetching the key has recorded a failure.
			if (!businessResult.IsSuccess)
			{
				return businessResult;
			}

			// The decrypted value is used as the stored PBKDF2 hash of the expected password.
			string correctAssistanceActionUserKeyDecrypted = new AESEncodingHelper().DecryptString(cryptedAssistanceActionUserKeyResult.Value);
			businessResult.Value = Pbkdf2EncodingHelper.VerifyHashedPassword(password, correctAssistanceActionUserKeyDecrypted);

			return businessResult;
		}

		/// <inheritdoc />
		public BusinessResult<int> DeleteAllPhytoUse()
		{
			BusinessResult<int> businessResult = new BusinessResult<int>();
			// The DAL call records errors in businessResult and returns the int that becomes
			// Value.
			businessResult.Value = AssistanceActionDalService.DeleteAllPhytoUse(businessResult);

			return businessResult;
		}

		/// <inheritdoc />
		public BusinessResult<int> GetTotalPhytoUseCount()
		{
			BusinessResult<int> businessResult = new BusinessResult<int>();
			businessResult.Value = AssistanceActionDalService.GetTotalPhytoUseCount(businessResult);

			return businessResult;
		}
	}
}
