using Lanlavik.ComponentModel;
using Lanlavik.PV.Common.Action;
using Lanlavik.PV.Common.Equipment;
using Lanlavik.PV.Common.List.Burrying;
using Lanlavik.PV.Common.List.Motivation;
using Lanlavik.PV.Common.List.Operation;
using Lanlavik.PV.Common.List.Crop;
using Lanlavik.PV.Common.Parcels.Plot;
using Lanlavik.PV.Common.Supply;
using Lanlavik.PV.Common.UITestUtils;
using Lanlavik.Windows.Data.PropertyDescription;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Lanlavik.PV.Core.UnitTest.Action
{
  /// <summary>
  /// Helpers pour les tests élémentaires du module actions
  /// </summary>
  public class ActionTestHelper : UILoadTestHelper
  {
    /// <summary>
    /// True si on travail sur le data manager, false sinon
    /// </summary>
    private static bool _useDirectDataProvider;

    /// <summary>
    /// True si on travail sur le data manager, false sinon
    /// </summary>
    public static bool UseDirectDataProvider
    {
      // Static, so the value is shared by every test that uses this helper in the same process,
      // and a change made by one test is seen by the others.
      get
      {
        return _useDirectDataProvider;
      }

      set
      {
        _useDirectDataProvider = value;
      }
    }

    /// <summary>
    /// Retourne un id d'équipement aléatoire dans la liste LookupEquipment
    /// </summary>
    /// <param name="selectionProperty">La description de la propriété qui sera affectée par le lookup</param>
    /// <param name="selectionPropertySource">La source de la propriété qui sera affectée par le lookup</param>
    /// <param name="provider">Le provider de l'application</param>
    /// <returns>L'id d'un élément aléatoirement sélectionné dans la liste LookupEquipment</returns>
    public static Guid? GetRandomEquipmentId(InputPropertyDescriptor selectionProperty, object selectionPropertySource, IObjectProvider provider)
    {
      // The first argument is the lookup key passed to the base helper. Each method below pairs
      // its item type with its own key, so copying a method means changing both.
      LookupEquipment currentLookupEquipment = GetRandomLookupItem<LookupEquipment>(
        "LookupEquipmentModal", selectionProperty, selectionPropertySource, provider);

      // Null comes back when the lookup gives no item, and it is passed on to the caller as a null
      // id.
      if (currentLookupEquipment != null)
      {
        return currentLookupEquipment.Id;
      }

      return null;
    }

    /// <summary>
    /// Retourne des id d'équipement aléatoires dans la liste LookupEquipment
    /// </summary>
    /// <param name="selectionProperty">La description de la propriété qui sera affectée par le lookup</param>
    /// <param name="selectionPropertySource">La source de la propriété qui sera affectée par le lookup</param>
    /// <param name="provider">Le provider de l'application</param>
    /// <param name="count">le nombre d'items recherchés pour le Lookup</param>
    /// <returns>La liste des ids d'équipements aléatoirement sélectionnés dans la liste LookupEquipment</returns>
    public static List<Guid> GetRandomEquipmentIds(InputPropertyDescriptor selectionProperty, object selectionPropertySource, IObjectProvider provider, int count)
    {
      // Count is passed through unchanged. How many items actually come back, and whether they can
      // repeat, depends on the base helper.
      IList<LookupEquipment> currentLookupEquipment = GetRandomLookupItems<LookupEquipment>(
        "LookupEquipmentModal", selectionProperty, selectionPropertySource, provider, count);

      // Keeps the order the lookup returned. A null list stays null rather than becoming an empty
      // list, so callers must check for null before counting.
      if (currentLookupEquipment != null)
      {
        return currentLookupEquipment.Select(equipment => equipment.Id).ToList();
      }

      return null;
    }

    /// <summary>
    /// Retourne un id d'itk aléatoire dans la liste LookupOperation
    /// </summary>
    /// <param name="selectionProperty">La description de la propriété qui sera affectée par le lookup</param>
    /// <param name="selectionPropertySource">La source de la propriété qui sera affectée par le lookup</param>
    /// <param name="provider">Le provider de l'application</param>
    /// <returns>L'id d'un élément aléatoirement sélectionné dans la liste LookupOperation</returns>
    public static Guid? GetRandomOperationId(InputPropertyDescriptor selectionProperty, object selectionPropertySource, IObjectProvider provider)
    {
      // Same lookup key as GetRandomOperation, so both methods draw from the same list.
      LookupOperation currentLookupOperation = GetRandomLookupItem<LookupOperation>(
        "LookupOperationModal", selectionProperty, selectionPropertySource, provider);

      if (currentLookupOperation != null)
      {
        return currentLookupOperation.Id;
      }

      return null;
    }

    /// <summary>
    /// Retourne un itk aléatoire dans la liste LookupOperation
    /// </summary>
    /// <param name="selectionProperty">La description de la propriété qui sera affectée par le lookup</param>
    /// <param name="selectionPropertySource">La source de la propriété qui sera affectée par le lookup</param>
    /// <param name="provider">Le provider de l'application</param>
    /// <returns>Un itk aléatoirement sélectionné dans la liste LookupOperation</returns>
    public static LookupOperation GetRandomOperation(InputPropertyDescriptor selectionProperty, object selectionPropertySource, IObjectProvider provider)
    {
      // Returns the whole item rather than its id, for callers that need more than the id.
      LookupOperation currentLookupOperation = GetRandomLookupItem<LookupOperation>(
        "LookupOperationModal", selectionProperty, selectionPropertySource, provider);

      // Returns the item as it is, including null, so this check does not change the result.
      if (currentLookupOperation != null)
      {
        return currentLookupOperation;
      }

      return null;
    }

    /// <summary>
    /// Retourne des id d'itk aléatoires dans la liste LookupOperation
    /// </summary>
    /// <param name="selectionProperty">La description de la propriété qui sera affectée par le lookup</param>
    /// <param name="selectionPropertySource">La source de la propriété qui sera affectée par le lookup</param>
    /// <param name="provider">Le provider de l'application</param>
    /// <param name="count">le nombre d'items recherchés pour le Lookup</param>
    /// <returns>La liste des ids d'itk aléatoirement sélectionnés dans la liste LookupOperation</returns>
    public static List<Guid> GetRandomOperationIds(InputPropertyDescriptor selectionProperty, object selectionPropertySource, IObjectProvider provider, int count)
    {
      IList<LookupOperation> currentLookupOperation = GetRandomLookupItems<LookupOperation>(
        "LookupOperationModal", selectionProperty, selectionPropertySource, provider, count);

      if (currentLookupOperation != null)
      {
        return currentLookupOperation.Select(operation => operation.Id).ToList();
      }

      return null;
    }

    /// <summary>
    /// Retourne un id de culture aléatoire dans la liste LookupCrop
    /// </summary>
    /// <param name="selectionProperty">La description de la propriété qui sera affectée par le lookup</param>
    /// <param name="selectionPropertySource">La source de la propriété qui sera affectée par le lookup</param>
    /// <param name="provider">Le provider de l'application</param>
    /// <returns>L'id d'une culture aléatoirement sélectionnée dans la liste LookupCrop</returns>
    public static Guid? GetRandomCropId(InputPropertyDescriptor selectionProperty, object selectionPropertySource, IObjectProvider provider)
    {
      // Uses the crop lookup key. The id is read from Id, as for equipment and operations.
      LookupCrop currentLookupCrop = GetRandomLookupItem<LookupCrop>(
        "LookupCropModal", selectionProperty, selectionPropertySource, provider);

      if (currentLookupCrop != null)
      {
        return currentLookupCrop.Id;
      }

      return null;
    }

    /// <summary>
    /// Retourne des id de culture aléatoires dans la liste LookupCrop
    /// </summary>
    /// <param name="selectionProperty">La description de la propriété qui sera affectée par le lookup</param>
    /// <param name="selectionPropertySource">La source de la propriété qui sera affectée par le lookup</param>
    /// <param name="provider">Le provider de l'application</param>
    /// <param name="count">le nombre d'items recherchés pour le Lookup</param>
    /// <returns>La liste des ids de culture aléatoirement sélectionnés dans la liste LookupCrop</returns>
    public static List<Guid> GetRandomCropIds(InputPropertyDescriptor selectionProperty, object selectionPropertySource, IObjectProvider provider, int count)
    {
      IList<LookupCrop> currentLookupCrop = GetRandomLookupItems<LookupCrop>(
        "LookupCropModal", selectionProperty, selectionPropertySource, provider, count);

      if (currentLookupCrop != null)
      {
        return currentLookupCrop.Select(crop => crop.Id).ToList();
      }

      return null;
    }

    /// <summary>
    /// Retourne une parcelle aléatoire dans la liste LookupPlot
    /// </summary>
    /// <param name="selectionProperty">La description de la propriété qui sera affectée par le lookup</param>
    /// <param name="selectionPropertySource">La source de la propriété qui sera affectée par le lookup</param>
    /// <param name="provider">Le provider de l'application</param>
    /// <returns>Une parcelle aléatoire trouvée dans la liste LookupPlot</returns>
    public static LookupPlot GetRandomPlotId(InputPropertyDescriptor selectionProperty, object selectionPropertySource, IObjectProvider provider)
    {
      // Returns the plot item itself, not an id, despite the method name.
      LookupPlot currentLookupPlot = GetRandomLookupItem<LookupPlot>(
        "LookupPlotModal", selectionProperty, selectionPropertySource, provider);

      if (currentLookupPlot != null)
      {
        return currentLookupPlot;
      }

      return null;
    }

    /// <summary>
    /// Retourne un id de bury mode aléatoire dans la liste LookupBurryingMode
    /// </summary>
    /// <param name="selectionProperty">La description de la propriété qui sera affectée par le lookup</param>
    /// <param name="selectionPropertySource">La source de la propriété qui sera affectée par le lookup</param>
    /// <param name="provider">Le provider de l'application</param>
    /// <returns>L'id d'un élément aléatoirement sélectionné dans la liste LookupBurryingMode</returns>
    public static Guid? GetRandomBuryingModeId(InputPropertyDescriptor selectionProperty, object selectionPropertySource, IObjectProvider provider)
    {
      // Seeded with null so the loop condition can read it after the first draw.
      LookupBurryingMode currentLookupBurryingMode = null;

      // Draws again until it gets an item whose Id is neither null nor empty. When the loop ends,
      // the id is therefore always set, and the null return below is never reached.
      do
      {
        currentLookupBurryingMode = GetRandomLookupItem<LookupBurryingMode>("LookupBurryingMode", selectionProperty, selectionPropertySource, provider);
      }
      while (currentLookupBurryingMode == null || GuidHelper.IsNullOrEmpty(currentLookupBurryingMode.Id));

      if (currentLookupBurryingMode != null)
      {
        return currentLookupBurryingMode.Id;
      }

      return null;
    }

    /// <summary>
    /// Retourne des id de parcelle aléatoires dans la liste LookupPlot
    /// </summary>
    /// <param name="selectionProperty">La description de la propriété qui sera affectée par le lookup</param>
    /// <param name="selectionPropertySource">La source de la propriété qui sera affectée par le lookup</param>
    /// <param name="provider">Le provider de l'application</param>
    /// <param name="count">le nombre d'items recherchés pour le Lookup</param>
    /// <returns>La liste des ids de parcelles aléatoirement sélectionnées dans la liste LookupPlot</returns>
    public static List<Guid> GetRandomPlotIds(InputPropertyDescriptor selectionProperty, object selectionPropertySource, IObjectProvider provider, int count)
    {
      // Uses the same lookup key as GetRandomPlotId.
      IList<LookupPlot> currentLookupPlot = GetRandomLookupItems<LookupPlot>(
        "LookupPlotModal", selectionProperty, selectionPropertySource, provider, count);

      if (currentLookupPlot != null)
      {
        // Projects PlotId, not Id as the other list methods do, so the ids come from a different
        // property of the plot item.
        return currentLookupPlot.Select(plot => plot.PlotId).ToList();
      }

      return null;
    }

    /// <summary>
    /// Retourne un id de status aléatoire dans la liste LookupActionStatus
    /// </summary>
    /// <param name="selectionProperty">La description de la propriété qui sera affectée par le lookup</param>
    /// <param name="selectionPropertySource">La source de la propriété qui sera affectée par le lookup</param>
    /// <param name="provider">Le provider de l'application</param>
    /// <returns>L'id d'un élément aléatoirement sélectionné dans la liste LookupActionStatus</returns>
    public static int GetRandomStatusId(InputPropertyDescriptor selectionProperty, object selectionPropertySource, IObjectProvider provider)
    {
      // Reads Id directly with no null check, so the lookup must return an item here. The id is an
      // int, unlike the Guid ids of the other lookups.
      return GetRandomLookupItem<LookupActionStatus>("LookupActionStatus", selectionProperty, selectionPropertySource, provider).Id;
    }

    /// <summary>
    /// Retourne un id de type de surface aléatoire dans la liste LookupPlotSurfaceKind
    /// </summary>
    /// <param name="selectionProperty">La description de la propriété qui sera affectée par le lookup</param>
    /// <param name="selectionPropertySource">La source de la propriété qui sera affectée par le lookup</param>
    /// <param name="provider">Le provider de l'application</param>
    /// <returns>L'id d'un élément aléatoirement sélectionné dans la liste LookupPlotSurfaceKind</returns>
    public static Guid GetRandomPlotSurfaceKindId(InputPropertyDescriptor selectionProperty, object selectionPropertySource, IObjectProvider provider)
    {
      // Returns a non-nullable Guid and reads Id without a null check, so an item must be
      // returned.
      return GetRandomLookupItem<LookupPlotSurfaceKind>("LookupPlotSurfaceKind", selectionProperty, selectionPropertySource, provider).Id;
    }

    /// <summary>
    /// Retourne un id de motivation aléatoire dans la liste LookupMotivation
    /// </summary>
    /// <param name="selectionProperty">La description de la propriété qui sera affectée par le lookup</param>
    /// <param name="selectionPropertySource">La source de la propriété qui sera affectée par le lookup</param>
    /// <param name="provider">Le provider de l'application</param>
    /// <returns>L'id d'un élément aléatoirement sélectionné dans la liste LookupMotivation</returns>
    public static Guid? GetRandomMotivationId(InputPropertyDescriptor selectionProperty, object selectionPropertySource, IObjectProvider provider)
    {
      // The motivation lookup key carries no Modal suffix, like the burying mode, status, surface
      // kind and supply keys.
      LookupMotivation currentLookupMotivation = GetRandomLookupItem<LookupMotivation>(
        "LookupMotivation", selectionProperty, selectionPropertySource, provider);

      if (currentLookupMotivation != null)
      {
        return currentLookupMotivation.Id;
      }

      return null;
    }

    /// <summary>
    /// Retourne un id de produit aléatoire dans la liste LookupSupply
    /// </summary>
    /// <param name="selectionProperty">La description de la propriété qui sera affectée par le lookup</param>
    /// <param name="selectionPropertySource">La source de la propriété qui sera affectée par le lookup</param>
    /// <param name="provider">Le provider de l'application</param>
    /// <returns>L'id d'un élément aléatoirement sélectionné dans la liste LookupSupply</returns>
    public static Guid? GetRandomSupplyId(InputPropertyDescriptor selectionProperty, object selectionPropertySource, IObjectProvider provider)
    {
      // Null from the lookup becomes a null id, as for equipment, crop and motivation.
      LookupSupply currentLookupSupply = GetRandomLookupItem<LookupSupply>(
        "LookupSupply", selectionProperty, selectionPropertySource, provider);

      if (currentLookupSupply != null)
      {
        return currentLookupSupply.Id;
      }

      return null;
    }
  }
}
