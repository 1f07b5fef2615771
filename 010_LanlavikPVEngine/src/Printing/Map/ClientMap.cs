using System;
using System.Drawing;

namespace Lanlavik.PV.Engine.Printing.Map
{
    /// <summary>
    /// One printed map page as the client draws it: the active sheet, how the map is framed (a
    /// <see cref="ClientView"/>, a <see cref="ZoomOn"/> or a <see cref="View"/>), the device size of the image and,
    /// for printing zones, the page number.
    /// </summary>
    public class ClientMap
    {
        public Guid ActiveSheetId { get; set; }

        public ViewBase View { get; set; }

        public Size DeviceSize { get; set; }

        public int? PageNumber { get; set; }
    }
}
