namespace Lanlavik.PV.Core.Map.Config.Sheet
{
    using Lanlavik.Data;
    using Lanlavik.PV.Common;
    using Lanlavik.PV.Core.Map.Config.Sheet.InputSheet;
    using System;
    using System.Collections.Generic;
    using Lanlavik.PV.Core.Map.Config;
    using Lanlavik.PV.Common.Map.Config.Sheet;
    using Lanlavik.PV.Common.Map.Secondary;
    using Lanlavik.PV.Core.Map.Secondary;
    using Lanlavik.Windows.Data;
    using Lanlavik.PV.Common.Map;
    using Lanlavik.PV.Core.Map;
    using Lanlavik.ServiceModel;

    /// <summary>
    /// Deletes layers after first emptying them of their secondary objects or raster data in chunks
    /// of 1000.
    /// </summary>
    public class SheetDeleteManager : EntityDeleteManager<Sheet, SheetView, Guid>
    {
        public SheetDeleteManager(UIListModule<Sheet, SheetView> module) : base(module)
        {
            DeleteMessagesPath = "Core.Map.Config.Sheet";
        }

        protected override string GetName(SheetView view)
        {
            return view.Name;
        }

        protected override void DeleteEntities(List<Guid> ids, out BusinessResult businessResult)
        {
            foreach (Guid sheetId in ids)
            {
                LookupSheet sheet = Module.InstanceFor<LookupSheetDataProvider>(LookupSheetDataProvider.Description).GetEntity(sheetId);

                // The result is reset per layer but only the one written by DeleteSheets below
                // reaches the caller.
                businessResult = new BusinessResult();

                // On attends pour ne pas amener trop de points d'affilée dans le serveur.
                int sheetChunkSize = 1000;

                int countObjects = 0;

                if (sheet.SheetBusinessKind.SheetBusinessKindKind == SheetBusinessKindKind.InputDatabaseSecondaryObject ||
                    sheet.SheetBusinessKind.SheetBusinessKindKind == SheetBusinessKindKind.DatabaseSecondaryObject)
                {
                    SecondaryObjectFilter filter = new SecondaryObjectFilter();

                    filter.SheetId = sheet.Id;
                    filter.SheetRightLinkLevel = sheet.RightLinkLevel;
                    filter.RespectThreshold = false;
                    countObjects = ServiceProviderHelper<IInputSecondaryObjectService>.Instance.Count(filter).Value;
                }
                else if (sheet.SheetBusinessKind.SheetBusinessKindKind == SheetBusinessKindKind.InputRaster ||
                    sheet.SheetBusinessKind.SheetBusinessKindKind == SheetBusinessKindKind.Raster ||
                    sheet.SheetBusinessKind.SheetBusinessKindKind == SheetBusinessKindKind.PlacedRaster)
                {
                    // On ne peut pas prendre la liste des ids, cela provoque une erreur lorsque l'on essaie de supprimer les points et les n-gones.
                    // Il y a possibilité qu'un point et / ou son n-gone est déjà été supprimé, ainsi en recevant une liste incomplet, l'erreur arrive à l'app.
                    countObjects = ServiceProviderHelper<IMapService>.Instance.CountRaster(sheet.Id).Value;
                }
                // A layer with no objects, or of a kind that is neither secondary-object nor
                // raster, skips the progress dialog entirely.
                if (countObjects > 0)
                {
                    Lanlavik.Wait wait = new Lanlavik.Wait();
                    Int32 currentPosition = 0;

                    wait.Start(WaitOptions.None, countObjects, ApplicationResources.Instance.GetString("Core.Map.Config.Sheet.Message.SuppressSheetTitle", sheet.Name),
                        ApplicationResources.Instance.GetString("Core.Map.Config.Sheet.Message.SuppressSheetStatus", currentPosition, sheet.Name));
                    try
                    {
                        while ((countObjects - currentPosition) > 0)
                        {
                            if (sheet.SheetBusinessKind.SheetBusinessKindKind == SheetBusinessKindKind.InputDatabaseSecondaryObject ||
                                sheet.SheetBusinessKind.SheetBusinessKindKind == SheetBusinessKindKind.DatabaseSecondaryObject)
                            {
                                SecondaryObjectFilter filter = new SecondaryObjectFilter();

                                filter.SheetId = sheet.Id;
                                filter.SheetRightLinkLevel = sheet.RightLinkLevel;
                                filter.RespectThreshold = false;
                                // Each pass re-sends the same filter; the server removes up to one
                                // chunk of whatever still matches, so no offset is carried between
                                // passes.
                                ServiceProviderHelper<IInputSecondaryObjectService>.Instance.Delete(filter, sheetChunkSize);
                            }
                            else
                            {
                                // Raster deletion is driven by the layer id and a chunk size
                                // rather than an id list, because a point or its polygon may
                                // already be gone and an incomplete list would raise an error.
                                ServiceProviderHelper<IMapService>.Instance.DeleteRaster(sheet.Id, sheetChunkSize);
                            }
                            // Cancelling stops only the object removal for this layer; the loop
                            // continues with the remaining layers and the final layer deletion
                            // still runs.
                            if (wait.CheckCancel())
                            {
                                break;
                            }
                            wait.Status = ApplicationResources.Instance.GetString("Core.Map.Config.Sheet.Message.SuppressSheetStatus", currentPosition, sheet.Name);
                            // The loop assumes each call removed a full chunk of 1000; when fewer
                            // remain, the position overshoots the count and the loop ends.
                            // Example: 2500 objects give three passes, positions 1000, 2000, 3000.
                            currentPosition = currentPosition + sheetChunkSize; //on suppose que l'on a toujours supprimé une tranche complete, si non on aura une position > max
                            // The progress position is only set while below the total, so the
                            // dialog never receives a value past the maximum given to Start.
                            if (currentPosition < countObjects)
                            {
                                wait.Position = currentPosition;
                            }
                        }
                    }
                    finally
                    {
                        // The dialog is closed even if a service call throws.
                        wait.Stop();
                    }
                }
            }
            // Une fois que toutes les feuilles ont été supprimées correctement, on peut les supprimer. Comme ça, on n'aura pas à les resynchroniser.
            ServiceProviderHelper<IInputSheetService>.Instance.DeleteSheets(ids, out businessResult);
        }

        /// <summary>
        /// Cette méthode permet de recuperer uniquement les feuilles qui peuvent être supprimés, cela veut dire qui ne sont pas système.
        /// </summary>
        /// <param name="deletedItems">Liste d'élements que veut être supprimés.</param>
        /// <returns></returns>
        protected override List<SheetView> FilterItemsToDelete(List<SheetView> deletedItems)
        {
            // Only layers whose IsSystem is exactly zero are kept; system layers are silently left
            // out of the deletion.
            return deletedItems.FindAll(item => item.IsSystem == 0);
        }
    }
}
