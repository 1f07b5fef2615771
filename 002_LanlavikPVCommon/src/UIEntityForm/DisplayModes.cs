namespace Lanlavik.PV.Common.UIEntityForm
{
    /// <summary>The display modes of a screen, by their stored id (PV.Format_DisplayMode.DisplayModeId); None (0) for an unknown one.</summary>
    public enum DisplayModes
    {
        None = 0,
        Text = 1,
        Map = 2,
        ImageSmall = 3,
        ImageNormal = 4,
        ImageLarge = 5,
        TimeLineOneWeek = 6,
        TimeLineTwoWeeks = 7,
        TimeLineOneMonth = 8,
        Form = 9
    }
}
