namespace Lanlavik.PV.Common.Guidance
{
    /// <summary>Which reference lines a filter keeps, by what they are attached to.</summary>
    public enum ReferenceLineAttachment
    {
        /// <summary>All the lines.</summary>
        None,
        /// <summary>The lines attached to no guidance.</summary>
        Free,
        /// <summary>The lines attached to a guidance.</summary>
        Attached,
        /// <summary>The lines of a plot.</summary>
        Plot,
    }
}
