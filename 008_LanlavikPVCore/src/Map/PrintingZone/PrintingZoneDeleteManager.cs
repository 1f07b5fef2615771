using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.Map.PrintingZone;
using Lanlavik.PV.Common.Right;
using Lanlavik.PV.Core.Map.PrintingZone.InputPrintingZone;
using Lanlavik.Data;
using Lanlavik.Rights;
using Lanlavik.Windows.Data;
using Lanlavik.Windows.Rights;

namespace Lanlavik.PV.Core.Map.PrintingZone
{
	/// <summary>
	/// Classe de suppression des périmètres d'impression.
	/// </summary>
	public class PrintingZoneDeleteManager	: EntityDeleteManager<Common.Map.PrintingZone.PrintingZone, 
												InputPrintingZone.PrintingZoneView, Guid>
	{
		#region Constructeur

		/// <summary>
		/// Initialise une nouvelle instance de la classe.
		/// </summary>
		/// <param name="module">Le module de la liste des périmètres d'impression.</param>
		public PrintingZoneDeleteManager(UIListModule<Common.Map.PrintingZone.PrintingZone, InputPrintingZone.PrintingZoneView> module)
			: base(module)
		{
            // The base class looks up its delete messages under this resource path; the same value
            // is set in both constructors so either way of building the manager gives the same
            // texts.
            this.DeleteMessagesPath = "Core.Map.PrintingZone";
            this.Entity = "PrintingZone";
		}

		/// <summary>
		/// Initialise une nouvelle instance de la classe.
		/// </summary>
		/// <param name="selectedItems">La liste des périmètres sélectionnés.</param>
        public PrintingZoneDeleteManager(ReadOnlyCollection<PrintingZoneView> selectedItems)
            : base(selectedItems)
        {
            // Kept identical to the other constructor: the path and entity name must not differ
            // between the module and selected-items cases.
            this.DeleteMessagesPath = "Core.Map.PrintingZone";
            this.Entity = "PrintingZone";
        }

		#endregion

		#region Méthodes

        /// <summary>
        ///	Méthode qui effectue la suppression de l'objet.
        /// </summary>
        /// <param name="ids">La liste des identifiants des objects à supprimer.</param>
        /// <returns>Un BusinessResult.</returns>
		protected override BusinessResult DeleteEntities(List<Guid> ids)
		{
			// On instancie le filtre sur les périmètres d'impression.
			var filter = new PrintingZoneFilter
										 {
											 Ids = new HashSet<Guid>(ids)
										 };

			// On appelle le service de suppression des périmètres d'impression.
			return ServiceModel.ServiceProviderHelper<IInputPrintingZoneService>.Instance.Delete(filter);
		}

        /// <summary>
        /// Méthode qui renvoie le nom d'un objet à partir de sa vue.
        /// </summary>
        /// <param name="view">La vue de l'objet.</param>
        /// <returns>Le nom de l'objet.</returns>
		protected override string GetName(InputPrintingZone.PrintingZoneView view)
		{
			// The name shown in the delete messages is the view's Name as stored; a null or empty
			// name is passed on unchanged.
			return view.Name;
		}

		#endregion
	}
}
