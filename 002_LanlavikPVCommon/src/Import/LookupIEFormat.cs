namespace Lanlavik.PV.Common.Import
{
    /// <summary>A file format of the imports/exports as a lookup list shows it (PV.IEFormat): its name is a file-dialog filter entry.</summary>
    public class LookupIEFormat
    {
        public int Id { get; set; }

        public string Name { get; set; }

        public string Extension { get; set; }

        public bool IsSpecific { get; set; }
    }
}
