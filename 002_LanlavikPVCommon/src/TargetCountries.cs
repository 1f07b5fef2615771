namespace Lanlavik.PV.Common
{
    /// <summary>Countries the solution targets, named by the licence's country code.</summary>
    public enum TargetCountries
    {
        None = 0,
        FR,
        BE,
        CH,
        ES,
        PT,
        GR,
        EG,
        TZ,
        CA,
        QC,
        ON,
        EU,
        OTHERS,
        GERMANY,
        FRANCE = FR,
        Undefined = 15,
        Spain = ES,

        /// <summary>The United States (number chosen).</summary>
        USA = 16,
        // Names the List, Third, Analysis, Equipment, Right, Characteristic and Harvest screens give (aliases of the values
        // they mean, or numbers chosen past the others)
        ES_MI = 17,
        /// <summary>Italy (number chosen), and the soil and analysis screens' names of Italy and Canada.</summary>
        IT = 18,
        Italy = IT,
        CA_Canada = CA,
        /// <summary>The location provider's names: France, and Monaco (number chosen), whose addresses hold cities only.</summary>
        France = FR,
        MC = 19,
        Monaco = MC
    }
}
