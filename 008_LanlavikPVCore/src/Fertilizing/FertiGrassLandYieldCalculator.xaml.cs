using System;
using System.Windows;

using Lanlavik;
using Lanlavik.PV.Common.Advice;
using Lanlavik.Progiciel.Windows;
using Lanlavik.ServiceModel;
using Lanlavik.PV.Common.Fertilizing;
using Lanlavik.Windows;
using Lanlavik.PV.Common.Settings;
using Lanlavik.PV.Common.Fertilizing.EffluentStock;
using Lanlavik.PV.Core.Action.InputAction;
using Lanlavik.Windows.Data.PropertyDescription;
using Lanlavik.Windows.Data;
using Lanlavik.Windows.Rights;
using Lanlavik.Data;
using Lanlavik.PV.Common.Parcels.Plot;
using System.Windows.Controls;
using Lanlavik.Windows.Controls;
using Lanlavik.Rights;
using Lanlavik.Windows.Host;

namespace Lanlavik.PV.Core.Fertilizing
{
    using Advice = Lanlavik.PV.Common.Advice.Advice;

    #region FertiGrassLandYieldCalculatorForm
    /// <summary>
    /// Contrôle du formulaire modal de calcul du rendement d'une prairie
    /// </summary>
    public partial class FertiGrassLandYieldCalculatorForm : UIForm
    {
        #region Private Methods

        /// <summary>
        /// Initialise le module
        /// </summary>
        /// <param name="advice">fiche Advice modifié</param>
        /// <param name="settings">Paramétrage du calculateur de rendement de prairie</param>
        /// <param name="fertiPlotsToUpdateRange">Range des plots à actualiser</param>
        private void InitializeModule(Advice advice, GrasslandYieldCalculatorSettings settings, PastureCalculatorRange fertiPlotsToUpdateRange)
        {
            // The form stores the module in InternalModule, and the Module property casts it back,
            // so the module must be set before anything reads Module.
            Module = new FertiGrassLandYieldCalculatorModule(advice, settings, fertiPlotsToUpdateRange);
        }

        #endregion Private Methods

        #region Public Properties

        /// <summary>
        /// module
        /// </summary>
        public FertiGrassLandYieldCalculatorModule Module
        {
            get
            {
                return (FertiGrassLandYieldCalculatorModule)InternalModule;
            }
            set
            {
                InternalModule = value;
            }
        }

        #endregion Public Properties

        #region Public Constructors

        /// <summary>
        /// Initialise une nouvelle instance de la classe <see cref="FertiGrassLandYieldCalculatorForm" />.
        /// </summary>
        /// <param name="advice">fiche Advice modifié</param>
        /// <param name="settings">Paramétrage du calculateur de rendement de prairie</param>
        /// <param name="fertiPlotsToUpdateRange">Range des plots à actualiser</param>
        public FertiGrassLandYieldCalculatorForm(Advice advice, GrasslandYieldCalculatorSettings settings, PastureCalculatorRange fertiPlotsToUpdateRange)
        {
            InitializeComponent();
            InitializeModule(advice, settings, fertiPlotsToUpdateRange);
            // The handler is attached after the module exists, because the OK click reads
            // Module.CurrentEntity.
            DialogButtonClick += FertiGrassLandYieldCalculatorForm_DialogButtonClick;

            // Focus goes to the group box rather than to an input, so no field starts in edit mode
            // when the dialog opens.
            xGroupBoxForFocus.Focus();
        }

        #endregion Public Constructors

        #region Private Methods

        /// <summary>
        /// Evénement cliquer bouton d'action pour la boite de dialogue
        /// </summary>
        /// <param name="sender">Source de l'évènement.</param>
        /// <param name="e">Les données de l'événements.</param>
        private void FertiGrassLandYieldCalculatorForm_DialogButtonClick(object sender, DialogHostButtonClickEventArgs e)
        {
            // Only OK saves; any other dialog result closes without calling the advice service.
            if (e.DialogResult == Windows.DialogResult.Ok)
            {
                if (Module.CurrentEntity != null)
                {
                    // The advice is sent alone in a collection with the full info level, and a
                    // failed result goes through CheckBusinessResult.
                    Module.CheckBusinessResult(ServiceProviderHelper<Lanlavik.PV.Core.IAdviceService>.Instance.UpdateAdvice(new AdviceCollection(Module.CurrentEntity), AdviceInfoLevel.WithAll));
                }
            }
        }

        #endregion Private Methods
    }
    #endregion FertiGrassLandYieldCalculatorForm

    #region FertiGrassLandYieldCalculatorModule

    /// <summary>Module du composant de le formulaire modal de calcul du rendement d'une prairie. </summary>
    public class FertiGrassLandYieldCalculatorModule : UIItemModule<Advice, FertiGrassLandYieldCalculator.AdviceView>
    {
        #region Public Fields

        /// <summary>
        /// Propriété WannaUpdatePastureAverageYieldProperty
        /// Création UC5.1.2
        /// </summary>
        public static readonly ViewValueProperty<FertiGrassLandYieldCalculatorModule, bool> WannaUpdatePastureAverageYieldProperty = new ViewValueProperty<FertiGrassLandYieldCalculatorModule, bool>("WannaUpdatePastureAverageYield");

        /// <summary>
        /// Bounds of the expected pasture average yield; a value outside 5 to 12 unlocks the
        /// warning message, while 5 and 12 themselves count as inside.
        /// </summary>
        private const decimal _pastureAverageYieldMax = 12m;
        private const decimal _pastureAverageYieldMin = 5m;

        #endregion Public Fields

        #region Public Constructors

        /// <summary>Initialise une nouvelle instance de la classe <see cref="FertiGrassLandYieldCalculatorModule"/> class.</summary>
        /// <param name="advice">fiche Advice modifié</param>
        /// <param name="settings">Paramétrage du calculateur de rendement de prairie</param>
        /// <param name="fertiPlotsToUpdateRange">Range des plots à actualiser</param>
        public FertiGrassLandYieldCalculatorModule(Advice advice, GrasslandYieldCalculatorSettings settings, PastureCalculatorRange fertiPlotsToUpdateRange) : base(UIModuleBaseOptions.ReadOnly)
        {
            // The module is built read-only and takes the given advice as its current entity, so
            // the form edits that same record.
            CurrentEntity = advice;
            // The checkbox starts from the calculator settings, not from the advice.
            WannaUpdatePastureAverageYield = settings.UpdateAverageYield;
            FertiPlotsToUpdateRange = fertiPlotsToUpdateRange;
        }

        #endregion Public Constructors

        #region Public Properties

        /// <summary>
        /// Renvoi si le message de confirmation ok pour la mise a jour du rendement moyen de la prairie.
        /// </summary>
        [DependOn("CurrentItem.FertiAdvice.Pasture.PastureAverageYieldValue")]
        public RightType WarningMessageOverrideRightType
        {
            get
            {
                // Values strictly below the minimum or above the maximum give Authorized, for
                // example 4.9 or 12.5; a value such as 8 gives Forbidden.
                if ((CurrentItem.FertiAdvice.Pasture.PastureAverageYieldValue < _pastureAverageYieldMin) || (CurrentItem.FertiAdvice.Pasture.PastureAverageYieldValue > _pastureAverageYieldMax))
                {
                    return RightType.Authorized;
                }
                return RightType.Forbidden;
            }
        }

        /// <summary>
        /// Récupère ou définit si l'utilisateur souhaite mettre à jour le rendement moyen de la prairie actuelle.
        /// </summary>
        public bool WannaUpdatePastureAverageYield
        {
            get
            {
                return GetValue(WannaUpdatePastureAverageYieldProperty);
            }

            set
            {
                SetValue(WannaUpdatePastureAverageYieldProperty, value);
            }
        }

        /// <summary>
        /// Récupère le range des plots à actualiser 
        /// </summary>
        public PastureCalculatorRange FertiPlotsToUpdateRange { get; }

        /// <summary>
        /// Récupère le label pour l'actualisation du rendement
        /// </summary>
        /// <returns>Message de confirmtion pour le message d'actualisation</returns>
        public string WannaUpdatePastureAverageYieldLabel
        {
            get
            {
                // A range not listed in the switch leaves the label empty, so the checkbox then
                // shows no text.
                string label = string.Empty;
                switch(FertiPlotsToUpdateRange)
                {
                    case PastureCalculatorRange.CurrentFertiPlot:
                        label = ApplicationResources.Instance.GetString("Core.Fertilizing.FertiGrassLandYieldCalculatorForm.WannaUpdateCurrentPastureAverageYieldLabel");
                        break;

                    case PastureCalculatorRange.AllAdviceFertiPlots:
                        label = ApplicationResources.Instance.GetString("Core.Fertilizing.FertiGrassLandYieldCalculatorForm.WannaUpdateAllAdvicePastureAverageYieldLabel");
                        break;
                }

                return label;
            }
        }

        #endregion Public Properties
    }

    #endregion FertiGrassLandYieldCalculatorModule
}
