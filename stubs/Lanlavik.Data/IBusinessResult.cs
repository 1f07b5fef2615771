// Stand-in for the maker's framework interface Lanlavik.Data.IBusinessResult: a result that takes in the violations of
// another (BusinessResult implements it).
namespace Lanlavik.Data
{
    public interface IBusinessResult
    {
        /// <summary>Adds the violations of the other result to this one.</summary>
        BusinessResult Merge(BusinessResult other);
    }
}
