/*
 * Mapster configuration that copies FieldId, Page, Limit and Sort from the public query onto the
 * internal query. Other same-named members follow Mapster's default name matching.
 */
using Mapster;

namespace Lanlavik.PV.ExternalServices.ParcelActivity.Fields.GetFieldSpecifications;

public sealed class GetFieldSpecificationsQueryMapping : IRegister
{
    public void Register(TypeAdapterConfig config)
    {
        config.NewConfig<GetFieldSpecificationsQuery, GetInternalFieldSpecificationsQuery>()
          .Map(dest => dest.FieldId, src => src.FieldId)
          .Map(dest => dest.Page, src => src.Page)
          .Map(dest => dest.Limit, src => src.Limit)
          .Map(dest => dest.Sort, src => src.Sort);
    }
}
