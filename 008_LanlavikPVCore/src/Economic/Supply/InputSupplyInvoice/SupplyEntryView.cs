namespace Lanlavik.PV.Core.Economic.Supply.InputSupplyInvoice
{
    using System;
    using System.CodeDom.Compiler;
    using System.ComponentModel;
    using System.Globalization;
    using System.Transactions;
    using System.Windows;
    using System.Windows.Controls;
    using Lanlavik;
    using Lanlavik.ComponentModel;
    using Lanlavik.Data;
    using Lanlavik.PV.Common.Economic.Supply;
    using Lanlavik.PV.Common.Location;
    using Lanlavik.PV.Common.Third;
    using Lanlavik.PV.Common.Third.ExternalThird;
    using Lanlavik.PV.Core.Location;
    using Lanlavik.PV.Core.Third;
    using Lanlavik.PV.Core.Third.ExternalThird;
    using Lanlavik.PV.Core.Third.Farm;
    using Lanlavik.PV.Core.UI.Economic.Supply;
    using Lanlavik.Windows.Data;
    using Lanlavik.Windows.Data.PropertyDescription;

    public class SupplyEntryView : EntityViewBase<SupplyEntry>
    {
        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityInstanceProperty<SupplyEntry, SupplyEntryView> SupplyEntryViewInstance = new EntityInstanceProperty<SupplyEntry, SupplyEntryView>();

        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityValueProperty<SupplyEntry, SupplyEntryView, System.Guid> IdProperty = new EntityValueProperty<SupplyEntry, SupplyEntryView, System.Guid>("Id");

        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityReferenceProperty<Lanlavik.PV.Common.Economic.Supply.SupplyEntry, SupplyEntryView, Lanlavik.PV.Common.Economic.Supply.SupplyEntryDescription, SupplyEntryDescriptionView> SupplyEntryDescriptionProperty = new EntityReferenceProperty<Lanlavik.PV.Common.Economic.Supply.SupplyEntry, SupplyEntryView, Lanlavik.PV.Common.Economic.Supply.SupplyEntryDescription, SupplyEntryDescriptionView>("SupplyEntryDescription");

        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityListProperty<SupplyEntry, SupplyEntryView, ItemSupplyEntry, ItemSupplyEntryView> ItemSupplyEntriesProperty = new EntityListProperty<SupplyEntry, SupplyEntryView, ItemSupplyEntry, ItemSupplyEntryView>("ItemSupplyEntries");

        static SupplyEntryView()
        {
            ItemSupplyEntriesProperty.DeleteItems += ItemSupplyEntriesProperty_DeleteItems;
        }

        private static void ItemSupplyEntriesProperty_DeleteItems(object sender, DeleteItemsEventArgs<ItemSupplyEntryView> e)
        {
            SupplyEntryComputeHelper.ComputeTotalAmount((SupplyEntryView)e.DeleteItems[0].ParentView);
        }

        public string DeleteLabel
        {
            get
            {
                var label = string.Format(CultureInfo.CurrentCulture, "{0:d}", SupplyEntryDescription.EntryDate);
                if (SupplyEntryDescription.SupplyEntryKind == (int)SupplyEntryKind.OutputSupplyEntry && !string.IsNullOrEmpty(SupplyEntryDescription.Description))
                {
                    label = $"{label} - {SupplyEntryDescription.Description}";
                }

                if (!SupplyEntryDescription.ThirdId.IsNullOrEmpty())
                {
                    System.Guid farmGroupId = System.Guid.Empty;
                    var farm = Module.InstanceFor<LookupFarmDataProvider>().GetEntity(SupplyEntryDescription.FarmId);
                    if (farm != null)
                    {
                        farmGroupId = farm.FarmGroupId;
                    }

                    BusinessResult result;
                    Lanlavik.PV.Common.Third.ExternalThird.LookupExternalThirdFilter externalThirdFilter = new Lanlavik.PV.Common.Third.ExternalThird.LookupExternalThirdFilter()
                    {
                        FarmGroupId = farmGroupId,
                        ThirdKinds = ThirdKinds.Customer
                    };
                    Module.InstanceFor<LookupExternalThirdDataProvider>().GetEntities(externalThirdFilter, out result);
                    label = $"{label} - {Module.InstanceFor<LookupExternalThirdDataProvider>().GetEntity(SupplyEntryDescription.ThirdId.Value).Name}";
                }

                return label;
            }
        }

        [DependOn("SupplyEntryDescription.SupplyEntryKind")]
        [DependOn("ItemSupplyEntries[AnyItems].DiscountCellOverrideRightType")]
        public Lanlavik.Rights.RightType SupplyEntryKindRightType
        {
            get
            {
                if (SupplyEntryDescription.SupplyEntryKind.HasValue)
                {
                    if (SupplyEntryDescription.SupplyEntryKind.Value == (int)SupplyEntryKind.OutputSupplyEntry)
                    {
                        if (SupplyEntryDescription.DiscountAmount.HasValue || SupplyEntryDescription.GrossAmount.HasValue)
                        {
                            return Lanlavik.Rights.RightType.ReadOnly;
                        }
                        else
                        {
                            return Lanlavik.Rights.RightType.ReadWrite;
                        }
                    }
                }

                return Lanlavik.Rights.RightType.ReadWrite;
            }
        }

        [DependOn("SupplyEntryDescription.SupplyEntryKind")]
        public Visibility SupplyEntryKindVisibility
        {
            get
            {
                if (SupplyEntryDescription.SupplyEntryKind.HasValue)
                {
                    if (SupplyEntryDescription.SupplyEntryKind.Value == (int)SupplyEntryKind.OutputSupplyEntry)
                    {
                        return Visibility.Visible;
                    }
                }

                return Visibility.Collapsed;
            }
        }

        public bool LockComputeTotalAmount { get; internal set; }

        public SupplyEntryInfoLevel CalculateSupplyEntryInfoLevel()
        {
            SupplyEntryInfoLevel infoLevel = SupplyEntryInfoLevel.None;

            if (SupplyEntryDescription != null && SupplyEntryDescription.IsModified)
            {
                infoLevel |= SupplyEntryInfoLevel.SupplyEntryDescription;
            }

            if (ItemSupplyEntries != null && ItemSupplyEntries.IsModified)
            {
                infoLevel |= SupplyEntryInfoLevel.ItemSupplyEntry;
            }

            return infoLevel;
        }

        public void InitItemSupplyEntries()
        {
            if (this != null && Module is InputSupplyEntryModule)
            {
                (Module as InputSupplyEntryModule).LoadData(SupplyEntryInfoLevel.ItemSupplyEntry);
            }
        }

        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public System.Guid Id
        {
            get
            {
                return this.GetValue(IdProperty);
            }

            set
            {
                this.SetValue(IdProperty, value);
            }
        }

        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public SupplyEntryDescriptionView SupplyEntryDescription
        {
            get
            {
                return this.GetValue(SupplyEntryDescriptionProperty);
            }
        }

        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public Lanlavik.Windows.Data.ListView<Lanlavik.PV.Core.Economic.Supply.InputSupplyInvoice.ItemSupplyEntryView> ItemSupplyEntries
        {
            get
            {
                return this.GetValue(ItemSupplyEntriesProperty);
            }
        }
    }
}
