namespace Lanlavik.PV.Core.Action
{
    /// <summary>
    /// Names of the tables of the PV schema that the harvest movement loader and the action supply SQL error handler
    /// build their queries and violations with: the columns (table-qualified, as a query builder takes them), the
    /// aliases the loader reads them back under, and the entity properties the violations are set on. Those two files
    /// name it <c>PV</c> through an alias: a class <c>Lanlavik.PV.ActionSupportHarvest</c> (or <c>Action</c>, <c>Plot</c>)
    /// would hide the entities and <c>System.Action</c> from every file of a <c>Lanlavik.PV...</c> namespace.
    /// </summary>
    internal static class PVSchema
    {
        /// <summary>The table PV.Action.</summary>
        internal static class Action
        {
            internal static class Fields
            {
                internal const string EndingDate = "PV.Action.EndingDate";
                internal const string HarvestYearId = "PV.Action.HarvestYearId";
            }

            /// <summary>The properties of the action entity.</summary>
            internal static class Properties
            {
                internal const string ActionSupplies = "ActionSupplies";
            }
        }

        /// <summary>The table PV.Plot.</summary>
        internal static class Plot
        {
            internal static class Fields
            {
                internal const string Name = "PV.Plot.Name";
                internal const string FarmId = "PV.Plot.FarmId";
            }

            internal static class FieldNames
            {
                /// <summary>The alias of the plot's name in a query that reads other names too.</summary>
                internal const string PlotName = "PlotName";
            }
        }

        /// <summary>The table PV.Harvest.</summary>
        internal static class Harvest
        {
            internal static class Fields
            {
                internal const string Name = "PV.Harvest.Name";
                internal const string BotanicalSpeciesId = "PV.Harvest.BotanicalSpeciesId";
            }

            internal static class FieldNames
            {
                /// <summary>The alias of the harvest's name in a query that reads other names too.</summary>
                internal const string HarvestName = "HarvestName";
            }
        }

        /// <summary>The table PV.ActionSupport_Harvest (the quantity of a harvest gathered on a plot by an action).</summary>
        internal static class ActionSupportHarvest
        {
            internal static class Fields
            {
                internal const string UnitId = "PV.ActionSupport_Harvest.UnitId";
                internal const string SupportId = "PV.ActionSupport_Harvest.SupportId";
            }
        }

        /// <summary>The table PV.ActionSupport_HarvestMovement (a delivery of a harvest gathered on a plot).</summary>
        internal static class ActionSupportHarvestMovement
        {
            internal static class Fields
            {
                internal const string Code = "PV.ActionSupport_HarvestMovement.Code";
                internal const string ThirdId = "PV.ActionSupport_HarvestMovement.ThirdId";
                internal const string Quantity = "PV.ActionSupport_HarvestMovement.Quantity";
                internal const string HarvestId = "PV.ActionSupport_HarvestMovement.HarvestId";
            }
        }

        /// <summary>The production factors of an action (its supplies, harvests...): the properties of their entities.</summary>
        internal static class ActionSupport_ProdFact
        {
            internal static class Properties
            {
                internal const string ProdFactId = "ProdFactId";

                /// <summary>The target of a supply, as the action screens and diagnoses name it.</summary>
                internal const string ActionSupplyTargetId = "ActionSupplyTargetId";

                /// <summary>The treatment kind of a supply.</summary>
                internal const string ActionSupplyTreatmentKindId = "TreatmentKindId";
            }
        }
    }
}
