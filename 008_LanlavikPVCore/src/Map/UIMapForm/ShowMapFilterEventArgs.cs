/*
 * Event data for showing the map filter, carrying the current sheet kind and settable InError and
 * Cancel flags.
 */
using Lanlavik.PV.Common.Map;
using System;

namespace Lanlavik.PV.Core.Map.UIMapForm
{
    public class ShowMapFilterEventArgs : EventArgs
    {
        #region  --  Propriétés  --

        public SheetBusinessKindKind CurrentSheetBusinessKindKind { get; set; }

        public bool InError { get; set; }

        public bool Cancel { get; set; }

        #endregion
    }
}
