using Lanlavik.IC.Common.Linq;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Media;

namespace Lanlavik.PV.Core
{
	internal static class VisualHelper
	{
        /// <summary>
        /// Returns the source itself or its nearest visual ancestor of type T, or null when the
        /// source is not a Visual or no ancestor matches.
        /// </summary>
        public static T SearchInVisualTree<T>(this object source) where T : class
	    {
	        var element = source as DependencyObject;
            if (element is Visual)
            {
                var control = element as T;
                while (element != null && control == null)
                {
                    element = VisualTreeHelper.GetParent(element);
                    control = element as T;
                }
                return control;
            }
            return null;
        }
        
        public static IEnumerable<DependencyObject> GetAllChildren(DependencyObject root) {
            // Pre-order walk that includes the root itself as the first element.
            return new[] { root }.DepthFirstPreOrder(
                  (DependencyObject root) => Enumerable
                       .Range(0, VisualTreeHelper.GetChildrenCount(root))
                       .Select((int idx) => VisualTreeHelper.GetChild(root, idx))); 
        }
 
        public static IEnumerable<T> FindAllChildren<T>(DependencyObject root) where T : DependencyObject {

            return GetAllChildren(root).Where((DependencyObject item) => { return item is T; }).Cast<T>();
        }
	    
		/// <summary>
		/// Depth-first search of descendants, excluding the root; a null name matches the first
		/// child of type T, otherwise only a FrameworkElement with that exact name matches.
		/// </summary>
		public static T FindChild<T>( DependencyObject root, string childName ) where T : DependencyObject {
			int childrenCount = VisualTreeHelper.GetChildrenCount( root );
			for( int i = 0; i < childrenCount; i++ ) {
				DependencyObject child = VisualTreeHelper.GetChild( root, i );

				// If the child is of the requested type.
				if( child is T ) {
					// If the child's name is set for search
					if( childName == null ) {
						// Found the right control.
						return child as T;
					} else if( ( child as FrameworkElement )?.Name == childName ) {
						// Found the right control.
						return child as T;
					}
				}

				// Recursively drill down the tree.
				T foundChild = FindChild<T>( child, childName );

				// If the child is found, break so we do not overwrite the found child.
				if( foundChild != null ) return foundChild;
			}
			// Not found it!
			return null;
		}
	}
}
