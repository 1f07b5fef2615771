/*
 * Exposes the trace-element measurements of a soil analysis entity as bindable view properties,
 * each backed by a static EntityValueProperty descriptor rather than an instance field. Every
 * getter passes its descriptor to the base GetValue, and every setter passes it to the base
 * SetValue, so storage lives in EntityViewBase and this class only maps names and types. Fourteen
 * elements each get a nullable decimal amount and a Guid unit id. Six of them (zinc, manganese,
 * copper, iron, boron and molybdenum) also get a nullable int method id. The static descriptors,
 * including the instance property used in binding, are created once and shared by every view of
 * this type.
 */
using System;
using Lanlavik.Windows.Data;
using Lanlavik.Windows.Data.PropertyDescription;
using Lanlavik.PV.Common.Analysis.SoilAnalysis;

namespace Lanlavik.PV.Core.Analysis.SoilAnalysis.InputSoilAnalysis
{
    ///<summary>
    /// Vue qui encapsule les trace éléments d'une analyse de sol
    ///</summary>
    public class SoilAnalysisMicronutrientsView : EntityViewBase<SoilAnalysisMicronutrients>
    {
        /// <summary>
        /// Instance property to use in binding for access to current instance of <see cref="SoilAnalysisMicronutrientsView" /> class
        /// </summary>
        public static readonly EntityInstanceProperty<SoilAnalysisMicronutrients, SoilAnalysisMicronutrientsView> SoilAnalysisMicronutrientsViewInstance = new EntityInstanceProperty<SoilAnalysisMicronutrients, SoilAnalysisMicronutrientsView>();

        #region Zinc property
        /// <summary>
        /// Zinc property description
        /// </summary>
        public static readonly EntityValueProperty<SoilAnalysisMicronutrients, SoilAnalysisMicronutrientsView, decimal?> ZincProperty = new EntityValueProperty<SoilAnalysisMicronutrients, SoilAnalysisMicronutrientsView, decimal?>("Zinc");

        /// <summary>
        /// Zinc property
        /// </summary>
        public decimal
            ? Zinc
        {
            // Reads the zinc amount through the base GetValue keyed by ZincProperty. The type
            // argument decimal? matches the descriptor's third type argument, so a change to one
            // should be made to the other as well.
            get { return GetValue<decimal?>(ZincProperty); }
            // Stores the zinc amount through SetValue with the same descriptor the getter reads,
            // so the getter reads back what this writes. Because the property is decimal?, null is
            // a legal value and is handed on unchanged.
            set { SetValue(ZincProperty, value); }
        }
        #endregion Zinc property

        #region ZincUnitId property
        /// <summary>
        /// Zinc Unit Id property description
        /// </summary>
        public static readonly EntityValueProperty<SoilAnalysisMicronutrients, SoilAnalysisMicronutrientsView, System.Guid> ZincUnitIdProperty = new EntityValueProperty<SoilAnalysisMicronutrients, SoilAnalysisMicronutrientsView, System.Guid>("ZincUnitId");

        /// <summary>
        /// Zinc Unit Id property
        /// </summary>
        public System.Guid ZincUnitId
        {
            // Unlike the nullable amount, the unit id is a plain Guid. A reader always receives a
            // Guid value and cannot test it against null.
            get { return GetValue<System.Guid>(ZincUnitIdProperty); }
            // Writes the zinc unit id through its own descriptor, ZincUnitIdProperty. Nothing in
            // this class ties it to the amount, so setting one leaves the other as it was.
            set { SetValue(ZincUnitIdProperty, value); }
        }
        #endregion ZincUnitId property

        #region ZincMethodId property
        /// <summary>
        /// ZincMethodId property description
        /// </summary>
        public static readonly EntityValueProperty<SoilAnalysisMicronutrients, SoilAnalysisMicronutrientsView, int?> ZincMethodIdProperty = new EntityValueProperty<SoilAnalysisMicronutrients, SoilAnalysisMicronutrientsView, int?>("ZincMethodId");

        /// <summary>
        /// ZincMethodId property
        /// </summary>
        public int
            ? ZincMethodId
        {
            // Reads the zinc method id as int? through ZincMethodIdProperty. Only six of the
            // fourteen elements in this view carry a method id property.
            get { return GetValue<int?>(ZincMethodIdProperty); }
            // Writes the zinc method id. Null is accepted and forwarded as is, the same as for the
            // nullable amounts.
            set { SetValue(ZincMethodIdProperty, value); }
        }
        #endregion ZincMethodId property

        #region Manganese property
        /// <summary>
        /// Manganese property description
        /// </summary>
        public static readonly EntityValueProperty<SoilAnalysisMicronutrients, SoilAnalysisMicronutrientsView, decimal?> ManganeseProperty = new EntityValueProperty<SoilAnalysisMicronutrients, SoilAnalysisMicronutrientsView, decimal?>("Manganese");

        /// <summary>
        /// Manganese property
        /// </summary>
        public decimal
            ? Manganese
        {
            // Manganese repeats zinc's amount, unit and method pattern. The descriptor carries the
            // name "Manganese" as a string literal, so renaming this property does not rename the
            // descriptor's name.
            get { return GetValue<decimal?>(ManganeseProperty); }
            // Setting Manganese to 2.4m calls SetValue(ManganeseProperty, 2.4m). A later get with
            // the same descriptor goes back through GetValue<decimal?>.
            set { SetValue(ManganeseProperty, value); }
        }
        #endregion Manganese property

        #region ManganeseUnitId property
        /// <summary>
        /// Manganese Unit Id property description
        /// </summary>
        public static readonly EntityValueProperty<SoilAnalysisMicronutrients, SoilAnalysisMicronutrientsView, System.Guid> ManganeseUnitIdProperty = new EntityValueProperty<SoilAnalysisMicronutrients, SoilAnalysisMicronutrientsView, System.Guid>("ManganeseUnitId");

        /// <summary>
        /// Manganese Unit Id property
        /// </summary>
        public System.Guid ManganeseUnitId
        {
            // Reads the manganese unit id. Its descriptor is declared with System.Guid as its
            // value type, matching this getter's type argument.
            get { return GetValue<System.Guid>(ManganeseUnitIdProperty); }
            // Writes the manganese unit id. It is independent of ManganeseUnitIdProperty's
            // siblings, because each descriptor is its own static instance.
            set { SetValue(ManganeseUnitIdProperty, value); }
        }
        #endregion ManganeseUnitId property

        #region ManganeseMethodId property
        /// <summary>
        /// ManganeseMethodId property description
        /// </summary>
        public static readonly EntityValueProperty<SoilAnalysisMicronutrients, SoilAnalysisMicronutrientsView, int?> ManganeseMethodIdProperty = new EntityValueProperty<SoilAnalysisMicronutrients, SoilAnalysisMicronutrientsView, int?>("ManganeseMethodId");

        /// <summary>
        /// ManganeseMethodId property
        /// </summary>
        public int
            ? ManganeseMethodId
        {
            // Reads the manganese method id through ManganeseMethodIdProperty, declared with int?
            // so an unset method can read as null.
            get { return GetValue<int?>(ManganeseMethodIdProperty); }
            // Forwards the new manganese method id, null included, to SetValue.
            set { SetValue(ManganeseMethodIdProperty, value); }
        }
        #endregion ManganeseMethodId property

        #region Copper property
        /// <summary>
        /// Copper property description
        /// </summary>
        public static readonly EntityValueProperty<SoilAnalysisMicronutrients, SoilAnalysisMicronutrientsView, decimal?> CopperProperty = new EntityValueProperty<SoilAnalysisMicronutrients, SoilAnalysisMicronutrientsView, decimal?>("Copper");

        /// <summary>
        /// Copper property
        /// </summary>
        public decimal
            ? Copper
        {
            // Copper amount getter. As with every amount here, the stored value is reached only
            // through the static CopperProperty, and the view declares no backing field.
            get { return GetValue<decimal?>(CopperProperty); }
            // Writes the copper amount. Setting null passes null to SetValue, and setting 0m
            // passes zero, so the two remain distinct values at this layer.
            set { SetValue(CopperProperty, value); }
        }
        #endregion Copper property

        #region CopperUnitId property
        /// <summary>
        /// Copper Unit Id property description
        /// </summary>
        public static readonly EntityValueProperty<SoilAnalysisMicronutrients, SoilAnalysisMicronutrientsView, System.Guid> CopperUnitIdProperty = new EntityValueProperty<SoilAnalysisMicronutrients, SoilAnalysisMicronutrientsView, System.Guid>("CopperUnitId");

        /// <summary>
        /// Copper Unit Id property
        /// </summary>
        public System.Guid CopperUnitId
        {
            // Reads the copper unit id as a non-nullable Guid through CopperUnitIdProperty.
            get { return GetValue<System.Guid>(CopperUnitIdProperty); }
            // Writes the copper unit id. Any Guid, including Guid.Empty, is forwarded without
            // checks in this class.
            set { SetValue(CopperUnitIdProperty, value); }
        }
        #endregion CopperUnitId property

        #region CopperMethodId property
        /// <summary>
        /// CopperMethodId property description
        /// </summary>
        public static readonly EntityValueProperty<SoilAnalysisMicronutrients, SoilAnalysisMicronutrientsView, int?> CopperMethodIdProperty = new EntityValueProperty<SoilAnalysisMicronutrients, SoilAnalysisMicronutrientsView, int?>("CopperMethodId");

        /// <summary>
        /// CopperMethodId property
        /// </summary>
        public int
            ? CopperMethodId
        {
            // Reads the copper method id. Copper is one of the six elements with a method
            // property, together with zinc, manganese, iron, boron and molybdenum.
            get { return GetValue<int?>(CopperMethodIdProperty); }
            // Writes the copper method id through CopperMethodIdProperty, with no range check in
            // this class.
            set { SetValue(CopperMethodIdProperty, value); }
        }
        #endregion CopperMethodId property

        #region Iron property
        /// <summary>
        /// Iron property description
        /// </summary>
        public static readonly EntityValueProperty<SoilAnalysisMicronutrients, SoilAnalysisMicronutrientsView, decimal?> IronProperty = new EntityValueProperty<SoilAnalysisMicronutrients, SoilAnalysisMicronutrientsView, decimal?>("Iron");

        /// <summary>
        /// Iron property
        /// </summary>
        public decimal
            ? Iron
        {
            // Iron amount getter. The string "Iron" given to IronProperty matches this property's
            // name.
            get { return GetValue<decimal?>(IronProperty); }
            // Writes the iron amount through IronProperty. This getter and setter pair must keep
            // using the same descriptor, or a write would not be seen by a read.
            set { SetValue(IronProperty, value); }
        }
        #endregion Iron property

        #region IronUnitId property
        /// <summary>
        /// Iron Unit Id property description
        /// </summary>
        public static readonly EntityValueProperty<SoilAnalysisMicronutrients, SoilAnalysisMicronutrientsView, System.Guid> IronUnitIdProperty = new EntityValueProperty<SoilAnalysisMicronutrients, SoilAnalysisMicronutrientsView, System.Guid>("IronUnitId");

        /// <summary>
        /// Iron Unit Id property
        /// </summary>
        public System.Guid IronUnitId
        {
            // Reads the iron unit id as a Guid through IronUnitIdProperty.
            get { return GetValue<System.Guid>(IronUnitIdProperty); }
            // Writes the iron unit id. It is stored under a different descriptor from
            // IronProperty, so the amount and its unit are set by separate calls.
            set { SetValue(IronUnitIdProperty, value); }
        }
        #endregion IronUnitId property

        #region IronMethodId property
        /// <summary>
        /// IronMethodId property description
        /// </summary>
        public static readonly EntityValueProperty<SoilAnalysisMicronutrients, SoilAnalysisMicronutrientsView, int?> IronMethodIdProperty = new EntityValueProperty<SoilAnalysisMicronutrients, SoilAnalysisMicronutrientsView, int?>("IronMethodId");

        /// <summary>
        /// IronMethodId property
        /// </summary>
        public int
            ? IronMethodId
        {
            // Reads the iron method id, an int? in the same form as the other five method ids.
            get { return GetValue<int?>(IronMethodIdProperty); }
            // Writes the iron method id through IronMethodIdProperty. Null is allowed.
            set { SetValue(IronMethodIdProperty, value); }
        }
        #endregion IronMethodId property

        #region Boron property
        /// <summary>
        /// Boron property description
        /// </summary>
        public static readonly EntityValueProperty<SoilAnalysisMicronutrients, SoilAnalysisMicronutrientsView, decimal?> BoronProperty = new EntityValueProperty<SoilAnalysisMicronutrients, SoilAnalysisMicronutrientsView, decimal?>("Boron");

        /// <summary>
        /// Boron property
        /// </summary>
        public decimal
            ? Boron
        {
            // Boron amount getter, reading a decimal? through BoronProperty.
            get { return GetValue<decimal?>(BoronProperty); }
            // Writes the boron amount, forwarding null or any decimal unchanged to SetValue.
            set { SetValue(BoronProperty, value); }
        }
        #endregion Boron property

        #region BoronUnitId property
        /// <summary>
        /// Boron Unit Id property description
        /// </summary>
        public static readonly EntityValueProperty<SoilAnalysisMicronutrients, SoilAnalysisMicronutrientsView, System.Guid> BoronUnitIdProperty = new EntityValueProperty<SoilAnalysisMicronutrients, SoilAnalysisMicronutrientsView, System.Guid>("BoronUnitId");

        /// <summary>
        /// Boron Unit Id property
        /// </summary>
        public System.Guid BoronUnitId
        {
            // Reads the boron unit id. The getter's Guid type argument matches the descriptor's
            // declared value type.
            get { return GetValue<System.Guid>(BoronUnitIdProperty); }
            // Writes the boron unit id through BoronUnitIdProperty.
            set { SetValue(BoronUnitIdProperty, value); }
        }
        #endregion BoronUnitId property

        #region BoronMethodId property
        /// <summary>
        /// BoronMethodId property description
        /// </summary>
        public static readonly EntityValueProperty<SoilAnalysisMicronutrients, SoilAnalysisMicronutrientsView, int?> BoronMethodIdProperty = new EntityValueProperty<SoilAnalysisMicronutrients, SoilAnalysisMicronutrientsView, int?>("BoronMethodId");

        /// <summary>
        /// BoronMethodId property
        /// </summary>
        public int
            ? BoronMethodId
        {
            // Reads the boron method id. Boron is the last element in this view that has a method
            // property before aluminum.
            get { return GetValue<int?>(BoronMethodIdProperty); }
            // Writes the boron method id. The descriptor name "BoronMethodId" is a literal and
            // must be edited by hand if the property is renamed.
            set { SetValue(BoronMethodIdProperty, value); }
        }
        #endregion BoronMethodId property

        #region Aluminum property
        /// <summary>
        /// Aluminum property description
        /// </summary>
        public static readonly EntityValueProperty<SoilAnalysisMicronutrients, SoilAnalysisMicronutrientsView, decimal?> AluminumProperty = new EntityValueProperty<SoilAnalysisMicronutrients, SoilAnalysisMicronutrientsView, decimal?>("Aluminum");

        /// <summary>
        /// Aluminum property
        /// </summary>
        public decimal
            ? Aluminum
        {
            // Aluminum amount getter. Aluminum has an amount and a unit id but no method id
            // property in this view.
            get { return GetValue<decimal?>(AluminumProperty); }
            // Writes the aluminum amount through AluminumProperty. Null is passed on as is.
            set { SetValue(AluminumProperty, value); }
        }
        #endregion Aluminum property

        #region AluminumUnitId property
        /// <summary>
        /// Aluminum Unit Id property description
        /// </summary>
        public static readonly EntityValueProperty<SoilAnalysisMicronutrients, SoilAnalysisMicronutrientsView, System.Guid> AluminumUnitIdProperty = new EntityValueProperty<SoilAnalysisMicronutrients, SoilAnalysisMicronutrientsView, System.Guid>("AluminumUnitId");

        /// <summary>
        /// Aluminum Unit Id property
        /// </summary>
        public System.Guid AluminumUnitId
        {
            // Reads the aluminum unit id as a Guid through AluminumUnitIdProperty.
            get { return GetValue<System.Guid>(AluminumUnitIdProperty); }
            // Writes the aluminum unit id. This is aluminum's last property, and the view has no
            // AluminumMethodId.
            set { SetValue(AluminumUnitIdProperty, value); }
        }
        #endregion AluminumUnitId property

        #region Molybdenum property
        /// <summary>
        /// Molybdenum property description
        /// </summary>
        public static readonly EntityValueProperty<SoilAnalysisMicronutrients, SoilAnalysisMicronutrientsView, decimal?> MolybdenumProperty = new EntityValueProperty<SoilAnalysisMicronutrients, SoilAnalysisMicronutrientsView, decimal?>("Molybdenum");

        /// <summary>
        /// Molybdenum property
        /// </summary>
        public decimal
            ? Molybdenum
        {
            // Molybdenum amount getter, reading decimal? through MolybdenumProperty.
            get { return GetValue<decimal?>(MolybdenumProperty); }
            // Writes the molybdenum amount. The same descriptor instance serves every view, while
            // the value is kept per view by the base class.
            set { SetValue(MolybdenumProperty, value); }
        }
        #endregion Molybdenum property

        #region MolybdenumUnitId property
        /// <summary>
        /// MolybdenumUnitId property description
        /// </summary>
        public static readonly EntityValueProperty<SoilAnalysisMicronutrients, SoilAnalysisMicronutrientsView, System.Guid> MolybdenumUnitIdProperty = new EntityValueProperty<SoilAnalysisMicronutrients, SoilAnalysisMicronutrientsView, System.Guid>("MolybdenumUnitId");

        /// <summary>
        /// MolybdenumUnitId property
        /// </summary>
        public System.Guid MolybdenumUnitId
        {
            // Reads the molybdenum unit id through MolybdenumUnitIdProperty.
            get { return GetValue<System.Guid>(MolybdenumUnitIdProperty); }
            // Writes the molybdenum unit id. No link to the amount is checked here.
            set { SetValue(MolybdenumUnitIdProperty, value); }
        }
        #endregion MolybdenumUnitId property

        #region MolybdenumMethodId property
        /// <summary>
        /// MolybdenumMethodId property description
        /// </summary>
        public static readonly EntityValueProperty<SoilAnalysisMicronutrients, SoilAnalysisMicronutrientsView, int?> MolybdenumMethodIdProperty = new EntityValueProperty<SoilAnalysisMicronutrients, SoilAnalysisMicronutrientsView, int?>("MolybdenumMethodId");

        /// <summary>
        /// MolybdenumMethodId property
        /// </summary>
        public int
            ? MolybdenumMethodId
        {
            // Reads the molybdenum method id. Molybdenum is the sixth and last element that
            // carries a method id.
            get { return GetValue<int?>(MolybdenumMethodIdProperty); }
            // Writes the molybdenum method id through MolybdenumMethodIdProperty. Null is allowed.
            set { SetValue(MolybdenumMethodIdProperty, value); }
        }
        #endregion MolybdenumMethodId property

        #region Arsenic property
        /// <summary>
        /// Arsenic property description
        /// </summary>
        public static readonly EntityValueProperty<SoilAnalysisMicronutrients, SoilAnalysisMicronutrientsView, decimal?> ArsenicProperty = new EntityValueProperty<SoilAnalysisMicronutrients, SoilAnalysisMicronutrientsView, decimal?>("Arsenic");

        /// <summary>
        /// Arsenic property
        /// </summary>
        public decimal
            ? Arsenic
        {
            // Arsenic amount getter. From arsenic onward, each element has only an amount and a
            // unit id.
            get { return GetValue<decimal?>(ArsenicProperty); }
            // Writes the arsenic amount through ArsenicProperty. Setting 0.05m forwards exactly
            // 0.05m, since no conversion happens in this class.
            set { SetValue(ArsenicProperty, value); }
        }
        #endregion Arsenic property

        #region ArsenicUnitId property
        /// <summary>
        /// ArsenicUnitId property description
        /// </summary>
        public static readonly EntityValueProperty<SoilAnalysisMicronutrients, SoilAnalysisMicronutrientsView, System.Guid> ArsenicUnitIdProperty = new EntityValueProperty<SoilAnalysisMicronutrients, SoilAnalysisMicronutrientsView, System.Guid>("ArsenicUnitId");

        /// <summary>
        /// ArsenicUnitId property
        /// </summary>
        public System.Guid ArsenicUnitId
        {
            // Reads the arsenic unit id, a Guid read through ArsenicUnitIdProperty.
            get { return GetValue<System.Guid>(ArsenicUnitIdProperty); }
            // Writes the arsenic unit id. Arsenic has no method id property.
            set { SetValue(ArsenicUnitIdProperty, value); }
        }
        #endregion ArsenicUnitId property

        #region Cadmium property
        /// <summary>
        /// Cadmium property description
        /// </summary>
        public static readonly EntityValueProperty<SoilAnalysisMicronutrients, SoilAnalysisMicronutrientsView, decimal?> CadmiumProperty = new EntityValueProperty<SoilAnalysisMicronutrients, SoilAnalysisMicronutrientsView, decimal?>("Cadmium");

        /// <summary>
        /// Cadmium property
        /// </summary>
        public decimal
            ? Cadmium
        {
            // Cadmium amount getter, reading decimal? through CadmiumProperty.
            get { return GetValue<decimal?>(CadmiumProperty); }
            // Writes the cadmium amount. Null and numeric values are both handed to SetValue
            // unchanged.
            set { SetValue(CadmiumProperty, value); }
        }
        #endregion Cadmium property

        #region CadmiumUnitId property
        /// <summary>
        /// CadmiumUnitId property description
        /// </summary>
        public static readonly EntityValueProperty<SoilAnalysisMicronutrients, SoilAnalysisMicronutrientsView, System.Guid> CadmiumUnitIdProperty = new EntityValueProperty<SoilAnalysisMicronutrients, SoilAnalysisMicronutrientsView, System.Guid>("CadmiumUnitId");

        /// <summary>
        /// CadmiumUnitId property
        /// </summary>
        public System.Guid CadmiumUnitId
        {
            // Reads the cadmium unit id through CadmiumUnitIdProperty, as a non-nullable Guid.
            get { return GetValue<System.Guid>(CadmiumUnitIdProperty); }
            // Writes the cadmium unit id. Cadmium has no method id.
            set { SetValue(CadmiumUnitIdProperty, value); }
        }
        #endregion CadmiumUnitId property

        #region Chromium property
        /// <summary>
        /// Chromium property description
        /// </summary>
        public static readonly EntityValueProperty<SoilAnalysisMicronutrients, SoilAnalysisMicronutrientsView, decimal?> ChromiumProperty = new EntityValueProperty<SoilAnalysisMicronutrients, SoilAnalysisMicronutrientsView, decimal?>("Chromium");

        /// <summary>
        /// Chromium property
        /// </summary>
        public decimal
            ? Chromium
        {
            // Chromium amount getter, reading a decimal? through ChromiumProperty.
            get { return GetValue<decimal?>(ChromiumProperty); }
            // Writes the chromium amount through the same descriptor the getter uses.
            set { SetValue(ChromiumProperty, value); }
        }
        #endregion Chromium property

        #region ChromiumUnitId property
        /// <summary>
        /// ChromiumUnitId property description
        /// </summary>
        public static readonly EntityValueProperty<SoilAnalysisMicronutrients, SoilAnalysisMicronutrientsView, System.Guid> ChromiumUnitIdProperty = new EntityValueProperty<SoilAnalysisMicronutrients, SoilAnalysisMicronutrientsView, System.Guid>("ChromiumUnitId");

        /// <summary>
        /// ChromiumUnitId property
        /// </summary>
        public System.Guid ChromiumUnitId
        {
            // Reads the chromium unit id as a Guid through ChromiumUnitIdProperty.
            get { return GetValue<System.Guid>(ChromiumUnitIdProperty); }
            // Writes the chromium unit id. Chromium has only the amount and unit pair.
            set { SetValue(ChromiumUnitIdProperty, value); }
        }
        #endregion ChromiumUnitId property

        #region Mercury property
        /// <summary>
        /// Mercury property description
        /// </summary>
        public static readonly EntityValueProperty<SoilAnalysisMicronutrients, SoilAnalysisMicronutrientsView, decimal?> MercuryProperty = new EntityValueProperty<SoilAnalysisMicronutrients, SoilAnalysisMicronutrientsView, decimal?>("Mercury");

        /// <summary>
        /// Mercury property
        /// </summary>
        public decimal
            ? Mercury
        {
            // Mercury amount getter. The string "Mercury" in its descriptor matches this
            // property's name.
            get { return GetValue<decimal?>(MercuryProperty); }
            // Writes the mercury amount through MercuryProperty. Null is forwarded as is.
            set { SetValue(MercuryProperty, value); }
        }
        #endregion Mercury property

        #region MercuryUnitId property
        /// <summary>
        /// MercuryUnitId property description
        /// </summary>
        public static readonly EntityValueProperty<SoilAnalysisMicronutrients, SoilAnalysisMicronutrientsView, System.Guid> MercuryUnitIdProperty = new EntityValueProperty<SoilAnalysisMicronutrients, SoilAnalysisMicronutrientsView, System.Guid>("MercuryUnitId");

        /// <summary>
        /// MercuryUnitId property
        /// </summary>
        public System.Guid MercuryUnitId
        {
            // Reads the mercury unit id through MercuryUnitIdProperty.
            get { return GetValue<System.Guid>(MercuryUnitIdProperty); }
            // Writes the mercury unit id. No method id property exists for mercury.
            set { SetValue(MercuryUnitIdProperty, value); }
        }
        #endregion MercuryUnitId property

        #region Nickel property
        /// <summary>
        /// Nickel property description
        /// </summary>
        public static readonly EntityValueProperty<SoilAnalysisMicronutrients, SoilAnalysisMicronutrientsView, decimal?> NickelProperty = new EntityValueProperty<SoilAnalysisMicronutrients, SoilAnalysisMicronutrientsView, decimal?>("Nickel");

        /// <summary>
        /// Nickel property
        /// </summary>
        public decimal
            ? Nickel
        {
            // Nickel amount getter, reading decimal? through NickelProperty.
            get { return GetValue<decimal?>(NickelProperty); }
            // Writes the nickel amount. Like every setter here, it adds no validation of its own
            // before SetValue.
            set { SetValue(NickelProperty, value); }
        }
        #endregion Nickel property

        #region NickelUnitId property
        /// <summary>
        /// NickelUnitId property description
        /// </summary>
        public static readonly EntityValueProperty<SoilAnalysisMicronutrients, SoilAnalysisMicronutrientsView, System.Guid> NickelUnitIdProperty = new EntityValueProperty<SoilAnalysisMicronutrients, SoilAnalysisMicronutrientsView, System.Guid>("NickelUnitId");

        /// <summary>
        /// NickelUnitId property
        /// </summary>
        public System.Guid NickelUnitId
        {
            // Reads the nickel unit id as a Guid through NickelUnitIdProperty.
            get { return GetValue<System.Guid>(NickelUnitIdProperty); }
            // Writes the nickel unit id through its own descriptor.
            set { SetValue(NickelUnitIdProperty, value); }
        }
        #endregion NickelUnitId property

        #region Lead property
        /// <summary>
        /// Lead property description
        /// </summary>
        public static readonly EntityValueProperty<SoilAnalysisMicronutrients, SoilAnalysisMicronutrientsView, decimal?> LeadProperty = new EntityValueProperty<SoilAnalysisMicronutrients, SoilAnalysisMicronutrientsView, decimal?>("Lead");

        /// <summary>
        /// Lead property
        /// </summary>
        public decimal
            ? Lead
        {
            // Lead amount getter, reading decimal? through LeadProperty.
            get { return GetValue<decimal?>(LeadProperty); }
            // Writes the lead amount. The value is stored under LeadProperty only, so reading Lead
            // returns what was last set here through the base class.
            set { SetValue(LeadProperty, value); }
        }
        #endregion Lead property

        #region LeadUnitId property
        /// <summary>
        /// LeadUnitId property description
        /// </summary>
        public static readonly EntityValueProperty<SoilAnalysisMicronutrients, SoilAnalysisMicronutrientsView, System.Guid> LeadUnitIdProperty = new EntityValueProperty<SoilAnalysisMicronutrients, SoilAnalysisMicronutrientsView, System.Guid>("LeadUnitId");

        /// <summary>
        /// LeadUnitId property
        /// </summary>
        public System.Guid LeadUnitId
        {
            // Reads the lead unit id through LeadUnitIdProperty.
            get { return GetValue<System.Guid>(LeadUnitIdProperty); }
            // Writes the lead unit id. Lead has no method id property.
            set { SetValue(LeadUnitIdProperty, value); }
        }
        #endregion LeadUnitId property

        #region Selenium property
        /// <summary>
        /// Selenium property description
        /// </summary>
        public static readonly EntityValueProperty<SoilAnalysisMicronutrients, SoilAnalysisMicronutrientsView, decimal?> SeleniumProperty = new EntityValueProperty<SoilAnalysisMicronutrients, SoilAnalysisMicronutrientsView, decimal?>("Selenium");

        /// <summary>
        /// Selenium property
        /// </summary>
        public decimal
            ? Selenium
        {
            // Selenium amount getter, the last of the fourteen amounts in this view.
            get { return GetValue<decimal?>(SeleniumProperty); }
            // Writes the selenium amount through SeleniumProperty. Null is allowed because the
            // type is decimal?.
            set { SetValue(SeleniumProperty, value); }
        }
        #endregion Selenium property

        #region SeleniumUnitId property
        /// <summary>
        /// SeleniumUnitId property description
        /// </summary>
        public static readonly EntityValueProperty<SoilAnalysisMicronutrients, SoilAnalysisMicronutrientsView, System.Guid> SeleniumUnitIdProperty = new EntityValueProperty<SoilAnalysisMicronutrients, SoilAnalysisMicronutrientsView, System.Guid>("SeleniumUnitId");

        /// <summary>
        /// SeleniumUnitId property
        /// </summary>
        public System.Guid SeleniumUnitId
        {
            // Reads the selenium unit id, the last of the fourteen Guid unit ids.
            get { return GetValue<System.Guid>(SeleniumUnitIdProperty); }
            // Writes the selenium unit id through SeleniumUnitIdProperty. This is the final
            // property, so any element added later needs its own descriptor and accessor pair in
            // the same form.
            set { SetValue(SeleniumUnitIdProperty, value); }
        }
        #endregion SeleniumUnitId property

    }
}
