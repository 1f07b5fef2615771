namespace Lanlavik.PV.Common.List.Crop
{
    /// <summary>Kinds of the norm crops (PV.NormCrop.NormCropKindId, read as its number). The first commit gives no
    /// numbers: they are chosen in the order the PER synthesis names the kinds.</summary>
    public enum NormCropKinds
    {
        CommonCropKind = 1,
        Grain = 2,
        Vegetable = 3,
        Other = 4
    }
}
