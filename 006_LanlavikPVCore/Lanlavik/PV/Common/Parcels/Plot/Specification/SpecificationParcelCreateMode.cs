namespace Lanlavik.PV.Common.Parcels.Plot.Specification
{
    /// <summary>When plots created under a specification are kept.</summary>
    public enum SpecificationParcelCreateMode
    {
        KeepCreationAfterValidation = 0
    }
}
