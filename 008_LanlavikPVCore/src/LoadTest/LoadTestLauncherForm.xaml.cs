using Lanlavik.PV.Common;
using Lanlavik.PV.Common.Control;
using Lanlavik.PV.Common.Lookup;
using Lanlavik.PV.Core.Mobility;
using Lanlavik.Windows.Data;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlTypes;
using System.Linq;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;

namespace Lanlavik.PV.Core.LoadTest
{
    /// <summary>
    /// Représente l'écran de lancement des tests de charge
    /// </summary>
    public partial class LoadTestLauncherForm
    {
        private void InitializeModule()
        {
            Module = new LoadTestLauncherModule();
        }

        /// <summary>
        /// Module lié à la vue
        /// </summary>
        public LoadTestLauncherModule Module
        {
            get { return (LoadTestLauncherModule)InternalModule; }
            set { InternalModule = value; }
        }

        /// <summary>
        /// Constructeur.
        /// </summary>
        public LoadTestLauncherForm()
        {
            this.InitializeComponent();

            // The module must exist before the handlers and the class list below read Module.
            this.InitializeModule();

            this.xExecuteButton.Click += this.ExecuteButton_Click;
            this.xTestClassComboBox.SelectionChanged += this.TestClassComboBox_SelectionChanged;
            this.xTestMethodComboBox.SelectionChanged += this.TestMethodComboBox_SelectionChanged;
            // Class names shown here are matched back to types by Name alone, so two test classes
            // sharing a simple name would resolve to the first one.
            this.xTestClassComboBox.SetItems(Module.TestClassTypes.Select(item => item.Name));
        }


        /// <summary>
        /// Met à jour les méthodes de test selon la classe sélectionnée
        /// </summary>
        /// <param name="sender">Source de l'évènement</param>
        /// <param name="e">Evènement</param>
        private void TestClassComboBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Changing the class clears both the method list and the parameter text, so values
            // from the previous class never carry over.
            this.xTestMethodComboBox.Items.Clear();
            Module.ShowUnitTestParameters(null, null);
            if (this.xTestClassComboBox.SelectedItem != null)
            {
                // Methods are looked up by the selected class name, taken from the combo item
                // text.
                var list = Module.GetTestClassMethodes(new List<string> { this.xTestClassComboBox.SelectedItem.ToString() });
                this.xTestMethodComboBox.SetItems(list.Select(item => item.Name));
            }
        }

        /// <summary>
        /// Affiche les paramètres de la méthode de test sélectionnée
        /// </summary>
        /// <param name="sender">Source de l'évènement</param>
        /// <param name="e">Evènement</param>
        private void TestMethodComboBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Clearing the method list can raise this event with no selection. That case is
            // ignored, and the parameters already cleared by the class handler stay empty.
            if (this.xTestMethodComboBox.SelectedItem != null)
            {
                Module.ShowUnitTestParameters(this.xTestClassComboBox.SelectedItem.ToString(), this.xTestMethodComboBox.SelectedItem.ToString());
            }
        }

        /// <summary>
        /// Execute les tests de charges
        /// </summary>
        /// <param name="sender">Source de l'évènement</param>
        /// <param name="e">Evènement</param>
        private void ExecuteButton_Click(object sender, RoutedEventArgs e)
        {
            if (this.xTestClassComboBox.SelectedItem != null && this.xTestMethodComboBox.SelectedItem != null)
            {
                // The test waits at a shared rendezvous point before running, so several clients
                // can start together.
                TestSync.WaitForOtherClientsWithForce("unittest_rdv");
                Module.Execute(this.xTestClassComboBox.SelectedItem.ToString(), this.xTestMethodComboBox.SelectedItem.ToString());
            }
            else
                MessageBox.Show( "Champs manquants" );
        }
    }
}
