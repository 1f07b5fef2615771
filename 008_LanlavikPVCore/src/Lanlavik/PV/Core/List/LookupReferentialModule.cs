using Lanlavik.Data;
using Lanlavik.PV.Common.Lookup;
using Lanlavik.Windows.Data;

namespace Lanlavik.PV.Core.List
{
    /// <summary>
    /// A lookup module of list entities offering both the user's own entities and those of the referential (the
    /// product's shared catalogue). An entity of the referential the user picks is first added to the user's data
    /// (AddUserDataEntity, in either of its forms), and the lookup takes the user's entity; when that fails, its
    /// violations are shown and the lookup takes nothing.
    /// </summary>
    public abstract class LookupReferentialModule<TModule, TEntity, TEntityView, TKey, TFilter, TFilterView>
        : LookupModuleBase<TModule, TEntity, TEntityView, TKey, TFilter, TFilterView>
        where TEntity : class where TFilter : class
    {
        /// <summary>Whether the entity comes from the referential rather than from the user's data.</summary>
        protected abstract bool IsReferentialEntity(TEntity entity);

        /// <summary>Adds the user's own entity made from a referential one; null when it could not be added. By default the
        /// entity of the other form (AddUserDataEntity giving its result).</summary>
        protected virtual TEntity AddUserDataEntity(TEntity referentialEntity, out BusinessResult businessResult)
        {
            BusinessResult<TEntity> result = AddUserDataEntity(referentialEntity);
            businessResult = result;
            return result.Value;
        }

        /// <summary>Adds the user's own entity made from a referential one, given in the result with the messages of the add
        /// (the form some modules write instead of the other); by default nothing is added.</summary>
        protected virtual BusinessResult<TEntity> AddUserDataEntity(TEntity referentialEntity)
        {
            return new BusinessResult<TEntity>();
        }

        protected override TEntity OnEntitySelected(TEntity entity)
        {
            if (entity == null || !IsReferentialEntity(entity))
                return entity;
            TEntity userEntity = AddUserDataEntity(entity, out BusinessResult businessResult);
            if (businessResult != null && !CheckBusinessResult(businessResult))
                return null;
            return userEntity;
        }
    }

    /// <summary>A referential lookup module whose filter is shown through a plain entity view.</summary>
    public abstract class LookupReferentialModule<TModule, TEntity, TEntityView, TKey, TFilter>
        : LookupReferentialModule<TModule, TEntity, TEntityView, TKey, TFilter, EntityViewBase<TFilter>>
        where TEntity : class where TFilter : class
    {
    }
}
