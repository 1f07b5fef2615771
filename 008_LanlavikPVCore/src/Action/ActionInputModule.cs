using System;

using Lanlavik.IC.Common;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.Action;
using Lanlavik.PV.Common.Parcel;
using Lanlavik.PV.Core.UIEntityForm;
using Lanlavik.Windows.Controls;
using Lanlavik.Windows.Lookups;

namespace Lanlavik.PV.Core.Action
{
    /// <summary>Action module</summary>
    public partial class InputActionModule : PVModule<Common.Action.Action, InputAction.ActionView>, ICropProvider
    {
    }

    #region Nested type: AddActionEventArgs

    /// <summary>
    /// EventArgs for <see cref="InputActionModule.AddActionButtonClick" /> event
    /// </summary>
    public class AddActionEventArgs : EventArgs
    {
    }

    #endregion Nested types

    #region Nested type: FertilizeCoeffEventArgs

    /// <summary>
    /// EventArgs for <see cref="InputActionModule.FertilizerCoeffValidation" /> event
    /// </summary>
    public class FertilizerCoeffEventArgs : EventArgs
    {
        /// <summary>Gets or sets Action</summary>
        /// <returns>Action</returns>
        public Common.Action.Action Action { get; set; }

        /// <summary>Gets or sets ValidatedProcess</summary>
        /// <returns>Result of validation</returns>
        public bool ValidatedProcess { get; set; }
    }

    #endregion Nested types

    #region Nested type: SplitEventArgs

    /// <summary>
    /// EventArgs for <see cref="InputActionModule.SplitsChanged" /> event
    /// </summary>
    public class SplitEventArgs : EventArgs
    {
    }
    #endregion Nested types
}
