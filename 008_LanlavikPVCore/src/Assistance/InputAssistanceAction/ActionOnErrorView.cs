using Lanlavik.PV.Common.Assistance;
using Lanlavik.Windows.Data;
using Lanlavik.Windows.Data.PropertyDescription;
using System;

namespace Lanlavik.PV.Core.Assistance.InputAssistanceAction
{
    /// <summary>
    /// Data view for <see cref="ActionOnError"/>
    /// </summary>
    public class ActionOnErrorView : EntityViewBase<ActionOnError>
    {
        /// <summary>
        /// Instances of <see cref="ActionOnError"/> handled by <see cref="ActionOnErrorView"/>
        /// </summary>
        public static readonly EntityInstanceProperty<ActionOnError, ActionOnErrorView> ActionOnErrorViewInstance = new();
        /// <summary>
        /// Property ActionId for instances of <see cref="ActionOnError"/>
        /// </summary>
        public static readonly EntityValueProperty<ActionOnError, ActionOnErrorView, Guid> ActionIdProperty = new("ActionId");

        /// <summary>
        /// Property DomainId for instances of <see cref="ActionOnError"/>
        /// </summary>
        public static readonly EntityValueProperty<ActionOnError, ActionOnErrorView, int?> DomainIdProperty = new("DomainId");
        /// <summary>
        /// Property FarmGroupName for instances of <see cref="ActionOnError"/>
        /// </summary>
        public static readonly EntityValueProperty<ActionOnError, ActionOnErrorView, string> FarmGroupNameProperty = new("FarmGroupName");

        /// <summary>
        /// Property ActionYearId for instances of <see cref="ActionOnError"/>
        /// </summary>
        public static readonly EntityValueProperty<ActionOnError, ActionOnErrorView, int?> ActionYearIdProperty = new("ActionYearId");

        /// <summary>
        /// Property OperationName for instances of <see cref="ActionOnError"/>
        /// </summary>
        public static readonly EntityValueProperty<ActionOnError, ActionOnErrorView, string> OperationNameProperty = new("OperationName");

        /// <summary>
        /// Property PlotName for instances of <see cref="ActionOnError"/>
        /// </summary>
        public static readonly EntityValueProperty<ActionOnError, ActionOnErrorView, string> PlotNameProperty = new("PlotName");

        /// <summary>
        /// Property PlotYearId for instances of <see cref="ActionOnError"/>
        /// </summary>
        public static readonly EntityValueProperty<ActionOnError, ActionOnErrorView, int?> PlotYearIdProperty = new("PlotYearId");

        /// <summary>
        /// Property StartingDate for instances of <see cref="ActionOnError"/>
        /// </summary>
        public static readonly EntityValueProperty<ActionOnError, ActionOnErrorView, DateTime?> StartingDateProperty = new("StartingDate");


        /// <summary>
        /// Gets or sets the ActionId
        /// </summary>
        public Guid ActionId
        {
            // Guid, not nullable: every listed row carries an operation id, and an unset one reads
            // as Guid.Empty.
            get { return this.GetValue(ActionIdProperty); }
            set { this.SetValue(ActionIdProperty, value); }
        }

        /// <summary>
        /// Gets or sets the DomainId
        /// </summary>
        public int? DomainId
        {
            // Nullable, so a row can be shown even when no domain id came back with it.
            get { return this.GetValue(DomainIdProperty); }
            set { this.SetValue(DomainIdProperty, value); }
        }
        /// <summary>
        /// Gets or sets the FarmGroupName
        /// </summary>
        public string FarmGroupName
        {
            // Name shown as it stands; null gives an empty cell.
            get { return this.GetValue(FarmGroupNameProperty); }
            set { this.SetValue(FarmGroupNameProperty, value); }
        }
        /// <summary>
        /// Gets or sets the ActionYearId
        /// </summary>
        public int? ActionYearId
        {
            // Harvest year of the operation; this screen lists rows where it differs from
            // PlotYearId.
            get { return this.GetValue(ActionYearIdProperty); }
            set { this.SetValue(ActionYearIdProperty, value); }
        }
        /// <summary>
        /// Gets or sets the OperationName
        /// </summary>
        public string OperationName
        {
            // Display text for the operation; null gives an empty cell.
            get { return this.GetValue(OperationNameProperty); }
            set { this.SetValue(OperationNameProperty, value); }
        }
        /// <summary>
        /// Gets or sets the PlotName
        /// </summary>
        public string PlotName
        {
            // Display text for the plot the operation is on; null gives an empty cell.
            get { return this.GetValue(PlotNameProperty); }
            set { this.SetValue(PlotNameProperty, value); }
        }
        /// <summary>
        /// Gets or sets the PlotYearId
        /// </summary>
        public int? PlotYearId
        {
            // Harvest year of the plot; compare with ActionYearId to see the mismatch on each row.
            get { return this.GetValue(PlotYearIdProperty); }
            set { this.SetValue(PlotYearIdProperty, value); }
        }
        /// <summary>
        /// Gets or sets the StartingDate
        /// </summary>
        public DateTime? StartingDate
        {
            // Nullable, so an operation without a start date still appears in the list.
            get { return this.GetValue(StartingDateProperty); }
            set { this.SetValue(StartingDateProperty, value); }
        }
    }
}
