using System;

namespace Lanlavik.PV.Common
{
    /// <summary>
    /// An entity identified by its Id (the Id column of its table).
    /// </summary>
    public interface IEntityBase
    {
        Guid Id { get; }
    }
}
