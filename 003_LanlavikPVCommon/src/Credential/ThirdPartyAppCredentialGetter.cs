using System;
using Lanlavik.Data;
using Lanlavik.PV.Common.KeyVault;

namespace Lanlavik.PV.Common.Credential
{
    /// <summary>
    /// Gives the access keys of the users the application opens itself with (the referential users of a new domain, the
    /// assistance actions' user), read from the vault's secrets. A key the vault cannot give (vault not configured, secret
    /// missing) comes back null with an error in the result.
    /// </summary>
    public class ThirdPartyAppCredentialGetter
    {
        private readonly BusinessResult _businessResult;

        /// <param name="connect">The connection of the caller (the keys are not read from the database: unused).</param>
        /// <param name="businessResult">Where a key that cannot be read is told.</param>
        public ThirdPartyAppCredentialGetter(ConnectBase connect, BusinessResult businessResult)
        {
            ParameterHelper.CheckNullParameter(businessResult, nameof(businessResult));
            _businessResult = businessResult;
        }

        /// <summary>The clear access key of the referential sync user.</summary>
        public string GetReferentialSyncUserDecryptedAccessKey()
        {
            return GetSecret(KeyVaultConstants.REFERENTIAL_SYNC_USER_ACCESS_KEY);
        }

        /// <summary>The clear access key of the referential (settings) user.</summary>
        public string GetReferentialUserDecryptedAccessKey()
        {
            return GetSecret(KeyVaultConstants.REFERENTIAL_USER_ACCESS_KEY);
        }

        /// <summary>The access key of the assistance actions' user, crypted as stored.</summary>
        public string GetAssistanceActionUserCryptedAccessKey()
        {
            return GetSecret(KeyVaultConstants.ASSISTANCE_ACTION_USER_ACCESS_KEY);
        }

        /// <summary>
        /// The clear login and password of a third-party application (<see cref="ThirdPartyAppCredentialDal"/> names
        /// them), read from the vault's secrets "code-LOGIN" and "code-ACCESS-KEY"; null when the vault cannot give them.
        /// </summary>
        public void GetDecryptedCredential(string code, out string login, out string password)
        {
            ParameterHelper.CheckNullParameter(code, nameof(code));
            login = GetSecret(code + "-LOGIN");
            password = login == null ? null : GetSecret(code + "-ACCESS-KEY");
        }

        private string GetSecret(string secretName)
        {
            try
            {
                return KeyVaultProvider.Instance.GetSecret(secretName);
            }
            catch (Exception exception) when (exception is InvalidOperationException || exception is Azure.RequestFailedException)
            {
                _businessResult.AddError(BusinessErrorKinds.Empty, "The access key " + secretName + " could not be read: " + exception.Message);
                return null;
            }
        }
    }
}
