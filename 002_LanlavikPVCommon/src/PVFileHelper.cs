using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Security.AccessControl;
using System.Security.Principal;
using System.Text;
using Lanlavik.Data;
using Lanlavik.PV.Common.Mobility;

namespace Lanlavik.PV.Common
{
    /// <summary>
    /// File helper.
    /// </summary>
    public static class PVFileHelper
    {
        /// <summary>
        ///  Get files on disk for a given folder, files and sub files included
        /// </summary>
        /// <param name="path">folder path</param>
        /// <param name="searchPattern">search pattern, default '*'</param>
        /// <returns>list of file paths</returns>
        public static List<string> GetFiles(string path, string searchPattern)
        {
            // Recurses into every sub folder.
            return PVFileHelper.GetFiles(path, searchPattern, SearchOption.AllDirectories);
        }

        /// <summary>
        /// Get files on disk for a given folder, files are looked in folder and sub folders if specified
        /// </summary>
        /// <param name="path">folder path</param>
        /// <param name="searchPattern">search pattern, default '*'</param>
        /// <param name="searchOption">with or without directories</param>
        /// <returns>list of file paths</returns>
        public static List<string> GetFiles(string path, string searchPattern, SearchOption searchOption)
        {
            List<string> files = new List<string>();
            // Path is checked after the list is created, but the check throws before any disk
            // access.
            ParameterHelper.CheckNullParameter(path, nameof(path));

            if (searchPattern == null)
            {
                // A null pattern means every file.
                searchPattern = "*";
            }

            // Throws if the folder does not exist or cannot be read; nothing is caught here.
            string[] filesInDirectory = Directory.GetFiles(path, searchPattern, searchOption);

            if (filesInDirectory != null && filesInDirectory.Any())
            {
                // An empty result keeps the new empty list, so callers never receive null.
                files = filesInDirectory.ToList<string>();
            }

            return files;
        }

        /// <summary>
        /// Get drives according to filtering critera
        /// </summary>
        /// <param name="lookupDriveInfoFilter">the filter critera</param>
        /// <returns>affected drives</returns>
        public static LookupDriveInfoCollection GetDrives(LookupDriveInfoFilter lookupDriveInfoFilter)
        {
            // Search all drives
            DriveInfo[] drives = DriveInfo.GetDrives();

            LookupDriveInfoCollection driveInfos = new LookupDriveInfoCollection();
            LookupDriveInfo driveInfo;
            // Ids start at 1 and are given only to drives that pass the filters, so they stay
            // consecutive.
            int driveId = 0;

            // To older of more demanding filter
            foreach (DriveInfo drive in drives)
            {
                // Take ready drive or not
                if (lookupDriveInfoFilter.IsReadyDrive && !drive.IsReady)
                {
                    // Checks run cheapest first; a drive failing any of them is skipped without an
                    // id.
                    continue;
                }

                // DriveType.Unknown in the filter means any type is accepted.
                if (lookupDriveInfoFilter.DriveType != DriveType.Unknown && drive.DriveType != lookupDriveInfoFilter.DriveType)
                {
                    continue;
                }

                // A drive that is not ready has no readable size, so it does not meet this
                // filter.
                if (lookupDriveInfoFilter.MinimumTotalSpace != null && (!drive.IsReady || drive.TotalSize < lookupDriveInfoFilter.MinimumTotalSpace))
                {
                    continue;
                }

                driveInfo = new LookupDriveInfo
                {
                    Id = ++driveId,
                    Letter = drive.Name[0].ToString()
                };

                if (drive.IsReady)
                {
                    // Label and size are only readable on ready drives; other drives keep
                    // defaults.
                    driveInfo.VolumeLabel = drive.VolumeLabel;
                    driveInfo.TotalSize = drive.TotalSize;
                }

                if (string.IsNullOrEmpty(driveInfo.VolumeLabel))
                {
                    if (drive.DriveType == DriveType.Removable)
                    {
                        // Removable drives without a label get a distinct default so they can be
                        // told apart in lists.
                        driveInfo.VolumeLabel = ApplicationResources.Instance.GetString("Common.Message.DefaultRemovableVolumeLabel");
                    }
                    else
                    {
                        driveInfo.VolumeLabel = ApplicationResources.Instance.GetString("Common.Message.DefaultVolumeLabel");
                    }
                }

                driveInfos.Add(driveInfo);
            }

            // Filter by VolumeLabel
            if (!string.IsNullOrEmpty(lookupDriveInfoFilter.FilterValue) && driveInfos.Any())
            {
                // Label filtering happens after ids are assigned, so filtered results may have
                // gaps in their ids; comparison is case-insensitive prefix matching.
                driveInfos = new LookupDriveInfoCollection(
                                                            driveInfos.Where(item => item.VolumeLabel.ToUpper(CultureInfo.InvariantCulture)
                                                            .StartsWith(lookupDriveInfoFilter.FilterValue.ToUpper(CultureInfo.InvariantCulture), StringComparison.Ordinal)));
            }

            return driveInfos;
        }

        /// <summary>
        /// Remove bad char for files path.
        /// </summary>
        /// <param name="name">File name.</param>
        /// <param name="joker">Char to replace invalid afile chars by.</param>
        /// <returns>File name without invalid chars.</returns>
        public static string RemoveInvalidFileChar(string name, char joker)
        {
            // A null name gives an empty builder and therefore an empty result.
            var buffer = new StringBuilder(name);

            foreach (var c in Path.GetInvalidFileNameChars())
            {
                buffer.Replace(c, joker);
            }

            return buffer.ToString();
        }

        /// <summary>
        /// Add everyone to rights a filePath.
        /// </summary>
        /// <param name="filePaths">File paths.</param>
        public static void AddEveryoneRightsOnFiles(List<string> filePaths)
        {
            foreach (string filePath in filePaths)
            {
                // Each path is treated as a folder; the rule for the world SID is added to its
                // current ACL.
                DirectorySecurity ds = new DirectoryInfo(filePath).GetAccessControl();
                var sid = new SecurityIdentifier(WellKnownSidType.WorldSid, null);
                // Inheritance flags make the rule apply to files and sub folders created inside
                // the folder.
                ds.AddAccessRule(new FileSystemAccessRule(sid, FileSystemRights.FullControl, InheritanceFlags.ObjectInherit | InheritanceFlags.ContainerInherit, PropagationFlags.None, AccessControlType.Allow));
                // The ACL is applied per path, so an exception on one path leaves earlier paths
                // already changed.
                new DirectoryInfo(filePath).SetAccessControl(ds);
            }
        }

        /// <summary>
        /// Delete the file if exists.
        /// </summary>
        /// <param name="filePath">path of the file</param>
        /// <param name="fileName">name of the file</param>
        /// <returns>result : TRUE if file is deleted.</returns>
        public static bool DeleteFileIfExists(string filePath, string fileName)
        {
            if (string.IsNullOrEmpty(filePath) || string.IsNullOrEmpty(fileName))
            {
                return false;
            }

            // Trailing backslashes are removed so that exactly one separator joins folder and file
            // name.
            return DeleteFileIfExists(new FileInfo(filePath.TrimEnd(new char[] { '\\' }) + "\\" + fileName));
        }

        /// <summary>
        /// Delete the file if exists.
        /// </summary>
        /// <param name="fileInfo">the file info to delete</param>
        /// <returns>result : TRUE if file is deleted.</returns>
        public static bool DeleteFileIfExists(FileInfo fileInfo)
        {
            try
            {
                if (fileInfo.Exists)
                {
                    // A file that does not exist still counts as success.
                    fileInfo.Delete();
                }
            }
            catch (IOException)
            {
                // Only IOException is turned into false; access errors and others still propagate.
                return false;
            }

            return true;
        }

        /// <summary>
        /// Generate a unique filename by adding a suffix "(1), (2) ...)" if the name already exists.
        /// </summary>
        /// <param name="path">Path of the folder.</param>
        /// <param name="name">Filename.</param>
        /// <returns>New path with the filename.</returns>
        public static string GetUniqueNumberedFilename(string path, string name)
        {
            var dest = Path.Combine(path, name);
            int i = 0;

            // Example: if "report.pdf" and "report(1).pdf" exist, the result is "report(2).pdf" in
            // the same folder.
            while (File.Exists(dest))
            {
                ++i;
                // Numbering restarts from the original name each time, so suffixes never pile up.
                dest = Path.Combine(path, string.Format(CultureInfo.InvariantCulture, "{0}({1}){2}", Path.GetFileNameWithoutExtension(name), i, Path.GetExtension(name)));
            }

            return dest;
        }
    }
}
