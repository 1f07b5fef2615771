namespace Lanlavik.PV.Common.Notification
{
    /// <summary>How a push notification is addressed.</summary>
    public enum NotificationKinds
    {
        /// <summary>One message to each of several devices.</summary>
        SendToMultipleUser = 0
    }
}
