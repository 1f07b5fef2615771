using System;

namespace Lanlavik.PV.Common.Parcels.Islet
{
    /// <summary>Kinds of islet, as flags.</summary>
    [Flags]
    public enum PVIsletKinds
    {
        Undefined = 0,
        Main = 1,
        Secondary = 2
    }
}
