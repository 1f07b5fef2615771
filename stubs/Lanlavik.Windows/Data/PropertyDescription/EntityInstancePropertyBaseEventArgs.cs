// Stand-in for the maker's framework class Lanlavik.Windows.Data.PropertyDescription.EntityInstancePropertyBaseEventArgs:
// an event of a view class, about one of its views.
using System;

namespace Lanlavik.Windows.Data.PropertyDescription
{
    public class EntityInstancePropertyBaseEventArgs<TEntity, TView> : InputPropertyDescriptorEventArgs<TEntity, TView>
    {
        public EntityInstancePropertyBaseEventArgs(TView entityView) : base(entityView)
        {
        }

        public bool Handled { get; set; }
    }
}
