/*
 * Walks up a view tree to its topmost view in order to judge orientation, and searches a layout
 * tree for the first child of a given view type.
 */
using Xamarin.Forms;

namespace FipMobile.ViewExtension
{
    static class RootParentExtension
    {
        /// <summary>
        /// Recurses while the parent is itself a View. It stops at a parent that is not a View,
        /// such as a page, or at a null parent, and returns the last view reached.
        /// </summary>
        public static View GetRootParentView(this View view)
        {
            if (!(view.Parent is View viewToTest))
                return view;

            return GetRootParentView(viewToTest);
        }

        public static bool IsPortraitMode(this View view)
        {
            var rootParent = view.GetRootParentView();
            // Counts as portrait only when strictly taller than wide; equal width and height give
            // false.
            return rootParent.Width < rootParent.Height;
        }

        /// <summary>
        /// Searches depth-first and returns the first matching view, or null when none is found.
        /// </summary>
        public static TChildrenType GetChildrenOfType<TChildrenType>(this Xamarin.Forms.Layout<View> layout)
            where TChildrenType : View
        {
            // Each child is tested before the search descends into it, so a layout that matches
            // the type is returned without looking inside it.
            foreach (var childView in layout.Children)
            {
                if (childView is TChildrenType tChildrenType)
                    return tChildrenType;

                if (childView is Xamarin.Forms.Layout<View> childLayout)
                {
                    var found = childLayout.GetChildrenOfType<TChildrenType>();
                    if (found != null)
                        return found;
                }
            }

            return null;
        }
    }
}
