using System;
using System.Collections.Generic;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.List.AnimalCategory;
using Lanlavik.Data;
using Lanlavik.ServiceModel;
using Lanlavik.PV.Core.List.AnimalCategory.InputAnimalCategory;

namespace Lanlavik.PV.Core.List.AnimalCategory
{
  /// <summary>
  /// Represents the delete of animal category.
  /// </summary>
  public class AnimalCategoryDeleteManager : EntityDeleteManager<PV.Common.List.AnimalCategory.AnimalCategory, AnimalCategoryView, Guid>
  {
    /// <summary>
    /// Initializes a new instance of <see cref="AnimalCategoryDeleteManager"/> class.
    /// </summary>
    /// <param name="module">The module.</param>
    public AnimalCategoryDeleteManager(Windows.Data.UIListModule<PV.Common.List.AnimalCategory.AnimalCategory, AnimalCategoryView> module)
      : base(module)
    {
      // Delete confirmation and error messages are looked up under this resource path.
      DeleteMessagesPath = "Core.List.AnimalCategory";
    }

    #region EntityDeleteManager

    /// <summary>
    /// Deletes the entities.
    /// </summary>
    /// <param name="ids">The identifiers.</param>
    /// <param name="businessResult">The business result.</param>
    protected override void DeleteEntities(List<Guid> ids, out BusinessResult businessResult)
    {
      // The service fills the business result; the base manager receives it through the out
      // parameter.
      ServiceProviderHelper<IInputAnimalCategoryService>.Instance.DeleteAnimalCategories(ids, out businessResult);
    }

    /// <summary>
    /// Gets the entity name.
    /// </summary>
    /// <param name="view">The view.</param>
    /// <returns>View name.</returns>
    protected override string GetName(AnimalCategoryView view)
    {
      return view.Name;
    }

    /// <summary>
    /// Update entity view when it has been updated.
    /// </summary>
    /// <param name="view">Entity view to update.</param>
    protected override void UpdateEntityView(AnimalCategoryView view)
    {
      if (view != null)
      {
        // Delete hides the category instead of removing it: visibility is set to 0 locally.
        if (view.Entity.IsVisible != 0)
        {
          view.Entity.IsVisible = 0;
        }
        // Raised even when the value was already 0, so bound views always refresh after a delete.
        AnimalCategoryView.IsVisibleProperty.RaiseProperty(view);
      }
    }
    #endregion EntityDeleteManager
  }
}
