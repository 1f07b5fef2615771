namespace Lanlavik.PV.Common.Fertilizing.FertiCeiling
{
    /// <summary>Parts of a fertilization ceiling read besides its row.</summary>
    [System.Flags] public enum FertiCeilingInfoLevel
    {
        None = 0,
        General = 1,
        CropGroup = 2,
        Details = 4,
        All = General | CropGroup | Details,
        /// <summary>The ceiling's description (its calculation mode, pasture returns and crop flag).</summary>
        Description = 8,
        Full = All,
        /// <summary>The ceiling's own data (the ferti-ceiling screen's name of <see cref="General"/>).</summary>
        SelfFertiCeiling = General,
        /// <summary>The ceiling's crop groups (the ferti-ceiling screen's name of <see cref="CropGroup"/>).</summary>
        FertiCeilingCropGroups = CropGroup,
        /// <summary>What the ferti-ceiling screen loads first: the ceilings' own data (<see cref="SelfFertiCeiling"/>).</summary>
        StandardInfo = SelfFertiCeiling
    }
}
