using Lanlavik.Data;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.Parcels.Plot.Specification;
using Lanlavik.ServiceModel;
using Lanlavik.Windows.Data;
using System;
using System.Collections.Generic;
using System.Windows;

namespace Lanlavik.PV.Core.Parcels.Plot.InputSpecification
{
	/// <summary>
	/// SpecificationDeleteManager
	/// <para>Suppression des spécifications</para>
	/// </summary>
	public class SpecificationDeleteManager : EntityDeleteManager<PV.Common.Parcels.Plot.Specification.Specification, SpecificationView, System.Guid>
	{
		/// <summary>
		/// Constructeur
		/// </summary>
		/// <param name="module">Module</param>
		public SpecificationDeleteManager(UIListModule<PV.Common.Parcels.Plot.Specification.Specification, SpecificationView> module)
			: base(module)
		{
			// This is the key path under which the base class looks up this module's delete
			// messages.
			DeleteMessagesPath = "Core.Parcels.Plot.InputSpecification";
		}

		/// <summary>
		/// Suppression des entités
		/// </summary>
		/// <param name="ids">Identifiants</param>
		/// <returns>Résultat métier</returns>
		protected override BusinessResult DeleteEntities(List<System.Guid> ids)
		{
			// The ids are copied into a HashSet, so duplicate ids reach the service only once.
			return ServiceProviderHelper<Core.Parcels.Plot.IInputSpecificationService>.Instance.DeleteSpecifications(new HashSet<Guid>(ids));
		}

		/// <summary>
		/// Obtient le nom
		/// </summary>
		/// <param name="view">vue</param>
		/// <returns>nom</returns>
		protected override string GetName(SpecificationView view)
		{
			return view.Name;
		}

		/// <summary>
		/// Méthode appelée lors d'un refus de la suppression causes dépendances
		/// </summary>
		/// <param name="view">Vue entité</param>
		protected override void UpdateEntityView(SpecificationView view)
		{
			// The deletion was refused because of dependencies, so the specification is hidden
			// rather than removed. The flag is only written while it is still true.
			if (view.Entity.IsVisible)
			{
				view.Entity.IsVisible = false;
			}
			// The change is raised even when the entity was already hidden, so bound views always
			// refresh the IsVisible state after a refused delete.
			SpecificationView.IsVisibleProperty.RaiseProperty(view);
		}
	}
}
