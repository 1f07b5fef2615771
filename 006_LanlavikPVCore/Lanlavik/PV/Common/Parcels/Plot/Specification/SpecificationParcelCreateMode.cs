namespace Lanlavik.PV.Common.Parcels.Plot.Specification
{
    /// <summary>When plots created under a specification are kept.</summary>
    public enum SpecificationParcelCreateMode
    {
        KeepCreationAfterValidation = 0,
        /// <summary>The plot generator always keeps the specification on the generated plots (number chosen).</summary>
        Always = 1,
        /// <summary>The plot generator keeps the specification only on plots keeping their crop, or with a perennial
        /// crop (number chosen).</summary>
        OnlyCrop = 2
    }
}
