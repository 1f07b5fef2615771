namespace Lanlavik.PV.Core.Map.Config.SheetBusinessKind
{
    using Lanlavik.PV.Common;
    using Lanlavik.PV.Common.Map;
    using Lanlavik.PV.Common.Right;
    using Lanlavik.Progiciel.Windows;
    using Lanlavik.Windows;
    using Lanlavik.Windows.Rights;

    /// <summary>
    /// Input sheet business kind type form
    /// </summary>
    public partial class InputSheetBusinessKindTypeForm : UIForm, IInputSheetBusinessKindTypeForm
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="InputSheetBusinessKindTypeForm"/> class.
        /// </summary>
        public InputSheetBusinessKindTypeForm()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Gets an indication of the right of vector vs vector remote choice
        /// </summary>
        public static bool CanManageVectorRemoteRightType =>
            FunctionManagerClientHelper.HasRight(FunctionManager.Instance, "286", Lanlavik.Rights.RightKind.Write) &
                FunctionManagerClientHelper.HasRight(FunctionManager.Instance, "279", Lanlavik.Rights.RightKind.Write);

        /// <summary>
        /// Show the modal
        /// </summary>
        /// <param name="sheetBusinessKindType">The sheet business kind type</param>
        /// <returns>The form result</returns>
        public DialogResult ShowModal(out SheetBusinessKindType sheetBusinessKindType)
        {
            // Without both write rights the dialog is never shown and the result is always OK with
            // a plain vector sheet, so callers cannot tell this apart from a user choice.
            if (!CanManageVectorRemoteRightType)
            {
                sheetBusinessKindType = SheetBusinessKindType.Vector;
                return DialogResult.OK;
            }

            Title = ApplicationResources.Instance.GetString("Core.Map.Config.SheetBusinessKind.InputSheetBusinessKindTypeControl.Title");
            var dialogResult = ShowDialog(false);

            // Only Cancel yields None; any other dialog result is read from the radio buttons.
            if (dialogResult == DialogResult.Cancel)
            {
                sheetBusinessKindType = SheetBusinessKindType.None;
                return dialogResult;
            }

            // IsChecked is a nullable bool, so an indeterminate or unset state counts as not
            // checked and falls through to a plain vector sheet.
            if (xVectorRemoteChoice.IsChecked.HasValue &&
                xVectorRemoteChoice.IsChecked.Value)
            {
                sheetBusinessKindType = SheetBusinessKindType.VectorRemote;
                return dialogResult;
            }

            // Plain vector is the default whenever the remote choice is not checked.
            sheetBusinessKindType = SheetBusinessKindType.Vector;

            return dialogResult;
        }
    }
}
