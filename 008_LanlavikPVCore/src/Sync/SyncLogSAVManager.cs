using System;
using System.Globalization;
using System.IO;
using System.Windows;
using Lanlavik.Data;
using Lanlavik.PV.Common;
using Lanlavik.ServiceModel;
using Lanlavik.Windows;
using Lanlavik.Windows.Data;

namespace Lanlavik.PV.Core.Sync
{
    /// <summary>
    /// Les journaux de synchronisation pour le support (SAV)
    /// </summary>
    public static class SyncLogSAVManager
    {
        /// <summary>
        /// Saves, for the after-sales support, the information of the connected user's last smartphone synchronisation
        /// (read through the sync log service) to a text file in a folder the user chooses.
        /// </summary>
        public static void SaveLastSmartSyncInfos()
        {
            BusinessResult<string> infos = ServiceProviderHelper<ISyncLogService>.Instance.LoadLastSmartSyncInfos(PVContextManager.GetCurrentThirdUserId());
            if (!infos.IsSuccess)
            {
                UIBusinessResultHelper.ShowViolations(infos, false);
                return;
            }

            using (System.Windows.Forms.FolderBrowserDialog folderDialog = new System.Windows.Forms.FolderBrowserDialog())
            {
                folderDialog.Description = ApplicationResources.Instance.GetString("Core.Mobility.DeviceSyncInfoForm.FolderBrowserDescription");
                if (folderDialog.ShowDialog() != System.Windows.Forms.DialogResult.OK)
                {
                    return;
                }

                string completeFileName = Path.Combine(folderDialog.SelectedPath, "LastSmartSyncInfos_" + DateTime.Now.ToString("yyyyMMdd_HHmmss", CultureInfo.InvariantCulture) + ".log");
                File.WriteAllText(completeFileName, infos.Value ?? string.Empty);

                if (File.Exists(completeFileName))
                {
                    DialogBox.ShowMessage(ApplicationResources.Instance.GetString("Core.Mobility.SyncDeviceHistoryInfoForm.DownloadedFile", completeFileName), MessageBoxButton.OK);
                }
                else
                {
                    DialogBox.ShowMessage(ApplicationResources.Instance.GetString("Core.Mobility.SyncDeviceHistoryInfoForm.DownloadedFileError"), MessageBoxButton.OK);
                }
            }
        }
    }
}
