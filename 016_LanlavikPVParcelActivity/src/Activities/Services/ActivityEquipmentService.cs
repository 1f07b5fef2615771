/*
 * Converts action-support equipment DTOs into EquipmentActivity entries with the injected Mapster
 * mapper, keeping only the entries whose support has at least one plot.
 */
using System.Collections.Generic;
using Lanlavik.PV.ParcelActivity.Activities.BusinessEntities;
using Lanlavik.PV.ParcelActivity.Activities.DTOEntities;
using Mapster;
using MapsterMapper;

namespace Lanlavik.PV.ParcelActivity.Activities.Services;

internal sealed class ActivityEquipmentService : IActivityEquipmentService
{
    private readonly IMapper _mapper;

    public ActivityEquipmentService(IMapper mapper)
    {
        _mapper = mapper;
    }

    public IReadOnlyCollection<EquipmentActivity> ToActivityEquipments(IEnumerable<ActionSupportEquipmentDTO> actionSupportEquipments)
    {
        // A null ActionSupport or Support makes the lifted comparison null > 0, which is false, so
        // those entries are dropped the same way as entries with no plots.
        var filteredActionSupportEquipments = actionSupportEquipments.Where(e => e.ActionSupport?.Support?.Plots.Count > 0).ToList();
        if (filteredActionSupportEquipments.Count > 0)
        {
            return _mapper.Map<IReadOnlyCollection<EquipmentActivity>>(filteredActionSupportEquipments);
        }

        return Array.Empty<EquipmentActivity>();
    }
}
