using Lanlavik.Data;
using Lanlavik.PV.Common;
using Lanlavik.ServiceModel;
using Lanlavik.Windows.Data;
using System;
namespace Lanlavik.PV.Core.Fertilizing.AverageLivestock;

/// <summary>
/// Delete manager for average livestock entries: ids are Guids and the list rows are
/// AverageLivestockView items.
/// </summary>
public class AverageLivestockDeleteManager : EntityDeleteManager<Common.Fertilizing.AverageLivestock.AverageLivestock, InputAverageLivestock.AverageLivestockView, Guid>
{
    #region Constructors

    public AverageLivestockDeleteManager(UIListModule<Common.Fertilizing.AverageLivestock.AverageLivestock, InputAverageLivestock.AverageLivestockView> module) : base(module)
    {
        // Message lookups for delete prompts and results are resolved under this path.
        DeleteMessagesPath = "Core.Fertilizing.AverageLivestock";
    }

    #endregion

    #region Methods

    protected override void DeleteEntities(List<Guid> ids, out BusinessResult businessResult)
    {
        // The service fills businessResult; the base class decides how to report it.
        ServiceProviderHelper<IInputAverageLivestockService>.Instance.DeleteAverageLivestocks(ids, out businessResult);
    }

    protected override string GetName(InputAverageLivestock.AverageLivestockView view)
    {
        return view.Name;
    }

    #endregion
}
