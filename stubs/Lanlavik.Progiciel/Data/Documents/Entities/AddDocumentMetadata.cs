// Stand-in for the maker's framework class Lanlavik.Progiciel.Data.Documents.Entities.AddDocumentMetadata: the metadata
// sent with a document added to the document platform.
namespace Lanlavik.Progiciel.Data.Documents.Entities
{
    public class AddDocumentMetadata
    {
        public string DisplayName { get; set; }

        public string TechnicalName { get; set; }

        public string Extension { get; set; }

        public string MimeType { get; set; }

        public ulong SizeInBytes { get; set; }
    }
}
