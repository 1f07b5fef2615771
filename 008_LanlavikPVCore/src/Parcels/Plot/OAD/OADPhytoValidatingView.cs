using System;
using Lanlavik.PV.Common.Parcels.Plot.OAD;
using Lanlavik.Windows.Data;
using Lanlavik.Windows.Data.PropertyDescription;

namespace Lanlavik.PV.Core.Parcels.Plot.OAD
{
    /// <summary>
    /// The view of the validation of a crop-protection advice tool for a farm and a harvest year
    /// (InputOADPhytoValidatingModule): the prescriber and technician, or the Mileos organism, the date and the Meteus e-mail.
    /// </summary>
    public class OADPhytoValidatingView : EntityViewBase<OADPhytoValidating>
    {
        public static readonly EntityInstanceProperty<OADPhytoValidating, OADPhytoValidatingView> OADPhytoValidatingViewInstance = new EntityInstanceProperty<OADPhytoValidating, OADPhytoValidatingView>();

        public static readonly EntityValueProperty<OADPhytoValidating, OADPhytoValidatingView, Guid> IdProperty = new EntityValueProperty<OADPhytoValidating, OADPhytoValidatingView, Guid>(nameof(Id));
        public static readonly EntityValueProperty<OADPhytoValidating, OADPhytoValidatingView, Guid> FarmIdProperty = new EntityValueProperty<OADPhytoValidating, OADPhytoValidatingView, Guid>(nameof(FarmId));
        public static readonly EntityValueProperty<OADPhytoValidating, OADPhytoValidatingView, Guid> HarvestYearIdProperty = new EntityValueProperty<OADPhytoValidating, OADPhytoValidatingView, Guid>(nameof(HarvestYearId));
        public static readonly EntityValueProperty<OADPhytoValidating, OADPhytoValidatingView, int> OADPhytoKindIdProperty = new EntityValueProperty<OADPhytoValidating, OADPhytoValidatingView, int>(nameof(OADPhytoKindId));
        public static readonly EntityValueProperty<OADPhytoValidating, OADPhytoValidatingView, Guid?> PrescriberIdProperty = new EntityValueProperty<OADPhytoValidating, OADPhytoValidatingView, Guid?>(nameof(PrescriberId));
        public static readonly EntityValueProperty<OADPhytoValidating, OADPhytoValidatingView, Guid?> TechnicianIdProperty = new EntityValueProperty<OADPhytoValidating, OADPhytoValidatingView, Guid?>(nameof(TechnicianId));
        public static readonly EntityValueProperty<OADPhytoValidating, OADPhytoValidatingView, string> MileosOrganismNameProperty = new EntityValueProperty<OADPhytoValidating, OADPhytoValidatingView, string>(nameof(MileosOrganismName));
        public static readonly EntityValueProperty<OADPhytoValidating, OADPhytoValidatingView, bool> IsOADValidatedProperty = new EntityValueProperty<OADPhytoValidating, OADPhytoValidatingView, bool>(nameof(IsOADValidated));
        public static readonly EntityValueProperty<OADPhytoValidating, OADPhytoValidatingView, DateTime?> ValidationDateProperty = new EntityValueProperty<OADPhytoValidating, OADPhytoValidatingView, DateTime?>(nameof(ValidationDate));
        public static readonly EntityValueProperty<OADPhytoValidating, OADPhytoValidatingView, string> MeteusEmailProperty = new EntityValueProperty<OADPhytoValidating, OADPhytoValidatingView, string>(nameof(MeteusEmail));

        /// <summary>The validation's id (empty for one not saved yet).</summary>
        public Guid Id
        {
            get { return GetValue(IdProperty); }
            set { SetValue(IdProperty, value); }
        }

        /// <summary>The farm the tool is validated for (empty when none is chosen).</summary>
        public Guid FarmId
        {
            get { return GetValue(FarmIdProperty); }
            set { SetValue(FarmIdProperty, value); }
        }

        /// <summary>The harvest year the tool is validated for.</summary>
        public Guid HarvestYearId
        {
            get { return GetValue(HarvestYearIdProperty); }
            set { SetValue(HarvestYearIdProperty, value); }
        }

        /// <summary>The kind of advice tool (an OADPhytoKind value).</summary>
        public int OADPhytoKindId
        {
            get { return GetValue(OADPhytoKindIdProperty); }
            set { SetValue(OADPhytoKindIdProperty, value); }
        }

        /// <summary>The prescriber who validated the tool.</summary>
        public Guid? PrescriberId
        {
            get { return GetValue(PrescriberIdProperty); }
            set { SetValue(PrescriberIdProperty, value); }
        }

        /// <summary>The technician who validated the tool.</summary>
        public Guid? TechnicianId
        {
            get { return GetValue(TechnicianIdProperty); }
            set { SetValue(TechnicianIdProperty, value); }
        }

        /// <summary>The Mileos organism that validated the tool.</summary>
        public string MileosOrganismName
        {
            get { return GetValue(MileosOrganismNameProperty); }
            set { SetValue(MileosOrganismNameProperty, value); }
        }

        /// <summary>Whether the tool is validated for the farm and year.</summary>
        public bool IsOADValidated
        {
            get { return GetValue(IsOADValidatedProperty); }
            set { SetValue(IsOADValidatedProperty, value); }
        }

        /// <summary>The date of the validation.</summary>
        public DateTime? ValidationDate
        {
            get { return GetValue(ValidationDateProperty); }
            set { SetValue(ValidationDateProperty, value); }
        }

        /// <summary>The Meteus e-mail.</summary>
        public string MeteusEmail
        {
            get { return GetValue(MeteusEmailProperty); }
            set { SetValue(MeteusEmailProperty, value); }
        }
    }
}
