using Lanlavik.ComponentModel;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.Action;
using Lanlavik.PV.Common.Fertilizing;
using Lanlavik.PV.Common.Parcels;
using Lanlavik.PV.Common.Rules;
using Lanlavik.PV.Common.Supply;
using Lanlavik.PV.Contracts;
using Lanlavik.PV.Core.Action;
using Lanlavik.PV.Core.Analysis;
using Lanlavik.PV.Core.Fertilizing.InputFerti;
using Lanlavik.PV.Core.List;
using Lanlavik.PV.Core.List.Crop;
using Lanlavik.PV.Core.Parcels.Plot;
using Lanlavik.PV.Core.Supply;
using Lanlavik.PV.Core.UIEntityForm;
using System;

namespace Lanlavik.PV.Core.Fertilizing
{
    /// <summary>
    /// Module de saisie des parcelles pour les fertilisants
    /// </summary>
    public partial class InputFertiModule : PVModule<FertiPlot, FertiPlotView>, IEnvironmentInfo, IActionModal<InputFertiModule, FertiPlot, FertiPlotView>
    {
        #region Footers

        /// <summary>
        /// Initialise les événements pour la gestion et la notification des informations liées aux lignes de pied de page d'une liste.
        /// Ces événements assurent la transmission des notifications lorsque des actions spécifiques (culture, analyse de sol, unité, fourniture, variété)
        /// sont exécutées ou mises à jour.
        /// </summary>
        private void InitListFooters()
        {
            //Crop
            InstanceFor<UINotifier<CropFooterNotifierEventArgs>>(ListFooterNotifierDescriptions.CropFooterNotifierDescription).Notified += new EventHandler<CropFooterNotifierEventArgs>(FooterNotified_Crop);
            //Sol
            InstanceFor<UINotifier<SoilAnalysisFooterNotifierEventArgs>>(AnalysisFooterNotifierDescriptions.SoilAnalysisFooterNotifierDescription).Notified += new EventHandler<SoilAnalysisFooterNotifierEventArgs>(FooterNotified_SoilAnalysis);
            //Unit
            InstanceFor<UINotifier<UnitFooterNotifierEventArgs>>(ListFooterNotifierDescriptions.UnitFooterNotifierDescription).Notified += new EventHandler<UnitFooterNotifierEventArgs>(FooterNotified_Unit);
            //Fourniture
            InstanceFor<UINotifier<SupplyFooterNotifierEventArgs>>(SupplyFooterNotifierDescriptions.SupplyFooterNotifierDescription).Notified += new EventHandler<SupplyFooterNotifierEventArgs>(InputFertiModule_Notified);
            //Varietes
            InstanceFor<UINotifier<VarietyFooterNotifierEventArgs>>(ListFooterNotifierDescriptions.VarietyFooterNotifierDescription).Notified += new EventHandler<VarietyFooterNotifierEventArgs>(InputFertiModule_Notified);
        }
        #endregion
    }
}
