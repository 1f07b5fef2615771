// Stand-in for the maker's framework Lanlavik.Data.EntityKey: the key of an entity made of several values (an action
// supply's target: phyto use, crop, target). The code compiled so far only carries it from one entity to another.
namespace Lanlavik.Data
{
    public class EntityKey
    {
    }
}
