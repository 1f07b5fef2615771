namespace Lanlavik.PV.Common.Fertilizing
{
    /// <summary>Development level of the crop at the start of the nitrogen balance.</summary>
    public enum FertiNBalanceStartDevelopmentLevel
    {
        MidWinter,
        LoopDevLevel4
    }
}
