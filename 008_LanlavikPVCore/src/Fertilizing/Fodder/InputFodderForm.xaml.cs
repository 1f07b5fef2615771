/*
 * WPF code-behind for a form that attaches an InputFodderModule when it is constructed, hands data
 * loading to that module, and stops previous-value copying in the fodder list for the FodderKindId
 * column. The constructor has to call InitializeComponent first, so that xInputFodderList exists
 * before its event is wired.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using Lanlavik.PV.Core;
using Lanlavik.PV.Common;
using Lanlavik.PV.Core.UIEntityForm;
using Lanlavik.PV.Common.Advice;
using Lanlavik.PV.Common.Parcel;
using Lanlavik.Windows.Controls;
using Lanlavik.Windows.Data;

namespace Lanlavik.PV.Core.Fertilizing.Fodder
{
    public partial class InputFodderForm : UIEntityForm.UIEntityForm
    {
        #region Private methods

        private void InitializeModule()
        {
            this.Module = new InputFodderModule();
        }

        #endregion

        #region Properties
        /// <summary>
        /// The setter writes the same instance into both base slots. The getter casts
        /// InternalModule back, so a value of another type placed there through the base would make
        /// this getter throw.
        /// </summary>
        public new InputFodderModule Module
        {
            get { return (InputFodderModule)this.InternalModule; }
            set
            {
                this.InternalPVModule = value;
                this.InternalModule = value;
            }
        }
        #endregion

        #region Constructors
        public InputFodderForm()
        {
            InitializeComponent();
            this.InitializeModule();
            xInputFodderList.PreviousDataValueCopying += new EventHandler<PreviousDataValueCopyingEventArgs>(PreviousDataValueCopying);
        }
        #endregion


        #region Protected methods

        /// <summary>
        /// Always reports success; an exception from Module.LoadData propagates instead of turning
        /// into false.
        /// </summary>
        protected override bool LoadData()
        {            
            this.Module.LoadData();
            return true;
        }
        #endregion
        #region Private methods

        private void PreviousDataValueCopying(object sender, PreviousDataValueCopyingEventArgs e)
        {
            // Only a column whose binding path is FodderKindId is marked handled; every other
            // column is left as it was.
            if (DataGridColumnHelper.GetBindingPath(e.CurrentColumn).Equals("FodderKindId")) e.Handled = true;
        }

        #endregion
    }
}
