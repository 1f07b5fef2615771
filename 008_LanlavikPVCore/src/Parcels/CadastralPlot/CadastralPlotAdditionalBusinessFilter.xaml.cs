using Lanlavik.Windows;
using Lanlavik.Windows.Data;
using Lanlavik.PV.Core.BusinessFilter;
#if !IAGRI4NET
using System.Windows.Ink;
using System.Windows.Data;
using System.Windows.Controls;
using System.Windows;
#endif

namespace Lanlavik.PV.Core.Parcels.CadastralPlot
{
    public partial class CadastralPlotAdditionalBusinessFilter : UIControl
    {
        /// <summary>
        /// Constructeur.
        /// </summary>
        public CadastralPlotAdditionalBusinessFilter()
        {
            InitializeComponent();
            this.Loaded += new System.Windows.RoutedEventHandler(CadastralPlotAdditionalBusinessFilter_Loaded);
            this.Unloaded += new System.Windows.RoutedEventHandler(CadastralPlotAdditionalBusinessFilter_Unloaded);
        }

        /// <summary>
        /// Méthode lancée à l'initialisation du composant.
        /// </summary>
        private void CadastralPlotAdditionalBusinessFilter_Loaded(object sender, System.Windows.RoutedEventArgs e)
        {
            // Binding du contrôle de filtrage géographique sur la propriété Area du filtre
            DataLinkOperations.SetBinding(xAreaFilter, FrameworkElement.DataContextProperty, new DataLink("CurrentItem.Area"));
        }

        /// <summary>
        /// Méthode lancée à la fermeture du composant.
        /// </summary>
        private void CadastralPlotAdditionalBusinessFilter_Unloaded(object sender, System.Windows.RoutedEventArgs e)
        {
            // Suppression du binding
            DataLinkOperations.ClearBinding(xAreaFilter, FrameworkElement.DataContextProperty);
        }
    }
}
