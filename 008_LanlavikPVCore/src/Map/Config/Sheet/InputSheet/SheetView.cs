/*
 * Wraps a map sheet entity in an editable view whose plain properties read and write the entity
 * through static descriptors, which the static constructor creates by name. Computed RightType
 * properties decide whether a field is shown read-only or hidden. They base this on the solution's
 * customer kind, the IsSystem and HasGeometry flags and the linked business kind. Their DependOn
 * attributes name the view values each one is tied to. Validation of the whole sheet goes through
 * one static handler, which runs SheetRule checks and merges any violations into the event's
 * result.
 */
using System;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.Map;
using Lanlavik.PV.Common.Map.Config.Sheet;
using Lanlavik.PV.Common.Right;
using Lanlavik.Data;
using Lanlavik.Rights;
using Lanlavik.Windows.Data;
using Lanlavik.Windows.Data.PropertyDescription;
using System.Linq;

namespace Lanlavik.PV.Core.Map.Config.Sheet.InputSheet
{
	/// <summary>
	/// View over a Sheet entity; every stored value goes through GetValue or SetValue with one of
	/// the static descriptors below.
	/// </summary>
	public class SheetView : EntityViewBase<Lanlavik.PV.Common.Map.Config.Sheet.Sheet>
	{
        /// <summary>
        /// Backing fields for the computed right getters; each getter recomputes and overwrites its
        /// field on every read, so nothing from an earlier read is reused.
        /// </summary>
        private RightType _sheetKindRightType;
        private RightType _sheetNameRightType;
        private RightType _isExternalDataRightType;
        private RightType _sheetRightLinkLevelRightType;

        /// <summary>
        /// Descriptor for the view as a whole rather than a single value; the static constructor
        /// hooks its Validating event.
        /// </summary>
        public static readonly EntityInstanceProperty<Common.Map.Config.Sheet.Sheet, SheetView> SheetViewInstance;
        public static readonly EntityValueProperty<Common.Map.Config.Sheet.Sheet, SheetView, Guid> IdProperty;
        public static readonly EntityValueProperty<Common.Map.Config.Sheet.Sheet, SheetView, string> NameProperty;
        public static readonly EntityValueProperty<Common.Map.Config.Sheet.Sheet, SheetView, short?> HasGeometryProperty;
        public static readonly EntityValueProperty<Common.Map.Config.Sheet.Sheet, SheetView, Guid> SheetDataSourceProperty;
        public static readonly EntityValueProperty<Common.Map.Config.Sheet.Sheet, SheetView, short?> IsSystemProperty;
        public static readonly EntityValueProperty<Common.Map.Config.Sheet.Sheet, SheetView, int?> MinScaleProperty;
        public static readonly EntityValueProperty<Common.Map.Config.Sheet.Sheet, SheetView, int?> MaxScaleProperty;
        public static readonly EntityReferenceProperty<Common.Map.Config.Sheet.Sheet, SheetView, Common.Map.Config.Sheet.SheetBusinessKind, SheetBusinessKindView> SheetBusinessKindProperty;
        public static readonly EntityValueProperty<Common.Map.Config.Sheet.Sheet, SheetView, int?> RightLinkLevelProperty;
        public static readonly EntityValueProperty<Common.Map.Config.Sheet.Sheet, SheetView, int?> RightIdProperty;

        /// <summary>
        /// The result is chosen in this order: CSR customers get Invisible, then IsSystem equal to
        /// 1 gives ReadOnly, then HasGeometry equal to 1 gives ReadOnly, else Invisible. For
        /// example, a non-CSR sheet with IsSystem 0 and HasGeometry null ends as Invisible, because
        /// null never equals 1.
        /// </summary>
        [DependOn( "IsSystem" )]
        [DependOn( "HasGeometry" )]
        [DependOn( "Id" )]
        // Le « type de fiche » est éditable sauf lorsqu'il s'agit de fiche :
        // - Système ( mode de saisie = Administration et type de fiche <> Référentiel )
        // - ou référentiel ( métier = Externe et type de fiche = Référentiel )
        public RightType SheetKindRightType
        {
            get
            {
                if ( FunctionManagerClientHelper.GetSolutionCustomerKind() == CustomerKind.CSR )
                    _sheetKindRightType = RightType.Invisible;
                else
                {
                    if ( IsSystem == 1 )
                        _sheetKindRightType = RightType.ReadOnly;
                    else
                    {
                        if ( HasGeometry == 1 )
                            _sheetKindRightType = RightType.ReadOnly;
                        else _sheetKindRightType = RightType.Invisible;
                    }
                }

                return _sheetKindRightType;
            }
        }

        // Le « nom de fiche » est éditable à la création (Id = vide)
        // sauf lorsqu'il est forcé suite au paramétrage du métier :
        // Mode de saisie = « nom » ou « nom et attributs »
        // ou que le mode de saisie est en édition et que  HasGeometry = 0

        [DependOn( "IsSystem" )]
        [DependOn( "SheetBusinessKind.Id" )]
        public RightType SheetNameRightType
        {
            get
            {
                if ( FunctionManagerClientHelper.GetSolutionCustomerKind() == CustomerKind.CSR )
                    _sheetNameRightType = RightType.Invisible;
                else
                {
                    // IsNameable equal to 1 hides the name field, while 0 or null gives ReadOnly;
                    // this reads the linked business kind view, so SheetBusinessKind must be set
                    // before the getter runs.
                    if ( SheetBusinessKind.IsNameable == 1 )
                        _sheetNameRightType = RightType.Invisible;
                    else
                        _sheetNameRightType = RightType.ReadOnly;
                }

                return _sheetNameRightType;
            }
        }

        // « Type de géométrie » est éditable sauf lorsqu'il s'agit d'une fiche :
        // créée à partir d'un métier (Id <> vide)
        // et type de fiche = Système ou Référentiel
        // et métier n'est associé qu'à une seule source de données externe (dont le type de fiche  est Système ou Référentiel).
           
        [DependOn( "HasGeometry" )]
        [DependOn( "Id" )]
        [DependOn( "SheetBusinessKind.Id" )]
        public RightType IsExternalDataRightType
        {
            get
            {
                // With no business kind id the answer is ReadOnly before the customer kind is
                // looked at, so even CSR customers get ReadOnly here and no data source query
                // runs.
                if ( SheetBusinessKind.Id.IsNullOrEmpty() )
                    _isExternalDataRightType = RightType.ReadOnly;
                else
                {
                    if ( FunctionManagerClientHelper.GetSolutionCustomerKind() == CustomerKind.CSR )
                        _isExternalDataRightType = RightType.Invisible;
                    else
                    {
                        // The filter is built from the business kind's underlying entity, and the
                        // lookup data source provider's instance in this module runs the query;
                        // any problems come back in businessResult instead of being thrown here.
                        var sheetDataSourceFilter = LookupSheetDataSourceDataProvider.GetFilterFor( this.SheetBusinessKind.UpdatingEntity );
                        BusinessResult businessResult;
                        var sheetDataSources = this.Module.InstanceFor( LookupSheetDataSourceDataProvider.Description ).GetEntities( sheetDataSourceFilter, out businessResult );

                        // Count() enumerates the query result. For example, with HasGeometry null
                        // and exactly one data source, IsSystem 0 and a Referential kind give
                        // Invisible, while IsSystem null fails the == 0 test and gives ReadOnly.
                        // With two sources and HasGeometry 0 the result is Invisible.
                        if ( HasGeometry == 1 || sheetDataSources.Count() == 1 )
                        {
                            if ( IsSystem == 0 && ( SheetBusinessKind.SheetBusinessKindType == SheetBusinessKindType.Referential || SheetBusinessKind.SheetBusinessKindType == SheetBusinessKindType.System ) )
                                _isExternalDataRightType = RightType.Invisible;
                            else
                                _isExternalDataRightType = RightType.ReadOnly;
                        }
                        else
                            _isExternalDataRightType = RightType.Invisible;

                        // The query's business result is checked only after the field has been
                        // chosen, and only on the branch that actually ran the query.
                        this.CheckBusinessResult( businessResult );
                    }

                }

                return _isExternalDataRightType;
            }
        }

        /// <summary>
        /// Each descriptor is created with the same name string that the DependOn attributes use,
        /// for example "IsSystem" and "SheetBusinessKind", so renaming one side without the other
        /// breaks the link between them.
        /// </summary>
        static SheetView()
        {
            SheetViewInstance = new EntityInstanceProperty<Common.Map.Config.Sheet.Sheet, SheetView>();
            IdProperty = new EntityValueProperty<Common.Map.Config.Sheet.Sheet, SheetView, Guid>( "Id" );
            NameProperty = new EntityValueProperty<Common.Map.Config.Sheet.Sheet, SheetView, string>( "Name" );
            HasGeometryProperty = new EntityValueProperty<Common.Map.Config.Sheet.Sheet, SheetView, short?>( "HasGeometry" );
            SheetDataSourceProperty = new EntityValueProperty<Common.Map.Config.Sheet.Sheet, SheetView, Guid>( "SheetDataSource" );
            IsSystemProperty = new EntityValueProperty<Common.Map.Config.Sheet.Sheet, SheetView, short?>( "IsSystem" );
            MinScaleProperty = new EntityValueProperty<Common.Map.Config.Sheet.Sheet, SheetView, int?>( "MinScale" );
            MaxScaleProperty = new EntityValueProperty<Common.Map.Config.Sheet.Sheet, SheetView, int?>( "MaxScale" );
            SheetBusinessKindProperty = new EntityReferenceProperty<Common.Map.Config.Sheet.Sheet, SheetView, Common.Map.Config.Sheet.SheetBusinessKind, SheetBusinessKindView>( "SheetBusinessKind" );
            RightLinkLevelProperty = new EntityValueProperty<Common.Map.Config.Sheet.Sheet, SheetView, int?>( "RightLinkLevel" );
            RightIdProperty = new EntityValueProperty<Common.Map.Config.Sheet.Sheet, SheetView, int?>( "RightId" );

            // Both scale descriptors get the same FilterChar, made only of the ten decimal digits;
            // it holds no sign or separator.
            MinScaleProperty.FilterChar = "0123456789";
            MaxScaleProperty.FilterChar = "0123456789";

            // Subscribed once in the static constructor, so the one handler serves every SheetView
            // instance.
            SheetViewInstance.Validating += SheetViewInstance_Validating;
        }

        /// <summary>
        /// SheetRule checks the view's underlying entity into a fresh result; that result is merged
        /// into the event only when it holds violations, so a clean check leaves the event's
        /// BusinessResult as it was.
        /// </summary>
        private static void SheetViewInstance_Validating( object sender, EntityInstancePropertyValidatingEventArgs<Common.Map.Config.Sheet.Sheet, SheetView> e )
        {
            var result = new BusinessResult();
            SheetRule.CheckSheet( e.EntityView.UpdatingEntity, result );
            if ( result.HasViolations() )
                e.BusinessResult.Merge( result );
        }

        // Le niveau d'accès à la sheet est créable sauf quand la fiche n'est pas créée à partir d'un métier ou que la fiche est système
        [DependOn( "IsSystem" )]
        [DependOn( "SheetBusinessKind.Id" )]
        public RightType SheetRightLinkLevelRightType
        {
            get
            {
                // The order is: no business kind id gives ReadOnly; CSR gives Invisible; IsSystem
                // 1 gives ReadOnly; CSF gives ReadOnly for Referential or System kinds and
                // Invisible otherwise; any other customer kind gives ReadOnly. The customer kind
                // is fetched again for the CSF test rather than reused.
                if ( this.SheetBusinessKind.Id.IsNullOrEmpty() )
                    _sheetRightLinkLevelRightType = RightType.ReadOnly;
                else
                {
                    if ( FunctionManagerClientHelper.GetSolutionCustomerKind() == CustomerKind.CSR )
                        _sheetRightLinkLevelRightType = RightType.Invisible;
                    else
                    {

                        if ( IsSystem == 1 )
                            _sheetRightLinkLevelRightType = RightType.ReadOnly;
                        else
                        {
                            if ( FunctionManagerClientHelper.GetSolutionCustomerKind() == CustomerKind.CSF )
                            {
                                if ( this.SheetBusinessKind.SheetBusinessKindType == SheetBusinessKindType.Referential || this.SheetBusinessKind.SheetBusinessKindType == SheetBusinessKindType.System )
                                    _sheetRightLinkLevelRightType = RightType.ReadOnly;
                                else
                                    _sheetRightLinkLevelRightType = RightType.Invisible;
                            }
                            else
                                _sheetRightLinkLevelRightType = RightType.ReadOnly;
                        }
                    }
                }

                return _sheetRightLinkLevelRightType;
            }
        }

        // La taille est éditable sauf lorsqu'il s'agit d'une fiche métier (Id <> vide) associée à un métier Système
        [DependOn( "SheetBusinessKind.Id" )]
        public RightType ScaleRightType
        {
            get
            {
                // Only a System business kind yields ReadOnly; every other type, including
                // Referential, hides the scale fields. No customer kind check is made here.
                return this.SheetBusinessKind.SheetBusinessKindType != SheetBusinessKindType.System ? RightType.Invisible : RightType.ReadOnly;
            }
        }

        /// <summary>
        /// The value properties below all follow the same pattern: each getter and setter goes
        /// straight through its descriptor, with no extra logic.
        /// </summary>
        public Guid Id
        {
            get { return GetValue<Guid>( IdProperty ); }
            set { SetValue<Guid>( IdProperty, value ); }
        }

        public string Name
        {
            get { return GetValue<string>( NameProperty ); }
            set { SetValue<string>( NameProperty, value ); }
        }

        /// <summary>
        /// Stored as short? and compared to 1 or 0 in the right getters; a null value matches
        /// neither test.
        /// </summary>
        public short? HasGeometry
        {
            get { return GetValue<short?>( HasGeometryProperty ); }
            set { SetValue<short?>( HasGeometryProperty, value ); }
        }

        public Guid SheetDataSource
        {
            get { return GetValue<Guid>( SheetDataSourceProperty ); }
            set { SetValue<Guid>( SheetDataSourceProperty, value ); }
        }

        /// <summary>
        /// Same short? flag convention as HasGeometry. SheetKindRightType and
        /// SheetRightLinkLevelRightType test it against 1, while IsExternalDataRightType tests it
        /// against 0.
        /// </summary>
        public short? IsSystem
        {
            get { return GetValue<short?>( IsSystemProperty ); }
            set { SetValue<short?>( IsSystemProperty, value ); }
        }

        public int? MinScale
        {
            get { return GetValue<int?>( MinScaleProperty ); }
            set { SetValue<int?>( MinScaleProperty, value ); }
        }

        public int? MaxScale
        {
            get { return GetValue<int?>( MaxScaleProperty ); }
            set { SetValue<int?>( MaxScaleProperty, value ); }
        }

        /// <summary>
        /// Read-only here, since it has no setter; the right getters above dereference it without a
        /// null check.
        /// </summary>
        public SheetBusinessKindView SheetBusinessKind
        {
            get { return GetValue<SheetBusinessKindView>( SheetBusinessKindProperty ); }
        }

        public int? RightLinkLevel
        {
            get { return GetValue<int?>( RightLinkLevelProperty ); }
            set { SetValue<int?>( RightLinkLevelProperty, value ); }
        }

        public int? RightId
        {
            get { return GetValue<int?>( RightIdProperty ); }
            set { SetValue<int?>( RightIdProperty, value ); }
        }
	}

}
