// Stand-in for the maker's framework class Lanlavik.Data.Messaging.Receiver: a recipient of a mail.
namespace Lanlavik.Data.Messaging
{
    public class Receiver
    {
        public string EMail { get; set; }

        public string FirstName { get; set; }

        public string LastName { get; set; }
    }
}
