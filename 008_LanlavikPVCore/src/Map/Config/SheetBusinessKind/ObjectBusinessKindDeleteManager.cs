using System;
using System.Collections.Generic;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.Map.Config.Sheet;
using Lanlavik.PV.Core.Map.Config.Sheet.InputSheet;

namespace Lanlavik.PV.Core.Map.Config.SheetBusinessKind
{
    /// <summary>
    /// Gestionnaire de suppression des types d'objet d'une nature : ils sont supprimés avec la sauvegarde de la nature
    /// (la liste des identifiants supprimés passée à la mise à jour), le gestionnaire en donne le message de confirmation.
    /// </summary>
    public class ObjectBusinessKindDeleteManager : EntityDeleteManager<ObjectBusinessKind, ObjectBusinessKindView, Guid>
    {
        /// <summary>
        /// Initialise les propriétés du gestionnaire.
        /// </summary>
        /// <param name="deletedItems">Types d'objet à supprimer.</param>
        public ObjectBusinessKindDeleteManager(IList<ObjectBusinessKindView> deletedItems)
            : base(deletedItems)
        {
            DeleteMessagesPath = "Core.Map.Config.ObjectBusinessKind";
        }

        /// <summary>
        /// Retourne le nom d'un type d'objet.
        /// </summary>
        protected override String GetName(ObjectBusinessKindView view)
        {
            return view.Name;
        }
    }
}
