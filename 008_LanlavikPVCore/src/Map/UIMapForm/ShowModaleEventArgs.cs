/*
 * Event data that carries a dialog result for a modal display.
 */
using Lanlavik.Windows;
using System;

namespace Lanlavik.PV.Core.Map.UIMapForm
{
    public class ShowModaleEventArgs : EventArgs
    {
        #region  --  Propriétés  --

        public DialogResult DialogResult { get; set; }

        #endregion
    }
}
