namespace Lanlavik.PV.Core.Fertilizing
{
    /// <summary>
    /// Values of the fertilization screens.
    /// </summary>
    public static class PVFertilizing
    {
        /// <summary>
        /// Steps of the ferti input, by the index of their tab in the ferti detail control (the module's current tab
        /// index): the organic products are the previous intakes' tab, the elementary units the doses before the crop's
        /// intakes (N, P, K, CaO, MgO, S).
        /// </summary>
        public enum InputFertiStepIndex
        {
            ORGANIC_PRODUCTS = 8,
            ELEMENTARY_UNITS = 9
        }
    }
}
