namespace Lanlavik.PV.Common
{
    /// <summary>
    /// Ids of the functions (rights) the seed screen asks the function manager for by name. Each is the id the
    /// neighbouring supply screens check with the same meaning: the seeds of a farm group ("43") and of the domain, with
    /// no farm group ("45"), as <see cref="Right.RightsList"/> names them (the other supplies check "112" and "111" the
    /// same way); the block right the other supplies' farm-group-required check starts from ("19"); the varieties'
    /// creation ("92", as the variety lookup checks it); the stock and price of supplies ("10245") and the prices
    /// ("143"), whose ribbon button the phyto and other supply screens switch the same way.
    /// </summary>
    public static class CommonValues
    {
        /// <summary>The seeds of a farm group.</summary>
        public const string INPUTSEEDFUNCTIONCODE = "43";

        /// <summary>The seeds of the domain (with no farm group).</summary>
        public const string INPUTSEEDPERMITFUNCTIONCODE = "45";

        /// <summary>The block right: a farm group is required only where it is granted.</summary>
        public const string BLOCKFUNCTIONCODE = "19";

        /// <summary>The varieties (their creation from the seed screen).</summary>
        public const string VARIETYSEEDFUNCTIONCODE = "92";

        /// <summary>The stocks and prices of the supplies.</summary>
        public const string STOCKPRICESUPPLY = "10245";

        /// <summary>The prices of the supplies (the economic management).</summary>
        public const string PRICEINPUTSEEDFUNCTION = "143";
    }
}
