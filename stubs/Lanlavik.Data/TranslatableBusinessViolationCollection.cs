// Stand-in for the maker's framework class Lanlavik.Data.TranslatableBusinessViolationCollection: the violations set on
// one property of an entity, whose messages are keys of the application's texts.
namespace Lanlavik.Data
{
    public class TranslatableBusinessViolationCollection : BusinessViolationCollection
    {
    }
}
