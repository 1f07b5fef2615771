namespace Lanlavik.PV.Core.Parcels.Islet
{
    #region Using clauses
    
    using System.Windows;
    
    using Lanlavik.Windows.Data;
    
    #endregion
    
    /// <summary>
    /// Interaction logic for AdditionalIsletFilter.xaml
    /// </summary>
    public partial class AdditionalIsletFilter
    {
        #region Cycle de vie
        
        /// <summary>
        /// Initializes a new instance of the <see cref="AdditionalIsletFilter"/> class.
        /// </summary>
        public AdditionalIsletFilter()
        {
            this.InitializeComponent();
            this.Loaded += this.AdditionalIsletFilter_Loaded;
            this.Unloaded += this.AdditionalIsletFilter_Unloaded;
        }
        #endregion

        #region Gestion des évènements


        /// <summary>
        /// Gère le Loaded du filtre additionnel d'ilot
        /// </summary>
        /// <param name="sender">Source de l'évènement</param>
        /// <param name="e">Evènement complémentaires</param>
        private void AdditionalIsletFilter_Loaded(object sender, RoutedEventArgs e)
        {
            // The area filter's data context is bound to CurrentItem.Area of the inherited data
            // context on every load and cleared on unload, so the filter never keeps a link to a
            // module that is gone.
            this.xAreaFilter.SetBinding(FrameworkElement.DataContextProperty, new DataLink("CurrentItem.Area"));
        }

        /// <summary>
        /// Gère le Unloaded du filtre additionnel d'ilot
        /// </summary>
        /// <param name="sender">Source de l'évènement</param>
        /// <param name="e">Evènement complémentaires</param>
        private void AdditionalIsletFilter_Unloaded(object sender, RoutedEventArgs e)
        {
            this.xAreaFilter.ClearBinding(FrameworkElement.DataContextProperty);
        }
        #endregion
    }
}
