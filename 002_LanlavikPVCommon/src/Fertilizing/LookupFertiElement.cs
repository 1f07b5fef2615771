namespace Lanlavik.PV.Common.Fertilizing
{
    /// <summary>A fertilizing element as the element lookup lists it: the element, its icon's resource id and its tooltip.</summary>
    public class LookupFertiElement
    {
        public FertiElements FertiElement { get; set; }

        /// <summary>The resource id of the element's icon (empty for an element without one).</summary>
        public string ResourceId { get; set; }

        public string ToolTip { get; set; }
    }
}
