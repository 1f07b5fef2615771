// Stand-in for the maker's framework class Lanlavik.Progiciel.Data.Licence.Activity: one activity granted by the licence.
namespace Lanlavik.Progiciel.Data.Licence
{
    public class Activity
    {
        /// <summary>The activity's code (the data value of the product's activity kind).</summary>
        public string Code { get; set; }

        public string Label { get; set; }
    }
}
