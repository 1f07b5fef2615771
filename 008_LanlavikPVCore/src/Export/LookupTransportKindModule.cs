using Lanlavik.PV.Common.Export;
using Lanlavik.Windows.Lookups;
using System.Collections.Generic;

namespace Lanlavik.PV.Core.Export
{
  /// <summary>
  /// Transport kind lookup module.
  /// </summary>
  public class LookupTransportKindModule : UICustomLookupModule<LookupTransportKindModule, LookupTransportKind, int, LookupTransportKindFilter>
  {
    /// <summary>
    /// Provides a mechanism to convert keys to entities. Used to instantiate the entity corresponding to the key.
    /// </summary>
    /// <param name="key">Entity for which the module is looking up.</param>
    /// <returns>The LookupTransportKind with the corresponding transport kind.</returns>
    protected override LookupTransportKind KeyToEntity(int key)
    {
      var result = this.InstanceFor<LookupTransportKindDataProvider>(LookupTransportKindDataProvider.ContextDescription).GetEntity(key);

      // A cache miss reloads with this module's parameters and looks up once more; a key the
      // server does not return stays null.
      if (result == null)
        this.LoadEntities();

      return this.InstanceFor<LookupTransportKindDataProvider>(LookupTransportKindDataProvider.ContextDescription).GetEntity(key);
    }

    /// <summary>
    /// Load lookup of entites.
    /// </summary>
    protected override IEnumerable<LookupTransportKind> LoadEntities()
    {
      var result = this.InstanceFor<LookupTransportKindDataProvider>(LookupTransportKindDataProvider.ContextDescription).GetEntities(this.Params.Entity, out Lanlavik.Data.BusinessResult businessError);

      // Load errors are raised through the module before the list is used.
      this.CheckBusinessResult(businessError);

      return result;
    }

    /// <summary>
    /// Converts the sent in view to its text form, which can be used as the display text for user selection.
    /// </summary>
    /// <param name="view">The view to convert to text.</param>
    /// <returns>The text based on the view.</returns>
    protected override string ViewToText(Lanlavik.Windows.Data.EntityViewBase<LookupTransportKind> view)
    {
      // Transport kinds are displayed by Label, whereas export definitions use Name.
      return view.Entity.Label;
    }

  }
}
