// Stand-in for the maker's framework class Lanlavik.Data.Messaging.MessageExtended: a mail with its sender, recipients,
// title, text and attached files.
using System.Collections.Generic;

namespace Lanlavik.Data.Messaging
{
    public class MessageExtended : Message
    {
        public MessageExtended(Sender sender)
        {
            Sender = sender;
        }

        public Sender Sender { get; }

        public List<MessageAttachmentBinary> ExtendedAttachment { get; } = new List<MessageAttachmentBinary>();
    }
}
