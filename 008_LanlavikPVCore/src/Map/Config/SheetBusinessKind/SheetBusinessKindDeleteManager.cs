using System;
using System.Collections.Generic;
using Lanlavik.Data;
using Lanlavik.PV.Common;
using Lanlavik.PV.Core.Map.Config.Sheet.InputSheet;
using Lanlavik.ServiceModel;
using Lanlavik.Windows.Data;

namespace Lanlavik.PV.Core.Map.Config.SheetBusinessKind
{
    /// <summary>
    /// Gestionnaire de suppression des natures d'objet (types de planche).
    /// </summary>
    public class SheetBusinessKindDeleteManager : EntityDeleteManager<Common.Map.Config.Sheet.SheetBusinessKind, SheetBusinessKindView, Guid>
    {
        /// <summary>
        /// Initialise les propriétés du gestionnaire.
        /// </summary>
        /// <param name="module">Module des natures d'objet.</param>
        public SheetBusinessKindDeleteManager(UIListModule<Common.Map.Config.Sheet.SheetBusinessKind, SheetBusinessKindView> module)
            : base(module)
        {
            DeleteMessagesPath = "Core.Map.Config.SheetBusinessKind";
        }

        /// <summary>
        /// Supprime les natures d'objet de ces identifiants.
        /// </summary>
        protected override void DeleteEntities(List<Guid> ids, out BusinessResult businessResult)
        {
            businessResult = ServiceProviderHelper<IInputSheetBusinessKindService>.Instance.DeleteSheetBusinessKinds(ids);
        }

        /// <summary>
        /// Retourne le nom d'une nature d'objet.
        /// </summary>
        protected override String GetName(SheetBusinessKindView view)
        {
            return view.Name;
        }

        /// <summary>
        /// Les natures système ne sont pas supprimées.
        /// </summary>
        protected override List<SheetBusinessKindView> FilterItemsToDelete(List<SheetBusinessKindView> deletedItems)
        {
            return deletedItems.FindAll(item => !item.IsSystem);
        }
    }
}
