/*
 * Backs an input-assistance screen that updates a domain threshold on an UpdateThreshold entity.
 * Choosing an AssistanceThresholdConcept maps it to a ThresholdConcept, and that change loads the
 * current domain value and the Lanlavik default through IThresholdService. Typing ReadablePassword
 * stores its PBKDF2 hash in Password. Execute validates the entity, asks for an authorized-access
 * check only when PercentageIncrease is above 20, confirms with the user, then saves through
 * IInputAssistanceActionService. ResetData clears the inputs for a new edit.
 */
using Lanlavik.ComponentModel;
using Lanlavik.Data;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.Assistance;
using Lanlavik.PV.Common.Threshold;
using Lanlavik.Resources;
using Lanlavik.Rights;
using Lanlavik.Windows;
using Lanlavik.Windows.Data;
using Lanlavik.Windows.Data.Internal;
using Lanlavik.Windows.Data.PropertyDescription;
using System;
using System.Text;
using System.Windows;

namespace Lanlavik.PV.Core.Assistance.InputAssistanceAction
{
    /// <summary>
    /// Most values are EntityValueProperty fields bound to the UpdateThreshold entity that Execute
    /// validates and saves. PercentageIncrease and AssistanceThresholdConcept are ViewValueProperty
    /// fields, whose generic signature has no entity type.
    /// </summary>
    public class UpdateThresholdView : EntityViewBase<UpdateThreshold>
    {
        #region Fields

        /// <summary>
        /// UpdateThresholdViewInstance 实例的字段定义
        /// </summary>
        public static readonly EntityInstanceProperty<UpdateThreshold, UpdateThresholdView> UpdateThresholdViewInstance =
            new EntityInstanceProperty<UpdateThreshold, UpdateThresholdView>();

        /// <summary>
        /// ThresholdConcept 字段定义
        /// </summary>
        public static readonly EntityValueProperty<UpdateThreshold, UpdateThresholdView, Nullable<ThresholdConcept>> ThresholdConceptProperty =
            new EntityValueProperty<UpdateThreshold, UpdateThresholdView, Nullable<ThresholdConcept>>("ThresholdConcept");

        /// <summary>
        /// LanlavikThreshold 字段定义
        /// </summary>
        public static readonly EntityValueProperty<UpdateThreshold, UpdateThresholdView, Nullable<int>> LanlavikThresholdProperty =
            new EntityValueProperty<UpdateThreshold, UpdateThresholdView, Nullable<int>>("LanlavikThreshold");

        /// <summary>
        /// CurrentDomainThreshold 字段定义
        /// </summary>
        public static readonly EntityValueProperty<UpdateThreshold, UpdateThresholdView, Nullable<int>> CurrentDomainThresholdProperty =
            new EntityValueProperty<UpdateThreshold, UpdateThresholdView, Nullable<int>>("CurrentDomainThreshold");

        /// <summary>
        /// NewDomainThreshold 字段定义
        /// </summary>
        public static readonly EntityValueProperty<UpdateThreshold, UpdateThresholdView, Nullable<int>> NewDomainThresholdProperty =
            new EntityValueProperty<UpdateThreshold, UpdateThresholdView, Nullable<int>>("NewDomainThreshold");

        /// <summary>
        /// PercentageIncrease 字段定义
        /// </summary>
        public static readonly ViewValueProperty<UpdateThresholdView, int> PercentageIncreaseProperty =
            new ViewValueProperty<UpdateThresholdView, int>("PercentageIncrease");

        /// <summary>
        /// Password 字段定义
        /// </summary>
        public static readonly EntityValueProperty<UpdateThreshold, UpdateThresholdView, string> PasswordProperty =
            new EntityValueProperty<UpdateThreshold, UpdateThresholdView, string>("Password");

        /// <summary>
        /// ReadablePassword 字段定义
        /// </summary>
        public static readonly EntityValueProperty<UpdateThreshold, UpdateThresholdView, string> ReadablePasswordProperty =
            new EntityValueProperty<UpdateThreshold, UpdateThresholdView, string>("ReadablePassword");

        /// <summary>
        /// AssistanceThresholdConcept 字段定义
        /// </summary>
        public static readonly ViewValueProperty<UpdateThresholdView, Nullable<AssistanceThresholdConcept>> AssistanceThresholdConceptProperty =
            new ViewValueProperty<UpdateThresholdView, Nullable<AssistanceThresholdConcept>>("AssistanceThresholdConcept");

        #endregion // Fields

        #region UpdateThresholdView 初始化

        /// <summary>
        /// Registered once for the type, each lambda forwards to the handler of the view carried in
        /// e.EntityView, so every instance reacts to its own changes without subscribing itself.
        /// </summary>
        static UpdateThresholdView()
        {
            // Starts a chain: setting AssistanceThresholdConcept sets ThresholdConcept, whose
            // handler then reloads both displayed thresholds.
            UpdateThresholdView.AssistanceThresholdConceptProperty.Changed += (s, e) => e.EntityView.AssistanceThresholdConceptProperty_Changed(s, e);
            UpdateThresholdView.ThresholdConceptProperty.Changed += (s, e) => e.EntityView.ThresholdConceptProperty_Changed(s, e);
            UpdateThresholdView.ReadablePasswordProperty.Changed += (s, e) => e.EntityView.ReadablePasswordProperty_Changed(s, e);
        }

        #endregion // UpdateThresholdView 构造函数

        #region Properties

        /// <summary>
        /// The DependOn attributes list the three properties this derived right is computed from.
        /// </summary>
        [DependOn("LanlavikThreshold")]
        [DependOn("NewDomainThreshold")]
        [DependOn("PercentageIncrease")]
        public RightType PercentageIncreaseRightType
        {
            get
            {
                // Editing is allowed only once a Lanlavik default is loaded and the user has given
                // a new threshold or a nonzero increase. For example, with LanlavikThreshold 50,
                // NewDomainThreshold null and PercentageIncrease 0, the result is Read.
                if (this.LanlavikThreshold.HasValue)
                {
                    if (this.NewDomainThreshold.HasValue || this.PercentageIncrease != 0)
                    {
                        return RightType.Modifying;
                    }
                }
                return RightType.Read;
            }
        }

        [DependOn("PercentageIncrease")]
        public RightType PasswordRightType
        {
            get
            {
                // Uses the same 20 boundary as Execute, so the password field becomes editable
                // exactly when Execute will require it. At 20 it stays Read; at 21 it becomes
                // Modifying.
                if (this.PercentageIncrease <= 20)
                {
                    return RightType.Read;
                }
                return RightType.Modifying;
            }
        }

        public int PercentageIncrease
        {
            get { return base.GetValue(UpdateThresholdView.PercentageIncreaseProperty); }
            set { base.SetValue(UpdateThresholdView.PercentageIncreaseProperty, value); }
        }

        public AssistanceThresholdConcept? AssistanceThresholdConcept
        {
            get { return base.GetValue(UpdateThresholdView.AssistanceThresholdConceptProperty); }
            set { base.SetValue(UpdateThresholdView.AssistanceThresholdConceptProperty, value); }
        }

        public ThresholdConcept? ThresholdConcept
        {
            get { return base.GetValue(UpdateThresholdView.ThresholdConceptProperty); }
            set { base.SetValue(UpdateThresholdView.ThresholdConceptProperty, value); }
        }

        public int? LanlavikThreshold
        {
            get { return base.GetValue(UpdateThresholdView.LanlavikThresholdProperty); }
            set { base.SetValue(UpdateThresholdView.LanlavikThresholdProperty, value); }
        }

        public int? CurrentDomainThreshold
        {
            get { return base.GetValue(UpdateThresholdView.CurrentDomainThresholdProperty); }
            set { base.SetValue(UpdateThresholdView.CurrentDomainThresholdProperty, value); }
        }

        public int? NewDomainThreshold
        {
            get { return base.GetValue(UpdateThresholdView.NewDomainThresholdProperty); }
            set { base.SetValue(UpdateThresholdView.NewDomainThresholdProperty, value); }
        }

        public string Password
        {
            get { return base.GetValue(UpdateThresholdView.PasswordProperty); }
            set { base.SetValue(UpdateThresholdView.PasswordProperty, value); }
        }

        public string ReadablePassword
        {
            get { return base.GetValue(UpdateThresholdView.ReadablePasswordProperty); }
            set { base.SetValue(UpdateThresholdView.ReadablePasswordProperty, value); }
        }

        #endregion // Properties

        #region Methods

        /// <summary>
        /// Readables the password property_ changed.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The <see cref="UpdatablePropertyChangedEventArgs{UpdateThreshold,UpdateThresholdView,System.String}"/> instance containing the event data.</param>
        private void ReadablePasswordProperty_Changed(object sender, UpdatablePropertyChangedEventArgs<UpdateThreshold, UpdateThresholdView, string> e)
        {
            // A null or empty entry clears the stored hash rather than hashing an empty string.
            if (string.IsNullOrEmpty(this.ReadablePassword))
            {
                this.Password = null;
                return;
            }
            // Only the hash is kept in Password, and Execute sends that value to
            // CheckAuthorizedAccess.
            this.Password = Pbkdf2EncodingHelper.HashPassword(this.ReadablePassword);
        }

        /// <summary>
        /// Assistances the threshold concept property_ changed.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The <see cref="UpdatablePropertyChangedEventArgs{UpdateThreshold,UpdateThresholdView,System.Nullable{AssistanceThresholdConcept}}"/> instance containing the event data.</param>
        private void AssistanceThresholdConceptProperty_Changed(object sender, UpdatablePropertyChangedEventArgs<UpdateThreshold, UpdateThresholdView, Nullable<AssistanceThresholdConcept>> e)
        {
            if (this.AssistanceThresholdConcept.HasValue)
            {
                // Converts between the two enum types through their string values. Each
                // AssistanceThresholdConcept member therefore needs a ThresholdConcept member with
                // the same string value.
                this.ThresholdConcept = EnumHelperPV.EnumValueOf<ThresholdConcept>(EnumHelperPV.StringValueOf(this.AssistanceThresholdConcept.Value));
            }
            else
            {
                this.ThresholdConcept = null;
            }
        }

        /// <summary>
        /// Thresholds the concept property_ changed.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The <see cref="UpdatablePropertyChangedEventArgs{UpdateThreshold,UpdateThresholdView,System.Nullable{ThresholdConcept}}"/> instance containing the event data.</param>
        internal void ThresholdConceptProperty_Changed(object sender, UpdatablePropertyChangedEventArgs<UpdateThreshold, UpdateThresholdView, Nullable<ThresholdConcept>> e)
        {
            // The module supplies both the threshold service and the current configuration type
            // used by both loads.
            InputAssistanceActionModule module = this.Module as InputAssistanceActionModule;

            // Loaded with the flag true. Its value becomes CurrentDomainThreshold. The result of
            // the check is not used to stop here, so only the default load below can end the
            // method early.
            BusinessResult<Lanlavik.PV.Common.Threshold.Threshold> currentDomainThreshold = module.InstanceOf<IThresholdService>()
                .LoadThreshold(e.CurrentValue, module.CurrentServiceProvider.CurrentConfigurationType, true);
            this.CheckBusinessResult(currentDomainThreshold);


            // The last argument false loads the vendor default, which is shown as
            // LanlavikThreshold.
            BusinessResult<Lanlavik.PV.Common.Threshold.Threshold> lanlavikThreshold = module.InstanceOf<IThresholdService>()
                .LoadThreshold(e.CurrentValue, module.CurrentServiceProvider.CurrentConfigurationType, false);
            // If the default cannot be loaded, the method returns and both displayed thresholds
            // keep their previous values.
            if (!this.CheckBusinessResult(lanlavikThreshold))
            {
                return;
            }

            // For SD, both displayed thresholds are cleared even though the loads succeeded.
            if (e.CurrentValue == Common.Threshold.ThresholdConcept.SD)
            {
                this.LanlavikThreshold = null;
                this.CurrentDomainThreshold = null;
            }
            else
            {
                // A displayed threshold is Value times BlockValue. For example, Value 5 and
                // BlockValue 10 give 50.
                this.LanlavikThreshold = lanlavikThreshold.Value.Value * lanlavikThreshold.Value.BlockValue;
                // If no current domain threshold exists, this is null. Execute then shows
                // LanlavikThreshold in the confirmation instead.
                this.CurrentDomainThreshold = currentDomainThreshold.Value != null ? currentDomainThreshold.Value.Value * currentDomainThreshold.Value.BlockValue : (int?)null;
            }
        }

        /// <summary>
        /// Executes this instance.
        /// </summary>
        /// <returns></returns>
        public bool Execute()
        {
            // A password is needed only when the increase is above 20, matching PasswordRightType.
            bool needCheckPassword = false;
            if (this.PercentageIncrease > 20)
            {
                needCheckPassword = true;
            }

            // Validates the entity's threshold data first and passes whether the password is
            // required. Any errors are reported through CheckBusinessResult, and the method
            // returns false.
            if (!this.CheckBusinessResult(AssistanceActionRule.CheckThresholdData(this.UpdatingEntity, needCheckPassword)))
            {
                return false;
            }

            if (needCheckPassword)
            {
                // Checks the hashed Password from the entity, which
                // ReadablePasswordProperty_Changed keeps in step with ReadablePassword.
                var bResult = this.Module.InstanceOf<IInputAssistanceActionService>().CheckAuthorizedAccess(this.UpdatingEntity.Password);
                // This step fails only if the service call itself fails. A successful call that
                // returns false is handled next.
                if (!this.CheckBusinessResult(bResult))
                {
                    return false;
                }
                if (!bResult.Value)
                {
                    // The error is attached to ReadablePassword, the field the user typed, not to
                    // the hash.
                    bResult.AddError(() => this.ReadablePassword, BusinessErrorKindsPV.FieldRef.Required, "Core.Assistance.Message.PasswordError");
                    this.CheckBusinessResult(bResult);
                    return false;
                }
            }

            // The message names the concept through the resource key
            // Common.Threshold.ThresholdConcept plus the enum name. It shows the current value, or
            // the Lanlavik default when no current value exists, followed by the new value.
            if (DialogBox.Confirm(ApplicationResources.Instance.GetString("Core.Assistance.Message.ConfirmUpdateThreshold",
                ApplicationResources.Instance.GetString("Common.Threshold.ThresholdConcept." + this.ThresholdConcept.ToString()), this.CurrentDomainThreshold.HasValue ? this.CurrentDomainThreshold.Value.ToString() : this.LanlavikThreshold.ToString(), this.NewDomainThreshold.ToString())) == MessageBoxResult.OK)
            {
                // The save runs only after the user confirms. Cancelling, or a failed save, falls
                // through to return false.
                if (this.CheckBusinessResult(this.Module.InstanceOf<IInputAssistanceActionService>().UpdateThreshold(this.UpdatingEntity)))
                {
                    DialogBox.ShowInformation(ApplicationResources.Instance.GetString("Core.Assistance.Message.SuccessMessage"));
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Resets the data.
        /// </summary>
        public void ResetData()
        {
            // Editing begins before the fields are cleared.
            this.BeginEdit();
            this.ThresholdConcept = null;
            this.NewDomainThreshold = null;
            // Clearing AssistanceThresholdConcept also sets ThresholdConcept to null through its
            // handler.
            this.AssistanceThresholdConcept = null;
            // Setting an empty string makes ReadablePasswordProperty_Changed set Password to null.
            this.ReadablePassword = string.Empty;
        }

        #endregion // Methods
    }
}
