/*
 * Event data for a cut action that holds only a settable IsValidate flag.
 */
using System;

namespace Lanlavik.PV.Core.Map.UIMapForm
{
    public class CutEventArgs : EventArgs
    {
        #region  --  Propriétés  --

        public bool IsValidate { get; set; }

        #endregion
    }
}
