// Stand-in for the maker's framework class Lanlavik.Data.CacheDescription<TKey, TValue>: the description of a
// cache of entities by key (how long it lives).
using Lanlavik.ComponentModel;

namespace Lanlavik.Data
{
    public class CacheDescription<TKey, TValue> : ObjectDescription<Cache<TKey, TValue>> where TValue : class
    {
        public CacheDescription(ObjectScope scope) : base(scope)
        {
        }
    }
}
