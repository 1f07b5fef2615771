// Stand-in for the maker's framework class Lanlavik.ServiceModel.Handler: the default handler of a change-tracking
// table named by HandlersSyncTableAttribute; the service's own static AddJoinCTTable and AddFilterCTTable complete
// its queries.
namespace Lanlavik.ServiceModel
{
    public class Handler
    {
    }
}
