/*
 * Hosts the map preferences form: once the XAML components exist, it builds an
 * InputMapSettingsModule, stores it as the form's internal module and loads its data.
 */
using Lanlavik.PV.Common.Settings;
using Lanlavik.PV.Common.Map.Config.SRS;

using Lanlavik.PV.Common.List.Unit;
using Lanlavik.PV.Common.Lookup;
using Lanlavik.PV.Core.Map.Config.SRS;
using Lanlavik.PV.Core.Settings.InputMapSettings;
using Lanlavik.PV.Core.List.Unit;
using Lanlavik.PV.Common.Right;
using Lanlavik.Windows.Rights;
using Lanlavik.PV.Common;
using Lanlavik.ServiceModel;
using Lanlavik.ComponentModel;
using Lanlavik.Windows.Lookups;
using Lanlavik.Data;
using Lanlavik.Windows.Data.PropertyDescription;
using System.Windows.Controls;
using Lanlavik.Windows.Controls;

namespace Lanlavik.PV.Core.Settings
{
    /// <summary>
    /// Formulaire de saisie des préférences d'affichage de la carte.
    /// </summary>
    public partial class InputMapSettingsForm : Lanlavik.Progiciel.Windows.UIForm
    {
        #region Constructeur
        public InputMapSettingsForm()
        {
            // InitializeComponent creates the XAML controls before the module is attached to the
            // form.
            InitializeComponent();
            InitializeModule();
        }
        #endregion

        #region Propriétés
        public InputMapSettingsModule Module
        {
            // Typed view of InternalModule; the getter's explicit cast throws if a module of
            // another type was assigned.
            get { return (InputMapSettingsModule)InternalModule; }
            set { InternalModule = value; }
        }

        #endregion

        #region Methode privées
        private void InitializeModule()
        {
            // LoadData runs again here after the module's constructor, replacing CurrentEntity
            // with a fresh read from the settings service.
            this.Module = new InputMapSettingsModule();
            this.Module.LoadData();
        }
        #endregion

    }

}
