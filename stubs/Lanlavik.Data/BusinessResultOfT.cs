// Stand-in for the maker's framework class Lanlavik.Data.BusinessResult<T>: a business result carrying a value.
namespace Lanlavik.Data
{
    public class BusinessResult<T> : BusinessResult
    {
        public BusinessResult()
        {
        }

        public BusinessResult(T value)
        {
            Value = value;
        }

        public T Value { get; set; }

        public bool IsSuccessAndNotNull => IsSuccess && Value != null;
    }
}
