/*
 * Builds the text of an animal category synchronization message. It picks the format arguments
 * from the message parameters, then fills the resource string named by MessageId with them, using
 * the current culture.
 */
using System.Globalization;
using Lanlavik.Data;
using Lanlavik.PV.Common.List.AnimalCategory;
using Lanlavik.PV.Common.Sync;
using Lanlavik.ServiceModel;
using Lanlavik.Progiciel.Data;

// ReSharper disable once CheckNamespace - To avoid breaking change ascendent compatibility.

namespace Lanlavik.PV.Core.List.AnimalCategory
{
  /// <summary>Service métier de synchronisation des types d'animaux.</summary>
  public class SyncAnimalCategoryRuleService : SyncRuleService<Common.List.AnimalCategory.AnimalCategory, SyncAnimalCategoryMessageParameters>
  {
    /// <inheritdoc cref="SyncRuleService{TEntity,TSyncMessageParameters}.GetSyncMessage"/>
    protected override string GetSyncMessage(Common.List.AnimalCategory.AnimalCategory entity, SyncAnimalCategoryMessageParameters syncMessageParameters, Connect connect, BusinessResult businessResult)
    {
      object[] msgParams = null;
      // A RenamedExisting message gets two arguments, the entity's current name and OldValue, so
      // its resource can show both names. Every other kind gets only the current name.
      if (syncMessageParameters.ErrorKind == BusinessErrorKindsPV.Sync.CommonRef.RenamedExisting)
      {
        msgParams = new object[] { entity.Name, syncMessageParameters.OldValue };
      }
      else
      {
        msgParams = new object[] { entity.Name };
      }

      // string.Format ignores extra arguments, but it throws if the resource uses {1} when only
      // one argument was supplied.
      return string.Format(CultureInfo.CurrentCulture, ApplicationResources.Instance.GetString(syncMessageParameters.MessageId), msgParams);
    }
  }
}
