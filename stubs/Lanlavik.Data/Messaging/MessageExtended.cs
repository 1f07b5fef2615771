// Stand-in for the maker's framework class Lanlavik.Data.Messaging.MessageExtended: a mail with its sender, recipients,
// title, text and attached files.
using System.Collections.Generic;

namespace Lanlavik.Data.Messaging
{
    public class MessageExtended
    {
        public MessageExtended(Sender sender)
        {
            Sender = sender;
        }

        public Sender Sender { get; }

        public List<Receiver> To { get; } = new List<Receiver>();

        public List<MessageAttachmentBinary> ExtendedAttachment { get; } = new List<MessageAttachmentBinary>();

        public string Title { get; set; }

        public string ContentText { get; set; }
    }
}
