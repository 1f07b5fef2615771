namespace Lanlavik.PV.Common.Map
{
    /// <summary>
    /// The formats a printing zone is printed on (PV.PrintingZone.PrintingFormat): each page dimension in portrait or
    /// landscape, with or without the legends, and the free zone. The screens list the values 0 to 20; the order is chosen.
    /// </summary>
    public enum PredefinedPrintingFormats
    {
        FreePrintingZone = 0,
        A4Portrait = 1,
        A4Landscape = 2,
        A4PortraitWithLegends = 3,
        A4LandscapeWithLegends = 4,
        A3Portrait = 5,
        A3Landscape = 6,
        A3PortraitWithLegends = 7,
        A3LandscapeWithLegends = 8,
        A2Portrait = 9,
        A2Landscape = 10,
        A2PortraitWithLegends = 11,
        A2LandscapeWithLegends = 12,
        A1Portrait = 13,
        A1Landscape = 14,
        A1PortraitWithLegends = 15,
        A1LandscapeWithLegends = 16,
        A0Portrait = 17,
        A0Landscape = 18,
        A0PortraitWithLegends = 19,
        A0LandscapeWithLegends = 20
    }
}
