/*
 * Hosts a modal dialog for editing the fortnight meadow-presence rows of an average livestock
 * entry. The constructor builds the XAML tree, creates the module that holds the data and attaches
 * a key handler. ShowModal sets the title and the edit right on that module and has it load the
 * data before the dialog opens. The F7 handler reads the focused text box's binding path to find
 * the row index and the field, then copies the previous row's value into the current row.
 */
using Lanlavik.PV.Common.Fertilizing.AverageLivestock;
using Lanlavik.Rights;
using Lanlavik.Windows;
using Lanlavik.Windows.Controls;
using Lanlavik.Windows.Data.Internal;
using Lanlavik.Windows.Data.PropertyDescription;
using System;
using System.Windows;
using System.Windows.Data;
using System.Windows.Input;

namespace Lanlavik.PV.Core.Fertilizing.AverageLivestock
{
    public partial class InputDailyDurationMeadowPresenceForm : Lanlavik.Progiciel.Windows.UIForm
    {
        /// <summary>
        /// Creates the module through the factory and stores it as the form's internal module; the
        /// Module property casts it back, so this must run before Module is read, which the
        /// constructor ensures.
        /// </summary>
        private void InitializeModule()
        {
            this.InternalModule = (IUIModule)global::Lanlavik.Windows.Data.UIModuleFactory.CreateModule<InputDailyDurationMeadowPresenceModule>();
        }

        public InputDailyDurationMeadowPresenceModule Module
        {
            get
            {
                return ((InputDailyDurationMeadowPresenceModule)(this.InternalModule));
            }
        }

        /// <summary>
        /// Order matters: InitializeComponent builds the controls, then the module is created, and
        /// only then is the key handler attached.
        /// </summary>
        public InputDailyDurationMeadowPresenceForm()
        {
            this.InitializeComponent();

            // Insert code required on object creation below this point.
            InitializeModule();
            this.PreviewKeyDown += InputDailyDurationMeadowPresenceForm_PreviewKeyDown;
        }

        /// <summary>
        /// Sets the title and the right, loads the data into the module, then blocks in ShowDialog
        /// and returns its result; loading first means the bindings see the filled rows once the
        /// window appears.
        /// </summary>
        public DialogResult ShowModal(string formTitle, Guid? averageLivestockId, decimal meadowPresence, bool canModifyPresenceOnFarm)
        {
            // Le titre m'expliquant ce que l'on veut justement modifier.
            #region Title
            this.Title = ApplicationResources.Instance.GetString("Core.Fertilizing.AverageLivestock.InputDailyDurationMeadowPresenceForm.FormTitle");
            // With a non-null formTitle, the composed resource receives formTitle and the default
            // title as arguments; otherwise the default title stands alone.
            if (formTitle != null)
            {
                this.Title = ApplicationResources.Instance.GetString("Core.Fertilizing.AverageLivestock.InputDailyDurationMeadowPresenceForm.FormTitleComposed", formTitle, this.Title);
            }
            #endregion

            // Si l'utilisateur a les droits d'editer les champs "IsPresentOnFarm" et "QuantityOfGrass" on lui donne la possibilité. Sinon on ferme les champs.
            #region Droits 
            this.Module.IsPresentOnFarmRightType = canModifyPresenceOnFarm ? RightType.Edit : RightType.ReadOnly;
            #endregion

            this.Module.LoadData(averageLivestockId, meadowPresence);
            
            return this.ShowDialog();
        }




        #region Event Handler
        /// <summary>
        /// Runs in the preview phase, so F7 is seen before the text box handles it. Rows are
        /// indexed 0 to 23, so preIndex and nextIndex wrap: index 0 gives 23 before it, and 23
        /// gives 0 after it.
        /// </summary>
        private void InputDailyDurationMeadowPresenceForm_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.F7)
            {
                if (e.OriginalSource is ExtendedTextBox txtBox)
                {
                    // The binding path of the focused box gives both the row and the field; for a
                    // path ending in "[5].CourseTime", curIndex is 5, preIndex 4, nextIndex 6 and
                    // the field is CourseTime.
                    string path = BindingOperations.GetBindingExpression(txtBox, global::System.Windows.Controls.TextBox.TextProperty).ParentBinding.Path.Path;
                    if (!String.IsNullOrEmpty(path) && path.Contains("[") && path.Contains("]"))
                    {
                        var curIndex = Convert.ToInt32(path.Substring(path.IndexOf('[') + 1, path.IndexOf(']') - path.IndexOf('[') - 1), System.Globalization.CultureInfo.InvariantCulture);
                        var preIndex = curIndex == 0 ? 23 : curIndex - 1;
                        var nextIndex = curIndex == 23 ? 0 : curIndex + 1;

                        switch (path.Substring(path.LastIndexOf('.') + 1))
                        {
                            case "DailyDurationMeadowPresence":
                                // Row 0 has no row above it to copy from, so F7 there changes
                                // nothing even though preIndex would be 23; the copy also needs a
                                // value in the row above.
                                if (curIndex != 0)
                                    if (this.Module.CurrentItem.FortnightMeadowPresences[preIndex].DailyDurationMeadowPresence.HasValue)
                                    {
                                        // The edit is wrapped in BeginEdit/EndEdit and done only
                                        // when the value differs, so an equal value leaves the row
                                        // untouched.
                                        if (this.Module.CurrentItem.FortnightMeadowPresences[curIndex].DailyDurationMeadowPresence != this.Module.CurrentItem.FortnightMeadowPresences[preIndex].DailyDurationMeadowPresence.Value)
                                        {
                                            this.Module.CurrentItem.FortnightMeadowPresences[curIndex].BeginEdit();
                                            this.Module.CurrentItem.FortnightMeadowPresences[curIndex].DailyDurationMeadowPresence = this.Module.CurrentItem.FortnightMeadowPresences[preIndex].DailyDurationMeadowPresence.Value;
                                            this.Module.CurrentItem.FortnightMeadowPresences[curIndex].EndEdit();
                                        }
                                        // Focus moves to the next control only when the next row
                                        // already has a value and the current row is not the last
                                        // one.
                                        if (this.Module.CurrentItem.FortnightMeadowPresences[nextIndex].DailyDurationMeadowPresence.HasValue && curIndex != 23)
                                        {
                                            txtBox.MoveFocus(new TraversalRequest(FocusNavigationDirection.Next));
                                        }
                                    }
                                break;
                            // Same copy-from-previous-row rule as above, applied to the CourseTime
                            // field.
                            case "CourseTime":
                                if (curIndex != 0)
                                    if (this.Module.CurrentItem.FortnightMeadowPresences[preIndex].CourseTime.HasValue)
                                    {
                                        if (this.Module.CurrentItem.FortnightMeadowPresences[curIndex].CourseTime != this.Module.CurrentItem.FortnightMeadowPresences[preIndex].CourseTime.Value)
                                        {
                                            this.Module.CurrentItem.FortnightMeadowPresences[curIndex].BeginEdit();
                                            this.Module.CurrentItem.FortnightMeadowPresences[curIndex].CourseTime = this.Module.CurrentItem.FortnightMeadowPresences[preIndex].CourseTime.Value;
                                            this.Module.CurrentItem.FortnightMeadowPresences[curIndex].EndEdit();
                                        }
                                        if (this.Module.CurrentItem.FortnightMeadowPresences[nextIndex].CourseTime.HasValue && curIndex != 23)
                                        {
                                            txtBox.MoveFocus(new TraversalRequest(FocusNavigationDirection.Next));
                                        }
                                    }
                                break;
                        }
                        // The key is marked handled whenever the path holds an index, even when
                        // the field matches neither case or nothing was copied.
                        e.Handled = true;
                    }
                }
            }
        }
        #endregion Event Handler
    }
}
