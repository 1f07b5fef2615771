namespace Lanlavik.PV.Core.Parcels.Plot.Synthesis
{
    /// <summary>
    /// The harvest chart whose series was clicked, which the harvest cockpit item's doughnut detail shows. Each chart has
    /// three names: the one the chart's click sets, the one the doughnut's figures read and the one the detail's
    /// visibility reads.
    /// </summary>
    public enum HarvestVisifireOrigin
    {
        /// <summary>The harvest of the actions, delivered and stocked.</summary>
        Delay = 0,

        /// <summary>The invoiced harvest, delivered and stocked (valued at the PMV with the stock price kind).</summary>
        Invoicing = 1,

        /// <summary>The picked and autoconsumed harvest.</summary>
        Incomes = 2,

        /// <summary>The harvest series' click.</summary>
        Price = Delay,

        /// <summary>The harvest series, for the detail's visibility.</summary>
        Action = Delay,

        /// <summary>The invoice series' click.</summary>
        Invoice = Invoicing,

        /// <summary>The invoice series, for the detail's visibility (the PMV detail).</summary>
        Stock = Invoicing,

        /// <summary>The picking and autoconsumption series' click.</summary>
        PickingAutoconsumption = Incomes,

        /// <summary>The picking and autoconsumption series, for the detail's visibility.</summary>
        Unit = Incomes,
    }
}
