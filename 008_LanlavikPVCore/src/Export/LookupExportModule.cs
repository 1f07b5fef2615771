using Lanlavik.PV.Common.Export;
using Lanlavik.Windows.Lookups;
using System.Collections.Generic;

namespace Lanlavik.PV.Core.Export
{
  /// <summary>
  /// IE lookup module.
  /// </summary>
  public class LookupExportModule : UICustomLookupModule<LookupExportModule, LookupExport, System.Guid, LookupExportFilter>
  {
    /// <summary>
    /// Provides a mechanism to convert keys to entities. Used to instantiate the entity corresponding to the key.
    /// </summary>
    /// <param name="key">Entity for which the module is looking up.</param>
    /// <returns>The LookupExport with the corresponding IE.</returns>
    protected override LookupExport KeyToEntity(System.Guid key)
    {
      var result = this.InstanceFor<LookupExportDataProvider>(LookupExportDataProvider.ContextDescription).GetEntity(key);
      // A miss in the shared provider triggers one reload through this module's parameters, then
      // the lookup is retried once; a key still unknown after that yields null.
      if (result == null)
        this.LoadEntities();

      return this.InstanceFor<LookupExportDataProvider>(LookupExportDataProvider.ContextDescription).GetEntity(key);
    }

    /// <summary>
    /// Load lookup list of entities.
    /// </summary>
    protected override IEnumerable<LookupExport> LoadEntities()
    {
      var result = this.InstanceFor<LookupExportDataProvider>(LookupExportDataProvider.ContextDescription).GetEntities(this.Params.Entity, out Lanlavik.Data.BusinessResult businessError);

      // Service errors are surfaced here, before the list reaches the lookup.
      this.CheckBusinessResult(businessError);

      return result;
    }

    /// <summary>
    /// Converts the sent in view to its text form, which can be used as the display text for user selection.
    /// </summary>
    /// <param name="view">The view to convert to text.</param>
    /// <returns>The text based on the view.</returns>
    protected override string ViewToText(Lanlavik.Windows.Data.EntityViewBase<LookupExport> view)
    {
      // Export definitions are shown to the user by their Name.
      return view.Entity.Name;
    }

  }
}
