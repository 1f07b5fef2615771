using Lanlavik.PV.Common.Action.Generation;
using Lanlavik.PV.Common.List.Unit;
using Lanlavik.PV.Core.List.Operation;
using Lanlavik.PV.Core.List.Unit;
using Lanlavik.PV.Core.Supply;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text;
using System.Windows;

namespace Lanlavik.PV.Core.Parcels.Plot.ActionGeneration {
    /// <summary>Définition de la vue des données "Sommaire Action".</summary>
    public class ActionSummaryView : Lanlavik.Windows.Data.EntityViewBase<Lanlavik.PV.Common.Action.Generation.ActionSummary> {

        #region DECLARATION

        #region Field

        /// <summary>Description de la vue des données "Sommaire Action".</summary>
        public static readonly Lanlavik.Windows.Data.PropertyDescription.EntityInstanceProperty<Lanlavik.PV.Common.Action.Generation.ActionSummary, ActionSummaryView> ActionViewViewInstance = new Lanlavik.Windows.Data.PropertyDescription.EntityInstanceProperty<Lanlavik.PV.Common.Action.Generation.ActionSummary, ActionSummaryView>();

        /// <summary>
        /// Description de la propriété : identifiant unique associé à l'action généré.
        /// </summary>
        public static readonly Lanlavik.Windows.Data.PropertyDescription.EntityValueProperty<Lanlavik.PV.Common.Action.Generation.ActionSummary, ActionSummaryView, System.Guid> IdProperty = new Lanlavik.Windows.Data.PropertyDescription.EntityValueProperty<Lanlavik.PV.Common.Action.Generation.ActionSummary, ActionSummaryView, System.Guid>("Id");

        /// <summary>
        /// Description de la propriété : date de début associée à l'action généré.
        /// </summary>
        public static readonly Lanlavik.Windows.Data.PropertyDescription.EntityValueProperty<Lanlavik.PV.Common.Action.Generation.ActionSummary, ActionSummaryView, System.DateTime> StartingDateProperty = new Lanlavik.Windows.Data.PropertyDescription.EntityValueProperty<Lanlavik.PV.Common.Action.Generation.ActionSummary, ActionSummaryView, System.DateTime>("StartingDate");

        /// <summary>
        /// Description de la propriété : identifiant de l'opération associée à l'action généré.
        /// </summary>
        public static readonly Lanlavik.Windows.Data.PropertyDescription.EntityValueProperty<Lanlavik.PV.Common.Action.Generation.ActionSummary, ActionSummaryView, System.Guid> OperationIdProperty = new Lanlavik.Windows.Data.PropertyDescription.EntityValueProperty<Lanlavik.PV.Common.Action.Generation.ActionSummary, ActionSummaryView, System.Guid>("OperationId");

        /// <summary>
        /// Description de la propriété : durée associée à l'action généré.
        /// </summary>
        public static readonly Lanlavik.Windows.Data.PropertyDescription.EntityValueProperty<Lanlavik.PV.Common.Action.Generation.ActionSummary, ActionSummaryView, int> DurationProperty = new Lanlavik.Windows.Data.PropertyDescription.EntityValueProperty<Lanlavik.PV.Common.Action.Generation.ActionSummary, ActionSummaryView, int>("Duration");

        /// <summary>
        /// Description de la propriété : surface associée à l'action généré.
        /// </summary>
        public static readonly Lanlavik.Windows.Data.PropertyDescription.EntityValueProperty<Lanlavik.PV.Common.Action.Generation.ActionSummary, ActionSummaryView, decimal> WorkedSurfaceProperty = new Lanlavik.Windows.Data.PropertyDescription.EntityValueProperty<Lanlavik.PV.Common.Action.Generation.ActionSummary, ActionSummaryView, decimal>("WorkedSurface");

        /// <summary>
        /// Description de la propriété : liste des intrants associés à l'action généré.
        /// </summary>
        public static readonly Lanlavik.Windows.Data.PropertyDescription.EntityListProperty<Lanlavik.PV.Common.Action.Generation.ActionSummary, ActionSummaryView, Lanlavik.PV.Common.Action.Generation.Supply, SupplyView> SuppliesProperty = new Lanlavik.Windows.Data.PropertyDescription.EntityListProperty<Lanlavik.PV.Common.Action.Generation.ActionSummary, ActionSummaryView, Lanlavik.PV.Common.Action.Generation.Supply, SupplyView>("Supplies");

        /// <summary>
        /// Description de la propriété : identifiant de l'unité de surface associée à l'action généré.
        /// </summary>
        public static readonly Lanlavik.Windows.Data.PropertyDescription.EntityValueProperty<Lanlavik.PV.Common.Action.Generation.ActionSummary, ActionSummaryView, System.Guid> SurfaceUnitIdProperty = new Lanlavik.Windows.Data.PropertyDescription.EntityValueProperty<Lanlavik.PV.Common.Action.Generation.ActionSummary, ActionSummaryView, System.Guid>("SurfaceUnitId");


        /// <summary>Description de la propriété calculée : nouvelle date de début  associée à l'action généré.</summary>
        public static readonly ViewValueProperty<ActionSummaryView, DateTime?> NewStartingDateProperty = new ViewValueProperty<ActionSummaryView, DateTime?>("NewStartingDate");

        /// <summary>Description de la propriété calculée : style de polive de la nouvelle date début associée à l'action.</summary>
        public static readonly ViewValueProperty<ActionSummaryView, FontWeight> NewStartingDateFontWeightProperty = new ViewValueProperty<ActionSummaryView, FontWeight>("NewStartingDateFontWeight", FontWeights.Normal);

        #endregion

        #endregion

        #region USAGE

        #region Properties

        /// <summary>Identifiant unique associé à l'action généré.</summary>
        public Guid Id {
            get => GetValue(IdProperty);
            set => SetValue(IdProperty, value);
        }
        /// <summary>Date de début associée à l'action généré.</summary>
        public DateTime StartingDate {
            get => GetValue(StartingDateProperty);
            set => SetValue(StartingDateProperty, value);
        }

        /// <summary>Identifiant de l'opération associée à l'action généré.</summary>
        public Guid OperationId {
            get => GetValue(OperationIdProperty);
            set => SetValue(OperationIdProperty, value);
        }

        /// <summary>Durée de l'action.</summary>
        public int Duration {
            get => GetValue(DurationProperty);
            set => SetValue(DurationProperty, value);
        }

        /// <summary>Surface associé à l'action.</summary>
        public decimal WorkedSurface {
            get => GetValue(WorkedSurfaceProperty);
            set => SetValue(WorkedSurfaceProperty, value);
        }

        /// <summary>Lites des intrants associés à l'action généré.</summary>
        public Lanlavik.Windows.Data.ListView<SupplyView> Supplies { 
            get => GetValue(SuppliesProperty); 
            set => SetValue(SuppliesProperty, value);
        }

        /// <summary>Identifiant de l'unité utilisé pour la surface.</summary>
        public Guid SurfaceUnitId {
            get => GetValue(SurfaceUnitIdProperty);
            set => SetValue(SurfaceUnitIdProperty, value);
        }

        /// <summary>Durée de réalisation de l'action.</summary>
        public string DurationLabel { 
            // The duration is shown as a plain integer formatted with the current culture, with no
            // unit attached.
            get => Duration.ToString(); 
        }

        /// <summary>Libéllé de l'opération.</summary>
        public string OperationLabel {
            // The name comes from the operation lookup provider. The label is null when no
            // operation matches OperationId.
            get => Module.InstanceFor<LookupOperationDataProvider>().GetEntity(this.OperationId)?.Name;
        }

        /// <summary>Liste des nom d'intrant.</summary>
        public string SuppliesLabel {
            get {
                // An empty string is returned when there is no supply list or it holds no entries.
                // This also keeps the trailing-line removal further down from running on an empty
                // builder.
                if(Supplies == null || Supplies.Count == 0) {
                    return string.Empty;
                }

                StringBuilder builder = new StringBuilder();
                // Each supply identifier is listed only once, even if the action holds several
                // entries for it. The first entry met in list order is the one shown.
                HashSet<Guid> processedIds = new HashSet<Guid>();

                foreach (SupplyView supply in Supplies) {
                    // HashSet.Add returns false for an identifier already seen, so repeated
                    // supplies are skipped here. The output then stays aligned line for line with
                    // DosesLabel, which filters the same way.
                    if(processedIds.Add(supply.SupplyId)) {
                        // AppendLine still adds a line break when the lookup finds no entity, so
                        // an unknown supply gives an empty line. Line positions then still match
                        // the doses column.
                        builder.AppendLine(Module.InstanceFor<LookupSupplyDataProvider>().GetEntity(supply.SupplyId)?.Name);
                    }   
                }
                // AppendLine ends every entry with Environment.NewLine, which is two characters
                // ("\r\n") on .NET Framework. Cutting the last two leaves the names separated by
                // line breaks, with no break after the final one.
                builder.Remove(builder.Length -2,2); //removes last pragraph
                return builder.ToString();   
            }
        }

        /// <summary>Label du dosage de chaque intrant.</summary>
        public string DosesLabel {
            get {
                if(Supplies == null || Supplies.Count == 0) {
                    return string.Empty;
                }

                StringBuilder builder = new StringBuilder();
                // This uses the same first-occurrence rule as SuppliesLabel, so the nth dose line
                // belongs to the nth name line.
                HashSet<Guid> processedIds = new HashSet<Guid>();

                foreach (SupplyView supply in Supplies) {
                    if(processedIds.Add(supply.SupplyId)) {
                        // The supply unit and the surface unit are both looked up through the
                        // application-level unit provider. Their Conversion factors bring quantity
                        // and surface to comparable bases before dividing.
                        LookupUnit supplyUnit = Module.InstanceFor<LookupUnitDataProvider>(LookupUnitDataProvider.ApplicationDescription).GetEntity(supply.UnitId);
                        LookupUnit surfaceUnit = Module.InstanceFor<LookupUnitDataProvider>(LookupUnitDataProvider.ApplicationDescription).GetEntity(this.SurfaceUnitId);
                        // An empty line keeps the dose lines aligned with the name lines when no
                        // dose can be computed.
                        if(supplyUnit == null || surfaceUnit == null || this.WorkedSurface == 0) {
                            builder.AppendLine();
                            continue;
                        }
                        // The dose is the quantity per unit of area, with each side first divided
                        // by its unit's Conversion. For example, a quantity of 50 with Conversion
                        // 1 over a surface of 2.5 with Conversion 1 gives 50 / 2.5 = 20. Only the
                        // first entry's Quantity is used for a repeated supply.
                        decimal dose = (supply.Quantity / supplyUnit.Conversion) / (this.WorkedSurface / surfaceUnit.Conversion);
                        // The invariant culture always formats the dose with a dot and two
                        // decimals, whatever the user's locale. With the example above, the line
                        // reads "20.00" followed by the supply unit symbol.
                        builder.AppendLine($"{dose.ToString("0.00", CultureInfo.InvariantCulture)} {supplyUnit.Symbol}"); 
                    }   
                }
                // This drops the two-character newline left by the last AppendLine, as in
                // SuppliesLabel.
                builder.Remove(builder.Length -2,2); //removes last pragraph
                return builder.ToString();   
            }
        }

        /// <summary>Nouvelle date de début associée à l'action généré.</summary>
        public DateTime? NewStartingDate { 
            // The new start date is a view-only value, not mapped to an ActionSummary field. Null
            // means no new date has been chosen.
            get => GetValue(NewStartingDateProperty); 
            set => SetValue(NewStartingDateProperty, value);
        }

        /// <summary>Style de police à utiliser pour la colonne de la nouvelle date de début.</summary>
        public FontWeight NewStartingDateFontWeight { 
            // The weight defaults to FontWeights.Normal through its property description. Callers
            // change it to highlight a new start date.
            get => GetValue(NewStartingDateFontWeightProperty); set => SetValue(NewStartingDateFontWeightProperty, value);
        }

        #endregion

        #region Instruction

        #endregion

        #endregion
    }
}
