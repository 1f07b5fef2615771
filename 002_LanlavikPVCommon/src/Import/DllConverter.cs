using System;

namespace Lanlavik.PV.Common.Import
{
    /// <summary>
    /// An import/export converter (PV.IEConverter): the library that reads or writes one file format, by assembly, version and
    /// type, with the format it serves (id, name resource, extension, whether it is specific to a partner).
    /// </summary>
    public class DllConverter
    {
        public Guid Id { get; set; }

        public string AssemblyName { get; set; }

        public string Version { get; set; }

        public string TypeName { get; set; }

        /// <summary>The library's bytes.</summary>
        public byte[] Dll { get; set; }

        public int IEFormatId { get; set; }

        public string IEFormatNameResourceId { get; set; }

        public string IEFormatExtension { get; set; }

        /// <summary>1 when the format is specific (PV.IEFormat.IsSpecific, a small int).</summary>
        public short IEFormatIsSpecific { get; set; }
    }
}
