using System.IO;

namespace Lanlavik.PV.Common.Third.Company
{
    /// <summary>Description of a company: its kind, and the header and title bitmaps of its printed pages.</summary>
    public class CompanyDescription
    {
        /// <summary>A CompanyKind value.</summary>
        public int CompanyKindId { get; set; }

        public string HeaderPageBitmapName { get; set; }

        public Stream HeaderPageBitmap { get; set; }

        public string TitlePageBitmapName { get; set; }

        public Stream TitlePageBitmap { get; set; }
    }
}
