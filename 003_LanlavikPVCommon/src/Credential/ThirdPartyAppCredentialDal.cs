namespace Lanlavik.PV.Common.Credential
{
    /// <summary>
    /// The codes of the third-party applications whose credentials the application keeps (<see cref="ThirdPartyAppCredential.Code"/>),
    /// under which <see cref="ThirdPartyAppCredentialGetter.GetDecryptedCredential"/> reads them.
    /// </summary>
    public static class ThirdPartyAppCredentialDal
    {
        /// <summary>The external database of the BellatroMarge application, which the BellatroMarge import reads.</summary>
        public const string BellatroMargeDbCode = "BELLATROMARGE-DB";
    }
}
