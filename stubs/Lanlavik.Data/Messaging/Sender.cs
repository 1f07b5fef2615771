// Stand-in for the maker's framework class Lanlavik.Data.Messaging.Sender: who a mail comes from.
namespace Lanlavik.Data.Messaging
{
    public class Sender
    {
        public string EMail { get; set; }

        public string FirstName { get; set; }

        public string LastName { get; set; }

        public string Label { get; set; }
    }
}
