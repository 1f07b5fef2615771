using Lanlavik.PV.ParcelActivity.Fields.Interfaces;
using Lanlavik.PV.Shared.ErrorHandler;
using Microsoft.EntityFrameworkCore;

namespace Lanlavik.PV.ParcelActivity.Fields;

/// <summary>
/// Deletes a field (its PV.Plot row) over the EF model.
/// </summary>
internal sealed class FieldServiceAdapter(ParcelActivityDbContext dbContext) : IFieldServiceAdapter
{
    public Result DeleteField(Guid id)
    {
        var deleted = dbContext.Plots.Where(plot => plot.Id == id).ExecuteDelete();
        return deleted == 0
            ? Error.NotFoundByIdWithGenericalMessage("Field", id.ToString(), "FIELD_NOT_FOUND")
            : Result.Success();
    }
}
