/*
 * A module exposing its selected ids as a settable Guid list.
 */
using System;
using System.Collections.Generic;

namespace Lanlavik.PV.Core.UI
{
    public interface ISelectionModule
    {
        List<Guid> SelectedIds { get; set; }
    }
}
