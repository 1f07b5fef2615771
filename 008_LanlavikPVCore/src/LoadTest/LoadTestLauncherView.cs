using Lanlavik.Windows.Data;

namespace Lanlavik.PV.Core.LoadTest
{
    /// <summary>
    /// Représente la vue de l'écran de lancement des tests de charge
    /// </summary>
    public class LoadTestLauncherView
    {
        /// <summary>
        /// Constructeur
        /// </summary>
        public LoadTestLauncherView()
        {
        }
    }
}
