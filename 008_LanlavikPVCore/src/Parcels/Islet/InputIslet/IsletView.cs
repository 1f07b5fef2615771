/*
 * Presents one islet entity to the map and input forms, as a view over
 * `Common.Parcels.Islet.Islet`. Each stored value goes through a static descriptor that names an
 * entity member, and the CLR property wrappers read and write it with GetValue/SetValue.
 * `DependOn` attributes tie the computed properties (titles, labels, visibilities, rights) to the
 * stored values they are built from. Rights returned by `FunctionManager` decide whether the
 * numeric `Code` or the text `ANCode` is used, and also set code length and validation. Lookups
 * such as city, farm, image, business kind and PAC motivation go through data providers obtained
 * from `Module`. The constructor hooks entity validation and PAC-motivation changes.
 */
using System;
using System.Linq;
using System.Text;
using System.Globalization;
using Lanlavik.PV.Common.Parcels.Islet;
using Lanlavik.Windows.Data;
using Lanlavik.Windows.Data.PropertyDescription;
using Lanlavik.Data;
using Lanlavik.ComponentModel;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.Map;
using Lanlavik.PV.Core.Map.Spreading;
using Lanlavik.PV.Core.Map.Config.Sheet;
using Lanlavik.PV.Common.Map.Config.Sheet;
using Lanlavik.PV.Core;
using Lanlavik.PV.Core.Map;
using Lanlavik.Windows.Rights;
using Lanlavik.PV.Core.Map.UIMapForm;
using Lanlavik.PV.Core.Location;
using Lanlavik.Progiciel.Data.PostalAddress;
using Lanlavik.Rights;
using Lanlavik.PV.Core.Third.Farm;
using Lanlavik.PV.Common.Third.Farm;
using System.Windows;
using Lanlavik.PV.Common.UIEntityForm;
using Lanlavik.PV.Core.Parcels.Islet.InputIslet;
using Lanlavik.PV.Common.Right;

namespace Lanlavik.PV.Core.Parcels.Islet.InputIslet
{
    public class IsletView : EntityViewBase<Common.Parcels.Islet.Islet>, IMapObjectView, ITraceView
    {
        /// <summary>
        /// Runs once, after the static field initializers, so `IdProperty` already exists when its
        /// `MaxLength` is set. Country code "GB" gives 10, and every other code gives 3.
        /// </summary>
        static IsletView()
        {
            if (FunctionManagerClientHelper.GetSolutionCountryCode() == "GB")
                IdProperty.MaxLength = 10;
            else
                IdProperty.MaxLength = 3;
        }

        /// <summary>
        /// Each construction adds one handler for this instance to the events of the shared static
        /// descriptors `IsletViewInstance` and `PACMotivationIdProperty`.
        /// </summary>
        public IsletView()
        {
            IsletViewInstance.Validating += new EventHandler<EntityInstancePropertyValidatingEventArgs<Lanlavik.PV.Common.Parcels.Islet.Islet, IsletView>>(IsletViewInstance_Validating);
            PACMotivationIdProperty.Changed += new EventHandler<UpdatablePropertyChangedEventArgs<Common.Parcels.Islet.Islet, IsletView, int?>>(PACMotivationIdProperty_Changed);
        }


        public Guid Id
        {
            get { return GetValue(IdProperty); }
            set { SetValue(IdProperty, value); }
        }

        public string Name
        {
            get { return GetValue(NameProperty); }
            set { SetValue(NameProperty, value); }
        }


        /// <summary>
        /// Joins `UnifiedCode`, `Name`, the plan surface and the unit label. When `PlanSurface` is
        /// null the literal "0" is written. Otherwise the value is formatted with the module's
        /// `SurfaceFormat` in the current culture. For example, format "N2" in an English culture
        /// with code 12, name "North" and surface 3.456 gives "12 - North 3.46 " followed by the
        /// label. `Module` must be an `InputIsletModule`, or the cast throws.
        /// </summary>
        [DependOn("Code")]
        [DependOn("ANCode")]
        [DependOn("Name")]
        [DependOn("PlanSurface")]
        public string TitleImage
        {
            get
            {
                return UnifiedCode + " - " + Name + " " + (PlanSurface.HasValue ? string.Format(CultureInfo.CurrentCulture, "{0:" + ((InputIsletModule)Module).SurfaceFormat + "}", PlanSurface) : "0") + " " + ((InputIsletModule)Module).UnitSurfaceLabel;
            }
        }

        /// <summary>
        /// The same right, function "239", picks the backing value both ways. Its right type None
        /// means the numeric `Code`, and any other right means the text `ANCode`. The getter turns
        /// `Code` into invariant-culture digits, or empty text when it is null.
        /// </summary>
        [DependOn("Code")]
        [DependOn("ANCode")]
        public string UnifiedCode
        {
            get
            {
                var function = Windows.Rights.FunctionManager.Instance.GetFunction("239");
                if (function.RightType == Lanlavik.Rights.RightType.None)
                    return Code.HasValue ? Code.Value.ToString(CultureInfo.InvariantCulture) : string.Empty;
                
                return ANCode;
            }
            set
            {
                var function = Windows.Rights.FunctionManager.Instance.GetFunction("239");
                if (function.RightType == Lanlavik.Rights.RightType.None)
                {
                    int intResult;
                    // `NumberStyles.Integer` accepts surrounding whitespace and a leading sign, so
                    // " -7 " stores -7. Text such as "3.5", "A1", null, or a number outside the
                    // `int` range fails to parse and stores 0 rather than null.
                    if (int.TryParse(value, NumberStyles.Integer, CultureInfo.InvariantCulture, out intResult))
                        Code = intResult;
                    else
                        Code = 0;
                }
                else
                {
                    ANCode = value;
                }
            }
        }

        /// <summary>
        /// These static descriptors are shared by all views, and each one names the entity member
        /// it maps. `IsCancelableSelectedProperty` is the only `ViewValueProperty`. All the others
        /// are `EntityValueProperty` descriptors.
        /// </summary>
        public static readonly EntityInstanceProperty<Lanlavik.PV.Common.Parcels.Islet.Islet, IsletView> IsletViewInstance = new EntityInstanceProperty<Lanlavik.PV.Common.Parcels.Islet.Islet, IsletView>();
        public static readonly EntityValueProperty<Lanlavik.PV.Common.Parcels.Islet.Islet, IsletView, Guid> IdProperty = new EntityValueProperty<Lanlavik.PV.Common.Parcels.Islet.Islet, IsletView, Guid>("Id");
        public static readonly EntityValueProperty<Lanlavik.PV.Common.Parcels.Islet.Islet, IsletView, string> NameProperty = new EntityValueProperty<Lanlavik.PV.Common.Parcels.Islet.Islet, IsletView, string>("Name");
        public static readonly EntityValueProperty<Lanlavik.PV.Common.Parcels.Islet.Islet, IsletView, Nullable<Int32>> CodeProperty = new EntityValueProperty<Lanlavik.PV.Common.Parcels.Islet.Islet, IsletView, Nullable<Int32>>("Code");
        public static readonly EntityValueProperty<Lanlavik.PV.Common.Parcels.Islet.Islet, IsletView, string> ANCodeProperty = new EntityValueProperty<Lanlavik.PV.Common.Parcels.Islet.Islet, IsletView, string>("ANCode");
        public static readonly EntityValueProperty<Lanlavik.PV.Common.Parcels.Islet.Islet, IsletView, Guid> FarmIdProperty = new EntityValueProperty<Lanlavik.PV.Common.Parcels.Islet.Islet, IsletView, Guid>("FarmId");
        public static readonly EntityValueProperty<Lanlavik.PV.Common.Parcels.Islet.Islet, IsletView, Nullable<Decimal>> SurfaceProperty = new EntityValueProperty<Lanlavik.PV.Common.Parcels.Islet.Islet, IsletView, Nullable<Decimal>>("Surface");
        public static readonly EntityValueProperty<Lanlavik.PV.Common.Parcels.Islet.Islet, IsletView, Nullable<Decimal>> PlanSurfaceProperty = new EntityValueProperty<Lanlavik.PV.Common.Parcels.Islet.Islet, IsletView, Nullable<Decimal>>("PlanSurface");
        public static readonly EntityValueProperty<Lanlavik.PV.Common.Parcels.Islet.Islet, IsletView, Guid> HarvestYearIdProperty = new EntityValueProperty<Lanlavik.PV.Common.Parcels.Islet.Islet, IsletView, Guid>("HarvestYearId");
        public static readonly EntityValueProperty<Lanlavik.PV.Common.Parcels.Islet.Islet, IsletView, string> CommentProperty = new EntityValueProperty<Lanlavik.PV.Common.Parcels.Islet.Islet, IsletView, string>("Comment");
        public static readonly EntityValueProperty<Lanlavik.PV.Common.Parcels.Islet.Islet, IsletView, string> CityIdProperty = new EntityValueProperty<Lanlavik.PV.Common.Parcels.Islet.Islet, IsletView, string>("CityId");
        public static readonly EntityValueProperty<Lanlavik.PV.Common.Parcels.Islet.Islet, IsletView, Guid> ImageIdProperty = new EntityValueProperty<Lanlavik.PV.Common.Parcels.Islet.Islet, IsletView, Guid>("ImageId");
        public static readonly EntityValueProperty<Lanlavik.PV.Common.Parcels.Islet.Islet, IsletView, Guid> MapObjectIdProperty = new EntityValueProperty<Lanlavik.PV.Common.Parcels.Islet.Islet, IsletView, Guid>("MapObjectId");
        public static readonly EntityValueProperty<Lanlavik.PV.Common.Parcels.Islet.Islet, IsletView, Guid> ObjectBusinessKindIdProperty = new EntityValueProperty<Lanlavik.PV.Common.Parcels.Islet.Islet, IsletView, Guid>("ObjectBusinessKindId");
        public static readonly EntityValueProperty<Lanlavik.PV.Common.Parcels.Islet.Islet, IsletView, bool?> MapEditerProperty = new EntityValueProperty<Lanlavik.PV.Common.Parcels.Islet.Islet, IsletView, bool?>("MapEditer");
        public static readonly EntityValueProperty<Lanlavik.PV.Common.Parcels.Islet.Islet, IsletView, PVIsletKinds> PVIsletKindProperty = new EntityValueProperty<Lanlavik.PV.Common.Parcels.Islet.Islet, IsletView, PVIsletKinds>("PVIsletKind");
        public static readonly ViewValueProperty<Common.Parcels.Islet.Islet, IsletView, bool> IsCancelableSelectedProperty = new ViewValueProperty<Common.Parcels.Islet.Islet, IsletView, bool>("IsCancelableSelected");
        public static readonly EntityValueProperty<Common.Parcels.Islet.Islet, IsletView, int?> PACMotivationIdProperty = new EntityValueProperty<Common.Parcels.Islet.Islet, IsletView, int?>("PACMotivationId");
        public static readonly EntityValueProperty<Common.Parcels.Islet.Islet, IsletView, string> PACMotivationJustificationProperty = new EntityValueProperty<Common.Parcels.Islet.Islet, IsletView, string>("PACMotivationJustification");
        public static readonly EntityValueProperty<Common.Parcels.Islet.Islet, IsletView, bool?> IsModifiedToExportOnTelepacProperty = new EntityValueProperty<Common.Parcels.Islet.Islet, IsletView, bool?>("IsModifiedToExportOnTelepac");

        public Int32? Code
        {
            get { return GetValue(CodeProperty); }
            set { SetValue(CodeProperty, value); }
        }

        /// <summary>
        /// The functions are checked in a fixed order, and the first whose right type is not None
        /// decides the length. "241" gives 4, "239" gives 10, "237" gives 11, and "243", "238" or
        /// "183" give 15. If none of them is granted, the result is 4. The order matters: when both
        /// "241" and "239" are granted, the answer is 4, not 10.
        /// </summary>
        public static int CodeMaxLength
        {
            get
            {
                if (!FunctionManagerClientHelper.IsRightTypeNone(FunctionManager.Instance, "241"))
                    return 4;

                if (!FunctionManagerClientHelper.IsRightTypeNone(FunctionManager.Instance, "239"))
                    return 10;

                if (!FunctionManagerClientHelper.IsRightTypeNone(FunctionManager.Instance, "237"))
                    return 11;

                if (!FunctionManagerClientHelper.IsRightTypeNone(FunctionManager.Instance, "243"))
                    return 15;

                if (!FunctionManagerClientHelper.IsRightTypeNone(FunctionManager.Instance, "238"))
                    return 15;

                if (!FunctionManagerClientHelper.IsRightTypeNone(FunctionManager.Instance, "183"))
                    return 15;

                // return the pv standard value
                return 4;
            }
        }
        /// <summary>
        /// True only when function "241" is granted. This matches the case where `CodeMaxLength`
        /// stops at 4 on its first check.
        /// </summary>
        public static bool IsCodeNumericOnly
        {
            get
            {
                if (!FunctionManagerClientHelper.IsRightTypeNone(FunctionManager.Instance, "241"))
                    return true;

                return false;
            }
        }

        public String ANCode
        {
            get { return GetValue(ANCodeProperty); }
            set { SetValue(ANCodeProperty, value); }
        }

        public Guid FarmId
        {
            get { return GetValue(FarmIdProperty); }
            set { SetValue(FarmIdProperty, value); }
        }

        public Nullable<Decimal> Surface
        {
            get { return GetValue(SurfaceProperty); }
            set { SetValue(SurfaceProperty, value); }
        }

        public Nullable<Decimal> PlanSurface
        {
            get { return GetValue(PlanSurfaceProperty); }
            set { SetValue(PlanSurfaceProperty, value); }
        }

        public Guid HarvestYearId
        {
            get { return GetValue(HarvestYearIdProperty); }
            set { SetValue(HarvestYearIdProperty, value); }
        }

        public String Comment
        {
            get { return GetValue(CommentProperty); }
            set { SetValue(CommentProperty, value); }
        }

        public String CityId
        {
            get { return GetValue(CityIdProperty); }
            set { SetValue(CityIdProperty, value); }
        }

        public Guid ImageId
        {
            get { return GetValue(ImageIdProperty); }
            set { SetValue(ImageIdProperty, value); }
        }

        public Guid MapObjectId
        {
            get { return GetValue(MapObjectIdProperty); }
            set { SetValue(MapObjectIdProperty, value); }
        }

        public Guid ObjectBusinessKindId
        {
            get { return GetValue(ObjectBusinessKindIdProperty); }
            set { SetValue(ObjectBusinessKindIdProperty, value); }
        }

        public Nullable<Boolean> MapEditer
        {
            get { return GetValue(MapEditerProperty); }
            set { SetValue(MapEditerProperty, value); }
        }

        /// <summary>
        /// Reads and writes `Entity.MapObjectId` directly, without going through
        /// `MapObjectIdProperty` as `MapObjectId` does.
        /// </summary>
        public Guid MapObjectIdOnEntity
        {
            get { return this.Entity.MapObjectId; }
            set { this.Entity.MapObjectId = value; }
        }

        public PVIsletKinds PVIsletKind
        {
            get { return GetValue(PVIsletKindProperty); }
            set { SetValue(PVIsletKindProperty, value); }
        }

        public Nullable<int> PACMotivationId
        {
            get { return GetValue(PACMotivationIdProperty); }
            set { SetValue(PACMotivationIdProperty, value); }
        }

        public String PACMotivationJustification
        {
            get { return GetValue(PACMotivationJustificationProperty); }
            set { SetValue(PACMotivationJustificationProperty, value); }
        }

        public bool? IsModifiedToExportOnTelepac
        {
            get { return GetValue(IsModifiedToExportOnTelepacProperty); }
            set { SetValue(IsModifiedToExportOnTelepacProperty, value); }
        }

        /// <summary>
        /// Picks a resource text by `PVIsletKind` and fills it with `UnifiedCode`. A kind other
        /// than the three handled throws `NotSupportedException`.
        /// </summary>
        [DependOn("UnifiedCode")]
        public string StatusBarLabel
        {
            get
            {
                switch (PVIsletKind)
                {
                    case PVIsletKinds.Islet:
                        return ApplicationResources.Instance.GetString("Core.Parcels.Islet.InputIsletForm.NumIslet", UnifiedCode);
                    case PVIsletKinds.Trace:
                        return ApplicationResources.Instance.GetString("Core.Map.UIMapForm.UIMapForm.TraceNumber", UnifiedCode);
                    case PVIsletKinds.ALRARIXIslet:
                        return ApplicationResources.Instance.GetString("Core.Parcels.Islet.InputIsletForm.NumIsletALRARIX", UnifiedCode);
                    default: throw new NotSupportedException();
                }
            }
        }

        /// <summary>
        /// Only a plain islet shows the surface. WPF `Hidden` keeps the element's layout space,
        /// whereas `Collapsed` would free it.
        /// </summary>
        [DependOn("PVIsletKind")]
        public Visibility SurfaceVisibility
        {
            get
            {
                switch (PVIsletKind)
                {
                    case PVIsletKinds.Islet:
                        return Visibility.Visible;
                    case PVIsletKinds.Trace:
                    case PVIsletKinds.ALRARIXIslet:
                        return Visibility.Hidden;
                    default: throw new NotSupportedException();
                }
            }
        }

        /// <summary>
        /// For a non-trace view this is the opposite of `IsAssociable`: it is true exactly when a
        /// map object is linked. For a trace both properties are false.
        /// </summary>
        public bool IsDisassociable
        {
            get
            {
                // it is impossible to disassociate a trace
                if (IsTrace)
                    return false;

                if (MapObjectId == Guid.Empty)
                    return false;
                else
                    return true;
            }
        }

        /// <summary>
        /// True only for a non-trace with no linked map object, that is, when `MapObjectId` is
        /// `Guid.Empty`.
        /// </summary>
        public bool IsAssociable
        {
            get
            {
                // it is impossible to associate a trace
                if (IsTrace)
                    return false;
                
                if (MapObjectId != Guid.Empty)
                    return false;
                else
                    return true;
            }
        }

        /// <summary>
        /// Turns this view into a trace of another islet. `objet` must be an `IsletView`, because
        /// the result of the `as` cast is dereferenced directly. Name, farm, both codes, comment,
        /// plan surface and city are copied. Kind, map object, `Surface` and `HarvestYearId` are
        /// left as they are. Clearing `IsModifiedToExportOnTelepac` to null makes
        /// `RightTypePACReferenceIsletNumber` Read.
        /// </summary>
        public void InitTrace(IMapObjectView objet)
        {
            IsletView islet = objet as IsletView;
            // Takes the first business kind whose `ObjectKind` is Trace. `First` throws
            // `InvalidOperationException` if the provider has none.
            ObjectBusinessKindId = (from item in ((IObjectProvider)Module).InstanceFor<ObjectBusinessKindDataProvider>(ObjectBusinessKindDataProvider.Description).Content.Values
                                    where item.ObjectKind == ObjectKind.Trace
                                    select item.Id).First();
            Name = islet.Name;
            FarmId = islet.FarmId;
            Code = islet.Code;
            Comment = islet.Comment;
            PlanSurface = islet.PlanSurface;
            ANCode = islet.ANCode;
            this.IsModifiedToExportOnTelepac = null;
            this.CityId = islet.CityId;
        }


        /// <summary>
        /// A plain field that defaults to true. Setting it raises no change notification.
        /// </summary>
        private bool _isVisibleInMaster = true;
        public bool IsVisibleInMaster
        {
            get { return this._isVisibleInMaster; }
            set { this._isVisibleInMaster = value; }
        }

        /// <summary>
        /// Returns empty text when `CityId` is empty or is the text of `Guid.Empty`. Otherwise it
        /// queries the location provider on every read.
        /// </summary>
        public string CityName
        {
            get
            {
                if (CityId == Guid.Empty.ToString() || CityId == string.Empty)
                    return "";

                BusinessResult businessResult;
                var city = ((IObjectProvider)Module).InstanceFor<LocationDataProvider>(LocationDataProvider.AppDescription).GetCity(new LocationFilter { CityId = CityId }, out businessResult);
                // The business result is checked before the null test, so a failed lookup is
                // reported even when no city is returned.
                this.CheckBusinessResult(businessResult);
                if (city != null)
                    return city.Name;
                return "";
            }
        }

        /// <summary>
        /// Returns null for an empty `FarmId` or for a farm id the lookup provider does not return.
        /// Otherwise it returns the farm's name.
        /// </summary>
        [DependOn("FarmId")]
        public string FarmName
        {
            get
            {
                if (this.FarmId.IsNullOrEmpty())
                    return null;

                LookupFarm farm = ((IObjectProvider)Module).InstanceFor<LookupFarmDataProvider>(LookupFarmDataProvider.Description).GetEntity(this.FarmId);
                if (farm == null)
                    return null;
                return farm.Name;
            }
        }

        /// <summary>
        /// Unlike `TitleImage`, this writes no "0" for a missing surface. Formatting null yields
        /// empty text, so the result is a space followed by the unit label.
        /// </summary>
        [DependOn("PlanSurface")]
        public string PlanSurfaceAndUnit
        {
            get
            {
                return string.Format(CultureInfo.CurrentCulture, "{0:" + ((InputIsletModule)Module).SurfaceFormat + "}", PlanSurface) + " " + ((InputIsletModule)Module).UnitSurfaceLabel;
            }
        }

        /// <summary>
        /// Opens an edit first when none is open, so that the surface assignment lands inside an
        /// edit session. `updateMode` is not read. The explicit `double`-to-`decimal` conversion
        /// throws `OverflowException` for NaN, infinity, or values beyond the `decimal` range.
        /// </summary>
        public void SetSurface(double? surface, UpdateInputMode updateMode)
        {
            if (!IsEditing)
                BeginEdit();
            PlanSurface = surface != null ? (decimal)surface : (decimal?)null;
        }

        public void SetLength(double? length, UpdateInputMode updateMode)
        {
        }

        /// <summary>
        /// A view without a linked map object reports None whatever its kind. Once `MapObjectId` is
        /// set, for example on a Trace view, the kind maps one-to-one (Trace gives
        /// `ObjectKind.Trace`).
        /// </summary>
        public ObjectKind ObjectKind
        {
            get
            {
                if (this.MapObjectId == Guid.Empty)
                    return ObjectKind.None;

                switch (this.PVIsletKind)
                {
                    case PVIsletKinds.Islet:
                        return ObjectKind.Islet;
                    case PVIsletKinds.Trace:
                        return ObjectKind.Trace;
                    case PVIsletKinds.ALRARIXIslet:
                        return ObjectKind.ALRARIXIslet;
                    default: throw new NotSupportedException();
                }
            }
        }

        [DependOn("IsTrace")]
        public string NameLabel
        {
            get
            {
                if (IsTrace)
                    return ApplicationResources.Instance.GetString("Core.Map.UIMapForm.UIMapForm.TraceNameLabel");
                else
                    return ApplicationResources.Instance.GetString("Core.Parcels.Islet.InputIsletForm.IsletNameLabel");
            }
        }

        /// <summary>
        /// Returns null when no business kind id is set. Otherwise it indexes the provider's cached
        /// `Content` by that id.
        /// </summary>
        public Lanlavik.PV.Common.Map.Config.Sheet.ObjectBusinessKind ObjectBusinessKind
        {
            get
            {
                if (ObjectBusinessKindId.IsNullOrEmpty())
                    return null;

                return ((IObjectProvider)Module).InstanceFor<ObjectBusinessKindDataProvider>(ObjectBusinessKindDataProvider.Description).Content[this.ObjectBusinessKindId];
            }
        }

        /// <summary>
        /// Switches on `ObjectKind`, which is None whenever `MapObjectId` is empty. That case
        /// reaches the default branch and throws `NotSupportedException`, so read this only for
        /// linked objects.
        /// </summary>
        public string LabelObjectKind
        {
            get
            {
                switch (ObjectKind)
                {
                    case ObjectKind.Trace:
                        return ApplicationResources.Instance.GetString("Core.Parcels.Islet.InputIsletForm.IsletTrace");
                    case ObjectKind.Islet:
                        return ApplicationResources.Instance.GetString("Core.Parcels.Islet.InputIsletForm.Islet");
                    case ObjectKind.ALRARIXIslet:
                        return ApplicationResources.Instance.GetString("Core.Parcels.Islet.InputIsletForm.ALRARIXIslet");
                    default: throw new NotSupportedException();
                }
            }
        }

        [DependOn("IsTrace")]
        public Visibility TraceVisibility
        {
            get
            {
                if (IsTrace)
                    return Visibility.Hidden;
                else
                    return Visibility.Visible;
            }
        }

        /// <summary>
        /// Gives the plan surface for legends, with a missing surface counted as zero. `Length`
        /// below is always zero.
        /// </summary>
        public decimal SurfaceForLegend
        {
            get
            {
                if (PlanSurface.HasValue)
                    return PlanSurface.Value;

                return decimal.Zero;
            }
        }
        public decimal Length => decimal.Zero;

        /// <summary>
        /// Only the Trace kind counts as a trace. `ALRARIXIslet` is treated like an islet by
        /// `IsAssociable`, `IsDisassociable`, `NameLabel`, `TraceVisibility` and `MapImageId`.
        /// </summary>
        [DependOn("PVIsletKind")]
        public Boolean IsTrace
        {
            get { return PVIsletKind == PVIsletKinds.Trace; }
            set
            {
                // Setting false always gives Islet, so an ALRARIXIslet that is set to non-trace
                // becomes an ordinary islet.
                if (value)
                    PVIsletKind = PVIsletKinds.Trace;
                else
                    PVIsletKind = PVIsletKinds.Islet;
            }
        }

        public bool IsCancelableSelected
        {
            get { return GetValue(IsCancelableSelectedProperty); }
            set { SetValue(IsCancelableSelectedProperty, value); }
        }

        public override string DeleteRequestMessage
        {
            get
            {
                return Module.DeleteRequestMessage;
            }
        }

        /// <summary>
        /// Returns an icon resource key, chosen only by whether the view is a trace.
        /// </summary>
        public string MapImageId
        {
            get
            {
                return IsTrace ? "IconeTrace" : "IconeIlot";
            }
        }


        /// <summary>
        /// `isLengthCodeNeeded` follows the same function "239" that makes `UnifiedCode` use
        /// `ANCode`. Validation is skipped entirely when the module is an `InputIsletModule` whose
        /// `IsNotNeededToValidate` is set. The rules check `UpdatingEntity`, so pending edits are
        /// validated rather than the stored entity. Violations are merged into the event's result
        /// only when there are any.
        /// </summary>
        private void IsletViewInstance_Validating(object sender, EntityInstancePropertyValidatingEventArgs<Common.Parcels.Islet.Islet, IsletView> e)
        {
            bool isLengthCodeNeeded = false;
            if (Windows.Rights.FunctionManager.Instance.GetFunction("239").RightType != Lanlavik.Rights.RightType.None)
                isLengthCodeNeeded = true;

            BusinessResult br = new BusinessResult();
            if (Module is InputIsletModule && (Module as InputIsletModule).IsNotNeededToValidate)
                return;

            if (!br.HasViolations())
            {
                var ok = new IsletRule();
                ok.CheckRequiredFields(e.EntityView.UpdatingEntity, isLengthCodeNeeded, br);
            }

            if (br.HasViolations())
            {
                e.BusinessResult.Merge(br);
            }
        }

        /// <summary>
        /// Returns null when no module is attached. Otherwise it maps `ImageId` through the image
        /// provider to a resource id.
        /// </summary>
        [DependOn("ImageId")]
        public object PathImageComputed
        {
            get
            {
                if (this.Module != null)
                    return ((IObjectProvider)this.Module).InstanceFor<ImageDataProvider>(ImageDataProvider.ContextDescription).KeyToImage(ImageId).IdResource;
                else
                    return null;
            }
        }

        /// <summary>
        /// Backing field for `Diagnosis`. It is held only on the view and is not stored through a
        /// descriptor.
        /// </summary>
        private Diagnosis _diagnosis;

        /// <summary>
        /// When the same instance is assigned again, no notification is raised. A change raises
        /// both properties because `DiagnosisIcon` is derived from `Diagnosis`.
        /// </summary>
        public Diagnosis Diagnosis
        {
            get { return this._diagnosis; }
            set
            {
                if( this._diagnosis == value )
                    return;

                this._diagnosis = value;
                RaisePropertyChanged( "Diagnosis" );
                RaisePropertyChanged( "DiagnosisIcon" );
            }
        }

        /// <summary>
        /// Returns null when there is no diagnosis and "IconeAlerte1" when it has no items.
        /// Otherwise it returns the icon of the first item only.
        /// </summary>
        public string DiagnosisIcon
        {
            get
            {
                if (Diagnosis == null)
                    return null;

                if( Diagnosis.Items.Count == 0)
                    return "IconeAlerte1";
                return Diagnosis.Items.First().IconId;
            }
        }

        /// <summary>
        /// Returns null when no motivation id is set. Otherwise it looks the id up in the PAC
        /// motivation provider and returns the entity's `Value`.
        /// </summary>
        public Lanlavik.PV.Common.Parcels.Islet.LookupIsletPACMotivation CurrentLookupIsletPACMotivation
        {
            get
            {
                if (PACMotivationId.HasValue)
                    return ((IObjectProvider)Module).InstanceFor<LookupIsletPACMotivationDataProvider>(LookupIsletPACMotivationDataProvider.Description).KeyToEntity(PACMotivationId.Value).Value;

                return null;
            }
        }

        /// <summary>
        /// Droit en écriture.
        /// </summary>
        [DependOn(nameof(PACMotivationId))]
        public RightType RightTypePACMotivationJustification
        {
            // Write only when a motivation is selected and that motivation's `NeedJustication` is
            // true. No selection, or a motivation that needs no justification, gives Read.
            get
            {
                if (PACMotivationId.HasValue && CurrentLookupIsletPACMotivation.NeedJustication)
                    return Lanlavik.Rights.RightType.Write;
                else
                    return Lanlavik.Rights.RightType.Read;
            }
        }

        /// <summary>
        /// Modification du motif PAC : on supprime la justification.
        /// </summary>
        private void PACMotivationIdProperty_Changed(object sender, UpdatablePropertyChangedEventArgs<Lanlavik.PV.Common.Parcels.Islet.Islet, IsletView, int?> e)
        {
            // Runs after `PACMotivationId` changes. A justification is kept only while the new
            // motivation still grants Write. Otherwise the text is emptied, which includes
            // clearing the motivation.
            if (RightTypePACMotivationJustification == RightType.Read)
                PACMotivationJustification = string.Empty;
        }

        /// <summary>
        /// Droit en écriture.
        /// </summary>
        [DependOn(nameof(IsModifiedToExportOnTelepac))]
        public RightType RightTypePACReferenceIsletNumber
        {
            // Write only when `IsModifiedToExportOnTelepac` is true. Both null and false give
            // Read.
            get
            {
                if(IsModifiedToExportOnTelepac.HasValue)
                    if (IsModifiedToExportOnTelepac.Value)
                        return Lanlavik.Rights.RightType.Write;

                return Lanlavik.Rights.RightType.Read;
            }
        }

   }
}
