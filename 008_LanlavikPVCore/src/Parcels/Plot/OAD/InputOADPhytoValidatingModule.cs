/*
 * Edits one OAD phyto validation record for a farm, harvest year and OAD kind, and saves it
 * through IInputOADPhytoValidatingService. The caller sets OADPhytoKind and DefaultFilter and then
 * calls LoadData. LoadData loads the stored record when exactly one farm is filtered, or builds a
 * defaulted record otherwise, and fills the lookups. Changing the farm clears the view and reloads
 * the record for the new farm, while saving adds or updates depending on whether the entity Id is
 * empty. The rights properties and lookup initializers switch fields and lookup filters by OAD
 * kind, OAD category and whether the solution customer is an organism or an external organism.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Windows;
using Lanlavik.ComponentModel;
using Lanlavik.Data;
using Lanlavik.IC.Common.Linq;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.Mileos;
using Lanlavik.PV.Common.Parcels.Plot;
using Lanlavik.PV.Common.Parcels.Plot.OAD;
using Lanlavik.PV.Common.Right;
using Lanlavik.PV.Common.Settings;
using Lanlavik.PV.Common.Third;
using Lanlavik.PV.Common.Third.CompanyLabor;
using Lanlavik.PV.Common.Third.Farm;
using Lanlavik.PV.Core.Mileos;
using Lanlavik.PV.Core.Third;
using Lanlavik.PV.Core.Third.CompanyLabor;
using Lanlavik.PV.Core.Third.Farm;
using Lanlavik.PV.Core.Third.Farm.InputFarm;
using Lanlavik.PV.Engine.Diagnosis;
using Lanlavik.Rights;
using Lanlavik.Windows.Data;
using Lanlavik.Windows.Data.PropertyDescription;
using Lanlavik.Windows.Lookups;
using Lanlavik.Windows.Rights;

namespace Lanlavik.PV.Core.Parcels.Plot.OAD
{
	/// <summary>
	/// The rights properties and TechnicianOrga_Initialize read CurrentItem.OADPhytoKindId.Value,
	/// so they need LoadData to have run first.
	/// </summary>
	public class InputOADPhytoValidatingModule : UIItemModule<OADPhytoValidating, OADPhytoValidatingView>
	{
		#region -- Description & constructors --

		internal static ObjectDescription<InputOADPhytoValidatingModule> Description = new ObjectDescription<InputOADPhytoValidatingModule>(ObjectScope.Module);

		#endregion

		/// <summary>
		/// Drives the load filter, DiagnosisKind, the confirmation texts and whether prescriber
		/// lookups are built (none for Bio); it must be set before LoadData.
		/// </summary>
		public OADPhytoKind OADPhytoKind
		{
			get; set;
		}

		/// <summary>
		/// Supplies farm ids, harvest year, farm group ids and company ids; it is dereferenced
		/// without a null check, so it must be set before LoadData or any rights property is read.
		/// </summary>
		public DefaultFilterSettings DefaultFilter
		{
			get; set;
		}

		public RightType FarmRightType
		{
			get
			{
				// The farm can only be chosen when several farms are filtered; with one farm (or
				// none) it is read-only.
				return DefaultFilter.FarmIds.Count > 1 ? RightType.Update : RightType.ReadOnly;
			}
		}

		public RightType PrescriberRightType
		{
			get
			{
				// && binds tighter than ||, so the prescriber is hidden for Bio, for a
				// Phyto-category kind, or for an organism that is not external; e.g. an external
				// organism with a non-Phyto, non-Bio kind gets Update.
				return CurrentItem.OADPhytoKindId.Value == (int)OADPhytoKind.Bio
					   || GetOADCategory((OADPhytoKind)CurrentItem.OADPhytoKindId.Value) == OADPhytoCategory.Phyto
					   || IsOrganism() && !FunctionManagerClientHelper.IsExternalOrganisme(FunctionManager.Instance) ? RightType.Invisible : RightType.Update;
			}
		}

		public RightType MileosOrganismRightType
		{
			get
			{
				// The Mileos organism field is shown only for the Bio kind.
				return CurrentItem.OADPhytoKindId.Value == (int)OADPhytoKind.Bio ? RightType.Update : RightType.Invisible;
			}
		}

		public RightType MeteusEmailRightType
		{
			get
			{
				// The Meteus email field is shown only for the Meteus kind.
				return CurrentItem.OADPhytoKindId.Value == (int)OADPhytoKind.Meteus ? RightType.Update : RightType.Invisible;
			}
		}

		/// <summary>
		/// Queried on every call; nothing is cached here.
		/// </summary>
		private static bool IsOrganism()
		{
			return FunctionManagerClientHelper.GetSolutionCustomerKind() == CustomerKind.Organism;
		}

		#region -- Constructor --

		/// <summary>
		/// Both TechnicianAgri_Initialize and TechnicianOrga_Initialize are attached to the
		/// technician lookup; the organism handler returns early for Phyto kinds and non-organisms.
		/// </summary>
		public InputOADPhytoValidatingModule()
		{
			Manager.SaveExecuted += Manager_SaveExecuted;
			LookupEvents[OADPhytoValidatingView.TechnicianIdProperty].Initialize += TechnicianAgri_Initialize;
			LookupEvents[OADPhytoValidatingView.PrescriberIdProperty].Initialize += Prescriber_Initialize;
			LookupEvents[OADPhytoValidatingView.TechnicianIdProperty].Initialize += TechnicianOrga_Initialize;

			LookupEvents[OADPhytoValidatingView.FarmIdProperty].Initialize += Farm_Initialize;
			OADPhytoValidatingView.FarmIdProperty.Changed += FarmIdProperty_Changed;

			LookupEvents[OADPhytoValidatingView.MileosOrganismNameProperty].Initialize += MileosOrganism_Initialize;
		}

		/// <summary>
		/// Maps the module's kind to its diagnosis kind; any other kind returns 0, the enum's zero
		/// value.
		/// </summary>
		public DiagnosisKind DiagnosisKind()
		{
			switch (OADPhytoKind)
			{
				case OADPhytoKind.MesPhyto:
					return PV.Engine.Diagnosis.DiagnosisKind.OADMesPhyto;

				case OADPhytoKind.Cushion:
					return PV.Engine.Diagnosis.DiagnosisKind.OADCushion;

				case OADPhytoKind.Meteus:
					return PV.Engine.Diagnosis.DiagnosisKind.OADMeteus;

				case OADPhytoKind.Bio:
					return PV.Engine.Diagnosis.DiagnosisKind.OADBIO;

				default:
					return 0;
			}
		}

		#endregion

		#region -- Events handlers --

		/// <summary>
		/// Resets the edited view to blank defaults before loading, so nothing from the previous
		/// farm survives when the new farm has no record.
		/// </summary>
		private void FarmIdProperty_Changed(object sender, UpdatablePropertyChangedEventArgs<OADPhytoValidating, OADPhytoValidatingView, Guid> e)
		{
			OADPhytoValidatingFilter filter = new OADPhytoValidatingFilter();
			filter.FarmIds = new List<Guid>() { e.CurrentValue };
			filter.OADPhytoKind = OADPhytoKind;
			OADPhytoValidatingView newEntityView = e.EntityView;
			// An empty Id makes Manager_SaveExecuted Add rather than Update when no record exists
			// for the new farm.
			newEntityView.Id = Guid.Empty;
			newEntityView.TechnicianId = null;
			newEntityView.PrescriberId = null;
			newEntityView.MeteusEmail = null;
			newEntityView.ValidationDate = DateTime.Today;
			newEntityView.IsOADValidated = false;
			newEntityView.MileosOrganismName = string.Empty;
			InstanceFor<LookupCompanyLaborDataProvider>(LookupCompanyLaborDataProvider.ContextDescription).Clear();
			OADPhytoValidating oadPhytoValidating = LoadOADValidating(e.CurrentValue, DefaultFilter.HarvestYearId);
			// For an organism, kinds other than Meteus and Bio default the prescriber to the
			// farm's company; this is set before the stored record is read.
			if (IsOrganism() &&
				OADPhytoKind != OADPhytoKind.Meteus &&
				OADPhytoKind != OADPhytoKind.Bio)
			{
				newEntityView.PrescriberId = LookupFarmDataProvider.GetEntity(e.CurrentValue).CompanyId;

			}
			// No stored record: the defaults stay in place and only the company labor lookup is
			// refreshed (skipped for Bio).
			if (oadPhytoValidating == null)
			{
				if (OADPhytoKind != OADPhytoKind.Bio)
				{
					InitLookupCompanyLabor();
				}
				return;
			}

			// Adopting the stored Id makes the next save an Update of that record.
			newEntityView.Id = oadPhytoValidating.Id;

			// The stored prescriber replaces the default only for non-organisms or external
			// organisms; a plain organism keeps the farm company set above.
			if (!IsOrganism() ||
				FunctionManagerClientHelper.IsExternalOrganisme(FunctionManager.Instance))

			{
				if (OADPhytoKind != OADPhytoKind.Bio && oadPhytoValidating.PrescriberId.HasValue)
				{
					newEntityView.PrescriberId = oadPhytoValidating.PrescriberId.Value;
				}

			}

			newEntityView.MeteusEmail = oadPhytoValidating.MeteusEmail;
			newEntityView.TechnicianId = oadPhytoValidating.TechnicianId;
			newEntityView.ValidationDate = oadPhytoValidating.ValidationDate;
			newEntityView.IsOADValidated = oadPhytoValidating.IsOADValidated;
			newEntityView.MileosOrganismName = oadPhytoValidating.MileosOrganismName;
			//InitLookups est nécéssaire pour afficher correctement les prescripteurs agricoles lorsque l'opérateur est Mes Phyto
			if (OADPhytoKind != OADPhytoKind.Bio)
			{
				InitLookupCompanyLabor();
			}
		}

		/// <summary>
		/// Created on first access and reused afterwards.
		/// </summary>
		public LookupFarmDataProvider LookupFarmDataProvider
		{
			get
			{
				if (_lookupFarmDataProvider == null)
				{
					_lookupFarmDataProvider = InstanceFor(LookupFarmDataProvider.Description);
				}
				return _lookupFarmDataProvider;
			}
		}
		private LookupFarmDataProvider _lookupFarmDataProvider;

		/// <summary>
		/// Returns the first record for the farm, kind and harvest year, or null when the business
		/// check fails or nothing matches; extra matches are ignored.
		/// </summary>
		private OADPhytoValidating LoadOADValidating(Guid farmId, Guid harvestYearId)
		{
			OADPhytoValidatingFilter filter = new OADPhytoValidatingFilter();
			filter.FarmIds = farmId.Yield().ToList();
			filter.OADPhytoKind = OADPhytoKind;
			filter.HarvestYearId = harvestYearId;
			BusinessResult<List<OADPhytoValidating>> result = InstanceOf<IInputOADPhytoValidatingService>().Load(filter);
			if(!CheckBusinessResult(result) || !result.Value.Any())
			{ 
				return null;
			}
			return result.Value[0];
		}
			#endregion

		#region -- Methodes --

		/// <summary>
		/// A stored record is looked up only for a single filtered farm; e.g. with two farms no
		/// load happens and a new defaulted entity is built with a null company.
		/// </summary>
		public void LoadData()
		{
			OADPhytoValidating currentEntity = null;

			if (DefaultFilter.FarmIds.Count == 1)
			{
				currentEntity = LoadOADValidating(DefaultFilter.FarmIds[0], DefaultFilter.HarvestYearId);
			}

			if (currentEntity == null)
			{
				currentEntity = new OADPhytoValidating();

				Guid? companyId = null;
				if (IsOrganism() &&
					DefaultFilter.FarmIds.Count == 1 &&
					OADPhytoKind != OADPhytoKind.Meteus &&
					OADPhytoKind != OADPhytoKind.Bio)
				{
					companyId = LookupFarmDataProvider.GetEntity(DefaultFilter.FarmIds[0]).CompanyId;
				}

				// The default values come from the filter plus the organism's farm company when
				// one was resolved.
				OADPhytoValidatingRule.InitializeDefaultValues(currentEntity, DefaultFilter, companyId);
			}

			// The entity is assigned before BeginEdit, and the kind id is written inside the edit
			// so the rights properties can read it afterwards.
			CurrentEntity = currentEntity;
			CurrentItem.BeginEdit();
			CurrentItem.OADPhytoKindId = (int)OADPhytoKind;
			InitLookups();
		}

		#endregion

		#region -- Méthodes privées --

		/// <summary>
		/// Guid.Empty means "not loaded yet", so an empty result from the service is queried again
		/// on the next call.
		/// </summary>
		private Guid _companyOrganizationId;
		private Guid GetCompanyOrganizationId()
		{
			if (_companyOrganizationId == Guid.Empty)
			{
				BusinessResult<Guid> result = InstanceOf<ILoadThirdService>().GetCompanyOrganizationId();
				// The value is stored whatever the business check returns.
				CheckBusinessResult(result);
				_companyOrganizationId = result.Value;
			}
			return _companyOrganizationId;
		}

		/// <summary>
		/// InitLookupThird runs before InitLookupCompanyLabor; Bio needs neither.
		/// </summary>
		private void InitLookups()
		{
			//Aucun lookup concernant les prescripteurs n'est nécessaire lorsque l'opérateur est Bio
			if (OADPhytoKind != OADPhytoKind.Bio)
			{
				InitLookupThird();
				InitLookupCompanyLabor();
			}
		}

		/// <summary>
		/// filterShortList refers to the same object as filter, so its changes also alter filter;
		/// the external branch builds a fresh filter for the full list.
		/// </summary>
		private void InitLookupThird()
		{
			InstanceFor<LookupThirdDataProvider>(LookupThirdDataProvider.Description).Clear();
			LookupThirdFilter filter = new LookupThirdFilter() { ThirdKinds = ThirdKinds.Third };
			// On collecte tout les tiers actifs
			filter.ThirdCategories = ThirdCategories.Tous;
			filter.LoadingLevel = LoadingLevel.AddressContact;
			LookupThirdFilter filterShortList = filter;
			// For an external organism with a technician set, a short list of the technician and
			// the prescriber (if any) is loaded within the farm groups and companies, and then all
			// third parties are loaded.
			if (FunctionManagerClientHelper.IsExternalOrganisme(FunctionManager.Instance))
			{
				if (CurrentItem.TechnicianId.HasValue)
				{
					//Récupération des tiers actifs dans la entreprise ou dans le parent de l'entreprise agricole auxquels nous pouvons ajouter les actifs ou innactifs du tecnicien déjà dans la grille
					if (CurrentItem.TechnicianId.HasValue)
					{
						// Sinon problème quand on ajoute des tiers précemments collecté dans la liste minifiée
						HashSet<Guid> thirds = new HashSet<Guid>();
						filterShortList.LoadingLevel = LoadingLevel.GeneralInformation; // Car doit être au moins 2
						if (CurrentItem.PrescriberId.HasValue)
						{
							thirds.Add(CurrentItem.PrescriberId.Value);
						}
						thirds.Add(CurrentItem.TechnicianId.Value);

						// Ajout des tiers dans la shortlist
						if (thirds.IsNotNullOrEmpty())
						{
							filterShortList.IdsToLoad = thirds;
						}
						filterShortList.FarmGroupIds = DefaultFilter.FarmGroupIds;
						// FirstOrDefault yields Guid.Empty when no company id is filtered, so the
						// list then holds Guid.Empty and the organization id.
						filterShortList.CompanyIds = new List<Guid>() { DefaultFilter.CompanyIds.FirstOrDefault(), GetCompanyOrganizationId() };
						// Collecte de la Shortlist
						CheckBusinessResult(LookupThirdDataProvider.GetEntities(filterShortList));
					}
				}

				// On rajoute les prescripteurs au cas ou
				filter = new LookupThirdFilter() { ThirdKinds = ThirdKinds.Third, ThirdCategories = ThirdCategories.Tous };
				// On collecte tout les tiers actifs
				filter.LoadingLevel = LoadingLevel.AddressContact;
				filter.ThirdCategories = ThirdCategories.Tous;
				// Collecte dans la liste compléte
				CheckBusinessResult(LookupThirdDataProvider.GetEntities(filter));
			}
			else
			{
				CheckBusinessResult(LookupThirdDataProvider.GetEntities(filter));
			}
		}

		/// <summary>
		/// Lazily created on first access by LookupThirdDataProvider.
		/// </summary>
		private LookupThirdDataProvider _lookupThirdDataProvider;

		public LookupThirdDataProvider LookupThirdDataProvider
		{
			get
			{
				if (_lookupThirdDataProvider == null)
				{
					_lookupThirdDataProvider = InstanceFor(LookupThirdDataProvider.Description);
				}
				return _lookupThirdDataProvider;
			}
		}

		/// <summary>
		/// Lazily created on first access by LookupMileosOrganismDataProvider.
		/// </summary>
		private LookupMileosOrganismDataProvider _lookupMileosOrganismDataProvider;

		public LookupMileosOrganismDataProvider LookupMileosOrganismDataProvider
		{
			get
			{
				if (_lookupMileosOrganismDataProvider == null)
				{
					_lookupMileosOrganismDataProvider = InstanceFor(LookupMileosOrganismDataProvider.Description);
				}
				return _lookupMileosOrganismDataProvider;
			}
		}

		/// <summary>
		/// Only organisms get a company labor short list; the cache is cleared first so the
		/// previous farm's entries go.
		/// </summary>
		private void InitLookupCompanyLabor()
		{
			// Si le user courant n'est pas un technicien Agri on ne fait rien
			if (IsOrganism() == false)
			{
				return;
			}

			// On clear le cache avec des filter par défaut
			InstanceFor<LookupCompanyLaborDataProvider>(LookupCompanyLaborDataProvider.ContextDescription).Clear();
			LookupCompanyLaborFilter filter = new LookupCompanyLaborFilter();

			// Recupère les informations sur le user courant
			LookupCompanyLabor currentUser = GetCurrentUser();

			Guid companyOrganizationId = GetCompanyOrganizationId();
			// Si l'entreprise du user courant est différente de l'entreprise Agri on ajout juste son entreprise pour tout avoir
			if (currentUser != null &&
				currentUser.CompanyId != companyOrganizationId)
			{
				// E.g. a user in company A with organization B loads labor from A and B; when they
				// match, the filter keeps its defaults.
				filter.CompanyIds = new List<Guid>() { currentUser.CompanyId, companyOrganizationId };
			}

			// On rempli la Shortlist avec les valeurs du filtre
			CheckBusinessResult(InstanceFor<LookupCompanyLaborDataProvider>(LookupCompanyLaborDataProvider.ContextDescription).GetEntities(filter));
		}

		/// <summary>
		/// Cached after the first successful lookup; a null result is not cached and is queried
		/// again.
		/// </summary>
		private LookupCompanyLabor _currentUser;

		/// <summary>
		/// Loads the current third user as company labor and returns the first match or null.
		/// </summary>
		private LookupCompanyLabor GetCurrentUser()
		{
			if (_currentUser == null)
			{
				LookupCompanyLaborFilter filter = new LookupCompanyLaborFilter();
				filter.IdsToLoad = new HashSet<Guid>() { PVContextManager.GetCurrentThirdUserId() };
				_currentUser = InstanceOf<ILoadThirdService>().LoadCompanyLabors(filter).Value.FirstOrDefault();
			}
			return _currentUser;
		}

		#endregion

		#region -- Initialisation --

		/// <summary>
		/// Applies the same company rule as InitLookupCompanyLabor to the technician lookup, only
		/// for organisms and non-Phyto kinds.
		/// </summary>
		private void TechnicianOrga_Initialize(object sender, InitializeLookupModuleEventArgs<LookupCompanyLaborFilter> e)
		{
			if (GetOADCategory((OADPhytoKind)CurrentItem.OADPhytoKindId.Value) == OADPhytoCategory.Phyto || !IsOrganism())
				return;

			e.Params.LoadingLevel = LoadingLevel.AddressContact;

			// Recupère les informations sur le user courant
			LookupCompanyLabor currentUser = GetCurrentUser();

			Guid companyOrganizationId = GetCompanyOrganizationId();

			// Si l'entreprise du user courant est différente de l'entreprise Agri on ajout juste son entreprise pour tout avoir
			if (currentUser != null &&
				currentUser.CompanyId != companyOrganizationId)
			{
				e.Params.CompanyIds = new List<Guid>() { currentUser.CompanyId, companyOrganizationId };
			}
		}

		/// <summary>
		/// Saves the current entity as a one-item list and picks Add or Update from whether its Id
		/// is empty.
		/// </summary>
		private void Manager_SaveExecuted(object sender, ExecutedEventArgs e)
		{
			// Lors d'une mise à jour de l'onglet, on rajoute le Id courant à la liste des nouveaux enregistrements pour le mettre à jour
			List<OADPhytoValidating> currentEntities = new List<OADPhytoValidating>() { CurrentEntity };
			BusinessResult result;
			bool isNew = CurrentEntity.Id == Guid.Empty;
			if (isNew)
			{
				// The Id is assigned before Add so that the service receives it.
				CurrentEntity.Id = Guid.NewGuid();

				result = InstanceOf<IInputOADPhytoValidatingService>().Add(currentEntities);

			}
			else
			{
				result = InstanceOf<IInputOADPhytoValidatingService>().Update(currentEntities);
			}

			// A failed Add restores the empty Id so the next save tries Add again; a failed Update
			// leaves the Id unchanged.
			if (!CheckBusinessResult(result) && isNew)
			{
				CurrentEntity.Id = Guid.Empty;
			}
		}

		/// <summary>
		/// The farm lookup offers only the farms in the default filter.
		/// </summary>
		private void Farm_Initialize(object sender, InitializeLookupModuleEventArgs<LookupFarmFilter> e)
		{
			e.Params.IdsToLoad = new HashSet<Guid>(DefaultFilter.FarmIds);
			e.Params.LoadingLevel = LoadingLevel.GeneralInformation;
		}

		/// <summary>
		/// Agri technicians are searched within the external organism's farm group, or with
		/// Guid.Empty otherwise.
		/// </summary>
		private void TechnicianAgri_Initialize(object sender, InitializeLookupModuleEventArgs<LookupThirdFilter> e)
		{
			e.Params.LoadingLevel = LoadingLevel.AddressContact;
			e.Params.ThirdKinds = ThirdKinds.Third;
			e.Params.FarmGroupId = GetFarmGroupIdForAMP();
			e.Params.ThirdCategories = ThirdCategories.AgriTechnician;
		}

		/// <summary>
		/// Same filter as the technician lookup but for the Advisor category.
		/// </summary>
		private void Prescriber_Initialize(object sender, InitializeLookupModuleEventArgs<LookupThirdFilter> e)
		{
			e.Params.LoadingLevel = LoadingLevel.AddressContact;
			e.Params.ThirdKinds = ThirdKinds.Third;
			e.Params.FarmGroupId = GetFarmGroupIdForAMP();
			e.Params.ThirdCategories = ThirdCategories.Advisor;

		}

		private void MileosOrganism_Initialize(object sender, InitializeLookupModuleEventArgs<LookupMileosOrganismFilter> e)
		{
			// Mileos organisms are always restricted to country code "FRA".
			e.Params.Country = "FRA";
		}


		#region -- Methode de recherche de FarmGroupId --

		/// <summary>
		/// External organisms use the first filtered farm group, or Guid.Empty when there is none;
		/// all others get Guid.Empty.
		/// </summary>
		internal Guid GetFarmGroupIdForAMP()
		{
			return FunctionManagerClientHelper.IsExternalOrganisme(FunctionManager.Instance) ? DefaultFilter.FarmGroupIds.FirstOrDefault() : Guid.Empty;
		}


		#endregion

		#endregion

		#region -- Gestion des OAD --

		/// <summary>
		/// Formats the confirmation resource with the OAD kind's name from the lookup cache.
		/// </summary>
		public string ConfirmationValidation
		{
			get
			{
				LookupOADPhyto lookupOADPhyto = LookupOADPhytoDataProvider.GetEntity((int)OADPhytoKind);
				return ApplicationResources.Instance.GetString("Core.Parcels.Plot.OAD.InputOADPhytoValidatingForm.ConfirmationValidation", lookupOADPhyto.Name);
			}

		}
		/// <summary>
		/// Formats the information message resource with the same OAD name.
		/// </summary>
		public string InformationMessage
		{
			get
			{
				LookupOADPhyto lookupOADPhyto = LookupOADPhytoDataProvider.GetEntity((int)OADPhytoKind);
				return ApplicationResources.Instance.GetString("Core.Parcels.Plot.OAD.InputOADPhytoValidatingForm.Message", lookupOADPhyto.Name);
			}

		}

		/// <summary>
		/// Unknown maps straight to Unknown; otherwise the lookup cache is tried, then a load by
		/// id, whose empty result makes First throw InvalidOperationException.
		/// </summary>
		public OADPhytoCategory GetOADCategory(OADPhytoKind oadPhytoKind)
		{
			if (oadPhytoKind == OADPhytoKind.Unknown)
			{
				return OADPhytoCategory.Unknown;
			}

			LookupOADPhyto lookupOADPhyto = LookupOADPhytoDataProvider.GetEntity((int)oadPhytoKind);
			if (lookupOADPhyto == null)
			{
				BusinessResult<IEnumerable<LookupOADPhyto>> result = LookupOADPhytoDataProvider.GetEntities(new LookupOADPhytoFilter() { IdsToLoad = new HashSet<int>() { (int)oadPhytoKind } });
				CheckBusinessResult(result);
				lookupOADPhyto = result.Value.First();
			}
			return lookupOADPhyto.OADPhytoCategory;
		}

		/// <summary>
		/// Lazily created on first access by LookupOADPhytoDataProvider.
		/// </summary>
		LookupOADPhytoDataProvider _lookupOADPhytoDataProvider;
		public LookupOADPhytoDataProvider LookupOADPhytoDataProvider
		{
			get
			{
				if (_lookupOADPhytoDataProvider == null)
				{
					_lookupOADPhytoDataProvider = InstanceFor(LookupOADPhytoDataProvider.Description);
				}
				return _lookupOADPhytoDataProvider;
			}
		}

		#endregion
	}
}
