using Lanlavik.Data;

namespace Lanlavik.PV.Common.Import
{
    /// <summary>
    /// Marks an association's BusinessId holds instead of an item's id (stored as text, read back as a Guid by the
    /// import screens, so each data value is a Guid text).
    /// </summary>
    public enum RecoImported
    {
        [EnumValueDescription("NONTROUVE", "00000000-0000-0000-0000-000000000000")]
        NONTROUVE = 0,
        [EnumValueDescription("ToRecognise", "00000000-0000-0000-0000-000000000001")]
        ToRecognise = 1,
        [EnumValueDescription("CREATE", "00000000-0000-0000-0000-000000000002")]
        CREATE = 2,
        [EnumValueDescription("Imported", "00000000-0000-0000-0000-000000000003")]
        Imported = 3,
        [EnumValueDescription("New", "00000000-0000-0000-0000-000000000004")]
        New = 4,
        [EnumValueDescription("NewPlot", "00000000-0000-0000-0000-000000000005")]
        NewPlot = 5
    }
}
