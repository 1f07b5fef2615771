using System.Xml.Serialization;

namespace Lanlavik.PV.Engine.Printing.Map
{
    /// <summary>How a printed map page is framed.</summary>
    [XmlInclude(typeof(ClientView))]
    [XmlInclude(typeof(ZoomOn))]
    [XmlInclude(typeof(View))]
    public abstract class ViewBase
    {
    }
}
