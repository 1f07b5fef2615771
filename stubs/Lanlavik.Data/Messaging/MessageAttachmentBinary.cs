// Stand-in for the maker's framework class Lanlavik.Data.Messaging.MessageAttachmentBinary: a file attached to a mail,
// with the checksum of its content.
namespace Lanlavik.Data.Messaging
{
    public class MessageAttachmentBinary
    {
        public string FileName { get; set; }

        public byte[] File { get; set; }

        public byte[] Checksum { get; set; }
    }
}
