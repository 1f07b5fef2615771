using System;
using Lanlavik.Data;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.Fertilizing;
using Lanlavik.Rights;
using Lanlavik.Windows.Data;
using Lanlavik.Windows.Data.PropertyDescription;
using Lanlavik.Windows.Input;

namespace Lanlavik.PV.Core.Fertilizing.InputFerti
{
    /// <summary>
    /// Spécifie la classe de la vue du FertiPlotPluvio
    /// </summary>
    public partial class FertiPlotPluvioView : EntityViewBase<FertiPlotPluvio>
    {

        static FertiPlotPluvioView()
        {
            // All twelve months and the year total share one validation handler. DataSourceKind is
            // not hooked, so it is never range-checked here.
            PluvioAugustProperty.Changing         += FertiPlotPluvioProperty_Changing;
            PluvioDecemberProperty.Changing       += FertiPlotPluvioProperty_Changing;
            PluvioFebruaryProperty.Changing       += FertiPlotPluvioProperty_Changing;
            PluvioJanuaryProperty.Changing        += FertiPlotPluvioProperty_Changing;
            PluvioMarchProperty.Changing          += FertiPlotPluvioProperty_Changing;
            PluvioNovemberProperty.Changing       += FertiPlotPluvioProperty_Changing;
            PluvioOctoberProperty.Changing        += FertiPlotPluvioProperty_Changing;
            PluvioSeptemberProperty.Changing      += FertiPlotPluvioProperty_Changing;
            PluvioAprilProperty.Changing          += FertiPlotPluvioProperty_Changing;
            PluvioMayProperty.Changing            += FertiPlotPluvioProperty_Changing;
            PluvioJuneProperty.Changing           += FertiPlotPluvioProperty_Changing;
            PluvioJulyProperty.Changing           += FertiPlotPluvioProperty_Changing;
            PluvioYearProperty.Changing           += FertiPlotPluvioProperty_Changing;
        }

        /// <summary>
        /// Obtient le droit maximum nécessaire pour exécuter une mise à jour de la pluviométrie
        /// </summary>
        public RightType UpdateYearPluviometryRightType
        {
            get
            {
                // While grouped input is active, no right is required to run the update. Otherwise
                // modification rights are needed.
                return this.Module.States.IsActive(CommonStates.GroupedInputState) ? RightType.None : RightType.Modification;
            }
        }

        /// <summary>
        /// Obtient la description de la source utilisée pour renseigner la pluviométrie
        /// </summary>        
        [DependOn(nameof(DataSourceKind))]
        public string DataSource
        {
            get
            {
                // The label is recomputed whenever DataSourceKind changes, because of the DependOn
                // attribute on this property.
                switch (this.DataSourceKind)
                {
                    // Sources that are not initialized, manual or anonymized show no label. Any
                    // kind not listed also falls through to an empty label.
                    case PluvioDataSourceKind.NotInitialized:
                    case PluvioDataSourceKind.Manual:
                    case PluvioDataSourceKind.Anonymized:
                        return string.Empty;

                    case PluvioDataSourceKind.ArvalisMeteoFrance20022017:
                        return ApplicationResources.Instance.GetString("Core.Fertilizing.InputFertiForm.PluvioDataSourceKindArvalisMeteoFrance20022017");

                    case PluvioDataSourceKind.ArvalisMeteoFrance20022022:
                        return ApplicationResources.Instance.GetString("Core.Fertilizing.InputFertiForm.PluvioDataSourceKindArvalisMeteoFrance20022022");

                    default:
                        return string.Empty;
                }
            }
        }

        /// <summary>
        /// Commande permettant de mettre à jour la pluviométrie annuelle
        /// </summary>
        public ViewCommand UpdateYearPluviometryCommand
        {
            get { return this.GetValue(UpdateYearPluviometryCommandProperty); }
        }

        /// <summary>
        /// Clé unique identifiant la commande ViewCommand permettant de modifier la pluviométrie
        /// </summary>
        public static readonly ViewCommandProperty<FertiPlotPluvioView> UpdateYearPluviometryCommandProperty =
            new ViewCommandProperty<FertiPlotPluvioView>(
                nameof(UpdateYearPluviometryCommand),
                UpdateYearPluviometryCommandProperty_Execute
            );

        /// <summary>
        /// Action appelée suite à l'exécution de la commande <b>UpdateYearPluviometryCommand</b>
        /// </summary>   
        private static void UpdateYearPluviometryCommandProperty_Execute(object sender, ViewCommandExecutedEventArgs<FertiPlotPluvioView> e)
        {
            // The total is read from the entity being edited, so unsaved monthly entries are
            // included in the sum.
            var sumPluviometryBandValue = FertilizingRule.GetYearPluviometry(e.EntityView.UpdatingEntity);

            // An edit is opened only when none is running and the total would actually change.
            // Running the command on an unchanged view therefore leaves it out of edit mode.
            if (!e.EntityView.IsEditing)
            {
                if (sumPluviometryBandValue != e.EntityView.PluvioYear)
                {                    
                    e.EntityView.BeginEdit();
                }
            }

            // Met à jour le champ PluvioYear par la somme des champs pluvio calculée
            e.EntityView.PluvioYear = sumPluviometryBandValue;
        }

        /// <summary>
        /// action déclenchée en cas de changement en cours sur une propriété de pluviométrie
        /// </summary>
        private static void FertiPlotPluvioProperty_Changing(object sender, UpdatablePropertyChangingEventArgs<FertiPlotPluvio, FertiPlotPluvioView, decimal?> e)
        {
            if (e.ProposedValue != null)
            {
                // Values must lie between zero and Int32.MaxValue. A value outside that range is
                // recorded as an error in the business result rather than thrown.
                ConsistencyRule.CheckNumberRange(e.ProposedValue.Value, Decimal.Zero, Int32.MaxValue, e.EntityView.Entity, "Core.Fertilizing.InputFertiForm.Pluviometry", e.BusinessResult, BusinessViolationLevel.Error);
            }
            else
            {
                // An empty value is refused by cancelling the change, so a month or the year total
                // can never be cleared from this view.
                e.CancelValue = true;
            }
        }
    }
}
