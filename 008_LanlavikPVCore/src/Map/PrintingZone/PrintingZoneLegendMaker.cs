using System;
using System.Linq;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.Map;
using Lanlavik.PV.Common.Map.PrintingZone;
using Lanlavik.PV.Common.Right;
using Lanlavik.PV.Common.Third;
using Lanlavik.PV.Common.Third.Farm;
using Lanlavik.PV.Core.Map.PrintingZone.InputPrintingZone;
using Lanlavik.PV.Core.Map.Representation.Legend;
using Lanlavik.PV.Core.Map.Representation.Legend.PrintingZone;
using Lanlavik.PV.Core.Third.Farm;
using Lanlavik.Data;
using Lanlavik.Rights;
using Lanlavik.Windows.Data;
using Lanlavik.Windows.Rights;

namespace Lanlavik.PV.Core.Map.PrintingZone
{
	/// <summary>
	/// Classe de création de la légende des zones d'impression.
	/// </summary>
	internal class PrintingZoneLegendMaker
	{
		#region Champs

        /// <summary>
        /// Le module de la liste des périmètres d'impression.
        /// </summary>
	    private readonly InputPrintingZoneModule _module;

		#endregion
		#region Propriétés

        /// <summary>
        /// Obtient le thème courant.
        /// </summary>
        private Theme Theme
        {
            // Read on every access, so a theme change on the module is seen by the next MakeLegend
            // call.
            get { return this._module.CurrentTheme.Theme; }
        }

        /// <summary>
        /// Obtient les zones d'impression actuelles.
        /// </summary>
        private ListView<PrintingZoneView> CurrentPrintingZones
        {
            // Live list of the module's current items; the farm lookup and the legend lines both
            // read it, so they work on the same zones only if it does not change in between.
            get { return this._module.CurrentItems; }
        }

        /// <summary>
        /// Obtient le résultat de la création de la légende des zones d'impression.
        /// </summary>
        public PrintingZoneLegendMakerResult Result { get; private set; }

		#endregion
		#region Constructeurs

        /// <summary>
        /// Initialise une nouvelle instance de la classe.
        /// </summary>
        /// <param name="module">Le module des zones d'impression</param>
        public PrintingZoneLegendMaker(InputPrintingZoneModule module)
        {
            // The result starts read-only with an empty BusinessResult; only MakeFarmLegend can
            // raise the aspect right, and for any theme other than Farm the result keeps these
            // defaults and Items stays null.
            this._module = module;
            this.Result = new PrintingZoneLegendMakerResult();
            this.Result.AspectRightType = RightType.ReadOnly;
            this.Result.BusinessResult = new BusinessResult();
        }

		#endregion
		#region Méthodes

        /// <summary>
        /// Méthode effectuant la création de la légende des zones d'impression.
        /// </summary>
        public void MakeLegend()
        {
		    // S'il s'agit d'un thème par exploitation.
            if (Theme == Theme.Farm)
			{
				// On calcule la légende pour un thème par exploitation.
				this.MakeFarmLegend();
			}
        }

		#endregion
		#region Méthodes privées

        /// <summary>
        /// Méthode de calcul de la légende d'un thème par exploitation.
        /// </summary>
        private void MakeFarmLegend()
        {
            // On récupère les exploitations associées aux périmètres d'impression.
            var farmResult = this._module.InstanceFor<LookupFarmDataProvider>(LookupFarmDataProvider.Description).GetEntities(new LookupFarmFilter(
                this.CurrentPrintingZones.Select(item => item.FarmId)
            ));
            // On ajoute le résultat.
            this._module.CheckBusinessResult(farmResult);

            // On calcule les lignes de la légende.
            this.Result.Items = new FarmPrintingZoneLegendMaker
            {
                DefaultAspectId = this.GetDefaultAspectId() ,
                Farms = farmResult.Value.ToDictionary(item => item.Id),
                Inputs = this.CurrentPrintingZones
            }.GetItemLegends();

            // Le libellé de la légende
            this.Result.LegendHeader = ApplicationResources.Instance.GetString("Core.Parcels.Plot.InputPlotForm.Farm");

            // On évalue les droits de l'utilisateur sur les représentations.
            if (FunctionManager.Instance.GetFunction("20").RightType == RightType.Write &&
                FunctionManagerClientHelper.IsRightTypeCreation(FunctionManager.Instance, "20"))
            {
                // Write is granted only when function "20" has Write and also allows creation;
                // failing either check leaves ReadOnly.
                this.Result.AspectRightType = RightType.Write;
            }
        }

        /// <summary>
        /// Méthode de récupération de l'identifiant d'aspect par défaut du thème par variables.
        /// </summary>
        /// <returns>L'identifiant d'aspect par défaut.</returns>
        private Guid GetDefaultAspectId()
        {
            // The default aspect is looked up from the sheet's theme-variable id, so it follows
            // the current sheet settings, not the zones.
            return this._module.AspectDataProvider.GetDefaultAspect(this._module.MapCategorySheetView.MapSheetSettings.ThemeVariableId);
        }

	    #endregion
	}
}
