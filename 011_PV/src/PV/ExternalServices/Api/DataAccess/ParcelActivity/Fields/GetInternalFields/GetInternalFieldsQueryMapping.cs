/*
 * Configures Mapster to turn a GetInternalFieldsQuery into the GetInternalFieldsValue body that
 * GetInternalFieldsQueryAdapter posts as JSON. It copies the harvest year id and field kind as
 * they are, and turns the field and farm id collections into hash sets.
 */
using System.Linq;
using Lanlavik.PV.ExternalServices.ParcelActivity.Fields.GetFieldShared;
using PV.ExternalServices.Api.DataAccess.ParcelActivity.Fields.GetInternalFields.Values;
using Mapster;

namespace PV.ExternalServices.Api.DataAccess.ParcelActivity.Fields.GetInternalFields;

public sealed class GetInternalFieldsQueryMapping: IRegister
{
    public void Register(TypeAdapterConfig config)
    {
        // ToHashSet drops repeated ids, so field ids [a, a, b] are sent as {a, b}.
        config.NewConfig<GetInternalFieldsQuery, GetInternalFieldsValue>()
            .Map(dest => dest.HarvestYearId, src => src.HarvestYearId)
            .Map(dest => dest.FieldIds, src => src.FieldIds.ToHashSet())
            .Map(dest => dest.FarmIds, src => src.FarmIds.ToHashSet())
            .Map(dest => dest.FieldKind, src => src.FieldKind);
    }
}
