namespace Lanlavik.PV.Common.Localization
{
    /// <summary>
    /// Domain ids per language and country. The values are not contiguous (108 is absent), so don't
    /// derive them arithmetically.
    /// </summary>
    public static class LanlavikDomainList
    {
        public static readonly int LanlavikDomainFrFr = 101;
        public static readonly int LanlavikDomainEnGb = 102;
        public static readonly int LanlavikDomainNlBe = 103;
        public static readonly int LanlavikDomainFrBe = 104;
        public static readonly int LanlavikDomainFrCh = 105;
        public static readonly int LanlavikDomainFrCa = 106;
        public static readonly int LanlavikDomainNlNl = 107;
        public static readonly int LanlavikDomainItIt = 109;
        public static readonly int LanlavikDomainEsEs = 110;
        public static readonly int LanlavikDomainPtPt = 111;
        public static readonly int LanlavikDomainEnCa = 7836;
        public static readonly int LanlavikDomainRoRo = 8482;
        public static readonly int LanlavikDomainDeCh = 19325;
    }
}
