namespace Lanlavik.PV.Common.Import
{
    /// <summary>
    /// An account of the accounting import, offered for choice in the converter's settings. No file reads a member of it.
    /// </summary>
    public class Account
    {
    }
}
