namespace Lanlavik.PV.Core.Action
{
    using Lanlavik.ComponentModel;

    /// <summary>
    /// Descriptions used to launch notifications after that action data changes.
    /// </summary>
    public static class ActionDataChangedNotifierDescriptions
    {
        /// <summary>
        /// Notifier object description
        /// </summary>
        private static ObjectDescription<UINotifier<ActionDataChangedNotifierEventArgs>> _actionDataChangedNotifierEventArgs;

        /// <summary>
        /// Returns a description of a notifier used to launch notifications when action data change.
        /// </summary>
        public static ObjectDescription<UINotifier<ActionDataChangedNotifierEventArgs>> ActionDataNotifierChangedDescription
        {
            get
            {
                // The description is created lazily on first access and then reused; the check is
                // not synchronized, so two threads reading it first at the same moment could each
                // create one.
                if (_actionDataChangedNotifierEventArgs == null)
                {
                    // Request scope means every object context asking for this description gets
                    // its own notifier instance within that request.
                    _actionDataChangedNotifierEventArgs = new ObjectDescription<UINotifier<ActionDataChangedNotifierEventArgs>>(ObjectScope.Request);
                }

                return _actionDataChangedNotifierEventArgs;
            }
        }
    }
}
