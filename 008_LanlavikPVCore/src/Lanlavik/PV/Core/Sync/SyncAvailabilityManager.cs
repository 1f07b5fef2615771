using System;
using Lanlavik.Data;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.Settings;
using Lanlavik.ServiceModel;
using Lanlavik.Windows;
using Lanlavik.Windows.Data;

namespace Lanlavik.PV.Core.Sync
{
    /// <summary>
    /// Whether a kind of synchronisation may be launched (its availability kept on the server) and whether the user may
    /// still put off the organism's synchronisation (its settings).
    /// </summary>
    public static class SyncAvailabilityManager
    {
        /// <summary>Whether that kind of synchronisation is available; when it is not, the user is told so if asked.</summary>
        public static bool CheckSynchroAvailability(TaskPVKind kind, bool showMessage)
        {
            BusinessResult<bool> availability = ServiceProviderHelper<ISyncManagerService>.Instance.IsSynchroAvailable(kind);
            if (!availability.IsSuccess)
            {
                if (showMessage)
                {
                    UIBusinessResultHelper.ShowViolations(availability, false);
                }
                return false;
            }
            if (!availability.Value && showMessage)
            {
                DialogBox.ShowMessage(ApplicationResources.Instance.GetString("Sync.Message.LaunchTaskPVUnauthorized"));
            }
            return availability.Value;
        }

        /// <summary>The synchronisation settings of that level (of a third at the third level); null when they cannot be read.</summary>
        public static SyncSettings LoadSyncSettings(PVContextLevel level, Guid? thirdId)
        {
            return ServiceProviderHelper<ISyncManagerService>.Instance.LoadSyncSettings(level, thirdId).Value;
        }

        /// <summary>
        /// Whether the synchronisation may still be put off on that date: some cancellations are left, and the days left
        /// since the last finished synchronisation are not over.
        /// </summary>
        public static bool CanSynchroCancel(SyncSettings settings, DateTime date)
        {
            if (settings == null || settings.CancelCountLeft <= 0)
            {
                return false;
            }
            return settings.LastFinishedDate == null || (date.Date - settings.LastFinishedDate.Value.Date).TotalDays < settings.SyncDaysLeft;
        }
    }
}
