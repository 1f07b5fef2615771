namespace Lanlavik.PV.Common.Right.APISecret
{
    /// <summary>
    /// What the secret generation screen copies for a partner (as JSON): the client, domain and login it was
    /// generated under, and the secret itself.
    /// </summary>
    public class APISecretExport
    {
        public string ClientId { get; set; }

        public int DomainId { get; set; }

        public string UserLogin { get; set; }

        public string Key { get; set; }
    }
}
