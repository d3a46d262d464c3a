using Xamarin.Forms;

namespace FipMobile.ViewExtension
{
    static class RootParentExtension
    {
        public static View GetRootParentView(this View view)
        {
            // Stops at the first parent that is not a View, such as a page.
            if (!(view.Parent is View viewToTest))
                return view;

            return GetRootParentView(viewToTest);
        }

        public static bool IsPortraitMode(this View view)
        {
            var rootParent = view.GetRootParentView();
            // A square or not-yet-measured root (0 by 0) counts as landscape.
            return rootParent.Width < rootParent.Height;
        }

        /// <summary>
        /// Searches depth-first, but returns the result of the first child layout even when it is
        /// null, so later siblings are never searched.
        /// </summary>
        public static TChildrenType GetChildrenOfType<TChildrenType>(this Xamarin.Forms.Layout<View> layout)
            where TChildrenType : View
        {
            foreach (var childView in layout.Children)
            {
                if (childView is TChildrenType tChildrenType)
                    return tChildrenType;

                if (childView is Xamarin.Forms.Layout<View> childLayout)
                    return childLayout.GetChildrenOfType<TChildrenType>();
            }

            return null;
        }
    }
}
