namespace Lanlavik.Data
{
    /// <summary>Error kinds of the synchronisation of plots and actions (numbers chosen past the other sync kinds).</summary>
    public static partial class BusinessErrorKindsPV
    {
        public static partial class Sync
        {
            /// <summary>Conflicts met by the synchronisation of plots.</summary>
            public static class PlotRef
            {
                public const int DeletedExistingPlotCode = 7101;
                public const int DeletedExistingPlotExternalId = 7102;
                public const int DeletedExistingPlotTraceabilityCode = 7103;
                public const int DeletedMainPlot = 7104;
                public const int InvalidPacAssociatedPlot = 7105;
                public const int InvalidSoilKindPlot = 7106;
                public const int UsedOtherCreditCostPlot = 7107;
                public const int UsedPlot = 7108;
            }

            /// <summary>Conflicts met by the synchronisation of actions.</summary>
            public static class ActionRef
            {
                public const int AllDeletedPlotsAction = 7201;
                public const int AllNoCropPlotsAdviceAction = 7202;
                public const int DeletedActionPlotGrowthStages = 7203;
                public const int DeletedActionPlots = 7204;
                public const int HarvestAndPlotsInconsistency = 7205;
                public const int HarvestBotanicalSpeciesInconsistency = 7206;
                public const int PlotSurfaceUnitInconsistency = 7207;
                public const int UnavailableFarmLabor = 7208;
                public const int UnavailableProdFact = 7209;
            }

            /// <summary>Conflicts met by the synchronisation of islets.</summary>
            public static class IsletRef
            {
                /// <summary>A deleted islet is still used (by plots).</summary>
                public const int UsedIslet = 7301;

                /// <summary>An islet was deleted whose code another islet now takes.</summary>
                public const int DeletedExistingIsletCode = 7302;
            }

            /// <summary>Conflicts met by the synchronisation of cadastral plots.</summary>
            public static class CadastralPlotRef
            {
                /// <summary>A cadastral plot of another farm group is used.</summary>
                public const int UsedFarmGroupCadastralPlot = 7401;
            }
        }
    }
}
