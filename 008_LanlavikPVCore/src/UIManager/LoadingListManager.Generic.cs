using System;

namespace Lanlavik.PV.Core.UIManager
{
    public partial class LoadingListManager
    {
        /// <summary>
        /// Queues the list of a lookup filter given by its type: hands on to the overload written for the filter's type.
        /// </summary>
        public void GetEntities<TFilter>(TFilter filter) where TFilter : class
        {
            if (filter == null)
                throw new ArgumentNullException(nameof(filter));

            var method = GetType().GetMethod(nameof(GetEntities), new[] { filter.GetType() });
            if (method == null || method.IsGenericMethodDefinition)
                throw new NotSupportedException("No list is loaded for a filter of type " + filter.GetType().FullName + ".");

            method.Invoke(this, new object[] { filter });
        }
    }
}
