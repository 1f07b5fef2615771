namespace Lanlavik.PV.Common.Import
{
    /// <summary>What an SFTP connection needs.</summary>
    public interface ISFTPSettings
    {
        string Host { get; }

        int Port { get; }

        string Login { get; }

        string Password { get; }
    }
}
