/*
 * Five routed commands for printing screens: configuration, preview, cancel, print and PDF export.
 * Each is created once in the static constructor and exposed through a read-only static property,
 * so every binding receives the same instance. The class itself cannot be instantiated.
 */
using System.Windows.Input;

namespace Lanlavik.PV.Core.Printing
{
    public class PrintingCommands
    {
        #region Fields
        private static RoutedCommand _configurationCommand;
        private static RoutedCommand _previewCommand;
        private static RoutedCommand _cancelCommand;
        private static RoutedCommand _printCommand;
        private static RoutedCommand _exportToPdfCommand;
        #endregion Fields

        #region Constructors
        /// <summary>
        /// Runs before any property is first read, so the getters never return null; each command
        /// is named and owned by this type.
        /// </summary>
        static PrintingCommands()
        {
            _configurationCommand = new RoutedCommand("ConfigurationCommand", typeof(PrintingCommands));
            _previewCommand = new RoutedCommand("PreviewCommand", typeof(PrintingCommands));
            _cancelCommand = new RoutedCommand("CancelCommand", typeof(PrintingCommands));
            _printCommand = new RoutedCommand("PrintCommand", typeof(PrintingCommands));
            _exportToPdfCommand = new RoutedCommand("ExportToPdfCommand", typeof(PrintingCommands));
        }
        /// <summary>
        /// Private constructor leaves the class as a static holder of commands only.
        /// </summary>
        private PrintingCommands() { }
        #endregion Constructors

        #region Properties
        public static RoutedCommand ConfigurationCommand
        {
            get { return _configurationCommand; }
        }
        public static RoutedCommand PreviewCommand
        {
            get { return _previewCommand; }
        }
        public static RoutedCommand CancelCommand
        {
            get { return _cancelCommand; }
        }
        public static RoutedCommand PrintCommand
        {
            get { return _printCommand; }
        }
        public static RoutedCommand ExportToPdfCommand
        {
            get { return _exportToPdfCommand; }
        }
        #endregion Properties
    }
}
