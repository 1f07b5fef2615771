using System.Windows;
using System.Windows.Media;
using Lanlavik.Windows.Controls;
using System.Windows.Controls;
using Lanlavik.ServiceModel;
using Lanlavik.Windows.Data;
using Lanlavik.PV.Common.Referential;

namespace Lanlavik.PV.Core.Referential
{
    /// <summary>
    /// Interaction logic for ReferentialPublicationForm.xaml
    /// </summary>
    public partial class ReferentialPublicationForm
    {
        #region Propriétés
        /// <summary>
        /// Propriété de dépendance de la position où est affichée la fenêtre
        /// </summary>
        public static readonly DependencyProperty PositionProperty =
            DependencyProperty.Register("Position", typeof(int), typeof(ReferentialPublicationForm), new UIPropertyMetadata(0));

        /// <summary>
        /// Libellé de la dernière page (si la publication s'est bien exécutée)
        /// </summary>
        public string FinalLabel
        {
            // The label is built from the current item's referential version, so it shows the
            // number that was just published.
            get
            {
                return ApplicationResources.Instance.GetString("Core.Referential.ReferentialPublicationForm.FinalLabel"
                    , Module.CurrentItem.ReferentialVersion);
            }
        }

        /// <summary>
        /// Icone de la fenêtre de publication
        /// </summary>
        public ImageSource Icon
        {
            get { return (ImageSource)System.Windows.Application.Current.FindResource("IconePublicationReferentielValide"); }
        }

        /// <summary>
        /// Position où est affichée la fenêtre
        /// </summary>
        public int Position
        {
            // Position is a dependency property, so it can be bound and styled. It defaults to 0.
            get { return (int)GetValue(PositionProperty); }
            set { SetValue(PositionProperty, value); }
        }

        /// <summary>
        /// Message de confirmation à afficher
        /// </summary>
        public string ConfirmMessage { get; set; }

        /// <summary>
        /// Module de gestion des publications
        /// </summary>
        public ReferentialPublicationModule Module
        {
            // Module is stored in InternalModule, and the getter casts it back to
            // ReferentialPublicationModule.
            get { return (ReferentialPublicationModule)(object)InternalModule; }
            set { InternalModule = value; }
        }

        #endregion

        #region Réécriture
        /// <summary>
        /// Initialisation de UimModule
        /// </summary>
        private void InitializeModule()
        {
            this.Module = new ReferentialPublicationModule();
        }

        #endregion

        #region Constructeurs
        /// <summary>
        /// Constructeur de la fenêtre de gestion des publications
        /// </summary>
        /// <param name="dataContext">DataContext de la fenêtre de gestion des publications</param>
        public ReferentialPublicationForm(object dataContext)
        {
            // The module must exist before InitializeComponent, because the XAML bindings that
            // reach Module are set up there.
            InitializeModule();

            InitializeComponent();
            DataContext = dataContext;

            // Finished is wired after the components are built, because xWizard only exists once
            // InitializeComponent has run.
            xWizard.Finished += new System.EventHandler<WizardFinishedRoutedEventArgs>(Wizard_Finished);
        }

        #endregion

        #region évènements de la fenêtre "ReferentialPublicationForm"
        /// <summary>
        /// fermeture de la fenêtre de publication
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e">évènements liés au wizard</param>
        private void Wizard_Finished(object sender, WizardFinishedRoutedEventArgs e)
        {
            // A cancelled finish leaves the window open and the handler attached. Only a completed
            // wizard detaches the handler and closes the window, so Close runs once.
            if (e.IsCanceled == false)
            {
                xWizard.Finished -= new System.EventHandler<WizardFinishedRoutedEventArgs>(Wizard_Finished);

                this.Close();
            }
        }

        /// <summary>
        /// Méthode appelée après la valeur de la barre de progression est changée
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void ProgressBar_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            (sender as ProgressBar).UpdateLayout();
        }
        #endregion

    }
}
