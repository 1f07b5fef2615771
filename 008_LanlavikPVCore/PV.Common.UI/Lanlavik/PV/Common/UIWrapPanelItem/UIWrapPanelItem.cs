using System.Windows.Controls;

namespace Lanlavik.PV.Common.UIWrapPanelItem
{
    /// <summary>
    /// One block of a form laid out in a wrap panel: a title above its content.
    /// </summary>
    public class UIWrapPanelItem : HeaderedContentControl
    {
    }
}
