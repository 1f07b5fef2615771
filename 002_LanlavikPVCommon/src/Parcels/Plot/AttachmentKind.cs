namespace Lanlavik.PV.Common.Parcels.Plot
{
    /// <summary>What a plot's crop is attached to (how it shows in the crop plan).</summary>
    public enum AttachmentKind
    {
        None = 0,
        NotVisible = 1,
        Planting = 2,
        FarmlandOrFarm = 3,
        Other = 4,
        /// <summary>A species attached by association (the label rules of the N balance set it apart).</summary>
        Association = 5,
        /// <summary>Crop list filter: no filter on the attachment.</summary>
        Default = None,
        /// <summary>Crop list filter: the crops of organic farming, with no filter on the attachment either.</summary>
        Organic = 6,
        Undefined = 7,
        Forest = 8,

        // The names the 007 plot services give: the vine attachments whose plots carry planted grapes (cadastre,
        // plantation plan, mixed...) are the planting; a plot is attached to the farmland (linked to its main plot) or not
        // (not visible); a harvested crop is the other kind the crop consistency check opposes to planting; none is
        // specified on a new plot. Which name stands for which kind is chosen.
        Cadastre = Planting,
        Ped = Planting,
        AgriculturalCulture = Planting,
        Mixed = Planting,
        PlantationPlanMapObject = Planting,
        Rignola = Planting,
        Atlas = Planting,
        Attached = FarmlandOrFarm,
        LinkedToPlot = FarmlandOrFarm,
        NotAttached = NotVisible,
        Harvesting = Other,
        NotSpecified = None,
        NoPlotLinked = None,
        NotApplicable = None,
        /// <summary>The name the smartphone plot merge gives the crops attached to plantings (their planted grapes).</summary>
        Group = Planting,
        // The plot input's names (008 Parcels): the planted rows whose plots carry planted grapes (Rowed, PlantedGrape)
        // are the planting; an orchard's regrowth is read only, its trees the forest kind (chosen). A crop sown under
        // the main crop (Undersown) or before it (PreviousUndersown), which the grouped plot filter tells apart, takes
        // the next numbers.
        Rowed = Planting,
        PlantedGrape = Planting,
        Orchard = Forest,
        Undersown = 9,
        PreviousUndersown = 10,
        /// <summary>A main plot no daughter plot covers (PV.Plot.AttachmentKindId 1, as the plot adder's comment gives it;
        /// the covered ones are 3).</summary>
        Free = NotVisible,
        // The names the Parcels screens of the client give (008 src/Parcels): numbers past the last.
        AttachmentOnly = 11,
        CROP = 12,
        Classic = 13,
        Dropped = 14,
        Ground = 15,
        Intermediate = 16,
        ItemIsMotherPlant = 17,
        ItemWithMotherPlant = 18,
        LikeMainCrop = 19,
        Main = 20,
        Nothing = 21,
        Pac = 22,
        PermanentGrass = 23,
        Plot = 24,
        Species = 25,
        Standalone = 26,
        TREE = 27,
        UnderShipping = 28,
        Undetached = 29,
        Vine = 30,
        // Names the supply, fertilizing and economic screens use; numbers chosen past the others.
        Combined = 31,
        Interculture = 32,
        AllOrNone = 33,
        // Names the List, Third, Analysis, Equipment, Right, Characteristic and Harvest screens give (aliases of the values
        // they mean, or numbers chosen past the others)
        Automatic = 34,
        /// <summary>An undersown crop attached outside the last technical year (the plot screen locks its next crop: the number past the others).</summary>
        NotInLastTechnicalYear = 35
    }
}
