using System.Windows;

namespace Lanlavik.PV.Core.Map.Converter
{
    /// <summary>
    /// Permet de créer un binding sur le comportement d'un composant.
    /// </summary>
    public class BindingProxy : Freezable
    {
        /// <summary>
        /// Propriété de dépendance.
        /// </summary>
        public static readonly DependencyProperty DataProperty =
            DependencyProperty.Register("Data", typeof(object), typeof(BindingProxy), new FrameworkPropertyMetadata(null));

        /// <summary>
        /// Crée une nouvelle instance du même type que l'instance de l'objet actuel.
        /// </summary>
        /// <returns>Nouvelle instance de l'objet <see cref="BindingProxy"/>.</returns>
        protected override Freezable CreateInstanceCore()
        {
            // Freezable requires this override; cloning creates a fresh proxy.
            return new BindingProxy();
        }

        /// <summary>
        /// Méthodes permettant de récupérer ou d'affecter les données du plugin.
        /// </summary>
        public object Data
        {
            // Data is a dependency property so a binding can be set on a proxy placed in
            // resources, where the visual tree's data context is not inherited directly.
            get => this.GetValue(DataProperty);
            set => this.SetValue(DataProperty, value);
        }
    }
}
