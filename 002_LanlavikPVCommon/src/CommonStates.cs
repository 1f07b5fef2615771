using Lanlavik;

namespace Lanlavik.PV.Common
{
    /// <summary>The states the client's modules share: a grouped input (several plots at once), a module opened from a
    /// ferti plot, from a plot or from the action history, shown in a modal form, or shown on the time line.</summary>
    public static class CommonStates
    {
        public static readonly State GroupedInputState = new State("GroupedInput");

        public static readonly State OpenFromFertiPlot = new State("OpenFromFertiPlot");

        public static readonly State OpenFromPlotState = new State("OpenFromPlot");

        public static readonly State OpenFromActionHistoryState = new State("OpenFromActionHistory");

        public static readonly State UIModaleFormState = new State("UIModaleForm");

        public static readonly State TimeLineModeState = new State("TimeLineMode");
    }
}
