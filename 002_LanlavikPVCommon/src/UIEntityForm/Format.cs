using System;

namespace Lanlavik.PV.Common.UIEntityForm
{
    /// <summary>A saved layout (format) of a screen: its id and the form it is for (by id and by name).</summary>
    public class Format
    {
        public Guid FormatId { get; set; }

        public int FormId { get; set; }

        public string IdForm { get; set; }
    }
}
