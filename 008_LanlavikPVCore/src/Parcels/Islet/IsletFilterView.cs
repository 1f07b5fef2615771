/*
 * Exposes an IsletFilter to the UI through static property descriptors. Two boolean properties
 * each read and toggle one flag of PVIsletKinds, so Trace and Islet can be switched independently.
 * Both are marked as dependent on PVIsletKinds.
 */
using Lanlavik.Data;
using Lanlavik.PV.Core.BusinessFilter;
using Lanlavik.Windows.Data;
using Lanlavik.Windows.Data.PropertyDescription;
using Lanlavik.PV.Common.Parcels;
using Lanlavik.PV.Common.Parcels.Islet;
using System.Collections.Generic;
using Lanlavik.PV.Common;
using Lanlavik.PV.Core.Parcels;
using Lanlavik.Progiciel.Data.PostalAddress;
using System.Windows.Controls;
using System.Collections.ObjectModel;
using Lanlavik.PV.Common.Lookup;
using Lanlavik.Windows.Lookups;
using System.Windows;


namespace Lanlavik.PV.Core.Parcels.Islet
{
	public class IsletFilterView : FilterBaseView<IsletFilter>
    {
		#region Collection (DataDescriptors, FilterAccesses, ColumnAccesses)

		/// <summary>
		/// Each descriptor names the entity member it reads and writes. The business filter module
		/// also uses CityIdsProperty as the key for hooking the city lookup's Initialize event.
		/// </summary>
		public static readonly EntityReferenceProperty<IsletFilter, IsletFilterView, AreaFilter, AreaFilterView> AreaProperty = new EntityReferenceProperty<IsletFilter, IsletFilterView, AreaFilter, AreaFilterView>("Area");

		public static readonly EntityValueProperty<IsletFilter, IsletFilterView, PVIsletKinds> PVIsletKindsProperty = new EntityValueProperty<IsletFilter, IsletFilterView, PVIsletKinds>("PVIsletKinds");
		public static readonly EntityListPrimitiveProperty<IsletFilter, IsletFilterView, string> CityIdsProperty = new EntityListPrimitiveProperty<IsletFilter, IsletFilterView, string>("CityIds");

		#endregion Collection (DataDescriptors, FilterAccesses, ColumnAccesses)

		#region Properties

        /// <summary>
        /// Filtre sur la surface de l'îlot
        /// </summary>
		public AreaFilterView Area
		{
			get { return GetValue(AreaProperty); }
		}

		public PVIsletKinds PVIsletKinds
		{
			get { return GetValue(PVIsletKindsProperty); }
			set { SetValue(PVIsletKindsProperty, value); }
		}

		[DependOn("PVIsletKinds")]
		public bool IsTraceVisible
		{
			get
			{
				// True only when the Trace bit is set. For example, Trace|Islet gives true and
				// Islet alone gives false.
				return ((PVIsletKinds & PVIsletKinds.Trace) == PVIsletKinds.Trace);
			}
			set
			{
				if (value)
				{
					// Setting or clearing one bit leaves all other kinds unchanged, so turning
					// Trace off in Trace|Islet leaves Islet.
					PVIsletKinds |= PVIsletKinds.Trace;
				}
				else
				{
					PVIsletKinds &= ~PVIsletKinds.Trace;
				}
			}
		}

		[DependOn("PVIsletKinds")]
		public bool IsIsletVisible
		{
			get
			{
				// Same bit test as IsTraceVisible, applied to the Islet flag.
				return ((PVIsletKinds & PVIsletKinds.Islet) == PVIsletKinds.Islet);
			}

			set
			{
				if (value)
				{
					PVIsletKinds |= PVIsletKinds.Islet;
				}
				else
				{
					PVIsletKinds &= ~PVIsletKinds.Islet;
				}
			}
		}

        /// <summary>
        /// Liste des villes filtrées
        /// </summary>
        public IList<string> CityIds
        {
            get { return GetValue(CityIdsProperty); }
            set { SetValue(CityIdsProperty, value); }
        }

        #endregion Properties
    }
}
