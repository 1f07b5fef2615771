using Lanlavik.PV.Common.Parcels.CadastralPlot;
using Lanlavik.PV.Core.BusinessFilter;
using Lanlavik.PV.Common.List.Unit;

namespace Lanlavik.PV.Core.Parcels.CadastralPlot
{
	public partial class InputGroupedCadastralPlotForm : Lanlavik.Progiciel.Windows.UIForm
	{
        /// <summary>
        /// Méthode interne d'initialisation du module associé à cette fenêtre
        /// Faire un appel à cette méthode permet de garantir que la module est bien castable vers la bonne classe
        /// </summary>
        private void InitializeModule()
        {
            // Must run before anything reads Module, because the Module getter casts the stored
            // module to InputCadastralPlotModule.
            Module = new InputCadastralPlotModule();
        }

        #region Propriétés publiques

        /// <summary>
        /// Module de gestion de cette fenêtre
        /// </summary>
        public new InputCadastralPlotModule Module
        {
            get
            {
                // Throws InvalidCastException if InternalModule was set to another module type
                // through the base class.
                return (InputCadastralPlotModule)InternalModule;
            }
            set
            {
                InternalModule = value;
            }
        }
        #endregion
        public InputGroupedCadastralPlotForm(CadastralPlotCollection cadastralPlots, IBusinessFilterModule filterModule, LookupUnit plotUnit)
		{
			this.InitializeComponent();
            InitializeModule();
            // Opens the window on the first tab.
            Module.CurrentTabControlIndex = 0;
            // The title is built from the caller's plots and the symbol of the plot unit, before
            // the plots are copied.
            this.Title = CadastralPlotRule.GetInputGroupedCadastralPlotTitle(cadastralPlots, plotUnit.Symbol);
            // The detail control gets the module before grouped input starts, so it can follow the
            // state that InitializeGroupedInput sets.
            xInputGroupedCadastralPlotDetails.Module = Module;
            // The filter module is set before InitializeGroupedInput in case that call reads it.
            Module.BusinessFilterModule = filterModule;
            // The module edits a deep copy, so the caller's collection is not changed while the
            // window is open.
            Module.InitializeGroupedInput(Data.CloneableManager.DeepCopy(cadastralPlots));
        }
	}
}
