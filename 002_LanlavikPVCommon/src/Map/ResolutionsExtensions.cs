namespace Lanlavik.PV.Common.Map
{
    /// <summary>The dots per inch of a map print's resolution.</summary>
    public static class ResolutionsExtensions
    {
        /// <summary>100, 200 or 300 dots per inch, as the resolution's name says.</summary>
        public static int GetDpi(this Resolutions resolution)
        {
            switch (resolution)
            {
                case Resolutions._300DPI:
                    return 300;
                case Resolutions._200DPI:
                    return 200;
                default:
                    return 100;
            }
        }
    }
}
