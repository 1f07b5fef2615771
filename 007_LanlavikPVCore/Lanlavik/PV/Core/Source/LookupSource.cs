using Lanlavik.PV.Common.Source;

namespace Lanlavik.PV.Core.Source
{
    /// <summary>A source of data (PV_System.Source): the software or device a piece of data came from.</summary>
    public class LookupSource
    {
        public short Id { get; set; }

        public string Code { get; set; }

        public string Name { get; set; }

        public SourceKind Kind { get; set; }
    }
}
