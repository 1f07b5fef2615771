namespace Lanlavik.PV.Common.Third.Farm
{
    /// <summary>PLVH (plant and livestock health) data of a farm (a PV.FarmPLVH row): its community, farm mode, region kind and a comment.</summary>
    public class FarmPLVH
    {
        public int? CommunityId { get; set; }

        public int? FarmModeId { get; set; }

        public int? RegionKindId { get; set; }

        public string Comment { get; set; }
    }
}
