// Stand-in for the Visifire chart library's enum Visifire.Charts.LabelStyles (assembly WPFVisifire.Charts, not served by
// NuGet): where a chart's data point shows its label; the plot synthesis' crop distribution doughnut puts it inside.
namespace Visifire.Charts
{
    public enum LabelStyles
    {
        /// <summary>The label is drawn inside the data point's shape.</summary>
        Inside = 1
    }
}
