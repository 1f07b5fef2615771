using System;
using System.Globalization;
using System.CodeDom.Compiler;

using Lanlavik.Windows.Data;
using Lanlavik.Windows.Data.PropertyDescription;
using Lanlavik.PV.Common.Third.Farm;

namespace Lanlavik.PV.Core.Third.Farm.InputFarm {
    /// <summary>
    /// Display structure of <see cref="SyncBasketDetail"/>
    /// </summary>
    public class SyncBasketDetailView : EntityViewBase<SyncBasketDetail> {
        /// <summary>
        /// Entity instance
        /// </summary>
        [GeneratedCodeAttribute("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityInstanceProperty<SyncBasketDetail, SyncBasketDetailView> SyncBasketDetailViewInstance = new EntityInstanceProperty<SyncBasketDetail, SyncBasketDetailView>();

        /// <summary>
        /// Input / Output property descriptor
        /// </summary>
        [GeneratedCodeAttribute("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityValueProperty<SyncBasketDetail, SyncBasketDetailView, string> CompanyLaborNameProperty = new EntityValueProperty<SyncBasketDetail, SyncBasketDetailView, string>("CompanyLaborName");

        /// <summary>
        /// Input / Output property descriptor
        /// </summary>
        [GeneratedCodeAttribute("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityValueProperty<SyncBasketDetail, SyncBasketDetailView, string> CompanyLaborFirstNameProperty = new EntityValueProperty<SyncBasketDetail, SyncBasketDetailView, string>("CompanyLaborFirstName");

        /// <summary>
        /// Input / Output property descriptor
        /// </summary>
        [GeneratedCodeAttribute("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityValueProperty<SyncBasketDetail, SyncBasketDetailView, DateTime?> LastSyncDateProperty = new EntityValueProperty<SyncBasketDetail, SyncBasketDetailView, DateTime?>("LastSyncDate");

        /// <summary>
        /// Input / Output property descriptor
        /// </summary>
        [GeneratedCodeAttribute("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityValueProperty<SyncBasketDetail, SyncBasketDetailView, Boolean?> IsInOldBasketProperty = new EntityValueProperty<SyncBasketDetail, SyncBasketDetailView, Boolean?>("IsInOldBasket");

        /// <summary>
        /// Input / Output property descriptor
        /// </summary>
        [GeneratedCodeAttribute("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityValueProperty<SyncBasketDetail, SyncBasketDetailView, Boolean?> IsSyncSuccessProperty = new EntityValueProperty<SyncBasketDetail, SyncBasketDetailView, Boolean?>("IsSyncSuccess");

        /// <summary>
        /// Initializes a new instance
        /// </summary>
        public SyncBasketDetailView() {
        }

        /// <summary>
        /// Name of the company labor
        /// </summary>
        [GeneratedCodeAttribute("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public string CompanyLaborName {
            get { return this.GetValue<string>(CompanyLaborNameProperty); }
            set { this.SetValue<string>(CompanyLaborNameProperty, value); }
        }

        /// <summary>
        /// First name of the company labor
        /// </summary>
        [GeneratedCodeAttribute("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public string CompanyLaborFirstName {
            get { return this.GetValue<string>(CompanyLaborFirstNameProperty); }
            set { this.SetValue<string>(CompanyLaborFirstNameProperty, value); }
        }

        /// <summary>
        /// Date of the last synchronization
        /// </summary>
        [GeneratedCodeAttribute("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public DateTime? LastSyncDate {
            get { return this.GetValue<DateTime?>(LastSyncDateProperty); }
            set { this.SetValue<DateTime?>(LastSyncDateProperty, value); }
        }

        /// <summary>
        /// Indicates whether the detail is in the old basket
        /// </summary>
        [GeneratedCodeAttribute("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public Boolean? IsInOldBasket {
            get { return this.GetValue<Boolean?>(IsInOldBasketProperty); }
            set { this.SetValue<Boolean?>(IsInOldBasketProperty, value); }
        }

        /// <summary>
        /// Indicates whether the synchronization succeeded
        /// </summary>
        [GeneratedCodeAttribute("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public Boolean? IsSyncSuccess {
            get { return this.GetValue<Boolean?>(IsSyncSuccessProperty); }
            set { this.SetValue<Boolean?>(IsSyncSuccessProperty, value); }
        }

        /// <summary>
        /// First name and name of the company labor
        /// </summary>
        public String NameAndFirstName { get => this.CompanyLaborFirstName + " " + this.CompanyLaborName; }

        public String LastSyncDateIsStillInBasket
        {
            get
            {
                var yesSentence = "Core.Third.Farm.SyncBasketDetailUserControl.Yes";
                var basketSentenceKey = this.IsInOldBasket.GetValueOrDefault() ?
                    "Core.Third.Farm.SyncBasketDetailUserControl.OldBasket" :
                    "Core.Third.Farm.SyncBasketDetailUserControl.NewBasket";
                var syncSuccess = this.IsSyncSuccess.GetValueOrDefault() ?
                    "Core.Third.Farm.SyncBasketDetailUserControl.SuccessSynchro" :
                    "Core.Third.Farm.SyncBasketDetailUserControl.ErrorSynchro";
                return String.Format(CultureInfo.InvariantCulture, "{0} - {1}\n({2})",
                    ApplicationResources.Instance.GetString(yesSentence),
                    ApplicationResources.Instance.GetString(basketSentenceKey),
                    ApplicationResources.Instance.GetString(syncSuccess));
            }
        }
    }
}
