/*
 * Shows an animated icon for one import concept. The icon is picked only once, on the first Loaded
 * event, from the ImportConcept property: a DrawingImage is fetched from the application resources
 * and assigned to both the Objet and import image elements. The "Import" storyboard is then
 * started and set to loop forever. ImportConcept must therefore be set, by XAML or binding, before
 * the control is loaded. Changing it afterwards leaves the icon as it was, because the property
 * has no change callback and the handler has already unsubscribed.
 */
using Lanlavik.PV.Common;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Animation;

namespace Lanlavik.PV.Core.Import
{
    /// <summary>
    /// Composant visuel d'intégration en fond. Comprend une animation.
    /// </summary>
    public partial class ImportImageControl : Lanlavik.Windows.UIControl
    {
        #region Constructor

        /// <inheritdoc />
        public ImportImageControl()
        {
            // Creates the named elements Objet and import and the control resources that the
            // Loaded handler looks up by key.
            InitializeComponent();
            // activation de l'animation
            Loaded += ImportImageControl_Loaded;
        }

        #endregion

        #region Properties

        /// <summary>
        /// Le concept de l'import.
        /// </summary>
        public Concept ImportConcept
        {
            get { return (Concept)GetValue(ImportConceptProperty); }
            set { this.SetValue(ImportConceptProperty, value); }
        }
        /// <summary>
        /// Registered without metadata, so there is no default value of its own and no change
        /// callback; the value is only read in the Loaded handler.
        /// </summary>
        public static readonly DependencyProperty ImportConceptProperty = DependencyProperty.Register("ImportConcept", typeof(Concept), typeof(ImportImageControl));
        #endregion
        #region Event handlers

        private void ImportImageControl_Loaded(object sender, RoutedEventArgs e)
        {
            // Several concepts share one icon: Sector, SectorPosition and SectorDetailPosition all
            // get IconeFondDeCarte. Any concept not listed, for example one added to the enum
            // later, falls through to IconeFiche.
            switch (ImportConcept)
            {
                case Concept.Exploitation:
                    // Application.FindResource throws if the key is missing. The cast throws if
                    // the resource is not a DrawingImage, so every key used here must name a
                    // DrawingImage.
                    Objet.Source = (DrawingImage)Application.Current.FindResource("IconeExploitation");
                    import.Source = Objet.Source;
                    break;
                case Concept.Sector:
                case Concept.SectorPosition:
                case Concept.SectorDetailPosition:
                    Objet.Source = (DrawingImage)Application.Current.FindResource("IconeFondDeCarte");
                    import.Source = Objet.Source;
                    break;
                case Concept.EmployeeType:
                    Objet.Source = (DrawingImage)Application.Current.FindResource("IconeMainDOeuvre");
                    import.Source = Objet.Source;
                    break;
                case Concept.ProductionUnit:
                    Objet.Source = (DrawingImage)Application.Current.FindResource("IconeIlot");
                    import.Source = Objet.Source;
                    break;
                case Concept.Field:
                    Objet.Source = (DrawingImage)Application.Current.FindResource("IconeParcellePrincipale");
                    import.Source = Objet.Source;
                    break;
                case Concept.PPhyto:
                    Objet.Source = (DrawingImage)Application.Current.FindResource("IconePhyto");
                    import.Source = Objet.Source;
                    break;
                case Concept.IntervEntry:
                    Objet.Source = (DrawingImage)Application.Current.FindResource("IconeSaisieIntervention");
                    import.Source = Objet.Source;
                    break;
                case Concept.OtherVector:
                    Objet.Source = (DrawingImage)Application.Current.FindResource("IconeVecteursAutres");
                    import.Source = Objet.Source;
                    break;
                case Concept.LabResult:
                    Objet.Source = (DrawingImage)Application.Current.FindResource("IconeAnalyse");
                    import.Source = Objet.Source;
                    break;
                case Concept.CadastreParcel:
                    Objet.Source = (DrawingImage)Application.Current.FindResource("IconeCadastre");
                    import.Source = Objet.Source;
                    break;
                default:
                    // Fallback icon for every concept without its own case.
                    Objet.Source = (DrawingImage)Application.Current.FindResource("IconeFiche");
                    import.Source = Objet.Source;
                    break;
            }
            // Resolved from this control's resources upward, so the key Import must be reachable
            // here and hold a Storyboard for Begin to work.
            Storyboard rotateStoryboard = FindResource("Import") as Storyboard;
            // Forever replaces whatever repeat behavior the resource declares, so the rotation
            // never stops while the control lives.
            rotateStoryboard.RepeatBehavior = RepeatBehavior.Forever;
            rotateStoryboard.Begin();
            // Unsubscribing means a later reload, such as re-adding the control to the visual
            // tree, neither re-picks the icon nor restarts the storyboard.
            Loaded -= ImportImageControl_Loaded;
        }

        #endregion
    }
}
