namespace Lanlavik.PV.Common.Map
{
    /// <summary>
    /// How the scale of a map print is chosen; stored by number (ScaleKindId) in the map printing settings.
    /// Absolute: the scale of the settings; ZoneScale: one fixed scale for every printing zone; otherwise the scale
    /// follows what is printed.
    /// </summary>
    public enum ScaleKind
    {
        Relative = 0,
        Absolute = 1,
        ZoneScale = 2,
        /// <summary>The scale the user typed (Absolute).</summary>
        UserDefined = Absolute,
        /// <summary>A fixed scale, editable (Absolute).</summary>
        Fixed = Absolute,
        /// <summary>The scale follows what is printed (Relative).</summary>
        Global = Relative
    }
}
