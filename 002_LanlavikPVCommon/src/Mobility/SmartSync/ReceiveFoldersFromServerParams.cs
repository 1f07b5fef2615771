namespace Lanlavik.PV.Common.Mobility.SmartSync
{
    /// <summary>Asks for the folders (farm groups) offered to the signed-in smartphone user; it carries nothing more.</summary>
    public class ReceiveFoldersFromServerParams
    {
    }
}
