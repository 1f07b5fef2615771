// Stand-in for the maker's framework class Lanlavik.Data.Messaging.Message: a mail with its recipients, title and text
// (plain or HTML).
using System.Collections.Generic;

namespace Lanlavik.Data.Messaging
{
    public class Message
    {
        public List<Receiver> To { get; } = new List<Receiver>();

        public string Title { get; set; }

        public string ContentText { get; set; }

        public string ContentHtml { get; set; }
    }
}
