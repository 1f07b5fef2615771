using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Controls;
using Lanlavik.PV.Common.Harvest;
using Lanlavik.Windows.Data.PropertyDescription;

namespace Lanlavik.PV.Core.Harvest
{
	/// <summary>
	/// Modèle de présentation du filtre de recherche de la liste de cultures récoltables
	/// </summary>
	public class LookupHarvestFilterView : Lanlavik.PV.Common.Lookup.LookupFilterBaseView<Lanlavik.PV.Common.Harvest.LookupHarvestFilter, System.Guid>
	{
		/// <summary>
		/// Modèle de présentation du filtre de recherche de la liste de cultures récoltables
		/// </summary>
		#region Métadonnées

		public static readonly EntityInstanceProperty<LookupHarvestFilter, LookupHarvestFilterView> LookupHarvestFilterViewInstance = new EntityInstanceProperty<LookupHarvestFilter, LookupHarvestFilterView>();
		
		/// <summary>
		/// The string passed to each property descriptor must match the filter entity member name,
		/// since values are read and written through these descriptors.
		/// </summary>
		public static readonly EntityValueProperty<LookupHarvestFilter, LookupHarvestFilterView, int> HarvestYearIdProperty = new EntityValueProperty<LookupHarvestFilter, LookupHarvestFilterView, int>("HarvestYearId");
		/// <summary>
		/// Farm group and species lists are read through GetValue and may be null or empty until
		/// assigned; callers should not assume an empty list.
		/// </summary>
		public static readonly EntityListPrimitiveProperty<LookupHarvestFilter, LookupHarvestFilterView, Guid> FarmGroupIdsProperty = new EntityListPrimitiveProperty<LookupHarvestFilter, LookupHarvestFilterView, Guid>("FarmGroupIds");
		public static readonly EntityListPrimitiveProperty<LookupHarvestFilter, LookupHarvestFilterView, int> BotanicalSpeciesIdsProperty = new EntityListPrimitiveProperty<LookupHarvestFilter, LookupHarvestFilterView, int>("BotanicalSpeciesIds");

		public static readonly EntityValueProperty<LookupHarvestFilter, LookupHarvestFilterView, bool> UsedActionOnlyProperty = new EntityValueProperty<LookupHarvestFilter, LookupHarvestFilterView, bool>("UsedActionOnly");
		/// <summary>
		/// HarvestKinds is a flag set; IsMain and IsOther are derived views over it and hold no
		/// storage of their own.
		/// </summary>
		public static readonly EntityValueProperty<LookupHarvestFilter, LookupHarvestFilterView, HarvestKinds> HarvestKindsProperty = new EntityValueProperty<LookupHarvestFilter, LookupHarvestFilterView, HarvestKinds>("HarvestKinds");
		public static readonly EntityValueProperty<LookupHarvestFilter, LookupHarvestFilterView, bool> IsFilterShownProperty = new EntityValueProperty<LookupHarvestFilter, LookupHarvestFilterView, bool>("IsFilterShown");
		/// <summary>
		/// InputKind decides in the module whether the botanical species stays editable when a crop
		/// is created from the list.
		/// </summary>
		public static readonly EntityValueProperty<LookupHarvestFilter, LookupHarvestFilterView, Lanlavik.PV.Common.Lookup.InputKinds> InputKindProperty = new EntityValueProperty<LookupHarvestFilter, LookupHarvestFilterView, Lanlavik.PV.Common.Lookup.InputKinds>("InputKind");
		#endregion
		#region Propriétés
		
		#region HarvestKinds
		#region IsMain
		/// <summary>
		/// Définit ou obtient une valeur permettant d'afficher les récoltes principales ou non.
		/// </summary>
		public short IsMain
		{
			// IsMain exposes the Main flag of HarvestKinds as 0 or 1 so it can be bound like a
			// tri-state or numeric value; it reads 1 only when the Main bit is set, regardless of
			// Other.
			get { return (short)((this.HarvestKinds & HarvestKinds.Main) == HarvestKinds.Main ? 1 : 0); }
			set
			{
				// Only 0 clears and only 1 sets the Main bit; any other short value leaves
				// HarvestKinds unchanged, so stray values never flip the filter.
				if (value == 0)
					this.HarvestKinds &= ~HarvestKinds.Main;
				if (value == 1)
					this.HarvestKinds |= HarvestKinds.Main;
			}
		}
		#endregion
		#region IsOther
		/// <summary>
		/// Définit ou obtient une valeur permettant d'afficher les autres récoltes ou non.
		/// </summary>
		public short IsOther
		{
			// Same mapping as IsMain but for the Other bit; both flags can be 1 at once, e.g. Main
			// | Other gives IsMain = 1 and IsOther = 1.
			get { return (short)((this.HarvestKinds & HarvestKinds.Other) == HarvestKinds.Other ? 1 : 0); }
			set
			{
				// Only 0 clears and only 1 sets the Other bit; other values are ignored, and the
				// Main bit is never touched here.
				if (value == 0)
					this.HarvestKinds &= ~HarvestKinds.Other;
				if (value == 1)
					this.HarvestKinds |= HarvestKinds.Other;
			}
		}

		#endregion
		#endregion
		#region HarvestYearId
		/// <summary>
		/// Identifiant de l'année de récolte à filtrer
		/// </summary>
		public int HarvestYearId
		{
			get { return this.GetValue<int>(HarvestYearIdProperty); }
			set { this.SetValue<int>(HarvestYearIdProperty, value); }
		}

		#endregion
		#region FarmGroupIds
		/// <summary>
		/// Liste des groupements sur les quels filtrer les cultures récoltables
		/// </summary>
		public IList<Guid> FarmGroupIds
		{
			get { return this.GetValue<IList<Guid>>(FarmGroupIdsProperty); }
			set { this.SetValue<IList<Guid>>(FarmGroupIdsProperty, value); }
		}
		#endregion
		#region BotanicalSpeciesIds
		/// <summary>
		/// Identifiants des espèces botaniques sur lesquelles filtrer les cultures récoltables
		/// </summary>
		public IList<int> BotanicalSpeciesIds
		{
			get { return this.GetValue<IList<int>>(BotanicalSpeciesIdsProperty); }
			set { this.SetValue<IList<int>>(BotanicalSpeciesIdsProperty, value); }
		}
		#endregion
		#region UsedActionOnly
		/// <summary>
		/// Indique si le filtrage doit s'effectuer sur les cultures récoltables utilisées uniquement sur des actions
		/// </summary>
		public bool UsedActionOnly
		{
			get { return this.GetValue<bool>(UsedActionOnlyProperty); }
			set { this.SetValue<bool>(UsedActionOnlyProperty, value); }
		}

		#endregion
		#region HarvestKinds
		/// <summary>
		/// Type de récolte
		/// </summary>
		public HarvestKinds HarvestKinds
		{
			get { return this.GetValue<HarvestKinds>(HarvestKindsProperty); }
			set { this.SetValue<HarvestKinds>(HarvestKindsProperty, value); }
		}
		#endregion
		#region IsFilterShown
		/// <summary>
		/// Permet d'afficher les filtres ou non dans la lookup
		/// </summary>
		public bool IsFilterShown
		{
			get { return GetValue<Boolean>(IsFilterShownProperty); }
			set { SetValue<Boolean>(IsFilterShownProperty, value); }
		}

		#endregion
		#region InputKind
		/// <summary>
		/// Type de saisie
		/// </summary>
		public Lanlavik.PV.Common.Lookup.InputKinds InputKind
		{
			get { return this.GetValue<Lanlavik.PV.Common.Lookup.InputKinds>(InputKindProperty); }
			set { this.SetValue<Lanlavik.PV.Common.Lookup.InputKinds>(InputKindProperty, value); }
		}
		#endregion
		#endregion
	}
}
