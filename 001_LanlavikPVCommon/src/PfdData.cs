namespace Lanlavik.PV.Common
{
    /// <summary>
    ///     Pfd Data for upload with attachment
    /// </summary>
    public class PfdData
    {
        /// <summary>
        ///     Original name of the file
        /// </summary>
        public string DisplayName { get; set; }

        /// <summary>
        ///     Filename on the server (if empty, server will generate a technical filename by himself)
        /// </summary>
        public string TechnicalName { get; set; }

        /// <summary>
        ///     Extension
        /// </summary>
        public string Extension { get; set; }

        /// <summary>
        ///     Mime type
        /// </summary>
        public string MimeType { get; set; }

        /// <summary>
        ///     File's length
        /// </summary>
        public long SizeInByte { get; set; }
    }
}
