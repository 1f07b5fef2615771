namespace Lanlavik.PV.Common.Tfi
{
    /// <summary>The signed answer of the ministry service to a signed TFI query.</summary>
    public class MinistrySignedTfiTreatment
    {
        public string Id { get; set; }

        public string DigitalSignature { get; set; }

        public MinistryTfiTreatment MinistryTfiTreatment { get; set; }
    }
}
