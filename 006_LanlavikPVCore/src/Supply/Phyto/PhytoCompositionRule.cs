using Lanlavik.PV.Common.Supply.Phyto;

namespace Lanlavik.PV.Core.Supply.Phyto
{
    /// <summary>
    /// Contains all the rules for processing phyto data
    /// </summary>
    public static class PhytoCompositionRule
    {
        /// <summary>
        /// Initialize dafault values of phyto composition
        /// </summary>
        /// <param name="phytoComposition">Phyto Composition</param>
        public static void InitializeDefautValues(PhytoComposition phytoComposition)
        {
            // A fresh Id is set on every call, replacing any existing one, so call this only for
            // new compositions.
            phytoComposition.Id = System.Guid.NewGuid();
        }
    }
}
