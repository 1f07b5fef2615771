using System;
using Lanlavik.IC.Core;

namespace Lanlavik.PV.Core.Map
{
    /// <summary>
    /// The label style of a sheet of the map as the label renderer draws it (<see cref="PVMapEngine.GetLabelSheetStyles"/>).
    /// </summary>
    public class LabelSheetStyles
    {
        public LabelSheetStyles(Guid sheetId, LabelAspectRendererAttribs aspectAttribs)
        {
            SheetId = sheetId;
            AspectAttribs = aspectAttribs;
        }

        /// <summary>Id of the sheet.</summary>
        public Guid SheetId { get; }

        /// <summary>What the labels of the sheet are drawn with.</summary>
        public LabelAspectRendererAttribs AspectAttribs { get; }
    }
}
