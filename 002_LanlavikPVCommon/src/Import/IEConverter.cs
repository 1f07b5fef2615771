namespace Lanlavik.PV.Common.Import
{
    /// <summary>The converter (PV.IEConverter) an import/export's format is read or written with: the converter row itself.</summary>
    public class IEConverter : DllConverter
    {
    }
}
