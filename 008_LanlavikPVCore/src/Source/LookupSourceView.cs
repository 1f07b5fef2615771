/*
 * Lookup view for a source. It exposes Id, Name, Code and Kind through static descriptors whose
 * strings name the entity members. It also adds a computed ImageId, which LookupSourceImageModule
 * uses as display text.
 */
using System;
using System.Windows;
using Lanlavik.ComponentModel;
using Lanlavik.Rights;
using Lanlavik.Windows.Data.PropertyDescription;
using Lanlavik.PV.Common.Source;
using Lanlavik.PV.Common.Contracts;
using Lanlavik.PV.Common.Lookup;
using Lanlavik.PV.Common.DataProvider;

namespace Lanlavik.PV.Core.Source {
	public class LookupSourceView : LookupEntityView<LookupSource> {

		/// <summary>
		/// Computed, not stored: one specific Code value maps to a fixed icon identifier, and every
		/// other code, null included, gives an empty string. The == comparison is ordinal and
		/// case-sensitive.
		/// </summary>
		public string ImageId {
			get {
				if (Code == "APTIMIZ")
					return "Icone-5534E8AF";
				else
					return string.Empty;
			}
		}

		public System.Nullable<short> Id
		{
			get
			{
				return GetValue<System.Nullable<short>>(IdProperty);
			}
			set
			{
				SetValue<System.Nullable<short>>(IdProperty, value);
			}
		}

		public string Name
		{
			get
			{
				return GetValue<string>(NameProperty);
			}
			set
			{
				SetValue<string>(NameProperty, value);
			}
		}

		public string Code
		{
			get
			{
				return GetValue<string>(CodeProperty);
			}
			set
			{
				SetValue<string>(CodeProperty, value);
			}
		}

		public SourceKind Kind
		{
			get
			{
				return GetValue<SourceKind>(KindProperty);
			}
			set
			{
				SetValue<SourceKind>(KindProperty, value);
			}
		}

		/// <summary>
		/// Instance-level descriptor for the whole view, alongside the per-field descriptors below.
		/// </summary>
		public static readonly EntityInstanceProperty<LookupSource, LookupSourceView> LookupSourceViewInstance =
			new EntityInstanceProperty<LookupSource, LookupSourceView>();

		public static readonly EntityValueProperty<LookupSource, LookupSourceView, System.Nullable<short>> IdProperty =
			new EntityValueProperty<LookupSource, LookupSourceView, System.Nullable<short>>("Id");

		public static readonly EntityValueProperty<LookupSource, LookupSourceView, string> NameProperty =
			new EntityValueProperty<LookupSource, LookupSourceView, string>("Name");

		public static readonly EntityValueProperty<LookupSource, LookupSourceView, string> CodeProperty =
			new EntityValueProperty<LookupSource, LookupSourceView, string>("Code");

		/// <summary>
		/// Kind is a plain SourceKind, not nullable like Id.
		/// </summary>
		public static readonly EntityValueProperty<LookupSource, LookupSourceView, SourceKind> KindProperty =
			new EntityValueProperty<LookupSource, LookupSourceView, SourceKind>("Kind");

	}
}
