using Lanlavik.ComponentModel;
using Lanlavik.Data;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.Assistance;
using Lanlavik.PV.Common.Contracts;
using Lanlavik.Resources;
using Lanlavik.Windows;
using Lanlavik.Windows.Data;
using Lanlavik.Windows.Data.PropertyDescription;
using System.Windows;

namespace Lanlavik.PV.Core.Assistance.InputAssistanceAction
{
    /// <summary>
    /// Data view for <see cref="UpdateActionThreshold"/>
    /// </summary>
    public class UpdateActionThresholdView : EntityViewBase<UpdateActionThreshold>
    {
        /// <summary>
        /// Instances of <see cref="UpdateActionThreshold"/> handled by <see cref="UpdateActionThresholdView"/>
        /// </summary>
        public static readonly EntityInstanceProperty<UpdateActionThreshold, UpdateActionThresholdView> UpdateActionThresholdViewInstance = new();

        /// <summary>
        /// Property LanlavikPlotCount for instances of <see cref="UpdateActionThreshold"/>
        /// </summary>
        public static readonly EntityValueProperty<UpdateActionThreshold, UpdateActionThresholdView, int?> LanlavikPlotCountProperty = new("LanlavikPlotCount");

        /// <summary>
        /// Property LanlavikProdFactCount for instances of <see cref="UpdateActionThreshold"/>
        /// </summary>
        public static readonly EntityValueProperty<UpdateActionThreshold, UpdateActionThresholdView, int?> LanlavikProdFactCountProperty = new("LanlavikProdFactCount");

        /// <summary>
        /// Property LanlavikTotalSize for instances of <see cref="UpdateActionThreshold"/>
        /// </summary>
        public static readonly EntityValueProperty<UpdateActionThreshold, UpdateActionThresholdView, int?> LanlavikTotalSizeProperty = new("LanlavikTotalSize");

        /// <summary>
        /// Property NewDomainPlotCount for instances of <see cref="UpdateActionThreshold"/>
        /// </summary>
        public static readonly EntityValueProperty<UpdateActionThreshold, UpdateActionThresholdView, int?> NewDomainPlotCountProperty = new("NewDomainPlotCount");

        /// <summary>
        /// Property NewDomainProdFactCount for instances of <see cref="UpdateActionThreshold"/>
        /// </summary>
        public static readonly EntityValueProperty<UpdateActionThreshold, UpdateActionThresholdView, int?> NewDomainProdFactCountProperty = new("NewDomainProdFactCount");

        /// <summary>
        /// Property NewDomainTotalSize for instances of <see cref="UpdateActionThreshold"/>
        /// </summary>
        public static readonly EntityValueProperty<UpdateActionThreshold, UpdateActionThresholdView, int?> NewDomainTotalSizeProperty = new("NewDomainTotalSize");

        /// <summary>
        /// Property CurrentDomainPlotCount for instances of <see cref="UpdateActionThreshold"/>
        /// </summary>
        public static readonly EntityValueProperty<UpdateActionThreshold, UpdateActionThresholdView, int?> CurrentDomainPlotCountProperty = new("CurrentDomainPlotCount");

        /// <summary>
        /// Property CurrentDomainProdFactCount for instances of <see cref="UpdateActionThreshold"/>
        /// </summary>
        public static readonly EntityValueProperty<UpdateActionThreshold, UpdateActionThresholdView, int?> CurrentDomainProdFactCountProperty = new("CurrentDomainProdFactCount");

        /// <summary>
        /// Property CurrentDomainTotalSize for instances of <see cref="UpdateActionThreshold"/>
        /// </summary>
        public static readonly EntityValueProperty<UpdateActionThreshold, UpdateActionThresholdView, int?> CurrentDomainTotalSizeProperty = new("CurrentDomainTotalSize");

        /// <summary>
        /// Property Password for instances of <see cref="UpdateActionThreshold"/>
        /// </summary>
        public static readonly EntityValueProperty<UpdateActionThreshold, UpdateActionThresholdView, string> PasswordProperty = new("Password");

        /// <summary>
        /// Property ReadablePassword for instances of <see cref="UpdateActionThreshold"/>
        /// </summary>
        public static readonly EntityValueProperty<UpdateActionThreshold, UpdateActionThresholdView, string> ReadablePasswordProperty = new("ReadablePassword");

        static UpdateActionThresholdView()
        {
            ((UpdatablePropertyDescriptor<UpdateActionThreshold, UpdateActionThresholdView, string>)ReadablePasswordProperty).Changed += (s, e) => e.EntityView.ReadablePasswordProperty_Changed(s, e);
        }

        /// <summary>
        /// Gets or sets the LanlavikPlotCount
        /// </summary>
        public int? LanlavikPlotCount
        {
            get { return this.GetValue(LanlavikPlotCountProperty); }
            set { this.SetValue(LanlavikPlotCountProperty, value); }
        }
        /// <summary>
        /// Gets or sets the LanlavikProdFactCount
        /// </summary>
        public int? LanlavikProdFactCount
        {
            get { return this.GetValue(LanlavikProdFactCountProperty); }
            set { this.SetValue(LanlavikProdFactCountProperty, value); }
        }
        /// <summary>
        /// Gets or sets the LanlavikTotalSize
        /// </summary>
        public int? LanlavikTotalSize
        {
            get { return this.GetValue(LanlavikTotalSizeProperty); }
            set { this.SetValue(LanlavikTotalSizeProperty, value); }
        }
        /// <summary>
        /// Gets or sets the CurrentDomainPlotCount
        /// </summary>
        public int? CurrentDomainPlotCount
        {
            get { return this.GetValue(CurrentDomainPlotCountProperty); }
            set { this.SetValue(CurrentDomainPlotCountProperty, value); }
        }
        /// <summary>
        /// Gets or sets the CurrentDomainProdFactCount
        /// </summary>
        public int? CurrentDomainProdFactCount
        {
            get { return this.GetValue(CurrentDomainProdFactCountProperty); }
            set { this.SetValue(CurrentDomainProdFactCountProperty, value); }
        }
        /// <summary>
        /// Gets or sets the CurrentDomainTotalSize
        /// </summary>
        public int? CurrentDomainTotalSize
        {
            get { return this.GetValue(CurrentDomainTotalSizeProperty); }
            set { this.SetValue(CurrentDomainTotalSizeProperty, value); }
        }
        /// <summary>
        /// Gets or sets the NewDomainPlotCount
        /// </summary>
        public int? NewDomainPlotCount
        {
            get { return this.GetValue(NewDomainPlotCountProperty); }
            set { this.SetValue(NewDomainPlotCountProperty, value); }
        }
        /// <summary>
        /// Gets or sets the NewDomainProdFactCount
        /// </summary>
        public int? NewDomainProdFactCount
        {
            get { return this.GetValue(NewDomainProdFactCountProperty); }
            set { this.SetValue(NewDomainProdFactCountProperty, value); }
        }
        /// <summary>
        /// Gets or sets the NewDomainTotalSize
        /// </summary>
        public int? NewDomainTotalSize
        {
            get { return this.GetValue(NewDomainTotalSizeProperty); }
            set { this.SetValue(NewDomainTotalSizeProperty, value); }
        }
        /// <summary>
        /// Gets or sets the Password
        /// </summary>
        public string Password
        {
            get { return this.GetValue(PasswordProperty); }
            set { this.SetValue(PasswordProperty, value); }
        }
        /// <summary>
        /// Gets or sets the ReadablePassword
        /// </summary>
        public string ReadablePassword
        {
            get { return this.GetValue(ReadablePasswordProperty); }
            set { this.SetValue(ReadablePasswordProperty, value); }
        }

        /// <summary>
        /// Keeps Password in step with ReadablePassword so that only a hashed value is ever held in
        /// Password, the field the service check reads from UpdatingEntity.
        /// </summary>
        private void ReadablePasswordProperty_Changed(object sender, UpdatablePropertyChangedEventArgs<UpdateActionThreshold, UpdateActionThresholdView, string> e)
        {
            // A null or emptied box clears the hash, so a password typed earlier and then erased
            // cannot still be sent.
            if (string.IsNullOrEmpty(ReadablePassword))
            {
                Password = null;
            }
            else
            {
                // The plain text stays in ReadablePassword; only this PBKDF2 result is stored in
                // Password.
                Password = Pbkdf2EncodingHelper.HashPassword(ReadablePassword);
            }
        }

        /// <summary>
        /// Order of steps: data rules, then password check, then confirmation, then update. Returns
        /// true only when the operator confirmed and the update succeeded; every earlier failure
        /// returns false.
        /// </summary>
        public bool Execute()
        {
            // Rules run first so that incomplete or invalid limits never reach the service.
            if (!CheckBusinessResult(AssistanceActionRule.CheckActionThresholdData(UpdatingEntity)))
            {
                return false;
            }

            var result = Module.InstanceOf<IInputAssistanceActionService>().CheckAuthorizedAccess(UpdatingEntity.Password);
            // A failed call stops here; a refused password gets its error attached to
            // ReadablePassword so it shows on the field the operator typed into.
            if (!CheckBusinessResult(result))
            {
                return false;
            }
            if (!result.Value)
            {
                result.AddError(() => ReadablePassword, BusinessErrorKindsPV.FieldRef.Required, "Core.Assistance.Message.PasswordError");
                // Second check shows the error just added to the result.
                CheckBusinessResult(result);
                return false;
            }

            // Each current value falls back to its Lanlavik value when the domain has none of its
            // own. For example, CurrentDomainPlotCount null and LanlavikPlotCount 50 shows "50". A
            // null new value prints as an empty string, because Nullable ToString gives "" for
            // null.
            var resultMessage = ApplicationResources.Instance.GetString("Core.Assistance.Message.ConfirmUpdateActionThreshold",
            CurrentDomainPlotCount.HasValue ? CurrentDomainPlotCount.Value.ToString()
            : LanlavikPlotCount.ToString(),
            CurrentDomainProdFactCount.HasValue ? CurrentDomainProdFactCount.Value.ToString()
            : LanlavikProdFactCount.ToString(),
            CurrentDomainTotalSize.HasValue ? CurrentDomainTotalSize.Value.ToString()
            : LanlavikTotalSize.ToString(),
            NewDomainPlotCount.ToString(),
            NewDomainProdFactCount.ToString(),
            NewDomainTotalSize.ToString());

            // The && means UpdateActionDomainSettings runs only after OK; cancelling leaves the
            // settings untouched.
            if (DialogBox.Confirm(resultMessage) == MessageBoxResult.OK && CheckBusinessResult(Module.InstanceOf<IInputAssistanceActionService>().UpdateActionDomainSettings(UpdatingEntity)))
            {
                DialogBox.ShowInformation(ApplicationResources.Instance.GetString("Core.Assistance.Message.SuccessMessage"));
                return true;
            }

            return false;

        }
        /// <summary>
        /// Returns the form to its starting state for a new entry.
        /// </summary>
        public void ResetData()
        {
            // BeginEdit comes first so the assignments below fall inside the edit.
            this.BeginEdit();
            // Through the Changed handler this also sets Password to null.
            ReadablePassword = string.Empty;
            // New limits start from the Lanlavik values, so the operator edits up from them rather
            // than from empty.
            NewDomainPlotCount = LanlavikPlotCount;
            NewDomainProdFactCount = LanlavikProdFactCount;
            // Total size starts blank, so it has to be entered each time.
            NewDomainTotalSize = null;
        }
    }
}
