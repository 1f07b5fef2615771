using System;

namespace Lanlavik.PV.Common.List.AnimalCategory
{
    /// <summary>
    /// The kinds of animal category, as flags: an animal category's kind id is one of these values, and the lookup filter
    /// combines several of them (None: no kind chosen).
    /// </summary>
    [Flags]
    public enum AnimalCategoryKinds
    {
        None = 0,
        Cattle = 1,
        Ovine = 2,
        Goat = 4,
        Porcine = 8,
        Equine = 16,
        Poultry = 32,
        Rabbit = 64,
        Other = 128,
        Ostrich = 256
    }
}
