namespace Lanlavik.PV.Common
{
    /// <summary>The customer organisation ("urbanisation client") the installation serves.</summary>
    public enum CustomerKind
    {
        Undefined = 0,
        /// <summary>A farm or a group of farms.</summary>
        FarmOrGroup = 1,
        /// <summary>An organism serving farms.</summary>
        Organism = 2,
        /// <summary>A client of an organism.</summary>
        Client = 3,
        /// <summary>A dairy manufacturer.</summary>
        DairyManufacturer = 4,
        /// <summary>A co-piloting customer.</summary>
        CoPilote = 5,
        /// <summary>A French national customer.</summary>
        France = 6
    }
}
