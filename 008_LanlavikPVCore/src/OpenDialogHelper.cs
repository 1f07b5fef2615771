using System.Windows.Forms;

namespace Lanlavik.PV.Core
{
    /// <summary>
    /// Builds the file choice dialogs of the screens: one or several files, the filter of the files offered, the folder it
    /// opens on, and for the full form its title, default extension and file name.
    /// </summary>
    public static class OpenDialogHelper
    {
        /// <summary>
        /// A dialog choosing one or several files among those of the filter, opening on the given folder (or file). A
        /// filter without its "|" is taken as the extension of the files offered (CSV gives CSV|*.CSV).
        /// </summary>
        public static OpenFileDialog GetOpenFileDialog(bool multiselect, string filter, string initialDirectory)
        {
            return GetOpenFileDialog(null, multiselect, null, filter, initialDirectory, null);
        }

        /// <summary>
        /// A dialog of that title choosing one or several files among those of the filter, with the default extension
        /// added to a name typed without one, opening on the given folder with the given file name.
        /// </summary>
        public static OpenFileDialog GetOpenFileDialog(string title, bool multiselect, string defaultExtension, string filter, string initialDirectory, string fileName)
        {
            var dialog = new OpenFileDialog
            {
                Multiselect = multiselect,
                CheckFileExists = true,
                CheckPathExists = true
            };
            if (!string.IsNullOrEmpty(title))
            {
                dialog.Title = title;
            }
            if (!string.IsNullOrEmpty(defaultExtension))
            {
                dialog.DefaultExt = defaultExtension;
                dialog.AddExtension = true;
            }
            if (!string.IsNullOrWhiteSpace(filter))
            {
                dialog.Filter = filter.Contains('|') ? filter : filter.Trim() + "|*." + filter.Trim();
            }
            if (!string.IsNullOrEmpty(initialDirectory))
            {
                dialog.InitialDirectory = initialDirectory;
            }
            if (!string.IsNullOrEmpty(fileName))
            {
                dialog.FileName = fileName;
            }
            return dialog;
        }

        /// <summary>
        /// Lets the user choose a folder, opening on the given one; gives the folder chosen, or the given one when the
        /// dialog is closed without a choice.
        /// </summary>
        public static string OpenDirectoryDialog(string initialDirectory)
        {
            using (var dialog = new FolderBrowserDialog())
            {
                if (!string.IsNullOrEmpty(initialDirectory))
                {
                    dialog.SelectedPath = initialDirectory;
                }
                return dialog.ShowDialog() == DialogResult.OK ? dialog.SelectedPath : initialDirectory;
            }
        }
    }
}
