using System;
using Android.Views;

namespace Jalnotec.Commerce.Droid.Helpers
{
    public static class ViewHelper
    {
        /// <summary>
        /// The first view of the given type (or a subtype) in the tree under root, root included,
        /// searched depth first; null when there is none.
        /// </summary>
        public static View GetViewByType(View root, Type type)
        {
            if (root == null)
            {
                return null;
            }

            if (type.IsInstanceOfType(root))
            {
                return root;
            }

            if (root is ViewGroup group)
            {
                for (var i = 0; i < group.ChildCount; i++)
                {
                    var found = GetViewByType(group.GetChildAt(i), type);
                    if (found != null)
                    {
                        return found;
                    }
                }
            }

            return null;
        }
    }
}
