using System.Windows;
using System.Windows.Documents;
using Lanlavik.Data;
using Lanlavik.PV.Common.Right;
using Lanlavik.PV.Core.List.SoilKind.InputSoilKind;
using Lanlavik.PV.Core.UIEntityForm;
using Lanlavik.Windows;
using Lanlavik.Windows.Data;

namespace Lanlavik.PV.Core.List.SoilKind
{
    /// <summary>
    /// Fiche de saisie d'un type de sol.
    /// </summary>
    public partial class InputSoilKindForm
    {
        #region Initialisation des composants

        /// <summary>
        /// Crée et attache le module qui gère la fiche.
        /// </summary>
        private void InitializeModule()
        {
            Module = new InputSoilKindModule();
        }

        #endregion

        #region Properties

        /// <summary>
        /// Module attaché à la fiche.
        /// </summary>
        public InputSoilKindModule Module
        {
            get { return (InputSoilKindModule)InternalModule; }
            set
            {
                // Both base references must point to the same module. The PV base and the generic
                // form each read their own field.
                InternalPVModule = value;
                InternalModule = value;
            }
        }


        #endregion

        #region Constructor

        /// <summary>
        /// Construit une nouvelle instance de classe.
        /// </summary>
        public InputSoilKindForm()
        {
            InitializeComponent();

            // The module is created only after InitializeComponent, so the named controls already
            // exist when it attaches to them.
            InitializeModule();

            // Data loads synchronously inside the constructor, so the form is filled before it is
            // shown, and any load error surfaces while the form is being built.
            Module.LoadData();
        }

        #endregion

    }
}
