/*
 * Downloads the fertilisation trace from the log stream service, writes it to a fixed-name log
 * file in the application parameters directory, then tells the user and opens that folder. The
 * service response is disposed after the copy, and nothing is written when its business result
 * carries violations.
 */
using Lanlavik.Configuration;
using Lanlavik.Data;
using Lanlavik.ServiceModel;
using Lanlavik.Windows;
using System;
using System.Diagnostics;
using System.IO;
using System.Windows;

namespace Lanlavik.PV.Common
{
    public static class PVLogStreamManager
    {
        public static void DebugFertiTrace()
        {
            using (var response = ServiceProviderHelper<IPVLogStreamService>.Instance.GetFertiTrace(new PVLogStreamParameters()))
            {
                if (!response.Br.HasViolations())
                {
                    string pathDownloadFolder = SetupParameters.Default.Client.ApplicationParamsDirectoryPath;
                    string downloadFilePath = SetupParameters.Default.Client.ApplicationParamsDirectoryPath
                                                                + "\\BELLATROFertiEngineListener.log";


                    // Copies the response stream in 4096-byte chunks until Read returns 0; a
                    // 10,000-byte trace takes three writes of 4096, 4096 and 1808 bytes.
                    Byte[] buffer = new Byte[4096];
                    int bytesRead;
                    // FileMode.Create overwrites any earlier trace file, and FileShare.None keeps
                    // other processes from opening it during the copy.
                    using (FileStream fileStream = new FileStream(downloadFilePath, FileMode.Create, FileAccess.ReadWrite, FileShare.None))
                    {
                        while ((bytesRead = response.Stream.Read(buffer, 0, buffer.Length)) > 0)
                        {
                            try
                            {
                                fileStream.Write(buffer, 0, bytesRead);
                            }
                            catch (Exception)
                            {
                                // A failed write shows this warning and the loop goes on reading
                                // the following chunks.
                                DialogBox.Warning("Une erreur est survenue durant le téléchargement des traces fumures ... ");
                            }
                        }
                    }
                    if (File.Exists(downloadFilePath))
                    {
                        DialogBox.ShowMessage("Le fichier " + Path.GetFileName(downloadFilePath) + " a été écrit.",
                                        MessageBoxButton.OK);
                        // Opens the folder, not the file, through the shell.
                        Process.Start(pathDownloadFolder);
                    }
                }
            }
        }
    }
}
