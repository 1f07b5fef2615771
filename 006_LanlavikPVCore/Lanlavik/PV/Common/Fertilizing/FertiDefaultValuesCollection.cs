namespace Lanlavik.PV.Common.Fertilizing
{
    public class FertiDefaultValuesCollection : System.Collections.Generic.List<FertiDefaultValues>
    {
        public FertiDefaultValuesCollection() { }

        /// <summary>A collection of the given default values (the default values screen saves its current one so).</summary>
        public FertiDefaultValuesCollection(params FertiDefaultValues[] fertiDefaultValues) : base(fertiDefaultValues) { }
    }
}
