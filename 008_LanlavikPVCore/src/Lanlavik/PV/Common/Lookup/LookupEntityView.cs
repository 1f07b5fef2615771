using Lanlavik.Windows.Data;

namespace Lanlavik.PV.Common.Lookup
{
    /// <summary>
    /// The view of an entity a lookup list shows (a row of the list): its properties are read from and written to the
    /// entity, as for any entity view.
    /// </summary>
    public class LookupEntityView<TEntity> : EntityViewBase<TEntity> where TEntity : class
    {
    }
}
