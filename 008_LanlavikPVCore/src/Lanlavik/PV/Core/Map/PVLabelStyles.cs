using System;
using System.Collections.Generic;
using Lanlavik.IC.Core;
using Lanlavik.PV.Common.Map.Labels;

namespace Lanlavik.PV.Core.Map
{
    /// <summary>
    /// The label styles of a <see cref="PVMapEngine"/>: the label aspect of each sheet (by sheet id), and the placing of a
    /// label style over the point aspect it labels.
    /// </summary>
    public class PVLabelStyles : Dictionary<Guid, LabelAspect>
    {
        /// <summary>Draws the labels of that style above the icon of their point, whose height is given in tenths of a
        /// millimetre (as point aspects give it).</summary>
        public void UpdateAspectPoint3d(LabelStyleRef labelStyle, double pointHeight)
        {
            labelStyle.OffsetY = pointHeight / 10d;
        }
    }
}
