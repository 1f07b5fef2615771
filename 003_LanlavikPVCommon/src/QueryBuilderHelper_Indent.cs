/*
 * Base indent level to which the clause and condition writers add their own offsets.
 */
namespace Lanlavik.PV.Common
{
    public partial class QueryBuilderHelper
    {
        public int Indent { get; set; }
    }
}
