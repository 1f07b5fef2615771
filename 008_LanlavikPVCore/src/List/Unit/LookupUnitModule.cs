using System;
using System.Security;
using System.Windows;
using System.Collections;
using System.Collections.Generic;
using Lanlavik.Data;
using Lanlavik.Rights;
using Lanlavik.Windows;
using Lanlavik.ComponentModel;
using Lanlavik.Windows.Input;
using Lanlavik.Windows.Controls;
using Lanlavik.Windows.Lookups;
using Lanlavik.Windows.Rights;
using Lanlavik.Windows.Data;
using Lanlavik.Windows.Data.Internal;
using Lanlavik.Windows.Data.PropertyDescription;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.Supply;
using Lanlavik.PV.Common.List.Unit;

namespace Lanlavik.PV.Core.List.Unit
{
	/// <summary>
	/// Déclaration du module LookupUnit.
	/// </summary>
	public class LookupUnitModule : UICustomLookupModule<LookupUnitModule, Common.List.Unit.LookupUnit, Guid, LookupUnitFilter>
	{

		#region constructeur

		/// <summary>
		/// Constructeur par défaut du module.
		/// </summary>
		public LookupUnitModule()
		{ 
	    }
		#endregion

		#region commandes

		#region AddUnitCommand
		/// <summary>
		/// Liaison de la propriété
		/// </summary>
		public static readonly ViewBase<Lanlavik.Windows.Lookups.Internal.UILookupModuleEntity<LookupUnit, LookupUnitFilter>>.ViewCommandProperty<LookupUnitModule> AddUnitCommandProperty = new ViewCommandProperty<LookupUnitModule>("AddUnitCommand", AddUnitCommandProperty_Execute, new IExtendedInputGesture[] { });

		/// <summary>
		/// Commande permettant d'ajouter une nouvelle unité dans le référentiel. 
		/// </summary>
		public ViewCommand AddUnitCommand
		{
			get
			{
				return this.GetValue<ViewCommand>(AddUnitCommandProperty);
			}
		}

		/// <summary>
		/// Runs in two rounds through the same notifier: first with level CancelAdd so the owning
		/// screen can veto the addition, then, only after a saved unit, with level Edition to
		/// report it.
		/// </summary>
		private static void AddUnitCommandProperty_Execute(object sender, ViewCommandExecutedEventArgs<LookupUnitModule> e)
		{
			UnitFooterNotifierEventArgs args = new UnitFooterNotifierEventArgs();
			args.NotifierLevel = FooterNotifierLevel.CancelAdd;
			// NONE is not forwarded, so the args keep their own supply kind whenever the lookup
			// filter carries no specific kind.
			if (e.EntityView.Params.Entity.SupplyUnitKind != SupplyUnitKind.NONE)
				args.SupplyUnitKind = e.EntityView.Params.Entity.SupplyUnitKind;
			e.EntityView.InstanceFor<UINotifier<UnitFooterNotifierEventArgs>>(ListFooterNotifierDescriptions.UnitFooterNotifierDescription).Notify(args);
			// The owner sets CancelAdd during the first notification; when it does, no dialog is
			// opened and nothing further is notified.
			if (!args.CancelAdd )
			{
				var moduleForm = new InputUnitModule();
				// The dialog limits the selectable kinds to those the lookup filter allows, and
				// takes the plot-usage read-only flag from the same filter.
				moduleForm.DisplayableUnitKinds = e.EntityView.Params.Entity.UnitKinds;
				moduleForm.IsPlotUsedIsReadOnly = e.EntityView.Params.Entity.IsPlotUsedIsReadOnly;

				Lanlavik.Data.BusinessResult businessResult;
				// The result and the business result of this unit-kind load are not read here.
				e.EntityView.InstanceFor<LookupUnitKindDataProvider>(LookupUnitKindDataProvider.ApplicationDescription).GetEntities(new LookupUnitKindFilter(), out businessResult);
				// Adding the row before the form is built gives the dialog a current item to bind
				// to; adding it also triggers the view's default values, including a fresh Id.
				moduleForm.CurrentItems.Add();

				InputUnitDetailControl unitForm = new InputUnitDetailControl();
				unitForm.DataContext = moduleForm.CurrentItems;
				var uiModalForm = new UIModalForm(moduleForm, unitForm,
					ApplicationResources.Instance.GetString("Core.List.Unit.InputUnitForm.NewUnitTitle"));
				// Both an Ok result and a non-empty Id are required before the caller is told
				// about a new unit.
				if (uiModalForm.ShowDialog(false) == Lanlavik.Windows.DialogResult.Ok
					&& moduleForm.CurrentItems.CurrentItem.Entity.Id != Guid.Empty)
				{
					// gestion des messages en fonction de l'appel de l'unité
					args.SenderId = e.EntityView.Params.Entity.SenderId;
					// Level Edition with AddedEntityId lets the caller select the new unit;
					// SenderId tells callers which screen opened the lookup.
					args.NotifierLevel = FooterNotifierLevel.Edition;
					args.AddedEntityId = moduleForm.CurrentItems.CurrentItem.Entity.Id;
					e.EntityView.InstanceFor<UINotifier<UnitFooterNotifierEventArgs>>(ListFooterNotifierDescriptions.UnitFooterNotifierDescription).Notify(args);
				}
			}
		}
		#endregion

		#region CanAddOverrideRightType
	
		/// <summary>
		/// Indique si l'utilisateur pourra ajouter une unité
		/// </summary>
		public Lanlavik.Rights.RightType CanAddOverrideRightType
		{
			// Resolved on every read: the owner is first asked through the notifier with level
			// CanAdd, and the add button stays hidden unless it sets CanExecute.
			get
			{
				// Déclaration et instantiation de la classe UnitFooterNotifierEventArgs
				UnitFooterNotifierEventArgs entityArgs = new UnitFooterNotifierEventArgs();
				entityArgs.NotifierLevel = FooterNotifierLevel.CanAdd;

				// On débraye l'évenement footer notifieur sur LookupUnitModule.AddUnitCommandProperty
				// Permet d'effectuer les actions depuis le module propriétaire et indiquer si on a le droit d'ajouter une unité
				InstanceFor<UINotifier<UnitFooterNotifierEventArgs>>(ListFooterNotifierDescriptions.UnitFooterNotifierDescription).Notify(entityArgs);
				// Three conditions must all hold for ReadWrite: the owner allows it, the filter
				// declares a footer notifier, and function "8" exists with ReadWrite rights. Any
				// other case gives Invisible.
				if (entityArgs.CanExecute)
				{
					// Permet de vérifier si on a la possibilité d'ajouter une unité et overrider le bouton ajouter
					if (!(this.Params.Entity.HasFooterNotifier))
						return Lanlavik.Rights.RightType.Invisible;

					// On vérifie que le droit du module plot est en ReadWrite
					Lanlavik.Rights.Function f = Lanlavik.Windows.Rights.FunctionManager.Instance.GetFunction("8");
					if ((f != null) && ((f.RightType == Rights.RightType.ReadWrite))) 
						return Lanlavik.Rights.RightType.ReadWrite;
				}

				return Lanlavik.Rights.RightType.Invisible;
			}
		}

		#endregion

		#region ViewToText (Override)

		/// <summary>
		/// Conversion d'une entité en chaine de caractéres
		/// </summary>
		/// <param name="view">Vue de l'entité à convertir</param>
		/// <returns>Représentation de l'entité en chaine de caractéres</returns>
        protected override string ViewToText(EntityViewBase<Common.List.Unit.LookupUnit> view)
		{
			// Units are shown and matched by symbol, not by name or code.
			return view.Entity.Symbol;
		}

		#endregion

		#region LoadEntities  (Override)

		/// <summary>
		/// Chargement de la liste des unités
		/// </summary>
		protected override IEnumerable<Common.List.Unit.LookupUnit> LoadEntities()
		{
			Lanlavik.Data.BusinessResult businessResult;
			// Violations are thrown before the list is returned, so a partly failed load never
			// reaches the lookup.
			IEnumerable<Common.List.Unit.LookupUnit> entities = InstanceFor<LookupUnitDataProvider>(LookupUnitDataProvider.ApplicationDescription).GetEntities(this.Params.Entity, out businessResult);
			
			//Levée d'une exception en cas de problèmes métiers
			if (businessResult.HasViolations())
				this.ThrowBusinessResult(businessResult);
			
			return entities;
		}

		#endregion

		#region KeyToEntity (Override)

		/// <summary>
		/// Chargement de l'entité depuis sa clé
		/// </summary>
		/// <param name="key">Valeur de la clé</param>
		/// <returns>Entité</returns>
        protected override Common.List.Unit.LookupUnit KeyToEntity(Guid key)
		{
			// The business result is not checked here, unlike in LoadEntities.
			return InstanceFor<LookupUnitDataProvider>(LookupUnitDataProvider.ApplicationDescription).GetEntity(key);
		}

		#endregion

		#endregion
	}
}
