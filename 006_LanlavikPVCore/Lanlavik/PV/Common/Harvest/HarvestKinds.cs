namespace Lanlavik.PV.Common.Harvest
{
    /// <summary>Kind of harvest (product).</summary>
    public enum HarvestKinds
    {
        None = 0,
        Rendement = 1,
        Culture = 2,
        TechnicalIntervention = 3,
        FieldCrop = 4,
        Vegetable = 5,
        Main = 6,
        MainProduct = Main,
        Plot = 7,
        /// <summary>A movement of harvested product (the harvest prints count the quantities moved).</summary>
        Movement = 8,
        /// <summary>The harvest of a plot (the harvest unit of the delivery notes is the plot harvest's).</summary>
        PLOT = Plot,
        /// <summary>The main harvest of a plot, whose quantity is its realized yield.</summary>
        Harvest = Main,
        Principal = Main,
        /// <summary>The harvest of a pasture (grazing), whose botanical species the import checks; number chosen.</summary>
        Pasture = 9,
        MainHarvestYield = 10
    }
}
