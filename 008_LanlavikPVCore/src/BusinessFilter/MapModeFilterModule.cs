using Lanlavik.Data;
using Lanlavik.PV.Core.Analysis.SoilAnalysis;
using Lanlavik.PV.Core.Contracts;
using Lanlavik.PV.Core.Fertilizing;
using Lanlavik.PV.Core.Map.Spreading.Filter;
using Lanlavik.PV.Core.Parcels.CadastralPlot;
using Lanlavik.PV.Core.Parcels.Islet;
using Lanlavik.PV.Core.Parcels.Plot;
using Lanlavik.PV.Core.Settings;
using Lanlavik.PV.Core.UIEntityForm;
using Lanlavik.PV.Common.Map;
using Lanlavik.Windows.Data;
using Lanlavik.Windows.Input;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Lanlavik.PV.Core.BusinessFilter
{
    /// <summary>
    /// Filter module for all items of the MAP.
    /// </summary>
    public class MapModeFilterModule : UICustomModule<DummyFilterEntity>, IBusinessFilterModule
    {
        /// <summary>
        /// Returns or configures a reference to the InputDefaultFilterSettingsModule
        /// </summary>
        public InputDefaultFilterSettingsModule DefaultFilterSettingsModule
        {
            get; set;
        }


        /// <summary>
        /// Retourne les erreurs
        /// </summary>
        public HashSet<SheetBusinessKindKind> InErrors
        {
            get; set;
        }


        /// <summary>
        /// Module hôte.
        /// </summary>
        public IPVModule HostModule
        {
            get; set;
        }

        /// <summary>
        /// Créé une instance de la classe <see cref="MapModeFilterModule"/>.
        /// </summary>
        /// <param name="hostModule">Le module hôte.</param>
        public MapModeFilterModule( IPVModule hostModule ) : base()
        {
            HostModule = hostModule;
            InErrors = new HashSet<SheetBusinessKindKind>();
            // The handler is attached once here and never detached, so the manager keeps this
            // module alive for as long as the manager itself lives.
            Manager.PreviewCommandExecuted += Manager_PreviewCommandExecuted;

            // When the host is itself a plot input module, its own filter is reused so both share
            // one filter state. If that filter is not a PlotBusinessFilterModule, the "as" cast
            // yields null and GetFilterModules skips it. The islet, cadastral plot, spreading unit
            // and fertilisation filters below follow the same rule.
            PlotFilterModule = hostModule is InputPlotModule ? hostModule.BusinessFilterModule as PlotBusinessFilterModule
            : new PlotBusinessFilterModule( hostModule.DefaultFilterModule )
            {
                HostModule = hostModule
            };

            IsletFilterModule = hostModule is InputIsletModule ? hostModule.BusinessFilterModule as IsletBusinessFilterModule
                :
                new IsletBusinessFilterModule( hostModule.DefaultFilterModule )
                {
                    HostModule = hostModule
                };
            // The ALRARIX islet filter is always a separate instance, even when the host is an islet
            // input module, so its state is never shared with IsletFilterModule.
            ALRARIXIsletFilterModule = new IsletBusinessFilterModule( hostModule.DefaultFilterModule )
            {
                HostModule = hostModule,
                IsALRARIXFilter = true
            };

            CadastralPlotFilterModule = hostModule is InputCadastralPlotModule ? hostModule.BusinessFilterModule as CadastralPlotBusinessFilterModule
               :
               new CadastralPlotBusinessFilterModule( hostModule.DefaultFilterModule )
               {
                   HostModule = hostModule
               };

            // These excluded-area filters take the host through their constructor rather than
            // through the HostModule property.
            ExcludedAreaFilterModule = new ExcludedAreaBusinessFilterModule( hostModule.DefaultFilterModule, hostModule );

            SIEFilterModule = new Map.SIE.SIEBusinessFilterModule( hostModule.DefaultFilterModule )
            {
                HostModule = hostModule
            };

            ExclusionZoneBusinessFilterModule = new ExclusionZoneBusinessFilterModule( hostModule.DefaultFilterModule )
            {
                HostModule = hostModule
            };

            SoilAnalysisFilterModule = new SoilAnalysisBusinessFilterModule( hostModule.DefaultFilterModule )
            {
                HostModule = hostModule
            };

            SpreadingUnitFilterModule = hostModule is Map.Spreading.InputSpreadingUnitModule ? hostModule.
                BusinessFilterModule as Map.Spreading.Filter.SpreadingUnitBusinessFilterModule
                :
                new SpreadingUnitBusinessFilterModule( hostModule.DefaultFilterModule )
                {
                    HostModule = hostModule
                };

            ExcludedSPAreaFilterModule = new ExcludedSPAreaBusinessFilterModule( hostModule.DefaultFilterModule, hostModule );
            ExclusionSPZoneBusinessFilterModule = new ExclusionSPZoneBusinessFilterModule( hostModule.DefaultFilterModule )
            {
                HostModule = hostModule
            };

            // The HostModule property is set after construction; the effect is the same as the
            // object initialisers used above.
            ExcludedZntArea = new Map.Znt.Filter.ExcludedZntAreaBusinessFilterModule( hostModule.DefaultFilterModule );
            ExcludedZntArea.HostModule = hostModule;

            ExclusionZntZone = new Map.Znt.Filter.ExclusionZntZoneBusinessFilterModule( hostModule.DefaultFilterModule );
            ExclusionZntZone.HostModule = hostModule;

            FertiPlotFilterModule = hostModule is InputFertiModule ? hostModule.
                BusinessFilterModule as FertiPlotBusinessFilterModule
                :
                new FertiPlotBusinessFilterModule( hostModule.DefaultFilterModule )
                {
                    HostModule = hostModule
                };
        }

        /// <summary>
        /// Retourne le filtre pour les parcelles.
        /// </summary>
        public PlotBusinessFilterModule PlotFilterModule
        {
            get; private set;
        }

        /// <summary>
        /// Retourne le filtre pour les îlots.
        /// </summary>
        public IsletBusinessFilterModule IsletFilterModule
        {
            get; private set;
        }

        /// <summary>
        /// Retourne le filtre ALRARIX pour les îlots avec saisie du numéro d'îlot.
        /// </summary>
        public IsletBusinessFilterModule ALRARIXIsletFilterModule
        {
            get; private set;
        }

        public SoilAnalysisBusinessFilterModule SoilAnalysisFilterModule
        {
            get; private set;
        }

        /// <summary>
        /// Retourne le filtre pour les plans cadastraux.
        /// </summary>
        public CadastralPlotBusinessFilterModule CadastralPlotFilterModule
        {
            get; private set;
        }

        /// <summary>
        /// Retourne le filtre pour les exclusions parcelles.
        /// </summary>
        public ExcludedAreaBusinessFilterModule ExcludedAreaFilterModule
        {
            get; private set;
        }

        /// <summary>
        /// Retourne le filtre pour les zone d'exclusion sur parcelle.
        /// </summary>
        public ExclusionZoneBusinessFilterModule ExclusionZoneBusinessFilterModule
        {
            get; private set;
        }

        /// <summary>
        /// Retourne le filtre pour les SIE.
        /// </summary>
        public Map.SIE.SIEBusinessFilterModule SIEFilterModule
        {
            get; private set;
        }

        /// <summary>
        /// Retourne le filtre pour les unités d'épandage.
        /// </summary>
        public SpreadingUnitBusinessFilterModule SpreadingUnitFilterModule
        {
            get; private set;
        }

        /// <summary>
        /// Retourne le filtre pour les exclusions sites.
        /// </summary>
        public ExcludedSPAreaBusinessFilterModule ExcludedSPAreaFilterModule
        {
            get; private set;
        }

        /// <summary>
        /// Retourne le filtre pour les zones d'exclusion sur unité d'épandage.
        /// </summary>
        public ExclusionSPZoneBusinessFilterModule ExclusionSPZoneBusinessFilterModule
        {
            get; private set;
        }

        /// <summary>
        /// Retourne le filtre pour les excluion d'îlot Znt.
        /// </summary>
        public Map.Znt.Filter.ExcludedZntAreaBusinessFilterModule ExcludedZntArea
        {
            get; private set;
        }

        /// <summary>
        /// Retourne le filtre pour les zone d'exclusion d'îlot Znt.
        /// </summary>
        public Map.Znt.Filter.ExclusionZntZoneBusinessFilterModule ExclusionZntZone
        {
            get; private set;
        }

        /// <summary>
        /// Retourne le filtre pour Fertipilot
        /// </summary>
        public FertiPlotBusinessFilterModule FertiPlotFilterModule
        {
            get; private set;
        }

        /// <summary>
        /// Enumerations of all filters
        /// </summary>
        private IEnumerable<IBusinessFilterModule> FilterModules
        {
            // The order here is the order in which save, load, clear, default-settings updates and
            // edit confirmation reach the filters: plots first, fertilisation plots last. Every
            // filter property must appear here to take part in those operations.
            get
            {
                yield return PlotFilterModule;
                yield return IsletFilterModule;
                yield return ALRARIXIsletFilterModule;
                yield return CadastralPlotFilterModule;
                yield return ExcludedAreaFilterModule;
                yield return SIEFilterModule;
                yield return ExclusionZoneBusinessFilterModule;
                yield return SoilAnalysisFilterModule;
                yield return SpreadingUnitFilterModule;
                yield return ExcludedSPAreaFilterModule;
                yield return ExclusionSPZoneBusinessFilterModule;
                yield return ExcludedZntArea;
                yield return ExclusionZntZone;
                yield return FertiPlotFilterModule;
            }
        }


        /// <summary>
        /// Retourne les filtres non null parmi tous les filtres
        /// </summary>
        /// <returns></returns>
        private IEnumerable<IBusinessFilterModule> GetFilterModules()
        {
            // A reused host filter can be null after a failed cast, so every bulk operation goes
            // through this method and never through FilterModules directly. The sequence is lazy
            // and is evaluated again on each call.
            return FilterModules.Where( item => item != null );
        }

        /// <summary>
        /// Enregistre tous les filtres
        /// </summary>
        public void SaveFilter()
        {
            // A filter that throws stops the loop, and the filters after it in the order are not
            // saved. The same holds for clear, load and default-settings updates.
            foreach (var item in GetFilterModules())
            {
                item.SaveFilter();
            }
        }

        /// <summary>
        /// Annule tous les filtres
        /// </summary>
        public void ClearFilter()
        {
            foreach (var item in GetFilterModules())
            {
                item.ClearFilter();
            }
        }

        /// <summary>
        /// Met à jour le filtre avec les nouveaux paramètres par défaut.
        /// </summary>
        /// <param name="defaultFilterSettings">Paramètres de filtre par défaut</param>
        public void DefaultFilterSettingsChanged( Common.Settings.DefaultFilterSettings defaultFilterSettings )
        {
            // Every filter receives the same settings object; none gets its own copy from here.
            foreach (var item in GetFilterModules())
            {
                item.DefaultFilterSettingsChanged( defaultFilterSettings );
            }
        }

        /// <summary>
        /// Charge les filtre non null parmi tous les filtres
        /// </summary>
        public void LoadFilter()
        {
            foreach (var item in GetFilterModules())
            {
                item.LoadFilter();
            }
        }

        /// <summary>
        /// Gestionnaire d'événement lorsque la commande Manager est actionnée.
        /// </summary>
        /// <param name="sender">Expéditeur de la commande.</param>
        /// <param name="e">Les arguments de l'événement.</param>
        private void Manager_PreviewCommandExecuted( object sender, PreviewCommandEventArgs e )
        {
            // Ok ends the edit of every non-null filter and then of the default filter settings;
            // Cancel clears the recorded errors before cancelling the same edits. Any other
            // command is ignored. The cast assumes each filter derives from
            // OwnedEditableObjectBase, so a filter that does not will fail here with a null
            // reference.
            if (e.Command.Equals( UICommands.Ok ))
            {
                foreach (var item in GetFilterModules())
                {
                    (item as OwnedEditableObjectBase).EndEdit();
                }
                // DefaultFilterSettingsModule is never set by the constructor, so it must be
                // assigned before Ok or Cancel reaches this handler.
                DefaultFilterSettingsModule.EndEdit();
            }
            else if (e.Command.Equals( UICommands.Cancel ))
            {
                // Errors are cleared before the edits are undone, so no error kind is left over
                // from the cancelled edit; Ok leaves InErrors as it is.
                InErrors.Clear();
                foreach (var item in GetFilterModules())
                {
                    (item as OwnedEditableObjectBase).CancelEdit();
                }
                DefaultFilterSettingsModule.CancelEdit();
            }
        }
    }

    /// <summary>
    /// Empty entity type, present only to supply the generic argument of UICustomModule for a
    /// module that has no entity of its own.
    /// </summary>
    public class DummyFilterEntity
    {
        public DummyFilterEntity()
        {
        }
    }
}
