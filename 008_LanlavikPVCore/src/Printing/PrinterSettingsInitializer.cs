using System;
using System.IO;
using Lanlavik.Data;
using Lanlavik.IO;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.Settings;
using Lanlavik.PV.Core.Printing;
using Lanlavik.PV.Core.Settings;
using Lanlavik.PV.Engine.Printing;
using Lanlavik.Reporting.Rendering;
using Lanlavik.Reporting.Windows.Controls;
using Lanlavik.ServiceModel;

namespace Lanlavik.PV.Core.Printing
{
    /// <summary>
    /// Classe qui centralise la récupération des paramètres d'impression (imprimantes) ET d'impression,
    /// ainsi que leur sauvegarde (notamment après apppui sur le bouton [Parametrage imprimante]).
    /// </summary>
    public class PrinterSettingsInitializer : IDisposable
    {
        private PrinterSettings _printerSettings;

        public PrintingSettings PrintingSettings { get; set; }

        /// <summary>
        /// Ctor.
        /// </summary>
        public PrinterSettingsInitializer()
        {
        }

        /// <summary>
        /// Charge les réglages d'imrpession et d'imprimantes depuis la base (via le WS de services).
        /// </summary>
        /// <returns></returns>
        public PrinterSettings InitPrinterAndPrintingSettings()
        {
            // 1) Il faut d'abord récupérer les paramètres d'impression
            if (InitPrintingSettings().HasViolations())
            {
                // This returns whatever the field held before, which is null if nothing was loaded
                // earlier.
                return _printerSettings;
            }

            // 2) Puis les paramètres d'imprimante
            MemoryStream printerSettingsStream = GetPrinterSettingsStream();
            // An empty stream means nothing is stored. Defaults are returned without saving and
            // without the queue check.
            if (printerSettingsStream.Length == 0)
            {
                _printerSettings = new PrinterSettings();
                return _printerSettings;
            }

            try
            {
                _printerSettings = new PrinterSettings(printerSettingsStream);
            }
            catch (Exception)
            {
                // The corrupt printer setup is cleared on the service while the printing settings
                // are kept. The queue check below still compares against the original stream.
                SavePrintingConfigWithoutPrinterSettings(PrintingSettings);
                _printerSettings = new PrinterSettings();
            }

            // Il se peut que le nom "d'imprimante" ait changé (et le PrintQueue est alors introuvable). Tout le
            // paramétrage pour cette imprimante est alors remis à défaut.
            if ( HasPrintQueueChanged(_printerSettings, printerSettingsStream) )
            {
                SavePrintingConfigWithPrinterSettings(PrintingSettings, _printerSettings);
            }

            // [ATTENTION] Oblige de vérifier que les DevMode Access et PrintClient sont bien OK car ce
            // n'est pas géré dans IC.
            try
            {
                // This call only checks that the DevMode converts. Its result is discarded, and a
                // failure resets the setup.
                PrinterSettings.ConvertPrintTicketToAsciiStringDevMode(_printerSettings);
            }
            catch (Exception)
            {
                // Si le DevMode Access est corrompu le fichier des paramètres d'imprimante est effacé. Cette situation a
                // lieu dans le cas du portage 32 - 64bits, car le DevMode 32bits n'est plus acceptable en 64bits.
                SavePrintingConfigWithoutPrinterSettings(PrintingSettings);
                _printerSettings = new PrinterSettings();
            }

            return _printerSettings;
        }

        /// <summary>
        /// Récupère les réglages d'impression depuis la base.
        /// </summary>
        /// <returns></returns>
        public BusinessResult InitPrintingSettings()
        {
            BusinessResult result;
            // PrintingSettings is assigned before the result is checked. Callers decide what to do
            // through HasViolations.
            PrintingSettings = ServiceProviderHelper<ISettingsService>.Instance.LoadPrinting(PVContextManager.CurrentSettingMode, out result);
            return result;
        }

        /// <summary>
        /// Récupère le flux demandé avec les caractéristiques de l'imprimante.
        /// </summary>
        /// <returns>Retourne le flux avec les caractéristiques de l'imprimante demandé.</returns>
        public static MemoryStream GetPrinterSettingsStream()
        {
            var result = new MemoryStream();

            PrintingConfigResponseBase response = null;
            var parameter = new PrintingConfigParametersBase()
            {
                Level = PVContextManager.CurrentSettingMode,
                InStream = new MemoryStream()
            };
            try
            {
                response = ServiceProviderHelper<IInputPrintingService>.Instance.LoadPrintingConfig(parameter);

                // No response (the service's SQL error) leaves the stream empty, so defaults apply.
                if (response != null)
                {
                    StreamHelper.CopyStream(response.Stream, result);
                    // Rewind so the PrinterSettings constructor reads from the start.
                    result.Seek(0, SeekOrigin.Begin);
                }
            }
            finally
            {
                if (response != null)
                {
                    response.Dispose();
                }
            }

            return result;
        }

        public PrinterSettings ConfigurePrinterSettings()
        {
            // Settings are reloaded before the dialog so it edits the current stored setup and the
            // current PrintingSettings.
            InitPrinterAndPrintingSettings();
            try
            {
                OpenDialogAndSavePrinterSettings();
            }
            catch
            {
                // Si l'ouverture de la boite de dialogue échoue il est probable que le fichier de
                // paramètrage de l'imprimante soit corrompu. Il est alors supprimé.
                SavePrintingConfigWithoutPrinterSettings(PrintingSettings);
                _printerSettings = new PrinterSettings();
                // This second attempt is outside the try, so a failure here reaches the caller.
                OpenDialogAndSavePrinterSettings();
            }
            return _printerSettings;
        }

        /// <summary>
        /// Indique si le nom de l'imprimteur courante (i.e. dans la session courante) est différent de l'imprimeur
        /// sauvegardé de le PrintClient.
        /// </summary>
        /// <param name="printerSettings">Paramètres d'impression.</param>
        /// <param name="ms">Caractéristiques de l'imprimante.</param>
        /// <returns></returns>
        public static bool HasPrintQueueChanged(PrinterSettings printerSettings, Stream ms)
        {
            string savedPrintQueueName = GetPrintQueueNameFromStream(ms);

            string actualPrintQueueName = "";
            if (printerSettings.PrintQueue != null)
            {
                actualPrintQueueName = printerSettings.PrintQueue.FullName;
            }

            // A missing PrintQueue and a stream without a name both give "", which counts as
            // unchanged. If the stored stream names a queue but parsing fell back to defaults, the
            // names differ and the defaults are saved again.
            return savedPrintQueueName != actualPrintQueueName;
        }

        /// <summary>
        /// Récupère le nom de l'imprimante dans le flux fournit.
        /// </summary>
        /// <param name="ms">Caractéristiques de l'imprimante.</param>
        /// <returns></returns>
        public static string GetPrintQueueNameFromStream(Stream ms)
        {
            if (ms.Length == 0)
            {
                return "";
            }

            ms.Position = 0;
            // BinaryReader closes the stream it wraps when disposed, so the caller's stream cannot
            // be read after this call. This is why HasPrintQueueChanged is the last use of
            // printerSettingsStream.
            using (var br = new BinaryReader(ms))
            {
                // A name is read only when the leading Int16 equals 1, followed by a
                // length-prefixed string. Any other marker yields "".
                if (br.ReadInt16() == 1)
                {
                    return br.ReadString();
                }
            }

            return "";
        }

        /// <summary>
        /// Enregistre les réglages d'impression et d'imprimante.
        /// </summary>
        /// <param name="printingSettings">Réglages d'impression.</param>
        /// <param name="printerSettings">Paramètre de l'imprimante.</param>
        public static void SavePrintingConfigWithPrinterSettings(PrintingSettings printingSettings, PrinterSettings printerSettings)
        {
            Stream stream = new MemoryStream();
            printerSettings.SaveTo(stream);
            SavePrintingConfigWithPrinterSettingsStream(printingSettings, stream);
        }

        /// <summary>
        /// Enregistre les réglages d'impression sans param d'imprimante.
        /// </summary>
        /// <param name="printingSettings">Réglages d'impression.</param>
        static void SavePrintingConfigWithoutPrinterSettings(PrintingSettings printingSettings)
        {
            // Saving an empty stream clears the printer setup, so the next load takes the
            // empty-stream path.
            SavePrintingConfigWithPrinterSettingsStream(printingSettings, new MemoryStream());
        }

        /// <summary>
        /// Enregistre les réglages d'impression.
        /// </summary>
        /// <param name="printingSettings">Réglages d'impression.</param>
        /// <param name="stream">Flux des réglages de l'imprimante.</param>
        static void SavePrintingConfigWithPrinterSettingsStream(PrintingSettings printingSettings, Stream stream)
        {
            var parameter = new PrintingConfigParametersBase();
            // SaveTo leaves the position at the end. Without this seek the service would receive
            // no bytes.
            stream.Seek(0, SeekOrigin.Begin);
            parameter.InStream = stream;
            parameter.Level = PVContextManager.CurrentSettingMode;
            parameter.PrintingSettings = printingSettings;

            ServiceInstanceHelper.InputPrintingService.SavePrintingConfig(parameter);
        }

        /// <summary>
        /// Ouvre la boite de dialogue et sauvegarde les paramètres d'impression.
        /// </summary>
        private void OpenDialogAndSavePrinterSettings()
        {
            // The setup is saved only when the dialog returns true. Cancelling leaves the service
            // unchanged.
            if (PrinterSettingsDialog.ShowDialog(_printerSettings))
            {
                Stream stream = new MemoryStream();
                _printerSettings.SaveTo(stream);
                SavePrintingConfigWithPrinterSettingsStream(PrintingSettings, stream);
            }
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
            // _printerSettings is the same instance returned to callers, so it becomes unusable
            // once this initializer is disposed.
            if (_printerSettings != null)
            {
                _printerSettings.Dispose();
                _printerSettings = null;
            }
        }
    }
}
