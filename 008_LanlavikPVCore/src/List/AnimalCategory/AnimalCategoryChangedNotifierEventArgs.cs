using Lanlavik.PV.Common;
using Lanlavik.PV.Common.List.AnimalCategory;

namespace Lanlavik.PV.Core.List.AnimalCategory
{
  /// <summary>
  /// Notifier event argument used to notify change on animal category view, such as an add or delete.
  /// </summary>
  public class AnimalCategoryChangedNotifierEventArgs : DataChangedNotifierEventArgs
  {
    /// <summary>
    /// Gets or sets Animal category changed.
    /// </summary>
    /// <value>
    /// The animal category changed.
    /// </value>
    public PV.Common.List.AnimalCategory.AnimalCategory AnimalCategoryChanged { get; set; }
  }
}
