/*
 * Code-behind for a wizard window that shows update progress. It exposes Position and ConceptName
 * as dependency properties for bindings, and closes itself once its wizard finishes without being
 * canceled.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using Lanlavik.Progiciel.Windows;

namespace Lanlavik.PV.Core.Referential
{
    /// <summary>
    /// Logique d'interaction pour ReferentialUpdateForm.xaml
    /// </summary>
    public partial class ReferentialUpdateForm
    {
        #region Fields

        /// <summary>
        /// Position starts at 0 and ConceptName at an empty string.
        /// </summary>
        public static readonly DependencyProperty PositionProperty = DependencyProperty.Register("Position", typeof(int), typeof(ReferentialUpdateForm), new UIPropertyMetadata(0));
        public static readonly DependencyProperty ConceptNameProperty = DependencyProperty.Register("ConceptName", typeof(string), typeof(ReferentialUpdateForm), new PropertyMetadata(string.Empty));
        #endregion Fields

        #region Accessors

        public int Position
        {
            get { return (int)GetValue(ReferentialUpdateForm.PositionProperty); }
            set { SetValue(ReferentialUpdateForm.PositionProperty, value); }
        }

        public string ConceptName
        {
            get { return (string)GetValue(ReferentialUpdateForm.ConceptNameProperty); }
            set { SetValue(ReferentialUpdateForm.ConceptNameProperty, value); }
        }
        #endregion Accessors

        #region Constructors
        public ReferentialUpdateForm()
            : base()
        {
            InitializeComponent();
            this.xWizard.Finished += new EventHandler<Lanlavik.Windows.Controls.WizardFinishedRoutedEventArgs>(Wizard_Finished);
        }



        #endregion Constructors

        #region Gestionnaires d'événements
        /// <summary>
        /// Forces a layout pass on each value change so the bar redraws at once.
        /// </summary>
        private void ProgressBar_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            ((ProgressBar)sender).UpdateLayout();
        }

        private void Wizard_Finished(object sender, Lanlavik.Windows.Controls.WizardFinishedRoutedEventArgs e)
        {
            // A canceled finish leaves the window open.
            if (!e.IsCanceled)
            {
                // The handler detaches itself before closing, so it cannot run again.
                this.xWizard.Finished -= new EventHandler<Lanlavik.Windows.Controls.WizardFinishedRoutedEventArgs>(this.Wizard_Finished);
                this.Close();
            }
        }
        #endregion Gestionnaires d'événements
    }
}
