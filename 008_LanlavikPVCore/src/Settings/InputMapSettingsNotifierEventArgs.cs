using Lanlavik.PV.Common;
using Lanlavik.PV.Common.Settings;

namespace Lanlavik.PV.Core.Settings
{
    /// <summary>
    /// Classe contenant des informations sur les preferences carte a propager lors du changement de celles-ci par l'utilisateur.
    /// </summary>
    public sealed class InputMapSettingsNotifierEventArgs : SettingsNotifierEventArgs<MapSettings>
    {
        #region Constructeur
        /// <summary>
        /// Initialise une nouvelle instance de la classe <see cref="InputMapSettingsNotifierEventArgs"/>.
        /// </summary>
        public InputMapSettingsNotifierEventArgs()
        {
        }
        #endregion
    }
}
