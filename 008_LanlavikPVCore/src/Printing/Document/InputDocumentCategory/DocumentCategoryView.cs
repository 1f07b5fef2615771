/*
 * Presents a DocumentCategory entity to the UI as a bindable view, pairing a stored nullable
 * PlanificationHour with a string ScheduledTime that editors type into. The constructor hooks the
 * property definitions so that typed text is checked by a business rule before it is stored and
 * then parsed into PlanificationHour. Switching planification on seeds an hour of 01:00 when the
 * stored hour equals DateTime.MinValue. Two computed RightType properties set edit permissions:
 * one from the customer kind and IsReferential, cached on first read, and one from
 * IsPlanificationActive. The remaining members are generated pass-throughs that read and write the
 * entity's values through shared static property definitions.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using Lanlavik.Windows.Data;
using Lanlavik.Windows.Data.PropertyDescription;
using Lanlavik.Data;
using SD = System.Data;
using Lanlavik.Rights;
using Lanlavik.PV.Common.Printing.Document;

namespace Lanlavik.PV.Core.Printing.Document.InputDocumentCategory
{
    using DocumentCategory = Lanlavik.PV.Common.Printing.Document.DocumentCategory;

#region DocumentCategoryView
public partial class DocumentCategoryView : EntityViewBase<DocumentCategory>
{
    #region fields
    /// <summary>
    /// Raised on the first read of RowOverrideRightTypeValue so the right is computed once per
    /// view; later changes to IsReferential or to the customer kind do not recompute it.
    /// </summary>
    private bool _isRowOverrideRightTypeValueInitialized;
    #endregion

    #region ctors
    /// <summary>
    /// Creates a new DocumentCategoryView
    /// </summary>
    public DocumentCategoryView()
    {
        // Changing runs a check on the proposed ScheduledTime text; Changed then copies the
        // accepted text into PlanificationHour.
        ScheduledTimeProperty.Changing += new EventHandler<UpdatablePropertyChangingEventArgs<DocumentCategory, DocumentCategoryView, string>>(ScheduledTimeProperty_Changing);
        ScheduledTimeProperty.Changed += new EventHandler<UpdatablePropertyChangedEventArgs<DocumentCategory, DocumentCategoryView, string>>(ScheduledTimeProperty_Changed);
        // Reacting to IsPlanificationActive means an activated schedule can start with a usable
        // hour instead of DateTime.MinValue.
        IsPlanificationActiveProperty.Changed += new EventHandler<UpdatablePropertyChangedEventArgs<DocumentCategory, DocumentCategoryView, bool?>>(IsPlanificationActiveProperty_Changed);
    }

    private void IsPlanificationActiveProperty_Changed(object sender, UpdatablePropertyChangedEventArgs<DocumentCategory, DocumentCategoryView, bool?> e)
    {
        // A result of 0 from ComparesDates is taken as equality with DateTime.MinValue. The
        // ScheduledTime getter displays this same value as "01:00".
        if (DateHelper.ComparesDates(this.PlanificationHour, DateTime.MinValue) == 0)
        {
            // Parsing "1:00" with the invariant culture gives today's date at 01:00:00, because
            // DateTime parsing fills a missing date with the current date; only the time part is
            // surfaced through ScheduledTime.
            this.PlanificationHour = Convert.ToDateTime("1:00", System.Globalization.CultureInfo.InvariantCulture);
        }
    }

    private void ScheduledTimeProperty_Changing(object sender, UpdatablePropertyChangingEventArgs<DocumentCategory, DocumentCategoryView, string> e)
    {
        // The rule is given the proposed string, not the current one, so its outcome reaches the
        // view's CheckBusinessResult before ScheduledTime holds the new text.
        e.EntityView.CheckBusinessResult(InputDocumentCategoryRule.CheckPlanificationTime(e.ProposedValue));
    }
    private void ScheduledTimeProperty_Changed(object sender, UpdatablePropertyChangedEventArgs<DocumentCategory, DocumentCategoryView, string> e)
    {
        // Opening an edit before assigning PlanificationHour places the derived change inside an
        // edit session; a view already in another EditState keeps its current session and no new
        // edit is begun.
        if (EditState == EditState.Null)
        {
            this.BeginEdit();
        }
        // The text is parsed with the invariant culture, so "13:30" yields today's date at 13:30.
        // DateTime.Parse throws FormatException for text it cannot read and ArgumentNullException
        // for null.
        this.PlanificationHour = DateTime.Parse(e.CurrentValue, System.Globalization.CultureInfo.InvariantCulture);
    }
    #endregion

    #region specific members
    #region RowOverrideRightTypeValue
    /// <summary>
    /// The RowOverrideRightTypeValue property definition
    /// </summary>
    public static readonly ViewValueProperty<DocumentCategory, DocumentCategoryView, RightType> RowOverrideRightTypeValueProperty =
        new ViewValueProperty<DocumentCategory, DocumentCategoryView, RightType>("RowOverrideRightTypeValue");

    /// <summary>
    /// Gets or sets the RowOverrideRightTypeValue value
    /// </summary>
    public RightType RowOverrideRightTypeValue
    {
        // Computes the right lazily on first access and then serves the stored value. There is no
        // setter, so the SetValue calls below are this class's only writes to this property.
        get
        {
            if (!this._isRowOverrideRightTypeValueInitialized)
            {
                // The flag is raised before the branch runs, so the computation happens at most
                // once per view.
                this._isRowOverrideRightTypeValueInitialized = true;
                // The solution's customer kind is cast to the PV CustomerKind enum. An Admin
                // customer gets ReadWrite whatever IsReferential holds.
                if ((PV.Common.CustomerKind)Common.Right.FunctionManagerClientHelper.GetSolutionCustomerKind() == PV.Common.CustomerKind.Admin)
                {
                    SetValue(RowOverrideRightTypeValueProperty, RightType.ReadWrite);
                }
                else
                {
                    // IsReferential is a short?. Casting it to int? and comparing with 1 gives
                    // Read only for exactly 1; 0, 2 or null all give ReadWrite.
                    SetValue(RowOverrideRightTypeValueProperty, (int?)IsReferential == 1 ? RightType.Read : RightType.ReadWrite);
                }
            }
            // Returns the value cached by the first call, even if IsReferential changed since
            // then.
            return GetValue(RowOverrideRightTypeValueProperty);
        }
    }
    #endregion

    #region ConfigureUploadDocumentRightType

    /// <summary>
    /// Gets the ConfigureUploadDocumentRightType value
    /// </summary>
    [DependOn("IsPlanificationActive")]
    public RightType ConfigureUploadDocumentRightType
    {
        // The DependOn attribute ties this computed right to IsPlanificationActive, its only
        // input.
        get
        {
            // Comparing the bool? with true maps only true to ReadWrite; false and null both yield
            // Read.
            if (this.IsPlanificationActive == true)
            {
                return RightType.ReadWrite;
            }
            else
            {
                return RightType.Read;
            }
        }
    }

    #endregion

    #region ScheduledTime
    /// <summary>
    /// Gets or sets the ScheduledTime value
    /// </summary>
    public string ScheduledTime
    {
        // PlanificationHour takes priority over the stored ScheduledTime text whenever it has a
        // value; the text is returned only while the hour is null.
        get
        {
            if (this.PlanificationHour != null)
            {
                // DateTime.MinValue is shown as "01:00", the same hour that
                // IsPlanificationActive_Changed stores when it finds this value.
                if (DateHelper.ComparesDates(this.PlanificationHour, DateTime.MinValue) == 0)
                {
                    return "01:00";
                }
                else
                {
                    // ToShortTimeString formats with the current culture, so an hour of 13:30 may
                    // appear as "13:30" or as "1:30 PM" depending on the machine's settings. The
                    // date part is dropped.
                    return this.PlanificationHour.Value.ToShortTimeString();
                }
            }
            else
            {
                return GetValue(ScheduledTimeProperty);
            }

        }
        set
        {
            // Writes go through the ScheduledTime property definition, whose Changing and Changed
            // events the constructor hooks. The getter ignores this stored text whenever
            // PlanificationHour has a value.
            SetValue(ScheduledTimeProperty, value);
        }
    }
    /// <summary>
    /// The ScheduledTime property definition
    /// </summary>
    public static readonly Lanlavik.Windows.Data.Internal.ViewBase<DocumentCategory>.ViewValueProperty<DocumentCategoryView, string> ScheduledTimeProperty =
        new Lanlavik.Windows.Data.Internal.ViewBase<DocumentCategory>.ViewValueProperty<DocumentCategoryView, string>("ScheduledTime");
    #endregion


    #endregion
}
#endregion
#region Generated Code
public partial class DocumentCategoryView
{
    #region fields

    /// <summary>
    /// The implicit DocumentCategory instance property definition
    /// </summary>
    [global::System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
    public static readonly EntityInstanceProperty<DocumentCategory, DocumentCategoryView> DocumentCategoryViewInstance =
        new EntityInstanceProperty<DocumentCategory, DocumentCategoryView>();

    #region Id
    /// <summary>
    /// Gets or sets the Id value
    /// </summary>
    [global::System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
    public global::System.Guid Id
    {
        get
        {
            // The Guid value is read through the shared IdProperty definition instead of a field
            // on this view.
            return this.GetValue(IdProperty);
        }
        set
        {
            this.SetValue(IdProperty, value);
        }
    }

    /// <summary>
    /// The Id property definition
    /// </summary>
    [global::System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
    public static readonly EntityValueProperty<DocumentCategory, DocumentCategoryView, global::System.Guid> IdProperty =
    		new EntityValueProperty<DocumentCategory, DocumentCategoryView, global::System.Guid>("Id");
    #endregion
    #region Name

    /// <summary>
    /// Gets or sets the Name value
    /// </summary>
    [global::System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
    public string Name
    {
        get { return GetValue(NameProperty); }
        set { SetValue(NameProperty, value); }
    }
    
    /// <summary>
    /// The Name property definition
    /// </summary>
    [global::System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
    public static readonly EntityValueProperty<DocumentCategory, DocumentCategoryView, string> NameProperty =
    		new EntityValueProperty<DocumentCategory, DocumentCategoryView, string>("Name");
    #endregion
    #region IsVisible

    /// <summary>
    /// Gets or sets the IsVisible value
    /// </summary>
    [global::System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
    public global::System.Nullable<short> IsVisible
    {
        get { return GetValue(IsVisibleProperty); }
        set { SetValue(IsVisibleProperty, value); }
    }
    
    /// <summary>
    /// The IsVisible property definition
    /// </summary>
    [global::System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
    public static readonly EntityValueProperty<DocumentCategory, DocumentCategoryView, global::System.Nullable<short>> IsVisibleProperty =
    		new EntityValueProperty<DocumentCategory, DocumentCategoryView, global::System.Nullable<short>>("IsVisible");
    #endregion
    #region Order

    /// <summary>
    /// Gets or sets the Order value
    /// </summary>
    [global::System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
    public global::System.Nullable<int> Order
    {
        get { return GetValue(OrderProperty); }
        set { SetValue(OrderProperty, value); }
    }
    
    /// <summary>
    /// The Order property definition
    /// </summary>
    [global::System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
    public static readonly EntityValueProperty<DocumentCategory, DocumentCategoryView, global::System.Nullable<int>> OrderProperty =
    		new EntityValueProperty<DocumentCategory, DocumentCategoryView, global::System.Nullable<int>>("Order");
    #endregion
    #region IsMovable

    /// <summary>
    /// Gets or sets the IsMovable value
    /// </summary>
    [global::System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
    public global::System.Nullable<bool> IsMovable
    {
        get { return GetValue(IsMovableProperty); }
        set { SetValue(IsMovableProperty, value); }
    }
    
    /// <summary>
    /// The IsMovable property definition
    /// </summary>
    [global::System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
    public static readonly EntityValueProperty<DocumentCategory, DocumentCategoryView, global::System.Nullable<bool>> IsMovableProperty =
    		new EntityValueProperty<DocumentCategory, DocumentCategoryView, global::System.Nullable<bool>>("IsMovable");
    #endregion
    #region Documents

    /// <summary>
    /// Gets the Documents value
    /// </summary>
    [global::System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
    public Lanlavik.Windows.Data.ListView<DocumentView> Documents
    {
        // Documents has no setter. The list of DocumentView items is supplied by
        // DocumentsProperty, which pairs each Document entity with its view type.
        get { return GetValue(DocumentsProperty); }
    }
    
    /// <summary>
    /// The Documents property definition
    /// </summary>
    [global::System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
    public static readonly EntityListProperty<DocumentCategory, DocumentCategoryView, Lanlavik.PV.Common.Printing.Document.Document, DocumentView> DocumentsProperty =
    		new EntityListProperty<DocumentCategory, DocumentCategoryView, Lanlavik.PV.Common.Printing.Document.Document, DocumentView>("Documents");
    #endregion
    #region IsReferential

    /// <summary>
    /// Gets or sets the IsReferential value
    /// </summary>
    [global::System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
    public global::System.Nullable<short> IsReferential
    {
        // Read by RowOverrideRightTypeValue, where only the value 1 gives a non-Admin view the
        // Read right; null counts as not 1.
        get { return GetValue(IsReferentialProperty); }
        set { SetValue(IsReferentialProperty, value); }
    }
    
    /// <summary>
    /// The IsReferential property definition
    /// </summary>
    [global::System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
    public static readonly EntityValueProperty<DocumentCategory, DocumentCategoryView, global::System.Nullable<short>> IsReferentialProperty =
    		new EntityValueProperty<DocumentCategory, DocumentCategoryView, global::System.Nullable<short>>("IsReferential");
    #endregion
    #region ComputedRightId

    /// <summary>
    /// Gets or sets the ComputedRightId value
    /// </summary>
    [global::System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
    public global::System.Nullable<int> ComputedRightId
    {
        get { return GetValue(ComputedRightIdProperty); }
        set { SetValue(ComputedRightIdProperty, value); }
    }
    
    /// <summary>
    /// The ComputedRightId property definition
    /// </summary>
    [global::System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
    public static readonly EntityValueProperty<DocumentCategory, DocumentCategoryView, global::System.Nullable<int>> ComputedRightIdProperty =
    		new EntityValueProperty<DocumentCategory, DocumentCategoryView, global::System.Nullable<int>>("ComputedRightId");
    #endregion
    #region IsExpanded

    /// <summary>
    /// Gets or sets the IsExpanded value
    /// </summary>
    [global::System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
    public global::System.Nullable<bool> IsExpanded
    {
        get { return GetValue(IsExpandedProperty); }
        set { SetValue(IsExpandedProperty, value); }
    }
    
    /// <summary>
    /// The IsExpanded property definition
    /// </summary>
    [global::System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
    public static readonly EntityValueProperty<DocumentCategory, DocumentCategoryView, global::System.Nullable<bool>> IsExpandedProperty =
    		new EntityValueProperty<DocumentCategory, DocumentCategoryView, global::System.Nullable<bool>>("IsExpanded");
    #endregion
    #region Code

    /// <summary>
    /// Gets or sets the Code value
    /// </summary>
    [global::System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
    public string Code
    {
        get { return GetValue(CodeProperty); }
        set { SetValue(CodeProperty, value); }
    }
    
    /// <summary>
    /// The Code property definition
    /// </summary>
    [global::System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
    public static readonly EntityValueProperty<DocumentCategory, DocumentCategoryView, string> CodeProperty =
    		new EntityValueProperty<DocumentCategory, DocumentCategoryView, string>("Code");
    #endregion
    #region IsPlanificationActive

    /// <summary>
    /// Gets or sets the IsPlanificationActive value
    /// </summary>
    [global::System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
    public global::System.Nullable<bool> IsPlanificationActive
    {
        // Feeds ConfigureUploadDocumentRightType. Through its Changed event it also triggers the
        // seeding of PlanificationHour in the constructor's handler.
        get { return GetValue(IsPlanificationActiveProperty); }
        set { SetValue(IsPlanificationActiveProperty, value); }
    }
    
    /// <summary>
    /// The IsPlanificationActive property definition
    /// </summary>
    [global::System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
    public static readonly EntityValueProperty<DocumentCategory, DocumentCategoryView, global::System.Nullable<bool>> IsPlanificationActiveProperty =
    		new EntityValueProperty<DocumentCategory, DocumentCategoryView, global::System.Nullable<bool>>("IsPlanificationActive");
    #endregion
    #region PlanificationHarvestYearId

    /// <summary>
    /// Gets or sets the PlanificationHarvestYearId value
    /// </summary>
    [global::System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
    public global::System.Nullable<System.Guid> PlanificationHarvestYearId
    {
        get { return GetValue(PlanificationHarvestYearIdProperty); }
        set { SetValue(PlanificationHarvestYearIdProperty, value); }
    }
    
    /// <summary>
    /// The PlanificationHarvestYearId property definition
    /// </summary>
    [global::System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
    public static readonly EntityValueProperty<DocumentCategory, DocumentCategoryView, global::System.Nullable<System.Guid>> PlanificationHarvestYearIdProperty =
    		new EntityValueProperty<DocumentCategory, DocumentCategoryView, global::System.Nullable<System.Guid>>("PlanificationHarvestYearId");
    #endregion
    #region PlanificationHour

    /// <summary>
    /// Gets or sets the PlanificationHour value
    /// </summary>
    [global::System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
    public global::System.Nullable<System.DateTime> PlanificationHour
    {
        // Stores a full DateTime, but only its time part is surfaced through ScheduledTime; a null
        // value makes ScheduledTime fall back to its own stored text.
        get { return GetValue(PlanificationHourProperty); }
        // Written by ScheduledTime_Changed after parsing, and by IsPlanificationActive_Changed,
        // which stores 01:00 when the hour equals DateTime.MinValue.
        set { SetValue(PlanificationHourProperty, value); }
    }
    
    /// <summary>
    /// The PlanificationHour property definition
    /// </summary>
    [global::System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
    public static readonly EntityValueProperty<DocumentCategory, DocumentCategoryView, global::System.Nullable<System.DateTime>> PlanificationHourProperty =
    		new EntityValueProperty<DocumentCategory, DocumentCategoryView, global::System.Nullable<System.DateTime>>("PlanificationHour");
    #endregion


    #endregion

}
#endregion


} // end of namespace Lanlavik.PV.Core.Printing.Document.InputDocumentCategory
