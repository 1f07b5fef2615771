namespace Lanlavik.PV.Common.List.Crop
{
    /// <summary>The values of a PAC crop's NeedAdditionalData (PV.PACCrop.NeedAdditionalData, a smallint).</summary>
    public static class NeedAdditionalDataKind
    {
        /// <summary>The crop asks for no additional data (the client resets the PAC data of the plot on it).</summary>
        public const short NoData = 0;
    }
}
