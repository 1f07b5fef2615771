using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using Lanlavik.ComponentModel;
using Lanlavik.Data;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.List.Crop;
using Lanlavik.PV.Common.List.Unit;
using Lanlavik.PV.Common.Parcels.Plot;
using Lanlavik.PV.Common.Parcels.Plot.Synthesis;
using Lanlavik.PV.Core.Action;
using Lanlavik.PV.Core.UIEntityForm;
using Lanlavik.Rights;
using Lanlavik.Windows.Controls;
using Lanlavik.Windows.Data;
using Lanlavik.Windows.Data.Internal;
using Lanlavik.Windows.Data.PropertyDescription;
using Lanlavik.Windows.Input;

namespace Lanlavik.PV.Core.Parcels.Plot
{
    /// <summary>
    /// Module de la saisie des parcelle.
    /// </summary>
    public partial class InputPlotModule : PVModule<Common.Parcels.Plot.Plot, InputPlot.PlotView>, IEnvironmentInfo, IActionModal<InputPlotModule, Common.Parcels.Plot.Plot, InputPlot.PlotView>
    {
        /// <summary>
        /// Constructeur statique
        /// </summary>
        static InputPlotModule()
        {
            // These settings are made in the static constructor, so they run once for the type,
            // before any instance is created or any static member is used. Every instance of this
            // module therefore shares the grouped-with-totals layout; a per-instance change here
            // would affect all open screens of this type.
            IsGroupedWithTotals = true;
            // Each key is a property path, built from the view's property names with nameof, so
            // renaming a property on PlotSurfacesView or PlotSPESpreadingSurfaceView updates the path at
            // compile time. For example, the first key is "PlotSurfaces.SurfaceForGroup" and the
            // fourth is "PlotSurfaces.PlotSPESpreadingSurfaces[0].SpreadingSurfaceForGroup". The
            // numeric indexes [0], [1] and [2] are plain text that the compiler does not check, so
            // the paths assume PlotSPESpreadingSurfaces holds at least three entries in this
            // order. Each of the three indexed entries has two totals, spreading and excluded,
            // which with the three surface paths and the non-spreading path gives ten keys. The
            // initializer adds entries one by one through Add, so a repeated key would make the
            // type initializer fail, and every later use of the type would then raise
            // TypeInitializationException.
            GroupNameTotals = new()
            {
                { $"{nameof(PlotSurfaces)}.{nameof(InputPlot.PlotSurfacesView.SurfaceForGroup)}", "" },
                { $"{nameof(PlotSurfaces)}.{nameof(InputPlot.PlotSurfacesView.PlanSurfaceForGroup)}", "" },
                { $"{nameof(PlotSurfaces)}.{nameof(InputPlot.PlotSurfacesView.SurfaceUnitSymbolValue)}", "" },
                { $"{nameof(PlotSurfaces)}.{nameof(InputPlot.PlotSurfacesView.PlotSPESpreadingSurfaces)}[0].{nameof(PlotSPESpreadingSurfaceView.SpreadingSurfaceForGroup)}", "" },
                { $"{nameof(PlotSurfaces)}.{nameof(InputPlot.PlotSurfacesView.PlotSPESpreadingSurfaces)}[0].{nameof(PlotSPESpreadingSurfaceView.ExcludedSurfaceForGroup)}", "" },
                { $"{nameof(PlotSurfaces)}.{nameof(InputPlot.PlotSurfacesView.PlotSPESpreadingSurfaces)}[1].{nameof(PlotSPESpreadingSurfaceView.SpreadingSurfaceForGroup)}", "" },
                { $"{nameof(PlotSurfaces)}.{nameof(InputPlot.PlotSurfacesView.PlotSPESpreadingSurfaces)}[1].{nameof(PlotSPESpreadingSurfaceView.ExcludedSurfaceForGroup)}", "" },
                { $"{nameof(PlotSurfaces)}.{nameof(InputPlot.PlotSurfacesView.PlotSPESpreadingSurfaces)}[2].{nameof(PlotSPESpreadingSurfaceView.SpreadingSurfaceForGroup)}", "" },
                { $"{nameof(PlotSurfaces)}.{nameof(InputPlot.PlotSurfacesView.PlotSPESpreadingSurfaces)}[2].{nameof(PlotSPESpreadingSurfaceView.ExcludedSurfaceForGroup)}", "" },
                { $"{nameof(PlotSurfaces)}.{nameof(InputPlot.PlotSurfacesView.NonSpreadingSurfaceForGroup)}", "" }
            };
        }

        #region propriétés

        #region propriété EmptyRightTypeProperty

        /// <summary>
        /// Propriété représentant <see cref="EmptyRightType"/>
        /// </summary>
        public static readonly ViewValueProperty<InputPlotModule, RightType> EmptyRightTypeProperty = new ViewValueProperty<InputPlotModule, RightType>(nameof(EmptyRightType));

        #endregion

        #region propriété FilterByDateButtonRightType

        /// <summary>
        /// Propriété représentant <see cref="FilterByDateButtonRightType"/>
        /// </summary>
        public static readonly ViewValueProperty<ListOfEntities<Common.Parcels.Plot.Plot>, InputPlotModule, RightType> FilterByDateButtonRightTypeProperty = new ViewValueProperty<ListOfEntities<Common.Parcels.Plot.Plot>, InputPlotModule, RightType>(nameof(FilterByDateButtonRightType));

        #endregion
        #region propriété CurrentHarvestYear

        /// <summary>
        /// Propriété représentant <see cref="CurrentHarvestYear"/>
        /// </summary>
        public static readonly ViewValueProperty<ListOfEntities<Common.Parcels.Plot.Plot>, InputPlotModule, int> CurrentHarvestYearProperty = new ViewValueProperty<ListOfEntities<Common.Parcels.Plot.Plot>, InputPlotModule, int>(nameof(CurrentHarvestYear));

        #endregion

        #region propriété CurrentHarvestYearId

        /// <summary>
        /// Propriété représentant <see cref="CurrentHarvestYearId"/>
        /// </summary>
        public static readonly ViewValueProperty<ListOfEntities<Common.Parcels.Plot.Plot>, InputPlotModule, Guid> CurrentHarvestYearIdProperty = new ViewValueProperty<ListOfEntities<Common.Parcels.Plot.Plot>, InputPlotModule, Guid>(nameof(CurrentHarvestYearId));

        #endregion

        #region propriété IsletUnit

        /// <summary>
        /// Propriété représentant <see cref="IsletUnit"/>
        /// </summary>
        public static readonly ViewValueProperty<ListOfEntities<Common.Parcels.Plot.Plot>, InputPlotModule, LookupUnit> IsletUnitProperty = new ViewValueProperty<ListOfEntities<Common.Parcels.Plot.Plot>, InputPlotModule, LookupUnit>(nameof(IsletUnit));

        #endregion

        #region propriété PlotUnit

        /// <summary>
        /// Propriété représentant <see cref="PlotUnit"/>
        /// </summary>
        public static readonly ViewValueProperty<ListOfEntities<Common.Parcels.Plot.Plot>, InputPlotModule, LookupUnit> PlotUnitProperty = new ViewValueProperty<ListOfEntities<Common.Parcels.Plot.Plot>, InputPlotModule, LookupUnit>(nameof(PlotUnit));

        #endregion

        #region propriété TotalPlots

        /// <summary>
        /// Propriété représentant <see cref="TotalPlots"/>
        /// </summary>
        public static readonly ViewValueProperty<InputPlotModule, int?> TotalPlotsProperty = new ViewValueProperty<InputPlotModule, int?>(nameof(TotalPlots));

        /// <summary>
        /// The number of plots of the list.
        /// </summary>
        public int? TotalPlots
        {
            get { return GetValue(TotalPlotsProperty); }
            set { SetValue(TotalPlotsProperty, value); }
        }

        #endregion

        #region propriété TotalPlotsSelected

        /// <summary>
        /// Propriété représentant <see cref="TotalPlotsSelected"/>
        /// </summary>
        public static readonly ViewValueProperty<InputPlotModule, int?> TotalPlotsSelectedProperty = new ViewValueProperty<InputPlotModule, int?>(nameof(TotalPlotsSelected));

        /// <summary>
        /// The number of selected plots.
        /// </summary>
        public int? TotalPlotsSelected
        {
            get { return GetValue(TotalPlotsSelectedProperty); }
            set { SetValue(TotalPlotsSelectedProperty, value); }
        }

        #endregion

        #region propriété TotalSurface

        /// <summary>
        /// Propriété représentant <see cref="TotalSurface"/>
        /// </summary>
        public static readonly ViewValueProperty<ListOfEntities<Common.Parcels.Plot.Plot>, InputPlotModule, decimal?> TotalSurfaceProperty = new ViewValueProperty<ListOfEntities<Common.Parcels.Plot.Plot>, InputPlotModule, decimal?>(nameof(TotalSurface));

        /// <summary>
        /// The total Surface of the plots of the list.
        /// </summary>
        public decimal? TotalSurface
        {
            get { return GetValue(TotalSurfaceProperty); }
            set { SetValue(TotalSurfaceProperty, value); }
        }

        #endregion

        #region propriété TotalSurfaceSelected

        /// <summary>
        /// Propriété représentant <see cref="TotalSurfaceSelected"/>
        /// </summary>
        public static readonly ViewValueProperty<InputPlotModule, decimal?> TotalSurfaceSelectedProperty = new ViewValueProperty<InputPlotModule, decimal?>(nameof(TotalSurfaceSelected));

        /// <summary>
        /// The total Surface of the selected plots.
        /// </summary>
        public decimal? TotalSurfaceSelected
        {
            get { return GetValue(TotalSurfaceSelectedProperty); }
            set { SetValue(TotalSurfaceSelectedProperty, value); }
        }

        #endregion

        #region propriété TotalPlanSurface

        /// <summary>
        /// Propriété représentant <see cref="TotalPlanSurface"/>
        /// </summary>
        public static readonly ViewValueProperty<ListOfEntities<Common.Parcels.Plot.Plot>, InputPlotModule, decimal?> TotalPlanSurfaceProperty = new ViewValueProperty<ListOfEntities<Common.Parcels.Plot.Plot>, InputPlotModule, decimal?>(nameof(TotalPlanSurface));

        /// <summary>
        /// The total PlanSurface of the plots of the list.
        /// </summary>
        public decimal? TotalPlanSurface
        {
            get { return GetValue(TotalPlanSurfaceProperty); }
            set { SetValue(TotalPlanSurfaceProperty, value); }
        }

        #endregion

        #region propriété TotalPlanSurfaceSelected

        /// <summary>
        /// Propriété représentant <see cref="TotalPlanSurfaceSelected"/>
        /// </summary>
        public static readonly ViewValueProperty<InputPlotModule, decimal?> TotalPlanSurfaceSelectedProperty = new ViewValueProperty<InputPlotModule, decimal?>(nameof(TotalPlanSurfaceSelected));

        /// <summary>
        /// The total PlanSurface of the selected plots.
        /// </summary>
        public decimal? TotalPlanSurfaceSelected
        {
            get { return GetValue(TotalPlanSurfaceSelectedProperty); }
            set { SetValue(TotalPlanSurfaceSelectedProperty, value); }
        }

        #endregion

        #region propriété TotalSPEManure

        /// <summary>
        /// Propriété représentant <see cref="TotalSPEManure"/>
        /// </summary>
        public static readonly ViewValueProperty<ListOfEntities<Common.Parcels.Plot.Plot>, InputPlotModule, decimal?> TotalSPEManureProperty = new ViewValueProperty<ListOfEntities<Common.Parcels.Plot.Plot>, InputPlotModule, decimal?>(nameof(TotalSPEManure));

        /// <summary>
        /// The total SPEManure of the plots of the list.
        /// </summary>
        public decimal? TotalSPEManure
        {
            get { return GetValue(TotalSPEManureProperty); }
            set { SetValue(TotalSPEManureProperty, value); }
        }

        #endregion

        #region propriété TotalSPEManureSelected

        /// <summary>
        /// Propriété représentant <see cref="TotalSPEManureSelected"/>
        /// </summary>
        public static readonly ViewValueProperty<InputPlotModule, decimal?> TotalSPEManureSelectedProperty = new ViewValueProperty<InputPlotModule, decimal?>(nameof(TotalSPEManureSelected));

        /// <summary>
        /// The total SPEManure of the selected plots.
        /// </summary>
        public decimal? TotalSPEManureSelected
        {
            get { return GetValue(TotalSPEManureSelectedProperty); }
            set { SetValue(TotalSPEManureSelectedProperty, value); }
        }

        #endregion

        #region propriété TotalSPELiquidManure

        /// <summary>
        /// Propriété représentant <see cref="TotalSPELiquidManure"/>
        /// </summary>
        public static readonly ViewValueProperty<ListOfEntities<Common.Parcels.Plot.Plot>, InputPlotModule, decimal?> TotalSPELiquidManureProperty = new ViewValueProperty<ListOfEntities<Common.Parcels.Plot.Plot>, InputPlotModule, decimal?>(nameof(TotalSPELiquidManure));

        /// <summary>
        /// The total SPELiquidManure of the plots of the list.
        /// </summary>
        public decimal? TotalSPELiquidManure
        {
            get { return GetValue(TotalSPELiquidManureProperty); }
            set { SetValue(TotalSPELiquidManureProperty, value); }
        }

        #endregion

        #region propriété TotalSPELiquidManureSelected

        /// <summary>
        /// Propriété représentant <see cref="TotalSPELiquidManureSelected"/>
        /// </summary>
        public static readonly ViewValueProperty<InputPlotModule, decimal?> TotalSPELiquidManureSelectedProperty = new ViewValueProperty<InputPlotModule, decimal?>(nameof(TotalSPELiquidManureSelected));

        /// <summary>
        /// The total SPELiquidManure of the selected plots.
        /// </summary>
        public decimal? TotalSPELiquidManureSelected
        {
            get { return GetValue(TotalSPELiquidManureSelectedProperty); }
            set { SetValue(TotalSPELiquidManureSelectedProperty, value); }
        }

        #endregion

        #region propriété TotalSPEOther

        /// <summary>
        /// Propriété représentant <see cref="TotalSPEOther"/>
        /// </summary>
        public static readonly ViewValueProperty<ListOfEntities<Common.Parcels.Plot.Plot>, InputPlotModule, decimal?> TotalSPEOtherProperty = new ViewValueProperty<ListOfEntities<Common.Parcels.Plot.Plot>, InputPlotModule, decimal?>(nameof(TotalSPEOther));

        /// <summary>
        /// The total SPEOther of the plots of the list.
        /// </summary>
        public decimal? TotalSPEOther
        {
            get { return GetValue(TotalSPEOtherProperty); }
            set { SetValue(TotalSPEOtherProperty, value); }
        }

        #endregion

        #region propriété TotalSPEOtherSelected

        /// <summary>
        /// Propriété représentant <see cref="TotalSPEOtherSelected"/>
        /// </summary>
        public static readonly ViewValueProperty<InputPlotModule, decimal?> TotalSPEOtherSelectedProperty = new ViewValueProperty<InputPlotModule, decimal?>(nameof(TotalSPEOtherSelected));

        /// <summary>
        /// The total SPEOther of the selected plots.
        /// </summary>
        public decimal? TotalSPEOtherSelected
        {
            get { return GetValue(TotalSPEOtherSelectedProperty); }
            set { SetValue(TotalSPEOtherSelectedProperty, value); }
        }

        #endregion

        #region propriété TotalSNE

        /// <summary>
        /// Propriété représentant <see cref="TotalSNE"/>
        /// </summary>
        public static readonly ViewValueProperty<ListOfEntities<Common.Parcels.Plot.Plot>, InputPlotModule, decimal?> TotalSNEProperty = new ViewValueProperty<ListOfEntities<Common.Parcels.Plot.Plot>, InputPlotModule, decimal?>(nameof(TotalSNE));

        /// <summary>
        /// The total SNE of the plots of the list.
        /// </summary>
        public decimal? TotalSNE
        {
            get { return GetValue(TotalSNEProperty); }
            set { SetValue(TotalSNEProperty, value); }
        }

        #endregion

        #region propriété TotalSNESelected

        /// <summary>
        /// Propriété représentant <see cref="TotalSNESelected"/>
        /// </summary>
        public static readonly ViewValueProperty<InputPlotModule, decimal?> TotalSNESelectedProperty = new ViewValueProperty<InputPlotModule, decimal?>(nameof(TotalSNESelected));

        /// <summary>
        /// The total SNE of the selected plots.
        /// </summary>
        public decimal? TotalSNESelected
        {
            get { return GetValue(TotalSNESelectedProperty); }
            set { SetValue(TotalSNESelectedProperty, value); }
        }

        #endregion

        #region propriété FilterDate

        /// <summary>
        /// Propriété représentant <see cref="FilterDate"/>
        /// </summary>
        public static readonly ViewValueProperty<ListOfEntities<Common.Parcels.Plot.Plot>, InputPlotModule, DateTime?> FilterDateProperty = new ViewValueProperty<ListOfEntities<Common.Parcels.Plot.Plot>, InputPlotModule, DateTime?>(nameof(FilterDate));

        #endregion

        #region Proprieté MapDescription

        /// <summary>
        /// Description des propriétés de <see cref="InputPlotModule"/> exploitées par le module de saisie catographiée.
        /// </summary>
        public static ObjectDescription<InputPlotModule> MapDescription
            = new Lanlavik.ComponentModel.ObjectDescription<InputPlotModule>(Lanlavik.ComponentModel.ObjectScope.ConvertedOnly)
            {

            };

        #endregion

        #region Proprieté DisplayDiagnosisColumnProperty

        /// <summary>
        /// Propriété représentant <see cref="DisplayDiagnosisColumn"/>
        /// </summary>
        public static readonly ViewValueProperty<ListOfEntities<Common.Parcels.Plot.Plot>, InputPlotModule, RightType> DisplayDiagnosisColumnProperty = new ViewValueProperty<ListOfEntities<Lanlavik.PV.Common.Parcels.Plot.Plot>, InputPlotModule, RightType>(nameof(DisplayDiagnosisColumn));

        #endregion

        #region proprieté DisplayActionDiagnosisColumnProperty

        /// <summary>
        /// Propriété représentant <see cref="DisplayActionDiagnosisColumn"/>
        /// </summary>
        public static readonly ViewValueProperty<ListOfEntities<Common.Parcels.Plot.Plot>, InputPlotModule, RightType> DisplayActionDiagnosisColumnProperty = new ViewValueProperty<ListOfEntities<Lanlavik.PV.Common.Parcels.Plot.Plot>, InputPlotModule, RightType>(nameof(DisplayActionDiagnosisColumn));

        #endregion

        #region Proprieté PhytoDiagnosisCommandProperty

        /// <summary>
        /// Propriété représentant <see cref="PhytoDiagnosisCommand"/>
        /// </summary>
        public static readonly ViewCommandProperty<InputPlotModule> PhytoDiagnosisCommandProperty = new ViewCommandProperty<InputPlotModule>(nameof(PhytoDiagnosisCommand), PhytoDiagnosisCommandProperty_Execute);

        #endregion

        #region Proprieté FertiDiagnosisCommandProperty

        /// <summary>
        /// Propriété représentant <see cref="FertiDiagnosisCommand"/>
        /// </summary>
        public static readonly ViewCommandProperty<InputPlotModule> FertiDiagnosisCommandProperty = new ViewCommandProperty<InputPlotModule>(nameof(FertiDiagnosisCommand), FertiDiagnosisCommandProperty_Execute);

        #endregion

        #region Proprieté DisplaySpecificationDiagnosisColumnProperty

        /// <summary>
        /// Propriété représentant <see cref="DisplaySpecificationDiagnosisColumn"/>
        /// </summary>
        public static readonly ViewValueProperty<InputPlotModule, RightType> DisplaySpecificationDiagnosisColumnProperty = new ViewValueProperty<InputPlotModule, RightType>(nameof(DisplaySpecificationDiagnosisColumn));

        #endregion

        #region Proprieté SpecificationDiagnosisCommandProperty

        /// <summary>
        /// Propriété représentant <see cref="SpecificationDiagnosisCommand"/>
        /// </summary>
        public static readonly ViewCommandProperty<InputPlotModule> SpecificationDiagnosisCommandProperty = new ViewCommandProperty<InputPlotModule>(nameof(SpecificationDiagnosisCommand), SpecificationDiagnosisCommandProperty_Execute);

        #endregion

        #region propriété SpecificationDiagnosisAlertCommandProperty

        /// <summary>
        /// Propriété représentant <see cref="SpecificationDiagnosisAlertCommand"/>
        /// </summary>
        public static readonly ViewCommandProperty<InputPlotModule> SpecificationDiagnosisAlertCommandProperty = new ViewCommandProperty<InputPlotModule>(nameof(SpecificationDiagnosisAlertCommand), SpecificationDiagnosisAlertCommandProperty_Execute);

        #endregion

        #region Proprieté CloseCurrentDiagnosisCommandProperty

        /// <summary>
        /// Propriété représentant <see cref="CloseCurrentDiagnosisCommand"/>
        /// </summary>
        public static readonly ViewCommandProperty<InputPlotModule> CloseCurrentDiagnosisCommandProperty = new ViewCommandProperty<InputPlotModule>(nameof(CloseCurrentDiagnosisCommand), CloseCurrentDiagnosisExecute);

        #endregion
        #region Proprieté CurrentDiagnosisProperty

        /// <summary>
        /// Propriété représentant <see cref="CurrentDiagnosis"/>
        /// </summary>
        public static readonly ViewValueProperty<InputPlotModule, Lanlavik.PV.Engine.Diagnosis.DiagnosisKind> CurrentDiagnosisProperty = new ViewValueProperty<InputPlotModule, Lanlavik.PV.Engine.Diagnosis.DiagnosisKind>(nameof(CurrentDiagnosis));

        #endregion
        #region Proprieté HeaderDiagnosisColumnProperty

        /// <summary>
        /// Propriété représentant <see cref="HeaderDiagnosisColumn"/>
        /// </summary>
        public static readonly ViewValueProperty<InputPlotModule, string> HeaderDiagnosisColumnProperty = new ViewValueProperty<InputPlotModule, string>(nameof(HeaderDiagnosisColumn));

        #endregion

        #region propriété DiagnosisPACGeometryCommandProperty

        /// <summary>
        /// Propriété représentant <see cref="DiagnosisPACGeometryCommand"/>
        /// </summary>
        public static readonly ViewCommandProperty<InputPlotModule> DiagnosisPACGeometryCommandProperty = new ViewCommandProperty<InputPlotModule>(nameof(DiagnosisPACGeometryCommand), DiagnosisPACGeometryCommandProperty_Execute);

        #endregion

        #region propriété DiagnosisPACDataCommandProperty

        /// <summary>
        /// Propriété représentant <see cref="DiagnosisPACDataCommand"/>
        /// </summary>
        public static readonly ViewCommandProperty<InputPlotModule> DiagnosisPACDataCommandProperty = new ViewCommandProperty<InputPlotModule>(nameof(DiagnosisPACDataCommand), DiagnosisPACDataCommandProperty_Execute);

        #endregion

        #region propriété ValidOADCommandProperty

        /// <summary>
        /// Propriété représentant <see cref="ValidOADCommand"/>
        /// </summary>
        public static readonly ViewCommandProperty<InputPlotModule> ValidOADCommandProperty = new ViewCommandProperty<InputPlotModule>(nameof(ValidOADCommand), ValidOADCommandProperty_Execute, ValidOADCommandProperty_CanExecute);

        #endregion

        #region propriété OADPortalCommandProperty

        /// <summary>
        /// Propriété représentant <see cref="OADPortalCommand"/>
        /// </summary>
        public static readonly ViewCommandProperty<InputPlotModule> OADPortalCommandProperty = new ViewCommandProperty<InputPlotModule>(nameof(OADPortalCommand), OADPortalCommandProperty_Execute);

        #endregion

        #region propriété ConsultOADCommandProperty

        /// <summary>
        /// Propriété représentant <see cref="ConsultOADCommand"/>
        /// </summary>
        public static readonly ViewCommandProperty<InputPlotModule> ConsultOADCommandProperty = new ViewCommandProperty<InputPlotModule>(nameof(ConsultOADCommand), ConsultOADCommandProperty_Execute, ConsultOADCommandProperty_CanExecute);

        #endregion

        #region propriété DateFilterLabelProperty

        /// <summary>
        /// Propriété représentant <see cref="DateFilterLabel"/>
        /// </summary>
        public static readonly ViewValueProperty<ListOfEntities<Common.Parcels.Plot.Plot>, InputPlotModule, string> DateFilterLabelProperty = new ViewValueProperty<ListOfEntities<Common.Parcels.Plot.Plot>, InputPlotModule, string>(nameof(DateFilterLabel));

        #endregion

        #region propriété HasToManyItemsProperty

        /// <summary>
        /// Propriété représentant <see cref="HasToManyItems"/>
        /// </summary>
        public static readonly ViewValueProperty<ListOfEntities<Common.Parcels.Plot.Plot>, InputPlotModule, bool> HasToManyItemsProperty = new ViewValueProperty<ListOfEntities<Common.Parcels.Plot.Plot>, InputPlotModule, bool>(nameof(HasToManyItems));

        #endregion
        #region propriété ParcelsWithoutPlotLabelProperty

        /// <summary>
        /// Propriété représentant <see cref="ParcelsWithoutPlotLabel"/>
        /// </summary>
        public static readonly ViewValueProperty<ListOfEntities<Common.Parcels.Plot.Plot>, InputPlotModule, string> ParcelsWithoutPlotLabelProperty = new ViewValueProperty<ListOfEntities<Common.Parcels.Plot.Plot>, InputPlotModule, string>(nameof(ParcelsWithoutPlotLabel));

        #endregion 

        #region propriété PlotAndIsletDomainCountProperty

        /// <summary>
        /// Propriété représentant <see cref="PlotAndIsletDomainCount"/>
        /// </summary>
        public static readonly ViewValueProperty<ListOfEntities<Common.Parcels.Plot.Plot>, InputPlotModule, int> PlotAndIsletDomainCountProperty = new ViewValueProperty<ListOfEntities<Common.Parcels.Plot.Plot>, InputPlotModule, int>(nameof(PlotAndIsletDomainCount));

        #endregion

        #region propriété UnfilteredPlotsCountProperty

        /// <summary>
        /// Propriété représentant <see cref="UnfilteredPlotsCount"/>
        /// </summary>
        public static readonly ViewValueProperty<InputPlotModule, int> UnfilteredPlotsCountProperty = new ViewValueProperty<InputPlotModule, int>(nameof(UnfilteredPlotsCount));

        #endregion


        #region propriété ParcelsGenerationCommandProperty

        /// <summary>
        /// Propriété représentant <see cref="ParcelsGenerationCommand"/>
        /// </summary>
        public static readonly ViewCommandProperty<InputPlotModule> ParcelsGenerationCommandProperty = new ViewCommandProperty<InputPlotModule>(nameof(ParcelsGenerationCommand), ParcelsGenerationCommandProperty_Execute, ParcelsGenerationCommandProperty_CanExecute);

        #endregion
        #region propriété TimeLineStartDateProperty

        /// <summary>
        /// Propriété représentant <see cref="TimeLineStartDate"/>
        /// </summary>
        public static readonly ViewValueProperty<ListOfEntities<Common.Parcels.Plot.Plot>, InputPlotModule, DateTime> TimeLineStartDateProperty = new ViewValueProperty<ListOfEntities<Common.Parcels.Plot.Plot>, InputPlotModule, DateTime>(nameof(TimeLineStartDate));

        #endregion

        #region propriété TimeLineEndDateProperty

        /// <summary>
        /// Propriété représentant <see cref="TimeLineEndDate"/>
        /// </summary>
        public static readonly ViewValueProperty<ListOfEntities<Common.Parcels.Plot.Plot>, InputPlotModule, DateTime> TimeLineEndDateProperty = new ViewValueProperty<ListOfEntities<Common.Parcels.Plot.Plot>, InputPlotModule, DateTime>(nameof(TimeLineEndDate));

        #endregion
        #region propriété DeleteSecondaryPlotRightTypeProperty

        /// <summary>
        /// Propriété représentant <see cref="DeleteSecondaryPlotRightType"/>
        /// </summary>
        public static readonly ViewValueProperty<ListOfEntities<Common.Parcels.Plot.Plot>, InputPlotModule, RightType> DeleteSecondaryPlotRightTypeProperty = new ViewValueProperty<ListOfEntities<Common.Parcels.Plot.Plot>, InputPlotModule, RightType>(nameof(DeleteSecondaryPlotRightType));

        #endregion
        #region propriété AddPreviousUndersownPlotRightTypeProperty

        /// <summary>
        /// Propriété représentant <see cref="AddPreviousUndersownPlotRightType"/>
        /// </summary>
        public static readonly ViewValueProperty<ListOfEntities<Common.Parcels.Plot.Plot>, InputPlotModule, RightType> AddPreviousUndersownPlotRightTypeProperty = new ViewValueProperty<ListOfEntities<Common.Parcels.Plot.Plot>, InputPlotModule, RightType>(nameof(AddPreviousUndersownPlotRightType));

        #endregion

        #region Proprieté CurrentPlotsProperty

        /// <summary>
        /// Propriété représentant <see cref="CurrentPlots"/>
        /// </summary>
        public static readonly ViewValueProperty<ListOfEntities<Common.Parcels.Plot.Plot>, InputPlotModule, ExtendedListCollectionView> CurrentPlotsProperty = new ViewValueProperty<ListOfEntities<Common.Parcels.Plot.Plot>, InputPlotModule, ExtendedListCollectionView>(nameof(CurrentPlots));

        #endregion
        #region Proprieté CurrentMainAndSecondaryPlotsProperty

        /// <summary>
        /// Propriété représentant <see cref="CurrentMainAndSecondaryPlots"/>
        /// </summary>
        public static readonly ViewValueProperty<ListOfEntities<Common.Parcels.Plot.Plot>, InputPlotModule, ExtendedListCollectionView> CurrentMainAndSecondaryPlotsProperty = new ViewValueProperty<ListOfEntities<Common.Parcels.Plot.Plot>, InputPlotModule, ExtendedListCollectionView>(nameof(CurrentMainAndSecondaryPlots));

        #endregion
        #region Proprieté AddSecondaryPlotCommandProperty

        /// <summary>
        /// Propriété représentant <see cref="AddSecondaryPlotCommand"/>
        /// </summary>
        public static readonly ViewCommandProperty<InputPlotModule> AddSecondaryPlotCommandProperty = new ViewCommandProperty<InputPlotModule>(nameof(AddSecondaryPlotCommand), AddSecondaryPlotCommandProperty_Execute, AddSecondaryPlotCommandProperty_CanExecute);

        #endregion
        #region Proprieté AddPreviousUndersownPlotCommandProperty

        /// <summary>
        /// Propriété représentant <see cref="AddPreviousUndersownPlotCommand"/>
        /// </summary>
        public static readonly ViewCommandProperty<InputPlotModule> AddPreviousUndersownPlotCommandProperty = new ViewCommandProperty<InputPlotModule>(nameof(AddPreviousUndersownPlotCommand), AddPreviousUndersownPlotCommandProperty_Execute, AddPreviousUndersownPlotCommandProperty_CanExecute);

        #endregion
        #region Proprieté DeleteSecondaryPlotCommandProperty

        /// <summary>
        /// Propriété représentant <see cref="DeleteSecondaryPlotCommand"/>
        /// </summary>
        public static readonly ViewCommandProperty<InputPlotModule> DeleteSecondaryPlotCommandProperty = new ViewCommandProperty<InputPlotModule>(nameof(DeleteSecondaryPlotCommand), DeleteSecondaryPlotCommandProperty_Execute, DeleteSecondaryPlotCommandProperty_CanExecute);

        #endregion
        #region proprieté DisplayFertiCeilingInfoCommandProperty

        /// <summary>
        ///Propriété représentant <see cref="DisplayFertiCeilingInfoCommand"/>
        /// </summary>
        public static readonly ViewCommandProperty<InputPlotModule> DisplayFertiCeilingInfoCommandProperty = new ViewCommandProperty<InputPlotModule>(nameof(DisplayFertiCeilingInfoCommand), DisplayFertiCeilingInfoCommandProperty_Execute);

        #endregion
        #region proprieté MergePlantedGrapeCommandProperty

        /// <summary>
        ///Propriété représentant <see cref="MergePlantedGrapeCommand"/>
        /// </summary>
        public static readonly ViewCommandProperty<InputPlotModule> MergePlantedGrapeCommandProperty = new ViewCommandProperty<InputPlotModule>(nameof(MergePlantedGrapeCommand), MergePlantedGrapeCommandProperty_Execute);

        #endregion

        #region proprieté CutPlantedGrapeCommandProperty

        /// <summary>
        ///Propriété représentant <see cref="CutPlantedGrapeCommand"/>
        /// </summary>
        public static readonly ViewCommandProperty<InputPlotModule> CutPlantedGrapeCommandProperty = new ViewCommandProperty<InputPlotModule>(nameof(CutPlantedGrapeCommand), CutPlantedGrapeCommandProperty_Execute);

        #endregion
        #region proprieté UpdatePlantedGrapeCommandProperty

        /// <summary>
        ///Propriété représentant <see cref="UpdatePlantedGrapeCommand"/>
        /// </summary>
        public static readonly ViewCommandProperty<InputPlotModule> UpdatePlantedGrapeCommandProperty = new ViewCommandProperty<InputPlotModule>(nameof(UpdatePlantedGrapeCommand), UpdatePlantedGrapeCommandProperty_Execute, UpdatePlantedGrapeCommandProperty_CanExecute);

        #endregion
        #region proprieté CropHeaderProperty

        /// <summary>
        /// Propriété représentant <see cref="CropHeader"/>
        /// </summary>
        public static readonly ViewValueProperty<ListOfEntities<Common.Parcels.Plot.Plot>, InputPlotModule, string> CropHeaderProperty = new ViewValueProperty<ListOfEntities<Common.Parcels.Plot.Plot>, InputPlotModule, string>(nameof(CropHeader));

        #endregion
        #region proprieté PreviousCropHeaderProperty

        /// <summary>
        /// Propriété représentant <see cref="PreviousCropHeader"/>
        /// </summary>
        public static readonly ViewValueProperty<ListOfEntities<Common.Parcels.Plot.Plot>, InputPlotModule, string> PreviousCropHeaderProperty = new ViewValueProperty<ListOfEntities<Common.Parcels.Plot.Plot>, InputPlotModule, string>(nameof(PreviousCropHeader));

        #endregion
        #region proprieté PenultimateCropHeaderProperty

        /// <summary>
        /// Propriété représentant <see cref="PenultimateCropHeader"/>
        /// </summary>
        public static readonly ViewValueProperty<ListOfEntities<Common.Parcels.Plot.Plot>, InputPlotModule, string> PenultimateCropHeaderProperty = new ViewValueProperty<ListOfEntities<Common.Parcels.Plot.Plot>, InputPlotModule, string>(nameof(PenultimateCropHeader));

        #endregion
        #region proprieté PrePenultimateCropHeaderProperty

        /// <summary>
        /// Propriété représentant <see cref="PrePenultimateCropHeader"/>
        /// </summary>
        public static readonly ViewValueProperty<ListOfEntities<Common.Parcels.Plot.Plot>, InputPlotModule, string> PrePenultimateCropHeaderProperty = new ViewValueProperty<ListOfEntities<Common.Parcels.Plot.Plot>, InputPlotModule, string>(nameof(PrePenultimateCropHeader));

        #endregion

        #region proprieté N4CropHeaderProperty

        /// <summary>
        /// Propriété représentant <see cref="N4CropHeader"/>
        /// </summary>
        public static readonly ViewValueProperty<ListOfEntities<Common.Parcels.Plot.Plot>, InputPlotModule, string> N4CropHeaderProperty = new ViewValueProperty<ListOfEntities<Common.Parcels.Plot.Plot>, InputPlotModule, string>(nameof(N4CropHeader));

        #endregion
        #region proprieté N5CropHeaderProperty

        /// <summary>
        /// Propriété représentant <see cref="N5CropHeader"/>
        /// </summary>
        public static readonly ViewValueProperty<ListOfEntities<Common.Parcels.Plot.Plot>, InputPlotModule, string> N5CropHeaderProperty = new ViewValueProperty<ListOfEntities<Common.Parcels.Plot.Plot>, InputPlotModule, string>(nameof(N5CropHeader));

        #endregion
        
        #region proprieté N6CropHeaderProperty

        /// <summary>
        /// Propriété représentant <see cref="N6CropHeader"/>
        /// </summary>
        public static readonly ViewValueProperty<ListOfEntities<Common.Parcels.Plot.Plot>, InputPlotModule, string> N6CropHeaderProperty = new ViewValueProperty<ListOfEntities<Common.Parcels.Plot.Plot>, InputPlotModule, string>(nameof(N6CropHeader));

        #endregion

        #region proprieté N7CropHeaderProperty

        /// <summary>
        /// Propriété représentant <see cref="N7CropHeader"/>
        /// </summary>
        public static readonly ViewValueProperty<ListOfEntities<Common.Parcels.Plot.Plot>, InputPlotModule, string> N7CropHeaderProperty = new ViewValueProperty<ListOfEntities<Common.Parcels.Plot.Plot>, InputPlotModule, string>(nameof(N7CropHeader));

        #endregion
        #region proprieté N8CropHeaderProperty

        /// <summary>
        /// Propriété représentant <see cref="N8CropHeader"/>
        /// </summary>
        public static readonly ViewValueProperty<ListOfEntities<Common.Parcels.Plot.Plot>, InputPlotModule, string> N8CropHeaderProperty = new ViewValueProperty<ListOfEntities<Common.Parcels.Plot.Plot>, InputPlotModule, string>(nameof(N8CropHeader));

        #endregion
        #region proprieté SPEZNTRightTypeProperty

        /// <summary>
        /// Propriété représentant <see cref="SPEZNTRightType"/>
        /// </summary>
        public static readonly ViewValueProperty<ListOfEntities<Common.Parcels.Plot.Plot>, InputPlotModule, RightType> SPEZNTRightTypeProperty = new ViewValueProperty<ListOfEntities<Common.Parcels.Plot.Plot>, InputPlotModule, RightType>(nameof(SPEZNTRightType));

        #endregion
        #region proprieté SPERightTypeProperty

        /// <summary>
        /// Propriété représentant <see cref="SPERightType"/>
        /// </summary>
        public static readonly ViewValueProperty<ListOfEntities<Common.Parcels.Plot.Plot>, InputPlotModule, RightType> SPERightTypeProperty = new ViewValueProperty<ListOfEntities<Common.Parcels.Plot.Plot>, InputPlotModule, RightType>(nameof(SPERightType));

        #endregion
        #region proprieté ZNTVisibilityProperty

        /// <summary>
        /// Propriété représentant <see cref="ZNTVisibility"/>
        /// </summary>
        public static readonly ViewValueProperty<ListOfEntities<Lanlavik.PV.Common.Parcels.Plot.Plot>, InputPlotModule, Visibility> ZNTVisibilityProperty = new ViewValueProperty<ListOfEntities<Lanlavik.PV.Common.Parcels.Plot.Plot>, InputPlotModule, Visibility>(nameof(ZNTVisibility));

        #endregion
        #region proprieté ZNTReductionVisibilityProperty

        /// <summary>
        /// Propriété représentant <see cref="ZNTReductionVisibility"/>
        /// </summary>
        public static readonly ViewValueProperty<ListOfEntities<Lanlavik.PV.Common.Parcels.Plot.Plot>, InputPlotModule, Visibility> ZNTReductionVisibilityProperty = new ViewValueProperty<ListOfEntities<Lanlavik.PV.Common.Parcels.Plot.Plot>, InputPlotModule, Visibility>(nameof(ZNTReductionVisibility));

        #endregion


        #region proprieté SPEManureRightTypeProperty

        /// <summary>
        /// Propriété représentant <see cref="SPEManureRightType"/>
        /// </summary>
        public static readonly ViewValueProperty<ListOfEntities<Common.Parcels.Plot.Plot>, InputPlotModule, RightType> SPEManureRightTypeProperty = new ViewValueProperty<ListOfEntities<Common.Parcels.Plot.Plot>, InputPlotModule, RightType>(nameof(SPEManureRightType));

        #endregion
        #region proprieté SPELiquidManureRightTypeProperty

        /// <summary>
        /// Propriété représentant <see cref="SPELiquidManureRightType"/>
        /// </summary>
        public static readonly ViewValueProperty<ListOfEntities<Common.Parcels.Plot.Plot>, InputPlotModule, RightType> SPELiquidManureRightTypeProperty = new ViewValueProperty<ListOfEntities<Common.Parcels.Plot.Plot>, InputPlotModule, RightType>(nameof(SPELiquidManureRightType));

        #endregion
        #region proprieté SPEOtherRightTypeProperty

        /// <summary>
        /// Propriété représentant <see cref="SPEOtherRightType"/>
        /// </summary>
        public static readonly ViewValueProperty<ListOfEntities<Common.Parcels.Plot.Plot>, InputPlotModule, RightType> SPEOtherRightTypeProperty = new ViewValueProperty<ListOfEntities<Common.Parcels.Plot.Plot>, InputPlotModule, RightType>(nameof(SPEOtherRightType));

        #endregion

        #region proprieté ExcludedSPEManureRightTypeProperty

        /// <summary>
        /// Propriété représentant <see cref="ExcludedSPEManureRightType"/>
        /// </summary>
        public static readonly ViewValueProperty<ListOfEntities<Common.Parcels.Plot.Plot>, InputPlotModule, RightType> ExcludedSPEManureRightTypeProperty = new ViewValueProperty<ListOfEntities<Common.Parcels.Plot.Plot>, InputPlotModule, RightType>(nameof(ExcludedSPEManureRightType));

        #endregion
        #region proprieté ExcludedSPELiquidManureRightTypeProperty

        /// <summary>
        /// Propriété représentant <see cref="ExcludedSPELiquidManureRightType"/>
        /// </summary>
        public static readonly ViewValueProperty<ListOfEntities<Common.Parcels.Plot.Plot>, InputPlotModule, RightType> ExcludedSPELiquidManureRightTypeProperty = new ViewValueProperty<ListOfEntities<Common.Parcels.Plot.Plot>, InputPlotModule, RightType>(nameof(ExcludedSPELiquidManureRightType));

        #endregion
        #region proprieté ExcludedSPEOtherRightTypeProperty

        /// <summary>
        /// Propriété représentant <see cref="ExcludedSPEOtherRightType"/>
        /// </summary>
        public static readonly ViewValueProperty<ListOfEntities<Common.Parcels.Plot.Plot>, InputPlotModule, RightType> ExcludedSPEOtherRightTypeProperty = new ViewValueProperty<ListOfEntities<Common.Parcels.Plot.Plot>, InputPlotModule, RightType>(nameof(ExcludedSPEOtherRightType));

        #endregion


        #region proprieté SPEZNTLabelProperty

        /// <summary>
        /// Propriété représentant <see cref="SPEZNTLabel"/>
        /// </summary>
        public static readonly ViewValueProperty<ListOfEntities<Lanlavik.PV.Common.Parcels.Plot.Plot>, InputPlotModule, string> SPEZNTLabelProperty = new ViewValueProperty<ListOfEntities<Lanlavik.PV.Common.Parcels.Plot.Plot>, InputPlotModule, string>(nameof(SPEZNTLabel));

        #endregion
        #region proprieté ActionStartingDateHeaderProperty

        /// <summary>
        /// Propriété représentant <see cref="ActionStartingDateHeader"/>
        /// </summary>
        public static readonly ViewValueProperty<ListOfEntities<Common.Parcels.Plot.Plot>, InputPlotModule, string> ActionStartingDateHeaderProperty = new ViewValueProperty<ListOfEntities<Common.Parcels.Plot.Plot>, InputPlotModule, string>(nameof(ActionStartingDateHeader));

        #endregion
        #region proprieté EndingDateActionRightTypeProperty

        /// <summary>
        /// Propriété représentant <see cref="EndingDateActionRightType"/>
        /// </summary>
        public static readonly ViewValueProperty<ListOfEntities<Common.Parcels.Plot.Plot>, InputPlotModule, RightType> EndingDateActionRightTypeProperty = new ViewValueProperty<ListOfEntities<Common.Parcels.Plot.Plot>, InputPlotModule, RightType>(nameof(EndingDateActionRightType));

        #endregion
        #region Proprieté AddActionCommandProperty

        /// <summary>
        /// Propriété représentant <see cref="AddActionCommand"/>
        /// </summary>
        public static readonly ViewCommandProperty<InputPlotModule> AddActionCommandProperty = new ViewCommandProperty<InputPlotModule>(nameof(AddActionCommand), AddActionCommandProperty_Execute);

        #endregion
        #region Proprieté UpdateActionCommandProperty

        /// <summary>
        /// Propriété représentant <see cref="UpdateActionCommand"/>
        /// </summary>
        public static readonly ViewCommandProperty<InputPlotModule> UpdateActionCommandProperty = new ViewCommandProperty<InputPlotModule>(nameof(UpdateActionCommand), UpdateActionCommandProperty_Execute, UpdateActionCommandProperty_CanExecute);

        #endregion
        #region Proprieté DuplicateActionCommandProperty

        /// <summary>
        /// Propriété représentant <see cref="DuplicateActionCommand"/>
        /// </summary>
        public static readonly ViewCommandProperty<InputPlotModule> DuplicateActionCommandProperty = new ViewCommandProperty<InputPlotModule>(nameof(DuplicateActionCommand), DuplicateActionCommandProperty_Execute, DuplicateActionCommandProperty_CanExecute);

        #endregion
        #region Proprieté SplitActionCommandProperty

        /// <summary>
        /// Propriété représentant <see cref="SplitActionCommand"/>
        /// </summary>
        public static readonly ViewCommandProperty<InputPlotModule> SplitActionCommandProperty = new ViewCommandProperty<InputPlotModule>(nameof(SplitActionCommand), SplitActionCommandProperty_Execute, SplitActionCommandProperty_CanExecute);

        #endregion
        #region proprieté AmountKindProperty

        /// <summary>
        /// Propriété représentant <see cref="AmountKind"/>
        /// </summary>
        public static readonly ViewValueProperty<InputPlotModule, AmountKind> AmountKindProperty = new ViewValueProperty<InputPlotModule, AmountKind>(nameof(AmountKind));

        #endregion
        #region proprieté InputGroupedPlotCommandProperty

        /// <summary>
        /// Propriété représentant <see cref="InputGroupedPlotCommand"/>
        /// </summary>
        public static readonly ViewCommandProperty<InputPlotModule> InputGroupedPlotCommandProperty = new ViewCommandProperty<InputPlotModule>(nameof(InputGroupedPlotCommand), InputGroupedPlotCommandProperty_Execute);

        #endregion
        #region proprieté ActionGenerationCommandProperty

        /// <summary>
        /// Propriété représentant <see cref="ActionGenerationCommand"/>
        /// </summary>
        public static readonly ViewCommandProperty<InputPlotModule> ActionGenerationCommandProperty = new ViewCommandProperty<InputPlotModule>(nameof(ActionGenerationCommand), ActionGenerationCommandProperty_Execute);

        #endregion
        #region proprieté SNASubstractCommandProperty

        /// <summary>
        /// Propriété représentant <see cref="SNASubstractCommand"/>
        /// </summary>
        public static readonly ViewCommandProperty<InputPlotModule> SNASubstractCommandProperty = new ViewCommandProperty<InputPlotModule>(nameof(SNASubstractCommand), SNASubstractExecute);

        #endregion
        #region proprieté PlotOverlapCorrectCommandProperty

        /// <summary>
        /// Propriété représentant <see cref="PlotOverlapCorrectCommand"/>
        /// </summary>
        public static readonly ViewCommandProperty<InputPlotModule> PlotOverlapCorrectCommandProperty = new ViewCommandProperty<InputPlotModule>(nameof(PlotOverlapCorrectCommand), PlotOverlapCorrectExecute);

        #endregion
        #region proprieté AssociatePreviousPlotsCommandProperty

        /// <summary>
        /// Propriété représentant <see cref="AssociatePreviousPlotsCommand"/>
        /// </summary>
        public static readonly ViewCommandProperty<InputPlotModule> AssociatePreviousPlotsCommandProperty = new ViewCommandProperty<InputPlotModule>(nameof(AssociatePreviousPlotsCommand), AssociatePreviousPlotsExecute);

        #endregion

        #region proprieté PlotIsletExtensionCommandProperty

        /// <summary>
        /// Propriété représentant <see cref="PlotIsletExtensionCommand"/>
        /// </summary>
        public static readonly ViewCommandProperty<InputPlotModule> PlotIsletExtensionCommandProperty = new ViewCommandProperty<InputPlotModule>(nameof(PlotIsletExtensionCommand), PlotIsletExtensionExecute);

        #endregion
        #region proprieté OpenActionDiaryCommandProperty

        /// <summary>
        /// Propriété représentant <see cref="OpenActionDiaryCommand"/>
        /// </summary>
        public static readonly ViewCommandProperty<InputPlotModule> OpenActionDiaryCommandProperty = new ViewCommandProperty<InputPlotModule>(nameof(OpenActionDiaryCommand), OpenActionDiaryCommandProperty_Execute);

        #endregion

        #region proprieté PlotCockpitCommandProperty

        /// <summary>
        /// Propriété représentant <see cref="PlotCockpitCommand"/>
        /// </summary>
        public static readonly ViewCommandProperty<InputPlotModule> PlotCockpitCommandProperty = new ViewCommandProperty<InputPlotModule>(nameof(PlotCockpitCommand), PlotCockpitCommandProperty_Execute);

        #endregion

        #region proprieté PERCockpitCommandProperty

        /// <summary>
        /// Propriété représentant <see cref="PERCockpitCommand"/>
        /// </summary>
        public static readonly ViewCommandProperty<InputPlotModule> PERCockpitCommandProperty = new ViewCommandProperty<InputPlotModule>(nameof(PERCockpitCommand), PERCockpitCommandProperty_Execute);

        #endregion

        #region proprieté LoadObjectiveYieldCalculatorCommandProperty

        /// <summary>
        /// Propriété représentant <see cref="LoadObjectiveYieldCalculatorCommand"/>
        /// </summary>
        public static readonly ViewCommandProperty<InputPlotModule> LoadObjectiveYieldCalculatorCommandProperty = new ViewCommandProperty<InputPlotModule>(nameof(LoadObjectiveYieldCalculatorCommand), LoadObjectiveYieldCalculatorCommandProperty_Execute, LoadObjectiveYieldCalculatorCommandProperty_CanExecute);

        #endregion
        #region proprieté GetCorrectedRemainsInfoCommandProperty

        /// <summary>
        /// Propriété représentant <see cref="GetCorrectedRemainsInfoCommand"/>
        /// </summary>
        public static readonly ViewCommandProperty<InputPlotModule> GetCorrectedRemainsInfoCommandProperty = new ViewCommandProperty<InputPlotModule>(nameof(GetCorrectedRemainsInfoCommand), GetCorrectedRemainsInfoCommand_Execute);

        #endregion

        #region Proprieté FilterByDateCommand

        /// <summary>
        /// Propriété représentant <see cref="FilterByDateCommand"/>
        /// </summary>
        public static readonly ViewCommandProperty<InputPlotModule> FilterByDateCommandProperty = new ViewCommandProperty<InputPlotModule>(nameof(FilterByDateCommand), FilterByDateCommand_Execute);

        #endregion
        #region Proprieté ExportProphylCommandProperty

        /// <summary>
        /// Propriété représentant <see cref="ExportProphylCommand"/>
        /// </summary>
        public static readonly ViewCommandProperty<InputPlotModule> ExportProphylCommandProperty = new ViewCommandProperty<InputPlotModule>(nameof(ExportProphylCommand), ExportProphylCommandProperty_Execute);

        #endregion

        #region proprieté UpdateRSHCommandProperty

        /// <summary>
        /// Propriété représentant <see cref="UpdateRSHCommand"/>
        /// </summary>
        public static readonly ViewCommandProperty<InputPlotModule> UpdateRSHCommandProperty = new ViewCommandProperty<InputPlotModule>(nameof(UpdateRSHCommand), UpdateRSHCommandProperty_Execute);

        #endregion

        #endregion
            #region totals

        /// <summary>
        /// Recomputes the totals of the list from its plots, as the change handlers keep them: the number of plots, the
        /// surface of the islets, the plan surface of the mono plots, the spreading surfaces of the crops by their order
        /// (1 organic manure, 2 liquid manure, 3 other) and their non spreading surface; the totals of the selection follow.
        /// </summary>
        private void InitializeTotalSurfaces()
        {
            List<InputPlot.PlotView> plots = CurrentItems.ToList();
            TotalPlots = plots.Count;
            TotalSurface = SumSurfaces(plots, PVPlotKinds.Islet, surfaces => surfaces.Surface);
            TotalPlanSurface = SumSurfaces(plots, PVPlotKinds.MonoPlot, surfaces => surfaces.PlanSurface);
            TotalSPEManure = SumSpreadingSurfaces(plots, 1);
            TotalSPELiquidManure = SumSpreadingSurfaces(plots, 2);
            TotalSPEOther = SumSpreadingSurfaces(plots, 3);
            TotalSNE = SumSurfaces(plots, PVPlotKinds.Crop, surfaces => surfaces.NonSpreadingSurface);
            ComputeTotalSurfaceSelected();
        }

        /// <summary>
        /// Recomputes the totals of the selected plots: their number, their surface and plan surface, their spreading
        /// surfaces by order and their non spreading surface.
        /// </summary>
        private void ComputeTotalSurfaceSelected()
        {
            List<InputPlot.PlotView> plots = CurrentItems.SelectedItems.ToList();
            TotalPlotsSelected = plots.Count;
            TotalSurfaceSelected = SumSurfaces(plots, null, surfaces => surfaces.Surface);
            TotalPlanSurfaceSelected = SumSurfaces(plots, null, surfaces => surfaces.PlanSurface);
            TotalSPEManureSelected = SumSpreadingSurfaces(plots, 1);
            TotalSPELiquidManureSelected = SumSpreadingSurfaces(plots, 2);
            TotalSPEOtherSelected = SumSpreadingSurfaces(plots, 3);
            TotalSNESelected = SumSurfaces(plots, null, surfaces => surfaces.NonSpreadingSurface);
        }

        /// <summary>
        /// The sum of a surface of the plots of a kind (of every plot when no kind is given); a missing surface counts as zero.
        /// </summary>
        private static decimal SumSurfaces(IEnumerable<InputPlot.PlotView> plots, PVPlotKinds? kind, Func<InputPlot.PlotSurfacesView, decimal?> surface)
        {
            return plots.Where(plot => plot.PlotSurfaces != null && (kind == null || plot.PlotCrop?.PVPlotKind == kind))
                        .Sum(plot => surface(plot.PlotSurfaces) ?? decimal.Zero);
        }

        /// <summary>
        /// The sum of the spreading surfaces of the given order of the crops among the plots.
        /// </summary>
        private static decimal SumSpreadingSurfaces(IEnumerable<InputPlot.PlotView> plots, int order)
        {
            return plots.Where(plot => plot.PlotSurfaces != null && plot.PlotCrop?.PVPlotKind == PVPlotKinds.Crop)
                        .SelectMany(plot => plot.PlotSurfaces.PlotSPESpreadingSurfaces)
                        .Where(spreadingSurface => spreadingSurface.Order == order)
                        .Sum(spreadingSurface => spreadingSurface.SpreadingSurface ?? decimal.Zero);
        }

        #endregion
    }
}
