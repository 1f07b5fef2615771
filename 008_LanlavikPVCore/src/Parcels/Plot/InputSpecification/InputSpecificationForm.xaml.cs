/*
 * Sets up a window for editing specifications. The constructor creates an InputSpecificationModule
 * and stores it through Module, which hands it to the base form. LoadData then asks that module to
 * load specifications. Once the window has loaded, a user from an external organisation gets view
 * rights on the navigator, and its buttons are set to Modify.
 */
using Lanlavik.PV.Common.Parcels.Plot.Specification;
using Lanlavik.PV.Common.Right;
using Lanlavik.PV.Core.UIEntityForm;
using Lanlavik.Rights;
using Lanlavik.Windows.Controls;
using Lanlavik.Windows.Rights;

namespace Lanlavik.PV.Core.Parcels.Plot.InputSpecification
{
    /// <summary>
    ///     Gestion d'un fenêtre de modification de spécification
    /// </summary>
    public partial class InputSpecificationForm
    {
        /// <summary>
        ///     Constructeur
        /// </summary>
        public InputSpecificationForm()
        {
            InitializeComponent();
            InitializeModule();
            Loaded += InputSpecificationForm_Loaded;
        }

        /// <summary>
        ///     Passage du contexte graphique à la classe de gestion
        /// </summary>
        private void InitializeModule()
        {
            this.Module = new InputSpecificationModule();
        }

        #region Gestion des accès

        /// <summary>Spécialise le module</summary>
        public new InputSpecificationModule Module
        {
            get => (InputSpecificationModule)base.InternalModule;
            // Both base slots get the same instance, and the getter reads it back from
            // InternalModule with a cast.
            set
            {
                this.InternalPVModule = value;
                base.InternalModule = value;
            }
        }

        /// <summary>
        /// Gère les droits d'administration pour le formulaire
        /// </summary>
        private void InputSpecificationForm_Loaded(object sender, System.Windows.RoutedEventArgs e)
        {
            if (FunctionManagerClientHelper.IsExternalOrganisme(FunctionManager.Instance))
            {
                Navigator.SetValue(FunctionManager.OverrideRightTypeProperty, RightType.View);
                Navigator.Buttons = NavigatorButtons.Modify;
            }
        }

        #endregion

        /// <summary>
        ///     Chargement des spécifications
        /// </summary>
        protected override bool LoadData()
        {
            // An empty filter is passed, and the detail levels are OR-combined flags, so one call
            // asks for crops, excluded crops, fertilisation ceilings, active substance
            // restrictions and crop groups together.
            return this.Module.LoadData(
                new SpecificationFilter(),
                SpecificationInfoLevel.Crop | SpecificationInfoLevel.ExcludedCrop | SpecificationInfoLevel.FertiCeiling | SpecificationInfoLevel.ActiveSubstanceRestriction | SpecificationInfoLevel.CropGroup);
        }
    }
}
