/*
 * Event data that carries a dialog result for a plot-merge dialog.
 */
using Lanlavik.Windows;
using System;

namespace Lanlavik.PV.Core.Map.UIMapForm
{
    public class MergePlotDialogEventArgs : EventArgs
    {
        #region  --  Propriétés  --

        public DialogResult DialogResult { get; set; }

        #endregion

        #region  --  Constructeurs  --

        public MergePlotDialogEventArgs()
        {
            // Starts as YES, so the result reads YES unless a handler changes it.
            DialogResult = Windows.DialogResult.YES;
        }

        #endregion
    }
}
