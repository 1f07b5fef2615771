// Stand-in for the maker's framework extensions of System.Text.StringBuilder in Lanlavik.Data: a message appended to
// the messages already gathered, one a line.
using System.Text;

namespace Lanlavik.Data
{
    public static class StringBuilderExtensions
    {
        /// <summary>Appends the message, on a line of its own when the builder already holds text; an empty message adds nothing.</summary>
        public static StringBuilder AppendMessage(this StringBuilder builder, string message) => Lanlavik.StringHelper.AppendMessage(builder, message);
    }
}
