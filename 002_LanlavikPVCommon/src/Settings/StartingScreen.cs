namespace Lanlavik.PV.Common.Settings
{
    /// <summary>The screen the application opens on (PV.DefaultFilterSettings.StartingScreenId; the ids are chosen).</summary>
    public enum StartingScreen
    {
        MainMenu = 1,
        Fields = 2,
        CropPlanning = 3,
        Production = 4,
        Map = 5,
        List = 6,
        Planning = 7,
        Farms = 8,
        SamplingMap = 9,
        CropMap = 10,
        Scouting = 11,
        /// <summary>The farm screen (the initialisation's default settings open on it).</summary>
        Farm = Farms
    }
}
