// Stand-in for the maker's framework extensions Lanlavik.IC.Common.Linq on trees: a node and its descendants in depth-first pre-order.
using System;
using System.Collections.Generic;

namespace Lanlavik.IC.Common.Linq
{
    public static class TreeExtensions
    {
        /// <summary>The node, then the nodes under each of its children in order, depth first.</summary>
        public static IEnumerable<T> DepthFirstPreOrder<T>(this T root, Func<T, IEnumerable<T>> children)
        {
            var stack = new Stack<T>();
            stack.Push(root);
            while (stack.Count > 0)
            {
                T node = stack.Pop();
                yield return node;
                var list = new List<T>(children(node) ?? Array.Empty<T>());
                for (int i = list.Count - 1; i >= 0; i--)
                {
                    stack.Push(list[i]);
                }
            }
        }

        /// <summary>Each root in order, each followed by the nodes under it, depth first.</summary>
        public static IEnumerable<T> DepthFirstPreOrder<T>(this IEnumerable<T> roots, Func<T, IEnumerable<T>> children)
        {
            foreach (T root in roots ?? Array.Empty<T>())
            {
                foreach (T node in root.DepthFirstPreOrder(children))
                {
                    yield return node;
                }
            }
        }
    

        /// <summary>Each root in order, each after the nodes under it: the children of a node (each after its own
        /// children) come before the node, depth first.</summary>
        public static IEnumerable<T> DepthFirstPostOrder<T>(this IEnumerable<T> roots, Func<T, IEnumerable<T>> children)
        {
            foreach (T root in roots ?? Array.Empty<T>())
            {
                foreach (T node in (children(root) ?? Array.Empty<T>()).DepthFirstPostOrder(children))
                {
                    yield return node;
                }
                yield return root;
            }
        }
    }
}
