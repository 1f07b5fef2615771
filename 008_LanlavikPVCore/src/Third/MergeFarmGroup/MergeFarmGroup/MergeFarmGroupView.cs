using System;
using Lanlavik.PV.Common.Third.MergeFarmGroup;
using Lanlavik.Windows.Data;
using Lanlavik.Windows.Data.PropertyDescription;

namespace Lanlavik.PV.Core.Third.MergeFarmGroup.MergeFarmGroup
{
	/// <summary>
	/// Vue du regroupement des groupes d'exploitations (exploitation destination)
	/// </summary>
	public class MergeFarmGroupView : EntityViewBase<Common.Third.MergeFarmGroup.MergeFarmGroup>
	{
		#region Propriétés Statiques

		//Ajout d'une propriété pour le contrôle utilisateur
		public static readonly EntityInstanceProperty<Common.Third.MergeFarmGroup.MergeFarmGroup, MergeFarmGroupView> MergeFarmGroupViewInstance = new EntityInstanceProperty<Common.Third.MergeFarmGroup.MergeFarmGroup, MergeFarmGroupView>();

		/// <summary>
		/// Groupe d'exploitation destination dans le merge
		/// </summary>
		public static readonly EntityValueProperty<Common.Third.MergeFarmGroup.MergeFarmGroup, MergeFarmGroupView, Guid> MergeFarmGroupDestinationIdProperty = new EntityValueProperty<Common.Third.MergeFarmGroup.MergeFarmGroup, MergeFarmGroupView, Guid>("MergeFarmGroupDestinationId");

		#endregion Propriétés Statiques

		#region Propriétés

		/// <summary>
		/// Groupe d'exploitation destination
		/// </summary>
		public Guid MergeFarmGroupDestinationId
		{
			// Values go through the entity property descriptor rather than a backing field, so
			// changes follow the EntityViewBase value mechanism.
			get { return this.GetValue<Guid>(MergeFarmGroupDestinationIdProperty); }
			set { this.SetValue(MergeFarmGroupDestinationIdProperty, value); }
		}

		#endregion Propriétés
	}
}
