// Stand-in for the maker's framework class Lanlavik.Windows.Data.PropertyDescription.PreviewFilterEventArgs<TItemView>:
// an item of a list property is about to be shown; Accept false hides it.
using System;

namespace Lanlavik.Windows.Data.PropertyDescription
{
    public class PreviewFilterEventArgs<TItemView> : EventArgs
    {
        public PreviewFilterEventArgs(TItemView entityView)
        {
            EntityView = entityView;
        }

        /// <summary>The item's view.</summary>
        public TItemView EntityView { get; }

        /// <summary>Whether the item is shown (true unless a handler says otherwise).</summary>
        public bool Accept { get; set; } = true;
    }
}
