/*
 * Event data through which a handler can supply a WPF CommandBindingCollection with extra command
 * bindings.
 */
using System;
using System.Windows.Input;

namespace Lanlavik.PV.Core.Map.UIMapForm
{
    public class NeedAdditionalCommandBindingsEventArgs : EventArgs
    {
        #region  --  Propriétés  --

        public CommandBindingCollection CommandBindings { get; set; }

        #endregion
    }
}
