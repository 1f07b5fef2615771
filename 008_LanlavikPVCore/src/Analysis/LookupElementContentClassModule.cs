/*
 * Backs a lookup of element content classes. Loading the list and resolving a single key both go
 * through the Application-scoped data provider, and each class is shown by its Name.
 */
using System.Collections.Generic;
using Lanlavik.PV.Common.Analysis;
using Lanlavik.Windows.Lookups;
using Lanlavik.Windows.Data;
using Lanlavik.Data;

namespace Lanlavik.PV.Core.Analysis
{
    public sealed class LookupElementContentClassModule : UICustomLookupModule<LookupElementContentClassModule, LookupElementContentClass, int, LookupElementContentClassFilter>
    {
        protected override IEnumerable<LookupElementContentClass> LoadEntities()
        {
            // Params.Entity serves as the filter handed to the provider.
            var contentClassesResult = InstanceFor<LookupElementContentClassDataProvider>( LookupElementContentClassDataProvider.ContextDescription ).GetEntities( Params.Entity );
            CheckBusinessResult( contentClassesResult );
            return contentClassesResult.Value;
        }
        protected override string ViewToText( EntityViewBase<LookupElementContentClass> view )
        {
            return view.Entity.Name;
        }
        /// <summary>
        /// A key is resolved through the same provider instance that loads the list.
        /// </summary>
        protected override LookupElementContentClass KeyToEntity( int key )
        {
            return InstanceFor<LookupElementContentClassDataProvider>( LookupElementContentClassDataProvider.ContextDescription ).GetEntity( key );
        }
    }
}
