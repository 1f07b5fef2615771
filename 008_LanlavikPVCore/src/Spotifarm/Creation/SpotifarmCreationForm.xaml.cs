/*
 * Code-behind for a UIForm that builds its layout, then creates a SpotifarmCreationModule as its
 * module and exposes it through a typed Module property.
 */
using System.CodeDom.Compiler;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;
using Lanlavik.Progiciel.Windows;
using Lanlavik.Windows.Data;
using Lanlavik.Windows.Data.Internal;

namespace Lanlavik.PV.Core.Spotifarm.Creation
{
    /// <summary>
    /// Logique d'interaction pour SpotifarmCreationForm.xaml
    /// </summary>
    public partial class SpotifarmCreationForm : UIForm
    {
        private void InitializeModule()
        {
            InternalModule = UIModuleFactory.CreateModule<SpotifarmCreationModule>();
        }

        public SpotifarmCreationModule Module
        {
            get
            {
                // Casts InternalModule back to the type that InitializeModule created; this holds
                // only after the constructor has run.
                return (SpotifarmCreationModule)InternalModule;
            }
        }

        #region Constructors

        public SpotifarmCreationForm()
        {
            this.InitializeComponent();
            this.InitializeModule();
        }

        #endregion Constructors
    }
}
